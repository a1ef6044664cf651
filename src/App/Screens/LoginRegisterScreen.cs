/*
 * Login and register menu that changes its presentation on billing-enabled editions when
 * SkiEconomy reports a positive credit amount for "go". In that case GetGuiStateNames returns the
 * "coingift" state instead of "default", and OnEnter replaces both button captions with the
 * formatted amount shown in price labels.
 */
namespace App.Screens
{
	using App.Achievements;
	using App.Registration;
	using Configuration;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using System.Collections.Generic;
	
	public class LoginRegisterScreen : SignupMenuState
	{
		[Platform(new MagicPlatform[]
		{
		})]
		public Label LabelPriceLogin;
		
		[Platform(new MagicPlatform[]
		{
		})]
		public Label LabelPriceRegister;
		
		public Text TextHint;
		
		private XmlGameEdition edition;
		
		protected override List<string> GetGuiStateNames()
		{
			// One state name is always returned; "coingift" is used only with in-app billing and
			// more than zero credits.
			string animationType = "default";
			if (this.edition.InAppBilling)
			{
				int goStars = ServiceLocator.Get<SkiEconomy>().GetCreditsFor("go");
				if (goStars > 0)
				{
					animationType = "coingift";
				}
			}
			List<string> anims = new List<string>();
			anims.Add(animationType);
			return anims;
		}
		
		public override void OnEnter()
		{
			// Assigned before base.OnEnter so the edition is set before base code runs, since
			// GetGuiStateNames reads it without a null check.
			this.edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
			base.OnEnter();

			if (this.edition.InAppBilling)
			{
				int goStars = ServiceLocator.Get<SkiEconomy>().GetCreditsFor("go");
				if (goStars > 0)
				{
					// Button captions are cleared so the amount appears only in the price labels
					// beside them.
					this.ButtonLogin.SetText(string.Empty);
					this.ButtonRegister.SetText(string.Empty);
					this.LabelPriceRegister.SetText(ServiceLocator.Get<SkiEconomy>().QueryName(goStars, true));
					this.LabelPriceLogin.SetText(ServiceLocator.Get<SkiEconomy>().QueryName(goStars, true));
				}
			}
		}
	}
}
