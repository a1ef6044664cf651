/*
 * Returns the diagonal of its mesh's inertia matrix from Shape.CalculateMassInertia as a vector,
 * ignoring the float argument.
 */
using AssetStreaming;
using ClientFeatures;
using Geometry;

namespace Circuits
{
	public class MeshShape : CollisionShape
	{
        public Shape Mesh;

		public MeshShape()
		{
		}
		
		public override Vector3Data GetSupportPoint(float f)
		{
			Mat3 a;
            Vec3 n;
            Shape.CalculateMassInertia(this.Mesh, out n, out a);
            return new Vector3Data(a.M11, a.M22, a.M33);
		}
	}
}
