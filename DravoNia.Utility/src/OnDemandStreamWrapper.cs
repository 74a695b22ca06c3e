using System;
using System.IO;
using System.Security.Permissions;

namespace DravoNia.Utility
{
    /// <summary>
    /// This wrapper delays opening/generating a stream until a read/write
    /// operation is actually performed, until then exposes approximations 
    /// or the same as base stream interface.  Once opened it remains open
    /// unless set to close via KeepOpen.  If instance allows for closed
    /// statefulness, opening the stream does not place it back to it's 
    /// original state.
    /// </summary>
    /// <remarks>
    /// Clients that treat stream wrappers opaquely may not work as expected, 
    /// e.g. blindly setting Position at the start and end will open the stream 
    /// even for wrappers as opened statefully.
    /// </remarks>
    public class OnDemandStreamWrapper : Stream, ICloneable
    {
        #region Types

        /// <summary>
        /// Indicates whether the wrapper will remember the stream state
        /// while closed.
        /// </summary>
        /// <example>
        /// <code>
        ///   Stream.Position =
        ///       10; // Stream open.
        ///   Stream.KeepOpen =
        ///       false; // Stream closed after this.
        ///   if (Reason.AllowSeek)
        ///     Stream.Position = 40; // Does not open stream, remembered.
        ///   if ((position =
        ///       Stream.Position) != 40) // Remembered and open stream.
        ///     throw new Exception(position.ToString());
        /// </code>
        /// </example>
        public enum OfflineState
            : int
        {
            /// <summary>
            /// No state is remembered while closed.
            /// </summary>
            None,

            /// <summary>
            /// The last position is replicated when the underlying
            /// stream is reopened.
            /// </summary>
            KeepPosition,

            /// <summary>
            /// Position information is virtualized and
            /// not exposed to underlying stream unless reopened.
            /// Getting properties like Length will also
            /// not open the stream.
            /// </summary>
            AllowSeek,
        }

        #endregion

        #region Fields

        /// <summary>
        /// The inner stream, one only exists when this wrapper is not auto-closing.
        /// </summary>
        internal Stream stream;

        /// <summary>
        /// The generator to produce a stream, if different from default handler.
        /// </summary>
        internal Fun<Stream> generate;

        /// <summary>
        /// The name to identify the stream, usually a path.
        /// </summary>
        protected string name;

        /// <summary>
        /// The next access location at the start of the next call, virtual or otherwise.
        /// </summary>
        protected long nextPos;

        /// <summary>
        /// Indicates whether to auto-close after each stream access.
        /// </summary>
        protected bool keepOpen;

        /// <summary>
        /// Indicates whether this was closed and invalidated, and cannot be reused.
        /// </summary>
        protected bool invalidate;

        /// <summary>
        /// Indicates whether wrapper was disposed, but not necessarily invalidated.
        /// </summary>
        protected bool disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the path or name of this stream, if any.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Whether to close the stream after stream operations,
        /// if automatically opened.
        /// </summary>
        /// <remarks>
        /// Indicating <c>false</c> closes the stream.
        /// <para />
        /// Note: that stream forces itself to open for indeterminate
        /// usage.
        /// </remarks>
        public bool KeepOpen
        {
            get
            {
                return keepOpen;
            }
            set
            {
                CheckInvalid();
                // Acts only on a real change, so setting the same value twice never closes or
                // reopens the stream.
                if (value ^ keepOpen)
                {
                    keepOpen = value;
                    // Turning KeepOpen off closes the underlying stream at once, after saving its
                    // position.
                    if (!value)
                        Done();
                }
            }
        }

        /// <summary>
        /// Reading this property opens the stream and sets KeepOpen, so it stays open until
        /// explicitly released.
        /// </summary>
        internal Stream BaseStream
        {
            get
            {
                return Open();
            }
        }

        /// <summary>
        /// Indicate whether this is invalidated and unusable once (force) closed.
        /// </summary>
        public bool IsInvalid
        {
            // Both flags are needed: a disposed wrapper without invalidate revives on next use
            // through CheckInvalid.
            get { return disposed && invalidate; }
        }

        /// <summary>
        /// Designates whether the stream wrapper's stateful position
        /// is remembered or ignored if the underlying stream is closed.
        /// See also <see cref="OfflineState" />
        /// and <c>OnDemandStreamWrapper</c>.
        /// Affects whether seeking changes the state even when stream is
        /// open and whether seeking tries to go offline
        /// even if the underlying stream is closed.
        /// </summary>
        public OfflineState Statefullness = OfflineState.AllowSeek;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes an on demand stream via dynamic generator
        /// with allowed seeking and forced closure invilidated wrapper.
        /// See <see cref="OnDemandStreamWrapper" /> for more details.
        /// </summary>
        public OnDemandStreamWrapper(Fun<Stream> streamGenerator)
            : this(null, streamGenerator, OfflineState.AllowSeek, true)
        {
        }

        /// <summary>
        /// Initializes an on demand stream via local path
        /// with allowed seeking and forced closure invilidated wrapper.
        /// See <see cref="OnDemandStreamWrapper" /> for more details.
        /// </summary>
        public OnDemandStreamWrapper(string path)
            : this(path, null, OfflineState.AllowSeek, true)
        {
        }

        /// <summary>
        /// Initializes an on demand stream via dynamic generator
        /// with only a name alias, allowed seeking
        /// and forced closure invilidated wrapper.
        /// See <see cref="OnDemandStreamWrapper" /> for more details.
        /// </summary>
        public OnDemandStreamWrapper(string name, Fun<Stream> streamGenerator)
            : this(name, streamGenerator, OfflineState.AllowSeek, true)
        {
        }

        /// <summary>
        /// Initializes an on demand stream hybridly without a backing stream
        /// while leaving the generator and name wholely unspecified
        /// for subclasses to determine.
        /// See <see cref="OnDemandStreamWrapper" /> for more details.
        /// </summary>
        public OnDemandStreamWrapper(string name, Fun<Stream> streamGenerator,
            OfflineState statefullness, bool invalidAfterForceClose)
        {
            this.name = name;
            generate = streamGenerator;
            Statefullness = statefullness;
            // invalidAfterForceClose decides whether Close and Dispose make the wrapper unusable
            // or only close it.
            invalidate = invalidAfterForceClose;
        }
        #endregion

        #region Methods

        internal void CheckInvalid()
        {
            // Every use after Close or Dispose passes through here; a wrapper created without
            // invalidate is revived by clearing disposed.
            if (disposed && invalidate)
                throw new ObjectDisposedException(
                    "OnDemandStreamWrapper",
                    "Stream wrapper is closed and invalidated.");
            disposed = false;
        }

        private Stream GetStream()
        {
            // The generator takes priority over the name, so a name set alongside a generator is
            // only a label.
            if (generate != null)
                return generate();
            // Paths are opened read-only with shared reads; writes through a path-based wrapper
            // fail on the underlying stream.
            if (name != null)
                return new FileStream(name, FileMode.Open, FileAccess.Read,
                    FileShare.Read);
            throw new InvalidOperationException(
                "No stream generator or path name initialized.");
        }

        /// <summary>
        /// Open and expose the underlying stream.
        /// This is automatically done by access methods.
        /// </summary>
        public Stream Open()
        {
            // Opening always sets KeepOpen, so a stream opened this way stays open until KeepOpen
            // is cleared, Done runs or the scope ends.
            KeepOpen = true; // Implicit validation.
            // A closed stream reports CanRead false, so one closed elsewhere is regenerated here
            // rather than reused.
            if (stream == null || !stream.CanRead)
            {
                stream = GetStream();
                if (stream == null)
                    throw new IOException(
                        "Stream generator returned null.");
                // Restores the remembered position after reopening; non-seekable streams start
                // wherever the generator leaves them.
                if (Statefullness > OfflineState.None && stream.CanSeek &&
                    stream.Position != nextPos)
                    stream.Position = nextPos;
            }
            return stream;
        }

        /// <summary>
        /// Close and finalize underlying stream if not being kept open externally.
        /// This is automatically done by access methods if this wrapper was auto-opened.
        /// </summary>
        internal void Done()
        {
            // Clearing keepOpen first means a later access reopens and closes around itself again.
            keepOpen = false;
            if (stream == null)
                return;
            try
            {
                // Position is saved before closing so the next Open resumes there.
                UpdatePosition();
                stream.Close();
            }
            #pragma warning disable
            catch
            {
                stream = null;
                throw;
            }
            #pragma warning restore
            // Cleared even if Close threw, so the next access always regenerates the stream.
            stream = null;
        }

        /// <summary>
        /// Update virtual position based on current stream properties if stateful and underlying stream is available.
        /// </summary>
        internal void UpdatePosition()
        {
            if (Statefullness > OfflineState.None && stream != null && stream.CanSeek)
                nextPos = stream.Position;
        }

        /// <summary>
        /// Change input object of this wrapper with given name and new stream reference.
        /// </summary>
        public void ChangeStream(string streamName, Fun<Stream> streamGenerator = null)
        {
            CheckInvalid();
            bool wasOpen = (stream != null);
            if (wasOpen)
                Done();
            // A new source starts at position 0; the old remembered position does not carry over.
            nextPos = 0;
            name = streamName;
            generate = streamGenerator;
            // Only a wrapper that was open before is reopened, keeping the open or closed state
            // across the change.
            if (wasOpen)
                Open();
        }

        /// <summary>
        /// Calls are removed entirely from non-DEBUG builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PerfWarn()
        {
            if (!keepOpen)
                LogMessenger.Default.Debug(
                    "OnDemandStreamWrapper non-block access outside KeepOpen is a performance concern.");
        }

        #endregion

        #region Stream Implementation

        /// <summary>
        /// Opens the underlying stream if needed
        /// and returns the actual readability of the underlying.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // CanRead doubles as the is-open test here and in the other members, since a
                // closed Stream reports CanRead false.
                if (stream != null && stream.CanRead)
                    return true;
                // Opens temporarily; leaving the scope closes the stream again if it was not kept
                // open before.
                using (new KeepOpenScope(this, true))
                    return stream.CanRead;
            }
        }

        /// <summary>
        /// Opens the underlying stream if needed
        /// and returns the actual writability of the underlying.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                if (stream != null && stream.CanRead)
                    return stream.CanWrite;
                using (new KeepOpenScope(this, true))
                    return stream.CanWrite;
            }
        }

        /// <summary>
        /// Opens the underlying stream if needed
        /// and returns the actual seekability of the underlying.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                if (stream != null && stream.CanRead)
                    return stream.CanSeek;
                using (new KeepOpenScope(this, true))
                    return stream.CanSeek;
            }
        }

        /// <summary>
        /// Makes sure underlying steam is open before returning the actual value.
        /// </summary>
        public override long Length
        {
            get
            {
                if (stream != null && stream.CanRead)
                    return stream.Length;
                using (new KeepOpenScope(this, true))
                    return stream.Length;
            }
        }

        /// <summary>
        /// Makes sure underlying steam is open before retrieving or setting
        /// the actual value unless stream is set to allow seeking at expense of
        /// statefulness.
        /// </summary>
        public override long Position
        {
            get
            {
                CheckInvalid();
                // While closed, returns the remembered position without opening; with
                // Statefullness None this stays at its last value.
                if (stream == null)
                    return nextPos;
                return stream.Position;
            }
            set
            {
                CheckInvalid();
                // An open stream applies the seek directly, so an out-of-range value fails here
                // before nextPos changes.
                if (stream != null)
                    stream.Position = value;
                else if (Statefullness < OfflineState.AllowSeek)
                    throw new NotSupportedException(
                        "Offline seeking is not supported when wrapper is not set to AllowSeek.");
                // With None the position is not remembered, so a reopened stream starts where the
                // generator puts it.
                if (Statefullness > OfflineState.None)
                    nextPos = value;
            }
        }

        /// <summary>
        /// Closes underlying stream always, regardless of <see cref="KeepOpen" />.
        /// Also invalidates this stream wrapper afterwards is
        /// <see cref="invalidate" /> is set.
        /// </summary>
        public override void Close()
        {
            // Closes regardless of KeepOpen; disposed is set first, so CheckInvalid can reject or
            // revive later uses even when closing throws.
            disposed = true;
            Done();
        }

        /// <summary>
        /// Closes underlying stream always, regardless of <see cref="KeepOpen" />.
        /// Also invalidates this stream wrapper afterwards is
        /// <see cref="invalidate" /> is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only explicit disposal touches the underlying stream; finalization just marks the
            // wrapper disposed.
            if (disposing)
                Done();
            disposed = true;
        }

        /// <summary>
        /// Forwards flush on to underlying stream if open.
        /// </summary>
        public override void Flush()
        {
            // Flush on a closed wrapper does nothing, since nothing is buffered in the wrapper
            // itself.
            CheckInvalid();
            if (stream != null)
                stream.Flush();
        }

        /// <summary>
        /// Sets position and may open stream
        /// unless wrapper is not set to allow seeking.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Begin and Current go through Position and may stay offline; End reads Length, which
            // opens the stream when closed.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    break;
                case SeekOrigin.Current:
                    // Example: position 10 with offset -4 gives 6; the setter enforces the offline
                    // rules.
                    Position += offset;
                    break;
                case SeekOrigin.End:
                    Position = Length + offset;
                    break;
            }
            // Reading Position back avoids opening a closed wrapper.
            return Position;
        }

        /// <summary>
        /// Forwards set length operation on to underlying stream to be opened.
        /// </summary>
        public override void SetLength(long value)
        {
            // Setting length on a closed wrapper opens the stream only for this call.
            if (stream != null && stream.CanRead)
                stream.SetLength(value);
            else
                using (new KeepOpenScope(this, true))
                    stream.SetLength(value);
        }

        /// <summary>
        /// Forwards read operation on to underlying stream to be opened.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (stream != null && stream.CanRead)
            {
                // The position is saved after each open read so that a later close and reopen
                // resumes at the right byte.
                int ret = stream.Read(buffer, offset, count);
                UpdatePosition();
                return ret;
            }
            // The scope's End saves the position before closing, so the temporary path needs no
            // UpdatePosition.
            using (new KeepOpenScope(this, true))
                return stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Forwards read operation on to underlying stream to be opened.
        /// </summary>
        public override int ReadByte()
        {
            if (stream != null && stream.CanRead)
            {
                int ret = stream.ReadByte();
                UpdatePosition();
                return ret;
            }
            using (new KeepOpenScope(this, true))
                return stream.ReadByte();
        }

        /// <summary>
        /// Forwards write operation on to underlying stream to be opened.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (stream != null && stream.CanRead)
            {
                // Writes reach the underlying stream; a path-based wrapper opens read-only, so
                // this fails there.
                stream.Write(buffer, offset, count);
                UpdatePosition();
                return;
            }
            using (new KeepOpenScope(this, true))
                stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Forwards write operation on to underlying stream to be opened.
        /// </summary>
        public override void WriteByte(byte value)
        {
            if (stream != null && stream.CanRead)
            {
                stream.WriteByte(value);
                UpdatePosition();
                return;
            }
            using (new KeepOpenScope(this, true))
                stream.WriteByte(value);
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Create a stream wrapper that is the same naturally as this one.
        /// If the stream is immediately loaded, then also open the copy.
        /// If basic properties remain closed through the cloning process,
        /// updated ones may become visible
        /// when the underlying stream copy gets opened.
        /// </summary>
        public OnDemandStreamWrapper Clone()
        {
            // The copy shares the generator and name but never the open stream; it gets its own
            // via GetStream.
            OnDemandStreamWrapper copy =
                new OnDemandStreamWrapper(name, generate, Statefullness, invalidate);
            copy.nextPos = nextPos;
            // The copy inherits disposed, so copying a closed and invalidated wrapper yields one
            // that also throws on use.
            copy.disposed = disposed;
            // If regenerating the stream fails, the copy is still returned closed, with keepOpen
            // left false.
            try
            {
                if (stream != null)
                {
                    copy.stream = GetStream();
                    if (copy.stream != null && Statefullness > OfflineState.None &&
                        copy.stream.CanSeek)
                        copy.stream.Position = nextPos;
                }
                // Skipped when GetStream throws, so a copy that could not open is not marked as
                // kept open.
                copy.keepOpen = keepOpen;
            }
            #pragma warning disable
            catch
            {
            }
            #pragma warning restore
            return copy;
        }

        /// <summary>
        /// Explicit implementation so the public Clone can return the typed wrapper.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
    }

    /// <summary>
    /// Encapsulates <see cref="OnDemandStreamWrapper.KeepOpen" /> = true
    /// and reset on the dispose for syntactic expressibility.
    /// Allows for stack-like nesting as only the outermost handler
    /// sets the flag and resets it at the end.
    /// </summary>
    /// <example>
    /// <code>
    ///   if (stream.CanSeek)
    ///   {
    ///     using (new KeepOpenScope(stream))
    ///       stream.Position = stream.Length - 4;
    ///   }
    /// </code>
    /// </example>
    public class KeepOpenScope
        : IDisposable
    {
        #region Fields

        /// <summary>
        /// Null when the scope was made for a plain Stream; then Begin and End do nothing.
        /// </summary>
        private OnDemandStreamWrapper wrapper;

        /// <summary>
        /// Captured before the scope changes KeepOpen, so nested scopes restore the outer state.
        /// </summary>
        private bool prevKeepOpen;

        #endregion

        #region Properties

        /// <summary>
        /// The stream being set to be kept open during scope (also
        /// forces the stream to open).
        /// </summary>
        public OnDemandStreamWrapper WrapperStream
        {
            get { return wrapper; }
        }

        /// <summary>
        /// Get the underlying stream's base Stream object as opened.
        /// </summary>
        public Stream BaseStream
        {
            get
            {
                return (wrapper != null) ? wrapper.Open() : null;
            }
        }

        /// <summary>
        /// Tells if this is the outermost scope (e.g., keepopen
        /// not prevopen).
        /// </summary>
        public bool Outermost
        {
            get
            {
                return !prevKeepOpen;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Construct a keep open scope and set
        /// <see cref="OnDemandStreamWrapper.KeepOpen" />.
        /// </summary>
        /// <param name="stream">
        /// Stream to keep open during the using block.  If not
        /// a <see cref="OnDemandStreamWrapper" />, no effect.
        /// </param>
        public KeepOpenScope(Stream stream)
            : this(stream, false)
        {
        }

        /// <summary>
        /// Construct a keep open scope and set
        /// <see cref="OnDemandStreamWrapper.KeepOpen" />.
        /// </summary>
        /// <param name="stream">
        /// Stream to keep open during the using block.  If not
        /// a <see cref="OnDemandStreamWrapper" />, no effect.
        /// </param>
        /// <param name="forceOpen">
        /// Whether to open the stream now, even if it may not be necessary (so
        /// keep-open is in effect when the process first accesses the underlying
        /// stream).
        /// </param>
        public KeepOpenScope(Stream stream, bool forceOpen)
        {
            wrapper = stream as OnDemandStreamWrapper;
            // Begin reads the old state first, so only the outermost scope, which saw false,
            // closes the stream at the end.
            prevKeepOpen = Begin(stream, forceOpen);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Exit the keep open including finalizer.
        /// </summary>
        public void End()
        {
            End(wrapper, prevKeepOpen);
            // There is no finalizer in this class; the call has no effect on cleanup.
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            End();
        }

        /// <summary>
        /// Begin a keepopen section remembering state and flagging and flattening if needed.
        /// </summary>
        /// <returns>Old state.</returns>
        public static bool Begin(Stream stream, bool forceOpen)
        {
            bool old = false;
            OnDemandStreamWrapper skin = stream as OnDemandStreamWrapper;
            if (skin != null)
            {
                // Must be read before Open, which forces KeepOpen to true.
                old = skin.KeepOpen;
                if (forceOpen)
                    skin.Open();
                else
                    skin.KeepOpen = true;
            }
            return old;
        }

        /// <summary>
        /// Ends a keepopen section potentially closing the underlying stream.
        /// </summary>
        public static void End(Stream stream, bool prevKeepOpen)
        {
            OnDemandStreamWrapper skin = stream as OnDemandStreamWrapper;
            if (skin != null)
            {
                // Inner scopes leave the stream open and only record the position; the outermost
                // one closes it.
                if (!prevKeepOpen)
                    skin.Done();
                else
                    skin.UpdatePosition();
            }
        }
    }
    #endregion
}
