using System.Collections.Generic;
using System.Collections.ObjectModel;
using ClientFeatures;

namespace AssetStreaming
{
	/// <summary>
	/// Rigid-body world: moves its bodies under forces and gravity, finds their contacts through its collision resolver and
	/// solves them with impulses. Trigger bodies stay where they are put and only report contacts.
	/// </summary>
	public class World
	{
		public Vec3 Gravity = new Vec3(0f, -9.81f, 0f);

		/// <summary>
		/// Seconds a body must stay nearly still before it is put to sleep.
		/// </summary>
		public float DeactivationTime = 2f;

		public float SleepVelocity = 0.05f;

		private readonly CollisionResolver collisionResolver;

		private readonly List<Body> bodies = new List<Body>();

		private readonly ReadOnlyCollection<Body> bodiesView;

		private readonly List<Contact> contacts = new List<Contact>();

		private readonly ContactSettings contactSettings = new ContactSettings();

		private float angularDamping;

		private float linearDamping;

		public World(CollisionResolver collisionResolver)
		{
			this.collisionResolver = collisionResolver;
			this.bodiesView = this.bodies.AsReadOnly();
			this.collisionResolver.AddContactResolved(new ContactResolvedHandler(this.OnContactResolved));
		}

		public ContactSettings GetContactSettings()
		{
			return this.contactSettings;
		}

		public ReadOnlyCollection<Body> GetBodies()
		{
			return this.bodiesView;
		}

		public ReadOnlyCollection<Contact> GetContacts()
		{
			return this.contacts.AsReadOnly();
		}

		public void AddBody(Body body)
		{
			if (body == null || this.bodies.Contains(body))
			{
				return;
			}
			this.bodies.Add(body);
			this.collisionResolver.Resolve(body);
		}

		public bool RemoveBody(Body body)
		{
			if (!this.bodies.Remove(body))
			{
				return false;
			}
			this.collisionResolver.ShouldPair(body);
			return true;
		}

		/// <summary>
		/// Per-second rates at which the spin and the speed of damped bodies fade.
		/// </summary>
		public void SetDampingFactors(float angular, float linear)
		{
			this.angularDamping = angular;
			this.linearDamping = linear;
		}

		/// <summary>
		/// Advances the world by the time step (multithread: the collision resolver may spread its work).
		/// </summary>
		public void Step(float timeStep, bool multithread)
		{
			if (timeStep <= 0f)
			{
				return;
			}
			foreach (Body body in this.bodies)
			{
				if (!body.IsTrigger)
				{
					body.IntegrateForces(timeStep, this.Gravity);
				}
			}
			foreach (Contact contact in this.contacts)
			{
				Contact.Pool.Return(contact);
			}
			this.contacts.Clear();
			this.collisionResolver.SetSolving(multithread);
			foreach (Contact contact in this.contacts)
			{
				contact.PrepareForIteration(timeStep);
			}
			for (int i = 0; i < this.contactSettings.Iterations; i++)
			{
				foreach (Contact contact in this.contacts)
				{
					contact.Iterate();
				}
			}
			foreach (Contact contact in this.contacts)
			{
				contact.Separate();
			}
			foreach (Body body in this.bodies)
			{
				if (body.IsTrigger || body.IsStatic || !body.IsActive())
				{
					continue;
				}
				this.ApplyDamping(body, timeStep);
				body.IntegrateVelocities(timeStep);
				this.UpdateSleep(body, timeStep);
			}
		}

		private void ApplyDamping(Body body, float timeStep)
		{
			if (body.Damping == Body.DampingType.None)
			{
				return;
			}
			float linear = System.Math.Max(0f, 1f - this.linearDamping * timeStep);
			body.linearVelocity = body.linearVelocity * linear;
			if (body.Damping == Body.DampingType.All)
			{
				float angular = System.Math.Max(0f, 1f - this.angularDamping * timeStep);
				body.angularVelocity = body.angularVelocity * angular;
			}
		}

		private void UpdateSleep(Body body, float timeStep)
		{
			float limit = this.SleepVelocity * this.SleepVelocity;
			if (body.AllowDeactivation && body.linearVelocity.LengthSquared() < limit && body.angularVelocity.LengthSquared() < limit)
			{
				body.InactiveTime += timeStep;
				if (body.InactiveTime > this.DeactivationTime)
				{
					body.SetActive(false);
				}
			}
			else
			{
				body.InactiveTime = 0f;
			}
		}

		private void OnContactResolved(Body first, Body second, Vec3 firstPoint, Vec3 secondPoint, Vec3 normal, float penetration)
		{
			if (first.IsTrigger || second.IsTrigger)
			{
				return;
			}
			bool firstMoves = !first.IsStatic;
			bool secondMoves = !second.IsStatic;
			if (!firstMoves && !secondMoves)
			{
				return;
			}
			if (firstMoves && secondMoves)
			{
				if (first.IsActive() && !second.IsActive())
				{
					second.SetActive(true);
				}
				else if (second.IsActive() && !first.IsActive())
				{
					first.SetActive(true);
				}
			}
			Contact contact = Contact.Pool.Rent();
			Vec3 separating = -normal;
			contact.Initialize(first, second, firstPoint, secondPoint, separating, penetration, this.contactSettings);
			this.contacts.Add(contact);
		}
	}
}
