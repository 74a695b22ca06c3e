/*
 * Stores one node of a binary threshold tree: its split (feature index, name and threshold), its
 * label when it is a leaf, and links to parent and children both as object references and as
 * integer indices. It also holds per-class counts and weights, weighted sums, and ten per-class
 * rule-ranking and reliability arrays. The copy constructor duplicates a node. Serialize and
 * Deserialize write and read the same fields in one fixed order behind a marker string, and since
 * object links are never written, only the integer indices survive a round trip. ClearStats zeroes
 * the numeric stats in place, initLocalAndGlobalCharacteristics allocates the ten rule-ranking
 * arrays together, and displayRuleRanking and ToWriter print node contents.
 */
using System;
using System.IO;
using System.Collections;
using DravoNia.Utility;

/// This is the core data structure of the Decision Tree learner.
/// A nodes has several fields,
/// such as the feature on which this node will be split,
/// the threshold of the split if it is a non-terminal node,
/// the label of this node if it is a terminal node,
/// it also has pointers to its parents and two child node.
namespace DravoNia.Mining.RTree.Objects
{
    /// <summary>
    /// Every member is a plain field behind a public getter and setter with no validation, so code
    /// that builds or edits a tree must keep the object links, the integer indices and the flags
    /// consistent with one another.
    /// </summary>
    public class RTreeNode
    {
        #region Class Members

            /// <summary>
            /// Static logger shared by every node; only the failure paths of Serialize and
            /// Deserialize write to it.
            /// </summary>
            internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("RTreeNode");

            /// attributes to identify the node
            private const string MagicString = "RTreeNode";
            private int nodeLabel;
            private string nodeLabelName;
            /// <summary>
            /// -1 marks a node that has not been given a position; the three link indices below
            /// start at the same value.
            /// </summary>
            private int nodeIndex = -1;
            private int nodeDepth;   /// the node depth in the whole tree
            private bool isTerminalNode = true;  /// if it is a leaf node

            /// split info
            private int featureIndex;
            private string featureName;
            private double threshold;

            /// child node is less than or equal to the threshold
            private RTreeNode leftChild;
            /// <summary>
            /// The index fields mirror the object links and are the only form of the links that
            /// Serialize writes; Deserialize leaves the object links untouched, so on a new node
            /// they stay null and only the indices are restored.
            /// </summary>
            private int leftChildIndex = -1;

            /// child node is greater than the threshold
            private RTreeNode rightChild;
            private int rightChildIndex = -1;

            /// parent node
            private RTreeNode parent;
            private int parentIndex = -1;


            /// Node Samples
            /// Number of samples in the node
            private int numSamples;
            /// list of sample indices in the node
            private ArrayList nodeSampleList = null;
            /// the stats for the categorical ones for pruning
            private int[] statistics;
            /// <summary>
            /// statistics and weightStats are read and written by the same index in the copy
            /// constructor and ClearStats, so weightStats needs at least statistics.Length entries.
            /// </summary>
            private double[] weightStats;
            /// the total weight
            private double totalWeight = -1;

            private double mean;//the mean value of the samples
            private double stdDev;//the std_dev of the samples

            // for regression purpose, because head file of regression should be numeric only.
            private double weightSum;
            /// <summary>
            /// These three sums are zeroed by ClearStats and copied and persisted like the other
            /// scalar stats; nothing in this class computes them.
            /// </summary>
            private double weightedDistSum;
            private double weightedSquaredDistSum;
            

            private bool isPruned = false; // if the node is pruned

            private double probability;  // the probability on this node
            /// <summary>
            /// Set false at the start of Deserialize and true only after the final field has been
            /// read, so it reports whether the last Deserialize call on this node completed.
            /// </summary>
            private bool deserializationOK;

            /// For rule-ranking
            private double[] localCountConfidence;
            /// <summary>
            /// The five confidence arrays are treated as a group. initLocalAndGlobalCharacteristics
            /// allocates them with one length, Serialize writes only localCountConfidence's length
            /// and then one element of each array per index, and Deserialize rebuilds all five from
            /// that length.
            /// </summary>
            private double[] localPopulationConfidence;
            private double[] globalCountConfidence;
            private double[] globalPopulationConfidence;
            private double[] integratedConfidence;

            /// reliability measure
            private double[] localPopulationReliablityMeasure;
            /// <summary>
            /// The five reliability arrays form a second group handled the same way, with
            /// localPopulationReliablityMeasure's length standing for all five.
            /// </summary>
            private double[] countReliabilityMeasure;
            private double[] populationReliabilityMeasure;
            private double[] globalPopulationReliabilityMeasure;
            private double[] combinedReliabilityMeasure;

            private double reliabilityMeasureConfidence;
            /// <summary>
            /// -1 until a rank is assigned; it is copied and persisted like the other fields.
            /// </summary>
            private int ruleRank = -1;

        #endregion

        #region Accessible Properties

        /// all properties are accessible.
        public int NodeLabel
        {
            set { nodeLabel = value; }
            get { return nodeLabel; }
        }
        public string NodeLabelName
        {
            set { nodeLabelName = value; }
            get { return nodeLabelName; }
        }

        public int NodeIndex
        {
            set { nodeIndex = value; }
            get { return nodeIndex; }
        }

        public int NodeDepth
        {
            set { nodeDepth = value; }
            get { return nodeDepth; }
        }

        public bool IsTerminalNode
        {
            set { isTerminalNode = value; }
            get { return isTerminalNode; }
        }

        /// split info
        public int FeatureIndex
        {
            set { featureIndex = value; }
            get { return featureIndex; }
        }

        public string FeatureName
        {
            set { featureName = value; }
            get { return featureName; }
        }

        public double Threshold
        {
            set { threshold = value; }
            get { return threshold; }
        }

        public RTreeNode LeftChild
        {
            set { leftChild = value; }
            get { return leftChild; }
        }
        public int LeftChildIndex
        {
            set { leftChildIndex = value; }
            get { return leftChildIndex; }
        }

        public RTreeNode RightChild
        {
            set { rightChild = value; }
            get { return rightChild; }
        }
        public int RightChildIndex
        {
            set { rightChildIndex = value; }
            get { return rightChildIndex; }
        }

        public RTreeNode Parent
        {
            set { parent = value; }
            get { return parent; }
        }
        public int ParentIndex
        {
            set { parentIndex = value; }
            get { return parentIndex; }
        }

        public int NumSamples
        {
            set { numSamples = value; }
            get { return numSamples; }
        }
        /// <summary>
        /// The setter stores the caller's list itself, not a copy, so later changes through either
        /// reference are seen by the node; only the copy constructor clones it.
        /// </summary>
        public ArrayList NodeSampleList
        {
            set { nodeSampleList = value; }
            get { return nodeSampleList; }
        }

        public int[] Statistics
        {
            set { statistics = value; }
            get { return statistics; }
        }
        public double[] WeightStats
        {
            set { weightStats = value; }
            get { return weightStats;}
        }
        public double TotalWeight
        {
            set { totalWeight = value; }
            get { return totalWeight; }
        }

        public double Mean
        {
            set { mean = value; }
            get { return mean; }
        }

        public double StdDev
        {
            set { stdDev = value; }
            get { return stdDev; }
        }

        public double WeightSum
        {
            set { weightSum = value; }
            get { return weightSum; }
        }
        public double WeightedDistSum
        {
            set { weightedDistSum = value; }
            get { return weightedDistSum; }
        }
        public double WeightedSquaredDistSum 
        {
            set { weightedSquaredDistSum = value; }
            get { return weightedSquaredDistSum; }
        }
        

        public bool IsPruned
        {
            set { isPruned = value; }
            get { return isPruned; }
        }
        
        public double Probability
        {
            set { probability = value; }
            get { return probability; }
        }
        public bool DeserializationOK
        {
            set { deserializationOK = value; }
            get { return deserializationOK; }
        }

        public double[] LocalCountConfidence
        {
            set { localCountConfidence = value; }
            get { return localCountConfidence; }
        }
        public double[] LocalPopulationConfidence
        {
            set { localPopulationConfidence = value; }
            get { return localPopulationConfidence; }
        }
        public double[] GlobalCountConfidence
        {
            set { globalCountConfidence = value; }
            get { return globalCountConfidence; }
        }
        public double[] GlobalPopulationConfidence
        {
            set { globalPopulationConfidence = value; }
            get { return globalPopulationConfidence; }
        }
        public double[] IntegratedConfidence
        {
            set { integratedConfidence = value; }
            get { return integratedConfidence; }
        }
        public double[] LocalPopulationReliablityMeasure
        {
            set { localPopulationReliablityMeasure = value; }
            get { return localPopulationReliablityMeasure; }
        }
        public double[] CountReliabilityMeasure
        {
            set { countReliabilityMeasure = value; }
            get { return countReliabilityMeasure; }
        }
        public double[] PopulationReliabilityMeasure
        {
            set { populationReliabilityMeasure = value; }
            get { return populationReliabilityMeasure; }
        }
        public double[] GlobalPopulationReliabilityMeasure
        {
            set { globalPopulationReliabilityMeasure = value; }
            get { return globalPopulationReliabilityMeasure; }
        }
        public double[] CombinedReliabilityMeasure
        {
            set { combinedReliabilityMeasure = value; }
            get { return combinedReliabilityMeasure; }
        }
        public double ReliabilityMeasureConfidence
        {
            set { reliabilityMeasureConfidence = value; }
            get { return reliabilityMeasureConfidence; }
        }
        public int RuleRank
        {
            set { ruleRank = value; }
            get { return ruleRank; }
        }
        #endregion
 
        #region Class Functions

        /// default constructor
        public RTreeNode()
        {
        }

        /// copy constructor
        public RTreeNode(RTreeNode input)
        {
            // Scalar fields are copied directly. parent, leftChild and rightChild are copied as
            // references, so the new node points at the same neighbour objects as input, and those
            // neighbours still point at input, not at the copy.
            featureIndex = input.featureIndex;
            nodeLabel = input.nodeLabel;
            nodeLabelName = input.nodeLabelName;
            nodeDepth = input.nodeDepth;
            nodeIndex = input.nodeIndex;
            featureName = input.featureName;
            parent = input.parent;
            leftChild = input.leftChild;
            rightChild = input.rightChild;
            isPruned = input.isPruned;
            isTerminalNode = input.isTerminalNode;
            mean = input.mean;
            stdDev = input.stdDev;
            weightSum = input.weightSum;
            weightedDistSum = input.weightedDistSum;
            weightedSquaredDistSum = input.weightedSquaredDistSum;
            probability = input.probability;
            threshold = input.threshold;
            totalWeight = input.totalWeight;
            numSamples = input.numSamples;
            // The sample list is cloned so that adding or removing entries on one node does not
            // affect the other; ArrayList.Clone copies element references, which for boxed ints
            // gives independent lists.
            if (input.nodeSampleList == null)
                nodeSampleList = null;
            else
                nodeSampleList = (ArrayList)input.nodeSampleList.Clone();

            /// rule-ranking
            if (input.localCountConfidence == null)
                localCountConfidence = null;
            else
                localCountConfidence = (double[])input.localCountConfidence.Clone();

            // Like localCountConfidence above, each remaining rule-ranking and reliability array
            // is cloned when present and left null when absent, so the copy never shares these
            // arrays with input.
            if (input.localPopulationConfidence == null)
                localPopulationConfidence = null;
            else
                localPopulationConfidence = (double[])input.localPopulationConfidence.Clone();

            if (input.globalCountConfidence == null)
                globalCountConfidence = null;
            else
                globalCountConfidence = (double[])input.globalCountConfidence.Clone();

            if (input.globalPopulationConfidence == null)
                globalPopulationConfidence = null;
            else
                globalPopulationConfidence = (double[])input.globalPopulationConfidence.Clone();

            if (input.integratedConfidence == null)
                integratedConfidence = null;
            else
                integratedConfidence = (double[])input.integratedConfidence.Clone();

            if (input.localPopulationReliablityMeasure == null)
                localPopulationReliablityMeasure = null;
            else
                localPopulationReliablityMeasure = (double[])input.localPopulationReliablityMeasure.Clone();

            if (input.countReliabilityMeasure == null)
                countReliabilityMeasure = null;
            else
                countReliabilityMeasure = (double[])input.countReliabilityMeasure.Clone();

            if (input.populationReliabilityMeasure == null)
                populationReliabilityMeasure = null;
            else
                populationReliabilityMeasure = (double[])input.populationReliabilityMeasure.Clone();

            if (input.globalPopulationReliabilityMeasure == null)
                globalPopulationReliabilityMeasure = null;
            else
                globalPopulationReliabilityMeasure = (double[])input.globalPopulationReliabilityMeasure.Clone();

            if (input.combinedReliabilityMeasure == null)
                combinedReliabilityMeasure = null;
            else
                combinedReliabilityMeasure = (double[])input.combinedReliabilityMeasure.Clone();

            reliabilityMeasureConfidence = input.reliabilityMeasureConfidence;
            ruleRank = input.ruleRank;

            // Here input must carry non-null statistics and weightStats, with weightStats at least
            // as long as statistics, because both are indexed up to statistics.Length; the values
            // are copied into fresh arrays.
            this.statistics = new int[input.statistics.Length];
            this.weightStats = new double[input.weightStats.Length];
            for (int csi = 0; csi < input.statistics.Length; ++csi)
            {
                this.statistics[csi] = input.statistics[csi];
                this.weightStats[csi] = input.weightStats[csi];
            }
        }

        /// this function serialize a Rtree node
        public bool Serialize(BinaryWriter bWriter)
        {
            // Every persisted field is written in a fixed order that Deserialize reads back in
            // exactly the same order, so adding, removing or reordering a field must be done in
            // both methods, or records written by one cannot be read by the other.
            try
            {
                bWriter.Write(MagicString);
                bWriter.Write(nodeLabel);
                // BinaryWriter cannot write a null string, so a null label name is written as
                // empty and comes back from Deserialize as an empty string rather than null.
                bWriter.Write(nodeLabelName ?? string.Empty);
                bWriter.Write(nodeIndex);
                bWriter.Write(nodeDepth);
                bWriter.Write(isTerminalNode);

                bWriter.Write(featureIndex);
                // featureName gets an extra Int32 ahead of the string: 0 means absent and no
                // string follows, otherwise the length is written, then the length-prefixed
                // string. Deserialize only tests that Int32 against 0, so an empty name, like a
                // null one, reads back as null.
                if (string.IsNullOrEmpty(featureName)) bWriter.Write((Int32)0);
                else
                {
                    bWriter.Write(featureName.Length);
                    bWriter.Write(featureName); 
                }
                bWriter.Write(threshold);

                /// this two pointers might not point to something, if they are not initialized.
                /// so in the deserialization, check if it is -1.
                bWriter.Write(leftChildIndex);
                bWriter.Write(rightChildIndex);
                bWriter.Write(parentIndex);

                bWriter.Write(numSamples);
                // Variable-length blocks use a count followed by the items, with a count of 0
                // standing for null, so a null list and an empty list both write 0 and both read
                // back as null. For a list {4, 9} the block is the Int32 values 2, 4, 9.
                if (nodeSampleList == null) bWriter.Write((Int32)0);
                else
                {
                    bWriter.Write(nodeSampleList.Count);
                    for (int x = 0; x < nodeSampleList.Count; ++x)
                        bWriter.Write((Int32)nodeSampleList[x]);                
                }

                // Same count-then-items layout for statistics and, below, weightStats; an empty
                // array also reads back as null.
                if (statistics == null) bWriter.Write((Int32)0);
                else
                {
                    bWriter.Write(statistics.Length);
                    for (int x = 0; x < statistics.Length; ++x)
                        bWriter.Write(statistics[x]);
                }

                if (weightStats == null) bWriter.Write((Int32)0);
                else
                {
                    bWriter.Write(weightStats.Length);
                    for (int x = 0; x < weightStats.Length; ++x)
                        bWriter.Write(weightStats[x]);
                }

                bWriter.Write(totalWeight);

                bWriter.Write(mean);
                bWriter.Write(stdDev);

                bWriter.Write(weightSum);
                bWriter.Write(weightedDistSum);
                bWriter.Write(weightedSquaredDistSum);

                bWriter.Write(isPruned);
                bWriter.Write(probability);

                /// for rule-ranking
                if (localCountConfidence == null) bWriter.Write((Int32)0);
                else
                {
                    // Only localCountConfidence's length is written, and the other four confidence
                    // arrays are read at the same indices, so they must be non-null and at least
                    // that long, as initLocalAndGlobalCharacteristics makes them. Items are
                    // interleaved per index: for length 2 the stream holds five doubles for index
                    // 0, then five for index 1.
                    bWriter.Write(localCountConfidence.Length);
                    for (int x = 0; x < localCountConfidence.Length; ++x)
                    {
                        bWriter.Write(localCountConfidence[x]);
                        bWriter.Write(localPopulationConfidence[x]);
                        bWriter.Write(globalCountConfidence[x]);
                        bWriter.Write(globalPopulationConfidence[x]);
                        bWriter.Write(integratedConfidence[x]);
                    }
                }

                /// for reliability measure
                if (localPopulationReliablityMeasure == null) bWriter.Write((Int32)0);
                else
                {
                    // Same interleaved layout for the reliability group, keyed on
                    // localPopulationReliablityMeasure's length; the other four arrays must be at
                    // least that long.
                    bWriter.Write(localPopulationReliablityMeasure.Length);
                    for (int x = 0; x < localPopulationReliablityMeasure.Length; ++x)
                    {
                        bWriter.Write(localPopulationReliablityMeasure[x]);
                        bWriter.Write(countReliabilityMeasure[x]);
                        bWriter.Write(populationReliabilityMeasure[x]);
                        bWriter.Write(globalPopulationReliabilityMeasure[x]);
                        bWriter.Write(combinedReliabilityMeasure[x]);
                    }
                }
                bWriter.Write(reliabilityMeasureConfidence);
                bWriter.Write(ruleRank);

            }
            catch
            {
                // Any exception in the writes ends here, and bytes written before the failure stay
                // in the stream, so the caller's output may hold a partial record.
                Msg.Error("Failed to serialize the RTreeNode object.");
                return (false);
            }

            return (true);

        }

        /// this function deserialize a node.
        public bool Deserialize(BinaryReader bReader)
        {
            // Reused for each count or presence flag read from the stream.
            Int32 TempCounter;

            try
            {
                // Cleared first so that an early return or an exception leaves it false even if an
                // earlier call on this node succeeded.
                deserializationOK = false;

                // A mismatched marker returns false without logging and without touching any other
                // field.
                if (!MagicString.Equals(bReader.ReadString()))
                    return (false);

                nodeLabel = bReader.ReadInt32();
                nodeLabelName = bReader.ReadString();
                nodeIndex = bReader.ReadInt32();
                nodeDepth = bReader.ReadInt32();
                isTerminalNode = bReader.ReadBoolean();

                featureIndex = bReader.ReadInt32();
                TempCounter = bReader.ReadInt32();
                // Only the 0 test matters here; the Int32 ahead of the name is not compared with
                // the length of the string that follows.
                if (TempCounter == 0) featureName = null;
                else featureName = bReader.ReadString();
                threshold = bReader.ReadDouble();

                // Only the indices are restored; the parent and child object references keep
                // whatever they held before.
                leftChildIndex = bReader.ReadInt32();
                rightChildIndex = bReader.ReadInt32();
                parentIndex = bReader.ReadInt32();

                numSamples = bReader.ReadInt32();

                TempCounter = bReader.ReadInt32();
                // A count of 0 or less gives null rather than an empty list, matching what
                // Serialize writes for null; the same rule holds for statistics and weightStats
                // below.
                if (TempCounter > 0)
                {
                    nodeSampleList = new ArrayList();
                    for (int Counter = 0; Counter < TempCounter; ++Counter)
                        nodeSampleList.Add(bReader.ReadInt32());
                }
                else
                    nodeSampleList = null;

                TempCounter = bReader.ReadInt32();
                if (TempCounter > 0)
                {
                    statistics = new int[TempCounter];
                    for (int Counter = 0; Counter < TempCounter; ++Counter)
                        statistics[Counter] = bReader.ReadInt32();
                }
                else
                    statistics = null;

                TempCounter = bReader.ReadInt32();
                if (TempCounter > 0)
                {
                    weightStats = new double[TempCounter];
                    for (int Counter = 0; Counter < TempCounter; ++Counter)
                        weightStats[Counter] = bReader.ReadDouble();
                }
                else
                    weightStats = null;

                totalWeight = bReader.ReadDouble();

                mean = bReader.ReadDouble();
                stdDev = bReader.ReadDouble();

                weightSum = bReader.ReadDouble();
                weightedDistSum = bReader.ReadDouble();
                weightedSquaredDistSum = bReader.ReadDouble();

                isPruned = bReader.ReadBoolean();
                probability = bReader.ReadDouble();

                // One count covers all five confidence arrays, matching Serialize, and each index
                // holds five consecutive doubles in the field order below.
                TempCounter = bReader.ReadInt32();
                if (TempCounter == 0)
                {
                    localCountConfidence = null;
                    localPopulationConfidence = null;
                    globalCountConfidence = null;
                    globalPopulationConfidence = null;
                    integratedConfidence = null;
                }
                else
                {
                    localCountConfidence = new double[TempCounter];
                    localPopulationConfidence = new double[TempCounter];
                    globalCountConfidence = new double[TempCounter];
                    globalPopulationConfidence = new double[TempCounter];
                    integratedConfidence = new double[TempCounter];
                    for (int Counter = 0; Counter < TempCounter; ++Counter)
                    {
                        localCountConfidence[Counter] = bReader.ReadDouble();
                        localPopulationConfidence[Counter] = bReader.ReadDouble();
                        globalCountConfidence[Counter] = bReader.ReadDouble();
                        globalPopulationConfidence[Counter] = bReader.ReadDouble();
                        integratedConfidence[Counter] = bReader.ReadDouble();
                    }
                }

                // One count covers all five reliability arrays, read per index in the same
                // interleaved order that Serialize wrote.
                TempCounter = bReader.ReadInt32();
                if (TempCounter == 0)
                {
                    localPopulationReliablityMeasure = null;
                    countReliabilityMeasure = null;
                    populationReliabilityMeasure = null;
                    globalPopulationReliabilityMeasure = null;
                    combinedReliabilityMeasure = null;
                }
                else
                {
                    localPopulationReliablityMeasure = new double[TempCounter];
                    countReliabilityMeasure = new double[TempCounter];
                    populationReliabilityMeasure = new double[TempCounter];
                    globalPopulationReliabilityMeasure = new double[TempCounter];
                    combinedReliabilityMeasure = new double[TempCounter];
                    for (int Counter = 0; Counter < TempCounter; ++Counter)
                    {
                        localPopulationReliablityMeasure[Counter] = bReader.ReadDouble();
                        countReliabilityMeasure[Counter] = bReader.ReadDouble();
                        populationReliabilityMeasure[Counter] = bReader.ReadDouble();
                        globalPopulationReliabilityMeasure[Counter] = bReader.ReadDouble();
                        combinedReliabilityMeasure[Counter] = bReader.ReadDouble();
                    }
                }

                reliabilityMeasureConfidence = bReader.ReadDouble();
                ruleRank = bReader.ReadInt32();

                // Reached only when every field has been read. If the stream ends early, a read
                // throws and the catch returns false with the node partly overwritten and this
                // flag still false.
                deserializationOK = true;
            }
            catch
            {
                Msg.Error("Failed to deserialize the RTreeNode object.");
                return (false);
            }

            return (true);

        }

        /// init all the rule-ranking related fields.
        public void initLocalAndGlobalCharacteristics(int length)
        {
            // Allocates all ten arrays with the same length, which Serialize and
            // displayRuleRanking rely on when they index the other arrays by one array's length;
            // calling it again replaces any existing arrays with zero-filled ones.
            localCountConfidence = new double[length];
            localPopulationConfidence = new double[length];
            globalCountConfidence = new double[length];
            globalPopulationConfidence = new double[length];
            integratedConfidence = new double[length];

            localPopulationReliablityMeasure = new double[length];
            countReliabilityMeasure = new double[length];
            populationReliabilityMeasure = new double[length];
            globalPopulationReliabilityMeasure = new double[length];
            combinedReliabilityMeasure = new double[length];
        }
        public void displayRuleRanking()
        {
            // Only localCountConfidence is tested for null; the other nine arrays are expected to
            // be present, as after initLocalAndGlobalCharacteristics.
            if (localCountConfidence == null)
                return;

            // A header with the node index, then one line per array. Each value is formatted to
            // two decimals in the current culture and followed by a comma, so the values 0.456 and
            // 1 print as 0.46,1.00, with a trailing comma.
            Console.WriteLine("---------------{0}------------------------------", nodeIndex);
            Console.Write("              localCountConfidence: ");
            for (int i = 0; i < localCountConfidence.Length; i++)
            {
                Console.Write("{0},", localCountConfidence[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("         localPopulationConfidence: ");
            for (int i = 0; i < localPopulationConfidence.Length; i++)
            {
                Console.Write("{0},", localPopulationConfidence[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("             globalCountConfidence: ");
            for (int i = 0; i < globalCountConfidence.Length; i++)
            {
                Console.Write("{0},", globalCountConfidence[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("        globalPopulationConfidence: ");
            for (int i = 0; i < globalPopulationConfidence.Length; i++)
            {
                Console.Write("{0},", globalPopulationConfidence[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("              integratedConfidence: ");
            for (int i = 0; i < integratedConfidence.Length; i++)
            {
                Console.Write("{0},", integratedConfidence[i].ToString("0.00"));
            }
            // The blank line separates the confidence block from the reliability block.
            Console.Write("\n\n");
            Console.Write("  localPopulationReliablityMeasure: ");
            for (int i = 0; i < localPopulationReliablityMeasure.Length; i++)
            {
                Console.Write("{0},", localPopulationReliablityMeasure[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("           countReliabilityMeasure: ");
            for (int i = 0; i < countReliabilityMeasure.Length; i++)
            {
                Console.Write("{0},", countReliabilityMeasure[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("      populationReliabilityMeasure: ");
            for (int i = 0; i < populationReliabilityMeasure.Length; i++)
            {
                Console.Write("{0},", populationReliabilityMeasure[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("globalPopulationReliabilityMeasure: ");
            for (int i = 0; i < globalPopulationReliabilityMeasure.Length; i++)
            {
                Console.Write("{0},", globalPopulationReliabilityMeasure[i].ToString("0.00"));
            }
            Console.Write("\n");
            Console.Write("        combinedReliabilityMeasure: ");
            for (int i = 0; i < combinedReliabilityMeasure.Length; i++)
            {
                Console.Write("{0},", combinedReliabilityMeasure[i].ToString("0.00"));
            }
            Console.Write("\n");
        }


        /// this function clears all the statistical stats in a node.
        public void ClearStats()
        {

            // Resets the numeric stats in place and leaves the arrays allocated, so the node can
            // be refilled without reallocating; totalWeight becomes 0, not its initial -1.
            totalWeight = 0;

            mean = 0;
            stdDev = 0;
            probability = 0;

            weightedDistSum = 0;
            weightedSquaredDistSum = 0;
            weightSum = 0;

            // statistics must be non-null and weightStats at least as long, since both are cleared
            // by the same index.
            for (int csi = 0; csi < statistics.Length; ++csi)
            {
                statistics[csi] = 0;
                weightStats[csi] = 0;
            }
        }

        /// this function prints out the node content, the node label, if terminal node,
        /// the feature name if it is not a terminal node and the threshold if it is not either.
        public override string ToString()
        {
            // Delegates to ToWriter so that both ways of printing a node share one format.
            StringWriter OutputWriter = new StringWriter();
            ToWriter(OutputWriter);
            return OutputWriter.ToString();
        }
        public void ToWriter(System.IO.TextWriter output)
        {
            // Example: a leaf with label 2, name yes, 10 samples and statistics {3, 7} prints
            // TERM: Cat=2 <yes> Cnt=10 Stat=[ 3 7 ] and a newline. A split node on feature 4 named
            // age with threshold 30.5 begins with FIdx=4 [age] Thres=30.5 instead, and the
            // threshold is formatted in the current culture.
            if (isTerminalNode)
            {
                output.Write("TERM: Cat=" + nodeLabel + " <" + nodeLabelName + ">");
            }
            else
            {
                output.Write("FIdx=" + featureIndex + " [" + featureName + "] Thres=" + threshold);
            }
            output.Write(" Cnt=" + numSamples + " Stat=[ ");
            // statistics is null on a new node or one loaded from a zero-length statistics
            // block; such a node prints an empty list.
            if (statistics != null)
                foreach (int iint in statistics)
                    output.Write(iint + " ");
            output.Write("]\n");
        }
        #endregion
    }
}
