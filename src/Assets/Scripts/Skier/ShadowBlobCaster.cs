/*
 * Draws a square shadow under Source on the track by moving a four-vertex decal that lives in a
 * shared DecalMesh found by name. In automatic mode, each LateUpdate casts a ray straight down
 * against the colliders from RegisterTrackColliders and places the blob at the first hit. In
 * ManualMode, SetSamples pushes position, normal and distance samples, and ApplyManualTime blends
 * them by a factor. Placement needs the colliders, Source and the renderer captured in Start; it
 * hides that renderer and shrinks the blob with height.
 */
using System.Collections.Generic;

using App.Globals;

using Configuration;

using Geometry;

using UnityEngine;

public class ShadowBlobCaster : MonoBehaviour
{
    #region FIELDS

    /// <summary>
    /// Height range for scaling: at DistanceMin or below the blob is full size, and it reaches zero
    /// at DistanceMin plus DistanceMax.
    /// </summary>
    public float DistanceMax = 10.0f;
    public float DistanceMin = 0.5f;
    /// <summary>
    /// Selects sample-driven placement through ApplyManualTime instead of raycasts in LateUpdate.
    /// </summary>
    public bool ManualMode = false;
    public Transform Source = null;

    private DecalBuffer m_blobMesh = null;
    private DecalMesh m_decalMesh = null;

    /// <summary>
    /// Hold pushed samples of ground normal and position; ApplyManualTime samples them with its
    /// blend factor.
    /// </summary>
    private DoubleBufferedPose m_filterCurrentNormal = new DoubleBufferedPose(true);
    private DoubleBufferedPose m_filterCurrentPosition = new DoubleBufferedPose(true);

    /// <summary>
    /// Previous and latest distances from SetSamples, interpolated in ApplyManualTime.
    /// </summary>
    private float m_lastDistance;
    private float m_currentDistance;

    /// <summary>
    /// This object's own renderer; it is hidden once a blob is placed, and its material supplies
    /// the blob's material and color.
    /// </summary>
    private Renderer m_rendererParent = null;
    private List<MeshCollider> m_trackColliders = null;

    private bool m_stop = false;

    #endregion FIELDS


    #region PROPERTIES

    public bool Stop { get { return m_stop; } set { m_stop = value; } }

    #endregion PROPERTIES


    #region METHODS

    /// <summary>
    /// Replaces the collider list with every MeshCollider on each given object and its children; a
    /// null list leaves the old list in place and only logs.
    /// </summary>
    public void RegisterTrackColliders(List<GameObject> setup)
    {
        if (setup != null)
        {
            Global.LogCategoryMessage(LogCat.PHYSICS, "ShadowBlobCaster: found TrackSetup", null);
            m_trackColliders = new List<MeshCollider>();
            foreach (GameObject go in setup)
            {
                if (go != null)
                {
                    MeshCollider collider = go.GetComponent<MeshCollider>();

                    if (collider != null)
                    {
                        m_trackColliders.Add(collider);
                    }

                    MeshCollider[] colliders = go.GetComponentsInChildren<MeshCollider>();
                    if (colliders != null && colliders.Length > 0)
                    {
                        m_trackColliders.AddRange(colliders);
                    }

                    Global.LogCategoryMessage(LogCat.PHYSICS, "add collider: " + go.name, null);
                }
            }
        }
        else
        {
            Global.LogCategoryMessage(LogCat.PHYSICS, "ShadowBlobCaster: TrackSetup == null", null);
        }
    }

    public void LateUpdate()
    {
        if (ManualMode || Stop)
        {
            return;
        }

        if (m_trackColliders == null ||
            Source == null ||
            m_trackColliders.Count <= 0 ||
            m_rendererParent == null)
        {
            return;
        }

        var ray = new Ray(Source.position, new Vector3(0, -1, 0));
        RaycastHit hitInfo = default(RaycastHit);
        var gotHit = false;

        // Stops at the first collider that reports a hit, so list order, not distance, decides the
        // ground. hitInfo is read only after that stop, so it belongs to that hit.
        for (int i = 0; i < m_trackColliders.Count && !gotHit; i++)
        {
            // Rays reach 100 units; if Source is further than that above every collider, nothing
            // is placed and the blob stays where it was.
            gotHit |= m_trackColliders[i].Raycast(ray, out hitInfo, 100.0f);
        }

        if (gotHit)
        {
            PlaceBlob(hitInfo.point, hitInfo.normal, hitInfo.distance);
        }

    }

    public void OnDisable()
    {
        if (m_decalMesh == null)
        {
            return;
        }

        // Takes the blob out of the decal mesh and drops it, so OnEnable has to build a new one.
        m_decalMesh.RemoveDecal(m_blobMesh);
        m_blobMesh = null;
    }

    public void OnEnable()
    {
        // OnEnable also runs before Start, when no decal mesh is known yet; the blob is then
        // attached later by the lookup in PlaceBlob.
        CreateBlobMesh();
        if (m_decalMesh != null)
        {
            m_decalMesh.AddDecal(m_blobMesh);
        }
    }

    public void ApplyManualTime(float factor)
    {
        if (!ManualMode || Stop)
        {
            return;
        }

        if (m_trackColliders == null ||
            Source == null ||
            m_trackColliders.Count <= 0 ||
            m_rendererParent == null)
        {
            return;
        }

        Vector3 position;
        Vector3 normal;
        float distance;

        Vector3Data entry = m_filterCurrentPosition.SampleVector(factor);
        position = entry.ToVector3();

        normal = m_filterCurrentNormal.SampleVector(factor).ToVector3();
        // Mathf.Lerp clamps the factor, so values outside 0 to 1 give the last or the current
        // distance.
        distance = Mathf.Lerp(m_lastDistance, m_currentDistance, factor);

        PlaceBlob(position, normal, distance);
    }

    public void Start()
    {
        Stop = false;
        m_rendererParent = renderer;
        CreateBlobMesh();
    }

    public void SetSamples(Vector3Data position, Vector3Data normal, float distance)
    {
        // Only vectors are tracked, so an empty rotation fills the pose slot.
        RotationData dummy = default(RotationData);
        m_filterCurrentPosition.Push(position, dummy);
        m_filterCurrentNormal.Push(normal, dummy);

        // Shifts the distance history by one so that ApplyManualTime blends the two newest
        // samples.
        m_lastDistance = m_currentDistance;
        m_currentDistance = distance;
    }

    #endregion METHODS


    #region HELPERS

    void CreateBlobMesh()
    {
        // This guard keeps a second call from Start or OnEnable from replacing a blob already
        // registered with the decal mesh.
        if (m_blobMesh != null)
        {
            return;
        }

        m_blobMesh = new DecalBuffer(4, 2, false, true, true, false);

        // A unit square in XZ from -1 to 1 with uvs on its corners; PlaceBlob overwrites the
        // positions on every placement.
        m_blobMesh.AddTriangle(1, 0, 2);
        m_blobMesh.AddTriangle(0, 3, 2);

        m_blobMesh.AddVertex(new Vector3(-1.0f, 0.0f, -1.0f), null, new Color32(255, 255, 255, 255),
                               new Vector2(0, 0), null);
        m_blobMesh.AddVertex(new Vector3(1.0f, 0.0f, -1.0f), null, new Color32(255, 255, 255, 255),
                               new Vector2(1, 0), null);
        m_blobMesh.AddVertex(new Vector3(1.0f, 0.0f, 1.0f), null, new Color32(255, 255, 255, 255),
                               new Vector2(1, 1), null);
        m_blobMesh.AddVertex(new Vector3(-1.0f, 0.0f, 1.0f), null, new Color32(255, 255, 255, 255),
                               new Vector2(0, 1), null);
    }

    void PlaceBlob(Vector3 groundPoint, Vector3 groundNormal, float distance)
    {
        // The object's own renderer is hidden once the decal takes over drawing the shadow.
        if (m_rendererParent.enabled == true)
        {
            m_rendererParent.enabled = false;
        }

        // Tilts world up onto the ground normal, then turns around that normal by Source's yaw so
        // the square follows the heading.
        Quaternion groundNormalRotationAroundY = (Quaternion.AngleAxis(Source.rotation.eulerAngles.y,
                                                                        groundNormal)*
                                                  Quaternion.FromToRotation(new Vector3(0, 1, 0), groundNormal));

        // Lifted 0.1 units on world Y above the hit point.
        Vector3 startPoint = groundPoint + new Vector3(0, 0.1f, 0);

        // Lerp clamps its factor. With DistanceMin 0.5 and DistanceMax 10, a height of 5.5 gives
        // half size, 0.5 or less gives full size, and 10.5 or more gives zero.
        float lerpFactor = Mathf.Lerp(1.0f, 0.0f, (distance - DistanceMin)/DistanceMax);

        if (m_blobMesh == null)
        {
            return;
        }

        if (m_decalMesh == null)
        {
            // The lookup is by exact object name and is retried on every placement until it
            // succeeds, logging a warning each time.
            var meshes = (FindObjectsOfType(typeof (DecalMesh)) as DecalMesh[]);

            if (meshes != null)
            {
                foreach (DecalMesh mesh in meshes)
                {
                    if (mesh.gameObject.name.Equals("ShadowBlobs (DecalMesh)"))
                    {
                        m_decalMesh = mesh;
                        break;
                    }
                }
            }

            if (m_decalMesh != null)
            {
                m_decalMesh.AddDecal(m_blobMesh);
                // The decal mesh gets its own copy of this object's material with a white _Color,
                // so the tint comes only from the vertex colors set below.
                m_decalMesh.renderer.material = new Material(m_rendererParent.sharedMaterial);
                m_decalMesh.renderer.material.SetColor("_Color", Color.white);
            }
            else
            {
                Global.LogWarning("Could not find 'ShadowBlobs (DecalMesh)'", null);
            }
        }

        // Each corner carries the current _Color of this object's material, so changing it
        // recolors the blob on the next placement.
        var color = (Color32) m_rendererParent.sharedMaterial.GetColor("_Color");
        m_blobMesh.SetVertex(0, startPoint + groundNormalRotationAroundY*(new Vector3(-1, 0, -1)*lerpFactor), color);
        m_blobMesh.SetVertex(1, startPoint + groundNormalRotationAroundY*(new Vector3(1, 0, -1)*lerpFactor), color);
        m_blobMesh.SetVertex(2, startPoint + groundNormalRotationAroundY*(new Vector3(1, 0, 1)*lerpFactor), color);
        m_blobMesh.SetVertex(3, startPoint + groundNormalRotationAroundY*(new Vector3(-1, 0, 1)*lerpFactor), color);
    }

    #endregion HELPERS
}
