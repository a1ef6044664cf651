/*
 * Keeps running per-category float totals (integrals and times) for up to MAXCATEGORIES
 * categories, plus an impression counter. The Add methods sum into fixed arrays indexed by
 * category, the Get methods read those totals back, and Reset zeroes both arrays.
 */
using App.Globals;
using UnityEngine;

public class AdStatistics
{
	/// <summary>
	/// Valid category indices are 0 to 4, and both arrays are sized from this.
	/// </summary>
	public const int MAXCATEGORIES = 5;

	float[] mIntegrals = new float[MAXCATEGORIES];
	int mImpressionCount = 0;
	float[] mTimes = new float[MAXCATEGORIES];

	public void RecordImpression()
	{
		++mImpressionCount;
	}

	public void AddIntegral(float integral, int category)
	{
		// The assertion runs only in the editor; in a player build, a bad category instead throws
		// IndexOutOfRangeException at the array index.
		if (Application.isEditor)
		{
			Global.AssertMessage(category >= 0 && category < mIntegrals.Length, "Invalid category");
		}

		mIntegrals[category] += integral;
	}

	public void AddTime(float time, int category)
	{
		if (Application.isEditor)
		{
			Global.AssertMessage(category >= 0 && category < mTimes.Length, "Invalid category");
		}

		mTimes[category] += time;
	}

	public void Reset()
	{
		for (int i = 0; i < MAXCATEGORIES; i++)
		{
			mTimes[i] = 0.0f;
			mIntegrals[i] = 0.0f;
		}
	}

	public float GetIntegral(int category)
	{
		if (Application.isEditor)
		{
			Global.AssertMessage(category >= 0 && category < mIntegrals.Length, "Invalid category");
		}
		return mIntegrals[category];
	}

	public float GetTime(int category)
	{
		if (Application.isEditor)
		{
			Global.AssertMessage(category >= 0 && category < mTimes.Length, "Invalid category");
		}
		return mTimes[category];
	}
}
