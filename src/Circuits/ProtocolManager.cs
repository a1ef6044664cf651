/*
 * Holds the registered protocol handlers and updates each one per tick. Unregister only nulls a
 * handler's slot, so a handler can unregister itself from inside its own Update without shifting
 * the loop's indices; the nulls are removed after the loop. Closing releases each handler's
 * connection but keeps the handlers in the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Configuration;

using LightmapTransfer;
using App.Globals;
using Client.Network;


namespace Circuits
{
	public class ProtocolManager : ServiceLocator
	{
	    public bool KeepAlive;

	    private List<ProtocolHandler> handlers = new List<ProtocolHandler>();
	
		public int UpdateBudget = 10;

		protected ProtocolManager()
		{
		}
	
		public override void OnApplicationQuit()
		{
			this.CloseAllClients();
		}
	
		public override void Shutdown()
		{
			base.Shutdown();
			this.CloseAllClients();
		}
	
		public void Register(ProtocolHandler icVar)
		{
			this.handlers.Add(icVar);
		}
	
		public static ProtocolManager Instance()
		{
			return ServiceLocator.Get<ProtocolManager>();
		}

		public bool HasActiveClient()
		{
		    return handlers.Count > 0 && handlers.Any(m => m != null);
		}
	
		public void CloseAllClients()
		{
			foreach (ProtocolHandler current in this.handlers)
			{
				if (current == null)
				{
					continue;
				}
				IConnection k;
				if ((k = current.GetOwner()) != null)
				{
					k.Release();
				}
				else
				{
					Global.Touch();
				}
			}
		}
	
		/// <summary>
		/// Clears every handler whose connection equals k, so duplicate registrations are all
		/// removed.
		/// </summary>
		public void Unregister(IConnection k)
		{
			for (int i = 0; i < this.handlers.Count; i++)
			{
				if (this.handlers[i] != null && this.handlers[i].GetOwner() == k)
				{
					this.handlers[i] = null;
				}
			}
		}
	
		public override void Update()
		{
			for (int i = 0; i < this.handlers.Count; i++)
			{
				ProtocolHandler icVar = this.handlers[i];
				if (icVar == null)
				{
					continue;
				}
				icVar.Update();
			}
			this.handlers.RemoveAll((m => m == null));
		}
	}
}
