// Stands in for UtilityLibrary.WinControls.ColorPicker: a button showing the chosen colour; a click opens the
// WinForms colour dialog and a new choice raises NewColor.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls
{
    public class NewColorArgs : EventArgs
    {
        public NewColorArgs(Color newColor)
        {
            NewColor = newColor;
        }

        public Color NewColor { get; private set; }
    }

    public class ColorPicker : Button
    {
        public delegate void NewColorEventHandler(object sender, NewColorArgs e);

        public event NewColorEventHandler NewColor;

        private Color color = Color.White;

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                BackColor = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (ColorDialog dialog = new ColorDialog { Color = color })
            {
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK && dialog.Color != color)
                {
                    Color = dialog.Color;
                    if (NewColor != null)
                        NewColor(this, new NewColorArgs(color));
                }
            }
        }
    }
}
