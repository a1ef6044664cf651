using AppControl;

namespace HasOffers
{
	/// <summary>
	/// Tyre characteristics for TireModel: stiffnesses, load dependent friction and the shape of the force over combined slip.
	/// </summary>
	public class TireCurve
	{
		public float LateralStiffness = 30000f;

		public float LongitudinalStiffness = 40000f;

		public float BaseFriction = 1.1f;

		public float LoadSensitivity = 1E-05f;

		public float LongitudinalFrictionRatio = 1.1f;

		public float CurveShape = 1.9f;

		public float CurvePeak = 1f;

		public float SlipThreshold = 0.9f;

		/// <summary>
		/// Load added to the wheel's, so that a barely touching tyre still has a finite friction limit.
		/// </summary>
		public float LoadOffset = 50f;

		/// <summary>
		/// Normalized force at the combined slip: peak * sin(shape * atan(slip)), a magic-formula curve that rises, peaks and falls off.
		/// </summary>
		public float Evaluate(float slip, float shape, float peak)
		{
			return peak * MathUtil.Sin(shape * MathUtil.Atan(slip));
		}
	}
}
