/*
 * Represents a 2D line as the points p where Normal·p equals Distance. Signed distances are scaled
 * by Normal's length unless it is unit length. GetSide reduces the signed distance to -1, 0 or 1,
 * with 0 only for an exact zero.
 */
using Geometry;

namespace App.Replay
{
    public class Plane2
    {
        public Plane2(Plane2 cp)
        {
            Normal = cp.Normal;
            Distance = cp.Distance;
        }

        public Plane2(FloatVector2 n, float dist)
        {
            Normal = n;
            Distance = dist;
        }

        /// <summary>
        /// Distance is chosen so pointOnA lies exactly on the line.
        /// </summary>
        public Plane2(FloatVector2 normal, FloatVector2 pointOnA)
        {
            Normal = normal;
            Distance = FloatVector2.Dot(Normal, pointOnA);
        }

        public float GetSignedDistance(FloatVector2 point)
        {
            return FloatVector2.Dot(Normal, point) - Distance;
        }

        public int GetSide(FloatVector2 p)
        {
            float signed = GetSignedDistance(p);
            int result;
            if (signed < 0f)
            {
                result = -1;
            }
            else if (signed > 0f)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public FloatVector2 Normal;

        public float Distance;
    }
}
