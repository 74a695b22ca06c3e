/*
 * Exposes morphological and filtering image operations as methods on the partial class
 * FendevoRowWiseProcessor, each tagged with Operator, Help and Input attributes that give it an
 * identifier string, display name, group, help page and parameter bounds. Each method follows one
 * path: it wraps the Image input and the Image output through FENDEVOManagedInterface, as
 * SVRowWiseImage or SVImage, then forwards both wrappers with its arguments to the class member
 * ip, to SVImageProcessor.Default or to AlgInterface_m.SVCellAlgInterfaceWrapper. No method
 * returns a value or reassigns output, so results come only from what the forwarded call writes
 * through the output wrapper. The four Disc operations are the only ones that check anything
 * first; they decline when the two images differ in Precision.
 */
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using FENDEVO;
using DravoNia.Utility;
using DravoNia.Imaging;

namespace DravoNia.Imaging.Processors
{
	public partial class FendevoRowWiseProcessor : OperatorBound
	{
		#region Morphological
		#region With Kernel
		/// <summary>
		/// Size-only Open: kernelSize carries MinValue 1 and MaxValue 0 on its Input attribute, and
		/// the upper limit is left to the Description entry, which this method never reads. The
		/// method does no range check of its own and passes kernelSize to ip.Open unchanged.
		/// </summary>
		[Operator("b637bc5e-43b1-11db-b920-001111211d25", Name = "Open", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Open(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			// Both wrappers exist before the call. The output wrapper comes from the caller's
			// output image, and the result lands there, because the ref parameter itself is never
			// assigned in this method.
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			// Argument order is input wrapper, size, output wrapper, and the same order holds for
			// every ip call in this file.
			ip.Open(svInput, kernelSize, svOutput);
		}

		// skipping as this is not useful for operator world
		[Operator("b669c8de-43b1-11db-9d1c-001111211d25", Name = "Close", Group = "Morphological", Ignore = true)]
		[Help("morphologicaloperations.html")]
		public void Close(Image input, SVKernel kernel, ref Image output)
		{
			// This Close takes a ready-made SVKernel instead of a size and passes it through as it
			// is. Its attribute sets Ignore = true, while the two size-based Close overloads below
			// set Ignore = false.
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Close(svInput, kernel, svOutput);
		}

		/// <summary>
		/// Rectangular Close: width and height are bounded separately, each with MinValue 1, and
		/// are forwarded width first. A request of 5 by 3 reaches ip.Close as (svInput, 5, 3,
		/// svOutput). Both are plain ints, so a swapped pair would not be caught here.
		/// </summary>
		[Operator("b6971a6e-43b1-11db-ba2d-001111211d25", Name = "Close", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Close(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelHeight, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Close(svInput, kernelWidth, kernelHeight, svOutput);
		}

		/// <summary>
		/// Single-size Close. It differs from the overload above only in passing one kernelSize, so
		/// C# overload resolution picks the three-argument ip.Close.
		/// </summary>
		[Operator("b6c46c00-43b1-11db-882f-001111211d25", Name = "Close", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Close(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			// Unlike the Disc operations further down, this method calls ip without comparing
			// input and output Precision.
			ip.Close(svInput, kernelSize, svOutput);
        }

        /// <summary>
        /// All four diagonal operations have the same shape: one kernelSize, row-wise wrappers, no
        /// Precision check, and a call to the ip method of the same name. Only the method name
        /// tells dilate from erode and up from down.
        /// </summary>
        [Operator("b6ef4c8f-43b1-11db-8836-001111211d25", Name = "Dilate Diagonal Up", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void DilateDiagUp(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			// The direction is chosen purely by which ip method is called. kernelSize reaches it
			// unchanged.
			ip.DilateDiagUp(svInput, kernelSize, svOutput);
		}

		/// <summary>
		/// The downward counterpart of DilateDiagUp. Its parameters, bounds and wrappers are
		/// identical.
		/// </summary>
		[Operator("b71a2d21-43b1-11db-9a2a-001111211d25", Name = "Dilate Diagonal Down", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void DilateDiagDown(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.DilateDiagDown(svInput, kernelSize, svOutput);
        }

        /// <summary>
        /// The erode counterpart of DilateDiagUp, with the same single-size contract.
        /// </summary>
        [Operator("b74534c0-43b1-11db-8b26-001111211d25", Name = "Erode Diagonal Up", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void ErodeDiagUp(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.ErodeDiagUp(svInput, kernelSize, svOutput);
		}

		/// <summary>
		/// The downward erode. It follows the same conversion-then-call sequence as the other three
		/// diagonal operations.
		/// </summary>
		[Operator("b7701551-43b1-11db-a239-001111211d25", Name = "Erode Diagonal Down", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void ErodeDiagDown(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.ErodeDiagDown(svInput, kernelSize, svOutput);
        }

        /// <summary>
        /// The Disc operations add a guard that the other kernel operations lack. If
        /// input.Precision and output.Precision differ, the method warns and leaves output
        /// untouched. For example, an input and an output with unequal Precision values stop at the
        /// check below.
        /// </summary>
        [Operator("b79af5de-43b1-11db-9a0d-001111211d25", Name = "Dilate Disc", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void DilateDisc(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
        {
            // The comparison runs before any wrapper is created, so a mismatch costs no conversion
            // and ip is never reached.
            if (input.Precision != output.Precision)
            {
                // WarningWithDialog reports the refusal, and the method then returns normally.
                // Callers get no exception and cannot tell from the return that output was not
                // written.
                Msg.WarningWithDialog("Dilate Disc doesn't work on differing depthed images and wasn't applied.");
                return;
            }

			// This point is reached only with matching Precision, which is the condition
			// ip.DilateDisc is called under.
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

            ip.DilateDisc(svInput, kernelSize, svOutput); 
        }

        /// <summary>
        /// Same guard-then-call structure as DilateDisc. Only the dialog text and the ip method
        /// differ.
        /// </summary>
        [Operator("b7c5d670-43b1-11db-8607-001111211d25", Name = "Erode Disc", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void ErodeDisc(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
        {
            // Equal Precision is required before ErodeDisc is reached. An unequal pair returns
            // early after the dialog.
            if (input.Precision != output.Precision)
            {
                Msg.WarningWithDialog("Erode Disc only works when the images are the same depth.");
                return;
            }

			// The wrappers are built only after the Precision check has passed.
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

            ip.ErodeDisc(svInput, kernelSize, svOutput);
        }

        /// <summary>
        /// OpenDisc keeps the same Precision guard. The plain Open above, by contrast, has none.
        /// </summary>
        [Operator("b7f0de0f-43b1-11db-bc14-001111211d25", Name = "Open Disc", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void OpenDisc(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
		{
            // A mismatch ends the method here, and output keeps whatever content it already had.
            if (input.Precision != output.Precision)
            {
                Msg.WarningWithDialog("Open Disc only works when the images are the same depth.");
                return;
            }

			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.OpenDisc(svInput, kernelSize, svOutput); 
        }

        /// <summary>
        /// CloseDisc is the last of the four guarded Disc operations. Its size-only signature
        /// matches the other three.
        /// </summary>
        [Operator("b81bbea1-43b1-11db-8223-001111211d25", Name = "Close Disc", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
        public void CloseDisc(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output)
        {
            // The Precision comparison must stay ahead of the wrapper creation, or ip.CloseDisc
            // would be called on images of differing Precision.
            if (input.Precision != output.Precision)
            {
                Msg.WarningWithDialog("Close Disc only works when the images are the same depth.");
                return;
            }

            SVRowWiseImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

            ip.CloseDisc(svInput, kernelSize, svOutput); 
        }
		#endregion

		#region Predefined
		/// <summary>
		/// The predefined 3x3 operations take no size or kernel parameter. The operator exposes
		/// only the two images, and the variant is fixed by which ip method is called (Up, Down or
		/// Center).
		/// </summary>
		[Operator("b8717fc0-43b1-11db-a63d-001111211d25", Name = "Dilate 3x3 Up", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Dilate3x3Up(Image input, ref Image output)
		{
			// The conversion sequence is the same as in the kernel-based operations, with only two
			// arguments reaching ip.
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Dilate3x3Up(svInput, svOutput);
        }

        /// <summary>
        /// The downward 3x3 dilate, with the same two-image contract as Dilate3x3Up.
        /// </summary>
        [Operator("b89c875e-43b1-11db-9b16-001111211d25", Name = "Dilate 3x3 Down", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Dilate3x3Down(Image input, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Dilate3x3Down(svInput, svOutput);
        }

		/// <summary>
		/// The centred 3x3 dilate. It still goes through row-wise wrappers, like the rest of the
		/// predefined group.
		/// </summary>
		[Operator("b8c767f0-43b1-11db-840d-001111211d25", Name = "Dilate 3x3 Center", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Dilate3x3Center(Image input, ref Image output)
		{

			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Dilate3x3Center(svInput, svOutput);
        }

		/// <summary>
		/// The erode counterparts of the three 3x3 dilates start here, with the same parameterless
		/// contract.
		/// </summary>
		[Operator("b8f24880-43b1-11db-ba2e-001111211d25", Name = "Erode 3x3 Up", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Erode3x3Up(Image input, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Erode3x3Up(svInput, svOutput);
        }

        /// <summary>
        /// The downward 3x3 erode. It performs no checks before the call.
        /// </summary>
        [Operator("b91d2911-43b1-11db-ad3e-001111211d25", Name = "Erode 3x3 Down", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Erode3x3Down(Image input, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Erode3x3Down(svInput, svOutput);
        }

        /// <summary>
        /// The centred 3x3 erode, which is the last of the six predefined operations.
        /// </summary>
        [Operator("b94809a1-43b1-11db-b039-001111211d25", Name = "Erode 3x3 Center", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void Erode3x3Center(Image input, ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Erode3x3Center(svInput, svOutput);
		}
		#endregion

		#region Angular
		/// <summary>
		/// The angular operations switch from GetSVRowWiseImage to GetSVImage wrappers, because the
		/// ip overloads they call take SVImage values. angleInRadians is bounded to -3.2..3.2 with
		/// a default of 0.0. That range just covers a half turn either way, since pi is about
		/// 3.1416, so 1.5708 asks for a quarter turn.
		/// </summary>
		[Operator("b9731140-43b1-11db-9904-001111211d25", Name = "Angular Dilate", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void AngularDilate(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelHeight, [Input(MinValue = -3.2, MaxValue = 3.2, DefaultValue = 0.0)] float angleInRadians, ref Image output)
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			// Arguments go width, height, angle, output. The angle is passed as a float without
			// any normalisation, so only the Input bounds limit it.
			ip.AngularDilate(svInput, kernelWidth, kernelHeight, angleInRadians, svOutput);
		}

		/// <summary>
		/// Same contract as AngularDilate. Listing Help before Operator changes neither attribute.
		/// </summary>
		[Help("morphologicaloperations.html")]
		[Operator("b99df1cf-43b1-11db-9c20-001111211d25", Name = "Angular Erode", Group = "Morphological", Ignore = false)]
		public void AngularErode(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelHeight, [Input(MinValue = -3.2, MaxValue = 3.2, DefaultValue = 0.0)] float angleInRadians, ref Image output)
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			ip.AngularErode(svInput, kernelWidth, kernelHeight, angleInRadians, svOutput);
		}

		/// <summary>
		/// AngularOpen shares the width, height and angle bounds of the other angular operations,
		/// and its body follows the same wrap-then-call pattern.
		/// </summary>
		[Operator("b9c8d261-43b1-11db-8f2d-001111211d25", Name = "Angular Open", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void AngularOpen(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelHeight, [Input(MinValue = -3.2, MaxValue = 3.2, DefaultValue = 0.0)] float angleInRadians, ref Image output)
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			ip.AngularOpen(svInput, kernelWidth, kernelHeight, angleInRadians, svOutput);
		}

		/// <summary>
		/// AngularClose completes the angular group, with no Precision guard unlike the Disc
		/// operations.
		/// </summary>
		[Operator("b9f3b2f0-43b1-11db-af34-001111211d25", Name = "Angular Close", Group = "Morphological", Ignore = false)]
		[Help("morphologicaloperations.html")]
		public void AngularClose(Image input, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MinValue = 1, MaxValue = 0, Description = "#MaxValue=+0:m")] int kernelHeight, [Input(MinValue = -3.2, MaxValue = 3.2, DefaultValue = 0.0)] float angleInRadians, ref Image output)
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			ip.AngularClose(svInput, kernelWidth, kernelHeight, angleInRadians, svOutput);

        }
        #endregion

        /// <summary>
        /// This operation sits in the Filtering group with SupportOnly = true and bypasses ip,
        /// calling AlgInterface_m.SVCellAlgInterfaceWrapper directly. The signature puts output
        /// before the radii, while the call puts both images first and then xRadius and yRadius,
        /// each at least 1.
        /// </summary>
        [Operator("bdc6934a-9264-4bfa-8935-aabb779acd94", Name = "Morphological Gradient Filter", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void MorphologicalGradientFilter(Image input, ref Image output, [Input(MinValue = 1)] int xRadius, [Input(MinValue = 1)] int yRadius)
        {
            SVImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVImage(input);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            // For xRadius 2 and yRadius 1, the call receives (svInput, svOutput, 2, 1), so the x
            // radius always comes first.
            AlgInterface_m.SVCellAlgInterfaceWrapper.MorphologicalGradient2D(svInput, svOutput, xRadius, yRadius);
        }
        /// <summary>
        /// foregroundValue has a lower bound of 0 and no declared upper bound. A value past the
        /// image's pixel range is therefore not rejected here and reaches BinaryContourFilter
        /// unchanged as its third argument.
        /// </summary>
        [Operator("be00ec02-5814-4b67-9602-0672e8aaf7dd", Name = "Binary Contour Filter", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void BinaryContourFilter(Image input, ref Image output, [Input(MinValue = 0)] int foregroundValue)
        {
            SVImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVImage(input);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            AlgInterface_m.SVCellAlgInterfaceWrapper.BinaryContourFilter(svInput, svOutput, foregroundValue);
        }

        /// <summary>
        /// The operator is exposed as Zero Crossing Filter while the method is named
        /// ZeroEdgeDetectionFilter. The attribute name is what the operator shows, and the call
        /// takes only the two images.
        /// </summary>
        [Operator("8277c8b1-9152-454f-b9b9-e9cfdb24068d", Name = "Zero Crossing Filter", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void ZeroEdgeDetectionFilter(Image input, ref Image output)
        {
            SVImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVImage(input);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            AlgInterface_m.SVCellAlgInterfaceWrapper.ZeroCrossFilter(svInput, svOutput);
        }
		#endregion

		#region Filtering
		/// <summary>
		/// The attribute sets Ignore = true and SupportOnly = true. ciplKernelId is an integer
		/// passed straight to ip.GaussianFilter without any lookup or check in this method.
		/// </summary>
		[Operator("ba1eba91-43b1-11db-a426-001111211d25", Name = "Gaussian Filter", Group = "Filtering", Ignore = true, SupportOnly = true)]
		public void GaussianFilter(Image input, int ciplKernelId, ref Image output)
        {
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.GaussianFilter(svInput, ciplKernelId, svOutput); 
        }

		/// <summary>
		/// Also flagged Ignore = true. The caller supplies the SVKernel, and it goes to
		/// ip.LaplacianFilter between the two row-wise wrappers.
		/// </summary>
		[Operator("ba499b1e-43b1-11db-872a-001111211d25", Name = "Laplacian Filter", Group = "Filtering", Ignore = true, SupportOnly = true)]
		public void LaplacianFilter(Image input, SVKernel kernel, ref Image output)
        {
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.LaplacianFilter(svInput, kernel, svOutput); 
        }

		/// <summary>
		/// A general convolution with a caller-built SVKernel, flagged Ignore = true like the other
		/// kernel-object operations in this file.
		/// </summary>
		[Operator("ba747bb0-43b1-11db-a002-001111211d25", Name = "Convolve 2D", Group = "Filtering", Ignore = true, SupportOnly = true)]
		public void Convolve2D(Image input, SVKernel kernel,ref Image output)
        {
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.Convolve2D(svInput, kernel, svOutput); 
        }

        /// <summary>
        /// Both Average Filter overloads use SVImage wrappers and SVImageProcessor.Default rather
        /// than ip. kernelWidth and kernelHeight carry MaxValue = -1 and no MinValue, so nothing in
        /// the attributes shown sets a lower bound.
        /// </summary>
        [Help("filteringoperations.html")]
		[Operator("ba9f5c40-43b1-11db-af28-001111211d25", Name = "Average Filter", Group = "Filtering", Ignore = false)]
		public void AverageFilter(Image input, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelHeight,ref Image output) 
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			// Width comes before height, mirroring the rectangular Close call above.
			SVImageProcessor.Default.AverageFilter(svInput, kernelWidth, kernelHeight, svOutput);
		}

		/// <summary>
		/// This overload shares the display name Average Filter with the one above. The two are
		/// told apart by their identifier strings and parameter lists, and this one takes a single
		/// kernelSize.
		/// </summary>
		[Help("filteringoperations.html")]
		[Operator("89644be0-a596-11da-821d-001111211d25", Name = "Average Filter", Group = "Filtering", Ignore = false)]
		public void AverageFilter(Image input, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelSize, ref Image output) 
		{
			SVImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVImage(input);
			svOutput = FENDEVOManagedInterface.GetSVImage(output);

			SVImageProcessor.Default.AverageFilter(svInput, kernelSize, svOutput);
        }

		/// <summary>
		/// Binomial Filter goes back to row-wise wrappers and ip, with the same width-then-height
		/// order and MaxValue = -1 bounds as Average Filter.
		/// </summary>
		[Help("filteringoperations.html")]
		[Operator("baca63e1-43b1-11db-a630-001111211d25", Name = "Binomial Filter", Group = "Filtering", Ignore = false)]
		public void BinomialFilter(Image input, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelWidth, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelHeight,ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.BinomialFilter(svInput, kernelWidth, kernelHeight, svOutput); 
        }

		/// <summary>
		/// The single-size Binomial overload, chosen by C# overload resolution on the
		/// ip.BinomialFilter call with one int.
		/// </summary>
		[Help("filteringoperations.html")]
		[Operator("898f2c70-a596-11da-be22-001111211d25", Name = "Binomial Filter", Group = "Filtering", Ignore = false)]
		public void BinomialFilter(Image input, [Input(MaxValue = -1, Description = "#MaxValue=+0:m")] int kernelSize,ref Image output)
		{
			SVRowWiseImage svInput, svOutput;
			svInput = FENDEVOManagedInterface.GetSVRowWiseImage(input);
			svOutput = FENDEVOManagedInterface.GetSVRowWiseImage(output);

			ip.BinomialFilter(svInput, kernelSize, svOutput); 
        }

        #region ITK Filters

        #region Segmentation

		/// <summary>
        /// This filter refers to the Watershed filter in ITK:
        /// http://www.itk.org/Doxygen/html/classitk_1_1WatershedImageFilter.html
        /// See Wikipedia for material on the watershed technique: http://en.wikipedia.org/wiki/Watershed_(image_processing)
        /// </summary>
        [Operator("d2d27e77-998f-4664-96d0-bf25d38ef63a", Name = "Watersheds Filter (ITK)", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void WatershedsFilter(Image input, Image marker, ref Image output)
        {
            // Three wrappers are needed here because the marker image is a second input.
            SVImage svInput, svMarker, svOutput;

            svInput = FENDEVOManagedInterface.GetSVImage(input);
            // The marker is converted with the same GetSVImage call as the other images. It goes
            // in the middle position of Watersheds, between the input and the output.
            svMarker = FENDEVOManagedInterface.GetSVImage(marker);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            AlgInterface_m.SVCellAlgInterfaceWrapper.Watersheds(svInput, svMarker, svOutput);
        }

        #endregion


        #region Anisotropic Diffusion
        /// <summary>
        /// Performs anisotropic diffusion on a grayscale image. 
        /// Anisotropic diffusion filtering is a simple tool for denoising and 
        /// smoothing. It is able to eliminate noise while preserving edges within an 
        /// image as well as possibly sharpen edges.
        /// 
        /// For more information refer to itk::gradient anisotropic diffusion image filter
        /// http://www.itk.org/Doxygen/html/classitk_1_1GradientAnisotropicDiffusionImageFilter.html
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="numberOfIterations">Number of iterations controls in the total amount of smoothing. This parameter is typically hand-tuned for a specific application</param>
        /// <param name="timeStep">Timestep must be less than or equal to 0.125</param>
        /// <param name="conductanceParameter">Control sensitivity of the conductance term to edges and noise in data. This parameter must be tuned according to the variations one wants to preserve in the data.</param>
        /// <param name="output">Output image</param>
        [Operator("09cb7605-1b64-4f69-a57f-3e6437e8e25e", Name = "AnisotropicDiffusionFilter", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void AnisotropicDiffusionFilter(Image input, [Input(MinValue=1,DefaultValue=5, Description="Number of iterations")] int numberOfIterations, [Input(MinValue=0,DefaultValue=0.125, Description="Time step")]float timeStep, [Input(MinValue=0,DefaultValue=1, Description="Conductance Parameter")]int conductanceParameter, ref Image output)
        {
            // Only a lower bound of 0 is declared for timeStep, together with its default of
            // 0.125. The attribute places no cap on the step, so any limit must come from the
            // caller or the callee. conductanceParameter is an int, so fractional conductance
            // values cannot be expressed through this operator.
            SVImage svinput, svoutput;
            svinput = FENDEVOManagedInterface.GetSVImage(input);
            svoutput = FENDEVOManagedInterface.GetSVImage(output);

            // The order here is input, iterations, time step, conductance, output. Output comes
            // last, unlike the Median and Mean calls below, where it comes second.
            AlgInterface_m.SVCellAlgInterfaceWrapper.ITKGradientAnisotropicDiffusionImageFilter(svinput, numberOfIterations, timeStep, conductanceParameter, svoutput);
        }
        #endregion

        #region Median 2D Filter
        /// <summary>
        /// Applies median filtering on an input image using a elliptical kernel.
        /// For more information refer to itk::median filter
        /// http://www.itk.org/Doxygen/html/classitk_1_1MedianImageFilter.html#_details
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="xKernalRadius">Radius of the filter window in x </param>
        /// <param name="yKernalRadius">Radius of the filter window in y </param>
        /// <param name="output">Output image</param>
        [Operator("bd5c5266-ea68-4c1c-9c29-2b85e262941e", Name = "Median Filter 2D", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void MedianFilter(Image input,[Input(MinValue=0,DefaultValue=1)] int xKernalRadius, [Input(MinValue = 0, DefaultValue = 1)] int yKernalRadius, ref Image output)
        {
            // Both radii have MinValue 0 and default to 1, so one axis may be zero. For example, x
            // 2 with y 0 is accepted by the attributes and forwarded as such.
            SVImage svinput, svoutput;

            svinput = FENDEVOManagedInterface.GetSVImage(input);
            svoutput = FENDEVOManagedInterface.GetSVImage(output);

            // Images first, then the x radius and the y radius, which is the same layout as the
            // morphological gradient call.
            AlgInterface_m.SVCellAlgInterfaceWrapper.MedianFilter2D(svinput, svoutput, xKernalRadius, yKernalRadius);
        }
        #endregion

        #region Mean Filter 2D
        /// <summary>
        /// This filter refers to the mean filter in ITK:
        /// http://www.itk.org/Doxygen/html/classitk_1_1MeanImageFilter.html
        /// </summary>
        /// <param name="input">Input image</param>        
        /// <param name="xKernalRadius">Radius of the filter window in x</param>
        /// <param name="yKernalRadius">Radius of the filter window in y</param>
        /// <param name="output">Output image</param>
        [Operator("7f9b805c-8281-4e6a-8295-6a5068f5d59c", Name = "Mean Filter 2D", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void MeanFilter(Image input, [Input(MinValue = 0, DefaultValue = 1)]int xKernalRadius, [Input(MinValue = 0, DefaultValue = 1)] int yKernalRadius, ref Image output)
        {
            // The Mean filter mirrors the Median filter's bounds and defaults, 0 minimum and 1
            // default per axis.
            SVImage svinput, svoutput;

            svinput = FENDEVOManagedInterface.GetSVImage(input);
            svoutput = FENDEVOManagedInterface.GetSVImage(output);

            // Only the wrapper method differs from MedianFilter. The argument layout is identical.
            AlgInterface_m.SVCellAlgInterfaceWrapper.MeanFilter2D(svinput, svoutput, xKernalRadius, yKernalRadius);
        }
        #endregion

        #region Image Invert
        /// <summary>
        /// This filter refers to the invert function in OpenCV.
        /// Computes ~src or 1-src elements for each pixel.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="output">Output image</param>
        [Operator("374d980c-277c-42a5-9157-d6b1b9304abf", Name = "Invert", Group = "Image", Ignore = false, SupportOnly = true)]
        public void InvertFilter(Image input, ref Image output)
        {
            // Invert takes no parameters beyond the two images. Its attribute places it in the
            // Image group rather than Filtering.
            SVImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVImage(input);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            AlgInterface_m.SVCellAlgInterfaceWrapper.Invert(svInput, svOutput);
        }
        #endregion

        #region 2D Laplacian Sharpening
        /// <summary>
        /// Uses a laplacian filter to sharpen 2D images. The laplacian image is scaled to [-255, 255] and 
        /// its absolute is added to the original image.
        /// 
        /// Uses the following itk functions:
        /// http://www.itk.org/Doxygen/html/classitk_1_1RescaleIntensityImageFilter.html
        /// http://www.itk.org/Doxygen/html/classitk_1_1LaplacianImageFilter.html
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="output">Output image</param>
        [Operator("1f158511-e526-43cf-a90b-033edfcb4891", Name = "Laplacian Sharpening 2D", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void LaplacianSharpening(Image input, ref Image output)
        {
            // This method takes no tuning parameters, so whatever scaling is applied is fixed
            // inside ITKLaplacianSharpening2D.
            SVImage svInput, svOutput;
            svInput = FENDEVOManagedInterface.GetSVImage(input);
            svOutput = FENDEVOManagedInterface.GetSVImage(output);

            AlgInterface_m.SVCellAlgInterfaceWrapper.ITKLaplacianSharpening2D(svInput, svOutput);
        }
        #endregion

        #region Sigmoid Filter
        /// <summary>
        /// This operator applies the sigmoid filter to each pixel in an input image. Input images must be 1-channel, 8-bit.
        /// This filter refers to the SigmoidImageFilter in ITK:
        /// http://www.itk.org/Doxygen/html/classitk_1_1SigmoidImageFilter.html#_details
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="alpha">Controls the width of the sigmoid (use positive alpha > 0 for plateau range)[min = 1, max = 250, default = 10]</param>
        /// <param name="beta">Threshold level below which the output intensity will be zero or clears regular grayscale images [min = 1, max = 250, default = 120]</param>
        /// <param name="max">Output image above which the output intensity will be max [min = 0, max = 255, default = 240]</param>
        /// <param name="min">Output image below which the output image will be zero [min = 0, max = 255, default = 10]</param>
        /// <param name="output">Output image</param>
        [Operator("4748edc3-7875-4fb8-979b-a94c57184897", Name = "Sigmoid Filter (8Bit Only)", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void SigmoidFilter(Image input, [Input(MinValue = 1, DefaultValue = 10, MaxValue = 250)] int alpha, [Input(MinValue = 1, DefaultValue = 120, MaxValue = 250)] int beta, [Input(MinValue = 0, DefaultValue = 240, MaxValue = 255)] int max, [Input(MinValue = 0, DefaultValue = 10, MaxValue = 255)] int min, ref Image output)
        {
            // The bounds come only from the Input attributes: alpha and beta 1 to 250, max and min
            // 0 to 255. Nothing here requires min to be below max. With the defaults, the call
            // receives alpha 10, beta 120, max 240 and min 10.
            SVImage input1, output1;

            input1 = FENDEVOManagedInterface.GetSVImage(input);
            output1 = FENDEVOManagedInterface.GetSVImage(output);

            // max is passed before min, matching the method's own parameter order. Because both
            // are ints, a swap at this call would go unnoticed.
            AlgInterface_m.SVCellAlgInterfaceWrapper.SigmoidFilteration(input1, output1, alpha, beta, max, min);
        }
        #endregion

        #region Otsu Threshold Filter
        /// <summary>
        /// This filter refers to the OtsuThreshold function in ITK
        /// http://www.itk.org/Doxygen/html/classitk_1_1OtsuThresholdImageFilter.html
        /// http://www.itk.org/Doxygen/html/classitk_1_1OtsuThresholdImageCalculator.html
        /// </summary>
        /// <param name="input">Input image on which to apply the otsuthreshold filter</param>
        /// <param name="output">Output image after applying the threshold filter</param>
        [Operator("553952dc-4ef9-4349-9874-34ab057c40c7", Name = "Otsu Threshold Filter", Group = "Filtering", Ignore = false, SupportOnly = true)]
        public void OtsuThresholdingFilter(Image input,  ref Image output)
        {
            // No threshold argument is taken. Any threshold applied is worked out inside
            // OtsuThresholdFilter from input1.
            SVImage input1, output1;

            input1 = FENDEVOManagedInterface.GetSVImage(input);
            output1 = FENDEVOManagedInterface.GetSVImage(output);

            // The result is written through output1, like the other wrapper calls, and the method
            // returns nothing.
            AlgInterface_m.SVCellAlgInterfaceWrapper.OtsuThresholdFilter(input1, output1);
        }
        #endregion
        #endregion

		#endregion
    }
}
