/*
 * Record carrying replay settings: an index, a playback speed mode, the replay data and a frame
 * number.
 */
namespace App.Replay
{
	public class ReplayOptions : RecordBase
	{
		public enum SpeedMode
		{
			Normal,
			Slow,
			Fast
		}
		public int Index;
		
		public ReplayOptions.SpeedMode Mode;
		
		public ArcadeMode.ItemKind ReplayData;
		
		public int Frame;
		
		public ReplayOptions() : base()
		{
		}
	}
}
