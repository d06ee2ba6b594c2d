/*
 * Bundles a session configuration and its run options into one serializable object set through the
 * constructor.
 */
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializableARKitInit
	{
		public serializableARSessionConfiguration config;
		public UnityARSessionRunOption runOption;

		public  serializableARKitInit(serializableARSessionConfiguration cfg, UnityARSessionRunOption option)
		{
			config = cfg;
			runOption = option;
		}
	}
}
