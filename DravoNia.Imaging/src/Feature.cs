/*
 * Represents one detected object in X, Y, Z and T. The object is either a plain bounding box or a
 * grid of per-slice Clusters indexed as [time row, depth column]. It also serves as one node of a
 * doubly linked trajectory. SetSlice, AddComponent and RemoveSlice grow, fill and empty the grid,
 * then call UpdateExtent to recompute location and extent from the clusters that remain.
 * Trajectory nodes are chained through predecessor and successor links. The head node holds the
 * lineage labels, the sample ID and the cached tail, and the Parent and Child properties resolve
 * those labels through DataManager. Connect and OnDeserialized repair loaded data, and the Clone
 * methods copy single points or whole tracks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging {

    [Serializable]
    [DravoNia.Modeling.Model(Name = "Object")]
    public class Feature : FourDimensional, ICloneable, IDisposable {

        // Descriptor for the feature type, which can be description of biological information,
        // additional detail about 
        protected FeatureType type;
        /// <summary>
        /// Exposed through Site, whose setter raises OnAttributeChanged only when the value
        /// actually changes.
        /// </summary>
        protected Feature site;
        // Can be null (if the Feature is just a bounding box)
        protected Cluster[,] slices;
        // Adopted from setting up a trajectory - the preceeding (in T-time) point with the same "Label"
        protected Feature predecessor;
        // Adopted from setting up a trajectory - the successive (in T-time) point with the same "Label"
        protected Feature successor;
        /// <summary>
        /// These object references are read only by OnDeserialized, which converts them to lineage
        /// labels, and cleared by Dispose. The Parent and Child properties use the label fields
        /// instead.
        /// </summary>
        [OptionalField]
        protected Feature parent;
        [OptionalField]
        protected Feature child1;
        [OptionalField]
        protected Feature child2;
        /// <summary>
        /// Not serialized. TrajectoryHeadCached sets it on first read, and only Dispose clears it.
        /// </summary>
        [NonSerialized]
        protected Feature cachedTrajectoryHead;
        /// <summary>
        /// Meaningful only on a head node, because TrajectoryTailCached stores and reads the tail
        /// through TrajectoryHeadCached.
        /// </summary>
        [NonSerialized]
        protected Feature cachedTrajectoryTail;
        // Generic ID number - was used to determine lineage featuresParent when Trajectory version was saved incorrectly
        protected int label = 0;
        
        /// <summary>
        /// int.MinValue marks a label that was never assigned, whereas the Parent and Child setters
        /// store 0 for null. Only the head's copies are used by those properties.
        /// </summary>
        protected int parentLabel = int.MinValue;
        protected int child1Label = int.MinValue;
        protected int child2Label = int.MinValue;

        /// <summary>
        /// Marked OptionalField, so streams without it deserialize to null, and OnDeserialized then
        /// replaces that null with an empty list.
        /// </summary>
        [OptionalField]
        protected List<int> contactPointAssociations = new List<int>();

        // Color for the object
        protected Color color;
        // Denotes whether the object has been selected by the client
        [NonSerialized]
        protected bool selected;
        // Indicates that based on algorythmic results the object has a particular Tracking State (used for Line Tracking/Contact features)
        protected int trackingState;
        // Indicates the object has overlapping features
        protected bool overlapState;
        /// <summary>
        /// PointF.Empty doubles as the "not computed" marker for CachedXYLocation, so a feature
        /// that really sits at (0, 0) is recomputed on every read.
        /// </summary>
        [NonSerialized]
        protected PointF cachedXYLocation = PointF.Empty;
        [NonSerialized]
        protected PointF trackBoundingBoxCenter = PointF.Empty;

        /// <summary>
        /// int.MinValue means no sample ID has been acquired yet. SampleID fills this in lazily,
        /// and only on the trajectory head.
        /// </summary>
        [NonSerialized]
        protected int sampleID = int.MinValue;


        /// <summary>
        /// Center used by GetBoundingBox for trajectory features. It is not serialized, so it reads
        /// as Empty after loading until it is set again.
        /// </summary>
        public PointF TrackBoundingBoxCenter {
            get { return this.trackBoundingBoxCenter; }
            set { this.trackBoundingBoxCenter = value; }
        }

        public FeatureType Type { get { return type; } set { type = value; } }

        public virtual ConfocalType ConfocalType {
            get { return ConfocalType.None; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty { [DebuggerStepThrough] get { return extent.IsEmpty || extent.IsUndefined; } }
        /// <summary>
        /// A feature is a bounding box when it is non-empty and has no slice grid, so an empty
        /// feature is never a bounding box.
        /// </summary>
        [Browsable(false)]
        public bool IsBoundingBox { 
            [DebuggerStepThrough]
            get {
                return !IsEmpty && (slices == null || slices.Length == 0); 
            }
            set {
                // Returning early keeps an existing grid or box intact when the requested state
                // already holds.
                if (value == IsBoundingBox) return;
                if (value) {
                    // FourSpace.FromZT reduces the extent to a single Z and T step before the grid
                    // is dropped, so the box describes one slice.
                    extent = FourSpace.FromZT(1, 1, extent);
                    slices = null;
                } else {
                    // While slices is still null, GetSlice builds a rectangular Cluster from XY
                    // and Size at the current Z and T, so the box becomes a one-cell grid.
                    slices = new Cluster[1, 1] { { GetSlice(Z, T) } };
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual bool IsInheritedFeature { get { return false; } }

        [System.ComponentModel.Browsable(false)]
        public virtual bool IsLineFeature { get { return false; } }

        [System.ComponentModel.Browsable(false)]
        public virtual bool IsDotFeature { get { return false; } }

        /// <summary>
        /// The inverse of Image.Masks.
        /// </summary>
        [ModelRelation]
        public Feature Site { 
            [DebuggerStepThrough]
            get { return site; }
            set {
                if (value != site) {
                    object old = site;
                    site = value;
                    OnAttributeChanged("Site", old, value);
                }
            }
        }

        public virtual int Label { get { return label; } set { label = value; } }

        /// <summary>
        /// The preceeding point in T[ime] for rendering a trajectory. Note: this "track" is used for biological lineages, so 
        /// points that appear in the preceeding line are not rendered in the following order, where P = predecessor, C = This Point
        ///                
        /// P P P C C C C C
        ///              P P
        /// 
        /// (i.e. the "next" point for the last in line is now a different point)
        /// </summary>
        public Feature Predecessor { [DebuggerStepThrough] get { return predecessor; } [DebuggerStepThrough] set { this.predecessor = value; } }
        /// <summary>
        /// The next point in T[ime] for rendering a trajectory. Note: this "track" is used for biological lineages, so 
        /// points that appear in the preceeding line are not rendered in the following order, where P = predecessor, C = This Point
        /// 
        /// P P P C C C C C
        ///              P P
        /// 
        /// (i.e. the "next" point for the last in line is now a different point)
        /// </summary>
        public Feature Successor { [DebuggerStepThrough] get { return successor; } [DebuggerStepThrough] set { this.successor = value; } }
        /// <summary>
        /// Lineage is stored as labels on the trajectory head, so every node of a track reports the
        /// same parent. The getter looks up the parent track in DataManager by the field ID and the
        /// head's parentLabel, and returns null when the head has no field. The setter stores the
        /// given track's head label, or 0 for null.
        /// </summary>
        public Feature Parent { 
            [DebuggerStepThrough] get { return TrajectoryHead.field == null ? null : 
                DataManager.Instance.GetTrackByLabel(TrajectoryHeadCached.Field.ID, TrajectoryHeadCached.parentLabel) as Feature;
            } 
            [DebuggerStepThrough] set { TrajectoryHeadCached.parentLabel = value != null ? value.TrajectoryHeadCached.label : 0; } 
        }

        /// <summary>
        /// Unlike Parent, this reads and writes the label on this node itself, not on the
        /// trajectory head.
        /// </summary>
        public int ParentLabelID { [DebuggerStepThrough] get { return this.parentLabel; } [DebuggerStepThrough] set { this.parentLabel = value; } }

        /// <summary>
        /// Same pattern as Parent, using the head's child1Label.
        /// </summary>
        public Feature Child1 { 
            [DebuggerStepThrough] get { return TrajectoryHead.field == null ? null :
                DataManager.Instance.GetTrackByLabel(TrajectoryHeadCached.Field.ID, TrajectoryHeadCached.child1Label) as Feature;
            } 
            [DebuggerStepThrough] set { TrajectoryHeadCached.child1Label = value != null ? value.TrajectoryHeadCached.label : 0; } }
        public int Child1LabelID { [DebuggerStepThrough] get { return this.child1Label; } [DebuggerStepThrough] set { this.child1Label = value; } }
        /// <summary>
        /// Same pattern as Parent, using the head's child2Label.
        /// </summary>
        public Feature Child2 
        { 
            [DebuggerStepThrough] get { return TrajectoryHead.field == null ? null :
                DataManager.Instance.GetTrackByLabel(TrajectoryHeadCached.Field.ID, TrajectoryHeadCached.child2Label) as Feature;
            } 
            [DebuggerStepThrough] set { TrajectoryHeadCached.child2Label = value != null ? value.TrajectoryHeadCached.label : 0; }
        }
        public int Child2LabelID { [DebuggerStepThrough] get { return this.child2Label; } [DebuggerStepThrough] set { this.child2Label = value; } }

        /// <summary>
        /// Returns the live list, so callers that add or remove items change the feature directly.
        /// </summary>
        public ICollection<int> ContactPointAssociations { get { return contactPointAssociations; } }

        /// <summary>
        /// The ID is held on the head, so every node of a track shares one sample ID. The first
        /// read acquires it from DataManager, passing this node.
        /// </summary>
        public int SampleID { 
            [DebuggerStepThrough]
            get {
                if (TrajectoryHeadCached.sampleID == int.MinValue) {
                    TrajectoryHeadCached.sampleID = DataManager.Instance.AcquireSampleID(this);
                }
                return TrajectoryHeadCached.sampleID;
            } 
            [DebuggerStepThrough]
            set {
                TrajectoryHeadCached.sampleID = value;
            }
        }

        public bool IsTrajectory {
            [DebuggerStepThrough]
            get { return type == FeatureType.Trajectory; }
        }

        /// <summary>
        /// True for a trajectory feature that either has no predecessor or whose predecessor has no
        /// successor link.
        /// </summary>
        public bool IsTrajectoryHead { [DebuggerStepThrough] get { return (predecessor == null || predecessor.successor == null) && IsTrajectory; } }

        /// <summary>
        /// Walks predecessor links on every call without caching. The cost grows with the number of
        /// points before this one.
        /// </summary>
        public Feature TrajectoryHead {
            [DebuggerStepThrough] 
            get { 
                Feature feature = this;
                while (feature.predecessor != null)
                    feature = feature.predecessor;
                return feature;
            }
        }

        /// <summary>
        /// Caches the reference so it is only performed if needed. Caches accross all trajectory nodes.
        /// Only head nodes are wiped out, so this only works if the 
        /// </summary>
        public Feature TrajectoryHeadCached { 
            // Returns this node's cached head if it has one. Otherwise it walks back, reusing the
            // first cached head found on a predecessor, and caches the result here. Example: in
            // the chain A-B-C, where only B has cached A, reading C stops at B and stores A on C.
            [DebuggerStepThrough] 
            get {
                if (cachedTrajectoryHead != null) return cachedTrajectoryHead;
                Feature feature = this;
                while (feature.predecessor != null) { 
                    feature = feature.predecessor;
                    if (feature.cachedTrajectoryHead != null) {
                        return cachedTrajectoryHead = feature.cachedTrajectoryHead;
                    }
                }
                return cachedTrajectoryHead = feature;
            }
        }

        public Feature TrajectoryTail {
            [DebuggerStepThrough] 
            get { 
                Feature feature = this;
                while (feature.successor != null)
                    feature = feature.successor;
                return feature;        
            }
        }

        /// <summary>
        /// The tail is cached on the head's cachedTrajectoryTail, so any node of the track finds
        /// the same cached tail. A fresh walk starts from the uncached TrajectoryHead.
        /// </summary>
        public Feature TrajectoryTailCached {
            [DebuggerStepThrough]
            get { 
                Feature compareFeature = TrajectoryHeadCached.cachedTrajectoryTail;
                if (compareFeature != null) {
                    return compareFeature;
                } else {
                    Feature feature = TrajectoryHead;
                    while (feature.successor != null) feature = feature.successor;
                    return TrajectoryHeadCached.cachedTrajectoryTail = feature;
                }
            }
        }

        /// <summary>
        /// Scans from this node forward and keeps the last node whose XY location is not the NA
        /// point. The result is null when neither this node nor any successor has one.
        /// </summary>
        public Feature TrajectoryTailWithXY {
            [DebuggerStepThrough]
            get {
                Feature latestPoint = !DrawUtil.IsNaPoint(this.XYLocation) ? this : null;
                Feature feature = this;
                while (feature.successor != null) {
                    feature = feature.successor;
                    if (!DrawUtil.IsNaPoint(feature.XYLocation)) {
                        latestPoint = feature;
                    }
                }

                return latestPoint;
            }
        }

        /// <summary>
        /// Follows Parent, resolved through DataManager each time, until no parent track is found.
        /// </summary>
        [Browsable(false)]
        public Feature Root { 
            [DebuggerStepThrough]
            get {
                Feature feature = this;
                while (feature.Parent != null) feature = feature.Parent;
                return feature;
            }
        }

        /// <summary>
        /// Recursive listing in the order Child1, Child1's descendants, Child2, then Child2's
        /// descendants. The feature itself is not included.
        /// </summary>
        [Browsable(false)]
        public List<Feature> Descendants {
            get {
                List<Feature> descendants = new List<Feature>();
                if (Child1 != null) {
                    descendants.Add(Child1);
                    descendants.AddRange(Child1.Descendants);
                }
                if (Child2 != null) {
                    descendants.Add(Child2);
                    descendants.AddRange(Child2.Descendants);
                }
                return descendants;
            }
        }

        public int TrackingState { [DebuggerStepThrough]get { return trackingState; } [DebuggerStepThrough]set { trackingState = value; } }

        public bool OverlapState {
            get { return this.overlapState; }
            set { this.overlapState = value; }
        }            

        /// <summary>
        /// Built anew on every read by narrowing the double coordinates to float.
        /// </summary>
        public PointF XYLocation { [DebuggerStepThrough]get { return new PointF((float)location.X, (float)location.Y); } }
        /// <summary>
        /// Stores the XY point after the first read. Changing location afterwards, for example
        /// through Shift, does not refresh this value.
        /// </summary>
        public PointF CachedXYLocation {
            [DebuggerStepThrough]
            get {
                if (cachedXYLocation == PointF.Empty) {
                    cachedXYLocation = new PointF((float)location.X, (float)location.Y); 
                } 
                return cachedXYLocation;
            }
        }

        /// <summary>
        /// Return the last XY location from this point backwards (including this point). Returns NaN if no valid points are found.
        /// </summary>
        public PointF LastXYLocation {
            // Starts with this point and steps back through predecessors only while the current
            // value is the NA point. Example: if this point is NA, its predecessor is NA and the
            // one before that is at (3, 4), the result is (3, 4).
            [DebuggerStepThrough]
            get {
                PointF lastXYLocation = new PointF((float)location.X, (float)location.Y);
                for (Feature feature = this.predecessor; feature != null && DrawUtil.IsNaPoint(lastXYLocation); feature = feature.predecessor) {
                    lastXYLocation = new PointF((float)feature.location.X, (float)feature.location.Y);
                }                
                return lastXYLocation;
            }
        }


        public Color Color { [DebuggerStepThrough]get { return color; } [DebuggerStepThrough]set { color = value; } }

        public bool Selected { get { return selected; } set { selected = value; } }

        public Feature() { }

        /// <summary>
        /// Leaves location and extent unset, so the new feature reads as empty until a slice or
        /// component is added.
        /// </summary>
        public Feature(Field field, Feature site) {
            this.field = field;
            this.site = site;
        }

        /// <summary>
        /// AddComponent places the outline at its own origin in slice z = 0, t = 0 and sets
        /// location and extent from the resulting cluster.
        /// </summary>
        public Feature(Field field, Feature site, Outline outline) {
            this.field = field;
            this.site = site;
            AddComponent(0, 0, outline);
        }

        /// <summary>
        /// With no slice grid and a non-empty extent, this feature is a bounding box at the
        /// rectangle's XY position, with Z and T at 0.
        /// </summary>
        public Feature(Field field, Feature site, RectangleF rect) {
            this.field = field;
            this.site = site;
            this.location = new FourCoord(rect.X, rect.Y, 0, 0);
            this.extent = new FourSpace(rect.Width, rect.Height, 1, 1);
        }

        /// <summary>
        /// The given tags are copied into a new Hashtable, so adding or removing entries here
        /// leaves tagBase unchanged. The slice grid stays null, making the feature a bounding box.
        /// </summary>
        public Feature(Guid id, string name, double x, double y, double z, double t, double w, double h, int otherLabel, Hashtable tagBase) {
            this.id = id;
            this.name = name;
            this.location = new FourCoord(x, y, z, t);
            this.extent = new FourSpace(w, h, 1, 1);
            this.tags = new Hashtable(tagBase);
            this.label = otherLabel;
        }

        

        /// <summary>
        /// Attaches a loaded feature to its field and model manager. It assigns a unique id,
        /// records the id mapping in idmap, and resolves Guid-valued tags into objects. Callers
        /// rely on idmap being filled for features connected earlier, because tag Guids are
        /// translated through it.
        /// </summary>
        public virtual void Connect(Field fov, IModelManager mm, Dictionary<Guid, Image> ids, Dictionary<Guid, Guid> idmap) {

            // Check for old style rectangles
            if (slices != null && slices.GetLength(0) == 1 && slices.GetLength(1) == 1 &&
                slices[0, 0].Components != null && slices[0, 0].Components.Length == 1) {
                
                // Checks whether a single stored outline is an axis-aligned four-point rectangle
                // with whole-number corners. If so, the grid is dropped and the feature becomes a
                // bounding box.
                var path = slices[0, 0].Components[0].Path;                    
                if (path != null && path.Length == 4 && // points exist
                    path[0].X == path[3].X && path[0].Y == path[1].Y && path[1].X == path[2].X && path[3].Y == path[2].Y && // looks like a rectangle
                    path[0].X == Math.Truncate(path[0].X) && path[0].Y == Math.Truncate(path[0].Y) && path[2].X == Math.Truncate(path[2].X) && path[2].Y == Math.Truncate(path[2].Y)) {
                    // the component is a bounding box
                    this.slices = null;
                }
            }

            // Connect to the owner (field)
            this.field = fov;
            // When the stored id is already registered in the model manager, a fresh Guid is used,
            // and idmap maps the new id to the original one. An id that is kept maps to itself.
            if (this.id != Guid.Empty) {
                var newId = this.id;
                if (mm.GetObject(typeof(Feature), newId) != null) {
                    newId = Guid.NewGuid();
                    idmap[newId] = this.id;
                }
                else {
                    idmap[newId] = newId;
                }
                this.id = newId;
            }
            else {
                this.id = Guid.NewGuid();
                idmap[id] = id;
            }

            // The feature joins the field's object list only after its final id is known.
            if (fov != null) fov.Objects.Add(this);

            // Resolve any Guid ids in the Tags to actual objects
            var entries = new List<DictionaryEntry>();
            // Guid tags are gathered into a separate list first, because changing a Hashtable
            // while enumerating it throws InvalidOperationException.
            foreach (DictionaryEntry entry in this.Tags) {
                if (entry.Value is Guid) {
                    if (idmap != null && idmap.ContainsKey((Guid)entry.Value)) {
                        entries.Add(new DictionaryEntry(entry.Key, idmap[(Guid)entry.Value]));
                    }
                    else {
                        entries.Add(entry);
                    }
                }
            }
            foreach (DictionaryEntry entry in entries) {
                // Keys containing "ID" keep the Guid value, with any idmap translation already
                // applied. Other Guid tags are resolved into Image objects.
                if (((string)entry.Key).Contains("ID")) {
                    this.tags[entry.Key] = (Guid)entry.Value;
                    continue;
                }
                // The lookup tries the supplied ids dictionary first and then the model manager.
                Image image = null;
                if (ids.TryGetValue((Guid)entry.Value, out image) == false) {
                    image = mm.GetObject(typeof(Image), (Guid)entry.Value) as Image;
                }
                // A "Mask" tag whose image cannot be found is renamed to "MaskID" and keeps its
                // Guid, so it falls under the "ID" rule on a later pass.
                if (image != null) { 
                    this.tags[entry.Key] = image;
                }
                else if (((string)entry.Key) == "Mask") {
                    this.tags["MaskID"] = (Guid)this.tags[entry.Key];
                    this.tags.Remove(entry.Key);
                }
            }
        }

        /// <summary>
        /// Links given Feature into the respective collections of the DataManager - Should be called after
        /// the parent and child relationships have been established.
        /// </summary>
        /// <param name="generateLabel">set to TRUE if no proper Lineage information is given (e.g. untracked trajectory)</param>
        public Feature AddToLinkToDataManager(bool generateLabel = false) {
            // Does nothing for features that are not trajectories. For a trajectory, the head
            // acquires a sample ID, is registered in DataManager's track lookup, and is added to
            // its field. The method returns this so calls can be chained.
            if (IsTrajectory) {
                TrajectoryHead.sampleID = DataManager.Instance.AcquireSampleID(TrajectoryHead);
                DataManager.Instance.AddTrackToLookup(TrajectoryHead, generateLabel);
                TrajectoryHead.Field.AddObject(TrajectoryHead);
            }
            return this;
        }
        
        object ICloneable.Clone() {
            return this.Clone();
        }

        public virtual Feature Clone() {
            return this.Clone(ZTRange.Infinite, true);
        }

        /// <summary>
        /// The requested range is first clipped to this feature's own Z/T range. An invalid
        /// intersection throws ArgumentException.
        /// </summary>
        public Feature Clone(ZTRange range, bool includeTags) {

            //	Validate input
            range = range.GetIntersection(this);
            if (range.IsInvalid) { throw new ArgumentException("Range is invalid."); }

            //	Create clone
            Feature clone = this.CloneBase(includeTags);
            // An empty intersection yields a clone with zero depth and span. That clone does not
            // get the type or lineage labels copied below.
            if (range.IsEmpty) { 
                clone.Depth = 0;
                clone.Span = 0;
                return clone;
            }
            // The clone starts at the intersection's lowest Z and T and covers its step counts.
            // Example: if the feature spans Z 2..5 and the range is Z 3..9, the clone has Z = 3
            // and Depth = 3.
            clone.Z = range.Z.Min;
            clone.T = range.T.Min;
            clone.Depth = range.Z.Count;
            clone.Span = range.T.Count;
            clone.type = type;
            clone.child1Label = child1Label;
            clone.child2Label = child2Label;
            clone.parentLabel = parentLabel;
            return clone;
        }

        /// <summary>
        /// Copies geometry, name, label, tracking state and, optionally, tags. Slices, trajectory
        /// links and type are not copied. The copied tags lose their "Uri" entry.
        /// </summary>
        public Feature CloneBase(bool includeTags) {
            Feature clone = new Feature();
            clone.location = this.location;
            clone.extent = this.extent;
            clone.units = this.units;
            clone.name = this.name;
            clone.label = this.label;
            clone.trackingState = this.trackingState;
            if (includeTags && this.tags != null) {
                clone.tags = new Hashtable(this.tags);
                clone.tags.Remove("Uri");
            }
            return clone;
        }

        /// <summary>
        /// Copies the part of this track that lies inside the given T range, stepping by
        /// range.Interval, into a new chain owned by the given field. It returns the first cloned
        /// point, or null when no step in the range has a point.
        /// </summary>
        public Feature CloneTrack(Field owner, Utility.Range range, bool includeTags) {

            // Intersect range of copy wtih range of the trajectory.
            range = range.GetIntersection(this.GetTrackRange().T);
            if (range.IsEmpty) return null;

            Feature point, clone;
            // The copy starts at the first step of the range that has a point; steps without a
            // point are skipped.
            int t0 = range.Min;
            // Steps that have no trajectory point are skipped until one is found or range.Max is
            // passed. Example: with range 2..8, interval 2, and no point at T = 2, the copy starts
            // at T = 4.
            point = this.GetTrajectoryPointAt(t0);
            while (point == null && (t0 += range.Interval) <= range.Max) point = this.GetTrajectoryPointAt(t0);
            if (point == null) return null;
            clone = point.Clone(ZTRange.Infinite, includeTags);
            clone.Field = owner;
            owner.Objects.Add(clone);
            Feature lastClone = clone;

            // Every later step that has a point is cloned, added to the owner, and linked after
            // the previous clone, so gaps close up in the new chain.
            for (int t = t0 + range.Interval; t <= range.Max; t += range.Interval) {
                point = this.GetTrajectoryPointAt(t);
                if (point == null) continue;
                Feature next = point.Clone(ZTRange.Infinite, includeTags);
                next.Field = owner;
                owner.Objects.Add(next);
                // Only the new nodes are linked, so the source track's predecessor and successor
                // links stay as they were.
                next.predecessor = lastClone;
                lastClone.successor = next;
                lastClone = next;
            }

            clone.name = this.name;

            return clone;
        }

        /// <summary>
        /// Flattens the grid in row order, T first and then Z, into one array. Cells can be null. A
        /// bounding box returns one rectangle cluster, and an empty feature returns an empty array.
        /// </summary>
        public Cluster[] GetSlices() {
            if (this.slices == null || this.slices.Length <= 0) {
                if (IsEmpty) return new Cluster[] { };
                return new Cluster[1] { new Cluster(new RectangleF(XY, Size), Location.Z, Location.T) };
            }

            // The counts come from the extent at the current Z and T resolution, so the extent
            // must match the grid's dimensions.
            int cols = extent.GetDepthCount(units.ZRes);
            int rows = extent.GetSpanCount(units.TRes);

            Cluster[] slices = new Cluster[rows * cols];
            int index = 0;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    slices[index] = this.slices[row, col];
                    index++;
                }
            }

            return slices;
        }

        /// <summary>
        /// For a bounding box, only the feature's own Z and T give a cluster, which is a newly
        /// built rectangle. Every other position gives null.
        /// </summary>
        public Cluster GetSlice(int z, int t) {
            if (this.slices == null || this.slices.Length <= 0) {
                if (IsEmpty || t != T || z != Z) return null;
                return new Cluster(new RectangleF(XY, Size), z, t);
            }

            // A fixed Z or T axis maps every request to index 0. Otherwise the coordinate is made
            // relative to Z or T, and positions outside the grid return null.
            if (IsFixedZ) { z = 0; }
            else {
                z -= Z;
                if (z < 0 || z >= slices.GetLength(1)) { return null; }
            }

            if (IsFixedT) { t = 0; }
            else {
                t -= T;
                if (t < 0 || t >= slices.GetLength(0)) { return null; }
            }
            return slices[t, z];
        }

        /// <summary>
        /// Places a cluster at its own Z/T position, growing the grid when needed, then recomputes
        /// location and extent.
        /// </summary>
        public void SetSlice(Cluster c) {
            if (c == null) throw new ArgumentNullException();

            // An empty feature takes the cluster as its whole grid, and the cluster's location and
            // size become the feature's.
            if (IsEmpty) {
                this.slices = new Cluster[1, 1] { { c } };
                this.location = c.Location;
                this.extent = new FourSpace(c.Width, c.Height, 1, 1);
                UpdateResource();
                return;
            }
            // A bounding box is first turned into a one-cell grid so it has an array to extend.
            IsBoundingBox = false;

            // Grid indices are the floored resolution-scaled coordinates relative to the feature's
            // own floored origin. Example: with a Z resolution of 1 and location Z = 3, a cluster
            // at Z = 5 lands in column 2.
            int z = (int)Math.Floor(c.Location.Z * units.ZRes) - (int)Math.Floor(this.location.Z * units.ZRes);
            int t = (int)Math.Floor(c.Location.T * units.TRes) - (int)Math.Floor(this.location.T * units.TRes);
            int cols = slices.GetLength(1);
            int rows = slices.GetLength(0);

            // Grows the grid to cover both the old cells and the new index. Example: with 2 rows
            // and 3 columns, t = -1 gives minRow = -1 and 3 rows, and old row 0 moves to row 1. A
            // value of t = 4 instead gives 5 rows with no shift.
            if (z < 0 || z >= cols || t < 0 || t >= rows) {
                // Out of bounds - need to resize slices
                int minCol = Math.Min(z, 0);
                int minRow = Math.Min(t, 0);
                Cluster[,] slices = new Cluster[Math.Max(t + 1, rows - minRow), Math.Max(z + 1, cols - minCol)];
                for (int row = 0; row < rows; row++) {
                    for (int col = 0; col < cols; col++) {
                        slices[row - minRow, col - minCol] = this.slices[row, col];
                    }
                }
                this.slices = slices;

                // Adjust for first slice
                z = Math.Max(z, 0);
                // After the old cells are shifted, a negative index becomes 0, the new first row
                // or column.
                t = Math.Max(t, 0);
            }
            this.slices[t, z] = c;
            UpdateExtent();
            UpdateResource();
        }

        /// <summary>
        /// Z and T are absolute coordinates. Removing a missing or out-of-range cell does nothing.
        /// </summary>
        public void RemoveSlice(int z, int t) {
            if (IsEmpty) return;
            IsBoundingBox = false;
            
            // The origin is recorded before UpdateExtent, so it can be compared afterwards to
            // detect that the lowest slice was removed.
            int z0 = (int)Math.Floor(this.location.Z * units.ZRes);
            int t0 = (int)Math.Floor(this.location.T * units.TRes);
            z -= z0;
            t -= t0;

            int cols = slices.GetLength(1);
            int rows = slices.GetLength(0);
            if (z < 0 || z >= cols || t < 0 || t >= rows || slices[t, z] == null) { return; }

            slices[t, z] = null;
            UpdateExtent();
            int z1 = (int)Math.Floor(this.location.Z * units.ZRes);
            int t1 = (int)Math.Floor(this.location.T * units.TRes);
            // When no cluster remains, UpdateExtent leaves the minimum Z at double.MaxValue. That
            // case empties the feature completely.
            if (this.location.Z == double.MaxValue) {
                slices = null;
                this.extent = FourSpace.Empty;
            }
            else if (z1 > z0 || t1 > t0) {
                // Top/Right slice removed - shift remaining slices
                for (int row = t1 - t0; row < rows; row++) {
                    for (int col = z1 - z0; col < cols; col++) {
                        slices[row - t1 + t0, col - z1 + z0] = slices[row, col];
                        slices[row, col] = null;
                    }
                }
            }
            UpdateResource();
        }

        /// <summary>
        /// Drops the grid, so a non-empty feature then reads as a bounding box with its current
        /// location and extent.
        /// </summary>
        public void ClearSlices() {
            this.slices = null;
            UpdateResource();
        }

        /// <summary>
        /// Same effect as ClearSlices.
        /// </summary>
        public void Clear() {
            this.slices = null;
            UpdateResource();
        }

        /// <summary>
        /// Uses the outline's own origin as the cluster position.
        /// </summary>
        public void AddComponent(int z, int t, Outline comp) {
            if (comp == null) throw new ArgumentNullException();
            AddComponent(comp.X0, comp.Y0, z, t, comp);
        }

        /// <summary>
        /// Adds an outline at absolute slice (z, t). It starts a new cluster in an empty cell, or
        /// merges into the existing cluster of that cell. Empty or null outlines throw.
        /// </summary>
        public void AddComponent(double x, double y, int z, int t, Outline comp) {
            if (comp == null) throw new ArgumentNullException();
            if (comp.IsEmpty) throw new ArgumentException("Outline is empty.");

            Cluster c = null;

            if (IsEmpty) {
                // The outline is moved so its origin is (0, 0), and x and y become the cluster's
                // position.
                if (comp.X0 != 0 || comp.Y0 != 0) comp.Shift(-comp.X0, -comp.Y0);
                c = new Cluster(new FourCoord(x, y, z, t), comp);
                c.UpdateBounds();
                this.slices = new Cluster[1, 1] { { c } };
                this.location = c.Location;
                this.extent = new FourSpace(c.Width, c.Height, 1, 1);
                UpdateResource();
                return;
            }

            IsBoundingBox = false;
            // Grab the existing offsets
            int z0 = (int)Math.Floor(this.location.Z * units.ZRes);
            int t0 = (int)Math.Floor(this.location.T * units.TRes);
            z -= z0;
            t -= t0;

            // Expand if necessary
            int cols = slices.GetLength(1);
            int rows = slices.GetLength(0);
            // Same growth rule as SetSlice.
            if (z < 0 || z >= cols || t < 0 || t >= rows) {
                // Out of bounds - need to resize slices
                int minCol = Math.Min(z, 0);
                int minRow = Math.Min(t, 0);
                Cluster[,] slices = new Cluster[Math.Max(t + 1, rows - minRow), Math.Max(z + 1, cols - minCol)];
                for (int row = 0; row < rows; row++) {
                    for (int col = 0; col < cols; col++) {
                        slices[row - minRow, col - minCol] = this.slices[row, col];
                    }
                }
                this.slices = slices;

                // Adjust for first slice
                z0 += minCol;
                // The origin moves down by the same amount the old cells were shifted. Example:
                // with z0 = 5 and a request for Z = 3, the relative index is -2, so z0 becomes 3,
                // the index becomes 0, and the cluster gets Z = 3.
                t0 += minRow;
                z = Math.Max(z, 0);
                t = Math.Max(t, 0);
            }

            // Add the clusters
            c = slices[t, z];
            // An empty cell gets a new cluster, whose coordinates are the relative index plus the
            // adjusted origin.
            if (c == null) {
                if (comp.X0 != 0 || comp.Y0 != 0) comp.Shift(-comp.X0, -comp.Y0);
                c = new Cluster(new FourCoord(x, y, z + z0, t + t0), comp);
                c.UpdateBounds();
                slices[t, z] = c;
            }
            else {
                // For an existing cluster, the outline is shifted by minus that cluster's location
                // before merging.
                comp.Shift(-c.Location.X, -c.Location.Y);
                c.AddComponent(comp);
            }
            UpdateExtent();
            UpdateResource();
        }

        /// <summary>
        /// Moves the feature and every non-null cluster by the same 4D offset. A zero offset
        /// returns at once. Any non-numeric component throws before anything moves.
        /// </summary>
        public void Shift(double x, double y, double z, double t, bool updateResource) {
            if (x == 0 && y == 0 && z == 0 && t == 0) return;
            if (!MathUtil.IsNumeric(x) || !MathUtil.IsNumeric(y) || !MathUtil.IsNumeric(z) || !MathUtil.IsNumeric(t)) {
                throw new ArgumentException(string.Format("Invalid shift values ({0},{1},{2},{3})", x, y, z, t));
            }
            FourCoord shift = new FourCoord(x, y, z, t);
            this.location += shift;

            if (this.slices != null) {
                for (int row = 0; row < this.slices.GetLength(0); row++) {
                    for (int col = 0; col < this.slices.GetLength(1); col++) {
                        // Empty slice cells are skipped.
                        if (this.slices[row, col] != null) this.slices[row, col].Location += shift;
                    }
                }
            }

            if (updateResource) {
                UpdateResource();
            }
        }

        /// <summary>
        /// With a grid, each cluster scales itself and the extent is recomputed from the clusters.
        /// A bounding box instead scales its location and extent in X and Y, keeping Z and T.
        /// </summary>
        public void Scale(double x, double y, bool updateResource) {
            if (this.slices != null) {
                for (int row = 0; row < this.slices.GetLength(0); row++) {
                    for (int col = 0; col < this.slices.GetLength(1); col++) {
                        if (this.slices[row, col] != null) this.slices[row, col].Scale(x, y);
                    }
                }
                UpdateExtent();
            }
            else if (!IsEmpty) {
                this.location *= new FourCoord(x, y, 1, 1);
                this.extent *= new FourSpace(x, y, 1, 1);
            }

            if (updateResource) {
                UpdateResource();
            }
        }

        /// <summary>
        /// Clears tags and every link and cached reference, so this node no longer holds references
        /// to neighbouring nodes, lineage objects or its field. The neighbours' links back to this
        /// node are left unchanged.
        /// </summary>
        public void Dispose() {
            this.Tags.Clear();
            this.successor = null;
            this.predecessor = null;
            this.owner = null;
            
            this.parent = null;
            this.child1 = null;
            this.child2 = null;
            this.field = null;
            this.cachedTrajectoryHead = null;
            this.cachedTrajectoryTail = null;
        }

        void UpdateExtent() {
            UpdateExtent(false);
        }

        /// <summary>
        /// Sets location to the minimum cluster corner. Width and height reach the largest far
        /// edge. Depth and span count inclusive slices. Example: clusters at Z 2 and Z 4 give depth
        /// 3. With recursive set, each cluster first refreshes its own bounds.
        /// </summary>
        void UpdateExtent(bool recursive) {
            const double INF = double.MaxValue;
            const double NINF = double.MinValue;
            double minX = INF;
            double minY = INF;
            double minZ = INF;
            double minT = INF;
            double maxX = NINF;
            double maxY = NINF;
            double maxZ = NINF;
            double maxT = NINF;

            //	Find min/max coords
            foreach (Cluster cluster in this.slices) {
                if (cluster == null) { continue; }
                if (recursive) cluster.UpdateBounds(true);

                if (cluster.Location.X < minX) { minX = cluster.Location.X; }
                if (cluster.Location.X + cluster.Width > maxX) { maxX = cluster.Location.X + cluster.Width; }
                if (cluster.Location.Y < minY) { minY = cluster.Location.Y; }
                if (cluster.Location.Y + cluster.Height > maxY) { maxY = cluster.Location.Y + cluster.Height; }
                if (cluster.Location.Z < minZ) { minZ = cluster.Location.Z; }
                if (cluster.Location.Z > maxZ) { maxZ = cluster.Location.Z; }
                if (cluster.Location.T < minT) { minT = cluster.Location.T; }
                if (cluster.Location.T > maxT) { maxT = cluster.Location.T; }
            }
            this.location = new FourCoord(minX, minY, minZ, minT);
            this.extent = new FourSpace(maxX - minX, maxY - minY, maxZ - minZ + 1, maxT - minT + 1);
        }

        protected void UpdateResource() {
            // Nothing resourced anymore
        }

        /// <summary>
        /// Calls the base Update with a null Result.
        /// </summary>
        public void Update() {
            base.Update((Result)null);
        }

        /// <summary>
        /// Returns the four corners of GetUnitBounds in clockwise screen order, starting at the
        /// top-left.
        /// </summary>
        public virtual PointF[] GetOutline() {
            // Bounding Box
            Rectangle box = GetUnitBounds();
            return new PointF[4] { 
                new PointF(box.X, box.Y), 
                new PointF(box.X + box.Width, box.Y), 
                new PointF(box.X + box.Width, box.Y + box.Height), 
                new PointF(box.X, box.Y + box.Height)
            };
        }

        public Rectangle GetUnitBounds() {
            return GetUnitBounds(FourRes.Default);
        }

        /// <summary>
        /// Location is treated as the center of the box. Example, after conversion: center (10, 10)
        /// and extent 4 by 4 give corners (8, 8) and (12, 12), and the rectangle (8, 8, 5, 5),
        /// because floored ends are inclusive.
        /// </summary>
        public Rectangle GetUnitBounds(FourRes pixelRes) {
            if (IsEmpty) return Rectangle.Empty;

            FourSpace charSpace = this.extent.Convert(this.units, pixelRes);
            // An undefined location is treated as the origin.
            FourCoord charLocation = this.location.IsUndefined ? FourCoord.Origin : this.location.Convert(this.units, pixelRes);

            FourCoord p1 = charLocation.Translate(FourSpace.FromXY(-charSpace.Width / 2.0, -charSpace.Height / 2.0, charSpace));
            FourCoord p2 = p1.Translate(charSpace);
            int x0 = (int)Math.Floor(p1.X);
            int y0 = (int)Math.Floor(p1.Y);
            return new Rectangle(x0, y0, (int)Math.Floor(p2.X) - x0 + 1, (int)Math.Floor(p2.Y) - y0 + 1);
        }
        /// <summary>
        /// Only overridden for Trajectories.  For now only used with Line Points
        /// </summary>
        /// <returns></returns>
        public RectangleF GetBoundingBox() {
            // case: track point
            if (type == FeatureType.Trajectory) {
                // Trajectory points center their box on trackBoundingBoxCenter with the
                // unconverted extent. Other features use the integer unit bounds.
                return DrawUtil.CreateRectFromCenterPoint(trackBoundingBoxCenter.X, trackBoundingBoxCenter.Y, (float)extent.Width, (float)extent.Height);
            }
            else {
                return GetUnitBounds();
            }
        }

        /// <summary>
        /// When the regular box has X and Y both at or below 0, it is replaced by the mask-based
        /// estimate. Any exception is swallowed, and the last assigned box is returned, which is
        /// Empty if GetBoundingBox failed.
        /// </summary>
        public RectangleF GetBestBoundingBox() {
            RectangleF boundingBox = RectangleF.Empty;
            try {
                boundingBox = this.GetBoundingBox();
                if (boundingBox.X <= 0 && boundingBox.Y <= 0) {
                    boundingBox = this.GetBoundingBoxEstimate();      
                }
            }
            catch { }
            return boundingBox;
        }

        /// <summary>The value (label) of the feature's mask at a point of the feature inside it; 0 without a mask.</summary>
        public int GetMaskColorOfFeature() {
            // The probe point comes from ImagingUtility. The result is the mask pixel at that
            // point in this feature's Z and T, or 0 when there is no mask or the point lies
            // outside the mask.
            Image mask = ImagingUtility.GetFeatureMask(this);
            PointF point = ImagingUtility.GetFeaturePointWithinMask(this, false, 20);
            if (mask == null || point.X < 0 || point.Y < 0 || point.X >= mask.Width || point.Y >= mask.Height)
                return 0;
            return mask.GetPixel((int)point.X, (int)point.Y, Z, T);
        }

        /// <summary>
        /// Estimates the object's extent in its mask by ray casting from one inside point, falling
        /// back to the feature's XY location. It returns Empty when there is no mask or the point's
        /// X and Y are both 0 or less.
        /// </summary>
        public RectangleF GetBoundingBoxEstimate() {
            RectangleF box = RectangleF.Empty;

            Image mask = ImagingUtility.GetFeatureMask(this);
            PointF point = ImagingUtility.GetFeaturePointWithinMask(this, false, 20);
            if (point.X <= 0 && point.Y <= 0) {
                point = this.XYLocation;
            }

            if (mask == null || (point.X <= 0 && point.Y <= 0))
                return RectangleF.Empty;

            // Each of the 8 directions records the step at which it first meets a background pixel
            // (value 0), or the last in-image step when it reaches the image edge. The loop runs
            // until every direction has a nonzero distance.
            int[] distances = new int[8];
            int diff = 1;
            while (Array.Exists(distances, x => x == 0)) {
                for (int i = 0; i < distances.Length; i++) {
                    if (distances[i] != 0)
                        continue;
                    // Index to direction, as (x, y): 0 gives (0, +), 1 gives (+, +), 2 gives (+,
                    // 0), 3 gives (+, -), 4 gives (0, -), 5 gives (-, -), 6 gives (-, 0), 7 gives
                    // (-, +).
                    int xDiff = i % 4 == 0 ? 0 : i / 4 % 2 == 0 ? diff : -diff;
                    int yDiff = (i + 2) % 4 == 0 ? 0 : (i + 2) / 4 % 2 == 0 ? diff : -diff;
                    if ((int)point.X + xDiff < 0 || (int)point.X + xDiff >= mask.Width || (int)point.Y + yDiff < 0 || (int)point.Y + yDiff >= mask.Height)
                        distances[i] = diff - 1;
                    else if (mask.GetPixel((int)point.X + xDiff, (int)point.Y + yDiff, this.Z, this.T) == 0)
                        distances[i] = diff;
                }
                diff++;
            }
            // The left edge uses the directions with negative x (5, 6, 7), and the top edge uses
            // those with negative y (3, 4, 5).
            box.Location = new PointF(
                Math.Min(Math.Min(point.X - distances[5], point.X - distances[6]), point.X - distances[7]),
                Math.Min(Math.Min(point.Y - distances[3], point.Y - distances[4]), point.Y - distances[5])
            );
            // The right edge uses directions 1, 2 and 3, and the bottom edge uses 7, 0 and 1. Each
            // edge keeps the farthest reach.
            box.Size = new SizeF(
                Math.Max(Math.Max(point.X + distances[1], point.X + distances[2]), point.X + distances[3]) - box.Location.X,
                Math.Max(Math.Max(point.Y + distances[7], point.Y + distances[0]), point.Y + distances[1]) - box.Location.Y
            );            

            return box;
        }

        /// <summary>
        /// Links a child to the Track
        /// </summary>
        /// <param name="child1"></param>
        /// <param name="child2"></param>
        public Feature Link(Feature child1, Feature child2) {
            // Pick one branch and "Keep the same value", and then just link to the new child
            Child1 = child1;
            // Links in both directions through labels: the children's head labels are stored on
            // this head, and this head's label is stored as each child's parent. A null child
            // clears that slot to 0.
            Child2 = child2;
            
            // setup link to parent for child1
            if (child1 != null) child1.Parent = this;

            // setup link to parent for child2
            if (child2 != null) child2.Parent = this;
                
            return this;
        }

        /// <summary>
        /// Returns Features that has the current track has it's child1 node and it's descendents (i.e. sub-lineage) and also the current track's child2 node and it's descendents
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Feature> GetSubLineage() {
            // Depth-first and pre-order, starting with this feature. Child2 is pushed before
            // Child1 so Child1's whole branch is returned first. Null children are popped and
            // skipped.
            Stack<Feature> remainingFeatures = new Stack<Feature>(new Feature[] { this });
            while (remainingFeatures.Count > 0) {
                Feature curr = remainingFeatures.Pop();
                if (curr != null) {
                    yield return curr;
                    remainingFeatures.Push(curr.Child2);
                    remainingFeatures.Push(curr.Child1);
                }
            }
        }        

        /// <summary>
        /// Derives a lineage label from a feature's name. Parse failures are logged, and the method
        /// then returns 0.
        /// </summary>
        private int GetTrackLabelFromFeature(Feature inputFeature) {
            int label = 0;
            string nameStr = null;

            try {
                nameStr = inputFeature.name;
                if (nameStr.Contains('-')) {
                    // Every non-digit is removed, and up to the first four digits are read.
                    // Example: "ab-12345" gives 1234 + 8, the name length, which equals 1242. A
                    // Random seeded with that value then adds 10000 plus a value below 100. A name
                    // without digits makes Convert.ToInt32 throw, which leads to the logged
                    // fallback.
                    string aposGuidStr = Regex.Replace(nameStr, @"\D*", "");
                    label = Convert.ToInt32(aposGuidStr.Substring(0, Math.Min(aposGuidStr.Length, 4))) + nameStr.Length;
                    Random random = new Random(label);
                    label += random.Next(100) + 10000;
                }
                else if (nameStr.Contains("Track New ")) {
                    // These branches parse the input feature's name, as does the check above.
                    // Parse failures are logged and return 0.
                    label = Convert.ToInt32(inputFeature.name.Replace("Track New ", ""));
                }
                else if (nameStr.Contains("Track ")) {
                    // This check comes after "Track New " because "Track " also matches those
                    // names.
                    label = Convert.ToInt32(inputFeature.name.Replace("Track ", ""));
                }
            }
            catch {
                Logger.Log(Level.Warning, "DravoNia.Imaging.Feature", string.Format("Could not recover legacy data format to proper label number: '{0}'", nameStr));
            }
            return label;
        }

        #region IDeserializationCallback Members

        /// <summary>
        /// Repairs state after deserialization, which runs before Connect. Untyped features with
        /// trajectory links become trajectories. A head with no label, or with legacy parent/child
        /// references, gets labels derived from names, and a missing contact list becomes empty.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc) {
            // if type is not set, update type if track information is present
            if (type == FeatureType.None) { // cannot test for definite value "if (type == FeatureType.Undefined)", as the first element would then overwrite the value
                if (predecessor != null || successor != null) {
                    type = FeatureType.Trajectory;
                }
            }

            // if trajectory head, update lineage attributes
            if (IsTrajectoryHead) {
                if (label == 0) {
                    label = GetTrackLabelFromFeature(this);
                }
                if (TrajectoryHead.parent != null) {
                    parentLabel = GetTrackLabelFromFeature(parent);
                }
                if (child1 != null) {
                    child1Label = GetTrackLabelFromFeature(child1);
                }
                if (child2 != null) {
                    child2Label = GetTrackLabelFromFeature(child2);
                }
            }

            if (this.contactPointAssociations == null) {
                this.contactPointAssociations = new List<int>();
            }
        }

        #endregion


        /// <summary>
        /// Returns the point arrays of every component in the slice at absolute (z, t).
        /// </summary>
        public PointF[][] GetPoints(int z, int t) {
            if (this.IsEmpty) return new PointF[][] { };
            Cluster slice = GetSlice(z, t);
            PointF[][] points = new PointF[slice.Components.Length][];
            for (int i = 0; i < points.Length; i++) {
                points[i] = slice.GetPoints(i);
            }
            return points;
        }

        /// <summary>
        /// Uses only the first component of the slice. The area and centroid sums are the shoelace
        /// terms. Example: the unit square (0,0), (1,0), (1,1), (0,1) has area 1, and its sums of 3
        /// and 3 scaled by 1/6 give (0.5, 0.5).
        /// </summary>
        public PointF GetCentroid(int z, int t) {
            if (this.IsEmpty) return DrawUtil.NaPointF;
            PointF[] points = GetPoints(z, t)[0];

            // Area based on shoelace  formula
            float signedArea = 0;
            for (int i = 0; i < points.Length; i++) {
                int j = (i + 1) % points.Length;
                signedArea += points[i].X * points[j].Y;
                signedArea -= points[i].Y * points[j].X;
            }
            signedArea /= 2;	// Signed area
            
            // Centroidd
            float x = 0; 
            float y = 0; 
            float k = 0;
            for (int i = 0; i < points.Length; i++) {
                int j = (i + 1) % points.Length;
                k = points[i].X * points[j].Y - points[j].X * points[i].Y;
                x += (points[i].X + points[j].X) * k;
                y += (points[i].Y + points[j].Y) * k;                
            }
            // An outline with zero area divides by zero here, giving non-finite coordinates.
            k = 1 / (signedArea * 6);
            x *= k;
            y *= k;

            return new PointF(x, y);
        }

        /// <summary>
        /// Collects the cached XY points from the head to the tail, leaving out NA points, so the
        /// result can be shorter than the track.
        /// </summary>
        public PointF[] GetTrajectory() {

            List<PointF> points = new List<PointF>();

            Feature startNode = this.TrajectoryHeadCached; // go to start

            Feature feature = startNode;
            while (feature != null) {
                PointF pt = feature.CachedXYLocation;
                if (!DrawUtil.IsNaPoint(pt)) {
                    points.Add(pt);
                }
                feature = feature.successor;
            }

            return points.ToArray();
        }

        /// <summary>
        /// Searches forward or backward from this node for an exact T match. Returns null when no
        /// point has that T, for example when the track skips that time.
        /// </summary>
        public Feature GetTrajectoryPointAt(int tIndex) {
            int c = T;
            if (tIndex == c) {
                return this;
            }

            Feature validTrackPoint = null;
            if (tIndex > c) {
                validTrackPoint = this.successor;
                while (validTrackPoint != null && validTrackPoint.T != tIndex) {
                    validTrackPoint = validTrackPoint.successor;
                }
            }
            else if (tIndex < c) {
                validTrackPoint = this.predecessor;
                while (validTrackPoint != null && validTrackPoint.T != tIndex) {
                    validTrackPoint = validTrackPoint.predecessor;
                }
            }

            if (validTrackPoint != null && validTrackPoint.T == tIndex) {
                return validTrackPoint;
            }

            return null;
        }

        /// <summary>
        /// Covers every point with a defined location from the head onward. Only point locations
        /// are used, not their extents, and the rectangle is rounded outward.
        /// </summary>
        public Rectangle GetTrackBounds() {
            Feature feature = this.TrajectoryHeadCached;
            double minX, minY;
            minX = minY = double.MaxValue;
            double maxX, maxY;
            maxX = maxY = double.MinValue;
            while (feature != null) {
                if (!feature.location.IsUndefined) {
                    minX = Math.Min(minX, feature.location.X);
                    maxX = Math.Max(maxX, feature.location.X);
                    minY = Math.Min(minY, feature.location.Y);
                    maxY = Math.Max(maxY, feature.location.Y);
                }
                feature = feature.successor;
            }
            return DrawUtil.RoundOut(new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY)));
        }        

        public Rectangle GetTrackBounds(int startT, int endT) {
            double minX, minY;
            minX = minY = double.MaxValue;
            double maxX, maxY;
            maxX = maxY = double.MinValue;
            for (int t = startT + 1; t <= endT; t++) {
                Feature feature = this.TrajectoryHeadCached.GetTrajectoryPointAt(t);
                if (feature != null && !feature.location.IsUndefined) {
                    minX = Math.Min(minX, feature.location.X);
                    maxX = Math.Max(maxX, feature.location.X);
                    minY = Math.Min(minY, feature.location.Y);
                    maxY = Math.Max(maxY, feature.location.Y);
                }
            }
            return DrawUtil.RoundOut(new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY)));
        }

        /// <summary>
        /// Integer Z/T range of all defined points on the track, floored, with step 1 on both axes.
        /// </summary>
        public ZTRange GetTrackRange() {
            Feature feature = this.TrajectoryHead;
            double minZ, minT;
            minZ = minT = double.MaxValue;
            double maxZ, maxT;
            maxZ = maxT = double.MinValue;
            while (feature != null) {
                if (!feature.location.IsUndefined) {
                    minZ = Math.Min(minZ, feature.location.Z);
                    maxZ = Math.Max(maxZ, feature.location.Z);
                    minT = Math.Min(minT, feature.location.T);
                    maxT = Math.Max(maxT, feature.location.T);
                }
                feature = feature.successor;
            }
            return new ZTRange((int)Math.Floor(minZ), (int)Math.Floor(minT), (int)Math.Floor(maxZ), (int)Math.Floor(maxT), 1, 1);
        }

        /// <summary>
        /// Counts the nodes after this one, so a tail returns 0.
        /// </summary>
        public int GetSuccessorCount() {
            int count = 0;

            // Go to the track's end point
            Feature feature = this;
            while (feature.successor != null) {
                feature = feature.successor;
                count++;                
            }

            return count;
        }


        // Shorthand Access for 3D Navigating of Tracks
        public float GetCoordinate(Axis axis) {
            // Only X, Y and Z are supported. Any other axis, including T, throws.
            switch (axis) {
                case Axis.X: return this.X;
                case Axis.Y: return this.Y;
                case Axis.Z: return this.Z;
                default: throw new ArgumentException("Invalid axis given to GetCoordinate in TrackView");
            }
        }

        // Shorthand Access for 3D Navigating of Tracks (gives float value without casting back and forth when 
        // used in duplicate context)
        public float GetCoordinateFloat(Axis axis) {
            switch (axis) {
                case Axis.X: return this.XFloat;
                case Axis.Y: return this.YFloat;
                case Axis.Z: return this.ZFloat;
                default: throw new ArgumentException("Invalid axis given to GetCoordinate in TrackView");
            }
        }        

        /// <summary>
        /// The distance between the two locations, using X, Y and Z only.
        /// </summary>
        public double DistanceXYZ(Feature other) {
            return this.Location.DistanceXYZ(other.Location);
        }
        
        /// <summary>
        /// Every series measure of the source sample is copied onto this feature's sample, limited
        /// to this feature's single Z/T point. The source's own series range is read but not used.
        /// All stat measures are then copied in one call.
        /// </summary>
        public void CopyMeasurementData(Feature source) {
            int oldID = DataManager.Instance.AcquireSampleID(source);
            int newID = DataManager.Instance.AcquireSampleID(this);

            double[] seriesValues = null;
            string[] seriesQueries = DataManager.Instance.GetSeriesMeasures(oldID, false);
            string[] statsQueries = DataManager.Instance.GetStatMeasures(oldID, false);

            ZTRange range = null;
            ZTRange currentRange = ZTRange.GetPointRange(this.Z, this.T);

            foreach (string query in seriesQueries) {
                seriesValues = DataManager.Instance.GetSeries(query, oldID, out range);
                DataManager.Instance.AddSeries(query, newID, currentRange, seriesValues, true);
            }
            seriesValues = DataManager.Instance.GetValues(statsQueries, oldID);
            DataManager.Instance.AddStats(statsQueries, newID, seriesValues);
            
        }
	}

}
