using AssetStreaming;
using Geometry;
using UnityEngine;

namespace Circuits
{
	public class VectorConverter
	{
		public VectorConverter()
		{
		}
		
		public static Dk ToDk(DO vector)
		{
			Dk uR = Dk.uR;
			uR.uM = vector.VJ;
            uR.uO = vector.Vj;
            uR.uQ = vector.VK;
			return uR;
		}
		
		public static DO ToDO(Vector3Data fc)
		{
			return new DO(fc.X, fc.Y, fc.Z);
		}
		
		public static Vector3Data ToFc(DO vector)
		{
			return new Vector3Data(vector.VJ, vector.Vj, vector.VK);
		}
		
		public static Dn ToDn(RotationData fb)
		{
			return new Dn(fb.afr, fb.afS, fb.afs, fb.afR);
		}
		
		public static RotationData ToFb(Dn dn)
		{
			return new RotationData(dn.Vf, dn.VG, dn.Vg, dn.VH);
		}
		
		public static DO FromVector3(Vector3 vector3)
		{
			return new DO(vector3.x, vector3.y, vector3.z);
		}
		
		public static RotationData ToFbFromDk(Dk drVar)
		{
			Dn dn = Dn.A(drVar);
			return new RotationData(dn.Vf, dn.VG, dn.Vg, dn.VH);
		}
		
		public static Dk ToDkFromFb(RotationData fb)
		{
			Dn dn = new Dn(fb.afr, fb.afS, fb.afs, fb.afR);
			Dk result = Dk.A(dn);
			return result;
		}
	}
}
