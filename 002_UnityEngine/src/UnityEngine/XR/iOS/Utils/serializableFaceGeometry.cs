/*
 * Turns ARKit face geometry into three raw byte arrays and decodes them back into vertex,
 * texture-coordinate and index arrays. Vertices and texture coordinates are stored as 4-byte
 * floats, three or two per element. Triangle indices go through the SerializeToByteArray and
 * Deserialize helpers. Empty geometry becomes three null arrays, and each getter then returns
 * null.
 */
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializableFaceGeometry
	{
		public byte[] vertices;
		public byte[] texCoords;
		public byte[] triIndices;

		public serializableFaceGeometry(byte[] inputVertices, byte[] inputTexCoords, byte[] inputTriIndices)
		{
			vertices = inputVertices;
			texCoords = inputTexCoords;
			triIndices = inputTriIndices;
		}

		public static implicit operator serializableFaceGeometry(ARFaceGeometry faceGeom)
		{
			// If any of the three counts is zero, all three arrays stay null rather than being
			// partly filled.
			if ((faceGeom.vertexCount == 0) || (faceGeom.textureCoordinateCount == 0) || (faceGeom.triangleCount == 0)) {
				return new serializableFaceGeometry (null, null, null);
			}
			Vector3[] verts = faceGeom.vertices;
			// Each Vector3 is three 4-byte floats, so 100 vertices copy 1200 bytes. The count must
			// not exceed verts.Length, or BlockCopy throws.
			byte[] copyBytes = new byte[faceGeom.vertexCount * 4 * 3];
			Buffer.BlockCopy (verts, 0, copyBytes, 0, (faceGeom.vertexCount * 4 * 3));

			Vector2 [] texs = faceGeom.textureCoordinates;
			byte [] copyTexBytes = new byte[faceGeom.textureCoordinateCount * 4 * 2];
			Buffer.BlockCopy (texs, 0, copyTexBytes, 0, (faceGeom.textureCoordinateCount * 4 * 2));

			byte[] copyTriBytes = faceGeom.triangleIndices.SerializeToByteArray ();

			return new serializableFaceGeometry (copyBytes, copyTexBytes, copyTriBytes);
		}

		public Vector3[] Vertices
		{
			get 
			{
				if (vertices == null) {
					return null;
				}
				// Reverses the packing: 1200 bytes give 100 vertices, read at byte offsets 12i,
				// 12i+4 and 12i+8. Trailing bytes short of a full vertex are ignored.
				int numVertices = vertices.Length / (3 * 4);
				Vector3 [] tempVector = new Vector3[numVertices];
				for (int i = 0; i < numVertices; i++) {
					int baseOffset = 3 * i;
					tempVector [i].x = System.BitConverter.ToSingle (vertices, (baseOffset + 0) * 4);
					tempVector [i].y = System.BitConverter.ToSingle (vertices, (baseOffset + 1) * 4);
					tempVector [i].z = System.BitConverter.ToSingle (vertices, (baseOffset + 2) * 4);
				}
				return tempVector;
			}
		}

		public Vector2[] TexCoords
		{
			get 
			{
				if (texCoords == null) {
					return null;
				}
				// Each texture coordinate takes 8 bytes, read as x and then y.
				int numTexCoords = texCoords.Length / (2 * 4);
				Vector2 [] tempTexCoords = new Vector2[numTexCoords];
				for (int i = 0; i < numTexCoords; i++) {
					int baseOffset = 2 * i;
					tempTexCoords [i].x = System.BitConverter.ToSingle (texCoords, (baseOffset + 0) * 4);
					tempTexCoords [i].y = System.BitConverter.ToSingle (texCoords, (baseOffset + 1) * 4);
				}
				return tempTexCoords;
			}
		}

		public int[] TriangleIndices
		{
			get 
			{
				if (triIndices == null) {
					return null;
				}
				return triIndices.Deserialize<int[]>();
			}
		}
	}
}
