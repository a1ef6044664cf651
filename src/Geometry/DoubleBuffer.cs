/*
 * A reallocatable array of doubles whose reported length is set together with the array by Resize.
 */
namespace Geometry
{
	public class DoubleBuffer
	{
		private double[] _dataPoints;
		private int _numOfDataPoints;

		public double this [int index] {
			get {
				return _dataPoints [index];
			}
			set {
				_dataPoints [index] = value;
			}
		}

		public int GetLength ()
		{
			return _numOfDataPoints;
		}

		public DoubleBuffer (int countIn = 0)
		{
			Resize (countIn);
		}

		public void Resize (int countIn)
		{
			// Resizing always discards the old contents. A count of zero or less leaves the array
			// null with a length of 0.
			_dataPoints = null;

			if (countIn > 0) {
				_numOfDataPoints = countIn;
				_dataPoints = new double[_numOfDataPoints];
				_dataPoints.Initialize ();
			} else {
				_numOfDataPoints = 0;
			}
		}
	}
}
