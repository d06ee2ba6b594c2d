/*
 * Snapshot of an ARKit face anchor for serialization: world transform, face geometry, blend-shape
 * weights, identifier bytes and tracking state.
 */
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializableUnityARFaceAnchor
	{
		public serializableUnityARMatrix4x4 worldTransform;
		public serializableFaceGeometry faceGeometry;
		public Dictionary<string, float> arBlendShapes;
		public byte[] identifierStr;
		public bool isTracked;

		public serializableUnityARFaceAnchor(serializableUnityARMatrix4x4 wt, serializableFaceGeometry fg, Dictionary<string, float> bs, byte[] idstr, bool bIsTracked)
		{
			worldTransform = wt;
			faceGeometry = fg;
			arBlendShapes = bs;
			identifierStr = idstr;
			isTracked = bIsTracked;
		}

		public static implicit operator serializableUnityARFaceAnchor(ARFaceAnchor rValue)
		{
			// Uses the implicit conversions of the matrix and face-geometry types, so a face with
			// zero counts yields null geometry arrays.
			serializableUnityARMatrix4x4 thisanchor = (serializableUnityARMatrix4x4) rValue.transform;
			serializableFaceGeometry serFaceGeometry = (serializableFaceGeometry)rValue.faceGeometry;
			// The identifier is stored as UTF-8 bytes and must be decoded with UTF-8 to recover
			// the string.
			byte[] combinedStr = System.Text.Encoding.UTF8.GetBytes(rValue.identifierStr);
			return new serializableUnityARFaceAnchor (thisanchor, serFaceGeometry, rValue.blendShapes, combinedStr, rValue.isTracked);
		}

	}
}
