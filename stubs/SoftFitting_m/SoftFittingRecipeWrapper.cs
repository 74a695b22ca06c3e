// Stands in for SoftFitting_m.SoftFittingRecipeWrapper, the soft-fitting (partition) learned data of the
// native library. The learned block is held as bytes (WrappedData; SoftMatching_m's partition members fill
// it), written with the flags as "initialized", "buffer", "recipeVersion" and "smoothingKernelSize".
using System;
using System.IO;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace SoftFitting_m
{
    [Serializable]
    public class SoftFittingRecipeWrapper : ModelBase, ISerializable
    {
        protected byte[] buffer = new byte[0];
        protected bool initialized;
        protected int recipeVersion = 300;
        protected int smoothingKernelSize = 3;

        public SoftFittingRecipeWrapper() { }

        public byte[] WrappedData
        {
            get { return buffer; }
            set { buffer = value; }
        }

        public bool Initialized
        {
            get { return initialized; }
            set { initialized = value; }
        }

        /// <summary>Version of the teaching method; 300 and later teach over all samples at once and smooth the seeds.</summary>
        public int RecipeVersion
        {
            get { return recipeVersion; }
            set { recipeVersion = value; }
        }

        public int SmoothingKernelSize
        {
            get { return smoothingKernelSize; }
            set { smoothingKernelSize = value; }
        }

        public void CopyWrappedData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            buffer = (byte[])data.Clone();
            initialized = buffer.Length > 0;
        }

        /// <summary>Reads a learned block saved on its own (a .sfr file).</summary>
        public void LoadWrappedDataFromFile(string path)
        {
            CopyWrappedData(File.ReadAllBytes(path));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("initialized", initialized);
            info.AddValue("buffer", buffer);
            info.AddValue("recipeVersion", recipeVersion);
            info.AddValue("smoothingKernelSize", smoothingKernelSize);
        }

        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            initialized = info.GetBoolean("initialized");
            buffer = (byte[])info.GetValue("buffer", typeof(byte[]));
            recipeVersion = info.GetInt32("recipeVersion");
            smoothingKernelSize = info.GetInt32("smoothingKernelSize");
        }
    }
}
