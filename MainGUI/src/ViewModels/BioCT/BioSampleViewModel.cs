/*
 * Presents one sample as an ordered list of field view models, with one selected field and, in
 * single-FOV mode, one displayed field that drives a shared field viewer. Construction groups the
 * fields, numbers each by its position within its group, sorts them, and subscribes to each
 * field's PropertyChanged. The handler moves selection and display to the field that raised the
 * change and clears the field that held them before. Display changes load new FieldLists into
 * FieldView under its lock scope, which happens only once FieldView has been assigned from
 * outside. ExportSelected collects the fields that match the selected one, renames them and
 * imports them as a new list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ValbeVio.MainGUI.Model.BioCT;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.ViewModels.ImageViewer;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using GalaSoft.MvvmLight.Command;


using FileSaveDialog = Microsoft.Win32.SaveFileDialog;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class BioSampleViewModel : ViewModelBase
    {
        #region names
        public const string NameKey = "Name";
        public const string SelectedFieldIndexKey = "SelectedFieldIndex";
        public const string SelectedFieldKey = "SelectedField";
        public const string DisplayedFieldKey = "DisplayedField";
        public const string FieldViewKey = "FieldView";
        public const string PositionKey = "Position";
        public const string IsSelectedKey = "IsSelected";

        public const string DishDiameterKey = "DishDiameter";
        #endregion

        string name = "Default Name";
        #region Name

        public string Name
        {
            get
            {
                return this.name;
            }
            private set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(NameKey);
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public string ID { get; private set; }

        #endregion

        #region SelectedField

        /// <summary>
        /// A value of -1 means no field is selected.
        /// </summary>
        int selectedFieldIndex = -1;

        public int SelectedFieldIndex
        {
            get
            {
                return this.selectedFieldIndex;
            }
            private set
            {
                // Out-of-range values collapse to -1. For example, 5 with three fields becomes no
                // selection.
                if (!isValidSelection(value))
                {
                    value = -1;
                }

                if (this.selectedFieldIndex != value)
                {
                    this.selectedFieldIndex = value;
                    // SelectedField is derived from this index, so both names are notified
                    // together.
                    this.OnPropertyChanged(SelectedFieldIndexKey, SelectedFieldKey);
                }
            }
        }

        public SampleFieldViewModel SelectedField
        {
            get
            {
                if (!isValidSelection(this.selectedFieldIndex))
                {
                    return null;
                }

                return this.fields[this.selectedFieldIndex];
            }
            private set
            {
                // IndexOf gives -1 for null or for a field not in the list, which the index setter
                // treats as no selection. The export command's CanExecute depends on
                // SelectedField, so it is refreshed afterwards.
                this.SelectedFieldIndex = this.fields.IndexOf(value);
                this.ExportSelectedCommand.RaiseCanExecuteChanged();
            }
        }

        #region Fields

        ObservableCollection<SampleFieldViewModel> fields;
        /// <summary>
        /// A read-only view over the same collection, so fields added later show through it.
        /// </summary>
        ReadOnlyObservableCollection<SampleFieldViewModel> readonlyFields;
        public ReadOnlyObservableCollection<SampleFieldViewModel> Fields
        {
            get
            {
                return this.readonlyFields;
            }
        }

        #endregion

        #region ChannelGroup
        ChannelGroupViewModel channelGroup;

        public ChannelGroupViewModel ChannelGroup
        {
            get
            {
                return this.channelGroup;
            }
        }

        #endregion// ChannelGroup

        SampleFieldViewModel displayedField;
        public SampleFieldViewModel DisplayedField
        {
            get
            {
                return this.displayedField;
            }
            private set
            {
                if(this.displayedField != value)
                {
                    this.displayedField = value;

                    if(this.FieldView != null)
                    {
                        // All changes to the viewer's list, zoom and selection are made inside the
                        // scope returned by GetLockScope.
                        using (var scope = this.FieldView.GetLockScope())
                        {
                            if (this.DisplayedField != null)
                            {
                                // The viewer's current channel index is captured before the list
                                // is replaced, so the same channel can be restored afterwards.
                                int index = 0;
                                if (this.fieldView.SelectedField != null)
                                {
                                    index = this.fieldView.SelectedField.SelectedChannelIndex;
                                }

                                // The list is replaced only if it holds some model other than the
                                // new displayed one. A list that already holds just that model is
                                // kept.
                                if (this.FieldView.FieldSource.List.Fields.Any(f => !ReferenceEquals(f, this.DisplayedField.Model)))
                                {
                                    this.FieldView.FieldSource.List = new FieldList(this.DisplayedField.Model);
                                }

                                this.fieldView.ZoomBestFit();
                                this.fieldView.SelectAllFovs();

                                if (this.fieldView.SelectedField != null)
                                {
                                    // The old channel index is clamped to the highest channel
                                    // index of the new field. For example, index 3 with channels 0
                                    // and 1 becomes 1.
                                    this.fieldView.SelectedField.SelectedChannelIndex = Math.Min(index,
                                        this.fieldView.SelectedField.Channels.Max(channel => channel.Index));
                                }
                            }
                            else
                            {
                                this.FieldView.FieldSource.List = FieldList.GetEmptyFieldList();
                            }
                        }
                    }

                    this.OnPropertyChanged(DisplayedFieldKey);
                }
            }
        }

        public const string SingleFovDisplayModeKey = "SingleFovDisplayMode";
        bool singleFovDisplayMode = true;
        public bool SingleFovDisplayMode
        {
            get
            {
                return this.singleFovDisplayMode;
            }
            set
            {
                if (this.singleFovDisplayMode != value)
                {
                    // Leaving single mode is refused when the sample has one field or none. The
                    // flag stays true and no notification is raised.
                    if (false == value &&
                        false == this.HasMultipleFovs)
                    {
                        return;
                    }

                    this.singleFovDisplayMode = value;
                    if(this.FieldView != null)
                    {
                        using (this.FieldView.GetLockScope())
                        {
                            if (this.singleFovDisplayMode)
                            {
                                // With nothing displayed, the selected field is promoted through
                                // the DisplayedField setter, which loads its list. With no
                                // selection either, the viewer is emptied.
                                if (this.DisplayedField == null)
                                {
                                    if (this.SelectedField != null)
                                    {
                                        this.DisplayedField = this.SelectedField;
                                    }
                                    else
                                    {
                                        this.FieldView.FieldSource.List = FieldList.GetEmptyFieldList();
                                    }
                                }
                                else
                                {
                                    this.FieldView.FieldSource.List = new FieldList(this.DisplayedField.Model);
                                    this.FieldView.ZoomBestFit();
                                }
                            }
                            else
                            {
                                // Multi mode shows every field's model at once and zooms the
                                // gallery to fit all of them.
                                this.FieldView.FieldSource.List = new FieldList(
                                    this.fields.Select(vm => vm.Model).ToList());
                                this.FieldView.Gallery.ZoomToAll(true);
                            }

                            // Runs after every branch, so the fields now in the viewer end up
                            // selected.
                            this.FieldView.SelectAllFovs();
                        }
                    }

                    this.OnPropertyChanged(SingleFovDisplayModeKey);
                }
            }
        }

        FieldViewerViewModel fieldView;
        public FieldViewerViewModel FieldView
        {
            get
            {
                return this.fieldView;
            }
            set
            {
                if(this.fieldView != value)
                {
                    this.fieldView = value;
                    this.OnPropertyChanged(FieldViewKey);
                }
            }
        }

        #endregion// Fields

        #region Position

        string position = null;
        public string Position
        {
            get
            {
                return this.position;
            }
            private set
            {
                if (this.position != value)
                {
                    this.position = value;
                    this.OnPropertyChanged(PositionKey);
                }
            }
        }

        bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged(IsSelectedKey);

                    // Marking the selected field displayed goes through field_PropertyChanged. In
                    // single mode that makes it the DisplayedField.
                    if(isSelected &&
                        this.SelectedField != null)
                    {
                        this.SelectedField.IsDisplayed = true;
                    }
                }
            }
        }

        #endregion//Position



        #region DishDiameter

        float dishDiameter;
        public float DishDiameter
        {
            get
            {
                return this.dishDiameter;
            }
            set
            {
                if (this.dishDiameter != value)
                {
                    this.dishDiameter = value;
                    this.OnPropertyChanged(DishDiameterKey);
                }
            }
        }
        #endregion// DishDiameter

        public bool HasMultipleFovs
        {
            get
            {
                // fields is created in the constructor, so this is valid from construction on.
                return this.fields.Count > 1;
            }
        }

        #region Commands

        GalaSoft.MvvmLight.Command.RelayCommand exportSelectedCommand;
        public GalaSoft.MvvmLight.Command.RelayCommand ExportSelectedCommand
        {
            get
            {
                return this.exportSelectedCommand;
            }
            private set
            {
                this.exportSelectedCommand = value;
            }
        }

        #endregion// Commands

        #region Construction

        public BioSampleViewModel(string name, string id, string position, float diameter, IEnumerable<Field> fieldSet, Vessel vessel)
        {
            // Created before initFields because addField extends this group with every field's
            // channels.
            this.channelGroup = new ChannelGroupViewModel();

            this.Name = name;
            this.Position = position;
            ID = id;
            this.DishDiameter = diameter;

            this.initFields(fieldSet, vessel);
            // Created after the fields exist. The SelectedField setter calls
            // RaiseCanExecuteChanged on this command, so the selection must not change before this
            // line.
            this.exportSelectedCommand = new RelayCommand(this.ExportSelected, () => this.SelectedField != null);
        }

        void initFields(IEnumerable<Field> fieldSet, Vessel vessel)
        {
            this.fields = new ObservableCollection<SampleFieldViewModel>();
            this.readonlyFields = new ReadOnlyObservableCollection<SampleFieldViewModel>(this.fields);

            List<SampleFieldViewModel> defaultFieldSet = new List<SampleFieldViewModel>(
                fieldSet.Select(f => new SampleFieldViewModel(f, vessel)));


            // For each group, holds the distinct field positions in the order they are first seen.
            Dictionary<string, List<Point>> typeToPoints = new Dictionary<string, List<Point>>();
            foreach (var field in defaultFieldSet)
            {
                if (false == typeToPoints.ContainsKey(field.Group))
                {
                    typeToPoints[field.Group] = new List<Point>();
                }

                Point point = new Point(field.PositionX, field.PositionY);

                var points = typeToPoints[field.Group];
                // Fields at the same position in a group share one entry, so they get the same
                // Position number.
                if (false == points.Contains(point))
                {
                    points.Add(point);
                }
            }

            // Groups are listed in first-seen order.
            List<string> groups = new List<string>(defaultFieldSet.Select(vm => vm.Group).Distinct());
            // Groups are sorted in reverse first-seen order, then by the first-seen order of each
            // field's position within its group. Example: A(0,0), B(5,5), A(1,1) sort to B(5,5),
            // A(0,0), A(1,1).
            var sortedFieldSet = (from field in defaultFieldSet orderby groups.IndexOf(field.Group) descending, 
                                     typeToPoints[field.Group].IndexOf(new Point(field.PositionX, field.PositionY)) ascending
                                  select field);

            foreach (var field in sortedFieldSet)
            {
                // Position is 1-based within the group. In the example above, B(5,5) gets 1,
                // A(0,0) gets 1 and A(1,1) gets 2.
                field.Position = typeToPoints[field.Group].IndexOf(new Point(field.PositionX, field.PositionY)) + 1;
                this.addField(field);
            }
        }

        void addField(SampleFieldViewModel field)
        {
            this.fields.Add(field);
            field.PropertyChanged += this.field_PropertyChanged;
            // The new field's channels are merged into the shared group. Then every field,
            // including ones added earlier, is extended with the group, so all fields carry
            // channels found in later fields.
            foreach (DravoNia.Imaging.Image channel in field.Model.Channels)
            {
                this.channelGroup.Extend(channel);
            }

            foreach (SampleFieldViewModel current in this.Fields)
            {
                current.Channels.Extend(this.ChannelGroup);
            }
        }

        #endregion// Construction

        bool isValidSelection(int index)
        {
            return index > -1 && index < this.fields.Count;
        }

        public void ExportSelected()
        {
            if (this.SelectedField != null)
            {
                // Matches on magnification and field type. The selected field itself is included.
                var fields = this.Fields.Where(field => field.Magnification == this.SelectedField.Magnification &&
                                                        field.FieldType == this.SelectedField.FieldType);

                var list = new FieldList();
                foreach (var field in fields)
                {
                    var f = field.Model;

                    // The shared model is renamed in place. For example, magnification 10,
                    // Position "B3", x 42, y 7 gives "plate 10xB3_x00042_y00007".
                    f.Name = string.Format("plate {0}x{1}_x{2:00000}_y{3:00000}",
                                           field.Magnification, this.Position, field.PositionX, field.PositionY);
                    if (f.Tags.Contains("vessel type name"))
                    {
                        f.Tags.Remove("vessel type name");
                    }
                    list.Fields.Add(f);
                }

                list.Name = string.Format("{0}x_{1}", this.SelectedField.Magnification, this.SelectedField.FieldType.ToHumanString());

                // The list is imported into the owner of the selected field's model.
                this.SelectedField.Model.Owner.Import(list);
            }
        }

        void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SampleFieldViewModel field = (SampleFieldViewModel)sender;

            switch (e.PropertyName)
            {
                case "IsDisplayed":
                    // Display toggles are ignored outside single mode, where all fields are shown.
                    if (!this.SingleFovDisplayMode)
                    {
                        return;
                    }

                    if (field.IsDisplayed)
                    {
                        // The new field is made displayed before the old one is hidden. The old
                        // field's IsDisplayed=false event then no longer matches DisplayedField
                        // and is ignored.
                        var cached = this.DisplayedField;

                        this.DisplayedField = field;
                        if (cached != null &&
                            cached != field)
                        {
                            cached.IsDisplayed = false;
                        }
                    }
                    else if (this.DisplayedField == field)
                    {
                        // A field is hidden only if it is the currently displayed one. Other
                        // fields turning off leave the display alone.
                        this.DisplayedField = null;
                    }
                    break;

                case IsSelectedKey:
                    if (field.IsSelected)
                    {
                        var cached = this.SelectedField;

                        this.SelectedField = field;
                        // The same order as for display applies: SelectedField already points to
                        // the new field, so the old field's deselect event does nothing.
                        if (cached != null)
                        {
                            cached.IsSelected = false;
                        }

                        if (this.SingleFovDisplayMode)
                        {
                            this.SelectedField.IsDisplayed = true;
                        }
                        else
                        {
                            // In multi mode all fields are already shown, so only the viewer's
                            // selected model is moved.
                            this.fieldView.SelectedFieldModel = field.Model;
                        }
                    }
                    else if (field == this.SelectedField)
                    {
                        // Hiding the field before clearing the selection lets the IsDisplayed
                        // branch clear DisplayedField.
                        if (this.SingleFovDisplayMode)
                        {
                            this.SelectedField.IsDisplayed = false;
                        }
                        this.SelectedField = null; 
                    }
                    break;
            }
        }
    }
}
