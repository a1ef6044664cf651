using System.Collections.Generic;

namespace AssetStreaming
{
	/// <summary>
	/// Triangles of a static mesh sorted into an octree, for finding the triangles near a box.
	/// </summary>
	public class Octree
	{
		private const int MaxDepth = 8;

		private const int MaxTrianglesPerNode = 16;

		public struct TriangleVertexIndices
		{
			public int I0;

			public int I1;

			public int I2;

			public TriangleVertexIndices(int i0, int i1, int i2)
			{
				this.I0 = i0;
				this.I1 = i1;
				this.I2 = i2;
			}
		}

		private class Node
		{
			public BoundingBox Box;

			public List<int> Triangles = new List<int>();

			public Node[] Children;
		}

		private readonly Vec3[] vertices;

		private readonly TriangleVertexIndices[] triangles;

		private readonly BoundingBox[] triangleBoxes;

		private readonly Node root;

		public Octree(List<Vec3> vertices, List<TriangleVertexIndices> triangles)
		{
			this.vertices = vertices.ToArray();
			this.triangles = triangles.ToArray();
			this.triangleBoxes = new BoundingBox[this.triangles.Length];
			BoundingBox all = BoundingBox.Empty;
			for (int i = 0; i < this.triangles.Length; i++)
			{
				this.triangleBoxes[i] = Octree.TriangleBox(this.vertices, ref this.triangles[i]);
				all = BoundingBox.Merge(all, this.triangleBoxes[i]);
			}
			this.root = new Node();
			this.root.Box = all;
			for (int i = 0; i < this.triangles.Length; i++)
			{
				this.Insert(this.root, i, 0);
			}
		}

		public Vec3[] Vertices
		{
			get
			{
				return this.vertices;
			}
		}

		public TriangleVertexIndices[] Triangles
		{
			get
			{
				return this.triangles;
			}
		}

		internal static BoundingBox TriangleBox(Vec3[] vertices, ref TriangleVertexIndices triangle)
		{
			BoundingBox box = BoundingBox.Empty;
			box.AddPoint(ref vertices[triangle.I0]);
			box.AddPoint(ref vertices[triangle.I1]);
			box.AddPoint(ref vertices[triangle.I2]);
			return box;
		}

		/// <summary>
		/// Adds the indices of the triangles whose bounds touch the box; returns how many were added.
		/// </summary>
		public int Query(ref BoundingBox box, List<int> result)
		{
			int before = result.Count;
			this.Query(this.root, ref box, result);
			return result.Count - before;
		}

		private void Query(Node node, ref BoundingBox box, List<int> result)
		{
			if (!node.Box.Intersects(ref box))
			{
				return;
			}
			for (int i = 0; i < node.Triangles.Count; i++)
			{
				int triangle = node.Triangles[i];
				if (this.triangleBoxes[triangle].Intersects(ref box))
				{
					result.Add(triangle);
				}
			}
			if (node.Children != null)
			{
				for (int i = 0; i < 8; i++)
				{
					this.Query(node.Children[i], ref box, result);
				}
			}
		}

		private void Insert(Node node, int triangle, int depth)
		{
			if (depth < Octree.MaxDepth && (node.Children != null || node.Triangles.Count >= Octree.MaxTrianglesPerNode))
			{
				if (node.Children == null)
				{
					this.Split(node);
					List<int> existing = node.Triangles;
					node.Triangles = new List<int>();
					for (int i = 0; i < existing.Count; i++)
					{
						this.Insert(node, existing[i], depth);
					}
				}
				for (int i = 0; i < 8; i++)
				{
					if (Octree.Contains(ref node.Children[i].Box, ref this.triangleBoxes[triangle]))
					{
						this.Insert(node.Children[i], triangle, depth + 1);
						return;
					}
				}
			}
			node.Triangles.Add(triangle);
		}

		private void Split(Node node)
		{
			node.Children = new Node[8];
			Vec3 min = node.Box.Min;
			Vec3 max = node.Box.Max;
			Vec3 center = (min + max) * 0.5f;
			for (int i = 0; i < 8; i++)
			{
				Vec3 childMin = new Vec3(((i & 1) == 0) ? min.X : center.X, ((i & 2) == 0) ? min.Y : center.Y, ((i & 4) == 0) ? min.Z : center.Z);
				Vec3 childMax = new Vec3(((i & 1) == 0) ? center.X : max.X, ((i & 2) == 0) ? center.Y : max.Y, ((i & 4) == 0) ? center.Z : max.Z);
				node.Children[i] = new Node();
				node.Children[i].Box = new BoundingBox(childMin, childMax);
			}
		}

		private static bool Contains(ref BoundingBox outer, ref BoundingBox inner)
		{
			return inner.Min.X >= outer.Min.X && inner.Max.X <= outer.Max.X && inner.Min.Y >= outer.Min.Y && inner.Max.Y <= outer.Max.Y && inner.Min.Z >= outer.Min.Z && inner.Max.Z <= outer.Max.Z;
		}
	}
}
