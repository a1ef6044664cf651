/*
 * Switches Unity's global time settings into a fast physics mode and back. Prepare saves the
 * current time scale, applies the stored fixed and maximum delta times, sets the scale to 99 and
 * records when it did so. StartPhysx marks physics as running and returns the time elapsed since
 * that Prepare. RestoreTimeScale and StopPhysx put the saved scale back. The NeedsTimeScaleRestore
 * flag gates StartPhysx: the constructor sets it and calls StartPhysx at once, and
 * RestoreTimeScale sets it again.
 */
using App.Globals;

namespace AmbientAudio
{
    internal class PhysxController
    {
        /// <summary>
        /// This scale doubles as a marker. Prepare, StopPhysx and RestoreTimeScale compare
        /// Time.timeScale against it to tell whether fast mode is active.
        /// </summary>
        private const float PhysicsTimeScale = 99;

        private float fixedDeltaTime;
        private float maximumDeltaTime;

        private float prepareStartTime;
        private float previousTimeScale = 1;

        public bool NeedsTimeScaleRestore = false;
        public bool IsPhysicsRunning = false;

        public PhysxController(float fixedDelta, float maximumDelta)
        {
            fixedDeltaTime = fixedDelta;
            maximumDeltaTime = maximumDelta;

            NeedsTimeScaleRestore = true;

            StartPhysx();
        }

        public float StartPhysx()
        {
            // Returns 0 with no side effects unless the flag was set by the constructor or by
            // RestoreTimeScale. The flag is cleared below, so a second call returns 0 until the
            // next restore.
            if (!NeedsTimeScaleRestore)
            {
                return 0;
            }

            NeedsTimeScaleRestore = false;
            IsPhysicsRunning = true;
            Global.LogCategoryMessage(LogCat.PHYSICS, "PhysxDoInit", null);

            // prepareStartTime stays 0 until Prepare runs, so the call made from the constructor
            // returns the full Global.ElapsedTime.
            return Global.ElapsedTime - prepareStartTime;
        }

        public void Prepare()
        {
            Global.LogCategoryMessage(LogCat.PHYSICS, "PhysxPrepare", null);

            // Stops a repeated call while already in fast mode from overwriting previousTimeScale
            // with 99.
            if (UnityEngine.Time.timeScale == PhysicsTimeScale)
            {
                return;
            }

            UnityEngine.Time.fixedDeltaTime = fixedDeltaTime;
            UnityEngine.Time.maximumDeltaTime = maximumDeltaTime;
            previousTimeScale = UnityEngine.Time.timeScale;
            UnityEngine.Time.timeScale = PhysicsTimeScale;

            prepareStartTime = Global.ElapsedTime;
        }

        public void StopPhysx()
        {
            Global.LogCategoryMessage(LogCat.PHYSICS, "PhysxStop", null);

            IsPhysicsRunning = false;
            UnityEngine.Time.fixedDeltaTime = 10;
            UnityEngine.Time.maximumDeltaTime = 10;

            if (UnityEngine.Time.timeScale == PhysicsTimeScale)
            {
                UnityEngine.Time.timeScale = previousTimeScale;
            }
        }

        public void RestoreTimeScale()
        {
            if (UnityEngine.Time.timeScale == PhysicsTimeScale)
            {
                UnityEngine.Time.timeScale = previousTimeScale;
                // The flag is set only when fast mode was actually active, which lets the next
                // StartPhysx run again.
                NeedsTimeScaleRestore = true;

                Global.LogCategoryMessage(LogCat.PHYSICS, "PhysxUpdateUnityPhysic", null);
            }
        }
    }
}
