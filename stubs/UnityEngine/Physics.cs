// Stand-in of the Unity engine: colliders, raycasts against mesh colliders, rigidbodies and collisions; nothing is simulated.
using System;

namespace UnityEngine
{
	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		internal Collider collider { get; set; }
	}

	public partial struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	public partial class Collision
	{
		public Vector3 relativeVelocity { get; set; }
		internal Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public partial class Collider : Component
	{
		internal bool enabled { get; set; } = true;

		/// <summary>Casts the ray against this collider only.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy)
				return false;
			return RaycastCollider(ray, out hitInfo, distance);
		}

		internal virtual bool RaycastCollider(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>Ray against each triangle of the mesh in world space (both faces), nearest hit.</summary>
		internal override bool RaycastCollider(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (sharedMesh == null)
				return false;
			Vector3[] verts = sharedMesh.vertices;
			int[] tris = sharedMesh.triangles;
			Matrix4x4 m = transform.localToWorldMatrix;
			for (int i = 0; i < verts.Length; i++)
				verts[i] = m.MultiplyPoint3x4(verts[i]);
			bool hit = false;
			float best = distance;
			Vector3 o = ray.origin;
			Vector3 d = ray.direction;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = verts[tris[i]];
				Vector3 b = verts[tris[i + 1]];
				Vector3 c = verts[tris[i + 2]];
				Vector3 e1 = b - a;
				Vector3 e2 = c - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1E-08f)
					continue;
				float inv = 1f / det;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) * inv;
				if (v < 0f || u + v > 1f)
					continue;
				float t = Vector3.Dot(e2, q) * inv;
				if (t < 0f || t > best)
					continue;
				best = t;
				hit = true;
				Vector3 n = Vector3.Cross(e1, e2).normalized;
				if (Vector3.Dot(n, d) > 0f)
					n = -n;
				hitInfo = new RaycastHit { point = o + d * t, normal = n, distance = t, collider = this };
			}
			return hit;
		}
	}

	public sealed partial class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }

		/// <summary>The nearest hit among the enabled colliders of active objects.</summary>
		internal static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			float best = distance;
			foreach (Object o in EngineHost.FindObjects(typeof(Collider)))
			{
				Collider c = (Collider)o;
				RaycastHit h;
				if (c.Raycast(ray, out h, best) && h.distance <= best)
				{
					best = h.distance;
					hitInfo = h;
					hit = true;
				}
			}
			return hit;
		}
	}

	public sealed partial class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public bool freezeRotation { get; set; }
		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1f;

		/// <summary>The velocity change that one physics step of the force would make; the body is not simulated.</summary>
		public void AddRelativeForce(Vector3 force)
		{
			if (!isKinematic)
				velocity += transform.rotation * force / mass * Time.fixedDeltaTime;
		}

		public void AddRelativeForce(float x, float y, float z)
		{
			AddRelativeForce(new Vector3(x, y, z));
		}
	}
}
