using System;

namespace AssetStreaming
{
	/// <summary>
	/// Vector of the rigid-body physics.
	/// </summary>
	public struct Vec3
	{
		public float X;

		public float Y;

		public float Z;

		public static readonly Vec3 Zero = new Vec3(0f, 0f, 0f);

		public static readonly Vec3 MinValue = new Vec3(float.MinValue, float.MinValue, float.MinValue);

		public static readonly Vec3 MaxValue = new Vec3(float.MaxValue, float.MaxValue, float.MaxValue);

		public Vec3(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public float LengthSquared()
		{
			return this.X * this.X + this.Y * this.Y + this.Z * this.Z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(this.LengthSquared());
		}

		public bool IsNearlyZero()
		{
			return this.LengthSquared() < 1E-12f;
		}

		public void Normalize()
		{
			float length = this.Length();
			if (length > 0f)
			{
				float inverse = 1f / length;
				this.X *= inverse;
				this.Y *= inverse;
				this.Z *= inverse;
			}
		}

		public static void Add(ref Vec3 left, ref Vec3 right, out Vec3 result)
		{
			result.X = left.X + right.X;
			result.Y = left.Y + right.Y;
			result.Z = left.Z + right.Z;
		}

		public static void Subtract(ref Vec3 left, ref Vec3 right, out Vec3 result)
		{
			result.X = left.X - right.X;
			result.Y = left.Y - right.Y;
			result.Z = left.Z - right.Z;
		}

		public static void Multiply(ref Vec3 vector, float scale, out Vec3 result)
		{
			result.X = vector.X * scale;
			result.Y = vector.Y * scale;
			result.Z = vector.Z * scale;
		}

		public static void Negate(ref Vec3 vector, out Vec3 result)
		{
			result.X = -vector.X;
			result.Y = -vector.Y;
			result.Z = -vector.Z;
		}

		public static float Dot(ref Vec3 left, ref Vec3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static float Dot(Vec3 left, Vec3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static void Cross(ref Vec3 left, ref Vec3 right, out Vec3 result)
		{
			float x = left.Y * right.Z - left.Z * right.Y;
			float y = left.Z * right.X - left.X * right.Z;
			float z = left.X * right.Y - left.Y * right.X;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		public static Vec3 Cross(Vec3 left, Vec3 right)
		{
			Vec3 result;
			Vec3.Cross(ref left, ref right, out result);
			return result;
		}

		/// <summary>
		/// v * M: turns a vector of a body's frame into the world frame when M is the body's orientation.
		/// </summary>
		public static void Transform(ref Vec3 vector, ref Mat3 matrix, out Vec3 result)
		{
			float x = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31;
			float y = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32;
			float z = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		/// <summary>
		/// v * transpose(M): the inverse of Transform for a rotation.
		/// </summary>
		public static void TransposedTransform(ref Vec3 vector, ref Mat3 matrix, out Vec3 result)
		{
			float x = vector.X * matrix.M11 + vector.Y * matrix.M12 + vector.Z * matrix.M13;
			float y = vector.X * matrix.M21 + vector.Y * matrix.M22 + vector.Z * matrix.M23;
			float z = vector.X * matrix.M31 + vector.Y * matrix.M32 + vector.Z * matrix.M33;
			result.X = x;
			result.Y = y;
			result.Z = z;
		}

		public static Vec3 Min(Vec3 left, Vec3 right)
		{
			return new Vec3(Math.Min(left.X, right.X), Math.Min(left.Y, right.Y), Math.Min(left.Z, right.Z));
		}

		public static Vec3 Max(Vec3 left, Vec3 right)
		{
			return new Vec3(Math.Max(left.X, right.X), Math.Max(left.Y, right.Y), Math.Max(left.Z, right.Z));
		}

		public static Vec3 operator +(Vec3 left, Vec3 right)
		{
			return new Vec3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vec3 operator -(Vec3 left, Vec3 right)
		{
			return new Vec3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}

		public static Vec3 operator -(Vec3 vector)
		{
			return new Vec3(-vector.X, -vector.Y, -vector.Z);
		}

		public static Vec3 operator *(Vec3 vector, float scale)
		{
			return new Vec3(vector.X * scale, vector.Y * scale, vector.Z * scale);
		}

		public static Vec3 operator *(float scale, Vec3 vector)
		{
			return new Vec3(vector.X * scale, vector.Y * scale, vector.Z * scale);
		}

		public override string ToString()
		{
			return "X=" + this.X + " Y=" + this.Y + " Z=" + this.Z;
		}
	}
}
