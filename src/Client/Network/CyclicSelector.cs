/*
 * Lets two buttons on a canvas step an index through a content array and reports each step to an
 * optional callback with its direction, the new index and the element there. Without Wrapping it
 * stops at the ends by disabling the button that would leave range; with Wrapping set it wraps
 * around instead.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client.Network
{
    public class CyclicSelector
    {
        public Label LabelValue;
        private Action<bool, int, object> OnValueChanged;
        private Button _upButton;
        private Button _downButton;
        private Canvas _selector;
        private bool mCircularSelection;
        private object[] mContent;
        private int mCurrentIndex;

        public CyclicSelector(Canvas selector, int totSelection, int initSelection, Action<bool, int, object> onValueChanged = null)
        {
            this._selector = selector;
            OnValueChanged = onValueChanged;
            mCircularSelection = false;
            mCurrentIndex = initSelection;
            // Elements stay null here, so the callback receives null as the value.
            mContent = new object[totSelection];
            Init();
        }

        public CyclicSelector(Canvas selector, object[] content, object selection, Action<bool, int, object> onValueChanged = null)
        {
            this._selector = selector;
            OnValueChanged = onValueChanged;
            mCircularSelection = false;
            this.mContent = content;
            // A selection not found in content starts at index 0.
            mCurrentIndex = IndexOf(selection);
            Init();
        }

        public bool Wrapping
        {
            set
            {
                mCircularSelection = value;
                // In wrapping mode UpdateSelection never changes button state, so both buttons are
                // enabled here; turning wrapping off again lets UpdateSelection disable them at
                // the ends.
                _downButton.SetEnabled(true);
                _upButton.SetEnabled(true);
                UpdateSelection();
            }
        }

        private void Init()
        {
            var buttons = _selector.GetAllControlsByType<Button>().ToList();
            // Button order from the canvas decides the roles, with the first stepping down and the
            // second up; a canvas with fewer than two buttons throws.
            _downButton = buttons[0];
            _upButton = buttons[1];

            // Null when the canvas holds no label.
            LabelValue = _selector.GetAllControlsByType<Label>().FirstOrDefault();

            _upButton.OnClick = this.OnUpClick;
            _downButton.OnClick = this.OnDownClick;

            UpdateSelection();
        }

        public bool Visible
        {
            set
            {
                _selector.SetEnabled(value);
            }
        }

        public bool Active
        {
            get
            {
                return _selector.IsEffectivelyEnabled();
            }
        }

        private int IndexOf(object obj)
        {
            for (int i = 0; i < mContent.Length; i++)
            {
                if (mContent[i].Equals(obj))
                {
                    return i;
                }
            }

            return 0;
        }

        private void UpdateSelection()
        {
            if (mCircularSelection)
            {
                // Step moves by one, so only one end can be crossed: with 3 elements, index 3
                // becomes 0 and -1 becomes 2.
                mCurrentIndex = mCurrentIndex < mContent.Length ? mCurrentIndex : 0;
                mCurrentIndex = mCurrentIndex >= 0 ? mCurrentIndex : mContent.Length - 1;
            }
            else
            {
                // Disabling a button at the matching end is what keeps the index inside the array
                // when wrapping is off.
                _upButton.SetEnabled(mCurrentIndex < (mContent.Length - 1));
                _downButton.SetEnabled(mCurrentIndex > 0);
            }
        }

        private void Step(Button bt)
        {
            bool up = bt == _upButton;
            int amount = !up ? -1 : 1;
            mCurrentIndex += amount;
            // Runs before the callback so that the callback receives the wrapped index.
            UpdateSelection();
            if (OnValueChanged != null)
            {
                OnValueChanged(up, mCurrentIndex, mContent[mCurrentIndex]);
            }
        }

        private void OnUpClick(Button bt)
        {
            this.Step(bt);
        }

        private void OnDownClick(Button bt)
        {
            this.Step(bt);
        }
    }
}
