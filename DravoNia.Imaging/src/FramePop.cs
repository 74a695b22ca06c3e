/*
 * Gathers summary statistics over the frames of one or more FrameSets, split by version, binding
 * and caching state. FramePop holds three flag filters. Filter and the shortcut properties build
 * narrower FramePops by ANDing those flags. Reading Frames runs Commit once, which walks
 * GetSamples and feeds each matching sample into a FrameStats that is then kept. GetSamples emits
 * one sample per entry of each frame's Map, holding back shared bindings until every image has
 * been walked. StatView wraps one RunningStats accumulator per measured quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Read-only view over a RunningStats accumulator; values enter through Add and are read back
    /// through these properties.
    /// </summary>
    public class StatView {
        public double Min { get { return model.Min; } }
        public double Max { get { return model.Max; } }
        public double Mean { get { return model.Mean; } }
        public double Variance { get { return model.Variance; } }
        public double Total { get { return model.Sum; } }

        /// <summary>
        /// Math.Round uses round-half-to-even by default, so a Min of 2.5 gives 2 and 3.5 gives 4
        /// before the cast to long.
        /// </summary>
        public long RoundMin { get { return (long)Math.Round(model.Min); } }
        public long RoundMax { get { return (long)Math.Round(model.Max); } }
        public long RoundTotal { get { return (long)Math.Round(model.Sum); } }

        /// <summary>
        /// Treats the values as uniform when Variance is within 1e-6 of zero according to
        /// AlmostEquals, e.g. all values equal to 4.
        /// </summary>
        public bool IsUniform { get { return Utility.MathUtil.AlmostEquals(Variance, 0, 1e-6); } }

        private DravoNia.Utility.RunningStats model = new DravoNia.Utility.RunningStats();
        public StatView() { }
        /// <summary>
        /// Builds a new accumulator from the two models, so the result reflects both inputs'
        /// values.
        /// </summary>
        public StatView(StatView a, StatView b) {
            this.model = new DravoNia.Utility.RunningStats(a.model, b.model);
        }
        public void Add(double val) {
            this.model.Push(val);
        }
        /// <summary>
        /// Exposes the accumulator itself so FrameStats can read its sample count N.
        /// </summary>
        public DravoNia.Utility.RunningStats GetModel() { 
            return this.model;
        }
    }

    public class FrameStats {
        /// <summary>
        /// FrameStats.Add pushes one value into every view, so Width's N equals the number of Add
        /// calls made through this object.
        /// </summary>
        public long Count { get { return Width.GetModel().N; } }
        public StatView Width { get; private set; }
        public StatView Height { get; private set; }
        public StatView Area { get; private set; }
        public StatView Storage { get; private set; }
        public StatView Version { get; private set; }

        public FrameStats() {
            this.Width = new StatView();
            this.Height = new StatView();
            this.Area = new StatView();
            this.Storage = new StatView();
            this.Version = new StatView();
        }

        /// <summary>
        /// Merges two FrameStats view by view; the two inputs must cover the same five quantities.
        /// </summary>
        public FrameStats(FrameStats a, FrameStats b) {
            this.Width = new StatView(a.Width, b: b.Width);
            this.Height = new StatView(a: a.Height, b: b.Height);
            this.Area = new StatView(a.Area, b.Area);
            this.Storage = new StatView(a.Storage, b.Storage);
            this.Version = new StatView(a.Version, b.Version);
        }

        public virtual void Add(Size4D dims, long storage, long version) {
            this.Width.Add(dims.Width);
            this.Height.Add(dims.Height);
            this.Area.Add(dims.Area);
            this.Storage.Add(storage);
            // The sign is dropped, so versions -3 and 3 are both recorded as 3.
            this.Version.Add(Math.Abs(version));
        }
    }

    public class ImageStats : FrameStats {
        public StatView Depth { get; private set; }
        public StatView Span { get; private set; }
        public StatView Planes { get; private set; }

        /// <summary>
        /// The base constructor has already created the five shared views; only the three extra
        /// views are made here.
        /// </summary>
        public ImageStats() {
            this.Depth = new StatView();
            this.Span = new StatView();
            this.Planes = new StatView();
        }

        public override void Add(Size4D dims, long storage, long version) {
            // Base first, so the shared views and the extra views receive one value each per call.
            base.Add(dims, storage, version);
            this.Depth.Add(dims.Depth);
            this.Span.Add(dims.Span);
            this.Planes.Add(dims.Planes);
        }
    }

    public class FramePop {
        /// <summary>
        /// Composite members are unions of the single bits, so a state bit passes a composite
        /// filter when it is one of its parts.
        /// </summary>
        [Flags]
        public enum Versions {
            None = 0x00,
            Active = 0x01,
            Inactive = 0x02,
            All = Active | Inactive,
        }
        /// <summary>
        /// NonAlias is 3, Bound is 7 and All is 15, so Unbound (8) is outside Bound.
        /// </summary>
        [Flags]
        public enum Bindings {
            None = 0x00,
            Simple = 0x01,
            Sink = 0x02,
            NonAlias = Simple | Sink,
            Alias = 0x04,
            Bound = Simple | Sink | Alias,
            Unbound = 0x08,
            All = Bound | Unbound,
        }
        /// <summary>
        /// Cached is 7, Stored is 11, Cacheable is 15 and All is 31; Synced and Unsynced count as
        /// both cached and stored.
        /// </summary>
        [Flags]
        public enum Cachings {
            None = 0x00,
            Synced = 0x01,
            Unsynced = 0x02,
            CachedAndStored = Synced | Unsynced,
            CachedOnly = 0x04,
            Cached = Synced | Unsynced | CachedOnly,
            StoredOnly = 0x08,
            Stored = Synced | Unsynced | StoredOnly,
            Cacheable = Cached | Stored,
            Uncacheable = 0x10,
            All = Cacheable | Uncacheable,
        }
        /// <summary>
        /// Filters start at All, so an unfiltered pop accepts any sample whose three states are
        /// each nonzero.
        /// </summary>
        private Versions VersionFilter = Versions.All;
        private Bindings BindingFilter = Bindings.All;
        private Cachings CachingFilter = Cachings.All;
        internal FrameManager Manager;
        internal IEnumerable<FrameSet> ImageSource;
        /// <summary>
        /// Null until the first Commit, then reused for every later read of Frames on this
        /// instance.
        /// </summary>
        private FrameStats Result;

        /// <summary>
        /// Each shortcut narrows one dimension and leaves the others at All, so chains intersect:
        /// Active.Simple keeps Versions.Active and Bindings.Simple.
        /// </summary>
        public FramePop Active { get { return Filter(Versions.Active, Bindings.All, Cachings.All); } }
        public FramePop Inactive { get { return Filter(Versions.Inactive, Bindings.All, Cachings.All); } }
        public FramePop Simple { get { return Filter(Versions.All, Bindings.Simple, Cachings.All); } }
        public FramePop Sink { get { return Filter(Versions.All, Bindings.Sink, Cachings.All); } }
        public FramePop NonAlias { get { return Filter(Versions.All, Bindings.NonAlias, Cachings.All); } }
        public FramePop Alias { get { return Filter(Versions.All, Bindings.Alias, Cachings.All); } }
        public FramePop Bound { get { return Filter(Versions.All, Bindings.Bound, Cachings.All); } }
        public FramePop Unbound { get { return Filter(Versions.All, Bindings.Unbound, Cachings.All); } }

        public FramePop Synced { get { return Filter(Versions.All, Bindings.All, Cachings.Synced); } }
        public FramePop Unsynced { get { return Filter(Versions.All, Bindings.All, Cachings.Unsynced); } }
        public FramePop CachedAndStored { get { return Filter(Versions.All, Bindings.All, Cachings.CachedAndStored); } }
        public FramePop CachedOnly { get { return Filter(Versions.All, Bindings.All, Cachings.CachedOnly); } }
        public FramePop Cached { get { return Filter(Versions.All, Bindings.All, Cachings.Cached); } }
        public FramePop StoredOnly { get { return Filter(Versions.All, Bindings.All, Cachings.StoredOnly); } }
        public FramePop Stored { get { return Filter(Versions.All, Bindings.All, Cachings.Stored); } }
        public FramePop Cacheable { get { return Filter(Versions.All, Bindings.All, Cachings.Cacheable); } }
        public FramePop Uncacheable { get { return Filter(Versions.All, Bindings.All, Cachings.Uncacheable); } }
        /// <summary>
        /// Always a plain FrameStats, filled on the first read and not refreshed afterwards.
        /// </summary>
        public FrameStats Frames { get { return Commit(); } }

        public FramePop(FrameSet image) : this(image.Manager, new FrameSet[] { image }) { }
        public FramePop(FrameManager m, IEnumerable<FrameSet> images) {
            Manager = m;
            ImageSource = images;
        }

        /// <summary>
        /// Returns this when nothing changes, keeping its cached Result; otherwise the new pop
        /// shares Manager and ImageSource but starts without a Result. Example: from All,
        /// Filter(Active, All, All) yields VersionFilter 3 &amp; 1 = 1.
        /// </summary>
        public FramePop Filter(Versions vf, Bindings bf, Cachings cf) {
            if (vf == VersionFilter && bf == BindingFilter && cf == CachingFilter) { return this; }
            return new FramePop(Manager, ImageSource) {
                VersionFilter = VersionFilter & vf,
                BindingFilter = BindingFilter & bf,
                CachingFilter = CachingFilter & cf,
            };
        }

        private FrameStats Commit() {
            if (Result == null) {
                Result = new FrameStats();
                foreach (var p in GetSamples()) {
                    // A sample passes when each state overlaps its filter. Unsynced (2) against
                    // Cached (7) gives 2 and passes; against StoredOnly (8) it gives 0 and is
                    // dropped.
                    if ((p.BindingState & BindingFilter) != 0
                    && (p.VersionState & VersionFilter) != 0
                    && (p.CachingState & CachingFilter) != 0) {
                        Result.Add(p.Dimensions, p.Storage, p.Activated);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// A struct, so each yield and each List.Add stores a copy of the working sample at that
        /// moment.
        /// </summary>
        struct FrameSample {
            public Size4D Dimensions;
            public long Storage;
            public long Activated;

            public Versions VersionState;
            public Bindings BindingState;
            public Cachings CachingState;
            /// <summary>
            /// True only when all three states are set to something other than None.
            /// </summary>
            public bool HasState { get {
                return VersionState != Versions.None && BindingState != Bindings.None && CachingState != Cachings.None;
            } }
        }

        /// <summary>
        /// Lazy iterator. Samples for bindings with one reference or fewer, aliases and null
        /// entries come out during the image walk; bindings with more than one reference come out
        /// after it.
        /// </summary>
        private IEnumerable<FrameSample> GetSamples() {
            var bindingSet = new Dictionary<FrameBinding, List<FrameSample>>();
            foreach (var image in ImageSource) {
                foreach (var f in image.GetAll()) {
                    if (f == null) { continue; }
                    // One working sample per frame, reused for every entry of the frame's Map.
                    var shared = new FrameSample { Dimensions = f.Dims, Activated = f.Activated,
                        VersionState = (f == image.Current) ? Versions.Active : Versions.Inactive,
                    };
                    foreach (var b in f.Map) {
                        // Reset per entry because the struct is reused; otherwise a Simple entry's
                        // bytes would carry into the next Sink, Alias or Unbound sample.
                        shared.Storage = 0;
                        if (b == null) {
                            shared.BindingState = Bindings.Unbound;
                        } else if (!b.IsAlias) {
                            // Shared bindings are deferred so that exactly one of their users can
                            // later be chosen to carry the Simple or Sink state and the storage
                            // bytes.
                            if (b.Refs > 1) {
                                List<FrameSample> slist;
                                if (bindingSet.TryGetValue(b, out slist)) {
                                    slist.Add(shared);
                                } else {
                                    bindingSet.Add(b, new List<FrameSample> { shared });
                                }
                                // Skips the yield; this sample is emitted in the second pass.
                                continue;
                            }
                            // A binding with a Filter counts as Sink and adds no storage; only
                            // Simple bindings report bytes.
                            if (b.Filter != null) {
                                shared.BindingState = Bindings.Sink;
                            } else {
                                shared.BindingState = Bindings.Simple;
                                shared.Storage = b.File.GetBytes(b.Address);
                            }
                        } else {
                            shared.BindingState = Bindings.Alias;
                        }
                        // For a null entry this yields Uncacheable, since GetCachingState rejects
                        // null.
                        shared.CachingState = GetCachingState(b);
                        yield return shared;
                    }
                }
            }
            foreach (var entry in bindingSet) {
                var b = entry.Key;
                // Computed once per binding and shared by all of its samples.
                var caching = GetCachingState(b);
                var actual = false;
                for (var i = 0; i < entry.Value.Count; ++i) {
                    var shared = entry.Value[i];
                    // The first sample in list order whose Activated equals the site's Activated
                    // becomes the owner; all others are Alias. With users activated at 5, 7 and 7
                    // and a site at 7, only the second is owner. If none matches, all are Alias.
                    if (!actual && shared.Activated == b.Site.Activated) {
                        actual = true;
                        if (b.Filter != null) {
                            shared.BindingState = Bindings.Sink;
                        } else {
                            shared.BindingState = Bindings.Simple;
                            shared.Storage = b.File.GetBytes(b.Address);
                        }
                    } else {
                        shared.BindingState = Bindings.Alias;
                    }
                    shared.CachingState = caching;
                    yield return shared;
                }
            }
        }

        private Cachings GetCachingState(FrameBinding b) {
            // Null bindings, missing sites and sites with zero or negative area are Uncacheable.
            if (b == null || b.Site == null || b.Site.Dims.Area < 1) { return Cachings.Uncacheable; }
            var fbuf = Manager.Buffer.Lookup(b);
            // A buffer entry counts as cached only when its Cost is positive; otherwise the data
            // is treated as stored only.
            if (fbuf != null && fbuf.Cost > 0) {
                if (fbuf.Dirty) {
                    // A dirty buffer whose address also exists in the file is Unsynced; without a
                    // file copy it is CachedOnly.
                    if (b.File.Contains(b.Address)) {
                        return Cachings.Unsynced;
                    }
                    return Cachings.CachedOnly;
                }
                return Cachings.Synced;
            }
            return Cachings.StoredOnly;
        }
    }
}
