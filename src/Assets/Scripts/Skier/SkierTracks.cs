/*
 * Lays ski tracks as a chain of stripe segments in the shared DecalMesh named SkierTracks
 * (DecalMesh). While not Paused, each LateUpdate passes this transform's position, up axis and
 * rotation to RecordTrackPoint. That method extends the newest segment and starts another when it
 * is full, copying the last vertex pair so the stripe stays joined. The newest pair is tinted by a
 * FeatureMapModulator and faded by a GhostAlphaBlender, both found in Start. TrimToDistance pulls
 * back segment ends, and OnDestroy detaches every non-persistent segment.
 */
using System.Collections.Generic;

using AmbientAudio;

using Configuration;

using UnityEngine;

public class SkierTracks : MonoBehaviour
{
    #region FIELDS

    public float AlphaLeft = 1.0f;
    public float AlphaRight = 1.0f;
    public Material Material;
    /// <summary>
    /// Starts true, so nothing is recorded until something clears it.
    /// </summary>
    public bool Paused = true;
    public float SkiWidth = 0.1f;
    public bool WrapUVs = true;

    private readonly List<DecalStripeBuilder> m_particleMeshes = new List<DecalStripeBuilder>();
    private DecalMesh m_decalMesh = null;
    private FeatureMapModulator m_featureMapModulator = null;
    private GhostAlphaBlender m_ghostAlphaBlender = null;

    #endregion FIELDS

    #region METHODS

    /// <summary>
    /// Each segment is a DecalStripeBuilder registered with the decal mesh. Persistent segments
    /// survive OnDestroy, and a segment started because the last one filled inherits that segment's
    /// flag.
    /// </summary>
    public void AddSegment(bool firstOne = false, bool emit = false)
    {
        if (m_decalMesh == null)
        {
            return;
        }

        const int timeRes = 50;
        const int dstRes = 50;
        const float maxDistBeforePlacingNewMesh = 0.5f;
        const float alphaFadeInTime = 10;
        const float alphaFadeOutTime = 2.0f;
        const float maxAlpha = 1.0f;
        
        const bool terrainHitCheck = true;
        const bool receiveShadows = true;
        const bool createSlopesAlongX = true;
        const bool createSlopesAlongZ = true;

        var particleMesh =
            new DecalStripeBuilder(timeRes, dstRes, SkiWidth, maxDistBeforePlacingNewMesh, alphaFadeInTime, alphaFadeOutTime,
                             maxAlpha, emit,
                             createSlopesAlongX, createSlopesAlongZ, terrainHitCheck, receiveShadows, WrapUVs);

        particleMesh.Persistent = firstOne;

        m_particleMeshes.Add(particleMesh);
        m_decalMesh.AddDecal(particleMesh);
    }

    public void TrimToDistance(float tracksRemoval)
    {
        if (m_particleMeshes.Count < 1)
        {
            return;
        }

        // Compared as squared lengths: with tracksRemoval 2, trimming stops once the removed
        // squared steps add up to 4.
        float maxDistForRemovedParticleMesh = tracksRemoval*tracksRemoval;
        float distanceRemoved = 0;

        // Walks back from the newest segment, taking one step off each, so a single call trims at
        // most one step per segment.
        for (int i = m_particleMeshes.Count - 1; i >= 0 && distanceRemoved < maxDistForRemovedParticleMesh; i--)
        {
            DecalStripeBuilder particleMesh = m_particleMeshes[i];
            distanceRemoved += TrimSegment(particleMesh);
        }
    }

    public void LateUpdate()
    {
        if (Paused)
        {
            return;
        }

        Transform skiTransform = transform;
        Matrix4x4 world = Matrix4x4.TRS(skiTransform.position, skiTransform.rotation, Vector3.one);
        // Column 1 of this rotation-and-translation matrix is the transform's local Y axis in
        // world space.
        var skiMinusYAxis = (Vector3) world.GetColumn(1);

        RecordTrackPoint(skiTransform.position, skiMinusYAxis, skiTransform.rotation);
    }

    public void OnDestroy()
    {
        foreach (DecalStripeBuilder pm in m_particleMeshes)
        {
            // Persistent segments stay in the decal mesh after this component is gone.
            if (pm.Persistent == false && m_decalMesh != null)
            {
                m_decalMesh.RemoveDecal(pm);
            }
        }

        m_particleMeshes.Clear();
        m_decalMesh = null;
    }

    public void Start()
    {
        if (m_decalMesh == null)
        {
            var meshes = (FindObjectsOfType(typeof (DecalMesh)) as DecalMesh[]);

            if (meshes != null)
            {
                foreach (DecalMesh mesh in meshes)
                {
                    // The target mesh is found once by exact object name; if it is absent,
                    // m_decalMesh stays null and AddSegment and RecordTrackPoint do nothing.
                    if (mesh.gameObject.name.Equals("SkierTracks (DecalMesh)"))
                    {
                        m_decalMesh = mesh;
                        break;
                    }
                }
            }

            if (m_decalMesh != null)
            {
                m_decalMesh.renderer.material = Material;
            }
        }

        {
            Transform parentTransform = transform;
            // Finds the nearest GhostAlphaBlender on this object or an ancestor; the next block
            // does the same for FeatureMapModulator.
            while (m_ghostAlphaBlender == null && parentTransform != null)
            {
                m_ghostAlphaBlender = parentTransform.gameObject.GetComponent<GhostAlphaBlender>();
                parentTransform = parentTransform.parent;
            }
        }

        {
            Transform parentTransform = transform;
            while (m_featureMapModulator == null && parentTransform != null)
            {
                m_featureMapModulator = parentTransform.gameObject.GetComponent<FeatureMapModulator>();
                parentTransform = parentTransform.parent;
            }
        }
    }

    public void RecordTrackPoint(Vector3 placement, Vector3 normal, Quaternion rotationCos)
    {
        if (m_decalMesh == null)
        {
            return;
        }

        if (m_particleMeshes.Count == 0)
        {
            AddSegment(false, false);
        }
        else
        {
            DecalStripeBuilder lastMesh = m_particleMeshes[m_particleMeshes.Count - 1];
            // After AddSegment, the full segment sits at Count - 2, and its last two vertices are
            // copied into the new one so the stripes meet without a gap.
            if (lastMesh.IsFull())
            {
                AddSegment(lastMesh.Persistent, true);

                DecalBuffer dupVertLast = m_particleMeshes[m_particleMeshes.Count - 2];
                DecalBuffer dupVertEnd = m_particleMeshes[m_particleMeshes.Count - 1];

                dupVertEnd.CopyVertex(dupVertLast, dupVertLast.VertexCount - 2);
                dupVertEnd.CopyVertex(dupVertLast, dupVertLast.VertexCount - 1);
            }
        }

        DecalStripeBuilder pm = m_particleMeshes[m_particleMeshes.Count - 1];
        // Only the newest segment receives the point.
        pm.Update(placement, normal, rotationCos);

        float fm = 1f;

        if (m_featureMapModulator != null)
        {
            fm = m_featureMapModulator.Intensity;
        }

        float ghostAlpha = 1f;

        // Ghost fading applies only while the blender has a Target.
        if (m_ghostAlphaBlender != null && m_ghostAlphaBlender.Target != null)
        {
            ghostAlpha = m_ghostAlphaBlender.Alpha;
        }

        // Intensity sets the grey level, and the alphas carry the left and right fades. For
        // example, intensity 0.5 gives 127, and ghost alpha 0.5 with AlphaLeft 1 gives a left
        // alpha of 127.
        var b = (byte) (255f*fm);
        var cl = new Color32(b, b, b, (byte) (ghostAlpha*AlphaLeft*255f));
        var cr = new Color32(b, b, b, (byte) (ghostAlpha*AlphaRight*255f));

        // The two newest vertices are the pair just written, left then right.
        pm.SetVertexColor(pm.VertexCount - 2, cl);
        pm.SetVertexColor(pm.VertexCount - 1, cr);
    }

    private float TrimSegment(DecalBuffer pm)
    {
        // Trimming requires more than two vertices and more than six triangle indices.
        if (pm.VertexCount - 2 > 0 && pm.TriangleIndexCount - 6 > 0)
        {
            Vector3 firstPosition = pm.GetVertices()[pm.VertexCount - 1];
            // Drops the last vertex pair and its two triangles by shrinking the counts; the
            // returned value is the squared distance from the dropped last vertex to the new last
            // one.
            pm.VertexCount -= 2;
            pm.TriangleIndexCount -= 6;
            Vector3 newFirstPosition = pm.GetVertices()[pm.VertexCount - 1];

            return (newFirstPosition - firstPosition).sqrMagnitude;
        }

        return 0;
    }

    #endregion METHODS
}
