using System;
using System.Collections.Generic;

namespace AssetStreaming
{
	/// <summary>
	/// Triangles of a static mesh sorted into square cells of the ground plane (x, z): suits long flat meshes such as a track.
	/// </summary>
	public class TriangleGrid
	{
		private readonly Vec3[] vertices;

		private readonly Octree.TriangleVertexIndices[] triangles;

		private readonly BoundingBox[] triangleBoxes;

		private readonly float cellSize;

		private readonly Dictionary<long, List<int>> cells = new Dictionary<long, List<int>>();

		private readonly int[] stamps;

		private int stamp;

		public TriangleGrid(Vec3[] vertices, Octree.TriangleVertexIndices[] triangles, float cellSize)
		{
			this.vertices = vertices;
			this.triangles = triangles;
			this.cellSize = (cellSize > 0f) ? cellSize : 5f;
			this.triangleBoxes = new BoundingBox[triangles.Length];
			this.stamps = new int[triangles.Length];
			for (int i = 0; i < triangles.Length; i++)
			{
				this.triangleBoxes[i] = Octree.TriangleBox(vertices, ref triangles[i]);
				int minX = this.Cell(this.triangleBoxes[i].Min.X);
				int maxX = this.Cell(this.triangleBoxes[i].Max.X);
				int minZ = this.Cell(this.triangleBoxes[i].Min.Z);
				int maxZ = this.Cell(this.triangleBoxes[i].Max.Z);
				for (int x = minX; x <= maxX; x++)
				{
					for (int z = minZ; z <= maxZ; z++)
					{
						List<int> cell;
						long key = TriangleGrid.Key(x, z);
						if (!this.cells.TryGetValue(key, out cell))
						{
							cell = new List<int>();
							this.cells.Add(key, cell);
						}
						cell.Add(i);
					}
				}
			}
		}

		public Vec3[] Vertices
		{
			get
			{
				return this.vertices;
			}
		}

		public Octree.TriangleVertexIndices[] Triangles
		{
			get
			{
				return this.triangles;
			}
		}

		public float CellSize
		{
			get
			{
				return this.cellSize;
			}
		}

		/// <summary>
		/// Adds the indices of the triangles whose bounds touch the box; returns how many were added.
		/// </summary>
		public int Query(ref BoundingBox box, List<int> result)
		{
			int before = result.Count;
			lock (this.stamps)
			{
				this.stamp++;
				int minX = this.Cell(box.Min.X);
				int maxX = this.Cell(box.Max.X);
				int minZ = this.Cell(box.Min.Z);
				int maxZ = this.Cell(box.Max.Z);
				for (int x = minX; x <= maxX; x++)
				{
					for (int z = minZ; z <= maxZ; z++)
					{
						List<int> cell;
						if (!this.cells.TryGetValue(TriangleGrid.Key(x, z), out cell))
						{
							continue;
						}
						for (int i = 0; i < cell.Count; i++)
						{
							int triangle = cell[i];
							if (this.stamps[triangle] != this.stamp && this.triangleBoxes[triangle].Intersects(ref box))
							{
								this.stamps[triangle] = this.stamp;
								result.Add(triangle);
							}
						}
					}
				}
			}
			return result.Count - before;
		}

		private int Cell(float coordinate)
		{
			double cell = Math.Floor(coordinate / this.cellSize);
			if (cell < int.MinValue / 2)
			{
				return int.MinValue / 2;
			}
			if (cell > int.MaxValue / 2)
			{
				return int.MaxValue / 2;
			}
			return (int)cell;
		}

		private static long Key(int x, int z)
		{
			return ((long)x << 32) ^ (uint)z;
		}
	}
}
