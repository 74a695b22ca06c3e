using System;


namespace DravoNia.Imaging
{
	/// <summary>
	/// Class to pair a mask with a particular object.  Assigned denotes the time
	/// when the mask was assigned to the object.  Best masks are those that were
	/// most recently assigned.  Fields must be constructed either from both 
	/// parameters, or just a mask with a valid index.
	/// </summary>
	public class MaskAssignment
	{
		/// <summary>
		/// Specifies the mask assigned to the object.
		/// </summary>
		public Image Mask;
		/// <summary>
		/// Specifies the index within the set of masks.  This is needed because
		/// Field objects hold Mask objects and are the actual container, and it
		/// is best to have a direct reference for quick access.
		/// </summary>
		public int Index;

		/// <summary>
		/// Whether or not the assignment or this mask is empty.
		/// </summary>
		public bool IsEmpty
		{
			// Only the mask reference decides emptiness; Index and Assigned are not consulted.
			get { return Mask == null; }
		}
		/// <summary>
		/// Returns an empty assignment.
		/// </summary>
		public static MaskAssignment Empty
		{
			// A new instance is built on every access, so callers may change the result freely and
			// no shared object is mutated.
			get { return new MaskAssignment(null, -1,
				DateTime.MinValue); }
		}
		/// <summary>
		/// Contains the last assignment time.
		/// </summary>
		public DateTime Assigned;

		/// <summary>
		/// Constructs a valid mask assignment.  The index must be specified
		/// when using this constructor.  The time of the assignment is set to
		/// DateTime.Now.
		/// </summary>
		public MaskAssignment(Field fov, int mask)
			: this(fov.Masks[mask] as Image, mask) { }

		/// <summary>
		/// Constructs a valid mask assignment.  An exception is thrown if the
		/// mask is not contained in the masks of its Field.  The time of the
		/// assignment is set to be DateTime.Now.
		/// </summary>
		public MaskAssignment(Image mask)
			: this(mask, mask.Field.Masks.IndexOf(mask)) { }

		/// <summary>
		/// Creates a valid mask assignment.  The time is set to the current
		/// time.
		/// </summary>
		internal MaskAssignment(Image mask, int index)
		{
			if (mask == null)
				throw new ArgumentNullException();
			// Only -1 is rejected, which is the value IndexOf returns when the mask is absent from
			// its Field; other out-of-range values pass.
			if (index == -1)
				throw new ArgumentException("Invalid mask index.");
			Mask = mask;
			Index = index;
			Assigned = DateTime.Now;
		}

		/// <summary>
		/// No validation here: this path is how Empty is built with a null mask and index -1, and
		/// how a stored time is kept.
		/// </summary>
		internal MaskAssignment(Image mask, int index, DateTime assigned)
		{
			Mask = mask;
			Index = index;
			Assigned = assigned;
		}

		internal MaskAssignment() { }
	}
}
