using System.Collections.Generic;
using App.Globals;
using Client.Network;
using Configuration;
using LightmapTransfer;

namespace App.Flow
{
	/// <summary>
	/// A state that sends its commands through StateNetworkTransfer and handles the answers: each answered command goes to
	/// HandleResponse; a failed transfer is sent again up to RetryCount times, then the state finishes with an error.
	/// Subclasses add their commands in OnEnter, call Run, and call OnFinish when they are done.
	/// </summary>
	public abstract class CommandHandlerBase : ServiceLocator
	{
		/// <summary>How many times a failed transfer is sent again.</summary>
		public int RetryCount;

		private readonly List<ClientCommand> commands = new List<ClientCommand>();

		private bool waiting;

		private bool runPending;

		private bool hasError;

		private bool canceled;

		private int attempts;

		public override void OnEnter()
		{
			base.OnEnter();
			commands.Clear();
			waiting = false;
			runPending = false;
			hasError = false;
			canceled = false;
			attempts = 0;
		}

		public override void OnExit()
		{
			waiting = false;
			base.OnExit();
		}

		public void AddCommand(ClientCommand command)
		{
			commands.Add(command);
		}

		/// <summary>
		/// Sends the added commands: opens StateNetworkTransfer with them (logged in for an online profile, else without a login).
		/// For an online profile, whose menus add their own commands to the transfer in the frames they open (and must not
		/// add them while it is open), that waits for the end of a frame in which no state was opened or closed and the
		/// transfer is closed.
		/// </summary>
		public void Run()
		{
			attempts++;
			runPending = !Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile;
			if (!runPending)
			{
				Send();
			}
		}

		public override void LateUpdate()
		{
			base.LateUpdate();
			if (runPending && IsActive() && !Get<StateNetworkTransfer>().IsActive() && !IsClickHandled())
			{
				runPending = false;
				Send();
			}
		}

		private void Send()
		{
			StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
			bool online = !Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile;
			foreach (ClientCommand command in commands)
			{
				command.SetErrorCode(ClientCommand.ErrorCodes.ERROR_OK);
				if (online)
				{
					transfer.EnqueueCommand(command);
				}
				else
				{
					transfer.EnqueueOfflineCommand(command);
				}
			}
			waiting = true;
			PushState<StateNetworkTransfer>();
		}

		public bool HasError()
		{
			return hasError;
		}

		/// <summary>
		/// The command added last.
		/// </summary>
		public ClientCommand GetLastCommand()
		{
			return commands.Count > 0 ? commands[commands.Count - 1] : null;
		}

		public bool IsCanceled()
		{
			return canceled;
		}

		public override void HandleMessage(GameMessage child)
		{
			base.HandleMessage(child);
			if (child is StateNetworkTransfer)
			{
				OnTransferClosed((StateNetworkTransfer)child);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
			if (waiting && !transfer.IsActive())
			{
				OnTransferClosed(transfer);
			}
		}

		/// <summary>
		/// An answered command.
		/// </summary>
		protected abstract void HandleResponse(ClientCommand command);

		/// <summary>
		/// The state is done (HasError and IsCanceled tell how): closes it.
		/// </summary>
		protected virtual void OnFinish()
		{
			waiting = false;
			NextState();
		}

		private void OnTransferClosed(StateNetworkTransfer transfer)
		{
			if (!waiting)
			{
				return;
			}
			waiting = false;

			if (transfer.IsCanceled)
			{
				canceled = true;
				OnFinish();
				return;
			}

			bool failed = transfer.IsTransferring || commands.Exists(command => command.HasError());
			if (failed)
			{
				if (attempts <= RetryCount)
				{
					Global.LogCategoryMessage(LogCat.NETWORK, GetType().Name + ": transfer failed, retrying", null);
					Run();
					return;
				}
				hasError = true;
				OnFinish();
				return;
			}

			foreach (ClientCommand command in commands)
			{
				HandleResponse(command);
			}
		}
	}
}
