using System;
using System.Runtime.Serialization;
using DRAREMEX.PixelClassifierWrapper;

namespace ValbeVio.SVRecognition.PixelClassifier
{
    /// <summary>
    /// The trained pixel classifier a recipe keeps: a segmenter with its classes, features and model.
    /// </summary>
    [Serializable]
    public class PixelClassifierLearnedData : Segmenter
    {
        public PixelClassifierLearnedData()
        {
        }

        public PixelClassifierLearnedData(PixelClassifierLearnedData copy)
            : base(copy, true)
        {
        }

        protected PixelClassifierLearnedData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
