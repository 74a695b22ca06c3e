/*
 * Extends the numeric up-down control so Value assignments clamp into Minimum..Maximum instead of
 * being rejected, the mouse wheel never changes the number, and entering the control can select
 * all of its text.
 */
using System;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    public class NumericUpDownEx : NumericUpDown
    {
        public bool SelectTextOnEnter = true;

        new public decimal Value
        {
            get { return base.Value; }
            set
            {
                value = Math.Max(value, Minimum);
                value = Math.Min(value, Maximum);
                base.Value = value;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }

        protected override void OnEnter(EventArgs e)
        {
            if (SelectTextOnEnter)
                Select(0, this.Text.Length);
            base.OnEnter(e);
        }
    }
}
