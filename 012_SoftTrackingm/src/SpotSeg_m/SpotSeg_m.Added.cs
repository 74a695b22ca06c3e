// The spots learned-data wrapper's missing half (default block, copy, serialization) and the spot
// enhancement entry SVRecognition's soft matching calls.
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace SpotSeg_m
{
    public partial class SpotsLearnedDataWrapper
    {
        public unsafe SpotsLearnedDataWrapper()
        {
            learnedData = (SpotsLearnedData*)Module1.Allocate((ulong)sizeof(SpotsLearnedData));
            Module1.SetDefaultSpotsLearnedData(learnedData);
        }

        /// <summary>The learned intensity threshold of the wanted spots.</summary>
        public unsafe int WantT
        {
            get { return learnedData->wantT; }
            set { learnedData->wantT = value; }
        }

        /// <summary>True once the learned data has been set from teaching or a copy.</summary>
        public unsafe bool Initialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return learnedData->initialized != 0; }
        }

        /// <summary>Copies another wrapper's learned block (see WrappedData) into this one.</summary>
        public unsafe void CopyWrappedData(IntPtr data)
        {
            if (data == IntPtr.Zero)
            {
                throw new ArgumentNullException("data");
            }
            *learnedData = *(SpotsLearnedData*)data.ToPointer();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            unsafe { info.AddValue("LearnedData", Module1.ReadBlock(learnedData, sizeof(SpotsLearnedData))); }
        }

        public virtual unsafe void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (learnedData == null)
            {
                learnedData = (SpotsLearnedData*)Module1.Allocate((ulong)sizeof(SpotsLearnedData));
            }
            Module1.WriteBlock(learnedData, sizeof(SpotsLearnedData), (byte[])info.GetValue("LearnedData", typeof(byte[])));
        }
    }
}
