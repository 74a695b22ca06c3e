// Stands in for SoftMatching_m.LearnedDataWrapper, the single-type soft-matching learned data of the native
// library. The learned block is held as bytes (WrappedData) and written as "initialized" and "buffer".
using System;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace SoftMatching_m
{
    [Serializable]
    public class LearnedDataWrapper : ModelBase, ISerializable
    {
        protected byte[] buffer = new SoftMatchModel().ToBytes();

        public LearnedDataWrapper() { }

        /// <summary>The learned block; setting it shares the given block.</summary>
        public byte[] WrappedData
        {
            get { return buffer; }
            set { buffer = value; }
        }

        public bool Initialized => SoftMatchModel.FromBytes(buffer).Initialized;

        /// <summary>Forgets everything learned (single-type data has one algorithm, so the type is not kept).</summary>
        public void ResetLearnedData(int algType)
        {
            buffer = new SoftMatchModel().ToBytes();
        }

        /// <summary>Copies another wrapper's learned block (see WrappedData) into this one.</summary>
        public void CopyWrappedData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            buffer = (byte[])data.Clone();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("initialized", Initialized);
            info.AddValue("buffer", buffer);
        }

        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            buffer = (byte[])info.GetValue("buffer", typeof(byte[]));
        }
    }
}
