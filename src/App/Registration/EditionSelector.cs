/*
 * A startup state that sets the track catalog's edition on entry and moves straight on to the next
 * state.
 */
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using UnityEngine;

namespace App.Registration
{
	public class EditionSelector : ServiceLocator
	{
		public EditionSelector()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			ChooseStartupEdition();
			NextState();
		}

		public void ChooseStartupEdition()
		{
			// In the editor, a project-config override wins when its toggle is on and it names an
			// edition. Otherwise the first edition in the game settings is used, and with no
			// editions the name stays empty.
			string text = string.Empty;
			if (Application.isEditor)
			{
				XmlProjectSectionGame gameSection = ProjectConfig.GetOrCreate<XmlProjectSectionGame>();
				if (gameSection != null && gameSection.BsToggleOverrideEdition && !string.IsNullOrEmpty(gameSection.BsStartupEdition))
				{
					text = gameSection.BsStartupEdition;
				}
			}
			string[] editions = ((XmlGameSettings)ServiceLocator.Get<TrackCatalog>().Settings).Editions;
			if (string.IsNullOrEmpty(text) && editions != null && editions.Length > 0)
			{
				text = editions[0];
			}
			ServiceLocator.Get<TrackCatalog>().SetEdition(text);
		}
	}
}
