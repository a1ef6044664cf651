// Stand-in of the Unity engine: cameras, renderers, materials, shaders, meshes, lights and render settings; they hold their values and render nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed partial class Camera : Behaviour
	{
		private float m_Aspect = -1f;
		internal static Camera s_Current;

		internal static void Reset() { s_Current = null; }

		public float fieldOfView { get; set; } = 60f;
		internal float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		internal float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

		/// <summary>The viewport rectangle, in normalized coordinates.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		internal Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		internal float pixelWidth { get { return pixelRect.width; } }
		internal float pixelHeight { get { return pixelRect.height; } }

		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}

		public static Camera main
		{
			get
			{
				foreach (Object o in EngineHost.FindObjects(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		public static Camera current { get { return s_Current; } }

		internal Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 world = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.Inverse(world);
			}
		}

		internal Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic)
					return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = clip.w == 0f ? 1E-06f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
		}
	}

	public partial class Renderer : Component
	{
		private Material[] m_Materials = new Material[0];
		private bool m_InstancedMaterials;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapTilingOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		private void InstanceMaterials()
		{
			if (m_InstancedMaterials)
				return;
			m_InstancedMaterials = true;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] != null)
				{
					Material copy = new Material(m_Materials[i]);
					copy.name = m_Materials[i].name + " (Instance)";
					m_Materials[i] = copy;
				}
			}
		}

		/// <summary>This renderer's own copy of its first material, made on first use as the engine does.</summary>
		public Material material
		{
			get
			{
				InstanceMaterials();
				return sharedMaterial;
			}
			set
			{
				m_InstancedMaterials = true;
				sharedMaterial = value;
			}
		}

		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter == null ? null : filter.sharedMesh;
			}
		}

		/// <summary>The world-space box around the renderer's mesh.</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
				Vector3 e = local.extents;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					world.Encapsulate(m.MultiplyPoint3x4(corner));
				}
				return world;
			}
		}

		internal override void AfterClone(Component source)
		{
			m_Materials = ((Renderer)source).m_Materials.Clone() as Material[];
			m_InstancedMaterials = false;
		}
	}

	public partial class MeshRenderer : Renderer
	{
	}

	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
		public SkinQuality quality { get; set; }
		public Mesh sharedMesh { get; set; }

		internal override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public partial class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();
		internal readonly HashSet<string> m_Properties = new HashSet<string>();

		internal Shader(string name)
		{
			this.name = name;
			m_Properties.Add("_Color");
			m_Properties.Add("_MainTex");
			string n = name.ToLowerInvariant();
			if (n.Contains("cutout"))
				m_Properties.Add("_Cutoff");
			if (n.Contains("particle"))
				m_Properties.Add("_TintColor");
			if (n.Contains("specular") || n.Contains("bumped"))
			{
				m_Properties.Add("_SpecColor");
				m_Properties.Add("_Shininess");
			}
			if (n.Contains("bumped"))
				m_Properties.Add("_BumpMap");
			if (n.Contains("lightmap"))
				m_Properties.Add("_LightMap");
			if (n.Contains("self-illumin"))
				m_Properties.Add("_Illum");
		}

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s.m_Destroyed)
			{
				s = new Shader(name);
				s_Shaders[name] = s;
			}
			return s;
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec) { s_GlobalVectors[propertyName] = vec; }
	}

	public partial class Material : Object
	{
		private Shader m_Shader;
		private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>True when the material's shader has the property, or the property was set on the material.</summary>
		public bool HasProperty(string propertyName)
		{
			return (m_Shader != null && m_Shader.m_Properties.Contains(propertyName)) || m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName)
				|| m_Textures.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; }

		public Color GetColor(string propertyName)
		{
			Color c;
			if (m_Colors.TryGetValue(propertyName, out c))
				return c;
			return propertyName == "_Color" || propertyName == "_TintColor" ? Color.white : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float f;
			return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_Textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Offsets[propertyName] = offset; }

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return m_Offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}

		internal void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (KeyValuePair<string, Color> p in mat.m_Colors)
				m_Colors[p.Key] = p.Value;
			foreach (KeyValuePair<string, float> p in mat.m_Floats)
				m_Floats[p.Key] = p.Value;
			foreach (KeyValuePair<string, Texture> p in mat.m_Textures)
				m_Textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in mat.m_Offsets)
				m_Offsets[p.Key] = p.Value;
		}

		internal override Object CloneAsset() { return new Material(this); }
	}

	public partial class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Vector2[] m_Uv = new Vector2[0];
		private Vector2[] m_Uv2 = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private int[] m_Triangles = new int[0];
		private Bounds m_Bounds;

		public Mesh() { name = ""; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++)
					result[i] = m_Colors[i];
				return result;
			}
			set
			{
				m_Colors = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < m_Colors.Length; i++)
					m_Colors[i] = value[i];
			}
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				int[] t = value == null ? new int[0] : (int[])value.Clone();
				foreach (int i in t)
				{
					if (i < 0 || i >= m_Vertices.Length)
						throw new UnityException("Mesh.triangles is out of bounds: some indices are referencing out of bounds vertices.");
				}
				m_Triangles = t;
			}
		}

		public int vertexCount { get { return m_Vertices.Length; } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = new Bounds();
		}

		internal void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			m_Bounds = new Bounds();
			m_Bounds.SetMinMax(min, max);
		}

		internal void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				Vector3 a = m_Vertices[m_Triangles[i]];
				Vector3 b = m_Vertices[m_Triangles[i + 1]];
				Vector3 c = m_Vertices[m_Triangles[i + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[m_Triangles[i]] += face;
				n[m_Triangles[i + 1]] += face;
				n[m_Triangles[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector4> tans = new List<Vector4>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector2> uv2s = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int> tris = new List<int>();
			bool allNormals = true, allTangents = true, allUv = true, allUv2 = true, allColors = true;
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
					continue;
				Mesh m = ci.mesh;
				allNormals &= m.m_Normals.Length == m.m_Vertices.Length;
				allTangents &= m.m_Tangents.Length == m.m_Vertices.Length;
				allUv &= m.m_Uv.Length == m.m_Vertices.Length;
				allUv2 &= m.m_Uv2.Length == m.m_Vertices.Length;
				allColors &= m.m_Colors.Length == m.m_Vertices.Length;
			}
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
					continue;
				Mesh m = ci.mesh;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				int offset = verts.Count;
				foreach (Vector3 v in m.m_Vertices)
					verts.Add(mat.MultiplyPoint3x4(v));
				if (allNormals)
				{
					foreach (Vector3 n in m.m_Normals)
						norms.Add(mat.MultiplyVector(n).normalized);
				}
				if (allTangents)
				{
					foreach (Vector4 t in m.m_Tangents)
					{
						Vector3 d = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
						tans.Add(new Vector4(d.x, d.y, d.z, t.w));
					}
				}
				if (allUv)
					uvs.AddRange(m.m_Uv);
				if (allUv2)
					uv2s.AddRange(m.m_Uv2);
				if (allColors)
					cols.AddRange(m.m_Colors);
				foreach (int i in m.m_Triangles)
					tris.Add(i + offset);
			}
			Clear();
			m_Vertices = verts.ToArray();
			m_Normals = norms.ToArray();
			m_Tangents = tans.ToArray();
			m_Uv = uvs.ToArray();
			m_Uv2 = uv2s.ToArray();
			m_Colors = cols.ToArray();
			m_Triangles = tris.ToArray();
			RecalculateBounds();
		}

		internal override Object CloneAsset()
		{
			Mesh copy = new Mesh();
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_Normals = (Vector3[])m_Normals.Clone();
			copy.m_Tangents = (Vector4[])m_Tangents.Clone();
			copy.m_Uv = (Vector2[])m_Uv.Clone();
			copy.m_Uv2 = (Vector2[])m_Uv2.Clone();
			copy.m_Colors = (Color[])m_Colors.Clone();
			copy.m_Triangles = (int[])m_Triangles.Clone();
			copy.m_Bounds = m_Bounds;
			copy.name = name;
			return copy;
		}

		/// <summary>The mesh of a primitive: a unit box for most, a coarse sphere for the sphere.</summary>
		internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
		{
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			List<Vector3> v = new List<Vector3>();
			List<int> t = new List<int>();
			if (type == PrimitiveType.Sphere)
			{
				const int rings = 8;
				const int segments = 12;
				for (int r = 0; r <= rings; r++)
				{
					float phi = Mathf.PI * r / rings;
					for (int s = 0; s <= segments; s++)
					{
						float theta = 2f * Mathf.PI * s / segments;
						v.Add(new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * 0.5f);
					}
				}
				for (int r = 0; r < rings; r++)
				{
					for (int s = 0; s < segments; s++)
					{
						int a = r * (segments + 1) + s;
						int b = a + segments + 1;
						t.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
					}
				}
			}
			else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
			{
				float h = type == PrimitiveType.Plane ? 5f : 0.5f;
				if (type == PrimitiveType.Plane)
					v.AddRange(new[] { new Vector3(-h, 0f, -h), new Vector3(h, 0f, -h), new Vector3(h, 0f, h), new Vector3(-h, 0f, h) });
				else
					v.AddRange(new[] { new Vector3(-h, -h, 0f), new Vector3(h, -h, 0f), new Vector3(h, h, 0f), new Vector3(-h, h, 0f) });
				t.AddRange(new[] { 0, 2, 1, 0, 3, 2 });
			}
			else
			{
				float hy = type == PrimitiveType.Cube ? 0.5f : 1f;
				for (int i = 0; i < 8; i++)
					v.Add(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -hy : hy, (i & 4) == 0 ? -0.5f : 0.5f));
				t.AddRange(new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 });
			}
			mesh.vertices = v.ToArray();
			mesh.triangles = t.ToArray();
			mesh.RecalculateNormals();
			return mesh;
		}
	}

	public partial struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed partial class MeshFilter : Component
	{
		private bool m_OwnMesh;

		public Mesh sharedMesh { get; set; }

		/// <summary>This filter's own copy of its mesh, made on first use as the engine does.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_OwnMesh)
				{
					m_OwnMesh = true;
					if (sharedMesh == null)
					{
						sharedMesh = new Mesh();
					}
					else
					{
						Mesh copy = (Mesh)sharedMesh.CloneAsset();
						copy.name = sharedMesh.name + " Instance";
						sharedMesh = copy;
					}
				}
				return sharedMesh;
			}
			set
			{
				m_OwnMesh = true;
				sharedMesh = value;
			}
		}

		internal override void AfterClone(Component source) { m_OwnMesh = false; }
	}

	public sealed partial class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}

	public sealed partial class LightmapSettings
	{
		private static LightmapData[] s_Lightmaps = new LightmapData[0];

		internal static void Reset() { s_Lightmaps = new LightmapData[0]; }

		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])s_Lightmaps.Clone(); }
			set { s_Lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
		}
	}

	public sealed partial class RenderSettings
	{
		internal static void Reset()
		{
			fog = false;
			fogColor = Color.gray;
			fogDensity = 0.01f;
			fogEndDistance = 300f;
		}

		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogEndDistance { get; set; } = 300f;
	}

	public sealed partial class GeometryUtility
	{
		/// <summary>The six planes of the camera's view volume: left, right, bottom, top, near, far, normals pointing inside.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		}

		internal static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
			Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				Vector3 n = new Vector3(eq[i].x, eq[i].y, eq[i].z);
				float len = n.magnitude;
				Plane p = new Plane();
				p.normal = n / len;
				p.distance = eq[i].w / len;
				planes[i] = p;
			}
			return planes;
		}

		/// <summary>True if the box is inside or crosses every plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center;
			Vector3 e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (Vector3.Dot(n, c) + p.distance + r < 0f)
					return false;
			}
			return true;
		}
	}

	public sealed partial class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
		{
			GUI.Record("Graphics.DrawTexture", null, screenRect, texture, false, null);
		}
	}

	public sealed partial class Light : Behaviour
	{
	}

	public partial class LODGroup : Component
	{
	}
}
