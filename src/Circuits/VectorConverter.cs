/*
 * Static conversions between the app's Vector3Data and RotationData, Unity's Vector3, and the
 * Geometry library's Vec3, Quat and Mat3, copying components in X, Y, Z, W order.
 */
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
		
		/// <summary>
		/// Builds a diagonal matrix from the vector, with zeros elsewhere, as used for inertia
		/// tensors. Example: (1,2,3) gives diag(1,2,3).
		/// </summary>
		public static Mat3 ToDk(Vec3 vector)
		{
			Mat3 uR = Mat3.Zero;
			uR.M11 = vector.X;
            uR.M22 = vector.Y;
            uR.M33 = vector.Z;
			return uR;
		}
		
		public static Vec3 ToDO(Vector3Data fc)
		{
			return new Vec3(fc.X, fc.Y, fc.Z);
		}
		
		public static Vector3Data ToFc(Vec3 vector)
		{
			return new Vector3Data(vector.X, vector.Y, vector.Z);
		}
		
		public static Quat ToDn(RotationData fb)
		{
			return new Quat(fb.X, fb.Y, fb.Z, fb.W);
		}
		
		public static RotationData ToFb(Quat dn)
		{
			return new RotationData(dn.X, dn.Y, dn.Z, dn.W);
		}
		
		public static Vec3 FromVector3(Vector3 vector3)
		{
			return new Vec3(vector3.x, vector3.y, vector3.z);
		}
		
		/// <summary>
		/// Converts a rotation matrix to a quaternion through Quat.CreateFromMatrix; ToDkFromFb
		/// does the reverse.
		/// </summary>
		public static RotationData ToFbFromDk(Mat3 drVar)
		{
			Quat dn = Quat.CreateFromMatrix(drVar);
			return new RotationData(dn.X, dn.Y, dn.Z, dn.W);
		}
		
		public static Mat3 ToDkFromFb(RotationData fb)
		{
			Quat dn = new Quat(fb.X, fb.Y, fb.Z, fb.W);
			Mat3 result = Mat3.CreateFromQuaternion(dn);
			return result;
		}
	}
}
