/*
 * Times Unity's Vector3 and Matrix4x4 against Vector3Data, DMatrix3 and Matrix3x3 over one million
 * operations each, logging milliseconds. Update calls every benchmark in turn on every frame, so
 * each frame allocates several million-element arrays. Each benchmark resets and starts the one
 * shared Stopwatch and stops it afterwards, so Update has to read ElapsedMilliseconds right after
 * each call, before the next Reset. Creation benchmarks also time the array allocation. Arithmetic
 * and conversion benchmarks fill their inputs with Random.value before the clock starts.
 */
using App.Globals;
using App.Replay;
using Geometry;
using System;
using System.Diagnostics;
using UnityEngine;

namespace AmbientAudio
{
	public class MathBenchmark : MonoBehaviour
	{
		private const int IterationCount = 1000000;
		/// <summary>
		/// Shared by every benchmark; its reading holds only until the next benchmark calls Reset.
		/// </summary>
		private Stopwatch stopwatch = new Stopwatch();
		
		public void Start()
		{
		}
		
		/// <summary>
		/// Runs on every frame with no throttle, so the whole suite repeats while the component is
		/// enabled. Each log line reports the call just above it. The first BenchmarkDMatrix3New
		/// time is overwritten by BenchmarkMatrix4x4New before any log reads it.
		/// </summary>
		public void Update()
		{
			this.BenchmarkVector3New();
			Global.LogInfo("Vector3 (new):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3Zero();
			Global.LogInfo("Vector3 (zero):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3DataNew();
			Global.LogInfo("DVector3 (new):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3DataZero();
			Global.LogInfo("DVector3 (zero):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3New();
			this.BenchmarkMatrix4x4New();
			Global.LogInfo("Matrix4x4 (new):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix4x4Identity();
			Global.LogInfo("Matrix4x4 (Identity):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3New();
			Global.LogInfo("DMatrix3 (new):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3Identity();
			Global.LogInfo("DMatrix3 (Identity):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3New();
			Global.LogInfo("DDMatrix3 (new):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3Identity();
			Global.LogInfo("DDMatrix3 (Identity):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3Add();
			Global.LogInfo("Vector3 (add):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3DataAdd();
			Global.LogInfo("DVector3 (add):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3DataAddRef();
			Global.LogInfo("DVector3 (add2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3Add();
			Global.LogInfo("DMatrix3 (add):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3AddRef();
			Global.LogInfo("DMatrix3 (add2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3Add();
			Global.LogInfo("DDMatrix3 (add):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3AddRef();
			Global.LogInfo("DDMatrix3 (add2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix4x4Multiply();
			Global.LogInfo("Matrix4x4 (mull):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix4x4MultiplyVector();
			Global.LogInfo("Matrix4x4 (mullV):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3Multiply();
			Global.LogInfo("DMatrix3 (mull):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3MultiplyRef();
			Global.LogInfo("DMatrix3 (mull2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3MultiplyVector();
			Global.LogInfo("DMatrix3 (mullV):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkDMatrix3MultiplyVectorRef();
			Global.LogInfo("DMatrix3 (mullV2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3Multiply();
			Global.LogInfo("DDMatrix3 (mull):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3MultiplyRef();
			Global.LogInfo("DDMatrix3 (mull2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3MultiplyVector();
			Global.LogInfo("DDMatrix3 (mullV):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkMatrix3x3MultiplyVectorRef();
			Global.LogInfo("DDMatrix3 (mullV2):\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3ToVector3DataConstructor();
			Global.LogInfo("Vector3ToDVector3_1:\t" + this.stopwatch.ElapsedMilliseconds + " ms");
			this.BenchmarkVector3ToVector3DataSet();
			Global.LogInfo("Vector3ToDVector3_2:\t" + this.stopwatch.ElapsedMilliseconds + " ms");
		}
		
		/// <summary>
		/// Adds each matrix to the last element, and only the addition loop is timed. Each sum
		/// overwrites result, and the M22 write comes after Stop, so it adds no time.
		/// </summary>
		private void BenchmarkMatrix3x3Add()
		{
			Matrix3x3[] values = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
			Matrix3x3 result = new Matrix3x3();
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				result = values[i] + values[values.Length - 1];
			}
			this.stopwatch.Stop();
			result.M22 = 1f;
		}
		
		/// <summary>
		/// Same operands as BenchmarkMatrix3x3Add, but through the ref Add overload, writing each
		/// sum into its own results slot.
		/// </summary>
		private void BenchmarkMatrix3x3AddRef()
		{
			Matrix3x3[] values = new Matrix3x3[1000000];
			Matrix3x3[] results = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = new Matrix3x3();
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				Matrix3x3.Add(ref values[i], ref values[values.Length - 1], ref results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// The clock starts before the array is created, so the million-element allocation counts
		/// toward the Identity() time.
		/// </summary>
		private void BenchmarkMatrix3x3Identity()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Matrix3x3[] values = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Matrix3x3.Identity();
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Multiplies each matrix by the last one with the operator and keeps every product in
		/// results. Setup happens before the clock starts.
		/// </summary>
		private void BenchmarkMatrix3x3Multiply()
		{
			Matrix3x3[] values = new Matrix3x3[1000000];
			Matrix3x3[] results = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = new Matrix3x3();
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				results[i] = values[i] * values[values.Length - 1];
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Ref form of BenchmarkMatrix3x3Multiply, with the same inputs passed by reference to
		/// Multiply.
		/// </summary>
		private void BenchmarkMatrix3x3MultiplyRef()
		{
			Matrix3x3[] values = new Matrix3x3[1000000];
			Matrix3x3[] results = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = new Matrix3x3();
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				Matrix3x3.Multiply(ref values[i], ref values[values.Length - 1], ref results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Each matrix is paired with the vector at the same index, unlike the matrix benchmarks,
		/// which reuse the last element as the second operand.
		/// </summary>
		private void BenchmarkMatrix3x3MultiplyVector()
		{
			Matrix3x3[] matrices = new Matrix3x3[1000000];
			Vector3Data[] vectors = new Vector3Data[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < matrices.Length; i++)
			{
				matrices[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				vectors[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(Vector3Data);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < matrices.Length; i++)
			{
				results[i] = matrices[i] * vectors[i];
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Same pairs as the operator version, but Transform takes both inputs by ref and fills
		/// results[i] through an out parameter.
		/// </summary>
		private void BenchmarkMatrix3x3MultiplyVectorRef()
		{
			Matrix3x3[] matrices = new Matrix3x3[1000000];
			Vector3Data[] vectors = new Vector3Data[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < matrices.Length; i++)
			{
				matrices[i] = new Matrix3x3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				vectors[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(Vector3Data);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < matrices.Length; i++)
			{
				Matrix3x3.Transform(ref matrices[i], ref vectors[i], out results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Times allocation plus one million parameterless constructions, to compare with
		/// BenchmarkMatrix3x3Identity.
		/// </summary>
		private void BenchmarkMatrix3x3New()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Matrix3x3[] values = new Matrix3x3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Matrix3x3();
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// DMatrix3 form of BenchmarkMatrix3x3Add; the M33 write after Stop falls outside the timed
		/// span.
		/// </summary>
		private void BenchmarkDMatrix3Add()
		{
			DMatrix3[] values = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
			DMatrix3 result = default(DMatrix3);
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				result = values[i] + values[values.Length - 1];
			}
			this.stopwatch.Stop();
			result.M33 = 1f;
		}
		
		/// <summary>
		/// Unlike the Matrix3x3 ref version, Add here returns its sum through an out parameter.
		/// </summary>
		private void BenchmarkDMatrix3AddRef()
		{
			DMatrix3[] values = new DMatrix3[1000000];
			DMatrix3[] results = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(DMatrix3);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				DMatrix3.Add(ref values[i], ref values[values.Length - 1], out results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Operator multiply with the last matrix as the right-hand operand at every index; only
		/// the loop is timed.
		/// </summary>
		private void BenchmarkDMatrix3Multiply()
		{
			DMatrix3[] values = new DMatrix3[1000000];
			DMatrix3[] results = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(DMatrix3);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				results[i] = values[i] * values[values.Length - 1];
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Multiply with ref inputs and an out result, logged as mull2 beside the operator time.
		/// </summary>
		private void BenchmarkDMatrix3MultiplyRef()
		{
			DMatrix3[] values = new DMatrix3[1000000];
			DMatrix3[] results = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(DMatrix3);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				DMatrix3.Multiply(ref values[i], ref values[values.Length - 1], out results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// DMatrix3 counterpart of BenchmarkMatrix3x3MultiplyVector: each matrix is applied to its
		/// own vector with the operator.
		/// </summary>
		private void BenchmarkDMatrix3MultiplyVector()
		{
			DMatrix3[] matrices = new DMatrix3[1000000];
			Vector3Data[] vectors = new Vector3Data[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < matrices.Length; i++)
			{
				matrices[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				vectors[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(Vector3Data);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < matrices.Length; i++)
			{
				results[i] = matrices[i] * vectors[i];
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Transform takes matrix and vector by ref and writes each product through out, logged as
		/// mullV2.
		/// </summary>
		private void BenchmarkDMatrix3MultiplyVectorRef()
		{
			DMatrix3[] matrices = new DMatrix3[1000000];
			Vector3Data[] vectors = new Vector3Data[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < matrices.Length; i++)
			{
				matrices[i] = new DMatrix3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				vectors[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(Vector3Data);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < matrices.Length; i++)
			{
				DMatrix3.Transform(ref matrices[i], ref vectors[i], out results[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Identity is read as a member here rather than called as with Matrix3x3.Identity(); the
		/// allocation is timed too.
		/// </summary>
		private void BenchmarkDMatrix3Identity()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			DMatrix3[] values = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = DMatrix3.Identity;
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Fills with default(DMatrix3) after allocation; both steps are timed.
		/// </summary>
		private void BenchmarkDMatrix3New()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			DMatrix3[] values = new DMatrix3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = default(DMatrix3);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Adds each vector to the last one. Result keeps only the final sum, and the X write falls
		/// after Stop.
		/// </summary>
		private void BenchmarkVector3DataAdd()
		{
			Vector3Data[] values = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Vector3Data result = default(Vector3Data);
			for (int i = 0; i < values.Length; i++)
			{
				result = values[i] + values[values.Length - 1];
			}
			this.stopwatch.Stop();
			result.X = 0f;
		}
		
		/// <summary>
		/// The second operand comes from a separate random array, so each index sums two different
		/// vectors. Result is reused as the out target on every pass.
		/// </summary>
		private void BenchmarkVector3DataAddRef()
		{
			Vector3Data[] values = new Vector3Data[1000000];
			Vector3Data[] others = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				others[i] = new Vector3Data(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Vector3Data result = default(Vector3Data);
			for (int i = 0; i < values.Length; i++)
			{
				Vector3Data.Add(ref values[i], ref others[i], out result);
			}
			this.stopwatch.Stop();
			result.X = 0f;
		}
		
		/// <summary>
		/// Timed allocation plus default assignment, the baseline for BenchmarkVector3DataZero.
		/// </summary>
		private void BenchmarkVector3DataNew()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Vector3Data[] values = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = default(Vector3Data);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Same as BenchmarkVector3DataNew but copies Vector3Data.Zero into each slot.
		/// </summary>
		private void BenchmarkVector3DataZero()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			Vector3Data[] values = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Vector3Data.Zero;
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Copies Matrix4x4.identity into each slot; the allocation is inside the timed span.
		/// </summary>
		private void BenchmarkMatrix4x4Identity()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			UnityEngine.Matrix4x4[] values = new UnityEngine.Matrix4x4[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Matrix4x4.identity;
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// All inputs are default Matrix4x4 values, so every product is the zero matrix; only the
		/// multiplication loop is timed.
		/// </summary>
		private void BenchmarkMatrix4x4Multiply()
		{
			UnityEngine.Matrix4x4[] values = new UnityEngine.Matrix4x4[1000000];
			UnityEngine.Matrix4x4[] results = new UnityEngine.Matrix4x4[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = default(UnityEngine.Matrix4x4);
				results[i] = default(UnityEngine.Matrix4x4);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				results[i] = values[i] * values[values.Length - 1];
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// The cast to Vector4 sets w to 0, and the cast back drops the fourth component, so the
		/// matrix's translation column has no effect.
		/// </summary>
		private void BenchmarkMatrix4x4MultiplyVector()
		{
			UnityEngine.Matrix4x4[] matrices = new UnityEngine.Matrix4x4[1000000];
			UnityEngine.Vector3[] vectors = new UnityEngine.Vector3[1000000];
			UnityEngine.Vector3[] results = new UnityEngine.Vector3[1000000];
			for (int i = 0; i < matrices.Length; i++)
			{
				matrices[i] = default(UnityEngine.Matrix4x4);
				vectors[i] = new UnityEngine.Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = default(UnityEngine.Vector3);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < matrices.Length; i++)
			{
				results[i] = (UnityEngine.Vector3)(matrices[i] * (UnityEngine.Vector4)vectors[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Unity baseline for BenchmarkMatrix4x4Identity: allocation and default assignment, both
		/// timed.
		/// </summary>
		private void BenchmarkMatrix4x4New()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			UnityEngine.Matrix4x4[] values = new UnityEngine.Matrix4x4[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = default(UnityEngine.Matrix4x4);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Unity Vector3 counterpart of BenchmarkVector3DataAdd, with the same last-element operand
		/// and the x write after Stop.
		/// </summary>
		private void BenchmarkVector3Add()
		{
			UnityEngine.Vector3[] values = new UnityEngine.Vector3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new UnityEngine.Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			UnityEngine.Vector3 result = default(UnityEngine.Vector3);
			for (int i = 0; i < values.Length; i++)
			{
				result = values[i] + values[values.Length - 1];
			}
			this.stopwatch.Stop();
			result.x = 0f;
		}
		
		/// <summary>
		/// Allocation and default assignment for Unity Vector3, both timed.
		/// </summary>
		private void BenchmarkVector3New()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			UnityEngine.Vector3[] values = new UnityEngine.Vector3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = default(UnityEngine.Vector3);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Converts each Vector3 through the Vector3Data constructor that takes it by ref,
		/// assigning a new value per slot. Results are prefilled with Zero before timing.
		/// </summary>
		private void BenchmarkVector3ToVector3DataConstructor()
		{
			UnityEngine.Vector3[] values = new UnityEngine.Vector3[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new UnityEngine.Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = Vector3Data.Zero;
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				results[i] = new Vector3Data(ref values[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Same conversion, but Set writes into the existing array element, so no new Vector3Data
		/// is assigned.
		/// </summary>
		private void BenchmarkVector3ToVector3DataSet()
		{
			UnityEngine.Vector3[] values = new UnityEngine.Vector3[1000000];
			Vector3Data[] results = new Vector3Data[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new UnityEngine.Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				results[i] = Vector3Data.Zero;
			}
			this.stopwatch.Reset();
			this.stopwatch.Start();
			for (int i = 0; i < values.Length; i++)
			{
				results[i].Set(ref values[i]);
			}
			this.stopwatch.Stop();
		}
		
		/// <summary>
		/// Copies Vector3.zero into each slot, to compare with BenchmarkVector3New.
		/// </summary>
		private void BenchmarkVector3Zero()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
			UnityEngine.Vector3[] values = new UnityEngine.Vector3[1000000];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = Vector3.zero;
			}
			this.stopwatch.Stop();
		}
	}
}
