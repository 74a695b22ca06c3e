using System;
using System.Collections;
using System.IO;
using System.Xml.XPath;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ValbeVio.SVEnhancement.ExternalFunctions;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.SVEnhancement.ExternalFunctions.Operators
{
    /// <summary>
    /// Calls other plugin function using the image j module 
    /// </summary> 
    class PluginOperator : ExternalOperator
    {
        internal static LogMessenger Msg = new LogMessenger("PluginOperator"); // static for referencing below

        /// <summary>
        /// Every plugin operator is listed under the ImageJ group.
        /// </summary>
        public PluginOperator(ExternalFunction fn)
            : base(fn)
        {
            group = "ImageJ";
        }

        //----------------------------------------------------------------------------
        // Connect the names of 
        // the inputs and outputs to the actual image data objects
        // then call the image j plugin function to execute the same
        //----------------------------------------------------------------------------
        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            string msg;
            if (operands == null || operands.Count == 0)
                throw new Exception(@"Missing inputs.");

            // Create a list for the input image list                
            List<Image> inputImages = new List<Image>();

            // Connect the input and outputs by parsing the fieldname and image 
            // and give the plugin a list of images along with an argument string.

            Image lastImage;
            lastImage = null;

            msg = "";

            // Builds a space-separated argument string of the form name=value, with image names
            // wrapped in brackets and true booleans written as bare names.
            for (int i = 0; i < inputs.Count; i++)

            {
                OperatorPin op = inputs[i] as OperatorPin;

                // The pin named outputImage is left out of the arguments; its result comes back
                // through the file path returned by ImageJ.
                if (true == op.IsOutput && (op.Type == typeof(Image) || op.Type == typeof(Image).MakeByRefType()))
                {
                    Image img = operands[inputs[i]] as Image;
                    if (null != img)
                    {
                        if ("outputImage" != op.Name)
                        {
                            msg = string.Format("{0}{1}=[{2}] ", msg, op.Name, img.Name); //Full path to output image
                        }
                    }
                }

                if (true == op.IsInput)
                {
                    if (op.Type == typeof(List<string>))
                        msg = string.Format("{0}{1}={2} ", msg, op.Name, operands[inputs[i]]);  // A list of points is just passed as is
                    else if (op.Type == typeof(Image))
                    {
                        // Input images are key, so we're going to store those in a list so that 
                        // we can immediately clear the cache of ImageJ processed data, which we are going to be changing
                        // without telling the system.
                        Image img = operands[inputs[i]] as Image;
                        if (null != img)
                        {
                            inputImages.Add(img);

                            if (null == lastImage)
                            {
                                // If it's the first one, remember it for a bit
                                lastImage = img;
                            }
                            // The pin named inputImage is passed only as an image in the list, not
                            // as an argument.
                            if ("inputImage" != op.Name)
                            {
                                msg = string.Format("{0}{1}=[{2}] ", msg, op.Name, img.Name); //Full path to input image
                            }
                        }
                    }
                    else if (op.Type == typeof(Boolean))
                    {
                        // A false boolean is simply left out, so the plugin reads a flag's absence
                        // as false.
                        if ((true == (Boolean)operands[inputs[i]]))
                        {
                            msg = string.Format("{0}{1} ", msg, op.Name);    // Boolean and it's true, then it's just a flag so no value So flags can be detected by a parser.  
                        }
                    }
                    else
                    {
                        string opValue;
                        // A null operand gives an empty value, e.g. "radius= ".
                        opValue = (null != operands[inputs[i]]) ? operands[inputs[i]].ToString() : "";
                        msg = string.Format("{0}{1}={2} ", msg, op.Name, opValue);
                    }
                }
            }

            //Before executing, we need to delete the input images from the cache 
            //remember that we're changing these source files, but the system doesn't know, and will not have any 
            //way to figure that out, so it will run stale data into imageJ unless we do this.

            // Clear the image cache of the inputs


            foreach (Image inputImage in inputImages)
            {
                // Drops the cached pixels of each input, since ImageJ changes the source data
                // without the system being told and would otherwise be handed stale data.
                DravoNia.Imaging.FENDEVOManagedInterface.ClearCachedSVImage(inputImage, 0, 0, true);
            }

            // Call the Image J Processor

            string resultMsg;
            // Blocks until ImageJ finishes; the result is read as the path of the output image
            // file.
            resultMsg = ImageJExecutor.Instance.RunAndBlock(Name, msg, this.Path, inputImages);  // path is for the data files used by the imageJ macro

            //----------------------------------------
            // Load in image
            // ---------------------------------------

            try
            {

                if (File.Exists(resultMsg))
                {
                    // Relies on the output image being the last pin. The file's first frame is
                    // written at the Z and T of the first input image, and only when its width and
                    // height match the output; otherwise the output is left unchanged.
                    Image image = operands[inputs[inputs.Count - 1]] as Image; //output image is always last
                    using (var reader = ImagingUtility.Load(resultMsg))
                    {
                        if (image.Width == reader.Info.Width && image.Height == reader.Info.Height)
                        {
                            image.SetPixels(lastImage.Z, lastImage.T, reader.GetFrame(0, 0, 0));
                        }
                    }
                }
            }
            catch (Exception fileReadingEx)
            {
                // Read failures are logged and swallowed, so the operator still returns normally.
                Msg.Error(string.Format("Image output from plugin function error:\n{0} \n{1}", fileReadingEx.Message, fileReadingEx.StackTrace));
                return;
            }
            return;
        }
    }
}
