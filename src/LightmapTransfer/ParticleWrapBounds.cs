/*
 * Keeps a particle system's particles inside a box centered on the object by wrapping each
 * coordinate across the box. It also sets every particle's velocity to straight down at FallSpeed.
 * This runs each Update, and also on gizmo drawing when the gizmo flag is enabled. AlignToEdge
 * additionally places the object half the shorter horizontal box side forward.
 */
namespace LightmapTransfer
{

  using UnityEngine;

  public class ParticleWrapBounds : MonoBehaviour
  {
    public float FallSpeed;
    public bool AlignToEdge;
    public Vector3 Bounds;
    private bool gizmoEnabled;
    /// <summary>
    /// GetParticles fills at most the buffer length, so only the first 5000 particles are handled.
    /// </summary>
    private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[5000];

    public ParticleWrapBounds()
    {
    }

    protected void SnapToEdge()
    {
      // Example: Bounds (40, 10, 20) puts the object at local (0, 0, 10).
      transform.localPosition = Vector3.forward * Mathf.Min(this.Bounds.x, this.Bounds.z) * 0.5f;
    }

    protected float WrapCoordinate(float value, float size)
    {
      // C# % keeps the dividend's sign, so a second modulo is needed: -30 gives -30 + 100 = 70,
      // then 70 % 100 = 70.
      return (value % size + size) % size;
    }

    public void OnDrawGizmos()
    {
      if (!this.IsGizmoEnabled())
      {
        return;
      }
      this.WrapParticles();
      if (this.AlignToEdge)
      {
        this.SnapToEdge();
      }
    }

    public void Update()
    {
      this.WrapParticles();
      if (this.AlignToEdge)
      {
        this.SnapToEdge();
      }
    }

    protected void WrapParticles()
    {
      ParticleSystem system;
      int count;
      Vector3 size;
      Vector3 halfSize;
      Vector3 center;
      Vector3 origin;
      int i;
      Vector3 position;
      system = GetComponent<ParticleSystem>();
      if (system == null)
      {
        return;
      }
      count = system.GetParticles(this.particles);
      size = this.Bounds;
      halfSize = size * 0.5f;
      center = transform.position;
      // Positions are wrapped relative to the box's minimum corner, then shifted back.
      origin = center - halfSize;
      for (i = 0; i < count; i++)
      {
        position = this.particles[i].position;
        position.x = this.WrapCoordinate(position.x - origin.x, size.x) + origin.x;
        position.y = this.WrapCoordinate(position.y - origin.y, size.y) + origin.y;
        position.z = this.WrapCoordinate(position.z - origin.z, size.z) + origin.z;
        this.particles[i].position = position;
        this.particles[i].velocity = Vector3.down * this.FallSpeed;
      }
      system.SetParticles(this.particles, count);
    }

    public bool IsGizmoEnabled()
    {
      return this.gizmoEnabled;
    }

    public void SetGizmoEnabled(bool enabled)
    {
      this.gizmoEnabled = enabled;
    }
  }
}
