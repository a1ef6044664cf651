using AssetStreaming;
using App.Globals;
using Geometry;

namespace Circuits
{
	public class ShapeBody : PhysicsObject
	{
		public Df Body;
		
		private Dq bodyController;
		
		public ShapeBody(CollisionShape k, bool flag, Dq dqVar, bool flag2) : base(k, flag, flag2)
		{
			this.bodyController = dqVar;
            if (k is MeshShape)
            {
                MeshShape obj = k as MeshShape;
                if (obj is CompoundShape)
                {
                    CompoundShape obj1 = obj as CompoundShape;
                    if (obj1.Mesh == null)
                    {
                        obj1.Build();
                    }
                }
                if (obj is MeshOctreeShape)
                {
                    MeshOctreeShape obj2 = obj as MeshOctreeShape;
                    if (obj2.Mesh == null)
                    {
                        obj2.Build();
                    }
                }
                if (obj.Mesh != null)
                {
                    this.Body = new Df(obj.Mesh);
                    this.Body.B(base.IsTrigger());
                    this.Body.A(Df.DG.US);
                    if (this.GetSurface() != null || this.shape.surface != null)
                    {
                        this.Body.e().a((this.GetSurface() == null) ? this.shape.surface.Friction : this.GetSurface().Friction);
                    }
                }
                else
                {
                    Global.LogErrorMessage("jShape.mShape is null");
                }
            }
		}
		
		public override void A()
		{
			if (this.Body != null)
			{
				this.Body.a(true);
			}
		}

		public override void A(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.a(VectorConverter.ToDO(fcVar));
			}
		}

		public override void A(Vector3Data fcVar, Vector3Data fcVar2)
		{
			if (this.Body != null)
			{
                DO n = VectorConverter.ToDO(fcVar);
                DO n2 = n - this.Body.H();
                this.A(fcVar2);
                this.Body.B(DO.c(n2, VectorConverter.ToDO(fcVar2)));
			}
		}
		
		public override void a(Vector3Data fcVar, Vector3Data fcVar2)
		{
			if (this.Body != null)
			{
                this.Body.A(VectorConverter.ToDO(fcVar), VectorConverter.ToDO(fcVar2));
			}
		}

		public override Vector3Data a()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.g());
			}
			return Vector3Data.Zero;
		}

		public override float B()
		{
			if (this.Body != null)
			{
				return this.Body.l();
			}
			return 0f;
		}

		public override Vector3Data a(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                Vector3Data a = fcVar - VectorConverter.ToFc(this.Body.H());
                Vector3Data a2 = VectorConverter.ToFc(this.Body.G());
                Vector3Data a3 = VectorConverter.ToFc(this.Body.g());
                return a2 + Vector3Data.Cross(a3, a);
			}
			return Vector3Data.Zero;
		}
		
		protected override Vector3Data b()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.H());
			}
			return Vector3Data.Zero;
		}

		protected override RotationData C()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFbFromDk(this.Body.h());
			}
			return default(RotationData);
		}

		public override Vector3Data c()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.G());
			}
			return Vector3Data.Zero;
		}

		public override bool D()
		{
			return this.Body != null && this.Body.b();
		}

		public override void A(bool flag)
		{
			if (this.Body != null)
			{
				this.Body.c(flag);
			}
		}

		public override void B(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.C(VectorConverter.ToDO(fcVar));
			}
		}
		
		public override void A(float f)
		{
			if (this.Body != null)
			{
				this.Body.A(f);
			}
		}

		public override void b(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.D(VectorConverter.ToDO(fcVar));
			}
		}
		
		public override void A(float f, float f2)
		{
			if (this.Body != null)
			{
				this.Body.A(Df.DG.US);
				if (f2 > 0f)
				{
					this.Body.A(Df.DG.Us);
				}
				else if (f > 0f)
				{
					this.Body.A(Df.DG.UT);
				}
				this.bodyController.A(f2, f);
			}
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			if (this.Body != null)
			{
				this.Body.b(flag);
			}
		}
		
		public override void a(float f)
		{
			if (this.Body != null)
			{
				Vector3Data a = this.shape.GetSupportPoint(f);
                Dk k = VectorConverter.ToDk(VectorConverter.ToDO(a));
                this.Body.A(k, f, false);
			}
		}
		
		public override void A(float f, Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                Dk k = VectorConverter.ToDk(VectorConverter.ToDO(fcVar));
                this.Body.A(k, f, false);
			}
		}

		public override void AssignSurface(SurfaceData ilVar)
		{
			if (this.Body != null)
			{
				this.Body.e().a(ilVar.Friction);
				this.Body.e().B(ilVar.Friction);
			}
			base.AssignSurface(ilVar);
		}

		protected override void ApplyTransform(Vector3Data fcVar, RotationData fbVar)
		{
			if (this.Body == null)
			{
				return;
			}
            this.Body.c(VectorConverter.ToDO(fcVar));
            this.Body.A(VectorConverter.ToDkFromFb(fbVar));
		}

		protected override void C(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.c(VectorConverter.ToDO(fcVar));
			}
		}

		public override void B(float f)
		{
			if (this.Body != null)
			{
				this.Body.e().A(f);
			}
		}

		protected override void A(RotationData fbVar)
		{
			if (this.Body != null)
			{
                this.Body.A(VectorConverter.ToDkFromFb(fbVar));
			}
		}

		public override void c(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.b(VectorConverter.ToDO(fcVar));
			}
		}
	}
}
