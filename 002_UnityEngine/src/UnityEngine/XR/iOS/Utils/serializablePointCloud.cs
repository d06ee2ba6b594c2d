/*
 * Packs an ARKit point cloud into byte arrays, with positions at 12 bytes per point and
 * identifiers at 8 bytes per ulong. A null cloud, or one with no points or no ids, leaves the
 * matching array null.
 */
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializablePointCloud
	{
		public byte[] pointCloudData;
		public byte[] pointCloudIds;

		public serializablePointCloud(byte[] inputPoints, byte[] inputIds)
		{
			pointCloudData = inputPoints;
			pointCloudIds = inputIds;
		}

		public static implicit operator serializablePointCloud(ARPointCloud pointCloud)
		{
			byte[] arrayPoints = null;
			byte[] arrayIds = null;
			if (pointCloud != null) {
				Vector3 [] Points = pointCloud.Points;
				if (Points != null && Points.Length > 0) {
					arrayPoints = new byte[Points.Length * 4 * 3];
					for (int i = 0; i < Points.Length; i++) {
						int baseOffset = i * 3;

						// Copies one float at a time; point i fills bytes 12i to 12i+11, so point
						// 2 starts at byte 24.
						Buffer.BlockCopy (BitConverter.GetBytes (Points [i].x), 0, 
							arrayPoints, (baseOffset + 0) * 4, 4);
						Buffer.BlockCopy (BitConverter.GetBytes (Points [i].y), 0, 
							arrayPoints, (baseOffset + 1) * 4, 4);
						Buffer.BlockCopy (BitConverter.GetBytes (Points [i].z), 0, 
							arrayPoints, (baseOffset + 2) * 4, 4);
					}
				}
				ulong [] Ids = pointCloud.Identifiers;
				if (Ids != null && Ids.Length > 0) {
					arrayIds = new byte[Ids.Length * 8];
					// Copies the ids' raw memory in one block: 10 ids give 80 bytes.
					Buffer.BlockCopy(Ids, 0, arrayIds, 0, Ids.Length * 8);
				}
  			}
			return new serializablePointCloud (arrayPoints, arrayIds);
		}

	}
}
