/*
 * Exposes pixel-wise comparison, arithmetic, bitwise, logical and morphological operations as
 * operator methods. Each method carries an Operator attribute with a GUID, a display Name, an
 * optional SubName and a Group, plus a Help page. Every method follows the same path: it gets an
 * SVRowWiseImage from each Image argument through GetSVRowWiseImage, the output included, and
 * passes those views with any scalar, scheme or kernel argument to a method on ip, in most cases
 * one of the same name. No method reassigns output, so whatever the caller sees comes through the
 * object that output.GetSVRowWiseImage() returns. Overloads that share a Name come in image,
 * integer constant and float constant forms and are told apart by SubName and GUID.
 */
using System;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;
using FENDEVO;

using Param = DravoNia.Modeling.InputAttribute;
using Workspace = DravoNia.Modeling.InputAttribute;

namespace DravoNia.Imaging.Processors
{
    public partial class FendevoRowWiseProcessor : OperatorBound
    {
        #region Comparison

        /// <summary>
        /// Both bounds are forwarded unchanged, in the order lower, upper. No reordering happens
        /// here, so if lower is greater than upper the pair reaches ip.Between exactly as given.
        /// </summary>
        [Operator("afa489f0-43b1-11db-a308-001111211d25", Name = "Between", Group = "Comparison", Ignore = false)]
        [Help("comparisonoperations.html")]
        public void Between(Image input1,
                        [Param(MaxValue = 0, Description = "#MaxValue=+0:I")]
                        int lower,
                        [Param(MaxValue = 0, Description = "#MaxValue=+0:I")]
                        int upper,
                        ref Image output)
        {
            // Every method in this file fetches the input view before the output view, with one
            // GetSVRowWiseImage call per Image argument.
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            // The output Image is converted the same way as the inputs, and the ref parameter
            // itself is never reassigned. Any result therefore surfaces through this view rather
            // than through a new Image handed back to the caller.
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Between(img1, lower, upper, output1);
        }

        /// <summary>
        /// This is the image-versus-image form: input1 and input2 are converted and passed in that
        /// order. No size or pixel-type check happens here before ip.Minimum is called.
        /// </summary>
        [Operator("afcf6a80-43b1-11db-9d06-001111211d25", Name = "Minimum", SubName = "Minimum (image)", Group = "Comparison", Ignore = false)]
        [Help("comparisonoperations.html")]
        public void Minimum(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Minimum(img1, img2, output1);
        }

        /// <summary>
        /// This form shares the Name Minimum with the two-image form and is told apart by its
        /// SubName and GUID. In C#, a call whose second argument is an int binds here rather than
        /// to the Image overload.
        /// </summary>
        [Operator("affa4b0f-43b1-11db-a812-001111211d25", Name = "Minimum", SubName = "Minimum (constant)", Group = "Comparison", Ignore = false)]
        [Help("comparisonoperations.html")]
        public void Minimum(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")]int c, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Minimum(img1, c, output1);
        }

        /// <summary>
        /// This mirrors the two-image Minimum, forwarding to ip.Maximum with the operands in the
        /// same input1, input2 order.
        /// </summary>
        [Operator("b02552b0-43b1-11db-ab33-001111211d25", Name = "Maximum", SubName = "Maximum (image)", Group = "Comparison", Ignore = false)]
        [Help("comparisonoperations.html")]
        public void Maximum(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Maximum(img1, img2, output1);
        }

        /// <summary>
        /// The constant c is passed as an int, and nothing here clamps it before ip.Maximum is
        /// called.
        /// </summary>
        [Operator("b0503340-43b1-11db-b40a-001111211d25", Name = "Maximum", SubName = "Maximum (constant)", Group = "Comparison", Ignore = false)]
        [Help("comparisonoperations.html")]
        public void Maximum(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Maximum(img1, c, output1);
        }

        #endregion 

        #region Arithmetic

        /// <summary>
        /// The ArithmeticScheme is forwarded untouched as the last argument. Nothing in this method
        /// inspects it or picks a default.
        /// </summary>
        [Operator("b07b13cf-43b1-11db-821d-001111211d25", Name = "Add", SubName = "Add (image)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Add(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Add(img1, img2, output1, scheme);
        }

        /// <summary>
        /// In the constant forms the source parameter is named input rather than input1. Because c
        /// is an int, this overload cannot carry a fractional addend.
        /// </summary>
        [Operator("b0a5f461-43b1-11db-bf3f-001111211d25", Name = "Add", SubName = "Add (constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Add(Image input, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Add(img1, c, output1, scheme);
        }

        /// <summary>
        /// input1 is passed ahead of input2 to ip.Subtract. Callers supply operands by position, so
        /// that order must be kept when editing.
        /// </summary>
        [Operator("b0d0fc00-43b1-11db-b803-001111211d25", Name = "Subtract", SubName = "Subtract (image)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Subtract(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Subtract(img1, img2, output1, scheme);
        }

        /// <summary>
        /// The integer constant and the scheme are forwarded as received, with no range check on c.
        /// </summary>
        [Operator("b0fbdc8f-43b1-11db-981b-001111211d25", Name = "Subtract", SubName = "Subtract (constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Subtract(Image input, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Subtract(img1, c, output1, scheme);
        }

        /// <summary>
        /// The operand order and the scheme forwarding match the two-image Add and Subtract forms.
        /// </summary>
        [Operator("b126bd1e-43b1-11db-ac10-001111211d25", Name = "Multiply", SubName = "Multiply (image)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Multiply(Image input1, Image input2, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Multiply(img1, img2, output1, scheme);
        }

        /// <summary>
        /// This is one of two constant Multiply overloads: this one takes an int, while the one
        /// labelled decimal constant takes a float. C# binds a literal 2 here and 2f or 0.5f to the
        /// float form.
        /// </summary>
        [Operator("b1519db0-43b1-11db-a63a-001111211d25", Name = "Multiply", SubName = "Multiply (constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Multiply(Image input, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Multiply(img1, c, output1, scheme);
        }

        /// <summary>
        /// This two-image form takes no ArithmeticScheme, unlike Add, Subtract and Multiply, and
        /// forwards only the three views. input1 goes first and input2 second, and no check for
        /// zero-valued pixels happens here.
        /// </summary>
        [Operator("b17ca551-43b1-11db-8839-001111211d25", Name = "Divide", SubName = "Divide (image)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Divide(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Divide(img1, img2, output1);
        }

        /// <summary>
        /// A c of zero reaches ip.Divide without any guard in this method.
        /// </summary>
        [Operator("b1a785e1-43b1-11db-8e22-001111211d25", Name = "Divide", SubName = "Divide (constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Divide(Image input, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();

            ip.Divide(img1, c, output1);
        }

        /// <summary>
        /// This float-factor form lets a fractional scale such as 0.5f be applied, which the int
        /// overload cannot express. The scheme is forwarded exactly as in the integer form.
        /// </summary>
        [Operator("b1d2666e-43b1-11db-bc17-001111211d25", Name = "Multiply", SubName = "Multiply (decimal constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Multiply(Image input,
                        [Param(MinValue = 0, MaxValue =0, Description = "#MaxValue=+0:I")]
                        float c, ref Image output, ArithmeticScheme scheme)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Multiply(img1, c, output1, scheme);
        }

        /// <summary>
        /// This float divisor form has no scheme argument. As with the int form, a c of 0 is passed
        /// through without a check.
        /// </summary>
        [Operator("b1fd4700-43b1-11db-ba11-001111211d25", Name = "Divide", SubName = "Divide (decimal constant)", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Divide(Image input,
                        [Param(MinValue = 0, MaxValue = 0, Description = "#MaxValue=+0:I")] 
                        float c, ref Image output)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Divide(img1, c, output1);
        }

        /// <summary>
        /// logType and c are forwarded together to ip.ApplyLogarithm; note that the ip method name
        /// differs from the operator name. The Param attribute declares c's range as 1 to 255 with
        /// default 1, but this method does not clamp c itself.
        /// </summary>
        [Operator("95C0EE7B-AB10-46CD-BD2E-0FB94A7517E7", Name = "Logarithm", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Logarithm(Image input,
                    LogarithmType logType,
                    [Param(MinValue = 1, MaxValue = 255, DefaultValue = 1)] float c, 
                    ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage out1 = output.GetSVRowWiseImage();
            ip.ApplyLogarithm(img, logType, c, out1);
        }

        /// <summary>
        /// This is forwarded to ip.ApplyExponential, not to a method named Exponential. c carries
        /// the same declared range of 1 to 255 and default of 1 as in Logarithm, again with no
        /// clamping here.
        /// </summary>
        [Operator("C3318FD9-162B-4C79-8763-15782E33EB94", Name = "Exponential", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void Exponential(Image input,
                    [Param(MinValue = 1, MaxValue = 255, DefaultValue = 1)] float c, 
                    ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage out1 = output.GetSVRowWiseImage();
            ip.ApplyExponential(img, c, out1);
        }

        /// <summary>
        /// The Param attribute declares bitCount with MinValue 1, MaxValue 1 and a default of 1.
        /// The method forwards whatever integer arrives, including values outside that range if the
        /// metadata is bypassed.
        /// </summary>
        [Operator("b42b4a91-43b1-11db-9034-001111211d25", Name = "Left Shift", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void LeftShift(Image input1, [Param(MinValue = 1, MaxValue = 1, DefaultValue=1, Description="#MaxValue=*0:P")] int bitCount, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LeftShift(img1, bitCount, output1);
        }

        /// <summary>
        /// This has the same bitCount declaration as Left Shift and forwards it unchanged to
        /// ip.RightShift.
        /// </summary>
        [Operator("b4562b21-43b1-11db-a637-001111211d25", Name = "Right Shift", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void RightShift(Image input1, [Param(MinValue = 1, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:P")] int bitCount, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.RightShift(img1, bitCount, output1);
        }

        /// <summary>
        /// bitCount is forwarded as received to ip.LeftRotate, with no reduction modulo the pixel
        /// width in this method.
        /// </summary>
        [Operator("b4810bae-43b1-11db-8731-001111211d25", Name = "Left Rotate", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void LeftRotate(Image input1, [Param(MinValue = 1, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:P")] int bitCount, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LeftRotate(img1, bitCount, output1);
        }

        /// <summary>
        /// Unlike the other shift and rotate methods, the source parameter here is named input
        /// rather than input1. The forwarding to ip.RightRotate is otherwise identical.
        /// </summary>
        [Operator("b4abec40-43b1-11db-8e25-001111211d25", Name = "Right Rotate", Group = "Arithmetic", Ignore = false)]
        [Help("arithmeticoperations.html")]
        public void RightRotate(Image input, [Param(MinValue = 1, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:P")] int bitCount, ref Image output)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.RightRotate(img1, bitCount, output1);
        }

        #endregion

        #region Bitwise

        /// <summary>
        /// This unary form converts a single input and the output, then passes just those two views
        /// to ip.PixelNot.
        /// </summary>
        [Operator("b2284ea1-43b1-11db-9a08-001111211d25", Name = "Pixel Not", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelNot(Image input, ref Image output)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelNot(img1, output1);
        }

        /// <summary>
        /// Both inputs go to ip.PixelAnd in input1, input2 order, with no check here that the two
        /// images match.
        /// </summary>
        [Operator("b2532f30-43b1-11db-8b12-001111211d25", Name = "Pixel And", SubName = "Pixel And (image)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelAnd(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelAnd(img1, img2, output1);
        }

        /// <summary>
        /// This constant parameter uses MaxValueEquation instead of the MaxValue setting that the
        /// other constant overloads in this file use. The value is still forwarded as a plain int.
        /// </summary>
        [Operator("b27e0fc0-43b1-11db-ad05-001111211d25", Name = "Pixel And", SubName = "Pixel And (constant)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelAnd(Image input1, [Param(MaxValueEquation = "0:Intensity", Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelAnd(img, c, output1);
        }

        /// <summary>
        /// This follows the same two-image pattern as Pixel And, forwarding to ip.PixelOr.
        /// </summary>
        [Operator("b2a8f04f-43b1-11db-8614-001111211d25", Name = "Pixel Or", SubName = "Pixel Or (image)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelOr(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelOr(img1, img2, output1);
        }

        /// <summary>
        /// The constant c is forwarded unchanged; its Param attribute uses MaxValue, not the
        /// MaxValueEquation used by the constant Pixel And.
        /// </summary>
        [Operator("b2d3f7f0-43b1-11db-8d3f-001111211d25", Name = "Pixel Or", SubName = "Pixel Or (constant)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelOr(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelOr(img, c, output1);
        }

        /// <summary>
        /// Both inputs go to ip.PixelXor in input1, input2 order.
        /// </summary>
        [Operator("b2fed880-43b1-11db-bd13-001111211d25", Name = "Pixel Xor", SubName = "Pixel Xor (image)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelXor(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelXor(img1, img2, output1);
        }

        /// <summary>
        /// The constant form forwards c as an int with no masking or range check here.
        /// </summary>
        [Operator("b329b90f-43b1-11db-ae05-001111211d25", Name = "Pixel Xor", SubName = "Pixel Xor (constant)", Group = "Bitwise", Ignore = false)]
        [Help("bitwiseoperations.html")]
        public void PixelXor(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.PixelXor(img, c, output1);
        }

        #endregion

        #region Logical

        /// <summary>
        /// This sits in the Logical group with its own help page and calls ip.LogicalNot, which is
        /// a separate method from the ip.PixelNot call used by Pixel Not.
        /// </summary>
        [Operator("b35499a1-43b1-11db-ac10-001111211d25", Name = "Logical Not", Group = "Logical", Ignore = false)]
        [Help("logicaloperations.html")]
        public void LogicalNot(Image input, ref Image output)
        {
            SVRowWiseImage img1 = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LogicalNot(img1, output1);
        }

        /// <summary>
        /// This is the two-image logical form, passing input1 then input2 to ip.LogicalAnd.
        /// </summary>
        [Operator("b37fa140-43b1-11db-951e-001111211d25", Name = "Logical And", SubName = "Logical And (image)", Group = "Logical", Ignore = false)]
        [Help("logicaloperations.html")]
        public void LogicalAnd(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LogicalAnd(img1, img2, output1);
        }

        /// <summary>
        /// The constant form passes c as received to ip.LogicalAnd, using the same parameter
        /// metadata as the other int constants.
        /// </summary>
        [Operator("b3aa81cf-43b1-11db-981b-001111211d25", Name = "Logical And", SubName = "Logical And (constant)", Group = "Logical", Ignore = false)]
        [Help("logicaloperations.html")]
        public void LogicalAnd(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LogicalAnd(img1, c, output1);
        }

        /// <summary>
        /// This is the two-image logical form, forwarding to ip.LogicalOr in input1, input2 order.
        /// </summary>
        [Operator("b3d5625e-43b1-11db-8730-001111211d25", Name = "Logical Or", SubName = "Logical Or (image)", Group = "Logical", Ignore = false)]
        [Help("logicaloperations.html")]
        public void LogicalOr(Image input1, Image input2, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage img2 = input2.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LogicalOr(img1, img2, output1);
        }

        /// <summary>
        /// The constant form forwards c unchanged to ip.LogicalOr.
        /// </summary>
        [Operator("b40042f0-43b1-11db-8f2e-001111211d25", Name = "Logical Or", SubName = "Logical Or (constant)", Group = "Logical", Ignore = false)]
        [Help("logicaloperations.html")]
        public void LogicalOr(Image input1, [Param(MaxValue = 0, Description = "#MaxValue=+0:I")] int c, ref Image output)
        {
            SVRowWiseImage img1 = input1.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.LogicalOr(img1, c, output1);
        }

        #endregion 

        #region Morphological

        /// <summary>
        /// This overload is flagged Ignore = true, unlike the width/height and single-size Dilate
        /// forms. Its SVKernel is passed to ip.Dilate as-is, without any conversion.
        /// </summary>
        [Operator("b4d6f3e1-43b1-11db-ad06-001111211d25", Name = "Dilate", Group = "Morphological", Ignore = true)]
        [Help("morphologicaloperations.html")]
        public void Dilate(Image input, SVKernel kernel, ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Dilate(img, kernel, output1);
        }

        /// <summary>
        /// Width and height are taken separately, so a non-square neighbourhood can be requested.
        /// Both are declared with MinValue 1, and neither is checked here.
        /// </summary>
        [Operator("b501d470-43b1-11db-9817-001111211d25", Name = "Dilate", Group = "Morphological", Ignore = false)]
        [Help("morphologicaloperations.html")]
        public void Dilate(Image input,
                            [Param(MaxValue = 0, MinValue = 1, Description = "#MaxValue=+0:m")] 
                            int kernelWidth,
                            [Param(MaxValue = 0, MinValue = 1, Description = "#MaxValue=+0:m")] 
                            int kernelHeight,
                            ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Dilate(img, kernelWidth, kernelHeight, output1);
        }

       /// <summary>
       /// This form is the only Dilate that sets Category = "PostProcessingCategory" and points to
       /// the mask-refinement help page. It takes a single kernelSize instead of separate width and
       /// height.
       /// </summary>
       [Operator("b52cb500-43b1-11db-aa3f-001111211d25", Name = "Dilate", Group = "Morphological", Category = "PostProcessingCategory", Ignore = false)]
       [Help("maskrefinementfunctiondefinitions.html")]
        public void Dilate(Image input,
                            [Param(MaxValue = 0, MinValue=1, Description = "#MaxValue=+0:m")] 
                            int kernelSize,
                            ref Image output)
        {
            #region Timer Start

            System.DateTime dtActual, dtPrev = System.DateTime.Now;

            long[] lTimes = new long[5];

            #endregion 

            SVRowWiseImage img = input.GetSVRowWiseImage();
            #region Timer Tick 0

            dtActual = System.DateTime.Now;
            lTimes[0] = System.DateTime.Now.Subtract(dtPrev).Ticks;
            dtPrev = dtActual; 

            #endregion

            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            #region Timer Tick 1

            dtActual = System.DateTime.Now;
            lTimes[1] = System.DateTime.Now.Subtract(dtPrev).Ticks;
            dtPrev = dtActual; 

            #endregion

            // This is the only step in this method that passes image data onward. The clock
            // readings before and after it do not touch input or output.
            ip.Dilate(img, kernelSize, output1);
            #region Timer Tick 2

            dtActual = System.DateTime.Now;
            lTimes[2] = System.DateTime.Now.Subtract(dtPrev).Ticks;
            lTimes[3] = System.DateTime.Now.Subtract(dtPrev).Ticks;
            dtPrev = dtActual;

            #endregion

            #region Timer Tick 4

            dtActual = System.DateTime.Now;
            lTimes[4] = System.DateTime.Now.Subtract(dtPrev).Ticks;
            dtPrev = dtActual;

            #endregion
        }

        /// <summary>
        /// This is flagged Ignore = true like the kernel-based Dilate, and the SVKernel is
        /// forwarded to ip.Erode without conversion.
        /// </summary>
        [Operator("b557958f-43b1-11db-933e-001111211d25", Name = "Erode", Group = "Morphological", Ignore = true)]
        [Help("morphologicaloperations.html")]
        public void Erode(Image input, SVKernel kernel, ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Erode(img, kernel, output1);
        }

        /// <summary>
        /// Width and height are forwarded separately to ip.Erode, so rectangular neighbourhoods are
        /// possible. Both are declared with MinValue 1.
        /// </summary>
        [Operator("b584e71e-43b1-11db-ad13-001111211d25", Name = "Erode", Group = "Morphological", Ignore = false)]
        [Help("morphologicaloperations.html")]
        public void Erode(Image input,
                        [Param(MaxValue = 0, MinValue=1, Description = "#MaxValue=+0:m")]
                        int kernelWidth, 
                        [Param(MaxValue = 0, MinValue=1, Description = "#MaxValue=+0:m")]
                        int kernelHeight,
                        ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Erode(img, kernelWidth, kernelHeight, output1);
        }

        /// <summary>
        /// This shares the PostProcessingCategory and mask-refinement help page with the
        /// single-size Dilate. It forwards one kernelSize to ip.Erode.
        /// </summary>
        [Operator("b5afc7b0-43b1-11db-9c26-001111211d25", Name = "Erode", Group = "Morphological", Category = "PostProcessingCategory", Ignore = false)]
        [Help("maskrefinementfunctiondefinitions.html")]
        public void Erode(Image input,
                        [Param(MaxValue = 0, MinValue = 1, Description = "#MaxValue=+0:m")] 
                        int kernelSize, 
                        ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Erode(img, kernelSize, output1);
        }

        [Operator("b5dd1940-43b1-11db-b12a-001111211d25", Name = "Open", Group = "Morphological", Ignore = true)]
        [Help("morphologicaloperations.html")]
        public void Open(Image input, SVKernel kernel, ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Dilate(img, kernel, output1);
        }

        /// <summary>
        /// Separate width and height are forwarded in that order to ip.Open. Both parameters carry
        /// the same MinValue 1 declaration as the matching Dilate and Erode forms.
        /// </summary>
        [Operator("b60a6acf-43b1-11db-801b-001111211d25", Name = "Open", Group = "Morphological", Ignore = false)]
        [Help("morphologicaloperations.html")]
        public void Open(Image input, 
                        [Param(MaxValue = 0, MinValue=1, Description = "#MaxValue=+0:m")] 
                        int kernelWidth, 
                        [Param(MaxValue = 0, MinValue=1, Description = "#MaxValue=+0:m")] 
                        int kernelHeight, 
                        ref Image output)
        {
            SVRowWiseImage img = input.GetSVRowWiseImage();
            SVRowWiseImage output1 = output.GetSVRowWiseImage();
            ip.Open(img, kernelWidth, kernelHeight, output1);
        }

        #endregion 
    }
}
