/*
 * Implements a 2x2 float matrix held in a four-element array in row-major order, where the index
 * is column + 2 * row. It offers constructors and setters for zero, identity, diagonal, rotation
 * and outer-product matrices, plus row and column access, an inverse and multiplication of a
 * column vector. Most setters overwrite the array in place. Clear instead swaps in a fresh zeroed
 * array. The copy constructor and the row-wise array constructor clone their source, so the new
 * matrix shares no storage with it.
 */
namespace App.Replay {
using AppControl;
using Geometry;

public class Matrix2x2 {
	protected float[] elements = new float[4];

	public Matrix2x2(bool k) {
		// zero matrix
		if(k) {
			this.Clear();
		}
		// identity matrix
		else {
			this.SetIdentity();
		}
	}

	public Matrix2x2(Matrix2x2 k) {
		this.elements = k.elements.Clone() as float[];
	}

	public Matrix2x2(float k, float l, float m, float n) {
		this.elements[0] = k;
		this.elements[1] = l;
		this.elements[2] = m;
		this.elements[3] = n;
	}

	public Matrix2x2(float[] k, bool l) {
		// row-wise
		if(l) {
			this.elements = k.Clone() as float[];
		}
		// column-wise
		else {
			// Column-wise input is transposed into the row-major store. For example, k[1], the
			// second entry of the first column, lands at index 2, which is row 1, column 0.
			this.elements[0] = k[0];
			this.elements[2] = k[1];
			this.elements[1] = k[2];
			this.elements[3] = k[3];
		}
	}

	public Matrix2x2(FloatVector2 k, FloatVector2 l, bool m) {
		// attach vectors horizontally
		if(m) {
			// Here k and l become the two columns; in the else branch they become the two rows.
			this.elements[0] = k[0];
			this.elements[1] = l[0];
			this.elements[2] = k[1];
			this.elements[3] = l[1];
		}
		// attach vectors vertically
		else {
			this.elements[0] = k[0];
			this.elements[1] = k[1];
			this.elements[2] = l[0];
			this.elements[3] = l[1];
		}
	}

	public Matrix2x2(FloatVector2[] k, bool l) {
		// attach column vectors
		if(l) {
			this.elements[0] = k[0][0];
			this.elements[1] = k[1][0];
			this.elements[2] = k[0][1];
			this.elements[3] = k[1][1];
		}
		// attach row vectors
		else {
			this.elements[0] = k[0][0];
			this.elements[1] = k[0][1];
			this.elements[2] = k[1][0];
			this.elements[3] = k[1][1];
		}
	}

	public Matrix2x2(float k, float l) {
		this.SetDiagonal(k, l);
	}

	public Matrix2x2(float k) {
		this.SetRotation(k);
	}

	public Matrix2x2(FloatVector2 k, FloatVector2 l) {
		this.SetOuterProduct(k, l);
	}

	/// <summary>
	/// Row 0 becomes (cos, -sin) and row 1 becomes (sin, cos), so multiplying a column vector
	/// rotates it counterclockwise by angle k. For a quarter-turn angle, (1, 0) maps to (0, 1) up
	/// to rounding.
	/// </summary>
	public void SetRotation(float k) {
		this.elements[0] = MathUtil.Cos(k);
		this.elements[2] = MathUtil.Sin(k);
		this.elements[1] = -this.elements[2];
		this.elements[3] = this.elements[0];
	}

	/// <summary>
	/// Column k starts at index k, and a step of 2 reaches the same column in row 1.
	/// </summary>
	public FloatVector2 GetColumn(int k) {
		// construct vector
		FloatVector2 l;
		l = new FloatVector2();
		// set values
		for(int m = 0, n = k; m < 2; m++, n += 2) {
			l[m] = this.elements[n];
		}
		// pass vector
		return l;
	}

	/// <summary>
	/// Columns run in the outer loop and rows in the inner one, so k receives the elements in
	/// column-major order. That is the row-major layout of the transpose, and k must hold at least
	/// four entries.
	/// </summary>
	public void CopyTransposedTo(ref float[] k) {
		// parse elements in column-major order
		for(int l = 0, m = 0; l < 2; l++)
			for(int n = 0; n < 2; n++)
				k[m++] = this.elements[Index(n, l)];
	}

	public FloatVector2 GetRow(int k) {
		// construct vector
		FloatVector2 l;
		l = new FloatVector2();
		// set values
		for(int m = 0, n = 2 * k; m < 2; m++, n += 1) {
			l[m] = this.elements[n];
		}
		// pass vector
		return l;
	}

	/// <summary>
	/// Uses the closed form: swap the diagonal, negate the off-diagonal entries and divide by the
	/// determinant. A determinant whose magnitude is at or below the threshold returns the zero
	/// matrix instead of throwing. Example: [[2,1],[1,1]] has determinant 1 and inverse
	/// [[1,-1],[-1,2]].
	/// </summary>
	public Matrix2x2 Inverse() {
		// construct matrix
		Matrix2x2 k = new Matrix2x2(true);
		// determinant
		float l = this.elements[0] * this.elements[3] - this.elements[1] * this.elements[2];
		// check for invertibility
		if(MathUtil.Abs(l) > 1.1920929e-12f) {
			// temporarily store det inverse
			float m = 1.0f / l;
			// construct solution
			k.elements[Index(0, 0)] = this.elements[3] * m;
			k.elements[Index(0, 1)] = -this.elements[1] * m;
			k.elements[Index(1, 0)] = -this.elements[2] * m;
			k.elements[Index(1, 1)] = this.elements[0] * m;
		}
		// singular: zero matrix
		else
			k.Clear();

		return k;
	}

	/// <summary>
	/// Compares exactly against 0, so even tiny rounding residues count as nonzero.
	/// </summary>
	public bool IsZero() {
		foreach(float n in this.elements) {
			float k = (float) n;
			if(k != 0.0f)
				return false;
		}

		return true;
	}

	public void SetDiagonal(float k, float l) {
		this.elements[0] = k;
		this.elements[1] = 0.0f;
		this.elements[2] = 0.0f;
		this.elements[3] = l;
	}

	public void SetIdentity() {
		this.elements[0] = 1.0f;
		this.elements[1] = 0.0f;
		this.elements[2] = 0.0f;
		this.elements[3] = 1.0f;
	}

	/// <summary>
	/// The element at row r, column c is k[r] * l[c].
	/// </summary>
	public void SetOuterProduct(FloatVector2 k, FloatVector2 l) {
		this.elements[0] = k[0] * l[0];
		this.elements[1] = k[0] * l[1];
		this.elements[2] = k[1] * l[0];
		this.elements[3] = k[1] * l[1];
	}

	public void Clear() {
		this.elements = new float[4];
	}

	public void SetColumn(int k, FloatVector2 l) {
		// set values in column
		for(int m = 0, n = k; m < 2; m++, n += 2) {
			this.elements[n] = l[m];
		}
	}

	public void SetRow(int k, FloatVector2 l) {
		// set values in row
		for(int m = 0, n = 2 * k; m < 2; m++, n += 1) {
			this.elements[n] = l[m];
		}
	}

	private static int Index(int k, int l) {
		return l + 2 * k;
	}
	
	// matrix-vector multiplication
	public static FloatVector2 operator *(Matrix2x2 k, FloatVector2 l) {
		// construct solution
		FloatVector2 m = new FloatVector2();
		// Output entry n is the dot product of row n with l.
		for(int n = 0; n < 2; n++) {
			m[n] = 0.0f;
			for(int o = 0; o < 2; o++) {
				m[n] = m[n] + k.elements[Index(n, o)] * l[o];
			}
		}
		return m;
	}
}
}
