/*
 * Keeps an observable list of annotation view models and a second list that mirrors which of them
 * are selected. Additions and removals go through an undo controller as UndoableListAction
 * objects. Each action stores the affected view models with their list positions, so doing or
 * undoing reinserts or removes them at those exact indexes and attaches or detaches the shared
 * regionChanged handler. That handler keeps selectedAnnotations in step with each item's
 * IsSelected flag, which ClearRegionSelection and the add and remove steps depend on. Display
 * settings (pixel resolution, unit, scale, locale) are held here and pushed into every annotation
 * when changed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Linq;

using ValbeVio.Presentation.Support;
using ValbeVio.MainGUI.Interfaces;

using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;
using DravoNia.Utility.Job;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Maintains a sorted (read-only) collection of viewmodels for annotations.
    /// Provides methods to directly manipulate the collection in an undoable way.
    /// </summary>
    public class AnnotationsCollectionViewModel : ViewModelBase
    {
        public const string DisplayUnitKey = "DisplayUnit";
        public const string DisplayScaleKey = "DisplayScale";
        
        protected class IndexedItem : IComparable<IndexedItem>
        {
            public IAnnotationViewModel Item { get; set; }
            public int Index { get; set; }

            public int CompareTo(IndexedItem other)
            {
                // Orders items by ascending Index; comparing Index 2 with 5 gives -3, so 2 sorts
                // first.
                return this.Index - other.Index;
            }
        }

        // Represents an add or a remove region operation that can be done/undone (from the right source)
        protected class UndoableListAction : SVAction
        {
            private readonly AnnotationsCollectionViewModel viewModel;
            private readonly List<IndexedItem> affectedItems;
            private readonly NotifyCollectionChangedAction actionType;

            public override string Name
            {
                get
                {
                    // With three items removed this yields "Regions Removed"; with one item added
                    // it yields "Region Added " with a trailing space.
                    return String.Format("Region{0} {1}",
                        affectedItems.Count > 1 ? "s" : "",
                        actionType == NotifyCollectionChangedAction.Add ? "Added " : "Removed");
                }
            }

            public UndoableListAction(AnnotationsCollectionViewModel annotations, List<IndexedItem> affected, NotifyCollectionChangedAction actionType) 
            {
                this.viewModel = annotations;
                affectedItems = affected;
                this.actionType = actionType;
            }

            protected override bool OnInitState()
            {
                return true;
            }

            protected override bool OnDo()
            {
                // Action types other than Add and Remove do nothing, and the method still reports
                // success.
                switch (actionType)
                {
                    case NotifyCollectionChangedAction.Add:
                        add();
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        remove();
                        break;
                }

                return true;
            }

            protected override bool OnUndo()
            {
                // Undo runs the opposite list operation to Do.
                switch (actionType)
                {
                    case NotifyCollectionChangedAction.Add:
                        remove();
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        add();
                        break;
                }

                return true;
            }

            private void add()
            {
                // Clearing first means that after this step only the reinserted items are
                // selected.
                viewModel.ClearRegionSelection();
                // Ascending order makes each Insert land at its recorded index: with [a,c] left
                // after removing b at 1 and d at 3, inserting b at 1 and then d at 3 restores
                // [a,b,c,d].
                affectedItems.Sort();

                foreach (var item in affectedItems)
                {
                    // Subscribing before IsSelected is set lets the handler add the item to
                    // selectedAnnotations. The item also receives the collection's current
                    // resolution, unit and scale, which may have changed since it was removed.
                    item.Item.PropertyChanged += viewModel.regionChanged;
                    item.Item.PixelResolution = viewModel.PixelResolution;
                    item.Item.DisplayUnit = viewModel.DisplayUnit;
                    item.Item.DisplayScale = viewModel.DisplayScale;
                    viewModel.annotations.Insert(item.Index, item.Item);
                    item.Item.IsSelected = true;
                }
            }

            private void remove()
            {
                // Sort followed by Reverse removes items from the highest index down, so earlier
                // removals never shift the indexes still waiting to be removed: for indexes 1 and
                // 3, index 3 goes first.
                affectedItems.Sort();
                affectedItems.Reverse();

                foreach (var item in affectedItems)
                {
                    viewModel.annotations.RemoveAt(item.Index);
                    // Deselecting while the handler is still attached removes the item from
                    // selectedAnnotations; only after that is the handler detached.
                    item.Item.IsSelected = false;
                    item.Item.PropertyChanged -= viewModel.regionChanged;
                }
            }

        }

        /// <summary>
        /// Undo controller that executes every list change made through Add, Remove and
        /// RemoveRange.
        /// </summary>
        protected SVActionController controller;
        protected ObservableCollection<IAnnotationViewModel> annotations = new ObservableCollection<IAnnotationViewModel>();
        protected ObservableCollection<IAnnotationViewModel> selectedAnnotations = new ObservableCollection<IAnnotationViewModel>();
        /// <summary>
        /// A single delegate instance for Handle_RegionPropertyChanged, attached and detached both
        /// by the constructor and by UndoableListAction.
        /// </summary>
        protected PropertyChangedEventHandler regionChanged;
        protected int locale;
        protected DravoNia.Imaging.FourRes pixelResolution = new FourRes();
        protected FourRes displayResolution = FourRes.Default;
        protected DistanceDisplayUnit displayUnit;
        protected double displayScale = 1.0f;

        public AnnotationsCollectionViewModel(IEnumerable<IAnnotationRegion> regions, SVActionController actionController)
        {
            this.controller = actionController;
            // Created before the regions are converted, because each new view model is subscribed
            // to it.
            regionChanged = new PropertyChangedEventHandler(Handle_RegionPropertyChanged);

            AnnotationViewModelFactory factory = new AnnotationViewModelFactory();
            
            this.Annotations = new ObservableCollection<IAnnotationViewModel>();
            IAnnotationViewModel avm;
            foreach (IAnnotationRegion r in regions)
            {
                // A NullReferenceException while converting or adding a region skips only that
                // region and is logged at debug level; other exceptions propagate.
                try
                {
                    avm = factory.CreateViewModel(r);
                    avm.PropertyChanged += regionChanged;
                    Annotations.Add(avm);
                }
                catch (NullReferenceException)
                {
                    LogMessenger.Default.Debug("Null reference occured while converting IAnnotationRegion to a view model. Not added to display");
                }
                
            }
        }

        public IAnnotationViewModel this[int index]
        {
            get { return Annotations[index]; }
        }

        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get { return annotations; }
            set 
            {
                if (annotations != value) 
                {
                    annotations = value;
                    OnPropertyChanged("Annotations");
                }
            }
        }

        public ObservableCollection<IAnnotationViewModel> SelectedAnnotations
        {
            get { return selectedAnnotations; }
            set { if (selectedAnnotations != value) { selectedAnnotations = value; OnPropertyChanged("SelectedAnnotations"); } }
        }

        public string Identifier { get; set; }

        public FourRes PixelResolution
        {
            get { return pixelResolution; }
            // Unlike the other display settings, this setter has no equality check and raises no
            // PropertyChanged: it always pushes the value to every annotation and raises
            // OnDisplayChanged.
            set
            {
                pixelResolution = value;
                foreach (IAnnotationViewModel a in annotations)
                {
                    a.PixelResolution = pixelResolution;
                }
                notifyDisplayChanged();
            }
        }

        public DistanceDisplayUnit DisplayUnit
        {
            get { return displayUnit; }
            set
            {
                if (displayUnit != value)
                {
                    displayUnit = value;
                    OnPropertyChanged(DisplayUnitKey);

                    foreach (IAnnotationViewModel a in annotations)
                    {
                        a.DisplayUnit = value;
                    }

                    notifyDisplayChanged();
                }
            }
        }

        public double DisplayScale
        {
            get { return displayScale; }
            set
            {
                // Any difference larger than double.Epsilon, the smallest positive double, counts
                // as a change.
                if (Math.Abs(displayScale - value) > double.Epsilon)
                {
                    displayScale = value;
                    OnPropertyChanged(DisplayScaleKey);

                    foreach (IAnnotationViewModel a in annotations)
                    {
                        a.DisplayScale = value;
                    }

                    notifyDisplayChanged();
                }
            }
        }

        public int Count
        {
            get { return Annotations.Count; }
        }

        public int Locale
        {
            get { return locale; }
            set
            {
                if (locale != value)
                {
                    locale = value;
                    foreach (var a in annotations)
                    {
                        a.Locale = locale;
                    }
                    OnPropertyChanged("Locale");
                }
            }
        }

        public event EventHandler OnDisplayChanged;

        //convienence handler
        protected void Handle_RegionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes are handled: the item is added to or removed from
            // selectedAnnotations to follow its flag.
            if (e.PropertyName.Equals("IsSelected"))
            {
                IAnnotationViewModel r = sender as IAnnotationViewModel;
                if (r != null)
                {
                    if (r.IsSelected)
                    {
                        selectedAnnotations.Add(r);
                    }
                    else
                    {
                        selectedAnnotations.Remove(r);
                    }
                }
            }

        }

        public void Add(IAnnotationViewModel region)
        {
            // Convert to view settings
            region.PixelResolution = PixelResolution;
            region.DisplayUnit = DisplayUnit;
            region.DisplayScale = DisplayScale;

            // The new item is recorded at index Count, so doing the action appends it and undoing
            // it removes the entry at that end position.
            IndexedItem item = new IndexedItem() { Index = Annotations.Count, Item = region };
            UndoableListAction action = new UndoableListAction(this, new List<IndexedItem>() { item }, NotifyCollectionChangedAction.Add);
            controller.DoAction(action);
        }

        public void Remove(IAnnotationViewModel region)
        {
            // The index is read now, so the action later removes whatever sits at that position.
            IndexedItem item = new IndexedItem() { Item = region, Index = this.Annotations.IndexOf(region) };

            UndoableListAction action = new UndoableListAction(this, new List<IndexedItem>() { item }, NotifyCollectionChangedAction.Remove);
            controller.DoAction(action);
        }

        public void RemoveRange(IEnumerable<IAnnotationViewModel> removingRegions)
        {
            var action = RemoveRangeAction(removingRegions);
            if (action != null)
                controller.DoAction(action);
        }

        public SVAction RemoveRangeAction(IEnumerable<IAnnotationViewModel> removingRegions)
        {
            // ToList reads the indexes at once and snapshots the input, which makes it possible to
            // pass selectedAnnotations even though removal deselects items and shrinks that
            // collection.
            var items = removingRegions.Select(region => new IndexedItem { Item = region, Index = Annotations.IndexOf(region) }).ToList();
            // Empty input produces no action, so RemoveRange then does nothing and callers of this
            // method get null.
            if (items.Count > 0)
                return new UndoableListAction(this, items, NotifyCollectionChangedAction.Remove);
            else
                return null;
        }

        private void notifyDisplayChanged()
        {
            if (OnDisplayChanged != null)
            {
                OnDisplayChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indices are positions in annotations; each one is selected after the previous selection
        /// is cleared, and the handler then adds it to selectedAnnotations.
        /// </summary>
        public void Select(params int[] indices)
        {
            ClearRegionSelection();

            foreach (int i in indices)
            {
                annotations[i].IsSelected = true;
            }
        }

        public void ClearRegionSelection()
        {
            // The loop ends only because setting IsSelected to false makes
            // Handle_RegionPropertyChanged remove that item from selectedAnnotations, so the list
            // shrinks on every pass.
            while (selectedAnnotations.Count > 0)
            {
                selectedAnnotations[0].IsSelected = false;
            }
        }

        public void RemoveSelected()
        {
            this.RemoveRange(this.selectedAnnotations);
        }

        public SVAction RemoveSelectedAction()
        {
            return RemoveRangeAction(selectedAnnotations);
        }

        //Removing and clearing methods
        public void Clear()
        {
            // All annotations are removed as one undoable action, so a single undo restores the
            // whole list.
            this.RemoveRange(Annotations);
        }

        public SVAction ClearAction()
        {
            return RemoveRangeAction(Annotations);
        }

    }
}
