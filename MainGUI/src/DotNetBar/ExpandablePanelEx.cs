using DevComponents.DotNetBar;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.DotNetBar {

    /// <summary>
    /// A DevComponents ExpandablePanel that hosts a child control
    /// </summary>
    public class ExpandablePanelEx : ExpandablePanel {

        /// <summary>
        /// The control this panel is hosting.
        /// </summary>
        protected Control hostedControl;

        /// <summary>
        /// Gets or sets the control hosted by this panel.
        /// </summary>
        /// <value>The control this panel is hosting.</value>
        public Control HostedControl {
            // Setting a new control or null removes the previous one from Controls.
            get { return hostedControl; }
            set {
                // A non-null control is docked to fill before being added, so it takes the whole
                // content area under the title bar.
                if (hostedControl != value && Controls.Contains(hostedControl)) {
                    Controls.Remove(hostedControl);
                }
                if (value != null) {
                    value.Dock = DockStyle.Fill;
                    Controls.Add(value);
                }
                hostedControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.String"/> associated with this control.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.String"/> associated with this control.
        /// </returns>
        public override string Text {
            // Text is redirected to the title bar, so designer or code that sets Text changes the
            // visible title rather than the base control text.
            get { return TitleText; }
            set { TitleText = value;  }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandablePanelEx"/> class.
        /// </summary>
        public ExpandablePanelEx() {
            // The parameterless constructor applies the style but leaves the panel in its default
            // expanded state.
            setStyle1();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandablePanelEx"/> class.
        /// </summary>
        /// <param name="hostedControl">The hosted control.</param>
        public ExpandablePanelEx(Control hostedControl) {
            // Style is applied first so the fixed height of 100 is in place before the panel
            // collapses and the control is added.
            setStyle1();
            // Panels built around a control start collapsed; the user expands them with the plus
            // button.
            Expanded = false;
            HostedControl = hostedControl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandablePanelEx"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        public ExpandablePanelEx(string title) {
            // This constructor sets only the title and applies no style, so such panels keep the
            // library defaults.
            TitleText = title;
        }
        /// <summary>
        /// Initializes the style.
        /// </summary>
        protected void setStyle1() {
            // Fixed visual style shared by the styled constructors; TabIndex is always 1 and
            // Height 100 for every panel that calls it.
            this.AntiAlias = true;
            this.ButtonImageCollapse = global::ValbeVio.MainGUI.DotNetBar.Resource.minus_sign;
            this.ButtonImageExpand = global::ValbeVio.MainGUI.DotNetBar.Resource.plus_sign;
            this.CanvasColor = System.Drawing.SystemColors.Control;
            this.Height = 100;
            this.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.Style.BackColor1.Color = System.Drawing.Color.White;
            this.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Tile;
            this.Style.Border = DevComponents.DotNetBar.eBorderType.Etched;
            this.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemBorder;
            this.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.Style.GradientAngle = 90;
            this.Style.WordWrap = true;
            this.TabIndex = 1;
            this.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.Etched;
            this.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.TitleStyle.BorderSide = DevComponents.DotNetBar.eBorderSide.Bottom;
            this.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.TitleStyle.GradientAngle = 90;
        }
    }
}
