/*
 * A two-component float vector that protobuf-net serializes through tags 1 and 2 on X and Y, and
 * that converts to and from Unity's Vector2. Most operations come in pairs. A by-value overload
 * copies its arguments and calls a ref/out overload that does the work, and the operators call
 * those same ref/out methods. Instance methods such as Normalize, Negate and Set change the struct
 * in place, while the static ones write a separate result.
 */
using ProtoBuf;
using UnityEngine;

namespace Geometry
{
	[ProtoContract]
	public struct FloatVector2
	{
		public FloatVector2(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		/// <summary>
		/// Puts the same value in both components, so new FloatVector2(2f) is (2, 2).
		/// </summary>
		public FloatVector2(float value)
		{
			this.X = value;
			this.Y = value;
		}

		public FloatVector2(Vector2 vector)
		{
			this.X = vector.x;
			this.Y = vector.y;
		}

		static FloatVector2()
		{
			One = new FloatVector2(1f, 1f);
			Zero = new FloatVector2(0f, 0f);
			Right = new FloatVector2(1f, 0f);
			Left = new FloatVector2(-1f, 0f);
			Up = new FloatVector2(0f, 1f);
			Down = new FloatVector2(0f, -1f);
			// float.MinValue is the most negative finite float, not the smallest positive one, so
			// this is a lower bound for Max-style accumulation.
			MinValue = new FloatVector2(float.MinValue);
			MaxValue = new FloatVector2(float.MaxValue);
			// OneCopy is internal and not readonly, unlike the public constants, so code in the
			// assembly can reassign it; ZeroCopy receives a copy of Zero's value.
			OneCopy = new FloatVector2(1f, 1f);
			ZeroCopy = Zero;
		}

		/// <summary>
		/// Index 0 maps to X and 1 to Y. Reading any other index returns NaN, and writing one is
		/// ignored, so out-of-range indexes never throw.
		/// </summary>
		public float this[int index]
		{
			get
			{
				if (index == 0)
				{
					return this.X;
				}
				if (index == 1)
				{
					return this.Y;
				}
				return float.NaN;
			}
			set
			{
				if (index == 0)
				{
					this.X = value;
				}
				if (index == 1)
				{
					this.Y = value;
				}
			}
		}

		public Vector2 ToVector2()
		{
			Vector2 result;
			result.x = this.X;
			result.y = this.Y;
			return result;
		}

		public void Set(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		public void Negate()
		{
			this.X = -this.X;
			this.Y = -this.Y;
		}

		public static FloatVector2 Negated(FloatVector2 vector)
		{
			FloatVector2 result;
			FloatVector2.Negated(ref vector, out result);
			return result;
		}

		/// <summary>
		/// Both components are read into locals before result is written, so the same variable can
		/// be passed as vector and result.
		/// </summary>
		public static void Negated(ref FloatVector2 vector, out FloatVector2 result)
		{
			float x = -vector.X;
			float y = -vector.Y;
			result.X = x;
			result.Y = y;
		}

		public static FloatVector2 Normalized(FloatVector2 vector)
		{
			FloatVector2 result;
			FloatVector2.Normalized(ref vector, out result);
			return result;
		}

		/// <summary>
		/// Returns the length the vector had before scaling. For (3, 4) the length is 5, the vector
		/// becomes (0.6, 0.8) and 5 is returned. A length at or below 1.1920929E-12 makes the
		/// vector (0, 0) and returns 0, so no huge inverse is applied.
		/// </summary>
		public float Normalize()
		{
			float lengthSquared = this.X * this.X + this.Y * this.Y;
			float length = AppControl.MathUtil.Sqrt(lengthSquared);
			if (length > 1.1920929E-12f)
			{
				float inverseLength = 1f / length;
				this.X *= inverseLength;
				this.Y *= inverseLength;
			}
			else
			{
				length = 0f;
				this.X = 0f;
				this.Y = 0f;
			}
			return length;
		}

		/// <summary>
		/// Divides by the length directly, without the small-length cutoff that Normalize applies.
		/// </summary>
		public static void Normalized(ref FloatVector2 vector, out FloatVector2 result)
		{
			float lengthSquared = vector.X * vector.X + vector.Y * vector.Y;
			float inverseLength = 1f / AppControl.MathUtil.Sqrt(lengthSquared);
			result.X = vector.X * inverseLength;
			result.Y = vector.Y * inverseLength;
		}

		public float LengthSquared()
		{
			float result = this.X * this.X + this.Y * this.Y;
			return result;
		}

		public float Length()
		{
			float lengthSquared = this.X * this.X + this.Y * this.Y;
			float result = AppControl.MathUtil.Sqrt(lengthSquared);
			return result;
		}

		/// <summary>
		/// Exchanges one component at a time through a single temporary; both arguments are ref, so
		/// the caller's variables change.
		/// </summary>
		public static void Swap(ref FloatVector2 first, ref FloatVector2 second)
		{
			float temp = first.X;
			first.X = second.X;
			second.X = temp;
			temp = first.Y;
			first.Y = second.Y;
			second.Y = temp;
		}

		public static FloatVector2 Scaled(FloatVector2 vector, float factor)
		{
			FloatVector2 result;
			FloatVector2.Scaled(ref vector, factor, out result);
			return result;
		}

		public static void Scaled(ref FloatVector2 vector, float factor, out FloatVector2 result)
		{
			result.X = vector.X * factor;
			result.Y = vector.Y * factor;
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"X=",
				FloatFormatter.Format(this.X),
				" Y=",
				FloatFormatter.Format(this.Y)
			});
		}

		public override bool Equals(object obj)
		{
			if (!(obj is FloatVector2))
			{
				return false;
			}
			FloatVector2 other = (FloatVector2)obj;
			return this.X == other.X && this.Y == other.Y;
		}

		public static FloatVector2 Max(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Max(ref first, ref second, out result);
			return result;
		}

		/// <summary>
		/// Works per component. The !(a &lt; b) form keeps first's component when the values are
		/// equal or when either one is NaN: (NaN, 2) and (1, 3) give (NaN, 3).
		/// </summary>
		public static void Max(ref FloatVector2 first, ref FloatVector2 second, out FloatVector2 result)
		{
			result.X = !(first.X < second.X) ? first.X : second.X;
			result.Y = !(first.Y < second.Y) ? first.Y : second.Y;
		}

		public static FloatVector2 Min(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Min(ref first, ref second, out result);
			return result;
		}

		/// <summary>
		/// Mirrors Max with !(a &gt; b), so ties and NaN comparisons also keep first's component.
		/// </summary>
		public static void Min(ref FloatVector2 first, ref FloatVector2 second, out FloatVector2 result)
		{
			result.X = !(first.X > second.X) ? first.X : second.X;
			result.Y = !(first.Y > second.Y) ? first.Y : second.Y;
		}

		public void SetZero()
		{
			this.X = 0f;
			this.Y = 0f;
		}

		/// <summary>
		/// Compares the squared length so no square root is needed. The threshold 1.4210854E-24 is
		/// the square of 1.1920929E-12, the same length cutoff Normalize uses.
		/// </summary>
		public bool IsNearZero()
		{
			return this.LengthSquared() < NearZeroThreshold;
		}

		public bool IsZero()
		{
			return this.LengthSquared() == 0f;
		}

		public static FloatVector2 Transform(FloatVector2 vector, DMatrix3 matrix)
		{
			FloatVector2 result;
			FloatVector2.Transform(ref vector, ref matrix, out result);
			return result;
		}

		/// <summary>
		/// Reads only M11, M12, M21 and M22 and treats the vector as a row multiplied on the left:
		/// x' = x*M11 + y*M21. No other matrix entry contributes.
		/// </summary>
		public static void Transform(ref FloatVector2 vector, ref DMatrix3 matrix, out FloatVector2 result)
		{
			// Computing both outputs before assigning keeps the call correct when result is the
			// same variable as vector. Otherwise the new X would feed into Y.
			float x = vector.X * matrix.M11 + vector.Y * matrix.M21;
			float y = vector.X * matrix.M12 + vector.Y * matrix.M22;
			result.X = x;
			result.Y = y;
		}

		public static float Dot(FloatVector2 first, FloatVector2 second)
		{
			return FloatVector2.Dot(ref first, ref second);
		}

		public static float Dot(ref FloatVector2 first, ref FloatVector2 second)
		{
			float result = first.X * second.X + first.Y * second.Y;
			return result;
		}

		public static FloatVector2 Add(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Add(ref first, ref second, out result);
			return result;
		}

		public static void Add(ref FloatVector2 first, ref FloatVector2 second, out FloatVector2 result)
		{
			float x = first.X + second.X;
			float y = first.Y + second.Y;
			result.X = x;
			result.Y = y;
		}

		public static FloatVector2 Subtract(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Subtract(ref first, ref second, out result);
			return result;
		}

		public static void Subtract(ref FloatVector2 first, ref FloatVector2 second, out FloatVector2 result)
		{
			float x = first.X - second.X;
			float y = first.Y - second.Y;
			result.X = x;
			result.Y = y;
		}

		public static FloatVector2 Cross(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Cross(ref first, ref second, out result);
			return result;
		}

		/// <summary>
		/// X holds the scalar 2D cross product x1*y2 - y1*x2, and Y holds its negation. (1, 0) and
		/// (0, 1) give X = 1 and Y = -1.
		/// </summary>
		public static void Cross(ref FloatVector2 first, ref FloatVector2 second, out FloatVector2 result)
		{
			float x = first.X * second.Y - first.Y * second.X;
			float y = first.Y * second.X - first.X * second.Y;
			result.X = x;
			result.Y = y;
		}

		/// <summary>
		/// XOR of the component hashes, so equal vectors hash alike; swapped pairs such as (a, b)
		/// and (b, a) also collide.
		/// </summary>
		public override int GetHashCode()
		{
			return this.X.GetHashCode() ^ this.Y.GetHashCode();
		}

		public static FloatVector2 operator -(FloatVector2 vector)
		{
			FloatVector2 result;
			FloatVector2.Negated(ref vector, out result);
			return result;
		}

		/// <summary>
		/// % is the Cross product, not a remainder.
		/// </summary>
		public static FloatVector2 operator %(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Cross(ref first, ref second, out result);
			return result;
		}

		/// <summary>
		/// Vector times vector gives the scalar Dot product, while the overloads with a float scale
		/// the vector.
		/// </summary>
		public static float operator *(FloatVector2 first, FloatVector2 second)
		{
			return FloatVector2.Dot(ref first, ref second);
		}

		public static FloatVector2 operator *(FloatVector2 vector, float factor)
		{
			FloatVector2 result;
			FloatVector2.Scaled(ref vector, factor, out result);
			return result;
		}

		public static FloatVector2 operator *(float factor, FloatVector2 vector)
		{
			FloatVector2 result;
			FloatVector2.Scaled(ref vector, factor, out result);
			return result;
		}

		public static FloatVector2 operator -(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Subtract(ref first, ref second, out result);
			return result;
		}

		public static FloatVector2 operator +(FloatVector2 first, FloatVector2 second)
		{
			FloatVector2 result;
			FloatVector2.Add(ref first, ref second, out result);
			return result;
		}

		/// <summary>
		/// Exact per-component comparison, consistent with Equals: a NaN component makes a vector
		/// unequal even to itself.
		/// </summary>
		public static bool operator ==(FloatVector2 first, FloatVector2 second)
		{
			return first.X == second.X && first.Y == second.Y;
		}

		public static bool operator !=(FloatVector2 first, FloatVector2 second)
		{
			return first.X != second.X || first.Y != second.Y;
		}

		private const float NearZeroThreshold = 1.4210854E-24f;

		[ProtoMember(1)]
		public float X;

		[ProtoMember(2)]
		public float Y;

		public static readonly FloatVector2 Down;

		public static readonly FloatVector2 Right;

		public static readonly FloatVector2 MaxValue;

		public static readonly FloatVector2 MinValue;

		public static readonly FloatVector2 One;

		public static readonly FloatVector2 Left;

		public static readonly FloatVector2 Up;

		public static readonly FloatVector2 Zero;

		internal static FloatVector2 OneCopy;

		internal static FloatVector2 ZeroCopy;
	}
}
