/*
 * Record of one flag number and whether that flag was missed, both set at construction.
 */
namespace App.Replay
{
	public class FlagRecord : RecordBase
	{
		public int Flag;
		
		public bool Missed;
		
		public FlagRecord(int flag, bool missed) : base()
		{
			Flag = flag;
			Missed = missed;
		}
	}
}
