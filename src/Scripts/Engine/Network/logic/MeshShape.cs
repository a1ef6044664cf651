using AssetStreaming;
using ClientFeatures;
using Geometry;

namespace Circuits
{
	public class MeshShape : CollisionShape
	{
        public cQ Mesh;

		public MeshShape()
		{
		}
		
		public override Vector3Data GetSupportPoint(float f)
		{
			Dk a;
            DO n;
            cQ.A(this.Mesh, out n, out a);
            return new Vector3Data(a.uM, a.uO, a.uQ);
		}
	}
}
