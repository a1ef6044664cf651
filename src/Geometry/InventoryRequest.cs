using System.Collections.Generic;
using System.Linq;
using App.Commands;
using App.Globals;
using Circuits;
using Client.Network;
using Configuration;
using LightmapTransfer;

namespace Geometry
{
	///<summary>
	/// Sends commands that belong to the device rather than to a player (inventory, device registration) to the game
	/// server, without a login and without a dialog, and closes when all are answered or the connection failed. The
	/// parent reads the outcome in HandleMessage.
	///</summary>
	public class InventoryRequest : ServiceLocator
	{
		private readonly List<ClientCommand> pending = new List<ClientCommand>();

		private readonly List<ClientCommand> sent = new List<ClientCommand>();

		private GhostserverProtocol protocol;

		private bool connectionError;

		private int answered;

		/// <summary>
		/// Queues a command for the next time the state is opened.
		/// </summary>
		public void Send(ClientCommand command)
		{
			pending.Add(command);
		}

		/// <summary>
		/// Queues the upload of an inventory (the full counts, or a modification of them).
		/// </summary>
		public void Init(InventoryCounts counts, string edition, bool isModification)
		{
			Send(new SetInventoryRequest(this, edition, counts.Serialize(string.Empty), isModification));
		}

		public bool HasConnectionError()
		{
			return connectionError;
		}

		public bool HasCommandError()
		{
			return sent.Any(command => command.HasError());
		}

		public IEnumerable<T> GetCommands<T>() where T : ClientCommand
		{
			return sent.OfType<T>();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			sent.Clear();
			sent.AddRange(pending);
			pending.Clear();
			connectionError = false;
			answered = 0;

			if (sent.Count == 0)
			{
				NextState();
				return;
			}

			var batch = new RequestBatch();
			foreach (ClientCommand command in sent)
			{
				command.owner = this;
				batch.Add(command);
			}

			protocol = new GhostserverProtocol(new HttpConnection(this), Get<TrackCatalog>().GetServerUrl(0), 0);
			protocol.SetActive(false);
			protocol.Send(batch);
		}

		public override void OnExit()
		{
			Close();
			base.OnExit();
		}

		public override void OnCommandResult(object result)
		{
			base.OnCommandResult(result);
			if (sent.Contains(result as ClientCommand))
			{
				answered++;
				if (answered == sent.Count)
				{
					Close();
					NextState();
				}
			}
		}

		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			if (protocol != null && (message is BareMessage || message is FlagMessage || message is EmptyMessage))
			{
				Global.LogCategoryMessage(LogCat.NETWORK, "InventoryRequest: connection failed", null);
				connectionError = true;
				handled = true;
				Close();
				NextState();
			}
		}

		private void Close()
		{
			if (protocol != null)
			{
				protocol.Disconnect();
				ServiceLocator.Get<ProtocolManager>().Unregister(protocol.GetOwner());
				protocol = null;
			}
		}
	}
}
