/*
 * Runs the base ad-service registration first, then attaches the LiveAssetLoader from
 * ServiceLocator as a child of the GameMessage root node.
 */
using App.Globals;
using App.Registration;
using Configuration;
using LightmapTransfer;

namespace App.Achievements
{
    public class LobbyScreen : AssetBundleLoader
    {
        public LobbyScreen()
        {
        }

        public override void RegisterAdServices()
        {
            base.RegisterAdServices();
            GameMessage.GetRootNode().AddChild(ServiceLocator.Get<LiveAssetLoader>());
        }
    }
}
