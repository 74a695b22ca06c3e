/*
 * Builds WinForms panels for procedure controls: a plain panel records the requested type in a
 * static property, while a header panel combines an icon and two labels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SVCell.TelmeRen
{
    class ProcedureControlFactory
    {
        /// <summary>
        /// Private constructor, since every member is static.
        /// </summary>
        private ProcedureControlFactory() { }

        public static ProcedureControlType ActiveControlType { get; set; }

        public static Panel GetPanel(ProcedureControlType type)
        {
            Panel control = new Panel();
            control.Margin = Padding.Empty;

            // Only GetPanel updates this shared static value; GetHeaderPanel leaves it alone, so
            // the last GetPanel call wins.
            ActiveControlType = type;

            return control;
        }
        
        public static Panel GetHeaderPanel(ProcedureControlType type, string message, Image headerImage)
        {
            Panel control = new Panel() { Name = "HeaderPanel" };

            // Header portion
            PictureBox headerBox = GetHeaderIcon();
            control.Controls.Add(headerBox);
            headerBox.Image = headerImage;
            headerBox.Invalidate();
            // The icon docks right, the bold type title docks left, and the message label fills
            // the remaining width.
            headerBox.Dock = DockStyle.Right;
            control.Controls.Add(new Label() { Text = string.Format("{0} Procedure Control", type.ToString()), 
                                Font= new Font("Microsoft Sans Serif", 9, FontStyle.Bold),
                                Dock = DockStyle.Left });
            control.Controls.Add(new Label() {  Text = message, 
                                Dock = DockStyle.Fill });

            control.Margin = Padding.Empty;
            return control;
        }

        /// <summary>
        /// Gives a 61-pixel square box that centers its image unscaled; any docking by the caller
        /// overrides the set location.
        /// </summary>
        public static PictureBox GetHeaderIcon()
        {
            return new PictureBox()
            {
                Margin = Padding.Empty,
                Location = new System.Drawing.Point(325, 4),
                Name = "iconBox",
                Size = new System.Drawing.Size(61, 61),
                SizeMode = PictureBoxSizeMode.CenterImage,
            };
        }

        public static void SetupControlHeader(ref Panel control)
        {

        }

    }
}
