/*
 * A WinForms user control with two pages that are switched in code, because their tab strip is
 * hidden. The function page holds a tab strip of navigation bars: Image Enhancement, Mask
 * Refinement and Advanced, plus User Functions in a licensed build. The parameter page holds a
 * title strip above mainPanel, and NavigationPanePanel instances are registered into mainPanel.
 * AddNavigationButton hooks handleButtonClick on a button's item tree. A click is traced to its
 * root item and matched to the registered panel whose ParentItem is that root. It is then reported
 * through ItemClick, and the parameter page is shown. InitializeComponent must run before any
 * member that touches the tab controls or titlePanel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
    /// Callers add buttons to one of the exposed bars and register a NavigationPanePanel whose
    /// ParentItem is the button. Clicks on that button or its descendants are then routed to that
    /// panel.
    /// </summary>
    public class NavigationPaneEx : UserControl
    {
        /// <summary>
        /// The SelectedPanel setter only records the panel here; nothing in this class changes the
        /// Visible state of a registered panel.
        /// </summary>
        private NavigationPanePanel selectedPanel;
        /// <summary>
        /// One delegate instance, created in the constructor and attached by listenToClick, so
        /// every hooked item shares the same handler.
        /// </summary>
        protected EventHandler buttonClickHandler;
        /// <summary>
        /// Backing delegate that handleButtonClick reads directly to raise ItemClick; it is null
        /// while nothing is subscribed.
        /// </summary>
        private EventHandler itemClick;
        /// <summary>
        /// Raised with a NavigationPaneClickArgs that carries the clicked item, its root item and
        /// the matched panel.
        /// </summary>
        public event EventHandler ItemClick
        {
            // Lock-free subscribe: the delegate is rebuilt and swapped in with CompareExchange,
            // retrying if another thread changed the field meanwhile, so no concurrent add or
            // remove is lost.
            add
            {
                EventHandler current = itemClick;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    // CompareExchange returns the value it found; if that differs from expected,
                    // another thread won, and the loop retries with that newer delegate.
                    current = System.Threading.Interlocked.CompareExchange(ref itemClick, updated, expected);
                }
                while ((object)current != expected);
            }
            // Same compare-and-swap loop as add, so removals from several threads stay consistent.
            remove
            {
                EventHandler current = itemClick;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref itemClick, updated, expected);
                }
                while ((object)current != expected);
            }
        }
        /// <summary>
        /// Container given to each TabItem in InitializeComponent; Dispose releases it.
        /// </summary>
        private IContainer components;
        private NavigationBar advNavigationBar;
        private NavigationBar userfuncNavigationBar;
        private Panel mainPanel;
        private TabItem tabItem1;
        private DevComponents.DotNetBar.TabControl functionTabControl;
        private TabControlPanel advTabControlPanel;
        private TabControlPanel userfuncTabControlPanel;
        private TabItem advTab;
        private TabItem userfuncTab;
        private TabControlPanel preprocessTabControlPanel;
        private TabItem preprocessTab;
        private TabControlPanel postprocessTabControlPanel;
        private TabItem postprocessTab;
        private NavigationBar postprocessNavigationBar;
        private NavigationBar preprocessNavigationBar;
        /// <summary>
        /// Maps onto the caption of the strip above mainPanel; while titlePanel is null, the getter
        /// yields an empty string and the setter does nothing.
        /// </summary>
        public string TitleText
        {
            get
            {
                if (titlePanel == null)
                {
                    return "";
                }
                return titlePanel.Text;
            }
            set
            {
                if (titlePanel != null)
                {
                    titlePanel.Text = value;
                }
            }
        }
        /// <summary>
        /// The getter dereferences SelectedTab, so a tab must be selected; the constructor ensures
        /// this through ShowAsSinglePanel.
        /// </summary>
        public NavigationBar SelectedNavBar
        {
            get
            {
                // Returns the first NavigationBar on the selected tab's page, or null when that
                // page holds none.
                foreach (System.Windows.Forms.Control control in functionTabControl.SelectedTab.AttachedControl.Controls)
                {
                    if (control is NavigationBar)
                    {
                        return (control as NavigationBar);
                    }
                }

                return null;
            }
            set
            {
                // Selects the tab whose page contains the given bar; a bar on no tab leaves the
                // selection unchanged.
                foreach (TabItem item in functionTabControl.Tabs)
                {
                    // Only tabs in functionTabControl.Tabs are searched, so without a licensed
                    // build userfuncNavigationBar matches nothing, because userfuncTab is never
                    // added to the strip.
                    foreach (System.Windows.Forms.Control control in item.AttachedControl.Controls)
                    {
                        if (control == value)
                        {
                            functionTabControl.SelectedTab = item;
                            return;
                        }
                    }
                }
            }
        }
        public NavigationBar AdvancedNavBar
        {
            get
            {
                return advNavigationBar;
            }
        }
        public NavigationBar UserFuncNavBar
        {
            get
            {
                return userfuncNavigationBar;
            }
        }
        /// <summary>
        /// The bar on the tab captioned Mask Refinement, held in the postprocess field.
        /// </summary>
        public NavigationBar MaskRefinementNavBar
        {
            get
            {
                return postprocessNavigationBar;
            }
        }
        /// <summary>
        /// The bar on the tab captioned Image Enhancement, held in the preprocess field.
        /// </summary>
        public NavigationBar ImageEnhancementNavBar
        {
            get
            {
                return preprocessNavigationBar;
            }
        }
        /// <summary>
        /// Outer control whose tab strip is hidden: the Operations page holds functionTabControl,
        /// and the Set Parameters page holds the title strip and mainPanel.
        /// </summary>
        private DevComponents.DotNetBar.TabControl tabControl;
        private TabControlPanel selectFunctTabControlPanel;
        private TabItem setParamTab;
        private TabControlPanel setParamTabControlPanel;
        private TabItem selectFuncTab;
        private Panel setParamControls;
        public NavigationPanePanel SelectedPanel
        {
            get
            {
                return selectedPanel;
            }
            // Null is ignored rather than clearing the selection; an unknown panel is registered
            // first so the selected panel is always a child of mainPanel.
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!mainPanel.Controls.Contains(value))
                {
                    AddNavigationPanePanel(value);
                }
                selectedPanel = value;
            }
        }
        public bool ShowAsSinglePanel
        {
            get
            {
                return !functionTabControl.TabsVisible;
            }
            // Single-panel mode hides the tab strip and forces the Advanced tab; leaving it falls
            // back to Image Enhancement.
            set
            {
                functionTabControl.TabsVisible = !value;
                if (value)
                {
                    functionTabControl.SelectedTab = this.advTab;
                }
                else
                {
                    functionTabControl.SelectedTab = this.preprocessTab;
                }
            }
        }
        /// <summary>
        /// Keyed by root item; the value is the item last clicked under that root, or the root
        /// itself when it has no children.
        /// </summary>
        private Hashtable lastSelectedItem = new Hashtable();
        private PanelEx titlePanel;
        /// <summary>
        /// Annotation boxes docked at the bottom of each function page; SetAnnotation finds them by
        /// scanning the page that holds a bar.
        /// </summary>
        private RichTextBox rtbPreprocessing;
        private RichTextBox rtbPostprocessing;
        private RichTextBox rtbAdvanced;
        private RichTextBox rtbUserfunc;
        /// <summary>
        /// ShowAsSinglePanel must run after InitializeComponent because it selects tabs on
        /// functionTabControl.
        /// </summary>
        public NavigationPaneEx()
        {
            InitializeComponent();
            buttonClickHandler = handleButtonClick;
            ShowAsSinglePanel = true;
            // ShowAsSinglePanel has already selected the Advanced tab; this reaches the same tab
            // by searching for the bar.
            SelectedNavBar = AdvancedNavBar;
            // Annotation boxes appear only with a licensed build, matching the User Functions tab
            // that is added under the same setting.
            rtbAdvanced.Visible = Settings.IsSupportLicensed;
            rtbPostprocessing.Visible = Settings.IsSupportLicensed;
            rtbPreprocessing.Visible = Settings.IsSupportLicensed;
            rtbUserfunc.Visible = Settings.IsSupportLicensed;
        }
        /// <summary>
        /// Hooks the shared handler on the item and, recursively, on every descendant, so nested
        /// entries report clicks too.
        /// </summary>
        protected void listenToClick(BaseItem item)
        {
            // Calling this again on the same item attaches the handler a second time, so each
            // click would then be handled twice.
            item.Click += buttonClickHandler;
            if (item.SubItems == null || item.SubItems.Count == 0)
            {
                return;
            }
            foreach (BaseItem child in item.SubItems)
            {
                listenToClick(child);
            }
        }
        public void AddNavigationButton(BaseItem navButton, NavigationBar navBar)
        {
            // Handlers are attached only to the item and the sub-items it has now; children added
            // to the button later receive no handler.
            navBar.Items.Add(navButton);
            listenToClick(navButton);
            if (navButton is ButtonItem)
            {
                ButtonItem navGroup = navButton as ButtonItem;
                // All button items share one option group keyed on this pane, so checking one
                // unchecks the rest across every bar.
                navGroup.OptionGroup = this.ToString();
            }
        }
        /// <summary>
        /// New panels start hidden and fill mainPanel; adding an already present panel does
        /// nothing.
        /// </summary>
        public void AddNavigationPanePanel(NavigationPanePanel navPanel)
        {
            if (!mainPanel.Controls.Contains(navPanel))
            {
                navPanel.Dock = DockStyle.Fill;
                navPanel.Visible = false;
                mainPanel.Controls.Add(navPanel);
            }
        }
        /// <summary>
        /// The outer tab strip is hidden, so setting SelectedTab in code is how the pane moves
        /// between the two pages.
        /// </summary>
        public void ShowFunctionTab()
        {
            tabControl.SelectedTab = this.selectFuncTab;
        }
        public void ShowParamTab()
        {
            tabControl.SelectedTab = this.setParamTab;
        }

        public void ShowParamTab(string tabHeader)
        {
            // Writes titlePanel directly and relies on InitializeComponent having built it,
            // whereas TitleText checks for null first.
            titlePanel.Text = tabHeader;
            ShowParamTab();
        }

        /// <summary>
        /// Writes the text into every RichTextBox beside the bar on its tab page; a bar with no
        /// parent is skipped.
        /// </summary>
        public void SetAnnotation(NavigationBar navBar, string annotation)
        {
            if (navBar == null || navBar.Parent == null)
            {
                return;
            }

            Control control = navBar.Parent;
            foreach (Control item in control.Controls)
            {
                // On each page built by InitializeComponent, the bar's parent holds exactly one
                // RichTextBox, so one box receives the text.
                if (item is RichTextBox)
                {
                    RichTextBox rt = (RichTextBox)item;
                    rt.Text = annotation;
                }
            }
        }
        private void handleButtonClick(object sender, EventArgs e)
        {
            BaseItem baseItem = sender as BaseItem;
            if (baseItem == null)
            {
                return;
            }

            // A sub-item that itself owns children only expands its group, so it is ignored; its
            // leaf children carry the selection.
            if (baseItem.Parent is ButtonItem)
            {
                if (baseItem.SubItems != null && baseItem.SubItems.Count > 0)
                {
                    return;
                }
            }

            // The code below treats a top-level button as its own root, meaning baseItem equals
            // rootBaseItem for a direct click on it.
            BaseItem rootBaseItem = ToolBarAndMenuManager.Instance.FindRootBaseItem(baseItem);
            if (rootBaseItem == null)
            {
                return;
            }

            // Pane lookup runs before any event is raised; a click whose root has no registered
            // NavigationPanePanel in mainPanel is dropped silently.
            NavigationPanePanel navPanel = null;
            foreach (System.Windows.Forms.Control control in mainPanel.Controls)
            {
                NavigationPanePanel candidate = control as NavigationPanePanel;
                if (candidate != null && candidate.ParentItem == rootBaseItem)
                {
                    navPanel = candidate;
                    break;
                }
            }

            if (navPanel == null)
            {
                return;
            }

            // A click reaches the host only for a leaf item or for a root that has no children;
            // clicking a root that owns sub-items leaves the pane on the function list.
            if (baseItem != rootBaseItem || rootBaseItem.SubItems.Count == 0)
            {
                // Host subscribers run before the pane switches to the parameter page, so a
                // handler can fill the page or set its title before it is shown.
                if (itemClick != null)
                    itemClick(this, new NavigationPaneClickArgs(baseItem, rootBaseItem, navPanel));
                ShowParamTab();
                // Remembers the leaf last chosen under each root, keyed by the root item, so a
                // repeat choice overwrites the earlier one.
                lastSelectedItem[rootBaseItem] = baseItem;
            }

            // Example: root R has children A and B, and P is registered with ParentItem R. A click
            // on A raises ItemClick with (A, R, P), shows the parameter page, stores
            // lastSelectedItem[R] = A, then raises R's click. If that click reaches this method
            // with R as sender, R owns children and equals its own root, so neither block runs.
            if (baseItem != rootBaseItem)
                rootBaseItem.RaiseClick();
        }
        protected override void Dispose(bool disposing)
        {
            // Child controls are released by base.Dispose; the container covers the components it
            // holds.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the two nested tab controls. The User Functions page panel is always placed in
        /// functionTabControl.Controls, but its tab joins the strip only in a licensed build. The
        /// top padding on mainPanel equals the 25-pixel height of titlePanel, which shares
        /// setParamControls with it. Layout is suspended at the start and resumed at the end so the
        /// many property changes are applied together.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.advNavigationBar = new DevComponents.DotNetBar.NavigationBar();
            this.userfuncNavigationBar = new DevComponents.DotNetBar.NavigationBar();
            this.tabItem1 = new DevComponents.DotNetBar.TabItem(this.components);
            this.functionTabControl = new DevComponents.DotNetBar.TabControl();
            this.preprocessTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.preprocessNavigationBar = new DevComponents.DotNetBar.NavigationBar();
            this.rtbPreprocessing = new System.Windows.Forms.RichTextBox();
            this.preprocessTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.advTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.rtbAdvanced = new System.Windows.Forms.RichTextBox();
            this.advTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.userfuncTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.rtbUserfunc = new System.Windows.Forms.RichTextBox();
            this.userfuncTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.postprocessTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.postprocessNavigationBar = new DevComponents.DotNetBar.NavigationBar();
            this.rtbPostprocessing = new System.Windows.Forms.RichTextBox();
            this.postprocessTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControl = new DevComponents.DotNetBar.TabControl();
            this.selectFunctTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.setParamTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.setParamTabControlPanel = new DevComponents.DotNetBar.TabControlPanel();
            this.setParamControls = new System.Windows.Forms.Panel();
            this.titlePanel = new DevComponents.DotNetBar.PanelEx();
            this.selectFuncTab = new DevComponents.DotNetBar.TabItem(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.advNavigationBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.functionTabControl)).BeginInit();
            this.functionTabControl.SuspendLayout();
            this.preprocessTabControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.preprocessNavigationBar)).BeginInit();
            this.advTabControlPanel.SuspendLayout();
            this.userfuncTabControlPanel.SuspendLayout();
            this.postprocessTabControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.postprocessNavigationBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.selectFunctTabControlPanel.SuspendLayout();
            this.setParamTabControlPanel.SuspendLayout();
            this.setParamControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Padding = new System.Windows.Forms.Padding(0, 25, 0, 0);
            this.mainPanel.Size = new System.Drawing.Size(280, 582);
            this.mainPanel.TabIndex = 3;
            // 
            // advNavigationBar
            // 
            this.advNavigationBar.BackgroundStyle.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.advNavigationBar.BackgroundStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.advNavigationBar.BackgroundStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.advNavigationBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advNavigationBar.ItemPaddingBottom = 2;
            this.advNavigationBar.ItemPaddingTop = 2;
            this.advNavigationBar.Location = new System.Drawing.Point(1, 1);
            this.advNavigationBar.Name = "advNavigationBar";
            this.advNavigationBar.Size = new System.Drawing.Size(251, 34);
            this.advNavigationBar.TabIndex = 0;
            // 
            // userfuncNavigationBar
            // 
            this.userfuncNavigationBar.BackgroundStyle.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.userfuncNavigationBar.BackgroundStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.userfuncNavigationBar.BackgroundStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.userfuncNavigationBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userfuncNavigationBar.ItemPaddingBottom = 2;
            this.userfuncNavigationBar.ItemPaddingTop = 2;
            this.userfuncNavigationBar.Location = new System.Drawing.Point(1, 1);
            this.userfuncNavigationBar.Name = "userfuncNavigationBar";
            this.userfuncNavigationBar.Size = new System.Drawing.Size(251, 34);
            this.userfuncNavigationBar.TabIndex = 0;
            // 
            // tabItem1
            // 
            this.tabItem1.Name = "tabItem1";
            this.tabItem1.Text = "tabItem1";
            // 
            // functionTabControl
            // 
            this.functionTabControl.CanReorderTabs = true;
            this.functionTabControl.Controls.Add(this.preprocessTabControlPanel);
            this.functionTabControl.Controls.Add(this.postprocessTabControlPanel);
            this.functionTabControl.Controls.Add(this.advTabControlPanel);
            this.functionTabControl.Controls.Add(this.userfuncTabControlPanel);
            this.functionTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionTabControl.Location = new System.Drawing.Point(1, 1);
            this.functionTabControl.Name = "functionTabControl";
            this.functionTabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.functionTabControl.SelectedTabIndex = 0;
            this.functionTabControl.Size = new System.Drawing.Size(280, 582);
            this.functionTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.Metro;
            this.functionTabControl.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Top;
            this.functionTabControl.TabIndex = 4;
            this.functionTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.functionTabControl.Tabs.Add(this.preprocessTab);
            this.functionTabControl.Tabs.Add(this.postprocessTab);
            this.functionTabControl.Tabs.Add(this.advTab);
            if (Settings.IsSupportLicensed)
            {
                this.functionTabControl.Tabs.Add(this.userfuncTab);
            }
            this.functionTabControl.ThemeAware = true;
            // 
            // preprocessTabControlPanel
            // 
            this.preprocessTabControlPanel.Controls.Add(this.preprocessNavigationBar);
            this.preprocessTabControlPanel.Controls.Add(this.rtbPreprocessing);
            this.preprocessTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.preprocessTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.preprocessTabControlPanel.Name = "preprocessTabControlPanel";
            this.preprocessTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.preprocessTabControlPanel.Size = new System.Drawing.Size(253, 582);
            this.preprocessTabControlPanel.TabIndex = 2;
            this.preprocessTabControlPanel.TabItem = this.preprocessTab;
            this.preprocessTabControlPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
            this.preprocessTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.preprocessTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.preprocessTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
                        | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.preprocessTabControlPanel.Style.GradientAngle = 180;
            this.preprocessTabControlPanel.ThemeAware = true;
            // 
            // preprocessNavigationBar
            // 
            this.preprocessNavigationBar.BackgroundStyle.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.preprocessNavigationBar.BackgroundStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.preprocessNavigationBar.BackgroundStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.preprocessNavigationBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.preprocessNavigationBar.ItemPaddingBottom = 2;
            this.preprocessNavigationBar.ItemPaddingTop = 2;
            this.preprocessNavigationBar.Location = new System.Drawing.Point(1, 1);
            this.preprocessNavigationBar.Name = "preprocessNavigationBar";
            this.preprocessNavigationBar.Size = new System.Drawing.Size(251, 34);
            this.preprocessNavigationBar.TabIndex = 2;
            // 
            // rtbPreprocessing
            // 
            this.rtbPreprocessing.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbPreprocessing.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.rtbPreprocessing.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rtbPreprocessing.Location = new System.Drawing.Point(1, 409);
            this.rtbPreprocessing.Name = "rtbPreprocessing";
            this.rtbPreprocessing.Size = new System.Drawing.Size(251, 172);
            this.rtbPreprocessing.TabIndex = 3;
            this.rtbPreprocessing.Text = "";
            this.rtbPreprocessing.Visible = false;
            // 
            // preprocessTab
            // 
            this.preprocessTab.Name = "preprocessTab";
            this.preprocessTab.AttachedControl = this.preprocessTabControlPanel;
            this.preprocessTab.Text = "Image Enhancement";
            // 
            // advTabControlPanel
            // 
            this.advTabControlPanel.Controls.Add(this.advNavigationBar);
            this.advTabControlPanel.Controls.Add(this.rtbAdvanced);
            this.advTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.advTabControlPanel.Name = "advTabControlPanel";
            this.advTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.advTabControlPanel.Size = new System.Drawing.Size(253, 582);
            this.advTabControlPanel.TabIndex = 1;
            this.advTabControlPanel.TabItem = this.advTab;
            this.advTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.advTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.advTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
                        | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.advTabControlPanel.Style.GradientAngle = 180;
            this.advTabControlPanel.ThemeAware = true;
            // 
            // rtbAdvanced
            // 
            this.rtbAdvanced.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbAdvanced.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.rtbAdvanced.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rtbAdvanced.Location = new System.Drawing.Point(1, 409);
            this.rtbAdvanced.Name = "rtbAdvanced";
            this.rtbAdvanced.Size = new System.Drawing.Size(251, 172);
            this.rtbAdvanced.TabIndex = 5;
            this.rtbAdvanced.Text = "";
            this.rtbAdvanced.Visible = false;
            // 
            // advTab
            // 
            this.advTab.Name = "advTab";
            this.advTab.AttachedControl = this.advTabControlPanel;
            this.advTab.Text = "Advanced";
            // 
            // userfuncTabControlPanel
            // 
            this.userfuncTabControlPanel.Controls.Add(this.userfuncNavigationBar);
            this.userfuncTabControlPanel.Controls.Add(this.rtbUserfunc);
            this.userfuncTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userfuncTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.userfuncTabControlPanel.Name = "userfuncTabControlPanel";
            this.userfuncTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.userfuncTabControlPanel.Size = new System.Drawing.Size(253, 582);
            this.userfuncTabControlPanel.TabIndex = 1;
            this.userfuncTabControlPanel.TabItem = this.userfuncTab;
            this.userfuncTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.userfuncTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.userfuncTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
                        | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.userfuncTabControlPanel.Style.GradientAngle = 180;
            this.userfuncTabControlPanel.ThemeAware = true;
            // 
            // rtbUserfunc
            // 
            this.rtbUserfunc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbUserfunc.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.rtbUserfunc.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rtbUserfunc.Location = new System.Drawing.Point(1, 409);
            this.rtbUserfunc.Name = "rtbUserfunc";
            this.rtbUserfunc.Size = new System.Drawing.Size(251, 172);
            this.rtbUserfunc.TabIndex = 5;
            this.rtbUserfunc.Text = "";
            this.rtbUserfunc.Visible = false;
            // 
            // userfuncTab
            // 
            this.userfuncTab.Name = "userfuncTab";
            this.userfuncTab.AttachedControl = this.userfuncTabControlPanel;
            this.userfuncTab.Text = "User Functions";
            // 
            // postprocessTabControlPanel
            // 
            this.postprocessTabControlPanel.Controls.Add(this.postprocessNavigationBar);
            this.postprocessTabControlPanel.Controls.Add(this.rtbPostprocessing);
            this.postprocessTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.postprocessTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.postprocessTabControlPanel.Name = "postprocessTabControlPanel";
            this.postprocessTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.postprocessTabControlPanel.Size = new System.Drawing.Size(253, 582);
            this.postprocessTabControlPanel.TabIndex = 3;
            this.postprocessTabControlPanel.TabItem = this.postprocessTab;
            this.postprocessTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.postprocessTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.postprocessTabControlPanel.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
                        | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.postprocessTabControlPanel.Style.GradientAngle = 180;
            this.postprocessTabControlPanel.ThemeAware = true;
            // 
            // postprocessNavigationBar
            // 
            this.postprocessNavigationBar.BackgroundStyle.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.postprocessNavigationBar.BackgroundStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.postprocessNavigationBar.BackgroundStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.postprocessNavigationBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.postprocessNavigationBar.ItemPaddingBottom = 2;
            this.postprocessNavigationBar.ItemPaddingTop = 2;
            this.postprocessNavigationBar.Location = new System.Drawing.Point(1, 1);
            this.postprocessNavigationBar.Name = "postprocessNavigationBar";
            this.postprocessNavigationBar.Size = new System.Drawing.Size(251, 34);
            this.postprocessNavigationBar.TabIndex = 1;
            // 
            // rtbPostprocessing
            // 
            this.rtbPostprocessing.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbPostprocessing.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.rtbPostprocessing.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rtbPostprocessing.Location = new System.Drawing.Point(1, 409);
            this.rtbPostprocessing.Name = "rtbPostprocessing";
            this.rtbPostprocessing.Size = new System.Drawing.Size(251, 172);
            this.rtbPostprocessing.TabIndex = 4;
            this.rtbPostprocessing.Text = "";
            this.rtbPostprocessing.Visible = false;
            // 
            // postprocessTab
            // 
            this.postprocessTab.Name = "postprocessTab";
            this.postprocessTab.AttachedControl = this.postprocessTabControlPanel;
            this.postprocessTab.Text = "Mask Refinement";
            // 
            // tabControl
            // 
            this.tabControl.CanReorderTabs = true;
            this.tabControl.Controls.Add(this.selectFunctTabControlPanel);
            this.tabControl.Controls.Add(this.setParamTabControlPanel);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.tabControl.SelectedTabIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(282, 584);
            this.tabControl.Style = DevComponents.DotNetBar.eTabStripStyle.Metro;
            this.tabControl.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Top;
            this.tabControl.TabIndex = 5;
            this.tabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.tabControl.Tabs.Add(this.selectFuncTab);
            this.tabControl.Tabs.Add(this.setParamTab);
            this.tabControl.TabsVisible = false;
            this.tabControl.ThemeAware = true;
            // 
            // selectFunctTabControlPanel
            // 
            this.selectFunctTabControlPanel.Controls.Add(this.functionTabControl);
            this.selectFunctTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectFunctTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.selectFunctTabControlPanel.Name = "selectFunctTabControlPanel";
            this.selectFunctTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.selectFunctTabControlPanel.Size = new System.Drawing.Size(282, 584);
            this.selectFunctTabControlPanel.TabIndex = 1;
            this.selectFunctTabControlPanel.TabItem = this.setParamTab;
            this.selectFunctTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.selectFunctTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.selectFunctTabControlPanel.Style.GradientAngle = 180;
            this.selectFunctTabControlPanel.ThemeAware = true;
            // 
            // setParamTab
            // 
            this.setParamTab.Name = "setParamTab";
            this.setParamTab.AttachedControl = this.setParamTabControlPanel;
            this.setParamTab.Text = "Set Parameters";
            // 
            // setParamTabControlPanel
            // 
            this.setParamTabControlPanel.Controls.Add(this.setParamControls);
            this.setParamTabControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setParamTabControlPanel.Location = new System.Drawing.Point(0, 0);
            this.setParamTabControlPanel.Name = "setParamTabControlPanel";
            this.setParamTabControlPanel.Padding = new System.Windows.Forms.Padding(1);
            this.setParamTabControlPanel.Size = new System.Drawing.Size(282, 584);
            this.setParamTabControlPanel.TabIndex = 2;
            this.setParamTabControlPanel.TabItem = this.selectFuncTab;
            this.setParamTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.setParamTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.setParamTabControlPanel.Style.GradientAngle = 180;
            this.setParamTabControlPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
            this.setParamTabControlPanel.ThemeAware = true;
            // 
            // setParamControls
            // 
            this.setParamControls.Controls.Add(this.titlePanel);
            this.setParamControls.Controls.Add(this.mainPanel);
            this.setParamControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setParamControls.Location = new System.Drawing.Point(1, 1);
            this.setParamControls.Name = "setParamControls";
            this.setParamControls.Size = new System.Drawing.Size(280, 582);
            this.setParamControls.TabIndex = 6;
            // 
            // titlePanel
            // 
            this.titlePanel.CanvasColor = System.Drawing.SystemColors.Control;
            this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.titlePanel.Location = new System.Drawing.Point(0, 0);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(280, 25);
            this.titlePanel.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.titlePanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.titlePanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.titlePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.titlePanel.Style.GradientAngle = 90;
            this.titlePanel.TabIndex = 2;
            // 
            // selectFuncTab
            // 
            this.selectFuncTab.Name = "selectFuncTab";
            this.selectFuncTab.AttachedControl = this.selectFunctTabControlPanel;
            this.selectFuncTab.Text = "Operations";
            // 
            // NavigationPaneEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "NavigationPaneEx";
            this.Size = new System.Drawing.Size(282, 584);
            ((System.ComponentModel.ISupportInitialize)(this.advNavigationBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.functionTabControl)).EndInit();
            this.functionTabControl.ResumeLayout(false);
            this.preprocessTabControlPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.preprocessNavigationBar)).EndInit();
            this.advTabControlPanel.ResumeLayout(false);
            this.userfuncTabControlPanel.ResumeLayout(false);
            this.postprocessTabControlPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.postprocessNavigationBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.selectFunctTabControlPanel.ResumeLayout(false);
            this.setParamTabControlPanel.ResumeLayout(false);
            this.setParamControls.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
