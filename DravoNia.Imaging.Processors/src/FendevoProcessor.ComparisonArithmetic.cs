/*
 * Applies per-pixel comparison and arithmetic operators to images one stored plane at a time, over
 * a chosen range of the t and z dimensions. Each operator has a public entry point that covers the
 * whole first input, with t from 0 over its Span and z from 0 over its Depth, and forwards to a
 * ranged overload. The ranged overload validates the inputs with CheckImage or CheckImages and
 * lets PrepOutput set up the output through ref. It then gets each image's starting offsets from
 * GetOffsets and reuses one SVImage scratch buffer per image. Each plane is copied into the
 * buffers, the buffers are passed to the ip method of the same name, and the output buffer is
 * written back into output at the same z and t. The operators differ only in their extra
 * arguments: a second image, an int constant, lower and upper bounds, or an ArithmeticScheme
 * passed through unchanged.
 */
using System;

using DravoNia.Modeling;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;

namespace DravoNia.Imaging.Processors
{
	public partial class FendevoProcessor : OperatorBound
	{
		/// <summary>
		/// Whole-image entry point that compares input1 with the constant c. The result goes to
		/// output, which the ranged overload hands to PrepOutput by ref, so the caller's reference
		/// can be replaced.
		/// </summary>
		[Operator("ae2256c0-43b1-11db-9213-001111211d25", Name = "Less Than Or Equals", Group = "Comparison", Ignore=false)]
		public void LessThanOrEquals(Image input1, int c, ref Image output)
		{
			// The null checks only keep this forwarding call from dereferencing a null input. A
			// null input1 reaches the ranged overload with tLen and zLen of 0, and CheckImage
			// receives it there.
			LessThanOrEquals(input1, c, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		/// <summary>
		/// Ranged form: t and z are the first indices and tLen and zLen the counts of the block to
		/// process. For example, t=1, tLen=2, z=0, zLen=3 makes the loops below visit 3 × 2 = 6
		/// planes.
		/// </summary>
		public void LessThanOrEquals(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Validation runs before anything reads input1's size or pixels.
			CheckImage(input1, t, tLen, z, zLen);
			// PrepOutput must run before output is read below. Its Width, Height and Precision
			// size the output scratch buffer, and the instance may have been swapped through ref.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			// GetOffsets turns the requested range into starting offsets for one image. Input and
			// output each get their own pair, so the same z1 and t1 can land on different stored
			// positions in each image.
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			// One scratch buffer per image is made before the loops and reused for every plane.
			// The input buffer takes input1's width, height and precision, and the output buffer
			// takes output's. The using blocks dispose both even if a step inside throws.
			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				// z is the outer loop and t the inner one, so every t plane of one z is finished
				// before the next z starts.
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						// GetPixels and SetPixels take z before t, the reverse of this method's
						// parameter order. Swapping the two arguments would address the wrong
						// plane.
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// c is passed unchanged for every plane in the range.
						ip.LessThanOrEquals(image_input1, c, image_output);
						// Whatever image_output holds after the ip call is copied into output
						// here, before the next iteration refills the shared scratch buffers.
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Two-image form of Equals. The whole-image range comes from input1 alone, and CheckImages
		/// receives both images with that same range.
		/// </summary>
		[Operator("ae4d374f-43b1-11db-b80c-001111211d25", Name = "Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Equals(Image input1, Image input2, ref Image output)
		{
			// input2 plays no part in choosing the range. Only input1's Span and Depth, or 0 when
			// input1 is null, are forwarded.
			Equals(input1, input2, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void Equals(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both inputs are checked against one t and z range before PrepOutput, which is given
			// only input1 to base output on.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			// input2 gets its own offsets from GetOffsets rather than reusing input1's, since the
			// shared loop indices are added to each image's own starting point.
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						// Both inputs are loaded for the same z1 and t1 before the ip call, so
						// each output plane pairs the planes at matching loop positions.
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						ip.Equals(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of Equals: a single image against int c, forwarded over the whole range
		/// like the other constant operators.
		/// </summary>
		[Operator("ae7817de-43b1-11db-862e-001111211d25", Name = "Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Equals(Image input1, int c, ref Image output)
		{
			Equals(input1,c, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void Equals(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			// The output is prepared from input1 in the constant forms as well, so no second image
			// affects it.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				// With zLen 2 and tLen 3 the visiting order is (z1,t1) =
				// (0,0),(0,1),(0,2),(1,0),(1,1),(1,2), each read at zOff_input1+z1 and
				// tOff_input1+t1.
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						ip.Equals(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Two-image NotEquals. Only the ip method called inside the loop differs from the
		/// two-image Equals.
		/// </summary>
		[Operator("aea2f870-43b1-11db-b525-001111211d25", Name = "Not Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void NotEquals(Image input1, Image input2, ref Image output)
		{
			// Forwards t=0 and z=0 with input1's full Span and Depth.
			NotEquals(input1, input2, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void NotEquals(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// CheckImages covers input2 as well, because input2 is dereferenced below to size its
			// buffer and read its planes.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				// The three buffers are reused across all planes, so no allocation happens inside
				// the loops.
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// The validation, offsets and plane loop are the same sequence as in the
						// two-image Equals; only this call changes.
						ip.NotEquals(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of NotEquals, comparing each plane of input1 with c.
		/// </summary>
		[Operator("aece0011-43b1-11db-9005-001111211d25", Name = "Not Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void NotEquals(Image input1, int c, ref Image output)
		{
			NotEquals(input1, c, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void NotEquals(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			// The output is prepared before offsets are taken, because GetOffsets is called on
			// output below.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// The same c is used for every z and t in the block.
						ip.NotEquals(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Two-image GreaterThan. input1 is passed first and input2 second to the ip call, and only
		/// input1 sets the range and the output.
		/// </summary>
		[Operator("aef8e0a1-43b1-11db-b107-001111211d25", Name = "Greater Than", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void GreaterThan(Image input1, Image input2, ref Image output)
		{
			GreaterThan(input1, input2, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}

		/// <summary>
		/// If tLen or zLen is 0, the loops do not run and output stays as PrepOutput left it,
		/// although the scratch buffers are still created and disposed.
		/// </summary>
		public void GreaterThan(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// Argument order here matches the parameter order: input1's buffer first,
						// then input2's, then the output buffer.
						ip.GreaterThan(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of GreaterThan; the plane of input1 is the first operand and c the second.
		/// </summary>
		[Operator("af23c12e-43b1-11db-9b09-001111211d25", Name = "Greater Than", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void GreaterThan(Image input1, int c, ref Image output)
		{
			GreaterThan(input1, c, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}

		public void GreaterThan(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			// PrepOutput is given input1 and the same range that CheckImage was given.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				// Every plane in the block is visited exactly once, z outer and t inner.
				for (int z1=0; z1<zLen; z1++)
				{
					for (int t1=0; t1<tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						ip.GreaterThan(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Two-image GreaterThanOrEquals, following the same validate, prepare, offset and loop
		/// steps as GreaterThan.
		/// </summary>
		[Operator("af4ea1c0-43b1-11db-b00e-001111211d25", Name = "Greater Than Or Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void GreaterThanOrEquals(Image input1, Image input2, ref Image output)
		{
			GreaterThanOrEquals(input1, input2, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void GreaterThanOrEquals(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Validation precedes every other step, so the Width, Height and Precision reads below
			// only happen after CheckImages returns.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// The buffers are passed in input1, input2, output order, the same as in
						// the other two-image comparisons.
						ip.GreaterThanOrEquals(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Constant form of GreaterThanOrEquals.
		/// </summary>
		[Operator("af79a961-43b1-11db-a328-001111211d25", Name = "Greater Than Or Equals", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void GreaterThanOrEquals(Image input1, int c, ref Image output)
		{
			GreaterThanOrEquals(input1, c, ref output, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}

		/// <summary>
		/// The ranged overload can be called directly to process a sub-block, for example only z=2
		/// with zLen=1 across all t.
		/// </summary>
		public void GreaterThanOrEquals(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// c is compared against each plane of input1 and the result lands in
						// image_output.
						ip.GreaterThanOrEquals(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Between takes a lower and an upper bound instead of one constant. Its Input annotations
		/// describe the output as a mask of the pixels in that range.
		/// </summary>
		[Operator("afa489f0-43b1-11db-a308-001111211d25", Name = "Between", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Between([Input(Annotation="The source image to create a mask for pixels in a given range.")] Image input1, [Input(Annotation="The lower bound of the range of pixels to include.")] int lower, [Input(Annotation="The upper bound of the range of pixels to include.")] int upper, [Input(Annotation="The ouput mask for pixels that fell in the given range.")] ref Image output)
		{
			// Both bounds are forwarded unchanged along with the whole-image range of input1.
			Between(input1, lower, upper, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}
		/// <summary>
		/// This has the same single-image flow as the constant comparisons, with two int arguments
		/// in place of c.
		/// </summary>
		public void Between(Image input1, int lower, int upper, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// lower and upper reach the ip call in that order for every plane.
						ip.Between(image_input1, lower, upper, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Two-image Minimum, listed under the Comparison group even though it writes values rather
		/// than a comparison result.
		/// </summary>
		[Operator("afcf6a80-43b1-11db-9d06-001111211d25", Name = "Minimum", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Minimum(Image input1, Image input2, ref Image output)
		{
			Minimum(input1, input2, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}
		public void Minimum(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both images must pass CheckImages for the same t and z range before output is
			// prepared from input1.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// The two input buffers and the output buffer are distinct instances, so
						// the call never gets the same buffer as both an input and the output.
						ip.Minimum(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of Minimum with c as the second operand.
		/// </summary>
		[Operator("affa4b0f-43b1-11db-a812-001111211d25", Name = "Minimum", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Minimum(Image input1, int c, ref Image output)
		{
			Minimum(input1, c, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}

		/// <summary>
		/// Same single-image plane loop as the other constant operators; only the ip method
		/// differs.
		/// </summary>
		public void Minimum(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1=0; z1<zLen; z1++)
				{
					for (int t1=0; t1<tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// The result for this plane is read from image_output on the next line and
						// stored at the output's own offsets.
						ip.Minimum(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Two-image Maximum, the counterpart of the two-image Minimum with the same flow.
		/// </summary>
		[Operator("b02552b0-43b1-11db-ab33-001111211d25", Name = "Maximum", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Maximum(Image input1, Image input2, ref Image output)
		{
			Maximum(input1, input2, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}
		/// <summary>
		/// The range is applied to input1, input2 and output alike, each through its own GetOffsets
		/// result.
		/// </summary>
		public void Maximum(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// Each output plane depends only on the two input planes at the same loop
						// position.
						ip.Maximum(image_input1, image_input2, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of Maximum.
		/// </summary>
		[Operator("b0503340-43b1-11db-b40a-001111211d25", Name = "Maximum", Group = "Comparison", Ignore=false)]
		[Help("comparisonoperations.html")]
		public void Maximum(Image input1, int c, ref Image output)
		{
			Maximum(input1, c, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}

		/// <summary>
		/// Shares the range handling of the other constant forms: zero lengths skip the loops, and
		/// the offsets come from GetOffsets.
		/// </summary>
		public void Maximum(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1=0; z1<zLen; z1++)
				{
					for (int t1=0; t1<tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						// c is reused across all planes without change.
						ip.Maximum(image_input1, c, image_output);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Arithmetic operators take an extra ArithmeticScheme, which is forwarded to the ranged
		/// overload and then to every ip call unchanged.
		/// </summary>
		[Operator("b07b13cf-43b1-11db-821d-001111211d25", Name = "Add", Group = "Arithmetic", Ignore=false)]
		[Help("arithmeticoperations.html")]
		public void Add(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
		{
			// In the ranged overload scheme comes before the range arguments, whereas the entry
			// point takes it last.
			Add(input1, input2, ref output, scheme, 0, input1==null ? 0 : input1.Span, 0, input1==null ? 0 : input1.Depth);
		}
		public void Add(Image input1, Image input2, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// Validation, output preparation and offsets follow the same order as in the two-image
			// comparisons.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// scheme is passed after the output buffer on every plane.
						ip.Add(image_input1, image_input2, image_output, scheme);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of Add. Its image parameter is named input rather than input1, and the
		/// rest of the flow matches the constant comparisons.
		/// </summary>
		[Operator("b0a5f461-43b1-11db-bf3f-001111211d25", Name = "Add", Group = "Arithmetic", Ignore=false)]
		[Help("arithmeticoperations.html")]
		public void Add(Image input, int c, ref Image output, ArithmeticScheme scheme)
		{
			// A null input gives zero lengths here, just as a null input1 does in the other entry
			// points.
			Add(input, c, ref output, scheme, 0, input==null ? 0 : input.Span, 0, input==null ? 0 : input.Depth);
		}

		public void Add(Image input, int c, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// CheckImage receives input before anything reads its size.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int tOff_input, zOff_input;
			GetOffsets(input, t, tLen, z, zLen, out tOff_input, out zOff_input);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1=0; z1<zLen; z1++)
				{
					for (int t1=0; t1<tLen; t1++)
					{
						image_input.SetData(input.GetPixels(zOff_input + z1, tOff_input + t1, true));
						// c and scheme are the same for every plane of the block.
						ip.Add(image_input, c, image_output, scheme);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Two-image Subtract keeps input1 first and input2 second through the call to ip.Subtract,
		/// and only input1 sets the range and the output.
		/// </summary>
		[Operator("b0d0fc00-43b1-11db-b803-001111211d25", Name = "Subtract", Group = "Arithmetic", Ignore=false)]
		[Help("arithmeticoperations.html")]
		public void Subtract(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
		{
			Subtract(input1, input2, ref output, scheme, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}
		public void Subtract(Image input1, Image input2, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			CheckImages(input1, input2, t, tLen, z, zLen);
			// output is prepared from input1, and its own offsets are fetched below after that
			// preparation.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int tOff_input1, zOff_input1;
			GetOffsets(input1, t, tLen, z, zLen, out tOff_input1, out zOff_input1);
			int tOff_input2, zOff_input2;
			GetOffsets(input2, t, tLen, z, zLen, out tOff_input2, out zOff_input2);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage image_input2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1 = 0; z1 < zLen; z1++)
				{
					for (int t1 = 0; t1 < tLen; t1++)
					{
						image_input1.SetData(input1.GetPixels(zOff_input1 + z1, tOff_input1 + t1, true));
						image_input2.SetData(input2.GetPixels(zOff_input2 + z1, tOff_input2 + t1, true));
						// scheme follows the output buffer, as it does in Add.
						ip.Subtract(image_input1, image_input2, image_output, scheme);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}


		/// <summary>
		/// Constant form of Subtract, with the image as the first operand and c as the second.
		/// </summary>
		[Operator("b0fbdc8f-43b1-11db-981b-001111211d25", Name = "Subtract", Group = "Arithmetic", Ignore=false)]
		[Help("arithmeticoperations.html")]
		public void Subtract(Image input, int c, ref Image output, ArithmeticScheme scheme)
		{
			Subtract(input, c, ref output, scheme, 0, input==null ? 0 : input.Span, 0, input==null ? 0 : input.Depth);
		}

		public void Subtract(Image input, int c, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// Validation comes first, so input's Width, Height and Precision are only read
			// afterwards.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int tOff_input, zOff_input;
			GetOffsets(input, t, tLen, z, zLen, out tOff_input, out zOff_input);
			int tOff_output, zOff_output;
			GetOffsets(output, t, tLen, z, zLen, out tOff_output, out zOff_output);

			using (SVImage image_input = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage image_output = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int z1=0; z1<zLen; z1++)
				{
					for (int t1=0; t1<tLen; t1++)
					{
						image_input.SetData(input.GetPixels(zOff_input + z1, tOff_input + t1, true));
						// The same c and scheme are applied to every plane of input.
						ip.Subtract(image_input, c, image_output, scheme);
						output.SetPixels(zOff_output + z1, tOff_output + t1, image_output.GetData());
					}
				}
			}
		}

		/// <summary>
		/// Entry point for two-image Multiply, forwarding over the whole range in the same way as
		/// Add and Subtract.
		/// </summary>
		[Operator("b126bd1e-43b1-11db-ac10-001111211d25", Name = "Multiply", Group = "Arithmetic", Ignore=false)]
		[Help("arithmeticoperations.html")]
		public void Multiply(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
		{
			// Passes scheme first, then t=0 with input1's Span and z=0 with its Depth, to the
			// ranged Multiply overload; a null input1 gives lengths of 0.
			Multiply(input1, input2, ref output, scheme, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
		}
	}
}
