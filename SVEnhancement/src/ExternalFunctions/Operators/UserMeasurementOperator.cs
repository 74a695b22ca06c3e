#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginInterface_m;
using ValbeVio.SVMeasurement.MeasurementOperations;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.ExternalFunctions.Operators
{
    /// <summary>
    /// This class represents the user measurement operator.
    /// </summary>
    public class UserMeasurementOperator : UserFunctionOperator
    {
        /// <summary>
        /// Number of measurement values per object: the plug-in fills the one "output" array.
        /// </summary>
        private const int OutputNumber = 1;

        /// <summary>
        /// Initializes an instance of the <see cref="UserMeasurementOperator"/> class.
        /// </summary>
        /// <param name="fn">The fn param is the instance of External User Function.</param>
        public UserMeasurementOperator(ExternalUserFunction fn)
            : base(fn)
        {
            // The inherited pins are cleared and replaced by a fixed set of three inputs, so their
            // positions become 0, 1 and 2.
            inputs.Clear();
            outputs.Clear();

            int pos = 0;

            // The arg here is ignored. It is a dummy input to show that we can only run this operator inside getdatacollector.
            AddInput("args", typeof(MeasurementArguments), pos++);
            AddInput("output", typeof(double[]), pos++);
            AddInput("iterations", typeof(int), pos++);
            

            // We use this to inject the number of measurements.
            this.description = "M" + OutputNumber + "#";
        }

        /// <summary>
        /// This method is used to invoke the UserMeasurementOperator.
        /// </summary>
        /// <param name="operands">The operands outputs param is the instance of IDictionary.</param>
       public override void Invoke(IDictionary operands)
        {
            // An empty operand set throws rather than returning quietly as the enhancement path
            // does.
            if (operands == null || operands.Count == 0)
            {
                throw new Exception("Missing inputs.");
            }

            string JSONArguments = " ";
            FENDEVO.SVImage intensityImage = null;
            FENDEVO.SVImage maskImage = null;
            FENDEVO.SVImage primaryMaskImage = null;

            int objectCount = 0;

            double[] outputArray = null;

            for (int i = 0; i < inputs.Count; i++)
            {
                OperatorPin op = inputs[i] as OperatorPin;
                if (op.IsInput)
                {
                    if (op.Type == typeof(MeasurementArguments))
                    {
                        MeasurementArguments args = operands[inputs[i]] as MeasurementArguments;

                        // Intensity image
                        if (args.IntensitySVRowWiseImage != null)
                        {
                            intensityImage = new FENDEVO.SVImage();
                            intensityImage.SetFromRowWise(args.IntensitySVRowWiseImage.Native);
                        }

                        // Mask Image
                        if (args.MaskSVRowWiseImage != null)
                        {
                            // Convert 
                            SVRowWiseImage rwImage = new SVRowWiseImage();
                            // The mask is binarised as values greater than 0, then loaded into an
                            // 8-bit image.
                            SVRowWiseImageProcessor.Default.GreaterThan(args.MaskSVRowWiseImage, 0, rwImage);
                            maskImage = new FENDEVO.SVImage(rwImage.Width, rwImage.Height, 8);
                            maskImage.SetFromRowWise(rwImage.Native);
                        }

                        // Primary Mask     
                        if (args.Type == MeasurementArguments.MeasurementType.Full)
                        {
                            // For a full measurement the primary mask is the same object as the
                            // mask.
                            primaryMaskImage = maskImage;
                        }
                        else if (args.PrimaryMaskSVRowWiseImage != null)
                        {
                            // Convert 
                            primaryMaskImage = new FENDEVO.SVImage();
                            primaryMaskImage.SetFromRowWise(args.PrimaryMaskSVRowWiseImage.Native);
                        }

                        // Full measurement passes -1 as the object count. Otherwise the count
                        // comes from the arguments.
                        objectCount = args.Type == MeasurementArguments.MeasurementType.Full ? -1 : args.ObjectCount;
                    }
                    else if (op.Type == typeof(double[]))
                    {
                        outputArray = (double[])(operands[inputs[i]]);

                    }
                    else if (op.Type == typeof(int))
                    {
                        int itr = (int)(operands[inputs[i]]);
                    }
                 }
            }

            // The count is capped at one less than the array length. For example, 10 objects with
            // an 8-slot array give 7.
            if (objectCount > outputArray.Length - 1)
            {
                objectCount = outputArray.Length - 1;
            }

            // Execute
            PluginRef.ExecuteMeasurement(intensityImage, maskImage, primaryMaskImage, intensityImage.Width, intensityImage.Height, intensityImage.Precision, primaryMaskImage.Precision, objectCount, JSONArguments, ref outputArray);

        }
    }
}
