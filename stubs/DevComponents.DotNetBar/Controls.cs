// Stand-in for DevComponents.DotNetBar: panels, buttons and other controls, each on the WinForms control that does the
// same work. Styles are kept as set; a panel paints its first background colour, its border and its text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A colour given directly or by the part of the colour scheme it follows.</summary>
    public class ItemStyleColor
    {
        public Color Color { get; set; }
        public eColorSchemePart ColorSchemePart { get; set; }

        /// <summary>The colour to paint with: the direct colour, else the system colour of the scheme part.</summary>
        internal Color Resolve(Color fallback)
        {
            // Unlike DotNetBar, which takes a scheme part's colour from the control's ColorScheme,
            // this stub maps the part by its name to a fixed system colour, so colours set on a
            // ColorScheme never show.
            if (!Color.IsEmpty) return Color;
            string part = ColorSchemePart.ToString();
            if (ColorSchemePart == eColorSchemePart.None) return fallback;
            if (part.EndsWith("Text")) return SystemColors.ControlText;
            if (part.EndsWith("Border")) return SystemColors.ControlDark;
            if (part.StartsWith("ItemHot")) return SystemColors.ControlLight;
            if (part.StartsWith("ItemPressed") || part.StartsWith("ButtonPressed")) return SystemColors.ControlDark;
            if (part.StartsWith("TabItemSelected")) return SystemColors.ControlLightLight;
            return SystemColors.Control;
        }
    }

    /// <summary>Look of a panel or title: colours, border and text placement.</summary>
    public class ItemStyle
    {
        public ItemStyleColor BackColor1 { get; } = new ItemStyleColor();
        public ItemStyleColor BackColor2 { get; } = new ItemStyleColor();
        public ItemStyleColor ForeColor { get; } = new ItemStyleColor();
        public ItemStyleColor BorderColor { get; } = new ItemStyleColor();
        public int GradientAngle { get; set; }
        public eBorderType Border { get; set; }
        public eBorderSide BorderSide { get; set; } = eBorderSide.All;
        public StringAlignment Alignment { get; set; }
        public StringAlignment LineAlignment { get; set; } = StringAlignment.Center;
        public Font Font { get; set; }
        public bool WordWrap { get; set; }
        public eBackgroundImagePosition BackgroundImagePosition { get; set; }
        /// <summary>
        /// CornerType is kept, but no corner is rounded or cut here; DotNetBar shapes the panel's
        /// corners by it.
        /// </summary>
        public eCornerType CornerType { get; set; }
    }

    /// <summary>Colours of bars, menus and buttons.</summary>
    public class ColorScheme
    {
        /// <summary>
        /// Every colour in this scheme is only stored, and no control in this stub reads it, while
        /// in DotNetBar these colours paint bars, menus and buttons.
        /// </summary>
        public int DockSiteBackColorGradientAngle { get; set; }
        public Color ItemText { get; set; }
        public Color ItemBackground { get; set; }
        public Color ItemCheckedBackground { get; set; }
        public Color ItemCheckedBorder { get; set; }
        public Color ItemCheckedText { get; set; }
        public Color ItemExpandedBackground { get; set; }
        public Color ItemExpandedBackground2 { get; set; }
        public Color ItemExpandedShadow { get; set; }
        public Color ItemExpandedText { get; set; }
        public Color ItemHotBackground { get; set; }
        public Color ItemHotBackground2 { get; set; }
        public Color ItemHotBorder { get; set; }
        public Color ItemHotText { get; set; }
        public Color ItemPressedBackground { get; set; }
        public Color ItemPressedBackground2 { get; set; }
        public Color ItemPressedBorder { get; set; }
        public Color ItemPressedText { get; set; }
        public Color MenuBackground { get; set; }
        public Color MenuBackground2 { get; set; }
        public Color MenuBorder { get; set; }
        public Color MenuSide { get; set; }
    }

    /// <summary>A panel that paints its Style: background, border and its Text.</summary>
    public class PanelEx : Panel
    {
        private bool hot, pressed;

        public PanelEx()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public ItemStyle Style { get; } = new ItemStyle();
        public ItemStyle StyleMouseOver { get; } = new ItemStyle();
        public ItemStyle StyleMouseDown { get; } = new ItemStyle();
        public Color CanvasColor { get; set; }
        public eDotNetBarStyle ColorSchemeStyle { get; set; }
        public bool ThemeAware { get; set; }
        /// <summary>
        /// ThemeAware and AntiAlias are kept but change nothing in this stub's painting.
        /// </summary>
        public bool AntiAlias { get; set; }

        /// <summary>Makes the panel look pressed and hot as a button does.</summary>
        public void ApplyButtonStyle()
        {
            StyleMouseOver.BackColor1.Color = SystemColors.ControlLight;
            StyleMouseDown.BackColor1.Color = SystemColors.ControlDark;
            Style.Border = eBorderType.SingleLine;
        }

        /// <summary>Makes the panel a plain label: no border, the parent's background.</summary>
        public void ApplyLabelStyle()
        {
            Style.Border = eBorderType.None;
            Style.BackColor1.Color = Color.Empty;
            Style.BackColor1.ColorSchemePart = eColorSchemePart.None;
        }

        protected override void OnMouseEnter(EventArgs e) { hot = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hot = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { pressed = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Only BackColor1 is filled here; BackColor2 and GradientAngle, which DotNetBar blends
            // into a gradient, are ignored.
            Color back = Style.BackColor1.Resolve(BackColor);
            if (pressed) back = StyleMouseDown.BackColor1.Resolve(back);
            else if (hot) back = StyleMouseOver.BackColor1.Resolve(back);
            using (SolidBrush b = new SolidBrush(back)) e.Graphics.FillRectangle(b, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = ClientRectangle;
            if (Style.Border != eBorderType.None && r.Width > 0 && r.Height > 0)
            {
                using (Pen pen = new Pen(Style.BorderColor.Resolve(SystemColors.ControlDark)))
                {
                    if ((Style.BorderSide & eBorderSide.Left) != 0) e.Graphics.DrawLine(pen, 0, 0, 0, r.Height - 1);
                    if ((Style.BorderSide & eBorderSide.Right) != 0) e.Graphics.DrawLine(pen, r.Width - 1, 0, r.Width - 1, r.Height - 1);
                    if ((Style.BorderSide & eBorderSide.Top) != 0) e.Graphics.DrawLine(pen, 0, 0, r.Width - 1, 0);
                    if ((Style.BorderSide & eBorderSide.Bottom) != 0) e.Graphics.DrawLine(pen, 0, r.Height - 1, r.Width - 1, r.Height - 1);
                }
            }
            if (string.IsNullOrEmpty(Text)) return;
            using (StringFormat f = new StringFormat())
            using (SolidBrush b = new SolidBrush(Style.ForeColor.Resolve(ForeColor)))
            {
                f.Alignment = Style.Alignment;
                f.LineAlignment = Style.LineAlignment;
                if (!Style.WordWrap) f.FormatFlags |= StringFormatFlags.NoWrap;
                e.Graphics.DrawString(Text, Style.Font ?? Font, b, r, f);
            }
        }
    }

    /// <summary>The content panel of a dockable window.</summary>
    public class PanelDockContainer : PanelEx { }

    /// <summary>A panel of the navigation pane, shown for one of the pane's items.</summary>
    public class NavigationPanePanel : PanelEx
    {
        public BaseItem ParentItem { get; set; }
    }

    /// <summary>The control a Container popup shows; ParentItem is the item that opened it.</summary>
    public class PopupContainerControl : UserControl
    {
        public PopupItem ParentItem { get; internal set; }
    }

    public class ExpandedChangeEventArgs : EventArgs
    {
        public ExpandedChangeEventArgs(eEventSource eventSource, bool newExpandedValue)
        {
            EventSource = eventSource;
            NewExpandedValue = newExpandedValue;
        }

        public eEventSource EventSource { get; private set; }
        public bool NewExpandedValue { get; private set; }
        /// <summary>Set true in ExpandedChanging to keep the old state.</summary>
        public bool Cancel { get; set; }
    }

    public delegate void ExpandChangeEventHandler(object sender, ExpandedChangeEventArgs e);

    /// <summary>A panel with a title bar; collapsing it leaves only the title bar.</summary>
    public class ExpandablePanel : PanelEx
    {
        private readonly PanelEx title = new PanelEx();
        private bool expanded = true;
        private int expandedHeight;

        public ExpandablePanel()
        {
            title.Dock = DockStyle.Top;
            title.Height = 26;
            title.Click += delegate { if (ExpandButtonVisible) SetExpanded(!expanded, eEventSource.Mouse); };
            Controls.Add(title);
        }

        public event ExpandChangeEventHandler ExpandedChanging;
        public event ExpandChangeEventHandler ExpandedChanged;

        public ItemStyle TitleStyle { get { return title.Style; } }
        public string TitleText { get { return title.Text; } set { title.Text = value; } }
        public bool ExpandButtonVisible { get; set; } = true;
        /// <summary>
        /// The two button images are stored but never drawn: this title bar shows no expand button,
        /// whereas DotNetBar draws one with these images.
        /// </summary>
        public Image ButtonImageCollapse { get; set; }
        public Image ButtonImageExpand { get; set; }

        public bool Expanded
        {
            get { return expanded; }
            set { SetExpanded(value, eEventSource.Code); }
        }

        /// <summary>Keeps the title docked first, so content docked to fill stays below it.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control != title) title.SendToBack();
        }

        private void SetExpanded(bool value, eEventSource source)
        {
            if (expanded == value) return;
            ExpandedChangeEventArgs e = new ExpandedChangeEventArgs(source, value);
            if (ExpandedChanging != null) ExpandedChanging(this, e);
            if (e.Cancel) return;
            expanded = value;
            if (!value) { expandedHeight = Height; Height = title.Height; }
            else if (expandedHeight > 0) Height = expandedHeight;
            foreach (Control c in Controls) if (c != title) c.Visible = value;
            if (ExpandedChanged != null) ExpandedChanged(this, e);
        }
    }

    /// <summary>A splitter that can collapse (hide) the control beside it.</summary>
    public class ExpandableSplitter : Splitter
    {
        private bool expanded = true;

        public event ExpandChangeEventHandler ExpandedChanged;

        public bool Expandable { get; set; } = true;
        public Control ExpandableControl { get; set; }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value) return;
                expanded = value;
                if (ExpandableControl != null) ExpandableControl.Visible = value;
                if (ExpandedChanged != null) ExpandedChanged(this, new ExpandedChangeEventArgs(eEventSource.Code, value));
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (Expandable) Expanded = !Expanded;
        }

        /// <summary>
        /// From here on the colours are only stored; the splitter paints as a plain WinForms
        /// Splitter, while DotNetBar draws its background, grip and expand mark with them.
        /// </summary>
        public Color BackColor2 { get; set; }
        public eColorSchemePart BackColorSchemePart { get; set; }
        public eColorSchemePart BackColor2SchemePart { get; set; }
        public Color ExpandFillColor { get; set; }
        public eColorSchemePart ExpandFillColorSchemePart { get; set; }
        public Color ExpandLineColor { get; set; }
        public eColorSchemePart ExpandLineColorSchemePart { get; set; }
        public Color GripDarkColor { get; set; }
        public eColorSchemePart GripDarkColorSchemePart { get; set; }
        public Color GripLightColor { get; set; }
        public eColorSchemePart GripLightColorSchemePart { get; set; }
        public Color HotBackColor { get; set; }
        public eColorSchemePart HotBackColorSchemePart { get; set; }
        public Color HotBackColor2 { get; set; }
        public eColorSchemePart HotBackColor2SchemePart { get; set; }
        public Color HotExpandFillColor { get; set; }
        public eColorSchemePart HotExpandFillColorSchemePart { get; set; }
        public Color HotExpandLineColor { get; set; }
        public eColorSchemePart HotExpandLineColorSchemePart { get; set; }
        public Color HotGripDarkColor { get; set; }
        public eColorSchemePart HotGripDarkColorSchemePart { get; set; }
        public Color HotGripLightColor { get; set; }
        public eColorSchemePart HotGripLightColorSchemePart { get; set; }
    }

    /// <summary>Shows a collection of items in a vertical tool strip (navigation bar, side bar).</summary>
    public class ItemStripPanel : Panel, IItemHost
    {
        private readonly ItemContainerRoot root = new ItemContainerRoot();
        private readonly ToolStrip strip = new ToolStrip();
        internal readonly DotNetBarManager Events = new DotNetBarManager();

        public ItemStripPanel()
        {
            root.ContainerControl = this;
            strip.Dock = DockStyle.Fill;
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            Controls.Add(strip);
        }

        internal SubItemsCollection RootItems { get { return root.SubItems; } }
        BaseItem IItemHost.Root { get { return root; } }
        DotNetBarManager IItemHost.Manager { get { return Events; } }
        void IItemHost.ItemsChanged() { RefreshItems(); }

        internal virtual void RefreshItems() { ShowItems(root.SubItems); }

        internal void ShowItems(SubItemsCollection items)
        {
            strip.SuspendLayout();
            strip.Items.Clear();
            foreach (BaseItem item in items)
            {
                if (item.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                strip.Items.Add(item.CreateView(true));
            }
            strip.ResumeLayout();
        }
    }

    /// <summary>A vertical bar of navigation buttons.</summary>
    public class NavigationBar : ItemStripPanel, System.ComponentModel.ISupportInitialize
    {
        public SubItemsCollection Items { get { return RootItems; } }
        /// <summary>
        /// BackgroundStyle and the item paddings are kept but not applied in this stub; the buttons
        /// stack in a plain ToolStrip.
        /// </summary>
        public ItemStyle BackgroundStyle { get; } = new ItemStyle();
        public int ItemPaddingTop { get; set; }
        public int ItemPaddingBottom { get; set; }

        void System.ComponentModel.ISupportInitialize.BeginInit() { }
        void System.ComponentModel.ISupportInitialize.EndInit() { }
    }

    /// <summary>One panel of a side bar; its sub items are the panel's buttons.</summary>
    public class SideBarPanelItem : BaseItem
    {
        public ItemStyle BackgroundStyle { get; } = new ItemStyle();

        internal override void OnSubItemsChanged()
        {
            SideBar bar = ContainerControl as SideBar;
            if (bar != null) bar.RefreshItems(); else base.OnSubItemsChanged();
        }
    }

    /// <summary>A side bar that shows the buttons of its expanded panel; a click raises ItemClick.</summary>
    public class SideBar : ItemStripPanel
    {
        private SideBarPanelItem expandedPanel;

        public SideBar() { Events.ItemClick += delegate (object s, EventArgs e) { if (ItemClick != null) ItemClick(s, e); }; }

        public event EventHandler ItemClick;

        public SubItemsCollection Panels { get { return RootItems; } }
        public ColorScheme ColorScheme { get; } = new ColorScheme();
        public bool AllowUserCustomize { get; set; }

        public SideBarPanelItem ExpandedPanel
        {
            get { return expandedPanel; }
            set { expandedPanel = value; RefreshItems(); }
        }

        /// <summary>Shows the buttons of the expanded panel (or of the first panel).</summary>
        internal override void RefreshItems()
        {
            BaseItem shown = expandedPanel ?? (Panels.Count > 0 ? Panels[0] : null);
            if (shown != null) ShowItems(shown.SubItems);
        }
    }

    /// <summary>A button; with sub items (or a container popup) a click opens them under the button.</summary>
    public class ButtonX : Button, IItemHost
    {
        private readonly ButtonItem root = new ButtonItem();
        private readonly DotNetBarManager events = new DotNetBarManager();
        private readonly ToolTip toolTip = new ToolTip();
        private string tooltip;

        public ButtonX()
        {
            root.ContainerControl = this;
            events.PopupShowing += delegate (object s, EventArgs e) { if (PopupShowing != null) PopupShowing(this, e); };
            events.PopupContainerLoad += delegate (object s, EventArgs e) { if (PopupContainerLoad != null) PopupContainerLoad(s, e); };
            events.PopupContainerUnload += delegate (object s, EventArgs e) { if (PopupContainerUnload != null) PopupContainerUnload(s, e); };
        }

        public event EventHandler PopupShowing;
        public event EventHandler PopupContainerLoad;
        public event EventHandler PopupContainerUnload;

        public SubItemsCollection SubItems { get { return root.SubItems; } }
        public ColorScheme ColorScheme { get; } = new ColorScheme();
        public eButtonColor ColorTable { get; set; }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; toolTip.SetToolTip(this, value); }
        }

        BaseItem IItemHost.Root { get { return root; } }
        DotNetBarManager IItemHost.Manager { get { return events; } }
        void IItemHost.ItemsChanged() { }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (SubItems.Count > 0 || root.PopupType != ePopupType.Menu)
                root.PopupMenu(PointToScreen(new Point(0, Height)));
        }
    }

    /// <summary>A menu item that picks a colour; Popup and a click open the colour dialog.</summary>
    public class ColorPickerDropDown : ButtonItem
    {
        private Color selectedColor;

        public ColorPickerDropDown() { }
        public ColorPickerDropDown(string name, string text) : base(name, text) { }

        public event EventHandler SelectedColorChanged;

        /// <summary>
        /// Nothing here reads this, since no colour palette is shown.
        /// </summary>
        public bool DisplayThemeColors { get; set; }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (selectedColor == value) return;
                selectedColor = value;
                if (SelectedColorChanged != null) SelectedColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The screen point is ignored: this stub opens the standard WinForms colour dialog, where
        /// DotNetBar drops a colour palette down at that point.
        /// </summary>
        public new void Popup(Point screenPoint) { PickColor(); }

        public override void RaiseClick(eEventSource source)
        {
            base.RaiseClick(source);
            if (Enabled && source == eEventSource.Mouse) PickColor();
        }

        private void PickColor()
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = selectedColor;
                if (dialog.ShowDialog() == DialogResult.OK) SelectedColor = dialog.Color;
            }
        }
    }

    /// <summary>Named by a using alias only.</summary>
    public class Zone { }

    /// <summary>Named by a using alias only.</summary>
    public class PageSetupDialog { }

    /// <summary>One stop of a colour gradient: a colour at a position (0..1).</summary>
    public class BackgroundColorBlend
    {
        public BackgroundColorBlend() { }
        public BackgroundColorBlend(Color color, float position) { Color = color; Position = position; }

        public Color Color { get; set; }
        public float Position { get; set; }
    }

    public class BackgroundColorBlendCollection : List<BackgroundColorBlend> { }
}
