using System;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Picks a channel index and a mask index (SVRecognition's partition panel, written from its callers);
    /// ChannelOnly hides the mask choice.
    /// </summary>
    public class ChannelMaskSpecifier : UserControl
    {
        private readonly NumericUpDown channel = new NumericUpDown { Dock = DockStyle.Top };
        private readonly NumericUpDown mask = new NumericUpDown { Dock = DockStyle.Top };

        public ChannelMaskSpecifier()
        {
            Controls.Add(mask);
            Controls.Add(channel);
        }

        public int ChannelIndex { get { return (int)channel.Value; } set { channel.Value = value; } }
        public int MaskIndex { get { return (int)mask.Value; } set { mask.Value = value; } }
        public int MaxChannelIndex { get { return (int)channel.Maximum; } set { channel.Maximum = value; } }
        public int MaxMaskIndex { get { return (int)mask.Maximum; } set { mask.Maximum = value; } }
        public bool ChannelOnly { get { return !mask.Visible; } set { mask.Visible = !value; } }
    }
}
