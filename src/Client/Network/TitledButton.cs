/*
 * Binds the first button and the first two labels found in a canvas, and forwards clicks to an
 * optional action.
 */
using System;
using System.Linq;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client.Network
{
    public class TitledButton
    {
        public Label LabelTitle;
        public Label LabelValue;
        private Action mOnClick;
        private Button _button;

        public TitledButton(Canvas container, Action onClick = null)
        {
            mOnClick = onClick;
            _button = container.GetAllControlsByType<Button>().FirstOrDefault();
            var labels = container.GetAllControlsByType<Label>().ToList();
            // Canvas order decides which label is the title; a canvas with fewer than two labels
            // throws.
            LabelTitle = labels[0];
            LabelValue = labels[1];
            _button.OnClick = this.OnButtonClick;
        }

        private void OnButtonClick(Button b)
        {
            // Without an action, clicks do nothing.
            if (mOnClick != null)
            {
                mOnClick();
            }
        }
    }
}
