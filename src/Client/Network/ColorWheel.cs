/*
 * Drives a color wheel: Recalculate caches the ring's bounds and center, and Update, called each
 * frame, maps a held left-button cursor to an angle and a distance stored in mColorHSB, reads aQz
 * from the slider, moves the thumb onto that point and retints the thumb, slider and ring. Update
 * uses only the cached geometry, so Recalculate must be called again after the ring or thumb
 * bounds change.
 */
using Magic.Gui.Unity.Controls;
using System;
using System.Linq;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
namespace Client.Network
{
    public class ColorWheel
    {
        private Image mBarImage;
        private Vector2 mRingCenter;
        private Rect mRingRect;
        private HsvColor mColorHSB;
        private Canvas mColorPickerCanvas;
        private Image mPreviewImage;
        /// <summary>
        /// Stored negated so that adding it to a point gives the top-left corner that centers the
        /// thumb on that point.
        /// </summary>
        private Vector2 mRingHalfDims;
        private Slider mSlider;
        public ColorWheel(Image BarImage, Image RingThumb,
                    Slider lvSlider, Canvas inCanvas = null)
        {
            mBarImage = BarImage;
            mPreviewImage = RingThumb;

            mSlider = lvSlider;
            mColorPickerCanvas = inCanvas;
            SelectedColor = Color.white;

            mSlider.Value = mColorHSB.aQz;
            Recalculate();
        }

        public Color SelectedColor
        {
            get
            {
                return mColorHSB.A();
            }

            set
            {
                mColorHSB = HsvColor.A(value);
                mSlider.Value = mColorHSB.aQz;
            }
        }

        public void Recalculate()
        {
            // Half dimensions of the thumb image
            mRingHalfDims = new Vector2(-mPreviewImage.GetBounds().width * 0.5f, -mPreviewImage.GetBounds().height * 0.5f);
            mRingRect = mBarImage.GetBounds();
            mRingCenter = new Vector2(mRingRect.x + (mRingRect.width * 0.5f), mRingRect.y + (mRingRect.height * 0.5f));
        }

        public void Update()
        {
            if (Input.GetMouseButton(0))
            {
                Vector2 localPoint = Vector2.zero;
                Vector2 localPos = Control.GetCursorPosition();
                // With a canvas, presses anywhere inside it steer the wheel, and the distance
                // clamp below keeps the result inside the ring.
                Rect absMouseRect = mColorPickerCanvas == null ? mRingRect : mColorPickerCanvas.GetBounds();

                if (absMouseRect.Contains(localPos))
                {
                    // Points from the cursor to the center, so a cursor d to the right of center
                    // gives (-d, 0), which is zero degrees from the reference axis below.
                    localPoint.x = mRingCenter.x - localPos.x;
                    localPoint.y = mRingCenter.y - localPos.y;

                    float distance = Mathf.Sqrt((localPoint.x * localPoint.x) + (localPoint.y * localPoint.y));
                    distance = Mathf.Clamp(distance, 0f, mRingRect.width * 0.5f);
                    float hue = Vector3.Angle(new Vector3(-1, 0, 0), localPoint);

                    // Vector3.Angle only spans 0 to 180, so when the cursor's y exceeds the
                    // center's the angle is mirrored to cover the full circle, e.g. 90 becomes
                    // 270.
                    if (localPoint.y < 0)
                    {
                        hue = 360f - hue;
                    }
                    // hue
                    mColorHSB.aqA = hue / 360f;

                    // saturation
                    mColorHSB.aqa = distance / (mRingRect.width * 0.5f);
                }
            }

            // Value.
            mColorHSB.aQz = mSlider.Value;

            // Apply hue as angle and saturation as distance from center to the thumb position

            float cos = Mathf.Cos(mColorHSB.aqA * 360f * Mathf.Deg2Rad);
            float sin = -Mathf.Sin(mColorHSB.aqA * 360f * Mathf.Deg2Rad);
            // The radius is half the ring width scaled by aqa, so the thumb lands back where it
            // was dragged, clamped to the edge; aqA 0.75 gives cos 0 and -sin 1, which places it
            // along +y like the 270 case above.
            Vector2 pos = new Vector2(cos, sin) * mRingRect.width * mColorHSB.aqa * 0.5f;
            mPreviewImage.SetX(mRingCenter.x + mRingHalfDims.x + pos.x);
            mPreviewImage.SetY(mRingCenter.y + mRingHalfDims.y + pos.y);

            // Change colors
            mPreviewImage.tintColor = mColorHSB.A();
            mSlider.tintColor = new HsvColor(mColorHSB.aqA, mColorHSB.aqa, 1f).A();

            mSlider.tintColor.a = 1f;

            mBarImage.tintColor = Color.white * mColorHSB.aQz;
            // Multiplying a Color by a float also scales alpha, so alpha is reset here to keep the
            // ring opaque.
            mBarImage.tintColor.a = 1f;
        }
    }
}
