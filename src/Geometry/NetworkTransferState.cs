/*
 * Asks the server for a pending inventory modification for the current catalog edition and, when
 * one arrives, hands it to ApplyInventoryModificationState. OnEnter queues a single
 * GetInventoryRequest and runs it. HandleResponse then either finishes or pushes the subflow,
 * whose message later triggers OnFinish. An uncanceled error sets a flag that makes later entries
 * skip straight to the next state.
 */
using Configuration;
using LightmapTransfer;
using App.Globals;
using App.Commands;
using App.Flow;
using Client.Network;

namespace Geometry {

public class NetworkTransferState : CommandHandlerBase {

    /// <summary>
    /// Set by OnFinish on an uncanceled error and never cleared here, so once set, every later
    /// OnEnter passes straight through.
    /// </summary>
    bool failed;

    public override void HandleMessage(GameMessage message) {
        ApplyInventoryModificationState subflow = message as ApplyInventoryModificationState;
        if (subflow != null) {
            OnFinish();
        }
    }

    protected override void HandleResponse(ClientCommand m) {
        GetInventoryRequest resolve = m as GetInventoryRequest;
        if (resolve == null) {
            Global.Log("10" + m); // unknown
            OnFinish();
            return;
        }

        ServiceLocator.Get<ProfileServiceBase>().IsActive = true;

        if (string.IsNullOrEmpty(resolve.Signature)) {
            // server replied with no modification
            OnFinish();
        }
        else {
            ApplyInventoryModificationState subflow = ServiceLocator.Get<ApplyInventoryModificationState>();
            subflow.Payload = resolve.Signature;
            PushState<ApplyInventoryModificationState>();
        }
    }

    public override void OnEnter() {
        base.OnEnter();
        if (failed) {
            NextState();
            return;
        }
        RetryCount = 0;
        TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
        string tournamentId = catalog.Edition.Id;
        this.AddCommand(new GetInventoryRequest(this, tournamentId));
        Run();
    }

    protected override void OnFinish() {
        base.OnFinish();
        if (HasError() && !IsCanceled()) {
            Global.LogErrorMessage(GetType().Name + " failed, command error", null);
            failed = true;
        }
    }
}
}
