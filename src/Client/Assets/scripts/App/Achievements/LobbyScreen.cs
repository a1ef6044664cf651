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
            GameMessage.Current().Attach(ServiceLocator.Get<LiveAssetLoader>());
        }
    }
}
