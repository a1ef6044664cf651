using System;
using App.Globals;
using AssetStreaming;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Flow
{
	/// <summary>
	/// The loading screen: it stays open while the asset bundles, scenes and post-loading actions that were asked for
	/// load, and closes once they are done. Where cancelling is offered, its cancel button closes it as cancelled.
	/// </summary>
	public class LoadingStatus : ServiceLocator
	{
		public Canvas CanvasCancelLoading;

		public Button ButtonCancelLoading;

		/// <summary>
		/// The loading may be cancelled (the cancel canvas shows).
		/// </summary>
		public bool alb;

		/// <summary>
		/// The loading was cancelled; reset when a loading starts.
		/// </summary>
		public bool alc;

		/// <summary>
		/// The state that a friend duel returns to after the race.
		/// </summary>
		public ServiceLocator ReturnState;

		/// <summary>
		/// The screen that the race returns to.
		/// </summary>
		public ServiceLocator ReturnScreen;

		/// <summary>
		/// The duel screen whose ghosts the race is run against.
		/// </summary>
		public ServiceLocator PersonalGhostCollection;

		private bool bannerShown;

		/// <summary>
		/// True if the loading was cancelled.
		/// </summary>
		public bool IsCanceled()
		{
			return alc;
		}

		/// <summary>
		/// True while the screen is open and something is still loading.
		/// </summary>
		public bool IsLoading()
		{
			return IsActive() && HasPendingLoads();
		}

		/// <summary>
		/// The ad banner came up over the loading screen.
		/// </summary>
		protected virtual void OnAdBannerShown()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			bannerShown = false;
			alc = false;
			SetScreenState(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateLoading", null));
			if (CanvasCancelLoading != null)
			{
				CanvasCancelLoading.isVisible = alb;
			}
			if (ButtonCancelLoading != null)
			{
				ButtonCancelLoading.OnClick = OnCancelClicked;
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			alb = false;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!bannerShown && Get<AdMobPluginManager>().IsShowing())
			{
				bannerShown = true;
				OnAdBannerShown();
			}
			if (!HasPendingLoads())
			{
				Global.LogCategoryMessage(LogCat.STREAMING, "loading done", null);
				NextState();
			}
		}

		private void OnCancelClicked(Button button)
		{
			alc = true;
			NextState();
		}
	}
}
