/*
 * Measures how much of the screen a GUI ad covers over time. Each TrackVisibleRect call clips the
 * rect to the screen and stores the covered fraction multiplied by the time since the previous
 * call on the immediately preceding frame. ReportVisibility adds those stored values to the
 * current statistics, and TakeAd hands the statistics off and replaces them. Slots picked for
 * skipping in Awake record and return nothing.
 */
using UnityEngine;
using App.Globals;

public class AdSlotGui : AdSlotBase
{
    private AdStatistics mAd = new AdStatistics();
    private float mLastDuration;
    private float mLastIntegral;
    private Rect mLastRect;
    private bool mRenderedLastFrame;
    private float mVisibleTime;
    private int mLastFrame;

    public int MxmlId;

    public bool IsActive 
    {
        // Only the first 30 units of visible time accumulated since timing last restarted count.
        // After that, the recorded integral is zero.
        get { return mVisibleTime <= 30.0f; }
    }

    public bool SkipThisAd
    {
        get;
        private set;
    }

    public AdSlotGui()
    {
    }

    public override void ReportVisibility(int slotIndex)
    {
        mAd.AddIntegral(mLastIntegral, slotIndex);
        mAd.AddTime(mLastDuration, slotIndex);
    }

    public override void Awake()
    {
        base.Awake();
        
        // This is decided once per slot. At the 0.1 rate, any draw above 0.1 skips the slot, so
        // TakeAd returns null for it.
        SkipThisAd = mRandom > PercentageOfAdsEvaluated;
    }

    public override void FlushAd()
    {
        mAd.Reset();
    }

    public override int GetAdCount()
    {
        return mAd == null ? 0 : 1;
    }

    public override AdStatistics TakeAd()
    {
        if(SkipThisAd)
        {
            return null;
        }

        var ad = mAd;
        // The fresh instance keeps later ReportVisibility calls from changing statistics already
        // handed to the caller.
        mAd = new AdStatistics();

        return ad;
    }

    public override void ResetVisibleArea()
    {
        base.ResetVisibleArea();

        // If a rect was tracked since the last reset, only the flag is cleared. Otherwise, while
        // timing is running, the last rect is tracked once more and mLastTime is zeroed, so the
        // next call restarts timing.
        if (mRenderedLastFrame)
        {
            mRenderedLastFrame = false;
        }
        else if (mLastTime != 0)
        {
            TrackVisibleRect(mLastRect);
            mLastTime = 0;
        }
    }

    public void TrackVisibleRect(Rect aRect)
    {
        if(SkipThisAd)
        {
            return;
        }

        mRenderedLastFrame = true;

        int currentFrame = Time.frameCount;

        // Timing restarts on the first call, when SecondaryMetric has gone backwards, or when a
        // frame was missed (calls on frames 10 and 12, for example). A restarting call records no
        // duration.
        if (mLastTime == 0 || mLastTime > Global.SecondaryMetric || mLastFrame != (currentFrame - 1))
        {
            mLastTime = Global.SecondaryMetric;
            mLastFrame = currentFrame;
            mVisibleTime = 0;
            return;
        }

        // Clipping example: x = -20 with width 100 becomes x = 0 with width 80.
        if (aRect.x < 0)
        {
            aRect.width += aRect.x;
            aRect.x = 0;
        }

        if (aRect.y < 0)
        {
            aRect.height += aRect.y;
            aRect.y = 0;
        }

        if (aRect.x + aRect.width > Screen.width)
        {
            aRect.width = Screen.width - aRect.x;
        }

        if (aRect.y + aRect.height > Screen.height)
        {
            aRect.height = Screen.height - aRect.y;
        }

        mLastRect = aRect;
        mLastDuration = Global.SecondaryMetric - mLastTime;
        mLastTime = Global.SecondaryMetric;

        mLastFrame = currentFrame;

        mVisibleTime += mLastDuration;

        // Example: a 192x108 rect on a 1920x1080 screen held for 0.02 gives 0.01 * 0.02 = 0.0002.
        VisibleArea = mLastIntegral = !IsActive ? 0 : (aRect.width * aRect.height / (Screen.width * Screen.height)) * mLastDuration;
    }
}
