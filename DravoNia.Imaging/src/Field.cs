/*
 * Models one field of view: channel images, mask images and Feature objects, plus annotations,
 * per-track notes and a time-keyed action history. Size, depth, span and precision are computed
 * live as maxima over channels and masks. The cached base values answer only while no image is
 * present, so UpdateDims must run after image changes to keep them and Extent in step.
 * Mask-to-channel assignments and most channel and mask lookups go through ImagingUtility, which
 * keeps List<MaskAssignment> values in Tags. Every copy follows one path: CloneBase, then cloning
 * or cropping each image into an old-to-new map, CopyAssignments rebuilding the tags from that
 * map, then copying and shifting the objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging.History;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Objects;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A field of view: its channels, the masks assigned to them (ImagingUtility keeps the
    /// assignments in the "Masks" tag of each channel, or of the field for the combined channel),
    /// the objects found in it, annotations and action history.
    /// </summary>
    [Model(Name = "FOV")]
    public class Field : FourDimensional, ICloneable, IDisposable, IField, IObjectAnnotationManager
    {
        private FieldImageList channels = new FieldImageList();
        /// <summary>
        /// Every mask of the field sits in this one list; which channel a mask belongs to is held
        /// separately in the assignment tags, and each MaskAssignment records the mask's position
        /// in this list.
        /// </summary>
        private FieldImageList masks = new FieldImageList();
        /// <summary>
        /// A set, so adding a Feature already present changes nothing. Trajectory points are stored
        /// here one by one alongside plain objects, and each track is walked from its head through
        /// Successor links.
        /// </summary>
        private ISet<Feature> objects = new HashSet<Feature>();
        private Dictionary<Guid, List<VolumeObject>> volumeObjects = new Dictionary<Guid, List<VolumeObject>>();
        private List<IAnnotationRegion> annotations = new List<IAnnotationRegion>();
        private List<IMeasurementAnnotationRegion> measurementAnnotations = new List<IMeasurementAnnotationRegion>();
        /// <summary>
        /// Free text keyed by track label; writing a label again replaces its text.
        /// </summary>
        private Dictionary<int, string> trackAnnotations = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by record time; AddActionHistory moves a colliding key forward so records with
        /// equal times are both kept.
        /// </summary>
        private Dictionary<DateTime, ActionHistoryRecord> actionHistory = new Dictionary<DateTime, ActionHistoryRecord>();
        /// <summary>
        /// Fallback dimensions, read only while the field holds no channel or mask; UpdateDims and
        /// CloneBase refill them from the live values.
        /// </summary>
        private Size baseGrid;
        private int baseDepth = 1, baseSpan = 1, basePrecision = 8;
        /// <summary>
        /// Cached range of step lengths between successive track points. velocityObjectCount starts
        /// at -1, so the first ComputeVelocities call can never match it and always computes.
        /// </summary>
        private float lowestVelocity, highestVelocity;
        private bool velocitiesKnown;
        private int velocityObjectCount = -1;

        public Field() { }

        /// <summary>
        /// The calibration is taken from the channel before it is added, so the Extent that
        /// UpdateDims computes uses that channel's resolutions; a null channel leaves an empty
        /// field.
        /// </summary>
        public Field(Image channel) : this()
        {
            if (channel != null)
            {
                this.units = channel.Units;
                AddChannel(channel);
                UpdateDims();
            }
        }

        #region Contents
        [ModelRelation(OneToMany = typeof(Image))]
        public FieldImageList Channels
        {
            get { return channels; }
            // Only a different list raises the event. A null value is stored as an empty list,
            // while the event still reports the null that was passed in.
            set { if (value != channels) { object old = channels; channels = value ?? new FieldImageList(); OnAttributeChanged("Channels", old, value); } }
        }

        /// <summary>
        /// Through the interface, a list that is not a FieldImageList is handed to the
        /// FieldImageList constructor and the result stored.
        /// </summary>
        IList IField.Channels { get { return channels; } set { Channels = value as FieldImageList ?? new FieldImageList(value); } }

        [ModelRelation(OneToMany = typeof(Image))]
        public FieldImageList Masks
        {
            get { return masks; }
            set { if (value != masks) { object old = masks; masks = value ?? new FieldImageList(); OnAttributeChanged("Masks", old, value); } }
        }

        IList IField.Masks { get { return masks; } set { Masks = value as FieldImageList ?? new FieldImageList(value); } }

        [ModelRelation(OneToMany = typeof(Feature))]
        public ISet<Feature> Objects
        {
            get { return objects; }
            // Replacing the whole set marks the velocity range stale, so the next LowestVelocity
            // or HighestVelocity read recomputes it.
            set { if (value != objects) { object old = objects; objects = value ?? new HashSet<Feature>(); velocitiesKnown = false; OnAttributeChanged("Objects", old, value); } }
        }

        /// <summary>
        /// Channels first, then masks, each in list order; unlike the private Images sequence, null
        /// entries are kept here.
        /// </summary>
        public Image[] ChannelsAndMasks => channels.Cast<Image>().Concat(masks.Cast<Image>()).ToArray();

        IImage[] IField.ChannelsAndMasks => ChannelsAndMasks;

        public string[] ChannelNames => channels.Cast<Image>().Select(c => c.Name).ToArray();

        public Dictionary<Guid, List<VolumeObject>> VolumeObjects => volumeObjects;

        public List<IAnnotationRegion> Annotations => annotations;

        public List<IMeasurementAnnotationRegion> MeasurementAnnotations => measurementAnnotations;

        public Dictionary<DateTime, ActionHistoryRecord> ActionHistory => actionHistory;

        public string LoadPath { get; set; }

        public ILoadInfo LoadInfo { get; set; }

        public double FPS { get; set; }

        public bool IsMultiComponent { get; set; }

        /// <summary>
        /// Kept in Tags rather than in a field; a missing tag, or one that is not a bool, reads as
        /// false.
        /// </summary>
        public bool PreviewMappingOn { get { return Tags["PreviewMappingOn"] is bool on && on; } set { Tags["PreviewMappingOn"] = value; } }

        /// <summary>Row-based when any channel keeps its frames by rows.</summary>
        public bool RowBased => channels.Cast<Image>().Any(c => c.RowBased);
        #endregion

        #region Dimensions
        /// <summary>
        /// Channels then masks, with nulls skipped. Each dimension getter below enumerates this
        /// again, so every read walks both lists.
        /// </summary>
        private IEnumerable<Image> Images => channels.Cast<Image>().Concat(masks.Cast<Image>()).Where(i => i != null);

        public Size BaseGrid
        {
            get
            {
                var first = Images.FirstOrDefault();
                // Width and height are maximised separately: a 100x50 channel and a 60x80 mask
                // give a 100x80 grid, a size that neither image has.
                return first != null ? new Size(Images.Max(i => i.Width), Images.Max(i => i.Height)) : baseGrid;
            }
        }

        /// <summary>
        /// The largest depth of any image; with none, the cached baseDepth, which is 1 until
        /// UpdateDims or CloneBase sets it.
        /// </summary>
        public int BaseDepth => Images.Any() ? Images.Max(i => i.Depth) : baseDepth;

        public int BaseSpan => Images.Any() ? Images.Max(i => i.Span) : baseSpan;

        /// <summary>Bits per sample: the largest channel precision, or the value set while there are no channels.</summary>
        public int BasePrecision { get { return channels.Count > 0 ? channels.Max(i => i.Precision) : basePrecision; } set { basePrecision = value; } }

        /// <summary>
        /// Counts T frames only; it equals BaseSpan, not depth times span.
        /// </summary>
        public int FrameCount => BaseSpan;

        /// <summary>
        /// Setting it pushes the resolution into the field and every channel and mask through
        /// ApplyRes; null falls back to FourRes.Default.
        /// </summary>
        public FourRes BaseRes { get { return units; } set { ApplyRes(value ?? FourRes.Default); } }

        /// <summary>The extent of the channels and masks (the one set while there are none).</summary>
        [ModelProperty]
        public override FourSpace Extent
        {
            // Derived from grid size times per-axis resolution; e.g. a 512x512 grid at XRes 0.5
            // gives a width of 256 in the XY unit. The base value stored by the setter is read
            // only while no images exist.
            get { return Images.Any() ? new FourSpace(BaseGrid.Width * units.XRes, BaseGrid.Height * units.YRes, BaseDepth * units.ZRes, BaseSpan * units.TRes) : base.Extent; }
            set { base.Extent = value; }
        }

        /// <summary>Takes the base grid, depth, span and precision from the channels and masks.</summary>
        public void UpdateDims()
        {
            // The live values are copied into the fallback fields first, so the size survives
            // later removal of every image; Extent is then set from those same numbers.
            baseGrid = BaseGrid;
            baseDepth = BaseDepth;
            baseSpan = BaseSpan;
            basePrecision = BasePrecision;
            this.Extent = new FourSpace(baseGrid.Width * units.XRes, baseGrid.Height * units.YRes,
                                        baseDepth * units.ZRes, baseSpan * units.TRes);
        }

        /// <summary>
        /// Each overload replaces only its own axis, keeping the rest of the current FourRes; this
        /// one sets both X and Y resolution and the shared XY unit.
        /// </summary>
        public void SetBaseRes(DistanceUnit unit, double xRes, double yRes)
        {
            ApplyRes(new FourRes(xRes, yRes, units.ZRes, units.TRes, unit, units.ZUnit, units.TUnit));
        }

        public void SetBaseRes(DistanceUnit zUnit, double zRes)
        {
            ApplyRes(new FourRes(units.XRes, units.YRes, zRes, units.TRes, units.XYUnit, zUnit, units.TUnit));
        }

        public void SetBaseRes(TimeUnit tUnit, double tRes)
        {
            ApplyRes(new FourRes(units.XRes, units.YRes, units.ZRes, tRes, units.XYUnit, units.ZUnit, tUnit));
        }

        /// <summary>
        /// Sets the field's own units and then each channel's and mask's, so afterwards all of them
        /// hold the same FourRes.
        /// </summary>
        private void ApplyRes(FourRes res)
        {
            Units = res;
            foreach (Image img in Images) img.Units = res;
        }

        /// <summary>
        /// The position comes from XFloat and YFloat, but the size is the base grid in pixels, not
        /// scaled by resolution.
        /// </summary>
        public RectangleF GetBounds()
        {
            Size grid = BaseGrid;
            return new RectangleF(XFloat, YFloat, grid.Width, grid.Height);
        }

        public bool IsRGB() => ImagingUtility.IsRGB(this);

        /// <summary>Number of frames of the range that lie inside the field, T axis times Z axis.</summary>
        public int GetFramesContainedSansInterval(ZTRange range)
        {
            // Product of the Z count and the T count; e.g. Z 2..10 over a depth of 5 gives 3, an
            // infinite T over a span of 4 gives 4, so 12.
            return GetZFRamesContainedSansInterval(range.Z) * GetTFramesContainedSansInterval(range.T);
        }

        public int GetTFramesContainedSansInterval(Utility.Range t) => CountInside(t, BaseSpan);

        public int GetZFRamesContainedSansInterval(Utility.Range z) => CountInside(z, BaseDepth);

        /// <summary>
        /// Clamps the range to indices 0..count-1 and counts what remains. Empty gives 0, infinite
        /// gives the full count; a range wholly outside, e.g. 7..9 with count 5, gives 4 - 7 + 1 =
        /// -2, raised to 0.
        /// </summary>
        private static int CountInside(Utility.Range r, int count)
        {
            if (r.IsEmpty) return 0;
            if (r.IsInfinite) return count;
            return Math.Max(0, Math.Min(r.Max, count - 1) - Math.Max(r.Min, 0) + 1);
        }
        #endregion

        #region Channels and masks
        public Image GetChannel(int channelIndex) => ImagingUtility.GetChannel(this, channelIndex);

        /// <summary>The channel, made (like channel 0) with any missing ones before it when create is set.</summary>
        public Image GetChannel(int channelIndex, bool create) => ImagingUtility.GetChannel(this, channelIndex, create);

        public Image GetMask(int channelIndex, int maskIndex) => ImagingUtility.GetMask(this, channelIndex, maskIndex);

        /// <summary>The channel's mask, made when missing and create is set (maskIndex is then moved to it).</summary>
        public Image GetMask(int channelIndex, ref int maskIndex, bool create) => ImagingUtility.GetMask(this, channelIndex, ref maskIndex, create);

        /// <summary>The mask at a field-wide index.</summary>
        public Image GetMask(int fovMaskIndex) => fovMaskIndex >= 0 && fovMaskIndex < masks.Count ? masks[fovMaskIndex] as Image : null;

        /// <summary>
        /// Never returns null: a null answer from ImagingUtility becomes an empty array, so callers
        /// such as ChannelBatchRwScope can loop over it directly.
        /// </summary>
        public Image[] GetMasks(int channelIndex) => ImagingUtility.GetMasks(this, channelIndex) ?? new Image[0];

        public int GetMaskCount(int channelIndex) => ImagingUtility.GetMaskCount(this, channelIndex);

        public Image GetMaskChannel(Image mask) => ImagingUtility.GetMaskChannel(this, mask);

        /// <summary>
        /// Both outputs start at -1, so a failed lookup leaves them negative.
        /// </summary>
        public bool LookupChannelMaskIndices(Image image, out int channelIndex, out int maskIndex)
        {
            channelIndex = -1;
            maskIndex = -1;
            return ImagingUtility.LookupChannelMaskIndices(this, image, ref channelIndex, ref maskIndex);
        }

        /// <summary>A new blank channel shaped like the first channel (or the base grid).</summary>
        public Image CreateDefaultChannel()
        {
            // Copies the fixed Z/T flags, location, extent, units and precision from channel 0.
            // With no channels it uses the base grid, depth, span and precision, which then come
            // from any masks or the cached values.
            Image template = channels.Count > 0 ? channels[0] as Image : null;
            Image chan = template != null
                ? new Image(this, template.IsFixedZ, template.IsFixedT, template.Location, template.Extent, template.Units, template.Precision, ImageType.Scalar)
                : new Image(this, BaseGrid.Width, BaseGrid.Height, BaseDepth, BaseSpan, BasePrecision);
            chan.ID = Guid.NewGuid();
            chan.Owner = this.Owner;
            // Named from the current count, so the first one is "Channel 0"; the image is only
            // created here, and AddChannel is what inserts it.
            chan.Name = "Channel " + channels.Count;
            return chan;
        }

        /// <summary>A new blank binary mask shaped like the given channel (or channel 0).</summary>
        public Image CreateDefaultMask(int channelIndex)
        {
            // An index outside the channel list, negative included, falls back to channel 0 as the
            // template; with no channels the base values are used. The mask is always 8-bit
            // Binary.
            Image template = (channelIndex >= 0 && channelIndex < channels.Count ? channels[channelIndex] : channels.Count > 0 ? channels[0] : null) as Image;
            Image mask = template != null
                ? new Image(this, template.IsFixedZ, template.IsFixedT, template.Location, template.Extent, template.Units, 8, ImageType.Binary)
                : new Image(this, BaseGrid.Width, BaseGrid.Height, BaseDepth, BaseSpan, 8) { ImageType = ImageType.Binary };
            mask.ID = Guid.NewGuid();
            mask.Owner = this.Owner;
            // Named from the number of masks that channel already has, so its first mask is "Mask
            // 0".
            mask.Name = "Mask " + ImagingUtility.GetMaskCount(this, channelIndex);
            return mask;
        }

        public Image AddChannel(Image channel)
        {
            // Appends at the end and keeps the channel's own name.
            InsertChannel(channel, channels.Count, channel.Name);
            return channel;
        }

        public Image AddChannel() => AddChannel(CreateDefaultChannel());

        /// <summary>Inserts the channel before the given index (past the end appends).</summary>
        public void InsertChannel(Image channel, int index, string name)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (!string.IsNullOrEmpty(name)) channel.Name = name;
            channel.Field = this;
            // Only the first channel sets the field's calibration, and a channel whose Units is
            // null leaves it as it is.
            if (channels.Count == 0 && channel.Units != null) units = channel.Units;
            // The index is clamped to 0..Count, so -1 inserts first and any index past the end
            // appends.
            channels.Insert(Math.Max(0, Math.Min(index, channels.Count)), channel);
            OnAttributeChanged("Channels", null, channel);
        }

        /// <summary>Removes a channel together with the masks assigned to it.</summary>
        public void RemoveChannel(int channelIndex)
        {
            // An index outside the channel list is ignored without an event.
            if (channelIndex < 0 || channelIndex >= channels.Count) return;
            // Masks go from the last backwards so each deletion leaves the lower channel-local
            // indices valid, and they go before the channel while channelIndex still names it.
            for (int m = GetMaskCount(channelIndex) - 1; m >= 0; m--)
                ImagingUtility.DeleteMask(this, channelIndex, m);
            Image chan = channels[channelIndex] as Image;
            channels.RemoveAt(channelIndex);
            // The removed channel is also passed to its owner's Remove.
            if (chan != null && chan.Owner != null) chan.Owner.Remove(chan);
            OnAttributeChanged("Channels", chan, null);
        }

        /// <summary>Adds the mask to the field and assigns it to the channel (negative: combined channel).</summary>
        public void AddMask(Image mask, int channelIndex)
        {
            // A mask index of -1 appends after the channel's existing assignments.
            InsertMask(mask, channelIndex, -1);
        }

        /// <summary>Assigns the mask to the channel before the channel-local index (negative: last).</summary>
        public void InsertMask(Image mask, int channelIndex, int maskIndex)
        {
            if (mask == null) throw new ArgumentNullException("mask");
            // Only an index past the end is rejected; a negative index reaches GetMaskAssignments
            // and addresses the combined channel, whose list is held in the field's tags.
            if (channelIndex >= channels.Count) throw new ArgumentException("Channel does not exist.");
            mask.Field = this;
            // A mask already in the field is not added twice, so its field-wide index does not
            // change.
            if (!masks.Contains(mask)) masks.Add(mask);
            List<MaskAssignment> assignments = ImagingUtility.GetMaskAssignments(this, channelIndex, true);
            // Any earlier assignment of this mask in the same list is dropped first, so inserting
            // again moves it: with A, B, C and A inserted at 2, the list becomes B, C and then A
            // at min(2, 2).
            assignments.RemoveAll(a => a.Mask == mask);
            int at = maskIndex < 0 ? assignments.Count : Math.Min(maskIndex, assignments.Count);
            assignments.Insert(at, new MaskAssignment(mask, masks.IndexOf(mask)));
            OnAttributeChanged("Masks", null, mask);
        }

        public Image RemoveMask(int channelIndex, int maskIndex)
        {
            // The event fires only when a mask was actually removed.
            Image removed = ImagingUtility.DeleteMask(this, channelIndex, maskIndex);
            if (removed != null) OnAttributeChanged("Masks", removed, null);
            return removed;
        }

        /// <summary>
        /// Deletes from the end of the field-wide list until it is empty, then raises a single
        /// event with null as both the old and the new value.
        /// </summary>
        public void DeleteMasks()
        {
            while (masks.Count > 0) ImagingUtility.DeleteMask(this, masks.Count - 1);
            OnAttributeChanged("Masks", null, null);
        }

        /// <summary>
        /// Raises both the attribute event and a property change for Masks without changing
        /// anything, so listeners refresh.
        /// </summary>
        public void ForceMaskPropertyChanged()
        {
            OnAttributeChanged("Masks", null, masks);
            OnPropertyChanged("Masks");
        }

        public object GetChannelMaskTagObject(int channelIndex, int maskIndex, string tag)
            => ImagingUtility.GetChannelMaskTagObject(this, channelIndex, maskIndex, tag);

        public void SetChannelMaskTagObject(int channelIndex, int maskIndex, string tag, object value, bool createImage = false)
            => ImagingUtility.SetChannelMaskTagObject(this, channelIndex, maskIndex, tag, value, createImage);

        public void SetCombinedChannelMemberStatus(int channelIndex, bool isMember)
            => ImagingUtility.SetCombinedChannelMemberStatus(this, channelIndex, isMember);

        public bool ContainsPosition(int z, int t, int channelIndex, int maskIndex)
            => ImagingUtility.ContainsPosition(this, z, t, channelIndex, maskIndex);

        public Field CopySingleChannelAndMask(int z, int t, int channelIndex, int maskIndex, bool requireMask = false)
            => ImagingUtility.CopySingleChannelAndMask(this, z, t, channelIndex, maskIndex, requireMask);
        #endregion

        #region Objects
        /// <summary>
        /// Null is ignored. Field is set even when the feature is already in the set, but the stale
        /// flag and the event follow only a real addition.
        /// </summary>
        public void AddObject(Feature feature)
        {
            if (feature == null) return;
            feature.Field = this;
            if (objects.Add(feature))
            {
                velocitiesKnown = false;
                OnAttributeChanged("Objects", null, feature);
            }
        }

        public void AddFeature(Feature feature) => AddObject(feature);

        public void RemoveObject(params Feature[] features)
        {
            foreach (Feature f in features)
            {
                // A trajectory goes as a whole, every point of it.
                IEnumerable<Feature> all = f.IsTrajectory ? TrackPoints(f.TrajectoryHead) : new[] { f };
                // For a track, the walk starts at its head, so passing any point removes every
                // point of the track; the points are listed before removal begins.
                foreach (Feature p in all.ToList()) objects.Remove(p);
            }
            velocitiesKnown = false;
            // One event for the whole call, with the passed array as the old value; it fires even
            // when none of the features were present.
            OnAttributeChanged("Objects", features, null);
        }

        public void DeleteObjects()
        {
            // An empty set returns without an event; otherwise the contents are kept in an array
            // before Clear so the event can carry them.
            if (objects.Count == 0) return;
            var old = objects.ToArray();
            objects.Clear();
            velocitiesKnown = false;
            OnAttributeChanged("Objects", old, null);
        }

        private static IEnumerable<Feature> TrackPoints(Feature head)
        {
            // Follows Successor links from the head until one is null, yielding the head first.
            for (Feature p = head; p != null; p = p.Successor) yield return p;
        }

        private static bool AtFrame(Feature f, int z, int t)
        {
            // A negative z or t matches any plane, and fixed Z or T objects match every plane on
            // that axis. Depth and Span below 1 count as 1: an object at T 3 with Span 0 matches t
            // 3 only, with Span 2 it matches 3 and 4.
            bool zIn = f.IsFixedZ || z < 0 || (z >= f.Z && z < f.Z + Math.Max(1, f.Depth));
            bool tIn = f.IsFixedT || t < 0 || (t >= f.T && t < f.T + Math.Max(1, f.Span));
            return zIn && tIn;
        }

        /// <summary>Objects present in plane (z, t); trajectory points only when includeTracks.</summary>
        public HashSet<Feature> GetObjects(int z, int t, bool includeTracks)
        {
            // Without includeTracks every trajectory point is dropped, heads included.
            return new HashSet<Feature>(objects.Where(f => (includeTracks || !f.IsTrajectory) && AtFrame(f, z, t)));
        }

        /// <summary>As GetObjects(z, t, ...), restricted to objects found on the given mask.</summary>
        public HashSet<Feature> GetObjects(Image mask, int z, int t, bool includeTracks)
        {
            var set = GetObjects(z, t, includeTracks);
            // A null mask keeps the plane filter alone; otherwise an object stays only when
            // ImagingUtility returns this same mask instance for it.
            if (mask != null) set.RemoveWhere(f => ImagingUtility.GetFeatureMask(f) != mask);
            return set;
        }

        public Feature[] GetObjectsArray(int z, int t, bool includeTracks) => GetObjects(z, t, includeTracks).ToArray();

        public Feature[] GetObjectsArray(Image mask, int z, int t, bool includeTracks) => GetObjects(mask, z, t, includeTracks).ToArray();

        public HashSet<Feature> GetObjectsByType(FeatureType type)
        {
            // A track counts once, by its head, rather than once per point.
            return new HashSet<Feature>(objects.Where(f => f.Type == type && (!f.IsTrajectory || f.IsTrajectoryHead)));
        }

        /// <summary>
        /// A Feature with a non-null Site is never primary, and of a track only the head is.
        /// </summary>
        private static bool IsPrimary(Feature f) => f.Site == null && (!f.IsTrajectory || f.IsTrajectoryHead);

        private static bool OfType(Feature f, FeatureType? type)
        {
            if (type == null) return true;
            // Trajectory and Object are matched by whether the feature is a track point, not by
            // Type; Track, Marker and MANUAL equal Trajectory, and None equals Object, so they
            // behave the same way here. Other values compare Type exactly.
            if (type == FeatureType.Trajectory) return f.IsTrajectory;
            if (type == FeatureType.Object) return !f.IsTrajectory;
            return f.Type == type;
        }

        /// <summary>Objects owned by no other object; of a trajectory only its head.</summary>
        public HashSet<Feature> GetPrimaryObjects() => new HashSet<Feature>(objects.Where(IsPrimary));

        public HashSet<Feature> GetPrimaryObjects(FeatureType type) => new HashSet<Feature>(objects.Where(f => IsPrimary(f) && OfType(f, type)));

        /// <summary>Primary objects present in the plane; a trajectory counts when one of its points is there.</summary>
        public HashSet<Feature> GetPrimaryObjects(int z, int t, bool includeTracks, FeatureType? type = null)
        {
            var set = new HashSet<Feature>();
            foreach (Feature f in objects)
            {
                if (f.Site != null || !AtFrame(f, z, t)) continue;
                // A point lying in the plane adds its track's head, so several points in one plane
                // still give one entry; the type test runs on the point, not on the head.
                if (f.IsTrajectory) { if (includeTracks && OfType(f, type)) set.Add(f.TrajectoryHead); }
                else if (OfType(f, type)) set.Add(f);
            }
            return set;
        }

        /// <summary>Primary objects with any part inside the Z/T range.</summary>
        public HashSet<Feature> GetPrimaryObjects(ZTRange range, bool includeTracks, FeatureType? type = null)
        {
            var set = new HashSet<Feature>();
            foreach (Feature f in objects)
            {
                // Here each point is tested on its own against the type and the range, and any one
                // that passes brings in its head.
                if (f.Site != null || (f.IsTrajectory && !includeTracks) || !OfType(f, type)) continue;
                // A null or fully infinite range takes everything that passed the filters above.
                if (range == null || range.IsAllInfinite || !range.GetIntersection(f).IsEmpty)
                    set.Add(f.IsTrajectory ? f.TrajectoryHead : f);
            }
            return set;
        }

        public Feature[] GetPrimaryObjectsArray() => GetPrimaryObjects().ToArray();

        /// <summary>
        /// Which primary object comes first depends on the set's enumeration order.
        /// </summary>
        public Feature GetPrimaryObject() => objects.FirstOrDefault(IsPrimary);

        /// <summary>
        /// Contact features are left out even when they are trajectories; HasContactTrajectories
        /// counts them instead.
        /// </summary>
        public bool HasTrajectories => objects.Any(f => f.IsTrajectory && !(f is ContactFeature));

        public bool HasContactTrajectories => objects.Any(f => f is ContactFeature);

        public bool HasConfocalFeatures => objects.Any(f => f is ConfocalFeature);

        public HashSet<Feature> GetTrajectories()
        {
            return new HashSet<Feature>(objects.Where(f => f.IsTrajectoryHead && !(f is ContactFeature)));
        }

        public Feature[] GetTrajectoriesArray() => GetTrajectories().ToArray();

        public Feature GetArbitraryTrajectoryHead() => objects.FirstOrDefault(f => f.IsTrajectoryHead && !(f is ContactFeature));

        public Feature GetArbitraryContactTrajectory() => objects.FirstOrDefault(f => f is ContactFeature);

        public Feature GetArbitraryConfocalFeature() => objects.FirstOrDefault(f => f is ConfocalFeature);

        public List<ConfocalFeature> GetConfocalFeatures(int t)
        {
            // A z of -1 makes AtFrame accept any Z, so only the T test applies.
            return objects.OfType<ConfocalFeature>().Where(f => AtFrame(f, -1, t)).ToList();
        }

        /// <summary>
        /// Tests ConfocalType on every object in the set, track points included.
        /// </summary>
        private HashSet<Feature> Confocal(ConfocalType type) => new HashSet<Feature>(objects.Where(f => f.ConfocalType == type));

        public HashSet<Feature> GetSynapses() => Confocal(ConfocalType.Synapse);

        public HashSet<Feature> GetBoutons() => Confocal(ConfocalType.Bouton);

        public HashSet<Feature> GetNeurons() => Confocal(ConfocalType.Neuron);

        /// <summary>
        /// Splits the objects for saving: plain objects followed by the points of each track in the
        /// order the tracks are saved (each gets a measurement record, as the loader hands one to
        /// each object it reads back), contact trajectories, all of those objects again when any
        /// plain one is not of type Object (else none), and trajectory heads.
        /// </summary>
        public void extractObjectSets(out Feature[] objs, out HashSet<Feature> contacts, out Feature[] genericObjects, out Feature[] tracks)
        {
            // Contacts and tracks both take only heads. objs holds the plain objects, then for
            // each head in tracks order all points reached from it; with plain A, B and a track H
            // to P, objs is A, B, H, P, with A and B in set order.
            contacts = new HashSet<Feature>(objects.Where(f => f is ContactFeature && f.IsTrajectoryHead));
            tracks = objects.Where(f => f.IsTrajectoryHead && !(f is ContactFeature)).ToArray();
            objs = objects.Where(f => !f.IsTrajectory && !(f is ContactFeature)).Concat(tracks.SelectMany(TrackPoints)).ToArray();
            // Only non-trajectory entries are tested; when one is found, genericObjects is the
            // very same array as objs, track points included.
            genericObjects = objs.Any(f => !f.IsTrajectory && f.Type != FeatureType.Object) ? objs : new Feature[0];
        }

        /// <summary>Smallest and largest step length between successive trajectory points.</summary>
        public float LowestVelocity { get { ComputeVelocities(); return lowestVelocity; } }

        public float HighestVelocity { get { ComputeVelocities(); return highestVelocity; } }

        private void ComputeVelocities()
        {
            // Objects may also be added straight to the set, so a changed count recomputes too.
            if (velocitiesKnown && velocityObjectCount == objects.Count) return;
            velocityObjectCount = objects.Count;
            // The starting values are sentinels; when no step is found they survive the loop and
            // become 0.
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (Feature f in objects)
            {
                // Only points with a successor yield a step, so a 1000-point track gives 999
                // steps; each is the 3-D distance from DistanceXYZ, with no division by time.
                if (!f.IsTrajectory || f.Successor == null) continue;
                float v = (float)f.DistanceXYZ(f.Successor);
                lo = Math.Min(lo, v);
                hi = Math.Max(hi, v);
            }
            // E.g. steps of 2.5 and 4.0 give 2.5 and 4.0; a field without tracks gives 0 and 0.
            lowestVelocity = lo == float.MaxValue ? 0 : lo;
            highestVelocity = hi == float.MinValue ? 0 : hi;
            velocitiesKnown = true;
        }
        #endregion

        #region Annotations and history
        public bool HasAnnotations => annotations.Count > 0;

        public bool HasMeasurementAnnotations => measurementAnnotations.Count > 0;

        public bool HasTrackAnnotations => trackAnnotations.Count > 0;

        /// <summary>Whether any field-level measurement is stored for this field.</summary>
        public bool HasFieldMeasurements
        {
            get
            {
                // Asks the shared DataManager for this field's sample ID; a negative ID answers
                // false without asking for measures.
                int id = DataManager.Instance.GetSampleID(this);
                return id >= 0 && DataManager.Instance.GetAllMeasures(id, false).Length > 0;
            }
        }

        public void AddAnnotation(IAnnotationRegion annotation)
        {
            annotations.Add(annotation);
            OnAttributeChanged("Annotations", null, annotation);
        }

        public void AddAnnotations(IEnumerable<IAnnotationRegion> list)
        {
            foreach (var a in list) AddAnnotation(a);
        }

        public bool RemoveAnnotation(IAnnotationRegion annotation)
        {
            bool removed = annotations.Remove(annotation);
            // A measurement annotation may sit in both lists; it is removed from each, and the
            // result is true when either removal happened.
            if (annotation is IMeasurementAnnotationRegion m) removed |= measurementAnnotations.Remove(m);
            if (removed) OnAttributeChanged("Annotations", annotation, null);
            return removed;
        }

        public void DeleteAnnotations()
        {
            // Clears both lists and raises one event, even when they were already empty.
            annotations.Clear();
            measurementAnnotations.Clear();
            OnAttributeChanged("Annotations", null, null);
        }

        public void AddMeasurementAnnotation(IMeasurementAnnotationRegion annotation)
        {
            // Adds to the measurement list only, so HasAnnotations stays false for a field holding
            // only measurement annotations.
            measurementAnnotations.Add(annotation);
            OnAttributeChanged("MeasurementAnnotations", null, annotation);
        }

        public void AddMeasurementAnnotations(IEnumerable<IMeasurementAnnotationRegion> list)
        {
            // A null list adds nothing.
            if (list != null) foreach (var a in list) AddMeasurementAnnotation(a);
        }

        /// <summary>
        /// Replaces any text already stored for the label, and raises no change event.
        /// </summary>
        public void AddTrackAnnotation(int trackLabel, string annotation) => trackAnnotations[trackLabel] = annotation;

        public string GetTrackAnnotation(int trackLabel)
        {
            string text;
            // An unknown label gives an empty string, not null.
            return trackAnnotations.TryGetValue(trackLabel, out text) ? text : string.Empty;
        }

        public void AddActionHistory(ActionHistoryRecord record)
        {
            DateTime key = record.Time;
            // Two records in the same tick keep both: the later one moves on by a tick.
            while (actionHistory.ContainsKey(key)) key = key.AddTicks(1);
            actionHistory[key] = record;
        }

        #endregion

        #region Copies and frame edits
        object ICloneable.Clone() => Clone();

        public Field Clone() => Clone(true, true, true);

        /// <summary>
        /// This overload ties tracks to the objects flag.
        /// </summary>
        public Field Clone(bool includeTags, bool includeObjs) => Clone(includeTags, includeObjs, includeObjs);

        /// <summary>A full copy: pixels of every channel and mask, mask assignments, and optionally tags, objects and tracks.</summary>
        public Field Clone(bool includeTags, bool includeObjs, bool includeTracks)
        {
            // CloneBase leaves out mask-assignment lists, because they point at this field's
            // masks; CopyAssignments rebuilds them from the map.
            Field copy = CloneBase(includeTags);
            var map = new Dictionary<Image, Image>();
            // Channels go through InsertChannel, which sets Field and raises the event; masks are
            // added to the list directly, and their assignments come later from the map.
            foreach (Image c in channels) { var n = c.Clone(true, includeTags); map[c] = n; copy.InsertChannel(n, copy.channels.Count, c.Name); }
            foreach (Image m in masks) { var n = m.Clone(true, includeTags); map[m] = n; n.Field = copy; copy.masks.Add(n); }
            CopyAssignments(copy, map);
            // With an infinite range, plain objects are cloned whole and tracks are cloned over
            // all time.
            CopyObjects(copy, ZTRange.Infinite, includeObjs, includeTracks);
            return copy;
        }

        /// <summary>A field with this one's name, resolution, calibration and (optionally) tags but no images.</summary>
        public Field CloneBase(bool includeTags)
        {
            Field copy = new Field();
            // The copy gets a new ID but the same Owner. Base dimensions come from the live
            // values, so a copy without images still reports this field's size.
            copy.ID = Guid.NewGuid();
            copy.Name = this.Name;
            copy.Owner = this.Owner;
            copy.location = this.location;
            copy.extent = this.extent;
            copy.units = this.units;
            copy.baseGrid = this.BaseGrid;
            copy.baseDepth = this.BaseDepth;
            copy.baseSpan = this.BaseSpan;
            copy.basePrecision = this.BasePrecision;
            copy.LoadPath = this.LoadPath;
            copy.LoadInfo = this.LoadInfo;
            copy.FPS = this.FPS;
            copy.IsMultiComponent = this.IsMultiComponent;
            // Tag values that are List<MaskAssignment> are skipped because they name this field's
            // masks; every other value is assigned to the copy, not cloned.
            if (includeTags)
                foreach (DictionaryEntry e in this.Tags)
                    if (!(e.Value is List<MaskAssignment>)) copy.Tags[e.Key] = e.Value;
            return copy;
        }

        private void CopyAssignments(Field copy, Dictionary<Image, Image> map)
        {
            // Walks -1, the combined channel held in the field's tags, then each channel index,
            // expecting the copy's channels at the same indices. Each assignment is mapped to the
            // copied mask and its index in the copy's list, keeping Assigned; masks absent from
            // the map are dropped.
            for (int c = -1; c < channels.Count; c++)
            {
                IModel owner = c < 0 ? (IModel)copy : (IModel)copy.channels[c];
                var list = ImagingUtility.GetMaskAssignments(this, c, false)
                    .Where(a => a.Mask != null && map.ContainsKey(a.Mask))
                    .Select(a => new MaskAssignment(map[a.Mask], copy.masks.IndexOf(map[a.Mask]), a.Assigned)).ToList();
                // Written straight into Tags, replacing any list that owner already had.
                owner.Tags["Masks"] = list;
            }
        }

        /// <summary>Whether the object lies outside the XY area (empty: whole plane); an object without extent by its location.</summary>
        private static bool IsOutside(Feature f, Rectangle area)
        {
            // An empty area keeps everything. A point-like object with an empty box is tested by
            // its location, any other by overlap: a 10x10 box at (95, 95) overlaps the area (0, 0,
            // 100, 100) and stays.
            RectangleF box = f.GetBoundingBox();
            return !area.IsEmpty && (box.IsEmpty ? !area.Contains(f.XY) : !((RectangleF)area).IntersectsWith(box));
        }

        /// <summary>
        /// Originals are filtered by their own SampleID. A plain object is skipped when it misses
        /// the range or the area, and one that the range cuts is cloned restricted to it. Track
        /// heads are filtered by sample ID only, and CloneTrack receives the copy and just the T
        /// part of the range.
        /// </summary>
        private void CopyObjects(Field copy, ZTRange range, bool includeObjs, bool includeTracks, List<int> sampleIds = null, Rectangle area = default(Rectangle))
        {
            if (includeObjs)
                foreach (Feature f in objects.Where(o => !o.IsTrajectory && (sampleIds == null || sampleIds.Contains(o.SampleID))).ToList())
                {
                    if (!range.IsAllInfinite && range.GetIntersection(f).IsEmpty) continue;
                    if (IsOutside(f, area)) continue;
                    Feature c = range.IsAllInfinite ? f.Clone() : f.Clone(range, true);
                    c.Field = copy;
                    copy.objects.Add(c);
                }
            if (includeTracks)
                foreach (Feature head in objects.Where(o => o.IsTrajectoryHead && (sampleIds == null || sampleIds.Contains(o.SampleID))).ToList())
                    head.CloneTrack(copy, range.IsAllInfinite ? Utility.Range.Infinite : range.T, true);
        }

        /// <summary>A copy of plane (z, t) only: the channels, the masks when asked, and optionally tags, objects and tracks.</summary>
        public Field Clone(int z, int t, bool includeTags, bool includeObjs, bool includeTracks, bool includeMasks)
            => Clone(new ZTRange(z, t, z, t, 1, 1), includeTags, includeObjs, includeTracks, includeMasks);

        /// <summary>A copy of the frames in the range: the channels, the masks when asked, and optionally tags, objects and tracks.</summary>
        public Field Clone(ZTRange range, bool includeTags, bool includeObjs, bool includeTracks, bool includeMasks = true)
        {
            // Crops with objects and tracks whenever either one is wanted, then removes the
            // unwanted kind from the copy.
            Field copy = Crop(range, Rectangle.Empty, includeObjs || includeTracks, null);
            if (!includeTracks) foreach (Feature f in copy.objects.Where(o => o.IsTrajectory).ToList()) copy.objects.Remove(f);
            if (!includeObjs) foreach (Feature f in copy.objects.Where(o => !o.IsTrajectory).ToList()) copy.objects.Remove(f);
            if (!includeMasks) copy.DeleteMasks();
            // Every field tag goes except the List<MaskAssignment> values, so the copy's masks
            // stay assigned.
            if (!includeTags) foreach (object k in copy.Tags.Keys.Cast<object>().ToList()) if (!(copy.Tags[k] is List<MaskAssignment>)) copy.Tags.Remove(k);
            return copy;
        }

        /// <summary>
        /// A copy of the Z/T range and the XY area (empty: whole plane) with the parts the flags
        /// choose. idmap maps the ids of the field, its channels, masks, objects and track heads to
        /// their copies' ids, objmap the copies' ids to the copies. The copies get new ids, or with
        /// keepIds the originals' ids. The copy is made in one step; jobController is not advanced.
        /// </summary>
        public Field Clone(ZTRange range, bool keepIds, Rectangle area, bool includeTags, bool includeObjs, bool includeTracks,
            bool includeMasks, bool includeChannels, bool includeHistory,
            out Dictionary<Guid, Guid> idmap, out Dictionary<Guid, IModel> objmap, IJobController jobController)
        {
            range = range ?? ZTRange.Infinite;
            // r is the range clipped to the field, used below to shift Z and T; an infinite range
            // takes the whole field.
            ZTRange r = range.IsAllInfinite ? ZTRange.GetRange(this) : range.GetIntersection(this);
            // No objects are copied by Crop here; they are cloned below so each original's ID can
            // be mapped to its copy.
            Field copy = Crop(range, area, false, null);
            idmap = new Dictionary<Guid, Guid>();
            objmap = new Dictionary<Guid, IModel>();
            copy.ID = keepIds ? ID : Guid.NewGuid();
            idmap[ID] = copy.ID; objmap[copy.ID] = copy;
            // Channels and masks are paired by position, since Crop builds the copy's lists in the
            // same order.
            for (int i = 0; i < channels.Count && i < copy.channels.Count; i++)
            {
                Image c = (Image)copy.channels[i];
                c.ID = keepIds ? ((Image)channels[i]).ID : Guid.NewGuid();
                idmap[((Image)channels[i]).ID] = c.ID; objmap[c.ID] = c;
            }
            for (int i = 0; i < masks.Count && i < copy.masks.Count; i++)
            {
                Image m = (Image)copy.masks[i];
                m.ID = keepIds ? ((Image)masks[i]).ID : Guid.NewGuid();
                idmap[((Image)masks[i]).ID] = m.ID; objmap[m.ID] = m;
            }

            var originals = objects.ToList();
            // Only plain objects and track heads produce a copy; for a track only the head's ID is
            // mapped, to what CloneTrack returns.
            foreach (Feature f in originals)
            {
                Feature c = null;
                if (!f.IsTrajectory && includeObjs)
                {
                    if (!range.IsAllInfinite && range.GetIntersection(f).IsEmpty) continue;
                    if (IsOutside(f, area)) continue;
                    c = range.IsAllInfinite ? f.Clone() : f.Clone(range, true);
                    c.Field = copy;
                    copy.objects.Add(c);
                }
                else if (f.IsTrajectoryHead && includeTracks)
                    c = f.CloneTrack(copy, range.IsAllInfinite ? Utility.Range.Infinite : range.T, true);
                if (c == null) continue;
                c.ID = keepIds ? f.ID : Guid.NewGuid();
                idmap[f.ID] = c.ID; objmap[c.ID] = c;
            }
            // Shifts coordinates so the area's corner and the range's first Z and T become 0: an
            // area at (100, 50) moves (130, 70) to (30, 20), and a range from T 5 moves T 7 to 2.
            // Only Z and T are clamped at 0.
            if (!area.IsEmpty || !range.IsAllInfinite)
                foreach (Feature f in copy.objects)
                {
                    if (!area.IsEmpty) f.XY = new System.Drawing.Point(f.X - area.X, f.Y - area.Y);
                    if (!range.IsAllInfinite) { f.Z = Math.Max(0, f.Z - Math.Max(0, r.Z.Min)); f.T = Math.Max(0, f.T - Math.Max(0, r.T.Min)); }
                }

            if (!includeMasks) copy.DeleteMasks();
            // Channels are taken straight out of the list, bypassing RemoveChannel.
            if (!includeChannels) foreach (Image c in copy.channels.Cast<Image>().ToList()) copy.channels.Remove(c);
            if (!includeTags) foreach (object k in copy.Tags.Keys.Cast<object>().ToList()) if (!(copy.Tags[k] is List<MaskAssignment>)) copy.Tags.Remove(k);
            // History entries are copied under the same keys; the records themselves are not
            // cloned.
            if (includeHistory) foreach (var kv in actionHistory) copy.actionHistory[kv.Key] = kv.Value;
            // Runs last, so the cached size reflects which images remain after the flags took
            // effect.
            copy.UpdateDims();
            return copy;
        }

        /// <summary>A copy of the frames in the range only, with the objects inside it.</summary>
        public Field CloneFrames(ZTRange range) => Crop(range, true);

        public Field Crop(ZTRange range, bool copyObjects) => Crop(range, Rectangle.Empty, copyObjects, null);

        public Field Crop(ZTRange range, Rectangle area, bool copyObjects) => Crop(range, area, copyObjects, null);

        /// <summary>
        /// A copy cut to the Z/T range and (unless empty) the XY area. When sampleIds is given only the
        /// objects and tracks with those sample IDs are copied.
        /// </summary>
        public Field Crop(ZTRange range, Rectangle area, bool copyObjects, List<int> sampleIds)
        {
            range = range ?? ZTRange.Infinite;
            // An infinite range takes the whole field; otherwise the range is clipped to the field
            // before the images are cut.
            ZTRange r = range.IsAllInfinite ? ZTRange.GetRange(this) : range.GetIntersection(this);
            Field copy = CloneBase(true);
            var map = new Dictionary<Image, Image>();
            // Each image is cut to the clipped range, and also to the area when one is given.
            foreach (Image c in channels) { var n = CropImage(c, r, area); map[c] = n; copy.InsertChannel(n, copy.channels.Count, c.Name); }
            foreach (Image m in masks) { var n = CropImage(m, r, area); map[m] = n; n.Field = copy; copy.masks.Add(n); }
            CopyAssignments(copy, map);
            if (copyObjects)
            {
                // The copies get sample IDs of their own, so the originals are chosen by theirs.
                CopyObjects(copy, range, true, true, sampleIds, area);
                // The same shift as in the ID-mapping Clone: XY by the area's corner, Z and T by
                // the start of the clipped range, clamped at 0.
                if (!area.IsEmpty || !range.IsAllInfinite)
                    foreach (Feature f in copy.objects)
                    {
                        if (!area.IsEmpty) f.XY = new System.Drawing.Point(f.X - area.X, f.Y - area.Y);
                        if (!range.IsAllInfinite) { f.Z = Math.Max(0, f.Z - Math.Max(0, r.Z.Min)); f.T = Math.Max(0, f.T - Math.Max(0, r.T.Min)); }
                    }
            }
            copy.UpdateDims();
            return copy;
        }

        private static Image CropImage(Image img, ZTRange r, Rectangle area)
        {
            // An image fixed in Z or T is cut to the first index on that axis instead of the
            // requested range; e.g. a fixed-T image under a range of T 5..9 keeps its first T
            // index.
            ZTRange ir = img.IsFixedZ || img.IsFixedT
                ? new ZTRange(img.IsFixedZ ? Utility.Range.FirstIndex : r.Z, img.IsFixedT ? Utility.Range.FirstIndex : r.T)
                : r;
            return area.IsEmpty ? img.Clone(ir, true) : img.Clone(ir, area, true);
        }

        /// <summary>Adds the channels of the other field that this one does not hold yet (same size).</summary>
        public void MergeChannels(Field other)
        {
            // Skips channels whose ID is already present here; the others are cloned with pixels
            // and tags and appended under their own names.
            foreach (Image c in other.channels.Cast<Image>().ToList())
            {
                if (channels.Cast<Image>().Any(x => x.ID == c.ID)) continue;
                InsertChannel(c.Clone(true, true), channels.Count, c.Name);
            }
        }

        /// <summary>Inserts the time frames of src before frame insertT, channel by channel and mask by mask.</summary>
        public void MergeTs(Field src, int insertT, IJobController jc)
        {
            // Channels and masks are paired by index up to the shorter list; any surplus on either
            // side gets no new frames.
            int n = Math.Min(channels.Count, src.channels.Count);
            for (int c = 0; c < n; c++) ((Image)channels[c]).MergeTs((Image)src.channels[c], insertT, jc);
            int m = Math.Min(masks.Count, src.masks.Count);
            for (int i = 0; i < m; i++) ((Image)masks[i]).MergeTs((Image)src.masks[i], insertT, jc);
            // Refreshes the cached span now that frames were added.
            UpdateDims();
        }

        /// <summary>Removes the frames of the range from every image, and the objects inside them.</summary>
        public void DeleteFrames(ZTRange range, IJobController controller)
        {
            ZTRange r = range.GetIntersection(this);
            if (r.IsEmpty) return;
            // Pixels go by whole rows: when the range covers every Z plane, its T frames are
            // removed; otherwise, when it covers every T frame, its Z planes are. E.g. depth 4,
            // span 10, Z 0..3, T 2..4 removes three time frames from 2 on. A range covering
            // neither axis fully removes no pixels.
            bool allZ = r.Z.Min <= 0 && r.Z.Max >= BaseDepth - 1;
            bool allT = r.T.Min <= 0 && r.T.Max >= BaseSpan - 1;
            foreach (Image img in Images)
            {
                // An image fixed on the axis being removed keeps its data.
                if (allZ && !img.IsFixedT) img.RemoveTs(Math.Max(0, r.T.Min), r.T.Count);
                else if (allT && !img.IsFixedZ) img.RemoveZs(Math.Max(0, r.Z.Min), r.Z.Count);
            }
            // A plain object goes only when it meets the range and its Span (or Depth) is at most
            // the count removed: removing 3 frames drops an object of Span 2 there but keeps one
            // of Span 5. Track points stay.
            foreach (Feature f in objects.Where(f => !f.IsTrajectory && !r.GetIntersection(f).IsEmpty && (allZ ? f.Span <= r.T.Count : f.Depth <= r.Z.Count)).ToList()) objects.Remove(f);
            velocitiesKnown = false;
            UpdateDims();
        }

        /// <summary>Keeps only the frames of the range.</summary>
        public void TrimTo(ZTRange keep, IJobController controller)
        {
            // depth and span are read once before any deletion. T is trimmed at the end first,
            // then at the start: span 10 keeping T 3..6 deletes 7..9, then 0..2. The Z deletions
            // read BaseSpan again because the T trims have already shortened it.
            int depth = BaseDepth, span = BaseSpan;
            ZTRange r = keep.GetIntersection(this);
            int tEnd = r.T.Max, zEnd = r.Z.Max;
            if (tEnd < span - 1) DeleteFrames(new ZTRange(0, tEnd + 1, Math.Max(0, depth - 1), span - 1, 1, 1), controller);
            if (r.T.Min > 0) DeleteFrames(new ZTRange(0, 0, Math.Max(0, depth - 1), r.T.Min - 1, 1, 1), controller);
            if (zEnd < depth - 1) DeleteFrames(new ZTRange(zEnd + 1, 0, depth - 1, Math.Max(0, BaseSpan - 1), 1, 1), controller);
            if (r.Z.Min > 0) DeleteFrames(new ZTRange(0, 0, r.Z.Min - 1, Math.Max(0, BaseSpan - 1), 1, 1), controller);
        }

        /// <summary>Resamples every channel and mask to the size; the originals are kept for RestoreOriginalImg when asked.</summary>
        public void Resample(Size size, bool saveOriginal)
        {
            // Every channel and mask gets the same pixel size, and the dimensions are refreshed
            // afterwards.
            foreach (Image img in Images)
                img.Resample(size, saveOriginal);
            UpdateDims();
        }

        /// <summary>Brings back the images kept by Resample; false when there was none.</summary>
        public bool RestoreOriginalImg()
        {
            bool any = false;
            foreach (Image img in Images)
            {
                // Images without a kept original are skipped; the dimensions are refreshed only
                // when at least one image was restored.
                if (img.GetOriginalImg() == null) continue;
                img.RestoreOriginalImg();
                any = true;
            }
            if (any) UpdateDims();
            return any;
        }

        /// <summary>Swaps Z and T of the field and of every channel and mask.</summary>
        public override void FlipZT()
        {
            // The base class swaps the field's own Z and T first, then each image does; UpdateDims
            // then reloads depth and span, now exchanged.
            base.FlipZT();
            foreach (Image img in Images) img.FlipZT();
            UpdateDims();
        }

        public void ReverseDim(FrameDimsZT dim)
        {
            // Only the images are reversed; objects keep their Z and T, and the dimensions are not
            // refreshed.
            foreach (Image img in Images) img.ReverseDim(dim);
        }

        public void Dispose()
        {
            // The images are listed before each is deleted, then channels, masks and objects are
            // cleared; annotations and history are left as they are.
            foreach (Image img in Images.ToList()) img.Delete();
            channels.Clear();
            masks.Clear();
            objects.Clear();
        }

        /// <summary>Holds a batch read/write scope on a channel and the masks assigned to it.</summary>
        public class ChannelBatchRwScope : IDisposable
        {
            /// <summary>
            /// One BatchRwScope per image, channel first and then its masks; Dispose releases them
            /// in that order and empties the list, so a second Dispose does nothing.
            /// </summary>
            private readonly List<Image.BatchRwScope> scopes = new List<Image.BatchRwScope>();

            public ChannelBatchRwScope(Field field, int channelIndex)
            {
                Image chan = field.GetChannel(channelIndex);
                // A missing channel gets no scope, but its masks still get theirs.
                if (chan != null) scopes.Add(new Image.BatchRwScope(chan));
                foreach (Image m in field.GetMasks(channelIndex)) if (m != null) scopes.Add(new Image.BatchRwScope(m));
            }

            public void Dispose()
            {
                foreach (var s in scopes) s.Dispose();
                scopes.Clear();
            }
        }
        #endregion
    }
}
