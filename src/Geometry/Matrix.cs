using System;

namespace Geometry
{
	/// <summary>
	/// A dense matrix of doubles (rows x columns), for small least-squares fits.
	/// </summary>
	public class Matrix
	{
		private double[,] values;

		public Matrix(int rows, int columns)
		{
			Resize(rows, columns);
		}

		public int Rows { get; private set; }

		public int Columns { get; private set; }

		/// <summary>
		/// Sets the size; all elements become zero.
		/// </summary>
		public void Resize(int rows, int columns)
		{
			Rows = rows;
			Columns = columns;
			values = new double[rows, columns];
		}

		/// <summary>
		/// Copies the buffer into the given row.
		/// </summary>
		public void SetRow(int row, DoubleBuffer data)
		{
			for (int column = 0; column < Columns; column++)
			{
				values[row, column] = data[column];
			}
		}

		public Matrix Transpose()
		{
			Matrix result = new Matrix(Columns, Rows);
			for (int row = 0; row < Rows; row++)
			{
				for (int column = 0; column < Columns; column++)
				{
					result.values[column, row] = values[row, column];
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the inverse of this square matrix into result (Gauss-Jordan with partial pivoting).
		/// </summary>
		/// <returns>false if the matrix is not square or is singular; result is then left as it was.</returns>
		public bool Invert(ref Matrix result)
		{
			if (Rows != Columns)
			{
				return false;
			}
			int n = Rows;
			double[,] work = (double[,])values.Clone();
			Matrix inverse = new Matrix(n, n);
			for (int i = 0; i < n; i++)
			{
				inverse.values[i, i] = 1.0;
			}
			for (int column = 0; column < n; column++)
			{
				int pivot = column;
				for (int row = column + 1; row < n; row++)
				{
					if (Math.Abs(work[row, column]) > Math.Abs(work[pivot, column]))
					{
						pivot = row;
					}
				}
				if (Math.Abs(work[pivot, column]) < 1e-12)
				{
					return false;
				}
				if (pivot != column)
				{
					for (int k = 0; k < n; k++)
					{
						double swap = work[column, k];
						work[column, k] = work[pivot, k];
						work[pivot, k] = swap;
						swap = inverse.values[column, k];
						inverse.values[column, k] = inverse.values[pivot, k];
						inverse.values[pivot, k] = swap;
					}
				}
				double scale = work[column, column];
				for (int k = 0; k < n; k++)
				{
					work[column, k] /= scale;
					inverse.values[column, k] /= scale;
				}
				for (int row = 0; row < n; row++)
				{
					if (row != column && work[row, column] != 0.0)
					{
						double factor = work[row, column];
						for (int k = 0; k < n; k++)
						{
							work[row, k] -= factor * work[column, k];
							inverse.values[row, k] -= factor * inverse.values[column, k];
						}
					}
				}
			}
			result = inverse;
			return true;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			if (a.Columns != b.Rows)
			{
				throw new ArgumentException("Matrix: sizes do not match for multiplication");
			}
			Matrix result = new Matrix(a.Rows, b.Columns);
			for (int row = 0; row < a.Rows; row++)
			{
				for (int column = 0; column < b.Columns; column++)
				{
					double sum = 0.0;
					for (int k = 0; k < a.Columns; k++)
					{
						sum += a.values[row, k] * b.values[k, column];
					}
					result.values[row, column] = sum;
				}
			}
			return result;
		}

		public static DoubleBuffer operator *(Matrix a, DoubleBuffer vector)
		{
			if (a.Columns != vector.GetLength())
			{
				throw new ArgumentException("Matrix: sizes do not match for multiplication");
			}
			DoubleBuffer result = new DoubleBuffer(a.Rows);
			for (int row = 0; row < a.Rows; row++)
			{
				double sum = 0.0;
				for (int k = 0; k < a.Columns; k++)
				{
					sum += a.values[row, k] * vector[k];
				}
				result[row] = sum;
			}
			return result;
		}
	}
}
