/*
 * Exposes the native processor's pixel arithmetic, bitwise and logical operators, morphology,
 * filters, resampling, histograms, normalization, noise and a few detectors on SVRowWiseImage
 * objects. Most methods follow one pattern. They validate the managed images with CheckInput,
 * CheckInputs and CheckOutput, take each image's Native pointer, call the matching member through
 * processorHandle, and turn a false return into a FENDEVOException. Overloads differ either by
 * operand, a constant or a second image, or they forward to a fuller overload, as the
 * square-kernel morphology and filter shortcuts do. Pixel types, value ranges and output
 * allocation are left to the native members.
 */
using DravoNia.Utility;
using System.Runtime.InteropServices;

namespace FENDEVO
{    
    public partial class SVRowWiseImageProcessor
    {
        /// <summary>
        /// Constant overload of Add. The value c and the scheme go to the native Add after the
        /// input pointer. scheme is cast to its int value, so the ArithmeticScheme numbers must
        /// keep matching what the native Add expects.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVRowWiseImage input, int c,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            // The input must be non-null and allocated, or CheckInput throws an ArgumentException
            // before any native code runs.
            CheckInput(input);
            // The output only has to exist. CheckOutput tests for null alone, so an unallocated
            // output passes this point and is handed to native code as it is.
            CheckOutput(output);

            // A false return is the only failure signal from native code. It becomes a
            // FENDEVOException with no further detail, so the cause of the failure is not visible
            // to the caller.
            if (!processorHandle->Add((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Add failed");
        }

        /// <summary>
        /// Two-image Add with a caller-chosen scheme. The scheme-less two-image Add in the main
        /// class file calls the same native member with ArithmeticScheme.Clip fixed.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            // CheckInputs requires both images to be allocated and to have equal Size. A 640x480
            // image added to a 640x481 image therefore fails here with an ArgumentException and
            // never reaches native code.
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Add((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Add failed");
        }

        /// <summary>
        /// Constant counterpart of the two-image Subtract below. c and the int value of scheme are
        /// passed after the input pointer, in the same order as the constant Add.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract(SVRowWiseImage input, int c,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);

            // Same failure handling as Add: a false native return is turned into the generic
            // "Subtract failed" exception.
            if (!processorHandle->Subtract((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Subtract failed");
        }

        /// <summary>
        /// Two-image Subtract with a chosen scheme. Operand order matters: input1 is passed first
        /// and input2 second, exactly as the caller gives them.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            // Both operands must be allocated and equal in Size. The output is only tested for
            // null.
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Subtract((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Subtract failed");
        }

        /// <summary>
        /// Float and int constant overloads of Multiply exist side by side. C# overload resolution
        /// picks the int overload for a literal such as 2 and the float overload for 2f or 1.5f,
        /// and each calls its own native Multiply.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVRowWiseImage input, float c,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Multiply((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Integer constant overload. A fractional factor such as 1.5 cannot reach it and must go
        /// through the float overload above.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVRowWiseImage input, int c,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Multiply((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Pixel-wise product of two equal-sized images. The scheme is passed as its int value, as
        /// in Add and Subtract.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output, ArithmeticScheme scheme)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Multiply((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Divide takes no ArithmeticScheme, unlike Add, Subtract and Multiply. Callers cannot
        /// choose any scheme for division.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVRowWiseImage input, float c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Divide((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// Integer constant overload of Divide. It does not reach a separate native member.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVRowWiseImage input, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            // c is converted to float, so this call reaches the same native Divide as the float
            // overload, and Divide(img, 3, out) behaves like Divide(img, 3f, out). Int values
            // above 16777216 in magnitude may be rounded by the conversion.
            if (!processorHandle->Divide((IpRowWiseImage*)input.Native.ToPointer(), (float)c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// Pixel-wise division of input1 by input2. CheckInputs makes both allocated and of equal
        /// Size; nothing here tests for zero divisors.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            // The same native member name as the constant overloads is used, but it is called with
            // a second image pointer in place of a value.
            if (!processorHandle->Divide((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// logType is cast to int and passed before the constant c, so the LogarithmType enum
        /// values must match what the native ApplyLogarithm expects.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void ApplyLogarithm(SVRowWiseImage input,
                                     LogarithmType logType, float c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ApplyLogarithm((IpRowWiseImage*)input.Native.ToPointer(),(int)logType,c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ApplyLogarithm failed");
        }

        /// <summary>
        /// The constant c is passed unchanged between the input and output pointers. There is no
        /// scheme parameter.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void ApplyExponential(SVRowWiseImage input, float c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ApplyExponential((IpRowWiseImage*)input.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ApplyExponential failed");
        }

        /// <summary>
        /// PixelNot, PixelAnd, PixelOr and PixelXor form the Bitwise group. The Logical group
        /// further down calls different native members for its Not, And and Or.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelNot(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->PixelNot((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelNot failed");
        }

        /// <summary>
        /// Constant overload of PixelAnd. Only input1 is validated, and c is passed as given.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelAnd(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->PixelAnd((IpRowWiseImage*)input1.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelAnd failed");
        }

        /// <summary>
        /// Two-image overload of PixelAnd. CheckInputs requires matching Size, so operands of
        /// different dimensions are rejected in managed code.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelAnd(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->PixelAnd((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelAnd failed");
        }

        /// <summary>
        /// Constant overload of PixelOr. It is checked and called the same way as the constant
        /// PixelAnd.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelOr(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->PixelOr((IpRowWiseImage*)input1.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelOr failed");
        }

        /// <summary>
        /// Two-image overload of PixelOr. Both images must be allocated and equal in Size.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelOr(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->PixelOr((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelOr failed");
        }

        /// <summary>
        /// Constant overload of PixelXor. c is passed unchanged to the native PixelXor.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelXor(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->PixelXor((IpRowWiseImage*)input1.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelXor failed");
        }

        /// <summary>
        /// Two-image overload of PixelXor, validated with CheckInputs like the other two-image
        /// Bitwise methods.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelXor(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->PixelXor((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelXor failed");
        }

        /// <summary>
        /// The Logical group calls the native LogicalNot, LogicalAnd and LogicalOr, which are
        /// separate from the Pixel members above. The choice of group decides which native code
        /// runs.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalNot(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->LogicalNot((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalNot failed");
        }

        /// <summary>
        /// Constant overload of LogicalAnd. Only the single image is validated.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalAnd(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LogicalAnd((IpRowWiseImage*)input1.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalAnd failed");
        }

        /// <summary>
        /// Two-image overload of LogicalAnd. EnhanceSpineSegmentation in the main class file calls
        /// LogicalAnd with the same image as one input and as the output.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalAnd(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->LogicalAnd((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalAnd failed");
        }

        /// <summary>
        /// Constant overload of LogicalOr. Its arguments are in the same order as the constant
        /// LogicalAnd.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalOr(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LogicalOr((IpRowWiseImage*)input1.Native.ToPointer(), c,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalOr failed");
        }

        /// <summary>
        /// Two-image overload of LogicalOr. EnhanceSpineSegmentation in the main class file uses it
        /// to merge its grown mask with the original segmentation.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalOr(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->LogicalOr((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalOr failed");
        }

        /// <summary>
        /// bitCount goes to the native LeftShift without any range test at this layer. Whatever a
        /// negative count or one wider than the pixel type does is decided natively.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void LeftShift(SVRowWiseImage input1, int bitCount,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LeftShift((IpRowWiseImage*)input1.Native.ToPointer(), bitCount,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LeftShift failed");
        }

        /// <summary>
        /// Right-shift counterpart of LeftShift. bitCount is passed unchanged.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void RightShift(SVRowWiseImage input1, int bitCount,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->RightShift((IpRowWiseImage*)input1.Native.ToPointer(), bitCount,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RightShift failed");
        }

        /// <summary>
        /// LeftRotate takes the same arguments as LeftShift but calls its own native member.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void LeftRotate(SVRowWiseImage input1, int bitCount,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LeftRotate((IpRowWiseImage*)input1.Native.ToPointer(), bitCount,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LeftRotate failed");
        }

        /// <summary>
        /// RightRotate, like the other shift and rotate methods, sits in the Arithmetic group
        /// rather than the Bitwise group.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void RightRotate(SVRowWiseImage input1, int bitCount,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->RightRotate((IpRowWiseImage*)input1.Native.ToPointer(), bitCount,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RightRotate failed");
        }

        /// <summary>
        /// Square-kernel shortcut. It forwards to the width and height overload with both set to
        /// kernelSize, so Dilate(img, 5, out) equals Dilate(img, 5, 5, out), and the image checks
        /// run there.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Dilate(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            Dilate(input, kernelSize, kernelSize, output);            
        }

        /// <summary>
        /// A rectangular kernel is given as a width and a height. Both are passed unchanged, with
        /// no odd-size rounding, unlike AverageFilter and BinomialFilter.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Dilate((IpRowWiseImage*)input.Native.ToPointer(), 
                                kernelWidth, kernelHeight,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate failed");
        }

        /// <summary>
        /// Kernel-shaped overload. The SVKernel's native pointer is cast to IplKernel* and passed
        /// between the two images; only the images are validated.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate(SVRowWiseImage input, SVKernel kernel,
                              [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Dilate((IpRowWiseImage*)input.Native.ToPointer(),
                                (IplKernel*)(kernel.Native.ToPointer()),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate failed");
        }

        /// <summary>
        /// Square-kernel shortcut for Erode. It forwards to the width and height overload.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Erode(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            Erode(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Width and height are passed as given to the native Erode.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Erode((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelWidth, kernelHeight,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode failed");
        }

        /// <summary>
        /// Erode with an arbitrary SVKernel, handed to native code as an IplKernel pointer.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode(SVRowWiseImage input, SVKernel kernel,
                              [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Erode((IpRowWiseImage*)input.Native.ToPointer(),
                                (IplKernel*)(kernel.Native.ToPointer()),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode failed");
        }

        /// <summary>
        /// Square-kernel shortcut for Open. Open(img, 3, out) becomes Open(img, 3, 3, out).
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Open(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            Open(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Rectangular Open that calls the native Open member directly rather than chaining this
        /// class's Erode and Dilate wrappers.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Open(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Open((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelWidth, kernelHeight,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Open failed");
        }

        /// <summary>
        /// Kernel-shaped Open. The SVKernel's native pointer is cast to IplKernel*.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Open(SVRowWiseImage input, SVKernel kernel,
                              [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Open((IpRowWiseImage*)input.Native.ToPointer(),
                                (IplKernel*)(kernel.Native.ToPointer()),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Open failed");
        }

        /// <summary>
        /// Square-kernel shortcut for Close, forwarding both sizes.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Close(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            Close(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Rectangular Close. Width and height go unchanged to the native Close.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Close(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Close((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelWidth, kernelHeight,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Close failed");
        }

        /// <summary>
        /// Kernel-shaped Close, with the same pointer handling as the other SVKernel overloads.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Close(SVRowWiseImage input, SVKernel kernel,
                              [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Close((IpRowWiseImage*)input.Native.ToPointer(),
                                (IplKernel*)(kernel.Native.ToPointer()),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Close failed");
        }

        /// <summary>
        /// The diagonal variants take a single kernelSize and no width or height. The kernel shape
        /// belongs to the native member that is chosen.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDiagUp(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->DilateDiagUp((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize, 
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDiagUp failed");
        }

        /// <summary>
        /// DilateDiagDown takes the same arguments as DilateDiagUp but calls its own native member.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDiagDown(SVRowWiseImage input, int kernelSize,
                [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->DilateDiagDown((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDiagDown failed");
        }

        /// <summary>
        /// ErodeDiagUp passes kernelSize between the input and output pointers, like the other
        /// diagonal variants.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDiagUp(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ErodeDiagUp((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDiagUp failed");
        }

        /// <summary>
        /// ErodeDiagDown completes the four diagonal variants, which have identical checks and
        /// error handling.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDiagDown(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ErodeDiagDown((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDiagDown failed");
        }

        /// <summary>
        /// The disc variants also take one kernelSize. The disc shape itself is built by native
        /// code.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDisc(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->DilateDisc((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDisc failed");
        }

        /// <summary>
        /// ErodeDisc takes the same arguments as DilateDisc but calls a different native member.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDisc(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ErodeDisc((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDisc failed");
        }

        /// <summary>
        /// OpenDisc calls a dedicated native OpenDisc rather than composing ErodeDisc and
        /// DilateDisc here.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void OpenDisc(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->OpenDisc((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("OpenDisc failed");
        }

        /// <summary>
        /// CloseDisc calls its own native member in the same way.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void CloseDisc(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->CloseDisc((IpRowWiseImage*)input.Native.ToPointer(),
                                kernelSize,
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("CloseDisc failed");
        }

        /// <summary>
        /// The 3x3 variants take no size at all. The Up, Down and Center suffixes select different
        /// native members with the same argument list.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Up(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Dilate3x3Up((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Up failed");
        }

        /// <summary>
        /// Dilate3x3Down follows the same check-then-call pattern as the other 3x3 variants.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Down(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Dilate3x3Down((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Down failed");
        }

        /// <summary>
        /// Dilate3x3Center is the variant that EnhanceSpineSegmentation in the main class file uses
        /// to grow the initial segmentation.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Center(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Dilate3x3Center((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Center failed");
        }

        /// <summary>
        /// Erode3x3Up is the erosion counterpart of Dilate3x3Up and takes the same two images.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Up(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Erode3x3Up((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Up failed");
        }

        /// <summary>
        /// Erode3x3Down is the erosion counterpart of Dilate3x3Down.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Down(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Erode3x3Down((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Down failed");
        }

        /// <summary>
        /// Erode3x3Center is the erosion counterpart of Dilate3x3Center.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Center(SVRowWiseImage input,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Erode3x3Center((IpRowWiseImage*)input.Native.ToPointer(),
                   (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Center failed");
        }

        /// <summary>
        /// ciplKernelId is an integer passed straight to the native GaussianFilter, not an
        /// SVKernel. Its valid values are defined on the native side.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void GaussianFilter(SVRowWiseImage input, int ciplKernelId,
                      [ResultAttribute]
                        SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->GaussianFilter((IpRowWiseImage*)input.Native.ToPointer(), ciplKernelId,
                                      (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GaussianFilter failed");
        }

        /// <summary>
        /// LaplacianFilter takes an SVKernel and passes its native pointer between the input and
        /// output pointers.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void LaplacianFilter(SVRowWiseImage input, SVKernel kernel,
                       [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            
            if (!processorHandle->LaplacianFilter((IpRowWiseImage*)input.Native.ToPointer(), (IplKernel*)(kernel.Native.ToPointer()),
                                            (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LaplacianFilter failed");
        }

        /// <summary>
        /// Convolve2D passes the kernel's native pointer, cast to IplKernel*, between the two
        /// images.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void Convolve2D(SVRowWiseImage input, SVKernel kernel,
                      [ResultAttribute]
                           SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Convolve2D((IpRowWiseImage*)input.Native.ToPointer(), (IplKernel*)(kernel.Native.ToPointer()),
                                       (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Convolve2D failed");
        }

        /// <summary>
        /// Square shortcut for AverageFilter. GetHSEDFResult in the main class file calls
        /// AverageFilter with equal width and height for its local average.
        /// </summary>
        [GroupAttribute("Filtering")]
        public void AverageFilter(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                                  SVRowWiseImage output)
        {
            AverageFilter(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Rectangular AverageFilter. Both sizes are rounded to odd values below before the native
        /// call.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void AverageFilter(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                                  SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            // Integer division drops the lowest bit and +1 makes the size odd: 4 becomes 5, 5
            // stays 5, and 0 or 1 become 1. An even request therefore grows by one, and any
            // non-negative request yields a kernel with a centre pixel.
            kernelWidth = kernelWidth / 2 * 2 + 1;
            kernelHeight = kernelHeight / 2 * 2 + 1;

            if (!processorHandle->AverageFilter((IpRowWiseImage*)input.Native.ToPointer(), kernelWidth, kernelHeight,
                                        (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AverageFilter failed");
        }

        /// <summary>
        /// Square shortcut that forwards kernelSize as both width and height.
        /// </summary>
        [GroupAttribute("Filtering")]
        public void BinomialFilter(SVRowWiseImage input, int kernelSize,
                      [ResultAttribute]
                                  SVRowWiseImage output)
        {
            BinomialFilter(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Rectangular BinomialFilter. The sizes are rounded to odd values the same way as in
        /// AverageFilter.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void BinomialFilter(SVRowWiseImage input, int kernelWidth, int kernelHeight,
                      [ResultAttribute]
                                  SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            // This is the same rounding as in AverageFilter: 6 becomes 7, 7 stays 7, and 2 becomes
            // 3.
            kernelWidth = kernelWidth / 2 * 2 + 1;
            kernelHeight = kernelHeight / 2 * 2 + 1;

            if (!processorHandle->BinomialFilter((IpRowWiseImage*)input.Native.ToPointer(), kernelWidth, kernelHeight,
                                        (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("BinomialFilter failed");
        }

        /// <summary>
        /// DownSample takes no factor parameter. The scale and the output dimensions are fixed by
        /// the native DownSample.
        /// </summary>
        [GroupAttribute("Multires")]
        public unsafe void DownSample(SVRowWiseImage input,
                      [ResultAttribute]SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->DownSample((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DownSample failed");
        }

        /// <summary>
        /// UpSample is the counterpart of DownSample and also has no factor parameter.
        /// </summary>
        [GroupAttribute("Multires")]
        public unsafe void UpSample(SVRowWiseImage input,
                      [ResultAttribute]SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->UpSample((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("UpSample failed");
        }

        /// <summary>
        /// Masked histogram. CheckInputs requires the mask to be allocated and sized like the
        /// input. result must already wrap a native IpHistogram, because its pointer is passed as
        /// the destination.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVRowWiseImage input,
                            SVRowWiseImage mask, 
                            [ResultAttribute]
                            SVHistogram result,
                            int minVal,
                            int maxVal,
                            float lower,
                            float upper, 
                            [MarshalAs(UnmanagedType.U1)]
                             bool weighted)
        {
            // Validation covers the input and the mask. The range arguments and the weighted flag
            // are passed unchanged.
            CheckInputs(input, mask);

            if (!processorHandle->Histogram((IpRowWiseImage*)input.Native.ToPointer(),
                                        (IpRowWiseImage*)mask.Native.ToPointer(),
                                        (IpHistogram*)result.Native.ToPointer(),
                                        minVal, maxVal,
                                        lower, upper,
                                        weighted))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// Like the masked overload, but an SVRoi's native pointer is inserted right after the
        /// input pointer.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVRowWiseImage input,
                            SVRoi roi,
                            SVRowWiseImage mask,
                            [ResultAttribute]
                            SVHistogram result,
                            int minVal,
                            int maxVal,
                            float lower,
                            float upper,
                            [MarshalAs(UnmanagedType.U1)]
                             bool weighted)
        {
            CheckInputs(input, mask);

            if (!processorHandle->Histogram((IpRowWiseImage*)input.Native.ToPointer(),
                                        (Roi*)roi.Native.ToPointer(),
                                        (IpRowWiseImage*)mask.Native.ToPointer(),
                                        (IpHistogram*)result.Native.ToPointer(),
                                        minVal, maxVal,
                                        lower, upper,
                                        weighted))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// Plain histogram without a mask or ROI. ComputeBimodalThreshold in the main class file
        /// calls this overload with minVal 1, maxVal 0, lower 0f and upper 1f, then reads GetCounts
        /// for its Otsu step.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVRowWiseImage input,
                            [ResultAttribute]
                            SVHistogram result,
                            int minVal,
                            int maxVal,
                            float lower,
                            float upper)
        {
            CheckInput(input);

            if (!processorHandle->Histogram((IpRowWiseImage*)input.Native.ToPointer(),
                                        (IpHistogram*)result.Native.ToPointer(),
                                        minVal, maxVal,
                                        lower, upper))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// ROI-restricted histogram without a mask. Only the input is validated.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVRowWiseImage input,
                            SVRoi roi,
                            [ResultAttribute]
                            SVHistogram result,
                            int minVal,
                            int maxVal,
                            float lower,
                            float upper)
        {
            CheckInput(input);

            if (!processorHandle->Histogram((IpRowWiseImage*)input.Native.ToPointer(),
                                        (Roi*)roi.Native.ToPointer(),
                                        (IpHistogram*)result.Native.ToPointer(),
                                        minVal, maxVal,
                                        lower, upper))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// numDataPoints is passed between the input and output pointers. The overload below leaves
        /// it out entirely.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void HistogramEqualize(SVRowWiseImage input, int numDataPoints,
                            [ResultAttribute]
                                       SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->HistogramEqualize((IpRowWiseImage*)input.Native.ToPointer(),
                                            numDataPoints, (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }

        /// <summary>
        /// This overload omits numDataPoints. It calls a native HistogramEqualize that takes only
        /// the two images.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void HistogramEqualize(SVRowWiseImage input,
                            [ResultAttribute]
                            SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->HistogramEqualize((IpRowWiseImage*)input.Native.ToPointer(), 
                (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }

        /// <summary>
        /// HistogramNormalization2nd takes only an input and an output and adds no parameters at
        /// this layer.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void HistogramNormalization2nd(SVRowWiseImage input,
                            [ResultAttribute]
                            SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->HistogramNormalization2nd((IpRowWiseImage*)input.Native.ToPointer(), 
                (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramNormalization2nd failed");
        }

        /// <summary>
        /// Writes a thresholded image. The fixed extra arguments null, 0, 255 and -1 cannot be
        /// changed through this wrapper. ComputeBimodalThreshold in the main class file instead
        /// returns a threshold value computed in managed code.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void BimodalThreshold(SVRowWiseImage input,
                            [ResultAttribute]
                            SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->BimodalThreshold((IpRowWiseImage*)input.Native.ToPointer(),
                                       (IpRowWiseImage*)output.Native.ToPointer(), 
                                       null, 
                                       0, 255, -1))          
                throw new FENDEVOException("BimodalThreshold failed");
        }

        /// <summary>
        /// mean and stddev are ints, so fractional noise parameters cannot be requested through
        /// this wrapper.
        /// </summary>
        [GroupAttribute("Noise")]
        public unsafe void AddGaussianNoise(SVRowWiseImage input, int mean, int stddev,
                            [ResultAttribute]
                            SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->AddGaussianNoise((IpRowWiseImage*)input.Native.ToPointer(), mean, stddev,
                (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AddGaussianNoise failed");
        }

        /// <summary>
        /// outputType is an int passed between the source and destination pointers. This method and
        /// the three detectors below are grouped under Morphological.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void imageFrequencyIsolation(SVRowWiseImage srcImage, int outputType,
                                           [ResultAttribute]
                                           SVRowWiseImage destImage)
        {
            CheckInput(srcImage);
            CheckOutput(destImage);

            if (!processorHandle->ImageFrequencyIsolation((IpRowWiseImage*)srcImage.Native.ToPointer(), outputType, (IpRowWiseImage*)destImage.Native.ToPointer()))
                throw new FENDEVOException("Image Frequency Isolation Failed");
        }

        /// <summary>
        /// kernelSize and numAngles go to the native member in that order, after the source
        /// pointer.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void brightSpotDetection(SVRowWiseImage srcImage, int kernelSize, int numAngles,
                                [ResultAttribute]
                                    SVRowWiseImage destImage)
        {
            CheckInput(srcImage);
            CheckOutput(destImage);

            if (!processorHandle->BrightSpotDetection((IpRowWiseImage*)srcImage.Native.ToPointer(), kernelSize, numAngles, (IpRowWiseImage*)destImage.Native.ToPointer()))
                throw new FENDEVOException("Bright Spot Detection Failed");
        }

        /// <summary>
        /// darkSpotDetection takes the same arguments as brightSpotDetection but calls the native
        /// DarkSpotDetection.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void darkSpotDetection(SVRowWiseImage srcImage, int kernelSize, int numAngles,
                                [ResultAttribute]
                                SVRowWiseImage destImage)
        {
            CheckInput(srcImage);
            CheckOutput(destImage);

            if (!processorHandle->DarkSpotDetection((IpRowWiseImage*)srcImage.Native.ToPointer(), kernelSize, numAngles, (IpRowWiseImage*)destImage.Native.ToPointer()))
                throw new FENDEVOException("Dark Spot Detection Failed");
        }

        /// <summary>
        /// srcImage and srcBranches are validated one at a time with CheckInput. Unlike
        /// CheckInputs, this does not require them to share a Size.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void overlappedBranchDetection(SVRowWiseImage srcImage, SVRowWiseImage srcBranches, int minOverlap,
                                [ResultAttribute]
                                    SVRowWiseImage destImage)
        {
            CheckInput(srcImage);
            CheckInput(srcBranches);
            CheckOutput(destImage);

            // minOverlap is passed after the two source pointers and before the destination.
            if (!processorHandle->OverlappedBranchDetection((IpRowWiseImage*)srcImage.Native.ToPointer(), (IpRowWiseImage*)srcBranches.Native.ToPointer(),
                                               minOverlap, (IpRowWiseImage*)destImage.Native.ToPointer()))
                throw new FENDEVOException("Overlapped Branch Detection Failed");
        }
    }
}
