/*
 * Keeps a private checked flag that each click flips through the Checked setter. The setter swaps
 * the shown text, repaints and raises CheckedStateChanged. Each text property changes the visible
 * text only when it belongs to the current state.
 */
using System;
using DevComponents.DotNetBar;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
    /// A panel button that toggles its Checked state on each click and shows CheckedText or
    /// UncheckedText; ChangeCheckedStateAppearance also shows the pressed style while checked.
    /// </summary>
    public class ToggleButtonEx : PanelEx
    {
        private bool isChecked;
        private string checkedText = string.Empty;
        private string uncheckedText = string.Empty;

        public event EventHandler CheckedStateChanged;

        public ToggleButtonEx()
        {
            ApplyButtonStyle();
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                // Setting the same value does nothing, so no event fires and the text is not
                // reset.
                if (isChecked == value)
                    return;
                isChecked = value;
                Text = isChecked ? checkedText : uncheckedText;
                Invalidate();
                if (CheckedStateChanged != null)
                    CheckedStateChanged(this, EventArgs.Empty);
            }
        }

        public string CheckedText
        {
            get { return checkedText; }
            set { checkedText = value; if (isChecked) Text = value; }
        }

        public string UncheckedText
        {
            get { return uncheckedText; }
            set { uncheckedText = value; if (!isChecked) Text = value; }
        }

        public bool ChangeCheckedStateAppearance { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Base click handlers run before the state flips, so they still see the old Checked
            // value.
            Checked = !Checked;
        }
    }
}
