using System;
using System.IO;
using System.Drawing;
using DravoNia.Utility;

namespace DravoNia.Mining.RTree.Objects {

    public class RTreeDataSample {

        private const String MagicString = "RTreeDataSample";
        private double[] features;
        /// <summary>
        /// -1 is the unset value for the category, terminal node and label. Equals treats -1 in
        /// ClassifiedCategory as matching any category.
        /// </summary>
        private int classifiedCategory = -1;
        private int terminalNode = -1;
        private int label = -1;
        private String labelName = String.Empty;
        /// <summary>
        /// A weight of -1 marks a sample built by the default constructor whose weight was never
        /// set.
        /// </summary>
        private double weight = -1;
        private Rectangle objectBounds = Rectangle.Empty;
        private Guid objectID = Guid.Empty;
        private Guid fovGuid = Guid.Empty;
        private String fovName = String.Empty;

        #region Data Member Properties
        public double[] Features {
            get { return features; }
            set { features = value; }
        }

        public int ClassifiedCategory {
            get { return classifiedCategory; }
            set { classifiedCategory = value; }
        }

        public int TerminalNode {
            get { return terminalNode; }
            set { terminalNode = value; }
        }

        public int Label {
            get { return label; }
            set { label = value; }
        }

        public String LabelName {
            get { return labelName; }
            set { labelName = value; }
        }

        public double Weight {
            get { return weight; }
            set { weight = value; }
        }

        public Rectangle ObjectBounds {
            get { return objectBounds; }
            set { objectBounds = value; }
        }

        public Guid ObjectID {
            get { return objectID; }
            set { objectID = value; }
        }

        public Guid FovGuid {
            get { return fovGuid; }
            set { fovGuid = value; }
        }

        public String FovName {
            get { return fovName; }
            set { fovName = value; }
        }
        #endregion
        


        #region Constructor Overloads
        /// <summary>
        /// Default constructor 
        /// </summary>
        public RTreeDataSample() { }
      
        /// <summary>
        /// Constructor that splits out a sample on its constituent parts
        /// </summary>
        /// <param name="theFeatures">A blades observed features that will eventually be vectored for prediction</param>
        /// <param name="theLabel">The designated category/correct answer for the prediction</param>
        /// <param name="theWeight">How MUCH weight should the tree give this data sample when making categorical decisions</param>
        /// <param name="theObjectID">The identifier of the evaluated object</param>
        public RTreeDataSample(double[] theFeatures, int theLabel, double theWeight, Guid theObjectID) {
            features = theFeatures;
            label = theLabel;
            weight = theWeight;
            objectID = theObjectID;
        }

        /// <summary>
        /// Constructor that splits out a sample on its constituent parts including the label name
        /// </summary>
        /// <param name="theFeatures">A blades observed features that will eventually be vectored for prediction</param>
        /// <param name="theLabel">The designated category/correct answer for the prediction</param>
        /// <param name="theLabelName">The name associated with the numeric category for identification and resolution purposes</param>
        /// <param name="theWeight">How MUCH weight should the tree give this data sample when making categorical decisions</param>
        /// <param name="theObjectID">The identifier of the evaluated object</param>
        public RTreeDataSample(double[] theFeatures, int theLabel, String theLabelName, double theWeight, Guid theObjectID, Rectangle theObjectBounds, String theFovName) {
            features = theFeatures;
            label = theLabel;
            labelName = theLabelName;
            weight = theWeight;
            objectID = theObjectID;
            objectBounds = theObjectBounds;
            fovName = theFovName;
        }

        /// <summary>
        /// Constructor that splits out a sample on its constituent parts, including the label name AND FOV Guid
        /// </summary>
        /// <param name="theFeatures">A blades observed features that will eventually be vectored for prediction</param>
        /// <param name="theLabel">The designated category/correct answer for the prediction</param>
        /// <param name="theLabelName">The name associated with the numeric category for identification and resolution purposes</param>
        /// <param name="theWeight">How MUCH weight should the tree give this data sample when making categorical decisions</param>
        /// <param name="theObjectID">The identifier of the evaluated object</param>
        public RTreeDataSample(double[] theFeatures, int theLabel, String theLabelName, double theWeight, Guid theObjectID, Rectangle theObjectBounds, String theFovName, Guid theFovGuid)
            : this(theFeatures, theLabel, theLabelName, theWeight, theObjectID, theObjectBounds, theFovName)
        {
            fovGuid = theFovGuid;
        }

        /// <summary>
        /// Basic copy constructor.  Doesn't need deep copy calls as everything in this class is a value or value-ish type (i.e., strings) 
        /// </summary>
        /// <param name="input"></param>
        public RTreeDataSample(RTreeDataSample input) {
            // The features array is cloned so edits to the copy do not reach the source sample. A
            // source with null features throws here.
            features = (double[])input.features.Clone();
            classifiedCategory = input.classifiedCategory;
            terminalNode = input.terminalNode;
            label = input.label;
            labelName = input.labelName;
            weight = input.weight;
            objectID = input.objectID;
            objectBounds = input.objectBounds;
            fovName = input.fovName;
            fovGuid = input.fovGuid;
        }
        #endregion

        /// <summary>
        /// Tells the data sample which node it ends at during predictions.
        /// </summary>
        /// <param name="nodeIndex"></param>
        public void setTerminalNode(int nodeIndex) {
            terminalNode = nodeIndex;
        }
        
        #region Overrides Equals

        public override bool Equals(object obj)
        {
            RTreeDataSample newObj = obj as RTreeDataSample;
            if (newObj != null)
            {

                // Two samples match when both categories agree or either is still -1, and the FOV
                // GUID or FOV name agrees. Label, weight, object ID and bounds are not compared.
                // GetHashCode is not overridden, so hash-based collections will not group equal
                // samples.
                if ((ClassifiedCategory == -1 || newObj.ClassifiedCategory == -1 || ClassifiedCategory == newObj.ClassifiedCategory) &&
                     (FovGuid == newObj.FovGuid || FovName == newObj.FovName))
                {
                    //first try value  types
                    for (int i = 0; i < Features.Length; i++)
                    {
                        // Only this sample's length bounds the loop, so a shorter newObj.Features
                        // throws IndexOutOfRangeException, and a longer one can still compare
                        // equal. A null Features on either side throws NullReferenceException.
                        if (Features[i] != newObj.Features[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion


        #region Read / Write Serialization

        /// <summary>
        /// Writes the object to disk as 1s and 0s
        /// </summary>
        /// <param name="bWriter"></param>
        /// <returns></returns>
        public bool Serialize(BinaryWriter bWriter) {
            try {
                // The field order written below is the file format. Deserialize reads the same
                // fields in the same order, so any change here must be made there as well.
                bWriter.Write(RTreeDataSample.MagicString);
                bWriter.Write(features.Length);
                for (int i = 0; i < features.Length; i++) {
                    bWriter.Write(features[i]);
                }              
                bWriter.Write(classifiedCategory);
                bWriter.Write(terminalNode);
                bWriter.Write(label);
                // A null or empty name is written as a length of 0 with no characters after it, so
                // a null name reads back as String.Empty.
                if (labelName == null || labelName == String.Empty || labelName.Length == 0) {
                    bWriter.Write(0);
                }
                else {
                    // The written count is in chars, and Deserialize reads back that many chars
                    // with ReadChars. Reader and writer must share an encoding for the chars to
                    // consume the same bytes.
                    bWriter.Write((int)labelName.Length);
                    bWriter.Write(((String)labelName).ToCharArray());
                }
                bWriter.Write(weight);
                bWriter.Write(objectBounds.X);
                bWriter.Write(objectBounds.Y);
                bWriter.Write(objectBounds.Width);
                bWriter.Write(objectBounds.Height);
                // Guid.ToByteArray always gives 16 bytes, which matches the fixed ReadBytes(16) in
                // Deserialize.
                bWriter.Write((byte[])objectID.ToByteArray());
                if (fovName == null || fovName == String.Empty || fovName.Length == 0)
                {
                    bWriter.Write(0);
                }
                else
                {
                    bWriter.Write(fovName.Length);
                    bWriter.Write(fovName.ToCharArray());
                }
                // The FOV GUID is written last so that the older layout, which lacks it, is a
                // prefix of this one. Deserialize with newFormat false stops before this field.
                bWriter.Write((byte[])fovGuid.ToByteArray());
            }
            catch {
                Msg.Error("Failed to serialize the RTreeDataSample object.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the object back from its binary form
        /// </summary>
        /// <param name="bReader"></param>
        /// <returns></returns>
        public bool Deserialize(BinaryReader bReader) {
            // The single-argument overload assumes the current layout, in which the trailing FOV
            // GUID is present.
            return Deserialize(bReader, true);
        }

        /// <summary>
        /// Reads the object back from its binary form
        /// </summary>
        /// <param name="bReader"></param>
        /// <returns></returns>
        public bool Deserialize(BinaryReader bReader, Boolean newFormat) {
            try {
                String MagicStringCheck = bReader.ReadString();
                // A leading tag that does not match means the stream is not positioned at a
                // sample, so nothing else is read.
                if (!MagicStringCheck.Equals(RTreeDataSample.MagicString)) {
                    Msg.Error("Failed to deserialize the RTreeDataSample object.");
                    return false;
                }
                int numFeatures = bReader.ReadInt32();
                // The array is sized from the stored count. A count of 0 gives an empty array, and
                // a negative count throws OverflowException, which the catch turns into false.
                features = new double[numFeatures];
                for (int i = 0; i < numFeatures; i++) {
                    features[i] = bReader.ReadDouble();
                }
                classifiedCategory = bReader.ReadInt32();
                terminalNode = bReader.ReadInt32();
                label = bReader.ReadInt32();
                int labelNameLen = bReader.ReadInt32();
                if (labelNameLen == 0) {
                    labelName = String.Empty;
                }
                else {
                    char[] thisString = new char[labelNameLen];
                    // ReadChars can return fewer chars than asked for at end of stream. The result
                    // replaces the preallocated array, so the name is built from what was actually
                    // read.
                    thisString = bReader.ReadChars(labelNameLen);
                    labelName = new String(thisString);
                }
                weight = bReader.ReadDouble();
                int boundsX = bReader.ReadInt32();
                int boundsY = bReader.ReadInt32();
                int boundsW = bReader.ReadInt32();
                int boundsH = bReader.ReadInt32();
                objectBounds = new Rectangle(boundsX, boundsY, boundsW, boundsH);
                byte[] blobID = bReader.ReadBytes(16);
                // The Guid constructor needs exactly 16 bytes. A truncated stream gives fewer, it
                // throws, and the call returns false.
                objectID = new Guid(blobID);

                int fovStringLength = bReader.ReadInt32();
                if (fovStringLength == 0)
                {
                    fovName = String.Empty;
                }
                else
                {
                    char[] fovString = new char[fovStringLength];
                    fovString = bReader.ReadChars(fovStringLength);
                    fovName = new String(fovString);
                }

                // Pass newFormat false only for streams written without the FOV GUID. A mismatch
                // here misaligns every following record in the stream.
                if (newFormat)
                {
                    byte[] fovBlobID = bReader.ReadBytes(16);
                    fovGuid = new Guid(fovBlobID);
                }
            }
            catch {
                Msg.Error("Failed to deserialize the RTreeDataSample object.");
                return false;
            }

            return true;
        }
        #endregion

        #region Static Members
        /// <summary>
        /// One logger is shared by every instance and is used by both serialization paths to report
        /// failures.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("RTreeDataSample");
        #endregion
    }
}
