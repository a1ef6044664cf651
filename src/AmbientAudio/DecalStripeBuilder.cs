/*
 * Builds a ribbon mesh in a DecalBuffer by placing a left and a right vertex at each point of a
 * path. Each Update either commits a new vertex pair and joins it to the previous pair with two
 * triangles, or, when AddVertexWithSegmentLength finds the step too short or too straight, moves
 * the last pair to the new position so the ribbon end follows the path. The v texture coordinate
 * accumulates travelled distance when the tail fades. Unless keepSpawning is set, the first two
 * pairs start transparent and the second pair gains alpha as it stretches towards maxLength.
 */
using UnityEngine;
using App.Globals;
using Configuration;

namespace AmbientAudio
{
    public class DecalStripeBuilder : DecalBuffer
    {
        float m_MaxLength;
        float m_MaxSegLength;
        float m_MinSegLength;
        float m_MaxAngle;
        float m_Width;
        bool m_KeepSpawning = false;
        /// <summary>
        /// U coordinates of the right and left edges, and the v coordinate used for the opening
        /// pairs.
        /// </summary>
        float m_VertexRight = 1.0f;
        float m_VertexLeft;
        float m_VertexVertical = 0.5f;
        /// <summary>
        /// Running v coordinate given to each committed pair.
        /// </summary>
        float m_LengthValue = 0.5f;
        bool m_FadeTail = true;

        public DecalStripeBuilder(int maxPointCount, int triangleCount, float Width, float minSegLength, float maxSegLength,
                 float maxAngle, float maxLength, bool keepSpawning,
                 bool hasNormals = false, bool hasColors = false, bool hasUvs = false, bool hasTangents = false, bool fadeTail = true)
            : base(maxPointCount, triangleCount, hasNormals, hasColors, hasUvs, hasTangents)
        {
            m_Width = Width;
            m_MinSegLength = minSegLength;
            m_MaxSegLength = maxSegLength;
            m_MaxAngle = maxAngle;
            m_MaxLength = maxLength;
            m_KeepSpawning = keepSpawning;
            m_FadeTail = fadeTail;
        }

        /// <summary>
        ///     Tells you, if this mesh can support more data.
        /// </summary>
        /// <returns>True if the mesh is full. False if it can support more vertex data, normal data etc.</returns>
        public bool IsFull()
        {
            // Room must remain for one more vertex pair and the six indices of its two triangles.
            return (VertexCount + 2 > base.GetVertices().Length || TriangleIndexCount + 6 > GetTriangleIndices().Length);
        }

        /// <summary>
        ///     Updates the mesh.
        /// </summary>
        /// <param name="pos">position in 3D space</param>
        /// <param name="normal">normal vector</param>
        /// <param name="rot">rotation, could be treated like normal and it's 3D rotation, including normal and rotation</param>
        public void Update(Vector3 pos, Vector3 normal, Quaternion rot)
        {
            // right becomes the rotation's local x axis with its component along the unit normal
            // removed, so it lies in the surface plane; the normal must be unit length for the
            // subtraction to cancel that component.
            normal.Normalize();
            Matrix4x4 rotation = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);
            Vector3 right = (Vector3)rotation.GetColumn(0);
            float proj = Vector3.Dot(right, normal);
            right += normal * (-proj);
            Update(pos, right, normal);
        }

        /// <summary>
        ///     Updates the mesh.
        /// </summary>
        /// <param name="pos">position in 3D space</param>
        /// <param name="right">right vector, or actually right*width*0.5</param>
        /// <param name="normal">normal vector</param>
        public void Update(Vector3 pos, Vector3 right, Vector3? normal = null)
        {
            if (IsFull())
            {
                Global.LogMessage("DecalStripe is full!!", null);
                return;
            }
            Vector3 normalValue = normal.HasValue ? normal.Value : Vector3.up;

            // Whatever length right arrives with, it becomes half the stripe width, so each pair
            // spans m_Width.
            right.Normalize();
            right *= m_Width * 0.5f;

            Vector4 tangent = new Vector4(right.x, right.y, right.z, 1.0f);
            
            // Only the candidate left vertex is tested.
            bool successful = AddVertexWithSegmentLength(pos - right);
            if (successful)
            {
                if (m_FadeTail == true)
                {
                    float dist = 0.0f;
                    // Adds four times the distance from the previous committed pair's left vertex.
                    if (VertexCount >= 4)
                    {
                        dist = (pos - base.GetVertices()[VertexCount - 4]).magnitude * 4;
                    }

                    m_LengthValue += dist;
                }

                Color32 color = new Color32(255, 255, 255, 255);
                Vector2 uv1 = new Vector2(m_VertexLeft, m_LengthValue);
                Vector2 uv2 = new Vector2(m_VertexRight, m_LengthValue);
                // VertexCount is read before adding, so this holds for the first two pairs: they
                // are fully transparent and restart the length coordinate at 0.
                if (VertexCount < 4 && m_KeepSpawning == false)
                {
                    color = new Color32(255, 255, 255, 0); 
                    m_LengthValue = 0f;
                    uv1 = new Vector2(m_VertexLeft, m_VertexVertical);
                    uv2 = new Vector2(m_VertexRight, m_VertexVertical);
                }
                AddVertex(pos - right,
                    normalValue, color, uv1, null);
                AddVertex(pos + right,
                    normalValue, color, uv2, null);
                
                if (GetTangents() != null)
                {
                    SetVertexTangent(VertexCount - 2, tangent);
                    SetVertexTangent(VertexCount - 1, tangent);
                }
            }

            // A single pair cannot form triangles yet.
            if (VertexCount < 4)
                return;

            // otherwise triangulate
            int vstart = VertexCount - 4;
            int vend = VertexCount - 2;
            if (successful)
            {
                // Joins the previous pair (vstart, vstart+1) to the new one (vend, vend+1) with
                // two triangles.
                AddTriangle(vstart+1, vstart, vend);
                AddTriangle(vstart+1, vend, vend+1);
            }
            else
            {
                if (VertexCount != 4 || m_KeepSpawning)
                {
                    // Short or straight steps move the live end pair instead of adding one.
                    SetVertexPosition(vend, pos - right);
                    SetVertexPosition(vend + 1, pos + right);
                }
                else
                {
                    Vector3 delta = pos - base.GetVertices()[VertexCount - 4];
                    // While the stripe has only two pairs, their end alpha is the stretch as a
                    // share of m_MaxLength: with m_MaxLength 2 and a distance of 1 it is
                    // (int)(0.5*255) = 127, capped at 255.
                    int value = (int)(delta.magnitude / m_MaxLength * 255);
                    value = Mathf.Min(value, 255);
                    Color32 color = new Color32(255, 255, 255, (byte) value);
                    SetVertex(vend, pos - right, color);
                    SetVertex(vend + 1, pos + right, color);
                }
                // Normals and tangents of the moved pair are refreshed only when a normal was
                // passed.
                if (normal.HasValue)
                {
                    SetVertexNormal(vend, normalValue);
                    SetVertexNormal(vend + 1, normalValue);
                    if (GetTangents() != null)
                    {
                        SetVertexTangent(vend, tangent);
                        SetVertexTangent(vend + 1, tangent);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a candidate left vertex becomes a new pair, measuring from the left
        /// vertex of the pair before the last because the last pair is the movable end. The first
        /// two pairs are always added; later ones when a two-pair stripe has stretched to
        /// m_MaxLength with keepSpawning off, or else when the step is not shorter than
        /// m_MinSegLength and either exceeds m_MaxSegLength or bends more than m_MaxAngle degrees
        /// from the last segment.
        /// </summary>
        bool AddVertexWithSegmentLength(Vector3 position)
        {
            if (VertexCount < 4) // first two vertices
                return true;

            // if second point then get line length
            Vector3 diff = position - base.GetVertices()[VertexCount - 4];
            if (m_KeepSpawning == false && VertexCount == 4 && diff.sqrMagnitude >= m_MaxLength*m_MaxLength)
            {
                return true;
            }

            if (diff.sqrMagnitude < m_MinSegLength*m_MinSegLength)
                return false;

            if (diff.sqrMagnitude > m_MaxSegLength*m_MaxSegLength)
                return true;

            Vector3 start = base.GetVertices()[VertexCount - 4];
            Vector3 last = base.GetVertices()[VertexCount - 2];

            // check for maximum bend angle
            if (Vector3.Angle(last - start, position - last) > m_MaxAngle)
                return true;

            return false;
        }
    }
}
