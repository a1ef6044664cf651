/*
 * Record subclass with no data beyond RecordBase.
 */
namespace App.Replay
{
	public class NullRecord : RecordBase
	{
		public NullRecord() : base()
		{
		}
	}
}
