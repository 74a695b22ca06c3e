/*
 * Holds a labelled sample table for tree building. Each sample has a feature vector, a category
 * index and a weight, and the set also keeps feature names, category values and names, and
 * selection masks over features and categories. Data comes either from a plain-text .rtd file or
 * from an array of RTreeDataSample objects. An .rtd file has a header of key lines ending at a
 * <DATA> marker, followed by one sample per line. Either load path ends by building the
 * name-to-index table and setting Initialized. Indexers and copy-returning properties expose the
 * data, export methods turn it into DataTables, and Serialize and Deserialize write and read every
 * field in one fixed order, so the two must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using DravoNia.Utility;

namespace DravoNia.Mining.RTree.Objects
{
	/// <summary>
	/// Samples live in an ArrayList of RTreeDataSample. A sample's Label is a position in labels
	/// and labelNames, not the raw category value read from a file, so code that prints or compares
	/// labels must go through those arrays.
	/// </summary>
	public class RTreeDataSet
    {
        /// <summary>
        /// One logger shared by all instances; parse and export failures are reported through it
        /// and then skipped or turned into a false or null result, not thrown.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("RTreeDataSet");
        private string dataSetName;
        public string DataSetName
        {
            get { return dataSetName; }
            set { dataSetName = value; }
        }


        /// <summary>
        /// Written first by Serialize and checked first by Deserialize, which returns false without
        /// reading further when the stream starts with any other string.
        /// </summary>
        private static string MagicString = "RTreeDataSet";
        /// <summary>
        /// Set true at the end of each load path. The default constructor and a file path without
        /// the .rtd extension leave it false with every array null.
        /// </summary>
        public bool Initialized = false;

        private int numSamples = 0;
        private int numFeatures = 0;
        /// <summary>
        /// Bounds of the raw category values. PrepareLabels and the file loader without
        /// AllCategories size labels as maxCategoryIndex+1, so positions below the minimum hold
        /// value 0 with a null name.
        /// </summary>
        private int minCategoryIndex = 0;
        private int maxCategoryIndex = 0;
        private int numCategories = 0;
        private int numUsedCategories = 0;
        /// <summary>
        /// Carried through Serialize and Deserialize; no load path in this class assigns it.
        /// </summary>
        private int numReservedCategories = 0;

        private string[] featureNames = null;

        /// <summary>
        /// Maps each feature name to its column. With duplicate names the later column wins,
        /// because the table is filled by assignment in index order.
        /// </summary>
        private Hashtable indexOfFeature;

        /// <summary>
        /// One bit per feature and one bit per position in labels. The file loader drops samples
        /// whose category bit is off, and ExportFeatureTable uses the feature bits to choose
        /// columns.
        /// </summary>
        private BitArray selectedFeatures = null;
        private BitArray selectedCategories = null;

        /// <summary>
        /// labels[i] is the raw category value for label index i, and labelNames[i] is its display
        /// name; every load path builds both with the same length.
        /// </summary>
        private int[] labels = null;
        private string[] labelNames = null;

        /// <summary>
        /// Per-feature minimum and maximum over parsed values, and per-label sample counts; only
        /// the file loader fills them with data.
        /// </summary>
        private double[] featureMin;
        private double[] featureMax;
        private int[] categoryCount;

        /// <summary>
        /// NonSerialized only matters to runtime serializers; the hand-written Serialize below
        /// writes this list explicitly.
        /// </summary>
        [NonSerialized] ArrayList sampleDataList = null;
        /// <summary>
        /// Selects what the [Index, int] indexer returns. CategoryNumber has no case there, so
        /// asking for it logs an error and yields null.
        /// </summary>
        public enum Index 
        {
            NameOfFeature = 0,
            LabelValue = 1,
            CategoryNumber = 2,
            Weight = 3
        }

        /// <summary>
        /// Returns a boxed value chosen by type: a feature name by column, or a sample's Label or
        /// Weight by sample position. Out-of-range indexes throw from the underlying array or
        /// ArrayList.
        /// </summary>
        public object this[Index type, int index]
        {
            get
            {
                object retObj = null;
                RTreeDataSample data = null;
                switch (type)
                {
                    case Index.NameOfFeature:
                        retObj = featureNames[index];
                        break;
                    case Index.LabelValue:
                        data = (RTreeDataSample)sampleDataList[index];
                        retObj = data.Label;
                        break;
                    case Index.Weight:
                        data = (RTreeDataSample)sampleDataList[index];
                        retObj = data.Weight;
                        break;
                    default:
                        Msg.Error("Index type not handled by [Index,int]->object indexer");
                        break;
                }
                return retObj;
            }
        }

        /// <summary>
        /// Throws for an unknown name: the Hashtable yields null, and unboxing null to int throws
        /// NullReferenceException.
        /// </summary>
        public int this[string featureName]
        {
            get
            {
                return (int)indexOfFeature[featureName];
            }
        }

        /// <summary>
        /// sample is a position in the sample list and feat is a column; for example, this[3, 0] is
        /// the first feature of the fourth sample.
        /// </summary>
        public double this[int sample, int feat]
        {
            get
            {
                RTreeDataSample data = (RTreeDataSample)sampleDataList[sample];
                return data.Features[feat];
            }
        }

        /// <summary>
        /// Returns the stored sample itself, so changes made through it change the data set.
        /// </summary>
        public RTreeDataSample this[int index]
        {
            get
            {
                return (RTreeDataSample)sampleDataList[index];
            }
        }

        /// <summary>
        /// ArrayList.Clone is shallow: adding to or removing from the copy leaves this set alone,
        /// but the RTreeDataSample objects are shared.
        /// </summary>
        public ArrayList SampleDataList
        {
            get
            {
                ArrayList copySampleData = (ArrayList)sampleDataList.Clone();
                return copySampleData;
            }
        }

        #region generic properties
        /// <summary>
        /// The Category attribute groups these read-only counts in a property grid;
        /// Browsable(false) below hides the array properties from it.
        /// </summary>
        [System.ComponentModel.Category("Data Set")]
        public int NumSamples {
            get { return numSamples; }
		}
        [System.ComponentModel.Category("Data Set")]
        public int NumFeatures {
            get { return numFeatures; }
        }
        [System.ComponentModel.Category("Data Set")]
        public int MinCategoryIndex {
            get { return minCategoryIndex; }
        }
        [System.ComponentModel.Category("Data Set")]
        public int MaxCategoryIndex {
            get { return maxCategoryIndex; }
        }
        [System.ComponentModel.Category("Data Set")]
        public int NumCategories {
            get { return numCategories; }
        }
        [System.ComponentModel.Category("Data Set")]
        public int NumUsedCategories {
            get { return numUsedCategories; }
        }
        [System.ComponentModel.Category("Data Set")]
        public int NumReservedCategories {
            get { return numReservedCategories; }
        }

        /// <summary>
        /// Both getter and setter copy the bits, so callers never share the internal mask; the
        /// setter does not compare the length with NumFeatures.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public BitArray SelectedFeatures
        {
            get
            {
                BitArray copyFeatures = new BitArray(selectedFeatures);
                return copyFeatures; 
            }
            set { selectedFeatures = new BitArray(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public BitArray SelectedCategories
        {
            get
            {
                BitArray copyCategories = new BitArray(selectedCategories);
                return copyCategories; 
            }
            set { selectedCategories = new BitArray(value); }
        }

        /// <summary>
        /// Returns a copy, so editing the result leaves the set unchanged.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int[] Labels
        {
            get
            {
                int[] copyLabels = (int[])labels.Clone();
                return copyLabels;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public string[] LabelNames
        {
            get
            {
                string[] copyLabelNames = (string[])labelNames.Clone();
                return copyLabelNames;
            }
        }

        /// <summary>
        /// Filters entries equal to exactly "None". A null name, as PrepareLabels leaves below the
        /// minimum category, is kept because null does not equal "None".
        /// </summary>
        public string[] LabelNamesWithoutNone
        {
            get
            {
                List<string> noneRemovedLabelNameList = new List<string>();
                for (int i = 0; i < labelNames.Length; i++)
                {
                    if (labelNames[i] != "None")
                    {
                        noneRemovedLabelNameList.Add(labelNames[i]);
                    }
                }
                return noneRemovedLabelNameList.ToArray();
            }
        }

        /// <summary>
        /// A single extension without the dot, matching the ".rtd" check in the file constructors.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string[] FileExtensions
        {
            get
            {
                string[] files = new string[1];
                files[0] = "rtd";
                return files;
            }
        }

        #endregion

        #region constructors
        public RTreeDataSet()
        {
        }

        /// <summary>
        /// The extension test is an ordinal, case-sensitive comparison. "data.RTD" or any other
        /// extension loads nothing and leaves Initialized false.
        /// </summary>
        public RTreeDataSet(string dataFile) 
        {
            // check the file's extension
            string extension = System.IO.Path.GetExtension(dataFile);
            if (extension.Equals(".rtd"))
            {
                // load in the rtd-format plain text data
                LoadFromRTDFile(dataFile, false); 
            }
        }
        /// <summary>
        /// skipData true parses only the header. Labels, names and selections are set, but no
        /// sample lines are read, so NumSamples is 0.
        /// </summary>
        public RTreeDataSet(string dataFile, bool skipData) 
        {
            // check the file's extension
            string extension = System.IO.Path.GetExtension(dataFile);
            if (extension.Equals(".rtd"))
            {
                // load in the rtd-format plain text data
                LoadFromRTDFile(dataFile, skipData); 
            }
        }

        /// <summary>
        /// Category values become 0 to labels.Length-1, named by the given labels.
        /// </summary>
        public RTreeDataSet(RTreeDataSample[] dataSamples, string[] feats, string[] labels)
        {
            LoadFromDataSamples(dataSamples, feats, labels);
        }

        public RTreeDataSet(RTreeDataSample[] dataSamples, string[] feats, bool[] selectedFeats, string[] labels)
        {
            LoadFromDataSamples(dataSamples, feats, selectedFeats, labels);
        }

        /// <summary>
        /// No label names are given, so names are the category numbers as text, and every feature
        /// stays selected.
        /// </summary>
        public RTreeDataSet(RTreeDataSample[] dataSamples, 
                            string[] feats, 
                            int minCatIndex, int maxCatIndex, int numCats)
        {   LoadFromDataSamples(dataSamples, feats, null, minCatIndex, maxCatIndex, numCats);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds a mask of numFeatures bits from a line of feature numbers, so numFeatures must
        /// already hold the header value. For "SelectedFeatures 0 2" with three features the mask
        /// is true, false, true. A number of 3 or more makes the BitArray indexer throw, which
        /// lands in the catch and is logged.
        /// </summary>
        private BitArray GetFeatureSelection(string selectedFeatLine)
        {
            BitArray returnBitArray = new BitArray(numFeatures);

            // First, try to parse the selected features line.
            string[] strSelectedFeat;
            // Splits on runs of spaces only; a tab stays inside a token, and that token then fails
            // to parse.
            Regex r = new Regex("[ ]+");
            int i, selFeat;

            strSelectedFeat = r.Split(selectedFeatLine);

            // Index 0 is the key word, so parsing starts at 1. Tokens that fail to parse or are
            // out of range are skipped.
            for (i=1; i < strSelectedFeat.Length; i++)
            {
                try
                {
                    selFeat = Convert.ToInt32(strSelectedFeat[i]);
                    returnBitArray[selFeat] = true;
                }
                catch
                {
                    Msg.Error("Could not parse {0} as selected feature number - ignoring", strSelectedFeat[i]);
                    continue;
                }
            }

            return returnBitArray;
        }

        /// <summary>
        /// Marks positions in theAllCategories, not raw values. With labels {0, 3, 5} and
        /// "SelectedCategories 3 5" the mask is false, true, true. A value absent from the array is
        /// dropped without a log; only a failed parse is logged.
        /// </summary>
        private BitArray GetCategorySelection(string selectedCatLine, int[] theAllCategories)
        {
            BitArray returnBitArray = new BitArray(theAllCategories.Length);

            // Second, try to parse the selected categories line.
            string[] strSelectedCats;
            Regex r = new Regex("[ ]+");
            int i, j, selCat;

            strSelectedCats = r.Split(selectedCatLine);

            // Tokens that fail to parse are skipped, as in GetFeatureSelection.
            for (i=1; i < strSelectedCats.Length; i++)
            {
                try
                {
                    selCat = Convert.ToInt32(strSelectedCats[i]);
                    for (j = 0; j < theAllCategories.Length; j++)
                    {
                        if (theAllCategories[j] == selCat)
                        {
                            returnBitArray[j] = true;
                            break;
                        }
                    }
                }
                catch
                {
                    Msg.Note("Could not parse {0} as selected category number - ignoring", strSelectedCats[i]);
                }
            }

            return returnBitArray;
        }

        /// <summary>
        /// Parses every integer after the key, sorts them ascending and returns the count through
        /// theNumCat. "AllCategories 5 1 3" gives [1, 3, 5] and 3. Unlike ParseCategories, it
        /// expects values only, without names.
        /// </summary>
        private int[] GetAllCategories(string allCategoriesLine, ref int theNumCat)
        {
            ArrayList listOfAllCategories = new ArrayList();
            // First, try to parse the all categories line.
            string[] strAllCats;
            Regex r = new Regex("[ ]+");
            int i, selCat;

            strAllCats = r.Split(allCategoriesLine);
            selCat = 0;

            for (i = 1; i < strAllCats.Length; i++)
            {
                try
                {
                    selCat = Convert.ToInt32(strAllCats[i]);
                    listOfAllCategories.Add(selCat);
                }
                catch
                {
                    Msg.Note("Could not parse {0} as selected category number - ignoring", strAllCats[i]);
                }
            }
            // Sorting works because every element is a boxed int; duplicates are kept.
            listOfAllCategories.Sort();
            int[] arrOfAllCats = new int[listOfAllCategories.Count];

            for (int j = 0; j < listOfAllCategories.Count; j++)
            {
                arrOfAllCats[j] = (int)listOfAllCategories[j];
            }
            theNumCat = listOfAllCategories.Count;
            return arrOfAllCats;
        }

        /// <summary>
        /// Passing min 0 and max labels.Length-1 makes PrepareLabels allocate exactly labels.Length
        /// slots, so the copy loop stays in range. For example, {"A", "B"} gives labels [0, 1]
        /// named A and B.
        /// </summary>
        private void LoadFromDataSamples(RTreeDataSample[] dataSamples, 
                string[] feats, string[] labels)
        {
            LoadFromDataSamples(dataSamples, feats, null, 0, labels.Length-1, 
                                labels.Length);
            // Must run after the call, because PrepareLabels replaces labelNames with numeric
            // names.
            for (int i = 0; i < labels.Length; i++)
            {
				labelNames[i] = labels[i];
			}
        }


        private void LoadFromDataSamples(RTreeDataSample[] dataSamples,
                string[] feats, bool[] selectedFeats, string[] labels)
        {
            LoadFromDataSamples(dataSamples, feats, selectedFeats, 0, labels.Length-1, labels.Length);
            for (int i = 0; i < labels.Length; i++)
            {
				labelNames[i] = labels[i];
			}
        }


        /// <summary>
        /// The arrays get max+1 slots so a raw value can serve as its own index. With min 2 and max
        /// 4 there are 5 slots: labels is [0, 0, 2, 3, 4] and the names are null, null, "2", "3",
        /// "4".
        /// </summary>
        private void PrepareLabels(int min, int max)
        {
			labelNames = new string[max+1];
			labels = new int[max+1]; 
            for (int i = min; i <= max; i++)
            {
                labels[i] = i;
                labelNames[i] = i.ToString();
            }
        }

        /// <summary>
        /// Takes the given arrays as the set's data. featureNames keeps a reference to feats, and
        /// sample objects are stored as given rather than copied, so later changes by the caller
        /// show through.
        /// </summary>
        private void LoadFromDataSamples(RTreeDataSample[] dataSamples,
                string[] feats, bool[] selectedFeats, 
                int minCatIndex, int maxCatIndex, int numCats)
        {
			// getting data size
			numSamples = dataSamples.Length;
			numFeatures = feats.Length;
			minCategoryIndex = minCatIndex;
			maxCategoryIndex = maxCatIndex;
			// The category range and count are used as passed; numCats sizes categoryCount and
			// selectedCategories independently of maxCatIndex.
			numCategories = numCats;
            numUsedCategories = numCategories;

			// storing the feature names
			featureNames = feats;

			// preparing labels
			PrepareLabels(minCategoryIndex, maxCategoryIndex);

			// making a hash for names of the features
			indexOfFeature = new Hashtable();
			int i;
			for (i=0; i<numFeatures; ++i)
				indexOfFeature[featureNames[i]] = i;
			

			// some other preparations
			sampleDataList = new ArrayList(NumSamples);

			// Allocated but left at zero here; only the file loader computes ranges and counts.
			featureMin = new double[numFeatures];
			featureMax = new double[numFeatures];
			categoryCount = new int[numCategories];
            selectedFeatures  = new BitArray(numFeatures, true);
            selectedCategories = new BitArray(numCategories, true);

            // A selectedFeats array of a different length is ignored, and every feature stays
            // selected.
            if (selectedFeats != null && selectedFeats.Length == numFeatures)
            {
                for (i = 0; i < numFeatures; i++)
                {
                    selectedFeatures[i] = selectedFeats[i];
                }

            }

            bool nanIn = false;
            // read in samples
            foreach (RTreeDataSample data in dataSamples)
            {
                nanIn   = false;
                for (i = 0; i < NumFeatures; i++)
                {
                    // NaN values are replaced in place, inside the caller's own sample objects, by
                    // float.MaxValue, which IsValid then reports as invalid.
                    if (double.IsNaN(data.Features[i]))
                    {
                        data.Features[i] = float.MaxValue;
                    }
                }
                if (!nanIn)
                {
                    sampleDataList.Add(data);
                }
            }
            // Recounted from the list so NumSamples matches what was stored.
            numSamples = sampleDataList.Count;
			Initialized = true;
		}

        /// <summary>
        /// Reads the header until &lt;DATA&gt; or 100 lines, then builds labels, feature names and
        /// selection masks from what was seen. Only then does it read sample lines, because each
        /// sample's category must be looked up in labels and filtered by selectedCategories. Header
        /// keys are matched case-sensitively on their first token, and unknown keys are ignored.
        /// </summary>
        private void LoadFromRTDFile(string path, bool skipData)
        {
            FileStream fin = null;
            // Open errors are caught here and leave fin null; new StreamReader(null) then throws
            // ArgumentNullException, so the constructor still fails.
            try
            {
                fin = File.OpenRead(path);
            }
            catch
            {
            }
            StreamReader sr = new StreamReader(fin);
            string inputLine, val, key, strFeatureNames = null, strSelectedFeat=null, strSelectedCategories = null, strAllCategories = null;
            int lineLength, iVal = 0, i, j, k;
            int numSamplesInFile = 0;
            bool endOfHeader = false;
            bool hasVersion = false;
            bool hasNumSamples = false;
            bool hasNumFeatures = false;
            bool hasMinCategoryIndex = false;
            bool hasMaxCategoryIndex = false;
            bool hasFeatureNames = false;
            bool hasSelectedFeatures = false;
            bool hasSelectedCategories = false;
            bool hasAllCategories = false;

            string[] strNumbers;
            Regex r = new Regex("[ ]+");

            // Format of the RTD File
            // the first 100 lines should be the tag header

            for (i = 0; i < 100 && !endOfHeader; i++)
            {
                // If the file ends inside the header, the loop stops and the data section reads
                // nothing.
                inputLine = sr.ReadLine();
                if (inputLine == null)
                    break;
                val = inputLine.Trim();
                // Blank lines and lines starting with '#' are comments, and they still count
                // toward the 100-line limit.
                if (val.Length > 0 && val[0] != '#')
                {
                    strNumbers = r.Split(val);

                    lineLength = strNumbers.Length;
                    if (lineLength >= 1)
                    {
                        key = strNumbers[0];
                        // iVal is assigned only when a value token exists, so a key given alone
                        // reuses the number from the previous key line; a non-integer value
                        // becomes 0.
                        if (lineLength > 1)
                        {
                            try
                            {
                                iVal = System.Convert.ToInt32(strNumbers[1]);
                            }
                            catch
                            {
                                iVal = 0;
                            }
                        }
                        if (key.Equals("<DATA>"))
                        {
                            endOfHeader = true;
                        }
                        else if (key.Equals("Version"))
                        {
                            hasVersion = true;
                        }
                        else if (key.Equals("NumSamples"))
                        {
                            numSamplesInFile = iVal;
                            hasNumSamples = true;
                        }
                        else if (key.Equals("NumFeatures"))
                        {
                            numFeatures = iVal;
                            hasNumFeatures = true;
                        }
                        else if (key.Equals("MinCategoryIndex"))
                        {
                            minCategoryIndex = iVal;
                            hasMinCategoryIndex = true;
                        }
                        else if (key.Equals("MaxCategoryIndex"))
                        {
                            maxCategoryIndex = iVal;
                            hasMaxCategoryIndex = true;
                        }
                        else if (key.Equals("NumCategories"))
                        {
                            // Read here, but replaced below by the count from AllCategories or
                            // from the min and max range.
                            numCategories = iVal;
                        }
                        else if (key.Equals("FeatureNames"))
                        {
                            // process the feature names
                            strFeatureNames = val;
                            hasFeatureNames = true;
                        }
                        else if (key.Equals("SelectedFeatures"))
                        {
                            strSelectedFeat = val;
                            hasSelectedFeatures = true;
                        }
                        else if (key.Equals("SelectedCategories"))
                        {
                            strSelectedCategories = val;
                            hasSelectedCategories = true;
                        }
                        else if (key.Equals("AllCategories"))
                        {
                            strAllCategories = val;
                            hasAllCategories = true;
                        }
                        else if (key.Equals("PriorProbabilities"))
                        {
                            // ignored
                        }
                    }
                }
            }

            // Passing the 100-lines header...
            // Now, process values
            if (hasAllCategories == true)
            {
                // Labels then come from value-name pairs in file order, not sorted.
                ParseCategories(strAllCategories);
            }
            else
            {
				// Without AllCategories the category values run from MinCategoryIndex to
				// MaxCategoryIndex, each named by its number. With 1 and 3, numCategories is 3 but
				// the arrays have 4 slots, slot 0 being value 0 with a null name.
				labelNames = new string[maxCategoryIndex+1];
				labels = new int[maxCategoryIndex+1]; 
				for (i = minCategoryIndex; i <= maxCategoryIndex; i++)
				{
					labels[i] = i;
					labelNames[i] = i.ToString();
				}
				numCategories = maxCategoryIndex - minCategoryIndex + 1;
                numUsedCategories = numCategories;
            }

            if (hasFeatureNames == true)
            {
                // Names containing '#' are read as '#'-delimited pairs, so they may contain
                // spaces: "FeatureNames #Cell size# #Area#" gives "Cell size" and "Area". Text
                // outside pairs is skipped, and fewer pairs than NumFeatures leaves the remaining
                // names null.
                if (strFeatureNames.Contains("#"))
                {
                    featureNames = new string[numFeatures];

                    int startPoint = -1, endPoint = -1;
                    int fNameIndex = 0;
                    for (i = 0; i < strFeatureNames.Length; i++)
                    {
                        if (strFeatureNames[i] == '#')
                        {
                            if (startPoint < 0)
                            {
                                startPoint = i;
                            }
                            else if (endPoint < 0)
                            {
                                endPoint = i;
                                // Takes the text strictly between the two '#' marks: with marks at
                                // 13 and 23 it copies characters 14 to 22.
                                featureNames[fNameIndex] = strFeatureNames.Substring(startPoint + 1, endPoint - startPoint - 1);
                                fNameIndex++;
                                startPoint = -1;
                                endPoint = -1;
                            }
                        }
                    }
                }
                else
                {
                    strNumbers = r.Split(strFeatureNames);
                    featureNames = new string[numFeatures];
                    // Space-separated names are used only when there is exactly one per feature
                    // after the key. With NumFeatures 3, "FeatureNames a b c" gives a, b, c, while
                    // any other count names all three Feat0, Feat1, Feat2.
                    for (i = 0; i < numFeatures; i++)
                    {
                        if ((numFeatures + 1) == strNumbers.Length)
                        {
                            featureNames[i] = strNumbers[i + 1];
                        }
                        else
                        {
                            featureNames[i] = "Feat" + i.ToString();
                        }
                    }
                }
            }

            if (hasSelectedFeatures)
            {
                selectedFeatures = GetFeatureSelection(strSelectedFeat);
            }
            else
            {
                // Without a SelectedFeatures line every feature is selected, and likewise every
                // category below.
                selectedFeatures = new BitArray(numFeatures, true);
            }

            if (hasSelectedCategories)
            {
                // labels must be set first, since the mask is sized and indexed by position in
                // labels.
                selectedCategories = GetCategorySelection(strSelectedCategories,labels);
            }
            else
            {
                selectedCategories = new BitArray(labels.Length, true);
            }
            

            double[] features;
			sampleDataList = new ArrayList(numSamplesInFile);
			featureMin = new double[numFeatures];
			featureMax = new double[numFeatures];
			// Sized by labels.Length because counts are kept per label position.
			categoryCount = new int[labels.Length];
                for (i = 0; i < numFeatures; i++)
                {
					// Starting at Double.MaxValue and Double.MinValue, the most negative double,
					// lets the first parsed value set both bounds; a feature with no parsed values
					// keeps these extremes.
					featureMin[i] = Double.MaxValue;
					featureMax[i] = Double.MinValue;
                }
            for (j = 0; j < numCategories; j++)
            {
                categoryCount[j] = 0;
            }

            numSamples = 0;
            int cat = 0, categoryInData = 0;
            double val2 = 0, weightVal = 1.0;
            // Reads at most the header's NumSamples lines. Lines after that are never read, and a
            // short file ends the loop early.
            if (!skipData)
            {
                for (i = 0; i < numSamplesInFile; i++)
                {
                    inputLine = sr.ReadLine();
                    if (inputLine == null)
                        break;
                    val = inputLine.Trim();
                    // Each line holds the category value, the weight, then feature values. "3 0.5
                    // 1.2 4.0" with labels {1, 3} stores label index 1, weight 0.5 and features
                    // 1.2, 4.0.
                    strNumbers = r.Split(val);
                    cat = -1;
                    try
                    {
                        // The raw value is converted to its position in labels, so the stored
                        // Label is an index. categoryCount is incremented even when the category
                        // is deselected and the sample is then dropped.
                        categoryInData = Convert.ToInt32(strNumbers[0]);
                        for (j = 0; j < labels.Length; j++)
                        {
                            if (labels[j] == categoryInData)
                            {
                                cat = j;
                                categoryCount[cat]++;
                                break;
                            }
                        }
                    }
                    catch
                    {
                        categoryInData = -1;
                    }
                    // When the category is not found in labels, or fails to parse, cat stays -1
                    // and the sample is skipped.
                    if (cat >= 0 && selectedCategories[cat])
                    {
                        try
                        {
                            // A missing or unparsable weight falls back to 1.0, so one bad line
                            // never takes another line's weight.
                            weightVal = Convert.ToDouble(strNumbers[1]);
                        }
                        catch
                        {
                            weightVal = 1.0f;
                        }
                        features = new double[numFeatures];
                        // Columns after the category and weight fill features in order; values
                        // beyond numFeatures are ignored, and missing values
                        // stay 0 without updating min or max.
                        for (k = 0; k < strNumbers.Length - 2 && k < numFeatures; k++)
                        {
                            try
                            {
                                val2 = Convert.ToDouble(strNumbers[k + 2]);
                            }
                            catch
                            {
                                // An unparsable feature is stored as NaN; NaN compares false both
                                // ways, so it never changes the minimum or maximum.
                                val2 = Double.NaN;
                            }
                            features[k] = val2;
                            if (val2 < featureMin[k])
                                featureMin[k] = val2;
                            if (val2 > featureMax[k])
                                featureMax[k] = val2;
                        }
                        // Samples read from a file carry an empty Guid.
                        Guid extraInfo = Guid.Empty;
                        RTreeDataSample data = new RTreeDataSample(features, cat, weightVal, extraInfo);
                        sampleDataList.Add(data);
                        numSamples++;
                    }
				}
            }
            sr.Close();
            fin.Close();
		    // making a hash for names of the features
            indexOfFeature = new Hashtable();
            // Built after the data; it needs featureNames to hold NumFeatures entries, which comes
            // from a FeatureNames header line.
            for (k = 0; k < numFeatures; k++)
                indexOfFeature[featureNames[k]] = k;

			Initialized = true;      

		}

        /// <summary>
        /// Returns the bare file name with two leading spaces; for example, "C:\data\run1.rtd"
        /// gives "  run1".
        /// </summary>
        private string getFileNameWithoutExtension(string thePath)
        {
			string tmpStr = thePath;
			tmpStr.Replace('/', '\\');
			return "  " + System.IO.Path.GetFileNameWithoutExtension(tmpStr);
		}

        /// <summary>
        /// Reads value-name pairs after the key, sizing both arrays as (tokens-1)/2. "AllCategories
        /// 0 Normal 1 Tumor" has 5 tokens and gives labels [0, 1] named Normal and Tumor. A
        /// non-integer value, or a trailing value with no name, throws inside the try and returns
        /// false, leaving numCategories unchanged and the arrays partly filled. Names cannot
        /// contain spaces, since the line is split on them.
        /// </summary>
        private bool ParseCategories(string allCategoriesLine)
        {
            string[] strAllCats;
            Regex r = new Regex("[ ]+");
            int i, selCat;

            strAllCats = r.Split(allCategoriesLine);
            labels = new int[(strAllCats.Length-1)/2];
			labelNames = new string[(strAllCats.Length-1)/2];
            selCat = 0;

			int index=0;
            for (i = 1; i < strAllCats.Length; i=i+2)
            {
                try
                {
                    selCat = Convert.ToInt32(strAllCats[i]);
                    labels[index] = selCat;
					labelNames[index]=strAllCats[i+1];
					index = index+1;
                }
                catch
                {
                    Msg.Note("Could not parse {0} as selected category number - ignoring", strAllCats[i]);
                    return false;
                }
            }

            numCategories   = index;
            numUsedCategories = index;
            return true;
        }
        #endregion

        #region utilities 
        /// <summary>
        /// Copies the first NumFeatures names into a new array, so callers cannot change the stored
        /// names.
        /// </summary>
        public string[] GetFeatureNames()
        {
			string[] names = new string[NumFeatures];
			for (int i=0; i<NumFeatures; ++i)
				names[i]=featureNames[i];
            return names;
        }

        /// <summary>
        /// Returns -1 only when no table has been built; an unknown name throws from unboxing null,
        /// as in the string indexer.
        /// </summary>
        public int IndexOfFeature(string feature)
        {
            if (indexOfFeature == null) 
                return -1;
            return (int)indexOfFeature[feature];
        }

        /// <summary>
        /// Makes one double column per feature, either all features or only the selected ones, plus
        /// an int Category column holding each sample's label index, not the raw value. Column
        /// names are the feature names, so two equal names, or a feature named "Category", make
        /// Columns.Add throw. That error and any other one are logged, and the method returns null.
        /// </summary>
        public DataTable ExportFeatureTable(bool all)
        {
            DataTable feat_tbl = new DataTable("feature_table");
            DataColumn col = null;

            try
            {
                // Adding the features as columns
                for (int i = 0; i < numFeatures; i++)
                {
                    if (all || selectedFeatures[i])
                    {
                        col = new DataColumn((string)this[Index.NameOfFeature, i], typeof(double));
                        col.ReadOnly = true;
                        feat_tbl.Columns.Add(col);
                    }
                }

                // Adding the category as a special column
                col = new DataColumn("Category", typeof(int));
                col.ReadOnly = true;
                feat_tbl.Columns.Add(col);

                // Adding data rows according to the columns prepared
                DataRow row = null;
                for (int i = 0; i < NumSamples; i++)
                {
                    row = feat_tbl.NewRow();

                    // extracting data sample
                    RTreeDataSample data = this[i];

                    // setting feature values
                    for (int j = 0; j < featureNames.Length; j++)
                    {
                        // Loops over featureNames.Length, while the columns were made over
                        // numFeatures; the two are equal after a file load.
                        if (all || selectedFeatures[j])
                        {
                            row[featureNames[j]] = data.Features[j];
                        }
                    }

                    // setting category value
                    row["Category"] = data.Label;

                    // add to the row
                    feat_tbl.Rows.Add(row);
                }
            }
            catch
            {
                Msg.Error("Failed to export the feature table.");
                return null;
            }

            return feat_tbl;
        }


        /// <summary>
        /// Makes one row per sample, with its position, its label and classified category as names
        /// from labelNames, its weight and its terminal node. Classified and T-Node are left
        /// writable so results can be filled into the table.
        /// </summary>
        public DataTable ExportSampleTable()
        {
            DataTable samp_tbl = new DataTable("sample_table");
            DataColumn col = null;

            try
            {
                // Adding the index column
                col = new DataColumn("Index", typeof(int));
                col.Caption = "Index";
                col.ReadOnly = true;
                samp_tbl.Columns.Add(col);

                // Adding the category as a special column
                col = new DataColumn("Label", typeof(string));
                col.Caption = "Label";
                col.ReadOnly = true;
                samp_tbl.Columns.Add(col);

                col = new DataColumn("Classified", typeof(string));
                col.Caption = "Classified";
                col.ReadOnly = false;
                samp_tbl.Columns.Add(col);

                col = new DataColumn("Weight", typeof(double));
                col.Caption = "Weight";
                col.ReadOnly = true;
                samp_tbl.Columns.Add(col);

                col = new DataColumn("T-Node", typeof(int));
                col.Caption = "T-Node";
                col.ReadOnly = false;
                samp_tbl.Columns.Add(col);

                // Adding data rows according to the columns prepared
                DataRow row = null;
                for (int i = 0; i < NumSamples; i++)
                {
                    row = samp_tbl.NewRow();

                    // extracting data sample
                    RTreeDataSample data = this[i];

                    row["Index"] = i;
                    // Label and ClassifiedCategory are used as positions in labelNames; an
                    // out-of-range value throws, and the whole export returns null.
                    row["Label"] = labelNames[data.Label];
                    row["Weight"] = data.Weight;
                    row["Classified"] = labelNames[data.ClassifiedCategory];
                    row["T-Node"] = data.TerminalNode;

                    // add to the row
                    samp_tbl.Rows.Add(row);
                }
            }
            catch
            {
                Msg.Error("Failed to export the data sample table.");
                return null;
            }
            return samp_tbl;
        }

        /// <summary>
        /// Builds the feature table with every feature, then the sample table, and puts both in a
        /// DataSet named DataSetName; a failure at any step is logged and returns null.
        /// </summary>
        public DataSet ExportDataSet()
        {
            DataTable feat_tbl = ExportFeatureTable(true);
            if (feat_tbl == null)
            {
                Msg.Error("Failed to create the feature table.");
                return null;
            }
            DataTable samp_tbl = ExportSampleTable();
            if (samp_tbl == null)
            {
                Msg.Error("Failed to create the sample table.");
                return null;
            }

            DataSet dataSet = new DataSet(this.DataSetName);
            try
            {
                dataSet.Tables.Add(feat_tbl);
                dataSet.Tables.Add(samp_tbl);
            }
            catch
            {
                Msg.Error("Failed to create the data set.");
                return null;
            }
            return dataSet;
        }

        /// <summary>
        /// Rejects a sample whose feature count differs, or whose Label or ClassifiedCategory is at
        /// or above numCategories; values below zero are not checked. Accepted samples are stored
        /// by reference and do not update featureMin, featureMax or categoryCount.
        /// </summary>
        public bool AddDataSample(RTreeDataSample sample)
        {
            if (sample.Features.Length != numFeatures
                || sample.Label >= numCategories
                || sample.ClassifiedCategory >= numCategories)
            {
                Msg.Error("Failed to add data sample into the data set due to invalid sample data.");
                return false;
            }

            try
            {
                sampleDataList.Add(sample);
            }
            catch
            {
                Msg.Error("Failed to add data sample into the data set.");
                return false;
            }
            numSamples++;
            return true;
        }

        /// <summary>
        /// Collects the inputs for which RTreeDataSample.Equals matches no stored sample, then adds
        /// them one by one. Inputs are compared only with samples already stored, not with each
        /// other, so two equal inputs both get in. Samples rejected by AddDataSample are skipped
        /// without notice, and the method still returns true.
        /// </summary>
        public bool AddDataSamples(RTreeDataSample[] samples)
        {
            ArrayList newSamples = new ArrayList();
            bool isEqual;
            foreach (RTreeDataSample sample in samples)
            {
                isEqual = false;
                foreach (RTreeDataSample existingSample in sampleDataList)
                {
                    if (sample.Equals(existingSample))
                    {
                        isEqual = true;
                        break;
                    }
                }
                if (!isEqual)
                {
                    newSamples.Add(sample);
                }
            }

            foreach (RTreeDataSample sample in newSamples)
            {
                this.AddDataSample(sample);
            }
            return true;
        }

        /// <summary>
        /// A sampleID equal to numSamples, or a negative one, passes the first check and makes
        /// RemoveAt throw, which is caught and returns false. Removal shifts later samples down by
        /// one, so positions held elsewhere move.
        /// </summary>
        public bool RemoveDataSample(int sampleID)
        {
            if (sampleID > numSamples)
            {
                Msg.Error("Failed to remove data sample from the data set due to invalid sample ID " + sampleID + ".");
                return false;
            }

            try
            {
                sampleDataList.RemoveAt(sampleID);
            }
            catch
            {
                Msg.Error("Failed to remove data sample from the data set.");
                return false;
            }
            numSamples--;
            return true;
        }

        /// <summary>
        /// Stores a label position as the sample's classification. The bounds are checked only from
        /// above, and a negative sampleIndex throws from the ArrayList.
        /// </summary>
        public bool setClassificationResult(int sampleIndex, int classifiedCategory)
        {
            if (sampleIndex >= numSamples || classifiedCategory >= this.NumCategories)
            {
                return false;
            }
            ((RTreeDataSample)sampleDataList[sampleIndex]).ClassifiedCategory = classifiedCategory;
            return true;
        }

        /// <summary>
        /// Records which terminal node a sample reached; ExportSampleTable shows it in the T-Node
        /// column.
        /// </summary>
        public bool setDataSampleTerminalNode(int sampleIndex, int nodeIndex)
        {
            if (sampleIndex >= numSamples)
            {
                return false;
            }
            ((RTreeDataSample)sampleDataList[sampleIndex]).setTerminalNode(nodeIndex);
            return true;
        }

        #region checking the data value
		/// <summary>
		/// Averages only values that IsValid accepts; with values 2, NaN and 4 the mean is (2 + 4)
		/// / 2 = 3.
		/// </summary>
		public double FeatureMean(int feat)
		{
			double sum = 0;
			int validCount = 0;
			for (int i = 0; i < NumSamples; i++)
			{
				if (IsValid(i, feat))
				{
					sum += this[i, feat];
					validCount++;
				}
			}
			// With no valid values, validCount is 0 and the result is NaN.
			return sum/validCount;
		}

		/// <summary>
		/// A value is invalid when it is NaN or above the fixed threshold below, so the
		/// float.MaxValue that LoadFromDataSamples writes in place of NaN counts as invalid.
		/// </summary>
		public bool IsValid(int sample, int feat)
		{
			double val = this[sample, feat];
            double unknownValue = 1.7014117331926443E+38;
            return ((!double.IsNaN(val) && !(val > unknownValue)));
		}

        #endregion
        #region misc functionality
        
        public void NormalizeCategories()
        {
            throw new ApplicationException("NormalizeCategories not implemented yet.");
        }

        public void ClusterCategories(int limit)
        {
            throw new ApplicationException("ClusterCategories not implemented yet.");
        }

        /// <summary>
        /// The ref arguments are written only when index is in range; on false they keep what the
        /// caller passed. A negative index throws from the ArrayList.
        /// </summary>
        public bool getDataSampleInfo(int index, ref int label, ref double weight, ref int classificationResult, ref int terminalNode)
        {
            if (index >= this.NumSamples)
            {
                return false;
            }
            RTreeDataSample data = (RTreeDataSample)sampleDataList[index];

            label = data.Label;
            weight = data.Weight;
            classificationResult = data.ClassifiedCategory;
            terminalNode = data.TerminalNode;
            return true;
        }

        /// <summary>
        /// Copies into new arrays of NumSamples rows by NumFeatures columns. Labels are label
        /// positions, as stored.
        /// </summary>
        public bool getDataSampleRawData(out double[,] featuresRaw, out int[] labelRaw, out double[] weightingRaw)
		{
            featuresRaw = new double[this.NumSamples, this.NumFeatures];
            labelRaw = new int[this.NumSamples];
            weightingRaw = new double[this.NumSamples];

            for (int i = 0; i < this.NumSamples; i++)
            {
                RTreeDataSample data = (RTreeDataSample)sampleDataList[i];
                
                for (int j = 0; j < this.NumFeatures; j++)
                {
                    featuresRaw[i, j] = data.Features[j];
                }

                labelRaw[i] = data.Label;
                weightingRaw[i] = data.Weight;
            }
            return true;
        }

        /// <summary>
        /// Checks the index against NumSamples and returns the result; nothing is displayed here.
        /// </summary>
        public bool displayDataSampleImages(int index)
        {
            if (index >= this.NumSamples)
            {
                return false;
            }
            return true;
        }
        #endregion
        #endregion



        #region serialization and deserialization
        /// <summary>
        /// Writes the magic string, flags and counts, then each array as an int length followed by
        /// its items, then each sample through RTreeDataSample.Serialize. A null array is written
        /// as length 0, the same as an empty one. DataSetName must not be null, because
        /// BinaryWriter.Write(string) throws on null.
        /// </summary>
        public bool Serialize(BinaryWriter bWriter)
        {
            bWriter.Write(MagicString);
            bWriter.Write(this.Initialized);
            bWriter.Write(this.DataSetName);

            bWriter.Write(this.numSamples);
            bWriter.Write(this.numFeatures);
            bWriter.Write(this.minCategoryIndex);
            bWriter.Write(this.maxCategoryIndex);
            bWriter.Write(this.numCategories);
            bWriter.Write(this.numUsedCategories);
            bWriter.Write(this.numReservedCategories);
            int size = 0;
            if (this.featureNames == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.featureNames.Length;
                bWriter.Write(size);
                for (int i = 0; i < size; i++)
                {
                    bWriter.Write(this.featureNames[i]);
                }
            }

            size = 0;
            if (this.labels == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.labels.Length;
                bWriter.Write(size);
                for (int i = 0; i < size; i++)
                {
                    bWriter.Write(this.labels[i]);
                }
            }

            size = 0;
            if (this.labelNames == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.labelNames.Length;
                bWriter.Write(size);
                for (int i = 0; i < size; i++)
                {
                    bWriter.Write(this.labelNames[i]);
                }
            }

            size = 0;
            if (this.selectedFeatures == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.selectedFeatures.Length;
                bWriter.Write(size);
                // BitArrays are written one Boolean per bit.
                for (int i = 0; i < size; i++)
                {
                    bWriter.Write(this.selectedFeatures[i]);
                }
            }

            size = 0;
            if (this.selectedCategories == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.selectedCategories.Length;
                bWriter.Write(size);
                for (int i = 0; i < size; i++)
                {
                    bWriter.Write(this.selectedCategories[i]);
                }
            }

            size = 0;
            if (this.sampleDataList == null)
            {
                bWriter.Write(size);
            }
            else
            {
                size = this.sampleDataList.Count;
                bWriter.Write(size);
                for (int i = 0; i < size; i++)
                {
                    RTreeDataSample data = (RTreeDataSample)sampleDataList[i];
                    data.Serialize(bWriter);
                }
            }
            return true;
        }

        /// <summary>
        /// This overload passes newFormat true to every sample, while DeserializedFromAFile passes
        /// false; RTreeDataSample.Deserialize decides what each flag reads.
        /// </summary>
        public bool Deserialize(BinaryReader bReader)
        {
            return Deserialize(bReader, true);
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them. featureMin, featureMax and
        /// categoryCount are not in the stream and keep whatever this object held.
        /// </summary>
        public bool Deserialize(BinaryReader bReader, bool newFormat)
        {
            string tmpStr = bReader.ReadString();

            if (!tmpStr.Equals(MagicString))
            {
                return false;
            }

            
            this.Initialized          = bReader.ReadBoolean();
            this.dataSetName          = bReader.ReadString();

            this.numSamples           = bReader.ReadInt32();
            this.numFeatures          = bReader.ReadInt32();
            this.minCategoryIndex     = bReader.ReadInt32();
            this.maxCategoryIndex     = bReader.ReadInt32();
            this.numCategories        = bReader.ReadInt32();
            this.numUsedCategories    = bReader.ReadInt32();
            this.numReservedCategories= bReader.ReadInt32();

            int size = 0;
            size = bReader.ReadInt32();
            // A length of 0 reads back as null, so an empty array written by Serialize returns as
            // null. indexOfFeature is rebuilt only in the non-empty case; otherwise the previous
            // table stays.
            if (size == 0)
            {
                this.featureNames = null;
            }
            else
            {
                this.featureNames = new string[size];
                this.indexOfFeature = new Hashtable();
                for (int i = 0; i < size; i++)
                {
                    this.featureNames[i] = bReader.ReadString();
                    this.indexOfFeature[this.featureNames[i]] = i;
                }
            }

            size = bReader.ReadInt32();
            if (size == 0)
            {
                this.labels= null;
            }
            else
            {
                this.labels = new int[size];
                for (int i = 0; i < size; i++)
                {
                    this.labels[i] = bReader.ReadInt32();
                }
            }

            size = bReader.ReadInt32();
            if (size == 0)
            {
                this.labelNames= null;
            }
            else
            {
                this.labelNames = new string[size];
                for (int i = 0; i < size; i++)
                {
                    this.labelNames[i] = bReader.ReadString();
                }
            }

            size = bReader.ReadInt32();
            if (size == 0)
            {
                this.selectedFeatures = null;
            }
            else
            {
                // Created all true, then each bit is overwritten from the stream.
                this.selectedFeatures = new BitArray(size, true);
                for (int i = 0; i < size; i++)
                {
                    this.selectedFeatures[i] = bReader.ReadBoolean();
                }
            }
            size = bReader.ReadInt32();
            if (size == 0)
            {
                this.selectedCategories = null;
            }
            else
            {
                this.selectedCategories = new BitArray(size, true);
                for (int i = 0; i < size; i++)
                {
                    this.selectedCategories[i] = bReader.ReadBoolean();
                }
            }

            size = bReader.ReadInt32();
            if (size == 0)
            {
                // An empty sample list comes back as an empty list.
                this.sampleDataList = new ArrayList();
            }
            else
            {
                this.sampleDataList = new ArrayList();
                for (int i = 0; i < size; i++)
                {
                    RTreeDataSample data = new RTreeDataSample();
                    data.Deserialize(bReader, newFormat);
                    this.sampleDataList.Add(data);
                }
            }

            return true;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. Only IOException is caught, so other
        /// failures such as denied access reach the caller.
        /// </summary>
        public bool SerializedToAFile(string path)
        {
            Stream output = null;

            try
            {
                output = File.Open(path, FileMode.Create);
            }
            catch (IOException)
            {
                Msg.Error("Failed to open the file for object serialization.");
                return false;
            }

            if (output == null)
            {
                Msg.Error("Failed to open the file for object serialization.");
                return false;
            }

            BinaryWriter stream = new BinaryWriter(output);
            if (!this.Serialize(stream))
            {
                Msg.Error("Failed the object serializtion.");
                return false;
            }
            stream.Close();
            output.Close();
            return true;
        }

        /// <summary>
        /// Opens the file read-only and lets other readers share it; samples are read with
        /// newFormat false, unlike the one-argument Deserialize.
        /// </summary>
        public bool DeserializedFromAFile(string path)
        {
            Stream input = null;

            try
            {
                input = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                Msg.Error("Failed to open the file for deserialization.");
                return false;
            }

            BinaryReader reader = new BinaryReader(input);

            if (!Deserialize(reader, false))
            {
                Msg.Error("Failed the object deserializtion.");
                return false;
            }
            reader.Close();
            input.Close();
            return true;
        }
        #endregion

        #region data set enumeration

        /// <summary>
        /// C# foreach works on any type with a public GetEnumerator, so foreach over this set
        /// yields each RTreeDataSample as an object in list order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new SampleEnumerator(this);
        }

        /// <summary>
        /// Forwards to the sample ArrayList's enumerator. Adding or removing samples while
        /// enumerating makes MoveNext throw InvalidOperationException, as ArrayList enumerators do.
        /// </summary>
        public class SampleEnumerator : IEnumerator
        {
            IEnumerator iter;

            public SampleEnumerator(RTreeDataSet data)
            {
                this.iter = data.sampleDataList.GetEnumerator();
            }

            public void Reset()
            {
                this.iter.Reset();
            }

            public bool MoveNext()
            {
                return this.iter.MoveNext();
            }

            public object Current
            {
                get { return this.iter.Current; }
            }
        }
        #endregion
	}
}
