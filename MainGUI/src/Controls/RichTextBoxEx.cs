/*
 * Provides a borderless, read-only rich text box for display only. It cannot take focus or a tab
 * stop, ignores right-button messages, keeps the default cursor, and asks for a transparent window
 * style while painting no background of its own.
 */
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    internal class RichTextBoxEx : RichTextBox
    {
        public RichTextBoxEx()
        {
            ReadOnly = true;
            BorderStyle = BorderStyle.None;
            TabStop = false;

            SetStyle(ControlStyles.Selectable, false);

            SetStyle(ControlStyles.UserMouse, true);

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            
            MouseEnter += (sender, e) => Cursor = Cursors.Default;
        }

        protected override void WndProc(ref Message m)
        {
            // Dropping these messages before base.WndProc means the control never sees
            // right-button clicks.
            if (m.Msg == DravoNia.Utility.GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_DOWN) return;
            if (m.Msg == DravoNia.Utility.GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_UP) return;
            base.WndProc(ref m);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x0020/*WS_EX_TRANSPARENT*/;
                return cp;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }
    }
}
