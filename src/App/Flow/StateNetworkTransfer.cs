/*
 * Runs a queued batch of client commands against the server as a modal state, and shows progress
 * or error dialogs while it does. Callers fill the queue and choose a connect step before the
 * state becomes active; OnEnter then starts the transfer. StartTransfer runs that connect step,
 * and if there is none and no live session it logs in again with the current profile, parking the
 * commands in backupQueue until the login reply arrives. Results come back through OnCommandResult
 * and network events through HandleEvent; both end in Finish, or in a dialog whose buttons call
 * cancelAction or Retry.
 */
namespace App.Flow {
	using System.Collections.Generic;

	using App.Globals;
	using App.Requests;
	using AppControl;
	using Circuits;
	using Client.Network;
	using Configuration;
	using Geometry;
	using LightmapTransfer;

	using Magic.Game.Common.Profile;
	using Magic.Game.Common.User;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;

	public class StateNetworkTransfer : ServiceLocator {
		public Canvas CanvasCancel;
		public Canvas CanvasCancelRetry;
		public Canvas CanvasOk;

		public string customMessage;

		[Platform(new MagicPlatform[] { })]
		public Image ImageSpinner;

		[Platform(new MagicPlatform[] { })]
		public Image ImageWarning;

		public bool isErrorMode = false;

		public Text Text;

		/// <summary>
		/// Holds the caller's commands while an automatic relogin runs with an empty CommandQueue;
		/// Finish puts them back so callers can still inspect them afterwards.
		/// </summary>
		private RequestBatch backupQueue;

		/// <summary>
		/// Run by the Ok and Cancel buttons and by back press; it is OnCancel unless an
		/// invalid-version error swaps in OnInvalidVersion.
		/// </summary>
		private System.Action cancelAction;

		private Canvas activeCanvas;

		/// <summary>
		/// Connect step for the next transfer: a LoginContext.Execute, ConnectOffline, or null to
		/// reuse the existing session.
		/// </summary>
		private System.Action connectAction;

		/// <summary>
		/// Number of queued commands whose result has arrived; the transfer finishes once it equals
		/// the queue count.
		/// </summary>
		private int completedCount;

		private SpinnerAnimator spinner;

		private RequestBatch commandQueue;

		private bool isCanceled;

		private bool isWaiting;

		private bool isTransferring;

		private GhostserverProtocol session;

		/// <summary>
		/// While true, the next AddToQueue drops the old queue before adding, so each transfer
		/// starts from a fresh batch. OnExit sets it back to true.
		/// </summary>
		private bool resetOnNextAdd = true;

		public RequestBatch CommandQueue
			{
			get { return commandQueue; }
			private set { commandQueue = value; }
			}

		public bool IsCanceled
			{
			get { return isCanceled; }
			private set { isCanceled = value; }
			}

		public bool IsWaiting
			{
			get { return isWaiting; }
			private set { isWaiting = value; }
			}

		public bool IsTransferring
			{
			get { return isTransferring; }
			private set { isTransferring = value; }
			}

		public GhostserverProtocol Session
			{
			get { return session; }
			private set { session = value; }
			}

		public override void Awake()
			{
			base.Awake();

			this.CommandQueue = new RequestBatch();
			backupQueue = null;
			}

		public override void HandleMessage(GameMessage message)
			{
			base.HandleMessage(message);

			// A version check finishing on top of this state also ends the transfer.
			if (message is VersionCheckState) {
				NextState();
				}
			}

		public override void OnExit()
			{
			Scheduler.Cancel();

			Get<MenuStack>().Pop(this);

			base.OnExit();
			// Clears per-transfer setup so the next run only uses what callers enqueue again.
			connectAction = null;
			completedCount = 0;
			resetOnNextAdd = true;
			isErrorMode = false;
			customMessage = string.Empty;
			}

		public override void OnEnter()
			{
			base.OnEnter();

			spinner = new SpinnerAnimator(null);

			this.SetTransitioning(true);

			BlocksInput = false;
			this.IsCanceled = false;

			cancelAction = OnCancel;

			this.SetTransitioning(true);

			// The dialog appears only if the transfer is still running after one second, so quick
			// transfers show nothing; Finish and OnExit cancel this.
			Scheduler.Schedule(ShowTransferDialog, 1d);

			StartTransfer();
			}

		public override void HandleEvent(object message, ref bool handled)
			{
			base.HandleEvent(message, ref handled);

			bool finished = false;

			// In error mode, connection failures and server errors end the state at once with no
			// dialog.
			if (isErrorMode == true) {
				if (message is BareMessage || message is FlagMessage || message is EmptyMessage || message is ErrorMessage) {
					// An ErrorMessage keeps the session open, while the other failure messages
					// close it.
					if (!(message is ErrorMessage)) {
						CloseSession();
						}

					IsTransferring = true;
					IsWaiting = true;

					Finish();

					finished = true;
					}
				}

			if (finished == false) {
				// A PlainMessage with an empty queue is the reply to a login that sent no
				// commands. If commands were parked for a relogin, they become the queue again and
				// are sent over the new session.
				if (CommandQueue.GetCount() == 0 && message is PlainMessage) {
					if (backupQueue != null && backupQueue.GetCount() > 0) {
						Global.LogCategoryMessage(LogCat.NETWORK, "StateNetworkTransfer: relogin successfull", null);

						this.CommandQueue = backupQueue;
						backupQueue = null;
						connectAction = null;
						completedCount = 0;

						StartTransfer();
						}
					else {
						Finish();
						}
					}
				else if (message is BareMessage) {
					IsTransferring = true;
					IsWaiting = true;

					ShowTransferDialog();

					Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".ConnectFailed"));
					this.ShowCanvas(CanvasOk);
					}
				else if (message is FlagMessage) {
					IsTransferring = true;
					IsWaiting = true;

					ShowTransferDialog();

					Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".ConnectionClosed"));
					this.ShowCanvas(CanvasOk);
					}
				else if (message is EmptyMessage) {
					IsTransferring = true;
					IsWaiting = true;

					ShowTransferDialog();

					Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".ConnectionError"));
					// The Retry button is offered only when the session reports that it can retry;
					// otherwise Ok just ends the state.
					if (Session.IsRetrying()) {
						this.ShowCanvas(CanvasCancelRetry);
						}
					else {
						this.ShowCanvas(CanvasOk);
						}
					}
				else if (message is ErrorMessage) {
					ErrorMessage error = message as ErrorMessage;

					IsTransferring = true;
					IsWaiting = true;

					ShowTransferDialog();

					Text.SetText(error.ErrorText);
					this.ShowCanvas(CanvasOk);

					// For an outdated client, Ok leads to the version-check flow instead of a
					// plain cancel.
					if (error.ErrorCode == ClientCommand.ErrorCodes.ERROR_INVALIDVERSION) {
						cancelAction = OnInvalidVersion;
						}
					}
				}

			// Any stop on an error or cancel clears the transitioning flag so the dialog can take
			// input.
			if (IsTransferring == true) {
				this.SetTransitioning(false);
				}
			}

		public override void HandleBackPressed(ref bool handled)
			{
			handled = true;

			// Back acts like Cancel, but only when the visible canvas has an enabled, visible
			// ButtonCancel.
			Button button = activeCanvas.GetControlById<Button>("ButtonCancel");
			if (button != null && button.IsEffectivelyEnabled() == true && button.isVisible == true) {
				cancelAction();
				}
			}

		public override void OnCommandResult(object result)
			{
			ClientCommand command = (ClientCommand)result;

			// Matches by reference, so only result objects from the current queue are counted.
			for (int index = 0; index < CommandQueue.GetCount(); index++) {
				if (CommandQueue.GetAt(index) == command) {
					completedCount += 1;

					if (command.HasError() == true) {
						ShowTransferDialog();

						IsTransferring = true;

						// The error message is first tried as a localization key; if there is no
						// entry, the raw message is shown.
						string text = Localization.GetOrDefault(command.GetErrorMessage(), string.Empty);
						if (string.IsNullOrEmpty(text)) {
							text = command.GetErrorMessage();
							}

						Text.SetText(text);
						this.ShowCanvas(CanvasOk);

						Global.LogErrorCategory(LogCat.NETWORK, command.GetCommandName() + ": (" + command.GetErrorCode() + ") " + command.GetErrorMessage(), null);
						}
					else if (command is StatsDigaRequest) {
						Get<AdSlotRegistry>().ClearStatistics();
						}

					break;
					}
				}

			// Example: with 3 queued commands, the third error-free result makes completedCount 3
			// and ends the state. After any error, IsTransferring is true, so the user must press
			// Ok instead.
			if ((this.IsTransferring == false && this.CommandQueue.GetCount() > 0 && this.CommandQueue.GetCount() == completedCount) == true) {
				Finish();
				}

			base.OnCommandResult(result);
			}

		public override void OnUpdate()
			{
			base.OnUpdate();

			if (spinner != null) {
				spinner.Update();
				}
			}

		public void EnqueueCommand(ClientCommand command)
			{
			// Commands must be queued before the state is entered; a running batch is not
			// extended.
			if (IsActive() == true) {
				Global.Fail("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
				}

			this.AddToQueue(command);
			}

		public void Login(string userName, string password)
			{
			this.PrepareLogin(userName, password, false);
			}

		public void RegisterAccount(RegistrationData data)
			{
			if (IsActive() == true) {
				Global.Fail("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");
				}

			// Registration replaces any pending commands, and logs the loss only if they came from
			// an earlier add in this round.
			if (CommandQueue.GetCount() > 0) {
				if (this.resetOnNextAdd == false) {
					Global.LogErrorMessage("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing", null);
					}

				this.CommandQueue = new RequestBatch();
				backupQueue = null;
				}

			connectAction = ConnectOffline;

			CommandQueue.Add(new RegisterRequest(ServiceLocator.Get<StateNetworkTransfer>(), data));
			// Commands enqueued after this are appended to the registration instead of replacing
			// it.
			resetOnNextAdd = false;
			}

		public void EnqueueCommands(List<ClientCommand> commands)
			{
			foreach (ClientCommand command in commands) {
				this.EnqueueCommand(command);
				}
			}

		public void EnqueueOfflineCommand(ClientCommand command)
			{
			if (IsActive() == true) {
				Global.Fail("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
				}

			connectAction = ConnectOffline;

			this.AddToQueue(command);
			}

		/// <summary>
		/// Returns the first command of type T in queue order, or null if there is none.
		/// </summary>
		public T FindCommand<T>() where T : ClientCommand
			{
			for (int index = 0; index < CommandQueue.GetCount(); index++) {
				if (this.CommandQueue.GetAt(index) is T) {
					return this.CommandQueue.GetAt(index) as T;
					}
				}

			return null;
			}

		public List<T> FindCommands<T>() where T : ClientCommand
			{
			List<T> commands = new List<T>();

			for (int index = 0; index < CommandQueue.GetCount(); index++) {
				if (this.CommandQueue.GetAt(index) is T) {
					commands.Add(this.CommandQueue.GetAt(index) as T);
					}
				}

			return commands;
			}

		public bool IsQueueEmpty()
			{
			return this.CommandQueue.GetCount() == 0;
			}

		public bool HasRegisterCommand()
			{
			return this.FindCommand<RegisterRequest>() != null;
			}

		/// <summary>
		/// Opens a fresh session on the catalog's first server URL and fills it from the login
		/// data, user config and catalog; SetActive(true) marks it as logged in.
		/// </summary>
		private void PerformLogin(string userName, string password)
			{
			CloseSession();

			TrackCatalog catalog = Get<TrackCatalog>();

			this.Session = new GhostserverProtocol(new HttpConnection(this), catalog.GetServerUrl(0), 0);

			XmlUserConfig config = Get<UserConfigSection>().GetConfig();

			Session.Title = userName;
			Session.Subtitle = password;
			Session.ServerPath = config.Language;
			Session.ServerHost = catalog.Edition.Id;
			Session.Nickname = catalog.GetVersionHash();
			Session.Credit = string.Empty;
			Session.Edition = string.Empty;
			Session.Version = 1;
			Session.SetActive(true);
			}

		/// <summary>
		/// Opens a session without credentials, with SetActive(false), for commands that need no
		/// login.
		/// </summary>
		private void ConnectOffline()
			{
			CloseSession();

			TrackCatalog catalog = Get<TrackCatalog>();

			this.Session = new GhostserverProtocol(new HttpConnection(this), catalog.GetServerUrl(0), 0);

			Session.SetActive(false);
			}

		private void AddToQueue(ClientCommand command)
			{
			if (command != null) {
				// Routes the command's result back to this state's OnCommandResult.
				command.owner = this;

				if (resetOnNextAdd == true) {
					this.CommandQueue = new RequestBatch();
					backupQueue = null;
					resetOnNextAdd = false;
					}

				this.CommandQueue.Add(command);
				}
			}

		private void PrepareLogin(string userName, string password, bool force)
			{
			LoginContext context = new LoginContext();
			context.UserName = userName;
			context.Password = password;
			context.Owner = this;

			if (force == false && IsActive() == true) {
				Global.Fail("33");
				}

			// In the relogin path the queue was just emptied, so this branch is skipped and
			// backupQueue survives.
			if (CommandQueue.GetCount() > 0) {
				if (this.resetOnNextAdd == false) {
					resetOnNextAdd = false;
					Global.LogErrorMessage("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing", null);
					}

				this.CommandQueue = new RequestBatch();
				backupQueue = null;
				}

			// The login runs only when StartTransfer calls connectAction, not here.
			connectAction = context.Execute;
			}

		private void Retry()
			{
			this.ShowCanvas(CanvasCancel);
			if (Session != null) {
				Text.SetText(!string.IsNullOrEmpty(customMessage) ? customMessage : Localization.Get(this.Text.GetQualifiedId()));
				IsTransferring = false;
				IsWaiting = false;
				this.SetTransitioning(true);

				// With commands pending, the session is asked to reset; with an empty queue the
				// whole transfer, including connect, starts again.
				if (this.CommandQueue.GetCount() > 0) {
					Session.Reset();
					}
				else {
					StartTransfer();
					}
				}
			}

		private void CloseSession()
			{
			if (Session != null) {
				Session.Disconnect();
				this.Session = null;
				}
			}

		private void Finish()
			{
			// Restores the parked commands so a relogin that fails or is cancelled still leaves
			// the original batch in CommandQueue.
			if (backupQueue != null) {
				this.CommandQueue = backupQueue;
				backupQueue = null;
				}

			Scheduler.Cancel();

			NextState();
			}

		private void OnCancel()
			{
			CloseSession();

			IsTransferring = true;
			IsCanceled = true;

			Finish();
			}

		private void OnInvalidVersion()
			{
			CloseSession();

			IsTransferring = true;
			IsCanceled = true;

			Get<UpdateManager>().InvalidateVersion();

			// Opens the version check dialog; its later VersionCheckState message ends this state
			// through HandleMessage.
			this.PushState<VersionCheckState>().ShowDialog(null);
			}

		private void StartTransfer()
			{
			IsTransferring = false;
			IsWaiting = false;
			this.SetTransitioning(true);

			// Nothing to connect and nothing to send: finish at once.
			if (connectAction == null && CommandQueue.GetCount() == 0) {
				Finish();
				return;
				}

			if (connectAction == null && CommandQueue.GetCount() > 0) {
				// Commands without a connect step need a live session. For a non-default profile,
				// the stored credentials are used to log in again first; a default profile goes on
				// with no session and ends in the error branch below.
				if (Session == null || !Session.HasSession()) {
					XmlProfile profile = Get<ProfileManager>().GetCurrentProfile();
					if (!profile.IsDefaultProfile) {
						Global.LogCategoryMessage(LogCat.NETWORK, "StateNetworkTransfer: relogin necessary", null);
						backupQueue = CommandQueue;
						this.CommandQueue = new RequestBatch();
						this.PrepareLogin(profile.Player.Nickname, profile.Player.Password, true);
						}
					}
				}

			if (connectAction != null) {
				connectAction();
				}

			// Counted again for each send, since a relogin resends the restored queue.
			completedCount = 0;

			if (CommandQueue.GetCount() > 0) {
				if (Session != null) {
					Session.Send(CommandQueue);
					}
				else {
					// Commands without a session cannot be sent, so the state ends rather than
					// waiting for a result that never comes.
					Global.LogErrorCategory(LogCat.NETWORK, "StateNetworkTransfer: no protocol, might caused by: AddCommand without online profile", null);
					Finish();
					return;
					}
				}
			}

		private void ShowTransferDialog()
			{
			// Shown at most once per entry, and only while this state is active.
			if (IsActive() == false || base.GetScreenState() != null) {
				return;
				}

			Get<MenuStack>().Push(this);

			base.SetScreenState(GuiReader.LoadGui(this, "StateNetworkTransfer", null));

			if (base.GetScreenState() != null) {
				base.GetScreenState().Show();
				}

			if (ImageSpinner != null) {
				spinner.Image = ImageSpinner;
				}

			this.ShowCanvas(CanvasCancel);

			if (!string.IsNullOrEmpty(customMessage)) {
				Text.SetText(customMessage);
				}

			this.SetTransitioning(false);
			// From here on the dialog owns input until the state exits.
			BlocksInput = true;
			}

		private void ShowCanvas(Canvas canvas)
			{
			if (canvas == CanvasCancel) {
				spinner.Start();
				}
			else {
				spinner.Stop();
				}

			// Exactly one canvas is visible at a time. The spinner runs only on the Cancel canvas,
			// and the warning image is shown on the other two.
			CanvasOk.isVisible = CanvasCancel.isVisible = CanvasCancelRetry.isVisible = false;
			canvas.isVisible = true;
			activeCanvas = canvas;

			if (ImageWarning != null) {
				if (activeCanvas == CanvasCancel) {
					ImageWarning.isVisible = false;
					}
				else if (activeCanvas == CanvasCancelRetry) {
					ImageWarning.isVisible = true;
					}
				else if (activeCanvas == CanvasOk) {
					ImageWarning.isVisible = true;
					}
				}

			// Handlers are wired each time a canvas is shown, for whichever buttons that canvas
			// contains.
			Button button = canvas.GetControlById<Button>("ButtonOk");
			if (button != null) {
				button.OnClick = OnOkClicked;
				}

			button = canvas.GetControlById<Button>("ButtonCancel");
			if (button != null) {
				button.OnClick = OnCancelClicked;
				}

			button = canvas.GetControlById<Button>("ButtonRetry");
			if (button != null) {
				button.OnClick = OnRetryClicked;
				}
			}

		private void OnOkClicked(Button button)
			{
			cancelAction();
			}

		private void OnCancelClicked(Button button)
			{
			cancelAction();
			}

		private void OnRetryClicked(Button button)
			{
			Retry();
			}

		private sealed class LoginContext
			{
			internal string UserName;

			internal string Password;

			internal StateNetworkTransfer Owner;

			/// <summary>
			/// Bound as connectAction so the credentials are kept until StartTransfer runs the
			/// login.
			/// </summary>
			internal void Execute()
				{
				Owner.PerformLogin(UserName, Password);
				}
			}
		}
	}
