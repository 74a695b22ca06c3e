/*
 * Builds a movie-export form from a field and a starting frame rate, and exposes the chosen rate
 * and axis through Fps and Loop after it closes. Which axes are offered depends on the field's
 * time and depth extents.
 */
using System;
using System.Windows.Forms;

using DravoNia.Imaging;

namespace ValbeVio.SVRecipeExecutor.Controls
{
    /// <summary>
    /// Asks how an image is saved as a movie (written from SVRecipeExecutor, its caller): the frame rate
    /// and the axis the movie runs along (time, or z for an image with one time point).
    /// </summary>
    public class AviSaveDialog : Form
    {
        private readonly NumericUpDown fps = new NumericUpDown() { Minimum = 1, Maximum = 100, Dock = DockStyle.Top };
        private readonly ComboBox loop = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };

        public AviSaveDialog(Field field, int framesPerSecond)
        {
            Text = "Save Movie";
            StartPosition = FormStartPosition.CenterParent;
            // The requested rate is clamped to the spin box range of 1 to 100, so 0 becomes 1 and
            // 150 becomes 100. Assigning an out-of-range Value to a NumericUpDown would throw.
            fps.Value = Math.Max(fps.Minimum, Math.Min(fps.Maximum, framesPerSecond));
            if (field.BaseSpan > 1)
                loop.Items.Add(FrameDims.T);
            // Z is offered for a z-stack, and also as the only choice when there is a single time
            // point. The list therefore always has an item, and selecting index 0 is valid. A
            // field with one plane and one frame gets Z alone.
            if (field.BaseDepth > 1 || loop.Items.Count == 0)
                loop.Items.Add(FrameDims.Z);
            loop.SelectedIndex = 0;

            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            // Top-docked controls stack with the last one added at the top. They are added
            // bottom-up so that the rate label shows first and the axis list last.
            Controls.Add(loop);
            Controls.Add(new Label() { Text = "Movie over", Dock = DockStyle.Top });
            Controls.Add(fps);
            Controls.Add(new Label() { Text = "Frames per second", Dock = DockStyle.Top });
            Controls.Add(buttons);
            Height = 200;
        }

        public int Fps
        {
            get { return (int)fps.Value; }
        }

        public FrameDims Loop
        {
            get { return (FrameDims)loop.SelectedItem; }
        }
    }
}
