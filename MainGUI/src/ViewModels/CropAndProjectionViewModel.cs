using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility.Job;
using DravoNia.Imaging.Processors;
using DravoNia.Imaging;
using static FENDEVO.SV3DProjection;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// A view model that acts as a wrapper to a collection of <see cref="ChannelProjectionViewModel"/>.
    /// </summary>
    public class CropAndProjectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Keys for OnPropertyChanged; they must match the property names exactly.
        /// </summary>
        public const string IsInAdvancedModeKey = "IsInAdvancedMode";
        public const string IsCropCheckedKey = "IsCropChecked";
        public const string IsZCropCheckedKey = "IsZCropChecked";
        public const string IsProjectCheckedKey = "IsProjectChecked";
        public const string IsTemplateShownKey = "IsTemplateShown";
        public const string HasZStacksKey = "HasZStacks";
        public const string HasTStacksKey = "HasTStacks";
        public const string SelectedFieldViewModelKey = "SelectedFieldViewModel";
        public const string ProjectionViewModelKey = "ProjectionViewModel";
        public const string IsChannelMatchApplyOnlyKey = "IsChannelMatchApplyOnly";

        private ChannelProjectionViewModel projectionViewModel;
        private FieldViewModel activeFieldVM;
        private bool isChannelMatchApplyOnly = true;
        private bool isInAdvancedMode = true;
        private bool isProjectChecked = true;
        private bool isCropChecked = true;
        private bool isZCropChecked = true;

        /// <summary>
        /// The list of all possible Crop/Projection operations.
        /// </summary>
        public List<ProjectionOperations> CropAndProjectionOperationsList
        {
            get { return Enum.GetValues(typeof(ProjectionOperations)).Cast<ProjectionOperations>().ToList(); }
        }

        /// <summary>
        /// The list of all possible intensity projection operations.
        /// </summary>
        public List<IntensityProjectionOperations> IntensityProjectionOperationsList
        {
            get { return Enum.GetValues(typeof(IntensityProjectionOperations)).Cast<IntensityProjectionOperations>().ToList(); }
        }

        /// <summary>
        /// A collection of <see cref="ChannelProjectionViewModel"/> with one model per channel in the averaged field.
        /// The view model corresponding with the current channel contains the projection values specific to that channel.
        /// </summary>
        public ObservableCollection<ChannelProjectionViewModel> ChannelProjectionViewModels { get; private set; }

        /// <summary>
        /// The list of fields available for cropping and projection.
        /// </summary>
        public ObservableCollection<FieldViewModel> AvailableFields { get; private set; }

        /// <summary>
        /// The currently selected field.
        /// </summary>
        public FieldViewModel SelectedFieldViewModel
        {
            get { return activeFieldVM; }
            set
            {
                if (activeFieldVM != value)
                {
                    activeFieldVM = value;
                    // Throws if the field has no non-RGB channel, because First has no fallback.
                    // This model belongs to the first non-RGB channel and holds the settings for
                    // simple mode and for ApplyCrop.
                    projectionViewModel = new ChannelProjectionViewModel(activeFieldVM.Channels.First(c => !c.IsRGB));

                    // Construct for particular field.  The crop and projection properties are the min, max and default value for this field
                    if (ChannelProjectionViewModels == null)
                    {
                        ChannelProjectionViewModels = new ObservableCollection<ChannelProjectionViewModel>();
                    }
                    else
                    {
                        ChannelProjectionViewModels.Clear();
                    }
                    foreach (ChannelDataItem channel in activeFieldVM.Channels)
                    {
                        // Skipped RGB channels give no view model, so indexes here can differ from
                        // the field's channel indexes when an RGB channel comes first.
                        if (!channel.IsRGB) // Ignore RGB images (combine method is complicated)
                        {
                            ChannelProjectionViewModels.Add(new ChannelProjectionViewModel(channel));
                        }
                    }

                    // HasTStacks and HasZStacks depend on the rebuilt collection, so they are
                    // raised here together with the selection.
                    this.OnPropertyChanged(SelectedFieldViewModelKey, ProjectionViewModelKey, HasTStacksKey, HasZStacksKey);
                }
            }
        }

        /// <summary>
        /// The text used for the dialog checkbox which indicates if cropping will be applied.
        /// </summary>
        public string CropCheckBoxText
        {
            get { return "Crop image in time series."; }
        }

        /// <summary>
        /// The text used for the dialog checkbox which indicates if projection will be applied.
        /// </summary>
        public string ProjectCheckBoxText
        {
            get { return "Crop or project image in Z series."; }
        }

        /// <summary>
        /// Flag which indicates whether Channel matched fields should be the only ones operated on.
        /// </summary>
        public bool IsChannelMatchApplyOnly
        {
            get { return isChannelMatchApplyOnly; }
            set
            {
                if (value != isChannelMatchApplyOnly)
                {
                    isChannelMatchApplyOnly = value;
                    this.OnPropertyChanged(IsChannelMatchApplyOnlyKey);
                }
            }
        }

        /// <summary>
        /// Flag to indicate whether or not the selected field has t stacks
        /// </summary>
        public bool HasTStacks
        {
            get
            {
                bool result = false;
                // True when any channel can crop; an empty collection gives false.
                foreach (ChannelProjectionViewModel model in ChannelProjectionViewModels)
                {
                    if (model.IsAbleToCrop)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Flag to indicate whether or not the selected field has z stacks
        /// </summary>
        public bool HasZStacks
        {
            get
            {
                bool result = false;
                foreach (ChannelProjectionViewModel model in ChannelProjectionViewModels)
                {
                    if (model.IsAbleToProject)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The <see cref="ChannelProjectionViewModel"/> corresponding to the currently displayed channel.
        /// </summary>
        public ChannelProjectionViewModel ProjectionViewModel
        {
            get { return projectionViewModel; }
        }

        /// <summary>
        /// Flag to indicate whether or not the template is visible
        /// </summary>
        public bool IsTemplateShown
        {
            // The template is shown only when more than one field is available.
            get { return AvailableFields.Count > 1; }
        }

        /// <summary>
        /// Flag to indicate whether or not the data will be displayed in advanced mode.
        /// </summary>
        public bool IsInAdvancedMode
        {
            get { return isInAdvancedMode; }
            set
            {
                if (value != isInAdvancedMode)
                {
                    isInAdvancedMode = value;
                    this.OnPropertyChanged(IsInAdvancedModeKey);
                }
            }
        }

        /// <summary>
        /// Flag to indicate whether or not cropping will occur.
        /// </summary>
        public bool IsCropChecked
        {
            get { return isCropChecked; }
            set
            {
                if (value != isCropChecked)
                {
                    isCropChecked = value;
                    this.OnPropertyChanged(IsCropCheckedKey);
                }
            }
        }

        public bool IsZCropChecked
        {
            get { return isZCropChecked; }
            set
            {
                if (value != isZCropChecked)
                {
                    isZCropChecked = value;
                    this.OnPropertyChanged(IsZCropCheckedKey);
                }
            }
        }

        public bool IsProjectChecked
        {
            get { return isProjectChecked; }
            set
            {
                if (value != isProjectChecked)
                {
                    isProjectChecked = value;
                    this.OnPropertyChanged(IsProjectCheckedKey);
                }
            }
        }

        /// <summary>
        /// Applies the cropping operation to the specified fields.
        /// </summary>
        [Spec(392)]
        [Spec(399)]
        public void ApplyCrop()
        {
            // Loop through all fields, cropping the necessary channels
            foreach (FieldViewModel fieldVM in AvailableFields)
            {
                // The default range covers every z and t of the field; each enabled checkbox
                // replaces only its own axis.
                ZTRange sliceRange = new ZTRange(0, 0, fieldVM.Field.BaseDepth, fieldVM.Field.BaseSpan);
                if (IsCropChecked)
                {
                    // Frame limits are cast to int, which drops any fraction, so 2.7 becomes 2.
                    sliceRange = new ZTRange(sliceRange.Z, new Range((int)(projectionViewModel.LowerTFrameRange), (int)(projectionViewModel.UpperTFrameRange), (int)(projectionViewModel.SelectedTInterval)));
                }

                if (IsZCropChecked)
                {
                    sliceRange = new ZTRange(new Range((int)(projectionViewModel.LowerZFrameRange), (int)(projectionViewModel.UpperZFrameRange), (int)(projectionViewModel.SelectedZInterval)), sliceRange.T);
                }

                // Every available field is cropped with the limits of the first channel of the
                // selected field.
                Field cropField = fieldVM.Field.Crop(sliceRange, true);
                string name = string.Format("{0}_CropRange", cropField.Name);
                // The name is made unique before assignment, so repeated crops of one field do not
                // clash.
                name = ObjectManager.Instance.GetValidName(name, cropField.GetType(), string.Empty);
                ObjectManager.Instance.AssignName(cropField, name);
            }
        }

        /// <summary>
        /// Applies the projection operation to the specified field.
        /// </summary>
        public void ApplyProjection()
        {
            // Progress has two levels: one step per field, then one per channel.
            ProgressJobController controller = new ProgressJobController();

            GlobalOperations.CreateAndLinkProgressDialog(controller, AvailableFields.Count, ChannelProjectionViewModels.Count, "Projecting");

            BackgroundWorker worker = new BackgroundWorker();
            // AbortException from a user cancel is turned into a cancelled result; other
            // exceptions reach RunWorkerCompleted.
            worker.DoWork += (s, a) => { try { BackgroundApplyProjection(controller); } catch (AbortException) { a.Cancel = true; } };
            // Rethrowing here surfaces the worker's error on the thread that completes the worker.
            worker.RunWorkerCompleted += (s, e) => { if (e.Error != null) throw e.Error; };
            worker.RunWorkerAsync();
        }

        private void BackgroundApplyProjection(ProgressJobController controller)
        {
            FieldList projectionResults = new FieldList();
            projectionResults.Name = "Projection Results";
            // Source channels in output order, used afterwards to copy display settings; its order
            // must match the order of the channels inserted into the results.
            List<ChannelDataItem> channels = new List<ChannelDataItem>(); // Keep track of channels that we want to preserve.

            using (IJob job = controller.StartJob(AvailableFields.Count, "Projecting fields"))
            {
                foreach (FieldViewModel fieldVM in AvailableFields)
                {
                    using (IJob innerJob = controller.StartNestedJob(fieldVM.Field.Channels.Count, "Projecting fields"))
                    {
                        // With matching on, a field is only processed when its channel count
                        // equals the number of channel view models, so fields with RGB channels or
                        // other counts are passed over.
                        if (!IsChannelMatchApplyOnly || (IsChannelMatchApplyOnly && (ChannelProjectionViewModels.Count == fieldVM.Field.Channels.Count)))
                        {
                            Field projectionField = new Field();
                            projectionField.BaseRes = fieldVM.Field.BaseRes;
                            projectionField.Name = String.Format("{0} - Projected", fieldVM.FieldName);

                            if (IsProjectChecked)
                            {
                                Sv3D project = new Sv3D();
                                if (IsInAdvancedMode)
                                {
                                    // Advanced mode pairs view model i with channel i, so each
                                    // channel gets its own operation and z range.
                                    for (int i = 0; i < ChannelProjectionViewModels.Count && i < fieldVM.Field.Channels.Count; ++i)
                                    {
                                        ChannelProjectionViewModel channelVM = ChannelProjectionViewModels[i];
                                        Image channel = fieldVM.Field.Channels[i] as Image;
                                        ProcessChannel(project, projectionField, channel, channelVM.SelectedOperation, channelVM.SelectedIntensityOperation, (int)channelVM.LowerZFrameProjectionRange, (int)channelVM.UpperZFrameProjectionRange, (int)channelVM.SelectedZProjectionInterval);
                                        if (channelVM.SelectedOperation != ProjectionOperations.Remove_Channel)
                                        {
                                            channels.Add(fieldVM.GetChannel(i));
                                        }

                                        innerJob.Advance();
                                        innerJob.AbortThrow();
                                    }

                                    // If there are channels that weren't available within the advanced channels, then they must be appeneded as-is
                                    for (int i = ChannelProjectionViewModels.Count; i < fieldVM.Field.Channels.Count; ++i)
                                    {
                                        Image channel = fieldVM.Field.Channels[i] as Image;
                                        projectionField.InsertChannel(channel, projectionField.Channels.Count + 1, channel.Name);
                                        channels.Add(fieldVM.GetChannel(i));
                                    }
                                }
                                else
                                {
                                    // Simple mode applies the single ProjectionViewModel settings
                                    // to every channel.
                                    List<Image> channels2 = fieldVM.Field.Channels.Cast<Image>().ToList();
                                    foreach (Image channel in channels2)
                                    {
                                        ProcessChannel(project, projectionField, channel, this.ProjectionViewModel.SelectedOperation, this.ProjectionViewModel.SelectedIntensityOperation, (int)this.ProjectionViewModel.LowerZFrameProjectionRange, (int)this.ProjectionViewModel.UpperZFrameProjectionRange, (int)this.ProjectionViewModel.SelectedZProjectionInterval);
                                        if (ProjectionViewModel.SelectedOperation != ProjectionOperations.Remove_Channel)
                                        {
                                            // IndexOf gives the first match, so a channel listed
                                            // twice maps to its first position.
                                            channels.Add(fieldVM.GetChannel(channels2.IndexOf(channel)));
                                        }

                                        innerJob.Advance();
                                        innerJob.AbortThrow();
                                    }
                                }

                                // Check for all channels being same depth
                                bool allChannelsAreSameDepth = projectionField.ChannelsAndMasks.All(image => image.Depth == 1 || image.IsFixedZ);
                                if (allChannelsAreSameDepth)
                                {
                                    foreach (Image channel in projectionField.ChannelsAndMasks)
                                    {
                                        channel.Depth = 1;
                                    }
                                }

                                // If only one is logged, send singular, not multiple.
                                if (AvailableFields.Count == 1)
                                {
                                    ObjectManager.Instance.Import(projectionField);
                                    FieldViewModel newFieldVM = ApplicationStateModel.ViewModelManager.GetFieldViewModel(projectionField);
                                    // Display settings are copied on the UI thread through Invoke,
                                    // because view models belong to it.
                                    Action action = () =>
                                        {
                                            // Make sure to keep brightness and contrast information from channels that were kept.
                                            // At this point, field vms and fields are of same size because they are one-to-one.
                                            // The channel setting is a cloned setting, so that the projected image does not share the same settings
                                            int channelCount = newFieldVM.Channels.Count > 0 && newFieldVM.Channels.First().IsRGB ? newFieldVM.Channels.Count - 1 : newFieldVM.Channels.Count;
                                            for (int i = 0; i < channelCount; i++)
                                            {
                                                newFieldVM.GetChannel(i).CopyDisplaySettings(channels[i]);
                                            }
                                        };

                                    MainForm.Instance.Invoke(action);

                                }
                                else
                                {
                                    projectionResults.Add(projectionField);
                                }
                            }
                        }
                    }
                    // Advances even for skipped fields, so the overall progress still reaches its
                    // total.
                    job.Advance();
                    job.AbortThrow();
                }
            }

            // send the group all at once
            if (AvailableFields.Count > 1)
            {
                ObjectManager.Instance.Import(projectionResults);
                MainForm.Instance.Invoke(new Action(() =>
                    {
                        // One shared index walks the flat channels list across all result fields
                        // in insertion order; it depends on each field adding exactly channelCount
                        // entries.
                        int iIndex = 0;
                        // Make sure to keep brightness and contrast information from channels that were kept.
                        // At this point, field vms and fields are of same size because they are one-to-one.
                        // The channel setting is a cloned setting, so that the projected image does not share the same settings
                        for (int i = 0; i < projectionResults.Fields.Count; ++i)
                        {
                            FieldViewModel fVM = ApplicationStateModel.ViewModelManager.GetFieldViewModel(projectionResults.Fields[i]);
                            int channelCount = fVM.Channels.Count > 0 && fVM.Channels.First().IsRGB ? fVM.Channels.Count - 1 : fVM.Channels.Count;
                            for (int j = 0; j < channelCount; j++)
                            {
                                fVM.GetChannel(j).CopyDisplaySettings(channels[iIndex]);
                                ++iIndex;
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Adds the result of one operation on one channel to field. Remove_Channel, and any
        /// unknown value, adds nothing.
        /// </summary>
        private void ProcessChannel(Sv3D sv3d, Field field, Image channel, ProjectionOperations operation, IntensityProjectionOperations intensityOperation, int startFrame, int endFrame, int interval)
        {
            switch (operation)
            {
                case ProjectionOperations.Intensity_Projection:
                    switch (intensityOperation)
                    {
                        case IntensityProjectionOperations.Max:
                            Range maxRange = new Range(startFrame, endFrame, interval);
                            // The output image copies the source size and precision; IsFixedZ
                            // marks it as a single projected plane.
                            Image maxChannel = new Image(field, channel.Width, channel.Height, channel.Depth, channel.Span, channel.Precision);
                            maxChannel.IsFixedZ = true;
                            GlobalOperations.MipProjection(SV3DProjectionFunction.MaxIP, channel, maxRange, maxChannel, ref field);
                            break;
                        case IntensityProjectionOperations.Mean:
                            Range meanRange = new Range(startFrame, endFrame, interval);
                            Image meanChannel = new Image(field, channel.Width, channel.Height, channel.Depth, channel.Span, channel.Precision);
                            meanChannel.IsFixedZ = true;
                            GlobalOperations.MipProjection(SV3DProjectionFunction.AverageIP, channel, meanRange, meanChannel, ref field);
                            break;
                        case IntensityProjectionOperations.Median:
                            Range medianRange = new Range(startFrame, endFrame, interval);
                            Image medianChannel = new Image(field, channel.Width, channel.Height, channel.Depth, channel.Span, channel.Precision);
                            medianChannel.IsFixedZ = true;
                            GlobalOperations.MipProjection(SV3DProjectionFunction.MedianIP, channel, medianRange, medianChannel, ref field);
                            break;
                        case IntensityProjectionOperations.Min:
                            Range minRange = new Range(startFrame, endFrame, interval);
                            Image minChannel = new Image(field, channel.Width, channel.Height, channel.Depth, channel.Span, channel.Precision);
                            minChannel.IsFixedZ = true;
                            GlobalOperations.MipProjection(SV3DProjectionFunction.MinIP, channel, minRange, minChannel, ref field);
                            break;
                    }
                    break;
                case ProjectionOperations.Extract_Frame:
                    // Extract_Frame takes only endFrame as its z slice and keeps every time point;
                    // startFrame and interval are unused.
                    Image extractChannel = channel.Clone(new ZTRange(new Range(endFrame, endFrame), new Range(0, channel.TLen)), false);
                    extractChannel.IsFixedZ = true;
                    field.InsertChannel(extractChannel, field.Channels.Count + 1, channel.Name);
                    break;
                case ProjectionOperations.Keep_Channel:
                    // Keep_Channel inserts a full clone so the result does not share data with the
                    // source image.
                    Image keepChannel = channel.Clone(true, true);
                    field.InsertChannel(keepChannel, field.Channels.Count + 1, channel.Name);
                    break;
                default: // Remove channel
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CropAndProjectionViewModel"/> class.
        /// </summary>
        /// <param name="fieldVMs">The fields used for initialization.</param>
        public CropAndProjectionViewModel(List<FieldViewModel> fieldVMs)
        {
            AvailableFields = new ObservableCollection<FieldViewModel>(fieldVMs);
            // Requires at least one field; First throws on an empty list. Selecting builds the
            // channel view models before the flags below are raised.
            this.SelectedFieldViewModel = AvailableFields.First();

            this.OnPropertyChanged(HasZStacksKey, HasTStacksKey, IsTemplateShownKey);
        }
    }
}
