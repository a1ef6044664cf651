/*
 * Deterministic pseudo-random generator whose five 64-bit slots hold four 32-bit history words and
 * a carry. These are advanced by a multiply-with-carry step from which every other Next method
 * derives its value. Equal seeds give equal sequences, and CopyStateFrom duplicates another
 * instance's position.
 */
namespace Configuration {
  public class CarryRandom {
    private long[] state = new long[5];

    public CarryRandom () {
      this.Seed ( 0 );
    }

    public CarryRandom ( int x ) {
      this.Seed ( x );
    }

    public uint NextUInt () {
      // Every slot stays below 2^32, so the weighted sum fits in a signed long. Its high half
      // becomes the next carry and its low half the output.
      long num = 2111111111L * this.state [3] + 1492L * this.state [2] + 1776L * this.state [1] + 5115L * this.state [0] + this.state [4];
      this.state [4] = num >> 32 & 0xffffffffL;
      this.state [3] = this.state [2];
      this.state [2] = this.state [1];
      this.state [1] = this.state [0];
      this.state [0] = (num & 0xffffffffL);
      return ( uint ) this.state [0];
    }

    public double NextDouble () {
      double num = ( double ) this.NextUInt ( );
      // Dividing by 2^32-1 maps outputs onto 0.0 through 1.0 with both ends included.
      num /= 4.294967295E+09;
      return num;
    }

    public float NextFloat () {
      float num = ( float ) ( double ) this.NextUInt ( );
      num /= 4.2949673E+09f;
      return num;
    }

    public int NextBelow ( int max ) {
      // The modulo yields 0 to max-1, and a max of zero throws DivideByZeroException.
      uint num = this.NextUInt ( ) % ( uint ) max;
      return ( int ) num;
    }

    public int NextInRange ( int min, int max ) {
      // The result lies in [min, max): min 3 and max 7 call NextBelow(4), giving 3 to 6.
      int num = this.NextBelow ( max - min );
      return num + min;
    }

    public void CopyStateFrom ( CarryRandom other ) {
      for (int i = 0; i < this.state.Length; i++) {
        this.state [i] = other.state [i];
      }
    }

    private void Seed ( int x ) {
      uint num = ( uint ) x;
      for (int i = 0; i < 5; i++) {
        // The arithmetic wraps around, so for seed 0 the first slot becomes 4294967295.
        num = num * 29943829u + 4294967295u;
        this.state [i] = num;
      }
      // Advances 19 steps before any value reaches callers.
      for (int i = 0; i < 19; i++) {
        this.NextUInt ( );
      }
    }
  }
}
