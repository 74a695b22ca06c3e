namespace DravoNia.Imaging.Processors
{
	using DravoNia.Modeling;
	using DravoNia.Modeling.Documentation;
	using DravoNia.Imaging;
	using FENDEVO;

	public partial class FendevoProcessor : DravoNia.Modeling.OperatorBound
	{
		/// <summary>
		///		Multiplies two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void Multiply(Image input1, Image input2, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// Both inputs are checked against the same time and depth window before anything is
			// allocated or written, so a bad range fails before the output is touched.
			CheckImages(input1, input2, t, tLen, z, zLen);
			// This must run before the output offsets are taken and before the output buffer is
			// sized, because output is passed by ref and may be replaced here.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			// Offsets are taken for each image on its own, so the two inputs and the output may
			// each map the shared window to different plane indices.
			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			// This reads the output as PrepOutput left it, not the reference the caller passed in.
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			// One scratch buffer per image is allocated once and reused for every plane, rather
			// than once per plane. The using blocks dispose all three even if a plane throws.
			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				// Depth is the outer loop and time the inner one. With zLen 2 and tLen 3, planes
				// go (z0,t0), (z0,t1), (z0,t2), then (z1,t0) and so on. If either length is zero,
				// no plane is touched, but the output has still been prepared.
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						// Plane j,i of the window is read at offset z1+j, t1+i of the first input
						// and at z2+j, t2+i of the second, so the two reads can come from
						// different absolute planes.
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						ip.Multiply(tempInput1, tempInput2, tempOutput, scheme);
						// Each plane is written as soon as it is computed. If a later plane
						// throws, the planes already written stay in the output.
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}

		}

		/// <summary>
		///		Multiplies an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to multiply by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b1519db0-43b1-11db-a63a-001111211d25", Name = "Multiply", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void Multiply(Image input, int c, ref Image output, ArithmeticScheme scheme)
		{
			// The whole image is used: time from 0 for Span points and depth from 0 for Depth
			// slices. An image with Span 10 and Depth 5 gives 50 planes. A null input gives zero
			// lengths and is passed on unchanged for CheckImage to handle.
			Multiply(input, c, ref output, scheme, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Multiplies an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to multiply by.</param>
		/// <param name="output">The output image.</param>
		public void Multiply(Image input, int c, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// Only one image is checked here, because the other operand is a constant.
			CheckImage(input, t, tLen, z, zLen);
			// Output is prepared from the input's shape before the output offsets are read and
			// before the output buffer is sized from output.Width, Height and Precision.
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			// The output scratch buffer takes its size and precision from the prepared output, not
			// from the input.
			using (SVImage tempInput1 = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				// Depth is the outer loop and time the inner one. A zero length on either axis
				// skips all planes.
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input.GetPixels(z1+j, t1+i, true));
						// The int constant is passed as an int. An integer literal argument binds
						// to this overload, not to the float one.
						ip.Multiply(tempInput1, c, tempOutput, scheme);
						// Each result plane is written before the next plane is read. Planes
						// written before a failure are kept.
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Divides two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b17ca551-43b1-11db-8839-001111211d25", Name = "Divide", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void Divide(Image input1, Image input2, ref Image output)
		{
			// The time and depth range comes from input1 alone. The second input is then checked
			// against that range by CheckImages.
			Divide(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Divide two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void Divide(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// The window is validated for both inputs before the output is prepared, so a mismatch
			// leaves the output unchanged.
			CheckImages(input1, input2, t, tLen, z, zLen);
			// The output is shaped from input1. Because output is by ref, the offsets and buffer
			// below must be taken after this call.
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			// Output offsets are read from the possibly replaced output image.
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			// The three scratch buffers are reused for every plane and freed by the using blocks,
			// even on failure.
			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// Division works on the two scratch buffers, so whatever it does with zero
						// divisors is what ends up in the output plane.
						ip.Divide(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Divides an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to divide by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b1a785e1-43b1-11db-8e22-001111211d25", Name = "Divide", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void Divide(Image input, int c, ref Image output)
		{
			// The full time and depth extent of the input is used. A null input leads to zero
			// lengths, and the null is still passed on to the range overload.
			Divide(input, c, ref output, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Divides an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to divide by.</param>
		/// <param name="output">The output image.</param>
		public void Divide(Image input, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Only the image operand needs a range check. The constant, including zero, is passed
			// to ip.Divide unchanged.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			// The buffers are allocated once per call, not per plane.
			using (SVImage tempInput1 = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input.GetPixels(z1+j, t1+i, true));
						// The int overload keeps the divisor as an int. A float divisor goes to
						// the separate float overload, which is registered as a separate operator.
						ip.Divide(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Multiplies an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to multiply by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b1d2666e-43b1-11db-bc17-001111211d25", Name = "Multiply", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void Multiply(Image input, float c, ref Image output, ArithmeticScheme scheme)
		{
			// This is the float constant entry point for Multiply. It covers all time points and
			// depth slices of the input, the same as the int one.
			Multiply(input, c, ref output, scheme, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Multiplies an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to multiply by.</param>
		/// <param name="output">The output image.</param>
		public void Multiply(Image input, float c, ref Image output, ArithmeticScheme scheme, int t, int tLen, int z, int zLen)
		{
			// The check, then output preparation, then offsets order matches the other overloads.
			// Output offsets depend on the prepared output.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input.GetPixels(z1+j, t1+i, true));
						// The float constant and the scheme are passed to the scratch buffers. The
						// output precision was fixed earlier by PrepOutput.
						ip.Multiply(tempInput1, c, tempOutput, scheme);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Divides an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to divide by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b1fd4700-43b1-11db-ba11-001111211d25", Name = "Divide", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void Divide(Image input, float c, ref Image output)
		{
			// This is the float divisor entry point. It uses the full range from the input and
			// passes null through as zero lengths.
			Divide(input, c, ref output, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Divides an image by a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to divide by.</param>
		/// <param name="output">The output image.</param>
		public void Divide(Image input, float c, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Checking happens before PrepOutput, so an invalid range never replaces the caller's
			// output.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input.GetPixels(z1+j, t1+i, true));
						// A float divisor keeps its fractional part here, unlike the int overload.
						ip.Divide(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs the not operation on an image.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b2284ea1-43b1-11db-9a08-001111211d25", Name = "Pixel Not", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelNot(Image input, ref Image output)
		{
			// This is the unary operation over the whole image: Span time points and Depth slices,
			// starting at 0.
			PixelNot(input, ref output, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Performs the not operation on an image.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="output">The output image.</param>
		public void PixelNot(Image input, ref Image output, int t, int tLen, int z, int zLen)
		{
			// With only one input, a single CheckImage is enough for the window.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			// The scratch input is sized from the input and the scratch output from the prepared
			// output. They need not share precision.
			using (SVImage tempInput = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput.SetData(input.GetPixels(z1+j, t1+i, true));
						// A bitwise complement of each pixel, computed in the scratch buffer and
						// then copied into the output plane.
						ip.PixelNot(tempInput, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an and on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b2532f30-43b1-11db-8b12-001111211d25", Name = "Pixel And", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelAnd(Image input1, Image input2, ref Image output)
		{
			// Like the other two-image operators, the window comes from input1's extent only.
			PixelAnd(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a pixel and on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void PixelAnd(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both images must cover the window taken from input1 before any plane is processed.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			// input2 gets its own plane offsets, so it is read at z2+j, t2+i and not at input1's
			// indices.
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// A bitwise AND of the two scratch planes. The output plane is replaced as
						// a whole, not merged.
						ip.PixelAnd(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an and on an image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="c">The constant to AND with.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b27e0fc0-43b1-11db-ad05-001111211d25", Name = "Pixel And", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelAnd(Image input1, int c, ref Image output)
		{
			// This is the constant AND entry point over the full image.
			PixelAnd(input1, c, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs an and on an image with a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to AND with.</param>
		/// <param name="output">The output image.</param>
		public void PixelAnd(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			// The constant mask is not checked here. Only the image window is validated.
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// The int mask is applied to every plane in the window with the same
						// value.
						ip.PixelAnd(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an or on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b2a8f04f-43b1-11db-8614-001111211d25", Name = "Pixel Or", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelOr(Image input1, Image input2, ref Image output)
		{
			// The window comes from input1, and CheckImages enforces it on input2.
			PixelOr(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a pixel or on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void PixelOr(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Validation comes before output preparation, so a failed check leaves the output
			// alone.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// A bitwise OR of the paired planes, one plane per (z, t) step.
						ip.PixelOr(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an or on an image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="c">The constant to OR with.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b2d3f7f0-43b1-11db-8d3f-001111211d25", Name = "Pixel Or", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelOr(Image input1, int c, ref Image output)
		{
			// The full range is taken from input1. A null input gives zero lengths.
			PixelOr(input1, c, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs an or on an image with a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to OR with.</param>
		/// <param name="output">The output image.</param>
		public void PixelOr(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// The same constant is ORed into every plane.
						ip.PixelOr(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an xor on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b2fed880-43b1-11db-bd13-001111211d25", Name = "Pixel Xor", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelXor(Image input1, Image input2, ref Image output)
		{
			// The window comes from input1 alone.
			PixelXor(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a pixel xor on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void PixelXor(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both inputs are checked for the shared window before the output is touched.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// A bitwise XOR of the paired planes. The scratch output is overwritten on
						// each step.
						ip.PixelXor(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an xor on an image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="c">The constant to XOR with.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b329b90f-43b1-11db-ae05-001111211d25", Name = "Pixel Xor", Group = "Bitwise", Ignore = false),
			Help("bitwiseoperations.html")
		]
		public void PixelXor(Image input1, int c, ref Image output)
		{
			// This is the constant XOR entry point over the whole image.
			PixelXor(input1, c, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs an xor on an image with a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to XOR with.</param>
		/// <param name="output">The output image.</param>
		public void PixelXor(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// XOR with the same constant on every plane. Applying it twice with the
						// same constant gives back the input values.
						ip.PixelXor(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs the not operation on an image.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b35499a1-43b1-11db-ac10-001111211d25", Name = "Logical Not", Group = "Logical", Ignore = false),
			Help("logicaloperations.html")
		]
		public void LogicalNot(Image input, ref Image output)
		{
			// The logical, not bitwise, complement, applied over all time points and depth slices.
			LogicalNot(input, ref output, 0, input?.Span ?? 0, 0, input?.Depth ?? 0);
		}

		/// <summary>
		///		Performs the not operation on an image.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="output">The output image.</param>
		public void LogicalNot(Image input, ref Image output, int t, int tLen, int z, int zLen)
		{
			// This follows the same check, prepare and offset order as the other unary operators.
			CheckImage(input, t, tLen, z, zLen);
			PrepOutput(input, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput = new SVImage(input.Width, input.Height, input.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput.SetData(input.GetPixels(z1+j, t1+i, true));
						// The logical operation is done by ip.LogicalNot, which is separate from
						// ip.PixelNot above.
						ip.LogicalNot(tempInput, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an and operation on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b37fa140-43b1-11db-951e-001111211d25", Name = "Logical And", Group = "Logical", Ignore = false),
			Help("logicaloperations.html")
		]
		public void LogicalAnd(Image input1, Image input2, ref Image output)
		{
			// The window comes from input1. The logical operators share the range rules of the
			// bitwise ones.
			LogicalAnd(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a logical and on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void LogicalAnd(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both images must cover the window before any output plane is written.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// A logical AND of the paired scratch planes.
						ip.LogicalAnd(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an and on an image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="c">The constant to AND with.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b3aa81cf-43b1-11db-981b-001111211d25", Name = "Logical And", Group = "Logical", Ignore = false),
			Help("logicaloperations.html")
		]
		public void LogicalAnd(Image input1, int c, ref Image output)
		{
			// This is the constant logical AND over the full image.
			LogicalAnd(input1, c, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs an and on an image with a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to AND with.</param>
		/// <param name="output">The output image.</param>
		public void LogicalAnd(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Only the image is range-checked. The int constant is passed through as given.
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// The same constant is used for every plane in the window.
						ip.LogicalAnd(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}

		}

		/// <summary>
		///		Performs an or on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b3d5625e-43b1-11db-8730-001111211d25", Name = "Logical Or", Group = "Logical", Ignore = false),
			Help("logicaloperations.html")
		]
		public void LogicalOr(Image input1, Image input2, ref Image output)
		{
			// The window comes from input1's Span and Depth.
			LogicalOr(input1, input2, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a logical or on two images.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="input2">The second input image.</param>
		/// <param name="output">The output image.</param>
		public void LogicalOr(Image input1, Image input2, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Both inputs are checked before PrepOutput can replace the output.
			CheckImages(input1, input2, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int t2, z2;
			GetOffsets(input2, t, tLen, z, zLen, out t2, out z2);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempInput2 = new SVImage(input2.Width, input2.Height, input2.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						tempInput2.SetData(input2.GetPixels(z2+j, t2+i, true));
						// A logical OR of the paired planes, written out one plane at a time.
						ip.LogicalOr(tempInput1, tempInput2, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs an or on an image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="c">The constant to OR with.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b40042f0-43b1-11db-8f2e-001111211d25", Name = "Logical Or", Group = "Logical", Ignore = false),
			Help("logicaloperations.html")
		]
		public void LogicalOr(Image input1, int c, ref Image output)
		{
			// This is the constant logical OR over the whole image.
			LogicalOr(input1, c, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs an or on an image with a constant.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="c">The constant to OR with.</param>
		/// <param name="output">The output image.</param>
		public void LogicalOr(Image input1, int c, ref Image output, int t, int tLen, int z, int zLen)
		{
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// The constant is applied to each plane in depth-major order.
						ip.LogicalOr(tempInput1, c, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs a left shift on the given image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="bitCount">The number of bits to shift by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b42b4a91-43b1-11db-9034-001111211d25", Name = "Left Shift", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void LeftShift(Image input1, int bitCount, ref Image output)
		{
			// The shift runs over the full image. bitCount is passed unchanged, with no range
			// check here.
			LeftShift(input1, bitCount, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}

		/// <summary>
		///		Performs a left shift on the given image.
		/// </summary>
		/// <param name="input1">The input image.</param>
		/// <param name="bitCount">The number of bits to shift by.</param>
		/// <param name="output">The output image.</param>
		public void LeftShift(Image input1, int bitCount, ref Image output, int t, int tLen, int z, int zLen)
		{
			// Only the image window is validated. The bit count is left to ip.LeftShift.
			CheckImage(input1, t, tLen, z, zLen);
			PrepOutput(input1, ref output, t, tLen, z, zLen);

			int t1, z1;
			GetOffsets(input1, t, tLen, z, zLen, out t1, out z1);
			int tOut, zOut;
			GetOffsets(output, t, tLen, z, zLen, out tOut, out zOut);

			using (SVImage tempInput1 = new SVImage(input1.Width, input1.Height, input1.Precision))
			using (SVImage tempOutput = new SVImage(output.Width, output.Height, output.Precision))
			{
				for (int j = 0; j < zLen; j++)
				{
					for (int i = 0; i < tLen; i++)
					{
						tempInput1.SetData(input1.GetPixels(z1+j, t1+i, true));
						// Each plane is shifted by the same bitCount, and the result takes the
						// precision of the prepared output.
						ip.LeftShift(tempInput1, bitCount, tempOutput);
						output.SetPixels(zOut+j, tOut+i, tempOutput.GetData());
					}
				}
			}
		}

		/// <summary>
		///		Performs a right shift on the given image.
		/// </summary>
		/// <param name="input1">The first input image.</param>
		/// <param name="bitCount">The number of bits to shift by.</param>
		/// <param name="output">The output image.</param>
		[
			Operator("b4562b21-43b1-11db-a637-001111211d25", Name = "Right Shift", Group = "Arithmetic", Ignore = false),
			Help("arithmeticoperations.html")
		]
		public void RightShift(Image input1, int bitCount, ref Image output)
		{
			// The full range comes from input1: time from 0 for Span points and depth from 0 for
			// Depth slices.
			RightShift(input1, bitCount, ref output, 0, input1?.Span ?? 0, 0, input1?.Depth ?? 0);
		}
	}
}
