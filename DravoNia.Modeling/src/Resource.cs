using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace DravoNia.Modeling {
  /// <summary>
  /// A handle to a persisted binary resource. To read/write data, call the
  /// resource manager associated with the handle (it corresponds to he Base
  /// property.) The resource handle is serializable, and could therefore
  /// be used via remoting. The handle can be cloned for parallel access.
  /// </summary>
  [Serializable]
  public class Resource {
    /// <summary>
    /// An invalid resource handle with one block.
    /// </summary>
    public static readonly Resource Empty = new Resource();

    /// <summary>
    /// The IResourceManager that this handle refers to.
    /// </summary>
    /// <remarks>
    /// Set to null if the Delete method is called to clean up a neglected
    /// resource.
    /// </remarks>
    [NonSerialized]
    protected IResourceManager manager;

    /// <summary>
    /// The GUID.
    /// </summary>
    /// <remarks>
    /// Set to Empty if the Delete method is called to clean up a neglected
    /// resource.
    /// </remarks>
    public Guid ID = Guid.Empty;

    /// <summary>
    /// The number of blocks; the upper bound (exclusive) of valid block
    /// indices.
    /// </summary>
    public int BlockCount;

    /// <summary>
    /// File System Ticks format
    /// </summary>
    protected long modified;

    /// <summary>
    /// Gets the IResourceManager for this resource.
    /// </summary>
    public IResourceManager Base {
      [DebuggerStepThrough]
      get {
        return manager;
      }
    }

    /// <summary>
    /// Is this a valid resource?
    /// </summary>
    public bool IsValid {
      get {
        return manager != null;
      }
    }

    /// <summary>
    /// Gets the file system ticks for the last modification from this resource. Read-Write.
    /// </summary>
    public virtual long Modified {
      get {
        return modified;
      }
      set {
        modified = value;
      }
    }

    /// <summary>
    /// Initializes a new invalid resource handle.
    /// </summary>
    public Resource(){}

    /// <summary>
    /// Initializes a new resource handle.
    /// </summary>
    public Resource(IResourceManager manager, Guid id, int blockCount) {
      this.manager = manager;
      this.ID = id;
      this.BlockCount = blockCount;
      // Stamped through the virtual property, so a derived override of Modified already runs
      // during construction, before the derived constructor body.
      this.Modified = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Gets the current storage size for all blocks in the resource.
    /// </summary>
    public virtual long GetCurrentStoredSize() {
      // Validity rests only on a non-null manager; a handle with an empty ID but a manager still
      // passes this check.
      if (!IsValid)
        throw new InvalidOperationException("Resource handle is not initialized.");

      return manager.GetCurrentStoredSize(this.ID);
    }

    /// <summary>
    /// Gets a resource loader.
    /// </summary>
    public ResourceLoader GetLoader() {
      if (!IsValid)
        throw new InvalidOperationException("Resource handle is not initialized.");

      return manager.GetLoader(this.ID);
    }

    /// <summary>
    /// Reads a persisted object block from the resource.
    /// </summary>
    public virtual object Read(int block) {
      if (!IsValid)
        throw new InvalidOperationException("Resource handle is not initialized.");

      return manager.Read(this.ID, block);
    }

    /// <summary>
    /// Writes an object block to the resource.
    /// </summary>
    public virtual void Write(int block, object data) {
      if (!IsValid)
        throw new InvalidOperationException("Resource handle is not initialized.");

      manager.Write(this.ID, block, data);
      // The stamp is taken only after the manager write returns, so a write that throws leaves
      // Modified unchanged.
      this.Modified = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Shifts a range of contiguous blocks, creating a hole that is
    /// filled with empty blocks, or removing a range of blocks.
    /// </summary>
    /// <remarks>
    /// Shifting a range by a nonzero number of blocks may invalidate
    /// other handles that also refer to the same resource, since the
    /// block count will change as a result of the shift.
    /// </remarks>
    public virtual void Shift(int start, int end, int delta) {
      if (!IsValid)
        throw new InvalidOperationException("Resource handle is not initialized.");

      // BlockCount on this handle is not updated here, so after a nonzero delta it can disagree
      // with the stored block count.
      manager.Shift(this.ID, start, end, delta);
      this.Modified = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Releases all storage and resources used by the resource. The block
    /// count only applies to the current handle.
    /// </summary>
    public virtual void Delete() {
      // Deleting an already deleted or never valid handle skips the manager call but still clears
      // ID and restamps Modified.
      if (this.manager != null) {
        this.manager.Delete(this);
        // Clearing the manager makes IsValid false, so every later Read, Write, Shift or loader
        // call on this handle throws.
        this.manager = null;
      }
      this.ID = Guid.Empty;
      this.Modified = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Determines whether the specified Object is equal to the
    /// current object.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (GetType() != obj.GetType())
        return false;

      Resource other = (Resource)obj;
      // Two handles are equal only when both the ID and the manager instance match; GetHashCode
      // uses the ID alone, which keeps equal handles hashing alike.
      return other.ID == ID && other.manager == manager;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    public override int GetHashCode() {
      return ID.GetHashCode();
    }

    /// <summary>
    /// Returns a String that represents the current Object.
    /// </summary>
    public override string ToString() {
      if (ID == Guid.Empty)
        return "Resource: Empty";
      // Singular wording is used only for exactly one block; zero blocks still reads as "0
      // blocks".
      if (BlockCount == 1)
        return "Resource: 1 block";
      return string.Format("Resource: {0} blocks", BlockCount);
    }

    /// <summary>
    /// Clones the resource handle. Data is copied to another resource and
    /// a new handle for that resource is returned.
    /// </summary>
    public Resource Clone() {
      // The copy has the same block count as this handle, and each block is read and written one
      // at a time in index order.
      Resource clone = this.Base.CreateHandle(BlockCount);
      for (int i = 0; i < BlockCount; i++)
        clone.Write(i, this.Read(i));
      return clone;
    }

    /// <summary>
    /// Each tuple holds a label, two block counts and a byte size; the first count goes first on
    /// the line only when both counts differ.
    /// </summary>
    public static string FormatRMDump(IList<Tuple<string, int, int, long>> dump){
      StringBuilder builder=new StringBuilder();
      for(int i=0; i<dump.Count; i++){
        if(i>0) builder.AppendLine();
        // Sample output:
        // 001. 102-98:      5 blocks     582,590 bytes

        if(dump[i].Item2==dump[i].Item3){
          // For example, the tuple ("102-98", 5, 5, 582590) at index 0 gives a line reading 1.,
          // the label, 5 blocks and 582,590.00 bytes, since N without a digit count uses the
          // culture's default decimals.
          builder.AppendFormat("{0,3}. {1}:     {2,3} blocks {3,11:N} bytes", i + 1, dump[i].Item1, dump[i].Item2, dump[i].Item4);
        }else{
          // When the counts differ, Item3 is printed before Item2 as "Item3/Item2 blocks", so for
          // (..., 8, 5, ...) the text is "5/  8".
          builder.AppendFormat("{0,3}. {1}: {2,3}/{3,3} blocks {4,11:N} bytes", i + 1, dump[i].Item1, dump[i].Item3, dump[i].Item2, dump[i].Item4);
        }
      }
      // Each entry after the first starts a new line, so there is one entry per line.
      return builder.ToString();
    }
  }

  /// <summary>
  /// Provides a handle to a persisted block within a shared persistent
  /// resource.
  /// </summary>
  public class Block : ICloneable {
    /// <summary>
    /// An empty block handle.
    /// </summary>
    public static readonly Block Empty = new Block(Guid.Empty, 0);

    /// <summary>
    /// The GUID.
    /// </summary>
    public Guid Handle;

    /// <summary>
    /// The zero-based offset (block number) of the block within the containing
    /// resource.
    /// </summary>
    public int Offset;

    /// <summary>
    /// Is this an empty block?
    /// </summary>
    public bool IsEmpty {
      get {
        // Only a block with an empty GUID and offset 0 counts as empty; an empty GUID with any
        // other offset does not.
        return Equals(Empty);
      }
    }

    /// <summary>
    /// Initializes a new resource block.
    /// </summary>
    public Block(Guid handle, int offset) {
      this.Handle = handle;
      this.Offset = offset;
    }

    /// <summary>
    /// Clones the block handle. The handle is copied yielding two copies.
    /// </summary>
    public Block Clone() {
      return new Block(Handle, Offset);
    }

    object ICloneable.Clone() {
      return Clone();
    }

    /// <summary>
    /// Determines whether the specified Object is equal to the
    /// current object.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (GetType() != obj.GetType())
        return false;

      Block other = (Block)obj;
      return other.Offset == Offset && other.Handle == Handle;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    public override int GetHashCode() {
      // XOR with the offset means handles in the same resource differ in hash by their block
      // number alone.
      return Handle.GetHashCode() ^ Offset;
    }
  }

  /// <summary>
  /// A lightweight handle (alias) to a resource. It permits access to a
  /// range of blocks from another resource handle.
  /// </summary>
  /// <remarks>
  /// This resource does not own the underlying storage for the resource it
  /// refers to, therefore, it cannot release their storage. The Delete
  /// method is consequently overridden, and does not release storage.
  /// The Equals and GetHashCode have mostly been duplicated, and do not use
  /// the parent's implementation.
  /// </remarks>
  public class ResourceAlias : Resource {
    private Resource target;
    /// <summary>
    /// When this is null, MapBlock returns the block number unchanged.
    /// </summary>
    private Utility.Fun<int, int> mapBlock;

    /// <summary>
    /// Gets or sets the aliased resources last modification tick.
    /// </summary>
    public override long Modified {
      get {
        // Once Delete clears the target, the alias keeps its own stamp instead of reading the
        // aliased handle.
        if (target == null) {
          return this.modified;
        }
        return target.Modified;
      }
      set {
        if (target == null)
          this.modified = value;
        else
          target.Modified = value;
      }
    }

    /// <summary>
    /// Initializes a new resource handle.
    /// </summary>
    public ResourceAlias(Resource aliased, int blockCount) : base(aliased.Base, aliased.ID, blockCount) {
      // The base constructor reads aliased.Base and aliased.ID first, so a null argument fails
      // there with a NullReferenceException before this check runs.
      if (aliased == null)
        throw new ArgumentNullException("aliased");
      target = aliased;
    }

    /// <summary>
    /// Initializes a new resource handle.
    /// </summary>
    public ResourceAlias(Resource aliased, int blockCount, Utility.Fun<int, int> blockAliasFunc) : base(aliased.Base, aliased.ID, blockCount) {
      if (aliased == null)
        throw new ArgumentNullException("aliased");
      target = aliased;
      mapBlock = blockAliasFunc;
    }

    /// <summary>
    /// Maps the specified source block number to the corresponding block number in the aliased resource.
    /// </summary>
    /// <param name="source">Block number in source resource.</param>
    /// <returns>Block number in the aliased resource.</returns>
    public int MapBlock(int source) {
      if (mapBlock != null) {
        // The function must return an index valid in the aliased resource; its result is passed on
        // without any range check.
        return mapBlock(source);
      }
      return source;
    }

    /// <summary>
    /// Reads a persisted object block from the resource.
    /// </summary>
    public override object Read(int block) {
      // translate to point to the right block
      return base.Read(MapBlock(block));
    }

    /// <summary>
    /// Writes an object block to the resource.
    /// </summary>
    public override void Write(int block, object data) {
      // translate to point to the right block
      base.Write(MapBlock(block), data);
    }

    /// <summary>
    /// Releases all storage and resources used by the resource.
    /// </summary>
    public override void Delete() {
      // Only this handle's fields are cleared and the manager's Delete is never called, so the
      // aliased storage and its target handle stay usable.
      this.manager = null;
      this.ID = Guid.Empty;
      this.target = null;
    }

    /// <summary>
    /// Determines whether the specified Object is equal to the
    /// current object.
    /// </summary>
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (GetType() != obj.GetType())
        return false;

      ResourceAlias other = (ResourceAlias)obj;
      // Delegates compare by target object and method, so two aliases built with separately
      // created but equivalent lambdas are not equal.
      return Object.Equals(other.target, target) &&
        Object.Equals(other.mapBlock, mapBlock);
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    public override int GetHashCode() {
      // XOR with int.MinValue flips the sign bit, so an alias hashes apart from its target while
      // equal aliases still hash the same.
      return target.GetHashCode() ^ int.MinValue;
    }

    /// <summary>
    /// Returns a String that represents the current Object.
    /// </summary>
    public override string ToString() {
      if (target == null)
        return "ResourceAlias: No Target";
      return "ResourceAlias: Target " + target.ToString();
    }
  }
}
