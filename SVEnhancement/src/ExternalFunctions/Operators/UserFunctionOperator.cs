#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginInterface_m;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.ExternalFunctions.Operators
{
    /// <summary>
    /// This class represents the user function operator.
    /// </summary>
    public class UserFunctionOperator : ExternalOperator
    {
        /// <summary>
        /// This is the LogMessenger instance.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("UserFunctionOperator");

        /// <summary>
        /// This is the instance of Plugin_m that referenced to ExternalUserFunction class.
        /// </summary>
        private Plugin_m pluginRef = null;

        /// <summary>
        /// This is the instance of UserFIDFunctionType enum.
        /// </summary>
        private UserFIDFunctionType fidType = UserFIDFunctionType.Statistics;

        /// <summary>
        /// This is the boolean flag to indentify the input and output matching.
        /// </summary>
        private bool matchInputOutput = true;

        /// <summary>
        /// Initializes an instance of the <see cref="UserFunctionOperator"/> class.
        /// </summary>
        /// <param name="fn">The fn param is the instance of External User Function.</param>
        public UserFunctionOperator(ExternalUserFunction fn) : base(fn)
        {
            // An empty or missing category falls back to the group "UserFunction".
            group = String.IsNullOrEmpty(fn.Category) ? "UserFunction" : fn.Category;
            fidType = fn.FIDType;
            matchInputOutput = fn.MatchInputOutput;
        }

        /// <summary>
        /// Gets or sets the instance of Plugin_m that referenced to ExternalUserFunction class.
        /// </summary>
        public Plugin_m PluginRef
        {
            get { return pluginRef; }
            set { pluginRef = value; }
        }

        /// <summary>
        /// This method is used to invoke the UserFunction operator.
        /// </summary>
        /// <param name="operands">The operands param is the instance of IDictionary</param>
        /// <param name="manager">The manager poaram is the teh instance of IModel Manager.</param>
        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            if (pluginRef == null) {
                Msg.Error("Plugin reference is missing, cannot execute.");
                return;
            }

            Image im1 = null, im2 = null, im3 = null, oIm1 = null, oIm2 = null, oIm3 = null;
            string JSONArguments = "";
            Dictionary<string, Object> inputDict = new Dictionary<string, object>();

            // At most three input images and three output images are taken, in pin order. Any
            // beyond the third are ignored.
            for (int i = 0; i < inputs.Count; i++) {
                OperatorPin op = inputs[i] as OperatorPin;
                if (op.IsInput) {
                    // The type name is compared rather than the Type itself. By-ref Image is named
                    // "Image&", so this test catches only non-ref input images.
                    if (op.Type.Name == "Image") {
                        if (im1 == null) {
                            im1 = operands[inputs[i]] as Image;
                        } else if (im2 == null) {
                            im2 = operands[inputs[i]] as Image;
                        } else if (im3 == null) {
                            im3 = operands[inputs[i]] as Image;
                        }
                    } else {
                        object obj = operands[inputs[i]];
                        // Null values are left out of the JSON. Where pin names repeat, only the
                        // first value is kept.
                        if (obj != null && !inputDict.ContainsKey(op.Name)) {
                            inputDict.Add(op.Name, operands[inputs[i]]);
                        }
                    }
                }

                if (op.IsOutput && op.Type.Name == "Image&") {
                    if (oIm1 == null) {
                        oIm1 = operands[inputs[i]] as Image;
                    } else if (oIm2 == null) {
                        oIm2 = operands[inputs[i]] as Image;
                    } else if (oIm3 == null) {
                        oIm3 = operands[inputs[i]] as Image;
                    }
                }
            }
            if (inputDict != null) {
                JSONArguments = JsonConvert.SerializeObject(inputDict, Formatting.Indented);
            }

            // Statistics functions return after building the arguments and never reach the plug-in
            // from here.
            if (fidType == UserFIDFunctionType.Statistics)
            {
                return;
            }

            ExecuteEnhancementDLL(operands, im1, im2, im3, oIm1, oIm2, oIm3, JSONArguments);
        }

        /// <summary>
        /// This method is used to execute the enhancement.
        /// </summary>
        /// <param name="operands">The operands param is the instance of IDictionary.</param>
        /// <param name="imageInput1">The imageInput1 is the first image of input file.</param>
        /// <param name="imageInput2">The imageInput2 is the second image of input file.</param>
        /// <param name="imageInput3">The imageInput3 is the third image of input file.</param>
        /// <param name="outputImage1">The outputImage1 is the first image of output file.</param>
        /// <param name="outputImage2">The outputImage2 is the second image of output file.</param>
        /// <param name="outputImage3">The outputImage3 is the third image of output file.</param>
        /// /// <param name="JSONArguments">The JSONArguments param is the string type that contains the JSON parameters.</param>
        private void ExecuteEnhancementDLL(IDictionary operands, Image imageInput1, Image imageInput2, Image imageInput3, Image outputImage1, Image outputImage2, Image outputImage3, string JSONArguments)
        {
            FENDEVO.SVImage inputImg1 = imageInput1 == null ? null : FENDEVOManagedInterface.GetSVImage(imageInput1, imageInput1.Z, imageInput1.T);
            FENDEVO.SVImage inputImg2 = imageInput2 == null ? null : FENDEVOManagedInterface.GetSVImage(imageInput2, imageInput2.Z, imageInput2.T);
            FENDEVO.SVImage inputImg3 = imageInput3 == null ? null : FENDEVOManagedInterface.GetSVImage(imageInput3, imageInput3.Z, imageInput3.T);
            // The first output image is required. Like the other images, it is null-guarded
            // before conversion.
            FENDEVO.SVImage outputImg1 = outputImage1 == null ? null : FENDEVOManagedInterface.GetSVImage(outputImage1, outputImage1.Z, outputImage1.T);
            FENDEVO.SVImage outputImg2 = outputImage2 == null ? null : FENDEVOManagedInterface.GetSVImage(outputImage2, outputImage2.Z, outputImage2.T);
            FENDEVO.SVImage outputImg3 = outputImage3 == null ? null : FENDEVOManagedInterface.GetSVImage(outputImage3, outputImage3.Z, outputImage3.T);
            
            if (outputImg1 == null)
            {
                return;
            }
            
            if (fidType == UserFIDFunctionType.Resize)
            {
                // Find param with name "Output Size Percentage"
                var OutputSizePercentParam = operands.Keys.Cast<OperatorPin>().FirstOrDefault(pin => pin.Name == "Output Size Percentage");
                if (OutputSizePercentParam == null)
                {
                    Msg.Error("Output-image parameter not found.");
                    return;
                }

                // The parameter is a percentage. For example, 50 on a 640x480 input gives a
                // 320x240 output.
                float outputPercentage = (float)operands[OutputSizePercentParam] / 100.0f;
                int width = (int)Math.Round(imageInput1.Width * outputPercentage);
                int height = (int)Math.Round(imageInput1.Height * outputPercentage);

                // Check if IO is in place
                if (outputImg1 == inputImg1)
                {
                    inputImg1 = new FENDEVO.SVImage(inputImg1);
                }

                outputImg1.Allocate(width, height, inputImg1.Precision);
            }

            else if (fidType == UserFIDFunctionType.Rotate)
            {
                var outputWidthParam = operands.Keys.Cast<OperatorPin>().FirstOrDefault(pin => pin.Name == "Output Width");
                if (outputWidthParam == null)
                {
                    Msg.Error("Output-width parameter not found.");
                    return;
                }

                var outputHeightParam = operands.Keys.Cast<OperatorPin>().FirstOrDefault(pin => pin.Name == "Output Height");
                if (outputHeightParam == null)
                {
                    Msg.Error("Output-height parameter not found.");
                    return;
                }
                
                // The width and height are taken directly from the operands and must be boxed
                // ints, or the cast throws.
                int width = (int)operands[outputWidthParam];
                int height = (int)operands[outputHeightParam];

                if (outputImg1 == inputImg1)
                {
                    inputImg1 = new FENDEVO.SVImage(inputImg1);
                }

                outputImg1.Allocate(width, height, inputImg1.Precision);
            }

            else if (fidType == UserFIDFunctionType.ShrinkWithReference)
            {
                var inputRefImgParam = operands.Keys.Cast<OperatorPin>().FirstOrDefault(pin => pin.Name == "Reference Image");
                if (inputRefImgParam == null)
                {
                    Msg.Error("Reference Image parameter not found.");
                    return;
                }

                // The output takes the reference image's size, not the size of the first input.
                Image inputRefImgParamImg = operands[inputRefImgParam] as Image;
                
                int width = inputRefImgParamImg.Width;
                int height = inputRefImgParamImg.Height;

                if (outputImg1 == inputImg1)
                {
                    inputImg1 = new FENDEVO.SVImage(inputImg1);
                }

                outputImg1.Allocate(width, height, inputImg1.Precision);
            }
            else if (fidType == UserFIDFunctionType.SetOutputPrecision)
            {
                // Find param with name "Output Depth"
                var OutputDepthParam = operands.Keys.Cast<OperatorPin>().FirstOrDefault(pin => pin.Name == "Output Depth");
                if (OutputDepthParam == null)
                {
                    Msg.Error("Output-image parameter not found.");
                    return;
                }

                // The operand's text is parsed as an ImageDepth name, and the numeric value of
                // that enum becomes the output precision.
                int outputDepthP = (int)Enum.Parse(typeof(FENDEVO.ImageDepth), operands[OutputDepthParam].ToString());

                // Check if IO is in place
                if (outputImg1 == inputImg1)
                {
                    inputImg1 = new FENDEVO.SVImage(inputImg1);
                }

                outputImg1.Allocate(inputImg1.Width, inputImg1.Height, outputDepthP);
            }

            // check if there is a need to dynamically change the width, height
            // or channels of the output image.
            else if (matchInputOutput && imageInput1 != null)
            {
                if (outputImg1 != inputImg1 &&
                        outputImg1 != inputImg2 &&
                        outputImg1 != inputImg3)
                {
                    outputImg1.Allocate(inputImg1.Width, inputImg1.Height, inputImg1.Precision);
                }
                if (outputImg2 != null &&
                        outputImg2 != inputImg1 &&
                        outputImg2 != inputImg2 &&
                        outputImg2 != inputImg3)
                {
                    outputImg2.Allocate(inputImg1.Width, inputImg1.Height, inputImg1.Precision);
                }
                if (outputImg3 != null &&
                        outputImg3 != inputImg1 &&
                        outputImg3 != inputImg2 &&
                        outputImg3 != inputImg3)
                {
                    outputImg3.Allocate(inputImg1.Width, inputImg1.Height, inputImg1.Precision);
                }
            }

            if (fidType == UserFIDFunctionType.Resize
                || fidType == UserFIDFunctionType.Rotate
                || fidType == UserFIDFunctionType.ShrinkWithReference
                || fidType == UserFIDFunctionType.SetOutputPrecision
            )
            {
                // Resizing types use the overload that receives the output's own dimensions
                // separately from the input's.
                pluginRef.ExecuteEnhancement(outputImg1, outputImg1.Width, outputImg1.Height, outputImg1.Precision, inputImg1, inputImg1.Width, inputImg1.Height, inputImg1.Precision, 0, JSONArguments);
            }
            else if (inputImg1 == null && inputImg2 == null && inputImg3 == null)
            {
                pluginRef.ExecuteEnhancement(outputImg1, outputImg1.Width, outputImg1.Height, outputImg1.Precision, 0, JSONArguments);
            }
            else if (inputImg1 != null && inputImg2 == null && inputImg3 == null)
            {
                pluginRef.ExecuteEnhancement(outputImg1, inputImg1, inputImg1.Width, inputImg1.Height, inputImg1.Precision, 0, JSONArguments);
            }
            else if (inputImg1 != null && inputImg2 != null && inputImg3 == null)
            {
                pluginRef.ExecuteEnhancement(outputImg1, inputImg1, inputImg2, inputImg1.Width, inputImg1.Height, inputImg1.Precision, 0, JSONArguments);
            }
            else if (inputImg1 != null && inputImg2 != null && inputImg3 != null)
            {
                // Only this overload passes the second and third outputs to the plug-in.
                pluginRef.ExecuteEnhancement(outputImg1, outputImg2, outputImg3, inputImg1, inputImg2, inputImg3, inputImg1.Width, inputImg1.Height, inputImg1.Precision, 0, JSONArguments); 
            }
        }
    }
}
