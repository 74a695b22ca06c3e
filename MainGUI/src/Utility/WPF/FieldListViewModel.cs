/*
 * Keeps the FieldList being viewed and an optional preview list, and Rebuild turns whichever is
 * shown into an array of view models. Each Field keeps the same FieldViewModel across rebuilds, so
 * the selection can be carried over by reference. Frame setters, selection and reordering raise
 * their own events. Reordering changes only the main list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.MainGUI.Utility.WPF
{
    /// <summary>
    /// View model of a list of fields shown together (SVMeasurement, SVRecipeExecutor, SVRecognition and TelmeRen create it): one FieldViewModel
    /// per field, the frame shown (M, T, Z), the selected field, the order of the fields, and a preview
    /// list shown in place of the fields until DisplayImages.
    /// </summary>
    public class FieldListViewModel : ViewModelBase, IFieldListViewModel
    {
        /// <summary>
        /// Cached view models keyed by field. Entries are added here and never removed, so a field
        /// that is shown again gets its earlier model back.
        /// </summary>
        private readonly Dictionary<Field, FieldViewModel> models = new Dictionary<Field, FieldViewModel>();
        private FieldList list;
        private FieldList preview;
        private IFieldListSource source;
        private IFieldViewModel[] fields = new IFieldViewModel[0];
        private int m, t, z;
        /// <summary>
        /// -1 means no field is selected.
        /// </summary>
        private int selectedIndex = -1;

        public FieldListViewModel(FieldList list)
        {
            // Goes through the List setter so a null list becomes an empty one and Fields is built
            // at once.
            List = list;
        }

        public event EventHandler FieldOrderChanged;
        public event EventHandler SelectedFieldChanged;
        public event EventHandler PreviewDisplayChanged;
        public event EventHandler ViewFrameChanged;

        public bool IsShowingPreview { get { return preview != null; } }

        public int M { get { return m; } set { SetFrame(ref m, value, "M"); } }

        public int T { get { return t; } set { SetFrame(ref t, value, "T"); } }

        public int Z { get { return z; } set { SetFrame(ref z, value, "Z"); } }

        /// <summary>
        /// Setting the same value raises nothing. Otherwise PropertyChanged is raised before
        /// ViewFrameChanged.
        /// </summary>
        private void SetFrame(ref int frame, int value, string name)
        {
            if (frame == value)
                return;
            frame = value;
            OnPropertyChanged(name);
            if (ViewFrameChanged != null)
                ViewFrameChanged(this, EventArgs.Empty);
        }

        /// <summary>The fields shown: the preview list's while it is shown, otherwise the list's.</summary>
        public IFieldViewModel[] Fields { get { return fields; } }

        public FieldList List
        {
            get { return list; }
            set
            {
                // Rebuilds before notifying, so listeners reading Fields on "List" see the new
                // models.
                list = value ?? new FieldList();
                Rebuild();
                OnPropertyChanged("List");
            }
        }

        public IFieldListSource Source
        {
            get { return source; }
            // Storing a source does not rebuild or change the fields shown.
            set { source = value; OnPropertyChanged("Source"); }
        }

        public FieldList PreviewList { get { return preview; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Any index outside Fields becomes -1, and both SelectedIndex and SelectedField
                // are notified.
                int index = value >= 0 && value < fields.Length ? value : -1;
                if (index == selectedIndex)
                    return;
                selectedIndex = index;
                OnPropertyChanged("SelectedIndex");
                OnPropertyChanged("SelectedField");
                if (SelectedFieldChanged != null)
                    SelectedFieldChanged(this, EventArgs.Empty);
            }
        }

        public IFieldViewModel SelectedField
        {
            get { return selectedIndex >= 0 ? fields[selectedIndex] : null; }
            // A model not in Fields, or null, gives -1 and clears the selection.
            set { SelectedIndex = Array.IndexOf(fields, value); }
        }

        /// <summary>
        /// Moving is disabled during preview because MoveImage reorders the main list, not the one
        /// shown.
        /// </summary>
        public bool CanMoveSelectedUp { get { return selectedIndex > 0 && !IsShowingPreview; } }

        public bool CanMoveSelectedDown { get { return selectedIndex >= 0 && selectedIndex < fields.Length - 1 && !IsShowingPreview; } }

        /// <summary>
        /// Passing null has the same effect as DisplayImages. PreviewDisplayChanged is raised
        /// either way.
        /// </summary>
        public void DisplayPreview(FieldList previewList)
        {
            preview = previewList;
            Rebuild();
            if (PreviewDisplayChanged != null)
                PreviewDisplayChanged(this, EventArgs.Empty);
        }

        public void DisplayImages()
        {
            preview = null;
            Rebuild();
            if (PreviewDisplayChanged != null)
                PreviewDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>Moves the field at sourceIndex to destinationIndex; the selection follows the field it was on.</summary>
        public void MoveImage(int sourceIndex, int destinationIndex)
        {
            // Reorders a copy of the main list and writes it back. Moving 0 to 2 in A,B,C,D
            // removes A and inserts it at 2, giving B,C,A,D. Out-of-range or equal indices change
            // nothing and raise no event.
            List<Field> order = new List<Field>(list.Fields);
            if (sourceIndex < 0 || sourceIndex >= order.Count || destinationIndex < 0 || destinationIndex >= order.Count || sourceIndex == destinationIndex)
                return;
            IFieldViewModel selected = SelectedField;
            Field moving = order[sourceIndex];
            order.RemoveAt(sourceIndex);
            order.Insert(destinationIndex, moving);
            list.Fields = order;
            Rebuild();
            SelectedField = selected;
            if (FieldOrderChanged != null)
                FieldOrderChanged(this, EventArgs.Empty);
        }

        public void MoveImageUp(int sourceIndex)
        {
            // At index 0 the destination is -1, and MoveImageDown on the last field goes past the
            // end, so both calls do nothing.
            MoveImage(sourceIndex, sourceIndex - 1);
        }

        public void MoveImageDown(int sourceIndex)
        {
            MoveImage(sourceIndex, sourceIndex + 1);
        }

        public void Add(params Field[] adding)
        {
            // All fields are added before one Rebuild.
            foreach (Field field in adding)
                list.Add(field);
            Rebuild();
        }

        public void Remove(params Field[] removing)
        {
            list.Remove(removing);
            Rebuild();
        }

        private void Rebuild()
        {
            // The selected model is remembered before Fields is replaced. IndexOf then finds its
            // new position, or -1 if it is no longer shown. selectedIndex is written directly, so
            // no selection events are raised here.
            IFieldViewModel selected = selectedIndex >= 0 && selectedIndex < fields.Length ? fields[selectedIndex] : null;
            List<Field> shown = (preview ?? list).Fields;
            fields = shown.Select(field =>
            {
                FieldViewModel model;
                // A field seen before reuses its cached model, which keeps model identity stable
                // for the selection lookup.
                if (!models.TryGetValue(field, out model))
                    models[field] = model = new FieldViewModel(field);
                return (IFieldViewModel)model;
            }).ToArray();
            selectedIndex = Array.IndexOf(fields, selected);
            OnPropertyChanged("Fields");
        }
    }
}
