using System;

namespace AssetStreaming
{
	/// <summary>
	/// 3x3 matrix of the rigid-body physics, row-vector layout (v * M); row i is the i-th axis of an orientation.
	/// </summary>
	public struct Mat3
	{
		public float M11;

		public float M12;

		public float M13;

		public float M21;

		public float M22;

		public float M23;

		public float M31;

		public float M32;

		public float M33;

		public static readonly Mat3 Identity = new Mat3(1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f);

		public static readonly Mat3 Zero = new Mat3(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);

		public Mat3(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
		{
			this.M11 = m11;
			this.M12 = m12;
			this.M13 = m13;
			this.M21 = m21;
			this.M22 = m22;
			this.M23 = m23;
			this.M31 = m31;
			this.M32 = m32;
			this.M33 = m33;
		}

		public static Mat3 Transpose(Mat3 matrix)
		{
			return new Mat3(matrix.M11, matrix.M21, matrix.M31, matrix.M12, matrix.M22, matrix.M32, matrix.M13, matrix.M23, matrix.M33);
		}

		public static Mat3 Multiply(Mat3 left, Mat3 right)
		{
			return new Mat3(
				left.M11 * right.M11 + left.M12 * right.M21 + left.M13 * right.M31,
				left.M11 * right.M12 + left.M12 * right.M22 + left.M13 * right.M32,
				left.M11 * right.M13 + left.M12 * right.M23 + left.M13 * right.M33,
				left.M21 * right.M11 + left.M22 * right.M21 + left.M23 * right.M31,
				left.M21 * right.M12 + left.M22 * right.M22 + left.M23 * right.M32,
				left.M21 * right.M13 + left.M22 * right.M23 + left.M23 * right.M33,
				left.M31 * right.M11 + left.M32 * right.M21 + left.M33 * right.M31,
				left.M31 * right.M12 + left.M32 * right.M22 + left.M33 * right.M32,
				left.M31 * right.M13 + left.M32 * right.M23 + left.M33 * right.M33);
		}

		public static Mat3 Scale(Mat3 matrix, float scale)
		{
			return new Mat3(matrix.M11 * scale, matrix.M12 * scale, matrix.M13 * scale, matrix.M21 * scale, matrix.M22 * scale, matrix.M23 * scale, matrix.M31 * scale, matrix.M32 * scale, matrix.M33 * scale);
		}

		public static Mat3 Add(Mat3 left, Mat3 right)
		{
			return new Mat3(left.M11 + right.M11, left.M12 + right.M12, left.M13 + right.M13, left.M21 + right.M21, left.M22 + right.M22, left.M23 + right.M23, left.M31 + right.M31, left.M32 + right.M32, left.M33 + right.M33);
		}

		public float Determinant()
		{
			return this.M11 * (this.M22 * this.M33 - this.M23 * this.M32) - this.M12 * (this.M21 * this.M33 - this.M23 * this.M31) + this.M13 * (this.M21 * this.M32 - this.M22 * this.M31);
		}

		/// <summary>
		/// Inverse of the matrix; the zero matrix when it is singular.
		/// </summary>
		public static Mat3 Inverse(Mat3 matrix)
		{
			float determinant = matrix.Determinant();
			if (Math.Abs(determinant) < 1E-20f)
			{
				return Mat3.Zero;
			}
			float inverse = 1f / determinant;
			return new Mat3(
				(matrix.M22 * matrix.M33 - matrix.M23 * matrix.M32) * inverse,
				(matrix.M13 * matrix.M32 - matrix.M12 * matrix.M33) * inverse,
				(matrix.M12 * matrix.M23 - matrix.M13 * matrix.M22) * inverse,
				(matrix.M23 * matrix.M31 - matrix.M21 * matrix.M33) * inverse,
				(matrix.M11 * matrix.M33 - matrix.M13 * matrix.M31) * inverse,
				(matrix.M13 * matrix.M21 - matrix.M11 * matrix.M23) * inverse,
				(matrix.M21 * matrix.M32 - matrix.M22 * matrix.M31) * inverse,
				(matrix.M12 * matrix.M31 - matrix.M11 * matrix.M32) * inverse,
				(matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21) * inverse);
		}

		public static Mat3 CreateFromQuaternion(Quat rotation)
		{
			float xx = rotation.X * rotation.X;
			float yy = rotation.Y * rotation.Y;
			float zz = rotation.Z * rotation.Z;
			float xy = rotation.X * rotation.Y;
			float zw = rotation.Z * rotation.W;
			float zx = rotation.Z * rotation.X;
			float yw = rotation.Y * rotation.W;
			float yz = rotation.Y * rotation.Z;
			float xw = rotation.X * rotation.W;
			return new Mat3(1f - 2f * (yy + zz), 2f * (xy + zw), 2f * (zx - yw), 2f * (xy - zw), 1f - 2f * (zz + xx), 2f * (yz + xw), 2f * (zx + yw), 2f * (yz - xw), 1f - 2f * (yy + xx));
		}

		/// <summary>
		/// Rebuilds an orthonormal orientation from a drifted one.
		/// </summary>
		public static Mat3 Orthonormalize(Mat3 matrix)
		{
			Vec3 x = new Vec3(matrix.M11, matrix.M12, matrix.M13);
			Vec3 y = new Vec3(matrix.M21, matrix.M22, matrix.M23);
			x.Normalize();
			Vec3 z = Vec3.Cross(x, y);
			z.Normalize();
			y = Vec3.Cross(z, x);
			return new Mat3(x.X, x.Y, x.Z, y.X, y.Y, y.Z, z.X, z.Y, z.Z);
		}

		public static Mat3 operator *(Mat3 left, Mat3 right)
		{
			return Mat3.Multiply(left, right);
		}
	}
}
