/*
 * Creates a native class, optionally with initial samples, and adds samples to it. Each call
 * passes the wrapped native pointers to the CLI utility.
 */
using System;

namespace DRAREMEX.ClassifierToolWrapper
{
    public unsafe partial class Class
    {
        /// <summary>
        /// The new native class belongs to this wrapper. Null data leaves the class empty;
        /// otherwise every sample is added through AddData.
        /// </summary>
        private void Allocate(string name, Data[] data)
        {
            wrappedData = DRAREMEX.ClassifierToolCLI.Utility.New_Class(name);
            ownsNativeData = true;
            isDisposed = false;
            if (data != null)
                AddData(data);
        }

        /// <summary>The class keeps a copy of the sample's features; the sample stays with its owner.</summary>
        public void AddData(Data data)
        {
            // Both this class and the sample must hold a native structure before the native add is
            // called.
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            if (data == null || data.wrappedData == null)
                throw new ArgumentNullException("Data is null");
            DRAREMEX.ClassifierToolCLI.Utility.Class_AddData(wrappedData, data.wrappedData);
        }
    }
}
