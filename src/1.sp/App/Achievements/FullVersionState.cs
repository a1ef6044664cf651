using System;
using App.Globals;
using AssetStreaming;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace App.Achievements {
	public class FullVersionState: ServiceLocator {
		public Button ButtonStore;
		public Button ButtonCancel;

		public
		override void Exit() {
			am<MenuStack>().Pop(this);
			base.Exit();
		}

		public
		override void Enter() {
			base.Enter();
			am<MenuStack>().Push(this);

			a((ScreenState)GuiReader.LoadGui(this, "StateGameMenuFullVersion", null));

			ButtonCancel.OnClick = OnCancelClicked;
			ButtonStore.OnClick = OnStoreClicked;
		}

		private
		void OpenStore() {
			string key = "UpdateFullVersionUrl";
			string url = Localization.b(key);

			// set right bundle ID
			url = url.Replace("%bundleId%", am<AppConfig>().vU.ProductIdentifier);

			// also platform
			url = url.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));

			Global.LogCategoryMessage(LogCat.WEB, "opening " + key + " " + url, null);
			Application.OpenURL(url);
		}

		private void OnCancelClicked(Button button) {
			aR();
		}

		private void OnStoreClicked(Button button) {
			OpenStore();
		}
	}
}
