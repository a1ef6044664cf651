using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Narrow phase: whether two convex shapes overlap, found on their support mappings by Minkowski portal refinement
	/// (XenoCollide). The normal points from the second shape towards the first.
	/// </summary>
	public static class ContactDetector
	{
		public static int MaximumIterations = 34;

		public static float CollideEpsilon = 1E-04f;

		private static void SupportMapTransformed(Shape shape, ref Mat3 orientation, ref Vec3 position, ref Vec3 direction, out Vec3 result)
		{
			Vec3 local;
			Vec3.TransposedTransform(ref direction, ref orientation, out local);
			shape.SupportMapping(ref local, out result);
			Vec3.Transform(ref result, ref orientation, out result);
			Vec3.Add(ref result, ref position, out result);
		}

		public static bool Detect(Shape shape1, Shape shape2, ref Mat3 orientation1, ref Mat3 orientation2, ref Vec3 position1, ref Vec3 position2, out Vec3 point, out Vec3 normal, out float penetration)
		{
			Vec3 temp1;
			Vec3 temp2;
			Vec3 v01;
			Vec3 v02;
			Vec3 v0;
			Vec3 v11;
			Vec3 v12;
			Vec3 v1;
			Vec3 v21;
			Vec3 v22;
			Vec3 v2;
			Vec3 v31;
			Vec3 v32;
			Vec3 v3;
			Vec3 v41;
			Vec3 v42;
			Vec3 v4;
			Vec3 mn;
			point = Vec3.Zero;
			normal = Vec3.Zero;
			penetration = 0f;
			shape2.SupportCenter(out v02);
			Vec3.Transform(ref v02, ref orientation2, out v02);
			Vec3.Add(ref position2, ref v02, out v02);
			if (shape1 is MeshShape)
			{
				// Search from the triangle's point nearest the other shape: the contact is then found along the triangle's normal.
				Vec3.Subtract(ref v02, ref position1, out temp1);
				Vec3.TransposedTransform(ref temp1, ref orientation1, out temp1);
				((MeshShape)shape1).ClosestPoint(ref temp1, out v01);
			}
			else
			{
				shape1.SupportCenter(out v01);
			}
			Vec3.Transform(ref v01, ref orientation1, out v01);
			Vec3.Add(ref position1, ref v01, out v01);
			Vec3.Subtract(ref v02, ref v01, out v0);
			if (v0.IsNearlyZero())
			{
				v0 = new Vec3(1E-05f, 0f, 0f);
			}
			mn = v0;
			Vec3.Negate(ref v0, out normal);
			ContactDetector.SupportMapTransformed(shape1, ref orientation1, ref position1, ref mn, out v11);
			ContactDetector.SupportMapTransformed(shape2, ref orientation2, ref position2, ref normal, out v12);
			Vec3.Subtract(ref v12, ref v11, out v1);
			if (Vec3.Dot(ref v1, ref normal) <= 0f)
			{
				return false;
			}
			Vec3.Cross(ref v1, ref v0, out normal);
			if (normal.IsNearlyZero())
			{
				Vec3.Subtract(ref v1, ref v0, out normal);
				normal.Normalize();
				point = v11;
				Vec3.Add(ref point, ref v12, out point);
				Vec3.Multiply(ref point, 0.5f, out point);
				Vec3.Subtract(ref v12, ref v11, out temp1);
				penetration = Vec3.Dot(ref temp1, ref normal);
				return true;
			}
			Vec3.Negate(ref normal, out mn);
			ContactDetector.SupportMapTransformed(shape1, ref orientation1, ref position1, ref mn, out v21);
			ContactDetector.SupportMapTransformed(shape2, ref orientation2, ref position2, ref normal, out v22);
			Vec3.Subtract(ref v22, ref v21, out v2);
			if (Vec3.Dot(ref v2, ref normal) <= 0f)
			{
				return false;
			}
			Vec3.Subtract(ref v1, ref v0, out temp1);
			Vec3.Subtract(ref v2, ref v0, out temp2);
			Vec3.Cross(ref temp1, ref temp2, out normal);
			float distance = Vec3.Dot(ref normal, ref v0);
			if (distance > 0f)
			{
				Vec3 swap = v1;
				v1 = v2;
				v2 = swap;
				swap = v11;
				v11 = v21;
				v21 = swap;
				swap = v12;
				v12 = v22;
				v22 = swap;
				Vec3.Negate(ref normal, out normal);
			}
			int phase1 = 0;
			int phase2 = 0;
			bool hit = false;
			while (true)
			{
				if (phase1 > ContactDetector.MaximumIterations)
				{
					return false;
				}
				phase1++;
				Vec3.Negate(ref normal, out mn);
				ContactDetector.SupportMapTransformed(shape1, ref orientation1, ref position1, ref mn, out v31);
				ContactDetector.SupportMapTransformed(shape2, ref orientation2, ref position2, ref normal, out v32);
				Vec3.Subtract(ref v32, ref v31, out v3);
				if (Vec3.Dot(ref v3, ref normal) <= 0f)
				{
					return false;
				}
				Vec3.Cross(ref v1, ref v3, out temp1);
				if (Vec3.Dot(ref temp1, ref v0) < 0f)
				{
					v2 = v3;
					v21 = v31;
					v22 = v32;
					Vec3.Subtract(ref v1, ref v0, out temp1);
					Vec3.Subtract(ref v3, ref v0, out temp2);
					Vec3.Cross(ref temp1, ref temp2, out normal);
					continue;
				}
				Vec3.Cross(ref v3, ref v2, out temp1);
				if (Vec3.Dot(ref temp1, ref v0) < 0f)
				{
					v1 = v3;
					v11 = v31;
					v12 = v32;
					Vec3.Subtract(ref v3, ref v0, out temp1);
					Vec3.Subtract(ref v2, ref v0, out temp2);
					Vec3.Cross(ref temp1, ref temp2, out normal);
					continue;
				}
				while (true)
				{
					phase2++;
					Vec3.Subtract(ref v2, ref v1, out temp1);
					Vec3.Subtract(ref v3, ref v1, out temp2);
					Vec3.Cross(ref temp1, ref temp2, out normal);
					if (normal.IsNearlyZero())
					{
						return true;
					}
					normal.Normalize();
					float d = Vec3.Dot(ref normal, ref v1);
					if (d >= 0f && !hit)
					{
						hit = true;
					}
					Vec3.Negate(ref normal, out mn);
					ContactDetector.SupportMapTransformed(shape1, ref orientation1, ref position1, ref mn, out v41);
					ContactDetector.SupportMapTransformed(shape2, ref orientation2, ref position2, ref normal, out v42);
					Vec3.Subtract(ref v42, ref v41, out v4);
					Vec3.Subtract(ref v4, ref v3, out temp1);
					float delta = Vec3.Dot(ref temp1, ref normal);
					penetration = Vec3.Dot(ref v4, ref normal);
					if (delta <= ContactDetector.CollideEpsilon || penetration <= 0f || phase2 > ContactDetector.MaximumIterations)
					{
						if (hit && shape1 is MeshShape)
						{
							// On a triangle the contact lies where the search started: under the other shape.
							point = v01;
							return true;
						}
						if (hit)
						{
							Vec3.Cross(ref v1, ref v2, out temp1);
							float b0 = Vec3.Dot(ref temp1, ref v3);
							Vec3.Cross(ref v3, ref v2, out temp1);
							float b1 = Vec3.Dot(ref temp1, ref v0);
							Vec3.Cross(ref v0, ref v1, out temp1);
							float b2 = Vec3.Dot(ref temp1, ref v3);
							Vec3.Cross(ref v2, ref v1, out temp1);
							float b3 = Vec3.Dot(ref temp1, ref v0);
							float sum = b0 + b1 + b2 + b3;
							if (sum <= 0f)
							{
								b0 = 0f;
								Vec3.Cross(ref v2, ref v3, out temp1);
								b1 = Vec3.Dot(ref temp1, ref normal);
								Vec3.Cross(ref v3, ref v1, out temp1);
								b2 = Vec3.Dot(ref temp1, ref normal);
								Vec3.Cross(ref v1, ref v2, out temp1);
								b3 = Vec3.Dot(ref temp1, ref normal);
								sum = b1 + b2 + b3;
							}
							float inverse = 1f / sum;
							point = v01 * b0 + v11 * b1 + v21 * b2 + v31 * b3 + v02 * b0 + v12 * b1 + v22 * b2 + v32 * b3;
							Vec3.Multiply(ref point, inverse * 0.5f, out point);
						}
						return hit;
					}
					Vec3.Cross(ref v4, ref v0, out temp1);
					float dot = Vec3.Dot(ref temp1, ref v1);
					if (dot >= 0f)
					{
						dot = Vec3.Dot(ref temp1, ref v2);
						if (dot >= 0f)
						{
							v1 = v4;
							v11 = v41;
							v12 = v42;
						}
						else
						{
							v3 = v4;
							v31 = v41;
							v32 = v42;
						}
					}
					else
					{
						dot = Vec3.Dot(ref temp1, ref v3);
						if (dot >= 0f)
						{
							v2 = v4;
							v21 = v41;
							v22 = v42;
						}
						else
						{
							v1 = v4;
							v11 = v41;
							v12 = v42;
						}
					}
				}
			}
		}
	}
}
