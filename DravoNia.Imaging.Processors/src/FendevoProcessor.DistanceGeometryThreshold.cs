/*
 * Wraps native FENDEVO image routines as operators that work on multi-plane Image objects one
 * depth and span plane at a time. Most operators come as a pair: the attributed overload covers
 * every plane and delegates to a ranged overload. The ranged overload runs CheckImage, then
 * PrepOutput, then GetOffsets for each image, and loops over the planes. For each plane it copies
 * the pixels into a reusable native SVImage, calls the matching ip routine and writes the result
 * back with SetPixels. The distance transforms also widen output from 8 to 16 bits mid-loop when a
 * plane comes back with two bytes per pixel, while the two partition operators call AZOIPartition
 * directly.
 */
namespace DravoNia.Imaging.Processors
{
	using System;
	using System.Collections;

	using DravoNia.Modeling;
	using DravoNia.Modeling.Documentation;
	using DravoNia.Utility;
	
	public partial class FendevoProcessor : OperatorBound
	{
		/// <summary>
		/// Runs one partition call over the whole image instead of looping per plane. Row-wise
		/// views of seed, input and output go straight to AZOIPartition, with seed first, input
		/// second and the connectivity chosen below.
		/// </summary>
		[Operator("49D69984-00D4-4102-98FC-0876690C0AA6", Name = "Guided Partition", Group = "ZOI", Category = "PostProcessingCategory")]
		[Help("maskrefinementfunctiondefinitions.html")]
		public void GuidedPartition(Image input, Image seed, bool fourConnected, ref Image output)
		{
			// True selects 4 and false selects 8; the number is passed unchanged as the native
			// method argument.
			int method = fourConnected ? 4 : 8;
			FENDEVO.SVRowWiseImage rwInput = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0); 
			FENDEVO.SVRowWiseImage rwSeed = FENDEVOManagedInterface.GetSVRowWiseImage(seed, 0, 0); 
			// PrepOutput receives output by ref, so the image it ends up referring to is only
			// known after this call. The row-wise view of output on the next line must therefore
			// come after it, or the native call would write into the earlier image.
			FENDEVOManagedInterface.PrepOutput(input, ref output);
			FENDEVO.SVRowWiseImage rwOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0); 
			AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartition(rwSeed, rwInput, method, rwOutput);
		}

		/// <summary>
		/// Partitions the mask in three seeded passes: large, then small, then adaptive. Before
		/// each pass, regions kept by the Labeling4 size filter for sizeRange are set aside, so
		/// each pass only sees what earlier steps did not accept. The output is the union of the
		/// set-aside masks plus the whole result of the adaptive pass. Every plane is processed,
		/// and there is no t/z range overload.
		/// </summary>
		[Operator("24DEE50A-2C48-4b8b-B371-08FD3F552054", Name = "Multi-Guided Partition", Group = "ZOI")]
		[Help("zoioperations.html")]
		public void MultiGuidedPartition(Image input, Image largeSeed, Image smallSeed, Image adaptiveSeed, DravoNia.Utility.Range<int> sizeRange, bool fourConnected, ref Image output)
		{
			// The same connectivity value is shared by all three passes.
			int method = fourConnected ? 4 : 8;

			// Every plane of input is visited. Each seed image is read at the same z and t, so
			// each needs at least input's depth and span.
			int span = input.Span;
			int depth = input.Depth;

			//Copy input to output, with region of interest interior.
			Image m1 = null;
			FENDEVO.SVRoi testRoi = new FENDEVO.SVRoi(0, 1, input.Width - 1, input.Height - 2);
			// CopyRoi creates m1 through ref. The same ROI is given for source and destination, so
			// pixels keep their positions.
			CopyRoi(input, testRoi, ref m1, testRoi);

			//Want the image to be binary, not contain any grayscale.
			GreaterThan(m1, 0, ref m1);

			//remove small cells from image
			Image labeling4Out = null;
			Image m2 = null;
			// labeling4Out is shared by all three size-filter steps and is overwritten through ref
			// each time. The same sizeRange Min and Max apply at every step.
			Labeling4(m1, ref labeling4Out, -1, sizeRange.Min, sizeRange.Max, -1f, -1f);
            // m2 marks the regions of the original mask that already pass the size filter. It is
            // left untouched until the final union.
            GreaterThan(labeling4Out, 0, ref m2);

			//remove cells that are large enough to already be found
			Image m3 = null;
			// m3 is the mask with those accepted regions removed. With Clip, a pixel set in m2 but
			// clear in m1 gives zero rather than wrapping around.
			Subtract(m1, m2, ref m3, FENDEVO.ArithmeticScheme.Clip);

			Image m4 = null;
			// m4 has to exist before the loop, because the loop only writes planes into it with
			// SetPixels.
			FENDEVOManagedInterface.PrepOutput(m3, ref m4); //m4 same size as m3

			// The three native buffers are allocated once, reused for every plane and disposed by
			// the using blocks. seedImage receives the plane of m3, seedImageTmp receives the
			// plane of largeSeed, and inputImage receives the native result.
			using (FENDEVO.SVImage seedImage    = new FENDEVO.SVImage(m3.Width, m3.Height, m3.Precision))
			using (FENDEVO.SVImage seedImageTmp = new FENDEVO.SVImage(largeSeed.Width, largeSeed.Height, largeSeed.Precision))
			using (FENDEVO.SVImage inputImage   = new FENDEVO.SVImage(m4.Width, m4.Height, m4.Precision))
			{
				//segment large cells
				for (int z = 0; z < depth; z++)
				for (int t = 0; t < span; t++)
				{
					seedImage.SetData(m3.GetPixels(z, t, true));
					seedImageTmp.SetData(largeSeed.GetPixels(z, t, true));
					// The argument order matches GuidedPartition: the seed plane first, then the
					// mask plane to partition, then the connectivity and the buffer that receives
					// the result.
					AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartition(seedImageTmp, seedImage, method, inputImage);

					// Each result lands at the same z and t in m4, so after the loop m4 holds the
					// large-seed partition of every plane.
					m4.SetPixels(z, t, inputImage.GetData());   //Copying inputImage to m4
				}
			}

			//because we are basically doing the same thing again here with different seed, m4 could be on of the inputs again
			//so solve that problem (somewhere safe?) - removing small regions.
			Image m4_repeat_areaFiltered = null;
			Image m5 = null; 
			// The size filter runs again, now on the partitioned result. Pieces now within
			// sizeRange go to m4_repeat_areaFiltered for the final union, and the remainder, m5,
			// moves on to the small-seed pass.
			Labeling4(m4, ref labeling4Out, -1, sizeRange.Min, sizeRange.Max, -1f, -1f);
            GreaterThan(labeling4Out, 0, ref m4_repeat_areaFiltered);
			Subtract(m4, m4_repeat_areaFiltered, ref m5, FENDEVO.ArithmeticScheme.Clip);

			Image m7 = null;
			// m7 is shaped like m5 and is filled plane by plane in the next loop.
			FENDEVOManagedInterface.PrepOutput(m5, ref m7);
			using (FENDEVO.SVImage seedImage = new FENDEVO.SVImage(m5.Width, m5.Height, m5.Precision))
			using (FENDEVO.SVImage seedImageTmp = new FENDEVO.SVImage(smallSeed.Width, smallSeed.Height, smallSeed.Precision))
			using (FENDEVO.SVImage inputImage = new FENDEVO.SVImage(m7.Width, m7.Height, m7.Precision))
			{
				//segment small cells
				for (int z = 0; z < depth; z++)
				for (int t = 0; t < span; t++)
				{
					// This is the same per-plane pass as before, now with m5 as the mask and
					// smallSeed as the seed.
					seedImage.SetData(m5.GetPixels(z, t, true));
					seedImageTmp.SetData(smallSeed.GetPixels(z, t, true));
					AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartition(seedImageTmp, seedImage, method, inputImage);

					m7.SetPixels(z, t, inputImage.GetData());    
				}
			}

			Image m7_repeat_areaFiltered = null;
			Image m8 = null;
			// Third size filter: accepted pieces from the small-seed pass are kept in
			// m7_repeat_areaFiltered, and the leftover m8 goes on to the adaptive pass.
			Labeling4(m7, ref labeling4Out, -1, sizeRange.Min, sizeRange.Max, -1f, -1f);
            GreaterThan(labeling4Out, 0, ref m7_repeat_areaFiltered);
			Subtract(m7, m7_repeat_areaFiltered, ref m8, FENDEVO.ArithmeticScheme.Clip);

			Image m9 = null;
			FENDEVOManagedInterface.PrepOutput(m8, ref m9);
			// Final pass with adaptiveSeed over m8. Its result, m9, is not size-filtered, and all
			// of it goes into the output.
			using (FENDEVO.SVImage seedImage = new FENDEVO.SVImage(m8.Width, m8.Height, m8.Precision))
			using (FENDEVO.SVImage seedImageTmp = new FENDEVO.SVImage(adaptiveSeed.Width, adaptiveSeed.Height, adaptiveSeed.Precision))
			using (FENDEVO.SVImage inputImage = new FENDEVO.SVImage(m9.Width, m9.Height, m9.Precision))
			{
				//segment remaining cells with adaptive seed
				for (int z = 0; z < depth; z++)
					for (int t = 0; t < span; t++)
					{
						seedImage.SetData(m8.GetPixels(z, t, true));
						seedImageTmp.SetData(adaptiveSeed.GetPixels(z, t, true));
						AlgInterface_m.SVCellAlgInterfaceWrapper.AZOIPartition(seedImageTmp, seedImage, method, inputImage);

						m9.SetPixels(z, t, inputImage.GetData());
					}
			}

			// The union starts from m2 so that regions accepted before any partitioning are
			// included. Whatever output held on entry is not an operand of this first OR.
			LogicalOr(m2, m4_repeat_areaFiltered, ref output);
			// output is both an operand and the destination here, so each OR adds one more mask to
			// the running union.
			LogicalOr(output, m7_repeat_areaFiltered, ref output);
			LogicalOr(output, m9, ref output);
		}
		
		/// <summary>
		/// Whole-image entry for the 4-connected transform. For a null input it passes zero lengths
		/// instead of dereferencing, so the null reaches CheckImage in the ranged overload.
		/// </summary>
		[Operator("ab9e920f-43b1-11db-b032-001111211d25",
			Name="Distance Transform (4-Connected)",
			Group="Distance Transform"
		)]
		[Help("distancetransformoperations.html")]
		public void DistanceXform4(
			Image input,
			ref Image output
			)
		{
			DistanceXform4(input, ref output, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
		}

		/// <summary>
		/// Ranged overload: t and tLen pick the span window, and z and zLen pick the depth window.
		/// The loops run iDepth over zLen and iSpan over tLen.
		/// </summary>
		public void DistanceXform4(
			Image input,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			// The range is checked before PrepOutput runs, so output is prepared only after that
			// check.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			// Offsets are computed separately for input and output, and each loop step adds iDepth
			// and iSpan to its own pair. This lets the two images hold the same range at different
			// plane indices.
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// The native output buffer starts at 8 bits whatever output.Precision is. The native
			// call can still hand back two bytes per pixel, which is detected from the data length
			// after each plane.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, 8 /* IMPORTANT: hard coded value */))
			{
				// This flag is set at the first two-byte plane and is never cleared, so all later
				// planes are written as 16-bit too.
				bool bForceOutputUpTo16 = false;
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						ip.DistanceXform4(inputImage, outputImage);

						byte[] outputData = outputImage.GetData();
						// Bytes per pixel come from integer division of the data length by the
						// pixel count. A 100 x 50 buffer holding 10000 bytes gives 2 and counts as
						// 16-bit, while one holding 5000 bytes gives 1.
						bool bGenerateUpTo16 = (outputData.Length / (outputImage.Width * outputImage.Height)) == 2;

						//If the output image is currently 8 and we find that we need to have 2 bytes
						// per pixel then we need to fix the output image so far and indicate that we need
						// to finish off as 16.
						if (bGenerateUpTo16)
						{
							if (!bForceOutputUpTo16)
							{
								// This runs only on the first two-byte plane. Force16UpTo receives
								// the current loop position and the output offsets, which mark how
								// far the planes already written as 8-bit reach.
								Force16UpTo(output, iDepth, iSpan, outputDepthOffset, outputSpanOffset);
								// Precision is raised before SetPixels below, so this plane's
								// two-byte data matches the output's pixel size.
								output.Precision = 16;
								bForceOutputUpTo16 = true;
							}
						}
						//If we've already had to start adding zeros then any subsequent bytes are just
						// 16-bit values too, we just have to add the extra zeros for the upper byte.
						else if (bForceOutputUpTo16)
						{
							// An 8-bit plane arriving after promotion is widened to two bytes per
							// pixel so its length matches the 16-bit output. A two-byte plane
							// arriving after promotion skips both branches and is written as it
							// is.
							outputData = ByteUtil.SpliceInNullMsb(outputData);
						}

						output.SetPixels(
							outputDepthOffset+iDepth,
							outputSpanOffset+iSpan,
							 outputData
							 );
					}

				// Promotion always sets the flag, so a Precision of 16 without the flag was not
				// set by this loop. Every plane written here had one byte per pixel, so Precision
				// is set back to 8.
				if (!bForceOutputUpTo16 && output.Precision == 16)
				{
					output.Precision = 8;
				}
			}
		}

		/// <summary>
		/// Whole-image entry for the 8-connected transform. A null input again yields zero lengths
		/// and is left to CheckImage.
		/// </summary>
		[Operator("abc9729e-43b1-11db-8905-001111211d25",
			Name="Distance Transform (8-Connected)",
			Group="Distance Transform"
		)]
		[Help("distancetransformoperations.html")]
		public void DistanceXform8(
			Image input,
			ref Image output
			)
		{
			DistanceXform8(input, ref output, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
		}

		/// <summary>
		/// Same structure and 8-to-16-bit promotion as DistanceXform4, differing only in the native
		/// call. The promotion logic is repeated in all three distance transforms, so they stay
		/// consistent only if edited together.
		/// </summary>
		public void DistanceXform8(
			Image input,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, 8 /* IMPORTANT: hard coded value */))
			{
				bool bForceOutputUpTo16 = false;
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// The 8-bit buffer allocated above may come back from this call holding
						// two bytes per pixel.
						ip.DistanceXform8(inputImage, outputImage);

						byte[] outputData = outputImage.GetData();
						// Same bytes-per-pixel test as before: the length divided by width times
						// height, where 2 means 16-bit.
						bool bGenerateUpTo16 = (outputData.Length / (outputImage.Width * outputImage.Height)) == 2;

						//If the output image is currently 8 and we find that we need to have 2 bytes
						// per pixel then we need to fix the output image so far and indicate that we need
						// to finish off as 16.
						if (bGenerateUpTo16)
						{
							if (!bForceOutputUpTo16)
							{
								// On the first 16-bit plane, earlier planes go through Force16UpTo
								// before Precision is raised and the flag is set.
								Force16UpTo(output, iDepth, iSpan, outputDepthOffset, outputSpanOffset);
								output.Precision = 16;
								bForceOutputUpTo16 = true;
							}
						}
						//If we've already had to start adding zeros then any subsequent bytes are just
						// 16-bit values too, we just have to add the extra zeros for the upper byte.
						else if (bForceOutputUpTo16)
						{
							// An 8-bit plane arriving after promotion gets a zero high byte for
							// each pixel.
							outputData = ByteUtil.SpliceInNullMsb(outputData);
						}

						output.SetPixels(
							outputDepthOffset+iDepth,
							outputSpanOffset+iSpan,
							 outputData
							 );
					}

				// Precision is reset to 8 when no plane in this call needed 16 bits.
				if (!bForceOutputUpTo16 && output.Precision == 16)
				{
					output.Precision = 8;
				}
			}
		}

		/// <summary>
		/// Whole-image entry for the Euclidean transform, with the same zero-length handling of a
		/// null input.
		/// </summary>
		[Operator("abf47a40-43b1-11db-8a33-001111211d25",
			Name="Distance Transform (Euclidian)",
			Group="Distance Transform"
		)]
		[Help("distancetransformoperations.html")]
		public void DistanceXformEuclidian(
			Image input,
			ref Image output
			)
		{
			DistanceXformEuclidian(
				input,
				ref output,
				0, input != null ? input.Span : 0,
				0, input != null ? input.Depth : 0
				);
		}

		/// <summary>
		/// Same per-plane scheme and promotion rules as the other two distance transforms, here
		/// using the Euclidean native routine.
		/// </summary>
		public void DistanceXformEuclidian(
			Image input,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, 8 /* IMPORTANT: hard coded value */))
			{
				bool bForceOutputUpTo16 = false;
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						ip.DistanceXformEuclidian(inputImage, outputImage);

						byte[] outputData = outputImage.GetData();
						// Here too, a 2 from the integer division switches the run to 16-bit
						// output.
						bool bGenerateUpTo16 = (outputData.Length / (outputImage.Width * outputImage.Height)) == 2;

						//If the output image is currently 8 and we find that we need to have 2 bytes
						// per pixel then we need to fix the output image so far and indicate that we need
						// to finish off as 16.
						if (bGenerateUpTo16)
						{
							if (!bForceOutputUpTo16)
							{
								Force16UpTo(output, iDepth, iSpan, outputDepthOffset, outputSpanOffset);
								output.Precision = 16;
								bForceOutputUpTo16 = true;
							}
						}
						//If we've already had to start adding zeros then any subsequent bytes are just
						// 16-bit values too, we just have to add the extra zeros for the upper byte.
						else if (bForceOutputUpTo16)
						{
							outputData = ByteUtil.SpliceInNullMsb(outputData);
						}

						output.SetPixels(
							outputDepthOffset+iDepth,
							outputSpanOffset+iSpan,
							 outputData
							 );
					}

				if (!bForceOutputUpTo16 && output.Precision == 16)
				{
					output.Precision = 8;
				}
			}
		}

		/// <summary>
		/// Extracts object polygons into a caller-supplied list; no output image is produced. This
		/// is the whole-image entry.
		/// </summary>
		[Operator("f1f9ce9c-acda-11db-876c-001111211d25",
			Name="Get Objects Polygons",
			Group="Polygon",
			Ignore=true
		)]
		public void GetObjectsPolygons(
			Image input,
			ArrayList polygons
			)
		{
			GetObjectsPolygons(input, polygons, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
		}

		/// <summary>
		/// There is no PrepOutput and there are no output offsets, because nothing is written back.
		/// Every selected plane feeds the same list.
		/// </summary>
		public void GetObjectsPolygons(
			Image input,
			ArrayList polygons,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// polygons is passed by ref to the native call, but it is not a ref
						// parameter of this method. If the native call assigns a new list, that
						// list stays local, and the caller sees only changes made to the list
						// object it passed.
						ip.GetObjectsPolygons(inputImage, ref polygons);
					}
			}
		}

		/// <summary>
		/// Whole-image entry for scaling by separate x and y factors with the chosen interpolation.
		/// </summary>
		[Operator("ac4a3b61-43b1-11db-870f-001111211d25", Name="Scale", Group="Geometric")]
		public void Scale( 
			Image input,
			float xScale,
			float yScale,
			FENDEVO.InterpolationType inter,
			ref Image output
		)
		{
			Scale(
				input,
				xScale,
				yScale, 
				inter, 
				ref output, 
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void Scale( 
			Image input,
			float xScale,
			float yScale,
			FENDEVO.InterpolationType inter,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			// Same check, prepare and offset sequence as the other ranged operators.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// outputImage takes output's width, height and precision as left by PrepOutput, not
			// sizes derived from xScale and yScale. The native scale therefore writes into a
			// buffer of the output's existing size.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// The scale factors and interpolation type are passed unchanged for every
						// plane.
						ip.Scale(inputImage, xScale, yScale, inter, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth, 
							outputSpanOffset + iSpan, 
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Whole-image entry for shearing by separate x and y amounts.
		/// </summary>
		[Operator("ac751bee-43b1-11db-9631-001111211d25", Name="Shear", Group="Geometric")]
		public void Shear( 
			Image input,
			float xShear,
			float yShear,
			FENDEVO.InterpolationType inter,
			ref Image output
		)
		{
			Shear(
				input,
				xShear,
				yShear, 
				inter, 
				ref output, 
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void Shear( 
			Image input,
			float xShear,
			float yShear,
			FENDEVO.InterpolationType inter,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// As with Scale, the destination buffer keeps output's dimensions, whatever the shear
			// amounts are.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// The shear amounts and interpolation type are the same for every plane.
						ip.Shear(inputImage, xShear, yShear, inter, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth, 
							outputSpanOffset + iSpan, 
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Whole-image entry for rotation by angleRadians, which is a value in radians, about the
		/// pixel (xCenter, yCenter).
		/// </summary>
		[Operator("aca0238f-43b1-11db-9e38-001111211d25", Group="Geometric", Name="Rotate")]
		[Help("arithmeticoperations.html")]
		public void Rotate(
			Image input,
			int xCenter,
			int yCenter,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output)
		{
			Rotate(
				input,
				xCenter, 
				yCenter, 
				angleRadians, 
				interpolationType, 
				ref output, 
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void Rotate(
			Image input,
			int xCenter,
			int yCenter,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// The destination buffer uses output's size and precision, so the rotated plane is
			// held in an image of that size.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// The same centre and angle are applied to every plane of the range.
						ip.Rotate(
							inputImage, 
							xCenter, 
							yCenter,
							angleRadians, 
							interpolationType, 
							outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Rotation variant that also takes a rectangle. It is marked Ignore and otherwise behaves
		/// like the plain Rotate.
		/// </summary>
		[Help("arithmeticoperations.html")]
		[Operator("accb0421-43b1-11db-8b37-001111211d25", Group="Geometric", Name="Rotate", Ignore=true)]
		public void Rotate(
			Image input,
			FENDEVO.SVRect rect,
			int xCenter,
			int yCenter,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output
		)
		{
			Rotate(
				input,
				rect,
				xCenter, 
				yCenter, 
				angleRadians, 
				interpolationType, 
				ref output, 
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void Rotate(
			Image input,
			FENDEVO.SVRect rect,
			int xCenter,
			int yCenter,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// rect is passed through unchanged alongside the centre and angle for each
						// plane.
						ip.Rotate(
							inputImage, 
							rect,	
							xCenter, 
							yCenter,
							angleRadians, 
							interpolationType, 
							outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Whole-image entry for the inverse rotation with a rectangle and a requested output
		/// width.
		/// </summary>
		[Operator("acf5e4b0-43b1-11db-8b20-001111211d25",Group="Geometric", Name="Rotate Back to Orthogonal", Ignore=true)]
		public void RotateBack2Orthogonal(
			Image input,
			FENDEVO.SVRect rect,
			int xCenter,
			int yCenter,
			int OutputWidth,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output
		)
		{
			RotateBack2Orthogonal(
				input,
				rect,
				xCenter, 
				yCenter,
				OutputWidth,
				angleRadians, 
				interpolationType, 
				ref output, 
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void RotateBack2Orthogonal(
			Image input,
			FENDEVO.SVRect rect,
			int xCenter,
			int yCenter,
			int OutputWidth,
			float angleRadians,
			FENDEVO.InterpolationType interpolationType,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// OutputWidth goes only to the native call. The buffer allocated here still takes
			// output.Width as left by PrepOutput.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// Every plane gets the same rectangle, centre, width, angle and
						// interpolation.
						ip.RotateBack2Orthogonal
						(
							inputImage, 
							rect,	
							xCenter, 
							yCenter,
							OutputWidth,
							angleRadians, 
							interpolationType, 
							outputImage
						);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Resamples an arc between two radii and two angles. Unlike the other operators, output
		/// comes second here, before the arc parameters.
		/// </summary>
		[Operator("ad20c540-43b1-11db-a81e-001111211d25",Group="Geometric", Name="Fixed Radial Resample For Arc", Ignore=true)]
		public void FixedRadialResampleForArc(
			Image input,
			ref Image output,
			double angleStep,
			double radialStep,
			int centerX, 
			int centerY, 
			int insideArcRadius, 
			int outsideArcRadius,
			float startAngle,
			float endAngle,
			bool weightedByRadius
			)
		{
			FixedRadialResampleForArc(
				input,
				ref output,
				angleStep,
				radialStep,
				centerX, 
				centerY, 
				insideArcRadius, 
				outsideArcRadius,
				startAngle,
				endAngle,
				weightedByRadius,
				0,
				input != null ? input.Span : 0,
				0, 
				input != null ? input.Depth : 0
				);
		}

		public void FixedRadialResampleForArc(
			Image input,
			ref Image output,
			double angleStep,
			double radialStep,
			int centerX, 
			int centerY, 
			int insideArcRadius, 
			int outsideArcRadius,
			float startAngle,
			float endAngle,
			bool weightedByRadius,
			int t,
			int tLen,
			int z, 
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			// Input and output buffers take their sizes from input and from output as prepared.
			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// All arc parameters, including weightedByRadius, are forwarded unchanged
						// for each plane.
						ip.FixedRadialResampleForArc
						(
							inputImage, 
							outputImage, 
							angleStep,
							radialStep,
							centerX,
							centerY,
							insideArcRadius,
							outsideArcRadius,
							startAngle,
							endAngle,
							weightedByRadius
						);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}

		/// <summary>
		/// Whole-image entry for thresholding at the given integer value.
		/// </summary>
		[Operator("ad4ba5cf-43b1-11db-b405-001111211d25", Name="Upper Threshold", Group="Comparison")]
		[Help("comparisonoperations.html")]
		public void UpperThreshold(
			Image input,
			int threshold,
			ref Image output
			)
		{
			UpperThreshold(input, threshold, ref output, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
		}

		public void UpperThreshold(
			Image input,
			int threshold,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));
              
						// The same threshold value is applied to every plane.
						ip.UpperThreshold(inputImage, threshold, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}         
		}

		/// <summary>
		/// Whole-image entry for the lower threshold, with the same null handling as the other
		/// entries.
		/// </summary>
		[Operator("ad76ad70-43b1-11db-a73a-001111211d25", Name="Lower Threshold", Group="Comparison")]
		public void LowerThreshold(
			Image input,
			int threshold,
			ref Image output
			)
		{
			LowerThreshold(input, threshold, ref output, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
		}

		public void LowerThreshold(
			Image input,
			int threshold,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen
			)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage  = new FENDEVO.SVImage(input.Width,  input.Height, input.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));
              
						// The same threshold value is applied to every plane of the range.
						ip.LowerThreshold(inputImage, threshold, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}   
		}

		/// <summary>
		/// Pixel-wise comparison of two images. The default lengths come from input1 only, so
		/// input2 must have at least as many planes.
		/// </summary>
		[Operator("ada18e00-43b1-11db-b500-001111211d25", Name="Less Than", Group="Comparison")]
		[Help("comparisonoperations.html")]
		public void LessThan(
			Image input1,
			Image input2,
			ref Image output
			)
		{
			LessThan(
				input1, 
				input2, 
				ref output, 
				0, 
				input1 != null ? input1.Span : 0,
				0, 
				input1 != null ? input1.Depth : 0
				);
		}

		public void LessThan(
			Image input1,
			Image input2,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen)
		{
			// CheckImages validates both inputs against the same range, and output is prepared
			// from input1.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int spanOffset1, depthOffset1;
			GetOffsets(input1, t, tLen, z, zLen, out spanOffset1, out depthOffset1);
			int spanOffset2, depthOffset2;
			// input2 gets its own offsets, so each input is read at its own plane index for the
			// same loop step.
			GetOffsets(input2, t, tLen, z, zLen, out spanOffset2, out depthOffset2);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage1 = new FENDEVO.SVImage(input1.Width, input1.Height, input1.Precision))
			using (FENDEVO.SVImage inputImage2 = new FENDEVO.SVImage(input2.Width, input2.Height, input2.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage1.SetData(input1.GetPixels(
							depthOffset1+iDepth,
							spanOffset1+iSpan,
							true
							));

						inputImage2.SetData(input2.GetPixels(
							depthOffset2+iDepth,
							spanOffset2+iSpan,
							true
							));

						// Each plane pair is compared by the native routine, and the result is
						// written to the matching output plane.
						ip.LessThan(inputImage1, inputImage2, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}  

		/// <summary>
		/// Compares every pixel of an image with the constant c instead of with a second image.
		/// </summary>
		[Operator("adcc6e8f-43b1-11db-9320-001111211d25", Name="Less Than", Group="Comparison")]
		[Help("comparisonoperations.html")]
		public void LessThan(
			Image input1,
			int c,
			ref Image output
			)
		{
			LessThan(
				input1, 
				c, 
				ref output, 
				0, 
				input1 != null ? input1.Span : 0,
				0,
				input1 != null ? input1.Depth : 0
				);
		}

		public void LessThan(
			Image input1,
			int c,
			ref Image output,
			int t,
			int tLen,
			int z,
			int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int spanOffset, depthOffset;
			GetOffsets(input1, t, tLen, z, zLen, out spanOffset, out depthOffset);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage = new FENDEVO.SVImage(input1.Width, input1.Height, input1.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage.SetData(input1.GetPixels(
							depthOffset+iDepth,
							spanOffset+iSpan,
							true
							));

						// The same constant is used for every plane.
						ip.LessThan(inputImage, c, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}  
    
		/// <summary>
		/// Whole-image entry for the two-image less-than-or-equals comparison; the lengths again
		/// come from input1.
		/// </summary>
		[Operator("adf74f21-43b1-11db-b63b-001111211d25", Name="Less Than Or Equals", Group="Comparison")]
		public void LessThanOrEquals(
			Image input1,
			Image input2,
			ref Image output
			)
		{
			LessThanOrEquals(
				input1, 
				input2, 
				ref output, 
				0, 
				input1 != null ? input1.Span : 0,
				0, 
				input1 != null ? input1.Depth : 0
				);
		}

		public void LessThanOrEquals(
			Image input1,
			Image input2,
			ref Image output,
			int t,
			int tLen,
			int z, 
			int zLen)
		{
			// As in LessThan, both inputs are checked together and output is prepared from input1.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int spanOffset1, depthOffset1;
			GetOffsets(input1, t, tLen, z, zLen, out spanOffset1, out depthOffset1);
			int spanOffset2, depthOffset2;
			GetOffsets(input2, t, tLen, z, zLen, out spanOffset2, out depthOffset2);
			int outputSpanOffset, outputDepthOffset;
			GetOffsets(output, t, tLen, z, zLen, out outputSpanOffset, out outputDepthOffset);

			using (FENDEVO.SVImage inputImage1 = new FENDEVO.SVImage(input1.Width, input1.Height, input1.Precision))
			using (FENDEVO.SVImage inputImage2 = new FENDEVO.SVImage(input2.Width, input2.Height, input2.Precision))
			using (FENDEVO.SVImage outputImage = new FENDEVO.SVImage(output.Width, output.Height, output.Precision))
			{
				for (int iDepth = 0; iDepth < zLen; iDepth++)
					for (int iSpan = 0; iSpan < tLen; iSpan++)
					{
						inputImage1.SetData(input1.GetPixels(
							depthOffset1+iDepth,
							spanOffset1+iSpan,
							true
							));

						inputImage2.SetData(input2.GetPixels(
							depthOffset2+iDepth,
							spanOffset2+iSpan,
							true
							));

						// The native routine compares the two planes pixel by pixel and fills the
						// output buffer.
						ip.LessThanOrEquals(inputImage1, inputImage2, outputImage);

						output.SetPixels(
							outputDepthOffset + iDepth,
							outputSpanOffset + iSpan,
							outputImage.GetData()
							);
					}
			}
		}

	}
}
