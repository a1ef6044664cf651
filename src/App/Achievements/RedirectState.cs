/*
 * Extends the login flow to request the number of pending duel invitations once the profile loads.
 * When a network transfer message arrives and the transfer is idle, a successful count is stored
 * on FriendDuelMenu and broadcast as a RedirectRequest whose Id carries that count.
 */
using App.Commands;
using App.Flow;
using Configuration;

namespace App.Achievements {
	public class RedirectState: LoginScreen {
		protected override
		void OnProfileLoaded(StateNetworkTransfer transfer) {
			base.OnProfileLoaded(transfer);
			transfer.EnqueueCommand(new GetNumInvitationsRequest(this));
		}

		public override
		void HandleMessage(GameMessage message) {
			base.HandleMessage(message);
			if(message is StateNetworkTransfer) {
				StateNetworkTransfer transfer = message as StateNetworkTransfer;
				if(transfer != null && !transfer.IsTransferring && !transfer.IsActive()) {
					GetNumInvitationsRequest request = transfer.FindCommand<GetNumInvitationsRequest>();
					if(request != null && !request.HasError()) {
						Get<FriendDuelMenu>().PendingChallenges = request.Count;

						RedirectRequest redirect = new RedirectRequest();
						redirect.Id = request.Count;
						GameMessage.Broadcast(redirect, true);
					}
				}
			}
		}
		public
		class RedirectRequest {
			public int Id;
		}
	}
}
