/*
 * Code-behind for a WPF panel that lists the gallery's annotations and hosts the annotation tool
 * buttons and a display-unit selector. It binds three buttons to the gallery's line, freehand and
 * angle tools and mirrors the gallery's active tool into ActiveTool. IsCalibrated follows the
 * fields' pixel resolutions through PropertyChanged subscriptions made in the ViewModel setter.
 * Display-unit changes go to every field, and Delete key presses and the clear commands remove
 * annotations. Measurement tools are initialized once, the first time the panel is visible inside
 * a RecognitionFrame that has one.
 */
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using ValbeVio.Presentation.Interfaces;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.SVMeasurement.Objects;

using DravoNia.Imaging.XmlSerializers;
using DravoNia.Imaging.Properties;
using ValbeVio.Presentation.Support;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Interaction logic for AnnotationsPanel.xaml
    /// </summary>
    [Documentation("Annotations Panel", Category = "Controls", Summary = @"Panel that displays all annotations in the current Recognition Frame.

" + ANNOTATIONS_PANEL_EXAMPLE,
        Actions = @"
*Clicking on an annotation will select the annotation.
*If the side panel is open when an annotation tool is selected, the panel should automatically pop to the front, otherwise nothing should happen.", Misc = @"
*This panel resides in the 'Annotations' tab in the recognition frame.
*Any selected regions should become highlighted in the picture."
)]
    [Hotkey(System.ConsoleKey.E, ConsoleModifiers.Alt | ConsoleModifiers.Control, "Brings up the Annotations Panel in the Recognition Frame.", "Recognition Frame")]
    public partial class AnnotationsPanel : UserControl
    {
        /// <summary>
        /// Concatenated into the Documentation attribute's Summary, which is why it has to be a
        /// const.
        /// </summary>
        const string ANNOTATIONS_PANEL_EXAMPLE = @"[[File:Annotations Panel.png]]";

        private FieldGallery galleryView;
        /// <summary>
        /// Guards the one-time measurement tool setup in Grid_IsVisibleChanged.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Each tool button's DataContext is the matching gallery tool, and the ActiveToolChanged
        /// subscription keeps ActiveTool in step from here on.
        /// </summary>
        public AnnotationsPanel(FieldGallery gallery)
        {
            InitializeComponent();
            galleryView = gallery;
            btnLineTool.DataContext = galleryView.ToolBar.GetTool(UIItemID.Annotation_LineTool);
            btnFreehandTool.DataContext = galleryView.ToolBar.GetTool(UIItemID.Annotation_FreehandTool);
            btnAngleTool.DataContext = galleryView.ToolBar.GetTool(UIItemID.Annotation_AngleTool);
            galleryView.ActiveToolChanged += galleryView_ActiveToolChanged;
        }

        public FieldListViewModel ViewModel {
            get { return DataContext as FieldListViewModel; }
            // Unsubscribes from the old fields before replacing DataContext, so they stop calling
            // field_PropertyChanged; only fields present at assignment get subscribed.
            // IsCalibrated becomes true when at least one field has a defined XY unit.
            set {
                if (ViewModel != null)
                {
                    foreach (var @field in ViewModel.Fields) {
                        var vm = (FieldViewModel)@field;
                        vm.PropertyChanged -= field_PropertyChanged;
                    }
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    foreach (var @field in ViewModel.Fields) {
                        var vm = (FieldViewModel)@field;
                        vm.PropertyChanged += field_PropertyChanged;
                    }

                    // Only the XY unit is checked, here and on a later PixelResolution change: the
                    // display units are distances.
                    IsCalibrated = ViewModel.Fields.Any(@field => @field.PixelResolution.XYUnit != DravoNia.Imaging.DistanceUnit.Undefined);
                }
            }
        }

        /// <summary>
        /// Recomputes IsCalibrated when a field's PixelResolution changes; if no field is
        /// calibrated, the unit selector is set back to Pixels.
        /// </summary>
        private void field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "PixelResolution":
                    if (ViewModel != null) {
                        IsCalibrated = ViewModel.Fields.Any(field => field.PixelResolution.XYUnit != DravoNia.Imaging.DistanceUnit.Undefined);
                        if (!IsCalibrated) {
                            cbbDisplayUnit.SelectedValue = DistanceDisplayUnit.Pixels;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public IGalleryTool ActiveTool
        {
            get { return (IGalleryTool)GetValue(ActiveToolProperty); }
            set { SetValue(ActiveToolProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it stays null until the gallery reports a tool.
        /// </summary>
        public static readonly DependencyProperty ActiveToolProperty =
            DependencyProperty.Register("ActiveTool", typeof(IGalleryTool), typeof(AnnotationsPanel));

        public bool IsCalibrated {
            get { return (bool)GetValue(IsCalibratedProperty); }
            private set { SetValue(IsCalibratedProperty, value); }
        }

        /// <summary>
        /// Defaults to false; the private setter means only this panel changes it.
        /// </summary>
        public static readonly DependencyProperty IsCalibratedProperty =
            DependencyProperty.Register("IsCalibrated", typeof(bool), typeof(AnnotationsPanel), new UIPropertyMetadata(false));

        /// <summary>
        /// Builds a sample list with one field holding one angle, one line and one freehand
        /// annotation.
        /// </summary>
        private static FieldListViewModel generateDebugVM()
        {
            var fields = new DravoNia.Imaging.FieldList();
            var field = new DravoNia.Imaging.Field() { Name = "Field Name" };
            field.AddAnnotation(new AngleAnnotation());
            field.AddAnnotation(new LineAnnotation());
            field.AddAnnotation(new FreehandAnnotation());
            fields.Add(field);
            var vm = new FieldListViewModel(fields);
            return vm;
        }

        private void galleryView_ActiveToolChanged(object sender, EventArgs e)
        {
            ActiveTool = galleryView.ActiveTool;
        }

        /// <summary>
        /// Applies the chosen unit to every field, then refreshes the gallery so the drawn
        /// annotations use it. SelectedValue must hold a DistanceDisplayUnit, or the cast throws.
        /// </summary>
        private void cbbDisplayUnit_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ViewModel != null) {
                foreach (var f in ViewModel.Fields) {
                    FieldViewModel field = (FieldViewModel)f;
                    field.DisplayUnit = (DistanceDisplayUnit)cbbDisplayUnit.SelectedValue;
                }

                galleryView.Refresh();
            }
        }

        /// <summary>
        /// Marks the key handled first and clears the flag only when neither Delete branch ran.
        /// Ctrl+Shift+Delete is tested first because plain Delete would otherwise catch it; it
        /// clears every field, while Delete alone removes only the selected annotations. Both edit
        /// the collections directly, not through the action controller that the commands use.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;

            if (e.Key == Key.Delete && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                foreach (var f in ViewModel.Fields) {                   
                    FieldViewModel field = (FieldViewModel)f;
                    field.Annotations.Clear();
                }
                return;
            }

            if (e.Key == Key.Delete) {
                foreach (var f in ViewModel.Fields) {                    
                    FieldViewModel field = (FieldViewModel)f;
                    field.Annotations.RemoveSelected();
                }
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Runs once: on a visibility change where the panel is shown, has a gallery inside a
        /// RecognitionFrame, and that frame has at least one measurement tool; only the first tool
        /// is initialized. If any condition fails, initialized stays false and a later change tries
        /// again.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (!initialized && IsVisible && galleryView != null)
            {
                var recFrame = galleryView.FindForm() as RecognitionFrame;
                if(recFrame!=null)
                {
                    var tools = SVMeasurement.Instance.GetMeasurementTools(recFrame);
                    if(tools.Count>0)
                    {
                        tools[0].InitializeMeasurementTools();
                        initialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// CanExecute starts false and turns true at the first field with any annotation, where the
        /// loop stops.
        /// </summary>
        private void ClearAll_CanExecute(object sender, CanExecuteRoutedEventArgs e) {

            foreach (var f in ViewModel.Fields) {               
                FieldViewModel field = (FieldViewModel)f;

                if (field.Annotations.Count > 0) {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A FieldViewModel parameter clears just that field directly; anything else clears every
        /// field through AnnotationUtil as one action sequence.
        /// </summary>
        private void ClearAllCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (e.Parameter is FieldViewModel) {
                FieldViewModel field = e.Parameter as FieldViewModel;
                field.Annotations.Clear();                
            } else {
                AnnotationUtil.ClearAll(ApplicationStateModel.ActionController, ViewModel);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same test as ClearAll_CanExecute, applied to selected annotations.
        /// </summary>
        private void ClearSelected_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            foreach (IFieldViewModel f in ViewModel.Fields) {
                FieldViewModel field = (FieldViewModel)f;

                if (field.Annotations.SelectedAnnotations.Count > 0) {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors ClearAllCommand_Executed: one field directly, otherwise every field through
        /// AnnotationUtil.
        /// </summary>
        private void ClearSelectedCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (e.Parameter is FieldViewModel) {
                var field = e.Parameter as FieldViewModel;
                field.Annotations.RemoveSelected();                
            } else {
                AnnotationUtil.ClearSelected(ApplicationStateModel.ActionController, ViewModel);
            }

            e.Handled = true;
        }
    }
}
