using System;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// A touching point between two bodies, solved with impulses: along the normal it keeps them apart (and bounces),
	/// along the surface it applies friction.
	/// </summary>
	public class Contact
	{
		public static readonly ObjectPool<Contact> Pool = new ObjectPool<Contact>();

		public Body Body1;

		public Body Body2;

		public Vec3 Point1;

		public Vec3 Point2;

		/// <summary>
		/// Unit normal pointing from the first body towards the second.
		/// </summary>
		public Vec3 Normal;

		public float Penetration;

		private Vec3 relative1;

		private Vec3 relative2;

		private Vec3 tangent;

		private float massNormal;

		private float massTangent;

		private float restitutionBias;

		private float friction;

		private float accumulatedNormal;

		private float accumulatedTangent;

		private ContactSettings settings;

		public void Initialize(Body body1, Body body2, Vec3 point1, Vec3 point2, Vec3 normal, float penetration, ContactSettings settings)
		{
			this.Body1 = body1;
			this.Body2 = body2;
			this.Point1 = point1;
			this.Point2 = point2;
			this.Normal = normal;
			this.Normal.Normalize();
			this.Penetration = penetration;
			this.settings = settings;
			this.accumulatedNormal = 0f;
			this.accumulatedTangent = 0f;
		}

		private Vec3 RelativeVelocity()
		{
			Vec3 velocity2 = this.Body2.linearVelocity + Vec3.Cross(this.Body2.angularVelocity, this.relative2);
			Vec3 velocity1 = this.Body1.linearVelocity + Vec3.Cross(this.Body1.angularVelocity, this.relative1);
			return velocity2 - velocity1;
		}

		private float EffectiveMass(Vec3 direction)
		{
			Mat3 inverse1 = this.Body1.InverseInertiaWorld;
			Mat3 inverse2 = this.Body2.InverseInertiaWorld;
			Vec3 arm1 = Vec3.Cross(this.relative1, direction);
			Vec3.Transform(ref arm1, ref inverse1, out arm1);
			Vec3 arm2 = Vec3.Cross(this.relative2, direction);
			Vec3.Transform(ref arm2, ref inverse2, out arm2);
			float k = this.Body1.InverseMass + this.Body2.InverseMass + Vec3.Dot(Vec3.Cross(arm1, this.relative1), direction) + Vec3.Dot(Vec3.Cross(arm2, this.relative2), direction);
			return (k > 0f) ? (1f / k) : 0f;
		}

		public void PrepareForIteration(float timeStep)
		{
			this.relative1 = this.Point1 - this.Body1.GetWorldCenterOfMass();
			this.relative2 = this.Point2 - this.Body2.GetWorldCenterOfMass();
			this.massNormal = this.EffectiveMass(this.Normal);
			Vec3 relativeVelocity = this.RelativeVelocity();
			float normalVelocity = Vec3.Dot(ref relativeVelocity, ref this.Normal);
			this.tangent = relativeVelocity - this.Normal * normalVelocity;
			if (this.tangent.LengthSquared() > 1E-10f)
			{
				this.tangent.Normalize();
				this.massTangent = this.EffectiveMass(this.tangent);
			}
			else
			{
				this.tangent = Vec3.Zero;
				this.massTangent = 0f;
			}
			SurfaceMaterial material1 = this.Body1.GetMaterial();
			SurfaceMaterial material2 = this.Body2.GetMaterial();
			float restitution = Math.Max(material1.Restitution, material2.Restitution);
			this.restitutionBias = (normalVelocity < -1f) ? (-restitution * normalVelocity) : 0f;
			bool sliding = this.tangent.LengthSquared() > 0f && Math.Abs(Vec3.Dot(relativeVelocity, this.tangent)) > 0.1f;
			this.friction = sliding ? ((material1.KineticFriction + material2.KineticFriction) * 0.5f) : ((material1.StaticFriction + material2.StaticFriction) * 0.5f);
		}

		public void Iterate()
		{
			Vec3 relativeVelocity = this.RelativeVelocity();
			float normalVelocity = Vec3.Dot(ref relativeVelocity, ref this.Normal);
			float impulse = this.massNormal * (-normalVelocity + this.restitutionBias);
			float previous = this.accumulatedNormal;
			this.accumulatedNormal = Math.Max(previous + impulse, 0f);
			impulse = this.accumulatedNormal - previous;
			this.Apply(this.Normal * impulse);
			if (this.massTangent <= 0f)
			{
				return;
			}
			relativeVelocity = this.RelativeVelocity();
			float tangentVelocity = Vec3.Dot(ref relativeVelocity, ref this.tangent);
			float tangentImpulse = -this.massTangent * tangentVelocity;
			float limit = this.friction * this.accumulatedNormal;
			previous = this.accumulatedTangent;
			this.accumulatedTangent = Math.Max(-limit, Math.Min(limit, previous + tangentImpulse));
			tangentImpulse = this.accumulatedTangent - previous;
			this.Apply(this.tangent * tangentImpulse);
		}

		/// <summary>
		/// Moves the bodies apart by a share of the penetration beyond the allowed one, leaving their speeds as they are.
		/// </summary>
		public void Separate()
		{
			float inverseMass1 = (this.Body1.IsStatic || !this.Body1.IsActive()) ? 0f : this.Body1.InverseMass;
			float inverseMass2 = (this.Body2.IsStatic || !this.Body2.IsActive()) ? 0f : this.Body2.InverseMass;
			float depth = this.Penetration - this.settings.AllowedPenetration;
			if (depth <= 0f || inverseMass1 + inverseMass2 <= 0f)
			{
				return;
			}
			Vec3 push = this.Normal * (this.settings.BiasFactor * depth / (inverseMass1 + inverseMass2));
			this.Body1.Position -= push * inverseMass1;
			this.Body2.Position += push * inverseMass2;
		}

		private void Apply(Vec3 impulse)
		{
			this.Body1.ApplyImpulse(-impulse, this.relative1);
			this.Body2.ApplyImpulse(impulse, this.relative2);
		}
	}
}
