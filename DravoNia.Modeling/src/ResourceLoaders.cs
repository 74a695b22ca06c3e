using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
    /// <summary>
    /// Base class for helpers that load the blocks of a target
    /// <see cref="Resource"/>. A loader listens to the <see cref="ResourceBase"/>
    /// of its target and keeps track of which blocks have been written.
    /// </summary>
    /// <seealso cref="Resource"/>
    /// <seealso cref="ResourceBase"/>
    public abstract partial class ResourceLoader : MTDisposableBase
    {
        /// <summary>
        /// Target <see cref="Resource"/> set initially.
        /// </summary>
        protected Resource target;

        /// <summary>
        /// Loaded block offsets set initially.
        /// </summary>
        protected BitArray loaded;

        /// <summary>
        /// Read-only flag set initially.
        /// </summary>
        protected bool readOnly;

        /// <summary>
        /// Temporary read-only switch. See <see cref="ReadOnly"/>.
        /// </summary>
        protected bool temporaryReadOnly;

        #region Extension/Hack ====
        /// <summary>
        /// When set, <see cref="Load"/> loads blocks in bundled form.
        /// </summary>
        public bool LoadBundled;
        #endregion ================

        #region Virtual Methods ====
        /// <summary>
        /// Reads the requested <paramref name="block"/> offset for the target
        /// <see cref="Resource"/> and returns it.
        /// </summary>
        public abstract object Read(int block);
        #endregion ================

        /// <summary>
        /// Read-only state. <c>true</c> when the loader was created read-only
        /// or the temporary read-only switch is set; setting it changes only
        /// the temporary switch.</summary>
        public bool ReadOnly {
            // A loader built read-only stays read-only. Clearing the temporary switch never
            // overrides the constructor flag.
            get { return readOnly || temporaryReadOnly; }
            // Only the temporary switch changes. Setting false on a loader created read-only still
            // leaves ReadOnly true.
            set { temporaryReadOnly = value; }
        }

        /// <summary>
        /// getter returns the target.
        /// </summary>
        public Resource Resource { get { return target; } }

        /// <summary>
        /// Number of unavailable blocks.
        /// </summary>
        public int Remaining {
            // A read-only loader reports every block as remaining, even ones marked loaded,
            // because it never writes to the target.
            get {
                // No bitmap reports 0 remaining.
                if (loaded == null) { return 0; }
                if (readOnly) { return loaded.Count; }
                int rem = 0;
                // Counts the clear bits. With 5 blocks and bits 0 and 3 set, rem is 3.
                for (int c = 0; c < loaded.Count; ++c) { if (!loaded[c]) { rem++; } }
                return rem;
            }
        }

        /// <summary>
        /// List of loaded block offsets.
        /// </summary>
        public BitArray Loaded {
            // Returns a copy, so callers cannot change the loader's bookkeeping. Without a bitmap
            // it returns an empty array rather than null.
            get { return loaded != null ? new BitArray(loaded) : new BitArray(0); }
        }

        /// <summary>
        /// Processing status of the target. Invalid means the loader is
        /// disposed or has no target, LoadedNone that nothing is loaded,
        /// LoadedAll that everything is loaded and LoadedSome that part is
        /// loaded or the target is too large to tell.</summary>
        public ResourceLoaderStatus Status {
            get {
                // Checked first, so a disposed loader never walks a bitmap it no longer keeps up.
                if (isDisposed || target == null) { return ResourceLoaderStatus.Invalid; }
                // Above 10000 blocks the count is skipped and LoadedSome is reported to avoid a
                // full scan on every write. Such a loader therefore never reports LoadedAll, so
                // the default DisposeWhen does not fire for it through this path.
                if (target.BlockCount > 10000) { return ResourceLoaderStatus.LoadedSome; }
                int rem = Remaining;
                // This test comes before the zero test, so a target with 0 blocks reports
                // LoadedNone, not LoadedAll.
                if (rem == target.BlockCount) { return ResourceLoaderStatus.LoadedNone; }
                if (rem == 0) { return ResourceLoaderStatus.LoadedAll; }
                return ResourceLoaderStatus.LoadedSome;
            }
        }

        /// <summary>
        /// Connections of this loader; none by default.
        /// </summary>
        public virtual string[] Connections { get { return new string[0]; } }

        /// <summary>
        /// Creates a new instance of <see cref="ResourceLoader"/> class that
        /// may write to its target.
        /// </summary>
        public ResourceLoader(Resource target) : this(target, false) { }

        /// <summary>
        /// Status flags on which this loader disposes itself after a block of
        /// the target was written.
        /// </summary>
        public ResourceLoaderStatus DisposeWhen =
                    ResourceLoaderStatus.LoadedAll | ResourceLoaderStatus.Invalid;

        /// <summary>
        /// Creates a new instance of <see cref="ResourceLoader"/> class.
        /// Binds the loader to the <paramref name="target"/> <see cref="Resource"/>.
        /// </summary>
        /// <param name="target">Resource for which to listen.</param>
        /// <param name="readOnly">
        /// <c>true</c> to indicate that the target should not be modified,
        /// otherwise<c> false</c>.
        /// </param>
        public ResourceLoader(Resource target, bool readOnly) {
            // Checked before anything is stored, so a failed construction leaves no handler
            // attached to the base.
            if (target == null) { throw new ArgumentNullException("target"); }
            if (!target.IsValid) { throw new ArgumentException(
                    "Resource handle is not initialized."); }
            this.readOnly = readOnly;
            this.target = target;
            // The bitmap starts at the target's block count with every bit clear. It can grow
            // later when a write lands past its end.
            loaded = new BitArray(target.BlockCount);
            // Subscribing ties this loader's lifetime to the base's events. Cleanup must remove
            // both handlers or the base keeps the loader reachable.
            this.target.Base.WroteBlock += HandleWroteBlock;
            this.target.Base.DeletedResource += HandleDeletedResource;
        }

        /// <summary>
        /// Detaches the handlers from the target.
        /// </summary>
        protected override void Cleanup() {
            // Guards against a missing target or base so that disposing a partly built loader does
            // not throw.
            if (target != null && target.Base != null) {
                target.Base.WroteBlock -= HandleWroteBlock;
                target.Base.DeletedResource -= HandleDeletedResource;
            }
        }

        /// <summary>
        /// Whether the given block has been loaded.
        /// </summary>
        public virtual bool IsLoaded(int block) {
            // Out-of-range and negative offsets report false instead of throwing.
            return loaded != null && block >= 0 && block < loaded.Length && loaded[block];
        }

        /// <summary>
        /// Whether the given block lies within the target.
        /// </summary>
        /// <seealso cref="ResourceLoader"/>
        public virtual bool IsLoadable(int block) {
            // Only checks the range against the target. Unlike IsLoaded, it does not guard a
            // missing target.
            return block >= 0 && block < target.BlockCount;
        }

        /// <summary>
        /// Reads the block and, unless read-only, writes it to the target.
        /// Returns the block read.
        /// </summary>
        public virtual object Load(int block) {
            // Throws once the loader is disposed.
            Check();
            // Read-only loaders return the block without writing it, so the loaded bitmap is not
            // updated for them.
            if (ReadOnly) { return Read(block); }
            if (LoadBundled) { return LoadBundle(block); }
            object obj = Read(block);
            // A null block is not written. Writing is what raises WroteBlock, which marks the bit,
            // so null blocks stay unloaded.
            if (obj != null) { target.Base.Write(target.ID, block, obj); }
            return obj;
        }

        /// <summary>
        /// Loads all blocks not yet loaded. Stops when the loader gets
        /// disposed while loading.
        /// </summary>
        public virtual void LoadRemaining() {
            if (ReadOnly || loaded == null) { return; }
            for (int i = 0; i < loaded.Length; i++) { if (!loaded[i]) {
                    // Each Load can raise WroteBlock, which may dispose this loader when
                    // everything is loaded. The check stops the loop right after that.
                    Load(i); if (isDisposed || loaded == null) { return; }
            } }
        }

        #region Overridables ====
        /// <summary>
        /// Check.
        /// </summary>
        protected virtual void Check() { base.CheckDisposed(); }

        /// <summary>
        /// Marks a written target block as loaded.
        /// </summary>
        /// <param name="e">Provided by sender.</param>
        protected virtual void OnWroteTargetBlock(BlockEventArgs e) {
            // Negative offsets throw rather than being ignored.
            if (e.Offset < 0) { throw new IndexOutOfRangeException(); }
            if (loaded != null) {
                // A write beyond the bitmap grows it to offset+1 bits and keeps the existing bits.
                // For example, length 4 with a write at 6 gives 7 bits with bit 6 set.
                if (e.Offset >= loaded.Length) { bool[] grown = new bool[e.Offset + 1];
                loaded.CopyTo(grown, 0); loaded = new BitArray(grown); } loaded[e.Offset] = true;
            }
            // Self-disposes when the status matches any flag in DisposeWhen. By default that is
            // once all blocks are loaded.
            if ((Status & DisposeWhen) != 0) { base.Dispose(); }
        }

        /// <summary>
        /// Target resource deletion.
        /// </summary>
        protected virtual void OnDeletedTarget(ResourceEventArgs e) {
            // A deleted target cannot take more blocks, so the loader disposes itself.
            base.Dispose(); }
        #endregion ================

        /// <summary>
        /// Descriptive name as the source-target connection for debugging.
        /// </summary>
        public override string ToString() {
            // Throws if target has been cleared, since target.ID is read directly.
            return String.Format("ResourceLoader: -->[{0}]", target.ID); }

        #region Event Handlers ====
        /// <summary>
        /// Target resource block written handler.
        /// </summary>
        /// <param name="sender">Sending ResourceBase instance.</param>
        /// <param name="e">Provided by <paramref name="sender"/>.</param>
        protected virtual void HandleWroteBlock(object sender, BlockEventArgs e) {
            // The base raises this event for every resource, so writes to other handles are
            // filtered out here.
            if (!isDisposed && e.Handle == target.ID) { OnWroteTargetBlock(e); }
        }

        /// <summary>
        /// Target resource deletion handler.
        /// </summary>
        /// <param name="sender">Sending ResourceBase instance.</param>
        /// <param name="e">Provided by <paramref name="sender"/>.</param>
        protected virtual void HandleDeletedResource(object sender,
                                                     ResourceEventArgs e) {
            if (!isDisposed && e.Handle == target.ID) { OnDeletedTarget(e); }
        }
        #endregion ================
    }

    /// <summary>
    /// <see cref="Resource" /> copier.
    /// </summary>
    public class CopyResourceLoader : ResourceLoader
    {
        /// <summary>
        /// Attached to the source's WritingBlock and DeletingResource events in addition to the
        /// target events the base class attaches.
        /// </summary>
        Resource source;
        /// <summary>
        /// Set only while OnDeletingSource runs and cleared right after. Outside that window
        /// LoadRemaining reads straight from the source.
        /// </summary>
        ResourceLoader delSrcLdr;

        /// <summary>
        /// Resource copied from.
        /// </summary>
        public Resource Source { get { return source; } }

        /// <summary>
        /// Creates a new instance of <see cref="CopyResourceLoader" /> class.
        /// </summary>
        /// <param name="source"><see cref="Resource" /> to copy from.</param>
        /// <param name="target"><see cref="Resource" /> to copy to.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="source"/><c> = null</c>.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="source"/> has uninitialized <see cref="ResourceBase"/>.</exception>
        public CopyResourceLoader(Resource source, Resource target) : base(target) {
            // The base constructor runs first, so target handlers are already attached when a bad
            // source throws here.
            if (source == null) { throw new ArgumentNullException("source"); }
            if (!source.IsValid) { throw new ArgumentException(
                    "Resource handle is not initialized."); }
            this.source = source;
            // Removing before adding keeps a single subscription if the same handler is already
            // attached, so each source write is copied once.
            this.source.Base.WritingBlock -= HandleWritingBlock;
            this.source.Base.DeletingResource -= HandleDeletingResource;
            this.source.Base.WritingBlock += HandleWritingBlock;
            this.source.Base.DeletingResource += HandleDeletingResource;
        }

        /// <summary>
        /// The cleanup.
        /// </summary>
        protected override void Cleanup() {
            // The finally block ensures the target handlers are detached even when detaching from
            // the source throws.
            try {
                if (source != null && source.Base != null) {
                    source.Base.WritingBlock -= HandleWritingBlock;
                    source.Base.DeletingResource -= HandleDeletingResource;
                }
            }
            finally {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Is loader loadable.
        /// </summary>
        public override bool IsLoadable(int block) {
            // A block counts as loadable only when the source holds it, regardless of the target's
            // range.
            return source != null && source.IsValid && source.Base.Contains(source.ID, block);
        }

        /// <summary>
        /// The read operation.
        /// </summary>
        public override object Read(int block) {
            Check();
            return source.Read(block);
        }

        /// <summary>
        /// Reads the block ("load") and returns the result.
        /// </summary>
        public override object Load(int block) { return Read(block); }

        /// <summary>
        /// Load any remaining blocks.
        /// </summary>
        public override void LoadRemaining() {
            if (ReadOnly || loaded == null) { return; }
            // Iterates over the source's block count, which may exceed the bitmap. Indices past
            // the bitmap are treated as not loaded.
            for (int i = 0; i < source.BlockCount; i++) {
                if (i >= loaded.Length || !loaded[i]) {
                    object o = null;
                    // While the source is being deleted, blocks its own loader has not loaded are
                    // read through that loader instead of the source.
                    if (delSrcLdr != null && !delSrcLdr.IsLoaded(i)) {
                        o = delSrcLdr.Read(i);
                    }
                    else {
                        o = source.Read(i);
                    }
                    // Writing to the target raises WroteBlock, which marks the bit and may dispose
                    // this loader, so disposal is checked next.
                    target.Write(i, o);
                    if (isDisposed || loaded == null) { return; }
                }
            }
        }

        #region Overridables ====
        /// <summary>
        /// Copies a block of the source that is being written.
        /// </summary>
        /// <param name="e">Event args. <see cref="BlockEventArgs"/></param>
        protected virtual void OnWritingSource(BlockEventArgs e) {
            // Blocks already copied, and read-only loaders, are skipped.
            if (IsLoaded(e.Offset) || ReadOnly) { return; }
            // Copies now only if the source has no loader or its loader already has this block.
            // Otherwise the source value may not be ready yet.
            ResourceLoader delSrcLdr = source.Base.GetLoader(source.ID);
            if (delSrcLdr == null || delSrcLdr.IsLoaded(e.Offset)) {
                target.Write(e.Offset, source.Read(e.Offset));
            }
        }

        /// <summary>
        /// On deleting source.
        /// </summary>
        /// <param name="e">Event args. <see cref="ResourceEventArgs"/></param>
        protected virtual void OnDeletingSource(ResourceEventArgs e) {
            // Copies every remaining block before the source disappears, then clears the field so
            // later reads go to the source directly.
            delSrcLdr = source.Base.GetLoader(source.ID); LoadRemaining(); delSrcLdr = null; }
        #endregion ================

        #region Event Handlers ====
        /// <summary>
        /// The handle writing block.
        /// </summary>
        protected virtual void HandleWritingBlock(object sender, BlockEventArgs e) {
            // Source writes for other handles are ignored.
            if (!isDisposed && e.Handle == source.ID) { OnWritingSource(e); }
        }

        /// <summary>
        /// The handle deleting resource.
        /// </summary>
        protected virtual void HandleDeletingResource(object sender, ResourceEventArgs e) {
            if (!isDisposed && e.Handle == source.ID) { OnDeletingSource(e); }
        }
        #endregion ================

        /// <summary>
        /// ToString that outputs some useful debugging information.
        /// </summary>
        public override string ToString() {
            return String.Format("CopyResourceLoader: [{0}]-->[{1}]",
                                 source.ID, target.ID); }
    }

    /// <summary>
    /// Object model exception object type.
    /// </summary>
    [Serializable]
    public class ObjectModelException : Exception
    {
        /// <summary>
        /// Default message.
        /// </summary>
        public static readonly string DefaultMessage = "An exception occurred in the object management layer.";

        /// <summary>
        /// Creates a new instance of <see cref="ObjectModelException"/> class.
        /// </summary>
        public ObjectModelException() : base(DefaultMessage) { }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectModelException"/> class.
        /// </summary>
        /// <param name="message">Message to include during access.</param>
        public ObjectModelException( string message ) : base( message ) { }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectModelException"/> class.
        /// </summary>
        /// <param name="innerException">Inner exception to bundle.</param>
        public ObjectModelException( Exception innerException ) : base (innerException == null ? DefaultMessage : innerException.Message, innerException) { }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectModelException"/> class.
        /// </summary>
        /// <param name="message">Message to include during access.</param>
        /// <param name="innerException">Inner exception to bundle.</param>
        public ObjectModelException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Creates a new instance of <see cref="ObjectModelException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ObjectModelException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
    }

    /// <summary>
    /// Marks a model class. Name is used for item name. Use Description to
    /// annotate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModelAttribute : Attribute
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The description. Localizable.
        /// </summary>
        public string Description = "";
    }

    /// <summary>
    /// Marks a model value class. Name is used for item name. Use Description
    /// to annotate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModelValueAttribute : Attribute
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The description. Localizable.
        /// </summary>
        public string Description = "";
    }

    /// <summary>
    /// Marks a model property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ModelPropertyAttribute : Attribute
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The description. Localizable.
        /// </summary>
        public string Description = "";
    }

    /// <summary>
    /// Marks a property that relates one model to another.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ModelRelationAttribute : Attribute
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The description. Localizable.
        /// </summary>
        public string Description = "";

        /// <summary>
        /// The kind of relation.
        /// </summary>
        public Relation Kind = Relation.ManyToOne;

        /// <summary>
        /// The target.
        /// </summary>
        public Type ToMany;

        /// <summary>
        /// The one to many.
        /// </summary>
        public Type OneToMany {
            // Gives null unless Kind is OneToMany, even when ToMany is set.
            get { return Kind != Relation.OneToMany ? null : ToMany; }
            set {
                // Setting either typed property also sets Kind, so the last one assigned in an
                // attribute usage decides the relation.
                Kind = Relation.OneToMany;
                ToMany = value;
            }
        }

        /// <summary>
        /// The many to many.
        /// </summary>
        public Type ManyToMany {
            // Gives null unless Kind is ManyToMany. With the default ManyToOne, both typed getters
            // return null.
            get { return Kind != Relation.ManyToMany ? null : ToMany; }
            set {
                Kind = Relation.ManyToMany;
                ToMany = value;
            }
        }

    }
}
