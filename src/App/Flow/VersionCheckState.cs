/*
 * Checks for an app update before the flow continues. OnEnter either skips the check when the
 * update manager is disabled, or starts polling: CheckForUpdate runs on enter, on every update and
 * on resume. It also schedules a fallback that opens the status dialog after 0.5. Depending on the
 * update method reported, the state continues, opens the update URL or restarts the app. Setting
 * updateManager to null ends the polling. UpToDate tells later states whether the check succeeded.
 */
namespace App.Flow {
	using System;
	using UnityEngine;
	using App.Globals;
	using AppControl;
	using AssetStreaming;
	using Configuration;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Reader;

	public class VersionCheckState : ServiceLocator {
		public bool UpToDate;
        private bool updateTestTriggered;
        private Dialog dialog;
        private UpdateManager updateManager;

		public override void HandleMessage(GameMessage message) {
			base.HandleMessage(message);
			// Any message reaching this state advances the flow, whatever its type.
			NextState();
		}
		
		public override void OnExit() {
            ServiceLocator.Get<MenuStack>().Pop(this);
            Scheduler.Cancel();
			base.OnExit();
		}

		public override void OnEnter() {
			base.OnEnter();
            dialog = ServiceLocator.Get<Dialog>();
            updateTestTriggered = false;
            if (!Global.CachedSettings.GsEnableUpdateManager)
            {
                // With the update manager disabled, the app counts as up to date and no dialog or
                // polling is set up.
                UpToDate = true;
                NextState();
                return;
            }
            SetLoadingIconVisibility(true);

            UpToDate = false;
            updateManager = ServiceLocator.Get<UpdateManager>();
            // The fallback opens the dialog without buttons for an action when no result has
            // arrived yet. ShowDialog cancels the Scheduler, so it fires at most once.
            Scheduler.Schedule(new Action(UpdateManager_OnUpdateProgress), 0.5);
            CheckForUpdate();
		}
		
		public override void OnUpdate() {
			base.OnUpdate();
			CheckForUpdate();
		}

		public override void OnResume() {
			base.OnResume();
			CheckForUpdate();
		}

		public void ShowDialog(Action action = null) {
            // Cancelling first keeps the scheduled fallback from replacing a dialog that a result
            // has already opened.
            Scheduler.Cancel();
            if (!IsActive())
            {
                return;
            }
            if (!dialog.IsActive())
            {
                this.AddChild(dialog);
            }

			// OK and Cancel both leave the check unconfirmed. Only the optional action button does
			// anything specific to the update.
			dialog.OnClickCancel = new Action(SetOnlineModeToDefaults);
            dialog.OnClickOk = new Action(SetOnlineModeToDefaults);
			dialog.OnClickAction = action;

            // The "StateNetworkTransfer" layout is loaded only the first time. Later calls reuse
            // it.
            if (GetScreenState() == null)
            {
                SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateNetworkTransfer", null));
                Global.Assert(GetScreenState() != null);
            }

            ServiceLocator.Get<MenuStack>().Push(this);
            // The action button is made visible only when a callback was given.
            if (action != null)
            {
                dialog.SetActionButtonVisibility(false, true, false);
            }
            else
            {
                dialog.SetButtonVisibility(false, true, false);
            }
            if (GetScreenState() != null)
            {
                GetScreenState().Show();
            }
            SetLoadingIconVisibility(false);
		}

		private void SetOnlineModeToDefaults () {
			this.UpToDate = false;
			NextState();
		}

        private void OnSetOnlineModeDone(UpdateManager.SetOnlineModeResult meth)
        {
            // The store URL comes from the "UpdateUrl" localized template. It is opened only on
            // mobile, and other platforms just log an error; in every case the flow then continues
            // with UpToDate false.
            if (meth == UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
            {
                switch (Global.TargetPlatform)
                {
                    case MagicPlatform.MOBILE:
                        {
                            var text = "UpdateUrl";
                            var uri = Localization.Get(text);
                            // %bundleId% is replaced with the loader's product identifier, and
                            // %platform% with the name of the build-target enum value.
                            uri = uri.Replace("%bundleId%", ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier);
                            uri = uri.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget));
                            Global.LogCategoryMessage(LogCat.WEB, "opening url " + text + " = " + uri, null);
                            Application.OpenURL(uri);
                            break;
                        }
                    case MagicPlatform.WEBPLAYER:
                        Global.LogErrorMessage("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
                        break;
                    default:
                        Global.LogErrorMessage("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
                        break;
                }
                this.UpToDate = false;
                NextState();
                return;
            }
            else if (meth == UpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
            {
                AppRestarter.Restart();
            }
        }

		private void OnUpdateDeclined () {
			this.NextState();
            this.ShowDialog(null);
        }

        private void CheckForUpdate()
        {
            // Nothing happens until the manager reports that detection was triggered, so calls
            // from every frame are cheap.
            if ((updateManager != null) && (updateManager.IsDetectionTriggered()))
            {
                if (updateManager.UpdateDetected())
                {
                    var result = updateManager.GetUpdateMethod();
                    switch (result)
                    {
                        case UpdateManager.SetOnlineModeResult.SUCCESS:
                            {
                                this.UpToDate = true;
                                this.NextState();
                                break;
                            }
                        case UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
							{
                                this.ShowDialog(() => OnSetOnlineModeDone(result));
								// Mobile messages are keyed by build target and others by
								// platform. For example, on an iPhone build the key is
								// "StateCheckVersion.MAINBUNDLEUPDATE_REQUIRED.iPhone".
								string platformName = (Global.TargetPlatform != MagicPlatform.MOBILE)
                                    ? Global.TargetPlatform.ToString()
                                    : Global.BuildTarget.ToString();
                                dialog.SetText(Localization.Get("StateCheckVersion." + result + "." + platformName));
								break;
							}
                        case UpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
							{
                                this.ShowDialog(() => OnSetOnlineModeDone(result));
                                dialog.SetText(Localization.Get("StateCheckVersion." + result + "." + Global.TargetPlatform));
								break;
							}
						default:
							{
								Global.Fail("StateCheckVersion: UpdateManager.SetOnlineMode error");
								break;
							}
					}
					// Setting the manager to null stops any further handling, so the dialog and
					// the state change happen only once.
					updateManager = null;
				}
				else
				{
					// The first poll without an update starts an explicit test. If the next poll
					// after that still finds none, polling stops and the not-latest-version dialog
					// is shown.
					if (!updateTestTriggered) {
                        updateManager.TestIfUpdateDetected();
                        updateTestTriggered = true;
                    }
                    else
                    {
                        updateManager = null;
                        this.UpToDate = false;
                        this.ShowDialog(new Action(OnUpdateDeclined));
                        dialog.SetText(Localization.Get("StateCheckVersion.NotLatestVersionHistory"));
                    }
                }

            }

        }
        
		private void UpdateManager_OnUpdateProgress() {
			ShowDialog(null);
		}
	}
}
