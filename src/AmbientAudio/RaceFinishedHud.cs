/*
 * An empty class deriving from ServiceLocator, with only a parameterless constructor.
 */
using LightmapTransfer;

namespace AmbientAudio
{
    public class RaceFinishedHud : ServiceLocator
    {
        public RaceFinishedHud()
        {
        }
    }
}
