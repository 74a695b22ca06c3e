/*
 * Shows a GalleryViewer in a scroll container, above two rows of tabs. Channel tabs are built from
 * the view model's ChannelBehavior and ChannelNames lists. Mask tabs are rebuilt each time a
 * channel tab gains focus. Focusing a channel tab invokes its channel delegate with its index,
 * then fills a name-to-delegate dictionary through MaskBehavior and makes one TabItemTop per
 * entry. Focusing a mask tab invokes its delegate with its position. On the view model's
 * RefreshEvent both rows are rebuilt and the earlier selection is restored by index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.ViewModels;
using System.Windows.Input;
using ValbeVio.FCL.Recipe;
using ValbeVio.Presentation.Analysis.ViewModels;
using ValbeVio.GroupResources;


namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for CompactViewingFrame.xaml
    /// </summary>
    public partial class CompactViewingFrame : UserControl
    {
        #region Properties

        /// <summary>
        /// Assigned before InitializeComponent, and read by the tab building and the refresh
        /// handler.
        /// </summary>
        private CompactViewingFrameViewModel ViewModel { get; set; }

        #endregion

        #region Constructors

        public CompactViewingFrame(CompactViewingFrameViewModel compactVM, GalleryViewer frame) : base()
        {
            ViewModel = compactVM;

            this.InitializeComponent();

            // This has to run after InitializeComponent, because scrollContainer and both tab
            // controls are created there.
            this.prepareViewModelItems(frame);
                      
            compactVM.RefreshEvent +=
                new EventHandler(delegate(Object o, EventArgs e)
            {
                this.recreateTabs();
            });
            
        }
        #endregion

        public System.Windows.Size GetScrollSize()
        {
            return this.scrollContainer.RenderSize;
        }

        private void prepareViewModelItems(GalleryViewer frame)
        { 
            this.scrollContainer.Children.Add(frame);            

            this.prepareChannelTabs();
            
        }

        private void recreateTabs()
        {
            // The indexes are read before clearing, because clearing the items drops the
            // selection.
            int oldChannelIndex = this.tbcChannels.SelectedIndex;
            int oldMaskIndex = this.tbcMasks.SelectedIndex;
            
            this.tbcChannels.Items.Clear();
            this.tbcMasks.Items.Clear();

            // This rebuilds only the channel tabs. Mask tabs reappear once a channel tab gains
            // focus.
            this.prepareChannelTabs();

            // Focusing the old channel tab runs its GotFocus handler, which refills tbcMasks, so
            // the old mask index is only checked after that. For example, with old indexes 1 and
            // 2, channel 1's masks are rebuilt, and mask 2 is focused only if at least three masks
            // come back.
            if (oldChannelIndex < this.tbcChannels.Items.Count &&
                oldChannelIndex >= 0 &&
                this.tbcChannels.Items[oldChannelIndex] is TabItem)
            {
                (this.tbcChannels.Items[oldChannelIndex] as TabItem).Focus();

                if (oldMaskIndex < this.tbcMasks.Items.Count &&
                   oldMaskIndex >= 0 &&
                   this.tbcMasks.Items[oldMaskIndex] is TabItemTop)
                {
                    (this.tbcMasks.Items[oldMaskIndex] as TabItemTop).Focus();
                }
            }
        }

        private void prepareChannelTabs()
        {
            // ChannelNames and MaskBehavior are indexed by the same i, so each needs at least
            // ChannelBehavior.Count entries.
            for (int i = 0; i < ViewModel.ChannelBehavior.Count; i++)
            {
                TabItem item = new TabItem();

                // A for loop shares one variable across all iterations, so each handler needs its
                // own copy; without it, every tab would see the final value of i.
                decimal iteratorCopy = i;

                item.Header = this.ViewModel.ChannelNames[i];
                item.GotFocus += new RoutedEventHandler(delegate(Object o, RoutedEventArgs e)
                {
                    // DynamicInvoke passes the channel index as the only argument, so each channel
                    // delegate must take a single int.
                    this.ViewModel.ChannelBehavior[(int)iteratorCopy].DynamicInvoke((int)iteratorCopy);

                    // Masks from the channel that was shown before are cleared first.
                    this.tbcMasks.Items.Clear();

                    // The MaskGroupLoad call replaces this dictionary through its out argument.
                    Dictionary<String, Delegate> masks = new Dictionary<string, Delegate>();

                    (this.ViewModel.MaskBehavior[(int)iteratorCopy] as ViewingFrameViewModel.MaskGroupLoad)((int)iteratorCopy, out masks);

                    // Counts the entries in the dictionary's enumeration order. That position, not
                    // the key, is what each mask delegate receives.
                    int counter = 0;

                    foreach (KeyValuePair<String, Delegate> kvp in masks)
                    {
                        // A per-entry copy, captured by the focus handler below.
                        KeyValuePair<String, Delegate> maskEntry = kvp;
                        TabItemTop ti = new TabItemTop();

                        ti.Header = kvp.Key;
                        // Every mask tab gets the same fixed red border, RGB 170, 28, 28.
                        ti.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(170, 28, 28));
                        decimal counterCopy = counter;

                        ti.GotFocus += new RoutedEventHandler(delegate(Object ob, RoutedEventArgs ev)
                        {
                            maskEntry.Value.DynamicInvoke((int)counterCopy);
                        });

                        this.tbcMasks.Items.Add(ti);

                        counter += 1;
                    }
                });

                // Tabs are added in ChannelBehavior order, so a tab's position equals its captured
                // index, which recreateTabs relies on when it restores the selection.
                this.tbcChannels.Items.Add(item);
            }
        }
    }
}
