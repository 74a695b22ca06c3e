/*
 * A WPF toolbar that forwards its toggle buttons' check and uncheck events to handler tables
 * supplied by its owner, and fills the mask toggle's context menu from a category-to-mask tree.
 * The owner passes the handler tables through SetHandlers, and the Checked and Unchecked handlers
 * read those tables, so SetHandlers has to run before any toggle changes state.
 * PrepareMaskContextMenu gives every mask two menu entries that both call the same handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DravoNia.Utility.Enums;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for VisibilityToolbar.xaml
    /// </summary>
    public partial class VisibilityToolbar : ToolBar
    {
        /// <summary>
        /// Backing store for MaskContextMenuSource, registered under that property name with
        /// ToolBar as the owner type.
        /// </summary>
        public static readonly DependencyProperty MaskContextMenuProperty = DependencyProperty.Register ("MaskContextMenuSource", typeof (List<MenuItem>), typeof (ToolBar));

        private Dictionary<RFrameButtonType, EventHandler> btnEvents;
        private Dictionary<RFrameToggleButtonType, EventHandler> timOnEvents;
        private Dictionary<RFrameToggleButtonType, EventHandler> timOffEvents;

        public VisibilityToolbar()
        {
            InitializeComponent();
        }

        public List <MenuItem> MaskContextMenuSource
        {
            get { return (List <MenuItem>) GetValue (MaskContextMenuProperty); }
            set { SetValue (MaskContextMenuProperty, value); }
        }

        /// <summary>
        /// Keeps references to the caller's dictionaries rather than copies, so entries the caller
        /// adds or removes later take effect on the next toggle.
        /// </summary>
        public void SetHandlers (Dictionary<RFrameButtonType, EventHandler> buttonEvents, Dictionary<RFrameToggleButtonType, EventHandler> toggleOnEvents, Dictionary<RFrameToggleButtonType, EventHandler> toggleOffEvents)
        {
            btnEvents = buttonEvents;
            timOnEvents = toggleOnEvents;
            timOffEvents = toggleOffEvents;
        }

        /// <summary>
        /// Setting IsChecked to true raises each button's Checked event when its value actually
        /// changes, so the handler tables should already be set.
        /// </summary>
        public void SetDefaultStates()
        {
            timChannelVisibility.IsChecked = true;
            timMaskVisibility.IsChecked = true;
        }

        /// <summary>
        /// For a category "A" holding masks "m1" and "m2", the list gets flat "m1" and "m2" items,
        /// then an "A" submenu with the same two entries. Both entries for "m1" call its handler
        /// with 0 as the sender, and both for "m2" pass 1. A category with no masks adds no
        /// submenu.
        /// </summary>
        public void PrepareMaskContextMenu (Dictionary<String, Dictionary<String, EventHandler>> channelMaskTree)
        {
            var imageList = new List <MenuItem>();
            foreach (var categoryKvp in channelMaskTree)
            {
                var categoryMenu = new MenuItem();
                categoryMenu.Header = categoryKvp.Key;
                int count = 0;
                foreach (var maskKvp in categoryKvp.Value)
                {
                    // count is shared by every pass of the loop, so each handler captures its own
                    // copy; without it every handler would see the final count.
                    int countCopy = count;
                    var maskCopy = maskKvp;
                    var maskItem = new MenuItem();
                    maskItem.Header = maskKvp.Key;
                    maskItem.Click += delegate (object o, RoutedEventArgs e)
                                       {
                                           // The mask's position within its category goes in as
                                           // the sender argument, not the menu item.
                                           maskCopy.Value.Invoke (countCopy, e);
                                       };
                    var flatItem = new MenuItem();
                    flatItem.Header = maskKvp.Key;
                    flatItem.Click += delegate (object o, RoutedEventArgs e) { maskCopy.Value.Invoke (countCopy, e); };
                    imageList.Add(flatItem);
                    categoryMenu.Items.Add(maskItem);
                    count++;
                }
                if (categoryMenu.Items.Count > 0)
                    imageList.Add(categoryMenu);
            }
            // Replaces any earlier item list, so calling this again rebuilds the menu rather than
            // appending to it.
            timMaskVisibility.ContextMenu.ItemsSource = imageList;
        }

        /// <summary>
        /// Senders that are not ToggleImageButton, or whose TypeSource has no entry in the table,
        /// are ignored.
        /// </summary>
        private void timButton_Checked (object sender, RoutedEventArgs e)
        {
            if (sender is ToggleImageButton && timOnEvents.ContainsKey (((ToggleImageButton) sender).TypeSource))
                timOnEvents [((ToggleImageButton) sender).TypeSource].Invoke (sender, e);
        }

        private void timButton_Unchecked (object sender, RoutedEventArgs e)
        {
            if (sender is ToggleImageButton && timOffEvents.ContainsKey (((ToggleImageButton) sender).TypeSource))
                timOffEvents [((ToggleImageButton) sender).TypeSource].Invoke (sender, e);
        }
    }
}
