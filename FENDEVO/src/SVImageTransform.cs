using System.ComponentModel;

namespace FENDEVO
{
	/// <summary>
	/// The SVImageTransform class performs arbitrary transformations on
	/// images. The transformations can be as simple as scaling, rotating,
	/// or translating the image, or as complex as mapping any arbitrary
	/// quadrilateral onto any other arbitrary quadrilateral. Both the
	/// source and destination quadrilaterals are defined using the
	/// SVQuad class. The transformation may also be performed using
	/// bilinear interpolation to smooth the edges of the image so that
	/// they are not jagged.
	/// </summary>
	public class SVImageTransform
	{
		protected SVQuad src;
		protected SVQuad dest;
		/// <summary>
		/// Interpolation order: 0 for nearest neighbour up to 3 for third order. The value is not
		/// range-checked.
		/// </summary>
		protected int interp;

		[Category("Components")]
		public SVQuad Src
		{
			get
			{
				return src;
			}
			set
			{
				src = value;
			}
		}

		[Category("Components")]
		public SVQuad Dest
		{
			get
			{
				return dest;
			}
			set
			{
				dest = value;
			}
		}

		[Category("Components")]
		public int Interpolation
		{
			get
			{
				return interp;
			}
			set
			{
				interp = value;
			}
		}

		/// <summary>
		/// This constructor takes as arguments the original and destination
		/// quadrilateral geometries and the type of interpolation to employ
		/// in the image transform.
		/// </summary> 
		/// <param name="src">An SVQuad object reference that identifies the source image region to be transformed.</param>
		/// <param name="dest">An SVQuad object reference that identifies the destination image region into which the source region will be transformed.</param>
		/// <param name="interp">An integer specifying the interpolation scheme to employ. Values of 0, 1, 2, and 3, correspond to nearest neighbor, linear interpolation, second order interpolation, and third order interpolation, respectively. Generally, the higher the interpolation order, the smoother the transform, but the more computation required.</param> 
		public SVImageTransform(SVQuad src, SVQuad dest, int interp)
		{
			// The quads are stored by reference, so later changes to the caller's quads alter this
			// transform. Pass a copy made with the SVQuad copy constructor to avoid that.
			this.src = src;
			this.dest = dest;
			this.interp = interp;
		}

		/// <summary>Create a new SVImageTransform object (uses second order interpolation).</summary> 
		public SVImageTransform(SVQuad src, SVQuad dest)
		{
			this.src = src;
			this.dest = dest;
			this.interp = 2;
		}

		/// <summary>Create a new SVImageTransform object (uses second order interpolation).</summary> 
		public SVImageTransform()
		{
			this.src = new SVQuad();
			this.dest = new SVQuad();
			this.interp = 2;
		}

		/// <summary>
		/// Reverses the source and destination quadrilaterals.
		/// </summary>
		public void Reverse()
		{
			// Only the references are swapped; the quads themselves are not copied.
			SVQuad tmpQuad = src;
			src = dest;
			dest = tmpQuad;
		}
	}
}
