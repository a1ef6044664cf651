/*
 * Record of one sector of a lap, given by lap and sector numbers, and whether it was completed.
 */
namespace App.Replay
{
	public class SectorRecord : RecordBase
	{
		public int Lap;
		
		public int Sector;
		
		public bool Completed;
		
		public SectorRecord(int lap, int sector, bool completed) : base()
		{
			Lap = lap;
			Sector = sector;
			Completed = completed;
		}
	}
}
