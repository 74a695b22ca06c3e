/*
 * Code-behind for choosing a primary recipe and moving items between a main list and an
 * alternatives list by drag and drop. A drag carries the item's view model under a key that names
 * the list it came from. Each list's drop handlers accept only the other list's key, so an item
 * can only be dropped onto the opposite list. A drop on an item calls Move with both items, and a
 * drop on the tree itself calls Swap. A drag starts only after a recorded left press and movement
 * beyond the system drag distance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for SwitchableRecipeSetupView.xaml
    /// </summary>
    public partial class SwitchableRecipeSetupView : UserControl
    {
        public SwitchableRecipeSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the DataContext as the view model and returns null when the DataContext is some
        /// other type.
        /// </summary>
        public SwitchableRecipeSetupViewModel ViewModel
        {
            get { return this.DataContext as SwitchableRecipeSetupViewModel; }
            set { this.DataContext = value; }
        }
        
        private void SelectPrimary(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            var treeItemVM = element.DataContext as RecipeTreeItemViewModel;
            this.ViewModel.PrimaryRecipe = treeItemVM;
        }

        /// <summary>
        /// Main items accept only data tagged with the alternatives key, so they take drops only
        /// from the alternatives list.
        /// </summary>
        private void MainTreeItemDrop(object sender, DragEventArgs e)
        {
            treeItemDrop(sender, e, AlternativesItemKey);
        }

        private void MainTreeItemDrag(object sender, DragEventArgs e)
        {
            treeItemDragOver(e, AlternativesItemKey);
        }

        private void MainTreeItemMove(object sender, MouseEventArgs e)
        {
            treeItemDragStart(sender, e, MainListItemKey);
        }

        private void AlternativesTreeItemDrop(object sender, DragEventArgs e)
        {
            treeItemDrop(sender, e, MainListItemKey);
        }

        private void AlternativesTreeItemDrag(object sender, DragEventArgs e)
        {
            treeItemDragOver(e, MainListItemKey);
        }

        private void AlternativesTreeItemMove(object sender, MouseEventArgs e)
        {
            // Alternatives can be dragged out only while the view model allows removal.
            if(ViewModel.CanRemove)
                treeItemDragStart(sender, e, AlternativesItemKey);
        }

        void treeItemDragStart(object sender, MouseEventArgs e, string key)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // Needs the button to be held now and a press recorded earlier by MouseLeftDown.
            if (e.LeftButton == MouseButtonState.Pressed && isMouseLeftDown)
            {
                // Get the mouse position relative to this element.
                Point relPosition = e.GetPosition(element);
                // Difference between the current position and where the left button went down
                relPosition.Offset(-mouseDownPoint.X, -mouseDownPoint.Y);
                // Ignores small jitter. With a 4-pixel horizontal minimum, for example, a 3-pixel
                // move does nothing and a 5-pixel move starts the drag.
                if (Math.Abs(relPosition.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(relPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Start the drag & drop operation for the selected item
                    DataObject dragData = new DataObject(key, (element.DataContext as RecipeTreeItemViewModel));
                    // DoDragDrop blocks until the drop finishes or is cancelled.
                    DragDrop.DoDragDrop(element, dragData, DragDropEffects.Move);
                }
            }
        }

        static void treeItemDragOver(DragEventArgs e, string key)
        {
            // Defaults to None so the cursor shows no-drop unless the expected key is present.
            // Marking the event handled keeps later handlers from changing the effect.
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(key))
                e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        void treeItemDrop(object sender, DragEventArgs e, string key)
        {
            if (e.Data.GetDataPresent(key))
            {
                var sourceItemVM = e.Data.GetData(key) as RecipeTreeItemViewModel;
                var targetItemVM = (sender as FrameworkElement).DataContext as RecipeTreeItemViewModel;
                ViewModel.Move(sourceItemVM, targetItemVM);
                // Marking the drop handled stops the bubbling Drop event from reaching handlers
                // higher up, such as a tree-level drop that would also swap.
                e.Handled = true;
            }
        }

        private void MainTreeDrop(object sender, DragEventArgs e)
        {
            treeDrop(sender, e, AlternativesItemKey);
        }

        private void AlternativesTreeDrop(object sender, DragEventArgs e)
        {
            treeDrop(sender, e, MainListItemKey);
        }

        /// <summary>
        /// Unlike an item drop, this leaves the event unhandled and swaps the dragged item instead
        /// of moving it relative to a target.
        /// </summary>
        void treeDrop(object sender, DragEventArgs e, string key)
        {
            if (e.Data.GetDataPresent(key))
            {
                var sourceItemVM = e.Data.GetData(key) as RecipeTreeItemViewModel;
                ViewModel.Swap(sourceItemVM);
            }
        }

        void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // Stores the press position relative to the pressed element, so a later move can be
            // measured against it.
            mouseDownPoint = e.GetPosition(element);
            isMouseLeftDown = true;
        }

        void SwapClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            var treeItemVM = element.DataContext as RecipeTreeItemViewModel;
            // Items from the main list can always be swapped. Alternatives can be swapped only
            // while removal is allowed.
            if (ViewModel.CanRemove || !ViewModel.Alternatives.Contains(treeItemVM))
                ViewModel.Swap(treeItemVM);
        }

        /// <summary>
        /// These strings serve as DataObject format names, so they must match between the drag
        /// start and the drop checks.
        /// </summary>
        private const string MainListItemKey = "MainListitem";
        private const string AlternativesItemKey = "AlternativesItem";

        private Point mouseDownPoint;
        private bool isMouseLeftDown;
    }
}
