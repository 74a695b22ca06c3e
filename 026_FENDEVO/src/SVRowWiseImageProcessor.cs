using System;
using DravoNia.Utility;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Reflection;

namespace FENDEVO
{
    public partial class SVRowWiseImageProcessor : SVImageProcessor
    {
        /// <summary>
        /// Pointer to the native engine every wrapper method calls through; it is null if the
        /// native allocation returned null, and no method checks it before use.
        /// </summary>
        protected unsafe X86ImageProcessor* processorHandle;
        protected LogMessenger msg;

        public SVRowWiseImageProcessor()
        {
            unsafe
            {
                // Raw native storage is allocated first and the engine is then built in place
                // inside it, so the engine is created only when the allocation succeeded.
                X86ImageProcessor* memory = (X86ImageProcessor*)Module1.@new(96ul);
                processorHandle = memory != null ? Module1.CreateX86ImageProcessor(memory) : null;
            }            
            msg = new LogMessenger("SVRowWiseImageProcessor");
        }

        /// <summary>
        /// Runs the finalizer now and suppresses the later one, so native cleanup happens exactly
        /// once; the instance must not be used after this call.
        /// </summary>
        public void ReleaseNative()
        {
            GC.SuppressFinalize(this);
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }

        /// <summary>
        /// Shared instance created when the type is first used; callers using it share one native
        /// engine.
        /// </summary>
        public static SVRowWiseImageProcessor Default = new SVRowWiseImageProcessor();
    }
}
