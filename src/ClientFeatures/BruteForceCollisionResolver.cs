using System.Collections.Generic;
using AssetStreaming;
using Json;

namespace ClientFeatures
{
	/// <summary>
	/// Collision resolver that tests every pair of its bodies whose bounds overlap (fine for the few bodies of a race).
	/// </summary>
	public class BruteForceCollisionResolver : CollisionResolver
	{
		private readonly List<Body> bodies = new List<Body>();

		public BruteForceCollisionResolver()
		{
		}

		/// <summary>
		/// Takes the body out of collision resolution; false when it was not in it.
		/// </summary>
		public override bool ShouldPair(Body body)
		{
			return this.bodies.Remove(body);
		}

		/// <summary>
		/// Takes the body into collision resolution.
		/// </summary>
		public override void Resolve(Body body)
		{
			if (!this.bodies.Contains(body))
			{
				this.bodies.Add(body);
			}
		}

		/// <summary>
		/// Runs the pair tests over all bodies and raises a contact for each touching pair (always on this thread).
		/// </summary>
		public override void SetSolving(bool solving)
		{
			for (int i = 0; i < this.bodies.Count; i++)
			{
				Body first = this.bodies[i];
				for (int j = i + 1; j < this.bodies.Count; j++)
				{
					Body second = this.bodies[j];
					if (first.IsStatic && second.IsStatic)
					{
						continue;
					}
					if (!this.IsSolvable(first, second) || (!first.IsActive() && !second.IsActive()))
					{
						continue;
					}
					if (!this.OverlapsBounds(first, second) || !this.PassesPairFilter(first, second))
					{
						continue;
					}
					this.ResolvePair(first, second);
				}
			}
		}

		/// <summary>
		/// The nearest body hit by the ray from origin along direction (fraction 1 at origin + direction) that the filter accepts.
		/// </summary>
		public override bool ComputeContact(Vec3 origin, Vec3 direction, RaycastFilter filter, out Body body, out Vec3 normal, out float fraction)
		{
			body = null;
			normal = Vec3.Zero;
			fraction = float.MaxValue;
			for (int i = 0; i < this.bodies.Count; i++)
			{
				Body candidate = this.bodies[i];
				Vec3 candidateNormal;
				float candidateFraction;
				if (this.ComputeImpulse(candidate, origin, direction, out candidateNormal, out candidateFraction) && candidateFraction < fraction)
				{
					if (filter != null && !filter(candidate, candidateNormal, candidateFraction))
					{
						continue;
					}
					body = candidate;
					normal = candidateNormal;
					fraction = candidateFraction;
				}
			}
			return body != null;
		}

		/// <summary>
		/// The ray against one body.
		/// </summary>
		public override bool ComputeImpulse(Body body, Vec3 origin, Vec3 direction, out Vec3 normal, out float fraction)
		{
			normal = Vec3.Zero;
			fraction = 0f;
			Shape shape = body.GetShape();
			if (shape == null)
			{
				return false;
			}
			Vec3 localOrigin = origin - body.Position;
			Vec3.Transform(ref localOrigin, ref body.InverseOrientation, out localOrigin);
			Vec3 localDirection;
			Vec3.Transform(ref direction, ref body.InverseOrientation, out localDirection);
			if (!shape.Raycast(ref localOrigin, ref localDirection, out fraction, out normal))
			{
				return false;
			}
			Vec3.Transform(ref normal, ref body.Orientation, out normal);
			return true;
		}
	}
}
