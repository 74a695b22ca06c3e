/*
 * Code-behind for the channel bar. It pages the channel list, starts a rename from the context
 * menu and selects a channel on a left click of its tab. Drags started from a channel's image
 * button carry a channel-mask pair under the "Chanenl Mask Pair" format. Drops accept only data
 * under the "Chanenl Mask Pair callback" format, answering through that callback with the target
 * channel index and mask -1. A drop on the bar's background first adds a channel to the selected
 * field and passes that new channel's index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ValbeVio.MainGUI.Controls.Support;
using System.Windows.Media.Animation;
using DravoNia.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using ValbeVio.MainGUI.Support.MessengerMessages;
using DravoNia.Imaging;
using ValbeVio.Presentation.Support;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Interaction logic for FieldViewerChannelBar.xaml
    /// </summary>
    [Spec(38)]
    [Spec(42)]
    public partial class FieldViewerChannelBar : UserControl
    {
        /// <summary>
        /// Returns null when the DataContext is not a FieldViewerViewModel.
        /// </summary>
        public FieldViewerViewModel ViewModel { get { return this.DataContext as FieldViewerViewModel; } set { this.DataContext = value; } }

        public FieldViewerChannelBar()
        {
            InitializeComponent();
        }

        

        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            ChannelItems.PageLeft();
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            ChannelItems.PageRight();
        }

        /// <summary>
        /// The menu item's Tag holds the channel tab, whose logical tree is searched for the
        /// element named NameBox; if no such RenameTextBox is found, nothing happens.
        /// </summary>
        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;

            // get the channelTab that was clicked
            var dataChannel = item.Tag as FrameworkElement; // data

            var renameBox = LogicalTreeHelper.FindLogicalNode(dataChannel, "NameBox") as ValbeVio.Presentation.Controls.RenameTextBox; // channeltab

            if (renameBox != null)
            {
                renameBox.DoRename();
            }
                



        }
        
        [Spec(39)]
        private void ChannelTab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button selects a channel; other buttons leave the selection unchanged.
            if (e.ChangedButton != MouseButton.Left)
                return;

            var element = sender as FrameworkElement;
            if (element != null)
            {
                var channelData = element.DataContext as ChannelDataItem;
                channelData.IsSelected = true;
            }
        }

        /// <summary>
        /// Does nothing unless a field is selected. After the add command runs, the last channel is
        /// taken to be the one just added, and its index is handed to the drag source's callback.
        /// </summary>
        private void Bar_Drop(object sender, DragEventArgs e)
        {
            var model = (sender as FrameworkElement).DataContext as FieldViewerViewModel;

            if (model.SelectedField != null)
            {
                if (e.Data.GetDataPresent("Chanenl Mask Pair callback"))
                {
                    model.SelectedField.AddChannelCommand.Execute(null);

                    var newOne = model.SelectedField.Channels.Last();

                    var dragged = (DragAndDropCallback<ChannelMaskPair>)e.Data.GetData("Chanenl Mask Pair callback");

                    dragged.Callback(new ChannelMaskPair(newOne.Index, -1));
                }
            }

            
        }

        private void Channel_Drop(object sender, DragEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as ChannelDataItem;

            if (e.Data.GetDataPresent("Chanenl Mask Pair callback"))
            {
                var dragged = (DragAndDropCallback<ChannelMaskPair>)e.Data.GetData("Chanenl Mask Pair callback");

                dragged.Callback(new ChannelMaskPair(item.Index, -1));
                // Marking the drop handled keeps ancestors with ordinary Drop handlers from
                // processing the same drop.
                e.Handled = true;
            }
        }

        private void HandleDragOver(object sender, DragEventArgs e)
        {
            // The cursor shows no drop unless the data carries the callback format.
            e.Effects = DragDropEffects.None;
            if (isValidDragValue(e.Data))
                e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private bool isValidDragValue(IDataObject data)
        {
            return data.GetDataPresent("Chanenl Mask Pair callback");
        }







        /// <summary>
        /// Drag-start state: the press position relative to the button, and whether the left button
        /// went down on it.
        /// </summary>
        Point mouseDownPoint;
        Boolean isMouseLeftDown;

        /// <summary>
        /// A drag begins only after the pointer moves past the system minimum drag distance on
        /// either axis since the press. For example, with a minimum of 4, moving 5 px right starts
        /// a drag, and DoDragDrop blocks until the drop completes.
        /// </summary>
        private void ImageButton_MouseMove(object sender, MouseEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as ChannelDataItem;

            if (e.LeftButton == MouseButtonState.Pressed && isMouseLeftDown == true)
            {
                Point mouseUpPoint = e.GetPosition(sender as UIElement);
                mouseUpPoint.Offset(-mouseDownPoint.X, -mouseDownPoint.Y);
                if (Math.Abs(mouseUpPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mouseUpPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DataObject dataObj = new DataObject();
                    dataObj.SetData("Chanenl Mask Pair", new DragAndDropItem<ChannelMaskPair>(new ChannelMaskPair(item.Index, -1)));

                    DragDrop.DoDragDrop(sender as UIElement, dataObj, DragDropEffects.All);
                }
            }
        }

        private void ImageButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownPoint = e.GetPosition(sender as UIElement);
            isMouseLeftDown = true;
        }

        /// <summary>
        /// Releasing the button clears the flag, so later moves with the button up cannot start a
        /// drag.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftDown = false;
        }
    }
}
