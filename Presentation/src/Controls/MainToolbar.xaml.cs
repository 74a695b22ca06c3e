/*
 * Code-behind for a toolbar that turns clicks on its image buttons, toggle buttons and radio
 * buttons into calls on handler dictionaries supplied from outside. SetHandlers stores four
 * dictionaries keyed by each button's TypeSource value. The click, checked and unchecked handlers
 * look up the sender's key and invoke the matching handler with the original sender and event
 * args. PrepareMaskContextMenu builds the context menu of the mask-visibility toggle from a
 * channel-to-mask tree. SetHandlers has to run before any button raises an event, because the
 * handlers read the stored dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DravoNia.Utility.Enums;


namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for MainToolbar.xaml
    /// </summary>
    public partial class MainToolbar : ToolBar
    {
        #region Custom Commands That pass button roles

        /// <summary>
        /// Handler tables filled only by SetHandlers; a button whose type has no entry does nothing
        /// when used.
        /// </summary>
        private Dictionary<RFrameButtonType, EventHandler> btnEvents;
        private Dictionary<RFrameToggleButtonType, EventHandler> timOnEvents;
        private Dictionary<RFrameToggleButtonType, EventHandler> timOffEvents;
        private Dictionary<RFrameRadioButtonType, EventHandler> rimSwitchEvents;

        /// <summary>
        /// Dependency property behind MaskContextMenuSource, registered under the name
        /// MaskContextMenuSource with a null default.
        /// </summary>
        public static readonly DependencyProperty MaskContextMenuProperty
            = DependencyProperty.Register("MaskContextMenuSource", typeof(List<MenuItem>),
            typeof(ToolBar));

        public List<MenuItem> MaskContextMenuSource
        {
            get
            {
                return (List<MenuItem>)GetValue(MaskContextMenuProperty);
            }
            set
            {
                SetValue(MaskContextMenuProperty, value);
            }
        }

        #endregion

        public MainToolbar()
        {
            InitializeComponent();
        }

        public void SetHandlers(Dictionary<RFrameButtonType, EventHandler> buttonEvents, Dictionary<RFrameToggleButtonType, EventHandler> toggleOnEvents,
            Dictionary<RFrameToggleButtonType, EventHandler> toggleOffEvents, Dictionary<RFrameRadioButtonType, EventHandler> radioSwitchEvents)
        {
            btnEvents = buttonEvents;
            timOnEvents = toggleOnEvents;
            timOffEvents = toggleOffEvents;
            rimSwitchEvents = radioSwitchEvents;
        }

        public void SetDefaultStates()
        {
            timChannelVisibility.IsChecked = true;
            timMaskVisibility.IsChecked = true;
            rimPointerActive.IsChecked = true;
        }

        /// <summary>
        /// Builds the mask menu in two shapes at once: every mask gets a top-level item and a
        /// second item nested under a heading for its channel. Both items call the mask's handler
        /// with the mask's zero-based position within its channel as the sender. For a channel with
        /// masks A and B, the menu gets A and B at top level, then a heading holding A and B, with
        /// A passing 0 and B passing 1.
        /// </summary>
        public void PrepareMaskContextMenu(Dictionary<string, Dictionary<string, EventHandler>> channelMaskTree)
        {
            List<MenuItem> menu = new List<MenuItem>();

            foreach (KeyValuePair<string, Dictionary<string, EventHandler>> channel in channelMaskTree)
            {
                MenuItem newChanHeading = new MenuItem();
                newChanHeading.Header = channel.Key;

                int count = 0;
                foreach (KeyValuePair<string, EventHandler> maskKvp in channel.Value)
                {
                    // Copied per iteration so each click closure keeps its own index; capturing
                    // count directly would give every item the final count.
                    var countCopy = count;
                    MenuItem newMask = new MenuItem();
                    newMask.Header = maskKvp.Key;
                    newMask.Click += delegate(object o, RoutedEventArgs e)
                    { maskKvp.Value((Int32)countCopy, e); };

                    MenuItem flatMask = new MenuItem();
                    flatMask.Header = maskKvp.Key;
                    flatMask.Click += delegate(object o, RoutedEventArgs e)
                    { maskKvp.Value((Int32)countCopy, e); };

                    menu.Add(flatMask);
                    newChanHeading.Items.Add(newMask);
                    count++;
                }
                // Channels with no masks get no heading.
                if (newChanHeading.Items.Count > 0)
                {
                    menu.Add(newChanHeading);
                }
            }

            timMaskVisibility.ContextMenu.ItemsSource = menu;
        }

        /// <summary>
        /// Senders that are not ImageButtons, or whose type has no handler, are ignored.
        /// </summary>
        private void tbButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageButton &&
                btnEvents.ContainsKey(((ImageButton)sender).TypeSource))
            {
                btnEvents[((ImageButton)sender).TypeSource].Invoke(sender, e);
            }
        }

        private void timButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleImageButton &&
                timOnEvents.ContainsKey(((ToggleImageButton)sender).TypeSource))
            {
                timOnEvents[((ToggleImageButton)sender).TypeSource].Invoke(sender, e);
            }
        }

        private void timButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleImageButton &&
                timOffEvents.ContainsKey(((ToggleImageButton)sender).TypeSource))
            {
                timOffEvents[((ToggleImageButton)sender).TypeSource].Invoke(sender, e);
            }
        }

        private void rimButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioImageButton &&
                rimSwitchEvents.ContainsKey(((RadioImageButton)sender).TypeSource))
            {
                rimSwitchEvents[((RadioImageButton)sender).TypeSource].Invoke(sender, e);
            }
        }
    }
}
