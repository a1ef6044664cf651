using System;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Convex collision shape of the rigid-body physics, described by its support mapping (the farthest point in a direction), in the body's frame.
	/// </summary>
	public abstract class Shape
	{
		protected Mat3 inertia = Mat3.Identity;

		protected float mass = 1f;

		protected Vec3 geometricCenter = Vec3.Zero;

		/// <summary>
		/// The point of the shape farthest along the direction.
		/// </summary>
		public abstract void SupportMapping(ref Vec3 direction, out Vec3 result);

		/// <summary>
		/// A point inside the shape.
		/// </summary>
		public virtual void SupportCenter(out Vec3 center)
		{
			center = this.geometricCenter;
		}

		/// <summary>
		/// Bounds of the shape turned by the orientation (about its origin).
		/// </summary>
		public virtual void GetBoundingBox(ref Mat3 orientation, out BoundingBox box)
		{
			Vec3 axis;
			Vec3 direction;
			Vec3 support;
			box = default(BoundingBox);
			for (int i = 0; i < 3; i++)
			{
				axis = new Vec3((i == 0) ? 1f : 0f, (i == 1) ? 1f : 0f, (i == 2) ? 1f : 0f);
				Vec3.TransposedTransform(ref axis, ref orientation, out direction);
				this.SupportMapping(ref direction, out support);
				Vec3.Transform(ref support, ref orientation, out support);
				float max = Vec3.Dot(ref support, ref axis);
				Vec3.Negate(ref direction, out direction);
				this.SupportMapping(ref direction, out support);
				Vec3.Transform(ref support, ref orientation, out support);
				float min = Vec3.Dot(ref support, ref axis);
				if (i == 0)
				{
					box.Min.X = min;
					box.Max.X = max;
				}
				else if (i == 1)
				{
					box.Min.Y = min;
					box.Max.Y = max;
				}
				else
				{
					box.Min.Z = min;
					box.Max.Z = max;
				}
			}
		}

		/// <summary>
		/// Mass (for unit density), centre of mass and inertia of the shape; the shape keeps them for its body.
		/// </summary>
		public static float CalculateMassInertia(Shape shape, out Vec3 centerOfMass, out Mat3 inertia)
		{
			shape.ComputeMassInertia(out shape.mass, out centerOfMass, out shape.inertia);
			inertia = shape.inertia;
			return shape.mass;
		}

		/// <summary>
		/// Default: a solid box of the shape's bounds.
		/// </summary>
		protected virtual void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			Mat3 identity = Mat3.Identity;
			BoundingBox box;
			this.GetBoundingBox(ref identity, out box);
			Vec3 size = box.Max - box.Min;
			mass = Math.Max(size.X * size.Y * size.Z, 1E-06f);
			centerOfMass = (box.Min + box.Max) * 0.5f;
			inertia = new Mat3(mass / 12f * (size.Y * size.Y + size.Z * size.Z), 0f, 0f, 0f, mass / 12f * (size.X * size.X + size.Z * size.Z), 0f, 0f, 0f, mass / 12f * (size.X * size.X + size.Y * size.Y));
		}

		/// <summary>
		/// Ray against the shape in its own frame: origin + fraction * delta is the first point hit, normal the surface normal there.
		/// The default marches along the part of the ray within the shape's bounds testing whether the point is inside the shape, then
		/// narrows the crossing down.
		/// </summary>
		public virtual bool Raycast(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			fraction = 0f;
			normal = Vec3.Zero;
			Mat3 identity = Mat3.Identity;
			BoundingBox box;
			this.GetBoundingBox(ref identity, out box);
			Vec3 size = box.Max - box.Min;
			float smallest = Math.Max(Math.Min(size.X, Math.Min(size.Y, size.Z)), 0.01f);
			float length = delta.Length();
			if (length <= 0f)
			{
				return false;
			}
			float margin = smallest * 0.01f;
			float enter = 0f;
			float exit = 1f;
			if (!Shape.ClipToSlab(origin.X, delta.X, box.Min.X - margin, box.Max.X + margin, ref enter, ref exit) || !Shape.ClipToSlab(origin.Y, delta.Y, box.Min.Y - margin, box.Max.Y + margin, ref enter, ref exit) || !Shape.ClipToSlab(origin.Z, delta.Z, box.Min.Z - margin, box.Max.Z + margin, ref enter, ref exit))
			{
				return false;
			}
			int steps = (int)Math.Min(Math.Ceiling((exit - enter) * length / (smallest * 0.25f)), 4096.0);
			float previous = enter;
			for (int i = 0; i <= steps; i++)
			{
				float t = enter + (exit - enter) * (float)i / (float)Math.Max(steps, 1);
				if (this.ContainsPoint(origin + delta * t))
				{
					if (i == 0 && enter <= 0f)
					{
						return false;
					}
					float outside = previous;
					float inside = t;
					for (int j = 0; j < 24; j++)
					{
						float middle = (outside + inside) * 0.5f;
						if (this.ContainsPoint(origin + delta * middle))
						{
							inside = middle;
						}
						else
						{
							outside = middle;
						}
					}
					fraction = inside;
					Vec3 direction = -delta;
					direction.Normalize();
					Vec3 center;
					this.SupportCenter(out center);
					normal = origin + delta * inside - center;
					if (normal.IsNearlyZero())
					{
						normal = direction;
					}
					normal.Normalize();
					return true;
				}
				previous = t;
			}
			return false;
		}

		/// <summary>
		/// Narrows the ray's span [enter, exit] to where it lies between min and max on one axis; false when nothing is left.
		/// </summary>
		private static bool ClipToSlab(float origin, float delta, float min, float max, ref float enter, ref float exit)
		{
			if (Math.Abs(delta) < 1E-12f)
			{
				return origin >= min && origin <= max;
			}
			float first = (min - origin) / delta;
			float second = (max - origin) / delta;
			enter = Math.Max(enter, Math.Min(first, second));
			exit = Math.Min(exit, Math.Max(first, second));
			return enter <= exit;
		}

		/// <summary>
		/// Whether the point (in the shape's frame) lies inside the shape.
		/// </summary>
		public bool ContainsPoint(Vec3 point)
		{
			PointShape probe = new PointShape(point);
			Mat3 identity = Mat3.Identity;
			Vec3 origin = Vec3.Zero;
			Vec3 contact;
			Vec3 normal;
			float penetration;
			return ContactDetector.Detect(this, probe, ref identity, ref identity, ref origin, ref origin, out contact, out normal, out penetration);
		}
	}
}
