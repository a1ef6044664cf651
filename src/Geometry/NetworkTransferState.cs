using Configuration;
using LightmapTransfer;
using App.Globals;
using App.Commands;
using App.Flow;
using Client.Network;

namespace Geometry {

public class NetworkTransferState : CommandHandlerBase {

    bool failed;

    public override void HandleEvent(GameMessage message) {
        ApplyInventoryModificationState subflow = message as ApplyInventoryModificationState;
        if (subflow != null) {
            HandleFailure();
        }
    }

    protected override void HandleResponse(ClientCommand m) {
        GetInventoryRequest resolve = m as GetInventoryRequest;
        if (resolve == null) {
            Global.Log("10" + m); // unknown
            HandleFailure();
            return;
        }

        ServiceLocator.Get<ProfileServiceBase>().IsActive = true;

        if (string.IsNullOrEmpty(resolve.Signature)) {
            // server replied with no modification
            HandleFailure();
        }
        else {
            ApplyInventoryModificationState subflow = ServiceLocator.Get<ApplyInventoryModificationState>();
            subflow.Payload = resolve.Signature;
            Push(subflow);
        }
    }

    public override void Enter() {
        base.Enter();
        if (failed) {
            Leave();
            return;
        }
        MaxAttempts = 1;
        TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
        string tournamentId = catalog.Selected.Id;
        this.Send(new GetInventoryRequest(this, tournamentId));
        WaitForResponse();
    }

    protected override void HandleFailure() {
        base.HandleFailure();
        if (HasFailed() && !WasCancelled()) {
            Global.LogErrorMessage(GetType().Name + " failed, command error", null);
            failed = true;
        }
    }
}
}
