// Stand-in for DevComponents.DotNetBar.Bar: a menu bar, tool bar or dockable-window bar. Menu and tool bars show
// their items in a WinForms MenuStrip/ToolStrip inside the bar; a DockContainer bar shows the Control of its
// DockContainerItems. Definition reads and writes the bar in the plain XML that DotNetBarManager.LoadDefinition reads.
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevComponents.DotNetBar
{
    public class Bar : Panel, IItemHost, System.ComponentModel.ISupportInitialize
    {
        internal readonly BaseItem ItemsContainer = new ItemContainerRoot();
        private ToolStrip strip;
        private bool menuBar;
        private eLayoutType layoutType;
        private eDockSide dockSide = eDockSide.Top;

        public Bar() : this("") { }

        public Bar(string text)
        {
            ItemsContainer.ContainerControl = this;
            Text = text;
            Height = 25;
        }

        public DotNetBarManager Owner { get; internal set; }
        public SubItemsCollection Items { get { return ItemsContainer.SubItems; } }
        public bool MenuBar { get { return menuBar; } set { menuBar = value; RebuildStrip(); } }
        public eLayoutType LayoutType { get { return layoutType; } set { layoutType = value; RebuildStrip(); } }
        public int DockLine { get; set; }
        public int DockOffset { get; set; }
        public eGrabHandleStyle GrabHandleStyle { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public bool Stretch { get; set; }
        public eOrientation DockOrientation { get; set; }

        BaseItem IItemHost.Root { get { return ItemsContainer; } }
        DotNetBarManager IItemHost.Manager { get { return Owner; } }
        void IItemHost.ItemsChanged() { RebuildStrip(); }
        void System.ComponentModel.ISupportInitialize.BeginInit() { }
        void System.ComponentModel.ISupportInitialize.EndInit() { RebuildStrip(); }

        /// <summary>The item of this name anywhere on the bar (depth first), or null.</summary>
        public BaseItem GetItem(string name) { return Find(Items, name); }

        private static BaseItem Find(SubItemsCollection items, string name)
        {
            foreach (BaseItem item in items)
            {
                if (item.Name == name) return item;
                BaseItem found = Find(item.SubItems, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The side the bar docks to in its manager's form.</summary>
        public eDockSide DockSide
        {
            get { return dockSide; }
            set { dockSide = value; if (Owner != null) Owner.PlaceBar(this); }
        }

        /// <summary>The dock site that holds the bar, or null when it is not docked.</summary>
        public DockSite DockedSite { get { return Parent as DockSite; } }

        /// <summary>The bar as plain XML (see DotNetBarManager.LoadDefinition); setting it rebuilds the bar.</summary>
        public string Definition
        {
            get { return BarDefinition.WriteBar(this).ToString(); }
            set { BarDefinition.ReadBar(this, XElement.Parse(value)); }
        }

        /// <summary>The bar's own visibility, whether or not its form is shown yet.</summary>
        internal bool Shown { get; private set; } = true;

        protected override void SetVisibleCore(bool value)
        {
            Shown = value;
            base.SetVisibleCore(value);
            DockSite site = DockedSite;
            if (site != null) site.Arrange();
        }

        /// <summary>Rebuilds the strip that shows the items of a menu or tool bar.</summary>
        internal void RebuildStrip()
        {
            if (layoutType == eLayoutType.DockContainer)
            {
                if (strip != null) { Controls.Remove(strip); strip.Dispose(); strip = null; }
                return;
            }
            if (strip == null || (strip is MenuStrip) != menuBar)
            {
                if (strip != null) { Controls.Remove(strip); strip.Dispose(); }
                strip = menuBar ? new MenuStrip() : new ToolStrip();
                strip.Dock = DockStyle.Fill;
                strip.GripStyle = ToolStripGripStyle.Hidden;
                Controls.Add(strip);
            }
            strip.SuspendLayout();
            ItemsContainer.FillDropDown(strip.Items, menuBar);
            strip.ResumeLayout();
            Height = strip.PreferredSize.Height;
        }

        /// <summary>Puts the content control of a dock container item into the bar.</summary>
        internal void ShowDockContent(DockContainerItem item)
        {
            if (item.Control == null) return;
            item.Control.Dock = DockStyle.Fill;
            Controls.Add(item.Control);
        }
    }

    /// <summary>A panel along one edge of a form that holds docked bars.</summary>
    public class DockSite : Panel
    {
        private const int DefaultSideWidth = 250;

        public bool NeedsLayout { get; set; }

        /// <summary>Stacks the visible bars along the site's edge and sizes the site to hold them.</summary>
        internal void Arrange()
        {
            bool horizontal = Dock == DockStyle.Top || Dock == DockStyle.Bottom;
            int size = 0;
            foreach (Control c in Controls)
            {
                // A hidden bar (Visible false on the bar itself) takes no room.
                Bar bar = c as Bar;
                if (bar != null && !bar.Shown) continue;
                c.Dock = horizontal ? DockStyle.Top : DockStyle.Fill;
                size = horizontal ? size + c.Height : DefaultSideWidth;
            }
            if (horizontal) Height = size; else if (Dock == DockStyle.Left || Dock == DockStyle.Right) Width = size;
        }
    }
}
