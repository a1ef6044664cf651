using AppControl;

namespace Geometry
{
	/// <summary>
	/// 3x3 matrix in row-vector layout (a vector is transformed as v * M): row i holds the i-th axis of a rotation.
	/// </summary>
	public struct DMatrix3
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

		public static readonly DMatrix3 Identity = new DMatrix3(1f, 1f, 1f);

		public DMatrix3(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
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

		/// <summary>
		/// Diagonal matrix.
		/// </summary>
		public DMatrix3(float m11, float m22, float m33)
		{
			this = default(DMatrix3);
			this.M11 = m11;
			this.M22 = m22;
			this.M33 = m33;
		}

		/// <summary>
		/// Matrix from three axes, stored as columns or (asColumns false) as rows.
		/// </summary>
		public DMatrix3(ref Vector3Data first, ref Vector3Data second, ref Vector3Data third, bool asColumns)
		{
			if (asColumns)
			{
				this.M11 = first.X;
				this.M21 = first.Y;
				this.M31 = first.Z;
				this.M12 = second.X;
				this.M22 = second.Y;
				this.M32 = second.Z;
				this.M13 = third.X;
				this.M23 = third.Y;
				this.M33 = third.Z;
			}
			else
			{
				this.M11 = first.X;
				this.M12 = first.Y;
				this.M13 = first.Z;
				this.M21 = second.X;
				this.M22 = second.Y;
				this.M23 = second.Z;
				this.M31 = third.X;
				this.M32 = third.Y;
				this.M33 = third.Z;
			}
		}

		/// <summary>
		/// The axis with the given index (0: x, 1: y, 2: z) of the frame this matrix describes.
		/// </summary>
		public Vector3Data GetColumn(int index)
		{
			if (index == 0)
			{
				return new Vector3Data(this.M11, this.M12, this.M13);
			}
			if (index == 1)
			{
				return new Vector3Data(this.M21, this.M22, this.M23);
			}
			return new Vector3Data(this.M31, this.M32, this.M33);
		}

		public static DMatrix3 FromQuaternion(UnityEngine.Quaternion rotation)
		{
			return DMatrix3.FromQuaternion(new RotationData(rotation));
		}

		public static DMatrix3 FromQuaternion(RotationData rotation)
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
			DMatrix3 result;
			result.M11 = 1f - 2f * (yy + zz);
			result.M12 = 2f * (xy + zw);
			result.M13 = 2f * (zx - yw);
			result.M21 = 2f * (xy - zw);
			result.M22 = 1f - 2f * (zz + xx);
			result.M23 = 2f * (yz + xw);
			result.M31 = 2f * (zx + yw);
			result.M32 = 2f * (yz - xw);
			result.M33 = 1f - 2f * (yy + xx);
			return result;
		}

		public static DMatrix3 FromAxisAngle(Vector3Data axis, float angle)
		{
			float x = axis.X;
			float y = axis.Y;
			float z = axis.Z;
			float sin = MathUtil.Sin(angle);
			float cos = MathUtil.Cos(angle);
			float xx = x * x;
			float yy = y * y;
			float zz = z * z;
			float xy = x * y;
			float xz = x * z;
			float yz = y * z;
			DMatrix3 result;
			result.M11 = xx + cos * (1f - xx);
			result.M12 = xy - cos * xy + sin * z;
			result.M13 = xz - cos * xz - sin * y;
			result.M21 = xy - cos * xy - sin * z;
			result.M22 = yy + cos * (1f - yy);
			result.M23 = yz - cos * yz + sin * x;
			result.M31 = xz - cos * xz + sin * y;
			result.M32 = yz - cos * yz - sin * x;
			result.M33 = zz + cos * (1f - zz);
			return result;
		}

		public static void Add(ref DMatrix3 left, ref DMatrix3 right, out DMatrix3 result)
		{
			result.M11 = left.M11 + right.M11;
			result.M12 = left.M12 + right.M12;
			result.M13 = left.M13 + right.M13;
			result.M21 = left.M21 + right.M21;
			result.M22 = left.M22 + right.M22;
			result.M23 = left.M23 + right.M23;
			result.M31 = left.M31 + right.M31;
			result.M32 = left.M32 + right.M32;
			result.M33 = left.M33 + right.M33;
		}

		public static void Multiply(ref DMatrix3 left, ref DMatrix3 right, out DMatrix3 result)
		{
			float m11 = left.M11 * right.M11 + left.M12 * right.M21 + left.M13 * right.M31;
			float m12 = left.M11 * right.M12 + left.M12 * right.M22 + left.M13 * right.M32;
			float m13 = left.M11 * right.M13 + left.M12 * right.M23 + left.M13 * right.M33;
			float m21 = left.M21 * right.M11 + left.M22 * right.M21 + left.M23 * right.M31;
			float m22 = left.M21 * right.M12 + left.M22 * right.M22 + left.M23 * right.M32;
			float m23 = left.M21 * right.M13 + left.M22 * right.M23 + left.M23 * right.M33;
			float m31 = left.M31 * right.M11 + left.M32 * right.M21 + left.M33 * right.M31;
			float m32 = left.M31 * right.M12 + left.M32 * right.M22 + left.M33 * right.M32;
			float m33 = left.M31 * right.M13 + left.M32 * right.M23 + left.M33 * right.M33;
			result.M11 = m11;
			result.M12 = m12;
			result.M13 = m13;
			result.M21 = m21;
			result.M22 = m22;
			result.M23 = m23;
			result.M31 = m31;
			result.M32 = m32;
			result.M33 = m33;
		}

		/// <summary>
		/// Transforms a vector by the matrix (v * M), as Vector3Data.Transform.
		/// </summary>
		public static void Transform(ref DMatrix3 matrix, ref Vector3Data vector, out Vector3Data result)
		{
			Vector3Data.Transform(ref vector, ref matrix, out result);
		}

		public static DMatrix3 operator +(DMatrix3 left, DMatrix3 right)
		{
			DMatrix3 result;
			DMatrix3.Add(ref left, ref right, out result);
			return result;
		}

		public static DMatrix3 operator *(DMatrix3 left, DMatrix3 right)
		{
			DMatrix3 result;
			DMatrix3.Multiply(ref left, ref right, out result);
			return result;
		}

		public static Vector3Data operator *(DMatrix3 matrix, Vector3Data vector)
		{
			Vector3Data result;
			Vector3Data.Transform(ref vector, ref matrix, out result);
			return result;
		}
	}
}
