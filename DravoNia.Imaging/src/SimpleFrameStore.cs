namespace DravoNia.Imaging
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Drawing;
    using System.Collections.Generic;
    using DravoNia.Utility;

    /// <summary>
    /// <para>Basic store creating an uncompressed data file.</para>
    /// <para>The data file is split into equally sized 'frame' blocks of bytes.</para>
    /// </summary>
    public class SimpleFrameStore: MTDisposableBase, IFrameStore
    {
        /// <summary>Queue of free 'frame' block indices</summary>
        private Queue<long> free = new Queue<long>();
        /// <summary>Mapping of frame identifiers to allocated 'frame' blocks</summary>
        private IDictionary<long, long> pages = new Dictionary<long, long>();
        /// <summary>Direct access to the data file</summary>
        private FileStream fs;
        /// <summary>Path of attached data file</summary>
        private string path;
        /// <summary>Path of attached data file</summary>
        public string Name { get { return this.path; } }
        /// <summary>Number of bytes stored in each row of each frame, equal to the width of the frames</summary>
        public int RowLen { get; private set; }
        /// <summary>Number of bytes stored in each frame, equal to the size of each 'frame' block</summary>
        public long FrameLen { get; private set; }
        /// <summary>Number of frame blocks declared allocated</summary>
        public int FrameCount { get { return this.pages.Count; } }
        /// <summary>Number of recorded frames declared allocated</summary>
        public long[] Frames { get { return this.pages.Keys.ToArray(); } }
        /// <summary>Indicates whether stored data frame data is compressed, always false for SimpleFrameStore</summary>
        public bool Compressed { get { return false; } }
        /// <summary>Number of blocks managed by store, equal to the size of the data file</summary>
        public long Bytes { get { return (this.pages.Count + this.free.Count) * this.FrameLen; } }
        /// <summary>Indicates the writability of the data file</summary>
        public bool CanWrite
        {
            get { return this.enableWrite; }
            set { this.enableWrite = value; }
        }
        /// <summary>Indicates the extendability of the data file</summary>
        public bool CanExtend
        {
            get { return this.enableExtend; }
            set { this.enableExtend = value; }
        }
        /// <summary>Indicates the writability of the data file</summary>
        private bool enableWrite = true;
        /// <summary>Indicates the extendability of the data file</summary>
        private bool enableExtend = true;
        /// <summary>Time last data block was written to the data file</summary>
        public DateTime Modified = DateTime.MinValue;

        /// <summary>
        /// Constructor for simple store at designated path with specified frame block size
        /// </summary>
        /// <param name="path">data file path</param>
        /// <param name="frameSize">size of image frames</param>
        public SimpleFrameStore( string path, Size frameSize )
        {
            if( !frameSize.IsValid() )
                throw new ArgumentException(Utility.StringUtil.With("Invalid frame size ({}x{})", frameSize.Width, frameSize.Height));

            this.RowLen = frameSize.Width;
            // The frame length is one byte per pixel, computed in long so that large frames do not
            // overflow an int.
            this.FrameLen = (long) this.RowLen * (long) frameSize.Height;
            
            this.path = FileUtil.NormalizeDirSeps( path );
            FileInfo file = new FileInfo( path );
            // A new store never reuses an existing file.
            if( file.Exists )
                throw new ArgumentException("File already exists");
        }

        /// <summary>
        /// Constructor for simple store at designated path with specified frame block size and indexing
        /// </summary>
        /// <param name="path">data file path</param>
        /// <param name="frameSize">size of image frames</param>
        /// <param name="frames">cache tags for existing frames</param>
        public SimpleFrameStore( string path, Size frameSize, IList<long> frames )
        {
            this.RowLen = frameSize.Width;
            this.FrameLen = (long) this.RowLen * (long) frameSize.Height;

            // Existing frames are assumed to sit in consecutive blocks, in list order, with no
            // free blocks.
            for(int i=0;i<frames.Count;i++) 
                this.pages[frames[i]] = (long) i;

            this.path = FileUtil.NormalizeDirSeps( path );
            FileInfo file = new FileInfo( path );
            if( !file.Exists )
                throw new ArgumentException("File doesn't exist");

            // The file must hold exactly those blocks: 10 frames of 1000 bytes need 10,000 bytes.
            if( file.Length != this.Bytes )
                throw new ArgumentException(string.Format("File has unexpected size ({0:N0} != {1:N0})", file.Length, this.Bytes));
        }

        /// <summary>
        /// String representation resiliant to file state
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:0.##} MB ({1} x {2:0.##} MB) of {3}data stored in {4:N0} bytes at {5}",
                                    (this.FrameCount * this.FrameLen)/1000000.0, this.FrameCount,
                                    this.FrameLen/1000000.0, this.Compressed ? "compressed " : "", this.Bytes, this.path);
        }

        /// <summary>
        /// Indicates a cached frame exists within the store
        /// </summary>
        public bool Contains( long frame )
        {
            return this.pages.ContainsKey(frame);
        }

        /// <summary>
        /// Return number of bytes indicating the size of a compressed frame 
        /// </summary>
        /// <param name="frame">frame identifier from which to query size</param>
        /// <returns>size of cached frame, 0 if not stored</returns>
        public long GetBytes( long frame )
        {
            // Frames are stored uncompressed, so every stored frame reports the full block size.
            return !this.pages.ContainsKey(frame) ? 0 : this.FrameLen;
        }

        /// <summary>
        /// Retrieves the entire raw pixels of a frame from the data store
        /// </summary>
        byte[] IFrameStore.ReadFrame( long frame )
        {
            byte[] data = null;
            int count = int.MaxValue;
            long row = -1;
            // Row -1 means the whole frame; the default count is limited to the frame length.
            return this.Read( frame, row, ref data, 0, 0, count ) ? data : null;
        }

        /// <summary>
        /// Retrieves the entire contents of a pixel row from the data store
        /// </summary>
        /// <param name="frame">frame to retrieve</param>
        /// <param name="row">specific row of pixels to retrieve</param>
        public bool Read( long frame, long row, ref byte[] data, int src = 0, int dst = 0, int count = int.MaxValue )
        {
            try
            {
                // Retrieve index in data file
                long index;
                if( !this.pages.TryGetValue(frame, out index) )
                    return false;

                // Compute source frame offset
                long start = index * this.FrameLen;

                // Select full or row offset
                int length = (int) this.FrameLen;
                // A row offset lies inside the frame block: row 3 at RowLen 512 starts 1536 bytes
                // in.
                if( row != -1 )
                {
                    start += row * this.RowLen;
                    length = this.RowLen;
                }

                // Determine target length
                int total = data != null ? data.Length : length;

                // Clamp input parameters
                src   = src.Clamp(length);
                dst   = dst.Clamp(total);
                // The count is limited by the source bytes left and the target space left.
                count = count.Clamp(Math.Min(length - src, total - dst));

                // Skip empty input
                if( count < 1 )
                    return false;

                // Prepare frame index
                start += src;

                //Connect to data storage
                this.Connect();

                //------ BEGIN Thread Safe Operation ------
                // Check that frame references valid bytes within the data file
                if( start + count > this.fs.Length )
                    return false;

                // Transfer entire frame into array buffer
                this.fs.Position = start;

                // Ensure output
                if( data == null )
                    data = new byte[dst + count];

                // A short read returns false; the buffer may already hold part of the data.
                return (this.fs.Read(data, dst, count) == count);
                //------  END  Thread Safe Operation ------
            }
            catch(Exception e)
            {
                throw new StorageException("Pixel storage read error", e);
            }
        }

        /// <summary>
        /// Retrieves the entire contents of a pixel row from the data store
        /// </summary>
        /// <param name="frame">frame to retrieve</param>
        /// <param name="start">lower bound of rows to retrieve</param>
        /// <param name="end">upper bound of rows to retrieve</param>
        public IEnumerable<byte[]> ReadRows( long frame, int start, int end )
        {
            for( int y = start; y < end; y++ )
            {
                byte[] data = null;
                yield return this.Read(frame, y, ref data, 0, 0, int.MaxValue) ? data : null;
            }
        }

        /// <summary>
        /// Places the raw pixel buffer of a frame into the data store
        /// </summary>
        /// <param name="frame">key corresponding to the frame</param>
        /// <param name="data">buffer of frame data</param>
        void IFrameStore.Write( long frame, int row, byte[] data )
        {
            this.Write(frame, row, data, 0, 0, int.MaxValue);
        }

        /// <summary>
        /// Places the raw pixel buffer of a frame into the data store
        /// </summary>
        /// <param name="frame">key corresponding to the frame</param>
        /// <param name="data">buffer of frame data</param>
        public void Write( long frame, long row, byte[] data, int src = 0, int dst = 0, int count = int.MaxValue )
        {
            try
            {
                // Retrieve index in data file
                long index;
                // An unknown frame is a new allocation. A null write for it does nothing, and
                // without extend permission it throws.
                if( !this.pages.TryGetValue(frame, out index) )
                {
                    // Unluckily, we came empty handed...
                    if( data == null )
                        return;

                    // Well... if we're not appending, we've just been swindled!
                    if( !this.enableExtend )
                        throw new InvalidOperationException("Append disabled for frame store " + this.Name);

                    // ...just in case it's about to get filled
                    index = -1;
                }
                // Cannot write
                else if( !this.enableWrite )
                {
                    // Overwriting an existing frame needs write permission; an unknown frame needs
                    // extend permission.
                    throw new InvalidOperationException("Write disabled for frame store " + this.Name);
                }

                // Relocate frame block is requested
                if( data == null )
                {
                    if( row != -1 )
                        throw new ArgumentException("Attempted to write null row data");

                    // Null data frees the whole frame block for reuse; the file keeps its size
                    // until Defrag.
                    this.free.Enqueue(index);
                    this.pages.Remove(frame);
                    this.Modified = DateTime.UtcNow;
                    return;
                }

                // Compute destination frame index
                long start = 0;

                // Select full or row length
                int length = (int) this.FrameLen;
                if( row != -1 )
                {
                    start += row * this.RowLen;
                    length = this.RowLen;
                }

                // Clamp input parameters
                src   = src.Clamp(data.Length);
                dst   = dst.Clamp(length);
                // Writes are clamped to the frame or row block, so they never spill into the next
                // block.
                count = count.Clamp(Math.Min(data.Length - src, length - dst));

                // Skip empty input
                if( count < 1 )
                    return;

                // Compute data offset
                start += dst;

                //Connect to data storage
                this.Connect();

                //------ BEGIN Thread Safe Operation ------
                // Create new frame index if none recorded
                if( index == -1 )
                {
                    // Retrieve free index or append new frame
                    if( this.free.Count > 0 )
                        index = this.free.Dequeue();
                    else
                    {
                        // A new block is appended at the end of the file, after the last whole
                        // block.
                        index = this.fs.Length / this.FrameLen;
                        this.fs.SetLength(this.fs.Length + this.FrameLen);
                    }
                }

                // Transfer entie frame into array buffer
                this.fs.Position = index * this.FrameLen + start;

                // Attempt to write data
                this.fs.Write(data, src, count);

                // Mark frame as allocated
                this.pages[frame] = index;       
                // The frame is mapped only after the write succeeds, so a failed write leaves no
                // mapping to a partly written block.
                this.Modified = DateTime.UtcNow;
                //------  END  Thread Safe Operation ------

            }
            catch(Exception e)
            {
                throw new StorageException("Pixel storage write error", e);
            }
        }

        /// <summary>
        /// <para>Shifts data towards the beginning of the data file, cleaning empty internal frames and
        /// releasing space at the end of the data file.</para>
        /// </summary>
        /// <param name="truncate">if true, resizes the file to the minimal length necessary to store data</param>
        public long Defrag( bool truncate )
        {
            try
            {
                // Skip if no blocks is free
                if( this.free.Count == 0 )
                    return 0;

                // Determine the set of blocks to delete
                long[] rem = new long[this.free.Count];
                // After compaction the live blocks fill 0 to count-1, and the blocks from count
                // upward become free.
                long count = this.pages.Count;
                for( int i = 0; i < rem.Length; i++ )
                    rem[i] = count + i;

                // Extract the set of allocated blocks
                HashSet<long> alloc = new HashSet<long>(rem);
                // Live blocks at or above count must be moved down.
                alloc.ExceptWith(this.free);
                long[] to = alloc.ToArray();

                // Extract the set of blocks containing data
                HashSet<long> done = new HashSet<long>(this.free);
                // Free blocks below count are the holes they are moved into; the two sets have the
                // same size.
                done.ExceptWith(rem);
                long[] from = done.ToArray();
                IDictionary<long, long> moved = new Dictionary<long, long>();

                //Connect to data storage
                this.Connect();

                //------ BEGIN Thread Safe Operation ------
                // Read from and write to the data store
                byte[] data = new byte[this.RowLen];
                // Data is copied one row at a time, so the buffer stays one row in size.
                int rows = (int) (this.FrameLen / this.RowLen);
                for( int i = 0; i < to.Length; i++ )
                {
                    // Pixel offsets of source and destination frame blocks 
                    long a = to[i] * this.FrameLen;
                    long b = from[i] * this.FrameLen;

                    // Iterate over the pixel rows
                    for( int j = 0; j < rows; j++ )
                    {
                        this.fs.Position = a;
                        this.fs.Read(data, 0, this.RowLen);
                        this.fs.Position = b;
                        this.fs.Write(data, 0, this.RowLen);

                        a += this.RowLen;
                        b += this.RowLen;
                    }

                    // Record the current and new positions
                    moved[to[i]] = from[i];
                }

                // Update the pages mappings and the free queue
                // Iterate over the identifiers in set alloc and change their pages value from i to moved[i]
                long[] ids = this.pages.Keys.ToArray();
                // Only pages at or above count were moved; lower pages keep their index.
                for( int i = 0; i < ids.Length; i++ )
                    if( this.pages[ids[i]] >= count )
                        this.pages[ids[i]] = moved[this.pages[ids[i]]];

                // Keep allocated blocks in free queue for further use
                this.free = new Queue<long>(rem);
                //------  END  Thread Safe Operation ------

                // Truncate to fit end of last allocated block
                if( truncate )
                {
                    long save = this.fs.Length;
                    // Truncating cuts the file to the live blocks only; the returned value is the
                    // number of bytes freed.
                    this.fs.SetLength(count * this.FrameLen);
                    this.free.Clear();
                    return save - this.fs.Length;
                }
                return 0;
            }
            catch(Exception e)
            {
                throw new StorageException("Pixel storage defrag error", e);
            }
        }

        public void Connect()
        {
            if( this.fs == null )
            {
                // The containing folder is created first, because FileStream does not create
                // missing folders.
                string dir = Path.GetDirectoryName(this.path);
                if( !string.IsNullOrEmpty(dir) )
                    Directory.CreateDirectory(dir);
                this.fs = new FileStream(this.path, FileMode.OpenOrCreate);
            }
        }
        
        /// <summary>
        /// Disconnects from the attached data file
        /// </summary>
        public void Disconnect()
        {

            if( this.fs != null )
            {
                this.fs.Close();
                this.fs = null;
            }
        }

        /// <summary>
        /// Disconnects from the attached data file
        /// </summary>
        protected override void Cleanup()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Destroys and deconstructs the frame store and data file
        /// </summary>
        public void Destroy()
        {
            // Release file mapping
            this.Dispose();

            try
            {
                this.Disconnect();

                // Remove data file
                new FileInfo(this.path).Delete();

                // Clear cached pages and free queue
                this.pages.Clear();
                this.free.Clear();
            }
            catch{}
        }


    }
}
