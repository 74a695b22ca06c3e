/*
 * MaskDisplayModel keeps the mask overlay display state for one DisplayModel: override and layer
 * lists, on/off switches and opacity. Its setters raise ModelChanged so that listeners can react.
 * The color and lookup-table properties do not hold their own data; they read tags from the mask
 * image chosen by the parent's active field of view, its channel C and the current mask index,
 * through ImagingUtility. LineageInfo takes a root Feature and its FieldLineageInfo, gets a fresh
 * sample ID, and analyzes the site's series and stat measures for that lineage.
 * AddTrackMeasureStats must be called before Stats is read, because Stats stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Utility;
using DravoNia.Modeling;
using System.Linq;

namespace DravoNia.Imaging
{
    public class MaskDisplayModel
    {

        public event MaskDisplayModelChangedHandler ModelChanged;

        public bool AllowUpdate { get { return allowUpdate; } set { allowUpdate = value; } }

        private DisplayModel parent;
        private List<ChannelMaskPair> overrides;
        private bool layersOn;
        private bool currentMaskOn;
        private List<ChannelMaskPair> layers = new List<ChannelMaskPair>();
        private float maskOpacity = 0.5f;
        private Color lastColorUpdatedTo = Color.Empty;
        private bool allowUpdate = true;

        public MaskDisplayModel(DisplayModel parent)
        {
            this.parent = parent;
        }

        public DisplayModel Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        /// <summary>
        /// Falls back to 0 when there is no parent or no active channel mask. The color properties
        /// below use this index to choose whose tags they read.
        /// </summary>
        public int CurrentMaskIndex
        {
            get
            {

                if (Parent == null || parent.ActiveChannelMask == null) return 0;
                return Parent.ActiveChannelMask.Mask;
            }
        }
        public List<ChannelMaskPair> Overrides
        {
            get
            {
                // The list is built on first read with count + 1 null entries, where count is the
                // largest channel count over the parent's fields. For example, fields with 2 and 3
                // channels give 4 slots, and with no parent there is a single slot. ClearMasks
                // resets it so that the next read resizes it for the current fields.
                if (overrides == null)
                {
                    var count = 0;
                    if (parent != null)
                    {
                        foreach (Field f in parent.Fields)
                        {
                            count = Math.Max(count, f.Channels.Count);
                        }
                    }
                    overrides = new List<ChannelMaskPair>(new ChannelMaskPair[count + 1]);
                }
                return overrides;
            }
            set
            {
                if (ModelChanged != null && overrides != value)
                {
                    overrides = value;
                    ModelChanged(this);
                }
            }
        }

        public bool AnyLayerVisible
        {
            get
            {
                // A layer counts as visible only when the list is non-empty and LayersOn is set.
                return Layers.Count > 0 && LayersOn;
            }
        }

        public List<ChannelMaskPair> Layers
        {
            get { return layers; }
            set
            {
                // A null assignment becomes an empty list, so Layers never returns null. The event
                // is raised even if the same list is assigned again.
                layers = value ?? new List<ChannelMaskPair>();
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
            }
        }

        public bool CurrentMaskOn
        {
            get
            {
                return currentMaskOn;
            }
            set
            {
                // ModelChanged is raised only when the value actually changes.
                if (value != currentMaskOn)
                {
                    currentMaskOn = value;
                    if (ModelChanged != null)
                    {
                        ModelChanged(this);
                    }
                }
            }
        }

        public bool LayersOn
        {
            get { return layersOn; }
            set
            {
                if (ModelChanged != null)
                {
                    layersOn = value;
                    ModelChanged(this);
                }
            }
        }

        public float Opacity
        {
            get { return maskOpacity; }
            set
            {
                // The opacity starts at 0.5, and the event is raised only for a different value.
                if (ModelChanged != null && maskOpacity != value)
                {
                    maskOpacity = value;
                    ModelChanged(this);
                }
            }
        }

        public Color[] CurrentCustomColorTable
        {
            get
            {
                if (parent == null || parent.ActiveFov == null) return null;
                if (layers == null || layers.Count < 0) return null;
                // Only an OverlayImageDrawingSettings stored in the "MaskColor" tag supplies a
                // lookup table; any other tag gives null.
                var tag = ImagingUtility.GetChannelMaskTagObject(parent.ActiveFov, parent.C, CurrentMaskIndex, "MaskColor");
                if (tag is OverlayImageDrawingSettings)
                {
                    var result = (tag as OverlayImageDrawingSettings).OverrideColorByLabelLUT;
                    return result;
                }
                return null;
            }
        }

        public Color CustomColor
        {
            get
            {
                Color result = Color.Empty;
                if (parent == null || parent.ActiveFov == null) return result;
                if (layers == null || layers.Count < 0) return Color.Red;
                // The color is looked up in this order: the "MaskColor" tag, then the
                // "LastNonGrayMaskColor~" tag. Drawing settings yield their Color and a plain
                // Color is returned as it is; anything else gives red. With no parent or active
                // field of view the result is Color.Empty.
                var tag = ImagingUtility.GetChannelMaskTagObject(parent.ActiveFov, parent.C, CurrentMaskIndex, "MaskColor");
                if (tag == null)
                {
                    tag = ImagingUtility.GetChannelMaskTagObject(parent.ActiveFov, parent.C, CurrentMaskIndex, "LastNonGrayMaskColor~");
                }
                if (tag is OverlayImageDrawingSettings)
                {
                    return (tag as OverlayImageDrawingSettings).Color;
                }
                else if (tag is Color)
                {
                    return (Color)tag;
                }
                else
                {
                    return Color.Red;
                }
            }
            set
            {
                // The setter does not change what the getter returns. It only records the value
                // and notifies listeners when it differs from the last value passed in.
                if (ModelChanged != null && lastColorUpdatedTo != value)
                {
                    ModelChanged(this);
                }
                lastColorUpdatedTo = value;
            }
        }

        public bool ColorByLUT
        {
            get
            {
                if (parent == null || parent.ActiveFov == null) return false;
                Image img = ImagingUtility.GetImage(parent.ActiveFov, parent.C, CurrentMaskIndex);
                bool result = false;
                // The tag is read as follows: null gives false and drawing settings give true. A
                // string is true only when it equals bool.TrueString exactly, which is
                // case-sensitive. Any other value is unboxed as a bool, and this throws for
                // non-bool types.
                if (img != null && img.Tags.Contains("ColorByLUT"))
                {
                    object tagVal = img.Tags["ColorByLUT"];
                    if (tagVal == null) return result;
                    else if (tagVal is OverlayImageDrawingSettings)
                    {
                        result = true;
                    }
                    else if (tagVal is string)
                    {
                        result = bool.TrueString == (string)tagVal;
                    }
                    else result = (bool)tagVal;
                }
                return result;
            }
        }
        /// <summary>
        /// All three fields are reset directly rather than through their setters, so ModelChanged
        /// fires exactly once.
        /// </summary>
        public void ClearMasks()
        {
            this.overrides = null;
            this.layersOn = false;
            // This sets layers to an empty list, as the setter does for a null assignment.
            // Layers and AnyLayerVisible then see an empty list until a new list is assigned.
            this.layers = new List<ChannelMaskPair>();
            if (ModelChanged != null)
            {
                ModelChanged(this);
            }
        }

        public void ForceRefresh()
        {
            if (ModelChanged != null)
            {
                ModelChanged(this);
            }
        }
    }
    public class LineageInfo
    {
        public FieldLineageInfo Site;
        public Feature Root;
        public int SampleID;
        public Dictionary<string, double[]> Data;
        public Dictionary<string, RunningStats> Stats;

        public LineageInfo(Feature root, FieldLineageInfo site)
        {
            Site = site;
            Root = root;
            // Each instance takes a new ID from DataManager, even when the same root is analyzed
            // again.
            SampleID = DataManager.Instance.AcquireNewID();
            Data = LineageCalc.Analyze(root, site.SeriesMeasures.Concat(site.StatMeasures));
        }

        public override string ToString()
        {
            return String.Format("Lineage {0} [{1}]", Root.Name, SampleID);
        }

        /// <summary>
        /// Builds one RunningStats per track measure. It pushes every value of that measure's
        /// series for every feature in the root's sub-lineage. A repeated measure name overwrites
        /// the earlier entry.
        /// </summary>
        internal void AddTrackMeasureStats()
        {
            Stats = new Dictionary<string, RunningStats>(Site.TrackMeasures.Length);
            foreach (string measure in Site.TrackMeasures)
            {
                var s = new RunningStats();
                foreach (Feature f in Root.GetSubLineage())
                {
                    double[] ser = DataManager.Instance.GetSeries(measure, f.SampleID);
                    for (int i = 0; i < ser.Length; i++)
                        s.Push(ser[i]);
                }
                Stats[measure] = s;
            }
        }
    }
}
