// Stand-in for DevComponents.DotNetBar.DotNetBarManager: holds a form's bars and context menus, docks the bars
// into the form's dock sites, raises ItemClick (sender: the clicked item) and the popup events, and loads the
// bars from the plain XML definition file described in BarDefinition.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevComponents.DotNetBar
{
    public class DotNetBarManager : Component
    {
        public delegate void PopupOpenEventHandler(object sender, PopupOpenEventArgs e);

        private readonly Bars bars;
        private readonly ContextMenusCollection contextMenus;
        private readonly ShortcutsCollection autoDispatchShortcuts = new ShortcutsCollection();
        private Form parentForm;

        public DotNetBarManager()
        {
            bars = new Bars(this);
            contextMenus = new ContextMenusCollection(this);
        }

        public DotNetBarManager(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        public event EventHandler ItemClick;
        public event PopupOpenEventHandler PopupOpen;
        public event EventHandler PopupShowing;
        public event EventHandler PopupContainerLoad;
        public event EventHandler PopupContainerUnload;
        public event EventHandler DefinitionLoaded;
        public event EventHandler ContainerLoadControl;

        public Bars Bars { get { return bars; } }
        public ContextMenusCollection ContextMenus { get { return contextMenus; } }
        public ShortcutsCollection AutoDispatchShortcuts { get { return autoDispatchShortcuts; } }
        public ImageList Images { get; set; }
        /// <summary>Items known to the manager outside its bars.</summary>
        public SubItemsCollection Items { get; } = new SubItemsCollection();
        public bool DisposeGCCollect { get; set; }
        public string DefinitionName { get; set; }
        public string LicenseKey { get; set; }
        public bool ShowCustomizeContextMenu { get; set; }
        public eDotNetBarStyle Style { get; set; }
        public bool ThemeAware { get; set; }
        public DockSite TopDockSite { get; set; }
        public DockSite BottomDockSite { get; set; }
        public DockSite LeftDockSite { get; set; }
        public DockSite RightDockSite { get; set; }

        /// <summary>The form whose dock sites hold the bars; bars loaded before it is set are docked when it is.</summary>
        public Form ParentForm
        {
            get { return parentForm; }
            set { parentForm = value; foreach (Bar bar in bars) PlaceBar(bar); }
        }

        /// <summary>Reads the bars and context menus of an XML definition file (format: BarDefinition).</summary>
        public void LoadDefinition(string fileName)
        {
            XDocument doc = XDocument.Load(fileName);
            BarDefinition.ReadManager(this, doc.Root);
            if (DefinitionLoaded != null) DefinitionLoaded(this, EventArgs.Empty);
        }

        /// <summary>Lets a popup item that belongs to no bar raise this manager's events.</summary>
        public void RegisterPopup(PopupItem popup)
        {
            if (popup.GetOwnerManager() == null) popup.OwnerManager = this;
        }

        /// <summary>Puts a bar into the dock site of its side (or leaves it where it is when there is none).</summary>
        internal void PlaceBar(Bar bar)
        {
            DockSite site = SiteFor(bar);
            if (site == null || bar.Parent == site) return;
            DockSite old = bar.DockedSite;
            if (bar.Parent != null) bar.Parent.Controls.Remove(bar);
            if (old != null) old.Arrange();
            site.Controls.Add(bar);
            bar.BringToFront();
            site.Arrange();
        }

        private DockSite SiteFor(Bar bar)
        {
            switch (bar.DockSide)
            {
                case eDockSide.Top: return TopDockSite;
                case eDockSide.Bottom: return BottomDockSite;
                case eDockSide.Left: return LeftDockSite;
                case eDockSide.Right: return RightDockSite;
                default: return null;
            }
        }

        internal void OnItemClick(BaseItem item)
        {
            if (ItemClick != null) ItemClick(item, EventArgs.Empty);
        }

        internal void OnPopupOpening(BaseItem item)
        {
            if (PopupOpen != null) PopupOpen(item, new PopupOpenEventArgs());
            if (PopupShowing != null) PopupShowing(item, EventArgs.Empty);
        }

        internal void OnPopupContainerLoad(BaseItem item)
        {
            if (PopupContainerLoad != null) PopupContainerLoad(item, EventArgs.Empty);
        }

        internal void OnPopupContainerUnload(BaseItem item)
        {
            if (PopupContainerUnload != null) PopupContainerUnload(item, EventArgs.Empty);
        }

        /// <summary>Asks the form for the control of a dock or control container item (sender: the item).</summary>
        internal void OnContainerLoadControl(BaseItem item)
        {
            if (ContainerLoadControl != null) ContainerLoadControl(item, EventArgs.Empty);
        }
    }

    public class PopupOpenEventArgs : EventArgs
    {
        /// <summary>Set true to keep the popup from opening.</summary>
        public bool Cancel { get; set; }
    }
}
