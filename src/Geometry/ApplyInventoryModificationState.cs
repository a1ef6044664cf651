/*
 * Sends a server-supplied inventory change for confirmation and applies it locally only after the
 * request succeeds. OnEnter stores the profile service's enabled flag, disables the service and
 * opens an InventoryView whose close, cancel and retry callbacks route back here.
 * ApplyModification then pushes an InventoryRequest built from a merged copy of the local counts.
 * HandleMessage reacts to that request's outcome, and OnExit restores the stored flag.
 */
using System.Linq;
using App.Globals;
using Configuration;
using LightmapTransfer;
using App.Commands;
using App.Flow;
using Client.Network;

namespace Geometry {

///<summary>
/// Applies an inventory modification received from the server: merges it into
/// a copy of the local inventory counts and sends the result. Progress, errors
/// and completion are shown in the inventory view.
///</summary>
public class ApplyInventoryModificationState : ServiceLocator {
    /// <summary>
    /// Serialized modification set before the state is entered; a null or empty value makes OnEnter
    /// move to the next state at once.
    /// </summary>
    public string Payload;

    /// <summary>
    /// Parsed form of Payload, kept from ApplyModification until Complete so the same change that
    /// was sent is the one merged into the real inventory; cleared once applied.
    /// </summary>
    InventoryCounts modification;
    bool restoreEnabled; // value of the setting to restore on exit
    InventoryView view;
    bool finished;

    public bool GetFinished() {
        return finished;
    }

    void SetFinished(bool value) {
        finished = value;
    }

    /// <summary>
    /// Only InventoryRequest messages are handled; a connection error is checked before command
    /// errors, and the request counts as successful when neither is set.
    /// </summary>
    public override void HandleMessage(GameMessage m) {
        base.HandleMessage(m);
        InventoryRequest request = m as InventoryRequest;
        if (request == null) {
            return;
        }
        if (request.HasConnectionError()) {
            ShowConnectionError();
        }
        else if (request.HasCommandError()) {
            // Picks the first command with a non-empty error message; if none has one, text is
            // null and the shown text is just the header followed by a line break.
            string text = request.GetCommands<ClientCommand>()
                .Where(command => !string.IsNullOrEmpty(command.GetErrorMessage()))
                .Select(command => command.GetErrorMessage())
                .FirstOrDefault();
            ShowCommandError(text);
        }
        else {
            Complete();
        }
    }

    public override void OnExit() {
        ServiceLocator.Get<ProfileServiceBase>().SetEnabled(this.restoreEnabled);
        base.OnExit();
    }

    public override void OnEnter() {
        base.OnEnter();
        ProfileServiceBase settings = ServiceLocator.Get<ProfileServiceBase>();
        // Captured before the empty-payload exit, so OnExit restores the same value whichever path
        // OnEnter takes.
        this.restoreEnabled = settings.IsEnabled();

        if (string.IsNullOrEmpty(Payload)) {
            NextState();
            return;
        }
        ServiceLocator.Get<ProfileServiceBase>().SetEnabled(false);
        BlocksInput = true;
        view = this.PushState<InventoryView>();
        view.OnClose = OnClose;
        view.OnCancel = OnCancel;
        view.OnRetry = OnRetry;
        ApplyModification();
    }

    void OnCancel() {
        NextState();
    }

    void OnClose() {
        NextState();
    }

    /// <summary>
    /// Parses Payload again and sends a fresh request; a failed attempt has not touched the local
    /// inventory, so repeating it is harmless.
    /// </summary>
    void OnRetry() {
        // retry
        ApplyModification();
    }

    void ShowCommandError(string errorMessage) {
        errorMessage = Localization.Get("StateNetworkTransfer.Text.CommandError") + "\n" + errorMessage;
        view.SetText(errorMessage);
        view.SetState(false, true, true);
    }

    void ShowConnectionError() {
        view.SetText(Localization.Get("StateNetworkTransfer.Text.ConnectionError"));
        view.SetErrorState(false, true, true);
    }

    void Complete() {
        InAppManager manager = ServiceLocator.Get<InAppManager>();
        // The local inventory changes only here, after the server accepted the request, and the
        // saved result includes the merged modification.
        manager.GetInventory().GetConsumables().MergeFrom(modification);
        manager.GetInventory().Save();
        modification = null;
        SetFinished(true);
        view.SetText(Localization.Get("StateApplyInventoryModification.Text.Finished"));
        view.SetDoneState(false, false, false);
        GameMessage.Broadcast(new InAppManager.PurchaseStub(), true);
    }

    void ApplyModification() {
        SetFinished(false);

        view.SetText(Localization.Get("StateApplyInventoryModification.Text"));
        view.SetState(true, true, false);

        modification = InventoryCounts.Parse(Payload, out string errorMessage);
        // The request carries the full resulting counts: a clone of the current consumables with
        // the modification merged in, so the live inventory stays unchanged until Complete.
        var diffable = Global.ProtoClone<InventoryCounts>(ServiceLocator.Get<InAppManager>().GetInventory().GetConsumables());
        diffable.MergeFrom(modification);
        InventoryRequest request = ServiceLocator.Get<InventoryRequest>();
        string targetCurrency = ServiceLocator.Get<ProfileServiceBase>().GetLabel();
        request.Init(diffable, targetCurrency, true);
        PushState<InventoryRequest>();
    }

} //: ServiceLocator

} //: Geometry
