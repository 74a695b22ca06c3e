using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Transactions;
using System.Runtime.CompilerServices;
using DravoNia.Utility;

namespace DravoNia.Modeling.Storage.SQLite
{

	/// <summary>
	/// IResourceManager implementation that uses a SQLite database file as the
	/// storage medium.
	/// </summary>
	public class SQLiteResourceManager : MTDisposableBase, IResourceManager
	{
		private Dictionary<Guid, ResourceLoader> loaders = new Dictionary<Guid, ResourceLoader>();
		
		public event EventHandler<BlockEventArgs> WritingBlock;
		public event EventHandler<BlockEventArgs> WroteBlock;

		public event EventHandler<ResourceEventArgs> DeletingResource;
		public event EventHandler<ResourceEventArgs> DeletedResource;

		private const Int32 PAGESZ = 4096;
		private const Int32 CACHEPAGES = 50000;

		public bool DeleteStoreOnDispose;
		
		/// <summary>
		/// Ties a connection's lifetime to a using block. The finalizer passes false and only marks
		/// the handle disposed, so it never touches the manager or the connection from the
		/// finalizer thread.
		/// </summary>
		protected class ConnectionHandle : IDisposable
		{
			bool isDisposed = false;
			public SQLiteConnection Cx;
			SQLiteResourceManager rm;

			public ConnectionHandle(SQLiteResourceManager rm)
			{
				this.rm = rm;
				this.Cx = rm.GetConnection();
			}

			public void Dispose()
			{
				if (!isDisposed) {
					Dispose(true);
					GC.SuppressFinalize(this);
				}
			}

			protected void Dispose(bool disposing) {
				if (!isDisposed) {
					try {
						if (disposing) {
							if (rm != null) {
								rm.ReleaseConnection(Cx);
								rm = null;
							}
							Cx = null;
						}
					} finally {
						isDisposed = true;
					}
				}
			}

			~ConnectionHandle() {
				Dispose(false);
			}
		};
		
		protected string path;
		protected string cxString;

		[MethodImpl(MethodImplOptions.Synchronized)]
		public SQLiteResourceManager(string path)
		{
			this.path = path;
			// New=False means the file must already exist. The constructor creates it through
			// CreateDb when it is missing.
			this.cxString = String.Format("Data Source={0};New=False;UTF8Encoding=True;Version=3", path);
			// Read, Write and Delete use the cache whenever it is enabled, so it is created here.
			this.CacheEnabled = true;
			
			if (!File.Exists(path)) {
				// Each statement sits on its own line because CreateDb splits the DDL on '\n'.
				CreateDb(path, "CREATE TABLE handles (id TEXT, block_count INTEGER, UNIQUE(id))\n"
				               + "CREATE TABLE blocks (id TEXT, block INTEGER, size INTEGER, data BLOB, "
				               + "serialized INTEGER, UNIQUE(id, block))");
			} else {
				ValidateDb(cxString);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public SQLiteResourceManager(string path,
		                             int cacheMaxEntries, int cacheTargetEntries,
		                             int cacheMaxSize, int cacheTargetSize, int cacheGcThreshold) : this(path)
		{
			// The extended constructor replaces the cache created by the CacheEnabled setter. Its
			// limits are then applied through the properties, which take sizes in megabytes.
			cache = new Cache<Block, object>();
			
			this.CacheMaxEntries = cacheMaxEntries;
			this.CacheTargetEntries = cacheTargetEntries;
			
			this.CacheMaxSize = cacheMaxSize;
			this.CacheTargetSize = cacheTargetSize;
			
			this.CacheGcThreshold = cacheGcThreshold;
			
			// Trimming pauses inside transactions, and entries are not spilled while trimming is
			// paused.
			cache.SuspendTrimDuringTx = true;
			cache.SpillWhenTrimSuspended = false;
		}

		protected override void Cleanup()
		{
			// The transaction connection is disposed before the loaders run. LoadRemaining then
			// opens fresh connections.
			if (txcx != null) {
				txcx.Dispose();
				txcx = null;
			}

			if (loaders != null) {
				// The loop runs over a copy of the loaders. Disposing a loader raises Disposed,
				// and HandleLoaderDisposed then removes it from the dictionary during the loop.
				foreach (ResourceLoader loader in new List<ResourceLoader>(loaders.Values)) {
					// Loaders finish loading before they are disposed, unless the file is about to
					// be deleted anyway.
					if (!DeleteStoreOnDispose) {
						loader.LoadRemaining();
					}
					loader.Dispose();
				}
				loaders.Clear();
				loaders = null;
			}

			if (cache != null) {
				cache.Clear();
				cache = null;
			}

			if (DeleteStoreOnDispose) {
				try {
					File.Delete(this.Path);
				} catch (Exception e) {
					Msg.NoteWithData("Unable to delete storage file.", e);
				}
			}
		}

		protected SQLiteConnection txcx = null;

		/// <summary>
		/// Inside an ambient System.Transactions transaction, the first connection is kept in txcx
		/// and reused by every later call until the transaction completes. Outside a transaction,
		/// each caller gets its own connection, which ReleaseConnection closes.
		/// </summary>
		private SQLiteConnection GetConnection()
		{
			SQLiteConnection cx;
			
			if ((cx = txcx) == null) {
				cx = new SQLiteConnection(cxString);
				cx.Open();
				if (Transaction.Current != null) {
					txcx = cx;
					Transaction.Current.TransactionCompleted += HandleTransactionCompleted;
				}
			}
			
			return cx;
		}
		
		private void ReleaseConnection(SQLiteConnection cx)
		{
			// The shared transaction connection is left open here. HandleTransactionCompleted
			// closes it.
			if (cx != txcx) {
				if (cx != null) {
					cx.Close();
				}
			}
		}

		public string Path {
			get { return this.path; }
		}

		public string ConnectionString {
			get { return this.cxString; }
		}

		public bool IsReady {
			[MethodImpl(MethodImplOptions.Synchronized)]
			get { return File.Exists(this.Path); }
		}

		protected Cache<Block, object> cache;

		bool protectedMode = true;
		public bool Protected {
			get { return protectedMode; }
			set { protectedMode = value; }
		}

		#region Cache

		public int CacheMaxEntries {
			get { return !cacheEnabled ? -1 : cache.MaxCount; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.MaxCount = value;
				}
			}
		}
		public int CacheTargetEntries {
			get { return !cacheEnabled ? -1 : cache.TargetCount; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.TargetCount = value;
				}
			}
		}
		
		public int CacheMaxSize {
			// Costs are stored in bytes and shown in whole megabytes. The getter truncates, so 1.5
			// MB reads as 1.
			get { return !cacheEnabled ? -1 : cache.MaxTotalCost / 1024 / 1024; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.MaxTotalCost = value * 1024 * 1024;
				}
			}
		}
		public int CacheTargetSize {
			get { return !cacheEnabled ? -1 : cache.TargetTotalCost / 1024 / 1024; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.TargetTotalCost = value * 1024 * 1024;
				}
			}
		}

		public int CacheGcThreshold {
			get { return !cacheEnabled ? -1 : cache.GcThreshold / 1024 / 1024; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.GcThreshold = value * 1024 * 1024;
				}
			}
		}

		public bool CacheSpillWhenTrimSuspended {
			get { return !cacheEnabled ? false : cache.SpillWhenTrimSuspended; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (cacheEnabled) {
					cache.SpillWhenTrimSuspended = value;
				}
			}
		}
		
		protected bool cacheEnabled = true;
		public bool CacheEnabled {
			get { return this.cacheEnabled; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Disabling the cache clears it but keeps the object, so re-enabling starts empty
				// with the same limits.
				if (value == false) {
					if (cache != null) {
						cache.Clear();
					}
				} else if (cache == null) {
					cache = new Cache<Block, object>();
					cache.SuspendTrimDuringTx = true;
				}
				this.cacheEnabled = value;
			}
		}

		public long CacheSize {
			get { return cacheEnabled ? cache.TotalCost : 0; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// A value below 1 switches the cache off without clearing it. Any other value is
				// in bytes, and the target is half the maximum: 200 MB gives a maximum of 200 and
				// a target of 100.
				if (value < 1) {
					cacheEnabled = false;
				} else {
					this.CacheMaxSize = (int)(value / 1024 / 1024);
					this.CacheTargetSize = this.CacheMaxSize / 2;
					cacheEnabled = true;
				}
			}
		}

		#endregion

		#region Database Info

		public int DbFreeListCount {
			[MethodImpl(MethodImplOptions.Synchronized)]
			get {
				try {
					using (ConnectionHandle cxh = new ConnectionHandle(this))
					using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA freelist_count;", cxh.Cx)) {
						// SQLite returns integers as Int64, so the value is unboxed as Int64
						// before narrowing.
						return (Int32)(Int64)cmd.ExecuteScalar();
					}
				} catch (Exception e) {
					Msg.Debug(e);
					return -1;
				}
			}
		}
		
		#endregion
		
		#region Resource Management Functions

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Contains(Guid id)
		{
			// A cached block 0 counts as proof that the resource exists. So does a registered
			// loader. Both are checked before the database is queried.
			if (cacheEnabled && cache.Contains(new Block(id, 0))){
				return true;
			}
			if (loaders.ContainsKey(id)) {
				return true;
			}
			
			String sql = String.Format("SELECT * FROM handles WHERE id='{0}'", id);
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx)) {
					return cmd.ExecuteScalar() != null;
				}
			} catch (Exception e) {
				// file not found, file inaccessible, TransactionScope timeout, etc.
				Msg.Debug(e);
				return false;
			}
		}
		
		private bool Contains(Guid id, SQLiteCommand cmd)
		{
			if (cacheEnabled && cache.Contains(new Block(id, 0))){
				return true;
			}
			if (loaders.ContainsKey(id)) {
				return true;
			}
			
			cmd.CommandText = String.Format("SELECT * FROM handles WHERE id='{0}'", id);

			return cmd.ExecuteScalar() != null;
		}

		private bool Contains(Guid id, SQLiteConnection cx)
		{
			if (cacheEnabled && cache.Contains(new Block(id, 0))){
				return true;
			}
			if (loaders.ContainsKey(id)) {
				return true;
			}
			
			String sql = String.Format("SELECT * FROM handles WHERE id='{0}'", id);

			using (SQLiteCommand cmd = new SQLiteCommand(sql, cx)) {
				return cmd.ExecuteScalar() != null;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Contains(Guid id, int block)
		{
			if (block < 0) {
				throw new ArgumentOutOfRangeException("block", block, "A resource block offset cannot be negative.");
			}
			
			Int32 indexedBlock;
			// A block marked removed in the map is reported absent even if its old data is still
			// stored.
			if (getMappedBlock(id, block, out indexedBlock)) {
				block = indexedBlock;
			} else {
				return false;
			}
			
			if (cacheEnabled && cache.Contains(new Block(id, block))){
				return true;
			}

			ResourceLoader loader;
			if (loaders.TryGetValue(id, out loader) && loader.IsLoadable(block)) {
				return true;
			}
			
			String sql = String.Format("SELECT * FROM blocks WHERE id='{0}' AND block={1}", id, block);
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx)) {
					return cmd.ExecuteScalar() != null;
				}
			} catch (Exception e) {
				// file not found, file inaccessible, TransactionScope timeout, etc.
				Msg.Debug(e);
				return false;
			}
		}

		/// <summary>
		/// Creates a handle for a single block resource. This is the same as calling
		/// CreateHandle(1).
		/// </summary>
		/// <returns>Returns the handle for the resource.</returns>
		public Resource CreateHandle()
		{
			return CreateHandle(1);
		}

		/// <summary>
		/// Creates a handle for a resource referencing the specified number of empty
		/// blocks.
		/// </summary>
		/// <param name="blockCount">
		/// The number of blocks to be assigned to the handle.
		/// </param>
		/// <returns>Returns the handle for the resource.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Resource CreateHandle(Int32 blockCount)
		{
			String sql = "INSERT OR REPLACE INTO handles (id, block_count) VALUES (@id, @block_count)";
			Resource handle = new Resource(this, Guid.NewGuid(), blockCount);
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx)) {
					cmd.Parameters.AddWithValue("id", handle.ID.ToString());
					cmd.Parameters.AddWithValue("block_count", blockCount);
					cmd.ExecuteNonQuery();
				}
				return handle;	
			} catch (FileNotFoundException e) {
				throw new StorageException("Missing database file.", e);
			} catch (SQLiteException e) {
				throw new StorageException("Database error.", e);
			}
		}
		
		/// <summary>
		/// Gets the resource handle associated with a resource ID.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		/// <returns>
		/// Returns the resource handle or null if there is no such
		/// resource identifier.
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Resource GetHandle(Guid id)
		{
			try {
				String sql = "SELECT block_count FROM handles WHERE id='" + id.ToString() + "'";
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx))
				using (SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow)) {
					if (reader.Read()) {
						return new Resource(this, id, (Int32)(Int64)reader["block_count"]);
					}
					return null;
				}
			} catch (Exception e) {
				Msg.Debug(e);
				return null;
			}
		}

		/// <summary>
		/// Gets the loader object for an existing resource.
		/// </summary>
		/// <param name="id">
		/// The ID of an existing resource.
		/// </param>
		/// <returns>
		/// Returns the resource's loader object or null if the resource has no
		/// associated loader object.
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public ResourceLoader GetLoader(Guid id)
		{
			ResourceLoader loader;
			loaders.TryGetValue(id, out loader);
			return loader;
		}
		
		/// <summary>
		/// Sets the loader object for an existing resource.
		/// </summary>
		/// <param name="loader">
		/// A loader.
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SetLoader(ResourceLoader loader)
		{
			if (loader == null) {
				throw new ArgumentNullException("loader");
			}
			if (loader.Resource == null) {
				throw new StorageException("The loader has no associated resource.");
			}
			Guid id = loader.Resource.ID;
			// The resource must belong to this manager and still have a handle row. Otherwise the
			// loader is rejected.
			if (loader.Resource.Base != this || GetHandle(id) == null) {
				throw new StorageException("The loader's associated resource is not currently owned by the this manager.");
			}
			
			// Removing the handler before adding it keeps a loader registered twice from getting
			// two handlers.
			loader.Disposed -= HandleLoaderDisposed;
			loader.Disposed += HandleLoaderDisposed;
			
			ResourceLoader previous;
			if (loaders.TryGetValue(id, out previous) && previous != loader) {
				previous.Disposed -= HandleLoaderDisposed;
			}
			this.loaders[id] = loader;
		}
		
		private void HandleLoaderDisposed(object sender, EventArgs e)
		{
			ResourceLoader loader = sender as ResourceLoader;
			if (loader == null) return;
			if (loader.Resource == null) return;
			
			loaders.Remove(loader.Resource.ID);
			
			loader.Disposed -= HandleLoaderDisposed;
		}

		/// <summary>
		/// Releases (fully loads) and unlocks any resources referencing the indicated
		/// connection strings.
		/// </summary>
		/// <param name="descriptors">
		/// The connection strings to release.
		/// </param>
		/// <returns>Returns a boolean value.</returns>
		/// <exception cref="DravoNiaException">
		/// Thrown if the resource is associated with a ResourceLoader that is currently
		/// operating in read-only mode.
		/// </exception>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Release(params String[] descriptors)
		{
			if (ArrayUtil.IsNullOrEmpty(descriptors)) {
				return false;
			}
			Boolean didRelease = false;
			// The list is copied for the same reason as in Cleanup. Disposing each matching loader
			// removes it from the dictionary.
			foreach (ResourceLoader loader in new List<ResourceLoader>(loaders.Values)) {
				String[] cxns = loader.Connections;
				// A loader matches when any of its connection strings appears in descriptors.
				if (Array.Exists(cxns, cxn => Array.IndexOf(descriptors, cxn) != -1)) {
					if (loader.ReadOnly) {
						throw new DravoNiaException("The file is currently in use.", true);
					}
					loader.LoadRemaining();
					loader.Dispose();
					didRelease = true;
				}
			}
			return didRelease;
		}
		
		/// <summary>
		/// Deletes all data associated with the resource manager.
		/// </summary>
		/// <remarks>This will delete all resources and their blocks.</remarks>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Clear()
		{
			// Clear returns without doing anything when the database file is missing.
			if (!IsReady) {
				return;
			}
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = cxh.Cx.CreateCommand()) {
					cmd.CommandText = "DELETE FROM handles";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "DELETE FROM blocks";
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e) {
				Msg.Debug(e);
			}
			if (cacheEnabled) {
				cache.Clear();
			}
		}
		
		/// <summary>
		/// Deletes the resource with the given ID together with all of its blocks.
		/// Nothing happens if the resource does not exist.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Delete(Guid id)
		{
			Resource resource = GetHandle(id);
			if (resource == null) {
				return;
			}
			this.delete(id, resource.BlockCount);
		}
		
		/// <summary>
		/// Deletes all blocks associated with a resource. This is an atomic operation
		/// performed only with the resource manager lock held.
		/// </summary>
		/// <param name="handle">The handle of the resource.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Delete(Resource handle)
		{
			if (handle == null) {
				throw new ArgumentNullException();
			}
			this.delete(handle.ID, handle.BlockCount);
		}
		
		// Does the actual resource deletion (deleting the handle and blocks),
		// and also removes blocks associated with the resource from the cache
		// if there is one.
		//
		// Note: this method is not meant to be thread-safe all by itself. The
		// caller must hold the resource manager lock.
		protected void delete(Guid id, Int32 blockCount)
		{
			ResourceEventArgs ev = new ResourceEventArgs(id);

			OnDeletingResource(ev);
			
			// Cache entries are removed by offsets 0 through blockCount - 1. Blocks held in the
			// cache at negative physical slots are not covered by this loop.
			if (cacheEnabled && cache.Count > 0) {
				Block block = new Block(id, 0);
				for (Int32 i = 0; i < blockCount; i++) {
					block.Offset = i;
					cache.Remove(block);
				}
			}
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = cxh.Cx.CreateCommand()) {
					// The handle row and the block rows are deleted separately. A failure is only
					// logged, and the Deleted event fires regardless.
					cmd.CommandText = String.Format("DELETE FROM handles WHERE id='{0}'", id);
					cmd.ExecuteNonQuery();

					cmd.CommandText = String.Format("DELETE FROM blocks WHERE id='{0}'", id);
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e) {
				Msg.Debug(e);
			}

			OnDeletedResource(ev);
		}

		/// <summary>
		/// Deletes a single block of a resource.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		/// <param name="block">The block number to be deleted.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Delete(Guid id, Int32 block)
		{
			Int32 indexedBlock;
			if (!getMappedBlock(id, block, out indexedBlock)) {
				return;
			}
			block = indexedBlock;

			// delete any cached items if cache is enabled
			if (cacheEnabled) {
				cache.Remove(new Block(id, block));
			}

			// delete the block data
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = cxh.Cx.CreateCommand()) {
					cmd.CommandText = String.Format("DELETE FROM blocks WHERE id='{0}' AND block={1}", id, block);
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e) {
				Msg.Debug(e);
			}
		}

		/// <summary>
		/// Gets the block for an existing resource from the backing store. If no such resource with the resource
		/// handle exists or if no data exists in the resource manager for the specified block, then null
		/// (a C# null) is returned.
		/// </summary>
		/// <param name="id">The ID of a resource.</param>
		/// <param name="block">
		/// The index of a block in the resource to read. The index is zero-based relative
		/// to the start of the resource.
		/// </param>
		/// <returns>An object representing the data in the block.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object Read(Guid id, Int32 block)
		{
			if (block < 0) {
				throw new ArgumentOutOfRangeException(
					"block", block, "A resource block offset cannot be negative.");
			}
			
			Int32 indexedBlock;
			if (getMappedBlock(id, block, out indexedBlock)) {
				block = indexedBlock;
			} else {
				return null;
			}
			
			Block blk = new Block(id, block);
			Object data = null;
			
			// A cache hit bypasses both the loader and the database. In protected mode the caller
			// gets a clone, so changing it cannot alter the cached value.
			if (cacheEnabled && cache.GetValue(blk, out data)) {
				if (protectedMode && data is ICloneable) {
					try {
						data = ((ICloneable)data).Clone();
					} catch {}
				}
				return data;
			}
			
			ResourceLoader loader;
			// The loader is used only for blocks it has not loaded yet. Loaded blocks are read
			// from the table.
			if (block >= 0 && loaders.TryGetValue(id, out loader) && !loader.IsLoaded(block)) {
				
				try {
					// blockMapOn is restored in the finally block, so a throwing loader cannot
					// leave mapping switched off for later calls.
					blockMapOn = false;
					data = loader.Load(block);
					// Only blocks from read-only loaders are cached here, and only byte arrays.
					// Their cost is the array length.
					if (loader.ReadOnly && cacheEnabled) {
						byte[] dataBytes = data as byte[];
						if (dataBytes != null) {
							if (protectedMode) {
								dataBytes = (byte[])dataBytes.Clone();
							}
							cache.Insert(new Block(id, block), dataBytes, dataBytes.Length);
						}
					}
					return data;
				} finally {
					blockMapOn = true;
				}
				
			} else {
				
				String sql = String.Format("SELECT * FROM blocks WHERE id='{0}' AND block={1}", id, block);
				try {
					using (ConnectionHandle cxh = new ConnectionHandle(this))
					using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx))
					using (SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow)) {
						
						if (reader.Read()) {
							data = reader["data"];
							// A block whose deserialization fails is returned, and cached, as its
							// raw bytes.
							if ((Int64)reader["serialized"] != 0) {
								using (MemoryStream stream = new MemoryStream((Byte[])data)) {
									try {
										data = TypeUtil.Deserialize(stream);
									} catch (Exception e) {
										Msg.NoteWithData("Unable to deserialize resource block.", e);
									}
								}
							}
							if (data != null && cacheEnabled) {
								// Data read from the table is cached with its stored size column
								// as cost.
								object cached = data;
								if (protectedMode && data is ICloneable) {
									try {
										cached = ((ICloneable)data).Clone();
									} catch {}
								}
								cache.Insert(blk, cached, (Int32)(Int64)reader["size"]);
							}
							return data;
						}
						return null;
						
					}
				} catch (Exception e) {
					// file not found, file inaccessible, TransactionScope timeout, etc.
					Msg.Debug(e);
					return null;
				}
				
			}
		}

		/// <summary>
		/// Gets the mapped blocks of an existing resource from the backing store. The
		/// blocks are indicated by their offsets and a count value. If no such resource
		/// with the resource handle exists, then null is returned.
		/// If no data exists in the resource manager for specified blocks for the resource,
		/// then nulls (C# nulls) are returned in their corresponding index.
		/// </summary>
		/// <param name="id">The ID of a resource.</param>
		/// <param name="start">
		/// The zero-based index of the first block in the resource to read.
		/// </param>
		/// <param name="count">
		/// The number of blocks to be read, starting with the item in the block at location
		/// <paramref name="start"/>.
		/// </param>
		/// <returns>An array of logical blocks.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object[] Read(Guid id, Int32 start, Int32 count)
		{
			// Read returns null for an unknown resource. A known resource gets an array of length
			// count, with nulls for blocks that are missing.
			if (!this.Contains(id)) {
				return null;
			}
			// SuspendTrim and ResumeTrim must stay paired. Blocks read earlier in the loop are
			// kept until the whole range has been read.
			cache.SuspendTrim();
			object[] results = new object[count];
			for (Int32 i = 0; i < count; i++) {
				results[i] = this.Read(id, start + i);
			}
			cache.ResumeTrim();
			return results;
		}

		/// <summary>
		/// Gets a block from a collection of resources.
		/// </summary>
		/// <param name="ids">
		/// A collection of resource IDs whose blocks are to be read.
		/// </param>
		/// <param name="block">
		/// The index of the block in the resource to read. The index is zero-based relative
		/// to the start of the resource.
		/// </param>
		/// <returns>
		/// An array containing the resource blocks. If an ID is unknown to the resource
		/// manager or a block for an ID does not exist (or contains a null value), the
		/// resulting entry in the returned array will contain a C# null.
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object[] Read(Guid[] ids, Int32 block)
		{
			cache.SuspendTrim();
			object[] results = new object[ids.Length];
			for (Int32 i = 0; i < ids.Length; i++) {
				results[i] = Read(ids[i], block);
			}
			cache.ResumeTrim();
			return results;
		}

		/// <summary>
		/// Writes the data to the backing store. If the supplied object is a C# null,
		/// then no action is taken.
		/// </summary>
		/// <param name="id">The ID of the resource to write to.</param>
		/// <param name="block">
		/// The index of the block to be written to. The index is zero-based relative
		/// to the start of the resource.
		/// </param>
		/// <param name="data">The object value to be written.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Write(Guid id, Int32 block, Object data)
		{
			if (block < 0) {
				throw new ArgumentOutOfRangeException(
					"block", block, "A resource block offset cannot be negative.");
			}
			
			if (data == null) {    // no action is taken
				return;
			}
			
			Int32 indexedBlock;
			// A block with no mapping gets a fresh negative physical slot and is mapped to it
			// before the insert. Writes to unmapped blocks therefore always land below zero.
			if (getMappedBlock(id, block, out indexedBlock)) {
				block = indexedBlock;
			} else {
				indexedBlock = getAvailableKey(id);
				mapBlock(id, block, indexedBlock);
				block = indexedBlock;
			}
			
			Byte[] blob = null;
			BlockEventArgs ev = null;
			try {
				String sql = "INSERT OR REPLACE INTO blocks (id, block, size, data, serialized) VALUES "
				             + "(@id, @block, @size, @data, @serialized)";
				
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(null, cxh.Cx)) {
					if (!Contains(id, cmd)) {
						throw new ArgumentException("Unknown ID.");
					}
					
					blob = Serialize(data);
					
					ev = new BlockEventArgs(id, block);
					
					// Negative physical slots raise no WritingBlock or WroteBlock events. Only
					// writes that land on non-negative slots are announced.
					if (block >= 0) {
						this.OnWritingBlock(ev);
					}
					
					cmd.CommandText = sql;
					cmd.Parameters.AddWithValue("id", id.ToString());
					cmd.Parameters.AddWithValue("block", block);
					cmd.Parameters.AddWithValue("size", blob.Length);
					cmd.Parameters.AddWithValue("data", blob);
					// Serialize returns byte arrays unchanged. Reference equality therefore tells
					// raw bytes (0) from serialized objects (1), and Read uses this flag to decide
					// whether to deserialize.
					cmd.Parameters.AddWithValue("serialized", blob == data ? 0 : 1);
					cmd.ExecuteNonQuery();
				}
				
			} catch (Exception e) {
				// file not found, file inaccessible, TransactionScope timeout, etc.
				Msg.Debug(e);
				return;
			}
			
			if (cacheEnabled) {
				// In protected mode the cache holds a clone. Later changes the caller makes to its
				// object then do not alter the cached copy.
				if (protectedMode && data is ICloneable) {
					try {
						data = ((ICloneable)data).Clone();
					} catch {}
				}
				// The cache cost is the stored byte length, not the in-memory size of the object.
				cache.Insert(new Block(id, block), data, blob.Length);
			}
			
			if (block >= 0) {
				this.OnWroteBlock(ev);
			}
		}

		/// <summary>
		/// Writes a collection of blocks for an existing resource, beginning at the start
		/// location. Null items in the collection are skipped.
		/// </summary>
		/// <param name="id">The ID of a resource.</param>
		/// <param name="start">
		/// The index of the first block in the resource to write to.
		/// </param>
		/// <param name="count">
		/// The number of blocks to write before returning. If <paramref name="count"/>
		/// is less than zero, then the items from <paramref name="data"/> are written
		/// until there are no remaining objects in the enumeration.
		/// </param>
		/// <param name="data">
		/// An enumerable collection (a C# object implementing System.Collections.IEnumerable)
		/// of blocks to write to the resource manager. The collection will be enumerated
		/// until the collection is fully exhausted or the number of objects enumerated
		/// equals <paramref name="count"/>, whichever comes first.
		/// </param>
		/// <returns>
		/// One less than the number of items that were enumerated.
		/// </returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Int32 Write(Guid id, Int32 start, Int32 count, System.Collections.IEnumerable data)
		{
			if (start < 0) {
				throw new ArgumentOutOfRangeException(
					"start", start, "A resource block offset cannot be negative.");
			}
			if (count < 0) {
				count = Int32.MaxValue;
			}
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			
			try {
				String sql = "INSERT OR REPLACE INTO blocks (id, block, size, data, serialized) VALUES "
				             + "(@id, @block, @size, @data, @serialized)";
				
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(null, cxh.Cx)) {
					if (!Contains(id, cmd)) {
						throw new ArgumentException("Unknown ID.");
					}
					
					cmd.CommandText = sql;
					cmd.Parameters.AddWithValue("id", id.ToString());
					cmd.Parameters.Add("block", System.Data.DbType.Int32);
					cmd.Parameters.Add("size", System.Data.DbType.Int32);
					cmd.Parameters.Add("data", System.Data.DbType.Binary);
					cmd.Parameters.Add("serialized", System.Data.DbType.Int32);
					
					BlockEventArgs ev = new BlockEventArgs(id, start);
					
					// Trimming is paused for the batch so that entries inserted early are not
					// evicted before the batch ends.
					cache.SuspendTrim();
					
					Int32 counter = 0;
					System.Collections.IEnumerator cursor = data.GetEnumerator();
					while (counter < count && cursor.MoveNext()) {
						++counter;
						Object element = cursor.Current;
						if (element != null) {
							// The logical index counts every enumerated element, including skipped
							// nulls, so element k always goes to block start + k.
							Int32 index = start + counter - 1;
							
							Int32 indexedBlock;
							if (getMappedBlock(id, index, out indexedBlock)) {
								index = indexedBlock;
							} else {
								// An element whose block was shifted away or mapped to null is
								// skipped, not written.
								continue;
							}
							
							byte[] blob = Serialize(element);
							
							ev.Offset = index;
							if (index >= 0) {
								this.OnWritingBlock(ev);
							}
							
							cmd.Parameters["block"].Value = index;
							cmd.Parameters["size"].Value = blob.Length;
							cmd.Parameters["data"].Value = blob;
							cmd.Parameters["serialized"].Value = blob == element ? 0 : 1;
							
							cmd.ExecuteNonQuery();
							
							if (cacheEnabled) {
								if (protectedMode && element is ICloneable) {
									try {
										element = ((ICloneable)element).Clone();
									} catch {}
								}
								cache.Insert(ev.Block.Clone(), element, blob.Length);
							}
							
							if (index >= 0) {
								this.OnWroteBlock(ev);
							}
						}
					}
					// The return value is one less than the number of elements enumerated. Writing
					// 3 elements returns 2, and an empty enumeration returns -1.
					count = counter - 1;

					cache.ResumeTrim();
				}
				return count;
			} catch (Exception e) {
				Msg.Debug(e);
				// On a failure the returned value is the count as it stood, not the number of
				// elements written.
				return count;
			}
		}

		/// <summary>
		/// Writes the objects to a set of resources with the same block index.
		/// If an object is C# null, then no action is taken with respect to its
		/// corresponding item in the resource ID collection.
		/// </summary>
		/// <param name="ids">The collection of resource IDs.</param>
		/// <param name="block">
		/// The index of the block in the resources to write to. The index is zero-based
		/// relative to the start of the resource.
		/// </param>
		/// <param name="data">
		/// A C# IList (blocks) containing the data to be written to each resource in the
		/// collection of IDs. The number of blocks given in this collection must exactly
		/// match the number of IDs.
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Write(Guid[] ids, Int32 block, System.Collections.IList data)
		{
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			if (block < 0) {
				throw new ArgumentOutOfRangeException(
					"block", block, "A resource block offset cannot be negative.");
			}
			if (ids.Length != data.Count) {
				throw new ArgumentException("The number of ids does not match the number of blocks.");
			}
			
			try {
				String sql = "INSERT OR REPLACE INTO blocks (id, block, size, data, serialized) VALUES "
				             + "(@id, @block, @size, @data, @serialized)";

				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(null, cxh.Cx)) {
				
					// Every ID with non-null data is checked before anything is written. An
					// unknown ID then throws before any row changes.
					for (Int32 i = 0; i < ids.Length; i++) {
						if (data[i] != null && !Contains(ids[i], cmd)) {
							throw new ArgumentException("Unknown ID.");
						}
					}
					
					cache.SuspendTrim();
					
					for (Int32 i = 0; i < ids.Length; i++) {
						Object element = data[i];
						if (element != null) {
							Int32 indexedBlock;
							if (getMappedBlock(ids[i], block, out indexedBlock)) {
							} else {
								// When one resource's block is marked removed, that element is
								// skipped and later IDs in the list are still written.
								continue;
							}
							cmd.CommandText = sql;
							// Parameters are rebuilt for each element because the block value
							// differs per ID after mapping.
							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("block", indexedBlock);
							cmd.Parameters.Add("id", System.Data.DbType.String);
							cmd.Parameters.Add("size", System.Data.DbType.Int32);
							cmd.Parameters.Add("data", System.Data.DbType.Binary);
							cmd.Parameters.Add("serialized", System.Data.DbType.Int32);
							
							byte[] blob = Serialize(element);
							BlockEventArgs ev = new BlockEventArgs(ids[i], indexedBlock);
							
							// The check is on the unmapped block, which is never negative here, so
							// the events fire for every element written.
							if (block >= 0) {
								this.OnWritingBlock(ev);
							}
							
							cmd.Parameters["id"].Value = ids[i].ToString();
							cmd.Parameters["size"].Value = blob.Length;
							cmd.Parameters["data"].Value = blob;
							cmd.Parameters["serialized"].Value = blob == element ? 0 : 1;
							
							cmd.ExecuteNonQuery();
							
							if (cacheEnabled) {
								if (protectedMode && element is ICloneable) {
									try {
										element = ((ICloneable)element).Clone();
									} catch {}
								}
								cache.Insert(ev.Block.Clone(), element, blob.Length);
							}
							
							if (block >= 0) {
								this.OnWroteBlock(ev);
							}
						}
					}
					
					cache.ResumeTrim();

				}
			} catch (Exception e) {
				// file not found, file inaccessible, TransactionScope timeout, etc.
				Msg.Debug(e);
			}            
		}

		/// <summary>
		/// Shifts a contiguous range of blocks by a certain number of blocks. Shifting blocks
		/// by their nature is a mapping operation. Deleted blocks are also handled in this
		/// way. As a result, no free space is recovered by this operation.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		/// <param name="start">The start of the block range (inclusive).</param>
		/// <param name="end">The end of the block range (exclusive).</param>
		/// <param name="delta">
		/// The number of blocks to shift by. A positive amount shifts towards the end of the
		/// resource. A value of zero makes this function a no-op.
		/// </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Shift(Guid id, Int32 start, Int32 end, Int32 delta)
		{
			if (start == end || delta == 0) {
				return;
			}
			if (start < 0 || end < 0 || delta < 0) {
				throw new ArgumentException();
			}
			
			// The loop walks from the end of the range down to the start. When shifting toward the
			// end, each source slot is read before a lower block can overwrite it. For example,
			// with start 2, end 5 and delta 3, block 4 moves to 7 first, then 3 to 6, then 2 to 5.
			for (Int32 block = end - 1; block >= start; block--) {
				Int32 indexedBlock;
				// The return value is ignored. A source slot that is already removed carries
				// Int32.MinValue along to its new position.
				getMappedBlock(id, block, out indexedBlock);
				
				mapBlock(id, block + delta, indexedBlock);
				// The vacated logical slot is marked removed, so reads of it return null until
				// something writes to it again.
				mapBlock(id, block, Int32.MinValue);
			}
		}

		/// <summary>
		/// Remaps a set of block indices. If the length of the map is greater than
		/// zero but less than the number of blocks of the resource, then the extra
		/// blocks will be untouched. If the number of blocks is greater than the
		/// length of the map, then any extra blocks are ignored. A value of
		/// Int32.MinValue in the map indicates that the corresponding block index
		/// should be mapped to a null value.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		/// <param name="map">The densely-packed map.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Map(Guid id, Int32[] map)
		{
			if (map == null) {
				return;
			}
			// The first pass resolves every target through the existing map before the second pass
			// changes any entry. This way all entries are read from the old mapping, not from a
			// half-updated one.
			for (Int32 i = 0; i < map.Length; i++) {
				Int32 indexedBlock;
				if (getMappedBlock(id, map[i], out indexedBlock)) {
					map[i] = indexedBlock;
				}
			}
			for (Int32 i = 0; i < map.Length; i++) {
				// Entries that already match the current mapping are skipped.
				Int32 current;
				if (!getMappedBlock(id, i, out current) || map[i] != current) {
					mapBlock(id, i, map[i]);
				}
			}
		}
		
		/// <summary>
		/// Gets the total size of all of the blocks of a resource computed from their
		/// current size within the backing store.
		/// </summary>
		/// <param name="id">The ID of a resource.</param>
		/// <returns>The size of the resource.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public long GetCurrentStoredSize(Guid id)
		{
			Int64 size = 0;
			String sql = String.Format("SELECT size FROM blocks WHERE id='{0}'", id);
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx))
				using (SQLiteDataReader reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						size += (Int64)reader["size"];
					}
				}
				return size;
			} catch (Exception e) {
				// file not found, file inaccessible, TransactionScope timeout, etc.
				Msg.Debug(e);
				return size;
			}
		}

		#endregion

		#region Database Maintenance Functions

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Defrag()
		{
			try {
				// The cache is cleared before VACUUM, and stays cleared even when VACUUM fails.
				if (cache != null) {
					cache.Clear();
				}
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand("VACUUM", cxh.Cx)) {
					cmd.ExecuteNonQuery();
				}
			} catch (Exception e) {
				Msg.Debug(e);
			}
		}
		
		#endregion
		
		#region Info Functions

		[MethodImpl(MethodImplOptions.Synchronized)]
		public IDictionary<String, String> DumpConfig()
		{
			Dictionary<String, String> configInfo = new Dictionary<String, String>();
			
			try {
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(null, cxh.Cx)) {
					Proc<String> dumpProc = key => {
						String[] parts = key.Split(':');
						key = parts[0];

						cmd.CommandText = StringUtil.With("PRAGMA {};", key);
						Object obj = cmd.ExecuteScalar();
						if (obj == null) {
							return;
						}
						
						// Enum-valued pragmas are reported as numbers, so the numbers are
						// replaced by the value names listed after the colon.
						
						String value = obj.ToString().ToUpper();
						if (parts.Length == 2) {
							parts = parts[1].TrimStart().Split(',');
							for (Int32 i = 0; i < parts.Length; i++) {
								value = value.Replace(i.ToString(), parts[i]);
							}
						}
						
						configInfo["SQLite/" + key] = value;
					};
					
					dumpProc("auto_vacuum: NONE,FULL,INCREMENTAL");
					dumpProc("automatic_index");
					dumpProc("cache_size");
					dumpProc("journal_mode");
					dumpProc("locking_mode");
					dumpProc("page_size");
					dumpProc("synchronous: OFF,NORMAL,FULL");
					dumpProc("temp_store: DEFAULT,FILE,MEMORY");
					
					configInfo["Path"] = Path;
					configInfo["DeleteStoreOnDispose"] = DeleteStoreOnDispose.ToString();
					configInfo["Protected"] = Protected.ToString();
					configInfo["Cache/Enabled"] = CacheEnabled.ToString();
					configInfo["Cache/MaxEntries"] = CacheMaxEntries.ToString();
					configInfo["Cache/TargetEntries"] = CacheTargetEntries.ToString();
					configInfo["Cache/MaxSize"] = CacheMaxSize.ToString();
					configInfo["Cache/TargetSize"] = CacheTargetSize.ToString();
					configInfo["Cache/GcThreshold"] = CacheGcThreshold.ToString();
					configInfo["Cache/SpillWhenTrimSuspended"] = CacheSpillWhenTrimSuspended.ToString();

					return configInfo;
				}
			} catch (Exception e) {
				Msg.Debug(e);
				return null;
			}
		}

		/// <summary>
		/// Gets a snapshot of the resources currently in the resource manager. This is
		/// mainly intended for debugging purposes.
		/// </summary>
		/// <returns>
		/// An enumerable collection of tuples that represent the handle ID, the block
		/// count, the number of blocks that are stored, and the total size of the resource
		/// (computed from the stored blocks).
		/// </returns>
		public IEnumerable<Tuple<String, Int32, Int32, Int64>> DumpInfo()
		{
			// DumpInfo is an iterator, so the connection opens on the first MoveNext and stays
			// open until the enumeration ends or is disposed. It takes no manager lock.
			using (ConnectionHandle cxh = new ConnectionHandle(this))
			using (SQLiteCommand cmd = new SQLiteCommand(null, cxh.Cx)) {
				List<Tuple<String, Int32, Int32, Int64>> info = new List<Tuple<String, Int32, Int32, Int64>>();
				
				// order is not guaranteed when reading from two result sets
				// at the same time, so do them one at a time.
				
				cmd.CommandText = "SELECT * FROM handles";
				using (SQLiteDataReader reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						info.Add(new Tuple<String, Int32, Int32, Int64>((String)reader["id"], (Int32)(Int64)reader["block_count"], -1, -1));
					}
				}
				
				// The handle rows are buffered before the per-handle queries, so only one reader
				// is open on the command at a time.
				for (Int32 i = 0; i < info.Count; i++) {
					cmd.CommandText = "SELECT size FROM blocks WHERE id=@id";
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("id", info[i].Item1);
					using (SQLiteDataReader reader = cmd.ExecuteReader()) {
						Int32 count = 0;
						Int64 total = 0;
						while (reader.Read()) {
							++count;
							total += (Int64)reader["size"];
						}
						yield return new Tuple<String, Int32, Int32, Int64>(info[i].Item1, info[i].Item2, count, total);
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public String DumpCacheInfo()
		{
			return cache != null ? cache.DumpInfo() : "";
		}

		#endregion

		private static LogMessenger Msg = new LogMessenger("SQLiteResourceManager");

		#region Utility Functions

		static private byte[] Serialize(Object data)
		{
			// Byte arrays are stored as they are. Any other object goes through TypeUtil and is
			// marked serialized.
			byte[] blob = data as Byte[];
			if (blob == null) {
				using (MemoryStream stream = new MemoryStream()) {
					try {
						TypeUtil.Serialize(data, stream);
						blob = stream.ToArray();
					} catch (Exception e) {
						throw new StorageException("Unable to serialize the data.", e);
					}
				}
			}
			return blob;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void HandleTransactionCompleted(object sender, TransactionEventArgs e)
		{
			// Runs when the ambient transaction ends. The next GetConnection call then opens a new
			// connection.
			if (txcx != null) {
				txcx.Close();
				txcx = null;
			}
		}
		
		#endregion
		
		#region Miscellaneous Creation/Maintenance Functions

		public static void CreateDb(String path, String ddl)
		{
			CreateDb(path, ddl, false);
		}

		public static void CreateDb(String path, String ddl, bool verbose)
		{
			String connectionString = String.Format(
				"Data Source={0};New=True;UTF8Encoding=True;Version=3", path);

			using (SQLiteConnection cx = new SQLiteConnection(connectionString)) {
				cx.Open();
				using (SQLiteCommand cmd = cx.CreateCommand()) {
					cmd.CommandText = "PRAGMA synchronous=OFF;";
					cmd.ExecuteNonQuery();

					cmd.CommandText = "PRAGMA journal_mode=OFF;";
					cmd.ExecuteNonQuery();

					cmd.CommandText = "PRAGMA temp_store=MEMORY;";
					cmd.ExecuteNonQuery();

					cmd.CommandText = StringUtil.With("PRAGMA page_size={};", PAGESZ);
					cmd.ExecuteNonQuery();

					cmd.CommandText = "PRAGMA auto_vacuum=NONE;";
					cmd.ExecuteNonQuery();

					cmd.CommandText = "PRAGMA locking_mode=EXCLUSIVE;";
					cmd.ExecuteNonQuery();

					// All DDL lines run in one transaction, so the tables are created together or
					// not at all.
					using (SQLiteTransaction tx = cx.BeginTransaction()) {
						String[] sql = ddl.Split('\n');
						for (Int32 i = 0; i < sql.Length; i++) {
							// do not indiscriminately drop a table (this is a damaging operation)
							if (!sql[i].ToLower().StartsWith("drop")) {
								if (verbose) {
									Console.WriteLine(sql[i]);
								}
								cmd.CommandText = sql[i];
								cmd.ExecuteNonQuery();
							}
						}
						tx.Commit();
					}
				}
			}
		}
		
		private static void ValidateDb(String connectionString)
		{
			try {
				using (SQLiteConnection cx = new SQLiteConnection(connectionString))
				{
					cx.Open();
					System.Data.DataTable schema = cx.GetSchema("Tables");
					Boolean gotHandles = false;
					Boolean gotBlocks = false;
					foreach (System.Data.DataRow row in schema.Rows) {
						// Column 2 of the "Tables" schema holds the table name. Both tables must
						// be present, compared without regard to case.
						if (row[2].ToString().ToUpper() == "HANDLES") {
							gotHandles = true;
						} else if (row[2].ToString().ToUpper() == "BLOCKS") {
							gotBlocks = true;
						}
					}
					if (!gotHandles || !gotBlocks) {
						throw new StorageException("Invalid SQLiteResourceManager database.");
					}
				}
			} catch (Exception e) {
				// Every failure here, including the one thrown just above, is wrapped in a second
				// StorageException.
				throw new StorageException("Cannot connect to a valid SQLiteResourceManager database.", e);
			}
		}
		
		#endregion
		
		#region DumpStatus
		
		public String GetStatus()
		{
			// Reading Transaction.Current can throw when the transaction is in an unusable state.
			// The status then shows no transaction.
			System.Transactions.Transaction tx = null;
			try {
				tx = System.Transactions.Transaction.Current;
			} catch {}
			return String.Format(
				"[{0}] [{1}]",
				tx == null ? "" : 
				PrettyPrinter.FormatTx(tx),
				txcx == null ? "" : "TXCX " + txcx.State);
		}
		
		#endregion

		#region Event Signaling Functions
		
		protected virtual void OnWritingBlock(BlockEventArgs e)
		{
			// The delegate is copied before the null check, so a handler removed on another thread
			// cannot cause a null call.
			EventHandler<BlockEventArgs> ev = this.WritingBlock;
			if (ev == null) return;
			ev(this, e);
		}

		protected virtual void OnWroteBlock(BlockEventArgs e)
		{
			EventHandler<BlockEventArgs> ev = this.WroteBlock;
			if (ev == null) return;
			ev(this, e);
		}

		protected virtual void OnDeletingResource(ResourceEventArgs e)
		{
			EventHandler<ResourceEventArgs> ev = this.DeletingResource;
			if (ev == null) return;
			ev(this, e);
		}

		protected virtual void OnDeletedResource(ResourceEventArgs e)
		{
			EventHandler<ResourceEventArgs> ev = this.DeletedResource;
			if (ev == null) return;
			ev(this, e);
		}

		#endregion Event Signaling Functions

		#region Block Mapping Functions

		private Dictionary<Guid, Dictionary<Int32, Int32>> blockMaps = new Dictionary<Guid, Dictionary<Int32, Int32>>();

		/// <summary>
		/// Read sets this to false while a loader fills a block. The loader's own calls back into
		/// this manager then use the physical block number as given, with no second trip through
		/// the map.
		/// </summary>
		protected Boolean blockMapOn = true;

		/// <summary>
		/// Maps a desired block index to a new index value.
		/// </summary>
		/// <param name="id">The ID of the resource.</param>
		/// <param name="block">The resource index.</param>
		/// <param name="mappedBlock">The mapped index of the block.</param>
		/// <returns>A boolean value.</returns>
		protected Boolean mapBlock(Guid id, Int32 block, Int32 mappedBlock)
		{
			Dictionary<Int32, Int32> map = null;
			if (!blockMaps.TryGetValue(id, out map)) {
				map = new Dictionary<Int32, Int32>();
				blockMaps[id] = map;
			}
			map[block] = mappedBlock;
			return true;
		}
		
		/// <summary>
		/// Gets the mapped index. Block mapping allows you to access a block index by
		/// something other than the provided index.
		/// </summary>
		/// <param name="id">A resource ID.</param>
		/// <param name="block">The logical block index.</param>
		/// <param name="mappedBlock">The new index.</param>
		/// <returns>A boolean indicating whether mapping succeeded.</returns>
		protected Boolean getMappedBlock(Guid id, Int32 block, out Int32 mappedBlock)
		{
			mappedBlock = block;
			if (!blockMapOn) {
				return true;
			}

			Dictionary<Int32, Int32> map = null;
			if (!blockMaps.TryGetValue(id, out map)) {
				mappedBlock = block;
				
			} else if (!map.TryGetValue(block, out mappedBlock)) {
				mappedBlock = block;
				
			} else if (mappedBlock == Int32.MinValue) {
				/* the block has been removed from the virtual map, but could logically
				 * come into being if writes are made to that block, so return false */
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the physical block number for a logical block that has no mapping yet. Remapped
		/// data is stored below zero, one slot under the lowest stored block, so it never collides
		/// with the non-negative logical slots. If the lowest stored block is 0 or more, or there
		/// are no rows (block stays Int32.MaxValue), the result is -1. With stored blocks -1, -3
		/// and 2 the lowest is -3, so the result is -4.
		/// </summary>
		protected Int32 getAvailableKey(Guid id)
		{
			if (!Contains(id)) {
				throw new ArgumentException("Unknown ID.");
			}
			
			String sql = String.Format("SELECT block FROM blocks WHERE id='{0}'", id);
			
			try {
				Int32 block = Int32.MaxValue;
				using (ConnectionHandle cxh = new ConnectionHandle(this))
				using (SQLiteCommand cmd = new SQLiteCommand(sql, cxh.Cx))
				using (SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult)) {
					while (reader.Read()) {
						Int32 key = (Int32)(Int64)reader["block"];
						if (key < block) {
							block = key;
						}
					}
				}
				// A non-negative minimum means no negative slot has been used yet, so -1 is the
				// first one.
				if (block >= 0) {
					return -1;
				} else {
					return block - 1;
				}
			} catch (FileNotFoundException e) {
				throw new StorageException("Missing database file.", e);
			} catch (SQLiteException e) {
				throw new StorageException("Database error.", e);
			}
		}
		
		#endregion
		
	}
	
}
