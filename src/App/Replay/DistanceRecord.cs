/*
 * Record holding a single distance value, with no behaviour of its own.
 */
namespace App.Replay
{
	public class DistanceRecord : RecordBase
	{
		public float Distance;
		
		public DistanceRecord() : base()
		{
		}
	}
}
