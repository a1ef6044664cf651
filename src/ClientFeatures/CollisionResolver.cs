/*
 * Base class for contact resolution between bodies. Subclasses supply pairing, raycasts, impulses
 * and solving. ResolvePair runs ContactDetector on the two shapes, passes each hit through the
 * optional contact filter, turns the hit into one point on each body, and raises the
 * contact-resolved handlers. A MultiShape is never tested whole: a working copy is prepared
 * against the other body's box expressed in the multi-shape's local frame, and each sub-shape it
 * reports is tested in turn. Handler lists are shared state, changed under an instance lock.
 */
using System.Runtime.CompilerServices;
using AssetStreaming;
using Json;

namespace ClientFeatures
{
	public abstract class CollisionResolver
	{
		/// <summary>
		/// Every construction calls CollisionSetup.Initialize, not just the first one.
		/// </summary>
		public CollisionResolver()
		{
			CollisionSetup.Initialize();
		}

		public abstract bool ShouldPair(Body body);

		public abstract void Resolve(Body body);

		public abstract bool ComputeContact(Vec3 origin, Vec3 direction, RaycastFilter filter, out Body body, out Vec3 normal, out float fraction);

		public abstract bool ComputeImpulse(Body body, Vec3 origin, Vec3 direction, out Vec3 normal, out float fraction);

		public abstract void SetSolving(bool solving);

		/// <summary>
		/// Synchronized locks on this instance, so adding and removing handlers serialize with each
		/// other. The Passes and Raise methods read the delegate fields without taking that lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddPairFilter(PairFilterHandler handler)
		{
			this.pairFilter += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemovePairFilter(PairFilterHandler handler)
		{
			this.pairFilter -= handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddContactFilter(ContactFilterHandler handler)
		{
			this.contactFilter += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveContactFilter(ContactFilterHandler handler)
		{
			this.contactFilter -= handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddContactResolved(ContactResolvedHandler handler)
		{
			this.contactResolved += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveContactResolved(ContactResolvedHandler handler)
		{
			this.contactResolved -= handler;
		}

		public bool GetResolveEnabled()
		{
			return this.ResolveEnabled;
		}

		public void SetResolveEnabled(bool enabled)
		{
			this.ResolveEnabled = enabled;
		}

		public bool GetPairEnabled()
		{
			return this.PairEnabled;
		}

		public void SetPairEnabled(bool enabled)
		{
			this.PairEnabled = enabled;
		}

		/// <summary>
		/// Three cases by shape kind: neither body is a MultiShape, both are, or exactly one is.
		/// Contact reporting is the same in each; only how candidate sub-shapes are chosen differs.
		/// </summary>
		public void ResolvePair(Body first, Body second)
		{
			bool firstIsMulti = first.GetShape() is MultiShape;
			bool secondIsMulti = second.GetShape() is MultiShape;
			Vec3 point;
			Vec3 normal;
			float penetration;
			if (!firstIsMulti && !secondIsMulti)
			{
				if (ContactDetector.Detect(first.GetShape(), second.GetShape(), ref first.Orientation, ref second.Orientation, ref first.Position, ref second.Position, out point, out normal, out penetration) && this.PassesContactFilter(first, second, ref point, ref normal, penetration))
				{
					Vec3 firstPoint;
					Vec3 secondPoint;
					this.FindContactPoints(first, second, first.GetShape(), second.GetShape(), ref point, ref normal, out firstPoint, out secondPoint);
					this.RaiseContactResolved(first, second, ref firstPoint, ref secondPoint, ref normal, penetration);
				}
			}
			else if (firstIsMulti && secondIsMulti)
			{
				// The pooled array must hold the 8 box corners, and it is returned on both the
				// early-exit path and the normal path.
				Vec3[] corners = BoundingBox.CornerPool.Rent();
				MultiShape firstMulti = first.GetShape() as MultiShape;
				MultiShape secondMulti = second.GetShape() as MultiShape;
				// Prepare and SetCurrentShape are called only on the objects returned here, and
				// each is handed back with ReturnWorkingCopy before the method leaves.
				firstMulti = firstMulti.CloneWorkingCopy();
				secondMulti = secondMulti.CloneWorkingCopy();
				BoundingBox secondBox = second.GetBoundingBox();
				secondBox.GetCorners(corners);
				// Moves second's world box corners into first's local frame: subtract first's
				// position, then rotate by its inverse orientation. FromPoints then rebuilds an
				// axis-aligned box around the rotated corners, which can be larger than the
				// original box.
				for (int i = 0; i < 8; i++)
				{
					Vec3.Subtract(ref corners[i], ref first.Position, out corners[i]);
					Vec3.Transform(ref corners[i], ref first.InverseOrientation, out corners[i]);
				}
				BoundingBox localBox = BoundingBox.FromPoints(corners);
				// Prepare returns how many sub-shapes are current for the given local box; that
				// count bounds the loops below.
				int firstCount = firstMulti.Prepare(ref localBox);
				BoundingBox firstBox = first.GetBoundingBox();
				firstBox.GetCorners(corners);
				for (int j = 0; j < 8; j++)
				{
					Vec3.Subtract(ref corners[j], ref second.Position, out corners[j]);
					Vec3.Transform(ref corners[j], ref second.InverseOrientation, out corners[j]);
				}
				localBox = BoundingBox.FromPoints(corners);
				int secondCount = secondMulti.Prepare(ref localBox);
				// If either side has no candidate sub-shapes, no pair can touch, so resources are
				// released and nothing is reported.
				if (firstCount == 0 || secondCount == 0)
				{
					BoundingBox.CornerPool.Return(corners);
					firstMulti.ReturnWorkingCopy();
					secondMulti.ReturnWorkingCopy();
					return;
				}
				// Every candidate pair is tested, so counts of 3 and 4 mean 12 detector calls and
				// up to 12 contacts raised.
				for (int k = 0; k < firstCount; k++)
				{
					firstMulti.SetCurrentShape(k);
					for (int l = 0; l < secondCount; l++)
					{
						secondMulti.SetCurrentShape(l);
						if (ContactDetector.Detect(firstMulti, secondMulti, ref first.Orientation, ref second.Orientation, ref first.Position, ref second.Position, out point, out normal, out penetration) && this.PassesContactFilter(first, second, ref point, ref normal, penetration))
						{
							Vec3 firstPoint;
							Vec3 secondPoint;
							this.FindContactPoints(first, second, firstMulti, secondMulti, ref point, ref normal, out firstPoint, out secondPoint);
							this.RaiseContactResolved(first, second, ref firstPoint, ref secondPoint, ref normal, penetration);
						}
					}
				}
				BoundingBox.CornerPool.Return(corners);
				firstMulti.ReturnWorkingCopy();
				secondMulti.ReturnWorkingCopy();
			}
			else
			{
				Body multiBody;
				Body otherBody;
				// Orders the pair so the multi-shape body is always passed as first, whatever
				// order the caller used. Filters and handlers see it that way round.
				if (second.GetShape() is MultiShape)
				{
					multiBody = second;
					otherBody = first;
				}
				else
				{
					otherBody = second;
					multiBody = first;
				}
				MultiShape multi = multiBody.GetShape() as MultiShape;
				multi = multi.CloneWorkingCopy();
				Vec3[] corners = BoundingBox.CornerPool.Rent();
				otherBody.GetBoundingBox().GetCorners(corners);
				for (int m = 0; m < 8; m++)
				{
					Vec3.Subtract(ref corners[m], ref multiBody.Position, out corners[m]);
					Vec3.Transform(ref corners[m], ref multiBody.InverseOrientation, out corners[m]);
				}
				BoundingBox localBox = BoundingBox.FromPoints(corners);
				int count = multi.Prepare(ref localBox);
				if (count == 0)
				{
					BoundingBox.CornerPool.Return(corners);
					multi.ReturnWorkingCopy();
					return;
				}
				for (int n = 0; n < count; n++)
				{
					multi.SetCurrentShape(n);
					if (ContactDetector.Detect(multi, otherBody.GetShape(), ref multiBody.Orientation, ref otherBody.Orientation, ref multiBody.Position, ref otherBody.Position, out point, out normal, out penetration) && this.PassesContactFilter(multiBody, otherBody, ref point, ref normal, penetration))
					{
						Vec3 firstPoint;
						Vec3 secondPoint;
						this.FindContactPoints(multiBody, otherBody, multi, otherBody.GetShape(), ref point, ref normal, out firstPoint, out secondPoint);
						// The contact points were already found with the detector's normal. Only
						// the reported normal is replaced by the sub-shape's own collision normal,
						// rotated to world space. Which flag is checked depends on whether the
						// sub-shape is a SurfaceShape or a MeshShape.
						if (this.PairEnabled && multi is SurfaceShape)
						{
							(multi as SurfaceShape).GetCollisionNormal(out normal);
							Vec3.Transform(ref normal, ref multiBody.Orientation, out normal);
						}
						else if (this.ResolveEnabled && multi is MeshShape)
						{
							(multi as MeshShape).GetCollisionNormal(out normal);
							Vec3.Transform(ref normal, ref multiBody.Orientation, out normal);
						}
						this.RaiseContactResolved(multiBody, otherBody, ref firstPoint, ref secondPoint, ref normal, penetration);
					}
				}
				BoundingBox.CornerPool.Return(corners);
				multi.ReturnWorkingCopy();
			}
		}

		/// <summary>
		/// Finds the deepest point of first along -normal and of second along +normal. It keeps
		/// only each point's distance along the normal and places both points on the line through
		/// point. Example: point (0,0,0), normal (0,1,0), support points (1,-0.2,3) and (2,0.3,0)
		/// give firstPoint (0,-0.2,0) and secondPoint (0,0.3,0).
		/// </summary>
		private void FindContactPoints(Body first, Body second, Shape firstShape, Shape secondShape, ref Vec3 point, ref Vec3 normal, out Vec3 firstPoint, out Vec3 secondPoint)
		{
			Vec3 negatedNormal;
			Vec3.Negate(ref normal, out negatedNormal);
			Vec3 firstSupport;
			this.GetSupportPoint(first, firstShape, ref negatedNormal, out firstSupport);
			Vec3 secondSupport;
			this.GetSupportPoint(second, secondShape, ref normal, out secondSupport);
			Vec3.Subtract(ref firstSupport, ref point, out firstSupport);
			Vec3.Subtract(ref secondSupport, ref point, out secondSupport);
			float firstDistance = Vec3.Dot(ref firstSupport, ref normal);
			float secondDistance = Vec3.Dot(ref secondSupport, ref normal);
			Vec3.Multiply(ref normal, firstDistance, out firstSupport);
			Vec3.Multiply(ref normal, secondDistance, out secondSupport);
			Vec3.Add(ref point, ref firstSupport, out firstPoint);
			Vec3.Add(ref point, ref secondSupport, out secondPoint);
		}

		/// <summary>
		/// The shape's support mapping works in local space. So the direction is rotated in by the
		/// inverse orientation, and the result is rotated out and offset by the body's position.
		/// </summary>
		private void GetSupportPoint(Body body, Shape shape, ref Vec3 direction, out Vec3 result)
		{
			Vec3.Transform(ref direction, ref body.InverseOrientation, out result);
			shape.SupportMapping(ref result, out result);
			Vec3.Transform(ref result, ref body.Orientation, out result);
			Vec3.Add(ref result, ref body.Position, out result);
		}

		/// <summary>
		/// True only when each body is non-static or active. A single static body that is inactive
		/// makes the pair unsolvable.
		/// </summary>
		public bool IsSolvable(Body first, Body second)
		{
			return (!first.IsStatic || first.IsActive()) && (!second.IsStatic || second.IsActive());
		}

		/// <summary>
		/// Axis-aligned overlap test with inclusive bounds. Boxes that merely touch, for example
		/// first.Max.X equal to second.Min.X, count as overlapping.
		/// </summary>
		public bool OverlapsBounds(Body first, Body second)
		{
			return first.Bounds.Max.X >= second.Bounds.Min.X && first.Bounds.Min.X <= second.Bounds.Max.X && first.Bounds.Max.Y >= second.Bounds.Min.Y && first.Bounds.Min.Y <= second.Bounds.Max.Y && first.Bounds.Max.Z >= second.Bounds.Min.Z && first.Bounds.Min.Z <= second.Bounds.Max.Z;
		}

		/// <summary>
		/// With no handler every pair passes. With several handlers, a multicast delegate call
		/// returns only the last handler's result.
		/// </summary>
		public bool PassesPairFilter(Body first, Body second)
		{
			return this.pairFilter == null || this.pairFilter(first, second);
		}

		public bool PassesContactFilter(Body first, Body second, ref Vec3 point, ref Vec3 normal, float penetration)
		{
			return this.contactFilter == null || this.contactFilter(first, second, ref point, ref normal, penetration);
		}

		protected void RaiseContactResolved(Body first, Body second, ref Vec3 firstPoint, ref Vec3 secondPoint, ref Vec3 normal, float penetration)
		{
			if (this.contactResolved != null)
			{
				this.contactResolved(first, second, firstPoint, secondPoint, normal, penetration);
			}
		}

		/// <summary>
		/// Public flag with a default of false.
		/// </summary>
		public bool Enabled;

		/// <summary>
		/// Both flags default to true. ResolvePair reads them only to decide whether a surface or
		/// mesh sub-shape's own normal replaces the detected one.
		/// </summary>
		internal bool PairEnabled = true;

		internal bool ResolveEnabled = true;

		private PairFilterHandler pairFilter;

		private ContactFilterHandler contactFilter;

		private ContactResolvedHandler contactResolved;

		/// <summary>
		/// Pooled holder for an ordered pair of bodies.
		/// </summary>
		protected class ContactPair
		{
			public ContactPair()
			{
			}

			public static ObjectPool<CollisionResolver.ContactPair> Pool = new ObjectPool<CollisionResolver.ContactPair>();

			public Body First;

			public Body Second;
		}
	}
}
