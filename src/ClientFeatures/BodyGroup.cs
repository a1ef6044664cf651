/*
 * Groups the bodies, joints and contacts that belong together, with pooled reuse through the
 * static Pool and ClearAll. The constructor wraps each list in a read-only view once. Because the
 * views wrap the same lists, later adds and clears show through them without rebuilding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using AssetStreaming;

namespace ClientFeatures
{
	public class BodyGroup
	{
		public BodyGroup()
		{
			this.ContactList = new List<Contact>();
			this.BodyList = new List<Body>();
			this.JointList = new List<Joint>();
			this.contactsView = this.ContactList.AsReadOnly();
			this.bodiesView = this.BodyList.AsReadOnly();
			this.jointsView = this.JointList.AsReadOnly();
			// Interlocked.Increment gives each instance a distinct id even when groups are built
			// on several threads; the first instance gets 1.
			this.instanceId = Interlocked.Increment(ref BodyGroup.instanceCounter);
		}

		public ReadOnlyCollection<Body> BodiesView()
		{
			return this.bodiesView;
		}

		public ReadOnlyCollection<Joint> JointsView()
		{
			return this.jointsView;
		}

		public ReadOnlyCollection<Contact> ContactsView()
		{
			return this.contactsView;
		}

		/// <summary>
		/// Reads index 0 directly, so an empty group throws ArgumentOutOfRangeException; the caller
		/// must ensure at least one body exists.
		/// </summary>
		public bool IsFirstBodyActive()
		{
			return this.BodyList[0].IsActive();
		}

		/// <summary>
		/// After each body is told its new state, InactiveTime is reset to 0 only for bodies that
		/// still report inactive after being set active.
		/// </summary>
		public void SetActive(bool active)
		{
			foreach (Body body in this.BodyList)
			{
				body.SetActive(active);
				if (active)
				{
					if (!body.IsActive())
					{
						body.InactiveTime = 0f;
					}
				}
			}
		}

		internal void ClearAll()
		{
			this.JointList.Clear();
			this.BodyList.Clear();
			this.ContactList.Clear();
		}

		public static ObjectPool<BodyGroup> Pool = new ObjectPool<BodyGroup>();

		private static int instanceCounter = 0;

		private ReadOnlyCollection<Body> bodiesView;

		private ReadOnlyCollection<Joint> jointsView;

		private ReadOnlyCollection<Contact> contactsView;

		internal List<Body> BodyList;

		internal List<Joint> JointList;

		internal List<Contact> ContactList;

		private int instanceId;
	}
}
