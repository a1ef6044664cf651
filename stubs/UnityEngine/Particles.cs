// Stand-in of the Unity engine: legacy particles and the particle system; they keep their particles and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Particle
	{
		public Vector3 position { get; set; }
		internal Vector3 velocity { get; set; }
		internal float energy { get; set; }
		internal float startEnergy { get; set; }
		internal float size { get; set; }
		internal Color color { get; set; }
	}

	public partial class ParticleEmitter : Component
	{
		private List<Particle> m_Particles = new List<Particle>();

		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public float minSize { get; set; } = 0.1f;
		public float maxSize { get; set; } = 0.1f;
		internal float minEnergy { get; set; } = 3f;
		internal float maxEnergy { get; set; } = 3f;
		public Vector3 worldVelocity { get; set; }

		public Particle[] particles
		{
			get { return m_Particles.ToArray(); }
			set { m_Particles = value == null ? new List<Particle>() : new List<Particle>(value); }
		}

		public int particleCount { get { return m_Particles.Count; } }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				float energy = Random.Range(minEnergy, maxEnergy);
				Vector3 velocity = worldVelocity;
				m_Particles.Add(new Particle { position = transform.position, velocity = velocity, energy = energy, startEnergy = energy, size = Random.Range(minSize, maxSize), color = Color.white });
			}
		}

		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
		{
			m_Particles.Add(new Particle { position = pos, velocity = velocity, size = size, energy = energy, startEnergy = energy, color = color });
		}

		internal override void AfterClone(Component source) { m_Particles = new List<Particle>(((ParticleEmitter)source).m_Particles); }
	}

	public sealed partial class ParticleAnimator : Component
	{
		public Color[] colorAnimation { get; set; } = { Color.white, Color.white, Color.white, Color.white, Color.white };
	}

	public sealed partial class ParticleSystemRenderer : Renderer
	{
		public float cameraVelocityScale { get; set; }
		public float velocityScale { get; set; }
	}

	public sealed partial class ParticleSystem : Component
	{
		public partial struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
		}

		private Particle[] m_Particles = new Particle[0];

		/// <summary>Copies the live particles into the array; returns how many were copied.</summary>
		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			size = Math.Max(0, Math.Min(size, particles.Length));
			m_Particles = new Particle[size];
			Array.Copy(particles, m_Particles, size);
		}
	}
}
