/*
 * Serializable copy of five ARKit world-tracking settings: alignment, plane detection, point
 * cloud, light estimation and autofocus.
 */
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializableARSessionConfiguration
	{
		public UnityARAlignment alignment;
		public UnityARPlaneDetection planeDetection;
		public bool getPointCloudData;
		public bool enableLightEstimation;
		public bool enableAutoFocus;

		public  serializableARSessionConfiguration(UnityARAlignment align, UnityARPlaneDetection planeDet, bool getPtCloud, bool enableLightEst, bool enableAutoFoc)
		{
			alignment = align;
			planeDetection = planeDet;
			getPointCloudData = getPtCloud;
			enableLightEstimation = enableLightEst;
			enableAutoFocus = enableAutoFoc;
		}

		/// <summary>
		/// Lets an ARKitWorldTrackingSessionConfiguration be passed wherever this type is expected,
		/// such as the serializableARKitInit constructor.
		/// </summary>
		public static implicit operator serializableARSessionConfiguration(ARKitWorldTrackingSessionConfiguration awtsc)
		{
			return new serializableARSessionConfiguration (awtsc.alignment, 
				awtsc.planeDetection,
				awtsc.getPointCloudData,
				awtsc.enableLightEstimation,
				awtsc.enableAutoFocus);
		}
	}
}
