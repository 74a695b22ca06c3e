/*
 * Event data bundling a clicked navigation item with its root item and the pane panel, exposed as
 * public writable fields.
 */
using System;
using DevComponents.DotNetBar;

namespace ValbeVio.MainGUI.DotNetBar
{
    public class NavigationPaneClickArgs : EventArgs
    {
        public BaseItem ClickedItem;
        public BaseItem RootItem;
        public NavigationPanePanel NavPanel;

        /// <summary>
        /// Leaves all three fields null so callers can assign them afterwards.
        /// </summary>
        public NavigationPaneClickArgs()
        {
        }

        public NavigationPaneClickArgs(BaseItem clickedItem, BaseItem rootItem, NavigationPanePanel navPanel)
        {
            ClickedItem = clickedItem;
            RootItem = rootItem;
            NavPanel = navPanel;
        }
    }
}
