/*
 * A service state listing the folders searched for GUI assets. By default this is only "Gui".
 */
namespace Client.Network
{
    using LightmapTransfer;
	
    public class GuiState : ServiceLocator
    {
        public GuiState()
        {
        }

        public virtual string[] GetFolderNames()
        {
            return new[] {"Gui"};
        }
    }
}
