// Stand-in for DevComponents.DotNetBar tab controls. TabStrip and TabControl are WinForms TabControls: a TabItem is one
// tab, shown by a TabPage (an empty page on a TabStrip, its TabControlPanel on a TabControl). Selecting a tab raises
// SelectedTabChanging (cancellable) and SelectedTabChanged with the old and new TabItem.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>One tab of a TabStrip or TabControl.</summary>
    public class TabItem : Component
    {
        private string text = "";
        private bool visible = true;
        private Control attachedControl;
        internal TabHost Host;
        internal TabPage Page;

        public TabItem() { }
        public TabItem(IContainer container) { if (container != null) container.Add(this); }

        public string Name { get; set; }
        public object Tag { get; set; }
        public object ItemData { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Image Image { get; set; }
        public Color TextColor { get; set; }
        public string Tooltip { get; set; }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; if (Page != null) Page.Text = text; }
        }

        public bool Visible
        {
            get { return visible; }
            set { if (visible == value) return; visible = value; if (Host != null) Host.SyncPages(); }
        }

        /// <summary>The panel shown under the tab (TabControl tabs).</summary>
        public Control AttachedControl
        {
            get { return attachedControl; }
            set { attachedControl = value; if (Host != null) Host.SyncPages(); }
        }

        /// <summary>The strip that shows the tab (null for a TabControl tab or a tab not shown).</summary>
        public TabStrip Parent { get { return Host as TabStrip; } }

        public bool IsSelected { get { return Host != null && Host.SelectedTab == this; } }

        /// <summary>The font the tab's text is drawn with.</summary>
        public Font GetTabFont() { return Host == null ? Control.DefaultFont : Host.TabFont(this); }

        /// <summary>Bounds of the tab header in its strip; empty while not shown.</summary>
        public Rectangle DisplayRectangle
        {
            get
            {
                if (Host == null || Page == null) return Rectangle.Empty;
                int i = Host.TabPages.IndexOf(Page);
                return i < 0 ? Rectangle.Empty : Host.GetTabRect(i);
            }
        }

        public override string ToString() { return text; }
    }

    /// <summary>The panel under one tab of a TabControl.</summary>
    public class TabControlPanel : TabPage
    {
        private readonly ItemStyle style = new ItemStyle();
        private TabItem tabItem;

        public ItemStyle Style { get { return style; } }
        public bool ThemeAware { get; set; }
        public eDotNetBarStyle ColorSchemeStyle { get; set; }
        public Color CanvasColor { get; set; }

        public TabItem TabItem
        {
            get { return tabItem; }
            set { tabItem = value; if (value != null && value.AttachedControl != this) value.AttachedControl = this; }
        }
    }

    /// <summary>The ordered tabs of a strip or tab control.</summary>
    public class TabsCollection : CollectionBase
    {
        private readonly TabHost host;

        internal TabsCollection(TabHost host) { this.host = host; }

        public TabItem this[int index] { get { return (TabItem)List[index]; } }
        public TabItem this[string name]
        {
            get
            {
                foreach (TabItem t in List) if (t.Name == name) return t;
                return null;
            }
        }

        public int Add(TabItem tab) { return List.Add(tab); }
        public void Insert(int index, TabItem tab) { List.Insert(index, tab); }
        public void Remove(TabItem tab) { List.Remove(tab); }
        public bool Contains(TabItem tab) { return List.Contains(tab); }
        public int IndexOf(TabItem tab) { return List.IndexOf(tab); }
        public void AddRange(TabItem[] tabs) { foreach (TabItem t in tabs) Add(t); }

        protected override void OnInsertComplete(int index, object value) { ((TabItem)value).Host = host; host.SyncPages(); }
        protected override void OnRemoveComplete(int index, object value) { host.DropTab((TabItem)value); host.SyncPages(); }
        protected override void OnClear() { foreach (TabItem t in List) host.DropTab(t); }
        protected override void OnClearComplete() { host.SyncPages(); }
    }

    /// <summary>What TabStrip and TabControl share: the tabs, the selection and its events.</summary>
    public abstract class TabHost : System.Windows.Forms.TabControl, ISupportInitialize
    {
        private readonly TabsCollection tabs;
        private readonly TabColorScheme colorScheme = new TabColorScheme(eTabStripStyle.Flat);
        private TabItem selected;
        private bool syncing;
        private eEventSource pendingSource = eEventSource.Mouse;

        protected TabHost()
        {
            tabs = new TabsCollection(this);
        }

        public event TabStrip.SelectedTabChangedEventHandler SelectedTabChanged;
        public event TabStrip.SelectedTabChangingEventHandler SelectedTabChanging;

        public TabsCollection Tabs { get { return tabs; } }
        public TabColorScheme ColorScheme { get { return colorScheme; } }
        public eTabStripStyle Style { get; set; }
        public eTabLayoutType TabLayoutType { get; set; }
        public Font SelectedTabFont { get; set; }
        public bool CanReorderTabs { get; set; }
        public bool CloseButtonVisible { get; set; }
        public bool ShowFocusRectangle { get; set; }
        public bool ThemeAware { get; set; }
        public bool AutoHideSystemBox { get; set; }

        public eTabStripAlignment TabAlignment
        {
            get
            {
                switch (Alignment)
                {
                    case System.Windows.Forms.TabAlignment.Bottom: return eTabStripAlignment.Bottom;
                    case System.Windows.Forms.TabAlignment.Left: return eTabStripAlignment.Left;
                    case System.Windows.Forms.TabAlignment.Right: return eTabStripAlignment.Right;
                    default: return eTabStripAlignment.Top;
                }
            }
            set
            {
                Alignment = value == eTabStripAlignment.Bottom ? System.Windows.Forms.TabAlignment.Bottom
                    : value == eTabStripAlignment.Left ? System.Windows.Forms.TabAlignment.Left
                    : value == eTabStripAlignment.Right ? System.Windows.Forms.TabAlignment.Right
                    : System.Windows.Forms.TabAlignment.Top;
            }
        }

        /// <summary>The selected tab; setting it selects the tab as code does (event source Code).</summary>
        public new TabItem SelectedTab
        {
            get { return selected; }
            set
            {
                if (value == null || value.Page == null || value == selected) return;
                pendingSource = eEventSource.Code;
                try { base.SelectedTab = value.Page; }
                finally { pendingSource = eEventSource.Mouse; }
                if (selected != value) ChangeSelection(value, eEventSource.Code);
            }
        }

        public int SelectedTabIndex
        {
            get { return selected == null ? -1 : tabs.IndexOf(selected); }
            set { if (value >= 0 && value < tabs.Count) SelectedTab = tabs[value]; }
        }

        /// <summary>The tab whose header is at the point (client coordinates), or null.</summary>
        public TabItem HitTest(int x, int y)
        {
            for (int i = 0; i < TabPages.Count; i++)
                if (GetTabRect(i).Contains(x, y)) return ItemOf(TabPages[i]);
            return null;
        }

        internal Font TabFont(TabItem tab) { return tab == selected && SelectedTabFont != null ? SelectedTabFont : Font; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { SyncPages(); }

        /// <summary>The page that shows a tab in this control.</summary>
        internal abstract TabPage PageFor(TabItem tab);

        /// <summary>Makes the WinForms pages match the visible tabs, in order.</summary>
        internal void SyncPages()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                int index = 0;
                foreach (TabItem tab in tabs)
                {
                    if (!tab.Visible) { RemovePage(tab.Page); continue; }
                    TabPage page = PageFor(tab);
                    if (tab.Page != null && tab.Page != page) RemovePage(tab.Page);
                    tab.Page = page;
                    page.Text = tab.Text;
                    int at = TabPages.IndexOf(page);
                    if (at != index)
                    {
                        if (at >= 0) TabPages.Remove(page);
                        TabPages.Insert(Math.Min(index, TabPages.Count), page);
                    }
                    index++;
                }
                while (TabPages.Count > index)
                {
                    TabPage extra = TabPages[index];
                    if (ItemOf(extra) != null) TabPages.RemoveAt(index); else index++;
                }
            }
            finally { syncing = false; }
            TabItem now = base.SelectedTab != null ? ItemOf(base.SelectedTab) : null;
            if (now != selected) ChangeSelection(now, eEventSource.Code);
        }

        /// <summary>Takes a tab that left the collection off the control.</summary>
        internal void DropTab(TabItem tab)
        {
            RemovePage(tab.Page);
            tab.Page = null;
            tab.Host = null;
        }

        private void RemovePage(TabPage page)
        {
            if (page != null && TabPages.Contains(page)) TabPages.Remove(page);
        }

        private TabItem ItemOf(TabPage page)
        {
            foreach (TabItem t in tabs) if (t.Page == page) return t;
            return null;
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            if (syncing || SelectedTabChanging == null || e.TabPage == null) return;
            TabItem next = ItemOf(e.TabPage);
            if (next == null || next == selected) return;
            TabStripTabChangingEventArgs args = new TabStripTabChangingEventArgs(selected, next, pendingSource);
            SelectedTabChanging(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (syncing) return;
            TabItem now = base.SelectedTab != null ? ItemOf(base.SelectedTab) : null;
            if (now != selected) ChangeSelection(now, pendingSource);
        }

        private void ChangeSelection(TabItem now, eEventSource source)
        {
            TabItem old = selected;
            selected = now;
            if (SelectedTabChanged != null) SelectedTabChanged(this, new TabStripTabChangedEventArgs(old, now, source));
        }
    }

    /// <summary>A row of tabs without pages.</summary>
    public class TabStrip : TabHost
    {
        public delegate void SelectedTabChangedEventHandler(object sender, TabStripTabChangedEventArgs e);
        public delegate void SelectedTabChangingEventHandler(object sender, TabStripTabChangingEventArgs e);

        internal override TabPage PageFor(TabItem tab) { return tab.Page ?? new TabPage(tab.Text); }
    }

    /// <summary>Tabs with a TabControlPanel under each.</summary>
    public class TabControl : TabHost
    {
        public bool TabsVisible { get; set; } = true;

        /// <summary>The row of tab headers.</summary>
        public TabHeaderArea TabStrip { get { return new TabHeaderArea(this); } }

        /// <summary>Adds a tab with a new panel.</summary>
        public TabItem CreateTab(string text)
        {
            TabControlPanel panel = new TabControlPanel();
            TabItem tab = new TabItem();
            tab.Text = text;
            panel.TabItem = tab;
            Tabs.Add(tab);
            return tab;
        }

        internal override TabPage PageFor(TabItem tab)
        {
            TabPage page = tab.AttachedControl as TabPage;
            if (page == null)
            {
                TabControlPanel panel = new TabControlPanel();
                panel.TabItem = tab;
                page = panel;
            }
            return page;
        }
    }

    /// <summary>The size of the tab header row of a TabControl.</summary>
    public class TabHeaderArea
    {
        private readonly TabControl owner;

        internal TabHeaderArea(TabControl owner) { this.owner = owner; }

        public int Height { get { return owner.TabCount == 0 ? 0 : owner.GetTabRect(0).Height; } }
        public int Width { get { return owner.Width; } }
    }

    public class TabStripTabChangedEventArgs : EventArgs
    {
        public TabStripTabChangedEventArgs(TabItem oldTab, TabItem newTab, eEventSource eventSource)
        {
            OldTab = oldTab;
            NewTab = newTab;
            EventSource = eventSource;
        }

        public TabItem OldTab { get; private set; }
        public TabItem NewTab { get; private set; }
        public eEventSource EventSource { get; private set; }
    }

    public class TabStripTabChangingEventArgs : EventArgs
    {
        public TabStripTabChangingEventArgs(TabItem oldTab, TabItem newTab, eEventSource eventSource)
        {
            OldTab = oldTab;
            NewTab = newTab;
            EventSource = eventSource;
        }

        public TabItem OldTab { get; private set; }
        public TabItem NewTab { get; private set; }
        public eEventSource EventSource { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>Colours of a tab strip.</summary>
    public class TabColorScheme
    {
        public TabColorScheme(eTabStripStyle style) { Style = style; }

        public eTabStripStyle Style { get; private set; }
        public Color TabBackground { get; set; }
        public Color TabBackground2 { get; set; }
        public Color TabBorder { get; set; }
        public Color TabItemBackground { get; set; }
        public Color TabItemBackground2 { get; set; }
        public Color TabItemBorder { get; set; }
        public Color TabItemBorderDark { get; set; }
        public Color TabItemBorderLight { get; set; }
        public Color TabItemHotBackground { get; set; }
        public Color TabItemHotBackground2 { get; set; }
        public Color TabItemHotBorder { get; set; }
        public Color TabItemHotBorderDark { get; set; }
        public Color TabItemHotBorderLight { get; set; }
        public Color TabItemSelectedBackground { get; set; }
        public Color TabItemSelectedBackground2 { get; set; }
        public Color TabItemSelectedBorder { get; set; }
        public Color TabItemSelectedBorderDark { get; set; }
        public Color TabItemSelectedBorderLight { get; set; }
        public Color TabPanelBackground { get; set; }
        public Color TabPanelBackground2 { get; set; }
        public Color TabPanelBorder { get; set; }
        public BackgroundColorBlendCollection TabItemBackgroundColorBlend { get; } = new BackgroundColorBlendCollection();
        public BackgroundColorBlendCollection TabItemHotBackgroundColorBlend { get; } = new BackgroundColorBlendCollection();
        public BackgroundColorBlendCollection TabItemSelectedBackgroundColorBlend { get; } = new BackgroundColorBlendCollection();
    }
}
