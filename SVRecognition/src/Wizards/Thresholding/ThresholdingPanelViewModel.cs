/*
 * Threshold panel view model for the wizard. Each threshold setting is written to the data model
 * and copied into the field viewer's Gallery, so the images on screen follow every edit. The
 * constructor turns gallery thresholding off, builds the target image from the gallery's selected
 * fields and pushes the current settings into the gallery. A count of teaching fields, changed
 * through the add and remove methods, together with the target image decides whether the controls
 * are enabled.
 */
using System;
using System.Linq;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using System.Windows;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.Wizards.Thresholding
{
    public class ThresholdingPanelViewModel : ThresholdParamsViewModel, IWizardActions
    {
        private bool isShown = true;
        private int fovCount;
        private FieldViewer viewer;
        private bool firstTime;
        public ThresholdingPanelViewModel(ThresholdParams dataModel, FieldViewer view, int totalFovCount, bool firstTime = false)
            : base(dataModel)
        {
            // firstTime is stored before the notification is raised, so the binding reads the new
            // visibility.
            this.firstTime = firstTime;
            this.OnPropertyChanged("IsSupportOrFirstTimeVisibility");

            viewer = view;
            // Gallery thresholding starts off here, whatever DataModel.ThresholdOn holds.
            viewer.Gallery.ThresholdOn = false;

            // With no selected fields TargetImage stays null, which keeps EnableControl false.
            if (viewer.Gallery.SelectedFovs.Count() > 0)
            {
                this.TargetImage = new FieldListSource(new FieldList(viewer.Gallery.SelectedFovs));
            }
            else
            {
                this.TargetImage = null;
            }
            // Must run after viewer is assigned above, since it writes straight to viewer.Gallery.
            this.UpdateThresholdParams();

            fovCount = totalFovCount;
        }

        public bool ToggledThreshold
        {
            get
            {
                return this.DataModel.ThresholdOn;
            }
            [Spec(526)]
            set
            {
                // Only a real change updates the gallery and raises notifications; setting the
                // current value does nothing.
                if (this.DataModel.ThresholdOn != value)
                {
                    this.DataModel.ThresholdOn = value;

                    ToggleThresholding(value);
                    // StatusText is derived from ToggledThreshold, so both are announced together.
                    this.OnPropertyChanged("ToggledThreshold", "StatusText");
                }
            }
        }

        public bool EnableControl
        {
            get
            {
                // Example: a target image with fovCount 0 gives false; one teaching field plus a
                // target image gives true.
                return fovCount > 0 && TargetImage != null;
            }
        }

        public string StatusText
        {
            get
            {
                if (!this.ToggledThreshold)
                {
                    return "Off";
                }
                else
                {
                    return "On";
                }
            }
        }

        public FieldViewer Viewer
        {
            get
            {
                return viewer;
            }
        }

        public void ToggleThresholding(bool toggleTo)
        {
            viewer.Gallery.ThresholdOn = toggleTo;
        }

        /// <summary>
        /// Flips the gallery's own state, not DataModel.ThresholdOn, so ToggledThreshold and
        /// StatusText are neither changed nor announced.
        /// </summary>
        public void ToggleThresholding()
        {
            ToggleThresholding(!viewer.Gallery.ThresholdOn);
        }

        /// <summary>
        /// Copies the limits, both thresholds and the first threshold scale into the gallery; this
        /// assumes ThresholdScales has at least one entry.
        /// </summary>
        private void UpdateThresholdParams()
        {
            viewer.Gallery.UpperThresholdLimit = UpperThresholdMaximum;
            viewer.Gallery.UpperThreshold = this.UpperThreshold;
            viewer.Gallery.LowerThreshold = this.LowerThreshold;
            viewer.Gallery.LowerThresholdLimit = LowerThresholdMinimum;
            viewer.Gallery.ThresholdScale = this.ThresholdScales[0];
        }

        public override void RefreshProperties()
        {
            base.RefreshProperties();
        }

        public bool IsShown
        {
            get
            {
                return isShown;
            }
            set
            {
                if (isShown != value)
                {
                    isShown = value;
                    this.OnPropertyChanged("IsShown");
                }
            }
        }

        public Visibility IsSupportOrFirstTimeVisibility
        {
            get
            {
                // Hidden keeps the element's layout space, while VisibleState below uses
                // Collapsed, which frees it.
                return Settings.IsSupportLicensed || firstTime ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility VisibleState
        {
            get
            {
                return (Settings.IsSupportLicensed || this.DataModel.ThresholdOn) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public override double LowerThreshold
        {
            get
            {
                return model.LowerThreshold;
            }
            set
            {
                if (model.LowerThreshold != value)
                {
                    model.LowerThreshold = value;
                    // The null check skips the gallery for calls made before the constructor
                    // assigns viewer; the model is still updated.
                    if (viewer != null)
                        viewer.Gallery.LowerThreshold = this.LowerThreshold;
                    OnCacheDependentPropertyChanged("LowerThreshold");
                }
            }
        }

        public override double LowerThresholdMinimum
        {
            get
            {
                return lowerThresholdMinimum;
            }
            set
            {
                // The minimum is clamped so it never rises above the current lower threshold: with
                // LowerThreshold 50, setting 80 stores 50.
                value = Math.Min(LowerThreshold, value);
                if (lowerThresholdMinimum != value)
                {
                    lowerThresholdMinimum = value;
                    if (viewer != null)
                        viewer.Gallery.LowerThresholdLimit = LowerThresholdMinimum;
                    OnPropertyChanged("LowerThresholdMinimum");
                }
            }
        }

        public override double UpperThreshold
        {
            get
            {
                return model.UpperThreshold;
            }
            set
            {
                if (model.UpperThreshold != value)
                {
                    model.UpperThreshold = value;
                    if (viewer != null)
                        viewer.Gallery.UpperThreshold = this.UpperThreshold;
                    OnCacheDependentPropertyChanged("UpperThreshold");
                }
            }
        }

        public override double UpperThresholdMaximum
        {
            get
            {
                return uppderThresholdMaximum;
            }
            set
            {
                // The maximum is clamped so it never falls below the current upper threshold: with
                // UpperThreshold 200, setting 150 stores 200.
                value = Math.Max(UpperThreshold, value);
                if (uppderThresholdMaximum != value)
                {
                    uppderThresholdMaximum = value;
                    if (viewer != null)
                        viewer.Gallery.UpperThresholdLimit = UpperThresholdMaximum;
                    OnPropertyChanged("UpperThresholdMaximum");
                }
            }
        }

        public override ThresholdType Type
        {
            get
            {
                return model.ThresholdType;
            }
            set
            {
                if (model.ThresholdType != value)
                {
                    model.ThresholdType = value;
                    if (viewer != null)
                        viewer.Gallery.ThresholdType = this.Type;
                    OnCacheDependentPropertyChanged("Type");
                    // Runs after the new type is stored in the model and in the gallery, so
                    // updateRange works from the new type.
                    updateRange(false);
                }
            }
        }

        public override bool IncludeZeroPixels
        {
            get
            {
                // This maps to the inverse of ExcludeZero.
                return !model.ExcludeZero;
            }
            set
            {
                // ExcludeZero is the inverse of the property, so equal values mean a real change:
                // value true with ExcludeZero true stores ExcludeZero false.
                if (model.ExcludeZero == value)
                {
                    model.ExcludeZero = !value;
                    if (viewer != null)
                    {
                        viewer.Gallery.ExcludeZero = model.ExcludeZero;
                    }
                    OnCacheDependentPropertyChanged("IncludeZeroPixels");
                }
            }
        }

        public override int AdaptiveKernelSize
        {
            get
            {
                return model.AdaptiveKernelSize;
            }
            set
            {
                if (model.AdaptiveKernelSize != value)
                {
                    model.AdaptiveKernelSize = value;
                    if (viewer != null)
                        viewer.Gallery.AdaptiveKernelSize = this.AdaptiveKernelSize;
                    OnCacheDependentPropertyChanged("AdaptiveKernelSize");
                }
            }
        }



        public bool ApplyRecipe(IJobController controller)
        {
            return false;
        }


        public void UpdateActiveFovIndex(int index)
        {
            // The index is not used; the target is rebuilt from whatever the gallery currently has
            // selected.
            this.TargetImage = new FieldListSource(new FieldList(viewer.Gallery.SelectedFovs));

            this.OnPropertyChanged("EnableControl");
        }

        public void RemoveTeachingIndex(int index)
        {
            // Only the teaching count changes here; the index is not used, and EnableControl is
            // announced so the controls re-evaluate.
            fovCount--;
            this.OnPropertyChanged("EnableControl");
        }

        public void AddTeachingIndex(Field fov)
        {
            fovCount++;
            this.OnPropertyChanged("EnableControl");
            // Image bounds are updated from the new field's BasePrecision after the count and
            // enable state change.
            this.UpdateImageBounds(fov.BasePrecision);
        }

        public void WizardFinished()
        {
        }
    }
}
