using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.MainGUI.Views.Imaging
{
    partial class RecognitionFrame
    {
        /// <summary>
        /// Creates the frame's controls: bar manager and dock sites, the viewer on the left, the
        /// main tabs (List, Data, Config: MainTab order) behind a splitter on the right, and the
        /// corner panel above the tabs. The bars are read from their definition file when the
        /// frame loads (HandleLoadBarDefinition).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.barManager = new DotNetBarManager(this.components);
            this.barTopDockSite = new DockSite();
            this.barBottomDockSite = new DockSite();
            this.barLeftDockSite = new DockSite();
            this.barRightDockSite = new DockSite();
            this.frameTypeLabel = new LabelItem("frameTypeLabel");
            this.renderModeDropDown = new System.Windows.Forms.ComboBox();
            this.zScaleDropDown = new ComboBoxItem("zScaleDropDown");
            this.viewerSettings = new ButtonItem("viewerSettings");
            this.magComboBox = new ComboBoxItem("magComboBox");
            this.xLocTextBox = new TextBoxItem("xLocTextBox");
            this.yLocTextBox = new TextBoxItem("yLocTextBox");
            this.centerButton = new ButtonItem("centerButton");
            this.CMMHostUserControl = new UserControl();
            this.mainPanel = new Panel();
            this.topPanel = new Panel();
            this.topRightPanel = new Panel();
            this.chartPanelSplitter = new ExpandableSplitter();
            this.vertSplitter = new ExpandableSplitter();
            this.mainTabControl = new DevComponents.DotNetBar.TabControl();
            this.imagesTabControlPanel = new TabControlPanel();
            this.dataTabControlPanel = new TabControlPanel();
            this.configTabControlPanel = new TabControlPanel();
            this.imagesTabItem = new TabItem(this.components);
            this.dataTabItem = new TabItem(this.components);
            this.configTabItem = new TabItem(this.components);
            this.viewer = new FieldViewer();
            this.SuspendLayout();

            this.barManager.ParentForm = this;
            this.barManager.DefinitionName = "RecognitionFrame.barManager.xml";
            this.barManager.TopDockSite = this.barTopDockSite;
            this.barManager.BottomDockSite = this.barBottomDockSite;
            this.barManager.LeftDockSite = this.barLeftDockSite;
            this.barManager.RightDockSite = this.barRightDockSite;
            this.barTopDockSite.Dock = DockStyle.Top;
            this.barBottomDockSite.Dock = DockStyle.Bottom;
            this.barLeftDockSite.Dock = DockStyle.Left;
            this.barRightDockSite.Dock = DockStyle.Right;

            this.renderModeDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
            this.frameTypeLabel.Text = "";
            this.viewerSettings.Text = "Viewer Settings";
            this.centerButton.Text = "Center";

            this.imagesTabItem.Name = "imagesTabItem";
            this.imagesTabItem.Text = "Images";
            this.imagesTabItem.AttachedControl = this.imagesTabControlPanel;
            this.imagesTabControlPanel.TabItem = this.imagesTabItem;
            this.dataTabItem.Name = "dataTabItem";
            this.dataTabItem.Text = "Data";
            this.dataTabItem.AttachedControl = this.dataTabControlPanel;
            this.dataTabControlPanel.TabItem = this.dataTabItem;
            this.configTabItem.Name = "configTabItem";
            this.configTabItem.Text = "Config";
            this.configTabItem.AttachedControl = this.configTabControlPanel;
            this.configTabControlPanel.TabItem = this.configTabItem;
            this.mainTabControl.Controls.Add(this.imagesTabControlPanel);
            this.mainTabControl.Controls.Add(this.dataTabControlPanel);
            this.mainTabControl.Controls.Add(this.configTabControlPanel);
            this.mainTabControl.Tabs.Add(this.imagesTabItem);
            this.mainTabControl.Tabs.Add(this.dataTabItem);
            this.mainTabControl.Tabs.Add(this.configTabItem);
            this.mainTabControl.Dock = DockStyle.Fill;
            this.mainTabControl.Name = "mainTabControl";

            this.topRightPanel.Dock = DockStyle.Top;
            this.topRightPanel.Height = 200;
            this.topRightPanel.Name = "topRightPanel";
            this.chartPanelSplitter.Dock = DockStyle.Top;
            this.chartPanelSplitter.ExpandableControl = this.topRightPanel;
            this.chartPanelSplitter.Name = "chartPanelSplitter";
            this.topPanel.Dock = DockStyle.Right;
            this.topPanel.Width = 320;
            this.topPanel.Name = "topPanel";
            this.topPanel.Controls.Add(this.mainTabControl);
            this.topPanel.Controls.Add(this.chartPanelSplitter);
            this.topPanel.Controls.Add(this.topRightPanel);
            this.vertSplitter.Dock = DockStyle.Right;
            this.vertSplitter.ExpandableControl = this.topPanel;
            this.vertSplitter.Name = "vertSplitter";

            this.viewer.Dock = DockStyle.Fill;
            this.viewer.Name = "viewer";
            this.mainPanel.Dock = DockStyle.Fill;
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Controls.Add(this.viewer);
            this.mainPanel.Controls.Add(this.vertSplitter);
            this.mainPanel.Controls.Add(this.topPanel);

            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.barLeftDockSite);
            this.Controls.Add(this.barRightDockSite);
            this.Controls.Add(this.barTopDockSite);
            this.Controls.Add(this.barBottomDockSite);
            this.Name = "RecognitionFrame";
            this.Load += HandleLoadBarDefinition;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reads the frame's bars from the definition file beside MainGUI.dll (a derived frame's
        /// too), once its constructor has run; DefinitionLoaded then runs OnBarsLoaded.
        /// </summary>
        private void HandleLoadBarDefinition(object sender, System.EventArgs e)
        {
            string dir = System.IO.Path.GetDirectoryName(typeof(RecognitionFrame).Assembly.Location);
            this.barManager.LoadDefinition(System.IO.Path.Combine(dir, this.barManager.DefinitionName));
        }

        /// <summary>Attaches (once) the drop, drag and right-click handlers of the channel tab strip.</summary>
        private void HookupChanTabStrip()
        {
            HookupTabStrip(chanTabStrip);
        }

        /// <summary>Attaches (once) the drop, drag and right-click handlers of the mask tab strip.</summary>
        private void HookupMaskTabStrip()
        {
            HookupTabStrip(maskTabStrip);
        }

        private void HookupTabStrip(TabStrip strip)
        {
            if (strip == null)
                return;
            strip.AllowDrop = true;
            strip.DragEnter -= HandleChanMaskTabStripDragEnter;
            strip.DragEnter += HandleChanMaskTabStripDragEnter;
            strip.DragOver -= HandleChanMaskTabStripDragEnter;
            strip.DragOver += HandleChanMaskTabStripDragEnter;
            strip.DragLeave -= HandleChanMaskTabStripDragLeave;
            strip.DragLeave += HandleChanMaskTabStripDragLeave;
            strip.DragDrop -= HandleChanMaskTabStripDragDrop;
            strip.DragDrop += HandleChanMaskTabStripDragDrop;
            strip.MouseUp -= HandleChanMaskTabStripMouseUp;
            strip.MouseUp += HandleChanMaskTabStripMouseUp;
        }

        /// <summary>A right click on a tab opens the tab's menu; elsewhere on the strip, the strip's menu.</summary>
        private void HandleChanMaskTabStripMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            TabStrip strip = (TabStrip)sender;
            foreach (TabItem tab in strip.Tabs)
            {
                if (tab.Visible && tab.DisplayRectangle.Contains(e.Location))
                {
                    HandleChanMaskTabRightClick(tab, e);
                    return;
                }
            }
            HandleChanMaskTabStripRightClick(sender, e);
        }

        /// <summary>
        /// The menu of a tab strip's empty area: add a channel or mask at the end (on the channel
        /// strip also the combined channel), plus the save items of the strip.
        /// </summary>
        protected virtual ButtonItem getTabStripContextMenu(TabStrip tabStrip)
        {
            if (tabStrip == null || GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                return null;
            ButtonItem menu = new ButtonItem();
            ButtonItem addItem = new ButtonItem("addItem", tabStrip == chanTabStrip ? "Add Channel" : "Add Mask");
            addItem.Click += HandleAddChannelOrMaskButtonClick;
            addItem.Tag = tabStrip;
            menu.SubItems.Add(addItem);
            if (tabStrip == chanTabStrip)
            {
                ButtonItem addCombinedItem = new ButtonItem("addCombinedItem", "Add Combined Channel");
                addCombinedItem.Click += HandleAddChannelOrMaskButtonClick;
                addCombinedItem.Tag = tabStrip;
                menu.SubItems.Add(addCombinedItem);
            }
            foreach (var item in getSaveChannelMaskItems(tabStrip))
                menu.SubItems.Add(item);
            return menu;
        }
    }
}
