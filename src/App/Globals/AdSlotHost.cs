using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// The game's base MonoBehaviour: the engine messages that subclasses extend are virtual, and the asset manager
	/// tracks the assets that each host loads.
	/// </summary>
	public class AdSlotHost : MonoBehaviour
	{
		public virtual void Awake()
		{
		}

		public virtual void Start()
		{
		}

		public virtual void OnEnable()
		{
		}

		public virtual void OnDisable()
		{
		}
	}
}
