/*
 * Wraps the native comparison, threshold, range, min/max and projection-threshold operators for
 * SVRowWiseImage. Image overloads validate their inputs, require a non-null output, call through
 * processorHandle and turn a false native return into a FENDEVOException. Constant overloads check
 * one image. Two-image overloads use CheckInputs, so both images must be allocated and equal in
 * Size. The two projection thresholds take an SV1DProjection instead of an input image and check
 * only the output.
 */
using System;
using DravoNia.Utility;

namespace FENDEVO
{
    public partial class SVRowWiseImageProcessor
    {
        /// <summary>
        /// UpperThreshold passes the threshold unchanged between the input and output pointers.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void UpperThreshold(SVRowWiseImage input, int threshold,
                        [ResultAttribute]
                        SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->UpperThreshold((IpRowWiseImage*)input.Native.ToPointer(), threshold,
                                      (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("UpperThreshold failed");
        }

        /// <summary>
        /// LowerThreshold has the same argument order as UpperThreshold but calls its own native
        /// member.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LowerThreshold(SVRowWiseImage input, int threshold,
                        [ResultAttribute]
                        SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->LowerThreshold((IpRowWiseImage*)input.Native.ToPointer(), threshold,
                                      (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LowerThreshold failed");
        }

        /// <summary>
        /// Constant comparison. Only input1 is validated, and c is passed as given.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThan(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LessThan((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThan failed");
        }

        /// <summary>
        /// Image-to-image comparison. Operand order is kept, so swapping input1 and input2 gives
        /// the opposite comparison.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThan(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->LessThan((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThan failed");
        }

        /// <summary>
        /// Constant overload of LessThanOrEquals, with the same checks as LessThan.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThanOrEquals(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->LessThanOrEquals((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThanOrEquals failed");
        }

        /// <summary>
        /// Two-image overload of LessThanOrEquals. Both images must match in Size.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThanOrEquals(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->LessThanOrEquals((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThanOrEquals failed");
        }

        /// <summary>
        /// These Equals overloads take three arguments, so they do not override
        /// object.Equals(object). C# selects them only for calls with an image, a value or image,
        /// and an output.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Equals(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->Equals((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Equals failed");
        }

        /// <summary>
        /// Pixel-wise equality of two equal-sized images, written to output.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Equals(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Equals((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Equals failed");
        }

        /// <summary>
        /// Constant overload of NotEquals. It is checked like the constant Equals.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void NotEquals(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->NotEquals((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NotEquals failed");
        }

        /// <summary>
        /// Two-image overload of NotEquals, validated with CheckInputs.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void NotEquals(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->NotEquals((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NotEquals failed");
        }

        /// <summary>
        /// The labeling loops in the Image file call the native GreaterThan with 0 directly,
        /// without these checks, to build a mask from a labeling.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThan(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->GreaterThan((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                       (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThan failed");
        }

        /// <summary>
        /// Two-image overload of GreaterThan. input1 is compared against input2 in the order given.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThan(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->GreaterThan((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThan failed");
        }

        /// <summary>
        /// Constant overload of GreaterThanOrEquals.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThanOrEquals(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->GreaterThanOrEquals((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThanOrEquals failed");
        }

        /// <summary>
        /// Two-image overload of GreaterThanOrEquals. Both images must be allocated and equal in
        /// Size.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThanOrEquals(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->GreaterThanOrEquals((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThanOrEquals failed");
        }

        /// <summary>
        /// lower and upper are passed in that order with no test that lower is not above upper. Any
        /// ordering rule is left to native code.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Between(SVRowWiseImage input1, int lower, int upper,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->Between((IpRowWiseImage*)input1.Native.ToPointer(), lower, upper,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Between failed");
        }


        /// <summary>
        /// The bounds are uint values. Only the output is validated, and the projection's native
        /// pointer is cast to Ip1DProjection*.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void ThresholdProjection(SV1DProjection proj, uint lower, uint upper, 
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckOutput(output);
           
            if (!processorHandle->ThresholdProjection((Ip1DProjection*)proj.Native.ToPointer(), lower, upper,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ThresholdProjection failed");
        }

        /// <summary>
        /// Normalized variant with double bounds. Apart from the bound types, its checks and
        /// pointer handling are the same as ThresholdProjection.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void NormalizedThresholdProjection(SV1DProjection proj, double lower, double upper,
                                [ResultAttribute]
                                    SVRowWiseImage output)
        {
            CheckOutput(output);
            if (!processorHandle->NormalizedThresholdProjection((Ip1DProjection*)proj.Native.ToPointer(), lower, upper, (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NormalizedThresholdProjection failed");
        }

        /// <summary>
        /// Constant overload of Minimum. c is passed between the input and output pointers.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Minimum(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->Minimum((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Minimum failed");
        }

        /// <summary>
        /// Two-image overload of Minimum. Both images must be allocated and equal in Size.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Minimum(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Minimum((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Minimum failed");
        }

        /// <summary>
        /// Constant overload of Maximum, mirroring the constant Minimum.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Maximum(SVRowWiseImage input1, int c,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInput(input1);
            CheckOutput(output);

            if (!processorHandle->Maximum((IpRowWiseImage*)input1.Native.ToPointer(), c,
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Maximum failed");
        }

        /// <summary>
        /// Two-image overload of Maximum. It is validated with CheckInputs like the two-image
        /// Minimum.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Maximum(SVRowWiseImage input1, SVRowWiseImage input2,
                      [ResultAttribute]
                                     SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!processorHandle->Maximum((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(),
                                     (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Maximum failed");
        }
    }
}
