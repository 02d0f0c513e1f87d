// Stand-in for Unity's Mesh: keeps the vertices, UVs and triangles set on it; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] mVertices = new Vector3[0];
		private Vector2[] mUV = new Vector2[0];
		private List<int[]> mSubMeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices
		{
			get { return (Vector3[])mVertices.Clone(); }
			set { mVertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])mUV.Clone(); }
			set { mUV = (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] subMesh in mSubMeshes)
				{
					all.AddRange(subMesh);
				}
				return all.ToArray();
			}
			set
			{
				mSubMeshes.Clear();
				mSubMeshes.Add((int[])value.Clone());
			}
		}

		public int subMeshCount
		{
			get { return mSubMeshes.Count; }
			set
			{
				while (mSubMeshes.Count > value)
				{
					mSubMeshes.RemoveAt(mSubMeshes.Count - 1);
				}
				while (mSubMeshes.Count < value)
				{
					mSubMeshes.Add(new int[0]);
				}
			}
		}

		/// <summary>
		/// Indices go unchecked against the vertex count and for coming in threes; Unity logs an
		/// error and rejects them.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			mSubMeshes[submesh] = (int[])triangles.Clone();
		}

		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
		}

		public void Optimize()
		{
		}
	}
}
