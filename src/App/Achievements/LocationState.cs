/*
 * Lets the player pick a location by pressing one of a set of flags. On entry it marks the
 * location as chosen in the user config. If the edition lists locations, it loads the GUI and
 * pairs each one with the image ImageFlag plus its index; with none it moves straight to the next
 * state. While the mouse button is held, the flag under the cursor becomes the profile's location
 * and is drawn opaque while the others are dimmed. Leaving saves the user config and pops the menu
 * stack.
 */
using System.Collections.Generic;
using App.Flow;
using App.Globals;
using AssetStreaming;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using UserProfile = Magic.Game.Common.Profile.XmlProfile;
using ProfileManager = App.Flow.ProfileManager;

namespace App.Achievements {
	public class LocationState: ServiceLocator {
		/// <summary>
		/// Alpha for the chosen flag; DimmedAlpha is used for all others.
		/// </summary>
		protected const float   SelectedAlpha = 1.0f;
		protected const float   DimmedAlpha   = 0.3f;

		[Platform(new MagicPlatform[] {
		})] public Button ButtonOk;
		public Canvas           CanvasFlags;
		protected UserProfile   profile;
		private List<LocationEntry> entries = new List<LocationEntry>();

		public
		override void OnExit() {
			Get<UserConfigSection>().Save();
			
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}
		
		public
		override void OnEnter() {
			base.OnEnter();
			this.BlocksInput = true;
			Get<MenuStack>().Push(this);
			
			XmlGameUserConfig config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();
			config.LocationChosen = true;
			
			profile = Get<ProfileManager>().GetCurrentProfile();
			
			XmlAppEdition edition = Get<TrackCatalog>().Edition;
			if(edition.Locations.Length > 0) {
				SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameMenuLocation", null));

				if(ButtonOk != null) {
					ButtonOk.OnClick = OnOkClicked;
				}

				CreateFlags();
				
				GetScreenState().InvokeLayout();
				foreach(LocationEntry entry in entries) {
					// Only the entry matching the profile's saved location starts opaque.
					entry.SetSelected(entry.location.Id == profile.Player.Location);
				}
			}
			else {
				NextState();
			}
		}
		
		public
		override void OnUpdate() {
			if(GetScreenState() != null && UnityEngine.Input.GetMouseButton(0)) {
				// Starts with the first entry and is replaced in the loop by the entry for the
				// saved location.
				LocationEntry selected = entries[0];
				
				bool toggled = false;
				foreach(LocationEntry entry in entries) {
					if(entry.location.Id == profile.Player.Location) {
						selected = entry;
					}

					// A hit sets the profile location to this entry and clears OnlineSaved.
					if(entry.Image != null && entry.Image.ContainsPoint(Control.GetCursorPosition())) {
						toggled = true;
						entry.SetSelected(true);
						profile.Player.Location = entry.location.Id;
						profile.Player.OnlineSaved = false;
					}
					else {
						entry.SetSelected(false);
					}
				}
				
				// If the press hit no flag, the loop has dimmed every entry, so the saved
				// location's entry is lit again.
				if(!toggled) {
					selected.SetSelected(selected.location.Id == profile.Player.Location);
				}
			}
			base.OnUpdate();
		}
		
		private
		void CreateFlags() {
			// All flag images are hidden first; only those paired with a location are shown again,
			// so extra images in the layout stay hidden.
			foreach(Image image in CanvasFlags.GetAllControlsByType<Image>()) {
				image.isVisible = false;
			}
			entries = new List<LocationEntry>();
			
			XmlAppLocation[] locations = Get<TrackCatalog>().Edition.Locations;
			for(int i = 0; i < locations.Length; i++) {
				// CreateEntry is a hook that subclasses can override to supply a derived entry.
				LocationEntry entry = CreateEntry(i);
				entry.Image = CanvasFlags.GetControlById<Image>("ImageFlag" + i);
				entry.location = locations[i];
				// A location without a matching ImageFlag control keeps a null image, so it can
				// never be hit and SetSelected ignores it.
				if(entry.Image != null) {
					entry.Image.isVisible = true;
					entry.Image.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + locations[i].Flag + ".png") as Texture2D);
				}
				
				entries.Add(entry);
			}
		}
		
		protected
		virtual LocationEntry CreateEntry(int index) {
			return new LocationEntry();
		}

		private
		void OnOkClicked(Button button) {
			NextState();
		}
		
		protected
		class LocationEntry {
			public Image          Image;
			public XmlAppLocation location;

			public
			virtual void SetSelected(bool selected = true) {
				if(Image == null) {
					return;
				}
				// Only the alpha of the tint changes.
				Image.tintColor.a = !selected ? DimmedAlpha : SelectedAlpha;
			}
		}
	}
}
