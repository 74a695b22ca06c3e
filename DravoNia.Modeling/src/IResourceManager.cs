/*
 * Defines a resource store in which data is addressed by a resource Guid and an integer block
 * index, read and written singly or in runs, then deleted, shifted, remapped or compacted, with
 * events raised around block writes and resource deletions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DravoNia.Utility;

namespace DravoNia.Modeling
{
    #region Event Types

    /// <summary>
    /// Values are powers of two, so statuses combine; for example LoadedSome | Invalid gives 10.
    /// </summary>
    [Flags]
    public enum ResourceLoaderStatus
    {
        None = 0,
        LoadedNone = 1,
        LoadedSome = 2,
        LoadedAll = 4,
        Invalid = 8,
    }

    #endregion

    public interface IResourceManager : IDisposable
    {
        #region Properties

        event EventHandler<BlockEventArgs> WritingBlock;
        event EventHandler<BlockEventArgs> WroteBlock;
        event EventHandler<ResourceEventArgs> DeletingResource;
        event EventHandler<ResourceEventArgs> DeletedResource;

        bool IsReady { get; }
        bool Protected { get; set; }
        long CacheSize { get; set; }

        #endregion

        #region Methods

        bool Contains(Guid id, int block);
        Resource CreateHandle();
        Resource CreateHandle(int blockCount);
        Resource GetHandle(Guid id);
        ResourceLoader GetLoader(Guid id);
        void SetLoader(ResourceLoader loader);
        /// <summary>
        /// Takes any number of descriptor strings, including none.
        /// </summary>
        bool Release(params string[] descriptors);
        void Clear();
        void Delete(Guid id);
        void Delete(Resource handle);
        void Delete(Guid id, int block);
        object Read(Guid id, int block);
        /// <summary>
        /// Reads count consecutive blocks of one resource from start; the next overload reads the
        /// same block across several resources.
        /// </summary>
        object[] Read(Guid id, int start, int count);
        object[] Read(Guid[] id, int block);
        void Write(Guid id, int offset, object data);
        int Write(Guid id, int start, int count, IEnumerable data);
        void Write(Guid[] id, int offset, IList data);
        void Shift(Guid id, int start, int end, int delta);
        void Map(Guid id, int[] map);
        long GetCurrentStoredSize(Guid id);
        void Defrag();

        /// <summary>
        /// Returns the configuration as name/value string pairs.
        /// </summary>
        IDictionary<string, string> DumpConfig();

        /// <summary>
        /// Dumps metadata for internal clean up.
        /// </summary>
        /// <returns>A list of tuples (id, block, size, last access)</returns>
        IEnumerable<Tuple<string, int, int, Int64>> DumpInfo();

        #endregion
    }
}
