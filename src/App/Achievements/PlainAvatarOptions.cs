using LightmapTransfer;

namespace App.Achievements
{
    /// <summary>
    /// The customization state.
    /// </summary>
    public class PlainAvatarOptions : ServiceLocator
    {
    }
}
