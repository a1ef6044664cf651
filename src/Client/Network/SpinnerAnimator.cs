/*
 * Spins an image one full turn per 0.75 units of Global.PrimaryMetric while it is visible, and
 * image visibility doubles as the running flag. Start shows the image and resets the turn, Stop
 * hides it, and Update must be called every frame. A null image is tolerated: nothing is shown and
 * IsSpinning stays false.
 */
using UnityEngine;
using App.Globals;
using Magic.Gui.Unity.Controls;

namespace Client.Network
{
    public class SpinnerAnimator
    {
        private const float FullCircle = 360f;
        private const float TurnDuration = 0.75f;
        public Image Image;
        private float mRotation;
        private float mLastTime;

        public SpinnerAnimator(Image image)
        {
            Image = image;
            if (Image != null)
            {
                Image.isVisible = false;
            }
        }

        public bool IsSpinning
        {
            get { return Image != null && Image.isVisible; }
        }

        public void Start()
        {
            // A negative value marks that the next Update has no previous reading, so its first
            // step adds zero rotation.
            mLastTime = -1f;
            mRotation = 0f;
            if (Image != null)
            {
                Image.isVisible = true;
            }
        }

        public void Stop()
        {
            if (Image != null)
            {
                Image.isVisible = false;
            }
        }

        public void Update()
        {
            if (Image != null && Image.isVisible)
            {
                if (mLastTime < 0)
                {
                    mLastTime = Global.PrimaryMetric;
                }
                float m = Global.PrimaryMetric - mLastTime;
                mLastTime = Global.PrimaryMetric;
                float rotationPos = mRotation + (m / TurnDuration);
                mRotation = Mathf.Clamp(rotationPos, -1f, 1f);
                // mRotation is a fraction of a turn; reaching either bound restarts it at 0 and
                // drops any overshoot, e.g. 0.98 plus 0.04 clamps to 1 and becomes 0.
                if (mRotation == -1f || mRotation == 1f)
                {
                    mRotation = 0f;
                }
                Image.SetRotationAngle(mRotation * FullCircle, true);
            }
        }
    }
}
