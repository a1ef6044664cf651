/// <summary>
/// Particle Instancer
///
/// Usage Documentation
///
/// If you want to replace CPU particle renderer with GPU instance into the world space, attach this script to ParticleSystem and set the following property as follow:
///
/// Particle System	
/// - [x] Always in World space;	
/// - Max Particles as you want instance geometry;	
/// - Start Size as you need;	
/// - Start Life as you need;	
/// - Start Speed 0;	
/// - [ ] Early Automatic Emit
///
/// Attach this script to a particle system and set:
/// - Particle emitter
/// - Instance geometry for particles
/// - Scale factor scale geometry
///
/// </summary>

using App.Globals;

using UnityEngine;

/// <summary>
/// Replaces a legacy particle emitter's particles with mesh copies combined into this object's
/// MeshFilter. On the first LateUpdate with live particles it builds one instance per kept
/// particle, picking geometry with a fixed seed, and then disables the emitter. With AlignToView
/// each instance reuses a source mesh and is turned toward the main camera every frame. Otherwise
/// each instance is a quad whose corner offsets ride in uv2; these are combined once, and the
/// shared material's texture offsets step through a tile sheet. Changing TilingSize forces a
/// rebuild, and OnDestroy restores the emitter, the mesh and the saved offsets.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class ScriptParticleInstancer : MonoBehaviour
{
    #region FIELDS

    /// <summary>
    /// When true, instances reuse the source meshes and are rotated toward the camera on the CPU
    /// each frame; Awake turns it off if both tiling counts are set.
    /// </summary>
    public bool AlignToView = true;
    /// <summary>
    /// Palette for per-vertex colors on tiled quads; it is read only when both TilingX and TilingY
    /// are above zero, and then it must be assigned.
    /// </summary>
    public Color[] Colors = null;

    /// <summary>
    /// Geometry for particle replace
    /// </summary>
    public GameObject[] InstanceGeometry = null;

    /// <summary>
    /// Particle system emitter for instancing.
    /// </summary>
    public ParticleEmitter ParticeSystemEmitter = null;

    /// <summary>
    /// Scale factor of InstanceGeometry
    /// </summary>
    public float ScaleFactor = 1.0f;

    /// <summary>
    /// Columns of the tile sheet. Together with TilingY it enables tiled quads and tile animation,
    /// and a zero in either count disables both.
    /// </summary>
    public int TilingX = 0;
    public int TilingY = 0;
    /// <summary>
    /// Multiplies TilingY in the vertical tile step of AnimateTiles, so more rows can exist than
    /// are cycled; for example, TilingY 2 and TilingYMax 2 give vertical steps of 0.25.
    /// </summary>
    public int TilingYMax = 0;
    /// <summary>
    /// Base corner scale for quads; it is compared each frame with previousSize, so a change
    /// rebuilds all instances.
    /// </summary>
    public float TilingSize = 1.7f;
    /// <summary>
    /// Seconds between tile steps.
    /// </summary>
    public float TilingTime = 1.0f;

    /// <summary>
    /// Countdown to the next tile step, reloaded from TilingTime.
    /// </summary>
    private float tilingTime = 0.0f;
    /// <summary>
    /// Built once and kept until ClearInstances nulls it; null means the next LateUpdate with
    /// particles rebuilds.
    /// </summary>
    private CombineInstance[] instances = null;
    /// <summary>
    /// Texture offsets read in Awake so that OnDestroy can undo the changes AnimateTiles makes to
    /// the shared material.
    /// </summary>
    private Vector2 maskOffset = Vector2.zero;
    private Material material = null;
    private Vector2 mainOffset = Vector2.zero;
    /// <summary>
    /// TilingSize that the current instances were built with; CreateTileCopy scales from it.
    /// </summary>
    private float previousSize = 0.0f;

    /// <summary>
    /// Current column and row of the tile animation.
    /// </summary>
    private int tileIndex = 0;
    private int tileIndexY = 0;

    #endregion FIELDS

    //-----------------------------------------------------------------------------
    // Initialize particles structure
    //-----------------------------------------------------------------------------
    public void Awake()
    {
        // If the device quality profile turns the crowd off, the component disables itself, so no
        // instances are ever built; a missing profile, or one that is not an XmlGameQuality,
        // leaves it on.
        var quality = App.Registration.AppBootstrap.DeviceQuality as XmlGameQuality;
        if (quality != null && !quality.EnableCrowd)
        {
            enabled = false;
            return;
        }

        // Tiled quads exist only in the non-aligned path, so enabling tiling overrides
        // AlignToView.
        if (AlignToView && TilingX > 0 && TilingY > 0)
        {
            Global.LogWarning("CPU Crowd and tiling animation is activated. Switching to using GPU.", null);
            AlignToView = false;
        }

        // This only warns; LateUpdate skips the per-frame alignment on mobile entirely.
        if (AlignToView && Global.TargetPlatform == MagicPlatform.MOBILE)
        {
            Global.LogWarning("Encountered runtime CPU alignment of particles.", null);
        }

        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer != null)
        {
            // sharedMaterial is the asset used by every renderer that has it, which is why its
            // original offsets are saved here.
            material = renderer.sharedMaterial;
            if (material != null)
            {
                mainOffset = material.GetTextureOffset("_MainTex");
                if (material.HasProperty("_MaskTex"))
                {
                    maskOffset = material.GetTextureOffset("_MaskTex");
                }
            }
        }

        // Starting previousSize equal to TilingSize means the first frame sees no size change.
        tilingTime = TilingTime;
        previousSize = TilingSize;
    }

    public void LateUpdate()
    {
        // Nothing is built until the emitter has live particles; the instance count comes from the
        // particle array at that moment.
        if (ParticeSystemEmitter.particleCount == 0)
        {
            return;
        }

        // A TilingSize change drops the built instances, so the block below rebuilds them with the
        // new scale.
        if (previousSize != TilingSize)
        {
            ClearInstances();
            previousSize = TilingSize;
        }

        Vector3 scale = new Vector3(1, 1, 1);

        if (instances == null)
        {
            Particle[] particles = ParticeSystemEmitter.particles;

            // The fixed seed makes geometry picks, colors, per-quad scales and tile columns repeat
            // identically on every rebuild.
            UnityEngine.Random.seed = 0;

            // ScaleFactor sets what share of particles gets an instance, capped at all of them:
            // 200 particles with 0.5 give 100 instances, and with 2.0 still give 200.
            int size = Mathf.Min(particles.Length, (int) (particles.Length*ScaleFactor));
            instances = new CombineInstance[size];

            // All four quad positions sit at the instance origin; the visible corner offsets are
            // carried in uv2 instead.
            Vector3[] verts = new[] {Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
            // Triangles 0-2-1 and 0-3-2 over corners ordered bottom-left, bottom-right, top-right,
            // top-left after the uv reorder below.
            int[] tris = new[] {0, 2, 1, 0, 3, 2};

            for (int i = 0; i < size; i++)
            {
                int rndIndex = UnityEngine.Random.Range(0, InstanceGeometry.Length);
                if (rndIndex == InstanceGeometry.Length)
                {
                    rndIndex--;
                }

                if (AlignToView)
                {
                    // Aligned instances share the source mesh itself, which is why ClearInstances
                    // must not destroy these meshes.
                    instances[i].mesh = InstanceGeometry[rndIndex].GetComponent<MeshFilter>().sharedMesh;
                }
                else
                {
                    Mesh mesh = InstanceGeometry[rndIndex].GetComponent<MeshFilter>().sharedMesh;
                    // Only the first four uvs and vertices of the source mesh are used, so it
                    // needs at least four of each.
                    Vector2[] uvs = mesh.uv;
                    Vector3[] vertices = mesh.vertices;
                    Color[] colors = null;

                    // With both counts set, CreateTileCopy applies a random scale, an optional
                    // tile column and colors. With both counts zero, the corners are scaled by
                    // TilingSize. With only one count zero, the raw corners and uvs are used and
                    // there are no colors.
                    if (TilingX > 0 && TilingY > 0)
                    {
                        CreateTileCopy(ref uvs, ref vertices, out colors);
                    }
                    else if (TilingX == 0 && TilingY == 0)
                    {
                        mesh.vertices.CopyTo(vertices, 0);

                        for (int vertIndex = 0; vertIndex < vertices.Length; vertIndex++)
                        {
                            vertices[vertIndex].x *= TilingSize;
                            vertices[vertIndex].y *= TilingSize;
                        }
                    }

                    // Source corners 2 and 3 are swapped in both uv and uv2 to match the corner
                    // order of the triangle list. The colors array is taken as is, so colors 0 and
                    // 1 land on the bottom edge.
                    instances[i].mesh = new Mesh
                                            {
                                                vertices = verts,
                                                uv =
                                                    new[]
                                                        {
                                                            uvs[0], uvs[1], uvs[3], uvs[2]
                                                        },
                                                uv2 =
                                                    new[]
                                                        {
                                                            new Vector2(vertices[0].x, vertices[0].y),
                                                            new Vector2(vertices[1].x, vertices[1].y),
                                                            new Vector2(vertices[3].x, vertices[3].y),
                                                            new Vector2(vertices[2].x, vertices[2].y)
                                                        },
                                                colors = colors,
                                                triangles = tris
                                            };
                }

            }

            // Non-aligned quads are placed once at their particle's position with no rotation and
            // combined a single time; their positions do not change afterwards.
            if (!AlignToView)
            {
                // map instances to particles
                for (int i = 0; i < instances.Length; i++)
                {
                    instances[i].transform = Matrix4x4.TRS(particles[i].position, Quaternion.identity, scale);
                }

                // set the new created mesh to particle system mesh filter
                GetComponent<MeshFilter>().mesh.CombineMeshes(instances);
            }

            // The emitter is stopped after the snapshot so no new particles appear over the
            // instances; Reset turns it back on.
            ParticeSystemEmitter.emit = false;
            ParticeSystemEmitter.enabled = false;
        }

        // In the aligned path on non-mobile targets, each frame every instance is rebuilt facing
        // from its particle toward the camera, and the combined mesh is regenerated. On mobile
        // nothing is combined.
        if (Camera.main != null && AlignToView)
        {
            if (Global.TargetPlatform != MagicPlatform.MOBILE)
            {
                Vector3 camPos = Camera.main.transform.position;
                // Particle positions are read again each frame and matched to instances by index,
                // which holds because instances never outnumber particles.
                Particle[] particles = ParticeSystemEmitter.particles;

                // align particles to view
                for (int i = 0; i < instances.Length; i++)
                {
                    instances[i].transform = Matrix4x4.TRS(particles[i].position,
                                                           Quaternion.LookRotation(camPos - particles[i].position), scale);
                }

                // set the new created mesh to particle system mesh filter
                GetComponent<MeshFilter>().mesh.CombineMeshes(instances);
            }
        }
        else if (Camera.main != null)
        {
            // In the non-aligned path, tile animation runs and world up is published as the global
            // shader vector _CamUp.
            AnimateTiles();
            Shader.SetGlobalVector("_CamUp", Vector3.up);
        }
    }

    public void OnDestroy()
    {
        // Reset re-enables the emitter and frees the meshes; the saved offsets are then written
        // back so the shared material does not keep the last animated tile.
        Reset();
        if (material != null)
        {
            material.SetTextureOffset("_MainTex", mainOffset);
            if (material.HasProperty("_MaskTex"))
            {
                material.SetTextureOffset("_MaskTex", maskOffset);
            }
        }
    }

    /// <summary>
    /// Returns the object to plain particle rendering by restarting the emitter, freeing any built
    /// quads and destroying the combined mesh. After this, the next LateUpdate with particles
    /// rebuilds everything.
    /// </summary>
    public void Reset()
    {
        // enable particle emitter
        ParticeSystemEmitter.emit = true;
        ParticeSystemEmitter.enabled = true;

        // clear copies
        ClearInstances();

        Destroy(GetComponent<MeshFilter>().mesh);
        GetComponent<MeshFilter>().mesh = null;
    }

    /// <summary>
    /// Tile movement
    /// </summary>
    private void AnimateTiles()
    {
        if (TilingX == 0 || TilingY == 0)
        {
            return;
        }

        if (material == null)
        {
            return;
        }

        // The timer counts down by frame time and steps the tile only when it reaches zero or
        // below, so at most one step happens per TilingTime seconds.
        if (tilingTime > 0)
        {
            tilingTime -= Time.deltaTime;
            return;
        }
        tilingTime = TilingTime;

        // x walks columns left to right and y steps down from the top. For example, TilingX 4,
        // TilingY 2 and TilingYMax 1 give x 0, 0.25, 0.5, 0.75 at y 1, then the same at y 0.5,
        // then wrap.
        Vector2 offset = new Vector2(1.0f/TilingX*tileIndex, 1.0f - 1.0f/(TilingYMax*TilingY)*tileIndexY);

        // set shader offset
        material.SetTextureOffset("_MainTex", offset);
        // Both textures move together, and since this is the shared material, every renderer using
        // it animates in step.
        material.SetTextureOffset("_MaskTex", offset);

        // After the last column the row advances, and after the last row both counters are back at
        // zero.
        tileIndex++;
        if (tileIndex >= TilingX)
        {
            tileIndex = 0;
            tileIndexY++;

            tileIndexY = tileIndexY < TilingY ? tileIndexY : 0;
        }
    }

    /// <summary>
    /// Clear instances
    /// </summary>
    private void ClearInstances()
    {
        if (instances != null)
        {
            for (int i = 0; i < instances.Length; i++)
            {
                // Only quads built for the non-aligned path are owned here; aligned instances
                // point at source meshes that must survive.
                if (!AlignToView)
                {
                    Destroy(instances[i].mesh);
                }
                instances[i].mesh = null;
            }
            // Null marks the set as gone, so LateUpdate rebuilds on its next frame with particles.
            instances = null;
        }
    }

    /// <summary>
    /// Create tile copy of planes
    /// </summary>
    private void CreateTileCopy(ref Vector2[] uvs, ref Vector3[] vertices, out Color[] colors)
    {
        colors = null;

        // With a palette, one random color goes on the bottom edge and usually on the top edge
        // too. In about one case in ten, a second random pick, which may repeat the first, colors
        // the top edge.
        if (Colors.Length > 0)
        {
            int firstOne = UnityEngine.Random.Range(0, Colors.Length);
            colors = new Color[4];

            colors[0] = Colors[firstOne];
            colors[1] = Colors[firstOne];

            if (UnityEngine.Random.value > 0.9f)
            {
                firstOne = UnityEngine.Random.Range(0, Colors.Length);
            }

            colors[2] = Colors[firstOne];
            colors[3] = Colors[firstOne];
        }

        // Each axis gets its own scale within previousSize plus or minus 0.1; with TilingSize 1.7,
        // a quad spans 1.6 to 1.8 times its source size per axis.
        float randomScaleX = previousSize + UnityEngine.Random.value*0.2f - 0.1f;
        float randomScaleY = previousSize + UnityEngine.Random.value*0.2f - 0.1f;

        Vector3[] neVec = new Vector3[4];
        neVec[0] = new Vector3(vertices[0].x*randomScaleX, vertices[0].y*randomScaleY, vertices[0].z);
        neVec[1] = new Vector3(vertices[1].x*randomScaleX, vertices[1].y*randomScaleY, vertices[1].z);
        neVec[2] = new Vector3(vertices[2].x*randomScaleX, vertices[2].y*randomScaleY, vertices[2].z);
        neVec[3] = new Vector3(vertices[3].x*randomScaleX, vertices[3].y*randomScaleY, vertices[3].z);
        // The caller's array is replaced rather than edited.
        vertices = neVec;

        // Tile columns are randomised only for single-row sheets; otherwise the source uvs are
        // kept.
        if (TilingY != 1)
        {
            return;
        }

        // Shifts the source quad's u range by whole columns: with TilingX 4 and column 2, u grows
        // by 0.5.
        int indexOfCopy = UnityEngine.Random.Range(0, TilingX);
        float xCoordsLeft = uvs[0].x + indexOfCopy/(float) TilingX;
        float xCoordsRight = uvs[1].x + indexOfCopy/(float) TilingX;
        float yCoordsDown = uvs[0].y;
        float yCoordsUp = uvs[2].y;

        // Stored as bottom-left, bottom-right, top-left, top-right, which the caller swaps into
        // the final corner order.
        uvs = new Vector2[4];
        uvs[0] = new Vector2(xCoordsLeft, yCoordsDown);
        uvs[1] = new Vector2(xCoordsRight, yCoordsDown);
        uvs[3] = new Vector2(xCoordsRight, yCoordsUp);
        uvs[2] = new Vector2(xCoordsLeft, yCoordsUp);
    }
}
