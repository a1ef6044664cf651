using System;

namespace AppControl
{
	/// <summary>
	/// Single precision maths helpers used by the simulation code.
	/// </summary>
	public static class MathUtil
	{
		public static float Abs(float value)
		{
			return Math.Abs(value);
		}

		public static float Sign(float value)
		{
			return Math.Sign(value);
		}

		public static float Min(float first, float second)
		{
			return (first < second) ? first : second;
		}

		public static float Max(float first, float second)
		{
			return (first > second) ? first : second;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Sqrt(float value)
		{
			return (float)Math.Sqrt(value);
		}

		public static float InvSqrt(float value)
		{
			return 1f / (float)Math.Sqrt(value);
		}

		public static float Sin(float angle)
		{
			return (float)Math.Sin(angle);
		}

		public static float Cos(float angle)
		{
			return (float)Math.Cos(angle);
		}

		public static float Tan(float angle)
		{
			return (float)Math.Tan(angle);
		}

		public static float Acos(float value)
		{
			return (float)Math.Acos(Clamp(value, -1f, 1f));
		}

		public static float Atan(float value)
		{
			return (float)Math.Atan(value);
		}

		public static float Atan2(float y, float x)
		{
			return (float)Math.Atan2(y, x);
		}

		public static float Pow(float value, float exponent)
		{
			return (float)Math.Pow(value, exponent);
		}

		public static float Exponentiate(float value, float exponent)
		{
			return (float)Math.Pow(value, exponent);
		}

		public static float Exp(float value)
		{
			return (float)Math.Exp(value);
		}

		public static float Floor(float value)
		{
			return (float)Math.Floor(value);
		}

		/// <summary>
		/// Remainder of value / divisor, with the sign of the value (as the % operator).
		/// </summary>
		public static float Mod(float value, float divisor)
		{
			return value % divisor;
		}

		public static float Lerp(float from, float to, float amount)
		{
			return from + (to - from) * amount;
		}

		/// <summary>
		/// True when the two values lie on different sides of zero.
		/// </summary>
		public static bool SignChanged(float previous, float current)
		{
			return (previous < 0f && current > 0f) || (previous > 0f && current < 0f);
		}

		/// <summary>
		/// Smooth S-shaped ramp (0 to 1) driven by the further advanced of two progress values.
		/// </summary>
		public static float CalcSCurve(float progress, float otherProgress)
		{
			float t = Clamp(Max(progress, otherProgress), 0f, 1f);
			return t * t * (3f - 2f * t);
		}
	}
}
