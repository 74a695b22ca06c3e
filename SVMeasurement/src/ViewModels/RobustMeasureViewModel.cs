/*
 * Ties a channel and mask selection to a recognition frame's active field, keeps a draft
 * measurement plus a list of configured robust measurements, and turns them into data series for
 * each object. HookupEvents stores the frame, refills the channel and mask lists, and subscribes
 * to viewer changes that refill them again. The selection is held both as image references
 * (SelectedChannel, SelectedMask) and as indices (ChannelIndex, MaskIndex); each setter updates
 * the other form's backing field and raises notifications for both. GenerateRobustnessData reads
 * the indices and the measurement list, computes values for each Z/T plane, then hands one series
 * per measurement and object to DataManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.MeasurementOperations;
using ValbeVio.SVMeasurement.Objects;
using ValbeVio.SVMeasurement.Recipes;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.ViewModels
{
    public class RobustMeasureViewModel : ViewModelBase
    {
        #region Constants

        private const int MAX_PERCENTILE = 1;

        private const int MAX_RADIUS = 5;

        /// <summary>
        /// Base for generated measurement names; the number is appended with no space, giving names
        /// such as "Robust Measure3".
        /// </summary>
        private const string DEFAULT_NAME = "Robust Measure";

        #endregion

        #region Dependency Property Keys

        /// <summary>
        /// These keys are the property names passed to OnPropertyChanged, so they must match the
        /// public property names for bindings to refresh.
        /// </summary>
        public const string RecipeKey = "Recipe";

        public const string MeasurementKey = "Measurement";

        public const string SelectedMeasurementKey = "SelectedMeasurement";
        
        public const string MeasurementsKey = "Measurements";

        public const string ChannelsKey = "Channels";

        public const string SelectedChannelKey = "SelectedChannel";

        public const string MasksKey = "Masks";

        public const string SelectedMaskKey = "SelectedMask";

        public const string ChannelIndexKey = "ChannelIndex";

        public const string MaskIndexKey = "MaskIndex";

        public const string MaskIndex1Key = "MaskIndex1";

        public const string MaskIndex2Key = "MaskIndex2";

        public const string UseIndexesKey = "UseIndexes";

        public const string UseReferencesKey = "UseReferences";

        #endregion

        #region Fields

        /// <summary>
        /// Fixed choice list for the view; the Enhancements setter stores nothing, so this list is
        /// the one always exposed.
        /// </summary>
        protected ObservableCollection<RobustMeasurementViewModel.RobustEnhancement> enhancements =
            new ObservableCollection<RobustMeasurementViewModel.RobustEnhancement>()
            {
                RobustMeasurementViewModel.RobustEnhancement.Original,
                RobustMeasurementViewModel.RobustEnhancement.BrightEdge,
                RobustMeasurementViewModel.RobustEnhancement.DarkEdge,
                RobustMeasurementViewModel.RobustEnhancement.BrightSpot,
                RobustMeasurementViewModel.RobustEnhancement.DarkSpot,
                RobustMeasurementViewModel.RobustEnhancement.StandardDeviation
            };

        protected ObservableCollection<RobustMeasurementViewModel.MeasureType> measureTypes =
            new ObservableCollection<RobustMeasurementViewModel.MeasureType>()
            {
                RobustMeasurementViewModel.MeasureType.Percentile,
                RobustMeasurementViewModel.MeasureType.TrimMean
            };

        /// <summary>
        /// Configured measurements; GenerateRobustnessData produces one series per entry, named
        /// after the entry.
        /// </summary>
        protected ObservableCollection<RobustMeasurementViewModel> measurements =
            new ObservableCollection<RobustMeasurementViewModel>();

        protected ObservableCollection<Image> channels = new ObservableCollection<Image>();

        protected ObservableCollection<Image> masks = new ObservableCollection<Image>();

        /// <summary>
        /// Item1 is the channel index and Item2 the mask index within that channel, matching the
        /// argument order of GetMaskFromIndex.
        /// </summary>
        protected Tuple<int, int> maskIndex = new Tuple<int, int>(0, 0);

        /// <summary>
        /// Frame whose viewer events are subscribed and whose active field supplies channels, masks
        /// and objects; HookupEvents sets it and UnhookEvents does not clear it.
        /// </summary>
        private RecognitionFrame prevFrame;

        protected RobustMeasurementRecipe recipe;

        protected RobustMeasurementViewModel measurement;

        protected RobustMeasurementViewModel selectedMeasurement;

        protected Image selectedChannel;

        protected Image selectedMask;

        protected int channelIndex;

        protected bool useIndexes;

        #endregion Fields

        #region Properties

        #region Observable

        public ObservableCollection<RobustMeasurementViewModel.RobustEnhancement> Enhancements
        {
            get { return enhancements; }
            // The empty private setter discards any value, so the enhancement list cannot be
            // replaced.
            private set { }
        }

        public ObservableCollection<RobustMeasurementViewModel.MeasureType> MeasureTypes
        {
            get { return measureTypes; }
            private set { }
        }

        /// <summary>
        /// Object which contains recipe parameters for the Robust Measurement.
        /// </summary>
        public RobustMeasurementRecipe Recipe
        {
            get
            {
                return recipe;
            }
            set
            {
                if (recipe != value)
                {
                    recipe = value;
                    OnPropertyChanged(RecipeKey);
                }
            }
        }

        /// <summary>
        /// The current measurement to add to the list of all measurements.
        /// </summary>
        public RobustMeasurementViewModel Measurement
        {
            get
            {
                return measurement;
            }
            set
            {
                if (measurement != value)
                {
                    measurement = value;
                    OnPropertyChanged(MeasurementKey);
                }
            }
        }

        /// <summary>
        /// The currently selected measurement.
        /// </summary>
        public RobustMeasurementViewModel SelectedMeasurement
        {
            get
            {
                return selectedMeasurement;
            }
            set
            {
                if (selectedMeasurement != value)
                {
                    selectedMeasurement = value;
                    OnPropertyChanged(SelectedMeasurementKey);
                }
            }
        }

        /// <summary>
        /// Individual robust measurements that build up the entire list.
        /// </summary>
        public ObservableCollection<RobustMeasurementViewModel> Measurements
        {
            get { return measurements; }
            set
            {
                if (measurements != value)
                {
                    measurements = value;
                    OnPropertyChanged(MeasurementsKey);
                }
            }
        }

        /// <summary>
        /// Collection of channel images.
        /// </summary>
        public ObservableCollection<Image> Channels
        {
            get { return channels; }
            set
            {
                if (channels != value)
                {
                    channels = value;
                    OnPropertyChanged(ChannelsKey);
                }
            }
        }

        /// <summary>
        /// The channel currently being focused.
        /// </summary>
        public Image SelectedChannel
        {
            get
            {
                return selectedChannel;
            }
            set
            {
                if (selectedChannel != value)
                {
                    selectedChannel = value;
                    // The index comes from the image's own field, not from Channels; null maps to
                    // -1, which GetChannelFromIndex turns back into no image.
                    channelIndex = value != null ? value.Field.Channels.IndexOf(value) : -1;
                    OnPropertyChanged(SelectedChannelKey);
                    // Both notifications are raised so views bound to either the image or the
                    // index refresh together.
                    OnPropertyChanged(ChannelIndexKey);
                }
            }
        }

        /// <summary>
        /// Collection of mask images.
        /// </summary>
        public ObservableCollection<Image> Masks
        {
            get { return masks; }
            set
            {
                if (masks != value)
                {
                    masks = value;
                    OnPropertyChanged(MasksKey);
                }
            }
        }

        /// <summary>
        /// The mask currently being focused.
        /// </summary>
        public Image SelectedMask
        {
            get
            {
                return selectedMask;
            }
            set
            {
                if (selectedMask != value)
                {
                    selectedMask = value;
                    // A null mask gives (-1, -1) through GetIndexFromMask; all three index
                    // notifications follow, since MaskIndex1 and MaskIndex2 are read from this
                    // tuple.
                    maskIndex = GetIndexFromMask(value);
                    OnPropertyChanged(SelectedMaskKey);
                    OnPropertyChanged(MaskIndexKey);
                    OnPropertyChanged(MaskIndex1Key);
                    OnPropertyChanged(MaskIndex2Key);
                }
            }
        }

        #endregion

        #region Pure

        public int ChannelIndex
        {
            get { return channelIndex; }
            set
            {
                if (channelIndex != value)
                {
                    channelIndex = value;
                    // Writing the backing field skips SelectedChannel's setter, so the index is
                    // not recomputed from the image; if the index resolves to nothing,
                    // selectedChannel becomes null while channelIndex keeps the value.
                    selectedChannel = GetChannelFromIndex(value);
                    OnPropertyChanged(SelectedChannelKey);
                    OnPropertyChanged(ChannelIndexKey);
                }
            }
        }

        public Tuple<int, int> MaskIndex
        {
            get { return maskIndex; }
            set
            {
                // Tuple does not overload !=, so this compares references; a new tuple with equal
                // values still passes and re-resolves the mask and raises notifications.
                if (maskIndex != value)
                {
                    maskIndex = value;
                    // As with ChannelIndex, the field is written directly so the mask setter does
                    // not recompute the tuple from the image.
                    selectedMask = GetMaskFromIndex(value.Item1, value.Item2);
                    OnPropertyChanged(SelectedMaskKey);
                    OnPropertyChanged(MaskIndexKey);
                    OnPropertyChanged(MaskIndex1Key);
                    OnPropertyChanged(MaskIndex2Key);
                }
            }
        }

        public int MaskIndex1
        {
            get { return MaskIndex.Item1; }
            set
            {
                // This value comparison is the real guard against redundant updates, since the
                // MaskIndex setter compares tuple references.
                if (MaskIndex1 != value)
                {
                    // Builds a new pair keeping the mask part; for example, from (2, 0), setting 3
                    // gives (3, 0) and looks up mask 0 of channel 3.
                    MaskIndex = new Tuple<int, int>(value, MaskIndex2);
                }
            }
        }

        public int MaskIndex2
        {
            get { return MaskIndex.Item2; }
            set
            {
                if (MaskIndex2 != value)
                {
                    MaskIndex = new Tuple<int, int>(MaskIndex1, value);
                }
            }
        }

        public bool UseIndexes
        {
            get { return useIndexes; }
            set
            {
                if (useIndexes != value)
                {
                    useIndexes = value;
                    OnPropertyChanged(UseIndexesKey);
                    OnPropertyChanged(UseReferencesKey);
                }
            }
        }

        /// <summary>
        /// Has no storage of its own and is always the inverse of UseIndexes.
        /// </summary>
        public bool UseReferences
        {
            get { return !UseIndexes; }
            set
            {
                // UseIndexes equal to value means UseReferences differs from value, so only then
                // is the flag flipped, which also raises both notifications.
                if (UseIndexes == value)
                {
                    UseIndexes = !value;
                }
            }
        }

        #endregion

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The list is still empty here, so the first draft is named "Robust Measure1".
        /// </summary>
        public RobustMeasureViewModel()
            : base()
        {
            Measurement = new RobustMeasurementViewModel();
            Measurement.Name = GetNewMeasureName();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Hook up any event handlers to the recognition frame.
        /// </summary>
        public void HookupEvents(RecognitionFrame frame)
        {
            // Unhooking first stops a previously hooked frame from still calling
            // HandleChannelsChanged; prevFrame must be set before InitializeChannelsAndMasks,
            // which reads it. A null frame leaves both lists empty.
            UnhookEvents();
            prevFrame = frame;
            InitializeChannelsAndMasks();

            if (prevFrame != null)
            {
                prevFrame.Viewer.ChannelMaskAdded += HandleChannelsChanged;
                prevFrame.Viewer.ChannelMaskRemoved += HandleChannelsChanged;
                prevFrame.Viewer.ChannelMixChanged += HandleChannelsChanged;
            }
        }

        /// <summary>
        /// Unhook any event handlers to the recognition frame.
        /// </summary>
        public void UnhookEvents()
        {
            if (prevFrame != null)
            {
                prevFrame.Viewer.ChannelMaskAdded -= HandleChannelsChanged;
                prevFrame.Viewer.ChannelMaskRemoved -= HandleChannelsChanged;
                prevFrame.Viewer.ChannelMixChanged -= HandleChannelsChanged;
            }
        }

        /// <summary>
        /// Fills in channel and mask information including selected fields.
        /// </summary>
        protected void InitializeChannelsAndMasks()
        {
            // Clearing the selections first resets the indices to -1 and (-1, -1) and notifies
            // bindings before the lists they point into are emptied.
            SelectedChannel = null;
            Channels.Clear();
            SelectedMask = null;
            Masks.Clear();

            if (prevFrame != null)
            {
                Field fov = prevFrame.ActiveFov;

                if (fov != null && fov.Channels.Count > 0)
                {
                    foreach (Image img in fov.Channels)
                    {
                        Channels.Add(img);
                    }
                    // The first channel becomes the selection; masks are only loaded when the
                    // field has at least one channel.
                    SelectedChannel = Channels[0];

                    if (fov.Masks.Count > 0)
                    {
                        foreach (Image mask in fov.Masks)
                        {
                            Masks.Add(mask);
                        }
                        // The first mask becomes the selection, which also sets MaskIndex from
                        // that mask's position in its field.
                        SelectedMask = Masks[0];
                    }
                }
            }
        }

        #endregion Event Handlers

        #region Command Delegates

        /// <summary>
        /// Adds a robust measurement to the collection.
        /// </summary>
        public void AddMeasurement()
        {
            // The draft object itself is stored, not a copy; a fresh draft replaces it, and its
            // name is computed after the add so the count includes the stored one.
            Measurements.Add(Measurement);
            Measurement = new RobustMeasurementViewModel();
            Measurement.Name = GetNewMeasureName();
        }

        /// <summary>
        /// Adds the given robust measurement to the collection.
        /// </summary>
        public void AddMeasurement(RobustMeasurementViewModel measurementToAdd)
        {
            Measurements.Add(measurementToAdd);
        }

        /// <summary>
        /// Starts from count + 1 and steps up past names already taken; for example, with "Robust
        /// Measure1" and "Robust Measure3" present, the count is 2, so 3 is tried, found taken, and
        /// "Robust Measure4" is returned.
        /// </summary>
        protected string GetNewMeasureName()
        {
            List<RobustMeasurementViewModel> copyOfCollection = new List<RobustMeasurementViewModel>(Measurements);
            int suffix = Measurements.Count + 1;
            while (copyOfCollection.Exists(m => m.Name == DEFAULT_NAME + suffix))
            {
                suffix ++;
            }
            string newMeasureName = DEFAULT_NAME + suffix;
            return newMeasureName;
        }

        /// <summary>
        /// Removes the selected robust measurement to the collection of robust measurements.
        /// </summary>
        public void RemoveMeasurement()
        {
            // Only removes from the list; SelectedMeasurement keeps referring to the removed
            // object.
            if (SelectedMeasurement != null)
            {
                Measurements.Remove(SelectedMeasurement);
            }
        }

        /// <summary>
        /// Copies the settings of the selected measurement into the current measurement.
        /// </summary>
        public void DuplicateMeasurement()
        {
            // Copies the enhancement, ring radii and percentile or trim settings into the draft;
            // the draft keeps its own generated Name, so the two stay distinguishable.
            if (SelectedMeasurement != null)
            {
                Measurement.Enhancement = SelectedMeasurement.Enhancement;

                Measurement.UseRingRatio = SelectedMeasurement.UseRingRatio;
                Measurement.InnerRadius = SelectedMeasurement.InnerRadius;
                Measurement.MiddleRadius = SelectedMeasurement.MiddleRadius;
                Measurement.OuterRadius = SelectedMeasurement.OuterRadius;

                Measurement.UseTrimMean = SelectedMeasurement.UseTrimMean;
                Measurement.UsePercentileRatio = SelectedMeasurement.UsePercentileRatio;
                Measurement.UpperPercentile = SelectedMeasurement.UpperPercentile;
                Measurement.LowerPercentile = SelectedMeasurement.LowerPercentile;
            }
        }

        #endregion Command Delegates

        #region Helpers

        // helper to select the correct channel according to the viewmodel
        private Image GetChannelFromIndex(int channel)
        {
            Image img = null;
            // A negative index returns null without asking the field, which is how the -1 from a
            // cleared selection is handled.
            if (prevFrame != null && channel >= 0)
            {
                Field fov = prevFrame.ActiveFov;
                if (fov != null)
                {
                    img = fov.GetChannel(channel);
                }
            }

            return img;
        }

        // helper to select the correct mask according to the viewmodel
        private Image GetMaskFromIndex(int channel, int mask)
        {
            Image img = null;
            // Only the channel part is checked for a negative value; the mask part is passed to
            // GetMask as is.
            if (prevFrame != null && channel >= 0)
            {
                Field fov = prevFrame.ActiveFov;
                if (fov != null)
                {
                    img = fov.GetMask(channel, mask);
                }
            }

            return img;
        }

        // helper to fill up the viewmodel based on the selected mask
        public Tuple<int, int> GetIndexFromMask(Image mask)
        {
            // Both parts stay -1 unless the lookup writes them through the ref arguments.
            int chan = -1;
            int maskIndex = -1;
            if (mask != null)
            {
                Field fov = mask.Field;
                ImagingUtility.LookupChannelMaskIndices(fov, mask, ref chan, ref maskIndex);
            }
            return new Tuple<int, int>(chan, maskIndex);
        }

        #endregion Helpers

        #region Robust Measure Operations

        /// <summary>
        /// Uses the whole Z/T range of the active field's channel and then reconfigures the frame's
        /// data control so the newly added series are picked up.
        /// </summary>
        public void GenerateRobustnessData()
        {
            if (prevFrame != null)
            {
                GenerateRobustnessData(prevFrame.ActiveFov, this, ZTRange.Infinite);
                prevFrame.DataControl.Reconfigure();
            }
        }

        /// <summary>
        /// Static so any field and range can be processed with a view model's settings; nothing is
        /// added unless the field has objects, the selected channel and mask both resolve, and at
        /// least one measurement exists.
        /// </summary>
        public static void GenerateRobustnessData(Field fov, RobustMeasureViewModel viewModel, ZTRange applyRange)
        {
            if (fov != null)
            {
                IModel[] allFishing = fov.GetPrimaryObjectsArray();

                if (allFishing != null && allFishing.Length > 0)
                {
                    // Keeps trajectory heads and stand-alone objects, so each track is processed
                    // once through its head; positions in this array are the feature indices used
                    // below.
                    Feature[] features = allFishing
                        .Where(ob => ((Feature)ob).IsTrajectoryHead || !((Feature)ob).IsTrajectory)
                        .Cast<Feature>().ToArray();
                    Image img = fov.GetChannel(viewModel.ChannelIndex);
                    Image msk = fov.GetMask(viewModel.MaskIndex.Item1, viewModel.MaskIndex.Item2);
                    // The requested range is clipped to the channel image, and only planes inside
                    // this intersection are computed.
                    ZTRange intersection = applyRange.GetIntersection(img);
                    List<RobustMeasurementViewModel> selected = new List<RobustMeasurementViewModel>(viewModel.Measurements);

                    if (features != null && features.Length > 0 &&
                        img != null && msk != null && selected.Count > 0)
                    {
                        // Grid indexed [z, t] sized from the image; cells outside the intersection
                        // stay null. Each filled cell is read as cell[k][i]: measurement k,
                        // feature i.
                        List<double[]>[,] dictionary = new List<double[]>[img.Depth, img.Span];
                        // Every Z/T plane in the intersection is computed for all features and
                        // measurements before any series is built.
                        for (int t = intersection.T.Min; t <= intersection.T.Max; t++)
                        {
                            for (int z = intersection.Z.Min; z <= intersection.Z.Max; z++)
                            {
                                dictionary[z, t] = RobustMeasurements.GenerateRobustnessData(features, img, msk, selected, z, t);
                            }
                        }

                        for (int i = 0; i < features.Length; i++)
                        {
                            if (features[i].IsTrajectory)
                            {
                                // The track range is clipped to the filled range. If nothing is
                                // left, the track adds no series.
                                ZTRange trackRange = features[i].GetTrackRange().GetIntersection(intersection);
                                if (!trackRange.IsEmpty)
                                {
                                    int ID = DataManager.Instance.GetSampleID(features[i]);
                                    // One slot per time step of the clipped track; for a track
                                    // range T 4..8 there are 5 slots and t = 6 goes to slot 2.
                                    double[] outs = new double[trackRange.T.Count];
                                    // The same outs array is refilled for each measurement, since
                                    // every slot is written before AddSeries is called.
                                    for (int k = 0; k < selected.Count; k++)
                                    {
                                        for (int t = trackRange.T.Min; t <= trackRange.T.Max; t++)
                                        {
                                            Feature pt = features[i].GetTrajectoryPointAt(t);
                                            // Points missing at a time step, or whose Z lies
                                            // outside the filled range, would hit an unfilled
                                            // cell, so they become NaN instead.
                                            if (pt != null && intersection.Intersects(pt.Z, t))
                                            {
                                                // The point's own Z picks the cell, so a track can
                                                // move in depth over time. Only points inside the
                                                // filled range are read.
                                                outs[t - trackRange.T.Min] = dictionary[pt.Z,t][k][i];
                                            }
                                            else
                                            {
                                                outs[t - trackRange.T.Min] = Double.NaN;
                                            }
                                        }
                                        // One series per measurement per track, identified by the
                                        // measurement name and the track's sample ID over the
                                        // clipped range.
                                        DataManager.Instance.AddSeries(selected[k].Name, ID, trackRange, outs, true, DegreeCombo.Empty);
                                    }
                                }
                            }
                            else if (intersection.Intersects(features[i].Z, features[i].T))
                            {
                                // A single-point range at the object's own Z and T; objects
                                // outside the filled range are skipped, so their cell is never
                                // read.
                                ZTRange range = new ZTRange(features[i].Z, features[i].T, features[i].Z, features[i].T, 1, 1);
                                int ID = DataManager.Instance.GetSampleID(features[i]);
                                for (int k = 0; k < selected.Count; k++)
                                {
                                    // Each measurement adds a one-value series read from the cell
                                    // of the object's own plane.
                                    DataManager.Instance.AddSeries(selected[k].Name, ID, range, new Double[] { dictionary[features[i].Z, features[i].T][k][i] }, true, DegreeCombo.Empty);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles updates to the recognition frame.
        /// </summary>
        public void HandleChannelsChanged(object sender, EventArgs e)
        {
            // Sender and arguments are ignored; any viewer change rebuilds both lists, which
            // resets the selection to the first channel and first mask.
            InitializeChannelsAndMasks();
        }

        #endregion

    }
}
