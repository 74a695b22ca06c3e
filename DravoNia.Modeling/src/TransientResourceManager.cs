using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Transactions;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
	/// <summary>
	/// Keeps every resource as an in-memory dictionary of block number to value, with an optional
	/// per-resource block map between the block a caller asks for and the key actually stored.
	/// </summary>
	public class TransientResourceManager: MTDisposableBase, IResourceManager
	{
		static LogMessenger Msg = new LogMessenger("TransientResourceManager", Level.Info);
		
		// Nested resource storage class extends Dictionary<int,object> by remembering initial capacity.
		protected class ResourceDict: Dictionary<int,object>
		{
			protected int initialCapacity;
			
			/// <summary>
			/// Reports the larger of the requested capacity and the number of stored blocks, so a
			/// handle rebuilt by GetHandle keeps the block count it was created with even while few
			/// blocks are filled.
			/// </summary>
			public int Capacity { get { return Math.Max(initialCapacity, Count); } }
			
			public ResourceDict( ) { }
			public ResourceDict(int initialCapacity): base(initialCapacity) { this.initialCapacity = initialCapacity;	}
		}

		private Dictionary<Guid,ResourceDict> store = new Dictionary<Guid,ResourceDict>();
		private Dictionary<Guid,ResourceLoader> loaders = new Dictionary<Guid,ResourceLoader>();

		private Dictionary<Guid,Dictionary<int,int>> blockMaps = new Dictionary<Guid,Dictionary<int,int>>();
		/// <summary>
		/// Turned off only while a loader runs inside Read, so calls the loader makes back into
		/// this manager address physical blocks without being remapped a second time.
		/// </summary>
		bool blockMapOn = true;
		bool protectedMode = true;

		public event EventHandler<BlockEventArgs> WritingBlock;
		public event EventHandler<BlockEventArgs> WroteBlock;
		public event EventHandler<ResourceEventArgs> DeletingResource;
		public event EventHandler<ResourceEventArgs> DeletedResource;


		// ---------------------------------------------------------------------------
		// IResourceManager implementation --------------------------------------------
		// ---------------------------------------------------------------------------

		public string PrintTraces( ) { return ""; }

		public bool IsReady { get { return true; } }

		public bool Protected { get { return protectedMode; } set { protectedMode = value; } }

		public long CacheSize { get { return 0; } set { } }


		protected override void  Cleanup()
		{
			if ( store != null ) { store.Clear(); }
			if ( loaders != null )
			{
				// Unhooks the handler before disposing, so HandleLoaderDisposed does not remove
				// entries from the dictionary while this loop is enumerating it.
				foreach ( var loader in loaders.Values ) { loader.Disposed -= HandleLoaderDisposed; loader.Dispose(); }
				loaders.Clear();
			}
		}



		// Returns true if resource data is currently loaded in memory or can be loaded by the resource's loader.
		// Notes: 1) If a mapping for the queried block is found, returns whether the mapped block is
		//           available;
		//        2) If a mapping exists but the mapped block is marked as missing (Integer.MinValue),
		//           will return false;
		//        3) Otherwise, returns whether the queried block is available.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Contains(Guid id, int block)
		{
			if ( block < 0 )
			{
				throw new ArgumentOutOfRangeException("block", block, "A resource block offset cannot be negative.");
			}

			int b;
			if ( !getMappedBlock(id, block, out b) ) { return false; }
			block = b;

			ResourceLoader loader;
			// A block that the loader can still supply counts as present even though it is not in
			// memory yet.
			if ( loaders.TryGetValue(id, out loader) && loader.IsLoadable(block) ) { return true; }

			ResourceDict ht;
			return store.TryGetValue(id, out ht) && ht.ContainsKey(block);
		}


		public Resource CreateHandle( ) { return CreateHandle(1); }

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Resource CreateHandle(int blockCount)
		{
			var res = new Resource(this, Guid.NewGuid(), blockCount);
			store[res.ID] = new ResourceDict(blockCount);
			return res;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public Resource GetHandle(Guid id)
		{
			ResourceDict ht;
			if ( !store.TryGetValue(id, out ht) ) { return null; }
			return new Resource(this, id, ht.Capacity);
		}


		// loaders:

		public ResourceLoader GetLoader(Guid id)
		{
			ResourceLoader loader;
			loaders.TryGetValue(id, out loader);
			return loader;
		}

		public void SetLoader(ResourceLoader loader)
		{
			if (loader == null) { throw new ArgumentNullException("loader"); }
			Resource res = loader.Resource;
			if ( res == null ) { throw new StorageException("The loader has no associated resource."); }
			Guid id = res.ID;
			if ( res.Base != this || !store.ContainsKey(id) )
			{
				throw new StorageException("The loader's associated resource is not currently owned by the this manager.");
			}

			// Removing the handler before adding it keeps a loader that is set twice from getting
			// two subscriptions.
			loader.Disposed -= HandleLoaderDisposed;
			loader.Disposed += HandleLoaderDisposed;

			ResourceLoader previous;
			if ( loaders.TryGetValue(id, out previous) && previous != loader ) { previous.Disposed -= HandleLoaderDisposed; }
			loaders[id] = loader;
		}

		void HandleLoaderDisposed(object sender, EventArgs e)
		{
			ResourceLoader loader = sender as ResourceLoader;
			if (loader == null) { return; }
			if (loader.Resource == null) { return; }
			// Removes the entry by resource ID, not by instance, so this is only correct while the
			// disposed loader is still the one registered for that ID.
			loaders.Remove(loader.Resource.ID);
			loader.Disposed -= HandleLoaderDisposed;
		}

		/// <remarks>
		/// Removes the resource(s) logically residing in the specified file(s) if they are in memory.
		/// If a resource is in the process of being written to or read from the file, removal is
		/// delayed until after the operation completes. The original files are never deleted.
		/// </remarks>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Release(params string[] descriptors)
		{
			bool released = false;
			if ( ArrayUtil.IsNullOrEmpty(descriptors) ) { return false; }
			// Iterates over a copy because disposing a loader raises Disposed, and the handler
			// removes it from the loaders dictionary.
			foreach ( var loader in new List<ResourceLoader>(loaders.Values) )
			{
				string[] cxns = loader.Connections;
				if ( Array.Exists(cxns, cxn => Array.IndexOf(descriptors, cxn) != -1) )
				{
					if ( loader.ReadOnly ) { throw new DravoNiaException("The file is currently in use.", true); }
					// Pulls every block that has not been loaded into memory before the loader is
					// disposed, so the data outlives the connection.
					loader.LoadRemaining();
					loader.Dispose();
					released = true;
				}
			}
			return released;
		}

		// Garbage cleanup: releases all resources with 'released' status
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Clear()
		{
			store.Clear();
		}

		// Delete *ALL* blocks of specified resource. Always assumed released.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Delete(Guid id)
		{
			var edargs = new ResourceEventArgs(id);
			OnDeletingResource(edargs);
			store.Remove(id);
			OnDeletedResource(edargs);
		}

		public void Delete(Resource handle) { Delete(handle.ID); }

		/// <remarks>
		/// Deletes the specified resource block, without releasing any Resource objects. If the
		/// requested resource is currently being written to or read from disk, deletion will be
		/// delayed until after the operation completes. Mapping entry is NOT removed -- in order to
		/// completely remove this resource block, you must call Map(id, [block, int.MinValue]).
		/// </remarks>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Delete(Guid id, int block)
		{
			ResourceDict ht;
			if ( !store.TryGetValue(id, out ht) ) { return; }
			int mappedBlock;
			if ( !getMappedBlock(id, block, out mappedBlock) ) { return; }
			// Removes only the stored value; the map entry stays, so a later Write to the same
			// block lands on the same stored key.
			ht.Remove(mappedBlock);
		}


		// Thread-safe: protects against boxing/unboxing of value types (getMappedBlock need not be protected).
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object Read(Guid id, int block)
		{
			if ( block < 0 )
			{
				throw new ArgumentOutOfRangeException("block", block, "A resource block offset cannot be negative.");
			}

			ResourceDict ht;
			if ( !store.TryGetValue(id, out ht) ) { return null; }
			int b;
			if ( !getMappedBlock(id, block, out b) ) { return null; }
			block = b;

			object data;
			if ( !ht.TryGetValue(block, out data) )
			{
				ResourceLoader loader;
				// A block that the loader reports as loaded but that is missing from the store was
				// deleted afterwards, so it is not reloaded and null is returned.
				if ( loaders.TryGetValue(id, out loader) && !loader.IsLoaded(block) )
				{
					try
					{
						blockMapOn = false;
						data = loader.Load(block);
					}
					finally { blockMapOn = true; }
				}
			}
			else if ( protectedMode && data is ICloneable )
			{
				// If Clone throws, the shared original is returned instead.
				try { data = ((ICloneable)data).Clone(); } catch { }
			}
			return data;
		}


		// Thread-safe: protects against boxing/unboxing of value types.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public object[] Read(Guid id, int startBlock, int count)
		{
			if ( startBlock < 0 ) { throw new ArgumentOutOfRangeException("start", startBlock, "A resource block offset cannot be negative."); }

			ResourceDict ht;
			if ( !store.TryGetValue(id, out ht) ) { return null; }
			// A negative count makes this array constructor throw; a block that is unmapped or
			// missing leaves null in its slot.
			var res = new object[count];
			for ( int i = 0; i < count; i++ )
			{
				int mappedBlock;
				if ( !getMappedBlock(id, startBlock + i, out mappedBlock) ) { res[i] = null; continue; }

				object data;
				if ( !ht.TryGetValue(mappedBlock, out data) )
				{
					ResourceLoader loader;
					if ( loaders.TryGetValue(id, out loader) && !loader.IsLoaded(mappedBlock) )
					{
						try
						{
							blockMapOn = false;
							data = loader.Load(mappedBlock);
						}
						finally { blockMapOn = true; }
					}
				}
				else if ( protectedMode && data is ICloneable )
				{
					try { data = ((ICloneable)data).Clone(); } catch { }
				}
				res[i] = data;
			}
			return res;
		}


		// Thread-safe
		public object[] Read(Guid[] ids, int block)
		{
			var res = new object[ids.Length];
			for ( int i = 0; i < ids.Length; i++ ) { res[i] = Read(ids[i], block); }
			return res;
		}


		// Eliminates unnecessary boxing/unboxing of value types
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Write(Guid id, int block, object data)
		{
			if ( block < 0 )
			{
				throw new ArgumentOutOfRangeException("block", block, "A resource block offset cannot be negative.");
			}

			// A null value is ignored, so Write cannot be used to clear a block; use Delete(id,
			// block).
			if ( data == null ) { return; }

			ResourceDict buffer;
			if ( !store.TryGetValue(id, out buffer) ) { throw new ArgumentException("Unknown uid " + id); }
			var ht = buffer;

			if ( protectedMode && data is ICloneable )
			{
				try { data = ((ICloneable)data).Clone(); } catch { }
			}

			int mappedBlock;
			// A block explicitly unmapped with int.MinValue gets a fresh negative key so it cannot
			// collide with any block stored under its own number. For example, with stored keys
			// {0, 3, -1} the new key is -2.
			if ( !getMappedBlock(id, block, out mappedBlock) )
			{
				mappedBlock = getAvailableKey(ht);
				mapBlock(id, block, mappedBlock);
			}
			block = mappedBlock;

			var edargs = new BlockEventArgs(id, block);
			// Events fire only for non-negative keys, which means writes redirected to a fresh
			// negative key raise no events.
			if ( block >= 0 ) { OnWritingBlock(edargs); }

			ht[mappedBlock] = data;

			if ( block >= 0 ) { OnWroteBlock(edargs); }
		}


		/// <summary>
		/// Eliminates unnecessary boxing/unboxing of value types.
		/// </summary>
		/// <param name="id">The resource identifier.</param>
		/// <param name="start">Starting block offset.</param>
		/// <param name="count">Maximum number of elements to store.</param>
		/// <param name="data">The sequence of data to store.</param>
		/// <returns>One less than the number of elements taken from the sequence.</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int Write(Guid id, int start, int count, System.Collections.IEnumerable data)
		{
			if ( start < 0 )
			{
				throw new ArgumentOutOfRangeException("start", start, "A resource block offset cannot be negative."); }
			// A negative count means there is no limit: write until the sequence ends.
			if ( count < 0 ) { count = int.MaxValue; }
			if ( data == null ) { throw new ArgumentNullException("data"); }

			ResourceDict buffer;
			if ( !store.TryGetValue(id, out buffer) ) { throw new ArgumentException("Unknown uid " + id); }

			var ht = buffer;
			var edargs = new BlockEventArgs(id, -1);
			object item;
			int written = 0;
			var e = data.GetEnumerator();
			while ( written < count && e.MoveNext() )
			{
				// Incremented before the null check, so a null item still uses up its block number
				// and count, leaving that block unchanged.
				++written;
				if ( (item = e.Current) == null ) { continue; }

				if ( protectedMode && item is ICloneable )
				{
					try { item = ((ICloneable)item).Clone(); } catch { }
				}

				// For example, with start = 10, the third item goes to block 12.
				int block = start + written - 1;
				int mappedBlock;
				if ( !getMappedBlock(id, block, out mappedBlock) )
				{
					mappedBlock = getAvailableKey(ht);
					mapBlock(id, block, mappedBlock);
				}

				edargs.Offset = block;
				if ( block >= 0 ) { OnWritingBlock(edargs); }

				ht[mappedBlock] = item;

				if ( block >= 0 ) { OnWroteBlock(edargs); }
			}
			// For example, taking 5 items returns 4, and an empty sequence returns -1.
			return written - 1;
		}


		/// <summary>
		/// Writes an equal block of data across multiple resources.
		/// </summary>
		/// <param name="ids">The array of handle ID's to write to.</param>
		/// <param name="block">The resource block index to write.</param>
		/// <param name="data">The list of data to write to the resources.</param>
		public void Write(Guid[] ids, int block, System.Collections.IList data)
		{
			if ( ids == null ) { throw new ArgumentNullException("ids"); }
			if ( data == null ) { throw new ArgumentNullException("data"); }
				// Length mismatch will throw the correct exception later when accessing data[i].

			for ( int i = 0; i < ids.Length; i++ ) { Write(ids[i], block, data[i]); }
		}

		// not sure if this is necessary for transient storage, but not too difficult:
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Shift(Guid id, int start, int end, int delta)
		{
			if ( start == end || delta == 0 ) { return; }
			if ( start < 0 || end < 0 || delta < 0 ) { throw new ArgumentException(); }

			// Runs from the top block down so that, when delta is smaller than the range, a
			// destination is moved before it is overwritten. For example, shifting blocks 0..2 by
			// 1 handles 2→3, then 1→2, then 0→1.
			for ( int addr = end - 1; addr >= start; addr-- )
			{
				int mappedBlock;
				getMappedBlock(id, addr, out mappedBlock);
				mapBlock(id, addr + delta, mappedBlock);
				// The source address is marked as missing, so reading it afterwards returns null
				// until it is written again.
				mapBlock(id, addr, int.MinValue);
			}
		}


		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Map(Guid id, int[] map)
		{
			if ( map == null ) { return; }

			for ( int i = 0; i < map.Length; i++ )
			{
				int mappedBlock;
				// Resolves each entry through the current map before any change, so the new map is
				// made relative to the existing layout; the caller's array is changed in place.
				if ( getMappedBlock(id, map[i], out mappedBlock) ) { map[i] = mappedBlock; }
			}

			for ( int i = 0; i < map.Length; i++ )
			{
				// Identity entries clear any existing map entry for that index.
				if ( map[i] != i ) { mapBlock(id, i, map[i]); }
				else { Dictionary<int,int> blockMap; if ( blockMaps.TryGetValue(id, out blockMap) ) { blockMap.Remove(i); } }
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public long GetCurrentStoredSize(Guid id)
		{
			ResourceDict buffer;
			if ( !store.TryGetValue(id, out buffer) ) { return 0; }
			var buf = (Dictionary<int,object>) buffer;
			long total = 0;
			foreach ( object o in buf.Values )
			{
				byte[] arr = o as byte[];
				// Counts only byte arrays; any other value adds nothing to the size.
				if ( arr != null ) { total += arr.Length; }
			}
			return total;
		}


		public void Defrag() { return; }


		public System.Collections.Generic.IDictionary<string, string> DumpConfig()
		{
			var dict = new Dictionary<string, string>();
			dict["Protected"] = Protected.ToString();
			return dict;
		}

		public System.Collections.Generic.IEnumerable<Tuple<string, int, int, long>> DumpInfo()
		{
			foreach ( var kvp in store )
			{
				long total = 0;
				foreach ( object o in kvp.Value.Values )
				{
					byte[] arr = o as byte[];
					if ( arr != null ) { total += arr.Length; }
				}

				yield return new Tuple<string, int, int, long>(kvp.Key.ToString(), kvp.Value.Capacity, kvp.Value.Count, total);
			}
		}


		#region Events

		protected virtual void OnWritingBlock(BlockEventArgs e) { var handler = WritingBlock; if ( handler != null ) { handler(this, e); } }
		protected virtual void OnWroteBlock(BlockEventArgs e) { var handler = WroteBlock; if ( handler != null ) { handler(this, e); } }
		protected virtual void OnDeletingResource(ResourceEventArgs e) { var handler = DeletingResource; if ( handler != null ) { handler(this, e); } }
		protected virtual void OnDeletedResource(ResourceEventArgs e) { var handler = DeletedResource; if ( handler != null ) { handler(this, e); } }

		#endregion


		#region Internal logic / addressing methods

		// block maps:


		protected bool mapBlock(Guid id, int block, int mappedBlock)
		{
			Dictionary<int,int> blockMap = null;
			if ( !blockMaps.TryGetValue(id, out blockMap) )
			{
				blockMap = new Dictionary<int,int>();
				blockMaps[id] = blockMap;
			}
			blockMap[block] = mappedBlock;
			return true;
		}

		// returns false if block is explicitly unmapped -- otherwise true.
		protected bool getMappedBlock(Guid id, int block, out int mappedBlock)
		{
			mappedBlock = block;

			// While mapping is off, every block maps to itself and is never treated as unmapped.
			if ( !blockMapOn ) {  return true; }

			Dictionary<int,int> blockMap = null;
			// A block with no map entry maps to itself.
			if ( !blockMaps.TryGetValue(id, out blockMap) ) { mappedBlock = block; }
			else if ( !blockMap.TryGetValue(block, out mappedBlock) ) { mappedBlock = block; }
			else if ( mappedBlock == int.MinValue ) { return false; }
			return true;
		}

		// gets an available block for insertion: shouldn't be needed for Transient
		protected int getAvailableKey(ResourceDict blocks)
		{
			int minkey = int.MaxValue;
			foreach ( int key in blocks.Keys ) { if ( key < minkey ) { minkey = key; } }
			// Remapped keys grow downward from -1 so they stay separate from the non-negative
			// block numbers callers use. This assumes keys at or below int.MinValue + 1 never
			// appear.
			if ( minkey < 0 ) { return minkey - 1; }
			return -1;
		}

		#endregion
	}
}
