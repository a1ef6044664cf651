namespace AssetStreaming
{
	/// <summary>
	/// Axis aligned box.
	/// </summary>
	public struct BoundingBox
	{
		public Vec3 Min;

		public Vec3 Max;

		/// <summary>
		/// Arrays of the eight corners of a box, for GetCorners.
		/// </summary>
		public static readonly ObjectPool<Vec3[]> CornerPool = new ObjectPool<Vec3[]>(() => new Vec3[8]);

		public static readonly BoundingBox Empty = new BoundingBox(Vec3.MaxValue, Vec3.MinValue);

		public BoundingBox(Vec3 min, Vec3 max)
		{
			this.Min = min;
			this.Max = max;
		}

		public void GetCorners(Vec3[] corners)
		{
			corners[0] = new Vec3(this.Min.X, this.Max.Y, this.Max.Z);
			corners[1] = new Vec3(this.Max.X, this.Max.Y, this.Max.Z);
			corners[2] = new Vec3(this.Max.X, this.Min.Y, this.Max.Z);
			corners[3] = new Vec3(this.Min.X, this.Min.Y, this.Max.Z);
			corners[4] = new Vec3(this.Min.X, this.Max.Y, this.Min.Z);
			corners[5] = new Vec3(this.Max.X, this.Max.Y, this.Min.Z);
			corners[6] = new Vec3(this.Max.X, this.Min.Y, this.Min.Z);
			corners[7] = new Vec3(this.Min.X, this.Min.Y, this.Min.Z);
		}

		public static BoundingBox FromPoints(Vec3[] points)
		{
			BoundingBox box = BoundingBox.Empty;
			for (int i = 0; i < points.Length; i++)
			{
				box.AddPoint(ref points[i]);
			}
			return box;
		}

		public void AddPoint(ref Vec3 point)
		{
			this.Min = Vec3.Min(this.Min, point);
			this.Max = Vec3.Max(this.Max, point);
		}

		public bool Intersects(ref BoundingBox other)
		{
			return this.Max.X >= other.Min.X && this.Min.X <= other.Max.X && this.Max.Y >= other.Min.Y && this.Min.Y <= other.Max.Y && this.Max.Z >= other.Min.Z && this.Min.Z <= other.Max.Z;
		}

		public static BoundingBox Merge(BoundingBox first, BoundingBox second)
		{
			return new BoundingBox(Vec3.Min(first.Min, second.Min), Vec3.Max(first.Max, second.Max));
		}

		/// <summary>
		/// The box that holds this box turned by the orientation and moved by the position.
		/// </summary>
		public BoundingBox Transformed(ref Mat3 orientation, ref Vec3 position)
		{
			Vec3[] corners = BoundingBox.CornerPool.Rent();
			this.GetCorners(corners);
			BoundingBox result = BoundingBox.Empty;
			for (int i = 0; i < 8; i++)
			{
				Vec3 corner;
				Vec3.Transform(ref corners[i], ref orientation, out corner);
				Vec3.Add(ref corner, ref position, out corner);
				result.AddPoint(ref corner);
			}
			BoundingBox.CornerPool.Return(corners);
			return result;
		}
	}
}
