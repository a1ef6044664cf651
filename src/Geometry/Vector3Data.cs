/*
 * Provides a protobuf-serializable three-component float vector and a pose holder that keeps the
 * last two position and rotation samples for interpolation. Vector3Data carries X, Y and Z as
 * protobuf members 1 to 3, converts to and from UnityEngine.Vector3, and offers its arithmetic
 * both as by-value methods and as ref/out overloads, with most by-value forms and operators
 * forwarding to the ref overload. DoubleBufferedPose keeps vectors and RotationData values in
 * one-slot or two-slot arrays. Update swaps which slot is current so the prior sample survives,
 * and the Sample methods blend previous toward current. The Set methods write every slot and raise
 * the HasChanged or IsLocked flag, which only Reset clears.
 */
using System;

using AppControl;

using ProtoBuf;

using UnityEngine;

namespace Geometry
{
    /// <summary>
    /// Value type, so assignments and by-value parameters copy all three floats. The protobuf
    /// member numbers are the wire identity of X, Y and Z, so renumbering breaks data that is
    /// already serialized.
    /// </summary>
    [ProtoContract]
    public struct Vector3Data
    {
        /// <summary>
        /// Threshold compared against the squared length in IsNearZero, which avoids a square root.
        /// It is not the cutoff that NormalizeInPlace uses.
        /// </summary>
        private const float NearZeroSqrMagnitude = 1.4210854E-24f;

        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        [ProtoMember(3)]
        public float Z;

        public static readonly Vector3Data Forward;
        public static readonly Vector3Data Down;

        public static readonly Vector3Data Back;

        public static readonly Vector3Data Right;

        public static readonly Vector3Data Lowest;

        public static readonly Vector3Data Left;

        public static readonly Vector3Data Zero;
        public static readonly Vector3Data Highest;
        public static readonly Vector3Data One;
        public static readonly Vector3Data Up;
        /// <summary>
        /// Assigned in the static constructor to the same components as One. Unlike the public
        /// constants it is neither public nor readonly.
        /// </summary>
        internal static Vector3Data Identity;
        /// <summary>
        /// Copied from Zero in the static constructor, which must assign Zero before this line
        /// reads it.
        /// </summary>
        internal static Vector3Data Origin;

        public Vector3Data(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector3Data(float value)
        {
            this.X = value;
            this.Y = value;
            this.Z = value;
        }

        /// <summary>
        /// Taking the Unity vector by ref avoids copying it; the source is only read.
        /// </summary>
        public Vector3Data(ref UnityEngine.Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public Vector3Data(UnityEngine.Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public Vector3Data(Vector3Data other)
        {
            this.X = other.X;
            this.Y = other.Y;
            this.Z = other.Z;
        }

        /// <summary>
        /// Runs once before first use of the type and fills every named constant. Lowest and
        /// Highest put float.MinValue and float.MaxValue in all three components, which makes them
        /// usable as starting values for Min and Max accumulation.
        /// </summary>
        static Vector3Data()
        {
            Vector3Data.One = new Vector3Data(1f, 1f, 1f);
            Vector3Data.Zero = new Vector3Data(0f, 0f, 0f);
            Vector3Data.Right = new Vector3Data(1f, 0f, 0f);
            Vector3Data.Left = new Vector3Data(-1f, 0f, 0f);
            Vector3Data.Up = new Vector3Data(0f, 1f, 0f);
            Vector3Data.Down = new Vector3Data(0f, -1f, 0f);
            Vector3Data.Forward = new Vector3Data(0f, 0f, 1f);
            Vector3Data.Back = new Vector3Data(0f, 0f, -1f);
            Vector3Data.Lowest = new Vector3Data(float.MinValue);
            Vector3Data.Highest = new Vector3Data(float.MaxValue);
            Vector3Data.Identity = new Vector3Data(1f, 1f, 1f);
            Vector3Data.Origin = Vector3Data.Zero;
        }

        /// <summary>
        /// Maps 0, 1 and 2 to X, Y and Z. Any other index makes the getter return NaN rather than
        /// throw, and makes the setter do nothing, because none of its independent checks match.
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
                if (index == 2)
                {
                    return this.Z;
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
                if (index == 2)
                {
                    this.Z = value;
                }
            }
        }

        public Vector3Data Cross(Vector3Data other)
        {
            Vector3Data result;
            Vector3Data.Cross(ref this, ref other, out result);
            return result;
        }

        public float Dot(Vector3Data other)
        {
            return Vector3Data.Dot(ref this, ref other);
        }

        public UnityEngine.Vector3 ToVector3()
        {
            UnityEngine.Vector3 result;
            result.x = this.X;
            result.y = this.Y;
            result.z = this.Z;
            return result;
        }

        /// <summary>
        /// Rotates this vector about axis by angle, using the Rodrigues split. The component along
        /// the axis is kept, the perpendicular part is scaled by cos, and axis × this is added
        /// scaled by sin. The parallel term is a true projection only when axis has unit length.
        /// Example: this (1,0,0), axis (0,0,1), and an angle whose cosine is 0 and sine is 1 give
        /// parallel 0, a zeroed perpendicular part and cross (0,1,0), so the result is (0,1,0).
        /// </summary>
        public Vector3Data Blend(Vector3Data axis, float angle)
        {
            Vector3Data parallel = axis * Vector3Data.Dot(axis, this);
            Vector3Data perpendicular = this - parallel;
            Vector3Data cross = Vector3Data.Cross(axis, this);
            Vector3Data result = parallel + perpendicular * MathUtil.Cos(angle) + cross * MathUtil.Sin(angle);
            return result;
        }

        /// <summary>
        /// Overwrites all three components in place. DoubleBufferedPose.Update relies on this to
        /// fill an array slot without allocating.
        /// </summary>
        public void Set(ref UnityEngine.Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public void Set(ref Vector3Data other)
        {
            this.X = other.X;
            this.Y = other.Y;
            this.Z = other.Z;
        }

        public void Set(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public void Negate()
        {
            this.X = -this.X;
            this.Y = -this.Y;
            this.Z = -this.Z;
        }

        public static Vector3Data Negated(Vector3Data vector)
        {
            Vector3Data result;
            Vector3Data.Negate(ref vector, out result);
            return result;
        }

        /// <summary>
        /// The components are read into locals before result is written, so passing the same
        /// variable as vector and result still gives the right answer.
        /// </summary>
        public static void Negate(ref Vector3Data vector, out Vector3Data result)
        {
            float x = -vector.X;
            float y = -vector.Y;
            float z = -vector.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3Data Normalized(Vector3Data vector)
        {
            Vector3Data result;
            Vector3Data.Normalize(ref vector, out result);
            return result;
        }

        /// <summary>
        /// Returns the length before normalizing. Example: (3,0,4) has squared length 25 and length
        /// 5, so it becomes (0.6,0,0.8) and 5 is returned. A length at or below the cutoff sets the
        /// vector to zero and returns 0, so callers can test the return value for a degenerate
        /// input.
        /// </summary>
        public float NormalizeInPlace()
        {
            float sqrLength = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            float length = MathUtil.Sqrt(sqrLength);
            if (length > 1.1920929E-12f)
            {
                float inverseLength = 1f / length;
                this.X *= inverseLength;
                this.Y *= inverseLength;
                this.Z *= inverseLength;
            }
            else
            {
                length = 0f;
                this.X = 0f;
                this.Y = 0f;
                this.Z = 0f;
            }
            return length;
        }

        /// <summary>
        /// Guards only an exactly zero squared length, which yields (0,0,0). Any positive length,
        /// however small, is divided through, which differs from the cutoff in NormalizeInPlace.
        /// </summary>
        public static void Normalize(ref Vector3Data vector, out Vector3Data result)
        {
            float sqrLength = vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z;
            float inverseLength = (sqrLength > 0f) ? 1f / MathUtil.Sqrt(sqrLength) : 0f;
            result.X = vector.X * inverseLength;
            result.Y = vector.Y * inverseLength;
            result.Z = vector.Z * inverseLength;
        }

        public float SqrMagnitude()
        {
            float sqrLength = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            return sqrLength;
        }

        public float Magnitude()
        {
            float sqrLength = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            float length = MathUtil.Sqrt(sqrLength);
            return length;
        }

        /// <summary>
        /// Exchanges the two vectors one component at a time through a single temporary, without
        /// constructing a third vector.
        /// </summary>
        public static void Swap(ref Vector3Data first, ref Vector3Data second)
        {
            float temp = first.X;
            first.X = second.X;
            second.X = temp;
            temp = first.Y;
            first.Y = second.Y;
            second.Y = temp;
            temp = first.Z;
            first.Z = second.Z;
            second.Z = temp;
        }

        /// <summary>
        /// The amount is clamped to [0,1], so the result never passes either endpoint. Example:
        /// from (0,0,0), to (10,0,0) and amount 1.5 clamp to 1 and give (10,0,0); amount 0.25 gives
        /// (2.5,0,0).
        /// </summary>
        public static Vector3Data Lerp(Vector3Data from, Vector3Data to, float amount)
        {
            amount = MathUtil.Clamp(amount, 0f, 1f);
            Vector3Data result = from + (to - from) * amount;
            return result;
        }

        public static Vector3Data Scale(Vector3Data vector, float scale)
        {
            Vector3Data result;
            Vector3Data.Scale(ref vector, scale, out result);
            return result;
        }

        public static void Scale(ref Vector3Data vector, float scale, out Vector3Data result)
        {
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
            result.Z = vector.Z * scale;
        }

        public static Vector3Data Divide(Vector3Data vector, float divisor)
        {
            Vector3Data result;
            Vector3Data.Divide(ref vector, divisor, out result);
            return result;
        }

        /// <summary>
        /// The comparison is done in double, and -0 also counts as zero. A zero divisor fills every
        /// component with float.MaxValue instead of producing infinity or NaN. Otherwise the
        /// reciprocal is computed once and multiplied in.
        /// </summary>
        public static void Divide(ref Vector3Data vector, float divisor, out Vector3Data result)
        {
            if (divisor != 0.0)
            {
                float inverse = 1f / divisor;
                result.X = vector.X * inverse;
                result.Y = vector.Y * inverse;
                result.Z = vector.Z * inverse;
            }
            else
            {
                result.X = float.MaxValue;
                result.Y = float.MaxValue;
                result.Z = float.MaxValue;
            }
        }

        public static Vector3Data Cross(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Cross(ref left, ref right, out result);
            return result;
        }

        /// <summary>
        /// Right-handed component formula, computed into locals first so result may alias either
        /// input. Example: Right (1,0,0) × Up (0,1,0) gives (0·0−0·1, 0·0−1·0, 1·1−0·0) = (0,0,1),
        /// which is Forward.
        /// </summary>
        public static void Cross(ref Vector3Data left, ref Vector3Data right, out Vector3Data result)
        {
            float x = left.Y * right.Z - left.Z * right.Y;
            float y = left.Z * right.X - left.X * right.Z;
            float z = left.X * right.Y - left.Y * right.X;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// XOR of the three component hashes. Vectors that Equals treats as equal get the same
        /// hash, and swapping component values, such as (1,2,3) and (3,2,1), does not change it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode();
        }

        public static float Dot(Vector3Data left, Vector3Data right)
        {
            return Vector3Data.Dot(ref left, ref right);
        }

        public static float Dot(ref Vector3Data left, ref Vector3Data right)
        {
            float dot = left.X * right.X + left.Y * right.Y + left.Z * right.Z;
            return dot;
        }

        public static Vector3Data Add(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Add(ref left, ref right, out result);
            return result;
        }

        public static void Add(ref Vector3Data left, ref Vector3Data right, out Vector3Data result)
        {
            float x = left.X + right.X;
            float y = left.Y + right.Y;
            float z = left.Z + right.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3Data Subtract(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            float x = left.X - right.X;
            float y = left.Y - right.Y;
            float z = left.Z - right.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
            return result;
        }

        public static void Subtract(ref Vector3Data left, ref Vector3Data right, out Vector3Data result)
        {
            float x = left.X - right.X;
            float y = left.Y - right.Y;
            float z = left.Z - right.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// Each component goes through FloatFormatter, so number formatting is controlled there and
        /// not by the current culture here.
        /// </summary>
        public override string ToString()
        {
            return "X=" + FloatFormatter.Format(this.X) + " Y=" + FloatFormatter.Format(this.Y) + " Z=" + FloatFormatter.Format(this.Z);
        }

        /// <summary>
        /// Exact float comparison on every component with no tolerance. A component holding NaN
        /// makes the vector unequal to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Vector3Data))
            {
                return false;
            }
            Vector3Data other = (Vector3Data)obj;
            return this.X == other.X && this.Y == other.Y && this.Z == other.Z;
        }

        public static Vector3Data Min(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Min(ref left, ref right, out result);
            return result;
        }

        /// <summary>
        /// Component-wise, and each component is picked independently, so the result may mix values
        /// from both inputs. When a comparison is false, including with NaN, the right value is
        /// taken. Max below follows the same rule.
        /// </summary>
        public static void Min(ref Vector3Data left, ref Vector3Data right, out Vector3Data result)
        {
            result.X = ((left.X < right.X) ? left.X : right.X);
            result.Y = ((left.Y < right.Y) ? left.Y : right.Y);
            result.Z = ((left.Z < right.Z) ? left.Z : right.Z);
        }

        public static Vector3Data Max(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Max(ref left, ref right, out result);
            return result;
        }

        public static void Max(ref Vector3Data left, ref Vector3Data right, out Vector3Data result)
        {
            result.X = ((left.X > right.X) ? left.X : right.X);
            result.Y = ((left.Y > right.Y) ? left.Y : right.Y);
            result.Z = ((left.Z > right.Z) ? left.Z : right.Z);
        }

        public void SetZero()
        {
            this.X = 0f;
            this.Y = 0f;
            this.Z = 0f;
        }

        /// <summary>
        /// Tolerant check against the squared-length threshold, whereas IsZero requires the squared
        /// length to be exactly 0.
        /// </summary>
        public bool IsNearZero()
        {
            return this.SqrMagnitude() < NearZeroSqrMagnitude;
        }

        public bool IsZero()
        {
            return this.SqrMagnitude() == 0f;
        }

        public static Vector3Data Transform(Vector3Data vector, DMatrix3 matrix)
        {
            Vector3Data result;
            Vector3Data.Transform(ref vector, ref matrix, out result);
            return result;
        }

        /// <summary>
        /// Multiplies the vector on the left of the matrix. Output component n is the dot of
        /// (X,Y,Z) with M1n, M2n and M3n. Locals make it safe for result to alias vector.
        /// </summary>
        public static void Transform(ref Vector3Data vector, ref DMatrix3 matrix, out Vector3Data result)
        {
            float x = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31;
            float y = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32;
            float z = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3Data operator -(Vector3Data vector)
        {
            Vector3Data result;
            Vector3Data.Negate(ref vector, out result);
            return result;
        }

        /// <summary>
        /// % is the cross product and vector * vector is the dot product, so mind operator
        /// precedence when mixing them with + and -.
        /// </summary>
        public static Vector3Data operator %(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Cross(ref left, ref right, out result);
            return result;
        }

        public static float operator *(Vector3Data left, Vector3Data right)
        {
            return Vector3Data.Dot(ref left, ref right);
        }

        public static Vector3Data operator *(Vector3Data vector, float scale)
        {
            Vector3Data result;
            Vector3Data.Scale(ref vector, scale, out result);
            return result;
        }

        public static Vector3Data operator *(float scale, Vector3Data vector)
        {
            Vector3Data result;
            Vector3Data.Scale(ref vector, scale, out result);
            return result;
        }

        public static Vector3Data operator /(Vector3Data vector, float divisor)
        {
            Vector3Data result;
            Vector3Data.Divide(ref vector, divisor, out result);
            return result;
        }

        /// <summary>
        /// Divides the scalar by each component separately, with none of the zero handling in
        /// Divide. A zero component gives infinity, or NaN when the dividend is also zero.
        /// </summary>
        public static Vector3Data operator /(float dividend, Vector3Data vector)
        {
            Vector3Data result = new Vector3Data(dividend / vector.X, dividend / vector.Y, dividend / vector.Z);
            return result;
        }

        public static Vector3Data operator -(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            float x = left.X - right.X;
            float y = left.Y - right.Y;
            float z = left.Z - right.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
            return result;
        }

        public static Vector3Data operator +(Vector3Data left, Vector3Data right)
        {
            Vector3Data result;
            Vector3Data.Add(ref left, ref right, out result);
            return result;
        }

        public static bool operator ==(Vector3Data left, Vector3Data right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        /// <summary>
        /// Exact negation of ==, written component-wise, so a vector containing NaN is != to
        /// itself.
        /// </summary>
        public static bool operator !=(Vector3Data left, Vector3Data right)
        {
            return left.X != right.X || left.Y != right.Y || !(left.Z == right.Z);
        }
    }

    /// <summary>
    /// Holds the previous and current pose so a consumer can interpolate between them. Samples
    /// arrive through Update or Push, or are forced into every slot through Set, SetVector or
    /// SetRotation.
    /// </summary>
    public class DoubleBufferedPose
    {
        /// <summary>
        /// Two slots when double-buffered, one otherwise. currentIndex and previousIndex always
        /// index into these arrays.
        /// </summary>
        private readonly Vector3Data[] vectors;
        private readonly RotationData[] rotations;
        /// <summary>
        /// Starts at 0 while currentIndex starts at 1. Update reads this value to choose which slot
        /// to overwrite next. In single-buffered mode both indices stay 0.
        /// </summary>
        private uint previousIndex;
        private readonly bool doubleBuffered = true;
        private uint currentIndex = 1u;

        /// <summary>
        /// The field initializers assume double buffering. For a single buffer the constructor
        /// overrides currentIndex to 0, so every access hits the only slot.
        /// </summary>
        public DoubleBufferedPose(bool doubleBuffered)
        {
            this.doubleBuffered = doubleBuffered;
            int count = (!this.doubleBuffered) ? 1 : 2;
            this.vectors = new Vector3Data[count];
            this.rotations = new RotationData[count];
            for (int i = 0; i < count; i++)
            {
                this.vectors[i] = Vector3Data.Zero;
                this.rotations[i] = default(RotationData);
            }
            if (!this.doubleBuffered)
            {
                this.currentIndex = 0u;
            }
        }

        public bool HasChanged
        {
            get;
            private set;
        }

        public bool IsLocked
        {
            get;
            private set;
        }

        /// <summary>
        /// Copies nothing at all when the buffering modes differ. When they match, the arrays have
        /// equal length, so the element loops stay in bounds. Indices and both flags are copied
        /// too, so the copy samples exactly like the source.
        /// </summary>
        public void CopyFrom(DoubleBufferedPose other)
        {
            if (this.doubleBuffered != other.doubleBuffered)
            {
                return;
            }
            for (int i = 0; i < this.vectors.Length; i++)
            {
                this.vectors[i] = other.vectors[i];
            }
            for (int j = 0; j < this.rotations.Length; j++)
            {
                this.rotations[j] = other.rotations[j];
            }
            this.previousIndex = other.previousIndex;
            this.currentIndex = other.currentIndex;
            this.HasChanged = other.HasChanged;
            this.IsLocked = other.IsLocked;
        }

        /// <summary>
        /// Clears only the two flags. Stored vectors, rotations and indices keep their values.
        /// </summary>
        public void Reset()
        {
            this.HasChanged = false;
            this.IsLocked = false;
        }

        public Vector3Data CurrentVector()
        {
            return this.vectors[this.currentIndex];
        }

        /// <summary>
        /// Blends previous toward current with the amount clamped to [0,1]: 0 returns the previous
        /// sample, 1 returns the current one. Example: previous (0,0,0), current (10,0,0) and
        /// amount 0.25 give (2.5,0,0). Single-buffered poses ignore the amount.
        /// </summary>
        public Vector3Data SampleVector(float amount)
        {
            if (!this.doubleBuffered)
            {
                return this.vectors[this.currentIndex];
            }
            amount = Mathf.Max(amount, 0f);
            amount = Mathf.Min(amount, 1f);
            return this.vectors[this.previousIndex] * (1f - amount) + this.vectors[this.currentIndex] * amount;
        }

        public RotationData CurrentRotation()
        {
            return this.rotations[this.currentIndex];
        }

        /// <summary>
        /// Uses the same clamping and slot order as SampleVector, but leaves the blending to
        /// RotationData.Lerp.
        /// </summary>
        public RotationData SampleRotation(float amount)
        {
            if (!this.doubleBuffered)
            {
                return this.rotations[this.currentIndex];
            }
            amount = Mathf.Max(amount, 0f);
            amount = Mathf.Min(amount, 1f);
            return RotationData.Lerp(this.rotations[this.previousIndex], this.rotations[this.currentIndex], amount);
        }

        public void GetCurrent(out Vector3Data vector, out RotationData rotation)
        {
            vector = this.CurrentVector();
            rotation = this.CurrentRotation();
        }

        /// <summary>
        /// Passes one amount to both samplers, so position and rotation are taken at the same point
        /// between the two stored samples.
        /// </summary>
        public void Sample(out Vector3Data vector, out RotationData rotation, float amount)
        {
            vector = this.SampleVector(amount);
            rotation = this.SampleRotation(amount);
        }

        public void Push(Vector3Data vector, RotationData rotation)
        {
            this.Update(ref vector, ref rotation);
        }

        /// <summary>
        /// Swaps the roles of the two slots, so the old current becomes previous and the new sample
        /// overwrites what was previous. Example: starting at current 1 and previous 0, the first
        /// call writes slot 0 and makes slot 1 previous; the next call writes slot 1 again. Neither
        /// flag is touched. Set is called on the array element itself, so the stored struct is
        /// updated in place rather than a copy.
        /// </summary>
        public void Update(ref Vector3Data vector, ref RotationData rotation)
        {
            if (this.doubleBuffered)
            {
                if (this.previousIndex == 0u)
                {
                    this.currentIndex = 0u;
                    this.previousIndex = 1u;
                }
                else
                {
                    this.currentIndex = 1u;
                    this.previousIndex = 0u;
                }
            }
            this.vectors[this.currentIndex].Set(ref vector);
            this.rotations[this.currentIndex].Set(ref rotation);
        }

        /// <summary>
        /// Writes both slots, so any sample amount returns this vector and no blend from the old
        /// value occurs. Also sets HasChanged.
        /// </summary>
        public void SetVector(Vector3Data vector)
        {
            this.vectors[this.currentIndex] = vector;
            if (this.doubleBuffered)
            {
                this.vectors[this.previousIndex] = vector;
            }
            this.HasChanged = true;
        }

        /// <summary>
        /// Writes both slots like SetVector, but raises IsLocked rather than HasChanged.
        /// </summary>
        public void SetRotation(RotationData rotation)
        {
            this.rotations[this.currentIndex] = rotation;
            if (this.doubleBuffered)
            {
                this.rotations[this.previousIndex] = rotation;
            }
            this.IsLocked = true;
        }

        /// <summary>
        /// Calls both setters, so afterwards HasChanged and IsLocked are both true until Reset.
        /// </summary>
        public void Set(Vector3Data vector, RotationData rotation)
        {
            this.SetVector(vector);
            this.SetRotation(rotation);
        }
    }
}
