/*
 * Empty common base for the replay record types, which add their own public fields.
 */
namespace App.Replay
{
	public class RecordBase
	{
		public RecordBase()
		{
		}
	}
}
