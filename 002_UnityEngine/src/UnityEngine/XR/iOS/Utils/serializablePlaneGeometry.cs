/*
 * Stores ARKit plane geometry as four byte arrays: vertices, texture coordinates, triangle indices
 * and boundary vertices. The implicit conversion packs them, and the getters unpack them into new
 * arrays. Vector3 data takes 12 bytes per element and Vector2 data 8. Triangle indices go through
 * the SerializeToByteArray and Deserialize helpers. Empty geometry yields four null arrays.
 */
using UnityEngine.Networking.Match;
using System;

namespace UnityEngine.XR.iOS.Utils
{
	[System.Serializable]
	public class serializablePlaneGeometry
	{
		public byte[] vertices;
		public byte[] texCoords;
		public byte[] triIndices;
		public byte[] boundaryVertices;

		public serializablePlaneGeometry(byte[] inputVertices, byte[] inputTexCoords, byte[] inputTriIndices, byte[] boundaryVerts)
		{
			vertices = inputVertices;
			texCoords = inputTexCoords;
			triIndices = inputTriIndices;
			boundaryVertices = boundaryVerts;
		}

		public static implicit operator serializablePlaneGeometry(ARPlaneGeometry planeGeom)
		{
			// Only the vertex, texture-coordinate and triangle counts are checked; a zero boundary
			// count still takes the copying path below.
			if ((planeGeom.vertexCount == 0) || (planeGeom.textureCoordinateCount == 0) || (planeGeom.triangleCount == 0)) {
				return new serializablePlaneGeometry (null, null, null, null);
			}
			Vector3[] verts = planeGeom.vertices;
			byte[] copyBytes = new byte[planeGeom.vertexCount * 4 * 3];
			// 12 bytes per Vector3: a plane with 4 vertices copies 48 bytes.
			Buffer.BlockCopy (verts, 0, copyBytes, 0, (planeGeom.vertexCount * 4 * 3));

			Vector3 [] boundaryVerts = planeGeom.boundaryVertices;
			// The boundary outline uses the same 12-byte packing with its own count.
			byte [] copyBoundaryBytes = new byte[planeGeom.boundaryVertexCount * 4 * 3];
			Buffer.BlockCopy (boundaryVerts, 0, copyBoundaryBytes, 0, (planeGeom.boundaryVertexCount * 4 * 3));

			Vector2 [] texs = planeGeom.textureCoordinates;
			byte [] copyTexBytes = new byte[planeGeom.textureCoordinateCount * 4 * 2];
			// 8 bytes per Vector2.
			Buffer.BlockCopy (texs, 0, copyTexBytes, 0, (planeGeom.textureCoordinateCount * 4 * 2));

			// Indices use the serialization helper rather than BlockCopy, so TriangleIndices must
			// read them with Deserialize<int[]>.
			byte[] copyTriBytes = planeGeom.triangleIndices.SerializeToByteArray ();

			// Constructor order puts the boundary bytes last, after the triangle bytes.
			return new serializablePlaneGeometry (copyBytes, copyTexBytes, copyTriBytes, copyBoundaryBytes);
		}

		public Vector3[] Vertices
		{
			get 
			{
				if (vertices == null) {
					return null;
				}
				// Bytes past the last full 12-byte group are dropped: 50 bytes give 4 vertices.
				int numVertices = vertices.Length / (3 * 4);
				// Each access decodes into a newly allocated array.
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

		public Vector3[] BoundaryVertices
		{
			get 
			{
				if (boundaryVertices == null) {
					return null;
				}
				// Same decoding as Vertices, applied to the boundary bytes.
				int numVertices = boundaryVertices.Length / (3 * 4);
				Vector3 [] tempVector = new Vector3[numVertices];
				for (int i = 0; i < numVertices; i++) {
					int baseOffset = 3 * i;
					tempVector [i].x = BitConverter.ToSingle (boundaryVertices, (baseOffset + 0) * 4);
					tempVector [i].y = BitConverter.ToSingle (boundaryVertices, (baseOffset + 1) * 4);
					tempVector [i].z = BitConverter.ToSingle (boundaryVertices, (baseOffset + 2) * 4);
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
				// Each coordinate takes 8 bytes: two floats.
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
