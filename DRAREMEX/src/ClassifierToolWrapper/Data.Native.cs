/*
 * Creates the native sample behind a Data wrapper from a truth value and a feature vector, and
 * frees it again. Double features are narrowed to float before creation.
 */
using System;

namespace DRAREMEX.ClassifierToolWrapper
{
    public unsafe partial class Data
    {
        /// <summary>
        /// Each double is cast to float, so precision beyond float is lost. Null features stay
        /// null.
        /// </summary>
        private void Allocate(int truth, double[] features)
        {
            float[] values = null;
            if (features != null)
            {
                values = new float[features.Length];
                for (int i = 0; i < features.Length; i++)
                    values[i] = (float)features[i];
            }
            Allocate(truth, values);
        }

        private void Allocate(int truth, float[] features)
        {
            // The feature array is cloned before it is passed on. The wrapper owns the new native
            // sample.
            wrappedData = DRAREMEX.ClassifierToolCLI.Utility.New_Data(truth, features == null ? null : (float[])features.Clone());
            ownsNativeData = true;
            isDisposed = false;
        }

        /// <summary>
        /// Frees the native sample only when this wrapper owns it: Delete_Data first, then delete.
        /// The pointer is then nulled so a second call skips the frees.
        /// </summary>
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null && ownsNativeData)
            {
                DRAREMEX.ClassifierToolCLI.Utility.Delete_Data(wrappedData);
                DRAREMEX.ClassifierToolCLI.Utility.delete(wrappedData);
                wrappedData = null;
            }
            // The wrapper counts as disposed even when it did not own the native data.
            isDisposed = true;
        }
    }
}
