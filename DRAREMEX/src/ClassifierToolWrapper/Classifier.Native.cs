/*
 * Wraps a native classifier. It can be created empty or cloned, and is used in order: add classes,
 * train, then classify samples. The model can be saved to and loaded from a file, or turned into
 * and restored from a byte buffer under the "buffer" serialization key. Every call except
 * construction and SetObjectData throws when no native structure exists.
 */
using System;
using System.Runtime.Serialization;
using DRAREMEX.MachineLearningWrapper;

namespace DRAREMEX.ClassifierToolWrapper
{
    unsafe public partial class Classifier
    {
        public Classifier()
        {
            wrappedData = ClassifierToolCLI.Utility.NewClassifier();
            isDisposed = false;
        }

        /// <summary>
        /// copyClassData is passed straight to the native clone, which decides whether the source's
        /// class data come along.
        /// </summary>
        public Classifier(Classifier source, bool copyClassData)
        {
            wrappedData = ClassifierToolCLI.Utility.CloneClassifier(source.wrappedData, copyClassData);
            isDisposed = false;
        }

        /// <summary>
        /// The class must already have a native structure; its pointer is handed over as a native
        /// class pointer.
        /// </summary>
        public void AddClass(Class theClass)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            if (theClass == null || theClass.Native == IntPtr.Zero)
                throw new ArgumentNullException("Class is null");
            ClassifierToolCLI.Utility.Classifier_AddClass(wrappedData, (DRAREMEX.ClassifierTool.Class*)theClass.Native.ToPointer());
        }

        /// <summary>
        /// Trains on the classes added so far, so AddClass calls must come first.
        /// </summary>
        public void Train()
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            ClassifierToolCLI.Utility.Classifier_Train(wrappedData);
        }

        /// <summary>Returns the index of the class the sample belongs to and stores it as the sample's prediction.</summary>
        public int Classify(Data data)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            if (data == null || data.wrappedData == null)
                throw new ArgumentNullException("Data is null");
            return ClassifierToolCLI.Utility.Classifier_Classify(wrappedData, data.wrappedData);
        }

        public void SaveModel(string fileName)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            ClassifierToolCLI.Utility.SaveModel(wrappedData, fileName);
        }

        /// <summary>
        /// totalClasses goes to the native loader together with the file name.
        /// </summary>
        public void LoadModel(string fileName, int totalClasses)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            ClassifierToolCLI.Utility.LoadModel(wrappedData, fileName, totalClasses);
        }

        /// <summary>
        /// Stores the native serialization (made with the SaveData setting) as one byte array under
        /// "buffer", the key SetObjectData reads.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            info.AddValue("buffer", ClassifierToolCLI.Utility.Serialize(wrappedData, SaveData));
        }

        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            byte[] buffer = info.GetValue("buffer", typeof(byte[])) as byte[];
            // A classifier restored without a native structure gets a new empty one first, and the
            // buffer is deserialized into it.
            if (wrappedData == null)
                wrappedData = ClassifierToolCLI.Utility.NewClassifier();
            ClassifierToolCLI.Utility.Deserialize(wrappedData, buffer);
        }
    }
}
