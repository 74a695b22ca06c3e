// Stands in for SoftMatching_m.FeatureLearnedDataWrapper, the learned data of feature (measurement series)
// soft matching in the native library. The learned block is held as bytes (WrappedData), written as
// "initialized" and "buffer"; an empty block means nothing has been learned.
using System;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace SoftMatching_m
{
    [Serializable]
    public class FeatureLearnedDataWrapper : ModelBase, ISerializable
    {
        protected byte[] buffer = new byte[0];

        public FeatureLearnedDataWrapper() { }

        public byte[] WrappedData
        {
            get { return buffer; }
            set { buffer = value; }
        }

        public bool Initialized => buffer != null && buffer.Length > 0;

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
