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

namespace SpotSeg_m
{
    public partial class SpotSegWrapper
    {
        /// <summary>
        /// Stand-in spot enhancement: the corrected source is the input (inverted when asked), and
        /// the enhanced image is the corrected source less its box mean over 2 WantSizeP1 + 1 pixels.
        /// </summary>
        public static void EnhanceImage(FENDEVO.SVRowWiseImage source, SpotsLearnedDataWrapper recipe, FENDEVO.SVRowWiseImage enhanced,
            FENDEVO.SVRowWiseImage corrected, bool invert)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (recipe == null) throw new ArgumentNullException("recipe");
            int[,] img = Module1.Read(source);
            int max = source.Precision >= 32 ? int.MaxValue : (1 << source.Precision) - 1;
            if (invert)
            {
                for (int y = 0; y < img.GetLength(1); y++) for (int x = 0; x < img.GetLength(0); x++) img[x, y] = max - img[x, y];
            }
            if (corrected != null)
            {
                if (!corrected.IsAllocated) corrected.Allocate(source.Width, source.Height, source.Precision);
                Module1.Write(corrected, img);
            }
            int[,] mean = Module1.BoxMean(img, Math.Max(1, recipe.WantSizeP1));
            for (int y = 0; y < img.GetLength(1); y++) for (int x = 0; x < img.GetLength(0); x++) img[x, y] = Math.Max(0, img[x, y] - mean[x, y]);
            Module1.Write(enhanced, img);
        }
    }
}
