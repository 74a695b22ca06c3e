/*
 * Fills named XAML containers with content from a ViewingFrameViewModel: the viewer, lookup-table
 * and data-control panels, one tab per chart and one per channel. Focusing a channel tab runs that
 * channel's behavior and rebuilds the mask tabs from delegates the view model returns, and
 * expander clicks toggle the chart and data-control panels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ValbeVio.Presentation.ViewModels;
using Microsoft.Practices.Prism.Logging;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.ChartViews;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for ViewingFrame.xaml
    /// </summary>
    public partial class ViewingFrame : UserControl
    {
        ViewingFrameViewModel ViewModel;

        public ViewingFrame(ViewingFrameViewModel vm)
        {
            // The view model is stored first and InitializeComponent runs before the prepare
            // methods, because they read the view model and add children to XAML-created controls.
            ViewModel = vm;
            InitializeComponent();
            prepareViewModelItems();
            prepareExpanders();
            prepareButtonHandlers();
        }

        private void prepareExpanders()
        {
            rwdCollapse.Minimized = true;
        }

        private void prepareButtonHandlers()
        {
            
            espCharts.ExpandClick += (o, e) =>
            {
                if (chartContainer.Visibility == System.Windows.Visibility.Collapsed)
                    chartContainer.Visibility = System.Windows.Visibility.Visible;
                else
                    chartContainer.Visibility = System.Windows.Visibility.Collapsed;
            };
            espRDC.ExpandClick += (o, e) =>
            {
                if (dkpDataControl.Visibility == System.Windows.Visibility.Collapsed)
                {
                    dkpDataControl.Visibility = System.Windows.Visibility.Visible;
                    rwdCollapse.Minimized = false;
                }
                else
                {
                    dkpDataControl.Visibility = System.Windows.Visibility.Collapsed;
                    rwdCollapse.Minimized = true;
                }
            };
        } // prepareButtonHandlers()

        private void prepareViewModelItems()
        {
            // Viewer is cast to UIElement, so it must be a WPF element to go into the scroll area.
            scrollContainer.Children.Add((UIElement)ViewModel.Viewer);
            dkpLut.Children.Add(ViewModel.LUTContent);

            dkpDataControl.Children.Add(ViewModel.RDCContent);

            foreach(var kvp in ViewModel.ChartContent)
            {
                var tab = new TabItem();
                tab.Header = kvp.Key;
                var dock = new DockPanel();
                dock.Children.Add(kvp.Value);
                tab.Content = dock;
                tcSubCharts.Items.Add(tab);
            }

            prepareChannelTabs();
        } // prepareViewModelItems()

        private void prepareChannelTabs()
        {
            // ChannelNames and MaskBehavior must have at least as many entries as ChannelBehavior,
            // since all are indexed with i.
            for (int i = 0; i < ViewModel.ChannelBehavior.Count; i++)
            {
                var tab = new TabItem() ;
                // A for loop shares one variable across iterations, so the handler captures this
                // copy; otherwise every tab would see the final count.
                var iteratorCopy = i;
                tab.Header = ViewModel.ChannelNames[iteratorCopy];
                tab.GotFocus += (o, e) =>
                {
                    ViewModel.ChannelBehavior[iteratorCopy].DynamicInvoke(iteratorCopy);
                    // The mask tabs are rebuilt each time a channel tab gains focus, so earlier
                    // masks are dropped.
                    tbcMasks.Items.Clear();
                    var maskDescriptors = new Dictionary<string, Delegate>();
                    // If the entry is not a MaskGroupLoad the cast yields null and the call below
                    // throws NullReferenceException.
                    var maskMethods = ViewModel.MaskBehavior[iteratorCopy]
                                               as ViewingFrameViewModel.MaskGroupLoad;
                    maskMethods(iteratorCopy, out maskDescriptors);

                    var counter = 0;
                    foreach (var kvp in maskDescriptors)
                    {
                        var kvpCopy = kvp;
                        var counterCopy = counter;
                        var maskItem = new TabItemTop();
                        maskItem.Header = kvp.Key;
                        maskItem.GotFocus += (ob, ev) =>
                        {
                            // Clearing selection on focus keeps the mask tab from staying
                            // selected, so each focus just runs its delegate with the mask's
                            // position.
                            maskItem.IsSelected = false;
                            kvpCopy.Value.DynamicInvoke(counterCopy);
                        };
                        maskItem.BorderBrush = new SolidColorBrush(Color.FromRgb((byte)170, (byte)28, (byte)28));
                        tbcMasks.Items.Add(maskItem);

                        counter++;
                    } // foreach (kvp in masks to populate)
                };
                tbcChannels.Items.Add(tab);
            } // for (each model in channel behavior)
        } // prepareChannelTabs()

        public void SetZoomBar(UserControl zoomer)
        {
            stpZoom.Children.Add(zoomer);
        }

        public Size GetScrollSize()
        {
            return scrollContainer.RenderSize;
        }

        public void SetSizeChangeEvent(Delegate behavior)
        {
            // Each call adds another handler, and the delegate is invoked with no arguments, so it
            // must take none.
            scrollContainer.SizeChanged += (o, e) => { behavior.DynamicInvoke(); };
        }

        private void scrollContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel.Viewer.UpdateSize(e.NewSize.Width, e.NewSize.Height);
        }

        private void swapSize_Click(object sender, RoutedEventArgs e)
        {
            // Width grows by 50 per click and wraps: 200, 250, ... 700, 750, then 750 > 700 resets
            // it to 200.
            if (chartContainer.Width > 700)
                chartContainer.Width = 200;
            else
                chartContainer.Width += 50;
        }
    }
}
