using System;

namespace AssetStreaming
{
	/// <summary>
	/// Rotation quaternion of the rigid-body physics.
	/// </summary>
	public struct Quat
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		public Quat(float x, float y, float z, float w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		/// <summary>
		/// Rotation of an orientation matrix (rows are the axes).
		/// </summary>
		public static Quat CreateFromMatrix(Mat3 matrix)
		{
			Quat result;
			float trace = matrix.M11 + matrix.M22 + matrix.M33;
			if (trace > 0f)
			{
				float root = (float)Math.Sqrt(trace + 1f);
				result.W = root * 0.5f;
				root = 0.5f / root;
				result.X = (matrix.M23 - matrix.M32) * root;
				result.Y = (matrix.M31 - matrix.M13) * root;
				result.Z = (matrix.M12 - matrix.M21) * root;
			}
			else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
			{
				float root = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
				float half = 0.5f / root;
				result.X = 0.5f * root;
				result.Y = (matrix.M12 + matrix.M21) * half;
				result.Z = (matrix.M13 + matrix.M31) * half;
				result.W = (matrix.M23 - matrix.M32) * half;
			}
			else if (matrix.M22 > matrix.M33)
			{
				float root = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
				float half = 0.5f / root;
				result.X = (matrix.M21 + matrix.M12) * half;
				result.Y = 0.5f * root;
				result.Z = (matrix.M32 + matrix.M23) * half;
				result.W = (matrix.M31 - matrix.M13) * half;
			}
			else
			{
				float root = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
				float half = 0.5f / root;
				result.X = (matrix.M31 + matrix.M13) * half;
				result.Y = (matrix.M32 + matrix.M23) * half;
				result.Z = 0.5f * root;
				result.W = (matrix.M12 - matrix.M21) * half;
			}
			return result;
		}
	}
}
