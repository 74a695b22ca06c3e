using System;
using System.Collections.Generic;
using DevComponents.DotNetBar;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
    /// TabControlEx is used to provide helper extensions to access current tab and content. 
    /// Remember to call InitializeComponent() for the style and default style to be set correctly.
    /// </summary>
    public class TabControlEx : DevComponents.DotNetBar.TabControl
    {
        public TabControlEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds a TabControlPanel by the specified name, and access the panels contents, only if the panel contains exactly one control.
        /// The control is the content of the tab.
        /// </summary>
        /// <param name="name">name</param>
        /// <returns></returns>
        public Control this[string name]
        {
            get
            {
                foreach (TabItem tab in this.Tabs)
                {
                    // Tabs are matched by Text here but by Name in SelectedTabName; both agree
                    // only for tabs made by the setter.
                    if (tab != null && tab.Text.Equals(name))
                    {
                        if (tab.AttachedControl is TabControlPanel)
                        {
                            var panel = tab.AttachedControl as TabControlPanel;
                            // A panel with zero or several controls counts as having no content,
                            // and the search moves on to the next tab.
                            if (panel.Controls != null && panel.Controls.Count == 1)
                            {
                                var content = panel.Controls[0];
                                return content;
                            }
                        }
                    }
                }
                return null;
            }
            set
            {
                TabItem tabItem = null;

                foreach (TabItem item in this.Tabs)
                {
                    if (item != null && item.Text != null && item.Text.Equals(name))
                    {
                        tabItem = item;
                        break;
                    }
                }

                if (tabItem != null)
                {
                    // Compares against ItemData, not the hosted control, so passing the same
                    // control again re-hosts it unless ItemData was set to it elsewhere.
                    if (tabItem.ItemData == value)
                        return;                    
                    if (value == null)
                    {
                        // A null value removes the tab and its panel from the control; the tab has
                        // to be dropped from Tabs before its panel leaves Controls.
                        this.Tabs.Remove(tabItem);
                        this.Controls.Remove(tabItem.AttachedControl);
                        return;
                    }
                }
                else
                {
                    // Setting null for a name with no tab does nothing; a non-null value creates a
                    // tab whose Name and Text both equal the key.
                    if (value != null)
                    {
                        tabItem = this.CreateTab(name);
                        tabItem.Name = name;
                        tabItem.AttachedControl.Dock = DockStyle.Fill;
                    }
                    else
                        return;
                }

                // set contents to the panel
                var panel = value;
                panel.Dock = DockStyle.Fill;
                // Clears the panel first so it holds exactly one control, which the getter needs
                // to return the content.
                tabItem.AttachedControl.Controls.Clear();
                tabItem.AttachedControl.Controls.Add(panel);
            }
        }

        /// <summary>
        /// Gets the name of the tab that is currently selected (visible) within the tab control. 
        /// Returns null if no tab exists
        /// </summary>
        public string SelectedTabName
        {
            get
            {
                return this.SelectedTab != null ? this.SelectedTab.Name : null;
            }
            set
            {
                // An unknown or null name leaves the selection unchanged.
                foreach (TabItem tab in Tabs)
                {
                    if (tab != null && tab.Name != null && tab.Name.Equals(value))
                    {
                        SelectedTab = tab;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the component so that visual style is set correctly.
        /// </summary>
        protected void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            //
            // TabControlEx
            //
            this.Style = DevComponents.DotNetBar.eTabStripStyle.SimulatedTheme;
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }
    }
}
