/*
 * Runs an in-app purchase through a wallet popup, using the iOS billing manager on iPhone and the
 * Android one elsewhere. BeginPurchase sets the status to InProgress and passes the item id to the
 * manager. Billing, purchase and inventory events from the manager then update the popup or close
 * the state. SetState pushes the popup state only when it is not already active, then updates its
 * mode and text. The state advances when the popup sends a message back, and the menu stack push
 * in OnEnter is undone in OnExit.
 */
using App.Commands;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using System;

namespace App.Flow
{
	public class PurchaseState : ServiceLocator
	{
		protected enum PurchaseStatus
		{
			InProgress,
			Success,
			Failed,
		}

		/// <summary>
		/// Read by IsSuccessful and UpdatePopupMode; Close sets it to Failed before leaving.
		/// </summary>
		protected PurchaseState.PurchaseStatus State;
		private InAppManager inAppManager;
		
		public bool IsSuccessful()
		{
			return State == PurchaseState.PurchaseStatus.Success;
		}
		
		public override void HandleMessage(GameMessage m)
		{
			base.HandleMessage(m);
			if (m is MobileWalletPopup)
			{
				NextState();
			}
		}
		
		public override void OnExit()
		{
            ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
            BlocksInput = true;
            ServiceLocator.Get<MenuStack>().Push(this);
			// Every platform other than iPhone, the editor included, gets the Android manager.
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				this.inAppManager = ServiceLocator.Get<IabIosManager>();
			}
			else
			{
				this.inAppManager = ServiceLocator.Get<IabAndroidManager>();
			}
		}
		
		public override void HandleEvent(object m, ref bool n)
		{
			base.HandleEvent(m, ref n);
			if (m is InAppManager.BillingResultEvent)
			{
				InAppManager.BillingResultEvent resultEvent = m as InAppManager.BillingResultEvent;
				if (resultEvent.IsFailure())
				{
					this.HandleResult(resultEvent.Result);
					return;
				}
				this.Close();
				return;
			}
			if (m is InAppManager.PurchaseEvent)
			{
				InAppManager.PurchaseEvent purchaseEvent = m as InAppManager.PurchaseEvent;
				string text = (!purchaseEvent.CompletedPurchase.IsConsumable()) ? "StateIab.Purchased" : "StateIab.Purchased.Consumable";
                string msg = Localization.Get(text);
                
				this.SetState(PurchaseStatus.Failed, msg);
				return;
			}
			if (m is InAppManager.InventoryEvent)
			{
				Close();
			}
		}
		
		public void ResumePurchase()
		{
			this.inAppManager.StopBilling();
		}
		
		public void BeginPurchase(string m)
		{
			this.SetState(PurchaseStatus.InProgress, Localization.Get("StateIab.InProgress"));
			this.inAppManager.ReportConsumption(m);
		}
		
		protected void SetState(PurchaseStatus m, string n)
		{
            this.State = m;
            MobileWalletPopup s = ServiceLocator.Get<MobileWalletPopup>();
            // The popup is pushed only once, so repeated status changes reuse the same popup.
            if (!s.IsActive())
			{
				this.PushState<MobileWalletPopup>();
			}
			this.UpdatePopupMode();
			s.SetText(n);
		}
		
		private void UpdatePopupMode()
		{
			MobileWalletPopup s = ServiceLocator.Get<MobileWalletPopup>();
			// InProgress maps to InProgress, Success to Success, and any other status to Failed.
			s.SetMode((!(this.State == PurchaseStatus.InProgress)) ? ((!(this.State == PurchaseStatus.Success)) ? MobileWalletPopup.WalletMode.Failed : MobileWalletPopup.WalletMode.Success) : MobileWalletPopup.WalletMode.InProgress);
		}
		
		public static string ResultToString(InAppManager.IabResult m)
		{
			// The key is StateIab followed by a dot and the result's string form.
			return Localization.Get("StateIab." + m);
		}
		
		private bool IsIgnoredResult(InAppManager.IabResult m)
		{
			// A result matching any of these three skips the popup and advances straight to the
			// next state.
			return m.Equals(InAppManager.IabResult.ERROR_ITEMS_ALREADY_RECEIVED) || m.Equals(InAppManager.IabResult.ERROR_INITIALIZING_FAILED) || m.Equals(InAppManager.IabResult.ERROR_CONSUME);
		}
		
		private void HandleResult(InAppManager.IabResult m)
		{
			if (this.IsIgnoredResult(m))
			{
				NextState();
				return;
			}
			string msg = ResultToString(m);
			SetState(PurchaseStatus.Success, msg);
		}
		
		private void Close()
		{
			this.State = PurchaseStatus.Failed;
			NextState();
		}
	}
}
