using UnityEngine;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializableFromEditorMessage
	{
		public Guid subMessageId;
		public serializableARKitInit arkitConfigMsg;
	}
}
