using AppControl;

namespace Geometry
{
	/// <summary>
	/// Rotation quaternion (X, Y, Z vector part, W scalar part) of the game's own maths.
	/// </summary>
	public struct RotationData
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		public RotationData(float x, float y, float z, float w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		public RotationData(UnityEngine.Quaternion rotation)
		{
			this.X = rotation.x;
			this.Y = rotation.y;
			this.Z = rotation.z;
			this.W = rotation.w;
		}

		public void Set(ref RotationData other)
		{
			this.X = other.X;
			this.Y = other.Y;
			this.Z = other.Z;
			this.W = other.W;
		}

		public UnityEngine.Quaternion ToQuaternion()
		{
			return new UnityEngine.Quaternion(this.X, this.Y, this.Z, this.W);
		}

		public float LengthSquared()
		{
			return this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W;
		}

		public float Length()
		{
			return MathUtil.Sqrt(this.LengthSquared());
		}

		public static RotationData Scale(RotationData rotation, float scale)
		{
			return new RotationData(rotation.X * scale, rotation.Y * scale, rotation.Z * scale, rotation.W * scale);
		}

		/// <summary>
		/// Normalized linear interpolation, taking the shorter way round.
		/// </summary>
		public static RotationData Lerp(RotationData from, RotationData to, float amount)
		{
			float inverse = 1f - amount;
			float dot = from.X * to.X + from.Y * to.Y + from.Z * to.Z + from.W * to.W;
			float sign = (dot >= 0f) ? 1f : -1f;
			RotationData result = new RotationData(inverse * from.X + sign * amount * to.X, inverse * from.Y + sign * amount * to.Y, inverse * from.Z + sign * amount * to.Z, inverse * from.W + sign * amount * to.W);
			float length = result.Length();
			if (length > 1.1920929E-12f)
			{
				result = RotationData.Scale(result, 1f / length);
			}
			return result;
		}

		public static RotationData FromMatrix(DMatrix3 matrix)
		{
			RotationData result;
			RotationData.FromMatrix(ref matrix, out result);
			return result;
		}

		/// <summary>
		/// Rotation of a matrix whose rows are the axes of the frame.
		/// </summary>
		public static void FromMatrix(ref DMatrix3 matrix, out RotationData result)
		{
			float trace = matrix.M11 + matrix.M22 + matrix.M33;
			if (trace > 0f)
			{
				float root = MathUtil.Sqrt(trace + 1f);
				result.W = root * 0.5f;
				root = 0.5f / root;
				result.X = (matrix.M23 - matrix.M32) * root;
				result.Y = (matrix.M31 - matrix.M13) * root;
				result.Z = (matrix.M12 - matrix.M21) * root;
			}
			else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
			{
				float root = MathUtil.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
				float half = 0.5f / root;
				result.X = 0.5f * root;
				result.Y = (matrix.M12 + matrix.M21) * half;
				result.Z = (matrix.M13 + matrix.M31) * half;
				result.W = (matrix.M23 - matrix.M32) * half;
			}
			else if (matrix.M22 > matrix.M33)
			{
				float root = MathUtil.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
				float half = 0.5f / root;
				result.X = (matrix.M21 + matrix.M12) * half;
				result.Y = 0.5f * root;
				result.Z = (matrix.M32 + matrix.M23) * half;
				result.W = (matrix.M31 - matrix.M13) * half;
			}
			else
			{
				float root = MathUtil.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
				float half = 0.5f / root;
				result.X = (matrix.M31 + matrix.M13) * half;
				result.Y = (matrix.M32 + matrix.M23) * half;
				result.Z = 0.5f * root;
				result.W = (matrix.M12 - matrix.M21) * half;
			}
		}

		public static RotationData operator +(RotationData left, RotationData right)
		{
			return new RotationData(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
		}

		public static RotationData operator -(RotationData left, RotationData right)
		{
			return new RotationData(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
		}

		public override string ToString()
		{
			return "X=" + FloatFormatter.Format(this.X) + " Y=" + FloatFormatter.Format(this.Y) + " Z=" + FloatFormatter.Format(this.Z) + " W=" + FloatFormatter.Format(this.W);
		}
	}
}
