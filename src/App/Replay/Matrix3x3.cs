/*
 * Implements a 3x3 float matrix stored as nine public fields named by row and column. It has
 * constructors for zero, identity, diagonal, quaternion, array and vector-built matrices, static
 * arithmetic that writes into caller-supplied matrices by ref, operator overloads, inversion,
 * Gram-Schmidt orthonormalization, and conversion to and from axis-angle, quaternion and DMatrix3
 * forms. The matrix operators return newly allocated results and either delegate to the static
 * methods or repeat their arithmetic. Quaternion input goes through DMatrix3.FromQuaternion and is
 * copied in by columns, while ToQuaternion and ToMatrix work on the transpose of this matrix.
 */
namespace App.Replay {
using AppControl;
using Geometry;

public class Matrix3x3 {
	public float M00;
	public float M01;
	public float M02;
	public float M10;
	public float M11;
	public float M12;
	public float M20;
	public float M21;
	public float M22;

	/// <summary>
	/// Every field keeps its default of 0, so this yields a zero matrix.
	/// </summary>
	public Matrix3x3() {
	}

	public Matrix3x3(Matrix3x3 k) {
		this.M00 = k.M00;
		this.M01 = k.M01;
		this.M02 = k.M02;
		this.M10 = k.M10;
		this.M11 = k.M11;
		this.M12 = k.M12;
		this.M20 = k.M20;
		this.M21 = k.M21;
		this.M22 = k.M22;
	}

	public Matrix3x3(bool k) {
		// null matrix
		if(k) {
			this.M00 = 0.0f;
			this.M01 = 0.0f;
			this.M02 = 0.0f;
			this.M10 = 0.0f;
			this.M11 = 0.0f;
			this.M12 = 0.0f;
			this.M20 = 0.0f;
			this.M21 = 0.0f;
			this.M22 = 0.0f;
		}
		// identity matrix
		else {
			this.M00 = 1.0f;
			this.M01 = 0.0f;
			this.M02 = 0.0f;
			this.M10 = 0.0f;
			this.M11 = 1.0f;
			this.M12 = 0.0f;
			this.M20 = 0.0f;
			this.M21 = 0.0f;
			this.M22 = 1.0f;
		}
	}

	/// <summary>
	/// Starts from the identity, then SetColumns overwrites all nine fields with the columns of the
	/// matrix that DMatrix3.FromQuaternion builds.
	/// </summary>
	public Matrix3x3(RotationData k) {
		// identity matrix
		this.M00 = 1.0f;
		this.M01 = 0.0f;
		this.M02 = 0.0f;
		this.M10 = 0.0f;
		this.M11 = 1.0f;
		this.M12 = 0.0f;
		this.M20 = 0.0f;
		this.M21 = 0.0f;
		this.M22 = 1.0f;

		DMatrix3 l = DMatrix3.FromQuaternion(k);
		this.SetColumns(l.GetColumn(0), l.GetColumn(1), l.GetColumn(2), true);
	}

	public Matrix3x3(UnityEngine.Quaternion k) {
		// identity matrix
		this.M00 = 1.0f;
		this.M01 = 0.0f;
		this.M02 = 0.0f;
		this.M10 = 0.0f;
		this.M11 = 1.0f;
		this.M12 = 0.0f;
		this.M20 = 0.0f;
		this.M21 = 0.0f;
		this.M22 = 1.0f;

		DMatrix3 l = DMatrix3.FromQuaternion(k);
		this.SetColumns(l.GetColumn(0), l.GetColumn(1), l.GetColumn(2), true);
	}

	public Matrix3x3(float k, float l, float m, float n, float o, float p, float q, float r, float s) {
		this.M00 = k;
		this.M01 = l;
		this.M02 = m;
		this.M10 = n;
		this.M11 = o;
		this.M12 = p;
		this.M20 = q;
		this.M21 = r;
		this.M22 = s;
	}

	/// <summary>
	/// With l true, k is read row by row (k[3r + c]); otherwise it is read column by column (k[r +
	/// 3c]), so the same array yields the transpose. k needs at least nine entries.
	/// </summary>
	public Matrix3x3(float[] k, bool l) {
		// row-wise
		if(l) {
			this.M00 = k[0];
			this.M01 = k[1];
			this.M02 = k[2];
			this.M10 = k[3];
			this.M11 = k[4];
			this.M12 = k[5];
			this.M20 = k[6];
			this.M21 = k[7];
			this.M22 = k[8];
		}
		// column-wise
		else {
			this.M00 = k[0];
			this.M01 = k[3];
			this.M02 = k[6];
			this.M10 = k[1];
			this.M11 = k[4];
			this.M12 = k[7];
			this.M20 = k[2];
			this.M21 = k[5];
			this.M22 = k[8];
		}
	}

	public Matrix3x3(Vector3Data k, Vector3Data l, Vector3Data m, bool n) {
		// attach column vectors 
		if(n) {
			this.M00 = k.X;
			this.M01 = l.X;
			this.M02 = m.X;
			this.M10 = k.Y;
			this.M11 = l.Y;
			this.M12 = m.Y;
			this.M20 = k.Z;
			this.M21 = l.Z;
			this.M22 = m.Z;
		}
		// attach row vectors 
		else {
			this.M00 = k.X;
			this.M01 = k.Y;
			this.M02 = k.Z;
			this.M10 = l.X;
			this.M11 = l.Y;
			this.M12 = l.Z;
			this.M20 = m.X;
			this.M21 = m.Y;
			this.M22 = m.Z;
		}
	}

	public Matrix3x3(float k, float l, float m) {
		this.M00 = k;
		this.M01 = 0.0f;
		this.M02 = 0.0f;
		this.M10 = 0.0f;
		this.M11 = l;
		this.M12 = 0.0f;
		this.M20 = 0.0f;
		this.M21 = 0.0f;
		this.M22 = m;
	}

	/// <summary>
	/// Writes each row as three braced values and separates rows with " | ". The identity prints as
	/// {1} {0} {0} | {0} {1} {0} | {0} {0} {1}.
	/// </summary>
	public override string ToString() {
		// construct string representation
		string k = "{" + this.M00 + "} {" + this.M01 + "} {" + this.M02 + "} | ";
		string l = k;
		k = l + "{" + this.M10 + "} {" + this.M11 + "} {" + this.M12 + "} | ";
		l = k;
		k = l + "{" + this.M20 + "} {" + this.M21 + "} {" + this.M22 + "}";
		return k;
	}

	// arithmetic operations
	// C = A+B
	public static void Add(ref Matrix3x3 k, ref Matrix3x3 l, ref Matrix3x3 m) {
		// Each output field reads only the same field of the inputs, so m may be the same object
		// as k or l.
		m.M00 = k.M00 + l.M00;
        m.M01 = k.M01 + l.M01;
		m.M02 = k.M02 + l.M02;
		m.M10 = k.M10 + l.M10;
		m.M11 = k.M11 + l.M11;
		m.M12 = k.M12 + l.M12;
		m.M20 = k.M20 + l.M20;
        m.M21 = k.M21 + l.M21;
		m.M22 = k.M22 + l.M22;
    }

	// matrix from the columns of a matrix
	public static Matrix3x3 FromMatrix(DMatrix3 k) {
		// Copies the DMatrix3 column by column, keeping its row and column layout. SetFromMatrix
		// instead maps DMatrix3.M11..M33 straight onto M00..M22.
		Matrix3x3 l = new Matrix3x3();
		l.SetColumns(k.GetColumn(0), k.GetColumn(1), k.GetColumn(2), true);
		return l;
	}

	// rotation matrix w/ quaternion
	public static Matrix3x3 FromQuaternion(RotationData k) {
		DMatrix3 l = DMatrix3.FromQuaternion(k);

		// construct solution
		Matrix3x3 m = new Matrix3x3();
		m.SetColumns(l.GetColumn(0), l.GetColumn(1), l.GetColumn(2), true);
		return m;
	}

	// rotation matrix w/ quaternion
	public static Matrix3x3 FromUnityQuaternion(UnityEngine.Quaternion k) {
		// Wraps the Unity quaternion in RotationData so it takes the same path as FromQuaternion.
		return Matrix3x3.FromQuaternion(new RotationData(k));
	}

	// determinant
	public float Determinant() {
		// Laplacian expansion. 
		float k = this.M11 * this.M22 - this.M12 * this.M21;
		float l = this.M12 * this.M20 - this.M10 * this.M22;
		float m = this.M10 * this.M21 - this.M11 * this.M20;
		// k, l and m are the cofactors of M00, M01 and M02, with l already carrying the sign for
		// its position. The sum is therefore the first row times its cofactors; for diag(2,3,4) it
		// gives 2 * 12 + 0 + 0 = 24.
		float n = this.M00 * k + this.M01 * l + this.M02 * m;
		return n;
	}

	// axis-angle w/ angle in radians
	public static Matrix3x3 FromAxisAngle(Vector3Data k, float l) {
		// Builds the rotation by Rodrigues' formula: cos on the diagonal, plus (1 - cos) times the
		// axis's outer product with itself, plus sin times its cross-product matrix. The axis is
		// used as given, so it must have unit length for a pure rotation. For axis (0,0,1) and a
		// quarter turn, M01 = -1, M10 = 1 and M22 = 1, which turns X into Y.
		float m = MathUtil.Cos(l);
		float n = MathUtil.Sin(l);

		// temporary values
		float o = 1.0f - m;
		float p = k.X * k.X;
		float q = k.Y * k.Y;
		float r = k.Z * k.Z;
		float s = k.X * k.Y * o;
		float t = k.X * k.Z * o;
		float u = k.Y * k.Z * o;
		float v = k.X * n;
		float w = k.Y * n;
		float x = k.Z * n;

		// construct rotation matrix
		Matrix3x3 y = new Matrix3x3();
		y.M00 = p * o + m;
		y.M01 = s - x;
		y.M02 = t + w;
		y.M10 = s + x;
		y.M11 = q * o + m;
		y.M12 = u - v;
		y.M20 = t - w;
		y.M21 = u + v;
		y.M22 = r * o + m;
		return y;
	}

	// get column vector
	public Vector3Data GetColumn(int k) {
		// Any index other than 0 or 1, including out-of-range values, selects column 2.
		// GetColumnInto, GetRow, SetColumn and SetRow treat indices the same way.
		if(k == 0)
			return new Vector3Data(this.M00, this.M10, this.M20);
		else if(k == 1)
			return new Vector3Data(this.M01, this.M11, this.M21);
		else
			return new Vector3Data(this.M02, this.M12, this.M22);
	}

	// get column vector
	public void GetColumnInto(int k, ref Vector3Data l) {
		// Fills the caller's vector instead of constructing a new one.
		if(k == 0) {
			l.X = this.M00;
			l.Y = this.M10;
			l.Z = this.M20;
		}
		else if(k == 1) {
			l.X = this.M01;
			l.Y = this.M11;
			l.Z = this.M21;
		}
		else {
			l.X = this.M02;
			l.Y = this.M12;
			l.Z = this.M22;
		}
	}

	// as matrix of the transposed elements
	public DMatrix3 ToMatrix() {
		return Transposed().AsDMatrix();
	}

	public RotationData ToQuaternion() {
		// ExtractQuaternion reads the transpose, so its x term, M12 - M21 of the transpose, equals
		// M21 - M12 of this matrix. That matches FromAxisAngle: a positive rotation about +Z gives
		// a positive z component.
		return Transposed().ExtractQuaternion();
	}

	// get row vector
	public Vector3Data GetRow(int k) {
		if(k == 0)
			return new Vector3Data(this.M00, this.M01, this.M02);
		else if(k == 1)
			return new Vector3Data(this.M10, this.M11, this.M12);
		else
			return new Vector3Data(this.M20, this.M21, this.M22);
	}

	// attaches column vectors 
	public void SetColumns(Vector3Data k, Vector3Data l, Vector3Data m, bool n) {
		// column
		if(n) {
			// With n true, k, l and m become columns; otherwise they become rows, as in the
			// four-argument vector constructor.
			this.M00 = k.X;
			this.M01 = l.X;
			this.M02 = m.X;
			this.M10 = k.Y;
			this.M11 = l.Y;
			this.M12 = m.Y;
			this.M20 = k.Z;
			this.M21 = l.Z;
			this.M22 = m.Z;
		}
		else {
			this.M00 = k.X;
			this.M01 = k.Y;
			this.M02 = k.Z;
			this.M10 = l.X;
			this.M11 = l.Y;
			this.M12 = l.Z;
			this.M20 = m.X;
			this.M21 = m.Y;
			this.M22 = m.Z;
		}
	}

	// inverse
	public Matrix3x3 Inverse() {
		// Fills k with the adjugate (the transposed cofactors). The determinant is then this
		// matrix's first row dotted with the adjugate's first column, which reuses those
		// cofactors. A determinant within the threshold of 0 returns the zero matrix; otherwise k
		// /= l builds a new scaled matrix. Example: diag(2,4,1) has adjugate diag(4,2,8),
		// determinant 8 and inverse diag(0.5, 0.25, 1).
		Matrix3x3 k = new Matrix3x3();
		k.M00 = this.M11 * this.M22 - this.M12 * this.M21;
		k.M01 = this.M02 * this.M21 - this.M01 * this.M22;
		k.M02 = this.M01 * this.M12 - this.M02 * this.M11;
		k.M10 = this.M12 * this.M20 - this.M10 * this.M22;
		k.M11 = this.M00 * this.M22 - this.M02 * this.M20;
		k.M12 = this.M02 * this.M10 - this.M00 * this.M12;
		k.M20 = this.M10 * this.M21 - this.M11 * this.M20;
		k.M21 = this.M01 * this.M20 - this.M00 * this.M21;
		k.M22 = this.M00 * this.M11 - this.M01 * this.M10;
		float l = this.M00 * k.M00 + this.M01 * k.M10 + this.M02 * k.M20;

		// singular matrix
		if(MathUtil.Abs(l) <= 1.1920929e-12f)
			return Zero();

		// scale solution
		k /= l;
		return k;
	}

	// diagonal
	public static Matrix3x3 Diagonal(float k, float l, float m) {
		Matrix3x3 n = new Matrix3x3();
		n.M00 = k;
		n.M01 = 0.0f;
		n.M02 = 0.0f;
		n.M10 = 0.0f;
		n.M11 = l;
		n.M12 = 0.0f;
		n.M20 = 0.0f;
		n.M21 = 0.0f;
		n.M22 = m;
		return n;
	}
	
	// identity
	public static Matrix3x3 Identity() {
		Matrix3x3 k = new Matrix3x3();
		k.M00 = 1.0f;
		k.M01 = 0.0f;
		k.M02 = 0.0f;
		k.M10 = 0.0f;
		k.M11 = 1.0f;
		k.M12 = 0.0f;
		k.M20 = 0.0f;
		k.M21 = 0.0f;
		k.M22 = 1.0f;
		return k;
	}

	// outer product
	public static Matrix3x3 OuterProduct(Vector3Data k, Vector3Data l) {
		// Field Mrc is k's r-th component times l's c-th component, so the result times v equals k
		// scaled by the dot product of l and v.
		Matrix3x3 m = new Matrix3x3();
		m.M00 = k.X * l.X;
		m.M01 = k.X * l.Y;
		m.M02 = k.X * l.Z;
		m.M10 = k.Y * l.X;
		m.M11 = k.Y * l.Y;
		m.M12 = k.Y * l.Z;
		m.M20 = k.Z * l.X;
		m.M21 = k.Z * l.Y;
		m.M22 = k.Z * l.Z;
		return m;
	}

	// zeroed
	public static Matrix3x3 Zero() {
		Matrix3x3 k = new Matrix3x3();
		k.M00 = 0.0f; 
		k.M01 = 0.0f; 
		k.M02 = 0.0f; 
		k.M10 = 0.0f; 
		k.M11 = 0.0f; 
		k.M12 = 0.0f; 
		k.M20 = 0.0f; 
		k.M21 = 0.0f; 
		k.M22 = 0.0f;
		return k;
	}

	/// <summary>
	/// Computes m = k * l by dotting rows of k with columns of l. Each field of m is accumulated
	/// while k and l are still being read, so m must not be the same object as either input. The *
	/// operator passes a fresh matrix, which avoids this.
	/// </summary>
	public static void Multiply(ref Matrix3x3 k, ref Matrix3x3 l, ref Matrix3x3 m) {
		m.M00 = k.M00 * l.M00;
		m.M00 += k.M01 * l.M10;
		m.M00 += k.M02 * l.M20;
		m.M01 = k.M00 * l.M01;
		m.M01 += k.M01 * l.M11;
		m.M01 += k.M02 * l.M21;
		m.M02 = k.M00 * l.M02;
		m.M02 += k.M01 * l.M12;
		m.M02 += k.M02 * l.M22;
		m.M10 = k.M10 * l.M00;
		m.M10 += k.M11 * l.M10;
		m.M10 += k.M12 * l.M20;
		m.M11 = k.M10 * l.M01;
		m.M11 += k.M11 * l.M11;
		m.M11 += k.M12 * l.M21;
		m.M12 = k.M10 * l.M02;
		m.M12 += k.M11 * l.M12;
		m.M12 += k.M12 * l.M22;
		m.M20 = k.M20 * l.M00;
		m.M20 += k.M21 * l.M10;
		m.M20 += k.M22 * l.M20;
		m.M21 = k.M20 * l.M01;
		m.M21 += k.M21 * l.M11;
		m.M21 += k.M22 * l.M21;
		m.M22 = k.M20 * l.M02;
		m.M22 += k.M21 * l.M12;
		m.M22 += k.M22 * l.M22;
	}

	// product by scalar
	public static void Scale(ref Matrix3x3 k, float l, ref Matrix3x3 m) {
		// product B=k.l
		m.M00 = k.M00 * l;
		// Element-wise, so m may be the same object as k.
		m.M01 = k.M01 * l;
		m.M02 = k.M02 * l;
		m.M10 = k.M10 * l;
		m.M11 = k.M11 * l;
		m.M12 = k.M12 * l;
		m.M20 = k.M20 * l;
		m.M21 = k.M21 * l;
		m.M22 = k.M22 * l;
	}

	/// <summary>
	/// Computes m = k * l for a column vector l; as an out parameter, m's prior value is ignored.
	/// </summary>
	public static void Transform(ref Matrix3x3 k, ref Vector3Data l, out Vector3Data m) {
		m.X = k.M00 * l.X + k.M01 * l.Y + k.M02 * l.Z;
		m.Y = k.M10 * l.X + k.M11 * l.Y + k.M12 * l.Z;
		m.Z = k.M20 * l.X + k.M21 * l.Y + k.M22 * l.Z;
	}

	// unary
	public static void Negate(ref Matrix3x3 k, ref Matrix3x3 l) {
		// Element-wise, so l may be the same object as k for an in-place negation.
		l.M00 = -k.M00;
		l.M01 = -k.M01;
		l.M02 = -k.M02;
		l.M10 = -k.M10;
		l.M11 = -k.M11;
		l.M12 = -k.M12;
		l.M20 = -k.M20;
		l.M21 = -k.M21;
		l.M22 = -k.M22;
	}

	// orthogonalize w/ gram-schmidt
	public void Orthonormalize() {
		// normalize body-x
		float k = MathUtil.InvSqrt(this.M00 * this.M00 + this.M10 * this.M10 + this.M20 * this.M20);
		// Gram-Schmidt over the columns in the order 0, 1, 2. Column 0 keeps its direction. Column
		// 1 loses its component along column 0, and column 2 loses its components along both. Each
		// column is then scaled by InvSqrt of its squared length. Changing the order changes which
		// axis is preserved.
		this.M00 *= k;
		this.M10 *= k;
		this.M20 *= k;

		// project body-y onto body-x and remove projection
		float l = this.M00 * this.M01 + this.M10 * this.M11 + this.M20 * this.M21;
		this.M01 -= l * this.M00;
		this.M11 -= l * this.M10;
		this.M21 -= l * this.M20;

		// normalize body-y
		k = MathUtil.InvSqrt(this.M01 * this.M01 + this.M11 * this.M11 + this.M21 * this.M21);
		this.M01 *= k;
		this.M11 *= k;
		this.M21 *= k;

		// project body-z onto body-x and body-y and remove projections
		float m = this.M01 * this.M02 + this.M11 * this.M12 + this.M21 * this.M22;
		// Both projections use the already-normalized columns 0 and 1 and are taken before column
		// 2 is changed.
		l = this.M00 * this.M02 + this.M10 * this.M12 + this.M20 * this.M22;
		this.M02 -= l * this.M00 + m * this.M01;
		this.M12 -= l * this.M10 + m * this.M11;
		this.M22 -= l * this.M20 + m * this.M21;

		// normalize body-z
		k = MathUtil.InvSqrt(this.M02 * this.M02 + this.M12 * this.M12 + this.M22 * this.M22);
		this.M02 *= k;
		this.M12 *= k;
		this.M22 *= k;
	}

	// changes a column vector
	public void SetColumn(int k, Vector3Data l) {
		// set values in column
		if(k == 0) {
			this.M00 = l.X;
			this.M10 = l.Y;
			this.M20 = l.Z;
		}
		else if(k == 1) {
			this.M01 = l.X;
			this.M11 = l.Y;
			this.M21 = l.Z;
		}
		else {
			this.M02 = l.X;
			this.M12 = l.Y;
			this.M22 = l.Z;
		}
	}

	// deep copy
	public void CopyFrom(Matrix3x3 k) {
		// Overwrites this instance's fields in place, so every reference to this object sees the
		// new values.
		M00 = k.M00;
		M01 = k.M01;
		M02 = k.M02;
		M10 = k.M10;
		M11 = k.M11;
		M12 = k.M12;
		M20 = k.M20;
		M21 = k.M21;
		M22 = k.M22;
	}

	// change row vectors
	public void SetFromMatrix(DMatrix3 k) {
		// DMatrix3 fields are numbered from 1, so M11 maps to M00 and M33 maps to M22.
		this.M00 = k.M11;
		this.M01 = k.M12;
		this.M02 = k.M13;
		this.M10 = k.M21;
		this.M11 = k.M22;
		this.M12 = k.M23;
		this.M20 = k.M31;
		this.M21 = k.M32;
		this.M22 = k.M33;
	}

	// rotation matrix w/ quaternion
	public void SetFromUnityQuaternion(UnityEngine.Quaternion k) {
		DMatrix3 l = DMatrix3.FromQuaternion(new RotationData(k));
		this.SetColumns(l.GetColumn(0), l.GetColumn(1), l.GetColumn(2), true);
	}

	// changes a row vector
	public void SetRow(int k, Vector3Data l) {
		// set values in row
		if(k == 0) {
			this.M00 = l.X;
			this.M01 = l.Y;
			this.M02 = l.Z;
		}
		else if(k == 1) {
			this.M10 = l.X;
			this.M11 = l.Y;
			this.M12 = l.Z;
		}
		else {
			this.M20 = l.X;
			this.M21 = l.Y;
			this.M22 = l.Z;
		}
	}

	public static void Subtract(ref Matrix3x3 k, ref Matrix3x3 l, ref Matrix3x3 m) {
		// Element-wise like Add, so m may be the same object as either input.
		m.M00 = k.M00 - l.M00;
		m.M01 = k.M01 - l.M01;
		m.M02 = k.M02 - l.M02;
		m.M10 = k.M10 - l.M10;
		m.M11 = k.M11 - l.M11;
		m.M12 = k.M12 - l.M12;
		m.M20 = k.M20 - l.M20;
		m.M21 = k.M21 - l.M21;
		m.M22 = k.M22 - l.M22;
	}

	// axis-angle w/ angle in radians and axis normalized
	public void ToAxisAngle(out Vector3Data k, out float l) {
		// algorithm (matrix to axis-angle)
		k = new Vector3Data();
		// A rotation's trace is 1 + 2 cos(angle), so n recovers the cosine and Acos recovers the
		// angle. Example: a quarter turn about Z has trace 1, so n = 0 and the angle is pi/2. The
		// skew terms give (0, 0, 2), which normalizes to (0, 0, 1).
		float m = this.M00 + this.M11 + this.M22;
		float n = 0.5f * (m - 1.0f);
		l = MathUtil.Acos(n);
		if(l > 0.0f) {
			// Strictly between 0 and pi, the antisymmetric part equals 2 sin(angle) times the
			// axis, so normalizing it yields the axis.
			if(l < 3.1415927f)	{
				k[0] = this.M21 - this.M12;
				k[1] = this.M02 - this.M20;
				k[2] = this.M10 - this.M01;
				k.NormalizeInPlace();
			}
			// angle is PI
			else {
				// At pi the antisymmetric part vanishes, so the axis comes from the symmetric
				// part. The largest diagonal element picks the component found by square root,
				// which keeps that divisor away from 0. The other two components are the matching
				// off-diagonal entries divided by twice that component.
				if(this.M00 >= this.M11) {
					if(this.M00 >= this.M22) {
						k[0] = 0.5f * MathUtil.Sqrt((this.M00 - this.M11) - this.M22 + 1.0f);
						float o = 0.5f / k[0];
						k[1] = o * this.M01;
						k[2] = o * this.M02;
					}
					else {
						k[2] = 0.5f * MathUtil.Sqrt((this.M22 - this.M00) - this.M11 + 1.0f);
						float o = 0.5f / k[2];
						k[0] = o * this.M02;
						k[1] = o * this.M12;
					}
				}
				else if(this.M11 >= this.M22) {
					k[1] = 0.5f * MathUtil.Sqrt((this.M11 - this.M00) - this.M22 + 1);
					float o = 0.5f / k[1];
					k[0] = o * this.M01;
					k[2] = o * this.M12;
				}
				else {
					k[2] = 0.5f * MathUtil.Sqrt((this.M22 - this.M00) - this.M11 + 1.0f);
					float o = 0.5f / k[2];
					k[0] = o * this.M02;
					k[1] = o * this.M12;
				}
			}
		}
		// axis can be anything
		else {
			k[0] = 1.0f;
			k[1] = 0.0f;
			k[2] = 0.0f;
		}
	}

	// transpose
	public static void Transpose(ref Matrix3x3 k, ref Matrix3x3 l) {
		// l is written while k is still being read, so l must be a different object from k. If
		// they were the same, M01 would first take M10, and then M10 would read that value back.
		l.M00 = k.M00;
		l.M01 = k.M10;
		l.M02 = k.M20;
		l.M10 = k.M01;
		l.M11 = k.M11;
		l.M12 = k.M21;
		l.M20 = k.M02;
		l.M21 = k.M12;
		l.M22 = k.M22;
	}

	// transpose
	public Matrix3x3 Transposed() {
		Matrix3x3 k = new Matrix3x3();
		k.M00 = this.M00; k.M01 = this.M10; k.M02 = this.M20;
		k.M10 = this.M01; k.M11 = this.M11; k.M12 = this.M21;
		k.M20 = this.M02; k.M21 = this.M12; k.M22 = this.M22;
		return k;
	}

	// elements as matrix
	private DMatrix3 AsDMatrix() {
		return new DMatrix3(this.M00, this.M01, this.M02,
			this.M10, this.M11, this.M12,
			this.M20, this.M21, this.M22);
	}

	// quaternion from the rotation matrix
	private RotationData ExtractQuaternion() {
		// Picks a formula whose divisor is large. A positive trace makes 4w squared, which equals
		// trace + 1, exceed 1, so dividing by w is well conditioned. Otherwise the largest
		// diagonal element picks x, y or z. Example: the identity has trace 3, so m = 2, W = 1, m
		// becomes 0.25 and X = Y = Z = 0.
		RotationData k = new RotationData();
		float l = this.M00 + this.M11 + this.M22;
		// fourWSquaredMinus1 =  4 w^2 - 1
		if(l > 0.0f) { 
			float m = MathUtil.Sqrt(l + 1.0f);
			k.W = m * 0.5f;
			m = 0.5f / m;
			k.X = (this.M12 - this.M21) * m;
			k.Y = (this.M20 - this.M02) * m;
			k.Z = (this.M01 - this.M10) * m;
		}
		// first diagonal element is largest
		else if((this.M00 >= this.M11) && (this.M00 >= this.M22)) {
			float n = MathUtil.Sqrt(1.0f + this.M00 - this.M11 - this.M22);
			float o = 0.5f / n;
			k.X = 0.5f * n;
			k.Y = (this.M01 + this.M10) * o;
			k.Z = (this.M02 + this.M20) * o;
			k.W = (this.M12 - this.M21) * o;
		}
		// second diagonal element is largest
		else if(this.M11 > this.M22) {
			float p = MathUtil.Sqrt(1.0f + this.M11 - this.M00 - this.M22);
			float q = 0.5f / p;
			k.X = (this.M10 + this.M01) * q;
			k.Y = 0.5f * p;
			k.Z = (this.M21 + this.M12) * q;
			k.W = (this.M20 - this.M02) * q;
		}
		// third diagonal element is largest
		else {
			float s = MathUtil.Sqrt(1.0f + this.M22 - this.M00 - this.M11);
			float t = 0.5f / s;
			k.X = (this.M20 + this.M02) * t;
			k.Y = (this.M21 + this.M12) * t;
			k.Z = 0.5f * s;
			k.W = (this.M01 - this.M10) * t;
		}
		return k;
	}

	private static int Index(int k, int l) {
		return l + 3 * k;
	}
	
	// arithmetic
	public static Matrix3x3 operator +(Matrix3x3 k, Matrix3x3 l) {
		Matrix3x3 m = new Matrix3x3();
		m.M00 = k.M00 + l.M00;
		m.M01 = k.M01 + l.M01;
		m.M02 = k.M02 + l.M02;
		m.M10 = k.M10 + l.M10;
		m.M11 = k.M11 + l.M11;
		m.M12 = k.M12 + l.M12;
		m.M20 = k.M20 + l.M20;
		m.M21 = k.M21 + l.M21;
		m.M22 = k.M22 + l.M22;
		return m;
	}

	/// <summary>
	/// Multiplies by the reciprocal. A zero divisor fills every field with float.MaxValue instead
	/// of throwing or producing infinities.
	/// </summary>
	public static Matrix3x3 operator /(Matrix3x3 k, float l) {
		// construct product
		Matrix3x3 m = new Matrix3x3();
		// validate scalar
		if(l != 0.0f) {
			// scale factor
			float n = 1.0f / l;
			// divide rows
			m.M00 = k.M00 * n;
			m.M01 = k.M01 * n;
			m.M02 = k.M02 * n;
			m.M10 = k.M10 * n;
			m.M11 = k.M11 * n;
			m.M12 = k.M12 * n;
			m.M20 = k.M20 * n;
			m.M21 = k.M21 * n;
			m.M22 = k.M22 * n;
		}
		// division by zero
		else {
			m.M00 = float.MaxValue;
			m.M01 = float.MaxValue;
			m.M02 = float.MaxValue;
			m.M10 = float.MaxValue;
			m.M11 = float.MaxValue;
			m.M12 = float.MaxValue;
			m.M20 = float.MaxValue;
			m.M21 = float.MaxValue;
			m.M22 = float.MaxValue;
		}
		return m;
	}

	// product
	public static Matrix3x3 operator *(Matrix3x3 k, Matrix3x3 l) {
		// construct product
		Matrix3x3 m = new Matrix3x3();
		// B=k.l
		Multiply(ref k, ref l, ref m);
		return m;
	}

	// product by scalar
	public static Matrix3x3 operator *(Matrix3x3 k, float l) {
		Matrix3x3 m = new Matrix3x3();
		Scale(ref k, l, ref m);
		return m;
	}

	// matrix-vector multiplication
	public static Vector3Data operator *(Matrix3x3 k, Vector3Data l) {
		// construct solution
		Vector3Data m;
		Transform(ref k, ref l, out m);
		return m;
	}

	public static Matrix3x3 operator -(Matrix3x3 k, Matrix3x3 l) {
		Matrix3x3 m = new Matrix3x3();
		m.M00 = k.M00 - l.M00;
		m.M01 = k.M01 - l.M01;
		m.M02 = k.M02 - l.M02;
		m.M10 = k.M10 - l.M10;
		m.M11 = k.M11 - l.M11;
		m.M12 = k.M12 - l.M12;
		m.M20 = k.M20 - l.M20;
		m.M21 = k.M21 - l.M21;
		m.M22 = k.M22 - l.M22;
		return m;
	}

	// unary
	public static Matrix3x3 operator -(Matrix3x3 k) {
		Matrix3x3 l = new Matrix3x3();
		Negate(ref k, ref l);
		return l;
	}
}
}
