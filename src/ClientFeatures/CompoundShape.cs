using System.Collections.Generic;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Several shapes, each turned and placed in the body's frame; its parts are the children.
	/// </summary>
	public class CompoundShape : MultiShape
	{
		/// <summary>
		/// A child shape with its place in the compound.
		/// </summary>
		public class TransformedShape
		{
			private readonly Shape shape;

			public Mat3 Orientation;

			public Mat3 InverseOrientation;

			public Vec3 Position;

			public TransformedShape(Shape shape, Mat3 orientation, Vec3 position)
			{
				this.shape = shape;
				this.Orientation = orientation;
				this.InverseOrientation = Mat3.Transpose(orientation);
				this.Position = position;
			}

			public Shape Shape
			{
				get
				{
					return this.shape;
				}
			}
		}

		private readonly TransformedShape[] children;

		private TransformedShape current;

		public CompoundShape(List<TransformedShape> children)
		{
			this.children = children.ToArray();
			Vec3 center;
			Mat3 inertia;
			Shape.CalculateMassInertia(this, out center, out inertia);
		}

		public override int Prepare(ref BoundingBox box)
		{
			this.candidates.Clear();
			for (int i = 0; i < this.children.Length; i++)
			{
				BoundingBox childBox;
				this.children[i].Shape.GetBoundingBox(ref this.children[i].Orientation, out childBox);
				childBox.Min += this.children[i].Position;
				childBox.Max += this.children[i].Position;
				if (childBox.Intersects(ref box))
				{
					this.candidates.Add(i);
				}
			}
			return this.candidates.Count;
		}

		public override void SetCurrentShape(int index)
		{
			this.current = this.children[this.candidates[index]];
			Vec3 center;
			this.current.Shape.SupportCenter(out center);
			Vec3.Transform(ref center, ref this.current.Orientation, out center);
			this.geometricCenter = center + this.current.Position;
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			if (this.current == null)
			{
				result = Vec3.Zero;
				return;
			}
			Vec3 local;
			Vec3.TransposedTransform(ref direction, ref this.current.Orientation, out local);
			this.current.Shape.SupportMapping(ref local, out result);
			Vec3.Transform(ref result, ref this.current.Orientation, out result);
			result += this.current.Position;
		}

		public override void GetBoundingBox(ref Mat3 orientation, out BoundingBox box)
		{
			box = BoundingBox.Empty;
			for (int i = 0; i < this.children.Length; i++)
			{
				Mat3 childOrientation = this.children[i].Orientation * orientation;
				BoundingBox childBox;
				this.children[i].Shape.GetBoundingBox(ref childOrientation, out childBox);
				Vec3 offset;
				Vec3.Transform(ref this.children[i].Position, ref orientation, out offset);
				childBox.Min += offset;
				childBox.Max += offset;
				box = BoundingBox.Merge(box, childBox);
			}
		}

		protected override void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			mass = 0f;
			centerOfMass = Vec3.Zero;
			inertia = Mat3.Zero;
			for (int i = 0; i < this.children.Length; i++)
			{
				TransformedShape child = this.children[i];
				Vec3 childCenter;
				Mat3 childInertia;
				float childMass = Shape.CalculateMassInertia(child.Shape, out childCenter, out childInertia);
				Mat3 turned = Mat3.Transpose(child.Orientation) * childInertia * child.Orientation;
				Vec3 p = child.Position;
				Mat3 shift = new Mat3(p.Y * p.Y + p.Z * p.Z, -p.X * p.Y, -p.X * p.Z, -p.X * p.Y, p.X * p.X + p.Z * p.Z, -p.Y * p.Z, -p.X * p.Z, -p.Y * p.Z, p.X * p.X + p.Y * p.Y);
				inertia = Mat3.Add(inertia, Mat3.Add(turned, Mat3.Scale(shift, childMass)));
				centerOfMass += p * childMass;
				mass += childMass;
			}
			if (mass > 0f)
			{
				centerOfMass = centerOfMass * (1f / mass);
			}
		}

		protected override MultiShape CreateWorkingCopy()
		{
			return new CompoundShape(new List<TransformedShape>(this.children));
		}

		protected override bool RaycastCurrent(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			Vec3 localOrigin = origin - this.current.Position;
			Vec3.TransposedTransform(ref localOrigin, ref this.current.Orientation, out localOrigin);
			Vec3 localDelta;
			Vec3.TransposedTransform(ref delta, ref this.current.Orientation, out localDelta);
			bool hit = this.current.Shape.Raycast(ref localOrigin, ref localDelta, out fraction, out normal);
			if (hit)
			{
				Vec3.Transform(ref normal, ref this.current.Orientation, out normal);
			}
			return hit;
		}
	}
}
