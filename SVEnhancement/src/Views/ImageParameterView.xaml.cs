/*
 * Lets an image parameter be dragged and dropped as a channel and mask index pair. A left press on
 * the preview records the start point, moving past the system drag distance with the button still
 * held starts a drag with the view model's pair, and releasing the button clears the pressed flag.
 * Dropping a pair on this view copies its indices into the view model. Drags from output
 * parameters also carry a callback that writes a pair into this view's model.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System;
    using System.Drawing;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using Microsoft.Windows.Controls;
    using ValbeVio.SVEnhancement.ViewModels;
    using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
    using ValbeVio.SVEnhancement.Utility;
    using DravoNia.Imaging;
    using ValbeVio.Presentation.Support;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;

    /// <summary>
    /// Interaction logic for ImageParameterView.xaml
    /// </summary>
    [Spec(Specs.VisionWizard_558)]
    public partial class ImageParameterView : UserControl
    {
        private System.Windows.Point mouseDownPoint ;
        /// <summary>
        /// Set only by a press on this control, so moving in with the button already down from
        /// elsewhere starts no drag.
        /// </summary>
        private bool isMouseLeftDown;

        /// <summary>
        /// Both the drag source and the reference element for every mouse position, so press and
        /// move coordinates share one origin.
        /// </summary>
        private UIElement DragItem
        {
            get { return this.ImagePreview as UIElement; }
        }

        public ImageParameterViewModel ViewModel
        {
            get
            {
                return this.DataContext as ImageParameterViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public ImageParameterView()
        {
          this. InitializeComponent();            
        }

        /// <summary>
        /// Only data in the "Chanenl Mask Pair" format is taken; its indices are applied through
        /// dragCallback, the same method that output drags carry as their callback.
        /// </summary>
        private void HandleDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("Chanenl Mask Pair"))
            {
                DragAndDropItem<ChannelMaskPair> inputFieldAndZoneData;
                inputFieldAndZoneData = (DragAndDropItem<ChannelMaskPair>)e.Data.GetData("Chanenl Mask Pair");
                ChannelMaskPair sourceChannel =inputFieldAndZoneData.Data;
                this.dragCallback(sourceChannel);  
            }            
        }

        /// <summary>
        /// Handles DragOver shell drop events.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event information.</param>
        private void HandleDragOver(object sender, DragEventArgs e)
        {
            // Effects start as None and become All only for the pair format; the event is marked
            // handled so routing stops here.
            e.Effects = DragDropEffects.None;
            if (this.isValidDragValue(e.Data))
            {
                e.Effects = DragDropEffects.All;
            }

            e.Handled = true;
        }

        private bool isValidDragValue(IDataObject data)
        {
            return data.GetDataPresent("Chanenl Mask Pair");
        }

        private void ImageButton_MouseMove(object sender, MouseEventArgs e)
        {            
            if (e.LeftButton == MouseButtonState.Pressed && this.isMouseLeftDown)
            {
                System.Windows.Point mouseMove = e.GetPosition(this.DragItem);
                // Turns the position into an offset from the press: a press at (10,10) and a move
                // to (14,11) gives (4,1), and a drag starts only if 4 exceeds the horizontal
                // system minimum or 1 exceeds the vertical one.
                mouseMove.Offset(-(this.mouseDownPoint.X),- (this.mouseDownPoint.Y));  //用鼠标的偏移量         
                // skip if we haven't moved more than the system's minimum drag threshhold in each direction
                if (Math.Abs(mouseMove.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mouseMove.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    DataObject dragData = new DataObject();
                    DragAndDropItem<ChannelMaskPair> dataItem = new DragAndDropItem<ChannelMaskPair>(
                        new ChannelMaskPair(this.ViewModel.ChannelIndex, this.ViewModel.MaskIndex));                
                    dragData.SetData("Chanenl Mask Pair", dataItem);
                    // Only output parameters add the callback entry, stored under a second format
                    // name and pointing at this view's dragCallback.
                    if (this.ViewModel.IsOuput)
                    {
                        DragAndDropCallback<ChannelMaskPair> shellDialogCallback = new DragAndDropCallback<ChannelMaskPair>(this.dragCallback);
                        dragData.SetData("Chanenl Mask Pair callback", shellDialogCallback);
                    }

                    // DoDragDrop runs the whole drag and returns only after the drop or cancel.
                    DragDrop.DoDragDrop(this.DragItem, dragData, DragDropEffects.All);
                }
            }
        }

        private void dragCallback(ChannelMaskPair pair)
        {
            this.ViewModel.ChannelIndex = pair.Channel;
            this.ViewModel.MaskIndex = pair.Mask;
            return;      
        }

        private void ImageButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {           
            this.mouseDownPoint = e.GetPosition(this.DragItem);
            this.isMouseLeftDown = true;
            return;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {                        
            this.isMouseLeftDown = false;   
            return;         
        }
    }
}
