// Stands in for SoftMatching_m.MultiTypeLearnedDataWrapper, the multi-type (several want types, 2-D or
// 2.5-D) soft-matching learned data of the native library. The learned block is held as bytes
// (WrappedData) and written as "initialized" and "buffer"; the algorithm type and the 3-D flag are in it.
using System;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace SoftMatching_m
{
    [Serializable]
    public class MultiTypeLearnedDataWrapper : ModelBase, ISerializable
    {
        protected byte[] buffer;

        public MultiTypeLearnedDataWrapper(int algType, bool use3D)
        {
            buffer = new SoftMatchModel { AlgType = algType, Use3D = use3D }.ToBytes();
        }

        public MultiTypeLearnedDataWrapper(MultiTypeLearnedDataWrapper copy, int algType)
        {
            SoftMatchModel m = SoftMatchModel.FromBytes(copy.buffer);
            m.AlgType = algType;
            buffer = m.ToBytes();
        }

        /// <summary>Takes the single-type learned data as the first want type.</summary>
        public MultiTypeLearnedDataWrapper(LearnedDataWrapper single, int algType)
        {
            SoftMatchModel m = SoftMatchModel.FromBytes(single.WrappedData);
            m.AlgType = algType;
            buffer = m.ToBytes();
        }

        public MultiTypeLearnedDataWrapper(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        /// <summary>The learned block; setting it shares the given block.</summary>
        public byte[] WrappedData
        {
            get { return buffer; }
            set { buffer = value; }
        }

        public bool Initialized => SoftMatchModel.FromBytes(buffer).Initialized;

        public bool Has3DRecipe() => SoftMatchModel.FromBytes(buffer).Use3D;

        /// <summary>Sets whether the data about to be read is 2.5-D.</summary>
        public void SetDeserializedType(bool use3D)
        {
            SoftMatchModel m = SoftMatchModel.FromBytes(buffer);
            m.Use3D = use3D;
            buffer = m.ToBytes();
        }

        /// <summary>Forgets everything learned; keeps the 3-D flag and takes the given algorithm type.</summary>
        public void ResetLearnedData(int algType)
        {
            buffer = new SoftMatchModel { AlgType = algType, Use3D = Has3DRecipe() }.ToBytes();
        }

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
            bool use3D = buffer != null && Has3DRecipe();
            SoftMatchModel m = SoftMatchModel.FromBytes((byte[])info.GetValue("buffer", typeof(byte[])));
            m.Use3D = use3D;
            buffer = m.ToBytes();
        }
    }
}
