using System.Collections.Generic;
using AssetStreaming;
using ProtoBuf;

namespace ClientFeatures
{
	/// <summary>
	/// Static triangle mesh whose triangles are found through a grid over the ground plane; this is the baked collision of a
	/// track (PhysicTrack.bytes), so it keeps its vertices, triangles and cell size in protobuf form.
	/// </summary>
	[ProtoContract]
	public class PhysicShapeData : MeshShape
	{
		[ProtoMember(1, IsPacked = true)]
		public float[] Points;

		[ProtoMember(2, IsPacked = true)]
		public int[] Indices;

		[ProtoMember(3)]
		public float CellSize;

		private TriangleGrid grid;

		public PhysicShapeData()
		{
		}

		public PhysicShapeData(TriangleGrid grid)
		{
			this.grid = grid;
			this.vertices = grid.Vertices;
			this.triangles = grid.Triangles;
			this.CellSize = grid.CellSize;
			this.Points = new float[this.vertices.Length * 3];
			for (int i = 0; i < this.vertices.Length; i++)
			{
				this.Points[i * 3] = this.vertices[i].X;
				this.Points[i * 3 + 1] = this.vertices[i].Y;
				this.Points[i * 3 + 2] = this.vertices[i].Z;
			}
			this.Indices = new int[this.triangles.Length * 3];
			for (int i = 0; i < this.triangles.Length; i++)
			{
				this.Indices[i * 3] = this.triangles[i].I0;
				this.Indices[i * 3 + 1] = this.triangles[i].I1;
				this.Indices[i * 3 + 2] = this.triangles[i].I2;
			}
		}

		private void EnsureGrid()
		{
			if (this.grid != null)
			{
				return;
			}
			int vertexCount = (this.Points == null) ? 0 : (this.Points.Length / 3);
			Vec3[] points = new Vec3[vertexCount];
			for (int i = 0; i < vertexCount; i++)
			{
				points[i] = new Vec3(this.Points[i * 3], this.Points[i * 3 + 1], this.Points[i * 3 + 2]);
			}
			int triangleCount = (this.Indices == null) ? 0 : (this.Indices.Length / 3);
			Octree.TriangleVertexIndices[] indices = new Octree.TriangleVertexIndices[triangleCount];
			for (int i = 0; i < triangleCount; i++)
			{
				indices[i] = new Octree.TriangleVertexIndices(this.Indices[i * 3], this.Indices[i * 3 + 1], this.Indices[i * 3 + 2]);
			}
			this.vertices = points;
			this.triangles = indices;
			this.grid = new TriangleGrid(points, indices, this.CellSize);
		}

		protected override int QueryTriangles(ref BoundingBox box, List<int> result)
		{
			this.EnsureGrid();
			return this.grid.Query(ref box, result);
		}

		protected override MultiShape CreateWorkingCopy()
		{
			this.EnsureGrid();
			PhysicShapeData copy = new PhysicShapeData();
			copy.grid = this.grid;
			copy.vertices = this.vertices;
			copy.triangles = this.triangles;
			copy.CellSize = this.CellSize;
			copy.SphericalExpansion = this.SphericalExpansion;
			return copy;
		}

		public override void GetBoundingBox(ref Mat3 orientation, out BoundingBox box)
		{
			this.EnsureGrid();
			base.GetBoundingBox(ref orientation, out box);
		}
	}
}
