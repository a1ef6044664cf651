/*
 * Decal geometry is collected in fixed-capacity buffers, and one component merges the visible
 * buffers into a single Unity mesh every frame. Callers fill a DecalBuffer with AddVertex and
 * AddTriangle and register it through AddDecal. LateUpdate then calls CollectVisibleDecals, which
 * ages fading decals, culls by distance and frustum and evicts decals over budget. It also sets
 * the running totals and attribute flags that BuildMesh uses to size its arrays, so the two calls
 * must run in that order in the same frame. BuildMesh concatenates the buffers, offsets their
 * indices and scales vertex alpha for distance and remaining life.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

namespace Configuration {
  /// <summary>
  /// Holds one decal's vertices and triangle indices in arrays allocated once at construction;
  /// counters track how much of each array is filled, and nothing ever grows the arrays.
  /// </summary>
  public class DecalBuffer {
    private Vector3[] vertices;

    private int[] triangleIndices;

    private Vector3[] normals;

    private Vector4[] tangents;

    private Color32[] colors;

    private Vector2[] uvs;

    /// <summary>
    /// Number of filled vertex slots, which is also the slot the next AddVertex writes to.
    /// </summary>
    public int VertexCount;

    /// <summary>
    /// Counts indices rather than triangles, so it rises by three per AddTriangle.
    /// </summary>
    public int TriangleIndexCount;

    /// <summary>
    /// Grown as positions are written and never shrunk, so after SetVertexPosition moves a vertex
    /// inward the bounds may stay larger than the geometry; DecalMesh uses it for culling and fade
    /// distance.
    /// </summary>
    public Bounds VertexBounds;

    /// <summary>
    /// RemoveDecals keeps persistent decals unless removeAll is passed.
    /// </summary>
    public bool Persistent;

    /// <summary>
    /// Written by DecalMesh.CollectVisibleDecals each frame: true only for decals within cull
    /// distance whose bounds touch the camera frustum.
    /// </summary>
    public bool IsInView;

    /// <summary>
    /// Once set, CollectVisibleDecals subtracts frame time from RemainingLife and removes the decal
    /// when it reaches zero.
    /// </summary>
    public bool IsFading;

    public Vector3[] GetVertices ( ) {
      return this.vertices;
    }

    private void SetVertices ( Vector3[] value ) {
      this.vertices = value;
    }

    public Vector2 [ ] GetUvs ( ) {
      return this.uvs;
    }

    private void SetUvs ( Vector2[] value ) {
      this.uvs = value;
    }

    public Vector3[] GetNormals ( ) {
      return this.normals;
    }

    private void SetNormals ( Vector3[] value ) {
      this.normals = value;
    }

    public Vector4[] GetTangents ( ) {
      return this.tangents;
    }

    private void SetTangents ( Vector4[] value ) {
      this.tangents = value;
    }

    public Color32[] GetColors ( ) {
      return this.colors;
    }

    private void SetColors ( Color32[] value ) {
      this.colors = value;
    }

    private void SetTriangleIndices ( int[] value ) {
      this.triangleIndices = value;
    }

    /// <summary>
    /// Acts as an alpha multiplier in BuildMesh; a value of 1 leaves colors unscaled, so a life of
    /// 0.5 halves the alpha.
    /// </summary>
    public float RemainingLife = 1f;

    /// <summary>
    /// triCount is a triangle count, so a buffer built with (4, 2) gets 4 vertex slots and 6 index
    /// slots; optional attribute arrays stay null unless requested, and the Add and Set methods
    /// check for that null.
    /// </summary>
    public DecalBuffer ( int vertexCount, int triCount, bool HasNormal = false, bool HasColors = false, bool HasUVs = false, bool HasTangents = false ) {
      this.SetVertices ( new Vector3[vertexCount] );
      this.SetTriangleIndices ( new int[triCount * 3] );
      if (HasNormal) {
        this.SetNormals ( new Vector3[vertexCount] );
      }
      if (HasTangents) {
        this.SetTangents ( new Vector4[vertexCount] );
      }
      if (HasColors) {
        this.SetColors ( new Color32[vertexCount] );
      }
      if (HasUVs) {
        this.SetUvs ( new Vector2[vertexCount] );
      }
    }

    /// <summary>
    /// Attributes whose array was not allocated are silently dropped, and attributes left null keep
    /// whatever the slot already held.
    /// </summary>
    public void AddVertex ( Vector3 position, Vector3? normal = null, Color32? color = null, Vector2? uv = null, Vector4? tangent = null ) {
      if (this.VertexCount >= this.GetVertices ( ).Length) {
        App.Globals.Global.LogErrorMessage ( "Decal vertex array is full!", null );
        return;
      }
      // The first vertex resets the bounds to a zero-size box at its position so the default box
      // at the origin is not swept in by Encapsulate.
      if (this.VertexCount == 0) {
        this.VertexBounds = new Bounds ( position, Vector3.zero );
      }
      if (normal.HasValue && this.GetNormals ( ) != null) {
        this.GetNormals ( ) [this.VertexCount] = normal.Value;
      }
      if (tangent.HasValue && this.GetTangents ( ) != null) {
        this.GetTangents ( ) [this.VertexCount] = tangent.Value;
      }
      if (color.HasValue && this.GetColors ( ) != null) {
        this.GetColors ( ) [this.VertexCount] = color.Value;
      }
      if (uv.HasValue && this.GetUvs ( ) != null) {
        this.GetUvs ( ) [this.VertexCount] = uv.Value;
      }
      this.VertexBounds.Encapsulate ( position );
      // The post-increment writes the position into the current slot and then advances the count,
      // so attributes above and the position share one index.
      this.GetVertices ( ) [this.VertexCount++] = position;
    }

    /// <summary>
    /// Reads only the attributes the source buffer has and hands them to AddVertex, so an attribute
    /// this buffer lacks is dropped and one the source lacks leaves this slot unwritten.
    /// </summary>
    public void CopyVertex ( DecalBuffer mesh, int vertexIndex ) {
      Vector3? normal = new Vector3? ( );
      if (mesh.GetNormals ( ) != null) {
        normal = new Vector3? ( mesh.GetNormals ( ) [vertexIndex] );
      }
      Vector4? tangent = new Vector4? ( );
      if (mesh.GetTangents ( ) != null) {
        tangent = new Vector4? ( mesh.GetTangents ( ) [vertexIndex] );
      }
      Color32? color = new Color32? ( );
      if (mesh.GetColors ( ) != null) {
        color = new Color32? ( mesh.GetColors ( ) [vertexIndex] );
      }
      Vector2? uv = new Vector2? ( );
      if (mesh.GetUvs ( ) != null) {
        uv = new Vector2? ( mesh.GetUvs ( ) [vertexIndex] );
      }
      this.AddVertex ( mesh.GetVertices ( ) [vertexIndex], normal, color, uv, tangent );
    }

    /// <summary>
    /// Only indices below VertexCount are accepted, so a slot can be moved only after AddVertex has
    /// filled it.
    /// </summary>
    public void SetVertexPosition ( int vertexIndex, Vector3 position ) {
      if (vertexIndex >= this.VertexCount) {
        App.Globals.Global.LogErrorMessage ( "Trying to set position outside of bounds!", null );
        return;
      }
      this.VertexBounds.Encapsulate ( position );
      this.GetVertices ( ) [vertexIndex] = position;
    }

    /// <summary>
    /// Refuses the whole call when this buffer has no color array, so the position is not written
    /// either.
    /// </summary>
    public void SetVertex ( int vertexIndex, Vector3 position, Color32 color ) {
      if (vertexIndex >= this.VertexCount || this.GetColors ( ) == null) {
        App.Globals.Global.LogErrorMessage ( "No vertex or trying to set vertex outside of bounds!", null );
        return;
      }
      this.VertexBounds.Encapsulate ( position );
      this.GetVertices ( ) [vertexIndex] = position;
      if (this.GetColors ( ) != null) {
        this.GetColors ( ) [vertexIndex] = color;
      }
    }

    public void SetVertexColor ( int vertexIndex, Color32 color ) {
      if (vertexIndex >= this.VertexCount || this.GetColors ( ) == null) {
        App.Globals.Global.LogErrorMessage ( "No colors or trying to set color outside of bounds!", null );
        return;
      }
      this.GetColors ( ) [vertexIndex] = color;
    }

    public void SetVertexNormal ( int vertexIndex, Vector3 normal ) {
      if (vertexIndex >= this.VertexCount || this.GetNormals ( ) == null) {
        App.Globals.Global.LogErrorMessage ( "No normals or trying to set normal outside of bounds!", null );
        return;
      }
      this.GetNormals ( ) [vertexIndex] = normal;
    }

    public void SetVertexTangent ( int vertexIndex, Vector4 tangent ) {
      if (vertexIndex >= this.VertexCount || this.GetTangents ( ) == null) {
        App.Globals.Global.LogErrorMessage ( "No tangents or trying to set tangent outside of bounds!", null );
        return;
      }
      this.GetTangents ( ) [vertexIndex] = tangent;
    }

    /// <summary>
    /// Indices are stored as given, relative to this buffer's own vertices; BuildMesh adds the
    /// offset when buffers are merged, and nothing checks them against VertexCount.
    /// </summary>
    public void AddTriangle ( int index0, int index1, int index2 ) {
      if (this.TriangleIndexCount + 3 > this.GetTriangleIndices ( ).Length) {
        App.Globals.Global.LogErrorMessage ( "Decal index array is full!", null );
        return;
      }
      this.GetTriangleIndices ( ) [this.TriangleIndexCount++] = index0;
      this.GetTriangleIndices ( ) [this.TriangleIndexCount++] = index1;
      this.GetTriangleIndices ( ) [this.TriangleIndexCount++] = index2;
    }

    public int [ ] GetTriangleIndices () {
      return this.triangleIndices;
    }
  }
}

/// <summary>
/// The merge copies decal vertex positions straight into the mesh and compares their bounds with
/// the camera's world position, so LateUpdate refuses to build unless the object has identity
/// position, rotation and scale.
/// </summary>
[RequireComponent ( typeof ( MeshFilter ) )]
[RequireComponent ( typeof ( MeshRenderer ) )]
public class DecalMesh : MonoBehaviour {
  private int totalVertexCount;

  private int totalIndexCount;

  private Mesh mesh;

  private MeshRenderer meshRenderer;

  private Transform cachedTransform;

  /// <summary>
  /// Newest decals sit at the front, so CollectVisibleDecals gives them the vertex budget first and
  /// evicts the older entries that overflow it.
  /// </summary>
  private LinkedList<Configuration.DecalBuffer> decals;

  private bool hasNormals;

  private bool hasTangents;

  private bool hasColors;

  private bool hasUvs;

  /// <summary>
  /// Caps the merged vertex total; MaxTriangles is turned into an index cap by multiplying by
  /// three.
  /// </summary>
  public int MaxVertexCount = 1000;

  public int MaxTriangles = 1000;

  public float DecalCullDistance = 100f;

  /// <summary>
  /// Squared distances between this and DecalCullDistance set the alpha ramp in BuildMesh; with the
  /// defaults, fading runs from 80 to 100 units.
  /// </summary>
  public float DecalFadeDistance = 80f;

  /// <summary>
  /// Fraction of either budget above which the decal that crosses it starts fading: with the
  /// defaults, past 700 vertices or 2100 indices.
  /// </summary>
  public float DecalRemovalFactor = 0.7f;

  public void OnDestroy () {
    // MeshFilter.mesh returns a copy owned by this component, so it is destroyed here with the
    // component.
    UnityEngine.Object.Destroy ( this.mesh );
  }

  public void Awake () {
    MeshFilter component = base.GetComponent<MeshFilter> ( );
    this.mesh = component.mesh;
    this.cachedTransform = base.GetComponent<Transform> ( );
    this.meshRenderer = base.GetComponent<MeshRenderer> ( );
  }

  /// <summary>
  /// Contains scans the whole list, so adding the same buffer twice has no effect.
  /// </summary>
  public void AddDecal ( Configuration.DecalBuffer meshPart ) {
    if (this.decals == null) {
      this.decals = new LinkedList<Configuration.DecalBuffer> ( );
    }
    if (!this.decals.Contains ( meshPart )) {
      this.decals.AddFirst ( meshPart );
    }
  }

  public void RemoveDecal ( Configuration.DecalBuffer meshPart ) {
    this.decals.Remove ( meshPart );
  }

  public void RemoveDecals ( bool removeAll = false ) {
    LinkedListNode<Configuration.DecalBuffer> linkedListNode = this.decals.First;
    while (linkedListNode != null) {
      // The next node is saved before Remove, because a removed node no longer links to the rest
      // of the list.
      LinkedListNode<Configuration.DecalBuffer> next = linkedListNode.Next;
      if (removeAll || !linkedListNode.Value.Persistent) {
        this.decals.Remove ( linkedListNode );
      }
      linkedListNode = next;
    }
  }

  public void LateUpdate () {
    // Clearing here keeps the last built geometry from staying on screen once every decal is gone
    // or the renderer is off.
    if (this.decals == null || this.decals.Count == 0 || !this.meshRenderer.enabled) {
      this.mesh.Clear ( );
      return;
    }
    if (this.cachedTransform.position != Vector3.zero || this.cachedTransform.rotation != Quaternion.identity || this.cachedTransform.lossyScale != Vector3.one) {
      App.Globals.Global.LogErrorMessage ( "'" + base.gameObject.name + "' must have identity transformation", base.gameObject );
      return;
    }
    Camera main = Camera.main;
    // Without a main camera the frame is skipped and the previous mesh is left as it was.
    if (main == null) {
      return;
    }
    List<Configuration.DecalBuffer> vertices = this.CollectVisibleDecals ( main );
    this.BuildMesh ( vertices, main.transform.position );
  }

  private List<Configuration.DecalBuffer> CollectVisibleDecals ( Camera camera ) {
    // Frustum planes are computed once per frame and reused for every decal's bounds test.
    Plane[] array = GeometryUtility.CalculateFrustumPlanes ( camera );
    List<Configuration.DecalBuffer> list = new List<Configuration.DecalBuffer> ( this.decals.Count );
    this.totalVertexCount = 0;
    this.totalIndexCount = 0;
    this.hasColors = false;
    this.hasNormals = false;
    this.hasUvs = false;
    LinkedListNode<Configuration.DecalBuffer> linkedListNode = this.decals.First;
    float deltaTime = Time.deltaTime;
    while (linkedListNode != null) {
      Configuration.DecalBuffer value = linkedListNode.Value;
      if (value.IsFading) {
        // Fading decals age even when they are out of view, so they can expire while not drawn.
        value.RemainingLife -= deltaTime;
        if (value.RemainingLife <= 0f) {
          LinkedListNode<Configuration.DecalBuffer> next = linkedListNode.Next;
          this.decals.Remove ( linkedListNode );
          linkedListNode = next;
          continue;
        }
      }
      // Squared distances avoid a square root; SqrDistance is zero when the camera is inside the
      // bounds, so such a decal always passes this test.
      float num = this.DecalCullDistance * this.DecalCullDistance;
      float num2 = value.VertexBounds.SqrDistance ( camera.transform.position );
      if (num2 > num) {
        value.IsInView = false;
        linkedListNode = linkedListNode.Next;
      } else {
        if (GeometryUtility.TestPlanesAABB ( array, value.VertexBounds )) {
          int num3 = this.totalVertexCount + value.VertexCount;
          int num4 = this.totalIndexCount + value.TriangleIndexCount;
          // A decal that would push either total past its cap is removed from the list entirely,
          // not just skipped this frame.
          if (num3 > this.MaxVertexCount || num4 > this.MaxTriangles * 3) {
            LinkedListNode<Configuration.DecalBuffer> next2 = linkedListNode.Next;
            this.decals.Remove ( linkedListNode );
            linkedListNode = next2;
            continue;
          }
          // Example: with 650 vertices already counted, a 100-vertex decal gives 750 > 700, so it
          // is drawn this frame but set to fade.
          if (( float ) num3 > this.DecalRemovalFactor * ( float ) this.MaxVertexCount || ( float ) num4 > this.DecalRemovalFactor * ( float ) this.MaxTriangles * 3f) {
            value.IsFading = true;
          }
          list.Add ( value );
          value.IsInView = true;
          this.totalVertexCount += value.VertexCount;
          this.totalIndexCount += value.TriangleIndexCount;
          // These flags are assigned rather than combined, so after the loop they describe the
          // last visible decal, and BuildMesh allocates attribute arrays from them.
          this.hasNormals = (value.GetNormals ( ) != null && value.GetNormals ( ).Length > 0);
          this.hasTangents = (value.GetTangents ( ) != null && value.GetTangents ( ).Length > 0);
          this.hasColors = (value.GetColors ( ) != null && value.GetColors ( ).Length > 0);
          this.hasUvs = (value.GetUvs ( ) != null && value.GetUvs ( ).Length > 0);
        } else {
          value.IsInView = false;
        }
        linkedListNode = linkedListNode.Next;
      }
    }
    return list;
  }

  /// <summary>
  /// Combines the bounds of the given buffers and assigns the result to the mesh; an empty list
  /// leaves the mesh bounds unchanged.
  /// </summary>
  public void RecalculateBounds ( List<Configuration.DecalBuffer> vertices ) {
    if (vertices.Count == 0) {
      return;
    }
    Bounds bounds = vertices [0].VertexBounds;
    for (int i = 1; i < vertices.Count; i++) {
      bounds.Encapsulate ( vertices [i].VertexBounds );
    }
    this.mesh.bounds = bounds;
  }

  /// <summary>
  /// Array sizes come from totals set by CollectVisibleDecals, so the loop fills each array exactly
  /// when every listed decal is copied.
  /// </summary>
  private void BuildMesh ( IEnumerable<Configuration.DecalBuffer> vertexList, Vector3 cameraPosition ) {
    Vector3[] array = new Vector3[this.totalVertexCount];
    int[] tris = new int[this.totalIndexCount];
    Vector3[] array2 = (!this.hasNormals) ? null : new Vector3[this.totalVertexCount];
    Color32[] array3 = (!this.hasColors) ? null : new Color32[this.totalVertexCount];
    Vector2[] array4 = (!this.hasUvs) ? null : new Vector2[this.totalVertexCount];
    Vector4[] array5 = (!this.hasTangents) ? null : new Vector4[this.totalVertexCount];
    int num = 0;
    int num2 = 0;
    foreach (Configuration.DecalBuffer current in vertexList) {
      if (num + current.VertexCount > this.MaxVertexCount || num2 + current.TriangleIndexCount > this.MaxTriangles * 3) {
        continue;
      }
      Array.Copy ( current.GetVertices ( ), 0, array, num, current.VertexCount );
      for (int i = 0; i < current.TriangleIndexCount; i++) {
        // Indices are shifted by the vertices already placed: a decal's triangle 0,1,2 copied
        // after 40 vertices becomes 40,41,42.
        tris [num2 + i] = current.GetTriangleIndices ( ) [i] + num;
      }
      if (array2 != null) {
        if (current.GetNormals ( ).Length > 0) {
          Array.Copy ( current.GetNormals ( ), 0, array2, num, current.VertexCount );
        } else {
          App.Globals.Global.LogErrorMessage ( "Decal requires normals", null );
        }
      }
      if (array5 != null) {
        if (current.GetTangents ( ).Length > 0) {
          Array.Copy ( current.GetTangents ( ), 0, array5, num, current.VertexCount );
        } else {
          App.Globals.Global.LogErrorMessage ( "Decal requires tangents", null );
        }
      }
      if (array3 != null) {
        if (current.GetColors ( ).Length > 0) {
          float num3 = 1f;
          float num4 = this.DecalFadeDistance * this.DecalFadeDistance;
          float num5 = current.VertexBounds.SqrDistance ( cameraPosition );
          // Alpha falls linearly between fade and cull distance: with 80 and 100, a decal at 90
          // gives 8100, and 1 - (8100 - 6400) / (10000 - 6400) ≈ 0.53, so alpha 200 becomes 105.
          if (num5 > num4) {
            if (num5 < num4) {
              App.Globals.Global.LogErrorMessage ( "Decal fade distance must be smaller than Decal cull distance.", base.gameObject );
            }
            float num6 = this.DecalCullDistance * this.DecalCullDistance;
            num3 = num5 - num4;
            num3 = 1f - num3 / (num6 - num4);
          }
          if (current.RemainingLife != 1f) {
            // Multiplied onto the distance factor: with life 0.5 the decal above drops to about
            // 0.26, and alpha 200 becomes 52 after the byte cast truncates.
            num3 *= current.RemainingLife;
          }
          // When no scaling applies, the colors are block-copied instead of being rewritten one
          // vertex at a time.
          if (num3 == 1f) {
            Array.Copy ( current.GetColors ( ), 0, array3, num, current.VertexCount );
          } else {
            for (int j = 0; j < current.VertexCount; j++) {
              Color32 c = current.GetColors ( ) [j];
              c.a = ( byte ) (( float ) c.a * num3);
              array3 [num + j] = c;
            }
          }
        } else {
          App.Globals.Global.LogErrorMessage ( "Decal requires colors", null );
        }
      }
      if (array4 != null) {
        if (current.GetUvs ( ).Length > 0) {
          Array.Copy ( current.GetUvs ( ), 0, array4, num, current.VertexCount );
        } else {
          App.Globals.Global.LogErrorMessage ( "Decal requires UVs", null );
        }
      }
      num += current.VertexCount;
      num2 += current.TriangleIndexCount;
    }
    // Clearing first drops the old triangles, so assigning a shorter vertex array does not leave
    // indices pointing past it.
    this.mesh.Clear ( );
    this.mesh.vertices = array;
    if (this.hasNormals) {
      this.mesh.normals = array2;
    }
    if (this.hasColors) {
      this.mesh.colors32 = array3;
    }
    if (this.hasUvs) {
      this.mesh.uv = array4;
    }
    if (this.hasTangents) {
      this.mesh.tangents = array5;
    }
    // Triangles are assigned last, after the vertices their indices refer to are in place.
    this.mesh.triangles = tris;
  }
}
