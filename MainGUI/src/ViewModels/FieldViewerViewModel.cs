/*
 * Holds the state a field viewer binds to: the fields of the current list as field view models,
 * which of them are selected, the view mode, the LUT switch, zoom and calibration, each change
 * announced through OnPropertyChanged. Field lists arrive through a FieldListSource, and a change
 * of its List rebuilds the selection. The gallery, when one is given, is linked back to this view
 * model and supplies the zoom factor. Selection changes can be batched with GetLockScope, which
 * holds back the selection notices until the last open scope is disposed. Dispose detaches the
 * handlers attached in the constructor and disposes the tool bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// View model of a field viewer: the field list shown, the selected fields, the view mode,
    /// zoom and calibration that the viewer, its bars and its frame follow through
    /// PropertyChanged. Written from its callers.
    /// </summary>
    public class FieldViewerViewModel : ViewModelBase, IDisposable
    {
        private readonly DisplayModel displayModel;
        private readonly Action<RectangleF> zoomToRect;
        private readonly Action clearMappings;
        private readonly FieldGallery gallery;
        private readonly IFieldListSource fieldSource;
        private readonly ToolBarSetViewModel toolBar;
        /// <summary>
        /// Local cache of field view models, used only when ApplicationStateModel has no
        /// ViewModelManager; nothing in this class removes its entries.
        /// </summary>
        private readonly Dictionary<Field, FieldViewModel> fieldVMs = new Dictionary<Field, FieldViewModel>();
        /// <summary>
        /// Created on first read of ChannelMaskController.
        /// </summary>
        private ChannelMaskDisplayController channelMaskController;

        /// <summary>
        /// Selected fields in the order SetSelection received them. The list is replaced rather
        /// than changed in place, so SetSelection can compare it with the new one.
        /// </summary>
        private List<Field> selected = new List<Field>();
        /// <summary>
        /// Number of lock scopes not yet disposed; while it is above zero, selection notices are
        /// held back.
        /// </summary>
        private int lockCount;
        /// <summary>
        /// Set when the selection changed under a lock, so that the last LockScope.Dispose raises
        /// the notices once for every change made meanwhile.
        /// </summary>
        private bool selectionPending;

        private ViewMode viewMode;
        private bool isChartTabOpen, isPreviewing;
        private FieldViewer.CombinedChannelMode_e combinedChannelMode;
        private string locationText = "", statusText = "", hoveredImage = "";
        private VolumeRendererViewModel volumeViewModel;

        private DistanceUnit xyUnit;
        /// <summary>
        /// The scales start at 1, so a viewer with no calibration set shows plain pixel and frame
        /// values.
        /// </summary>
        private double xyUnitScale = 1, zUnitScale = 1, timeUnitScale = 1;
        private TimeUnit timeUnit;

        public FieldViewerViewModel(DisplayModel displayModel, Action<RectangleF> zoomToRect, Action clearMappings, FieldGallery gallery)
        {
            this.displayModel = displayModel;
            this.zoomToRect = zoomToRect;
            this.clearMappings = clearMappings;
            this.gallery = gallery;
            // Starting from the display model's mode lets the equality check in SetViewMode
            // compare against what the model already shows.
            this.viewMode = displayModel.ViewMode;
            displayModel.EqEnabledChanged += DisplayModel_EqEnabledChanged;
            fieldSource = new FieldListSource();
            fieldSource.PropertyChanged += FieldSource_PropertyChanged;
            toolBar = new ToolBarSetViewModel();
            toolBar.FieldSource = fieldSource;
            // The gallery is optional; without one, Zoom reads 1 and the zoom commands do nothing.
            if (gallery != null)
            {
                // The gallery's ReInit reads SelectedFields through this link to copy the
                // selection.
                gallery.ViewModel = this;
                gallery.ScaleFactorChanged += Gallery_ScaleFactorChanged;
            }
        }

        public void Dispose()
        {
            fieldSource.PropertyChanged -= FieldSource_PropertyChanged;
            displayModel.EqEnabledChanged -= DisplayModel_EqEnabledChanged;
            if (gallery != null)
                gallery.ScaleFactorChanged -= Gallery_ScaleFactorChanged;
            toolBar.Dispose();
        }

        private void DisplayModel_EqEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsLutOn));
        }

        private void Gallery_ScaleFactorChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Zoom));
        }

        private void FieldSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the list itself matters; other property changes of the source are
            // ignored.
            if (e.PropertyName != nameof(IFieldListSource.List))
                return;
            // A new list keeps the selected fields that are still in it, else selects its first field.
            List<Field> fields = CurrentFields();
            // Keeps the previous order. Example: selection [B, D] and new list [A, B, C] gives
            // [B]; new list [X, Y] gives [X]; an empty list gives no selection.
            List<Field> keep = selected.Where(fields.Contains).ToList();
            if (keep.Count == 0 && fields.Count > 0)
                keep.Add(fields[0]);
            SetSelection(keep);
            // Fields, FieldCount, HasZ and HasT are computed on every read, so raising their
            // notices is all that a new list needs.
            OnPropertyChanged(nameof(Fields), nameof(FieldCount), nameof(HasZ), nameof(HasT));
        }

        private List<Field> CurrentFields()
        {
            FieldList list = fieldSource.List;
            // A null list reads as empty. Each call returns a fresh copy, so callers may keep or
            // change it without touching the source.
            return list == null ? new List<Field>() : list.Fields.ToList();
        }

        private FieldViewModel GetFieldViewModel(Field field)
        {
            // When the application-wide manager exists it supplies the view model and the local
            // cache is bypassed.
            if (ApplicationStateModel.ViewModelManager != null)
                return ApplicationStateModel.ViewModelManager.GetFieldViewModel(field);
            FieldViewModel vm;
            if (!fieldVMs.TryGetValue(field, out vm))
                fieldVMs[field] = vm = new FieldViewModel(field);
            return vm;
        }

        #region Models

        public DisplayModel DisplayModel { get { return displayModel; } }
        public FieldGallery Gallery { get { return gallery; } }
        public IFieldListSource FieldSource { get { return fieldSource; } }
        public ToolBarSetViewModel ToolBar { get { return toolBar; } }

        /// <summary>Mask frames edited in the gallery that are to be measured again (RalnoTec's mask edit tool).</summary>
        public List<EditedTimeframe> EditedTimeframes { get; set; } = new List<EditedTimeframe>();

        public ChannelMaskDisplayController ChannelMaskController
        {
            get { return channelMaskController ?? (channelMaskController = new ChannelMaskDisplayController(this)); }
        }

        public VolumeRendererViewModel VolumeViewModel
        {
            get { return volumeViewModel; }
            set { if (volumeViewModel != value) { volumeViewModel = value; OnPropertyChanged(nameof(VolumeViewModel)); } }
        }

        #endregion

        #region Fields and selection

        /// <summary>
        /// Builds a new list of view models on each read, one lookup per field of the list.
        /// </summary>
        public IEnumerable<FieldViewModel> Fields { get { return CurrentFields().Select(GetFieldViewModel).ToList(); } }
        public int FieldCount { get { return CurrentFields().Count; } }

        public IEnumerable<FieldViewModel> SelectedFields { get { return selected.Select(GetFieldViewModel).ToList(); } }

        /// <summary>The first selected field, null when none is selected.</summary>
        public FieldViewModel SelectedField
        {
            get { return selected.Count == 0 ? null : GetFieldViewModel(selected[0]); }
        }

        /// <summary>Selects one field of the list (no selection when it is not in the list).</summary>
        public Field SelectedFieldModel
        {
            get { return selected.Count == 0 ? null : selected[0]; }
            // Null, or a field that is not in the current list, clears the selection.
            set { SetSelection(value != null && CurrentFields().Contains(value) ? new List<Field> { value } : new List<Field>()); }
        }

        /// <summary>Selects the fields at the given positions of the list; positions outside it are skipped.</summary>
        public void SelectFovs(int[] indexes)
        {
            List<Field> fields = CurrentFields();
            // Example: indexes [2, 0, 2, 5] on three fields select [field 2, field 0]. The 5 is
            // dropped, the repeated 2 is kept once, and the given order stays. A null array clears
            // the selection.
            SetSelection((indexes ?? new int[0]).Where(i => i >= 0 && i < fields.Count).Distinct().Select(i => fields[i]).ToList());
        }

        public void SelectAllFovs()
        {
            SetSelection(CurrentFields());
        }

        private void SetSelection(List<Field> fields)
        {
            // The same fields in the same order raise nothing, but the same fields in another
            // order count as a change.
            if (fields.SequenceEqual(selected))
                return;
            // The new list is stored even under a lock, so the getters show it at once; only the
            // notice waits.
            selected = fields;
            if (lockCount > 0)
            {
                selectionPending = true;
                return;
            }
            OnPropertyChanged(nameof(SelectedFields), nameof(SelectedField), nameof(HasZ), nameof(HasT));
        }

        /// <summary>
        /// Defers the selection notices until the returned scope is disposed, so that several
        /// changes reach the viewer as one.
        /// </summary>
        public IDisposable GetLockScope()
        {
            // Scopes nest: each one raises the count, and only the dispose that brings it back to
            // zero can raise the held notices.
            lockCount++;
            return new LockScope(this);
        }

        private sealed class LockScope : IDisposable
        {
            private FieldViewerViewModel owner;

            public LockScope(FieldViewerViewModel owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                // Clearing owner makes a second Dispose of the same scope a no-op, so the count
                // drops once per scope.
                if (owner == null)
                    return;
                FieldViewerViewModel o = owner;
                owner = null;
                if (--o.lockCount == 0 && o.selectionPending)
                {
                    o.selectionPending = false;
                    o.OnPropertyChanged(nameof(SelectedFields), nameof(SelectedField), nameof(HasZ), nameof(HasT));
                }
            }
        }

        /// <summary>
        /// True when any selected field has more than one plane; false when nothing is selected.
        /// HasT does the same with Span.
        /// </summary>
        public bool HasZ { get { return selected.Any(f => f.Depth > 1); } }
        public bool HasT { get { return selected.Any(f => f.Span > 1); } }

        /// <summary>The composite (RGB) channel is offered when the selected field has more than one channel.</summary>
        public bool IsRGBVisible
        {
            // Enabled always offers the composite. Auto offers it only when the first selected
            // field has more than one channel. Any other mode hides it.
            get { return combinedChannelMode == FieldViewer.CombinedChannelMode_e.Enabled || (combinedChannelMode == FieldViewer.CombinedChannelMode_e.Auto && selected.Count > 0 && selected[0].Channels.Count > 1); }
        }

        public FieldViewer.CombinedChannelMode_e CombinedChannelMode
        {
            get { return combinedChannelMode; }
            set { if (combinedChannelMode != value) { combinedChannelMode = value; OnPropertyChanged(nameof(CombinedChannelMode), nameof(IsRGBVisible)); } }
        }

        #endregion

        #region View state

        public ViewMode ViewMode
        {
            get { return viewMode; }
            set { SetViewMode(value); }
        }

        private readonly HashSet<ViewMode> disabledModes = new HashSet<ViewMode>();

        /// <summary>Makes a view mode unavailable; the viewer leaves it when it is shown.</summary>
        public void DisableViewMode(ViewMode mode)
        {
            disabledModes.Add(mode);
            // The switch to Default goes through SetViewMode, so if Default is also disabled the
            // viewer stays in the disabled mode.
            if (viewMode == mode)
                SetViewMode(ViewMode.Default);
        }

        public void SetViewMode(ViewMode mode)
        {
            // A disabled mode is ignored silently, without a notice or a write to the display
            // model.
            if (disabledModes.Contains(mode))
                return;
            // The display model is written before the equality check, so it is set even when this
            // view model already holds the mode; the notice comes only on a real change.
            displayModel.ViewMode = mode;
            if (viewMode == mode)
                return;
            viewMode = mode;
            OnPropertyChanged(nameof(ViewMode));
        }

        /// <summary>Whether the intensity mappings (LUT) are applied: the display model's EqEnabled.</summary>
        public bool IsLutOn
        {
            get { return displayModel.EqEnabled; }
            // The setter raises nothing itself; the notice arrives through the display model's
            // EqEnabledChanged handler.
            set { displayModel.EqEnabled = value; }
        }

        public bool IsChartTabOpen
        {
            get { return isChartTabOpen; }
            set { if (isChartTabOpen != value) { isChartTabOpen = value; OnPropertyChanged(nameof(IsChartTabOpen)); } }
        }

        public bool IsPreviewing
        {
            get { return isPreviewing; }
            set { if (isPreviewing != value) { isPreviewing = value; OnPropertyChanged(nameof(IsPreviewing)); } }
        }

        public string LocationText
        {
            get { return locationText; }
            set { if (locationText != value) { locationText = value; OnPropertyChanged(nameof(LocationText)); } }
        }

        public string StatusText
        {
            get { return statusText; }
            set { if (statusText != value) { statusText = value; OnPropertyChanged(nameof(StatusText)); } }
        }

        /// <summary>Name of the image under the mouse.</summary>
        public string HoveredImage
        {
            get { return hoveredImage; }
            set { if (hoveredImage != value) { hoveredImage = value; OnPropertyChanged(nameof(HoveredImage)); } }
        }

        #endregion

        #region Zoom

        public float Zoom
        {
            get { return gallery == null ? 1f : gallery.ScaleFactor; }
            set { if (gallery != null) gallery.ScaleFactor = value; }
        }

        public void ZoomIn()
        {
            // Each step multiplies by 1.25, for example 1 becomes 1.25 and then 1.5625; ZoomOut
            // divides by the same factor.
            Zoom = Zoom * 1.25f;
        }

        public void ZoomOut()
        {
            Zoom = Zoom / 1.25f;
        }

        /// <summary>Fits every field of the gallery in the window.</summary>
        public void ZoomBestFit()
        {
            if (gallery != null)
                gallery.ZoomToAll(true);
        }

        /// <summary>Fits the active field in the window.</summary>
        public void ZoomFitToWindow()
        {
            if (gallery != null)
                gallery.ZoomFitToWindow();
        }

        /// <summary>Zooms to a rectangle given in pixels of the field.</summary>
        public void ZoomToRectangle(System.Windows.Rect rect)
        {
            // An empty rectangle is ignored, and the WPF doubles are narrowed to float for the
            // callback.
            if (zoomToRect != null && !rect.IsEmpty)
                zoomToRect(new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height));
        }

        #endregion

        #region Calibration

        public DistanceUnit XYUnit
        {
            get { return xyUnit; }
            set { if (xyUnit != value) { xyUnit = value; OnPropertyChanged(nameof(XYUnit)); } }
        }

        public double XYUnitScale
        {
            get { return xyUnitScale; }
            // The comparison is exact, so a value that differs only by rounding still raises a
            // notice.
            set { if (xyUnitScale != value) { xyUnitScale = value; OnPropertyChanged(nameof(XYUnitScale)); } }
        }

        public double ZUnitScale
        {
            get { return zUnitScale; }
            set { if (zUnitScale != value) { zUnitScale = value; OnPropertyChanged(nameof(ZUnitScale)); } }
        }

        public TimeUnit TimeUnit
        {
            get { return timeUnit; }
            set { if (timeUnit != value) { timeUnit = value; OnPropertyChanged(nameof(TimeUnit)); } }
        }

        public double TimeUnitScale
        {
            get { return timeUnitScale; }
            set { if (timeUnitScale != value) { timeUnitScale = value; OnPropertyChanged(nameof(TimeUnitScale)); } }
        }

        /// <summary>Sets the calibration shown, notifying each value that changed.</summary>
        public void SetCalibration(double xyScale, DistanceUnit xyUnit, double tScale, TimeUnit tUnit)
        {
            // Each setter raises its notice only when its value differs, so values that are
            // unchanged stay silent. ZUnitScale is not part of this call.
            XYUnitScale = xyScale;
            XYUnit = xyUnit;
            TimeUnitScale = tScale;
            TimeUnit = tUnit;
        }

        #endregion
    }
}
