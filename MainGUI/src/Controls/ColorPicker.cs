/*
 * Lays out a fixed grid of 20 colour buttons and a full-width More button that opens the system
 * colour dialog. Both paths go through Select, which stores the colour and then raises
 * ColorSelected, so handlers read SelectedColor already updated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A palette of colour swatches shown in a popup; clicking a swatch (or choosing a colour in the
    /// "More..." dialog) sets SelectedColor and raises ColorSelected.
    /// </summary>
    public class ColorPicker : UserControl
    {
        private static readonly Color[] palette = new Color[] {
            Color.Black, Color.DimGray, Color.Gray, Color.White, Color.Red, Color.OrangeRed, Color.Orange, Color.Gold,
            Color.Yellow, Color.YellowGreen, Color.Lime, Color.Green, Color.Cyan, Color.DeepSkyBlue, Color.Blue, Color.Navy,
            Color.Magenta, Color.Purple, Color.HotPink, Color.Brown
        };
        private const int Columns = 4, Swatch = 20;

        public event EventHandler ColorSelected;

        public Color SelectedColor { get; set; }

        public ColorPicker()
        {
            SelectedColor = Color.Black;
            // This is ceiling division: 20 colours over 4 columns give 5 rows, and 21 colours
            // would give 6.
            int rows = (palette.Length + Columns - 1) / Columns;
            for (int i = 0; i < palette.Length; i++)
            {
                Button b = new Button();
                b.FlatStyle = FlatStyle.Flat;
                b.BackColor = palette[i];
                b.Bounds = new Rectangle((i % Columns) * Swatch, (i / Columns) * Swatch, Swatch, Swatch);
                // Copying into a loop-local variable gives each click handler its own colour
                // rather than the shared loop index.
                Color c = palette[i];
                b.Click += (s, e) => Select(c);
                Controls.Add(b);
            }
            Button more = new Button();
            more.Text = "More...";
            more.Bounds = new Rectangle(0, rows * Swatch, Columns * Swatch, Swatch + 4);
            more.Click += (s, e) =>
            {
                using (ColorDialog dialog = new ColorDialog())
                {
                    dialog.Color = SelectedColor;
                    // Cancelling the dialog keeps the old colour and raises no event.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Select(dialog.Color);
                }
            };
            Controls.Add(more);
            // The More button sits under the last row and is 4 pixels taller than a swatch, so the
            // height is 5*20 + 20 + 4 = 124.
            Size = new Size(Columns * Swatch, rows * Swatch + Swatch + 4);
        }

        private void Select(Color color)
        {
            SelectedColor = color;
            if (ColorSelected != null)
                ColorSelected(this, EventArgs.Empty);
        }
    }
}
