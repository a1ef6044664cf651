/*
 * Record of an active flag with a duration, both set at construction.
 */
namespace App.Replay
{
	public class TimedRecord : RecordBase
	{
		public bool Active;
		
		public float Duration;
		
		public TimedRecord(bool active, float duration) : base()
		{
			Active = active;
			Duration = duration;
		}
	}
}
