/*
 * Code-behind for a mask bar bound to a FieldViewerViewModel. Buttons page through the mask list,
 * and a context menu starts renaming. A middle click on a mask tab toggles that mask, and a left
 * click isolates it. Drops on the bar or on a single mask accept either a callback object for a
 * channel and mask index pair, or dropped files. DragOver shows an effect only for those two
 * formats. Pressing the left button on a mask image records a start point, and moving past the
 * system drag distance starts a drag that carries that mask's channel and mask indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Controls;
using DravoNia.Modeling.Documentation;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Support;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// FieldViewerMaskBar.xaml 的互動邏輯
    /// </summary>
    [Spec(40)]
    [Spec(42)]
    public partial class FieldViewerMaskBar : UserControl
    {
        public FieldViewerViewModel ViewModel
        {
            get { return this.DataContext as FieldViewerViewModel; }
            set 
            { 
                this.DataContext = value;
            }
        }
        public FieldViewerMaskBar()
        {
            InitializeComponent();
        }

        #region Click events
        private void ScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            this.MaskItems.PageLeft();
        }

        private void ScrollRight_Click(object sender, RoutedEventArgs e)
        {
            this.MaskItems.PageRight();
        }

        /// <summary>
        /// Hack to invoke the rename control's rename method.
        /// </summary>
        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            // The menu item's Tag is expected to hold the element whose logical tree contains
            // NameBox. If no such node is found, the click does nothing.
            FrameworkElement parent = mnuItem.Tag as FrameworkElement;
            RenameTextBox nameBox = LogicalTreeHelper.FindLogicalNode(parent, "NameBox") as RenameTextBox;
            if (nameBox != null)
            {
                nameBox.DoRename();
            }
        }

        [Spec(41)]
        private void MaskTab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            MaskDataItem data = element.DataContext as MaskDataItem;
            // Only the middle and left buttons act; any other button is ignored.
            if (e.ChangedButton == MouseButton.Middle)
            {
                //Activate/Deactivate the current mask
                data.IsShowing = !data.IsShowing;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                // IsolateMask runs inside the scope returned by GetLockScope. That scope is
                // disposed when the block ends, including when an exception is thrown.
                using (this.ViewModel.GetLockScope())
                {
                    this.ViewModel.SelectedField.IsolateMask(data);
                }
            }
        }
        #endregion

        private void Bar_Drop(object sender, DragEventArgs e)
        {
            FieldViewerViewModel source = (sender as FrameworkElement).DataContext as FieldViewerViewModel;
            if (source.SelectedField != null && e.Data.GetDataPresent("Chanenl Mask Pair callback"))
            {
                // A callback drop first adds a mask, then takes the selected channel's last mask
                // as the new one and reports its channel and mask indices to the callback.
                source.SelectedField.AddMaskCommand.Execute(null);
                MaskDataItem newItem = source.SelectedField.SelectedChannel.Masks.Last();

                DragAndDropCallback<ChannelMaskPair> callback = e.Data.GetData("Chanenl Mask Pair callback")
                    as DragAndDropCallback<ChannelMaskPair>;

                callback.Callback.Invoke(new ChannelMaskPair(newItem.Parent.Index, newItem.Index));
            }
            else if (source.SelectedField != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileName = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped file is used; the rest are ignored.
                source.SelectedField.LoadNewMaskCommand.Execute(fileName[0]);
                e.Handled = true;
            }
        }

        private void Mask_Drop(object sender, DragEventArgs e)
        {
            MaskDataItem target = (sender as FrameworkElement).DataContext as MaskDataItem;

            if (e.Data.GetDataPresent("Chanenl Mask Pair callback"))
            {
                DragAndDropCallback<ChannelMaskPair> callback = e.Data.GetData("Chanenl Mask Pair callback")
                    as DragAndDropCallback<ChannelMaskPair>;
                // Dropping on an existing mask reports that mask's own indices instead of creating
                // a new mask.
                callback.Callback.Invoke(new ChannelMaskPair(target.Parent.Index, target.Index));
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                FieldViewerViewModel model = this.ViewModel;
                string[] fileName = (string[])e.Data.GetData(DataFormats.FileDrop);
                // The target mask and the first file path are passed together as one pair, so the
                // command receives both.
                model.SelectedField.LoadMaskCommand.Execute(new KeyValuePair<MaskDataItem, string>(target, fileName[0]));
                e.Handled = true;
            }
        }

        private void HandleDragOver(object sender, DragEventArgs e)
        {
            // The effect defaults to None and becomes All only for a callback object or dropped
            // files. Marking the event handled keeps this result.
            e.Effects = DragDropEffects.None;
            if (this.isValidDragValue(e.Data))
            {
                e.Effects = DragDropEffects.All;
            }
            e.Handled = true;
        }

        private Boolean isValidDragValue(IDataObject data)
        {
            return data.GetDataPresent("Chanenl Mask Pair callback") ||
                   data.GetDataPresent(DataFormats.FileDrop);
        }



        #region Moving mask items

        /// <summary>
        /// Shared by the mouse handlers below: the press point, and whether the left button went
        /// down on an image button.
        /// </summary>
        Point mouseDownPoint = new Point();
        Boolean isMouseLeftDown = false;

        private void ImageButton_MouseMove(object sender, MouseEventArgs e)
        {
            MaskDataItem source = (sender as FrameworkElement).DataContext as MaskDataItem;

            if (e.LeftButton == MouseButtonState.Pressed && isMouseLeftDown)
            {
                Point mouseMovePoint = e.GetPosition(sender as UIElement);
                // Turns the current position into an offset from the press point. For example, a
                // press at (10,10) and a move to (25,12) give (15,2).
                mouseMovePoint.Offset(-mouseDownPoint.X, -mouseDownPoint.Y);

                // A drag starts once either axis exceeds the system minimum drag distance, so
                // small jitters during a click do not start one.
                if (Math.Abs(mouseMovePoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mouseMovePoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DataObject data = new DataObject();
                    data.SetData("Chanenl Mask Pair", new DragAndDropItem<ChannelMaskPair>(
                        new ChannelMaskPair(source.Parent.Index, source.Index)));
                    // DoDragDrop blocks until the drop finishes or is cancelled.
                    DragDrop.DoDragDrop(sender as UIElement, data, DragDropEffects.All);
                }

            }
        }

        private void ImageButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownPoint = e.GetPosition(sender as UIElement);
            isMouseLeftDown = true;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag stops further mouse moves from starting a drag until the next
            // press.
            isMouseLeftDown = false;
        }
        #endregion
    }
}
