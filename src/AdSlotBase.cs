/*
 * Abstract base for ad slots that collect visibility statistics. It holds the slot's identity
 * fields and its most recent visible area, and decides whether a slot is measured at all by
 * comparing a lazily seeded random value with a sampling rate. Subclasses supply reporting,
 * flushing, counting and handing off of the collected statistics.
 */
using UnityEngine;
using App.Globals;
using LightmapTransfer;

public abstract class AdSlotBase : AdSlotHost
{
    public string SceneName;
    public AdGroup AdGroup;
    public int Id = -1;

    public bool DebugDrawAdRects;

    protected float mLastTime;

    protected AdSlotBase()
    {
    }

    public float VisibleArea
    {
        get;
        protected set;
    }

    protected static float PercentageOfAdsEvaluated
    {
        // Callers compare a uniform value in [0,1] with this, so every slot is evaluated when the
        // flag is on and roughly one in ten otherwise.
        get { return Global.IsRuntimeFlagEnabled(AdConfig.AboveBaseline) ? 1.0f : 0.1f; }
    }

    private static bool mIsSeedInitialized;
    protected static float mRandom
    {
        get
        {
            // The Unity random seed is set only on the first read, and that seed is shared by
            // every slot afterwards.
            if (!mIsSeedInitialized)
            {
                mIsSeedInitialized = true;

                var date = System.DateTime.Now;

                Random.seed = date.Millisecond ^ (date.Minute * 63) ^ (date.Hour * 4095) ^ (date.DayOfYear * 262143) ^ (date.Year * 16777215) ^ (int)(date.Ticks * 31) ^ (int)(Global.ElapsedTime * 9999991f);
            }

            return Random.value;
        }
    }

    public abstract void ReportVisibility(int aSlotIndex);
    public abstract void FlushAd();

    public abstract int GetAdCount();

    public virtual void ResetVisibleArea()
    {
        VisibleArea = 0.0f;
    }

    public abstract AdStatistics TakeAd();
}
