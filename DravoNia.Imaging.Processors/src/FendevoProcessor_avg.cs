/*
 * Runs native SVImageProcessor operations over a range of time points and z-slices of a
 * multi-plane Image, one 2D plane at a time. Each ranged method validates the range, prepares the
 * output where there is one, and resolves offsets. It then allocates scratch SVImage buffers sized
 * from each image and loops z outer, t inner, copying each plane into a buffer, calling the shared
 * static ip, and copying any result back. Overloads without t and z arguments forward the input's
 * full Span and Depth. Fields at the end declare operator group names through attributes.
 */
using System;
using Microsoft.Win32.SafeHandles;

using DravoNia.Imaging;
using DravoNia.Modeling;
using Documentation = DravoNia.Modeling.Documentation;
using FENDEVO;


namespace DravoNia.Imaging.Processors
{
	public partial class FendevoProcessor : OperatorBound
	{

		/// <summary>
		/// Applies the native binomial filter with the given kernel size to tLen by zLen planes,
		/// starting at time t and slice z, writing each filtered plane into the matching plane of
		/// output.
		/// </summary>
		public void BinomialFilter(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Validation runs before PrepOutput so that the output is only prepared for a range
			// that CheckImage has accepted.
			CheckImage(input, t, tLen, z, zLen);
			// output is passed by ref, so PrepOutput may replace the caller's image; the output
			// offsets are read only after this call for that reason.
			PrepOutput(input, ref output, t, tLen, z, zLen);
			int inT, inZ;
			// Offsets are resolved separately for input and output because each image maps t and z
			// through its own GetOffsets result. Plane (i, j) of the loop reads input at inZ+i,
			// inT+j and writes output at outZ+i, outT+j.
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			// Both scratch buffers are allocated once and reused for every plane. The using blocks
			// dispose them even if a native call throws partway through the range.
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					// With z=2, zLen=3, t=0, tLen=4, the loops visit 12 planes: slices inZ+0 to
					// inZ+2, each at times inT+0 to inT+3.
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							// Unlike Subtract and PixelAnd, this path passes true as the last
							// GetPixels argument and does not check the returned array for null.
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							FendevoProcessor.ip.BinomialFilter(inputImg, kernelSize, outputImg);
							// The result is copied back right after each native call because
							// outputImg is overwritten by the next slice.
							output.SetPixels(outZ + i, outT + j, outputImg.GetData());
						}
					}
				}
			}
		}


		/// <summary>
		/// Covers every plane of the input by forwarding to the ranged overload below, which has no
		/// OperatorAttribute of its own. Ignore is true for this entry.
		/// </summary>
		[OperatorAttribute("baf54470-43b1-11db-8c03-001111211d25", Name = "Histogram", Group = "Histogram", Ignore = true), Documentation.Help("histogram_operations.html")]
		public void Histogram(Image input, SVRoi roi, ref SVHistogram result, int minVal, int maxVal, float lower, float upper)
		{
			// When input is null, zero lengths are passed so the null reaches CheckImage instead
			// of failing on input.Span here. An input with Span 5 and Depth 3 forwards t=0,
			// tLen=5, z=0, zLen=3, which is 15 planes.
			Histogram(input, roi, ref result, minVal, maxVal, lower, upper, 0, input == null ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		/// <summary>
		/// Has no output image, so PrepOutput is not called. result is taken by ref but never
		/// reassigned here; the caller's reference is unchanged and only the object it points to is
		/// handed to the native call.
		/// </summary>
		public void Histogram(Image input, SVRoi roi, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				for (int i = 0; i < zLen; i++)
				{
					for (int j = 0; j < tLen; j++)
					{
						inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
						// The same result object is passed for every plane. Whether planes combine
						// or overwrite one another depends on the native Histogram.
						FendevoProcessor.ip.Histogram(inputImg, roi, result, minVal, maxVal, lower, upper);
					}
				}
			}
		}

		/// <summary>
		/// Same as the ROI form but without an SVRoi, forwarding the full Span and Depth of the
		/// input.
		/// </summary>
		[OperatorAttribute("bb202500-43b1-11db-b906-001111211d25", Name = "Histogram", Group = "Histogram", Ignore = true), Documentation.Help("histogram_operations.html")]
		public void Histogram(Image input, ref SVHistogram result, int minVal, int maxVal, float lower, float upper)
		{
			Histogram(input, ref result, minVal, maxVal, lower, upper, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		/// <summary>
		/// Ranged form without an ROI. Each plane in the range is passed to the native call
		/// together with the shared result object.
		/// </summary>
		public void Histogram(Image input, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				for (int i = 0; i < zLen; i++)
				{
					for (int j = 0; j < tLen; j++)
					{
						inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
						FendevoProcessor.ip.Histogram(inputImg, result, minVal, maxVal, lower, upper);
					}
				}
			}
		}

		/// <summary>
		/// Masked, ROI-limited histogram over every plane. The weighted flag is passed through
		/// unchanged to the native call.
		/// </summary>
		[OperatorAttribute("bb4b058f-43b1-11db-a819-001111211d25", Name = "Histogram", Group = "Histogram", Ignore = true), Documentation.Help("histogram_operations.html")]
		public void Histogram(Image input, SVRoi roi, Image mask, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, bool weighted)
		{
			Histogram(input, roi, mask, ref result, minVal, maxVal, lower, upper, weighted, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		public void Histogram(Image input, SVRoi roi, Image mask, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, bool weighted, int t, int tLen, int z, int zLen)
		{
			// CheckImages validates the input and the mask against the same t and z range, since
			// both are read at every step of the loop.
			CheckImages(input, mask, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int maskT, maskZ;
			// The mask gets its own offsets, so mask plane (maskZ+i, maskT+j) is paired with input
			// plane (inZ+i, inT+j) even if the two images map the range differently.
			GetOffsets(mask, t, tLen, z, zLen, out maskT, out maskZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				// The mask buffer is sized from the mask's own width, height and precision, not
				// the input's.
				using (SVImage maskImg = new SVImage(mask.Width, mask.Height, mask.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							maskImg.SetData(mask.GetPixels(maskZ + i, maskT + j, true));
							// Input plane, mask plane and ROI go to the native call together, once
							// per (i, j) pair.
							FendevoProcessor.ip.Histogram(inputImg, roi, maskImg, result, minVal, maxVal, lower, upper, weighted);
						}
					}
				}
			}
		}

		/// <summary>
		/// Masked histogram without an ROI over every plane of the input.
		/// </summary>
		[OperatorAttribute("bb760d30-43b1-11db-a607-001111211d25", Name = "Histogram", Group = "Histogram", Ignore = true), Documentation.Help("histogram_operations.html")]
		public void Histogram(Image input, Image mask, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, bool weighted)
		{
			Histogram(input, mask, ref result, minVal, maxVal, lower, upper, weighted, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		public void Histogram(Image input, Image mask, ref SVHistogram result, int minVal, int maxVal, float lower, float upper, bool weighted, int t, int tLen, int z, int zLen)
		{
			// Same pairing of input and mask planes as the ROI variant above, minus the SVRoi
			// argument.
			CheckImages(input, mask, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int maskT, maskZ;
			GetOffsets(mask, t, tLen, z, zLen, out maskT, out maskZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage maskImg = new SVImage(mask.Width, mask.Height, mask.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							maskImg.SetData(mask.GetPixels(maskZ + i, maskT + j, true));
							FendevoProcessor.ip.Histogram(inputImg, maskImg, result, minVal, maxVal, lower, upper, weighted);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the histogram entries above, this operator has Ignore set to false.
		/// </summary>
		[OperatorAttribute("bba0edc0-43b1-11db-a229-001111211d25", Name = "Histogram Equalize", Group = "Normalization", Ignore = false), Documentation.Help("normalizationoperations.html")]
		public void HistogramEqualize(Image input, ref Image output)
		{
			HistogramEqualize(input, ref output, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		/// <summary>
		/// Equalizes each plane independently; every plane's result is copied into output before
		/// the next plane overwrites outputImg.
		/// </summary>
		public void HistogramEqualize(Image input, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							FendevoProcessor.ip.HistogramEqualize(inputImg, outputImg);
							output.SetPixels(outZ + i, outT + j, outputImg.GetData());
						}
					}
				}
			}
		}

		/// <summary>
		/// Variant taking numDataPoints, which is forwarded unchanged to the native equalize call
		/// for each plane.
		/// </summary>
		[OperatorAttribute("bbcbce51-43b1-11db-a922-001111211d25", Name = "Histogram Equalize", Group = "Normalization", Ignore = true), Documentation.Help("normalizationoperations.html")]
		public void HistogramEqualize(Image input, int numDataPoints, ref Image output)
		{
			HistogramEqualize(input, numDataPoints, ref output, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		public void HistogramEqualize(Image input, int numDataPoints, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							// numDataPoints is the same for every plane in the range.
							FendevoProcessor.ip.HistogramEqualize(inputImg, numDataPoints, outputImg);
							output.SetPixels(outZ + i, outT + j, outputImg.GetData());
						}
					}
				}
			}
		}

		/// <summary>
		/// This operator carries no Documentation.Help attribute, unlike its neighbours.
		/// </summary>
		[OperatorAttribute("bbf6aee1-43b1-11db-9f09-001111211d25", Name = "Histogram Normalization 2nd", Group = "Normalization", Ignore = true)]
		public void HistogramNormalization2nd(Image input, ref Image output)
		{
			HistogramNormalization2nd(input, ref output, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		/// <summary>
		/// Runs the native second-order histogram normalization plane by plane, following the same
		/// check, prepare and offset sequence as HistogramEqualize.
		/// </summary>
		public void HistogramNormalization2nd(Image input, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							FendevoProcessor.ip.HistogramNormalization2nd(inputImg, outputImg);
							output.SetPixels(outZ + i, outT + j, outputImg.GetData());
						}
					}
				}
			}
		}


		/// <summary>
		/// mean and stddev are integers here and are passed unchanged to the native noise call for
		/// every plane.
		/// </summary>
		[OperatorAttribute("bc21b680-43b1-11db-9133-001111211d25", Name = "Add Gaussian Noise", Group = "Noise", Ignore = false), Documentation.Help("noiseoperations.html")]
		public void AddGaussianNoise(Image input, int mean, int stddev, ref Image output)
		{
			AddGaussianNoise(input, mean, stddev, ref output, 0, (input == null) ? 0 : (input.Span), 0, (input == null) ? 0 : (input.Depth));
		}


		public void AddGaussianNoise(Image input, int mean, int stddev, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);
			int inT, inZ;
			GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage inputImg = new SVImage(input.Width, input.Height, input.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					for (int i = 0; i < zLen; i++)
					{
						for (int j = 0; j < tLen; j++)
						{
							inputImg.SetData(input.GetPixels(inZ + i, inT + j, true));
							// The native call is made once per plane, so each plane gets its own
							// call with the same mean and stddev.
							FendevoProcessor.ip.AddGaussianNoise(inputImg, mean, stddev, outputImg);
							output.SetPixels(outZ + i, outT + j, outputImg.GetData());
						}
					}
				}
			}
		}

		/// <summary>
		/// Subtracts input2 from input1 plane by plane using the given ArithmeticScheme. tFreq and
		/// zFreq set the loop step, so zLen=5 with zFreq=2 visits i = 0, 2 and 4 only. The output
		/// is prepared from input1's layout.
		/// </summary>
		public void Subtract(Image input1, Image input2, ref Image output, FENDEVO.ArithmeticScheme scheme, int t, int tLen, int tFreq, int z, int zLen, int zFreq)
		{
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);
			int in1T, in1Z;
			GetOffsets(input1, t, tLen, z, zLen, out in1T, out in1Z);
			int in2T, in2Z;
			GetOffsets(input2, t, tLen, z, zLen, out in2T, out in2Z);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage input1Img = new SVImage(input1.Width, input1.Height, input1.Precision))
			{
				using (SVImage input2Img = new SVImage(input2.Width, input2.Height, input2.Precision))
				{
					using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
					{
						// Planes between the stepped indices are not written by this method.
						for (int i = 0; i < zLen; i += zFreq)
						{
							for (int j = 0; j < tLen; j += tFreq)
							{
								// A null pixel array from either input makes the loop skip that
								// plane, leaving the corresponding output plane as PrepOutput left
								// it. input2 is not read unless input1 returned data.
								byte[] input1Pixels = input1.GetPixels(in1Z + i, in1T + j, false);
								if (input1Pixels != null)
								{
									byte[] input2Pixels = input2.GetPixels(in2Z + i, in2T + j, false);
									if (input2Pixels != null)
									{
										input1Img.SetData(input1Pixels);
										input2Img.SetData(input2Pixels);
										// The scheme argument is passed through unchanged to the
										// native Subtract.
										FendevoProcessor.ip.Subtract(input1Img, input2Img, outputImg, scheme);
										output.SetPixels(outZ + i, outT + j, outputImg.GetData());
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the native PixelAnd with constant c to input1's planes, stepping by tFreq and
		/// zFreq. Planes whose pixel data is null are skipped, leaving the output plane unchanged.
		/// </summary>
		public void PixelAnd(Image input1, int c, ref Image output, int t, int tLen, int tFreq, int z, int zLen, int zFreq)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);
			int in1T, in1Z;
			GetOffsets(input1, t, tLen, z, zLen, out in1T, out in1Z);
			int outT, outZ;
			GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);
			using (SVImage input1Img = new SVImage(input1.Width, input1.Height, input1.Precision))
			{
				using (SVImage outputImg = new SVImage(output.Width, output.Height, output.Precision))
				{
					for (int i = 0; i < zLen; i += zFreq)
					{
						for (int j = 0; j < tLen; j += tFreq)
						{
							byte[] pixels = input1.GetPixels(in1Z + i, in1T + j, false);
							if (pixels != null)
							{
								input1Img.SetData(pixels);
								FendevoProcessor.ip.PixelAnd(input1Img, c, outputImg);
								output.SetPixels(outZ + i, outT + j, outputImg.GetData());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each public string field carries an OpGroupAttribute giving a display name and
		/// description. The field value is the group key; for DistTransformGroup it differs from
		/// the attribute Name.
		/// </summary>
		[OpGroupAttribute(Name = "Image", Description = "Image Operations")]
		public string ImageGroup = "Image";

		[OpGroupAttribute(Name = "Geometric", Description = "Geometric Operations")]
		public string GeometricGroup = "Geometric";

		[OpGroupAttribute(Name = "Arithmetic", Description = "Arithmetic Operations")]
		public string ArithmeticGroup = "Arithmetic";

		[OpGroupAttribute(Name = "Bitwise", Description = "Bitwise Operations")]
		public string BitwiseGroup = "Bitwise";

		[OpGroupAttribute(Name = "Comparison", Description = "Comparison Operations")]
		public string ComparisonGroup = "Comparison";

		[OpGroupAttribute(Name = "Distance Transform", Description = "Distance Transform Operations")]
		public string DistTransformGroup = "DistTransform";

		[OpGroupAttribute(Name = "Filtering", Description = "Filtering Operations")]
		public string FilteringGroup = "Filtering";

		[OpGroupAttribute(Name = "Histogram", Description = "Histogram Operations")]
		public string HistogramGroup = "Histogram";

		[OpGroupAttribute(Name = "Labeling", Description = "Connected-components Labeling Operations")]
		public string LabelingGroup = "Labeling";

		[OpGroupAttribute(Name = "Logical", Description = "Logical Operations")]
		public string LogicalGroup = "Logical";

		[OpGroupAttribute(Name = "Morphological", Description = "Morphological Operations")]
		public string MorphologicalGroup = "Morphological";

		[OpGroupAttribute(Name = "Noise", Description = "Noise Operations")]
		public string NoiseGroup = "Noise";

		[OpGroupAttribute(Name = "Normalization", Description = "Normalization Operations")]
		public string NormalizationGroup = "Normalization";

		[OpGroupAttribute(Name = "ZOI", Description = "Zone-of-Influence Operations")]
		public string ZOIGroup = "ZOI";
		/// <summary>
		/// Shared instance that callers can use without constructing their own processor.
		/// </summary>
		public static FendevoProcessor Default = new FendevoProcessor();

		/// <summary>
		/// One static native processor is shared by every instance, including Default. Every
		/// wrapper in this class calls through it with its own scratch SVImage buffers.
		/// </summary>
		protected static SVImageProcessor ip = new SVImageProcessor();
	}
}
