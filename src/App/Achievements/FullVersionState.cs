/*
 * Offers the full version from a menu screen. Entering pushes the state on the menu stack and
 * loads its GUI, and leaving pops it. The store button fills a localized URL template and opens
 * it; the cancel button moves to the next state.
 */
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
		override void OnExit() {
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public
		override void OnEnter() {
			base.OnEnter();
			Get<MenuStack>().Push(this);

			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameMenuFullVersion", null));

			ButtonCancel.OnClick = OnCancelClicked;
			ButtonStore.OnClick = OnStoreClicked;
		}

		private
		void OpenStore() {
			string key = "UpdateFullVersionUrl";
			// The localized template may hold the placeholders %bundleId% and %platform%, which
			// are replaced below by the product identifier and the build-target name.
			string url = Localization.Get(key);

			// set right bundle ID
			url = url.Replace("%bundleId%", Get<AppConfig>().Loader.ProductIdentifier);

			// also platform
			url = url.Replace("%platform%", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget));

			Global.LogCategoryMessage(LogCat.WEB, "opening " + key + " " + url, null);
			Application.OpenURL(url);
		}

		private void OnCancelClicked(Button button) {
			NextState();
		}

		private void OnStoreClicked(Button button) {
			OpenStore();
		}
	}
}
