/*
 * Holds the settings for one deconvolution step: PSF generation parameters, an optional PSF field,
 * the algorithm choice and an iteration count. There are three constructors: one fills defaults,
 * one restores a binary-serialized recipe and one copies another recipe. GetObjectData writes the
 * fields by hand and SetObjectData reads them back by entry name, with CoreModule turning the PSF
 * field into a byte buffer and back. Several inherited recipe members, and Clone, throw
 * NotSupportedException instead of returning values.
 */
namespace ValbeVio.SVEnhancement.Deconvolution
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;
    using ValbeVio.SVEnhancement.Utility;
    using ValbeVio.MainGUI.Modules;
    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Recipe;
    using DravoNia.Utility;
    using ValbeVio.SVEnhancement.Deconvolution;
    using System.Windows;
    using System.Collections.Generic;

    [Serializable]
    [Model(Name = "Deconvolution Procedure")]
    public class DeconvolutionRecipe : RecipeBase, ISerializable
    {
        public global::Deconvolution_m.PsfGenerationParams PSFParams;
        /// <summary>
        /// Stays null unless set or restored; while it is null no "learningSet" entry is written,
        /// so a null field reads back as null.
        /// </summary>
        public Field PSFField;
        public global::Deconvolution_m.DeconvolutionAlgorithm Algorithm;

   
        /// <summary>
        /// Field initializers run in every constructor, including the deserialization one, so a
        /// stream with no "Iterations" entry loads as 10.
        /// </summary>
        [OptionalField]
        public int Iterations = 10;

        public DeconvolutionRecipe()
        {            
            this.PSFParams = new global::Deconvolution_m.PsfGenerationParams();
            // Only this constructor fills defaults; the deserialization constructor leaves
            // PSFParams null when the stream has no "psfParams" entry.
            this.PSFParams.FillDefaults();
        }

        public DeconvolutionRecipe(SerializationInfo info, StreamingContext context)
        {
            // Entries are matched by name, so their order in the stream does not matter.
            this.SetObjectData(info, context);
        }

        public DeconvolutionRecipe(DeconvolutionRecipe other)
        {
            // The PSF field goes through Clone and the parameters through their own copy
            // constructor, not plain assignment; a null source member leaves this one null.
            if (null != other.PSFField)
            {
                this.PSFField = other.PSFField.Clone();  
            }

            this.Algorithm = other.Algorithm;
            this.Iterations = other.Iterations;
            
            if (null != other.PSFParams)
            {
                this.PSFParams = new global::Deconvolution_m.PsfGenerationParams(other.PSFParams);
            }            
        }

        public override bool CreatesObjects 
        {
            get 
            {
                return false;
            }
        }
        /// <summary>
        /// Any get or set of this property and the three that follow throws NotSupportedException,
        /// so callers must not touch them on this recipe type.
        /// </summary>
        public override IList UserParametizedOp 
        {
            get
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }
        public override bool FloatUpParams 
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string CustomAnnotation 
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public override string ApplicationName 
        {
            get
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }
        public override bool IsParameterized 
        {
            get
            {
                return false;
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Name, psfParams, Algorithm and Iterations are always written; "learningSet" is written
        /// only when both the PSF field and the buffer CoreModule produces from it are non-null.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("psfParams", this.PSFParams);
            info.AddValue("Algorithm", this.Algorithm);
            info.AddValue("Iterations", this.Iterations);

            if (null != this.PSFField)
            {
                byte[] buffer = null;
                CoreModule.SerializeFov(this.PSFField, out buffer);

                if (null != buffer)
                {
                    info.AddValue("learningSet", buffer);
                }
            }
        }

        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            var enumerator = info.GetEnumerator();

            while (enumerator.MoveNext())
            {
                switch (enumerator.Name)
                {
                    case "Name":
                        this.Name = (string)enumerator.Value;
                        break;
                    case "psfParams":
                        this.PSFParams = (global::Deconvolution_m.PsfGenerationParams)enumerator.Value;
                        break;
                    case "Algorithm":
                        this.Algorithm = (global::Deconvolution_m.DeconvolutionAlgorithm)enumerator.Value;
                        break;

                    case "Iterations":
                        this.Iterations = (int)enumerator.Value;
                        break;

                    case "learningSet":
                        byte[] imageData = (byte[])enumerator.Value;
                        // A null or empty buffer leaves PSFField unchanged, which is null on the
                        // deserialization path.
                        if (!ArrayUtil.IsNullOrEmpty(imageData))
                        {
                            CoreModule.DeserializeFov(imageData, out this.PSFField);
                        }

                        break;
                    default:
                        // Any entry name not listed above stops loading, so a stream with extra
                        // entries cannot be read by this class.
                        throw new Exception("Unhandled serialized value found in Enhancement procedure.");
                }
            }
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Always throws; the copy constructor is the way to duplicate a recipe.
            throw new NotSupportedException();
        }

        #endregion
    }
}
