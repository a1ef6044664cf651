/*
 * Handles entry to the edition selector. When the track catalog settings list no editions or only
 * one, control passes to the base selector's OnEnter. Otherwise it logs a warning and selects
 * nothing.
 */
using App.Globals;
using App.Registration;
using Geometry;
using LightmapTransfer;

namespace App.Achievements
{
    public class EditionChooser : EditionSelector
    {
        public Magic.Gui.Unity.Controls.Button ButtonAt;
        public Magic.Gui.Unity.Controls.Button ButtonDe;

        public override void OnEnter()
        {
            string[] editions;
            if ((editions = ((XmlGameSettings)ServiceLocator.Get<TrackCatalog>().Settings).Editions) == null || editions.Length <= 1)
            {
                base.OnEnter();
                return;
            }
            Global.LogWarningCategory(LogCat.DEFAULT, "Edition Chooser not supported", null);
        }
    }
}
