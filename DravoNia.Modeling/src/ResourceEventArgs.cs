using System;
namespace DravoNia.Modeling
{
	public class ResourceEventArgs : System.EventArgs
	{
		/// <summary>
		/// The block that encapsulates the resource and offset information.
		/// </summary>
		protected Block block;
		/// <summary>
		/// The resource referred to by this Block.
		/// </summary>
		public System.Guid Handle
		{
			get
			{
				return this.block.Handle;
			}
			set 
			{
				this.block.Handle = value;
			}
		}

		/// <summary>
		/// Constructs a new block with a specific offset value.
		/// </summary>
		/// <param name="resource">The resource to base this block on.</param>
		public ResourceEventArgs(Guid resource)
		{
			// The offset is always 0 when only a resource is given.
			block = new Block(resource, 0);
		}

		/// <summary>
		/// Constructs a new block with a specific offset value.
		/// </summary>
		/// <param name="resource">The resource to base this block on.</param>
		public ResourceEventArgs(Resource resource) : this(resource.ID)
		{
		}

		/// <summary>
		/// Constructs a empty block.
		/// </summary>
		public ResourceEventArgs()
		{
			// The default constructor leaves block as Block.Empty. The derived parameterless
			// BlockEventArgs constructor also gets this through the implicit base call.
			block = Block.Empty;
		}
	}

	public class BlockEventArgs : ResourceEventArgs
	{
		/// <summary>
		/// The block that encapsulates the resource and offset information.
		/// </summary>
		public Block Block
		{
			get { return block; }
			set { block = value; } 
		}

		/// <summary>
		/// The resource referred to by this Block.
		/// </summary>
		public System.Guid Handle
		{
			// Hides the inherited Handle with the same behaviour, reading and writing the shared
			// block field.
			get
			{
				return this.block.Handle;
			}
			set 
			{
				this.block.Handle = value;
			}
		}

		/// <summary>
		/// The offset referred to by this block.
		/// </summary>
		public int Offset
		{
			get
			{
				return this.block.Offset;
			}
			set 
			{
				this.block.Offset = value;
			}
		}

		/// <summary>
		/// Constructs a new block with a specific offset value.
		/// </summary>
		/// <param name="resource">The resource to base this block on.</param>
		/// <param name="offset">The code offset to base this block on.</param>
		public BlockEventArgs(Guid resource, Int32 offset) : this(new Block(resource, offset))
		{
		}

		/// <summary>
		/// Constructs a new block with a specific offset value.
		/// </summary>
		/// <param name="block">A block to be contained as part of the event.</param>
		public BlockEventArgs(Block block)
		{
			// Replaces the block that the base resource constructor did not set, because this
			// constructor runs after the implicit parameterless base constructor, which assigned
			// Block.Empty.
			this.block = block;
		}

		/// <summary>
		/// Constructs a empty block.
		/// </summary>
		public BlockEventArgs()
		{
		}
	}
}
