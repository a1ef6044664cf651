/*
 * Wraps a canvas holding a button, a title label and one or two images as an open/closed toggle.
 * Each click flips mOpen, shows m_plus while open and the optional _thumb while closed, then calls
 * an optional action. Visible, Interactive and SetOpacity change how the whole container is shown
 * without touching the open state.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client.Network
{
    public class ToggleController
    {
        private Action mOnClick;
        private Button _button;
        private Canvas mContainer;
        private Image _thumb;

        private Image m_plus;
        private Label _title;
        private bool mOpen;

        public ToggleController(Canvas container, Action onClick = null)
        {
            this.mOnClick = onClick;
            mContainer = container;
            _button = container.GetAllControlsByType<Button>().FirstOrDefault();
            _title = container.GetAllControlsByType<Label>().FirstOrDefault();
            var images = container.GetAllControlsByType<Image>().ToList();
            m_plus = images[0];
            // The second image is optional, so every use of _thumb checks for null.
            if (images.Count > 1)
            {
                _thumb = images[1];
            }
            // Image visibility is not set here, so it stays as loaded until the first
            // SetHighlighted call or click.
            mOpen = false;
            _button.OnClick = this.OnButtonClick;
        }


        public bool Visible
        {
            get
            {
                return mContainer.IsEffectivelyEnabled();
            }

            set
            {
                if (_thumb != null)
                {
                    // A disabled toggle keeps its images at half alpha.
                    _thumb.tintColor.a = !value ? 0.5f : 1f;
                }
                m_plus.tintColor.a = !value ? 0.5f : 1f;
                mContainer.SetEnabled(value);
            }
        }

        public bool Highlighted
        {
            get
            {
                return mOpen;
            }
        }

        public bool Interactive
        {
            get
            {
                return mContainer.isVisible;
            }

            set
            {
                mContainer.isVisible = value;
            }
        }

        public void SetOpacity(float alpha)
        {
            this.ApplyAlpha(mContainer, alpha);
        }

        public void SetHighlighted(bool value)
        {
            mOpen = value;
            m_plus.isVisible = mOpen;
            if (_thumb != null)
            {
                _thumb.isVisible = !mOpen;
            }
        }

        public void SetTitle(string title)
        {
            _title.SetText(title);
        }

        private void ApplyAlpha(Control c, float alpha)
        {
            // When alpha rises, the image hidden by the current state stays hidden, e.g. fading in
            // while closed leaves m_plus invisible; otherwise a control is visible whenever alpha
            // is above zero. The same alpha is passed to every descendant.
            bool isAlphaIncreased = alpha > c.tintColor.a;
            bool drop = isAlphaIncreased
                                && ((c == _thumb && Highlighted) || (c == m_plus && !Highlighted));
            c.tintColor.a = alpha;
            c.isVisible = alpha > 0 && !drop;

            foreach (var child in c.GetChildren())
            {
                this.ApplyAlpha(child, alpha);
            }
        }

        private void Toggle()
        {
            // The state changes before the action runs, so the action already sees the new
            // Highlighted value.
            SetHighlighted(!mOpen);
            if (this.mOnClick != null)
            {
                this.mOnClick();
            }
        }

        private void OnButtonClick(Button b)
        {
            Toggle();
        }
    }
}
