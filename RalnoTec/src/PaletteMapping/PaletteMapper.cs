/*
 * Shows up to 256 palette entries as a 32-by-8 grid of small panels inside the Colors group box,
 * and lets the user select entries and recolor them. ChangeColorData loads entry state from an
 * ImageColors value and decides which panels are visible and clickable. mDown turns clicks into
 * selection changes, paints selected entries with the picker's color, and raises SelectionChanged
 * and then ColorsChanged through UpdateImage. The boxData array is the model and the panels array
 * its view, matched index for index, with each panel's Tag holding that index.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.WinControls;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.RalnoTec.PaletteMapping
{
	public class PaletteMapper : System.Windows.Forms.UserControl
	{
        private int numColors;
        /// <summary>
        /// Panel from the last click, used as the anchor for Shift-click ranges.
        /// </summary>
        private System.Windows.Forms.Panel startPanel;
        /// <summary>
        /// State the anchor took on the last click; a Shift-click copies it to every entry in the
        /// range.
        /// </summary>
        private bool select;
        private RecognitionFrame imageFrame;
        /// <summary>
        /// One palette entry. An initColor of -1 marks an entry with no mapped value, which
        /// Selected and the recolor loops skip and whose panel gets no mDown handler. Because this
        /// is a struct, a copy read from boxData must be stored back for its edits to stick.
        /// </summary>
        private struct PaletteBox
        {
            public int initColor;
            public System.Drawing.Color Color;
            public bool selected;
            public bool change;
        }
        /// <summary>
        /// Only its length is read here, to group entries in Auto Colorize.
        /// </summary>
        private Color[] colorTable = DravoNia.Utility.DrawUtil.ColorTable;
        public event ColorsChangedEventHandler ColorsChanged;
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler On;
        public event EventHandler Off;
		private PaletteBox[] boxData;
		private Panel[] panels;
		private Label label1;
		private GroupBox groupBox1;
		private ColorPicker colorPicker1;
		private CheckBox shadeCheckBox;
		private RadioButton onButton;
		private RadioButton offButton;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.colorPicker1 = new UtilityLibrary.WinControls.ColorPicker();
            this.shadeCheckBox = new System.Windows.Forms.CheckBox();
            this.onButton = new System.Windows.Forms.RadioButton();
            this.offButton = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 184);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 24);
            this.label1.TabIndex = 8;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(18, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(535, 160);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Colors";
            // 
            // colorPicker1
            // 
            this.colorPicker1.BackColor = System.Drawing.Color.White;
            this.colorPicker1.Color = System.Drawing.Color.White;
            this.colorPicker1.Location = new System.Drawing.Point(256, 184);
            this.colorPicker1.Name = "colorPicker1";
            this.colorPicker1.Size = new System.Drawing.Size(152, 21);
            this.colorPicker1.TabIndex = 12;
            this.colorPicker1.NewColor += new UtilityLibrary.WinControls.ColorPicker.NewColorEventHandler(this.ChangeColor);
            // 
            // shadeCheckBox
            // 
            this.shadeCheckBox.Location = new System.Drawing.Point(416, 182);
            this.shadeCheckBox.Name = "shadeCheckBox";
            this.shadeCheckBox.Size = new System.Drawing.Size(88, 24);
            this.shadeCheckBox.TabIndex = 13;
            this.shadeCheckBox.Text = "Shade";
            this.shadeCheckBox.CheckedChanged += new System.EventHandler(this.shadeCheckBox_CheckedChanged);
            // 
            // onButton
            // 
            this.onButton.Checked = true;
            this.onButton.Location = new System.Drawing.Point(472, 176);
            this.onButton.Name = "onButton";
            this.onButton.Size = new System.Drawing.Size(40, 36);
            this.onButton.TabIndex = 15;
            this.onButton.TabStop = true;
            this.onButton.Text = "On";
            // 
            // offButton
            // 
            this.offButton.Location = new System.Drawing.Point(512, 176);
            this.offButton.Name = "offButton";
            this.offButton.Size = new System.Drawing.Size(40, 36);
            this.offButton.TabIndex = 14;
            this.offButton.Text = "Off";
            this.offButton.CheckedChanged += new System.EventHandler(this.offButton_CheckedChanged);
            // 
            // button1
            // 
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(176, 184);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(64, 24);
            this.button1.TabIndex = 16;
            this.button1.Text = "Reset";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(80, 184);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(88, 24);
            this.button2.TabIndex = 17;
            this.button2.Text = "Auto Colorize";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // PaletteMapper
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.button2,
                                                                          this.button1,
                                                                          this.onButton,
                                                                          this.offButton,
                                                                          this.shadeCheckBox,
                                                                          this.colorPicker1,
                                                                          this.groupBox1,
                                                                          this.label1});
            this.Name = "PaletteMapper";
            this.Size = new System.Drawing.Size(570, 218);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        public PaletteMapper()
        {
            InitializeComponent();
            this.numColors = 0;

            // Both arrays hold exactly 256 entries; later code indexes them from 0 to 255, and
            // ChangeColorData only shows or hides these panels without adding any.
            this.boxData = new PaletteBox[256];
            this.panels = new Panel[256];
            for (int i = 0; i < 256; i++)
            {

                this.boxData[i].initColor = -1;
                this.boxData[i].Color = Color.Black;
                this.boxData[i].selected = false;
                this.boxData[i].change = false;
                Panel panel = this.panels[i] = new Panel();
                panel.Tag = i;
                panel.BackColor = this.boxData[i].Color;
                panel.BorderStyle = BorderStyle.FixedSingle;
                // Panels stay hidden until ChangeColorData marks them visible, and they take no
                // clicks until it hooks mDown.
                panel.Visible = false;
                panel.Height = 12;
                panel.Width = 12;
                // Each panel is a 12-pixel square on a 16-pixel pitch, 32 per row: entry 33 lands
                // at x 28, y 40, which is the second square of the second row.
                int col = (i % 32) * 16 + 12;
                int row = (i / 32) * 16 + 24;
                panel.Location = new Point(col, row);
                // Hovering any panel, clickable or not, shows its mapped value in label1.
                panel.MouseEnter += this.UpdateNumber;
                this.groupBox1.Controls.Add(panel);
			}
        }
        #region Event Handlers
        /// <summary>
        /// Handles a click on a mapped panel. Without modifiers it clears every other selection,
        /// with Ctrl it keeps them, and with Shift it applies the anchor's state across the range
        /// up to the clicked panel. In each case the clicked entry toggles and becomes the new
        /// anchor, and every index whose state changed goes into valIndicies, with its new state in
        /// the matching slot of clickedSelected.
        /// </summary>
        private void mDown(object sender, MouseEventArgs m)
        {
            ArrayList valIndicies = new ArrayList();
            ArrayList clickedSelected = new ArrayList();
            Panel p = sender as Panel;
            // pbd is a copy taken before the loops below, so the write-back after the toggle
            // decides the clicked entry's final state even when a Shift range has already set it.
            PaletteBox pbd = this.boxData[(int)p.Tag];
            if (p == null)
            {
                // Clears every selection and reports each cleared index as deselected.
                for (int i = 0; i < 256; i++)
                {
                    this.panels[i].BorderStyle = BorderStyle.FixedSingle;
                    if (this.boxData[i].selected)
                    {
                        valIndicies.Add(i);
                        clickedSelected.Add(false);
                    }
                    this.boxData[i].selected = false;
                }
                this.label1.Text = "null";
            }
            else
            {
                if ((Control.ModifierKeys & Keys.Shift) != 0)//if the user is DownShifting
                {
                    if (this.startPanel != null)
                    {
                        // When the anchor itself is clicked again, both indices match and neither
                        // range loop runs.
                        int startIndex = -1;
                        int endIndex = -1;
                        for (int i = 0; i < 256; i++)
                        {
                            if (this.panels[i] == this.startPanel)
                            {
                                startIndex = i;
                            }
                            if (this.panels[i] == p)
                            {
                                endIndex = i;
                            }
                        }
                        if (startIndex < endIndex)
                        {
                            // Every panel in the range takes the anchor's new state, and only those
                            // that differed from it are reported.
                            for (int i = startIndex + 1; i <= endIndex; i++)
                            {
                                if (this.boxData[i].selected != this.select)
                                {
                                    this.boxData[i].change = true;
                                    valIndicies.Add(i);
                                    clickedSelected.Add(!this.boxData[i].selected);
                                }
                                this.boxData[i].selected = this.select;
                                this.panels[i].BorderStyle = this.boxData[i].selected ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                            }
                        }
                        else if (endIndex < startIndex)
                        {
                            // Going backwards, the range runs from the clicked entry up to but not
                            // including the anchor, mirroring the forward case: with anchor 10 and
                            // a click on 4 it covers 4 to 9, and with anchor 4 and a click on 10
                            // it covers 5 to 10.
                            for (int i = endIndex; i < startIndex; i++)
                            {
                                if (this.boxData[i].selected != this.select)
                                {
                                    this.boxData[i].change = true;
                                    valIndicies.Add(i);
                                    clickedSelected.Add(!this.boxData[i].selected);
                                }
                                this.boxData[i].selected = this.select;
                                this.panels[i].BorderStyle = this.boxData[i].selected ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                            }
                        }
                    }
                }

                else if ((Control.ModifierKeys & Keys.Control) == 0)	//if not holding down on the control key
                {
                    // A plain click starts a fresh selection: every selected entry is cleared and
                    // reported as deselected before the clicked one toggles.
                    for (int i = 0; i < 256; i++)
                    {
                        this.panels[i].BorderStyle = BorderStyle.FixedSingle;
                        if (this.boxData[i].selected)
                        {
                            valIndicies.Add(i);
                            clickedSelected.Add(false);
                        }
                        this.boxData[i].selected = false;
                    }
                }
                this.startPanel = p;
                // The clicked entry's new state becomes what later Shift-clicks copy across their
                // range.
                this.select = !pbd.selected;
                pbd.selected = !pbd.selected;
                p.BorderStyle = pbd.selected ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                this.label1.Text = this.boxData[(int)p.Tag].initColor.ToString();
                valIndicies.Add((int)p.Tag);		//add the currently clicked panel's value
                clickedSelected.Add(pbd.selected);	//and add its selection state
                this.boxData[(int)p.Tag] = pbd;
                this.groupBox1.Refresh();
            }
            // Selection is reported only when both SelectionChanged and ColorsChanged have
            // handlers and at least one index changed; the two arrays stay parallel, so
            // clickedSelectedArray[k] is the new state of selectedValues[k].
            if (this.SelectionChanged != null && this.ColorsChanged != null && valIndicies.Count != 0)
            {
                int[] selectedValues;
                bool[] clickedSelectedArray;
                selectedValues = new int[valIndicies.Count];
                clickedSelectedArray = new bool[valIndicies.Count];
                for (int i = 0; i < valIndicies.Count; i++)
                {
                    selectedValues[i] = (int)valIndicies[i];
                    clickedSelectedArray[i] = (bool)clickedSelected[i];
                }
                SelectionEventArgs e = new SelectionEventArgs(selectedValues, clickedSelectedArray);
                this.SelectionChanged(this, e);
            }

            // Every selected mapped entry takes the picker's current color, not just those this
            // click changed; each copy is written back because PaletteBox is a struct.
            foreach (Panel pl in this.panels)
            {
                PaletteBox pd = this.boxData[(int)pl.Tag]; 

                if (pd.selected&&pd.initColor!=-1)
                {
                    pd.Color = this.colorPicker1.Color;
                    pl.BackColor = this.colorPicker1.Color;
                    this.boxData[(int)pl.Tag] = pd;
                }
            }

            // UpdateImage then reports the whole current selection through ColorsChanged.
            this.UpdateImage();
            this.Refresh();
        }

        private void ChangeColor(object sender, NewColorArgs e)
        {
        }
        /// <summary>
        /// Setting both buttons keeps the radio pair consistent; when this changes the state,
        /// offButton's CheckedChanged raises On or Off.
        /// </summary>
        public bool MappingOn
        {
            get
            {
                return onButton.Checked;
            }
            set
            {
                onButton.Checked = value;
                offButton.Checked = !value;
            }
        }

        /// <summary>
        /// Builds a new 256-entry array on each call, so writing to it leaves boxData unchanged.
        /// </summary>
        public Color[] OverlayColors
        {
            get
            {
                Color[] result = new Color[256];
                for (int i = 0; i < 256; i++)
                {
                    result[i] = boxData[i].Color;
                }
                return result;
            }
        }
        public int[] InitialColors
        {
            get
            {
                int[] result = new int[256];
                for (int i = 0; i < 256; i++)
                {
                    result[i] = boxData[i].initColor;
                }
                return result;
            }
        }
        /// <summary>
        /// Starts from ImageColors.Default, so MinValue and MaxValue come back as 0 and 255
        /// whatever range ChangeColorData last applied.
        /// </summary>
        public ImageColors CurrentImageColors
        {
            get
            {
                int[] initColors = new int[256];
                Color[] colors = new Color[256];
                bool[] selected = new bool[256];
                for (int i = 0; i < 256; i++)
                {
                    initColors[i] = this.boxData[i].initColor;
                    colors[i] = this.boxData[i].Color;
                    selected[i] = this.boxData[i].selected;
                }
                ImageColors result = ImageColors.Default;
                result.InitColor = initColors;
                result.Colors = colors;
                result.Selected = selected;
                return result;
            }

        }
        /// <summary>
        /// Indices come out in ascending order because panels[i] carries Tag i; selected entries
        /// whose initColor is -1 are left out.
        /// </summary>
        public int[] Selected
        {
            get
            {
                ArrayList selected = new ArrayList();
                foreach (Panel p in this.panels)
                {
                    PaletteBox pd = this.boxData[(int)p.Tag];
                    if (pd.selected&&pd.initColor!=-1)
                    {
                        selected.Add((int)p.Tag);
                    }
                }
                return (int[])selected.ToArray(typeof(int));
            }
        }
        public int NumColors
        {
            get
            {
                return numColors;
            }
        }
        private void UpdateNumber(object sender, EventArgs e)
        {
            int tagNum = (int)((Panel)sender).Tag;
            if (tagNum >= 0 && tagNum <= 255)
            {
                int init = this.boxData[tagNum].initColor;
                // An unmapped entry shows a blank rather than -1.
                this.label1.Text = init == -1 ? " " : init.ToString();

            }
        }

        /// <summary>
        /// Toggling Shade resends the current selection so that the new flag reaches ColorsChanged
        /// handlers right away.
        /// </summary>
        private void shadeCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateImage();
        }

        /// <summary>
        /// Only offButton is wired, but checking either radio button unchecks the other, so this
        /// runs on every switch; onButton's state decides whether On or Off fires, and null is
        /// passed as the event arguments.
        /// </summary>
        private void offButton_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.onButton.Checked)
            {
                if (this.On != null)
                {
                    this.On(this, null);
                }

            }
            else 
            {
                if (this.Off != null)
                {
                    this.Off(this, null);
                }
            }
        }

        /// <summary>
        /// Sends the full selection, the picker color and the Shade flag; nothing is raised while
        /// no mapped entry is selected.
        /// </summary>
        private void UpdateImage()
        {
            int[] selection = this.Selected;
            if (this.ColorsChanged != null && selection.Length != 0)
            {
                this.ColorsChanged(this, new PaletteEventArgs(this.Selected, this.colorPicker1.Color, this.shadeCheckBox.Checked));
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException("Palette mapping is not implemented for the current display architecture.");
        }

        /// <summary>
        /// Entry 0 is forced to black. Every other mapped entry gets GetRandomColor of its own
        /// index and is grouped by its index modulo the table length; if the table held 16 colors,
        /// entries 5, 21 and 37 would share group 5.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            ArrayList[] valueArray = new ArrayList[colorTable.Length];
            Color chosen = Color.Empty;

            this.panels[0].BackColor = this.boxData[(int)panels[0].Tag].Color = Color.Black;
            for (int i = 1; i < panels.Length; i++)
            {
                Panel p = panels[i];
                PaletteBox pb = boxData[(int)p.Tag];
                int colorIndex = i % colorTable.Length;
                if (pb.initColor != -1)
                {
                    if (valueArray[colorIndex] == null)
                    {
                        valueArray[colorIndex] = new ArrayList();
                    }
                    valueArray[colorIndex].Add(i);
                    chosen = GetRandomColor(i);
                    pb.Color = chosen;
                    p.BackColor = chosen;
                    this.boxData[(int)p.Tag] = pb;
                }
            }
            // Raises one ColorsChanged per non-empty group, colored with GetRandomColor of the
            // group number, and then a last one that sets entry 0 to black.
            if (this.ColorsChanged != null)
            {
                for (int i = 0; i < valueArray.Length; i++)
                {
                    if (valueArray[i] == null)
                    {
                        continue;
                    }
                    int[] vals = (int[])valueArray[i].ToArray(typeof(int));
                    if (vals.Length != 0)
                    {
                        this.ColorsChanged(this, new PaletteEventArgs(vals, GetRandomColor(i), false));
                    }
                }
                this.ColorsChanged(this, new PaletteEventArgs(new int[] { 0 }, Color.Black, false));
            }
            this.Refresh();
        }
        /// <summary>
        /// Loads the model from ic and records frame. Slots at or beyond ic.Colors.Length are reset
        /// to unmapped black; InitColor and Selected are read at every index below that length, so
        /// they must be at least as long as Colors.
        /// </summary>
        public void ChangeColorData(ImageColors ic, RecognitionFrame frame)
        {
            this.imageFrame = frame;
            for (int i = 0; i < 256; i++)
            {
                if (i >= ic.Colors.Length)
                {
                    this.boxData[i].initColor = -1;
                    this.panels[i].BackColor = this.boxData[i].Color = Color.Black;
                    this.boxData[i].selected = false;
                    this.panels[i].BorderStyle = BorderStyle.FixedSingle;
                    this.panels[i].MouseDown -= this.mDown;
                }
                else
                {
                    // mDown is added only when an entry turns mapped and removed only when it
                    // turns unmapped, so repeated loads don't stack handlers; the comparison uses
                    // the old initColor, so it must run before the assignment below.
                    if (ic.InitColor[i] != -1 && this.boxData[i].initColor == -1)
                    {
                        this.panels[i].MouseDown += this.mDown;
                    }
                    else if (ic.InitColor[i] == -1 && this.boxData[i].initColor != -1)
                    {
                        this.panels[i].MouseDown -= this.mDown;
                    }
                    this.boxData[i].initColor = ic.InitColor[i];

                    this.boxData[i].selected = ic.Selected[i];
                    // An empty color falls back to a gray ramp: entry 128 shows as RGB 128, 128,
                    // 128.
                    if (ic.Colors[i] == Color.Empty)
                    {
                        this.panels[i].BackColor = this.boxData[i].Color = Color.FromArgb(i, i, i);
                    }
                    else
                    {
                        this.panels[i].BackColor = this.boxData[i].Color = ic.Colors[i];
                    }

                    this.panels[i].BorderStyle = ic.Selected[i] ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
                    // Only entries from MinValue to MaxValue inclusive are shown; with 1 and 254,
                    // panels 0 and 255 are hidden although their data is still loaded.
                    this.panels[i].Visible = !(i < ic.MinValue || i > ic.MaxValue);

                    
                }
            }
            this.Refresh();
        }
        private Color GetRandomColor(int i)
        {
            return DravoNia.Utility.DrawUtil.GetRandomColor(i);
        }
        #endregion
	}
	/// <summary>
	/// Parallel arrays: Selection[k] is the new selected state of entry Indicies[k], and after a
	/// plain click the clicked entry comes after every cleared one.
	/// </summary>
	public class SelectionEventArgs : EventArgs
	{
		public int[] Indicies;
		public bool[] Selection;
		public SelectionEventArgs(int[] indicies, bool[] selection)
		{
			this.Indicies = indicies;
			this.Selection = selection;
		}
	}
	/// <summary>
	/// The entries in Indicies are to take NewColor; Shade carries the Shade checkbox state, and
	/// Auto Colorize always sends false.
	/// </summary>
	public class PaletteEventArgs : EventArgs
	{
		public int[] Indicies;
		public Color NewColor;
		public bool Shade;
		public PaletteEventArgs(int[] indicies, Color newColor, bool shade)
		{
			this.Indicies = indicies;
			this.NewColor = newColor;
			this.Shade = shade;
		}
	}
    /// <summary>
    /// Per-entry palette state passed into and out of PaletteMapper, with each array indexed by
    /// entry number.
    /// </summary>
    public struct ImageColors
    {
        public int[] InitColor;
        public Color[] Colors;
        public bool[] Selected;
        public int MaxValue;
        /// <summary>
        /// The minimum value for the LUT. This should be the last colour before any non-data colour (e.g. transparent
        /// or sensor defect colours).
        /// </summary>
        public int MinValue;
        /// <summary>
        /// Gives an identity mapping: each entry i maps to i, has no color and is unselected, and
        /// the full 0 to 255 range is visible. Each call builds new arrays.
        /// </summary>
        public static ImageColors Default
        {
            get
            {
                ImageColors result;
                result.InitColor = new int[256];
                result.Colors = new Color[256];
                result.Selected = new bool[256];
                result.MinValue = 0;
                result.MaxValue = 255;
                for (int i = 0; i < 256; i++)
                {
                    result.InitColor[i] = i;
                    result.Colors[i] = Color.Empty;
                    result.Selected[i] = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Pads Colors out to 256 with Color.Empty; Colors must not be null or longer than 256
        /// entries, or the copy loop throws.
        /// </summary>
        public Color[] ToPalette()
        {
            Color[] colors = new Color[256];
            for (int i = 0; i < this.Colors.Length; i++)
            {
                colors[i] = this.Colors[i];
            }
            for (int i = this.Colors.Length; i < 256; i++)
            {
                colors[i] = Color.Empty;
            }
            return colors;
        }
    }
}
