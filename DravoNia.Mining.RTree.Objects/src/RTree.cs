#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Globalization;

using DravoNia.Modeling;
using DravoNia.Utility;
using DravoNia.Imaging;

#endregion

namespace DravoNia.Mining.RTree.Objects
{
    /// <summary>
    /// The class can be serialised and is registered with the modeling framework as a model. Clone
    /// goes through the copy constructor, which copies the nodes and tables but shares the training
    /// data set with the source tree.
    /// </summary>
    [System.Serializable()]
    [ModelAttribute(Name = "Regulation Tree")]
    public class RTree : ModelBase, ICloneable
    {
        #region Interface




        #region Properties

        /// <summary>
        /// This flag is cleared at the start of Deserialize and set again only after every section
        /// of the stream has been read. A false return from Deserialize therefore leaves it false.
        /// </summary>
        [Browsable(false)]
        public bool DeserializationOK
        {
            get
            {
                return deserializationOK;
            }
        }

        /// <summary>
        /// AutoPrune, PruneRTreeNode, RemovePrunedNodes and ChangeNodeLabel set this flag. No
        /// member of this class sets it back to false.
        /// </summary>
        [Browsable(false)]
        public bool TreeHasBeenEdited
        {
            get
            {
                return treeHasBeenEdited;
            }
        }

        /// <summary>
        /// This is the count of active nodes in rtreeNodes. Pruning only flags nodes, so pruned
        /// nodes stay in this count until RemovePrunedNodes compacts the array.
        /// </summary>
        [Browsable(true)]
        public int NumNodesInTree
        {
            get
            {
                return numNodesInTree;
            }
        }

        /// <summary>
        /// Node 0 is the root, because copyFromSVRegulationTree and copyFromPrunedRTree both place
        /// it there. When no node array exists, reading this throws.
        /// </summary>
        [Browsable(false)]
        public RTreeNode RootNode
        {
            get
            {
                return rtreeNodes[0];
            }
        }

        [Browsable(false)]
        public RTreeNode this[int index]
        {
            get
            {
                // Only indices above the node count return null. Index numNodesInTree itself
                // reaches the array.
                if (index > numNodesInTree)
                { return null; }
                return rtreeNodes[index];
            }
        }

        /// <summary>
        /// This is false until a build, copy or deserialisation completes, and AutoPrune sets it
        /// false while it changes nodes. The soft ApplyRTree overloads and the text export refuse
        /// to run while it is false.
        /// </summary>
        [Browsable(false)]
        public bool TreeReady
        {
            get
            {
                return treeReady;
            }
        }

        /// <summary>
        /// Alpha sets how soft each split is in the soft evaluation. At exactly 0.5 the
        /// five-argument ApplyRTree switches to crisp routing. Below 0.5, part of each node's
        /// probability goes to the other branch. Changing alpha does not rebuild the tree; it only
        /// affects later evaluations.
        /// </summary>
        [Browsable(true)]
        public double Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                alpha = value;
                OnDataChanged("Alpha");
            }
        }

        /// <summary>
        /// Beta is added to each leaf's total weight when class shares are computed in the soft
        /// evaluation. A larger beta lowers every share at small leaves more than at large ones.
        /// </summary>
        [Browsable(true)]
        public double Beta
        {
            get
            {
                return beta;
            }
            set
            {
                beta = value;
                OnDataChanged("Beta");
            }
        }

        /// <summary>
        /// Confidence buffers, score arrays and per-node Statistics and WeightStats arrays are all
        /// sized by this value. initializeRTree raises it to at least the data set's category
        /// count, so every label index fits.
        /// </summary>
        [Browsable(true)]
        public int MaxNumCategories
        {
            get
            {
                return maxNumCategories;
            }
            set
            {
                maxNumCategories = value;
                OnDataChanged("MaxNumCategories");
            }
        }

        /// <summary>
        /// This is read-only here. RuleTypeNum is the settable view of the same field.
        /// </summary>
        [Browsable(true)]
        public RuleType_e RuleType
        {
            get
            {
                return ruleType;
            }
        }

        /// <summary>
        /// This is the depth of the deepest node, with the root at depth 0. It is set after a build
        /// or RemovePrunedNodes, and AutoPrune starts its bottom-up sweep one level above it.
        /// </summary>
        [Browsable(true)]
        public int Depth
        {
            get
            {
                return treeDepth;
            }
            set
            {
                treeDepth = value;
                OnDataChanged("Depth");
            }
        }

        /// <summary>
        /// This is the depth limit handed to the engine when building. Update passes it again on a
        /// rebuild.
        /// </summary>
        [Browsable(true)]
        public int MaxDepth
        {
            get
            {
                return maxTreeDepth;
            }
            set
            {
                maxTreeDepth = value;
                OnDataChanged("MaxDepth");
            }
        }

        /// <summary>
        /// Each collapsed split adds its two children to this count. RemovePrunedNodes subtracts it
        /// from the node count to size the compacted array, so it must match the number of nodes
        /// flagged as pruned.
        /// </summary>
        [Browsable(true)]
        public int NumPrunedNodes
        {
            get
            {
                return numPrunedNodes;
            }
        }

        /// <summary>
        /// Feature names line up with the training set's feature indices. Features used by no split
        /// are replaced by empty strings, not removed.
        /// </summary>
        [Browsable(false)]
        public string[] RequiredFeatures
        {
            get
            {
                if (trainingDataSet == null)
                { return null; }
                // The feature names come back in training-set order, so flags and names below
                // share the same index.
                String[] trainingSetFeatures = trainingDataSet.GetFeatureNames();
                if (trainingSetFeatures == null || trainingSetFeatures.Length == 0)
                { return null; }
                bool[] flags = new bool[trainingSetFeatures.Length];
                for (int i = 0; i < trainingSetFeatures.Length; i++)
                { flags[i] = false; }
                // Only active nodes are scanned. Leaves are skipped because their FeatureIndex
                // does not name a split; copyFromPrunedRTree sets it to 0 for leaves.
                for (int i = 0; i < numNodesInTree; i++)
                {
                    if (!rtreeNodes[i].IsTerminalNode)
                    {
                        // FeatureIndex must be below the training set's feature count, or this
                        // write goes out of range.
                        flags[rtreeNodes[i].FeatureIndex] = true;
                    }
                }
                for (int i = 0; i < trainingSetFeatures.Length; i++)
                {
                    if (!flags[i])
                    { trainingSetFeatures[i] = String.Empty; }
                }
                return trainingSetFeatures;
            }
        }

        /// <summary>
        /// Clones made through Initialize keep a reference to this same data set. Sample edits made
        /// through one tree are therefore seen by the other.
        /// </summary>
        [Browsable(false)]
        public RTreeDataSet TrainingDataSet
        {
            get
            {
                return trainingDataSet;
            }
        }

        /// <summary>
        /// findDataSamplesWithFov casts each entry to Field in its foreach loop. Every entry must
        /// therefore be a Field or null; any other type throws InvalidCastException there.
        /// </summary>
        [Browsable(false)]
        public ArrayList TrainingDataSource
        {
            get
            {
                return trainingDataSource;
            }
            set
            {
                trainingDataSource = value;
            }
        }

        [Browsable(false)]
        public RTreeDataSet OriginalTrainingDataSet
        {
            get
            {
                return originalTrainingDataSet;
            }
        }

        /// <summary>
        /// The name is read from the training data set, so this throws when no data set is loaded.
        /// Serialize and saveAsRTree both read it.
        /// </summary>
        [Browsable(true)]
        public string DataSourceName
        {
            get
            {
                return trainingDataSet.DataSetName;
            }
        }

        /// <summary>
        /// When this is set and the tree is ready, the four-argument ApplyRTree takes one branch
        /// per split instead of running the soft pass. The five-argument overload also sets it
        /// whenever alpha is 0.5, and nothing in the evaluation code clears it again.
        /// </summary>
        [Browsable(true)]
        public bool ApplyAsCrispyTreeFlag
        {
            get
            {
                return applyAsCrispyTreeFlag;
            }
            set
            {
                applyAsCrispyTreeFlag = value;
                OnDataChanged("ApplyAsCrispyTreeFlag");
            }
        }

        /// <summary>
        /// This is the fraction of training samples whose predicted label differs from the true
        /// label, in the range 0 to 1. It holds the value from the last ComputeErrorRate call that
        /// was given this field.
        /// </summary>
        [Browsable(true)]
        public double CurrentErrorRate
        {
            get
            {
                return currentErrorRate;
            }
        }

        /// <summary>
        /// This is a square table indexed [true label, predicted label], sized by the training
        /// set's category count. The array itself is returned, so callers see later recomputations,
        /// which refill it in place.
        /// </summary>
        [Browsable(false)]
        public int[,] ContingencyTable
        {
            get
            {
                return contingencyTable;
            }
        }

        /// <summary>
        /// This is the integer view of RuleType for data binding. The enum cast accepts any int,
        /// including values that match no member.
        /// </summary>
        [Browsable(false)]
        public int RuleTypeNum
        {
            get
            {
                return (int)ruleType;
            }
            set
            {
                ruleType = (RuleType_e)value;
                OnDataChanged("RuleTypeNum");
            }
        }

        [Browsable(false)]
        public CriteriaType_e CriteriaType
        {
            get
            {
                return criteriaType;
            }
            set
            {
                criteriaType = value;
                OnDataChanged("CriteriaType");
            }
        }

        /// <summary>
        /// This is the integer view of CriteriaType and uses the same unchecked cast as
        /// RuleTypeNum.
        /// </summary>
        [Browsable(false)]
        public int CriteriaTypeNum
        {
            get
            {
                return (int)criteriaType;
            }
            set
            {
                criteriaType = (CriteriaType_e)value;
                OnDataChanged("CriteriaType");
            }
        }

        /// <summary>
        /// Update passes this value as the minimum sample count when it rebuilds. The field starts
        /// at 2.
        /// </summary>
        [Browsable(true)]
        public int ExpansionThreshold
        {
            get
            {
                return expansionThreshold;
            }
            set
            {
                expansionThreshold = value;
                OnDataChanged("ExpansionThreshold");
            }
        }

        /// <summary>
        /// These are the label values copied from the data set at build time. Their count also sets
        /// how many default weighting factors a build creates.
        /// </summary>
        [Browsable(false)]
        public int[] Labels
        {
            get
            {
                return labels;
            }
        }

        /// <summary>
        /// This array is indexed by category. Node label names, CSV row and column headers and
        /// majority-label updates all look names up here, so it needs an entry for every category
        /// index in use.
        /// </summary>
        [Browsable(true)]
        public string[] LabelNames
        {
            get
            {
                return labelNames;
            }
        }

        /// <summary>
        /// Only ApplyRTreeOnDataSet reads this flag. The single-sample ApplyRTree overloads and
        /// ComputeErrorRate work from the unweighted confidences.
        /// </summary>
        [Browsable(true)]
        public bool ApplyWeightingFactors
        {
            get
            {
                return applyWeightingFactors;
            }
            set
            {
                applyWeightingFactors = value;
            }
        }

        /// <summary>
        /// There is one multiplier per label. The setter stores the caller's array itself, so later
        /// changes to that array change classification results.
        /// </summary>
        [Browsable(true)]
        public double[] WeightingFactors
        {
            get
            {
                return weightingFactors;
            }
            set
            {
                weightingFactors = value;
            }
        }

        /// <summary>
        /// Samples that no source field accounts for are reported. With no source at all, every
        /// non-empty set counts as having such samples.
        /// </summary>
        public bool ContainsObjsWithoutFov
        {
            get
            {
                // An absent or empty training set has no samples that could be unmatched.
                if (TrainingDataSet == null || TrainingDataSet.NumSamples == 0)
                { return false; }

                if (TrainingDataSource == null || TrainingDataSource.Count == 0)
                { return true; }

                // Returns true when the number of matched samples differs from the total number of
                // samples.
                int foundObjsViaFov = findDataSamplesWithFov().Count;
                // Duplicate or unmatched samples both make the counts differ, because each sample
                // index is matched at most once.
                if (TrainingDataSet.NumSamples != foundObjsViaFov)
                { return true; }

                // False means every sample matched a source field.
                return false;
                
            }
        }

        #endregion



        #region Constructors

        /// <summary>
        /// The node array stays null and the tree is not ready. Deserialize or Load must fill it
        /// before the tree can classify.
        /// </summary>
        public RTree()
        {
            InitializeDefaults();
        }

        /// <summary>
        /// A load failure is ignored, and the tree's values are then read from the engine as it
        /// stands.
        /// </summary>
        public RTree(string path)
        {
            // InitializeDefaults sets alpha to 0.5 again right after this, and the engine's values
            // replace it further down.
            this.alpha = 0.5;
            this.expansionThreshold = 2;

            InitializeDefaults();

            // The engine instance is kept in svRTree. A tree built with the constructor that takes
            // another tree can then copy its settings.
            svRTree = new SVRegulationTreeWrp();
            try
            {
                // The file path goes straight to the engine; the managed binary format read by
                // Load is not used here.
                svRTree.LoadFromFile(path);
            }
            catch (Exception)
            {

            }

            // These locals shadow the fields of the same name, and the values are copied into the
            // fields below.
            int maxNumCategories = 0;
            int maxTreeDepth = 0;
            double alpha = 0.0;
            double beta = 0.0;
            // Only the node count and the tree settings are read from the engine. The managed node
            // array stays null and treeReady stays false, so this tree cannot classify until nodes
            // are loaded some other way.
            numNodesInTree = this.svRTree.numNodesInTree;
            // The engine fills the four locals through ref parameters, and they are then copied
            // into the fields.
            this.svRTree.getTreeInfo(ref maxNumCategories, ref maxTreeDepth, ref  alpha, ref beta);
            this.maxNumCategories = maxNumCategories;
            this.maxTreeDepth = maxTreeDepth;
            this.alpha = alpha;
            this.beta = beta;
        }

        /// <summary>
        /// Builds with fixed defaults: depth 5, 5 categories (or the data set's count if higher),
        /// alpha 0.5, beta 0, and at least 2 samples per expansion.
        /// </summary>
        public RTree(RTreeDataSet theDataSet)
        {
            // uses default value for parameters
            initializeRTree(theDataSet,
                              RuleType_e.THRESHOLDING,
                              CriteriaType_e.MAXIMUM_ENTROPY,
                              5,
                              5,
                              0.5, 0.0,
                              2, null);
        }

        /// <summary>
        /// This builds from explicit parameters and stores the Field list that
        /// findDataSamplesWithFov and ContainsObjsWithoutFov search. The build runs first, so an
        /// exception from initializeRTree leaves the constructor before the source is stored.
        /// </summary>
        public RTree(ArrayList theTrainingDataSource,
                      RTreeDataSet theDataSet,
                      RuleType_e theRuleType,
                      CriteriaType_e theCriteriaType,
                      int theMaxDepth,
                      int theMaxNumCategories,
                      double theAlpha,
                      double theBeta,
                      int theMinNumSamples)
        {
            initializeRTree(theDataSet,
                             theRuleType,
                             theCriteriaType,
                             theMaxDepth,
                             theMaxNumCategories,
                             theAlpha,
                             theBeta,
                             theMinNumSamples, null);
            // The source list is stored by reference, not copied.
            this.trainingDataSource = theTrainingDataSource;
        }

        /// <summary>
        /// This builds a fresh tree from the data set and then copies the other tree's engine
        /// settings over the new engine. otherRTree must hold an engine instance, which trees made
        /// by the copy constructor or by Deserialize do not set.
        /// </summary>
        public RTree(ArrayList theTrainingDataSource,
                      RTreeDataSet theDataSet,
                      RTree otherRTree,
                      RuleType_e theRuleType,
                      CriteriaType_e theCriteriaType,
                      int theMaxDepth,
                      int theMaxNumCategories,
                      double theAlpha,
                      double theBeta,
                      int theMinNumSamples)
        {
            // The other tree's engine is passed last, so initializeRTree applies it after the
            // build and before the nodes are copied out.
            initializeRTree(theDataSet,
                             theRuleType,
                             theCriteriaType,
                             theMaxDepth,
                             theMaxNumCategories,
                             theAlpha,
                             theBeta,
                             theMinNumSamples,
                             otherRTree.svRTree);
            this.trainingDataSource = theTrainingDataSource;
        }

        /// <summary>
        /// This chains to the building constructor, which turns weighting off and fills one factor
        /// of 1.0 per label. It then applies the caller's flag and factors.
        /// </summary>
        public RTree(ArrayList theTrainingDataSource,
                      RTreeDataSet theDataSet,
                      RuleType_e theRuleType,
                      CriteriaType_e theCriteriaType,
                      int theMaxDepth,
                      int theMaxNumCategories,
                      double theAlpha,
                      double theBeta,
                      int theMinNumSamples,
                      bool theApplyWeightFactor,
                      double[] theWeightingFactors)
            : this(theTrainingDataSource, theDataSet, theRuleType, theCriteriaType, theMaxDepth, theMaxNumCategories,
                    theAlpha, theBeta, theMinNumSamples)
        {
            // The flag is applied even when the factors below are skipped, so weighting can be on
            // with all factors left at 1.0.
            this.applyWeightingFactors = theApplyWeightFactor;
            // Factors are only copied when the lengths match. Otherwise the 1.0 defaults from the
            // build stay.
            if (weightingFactors != null && weightingFactors.Length > 0 &&
                theWeightingFactors != null && theWeightingFactors.Length > 0 && weightingFactors.Length == theWeightingFactors.Length)
            {
                // Example: three labels with factors [1, 2, 0.5] replace the three 1.0 defaults
                // one for one.
                for (int i = 0; i < theWeightingFactors.Length; i++)
                { this.weightingFactors[i] = theWeightingFactors[i]; }
            }
        }

        /// <summary>
        /// This is a deep copy of nodes, tables and labels. See Initialize for what is shared
        /// instead of copied.
        /// </summary>
        public RTree(RTree input)
        {
            Initialize(input);
        }
        #endregion



        #region Overloads

        /// <summary>
        /// The copy has its own node objects, so AutoPrune can prune it on trial without touching
        /// this tree.
        /// </summary>
        public object Clone()
        {
            return new RTree(this);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Fields are reset for an empty tree. The node array is null and the tree is not ready.
        /// </summary>
        private void InitializeDefaults()
        {
            Name = "";
            rtreeNodes = null;
            trainingDataSet = null;
            contingencyTable = null;
            numNodesInTree = 1;
            numPrunedNodes = 0;
            alpha = 0.5;
            beta = 0.0;
            // Until a build sets it, maxNumCategories starts at the 300-category limit, so buffers
            // sized from it are large.
            maxNumCategories = TREE_MAX_LABEL;
            ruleType = RuleType_e.THRESHOLDING;
            treeDepth = 1;
            applyAsCrispyTreeFlag = false;
            treeReady = false;
        }

        /// <summary>
        /// All nodes are created first and then linked by NodeIndex, because a child can come after
        /// its parent in the array. The data set is shared, not copied.
        /// </summary>
        private void Initialize(RTree input)
        {
            // input must be fully formed: its labels, labelNames and node array are read below
            // without null checks.
            numNodesInTree = input.NumNodesInTree;
            treeReady = input.TreeReady;
            alpha = input.Alpha;
            beta = input.Beta;
            maxNumCategories = input.MaxNumCategories;
            treeDepth = input.Depth;
            maxTreeDepth = input.MaxDepth;
            numPrunedNodes = input.NumPrunedNodes;
            currentErrorRate = input.currentErrorRate;
            expansionThreshold = input.expansionThreshold;
            ruleType = input.RuleType;
            criteriaType = input.criteriaType;
            applyAsCrispyTreeFlag = input.ApplyAsCrispyTreeFlag;
            // The data set reference is shared; only the nodes and tables below get new storage.
            trainingDataSet = input.TrainingDataSet;
            Name = input.Name;

            int numCategories, row, col;
            // The table size is taken from the source data set's category count, so that data set
            // must exist whenever a table does.
            if (input.ContingencyTable != null)
            {
                // Example: a 3-category set gives a 3 by 3 copy of the 9 cells.
                numCategories = input.TrainingDataSet.NumCategories;
                contingencyTable = new int[numCategories, numCategories];
                for (row = 0; row < numCategories; row++)
                {
                    for (col = 0; col < numCategories; col++)
                    {
                        contingencyTable[row, col] = input.ContingencyTable[row, col];
                    }
                }
            }

            // The label values are copied one by one, so later edits to either array do not affect
            // the other.
            labels = new int[input.labels.Length];
            for (int i = 0; i < input.labels.Length; i++)
            { labels[i] = input.labels[i]; }

            labelNames = new string[input.labelNames.Length];
            for (int i = 0; i < input.labelNames.Length; i++)
            { labelNames[i] = input.labelNames[i]; }

            // The new array holds exactly numNodesInTree nodes, so any input nodes past the active
            // count are not carried over.
            rtreeNodes = new RTreeNode[numNodesInTree];
            RTreeNode[] inputNodes = input.rtreeNodes;
            for (int i = 0; i < numNodesInTree; i++)
            {
                // Only per-node values come from the node copy. Links are set in the next loop,
                // once every target node exists.
                rtreeNodes[i] = new RTreeNode(inputNodes[i]);
            }
            for (int i = 0; i < numNodesInTree; i++)
            {
                if (inputNodes[i].LeftChild != null)
                {
                    // The child is found through the input child's NodeIndex, which must be below
                    // numNodesInTree for this lookup to succeed.
                    rtreeNodes[i].LeftChild = rtreeNodes[inputNodes[i].LeftChild.NodeIndex];
                    rtreeNodes[i].LeftChild.Parent = rtreeNodes[i];
                    rtreeNodes[i].LeftChildIndex = inputNodes[i].LeftChildIndex;
                    // The parent link is set from this side, so every child gets its Parent when
                    // its parent is visited.
                    rtreeNodes[i].LeftChild.ParentIndex = i;
                }
                else
                {
                    rtreeNodes[i].LeftChild = null;
                    rtreeNodes[i].LeftChildIndex = -1;
                }
                if (inputNodes[i].RightChild != null)
                {
                    rtreeNodes[i].RightChild = rtreeNodes[inputNodes[i].RightChild.NodeIndex];
                    rtreeNodes[i].RightChild.Parent = rtreeNodes[i];
                    rtreeNodes[i].RightChildIndex = inputNodes[i].RightChildIndex;
                    rtreeNodes[i].RightChild.ParentIndex = i;
                }
                else
                {
                    rtreeNodes[i].RightChild = null;
                    rtreeNodes[i].RightChildIndex = -1;
                }
            }

            // When the lengths match, the existing factor array is reused and overwritten;
            // otherwise a new one is made. A null or empty input array leaves this tree's factors
            // as they were, which is null for a new copy.
            applyWeightingFactors = input.ApplyWeightingFactors;
            if (input.WeightingFactors != null && input.WeightingFactors.Length > 0)
            {
                if (weightingFactors == null || weightingFactors.Length != input.WeightingFactors.Length)
                {
                    weightingFactors = new double[input.WeightingFactors.Length];
                }
                for (int i = 0; i < input.WeightingFactors.Length; i++)
                { weightingFactors[i] = input.WeightingFactors[i]; }
            }
            // The copy is marked ready once its nodes are linked.
            treeReady = true;
        }

        /// <summary>
        /// Building needs between 2 and 300 categories. It resets weighting to off with 1.0 per
        /// label, builds through the native engine, and then copies its nodes into managed form.
        /// </summary>
        private void initializeRTree(RTreeDataSet theDataSet,
                                     RuleType_e theRuleType,
                                     CriteriaType_e theCriteriaType,
                                     int theMaxDepth,
                                     int theMaxNumCategories,
                                     double theAlpha,
                                     double theBeta,
                                     int theMinNumSamples,
                                     SVRegulationTreeWrp theRTree)
        {
            // TREE_MAX_LABEL is 300, so 2 to 300 categories are accepted. The message fills its
            // placeholders with 2, the limit and the actual count.
            if (theDataSet.NumCategories < 2 || theDataSet.NumCategories > TREE_MAX_LABEL)
            {
                // Constructors and Update let this exception propagate; Update turns it into
                // InvalidOperationException.
                throw new ApplicationException(String.Format("Data set category count {2} not between {0} and {1}.",
                    2, TREE_MAX_LABEL, theDataSet.NumCategories));
            }

            // The selection flags are copied into plain arrays for the engine call.
            // SelectedCategories must have at least NumCategories entries.
            bool[] selectedCategories = new bool[theDataSet.NumCategories];
            int i;
            for (i = 0; i < theDataSet.NumCategories; i++)
            {
                if (theDataSet.SelectedCategories[i])
                { selectedCategories[i] = true; }
                else
                { selectedCategories[i] = false; }
            }

            // SelectedFeatures likewise needs at least NumFeatures entries.
            bool[] selectedFeatures = new bool[theDataSet.NumFeatures];
            for (i = 0; i < theDataSet.NumFeatures; i++)
            { selectedFeatures[i] = theDataSet.SelectedFeatures[i]; }

            // labelNames must be set before copyFromSVRegulationTree, which reads it to name node
            // labels.
            labels = theDataSet.Labels;
            // labels and labelNames are stored as the data set's own arrays, not copies.
            labelNames = theDataSet.LabelNames;

            // A rebuild always starts with weighting off, so factors set before Update are
            // replaced by 1.0 values.
            applyWeightingFactors = false;
            if (labels != null && labels.Length > 0)
            {
                // Example: four label values give factors [1, 1, 1, 1].
                weightingFactors = new double[labels.Length];
                for (i = 0; i < weightingFactors.Length; i++)
                { weightingFactors[i] = 1.0; }
            }
            else
            {
                weightingFactors = null;
            }

            double[,] rawFeatures;
            int[] rawLabels;
            double[] rawWeights;
            // The feature matrix, label array and weight array come back through out parameters
            // and go straight to the engine.
            theDataSet.getDataSampleRawData(out rawFeatures, out rawLabels, out rawWeights);

            // Each build gets a new engine instance, so Update discards any engine state from an
            // earlier build.
            svRTree = new SVRegulationTreeWrp();
            if (!svRTree.buildRegulationTree(theDataSet.NumSamples, theDataSet.NumFeatures, theDataSet.NumCategories,
                    rawFeatures, rawLabels, rawWeights, selectedFeatures, selectedCategories,
                    theMaxDepth, theMinNumSamples, theAlpha, theBeta,
                    SVRegulationTreeWrp.rtreeDiscrFuncType_e.SIMPLE_THRESHOLDING,
                    SVRegulationTreeWrp.rtreeEvalFuncType_e.INFORMATION_GAIN))
            {
                // A false return from the engine becomes ApplicationException, which Update turns
                // into InvalidOperationException.
                throw new ApplicationException("Failed to build binary tree.");
            }

            // Settings from the other tree are copied after the build, so they replace what was
            // just built.
            if (theRTree != null)
            {
                svRTree.CopyFromOtherRTree(theRTree);
            }

            // Example: asking for 5 categories on a 7-category set stores 7, so arrays sized by
            // maxNumCategories cover every label.
            maxNumCategories = Math.Max(theMaxNumCategories, theDataSet.NumCategories);
            maxTreeDepth = theMaxDepth;
            alpha = theAlpha;
            beta = theBeta;

            // copyFromSVRegulationTree sizes each node's Statistics and WeightStats by
            // maxNumCategories, so that field must already be set here.
            copyFromSVRegulationTree(svRTree, theDataSet);

            // The data set is attached only after the nodes are copied, and ComputeErrorRate and
            // generateNodeSampleList below depend on it.
            trainingDataSet = theDataSet;

            // The depth is the largest NodeDepth over all nodes. A tree that is only a root gives
            // 0.
            int maxDepth = 0;
            for (i = 0; i < numNodesInTree; i++)
            {
                if (rtreeNodes[i].NodeDepth > maxDepth)
                { maxDepth = rtreeNodes[i].NodeDepth; }
            }
            treeDepth = maxDepth;
            // treeReady must be true before ComputeErrorRate, because the soft evaluation it calls
            // refuses an unready tree.
            treeReady = true;

            // The contingency table and node sample lists are computed last because both need the
            // finished nodes and the data set.
            int numCategories = theDataSet.NumCategories;
            // A fresh table is allocated on each build. ComputeErrorRate fills it and sets
            // currentErrorRate.
            contingencyTable = new int[numCategories, numCategories];
            ComputeErrorRate(ref currentErrorRate, contingencyTable);
            // This also records each training sample's leaf, which the incremental edit methods
            // need.
            generateNodeSampleList();
        }

        #endregion
        #endregion
        #region Client Functions

        /// <summary>
        /// Each sample's leaf is found with crisp traversal regardless of alpha.
        /// </summary>
        public bool GetDataSampleTerminalNode(RTreeDataSet inputDataSet)
        {
            // result receives each leaf's label, but only the leaf index is stored on the sample.
            int result = -1;
            int nodeIndex = -1;

            for (int i = 0; i < inputDataSet.NumSamples; i++)
            {
                // The descent starts at RootNode, so the node array must exist.
                applyCrispyTreeNode(inputDataSet, i, ref result, ref nodeIndex, RootNode);

                // getNodeSamples and the incremental edit methods rely on these stored leaf
                // indices.
                inputDataSet.setDataSampleTerminalNode(i, nodeIndex);
            }

            // This returns true in every case; an empty data set simply stores nothing.
            return true;

        }
        
        /// <summary>
        /// Rebuilds from the current training set and parameters. A build failure is rethrown as
        /// InvalidOperationException.
        /// </summary>
        public void Update()
        {
            try
            {
                // The stored settings are fed back into a full build, so node edits, pruning and
                // changed weighting factors are lost.
                initializeRTree(TrainingDataSet,
                                    RuleType, CriteriaType, MaxDepth,
                                    MaxNumCategories, Alpha, Beta,
                                    ExpansionThreshold, null);
                // The notification runs only after a successful rebuild.
                OnDataChanged("All (Validating initialization)");
            }
            catch (ApplicationException ae)
            { throw new InvalidOperationException(ae.Message); }
            catch
            {
                throw;
            }
        }

        #endregion
        #region Special Functions for Client


        /* Serialization */
        public bool Serialize(BinaryWriter bWriter)
        {
            // The field order here is the stream format and must match Deserialize exactly. New
            // fields can only be appended after the weighting factors under a new header.
            bWriter.Write(MagicString2);
            // numNodesInTree is written first after the header, so Deserialize can check it
            // against the array length that follows.
            bWriter.Write(numNodesInTree);
            bWriter.Write(treeReady);
            bWriter.Write(alpha);
            bWriter.Write(beta);
            bWriter.Write(maxNumCategories);
            bWriter.Write(treeDepth);
            bWriter.Write(maxTreeDepth);
            bWriter.Write(numPrunedNodes);
            bWriter.Write(applyAsCrispyTreeFlag);
            bWriter.Write(currentErrorRate);
            bWriter.Write(expansionThreshold);
            // DataSourceName dereferences the training data set, so a tree without one cannot be
            // written.
            bWriter.Write(DataSourceName);
            // The tree's Name follows the data source name. Both use BinaryWriter's
            // length-prefixed string format.
            bWriter.Write(Name);

            // The array length is written before the nodes so Deserialize can size its array. Each
            // node then writes its own fields.
            bWriter.Write(rtreeNodes.Length);
            int i;
            for (i = 0; i < rtreeNodes.Length; i++)
            {
                rtreeNodes[i].Serialize(bWriter);
            }

            int j, k;

            // The table is square, so the side length is the square root of the element count. For
            // example, 9 cells give 3.
            k = (int)Math.Sqrt(contingencyTable.Length);
            // A square table needs only one dimension. Deserialize reads it back as k rows of k
            // ints.
            bWriter.Write(k);
            for (i = 0; i < k; i++)
            {
                for (j = 0; j < k; j++)
                {
                    bWriter.Write(contingencyTable[i, j]);
                }
            }

            // A null array is written as length 0. Deserialize reads a length of 0 back as null,
            // not as an empty array.
            if (labels == null)
            {
                bWriter.Write((int)0);
            }
            else
            {
                bWriter.Write(labels.Length);
                for (i = 0; i < labels.Length; i++)
                {
                    bWriter.Write(labels[i]);
                }
            }

            if (labelNames == null)
            {
                bWriter.Write((int)0);
            }
            else
            {
                bWriter.Write(labelNames.Length);
                for (i = 0; i < labelNames.Length; i++)
                {
                    bWriter.Write(labelNames[i]);
                }
            }

            // The training data set is embedded in the tree stream, between the label names and
            // the weighting section.
            trainingDataSet.Serialize(bWriter);

            // The flag and factors at the end are what the RTree2 header adds. Version 1 readers
            // stop before them.
            bWriter.Write(applyWeightingFactors);
            if (weightingFactors == null)
            {
                bWriter.Write((int)0);
            }
            else
            {
                bWriter.Write(weightingFactors.Length);
                for (i = 0; i < weightingFactors.Length; i++)
                {
                    bWriter.Write(weightingFactors[i]);
                }
            }

            // This returns true unless a write throws, and exceptions from the writer or the data
            // set propagate.
            return true;
        }

        /// <summary>
        /// This assumes the embedded data set uses the newer format. Load passes false instead.
        /// </summary>
        public bool Deserialize(BinaryReader bReader)
        {
            return Deserialize(bReader, true);
        }

        /// <summary>
        /// This returns false without throwing for an unknown header, impossible counts or a node
        /// that fails to read. Fields assigned before the failure keep their new values.
        /// </summary>
        public bool Deserialize(BinaryReader bReader, bool newFormat)
        {
            deserializationOK = false;
            string magicString = bReader.ReadString();
            int version = 0;
            // "RTree" streams predate the weighting factors, and "RTree2" streams add them at the
            // end. Any other header is rejected before anything is read.
            if (MagicString.Equals(magicString))
            { version = 1; }
            else if (MagicString2.Equals(magicString))
            { version = 2; }
            else
            { return false; }

            int j, k, rtreeNodesLen;

            // The fields are read in exactly the order Serialize writes them.
            numNodesInTree = bReader.ReadInt32();
            treeReady = bReader.ReadBoolean();
            alpha = bReader.ReadDouble();
            beta = bReader.ReadDouble();
            maxNumCategories = bReader.ReadInt32();
            treeDepth = bReader.ReadInt32();
            maxTreeDepth = bReader.ReadInt32();
            numPrunedNodes = bReader.ReadInt32();
            applyAsCrispyTreeFlag = bReader.ReadBoolean();
            currentErrorRate = bReader.ReadDouble();
            expansionThreshold = bReader.ReadInt32();
            // The stored name is read to keep the stream aligned. DataSourceName later reports the
            // deserialised data set's own name instead.
            String dataSourceName = bReader.ReadString();
            Name = bReader.ReadString();

            rtreeNodesLen = bReader.ReadInt32();
            // The active node count may be smaller than the stored array, but never larger. The
            // link checks below use the array length, not the active count.
            if (numNodesInTree < 0 || numNodesInTree > Math.Max(rtreeNodesLen, 0))
            { return false; }
            if (rtreeNodesLen > 0)
            {
                // One byte per node is the smallest possible size, so this rejects only counts the
                // remaining stream cannot hold.
                if (!fitsInStream(bReader, rtreeNodesLen, 1))
                { return false; }
                rtreeNodes = new RTreeNode[rtreeNodesLen];
                for (j = 0; j < rtreeNodesLen; j++)
                {
                    rtreeNodes[j] = new RTreeNode();
                    // Each node reads its own fields and reports failure through its
                    // DeserializationOK flag.
                    rtreeNodes[j].Deserialize(bReader);
                    if (!rtreeNodes[j].DeserializationOK)
                    { return false; }
                }
                // All indices are validated before any links are made, so a bad index is rejected
                // before it can reach the array indexer.
                for (k = 0; k < rtreeNodesLen; k++)
                {
                    if (!isNodeIndexInRange(rtreeNodes[k].ParentIndex, rtreeNodesLen) ||
                        !isNodeIndexInRange(rtreeNodes[k].LeftChildIndex, rtreeNodesLen) ||
                        !isNodeIndexInRange(rtreeNodes[k].RightChildIndex, rtreeNodesLen))
                    { return false; }
                }
                // Links are resolved only after every node exists, because a node can refer to a
                // node later in the array.
                for (k = 0; k < rtreeNodesLen; k++)
                {
                    if (rtreeNodes[k].ParentIndex != -1)
                    { rtreeNodes[k].Parent = rtreeNodes[(int)rtreeNodes[k].ParentIndex]; }
                    if (rtreeNodes[k].LeftChildIndex != -1)
                    { rtreeNodes[k].LeftChild = rtreeNodes[(int)rtreeNodes[k].LeftChildIndex]; }
                    if (rtreeNodes[k].RightChildIndex != -1)
                    { rtreeNodes[k].RightChild = rtreeNodes[(int)rtreeNodes[k].RightChildIndex]; }
                }
            }
            else
            {
                // A zero or negative length means no nodes, and the earlier check then forces
                // numNodesInTree to 0.
                rtreeNodes = null;
            }

            int contingencyTableSize, contingencyTableRow;
            // This is the side length Serialize wrote; a value of 0 or below means there is no
            // table.
            contingencyTableRow = bReader.ReadInt32();
            contingencyTableSize = contingencyTableRow;
            if (contingencyTableSize > 0)
            {
                // The row count is squared as a long so that the product cannot overflow int
                // before the size check.
                if (!fitsInStream(bReader, (long)contingencyTableSize * contingencyTableSize, 4))
                { return false; }
                // Each cell is one 4-byte int, which is the bytes-per-item used in the check
                // above.
                contingencyTable = new int[contingencyTableSize, contingencyTableSize];
                for (k = 0; k < contingencyTableSize; k++)
                {
                    for (j = 0; j < contingencyTableSize; j++)
                    { contingencyTable[k, j] = bReader.ReadInt32(); }
                }
            }
            else
            {
                contingencyTable = null;
            }

            // A count of 0 or below gives null labels, which matches how Serialize writes a null
            // array.
            int labelsLen = bReader.ReadInt32();
            if (labelsLen > 0)
            {
                if (!fitsInStream(bReader, labelsLen, 4))
                { return false; }
                labels = new int[labelsLen];
                for (int i = 0; i < labelsLen; i++)
                { labels[i] = bReader.ReadInt32(); }
            }
            else
            {
                labels = null;
            }

            // labelsLen is reused here for the label-name count.
            labelsLen = bReader.ReadInt32();
            if (labelsLen > 0)
            {
                // One byte per item is the smallest a length-prefixed string can take, so this
                // only bounds the count from below.
                if (!fitsInStream(bReader, labelsLen, 1))
                { return false; }
                labelNames = new String[labelsLen];
                for (int i = 0; i < labelsLen; i++)
                { labelNames[i] = bReader.ReadString(); }
            }
            else
            {
                labelNames = null;
            }

            // A new data set always replaces the current one, read with the caller's format flag.
            trainingDataSet = new RTreeDataSet();
            trainingDataSet.Deserialize(bReader, newFormat);

            // Version 1 streams carry no weighting factors. Weighting is turned off and every
            // factor is set to 1.0, one per label, matching a freshly built tree.
            if (version == 1)
            {
                this.applyWeightingFactors = false;
                if (labels != null && labels.Length > 0)
                {
                    weightingFactors = new double[labels.Length];
                    for (int i = 0; i < weightingFactors.Length; i++)
                    { weightingFactors[i] = 1.0; }
                }
                else
                {
                    weightingFactors = null;
                }
            }
            else if (version == 2)
            {
                // Version 2 streams carry the stored flag. A factor array of length 0 reads back
                // as null.
                this.applyWeightingFactors = bReader.ReadBoolean();
                int weightingFactorsLen = bReader.ReadInt32();
                if (weightingFactorsLen > 0)
                {
                    // Each factor is an 8-byte double.
                    if (!fitsInStream(bReader, weightingFactorsLen, 8))
                    { return false; }
                    this.weightingFactors = new double[weightingFactorsLen];
                    for (int i = 0; i < weightingFactorsLen; i++)
                    { this.weightingFactors[i] = bReader.ReadDouble(); }
                }
                else
                {
                    this.weightingFactors = null;
                }
            }

            // Both flags are set only after every section has been read.
            deserializationOK = true;
            treeReady = true;
            return true;
        }

        /// <summary>
        /// This guards array allocation against lengths the remaining stream cannot hold. For
        /// example, 100 bytes left at 8 bytes per item allows at most 12 items. Non-seekable
        /// streams cannot report their length, so the check always passes for them.
        /// </summary>
        private static bool fitsInStream(BinaryReader bReader, long count, long bytesPerItem)
        {
            Stream s = bReader.BaseStream;
            if (!s.CanSeek)
            { return true; }
            // Integer division rounds down, which keeps the bound from allowing even one extra
            // item.
            return count <= (s.Length - s.Position) / bytesPerItem;
        }

        /// <summary>
        /// Node links are stored as doubles. A value of -1 means no link, and any other value must
        /// fall within [0, nodeCount).
        /// </summary>
        private static bool isNodeIndexInRange(double index, int nodeCount)
        {
            // NaN fails both comparisons and is rejected, and so is any negative value other than
            // -1.
            return index == -1 || (index >= 0 && index < nodeCount);
        }

        public void Load(string path)
        {
            // This loads a stream written by Serialize. The tree's state changes only if the whole
            // stream parses.
            Stream stream = null;
            try
            {
                // FileShare.Read lets other readers open the file at the same time.
                stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                // A file that cannot be opened leaves this tree unchanged, with no message.
                return;
            }

            // Files are read with the old data set format flag, unlike the single-argument
            // Deserialize, which assumes the new format.
            BinaryReader bReader = new BinaryReader(stream);
            // A separate tree receives the data, so a parse that fails partway leaves this
            // instance's fields as they were.
            RTree newTree = new RTree();
            bool loaded = newTree.Deserialize(bReader, false);
            // The reader and stream are closed whether Deserialize returned true or false.
            bReader.Close();
            stream.Close();
            if (!loaded)
            { return; }

            // The tree is read into a temporary instance and then deep-copied, so the links in
            // this instance are rebuilt from node indices.
            Initialize(newTree);
        }
        /* Serialization */


        public void Save(string path)
        {

            // Delete the old file first when its extension can be saved.
            try
            {
                // The extension checks are case-sensitive string comparisons, so an extension such
                // as ".Csv" matches nothing. An existing file with such an extension is neither
                // deleted nor overwritten, and only an error is reported.
                if (File.Exists(path) && isSaveExtension(Path.GetExtension(path)))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                throw;
            }

            // Dispatch by extension.
            string extension = Path.GetExtension(path);

            // Only all-lowercase or all-uppercase extensions are recognised. For example, ".RTree"
            // falls through to the error message.
            if (extension.Equals(".rtree") || extension.Equals(".RTREE"))
            {
                saveAsRTree(path);
            }
            else if (extension.Equals(".ptree") || extension.Equals(".PTREE"))
            {
                saveAsPTree(path);
            }
            else if (extension.Equals(".h") || extension.Equals(".H"))
            {
                saveAsCHeaderFile(path);
            }
            else if (extension.Equals(".csv") || extension.Equals(".CSV"))
            {
                saveContingencyTableAsCSV(path);
            }
            else
            {
                Msg.Error("Can not save into a file with the {0} extension.", extension);
            }
        }
        /// <summary>
        /// A tree whose data set has no name is not written, but the method still returns true.
        /// </summary>
        public bool saveAsRTree(string path)
        {
            // DataSourceName throws when no data set exists, so this null test only sees data sets
            // that exist without a name.
            if (this.DataSourceName != null)
            {
                SerializeRTree(path);
            }
            else
            {
                Msg.Warning("Tree serialization skipped because data set {0} is not saved.", trainingDataSet.DataSetName);
            }
            return true;
        }
        /// <summary>
        /// This mirrors the extension list that Save dispatches on, in the same two letter cases.
        /// </summary>
        private static bool isSaveExtension(string extension)
        {
            return extension.Equals(".rtree") || extension.Equals(".RTREE") ||
                extension.Equals(".ptree") || extension.Equals(".PTREE") ||
                extension.Equals(".h") || extension.Equals(".H") ||
                extension.Equals(".csv") || extension.Equals(".CSV");
        }
        /// <summary>
        /// This writes the plain-text tree; see saveRTreeToTextFile for the line format.
        /// </summary>
        private bool saveAsPTree(string path)
        {
            saveRTreeToTextFile(path);
            return true;
        }
        private bool saveAsCHeaderFile(string path)
        {
            return true;
        }
        /// <summary>
        /// Rows are the true labels and columns are the predicted labels, matching how
        /// ComputeErrorRate fills the table. Row and column names come from labelNames, so it needs
        /// at least NumCategories entries.
        /// </summary>
        private bool saveContingencyTableAsCSV(string path)
        {
            // FileMode.Create truncates an existing file of the same name.
            Stream csvFile = null;
            try
            {
                csvFile = File.Open(path, FileMode.Create);
            }
            catch (IOException)
            {
                throw;
            }

            // The writer buffers text until it is closed at the end.
            StreamWriter csvWriter = new StreamWriter(csvFile);

            int nCategory = 0;
            int nCnt = 0;
            int nItemCnt = 0;
            int nTotalError = 0;
            int nTotalCount = 0;
            int nItemErrCnt = 0;
            int nItemCnt_ErrCnt = 0;
            int nLabelErrCnt = 0;
            double dbItemErrRate = 0.0;
            // With NumberDecimalDigits set to 2, the "f" format prints two decimals; for example
            // 7.5 becomes "7.50".
            NumberFormatInfo numFormatter = new NumberFormatInfo();
            numFormatter.NumberDecimalDigits = 2;

            // Rows and columns both run over the training set's categories, which must match the
            // table's size.
            int nCategories = this.trainingDataSet.NumCategories;
            int[] arrLabelCnt = new int[nCategories];
            int[] arrCntError = new int[nCategories];
            // The local refers to the same array as the field, so the loops read the live table.
            int[,] contingencyTable = this.contingencyTable;

            string strItemErrRate = null;
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                arrLabelCnt[nCategory] = 0;
                arrCntError[nCategory] = 0;
            }

            // The header row holds "Label", one column per category name, and then #Total, #Error
            // and Error Rate.
            csvWriter.Write("Label");
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                csvWriter.Write(",{0}", labelNames[nCategory]);
            }
            csvWriter.Write(",#Total");
            csvWriter.Write(",#Error");
            csvWriter.Write(",Error Rate");
            csvWriter.Write("\n");
            // Each data row is one true label: its counts per predicted label, the row total, the
            // off-diagonal misses and their percentage.
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                csvWriter.Write(labelNames[nCategory]);
                nItemCnt = 0;
                nItemErrCnt = 0;
                for (nCnt = 0; nCnt < nCategories; nCnt++)
                {
                    // This is the count of samples with true label nCategory that were predicted
                    // as nCnt.
                    nItemCnt_ErrCnt = contingencyTable[nCategory, nCnt];
                    csvWriter.Write("," + contingencyTable[nCategory, nCnt].ToString());
                    nItemCnt += nItemCnt_ErrCnt;
                    if (nCategory != nCnt)
                    {
                        nItemErrCnt += nItemCnt_ErrCnt;
                        // Off-diagonal cells also count as wrong predictions of the column label
                        // nCnt, which feed the per-column error row.
                        arrCntError[nCnt] += nItemCnt_ErrCnt;
                        nTotalError += nItemCnt_ErrCnt;
                    }
                    // Column totals count every prediction of label nCnt, right or wrong.
                    arrLabelCnt[nCnt] += nItemCnt_ErrCnt;
                    nTotalCount += nItemCnt_ErrCnt;
                }
                // Example: a row of [8, 1, 1] gives total 10, errors 2 and 20.00%.
                csvWriter.Write("," + nItemCnt.ToString());
                csvWriter.Write("," + nItemErrCnt.ToString());
                // A label with no samples divides zero by zero in double arithmetic, so its rate
                // is written as NaN and no exception is thrown.
                dbItemErrRate = (100.0 * nItemErrCnt) / nItemCnt;
                strItemErrRate = "," + dbItemErrRate.ToString("f", numFormatter) + "%";
                csvWriter.Write(strItemErrRate);
                csvWriter.Write("\n");
            }
            // The totals row holds the column sums, the grand total, the total errors and the
            // overall rate; 3 errors in 40 give 7.50%.
            csvWriter.Write("#Total");
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                csvWriter.Write("," + arrLabelCnt[nCategory].ToString());
            }
            csvWriter.Write("," + nTotalCount.ToString());
            csvWriter.Write("," + nTotalError.ToString());
            // An empty table makes this 0 divided by 0 in double arithmetic, which formats as NaN.
            dbItemErrRate = (100.0 * nTotalError) / nTotalCount;
            strItemErrRate = "," + dbItemErrRate.ToString("f", numFormatter) + "%";
            csvWriter.Write(strItemErrRate);
            csvWriter.Write("\n");
            // The #Error row lists wrong predictions per predicted label and leaves the total
            // columns empty.
            csvWriter.Write("#Error");
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                csvWriter.Write("," + arrCntError[nCategory].ToString());
            }
            csvWriter.Write("\n");
            // This is the last row, and every value in it is a percentage.
            csvWriter.Write("Error Rate");
            for (nCategory = 0; nCategory < nCategories; nCategory++)
            {
                // The per-column rate is the share of predictions of this label that were wrong.
                // Column totals sum predictions across all true labels.
                dbItemErrRate = (100.0 * arrCntError[nCategory]) / arrLabelCnt[nCategory];
                strItemErrRate = "," + dbItemErrRate.ToString("f", numFormatter) + "%";
                csvWriter.Write(strItemErrRate);
            }
            csvWriter.Write("\n");

            // Closing the writer flushes its buffered text to the file.
            csvWriter.Close();
            csvFile.Close();

            return true;
        }
        #endregion
        #region Internal Functions


        #region serialization
        private bool SerializeRTree(string path)
        {
            // This writes the binary stream to a new or truncated file and returns false if the
            // file cannot be opened.
            Stream rtreeFile = null;
            try
            {
                rtreeFile = File.Open(path, FileMode.Create);
            }
            catch (IOException)
            {
                return false;
            }

            if (rtreeFile == null)
            {
                return false;
            }

            // The writer wraps the file stream, and Serialize writes through it.
            BinaryWriter bWriter = new BinaryWriter(rtreeFile);

            Serialize(bWriter);

            bWriter.Close();
            rtreeFile.Close();

            return true;
        }
        #endregion

        #region get1 get2 get3
        /// <summary>
        /// This delegates to the training set's own export.
        /// </summary>
        public DataTable GetSampleTable()
        {
            return trainingDataSet.ExportSampleTable();
        }

        /// <summary>
        /// This evaluates a sample of the training set by index.
        /// </summary>
        public bool ApplyRTree(int sample, ref int result, double[] confidence)
        {
            return ApplyRTree(trainingDataSet, sample, ref result, confidence);
        }

        /// <summary>
        /// This chooses between a one-leaf crisp result and the soft pass. Both write result and
        /// fill confidence.
        /// </summary>
        public bool ApplyRTree(RTreeDataSet inputDataSet, int sample,
            ref int result, double[] confidence)
        {
            bool returnFlag = true;

            // In crisp mode the sample follows single branches to one leaf, and the confidence
            // becomes one-hot on that leaf's label. The confidence array must hold at least
            // maxNumCategories entries.
            if (applyAsCrispyTreeFlag && treeReady)
            {
                // special case is only dealing with the separating case (a = 0.5)
                int nodeIndex = -1;
                // nodeIndex receives the leaf index, but only its label is used here.
                applyCrispyTreeNode(inputDataSet, sample, ref result, ref nodeIndex, RootNode);
                for (int i = 0; i < maxNumCategories; i++) confidence[i] = 0;
                // result is a label index, so it must be below maxNumCategories for this write.
                confidence[result] = 1.0;

            }
            else
            {
                // A fresh path array is made on each call; the five-argument overload fills it and
                // it is then dropped.
                double[] pathProb = new double[numNodesInTree];
                returnFlag = this.ApplyRTree(inputDataSet, sample, ref result, confidence, pathProb);
            }

            return returnFlag;
        }

        public bool ApplyRTree(int sample, ref int result, double[] confidence, double[] pathProb)
        {
            return ApplyRTree(trainingDataSet, sample, ref result, confidence, pathProb);
        }

        /// <summary>
        /// This is the soft evaluation. It walks the nodes in array order and shares each split
        /// node's reach probability between its children. It adds leaf class shares, weighted by
        /// reach, into per-category scores and returns the highest-scoring category in result with
        /// the raw scores in confidence. pathProb must hold numNodesInTree entries and confidence
        /// at least maxNumCategories.
        /// </summary>
        public bool ApplyRTree(RTreeDataSet inputDataSet,
            int sample,
            ref int result,
            double[] confidence,
            double[] pathProb)
        {
            // When the tree is not ready, this returns false before writing result, confidence or
            // pathProb.
            if (!treeReady)
            {
                Msg.Warning("RTree is not ready to classify.");
                return false;
            }
            // Setting alpha to exactly 0.5 switches this tree to crisp evaluation for good. The
            // flag set here stays set for later calls, including after alpha is changed again.
            if (alpha == 0.5)
            {
                // The flag set here routes the recursive call below to the crisp branch of the
                // four-argument overload.
                applyAsCrispyTreeFlag = true;
                // The crisp leaf is found first so its path can be marked in pathProb.
                int leafIndex = -1;
                int leafResult = 0;
                applyCrispyTreeNode(inputDataSet, sample, ref leafResult, ref leafIndex, RootNode);
                // Nodes off the crisp path stay at probability 0.
                for (int p = 0; p < numNodesInTree; p++)
                { pathProb[p] = 0; }
                // leafIndex names the reached leaf; walking up its parents marks every node on the
                // path with 1.
                RTreeNode pathNode = rtreeNodes[leafIndex];
                while (true)
                {
                    pathProb[pathNode.NodeIndex] = 1;
                    // Node 0 is the root and the only node without a parent, so the walk ends
                    // there.
                    if (pathNode.NodeIndex == 0)
                    { break; }
                    pathNode = pathNode.Parent;
                }
                // The four-argument overload now takes its crisp branch, writing the leaf label to
                // result and a one-hot confidence.
                return ApplyRTree(inputDataSet, sample, ref result, confidence);
            }

            int i, j;
            // These are per-category scores, not features, sized by maxNumCategories to match each
            // node's WeightStats.
            double[] feats = new double[maxNumCategories];

            // initialize <tt>pathProb</tt>

            for (i = 0; i < numNodesInTree; i++)
            {
                pathProb[i] = 0;
            }
            for (j = 0; j < maxNumCategories; j++)
            {
                feats[j] = 0;
            }
            // The root is seeded with probability 1; every other node gets its value from its
            // parent inside the loop.
            pathProb[0] = 1;

            // calculate <tt>feats</tt>, <tt>pathProb</tt>

            double f, a, b, y, x, denom;
            // The flag is reassigned at every split node, so it describes only the current node's
            // feature value.
            bool overflow = false;
            // The soft pass visits nodes in array order. A child's path probability is only
            // written when its parent is visited, so every parent must have a lower index than its
            // children. Node 0 must be the root, since it seeds the probability with 1.
            for (i = 0; i < numNodesInTree; i++)
            {
                // A leaf only adds to the scores. Its own pathProb entry was set when its parent
                // was visited.
                if (rtreeNodes[i].IsTerminalNode)
                {
                    for (j = 0; j < maxNumCategories; j++)
                    {
                        if (rtreeNodes[i].TotalWeight + beta != 0)
                        {
                            // Each terminal node contributes its class weight share, scaled by the
                            // probability of reaching it. Beta is added to the denominator, so
                            // weight 8 of 10 gives 0.8 with beta 0 and about 0.727 with beta 1. A
                            // zero denominator skips the node.
                            feats[j] += pathProb[i] * (rtreeNodes[i].WeightStats[j] / (rtreeNodes[i].TotalWeight + beta));
                        }
                    }
                }
                else
                {
                    // Feature values beyond ±1E30 are not subtracted from the threshold. Instead f
                    // is pinned to the double range limits and the overflow flag makes each branch
                    // use the limiting value of the Gaussian integral, so the integral is never
                    // evaluated at extreme arguments.
                    if (inputDataSet[sample, rtreeNodes[i].FeatureIndex] > 1E30)
                    {
                        f = Double.MaxValue;
                        overflow = true;
                    }
                    else if (inputDataSet[sample, rtreeNodes[i].FeatureIndex] < -1E30)
                    {
                        f = Double.MinValue;
                        overflow = true;
                    }
                    else
                    {
                        // f is the signed offset of the feature from the threshold, and f >= 0 is
                        // the side the crisp descent sends left.
                        f = inputDataSet[sample, rtreeNodes[i].FeatureIndex] - rtreeNodes[i].Threshold;
                        overflow = false;
                    }
                    // The branch structure depends on the sign of the node's mean offset and on
                    // the side of the threshold f falls. In every branch the side that f is on
                    // gets the larger share when alpha is below 0.5. A zero standard deviation
                    // gives a hard 1/0 split.
                    if (rtreeNodes[i].Mean >= 0)
                    {
                        // From here, a is the left child's share and b the right child's.
                        if (f >= 0)
                        {
                            if (rtreeNodes[i].StdDev == 0)
                            {
                                a = 1;
                                b = 0;
                            }
                            else if (f >= rtreeNodes[i].Mean)
                            {
                                // -(0 - Mean) / StdDev equals Mean / StdDev, so x is the standard
                                // normal area between the threshold and the node mean; Mean 1 with
                                // StdDev 1 gives about 0.3413.
                                x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                // denom is the share of a normal with this node's mean and
                                // deviation that lies on the left of the threshold; Mean 1 with
                                // StdDev 1 gives about 0.8413.
                                denom = 0.5 + x;
                                // denom cannot reach 0 here, since x is at least 0 for a
                                // non-negative mean; the check only guards the division.
                                if (denom == 0)
                                {
                                    a = 1;
                                    b = 0;
                                }
                                else
                                {
                                    if (overflow)
                                    {
                                        // With f pinned to an extreme, the area from the mean out
                                        // to f takes its limit 0.5, so y equals denom and the
                                        // ratio is 1.
                                        y = x + 0.5;
                                    }
                                    else
                                    {
                                        // y adds the area from the mean out to f, so y / denom is
                                        // the share of the left-side mass lying between the
                                        // threshold and f. f = 2 with Mean 1 and StdDev 1 gives
                                        // (0.3413 + 0.3413) / 0.8413, about 0.811.
                                        y = x + normalGaussianQuad(
                                              (f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                    }
                                    // This is the soft split weight. For example, alpha 0.3 and
                                    // y/denom 0.5 give a = 0.8 + 0.2 * 0.5 = 0.9 and b = 0.1. With
                                    // alpha 0.5 the second term vanishes and a is always 1, which
                                    // is why 0.5 is handled as the crisp case.
                                    a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                    // b = 1 - a, so the two children split the parent's
                                    // probability exactly. For alpha below 0.5 and a ratio between
                                    // 0 and 1, a lies between 0.5 + alpha and 1.
                                    b = (1 - a);
                                }
                            }
                            else
                            {
                                // In this branch 0 <= f < Mean. denom below is the same left-side
                                // mass, computed by a second call with the same argument.
                                x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                denom = 0.5 + normalGaussianQuad(
                                         -(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                if (denom == 0)
                                {
                                    a = 1;
                                    b = 0;
                                }
                                else
                                {
                                    if (overflow)
                                    {
                                        // This is the same limiting value for an extreme f, taking
                                        // the area between f and the mean as 0.5.
                                        y = x - 0.5;
                                    }
                                    else
                                    {
                                        // y subtracts the area between f and the mean, leaving the
                                        // area between the threshold and f. f = 0.5 with Mean 1
                                        // and StdDev 1 gives (0.3413 - 0.1915) / 0.8413, about
                                        // 0.178.
                                        y = x - normalGaussianQuad(
                                            -(f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                    }
                                    a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                    b = (1 - a);
                                }
                            }
                        }
                        else if (rtreeNodes[i].StdDev == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            // For f < 0 with a non-negative mean, denom 0.5 - x is the node's mass
                            // on the right of the threshold; Mean 1 with StdDev 1 gives about
                            // 0.1587.
                            x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            // denom reaches 0 when Mean / StdDev is 5.7 or more, because the
                            // integral then returns exactly 0.5, and the sample goes wholly right.
                            denom = 0.5 - x;
                            if (denom == 0)
                            {
                                b = 1;
                                a = 0;
                            }
                            else
                            {
                                if (overflow)
                                {
                                    // With f pinned far below, the area between f and the
                                    // threshold is the whole right-side mass, so the ratio is 1.
                                    y = 0.5 - x;
                                }
                                else
                                {
                                    // y is the area between f and the threshold. f = -1 with Mean
                                    // 1 and StdDev 1 gives 0.4772 - 0.3413 = 0.1359, a ratio of
                                    // about 0.856, so alpha 0.3 sends about 0.971 right.
                                    y = normalGaussianQuad(
                                        (rtreeNodes[i].Mean - f) / rtreeNodes[i].StdDev) - x;
                                }
                                // Here b is the on-side share, because f is on the right.
                                b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                a = (1 - b);
                            }
                        }
                    }
                    else if (f >= 0)
                    {
                        if (rtreeNodes[i].StdDev == 0)
                        {
                            a = 1;
                            b = 0;
                        }
                        else
                        {
                            // With a negative mean, (0 - Mean) / StdDev is positive, so denom 0.5
                            // - x is the node's mass on the left of the threshold.
                            x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            // As in the mirrored case, denom reaches 0 once -Mean / StdDev is 5.7
                            // or more, and the split becomes a hard left.
                            denom = 0.5 - x;
                            if (denom == 0)
                            {
                                a = 1;
                                b = 0;
                            }
                            else
                            {
                                if (overflow)
                                {
                                    // An extreme f takes the whole left-side mass, so the ratio is
                                    // 1.
                                    y = 0.5 - x;
                                }
                                else
                                {
                                    // y is the area between the threshold and f. Mean -1, StdDev 1
                                    // and f = 1 give 0.4772 - 0.3413 = 0.1359, a ratio of about
                                    // 0.856.
                                    y = normalGaussianQuad(
                                        (f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev) - x;
                                }
                                a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                b = (1 - a);
                            }
                        }
                    }
                    else if (rtreeNodes[i].StdDev == 0)
                    {
                        b = 1;
                        a = 0;
                    }
                    else if (rtreeNodes[i].Mean < f)
                    {
                        // Here Mean < f < 0, and denom 0.5 + x is the node's mass on the right of
                        // the threshold.
                        x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                        denom = 0.5 + x;
                        if (denom == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            if (overflow)
                            {
                                y = x - 0.5;
                            }
                            else
                            {
                                // y subtracts the area between the mean and f, leaving the area
                                // between f and the threshold. Mean -1, StdDev 1 and f = -0.5 give
                                // about 0.1498 / 0.8413 = 0.178.
                                y = x - normalGaussianQuad(
                                      (f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            }
                            b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                            a = (1 - b);
                        }
                    }
                    else
                    {
                        // Here f <= Mean < 0, so f lies beyond the mean, on the far side from the
                        // threshold.
                        x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                        denom = 0.5 + x;
                        if (denom == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            if (overflow)
                            {
                                // An f pinned to the lower limit covers the whole right-side mass,
                                // so the ratio is 1.
                                y = x + 0.5;
                            }
                            else
                            {
                                // y adds the area from the mean out to f. Mean -1, StdDev 1 and f
                                // = -2 give (0.3413 + 0.3413) / 0.8413, about 0.811.
                                y = x + normalGaussianQuad(
                                      (rtreeNodes[i].Mean - f) / rtreeNodes[i].StdDev);
                            }
                            b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                            a = (1 - b);
                        }
                    }
                    // Both children must exist for every non-terminal node. A non-terminal node
                    // with a missing child throws here.
                    pathProb[rtreeNodes[i].LeftChild.NodeIndex] = pathProb[i] * a;
                    pathProb[rtreeNodes[i].RightChild.NodeIndex] = pathProb[i] * b;
                }
            }

            // calculate <tt>sum</tt> and <tt>confidence</tt>

            double sum = feats[0];
            // The scores start from category 0, so ties keep the lowest category. confidence
            // receives the raw scores without normalisation.
            confidence[0] = feats[0];
            double maxv = feats[0];
            // result is overwritten only here, after every node has been visited.
            result = 0;
            for (j = 1; j < maxNumCategories; j++)
            {
                sum += feats[j];
                confidence[j] = feats[j];
                if (feats[j] > maxv)
                {
                    maxv = feats[j];
                    result = j;
                }
            }

            return true;
        }

        /// <summary>
        /// This runs the same soft pass on a raw feature vector indexed by FeatureIndex instead of
        /// a data set row. It has no alpha 0.5 shortcut, but at alpha 0.5 every formula below gives
        /// a = 1 or b = 1, so the routing matches the crisp descent. confidence must hold
        /// maxNumCategories entries.
        /// </summary>
        public bool ApplyRTree(double[] feats, ref int result, double[] confidence)
        {
            if (!treeReady)
            {
                Msg.Warning("RTree is not ready to classify.");
                return false;
            }

            int i, j;

            // This overload allocates its own path array on each call, so no path probabilities
            // are returned to the caller.
            double[] pathProb = new double[numNodesInTree];
            // feat holds the per-category scores, while the parameter feats holds the input
            // feature values.
            double[] feat = new double[maxNumCategories];

            // initialize <tt>pathProb</tt>

            for (i = 0; i < numNodesInTree; i++)
            {
                pathProb[i] = 0;
            }
            for (j = 0; j < maxNumCategories; j++)
            {
                feat[j] = 0;
            }
            // As above, the root is seeded with 1 and each parent must come before its children in
            // the array.
            pathProb[0] = 1;

            // calculate <tt>feats</tt>, <tt>pathProb</tt>

            double f, a, b, y, x, denom;
            bool overflow = false;
            // This loop repeats the data-set overload's loop line for line. Any change to the
            // split formulas has to be made in both places to keep results identical.
            for (i = 0; i < numNodesInTree; i++)
            {
                if (rtreeNodes[i].IsTerminalNode)
                {
                    for (j = 0; j < maxNumCategories; j++)
                    {
                        if (rtreeNodes[i].TotalWeight + beta != 0)
                        {
                            feat[j] += pathProb[i] * (rtreeNodes[i].WeightStats[j] / (rtreeNodes[i].TotalWeight + beta));
                        }
                    }
                }
                else
                {
                    // The same ±1E30 pinning applies, with the value read from feats.
                    if (feats[rtreeNodes[i].FeatureIndex] > 1E30)
                    {
                        f = Double.MaxValue;
                        overflow = true;
                    }
                    else if (feats[rtreeNodes[i].FeatureIndex] < -1E30)
                    {
                        f = Double.MinValue;
                        overflow = true;
                    }
                    else
                    {
                        f = feats[rtreeNodes[i].FeatureIndex] - rtreeNodes[i].Threshold;
                        overflow = false;
                    }
                    // The four-way branching on the sign of the mean and of f matches the data-set
                    // overload; see the worked numbers there.
                    if (rtreeNodes[i].Mean >= 0)
                    {
                        if (f >= 0)
                        {
                            if (rtreeNodes[i].StdDev == 0)
                            {
                                a = 1;
                                b = 0;
                            }
                            else if (f >= rtreeNodes[i].Mean)
                            {
                                x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                denom = 0.5 + x;
                                if (denom == 0)
                                {
                                    a = 1;
                                    b = 0;
                                }
                                else
                                {
                                    if (overflow)
                                    {
                                        y = x + 0.5;
                                    }
                                    else
                                    {
                                        y = x + normalGaussianQuad(
                                            (f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                    }
                                    a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                    b = (1 - a);
                                }
                            }
                            else
                            {
                                x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                denom = 0.5 + normalGaussianQuad(
                                        -(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                if (denom == 0)
                                {
                                    a = 1;
                                    b = 0;
                                }
                                else
                                {
                                    if (overflow)
                                    {
                                        y = x - 0.5;
                                    }
                                    else
                                    {
                                        y = x - normalGaussianQuad(
                                            -(f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                                    }
                                    a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                    b = (1 - a);
                                }
                            }
                        }
                        else if (rtreeNodes[i].StdDev == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            x = normalGaussianQuad(-(0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            denom = 0.5 - x;
                            if (denom == 0)
                            {
                                b = 1;
                                a = 0;
                            }
                            else
                            {
                                if (overflow)
                                {
                                    y = 0.5 - x;
                                }
                                else
                                {
                                    y = normalGaussianQuad((rtreeNodes[i].Mean - f) / rtreeNodes[i].StdDev) - x;
                                }
                                b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                a = (1 - b);
                            }
                        }
                    }
                    else if (f >= 0)
                    {
                        if (rtreeNodes[i].StdDev == 0)
                        {
                            a = 1;
                            b = 0;
                        }
                        else
                        {
                            x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            denom = 0.5 - x;
                            if (denom == 0)
                            {
                                a = 1;
                                b = 0;
                            }
                            else
                            {
                                if (overflow)
                                {
                                    y = 0.5 - x;
                                }
                                else
                                {
                                    y = normalGaussianQuad((f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev) - x;
                                }
                                a = 0.5 + alpha + (0.5 - alpha) * y / denom;
                                b = (1 - a);
                            }
                        }
                    }
                    else if (rtreeNodes[i].StdDev == 0)
                    {
                        b = 1;
                        a = 0;
                    }
                    else if (rtreeNodes[i].Mean < f)
                    {
                        x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                        denom = 0.5 + x;
                        if (denom == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            if (overflow)
                            {
                                y = x - 0.5;
                            }
                            else
                            {
                                y = x - normalGaussianQuad(
                                      (f - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                            }
                            b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                            a = (1 - b);
                        }
                    }
                    else
                    {
                        x = normalGaussianQuad((0 - rtreeNodes[i].Mean) / rtreeNodes[i].StdDev);
                        denom = 0.5 + x;
                        if (denom == 0)
                        {
                            b = 1;
                            a = 0;
                        }
                        else
                        {
                            if (overflow)
                            {
                                y = x + 0.5;
                            }
                            else
                            {
                                y = x + normalGaussianQuad(
                                         (rtreeNodes[i].Mean - f) / rtreeNodes[i].StdDev);
                            }
                            b = 0.5 + alpha + (0.5 - alpha) * y / denom;
                            a = (1 - b);
                        }
                    }
                    // Both children must exist for a split node here as well.
                    pathProb[rtreeNodes[i].LeftChild.NodeIndex] = pathProb[i] * a;
                    pathProb[rtreeNodes[i].RightChild.NodeIndex] = pathProb[i] * b;
                }
            }


            // calculate <tt>sum</tt> and <tt>confidence</tt>
            double sum = feat[0];
            // confidence holds raw scores, and result is the first category with the highest
            // score.
            confidence[0] = feat[0];
            double maxv = feat[0];
            result = 0;
            for (j = 1; j < maxNumCategories; j++)
            {
                sum += feat[j];
                confidence[j] = feat[j];
                if (feat[j] > maxv)
                {
                    maxv = feat[j];
                    result = j;
                }
            }

            return true;
        }
        #endregion

        #region statistic error rate
        /// <summary>
        /// This recomputes currentErrorRate, refills the stored contingency table from the training
        /// set, and writes each sample's classification result back.
        /// </summary>
        public bool UpdateErrorRate()
        {
            return ComputeErrorRate(trainingDataSet, ref this.currentErrorRate, contingencyTable);
        }

        /// <summary>
        /// This runs on the training set and writes into the table the caller passes, which may be
        /// null.
        /// </summary>
        public bool ComputeErrorRate(ref double errorRate,
            int[,] contingencyTable)
        {
            return ComputeErrorRate(trainingDataSet, ref errorRate, contingencyTable);
        }

        /// <summary>
        /// Every sample's predicted label is written back into the data set as a side effect. The
        /// table is indexed [true, predicted], so both labels must be below NumCategories.
        /// </summary>
        public bool ComputeErrorRate(RTreeDataSet inputDataSet,
            ref double theErrorRate,
            int[,] theContingencyTable)
        {

            int i, j;
            // This count sizes the loops that clear the table, so the caller's table must be at
            // least numLabels by numLabels.
            int numLabels = inputDataSet.NumCategories;

            // An empty data set yields rate 0 and a cleared table instead of dividing by zero.
            if (inputDataSet.NumSamples == 0)
            {
                theErrorRate = 0.0;

                // A null table is allowed; then only the rate is computed.
                if (theContingencyTable != null)
                {
                    for (i = 0; i < numLabels; i++)
                    {
                        for (j = 0; j < numLabels; j++)
                        {
                            theContingencyTable[i, j] = 0;
                        }
                    }
                }
                return true;
            }

            int resultLabel = 0;
            int numMisses = 0;
            int trueLabel = 0;

            bool storeContingencyTable = false;
            if (theContingencyTable != null)
            {
                storeContingencyTable = true;
                for (i = 0; i < numLabels; i++)
                {
                    for (j = 0; j < numLabels; j++)
                    {
                        theContingencyTable[i, j] = 0;
                    }
                }
            }

            int nsamples = inputDataSet.NumSamples;
            int nfeat = inputDataSet.NumFeatures;

            // The buffers are allocated once and reused for every sample; ApplyRTree overwrites
            // the entries it uses on each call.
            double[] confidence = new double[maxNumCategories];
            for (i = 0; i < maxNumCategories; i++)
            {
                confidence[i] = 0;
            }

            double[] pathProb = new double[numNodesInTree];
            for (i = 0; i < numNodesInTree; i++)
            {
                pathProb[i] = 0;
            }

            // Samples are classified one at a time with the current alpha, so at 0.5 each goes
            // through the crisp route.
            for (i = 0; i < nsamples; i++)
            {
                // The true label comes from the label column as a double and is truncated to an
                // int for the table index.
                trueLabel = (int)inputDataSet[RTreeDataSet.Index.LabelValue, i];
                this.ApplyRTree(inputDataSet, i, ref resultLabel, confidence, pathProb);
                // The stored result is the unweighted prediction; weighting factors apply only in
                // ApplyRTreeOnDataSet.
                inputDataSet.setClassificationResult(i, resultLabel);
                if (resultLabel != trueLabel)
                {
                    numMisses += 1;
                }
                if (storeContingencyTable)
                {
                    // Each sample adds one to its [true, predicted] cell, so the cells sum to the
                    // sample count.
                    theContingencyTable[trueLabel, resultLabel]++;
                }
            }

            // Misses divided by samples, so 3 misses in 40 samples give 0.075.
            theErrorRate = (double)numMisses / (double)nsamples;
            return true;
        }

        #endregion

        #region Special Function for Client
        /// <summary>
        /// This classifies every sample of another data set and stores each result in it. It
        /// returns false for a null or empty set or for a feature-count mismatch, and true
        /// otherwise.
        /// </summary>
        public bool ApplyRTreeOnDataSet(RTreeDataSet inputDataSet)
        {
            if(inputDataSet == null || inputDataSet.NumSamples == 0)
            { return false; }
            // The feature count must match the training set because nodes index features by
            // position.
            if(inputDataSet.NumFeatures != this.trainingDataSet.NumFeatures)
            { return false; }
            int i;

            int numSamples = inputDataSet.NumSamples;
            int nfeat = inputDataSet.NumFeatures;

            double[] confidence = new double[maxNumCategories];
            for (i = 0; i < maxNumCategories; i++)
            { confidence[i] = 0; }

            double[] pathProb = new double[numNodesInTree];
            for (i = 0; i < numNodesInTree; i++)
            { pathProb[i] = 0; }
            
            int result = 0;
            // confidence and pathProb are shared across iterations and overwritten by each
            // ApplyRTree call.
            for (i = 0; i < numSamples; i++)
            {
                this.ApplyRTree(inputDataSet, i, ref result, confidence, pathProb);

                // Weighting multiplies each confidence by its factor, renormalises and takes the
                // argmax again. For example, factors [1, 2] on [0.6, 0.4] give [0.6, 0.8], which
                // normalises to about [0.43, 0.57] with result 1. The factor array sets how many
                // categories are reweighted.
                if (applyWeightingFactors)
                {
                    int argMaxWFIndex = 0;
                    // Starting from Double.MinValue lets even an all-zero confidence select index
                    // 0.
                    double maxWF = Double.MinValue;
                    double sumWF = 0d;
                    // Only the first weightingFactors.Length categories take part, so that length
                    // must not exceed the confidence buffer.
                    for (int j = 0; j < weightingFactors.Length; j++)
                    {
                        confidence[j] = weightingFactors[j] * confidence[j];
                        sumWF += confidence[j];
                        if (confidence[j] > maxWF)
                        {
                            argMaxWFIndex = j;
                            maxWF = confidence[j];
                        }
                    }
                    for (int j = 0; j < weightingFactors.Length; j++)
                    { confidence[j] = confidence[j] / sumWF; }

                    // The weighted argmax replaces the tree's own result for this sample.
                    result = argMaxWFIndex;
                }
                inputDataSet.setClassificationResult(i, result);

            }
            return true;
        }

        /// <summary>
        /// This is the same as the single-argument overload, but it also appends a copy of each
        /// sample's final confidence to conf in sample order. conf must be non-null; it is appended
        /// to, not cleared.
        /// </summary>
        public bool ApplyRTreeOnDataSet(RTreeDataSet inputDataSet, List<double[]> conf)
        {
            if (inputDataSet == null || inputDataSet.NumSamples == 0)
            { return false; }
            if (inputDataSet.NumFeatures != this.trainingDataSet.NumFeatures)
            { return false; }
            int i;

            int numSamples = inputDataSet.NumSamples;
            int nfeat = inputDataSet.NumFeatures;

            double[] confidence = new double[maxNumCategories];
            for (i = 0; i < maxNumCategories; i++)
            { confidence[i] = 0; }

            double[] pathProb = new double[numNodesInTree];
            for (i = 0; i < numNodesInTree; i++)
            { pathProb[i] = 0; }

            int result = 0;
            for (i = 0; i < numSamples; i++)
            {
                this.ApplyRTree(inputDataSet, i, ref result, confidence, pathProb);

                if (applyWeightingFactors)
                {
                    int argMaxWFIndex = 0;
                    double maxWF = Double.MinValue;
                    double sumWF = 0d;
                    for (int j = 0; j < weightingFactors.Length; j++)
                    {
                        confidence[j] = weightingFactors[j] * confidence[j];
                        sumWF += confidence[j];
                        if (confidence[j] > maxWF)
                        {
                            argMaxWFIndex = j;
                            maxWF = confidence[j];
                        }
                    }
                    for (int j = 0; j < weightingFactors.Length; j++)
                    { confidence[j] = confidence[j] / sumWF; }

                    result = argMaxWFIndex;
                }
                // The buffer is reused for every sample, so a copy is stored for each one.
                conf.Add((double[])confidence.Clone());

                inputDataSet.setClassificationResult(i, result);

            }
            return true;
        }
        #endregion



        #region other Function
        /// <summary>
        /// Stores each node's probability of being reached by the given training sample, taken from
        /// the soft evaluation.
        /// </summary>
        public bool ComputeLikelihood(int sampleIndex)
        {
            // The index is checked against the training set, since the evaluation below reads that
            // set.
            int numSamples = TrainingDataSet.NumSamples;
            if (sampleIndex < 0 || sampleIndex >= numSamples)
            { return false; }

            int i;
            double[] feats = new double[maxNumCategories];
            for(i=0; i<maxNumCategories; i++)
            { feats[i] = 0; }
            double[] pathProb = new double[numNodesInTree];
            for(i=0; i<numNodesInTree; i++)
            { pathProb[i] = 0; }
            int result = 0;
            // fill pathProb
            ApplyRTree(sampleIndex, ref result, feats, pathProb);

            // Only active nodes receive a probability; at alpha 0.5 the crisp path gets 1 and
            // every other node 0.
            for (i = 0; i < numNodesInTree; i++)
            { rtreeNodes[i].Probability = pathProb[i]; }

            // The stored probabilities persist on the nodes until the next call.
            OnDataChanged("Nodes (Probabilities)");

            return true;
        }

        /// <summary>
        /// Each terminal node gets its own confidence and reliability measures per category. All
        /// terminal nodes are then ranked with the k-th ancestor used for tie breaking. The weights
        /// combine four confidence measures and four reliability measures linearly.
        /// </summary>
        public bool ComputeRuleRanking(int kthParent,
                                       double penaltyBeta, // penalty
                                       double localCountConfWeight,
                                       double localPopulConfWeight,
                                       double globalCountConfWeight,
                                       double globalPopulConfWeight,
                                       double localPopulReliabWeight,
                                       double countReliabWeight,
                                       double populReliabWeight,
                                       double globalPopulReliabWeight)
        {
            // Only terminal nodes are scored; split nodes keep whatever measures they had.
            for (int idx = 0; idx < this.NumNodesInTree; idx++)
            {
                if (this.rtreeNodes[idx].IsTerminalNode == true)
                {
                    double globalCategoryCountsSum;
                    double[] globalCategoryCounts;
                    // This counts how the leaf's parent split sorts the samples of its k-th
                    // ancestor; see calculateGlobalCount. For a root that is also a leaf it
                    // returns null counts.
                    this.calculateGlobalCount(kthParent, idx, out globalCategoryCounts, out globalCategoryCountsSum);

                    double sumOfLocalCategoryPopuls = 0d;
                    double sumOfGlobalCategoryPopuls = 0d;

                    // Both arrays are sized by the training set's category count, not
                    // maxNumCategories.
                    double[] localCategoryPopuls = new double[this.trainingDataSet.NumCategories];
                    double[] globalCategoryPopuls = new double[this.trainingDataSet.NumCategories];

                    for (int categoryIdx = 0; categoryIdx < this.trainingDataSet.NumCategories; categoryIdx++)
                    {
                        // The local population is the node's share of the root's weight for each
                        // category. Categories absent at the root contribute 0.
                        if (rtreeNodes[0].WeightStats[categoryIdx] != 0.0d)
                        { localCategoryPopuls[categoryIdx] = ((double)rtreeNodes[idx].WeightStats[categoryIdx]) / ((double)rtreeNodes[0].WeightStats[categoryIdx]); }
                        else
                        { localCategoryPopuls[categoryIdx] = 0.0d; }
                        sumOfLocalCategoryPopuls += localCategoryPopuls[categoryIdx];

                        // The global population is the same ratio, using the ancestor-based counts
                        // in place of the node's own weights.
                        if (rtreeNodes[0].WeightStats[categoryIdx] != 0.0d)
                        { globalCategoryPopuls[categoryIdx] = ((double)globalCategoryCounts[categoryIdx]) / ((double)rtreeNodes[0].WeightStats[categoryIdx]); }
                        else
                        { globalCategoryPopuls[categoryIdx] = 0.0d; }
                        sumOfGlobalCategoryPopuls += globalCategoryPopuls[categoryIdx];
                    }

                    double diffVal = 0.0d;
                    double maxConfidence = 0.0d;
                    double globalDataCountSum = 0.0d;

                    // give value to each member data of RTreeNode
                    this.rtreeNodes[idx].initLocalAndGlobalCharacteristics(this.trainingDataSet.NumCategories);
                    // Each category's four confidences are computed first; the reliability
                    // measures below compare them in pairs.
                    for (int categoryIdx = 0; categoryIdx < this.trainingDataSet.NumCategories; categoryIdx++)
                    {
                        // The penalty enlarges the denominator, so small nodes get less
                        // confidence. For example, weight 4 of 5 with penalty 1 gives 0.667
                        // instead of 0.8.
                        if (rtreeNodes[idx].TotalWeight != 0.0d)
                        { rtreeNodes[idx].LocalCountConfidence[categoryIdx] = ((double)this.rtreeNodes[idx].WeightStats[categoryIdx]) / (((double)this.rtreeNodes[idx].TotalWeight) + penaltyBeta); }   
                        else
                        { rtreeNodes[idx].LocalCountConfidence[categoryIdx] = 0.0d; }

                        // Dividing by the sum makes the local population confidences add up to 1
                        // whenever any of them is nonzero.
                        if (sumOfLocalCategoryPopuls != 0.0d)
                        { rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] = localCategoryPopuls[categoryIdx] / sumOfLocalCategoryPopuls; }
                        else
                        { rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] = 0.0d; }

                        // This is the category's share of the ancestor-based counts, so these
                        // values also add up to 1 when any is nonzero.
                        if (globalCategoryCountsSum != 0.0d)
                        { rtreeNodes[idx].GlobalCountConfidence[categoryIdx] = globalCategoryCounts[categoryIdx] / globalCategoryCountsSum; }
                        else
                        { rtreeNodes[idx].GlobalCountConfidence[categoryIdx] = 0.0d; }

                        // Like the local population confidences, these are normalised across
                        // categories.
                        if (sumOfGlobalCategoryPopuls != 0.0)
                        { rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] = globalCategoryPopuls[categoryIdx] / sumOfGlobalCategoryPopuls; }
                        else
                        { rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] = 0.0d; }

                        // The weights are not normalised here, so the result stays within 0 to 1
                        // only when the four weights are non-negative and sum to 1.
                        rtreeNodes[idx].IntegratedConfidence[categoryIdx] = 
                            localCountConfWeight * rtreeNodes[idx].LocalCountConfidence[categoryIdx] +
                            localPopulConfWeight * rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] +
                            globalCountConfWeight * rtreeNodes[idx].GlobalCountConfidence[categoryIdx] +
                            globalPopulConfWeight * rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx];

                        // If both values are 0, the ratio would be 0 divided by 0, so that case is
                        // set to 0 instead.
                        if ((rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] != 0.0d) ||
                            (rtreeNodes[idx].LocalCountConfidence[categoryIdx]) != 0.0d)
                        { 
                            // Each reliability measure is 1 − 2·|p/(p+q) − 0.5|. Equal p and q
                            // give 1, and one of them being 0 gives 0. For example, p = 0.3 and q
                            // = 0.1 give 1 − 2·0.25 = 0.5.
                            diffVal = (rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] / 
                                (rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] + rtreeNodes[idx].LocalCountConfidence[categoryIdx])) - 0.5;
                            if (diffVal < 0.0d)
                            { diffVal = -diffVal; }
                            rtreeNodes[idx].LocalPopulationReliablityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                        }
                        else
                        { rtreeNodes[idx].LocalPopulationReliablityMeasure[categoryIdx] = 0.0d; }

                        // This compares the global count confidence with the local count
                        // confidence in the same way.
                        if ((rtreeNodes[idx].GlobalCountConfidence[categoryIdx] != 0.0d) ||
                            (rtreeNodes[idx].LocalCountConfidence[categoryIdx] != 0.0d))
                        {
                            diffVal = (rtreeNodes[idx].GlobalCountConfidence[categoryIdx] /
                                (rtreeNodes[idx].GlobalCountConfidence[categoryIdx] + rtreeNodes[idx].LocalCountConfidence[categoryIdx])) - 0.5;
                            if (diffVal < 0.0d)
                            { diffVal = -diffVal; }
                            rtreeNodes[idx].CountReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                        }
                        else
                        { rtreeNodes[idx].CountReliabilityMeasure[categoryIdx] = 0.0d; }

                        // This compares the global and local population confidences.
                        if ((rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] != 0.0d) ||
                            (rtreeNodes[idx].LocalPopulationConfidence[categoryIdx] != 0.0d))
                        {
                            diffVal = (rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] /
                                (rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] + rtreeNodes[idx].LocalPopulationConfidence[categoryIdx])) - 0.5;
                            if (diffVal < 0.0d)
                            { diffVal = -diffVal; }
                            rtreeNodes[idx].PopulationReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                        }
                        else
                        { rtreeNodes[idx].PopulationReliabilityMeasure[categoryIdx] = 0.0d; }

                        // This compares the global population confidence with the global count
                        // confidence.
                        if ((rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] != 0.0d) ||
                            (rtreeNodes[idx].GlobalCountConfidence[categoryIdx] != 0.0d))
                        {
                            diffVal = (rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] /
                                (rtreeNodes[idx].GlobalPopulationConfidence[categoryIdx] + rtreeNodes[idx].GlobalCountConfidence[categoryIdx])) - 0.5;
                            if (diffVal < 0.0d)
                            { diffVal = -diffVal; }
                            rtreeNodes[idx].GlobalPopulationReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                        }
                        else
                        { rtreeNodes[idx].GlobalPopulationReliabilityMeasure[categoryIdx] = 0.0d; }

                        // The four reliability measures are combined with the caller's weights, in
                        // the same way as the confidences above.
                        rtreeNodes[idx].CombinedReliabilityMeasure[categoryIdx] = 
                            localPopulReliabWeight * rtreeNodes[idx].LocalPopulationReliablityMeasure[categoryIdx] +
                            countReliabWeight * rtreeNodes[idx].CountReliabilityMeasure[categoryIdx] +
                            populReliabWeight * rtreeNodes[idx].PopulationReliabilityMeasure[categoryIdx] +
                            globalPopulReliabWeight * rtreeNodes[idx].GlobalPopulationReliabilityMeasure[categoryIdx];

                        // Despite its name, this sums the combined measures over categories, and
                        // it becomes the denominator below.
                        globalDataCountSum += rtreeNodes[idx].CombinedReliabilityMeasure[categoryIdx];
                        if (rtreeNodes[idx].CombinedReliabilityMeasure[categoryIdx] > maxConfidence)
                        { maxConfidence = rtreeNodes[idx].CombinedReliabilityMeasure[categoryIdx]; }
                    }
                    // The overall reliability is the largest combined measure as a share of all
                    // categories' combined measures. It is 0 when everything is 0.
                    if (globalDataCountSum != 0.0)
                    { rtreeNodes[idx].ReliabilityMeasureConfidence = maxConfidence / globalDataCountSum; }
                    else
                    { rtreeNodes[idx].ReliabilityMeasureConfidence = 0.0; }
                    
                    // The node reports its measures after they are all set.
                    rtreeNodes[idx].displayRuleRanking();
                }
            }
            // Ranking runs only after every terminal node has its measures, because the comparer
            // reads them from both nodes of each pair.
            rankTerminalNodeRules(kthParent);
            return true;
        }

        /// <summary>
        /// This computes the ComputeRuleRanking measures for one terminal node, with no ranking
        /// step. It returns false for a non-terminal index and reads statistics from the tree's own
        /// node at nodeIdx.
        /// </summary>
        public bool ComputeTerminalNodeRuleRanking(int nodeIdx,
                                       int kthParent,
                                       double penaltyBeta, // penalty
                                       double localCountConfWeight,
                                       double localPopulConfWeight,
                                       double globalCountConfWeight,
                                       double globalPopulConfWeight,
                                       double localPopulReliabWeight,
                                       double countReliabWeight,
                                       double populReliabWeight,
                                       double globalPopulReliabWeight,
                                       ref RTreeNode node)
        {
            if (this.rtreeNodes[nodeIdx].IsTerminalNode == false)
            { return false; }

            double globalCategoryCountsSum;
            double[] globalCategoryCounts;
            // The ancestor counts use the same kthParent meaning as in ComputeRuleRanking.
            this.calculateGlobalCount(kthParent, nodeIdx, out globalCategoryCounts, out globalCategoryCountsSum);

            double sumOfLocalCategoryPopuls = 0d;
            double sumOfGlobalCategoryPopuls = 0d;

            int categoryIdx;
            double[] localCategoryPopuls = new double[this.trainingDataSet.NumCategories];
            double[] globalCategoryPopuls = new double[this.trainingDataSet.NumCategories];

            for (categoryIdx = 0; categoryIdx < this.trainingDataSet.NumCategories; categoryIdx++)
            {
                if (rtreeNodes[0].WeightStats[categoryIdx] != 0.0d)
                { localCategoryPopuls[categoryIdx] = ((double)rtreeNodes[nodeIdx].WeightStats[categoryIdx]) / ((double)rtreeNodes[0].WeightStats[categoryIdx]); }
                else
                { localCategoryPopuls[categoryIdx] = 0.0d; }
                sumOfLocalCategoryPopuls += localCategoryPopuls[categoryIdx];

                if (rtreeNodes[0].WeightStats[categoryIdx] != 0.0d)
                { globalCategoryPopuls[categoryIdx] = ((double)globalCategoryCounts[categoryIdx]) / ((double)rtreeNodes[0].WeightStats[categoryIdx]); }
                else
                { globalCategoryPopuls[categoryIdx] = 0.0d; }
                sumOfGlobalCategoryPopuls += globalCategoryPopuls[categoryIdx];
            }

            double diffVal = 0.0d;
            double maxConfidence = 0.0d;
            double globalDataCountSum = 0.0d;

            // give value to each member data of RTreeNode
            this.rtreeNodes[nodeIdx].initLocalAndGlobalCharacteristics(this.trainingDataSet.NumCategories);
            for (categoryIdx = 0; categoryIdx < this.trainingDataSet.NumCategories; categoryIdx++)
            {
                // The measures are written into the supplied node. The tree's own node is only
                // reinitialised, so pass that node if it should receive the values.
                if (rtreeNodes[nodeIdx].TotalWeight != 0.0d)
                { node.LocalCountConfidence[categoryIdx] = ((double)this.rtreeNodes[nodeIdx].WeightStats[categoryIdx]) / (((double)this.rtreeNodes[nodeIdx].TotalWeight) + penaltyBeta); }
                else
                { node.LocalCountConfidence[categoryIdx] = 0.0d; }

                if (sumOfLocalCategoryPopuls != 0.0d)
                { node.LocalPopulationConfidence[categoryIdx] = localCategoryPopuls[categoryIdx] / sumOfLocalCategoryPopuls; }
                else
                { node.LocalPopulationConfidence[categoryIdx] = 0.0d; }

                if (globalCategoryCountsSum != 0.0d)
                { node.GlobalCountConfidence[categoryIdx] = globalCategoryCounts[categoryIdx] / globalCategoryCountsSum; }
                else
                { node.GlobalCountConfidence[categoryIdx] = 0.0d; }

                if (sumOfGlobalCategoryPopuls != 0.0)
                { node.GlobalPopulationConfidence[categoryIdx] = globalCategoryPopuls[categoryIdx] / sumOfGlobalCategoryPopuls; }
                else
                { node.GlobalPopulationConfidence[categoryIdx] = 0.0d; }

                // The formulas match ComputeRuleRanking exactly; only the destination node
                // differs.
                node.IntegratedConfidence[categoryIdx] =
                    localCountConfWeight * node.LocalCountConfidence[categoryIdx] +
                    localPopulConfWeight * node.LocalPopulationConfidence[categoryIdx] +
                    globalCountConfWeight * node.GlobalCountConfidence[categoryIdx] +
                    globalPopulConfWeight * node.GlobalPopulationConfidence[categoryIdx];

                if ((node.LocalPopulationConfidence[categoryIdx] != 0.0d) ||
                    (node.LocalCountConfidence[categoryIdx]) != 0.0d)
                {
                    diffVal = (node.LocalPopulationConfidence[categoryIdx] /
                        (node.LocalPopulationConfidence[categoryIdx] + node.LocalCountConfidence[categoryIdx])) - 0.5;
                    if (diffVal < 0.0d)
                    { diffVal = -diffVal; }
                    node.LocalPopulationReliablityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                }
                else
                {
                    node.LocalPopulationReliablityMeasure[categoryIdx] = 0.0d;
                }

                if ((node.GlobalCountConfidence[categoryIdx] != 0.0d) ||
                    (node.LocalCountConfidence[categoryIdx] != 0.0d))
                {
                    diffVal = (node.GlobalCountConfidence[categoryIdx] /
                        (node.GlobalCountConfidence[categoryIdx] + node.LocalCountConfidence[categoryIdx])) - 0.5;
                    if (diffVal < 0.0d)
                    { diffVal = -diffVal; }
                    node.CountReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                }
                else
                {
                    node.CountReliabilityMeasure[categoryIdx] = 0.0d;
                }

                if ((node.GlobalPopulationConfidence[categoryIdx] != 0.0d) ||
                    (node.LocalPopulationConfidence[categoryIdx] != 0.0d))
                {
                    diffVal = (node.GlobalPopulationConfidence[categoryIdx] /
                        (node.GlobalPopulationConfidence[categoryIdx] + node.LocalPopulationConfidence[categoryIdx])) - 0.5;
                    if (diffVal < 0.0d)
                    { diffVal = -diffVal; }
                    node.PopulationReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                }
                else
                {
                    node.PopulationReliabilityMeasure[categoryIdx] = 0.0d;
                }

                if ((node.GlobalPopulationConfidence[categoryIdx] != 0.0d) ||
                    (node.GlobalCountConfidence[categoryIdx] != 0.0d))
                {
                    diffVal = (node.GlobalPopulationConfidence[categoryIdx] /
                        (node.GlobalPopulationConfidence[categoryIdx] + node.GlobalCountConfidence[categoryIdx])) - 0.5;
                    if (diffVal < 0.0d)
                    { diffVal = -diffVal; }
                    node.GlobalPopulationReliabilityMeasure[categoryIdx] = 1.0d - (2.0d * diffVal);
                }
                else
                {
                    node.GlobalPopulationReliabilityMeasure[categoryIdx] = 0.0d;
                }

                node.CombinedReliabilityMeasure[categoryIdx] =
                    localPopulReliabWeight * node.LocalPopulationReliablityMeasure[categoryIdx] +
                    countReliabWeight * node.CountReliabilityMeasure[categoryIdx] +
                    populReliabWeight * node.PopulationReliabilityMeasure[categoryIdx] +
                    globalPopulReliabWeight * node.GlobalPopulationReliabilityMeasure[categoryIdx];

                globalDataCountSum += node.CombinedReliabilityMeasure[categoryIdx];
                if (node.CombinedReliabilityMeasure[categoryIdx] > maxConfidence)
                { maxConfidence = node.CombinedReliabilityMeasure[categoryIdx]; }
            }
            if (globalDataCountSum != 0.0)
            { node.ReliabilityMeasureConfidence = maxConfidence / globalDataCountSum; }
            else
            { node.ReliabilityMeasureConfidence = 0.0; }

            // This returns true for any terminal node index.
            return true;
        }

        /// <summary>
        /// Terminal nodes are sorted best first. Nodes the comparer calls equal share a rank, and
        /// the next distinct node takes its position, so ranks run 1, 2, 2, 4.
        /// </summary>
        private bool rankTerminalNodeRules(int kthParent)
        {
            // Terminal nodes are gathered from the active range, which includes pruned leaves that
            // are still flagged terminal.
            ArrayList tmpNodeList = new ArrayList();
            int i;
            int nTerminalNode = 0;
            for (i = 0; i < this.numNodesInTree; i++)
            {
                if (this.rtreeNodes[i].IsTerminalNode == true)
                {
                    tmpNodeList.Add(this.rtreeNodes[i]);
                    nTerminalNode++;
                }
            }
            // The comparer carries kthParent for its ancestor tie breakers.
            RuleRankingComparer ruleRankingComparer = new RuleRankingComparer(kthParent);
            // The comparer returns -1 for the better node, so the sort puts the best first.
            tmpNodeList.Sort(ruleRankingComparer);

            ((RTreeNode)tmpNodeList[0]).RuleRank = 1;
            // Ranks count positions from 1, and ties reuse the previous node's rank.
            for (i = 1; i < tmpNodeList.Count; i++)
            {
                // The cheap reliability comparison is tried first; only when it ties does the full
                // comparer decide whether the two nodes share a rank.
                if (((RTreeNode)tmpNodeList[i - 1]).ReliabilityMeasureConfidence == ((RTreeNode)tmpNodeList[i]).ReliabilityMeasureConfidence)
                {
                    if (ruleRankingComparer.Compare(tmpNodeList[i - 1], tmpNodeList[i]) == 0)
                    {
                        ((RTreeNode)tmpNodeList[i]).RuleRank = ((RTreeNode)tmpNodeList[i - 1]).RuleRank;
                    }
                    else
                    {
                        ((RTreeNode)tmpNodeList[i]).RuleRank = i + 1;
                    }
                }
                else
                {
                    ((RTreeNode)tmpNodeList[i]).RuleRank = i + 1;
                }
            }

            return true;
        }

        /// <summary>
        /// The immediate parent's split is re-applied to the samples of an ancestor k levels up,
        /// stopping at the root. This count tells how the rule would sort a wider population. The
        /// root itself has no parent, so it returns false with null counts.
        /// </summary>
        private bool calculateGlobalCount(int kthParent, int nodeIndex,
                                          out double[] globalC,
                                          out double totalGlobalC)
        {
            // The out parameters start as null and 0, which is what the root case returns.
            globalC = null;
            totalGlobalC = 0.0d;

            if(nodeIndex == 0)
                return false;

            int i;

            // The ancestor search starts at the parent.
            RTreeNode globalParent = this.rtreeNodes[nodeIndex].Parent;
            // The loop starts at 1 because the parent already counts as the first level. For
            // example, k = 2 reaches the grandparent.
            for (i = 1; i < kthParent && globalParent.NodeIndex != 0; globalParent = globalParent.Parent, i++ ) ;
            // The split used is always that of the node's direct parent, whichever ancestor
            // supplies the samples.
            double threshold = this.rtreeNodes[nodeIndex].Parent.Threshold;
            int featIndex = this.rtreeNodes[nodeIndex].Parent.FeatureIndex;
            bool leftFlag = false;
            // leftFlag records which side of the parent's split the node is on, so only that
            // side's samples are counted.
            if (this.rtreeNodes[nodeIndex].Parent.LeftChildIndex == nodeIndex)
            {
                leftFlag = true;
            }

            globalC = new double[this.trainingDataSet.NumCategories];
            for (i = 0; i < globalC.Length; i++)
            { globalC[i] = 0.0d; }

            // At the root, every training sample is re-split.
            if (globalParent.NodeIndex == 0) // THE ROOT
            {
                for (i = 0; i < this.trainingDataSet.NumSamples; i++)
                {
                    // Each sample adds its weight to its own label's count.
                    RTreeDataSample sample = (RTreeDataSample)this.trainingDataSet.SampleDataList[i];
                    // This split uses a strict greater-than, so samples exactly at the threshold
                    // are counted on the right here. Elsewhere such samples go left.
                    if (sample.Features[featIndex] > threshold) // left
                    {
                        if (leftFlag)
                        { globalC[sample.Label] += sample.Weight; }
                    }
                    else                                        // right
                    {
                        if (!leftFlag)
                        { globalC[sample.Label] += sample.Weight; }
                    }
                }
            }
            else
            {
                // Below the root, only the samples recorded on that ancestor are re-split, so
                // NodeSampleList must be current.
                ArrayList parentNodeSampleList = globalParent.NodeSampleList;
                // The ancestor's list holds sample indices into the training set.
                for (i = 0; i < parentNodeSampleList.Count; i++)
                {
                    RTreeDataSample sample = (RTreeDataSample)this.trainingDataSet.SampleDataList[(int)parentNodeSampleList[i]];
                    if (sample.Features[featIndex] > threshold) // left
                    {
                        if (leftFlag)
                        { globalC[sample.Label] += sample.Weight; }
                    }
                    else                                        // right
                    {
                        if (!leftFlag)
                        { globalC[sample.Label] += sample.Weight; }
                    }
                }
            }
            // The total is the sum of the per-category weights and becomes the denominator of the
            // global count confidence.
            totalGlobalC = 0.0;
            for (i = 0; i < globalC.Length; i++)
            { totalGlobalC = totalGlobalC + globalC[i]; }
            return true;
        }

        /// <summary>
        /// Sorts in descending order. First by the mean of the reliability and the confidence of
        /// the node's own label. Then by the k-th ancestor's total weight, the ancestor's weight
        /// for the node label, the node's own weight, and finally the best integrated confidence.
        /// </summary>
        private class RuleRankingComparer : IComparer
        {
            /// <summary>
            /// k is the number of levels to climb when comparing ancestors.
            /// </summary>
            private int k;
            public RuleRankingComparer(int theK)
            {
                this.k = theK;
            }
            /// <summary>
            /// The result is negative when x should come first and positive when y should, so
            /// better nodes sort toward the front.
            /// </summary>
            public int Compare(object x, object y)
            {
                RTreeNode nodeX = (RTreeNode)x;
                RTreeNode nodeY = (RTreeNode)y;
                // A node compared with itself is equal, which the sort may rely on.
                if (nodeX.NodeIndex == nodeY.NodeIndex)
                { return 0; }

                // compare ReliabilityConfidence
                double confX = (nodeX.ReliabilityMeasureConfidence + nodeX.IntegratedConfidence[nodeX.NodeLabel]) * 0.5;
                // NodeLabel indexes IntegratedConfidence, so it must be below that array's length.
                double confY = (nodeY.ReliabilityMeasureConfidence + nodeY.IntegratedConfidence[nodeY.NodeLabel]) * 0.5;
                if (confX < confY)
                { return 1; }
                else if (confX > confY)
                { return -1; }

                // Each node's ancestor is found separately, since the two nodes can be at
                // different depths.
                RTreeNode parentX = null;
                RTreeNode parentY = null;
                bool nulltoggle = false;

                parentX = nodeX;
                int j;
                // The ancestor walk stops at the root, so nodes shallower than k compare their
                // root statistics.
                if (parentX.NodeIndex != 0)
                {
                    // This climbs at most k parents; for example, k = 2 from a depth-3 leaf stops
                    // at depth 1.
                    for (j = 0; j < k && nulltoggle == false; j++)
                    {
                        parentX = parentX.Parent;
                        if (parentX.NodeIndex == 0)
                        { nulltoggle = true; }
                    }
                }

                // The flag is reset so the second walk gets its own stop test.
                nulltoggle = false;
                parentY = nodeY;
                int i;
                if (parentY.NodeIndex != 0 )
                {
                    for (i = 0; i < this.k && nulltoggle == false; i++)
                    {
                        parentY = parentY.Parent;
                        if (parentY.NodeIndex == 0)
                        { nulltoggle = true; }
                    }
                }

                // compare P(node|parent)
                if (parentX.TotalWeight < parentY.TotalWeight)
                { return 1; }
                else if (parentX.TotalWeight > parentY.TotalWeight)
                { return -1; }

                // compare P(class|parent)
                if (parentX.WeightStats[nodeX.NodeLabel] < parentY.WeightStats[nodeY.NodeLabel])
                { return 1; }
                else if (parentX.WeightStats[nodeX.NodeLabel] > parentY.WeightStats[nodeY.NodeLabel])
                { return -1; }

                // compare P(node|class)
                if (nodeX.TotalWeight < nodeY.TotalWeight)
                { return 1; }
                else if (nodeX.TotalWeight > nodeY.TotalWeight)
                { return -1; }

                // compare SpecialRuleConfidence
                double integratedConfX = 0.0d;
                // The last tie breaker takes each node's largest integrated confidence over all
                // categories.
                double integratedConfY = 0.0d;
                for (int idx = 0; idx < nodeX.IntegratedConfidence.Length; idx++)
                {
                    if (nodeX.IntegratedConfidence[idx] > integratedConfX)
                    { integratedConfX = nodeX.IntegratedConfidence[idx]; }
                }
                for (int idx = 0; idx < nodeY.IntegratedConfidence.Length; idx++)
                {
                    if (nodeY.IntegratedConfidence[idx] > integratedConfY)
                    { integratedConfY = nodeY.IntegratedConfidence[idx]; }
                }
                // A larger maximum ranks first.
                if (integratedConfX < integratedConfY)
                { return 1; }
                else if (integratedConfX > integratedConfY)
                { return -1; }

                // Returning 0 lets rankTerminalNodeRules give both nodes the same rank.
                return 0;
            }
        }

        /// <summary>
        /// A rank must be between 1 and the node count. Only terminal nodes carry meaningful ranks,
        /// so only they are searched.
        /// </summary>
        public bool findRuleRank(int rank, ref int nodeIndex)
        {
            // The upper bound is the node count, because ranks never exceed the number of terminal
            // nodes.
            if(rank < 1 || rank > this.numNodesInTree)
            { return false; }

            bool findFlag = false;
            // The first matching terminal node in array order is returned. Tied nodes share a
            // rank, so later nodes with the same rank are not reported.
            for (int i = 0; i < this.numNodesInTree && findFlag == false; i++)
            {
                if (this.rtreeNodes[i].IsTerminalNode && this.rtreeNodes[i].RuleRank == rank)
                {
                    findFlag = true;
                    nodeIndex = i;
                }
            }

            if (findFlag == false)
            { return false; }

            return true;
        }


        /// <summary>
        /// A sample belongs to the node when its stored leaf lies in the node's subtree, so leaves
        /// must be current.
        /// </summary>
        private bool getNodeSamples(int nodeIndex, ref ArrayList nodeSamples)
        {
            // Indices at or above the active count are rejected.
            if (nodeIndex >= numNodesInTree)
            {
                return false;
            }

            ArrayList terminalNodes = new ArrayList();
            // Leaves are found by missing children, not by IsTerminalNode, so a pruned split still
            // contributes its former leaves.
            getSubTerminalNodes(rtreeNodes[nodeIndex], ref terminalNodes);
            int i;
            int j;
            int[] terminalNodesArray = new int[terminalNodes.Count];
            for (i = 0; i < terminalNodes.Count; i++)
            { terminalNodesArray[i] = (int)terminalNodes[i]; }
            bool found = false;

            // The caller's list is cleared and refilled, not replaced.
            nodeSamples.Clear();

            for (i = 0; i < trainingDataSet.NumSamples; i++)
            {
                RTreeDataSample sample = (RTreeDataSample)trainingDataSet.SampleDataList[i];
                found = false;
                // Each sample's stored leaf is compared with every collected leaf index.
                for (j = 0; j < terminalNodesArray.Length; j++)
                {
                    if (sample.TerminalNode == terminalNodesArray[j])
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    // Matching sample indices are added in ascending order.
                    nodeSamples.Add(i);
                }
            }

            return true;

        }
        public override string ToString()
        {
            // A tree that is not ready prints a placeholder instead of node lines.
            if (!treeReady)
            { return "<EMPTY TREE>"; }
            StringWriter sw = new StringWriter();
            // Nodes print in array order, which is not necessarily tree order.
            for (int i = 0; i < this.numNodesInTree; i++)
            {
                RTreeNode node = rtreeNodes[i];
                // Each depth level adds three spaces of indentation.
                for (int j = 0; j < node.NodeDepth; j++)
                    sw.Write("   ");

                // The bracketed prefix holds depth and index, and the node writes the rest of its
                // line.
                sw.Write("[" + node.NodeDepth + "][" + node.NodeIndex + "]-");
                node.ToWriter(sw);
            }

            return sw.ToString();

        }
        private bool saveRTreeToTextFile(string fileName)
        {
            // Nothing is written for a tree that is not ready.
            if (!treeReady)
            {
                return false;
            }

            StreamWriter eptFileWriter = null;
            try
            {
                // A StreamWriter opened on a path creates the file or overwrites an existing one.
                eptFileWriter = new StreamWriter(fileName);
            }
            catch (IOException)
            {
                return false;
            }

            // ToString uses the current culture, so the decimal separator depends on the machine's
            // settings.
            eptFileWriter.WriteLine(alpha.ToString() + " " + beta.ToString());
            // The node lines follow in preorder, starting at the root.
            writeRTreeNodeToTextFile(RootNode, eptFileWriter);
            eptFileWriter.Close();

            return true;
        }

        /// <summary>
        /// The sample's TerminalNode must already name its leaf. Counts and the majority label are
        /// updated from that leaf up to the root, and then the split statistics of the ancestors
        /// are updated.
        /// </summary>
        public bool AddDataSampleToTrainingSet(RTreeDataSample sample)
        {
            // Add training data
            if (!trainingDataSet.AddDataSample(sample))
            {
                // When the data set refuses the sample, no node is changed.
                return false;
            }
            // The new sample is the last one, so its index is NumSamples - 1 after the add.
            int dataSampleNo = trainingDataSet.NumSamples - 1;
            // The walk starts at the sample's stored leaf.
            RTreeNode node = rtreeNodes[sample.TerminalNode];
            double maxWeightStats;
            int maxLabelIndex;
            int l;
            

            while (true)
            {
                // The count and the weight are both added per label, so Statistics and WeightStats
                // stay in step.
                node.Statistics[sample.Label]++;
                node.WeightStats[sample.Label] = node.WeightStats[sample.Label] + sample.Weight;
                node.NumSamples++;
                node.TotalWeight = node.TotalWeight + sample.Weight;
                // The majority is rescanned at each node, since the added weight can change which
                // label leads.
                maxWeightStats = 0.0;
                maxLabelIndex = 0;
                for (l = 0; l < trainingDataSet.NumCategories; l++)
                {
                    if (node.WeightStats[l] > maxWeightStats)
                    {
                        maxLabelIndex = l;
                        maxWeightStats = node.WeightStats[l];
                    }
                }

                // Ties keep the lowest category, and a node whose weights are all 0 gets label 0.
                node.NodeLabel = maxLabelIndex;
                // labelNames must have an entry for every category index.
                node.NodeLabelName = labelNames[maxLabelIndex];
                // Every node on the path records the new sample's index.
                node.NodeSampleList.Add(dataSampleNo);
                if (node.NodeIndex == 0 /* root node */ )
                {
                    break;
                }
                node = node.Parent;
            }

            // The split statistics are updated separately, for the split nodes on the same path.
            ArrayList branchNonTerminalNodes = new ArrayList();
            GetBranchNonterminalNodes(sample.TerminalNode, ref branchNonTerminalNodes);
            for (int i = 0; i < branchNonTerminalNodes.Count; i++)
            {
                RTreeNode n = (RTreeNode)branchNonTerminalNodes[i];
                if (!n.IsTerminalNode)
                {
                    // This is the same offset that the soft evaluation and classifySample use.
                    double diff = sample.Features[n.FeatureIndex] - n.Threshold;
                    // The offset from the threshold is clamped to ±1E12 so its square stays finite
                    // at 1E24. The same clamp in classifySample keeps all running sums consistent.
                    double sdiff = (diff > 1E12) ? 1E12 :
                        (diff < -1E12) ? -1E12 : diff;
                    // WeightSum is incremented here, which the mean below divides by.
                    n.WeightSum += sample.Weight;
                    n.WeightedDistSum += sample.Weight * sdiff;
                    n.WeightedSquaredDistSum += sample.Weight * sdiff * sdiff;
                    // Mean and standard deviation come from running weighted sums as sqrt(E[d²] −
                    // mean²). For example, offsets 1 and 3 at weight 1 give mean 2, E[d²] 5, and
                    // standard deviation 1.
                    n.Mean = n.WeightedDistSum / n.WeightSum;
                    n.StdDev = n.WeightedSquaredDistSum / n.WeightSum;
                    n.StdDev = Math.Sqrt(n.StdDev - n.Mean * n.Mean);
                }
            }

            // The error rate is recomputed over the whole set, which also refreshes every stored
            // classification result.
            UpdateErrorRate();

            return true;
        }

        /// <summary>
        /// Indices are removed from last to first so the indices still pending stay valid.
        /// </summary>
        public bool ResetDataSamplesWithFovs()
        {
            // The matched indices come back in ascending order.
            ArrayList dataSamplesWithFovs = findDataSamplesWithFov();
            for (int i = dataSamplesWithFovs.Count - 1; i >= 0; i--)
            {
                this.TrainingDataSet.RemoveDataSample((int)dataSamplesWithFovs[i]);
            }
            return true;
        }

        /// <summary>
        /// A sample matches a source field either by its FOV GUID, compared as a string against the
        /// field's original or own ID, or by its FOV name. Samples with an empty GUID can only
        /// match by name.
        /// </summary>
        public ArrayList findDataSamplesWithFov()
        {
            // The indices of matching samples are collected here.
            ArrayList dsToRemove = new ArrayList();
            // The table maps each field's ID string to its name.
            Hashtable fovIDTable = new Hashtable();

            string fovIDName;
            string fovName;
            foreach (Field field in this.TrainingDataSource)
            {
                if (field != null)
                {

                    // When the DecisionFovOrigID tag is present, it takes the place of the field's
                    // own ID.
                    fovIDName = field.Tags.Contains("DecisionFovOrigID")
                                ? (string)field.Tags["DecisionFovOrigID"]
                                : field.ID.ToString();

                    // The name is kept so samples without a matching GUID can still match by name.
                    fovName = field.Name;

                    // Duplicate keys keep the first field's name, so a later field's name with the
                    // same key is not matched.
                    if (!fovIDTable.ContainsKey(fovIDName)) fovIDTable.Add(fovIDName, fovName);
                }
            }

            // Each sample is matched at most once, because both checks continue to the next
            // sample.
            for (int i = 0; i < this.TrainingDataSet.NumSamples; i++)
            {
                RTreeDataSample fetchedSample = this.TrainingDataSet[i];
                if (fetchedSample.FovGuid != Guid.Empty)
                {
                    // The GUID's string form must equal the key exactly, so the keys need
                    // Guid.ToString's default lowercase, hyphenated form.
                    if (fovIDTable.ContainsKey(fetchedSample.FovGuid.ToString()))
                    {
                        dsToRemove.Add(i);
                        continue;
                    }
                }

                // ContainsValue scans every stored name, so this check grows with the number of
                // fields.
                if (fovIDTable.ContainsValue(fetchedSample.FovName))
                {
                    dsToRemove.Add(i);
                    continue;
                }
            }

            // ResetDataSamplesWithFovs relies on the ascending order when it removes indices from
            // the end.
            return dsToRemove;
        }

        /// <summary>
        /// Samples are added to the set only; node statistics, leaves and the error rate are not
        /// updated.
        /// </summary>
        public bool AddDataSamplesToTrainingSet(RTreeDataSample[] samples)
        {
            return TrainingDataSet.AddDataSamples(samples);
        }
        /// <summary>
        /// This returns the node at the sample's stored leaf index.
        /// </summary>
        public RTreeNode GetSampleNode(int sampleID)
        {
            RTreeDataSample removingSample = this.trainingDataSet[sampleID];
            return this.rtreeNodes[removingSample.TerminalNode];
        }
        public bool RemoveDataSampleFromTrainingSet(int sampleID)
        {
            // The statistics are removed while the sample is still in the set, because it is
            // looked up by index. The node sample lists are rebuilt afterwards because the removal
            // shifts later indices.
            RTreeDataSample removingSample = this.trainingDataSet[sampleID];
            // The walk uses the stored leaf, which must still be current.
            RTreeNode node = rtreeNodes[removingSample.TerminalNode];
            double maxWeightStats;
            int maxLabelIndex;
            int l;
            while (true)
            {
                // Each node on the path loses one count and the sample's weight for its label.
                node.Statistics[removingSample.Label]--;
                node.NumSamples--;
                node.WeightStats[removingSample.Label] = node.WeightStats[removingSample.Label] - removingSample.Weight;
                node.TotalWeight = node.TotalWeight - removingSample.Weight;
                // The majority label is rescanned, with ties going to the lowest category.
                maxWeightStats = 0.0;
                maxLabelIndex = 0;
                for (l = 0; l < trainingDataSet.NumCategories; l++)
                {
                    if (node.WeightStats[l] > maxWeightStats)
                    {
                        maxLabelIndex = l;
                        maxWeightStats = node.WeightStats[l];
                    }
                }

                node.NodeLabel = maxLabelIndex;
                node.NodeLabelName = labelNames[maxLabelIndex];
                if (node.NodeIndex == 0 /* root node */ )
                {
                    break;
                }
                node = node.Parent;
            }
			
			// Only split nodes on the path have offset sums to reduce.
			ArrayList branchNonTerminalNodes = new ArrayList();
            GetBranchNonterminalNodes(removingSample.TerminalNode, ref branchNonTerminalNodes);
            for (int i = 0; i < branchNonTerminalNodes.Count; i++)
            {
                RTreeNode n = (RTreeNode)branchNonTerminalNodes[i];
                if (!n.IsTerminalNode)
                {
                    // The same clamped offset as when the sample was added is used, so the sums
                    // drop by that same amount.
                    double diff = removingSample.Features[n.FeatureIndex] - n.Threshold;
                    double sdiff = (diff > 1E12) ? 1E12 :
                        (diff < -1E12) ? -1E12 : diff;
                    // If every sample leaves a node, WeightSum becomes 0 and the mean divides by
                    // it.
                    n.WeightSum -= removingSample.Weight;
                    n.WeightedDistSum -= removingSample.Weight * sdiff;
                    n.WeightedSquaredDistSum -= removingSample.Weight * sdiff * sdiff;
                    n.Mean = n.WeightedDistSum / n.WeightSum;
                    n.StdDev = n.WeightedSquaredDistSum / n.WeightSum;
                    n.StdDev = Math.Sqrt(n.StdDev - n.Mean * n.Mean);
                }
            }
			
            // The sample is removed from the set only after its statistics are gone.
            if (!trainingDataSet.RemoveDataSample(sampleID))
            {
                return false;
            }
            // The error rate and the node lists are recomputed for the shifted indices.
            UpdateErrorRate();
            this.generateNodeSampleList();
            return true;
        }

        /// <summary>
        /// Pruning runs bottom up by depth. Each node whose two children are both leaves is
        /// trial-pruned on a clone. The prune is kept here only if the error does not rise, and
        /// otherwise the clone is restored so later trials start from the accepted tree.
        /// </summary>
        public bool AutoPrune()
        {
            // A tree that is not ready is left alone and false is returned.
            if (!treeReady)
            {
                return false;
            }
            treeHasBeenEdited = true;

            // The clone shares the training data set, so trial error rates run over the same
            // samples.
            RTree prunedRTree = (RTree)Clone();

            // The number of candidates on one level cannot exceed the node count, which sizes this
            // buffer.
            int[] curRTreeN = new int[numNodesInTree];
            double tempErr = 0.0, err = 0.0;

            int[,] tempContingencyTable = null;
            // The starting error is measured without a table.
            ComputeErrorRate(ref err, tempContingencyTable);

            // The tree is marked not ready while nodes change, so classifying it from elsewhere
            // during the loop fails instead of seeing a half-pruned tree.
            treeReady = false;

            int i, j;

            int candidateCount = 0;

            // Levels run from treeDepth - 1 up to 1. The root at depth 0 is never a candidate, so
            // the tree keeps at least one split.
            for (i = treeDepth - 1; i > 0; i--)
            {
                candidateCount = 0;

                for (j = 0; j < numNodesInTree; j++)
                {
                    // Only splits whose two children are both leaves qualify, so each trial
                    // removes exactly one split. Splits collapsed on a deeper level become leaves
                    // and can make their parents candidates on the next level.
                    if ((!rtreeNodes[j].IsTerminalNode) && (rtreeNodes[j].NodeDepth == i) &&
                        (rtreeNodes[j].LeftChild.IsTerminalNode) && (rtreeNodes[j].RightChild.IsTerminalNode))
                    {
                        curRTreeN[candidateCount] = j;
                        candidateCount++;
                    }
                }

                for (j = 0; j < candidateCount; j++)
                {
                    // The clone is pruned without its own error update; the next line measures it.
                    prunedRTree.PruneRTreeNode(curRTreeN[j], false);

                    // The trial writes its table into this tree's contingency table. The final
                    // recompute below overwrites it.
                    prunedRTree.ComputeErrorRate(ref tempErr, contingencyTable);
                    // The <= comparison accepts prunes that leave the error unchanged, favouring
                    // smaller trees.
                    if (tempErr <= err)
                    {
                        err = tempErr;
                        // The same prune is applied here, so this tree and the clone stay in step.
                        PruneRTreeNode(curRTreeN[j], false);
                    }
                    else
                    {
                        // RecoverChildNodes undoes the trial prune on the clone without messages.
                        prunedRTree.RecoverChildNodes(curRTreeN[j], true);
                    }
                }
            }

            // The tree is ready again before its final error is measured.
            treeReady = true;

            // The final error rate and the table reflect every accepted prune.
            ComputeErrorRate(ref currentErrorRate, contingencyTable);

            OnDataChanged("Nodes (Autopruned)");

            return true;
        }
        /// <summary>
        /// Pruning keeps child links, so any terminal node that still has children was pruned and
        /// becomes a split again.
        /// </summary>
        public bool RecoverAllNodes()
        {
            // Every active node is visited, so all prune flags are cleared in one pass.
            for (int i = 0; i < numNodesInTree; i++)
            {
                if (rtreeNodes[i].IsPruned)
                {
                    rtreeNodes[i].IsPruned = false;
                }

                if (rtreeNodes[i].IsTerminalNode)
                {
                    // A terminal node with a child can only be a collapsed split, because real
                    // leaves have no children.
                    if ((rtreeNodes[i].LeftChild != null) || (rtreeNodes[i].RightChild != null))
                    {
                        rtreeNodes[i].IsTerminalNode = false;
                    }
                }
            }

            // The pruned count returns to 0, since no node is flagged as pruned any more.
            numPrunedNodes = 0;
            ComputeErrorRate(ref currentErrorRate, contingencyTable);

            OnDataChanged("Nodes (Recovered all)");

            return true;
        }

        /// <summary>
        /// The root has no parent, so the loop never adds it, and it is appended once at the end.
        /// Passing 0 yields just the root.
        /// </summary>
        public bool GetBranchNonterminalNodes(int nodeIndex, ref ArrayList nonterminalNodes)
        {
            // The caller's list is cleared and then filled from the leaf upward.
            nonterminalNodes.Clear();

            RTreeNode node = rtreeNodes[nodeIndex];
            // The walk starts at the given node and climbs parents until it reaches the root.
            while (node.Parent != null)
            {
                // Leaves and collapsed splits flagged as terminal are skipped.
                if (!node.IsTerminalNode)
                {
                    nonterminalNodes.Add(node);
                }
                node = node.Parent;
            }
            // The root is appended even if it is terminal.
            nonterminalNodes.Add(rtreeNodes[0]);

            return true;
        }

        /// <summary>
        /// A leaf is left alone. A node with a deeper subtree is collapsed recursively. A node
        /// whose children are both leaves is collapsed directly.
        /// </summary>
        public bool PruneRTreeNode(int nodeIndex, bool doErrorRate)
        {
            // A null slot means there is no node to prune.
            if (rtreeNodes[nodeIndex] == null)
            {
                return false;
            }
            treeHasBeenEdited = true;

            // If the node to prune is a terminal node, ignore it.
            if ((rtreeNodes[nodeIndex].LeftChild == null) && (rtreeNodes[nodeIndex].RightChild == null))
            {
                return true;
            }

            // If the node has one or more non-terminal children, use a special function as the node is not a socket node.
            else if (((rtreeNodes[nodeIndex].LeftChild != null) && (rtreeNodes[nodeIndex].LeftChild.IsTerminalNode != true)) ||
                ((rtreeNodes[nodeIndex].RightChild != null) && (rtreeNodes[nodeIndex].RightChild.IsTerminalNode != true)))
            {
                // The error rate is recomputed on this path whatever doErrorRate says.
                if (PruneNonterminalRTreeNode(nodeIndex))
                {
                    ComputeErrorRate(ref currentErrorRate, contingencyTable);
                    return true;
                }
                else
                {
                    return false;
                }
            }

                // The node is a socket node, so convert it to a terminal node.
            else
            {
                // A split whose two children are both leaves is collapsed directly.
                if (convertToTerminalNode(nodeIndex))
                {
                    // Pruning flags both children as pruned, so the count grows by 2.
                    // RemovePrunedNodes relies on this count to size the compacted array.
                    numPrunedNodes += 2;

                    // The notification comes before the optional error update.
                    OnDataChanged("Nodes (Pruned " + nodeIndex.ToString() + ")");

                    // When false, the stored rate and table are left unchanged, which AutoPrune
                    // uses for trial prunes.
                    if (doErrorRate)
                    {
                        ComputeErrorRate(ref currentErrorRate, contingencyTable);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Both children must be present. Subtrees are collapsed from the bottom up until this
        /// node's children are both leaves.
        /// </summary>
        public bool PruneNonterminalRTreeNode(int nodeIndex)
        {
            // If the node's both children are socket nodes, prune the children and use the current node as a socket node.
            if ((rtreeNodes[nodeIndex].LeftChild.IsTerminalNode) && (rtreeNodes[nodeIndex].RightChild.IsTerminalNode))
            {
                // Both children are now flagged as pruned, and the count grows by 2.
                if (convertToTerminalNode(nodeIndex))
                {
                    numPrunedNodes += 2;
                }
            }

            // If one or more children aren't socket nodes
            else
            {
                // ... and the right child is a non-terminal node, treat it recursively.
                if (!rtreeNodes[nodeIndex].RightChild.IsTerminalNode)
                {
                    // The right subtree is collapsed first, matching the right-first order of the
                    // other traversals.
                    PruneNonterminalRTreeNode(rtreeNodes[nodeIndex].RightChild.NodeIndex);
                }

                // ... and the left child is a non-terminal node, treat it recursively.
                if (!rtreeNodes[nodeIndex].LeftChild.IsTerminalNode)
                {
                    // The left subtree is collapsed after the right.
                    PruneNonterminalRTreeNode(rtreeNodes[nodeIndex].LeftChild.NodeIndex);
                }

                // If both children have been turned into socket nodes, prune them and make the current node a socket node.
                if ((rtreeNodes[nodeIndex].LeftChild.IsTerminalNode) && (rtreeNodes[nodeIndex].RightChild.IsTerminalNode))
                {
                    // The check is repeated because the recursive calls may have turned both
                    // children into leaves.
                    if (convertToTerminalNode(nodeIndex))
                    {
                        numPrunedNodes += 2;
                    }
                }
            }
            // This returns true even when a conversion failed.
            return true;
        }

        /// <summary>
        /// This reverses one prune. The node must be unpruned with both children pruned, and it
        /// becomes non-terminal again.
        /// </summary>
        public bool RecoverChildNodes(int nodeIndex, bool enableMsg)
        {
            // Indices outside the active range are rejected with a message, whatever enableMsg
            // says.
            if ((nodeIndex < 0) || (nodeIndex >= numNodesInTree))
            {
                Msg.Error("Invalid node index (" + nodeIndex + ").");
                return false;
            }

            // If the node is pruned, ignore it
            if (rtreeNodes[nodeIndex].IsPruned)
            {
                if (enableMsg)
                {
                    Msg.Error("Cannot recover child nodes of a pruned node.");
                }
                return false;
            }

            // If the node to recover is a terminal node, ignore it.
            else if ((rtreeNodes[nodeIndex].LeftChild == null) && (rtreeNodes[nodeIndex].RightChild == null))
            {
                if (enableMsg)
                {
                    Msg.Error("Cannot recover child nodes of a terminal node.");
                }
                return false;
            }

            else if (!rtreeNodes[nodeIndex].LeftChild.IsPruned || !rtreeNodes[nodeIndex].RightChild.IsPruned)
            {
                if (enableMsg)
                {
                    Msg.Error("Failed to recover the two child nodes because at least one of them is not pruned.");
                }
                return false;
            }

            else
            {
                // Both children become unpruned, and the node becomes a split again.
                rtreeNodes[nodeIndex].LeftChild.IsPruned = false;
                rtreeNodes[nodeIndex].RightChild.IsPruned = false;
                rtreeNodes[nodeIndex].IsTerminalNode = false;
                // Subtracting 2 matches the count added when the split was collapsed.
                numPrunedNodes -= 2;

                // The error rate and the stored table are recomputed after each recovery.
                ComputeErrorRate(ref currentErrorRate, contingencyTable);

                OnDataChanged("Nodes (Recovered child nodes of node " + nodeIndex.ToString() + ")");
            }

            return true;
        }

        /// <summary>
        /// Recovery proceeds top down. A child can only be recovered once its parent is no longer
        /// pruned.
        /// </summary>
        public bool RecoverAllSubNodes(int nodeIndex)
        {
            // Indices outside the active range report an error and return false.
            if ((nodeIndex < 0) || (nodeIndex >= numNodesInTree))
            {
                Msg.Error("Invalid node index (" + nodeIndex + ").");
                return false;
            }

            // A node without both children ends the recursion.
            if (rtreeNodes[nodeIndex].LeftChild == null || rtreeNodes[nodeIndex].RightChild == null)
            {
                return false;
            }

            // A pruned node cannot be recovered until its parent is, so the recursion stops here.
            if (rtreeNodes[nodeIndex].IsPruned)
            {
                return false;
            }

            // A failed recovery is ignored; the children are then still pruned, and each recursive
            // call stops at the check above.
            RecoverChildNodes(nodeIndex, false);
            // The right subtree is recovered before the left.
            RecoverAllSubNodes(rtreeNodes[nodeIndex].RightChild.NodeIndex);
            RecoverAllSubNodes(rtreeNodes[nodeIndex].LeftChild.NodeIndex);

            return true;
        }

        /// <summary>
        /// The tree is rebuilt without pruned nodes. The new size is the node count minus the
        /// pruned count, and every sample's leaf is reassigned afterwards because node indices
        /// change.
        /// </summary>
        public bool RemovePrunedNodes()
        {
            // With nothing pruned, the array is already compact.
            if ((numPrunedNodes == 0) || (rtreeNodes == null))
            {
                return true;
            }
            treeHasBeenEdited = true;

            // The old root is kept so the old structure can still be walked while the new array is
            // filled.
            RTreeNode rootNode = RootNode;
            int i;

            // Example: 15 nodes with 4 pruned give 11 slots.
            int newNumNodes = numNodesInTree - numPrunedNodes;
            // The new array replaces the old one before the copy, so from here on the old nodes
            // are reachable only through rootNode.
            rtreeNodes = new RTreeNode[newNumNodes];
            for (i = 0; i < newNumNodes; i++)
            {
                rtreeNodes[i] = new RTreeNode();
            }
            int newNodeIndex = 0;
            int maxDepth = 0;

            // copyFromPrunedRTree fills the new array in preorder, starting from slot 0.
            if (!copyFromPrunedRTree(null, rootNode, ref newNodeIndex, 0, ref maxDepth))
            {
                Msg.Error("Failed to remove pruned nodes.");
                return false;
            }

            // treeDepth comes from the deepest leaf reached during the copy.
            treeDepth = maxDepth;
            numNodesInTree = newNumNodes;
            numPrunedNodes = 0;
            // Leaf indices change, so every training sample's leaf is found again with the crisp
            // descent.
            this.GetDataSampleTerminalNode(this.trainingDataSet);
            OnDataChanged("Nodes (Removed pruned nodes)");

            return true;
        }

        /// <summary>
        /// Labels outside the data set's category range are rejected. The error rate is recomputed
        /// even if the label is unchanged.
        /// </summary>
        public bool ChangeNodeLabel(int nodeIndex, int newCategory)
        {
            // Negative labels and labels outside the data set's category range are rejected
            // without changing the tree.
            if ((newCategory < 0) || (newCategory < trainingDataSet.MinCategoryIndex) || (newCategory > trainingDataSet.MaxCategoryIndex))
            {
                return false;
            }

            // The edit flag is set even when the label stays the same.
            treeHasBeenEdited = true;

            // The name is taken from labelNames, so it needs an entry for newCategory.
            if (rtreeNodes[nodeIndex].NodeLabel != newCategory)
            {
                rtreeNodes[nodeIndex].NodeLabel = newCategory;
                rtreeNodes[nodeIndex].NodeLabelName = labelNames[newCategory];
                OnDataChanged("Nodes (Category of node " + nodeIndex.ToString() + " changed to " + newCategory.ToString() + ")");
            }

            // The label changes classification, so the error rate and the table are refreshed.
            ComputeErrorRate(ref currentErrorRate, contingencyTable);

            return true;
        }

        /// <summary>
        /// This returns the node itself when it has no children, and otherwise every leaf below it,
        /// found by missing children.
        /// </summary>
        public bool GetSelectedTerminalNodes(int nodeIndex, ref ArrayList terminalNodes)
        {
            // The caller's list is cleared and then filled.
            terminalNodes.Clear();

            if ((rtreeNodes[nodeIndex].LeftChild == null) && (rtreeNodes[nodeIndex].RightChild == null))
            {
                terminalNodes.Add(nodeIndex);
            }
            else
            {
                // Collapsed splits keep their children, so their former leaves are included.
                getSubTerminalNodes(rtreeNodes[nodeIndex], ref terminalNodes);
            }

            return true;
        }

        /// <summary>
        /// Only the class counts and majority labels along the path change here. The error rate is
        /// not recomputed.
        /// </summary>
        public bool ChangeDataSampleLabel(int sampleID, int newLabel)
        {
            // The upper bound is the length of the label array, not the category count. Negative
            // indices are not checked here.
            if (sampleID >= trainingDataSet.NumSamples || newLabel >= trainingDataSet.Labels.Length)
            {
                return false;
            }
            RTreeDataSample sample = (RTreeDataSample)trainingDataSet[sampleID];
            // The old label is saved before the sample changes, because the walk below needs both
            // labels.
            int oldLabel = sample.Label;
            if (newLabel == oldLabel)
            {
                return true;
            }
            // The sample is relabelled in place, and its weight moves from oldLabel to newLabel at
            // every node on the path.
            sample.Label = newLabel;

            RTreeNode node = rtreeNodes[sample.TerminalNode];
            int maxLabelIndex;
            double maxWeightStats;

            while (true)
            {
                // NumSamples and TotalWeight do not change, because only the label moves.
                node.Statistics[oldLabel]--;
                node.Statistics[newLabel]++;
                node.WeightStats[oldLabel] = node.WeightStats[oldLabel] - sample.Weight;
                node.WeightStats[newLabel] = node.WeightStats[newLabel] + sample.Weight;

                // The majority is recomputed after the move, with ties going to the lowest
                // category.
                maxWeightStats = 0.0;
                maxLabelIndex = 0;
                for (int l = 0; l < trainingDataSet.NumCategories; l++)
                {
                    if (node.WeightStats[l] > maxWeightStats)
                    {
                        maxLabelIndex = l;
                        maxWeightStats = node.WeightStats[l];
                    }
                }

                node.NodeLabel = maxLabelIndex;
                node.NodeLabelName = labelNames[maxLabelIndex];

                if (node.NodeIndex == 0 /* root node */ )
                {
                    break;
                }
                node = node.Parent;
            }
            return true;
        }

        /// <summary>
        /// The sample keeps the new weight; the class weights, totals and majority labels from its
        /// leaf up to the root and the split statistics of the ancestors change with the difference.
        /// </summary>
        public bool ChangeDataSampleWeight(int sampleID, double newWeight)
        {
            // Negative weights are rejected, while zero is allowed.
            if (sampleID >= trainingDataSet.NumSamples || newWeight < 0)
            {
                return false;
            }
            RTreeDataSample sample = (RTreeDataSample)trainingDataSet[sampleID];
            double oldWeight = sample.Weight;
            if (newWeight == oldWeight)
            {
                return true;
            }
            // The sample keeps the new weight, and the node updates below apply only the
            // difference.
            sample.Weight = newWeight;

            RTreeNode node = rtreeNodes[sample.TerminalNode];
            while (true)
            {
                // Only the difference is applied; for example, changing a weight from 1.0 to 2.5
                // adds 1.5 to the label's weight and to the total at each node.
                node.WeightStats[sample.Label] = node.WeightStats[sample.Label] + (newWeight - oldWeight);
                node.TotalWeight = node.TotalWeight + (newWeight - oldWeight);

                // The class counts and NumSamples do not change, because the sample stays where it
                // is.
                int maxLabelIndex = 0;
                double maxWeightStats = 0.0;
                for (int l = 0; l < trainingDataSet.NumCategories; l++)
                {
                    if (node.WeightStats[l] > maxWeightStats)
                    {
                        maxLabelIndex = l;
                        maxWeightStats = node.WeightStats[l];
                    }
                }

                node.NodeLabel = maxLabelIndex;
                node.NodeLabelName = labelNames[maxLabelIndex];

                if (node.NodeIndex == 0 /* root node */ )
                {
                    break;
                }
                node = node.Parent;
            }

            // update the statistics of all the nonterminal nodes on the path
            ArrayList branchNonTerminalNodes = new ArrayList();
            // Split statistics on the path change by the weight difference times the clamped
            // offset.
            GetBranchNonterminalNodes(sample.TerminalNode, ref branchNonTerminalNodes);
            for (int i = 0; i < branchNonTerminalNodes.Count; i++)
            {
                RTreeNode n = (RTreeNode)branchNonTerminalNodes[i];
                if (!n.IsTerminalNode)
                {
                    double diff = sample.Features[n.FeatureIndex] - n.Threshold;
                    double sdiff = (diff > 1E12) ? 1E12 :
                        (diff < -1E12) ? -1E12 : diff;
                    // A weight change to 0 removes the sample's share from these sums, as a
                    // removal would.
                    n.WeightSum += (newWeight - oldWeight);
                    n.WeightedDistSum += (newWeight - oldWeight) * sdiff;
                    n.WeightedSquaredDistSum += (newWeight - oldWeight) * sdiff * sdiff;
                    n.Mean = n.WeightedDistSum / n.WeightSum;
                    n.StdDev = n.WeightedSquaredDistSum / n.WeightSum;
                    n.StdDev = Math.Sqrt(n.StdDev - n.Mean * n.Mean);
                }
            }


            return true;
        }

        /// <summary>
        /// This is the crisp descent over the training set.
        /// </summary>
        private void applyCrispyTreeNode(int sample, ref int result,
            ref int nodeIndex, RTreeNode treeNode)
        {
            applyCrispyTreeNode(trainingDataSet, sample, ref result, ref nodeIndex, treeNode);
        }
        /// <summary>
        /// This recursive descent returns the reached leaf's label in result and its index in
        /// nodeIndex. Every split node on the way must have both children.
        /// </summary>
        private void applyCrispyTreeNode(RTreeDataSet inputDateSet, int sample, ref int result,
            ref int nodeIndex, RTreeNode treeNode)
        {
            // Collapsed splits are flagged terminal, so the descent stops there and ignores their
            // children.
            if (treeNode.IsTerminalNode)
            {
                result = treeNode.NodeLabel;
                nodeIndex = treeNode.NodeIndex;
                return;
            }
            // Values equal to the threshold go left. The soft path, classifySample and
            // generateNodeSampleList use the same rule.
            if (inputDateSet[sample, treeNode.FeatureIndex] >= treeNode.Threshold)
            {
                // The left branch takes offsets of 0 or more.
                applyCrispyTreeNode(inputDateSet, sample, ref result, ref nodeIndex, treeNode.LeftChild);
            }
            else
            {
                applyCrispyTreeNode(inputDateSet, sample, ref result, ref nodeIndex, treeNode.RightChild);
            }
            return;

        }

        /// <summary>
        /// Every node on a sample's path records the sample's index, and the leaf is stored on the
        /// sample. Lists are recreated first so nothing accumulates across calls.
        /// </summary>
        private void generateNodeSampleList()
        {
            // Only active nodes get new lists.
            for (int i = 0; i < this.NumNodesInTree; i++)
            {
                this.rtreeNodes[i].NodeSampleList = new ArrayList();
            }

            RTreeDataSample sample = null;
            // Each sample is routed from the root, which also refreshes its stored leaf.
            for (int i = 0; i < this.trainingDataSet.NumSamples; i++)
            {
                sample = (RTreeDataSample)this.trainingDataSet[i];
                this.generateNodeSampleList(i, sample, this.RootNode);
            }
        }
        /// <summary>
        /// This records the sample on this node, and recurses until a node flagged terminal is
        /// reached.
        /// </summary>
        private void generateNodeSampleList(int sampleIndex, RTreeDataSample sample, RTreeNode treeNode)
        {
            treeNode.NodeSampleList.Add(sampleIndex);

            // The sample's leaf is stored when a terminal node is reached, including a collapsed
            // split.
            if (treeNode.IsTerminalNode)
            {
                sample.TerminalNode = treeNode.NodeIndex;
                return;
            }
            // Ties go left, matching the crisp descent.
            if (sample.Features[treeNode.FeatureIndex] >= treeNode.Threshold)
            {
                this.generateNodeSampleList(sampleIndex, sample, treeNode.LeftChild);
            }
            else
            {
                this.generateNodeSampleList(sampleIndex, sample, treeNode.RightChild);
            }
            return;

        }

        /// <summary>
        /// These are the positive half of the ten-point Gauss-Legendre abscissas. Index 0 is
        /// unused, so the loop runs from 1 to 5 and each node is used at plus and minus its value.
        /// </summary>
        private static double[] x = new double[]
        {
      0.0, 0.1488743389, 0.4333953941,
      0.6794095682, 0.8650633666, 0.9739065285
        };

        /// <summary>
        /// These are the Gauss-Legendre weights paired with x by index. Index 0 is unused.
        /// </summary>
        private static double[] w = new double[]
        {
      0.0, 0.2955242247, 0.2692667193,
      0.2190863625, 0.1494513491, 0.0666713443
        };

        /// <summary>
        /// This returns the integral of the standard normal density from 0 to b, using the
        /// symmetric Gauss-Legendre nodes in x and w on the interval [0, b]. For example, b = 1
        /// gives about 0.3413. The sign of b carries through, so negative b gives a negative value.
        /// </summary>
        private double normalGaussianQuad(double b)
        {

            // At b of 5.7 and above, the remaining tail is negligible, so the half area 0.5 is
            // returned directly. Negative b is always integrated.
            if (b < 5.7)
            {
                // mid and cons map [-1, 1] onto [0, b], so each point becomes b/2 + (b/2)·u.
                double mid = 0.5 * b;
                double cons = 0.5 * b;
                double abscis, funval = 0.0;
                // Each abscissa is used at plus and minus its value, which gives the ten points
                // from five entries.
                for (int i = 1; i <= 5; i++)
                {
                    abscis = cons * x[i];
                    funval += w[i] *
                      (normalProbability(mid + abscis) +
                       normalProbability(mid - abscis));
                }
                // The b/2 factor scales the unit interval to the interval's length, and 1/sqrt(2π)
                // turns the unnormalised density into the standard normal.
                funval *= cons * ONE_OVER_SQRT_2_PI;
                return funval;
            }
            else
            {
                // Both soft-evaluation loops rely on this exact 0.5 when they test denom for 0.
                return 0.5;
            }
        }
        /// <summary>
        /// This is the unnormalised standard normal density. The 1/sqrt(2π) factor is applied once
        /// after summing.
        /// </summary>
        private double normalProbability(double t)
        {
            // This is exp(-t²/2), which peaks at 1 when t is 0.
            return Math.Exp(-(t * t / 2.0));
        }

        /// <summary>
        /// All node statistics are recomputed from the training set. Split nodes that no sample
        /// reached get mean and standard deviation 0 instead of dividing by zero.
        /// </summary>
        private void accumulateSamples()
        {
            // Every node in the array is cleared, including nodes past the active count.
            foreach (RTreeNode node in rtreeNodes)
            {
                node.ClearStats();
            }

            int i;
            for (i = 0; i < trainingDataSet.NumSamples; i++)
            {
                // The true label is read from the label column and truncated to an int.
                classifySample(RootNode, i,
                  (int)trainingDataSet[RTreeDataSet.Index.LabelValue, i]);
            }

            RTreeNode node2 = null;
            int j;
            // The means and deviations are computed in a second pass, once all sums are complete.
            for (j = 0; j < rtreeNodes.Length; j++)
            {
                node2 = rtreeNodes[j];
                if (!node2.IsTerminalNode)
                {
                    // Only split nodes that at least one sample reached get a mean and deviation
                    // from the sums.
                    if (node2.NumSamples > 0)
                    {
                        node2.Mean = node2.WeightedDistSum / node2.WeightSum;
                        node2.StdDev = node2.WeightedSquaredDistSum / node2.WeightSum;
                        node2.StdDev = Math.Sqrt(node2.StdDev - node2.Mean * node2.Mean);
                    }
                    else
                    {
                        node2.Mean = 0.0;
                        node2.StdDev = 0.0;
                    }
                }
            }
        }

        private void classifySample(RTreeNode currNode, int sample, int trueLabel)
        {
            // Counts and weights are added before the terminal check, so every node on the path
            // includes the sample.
            currNode.Statistics[trueLabel]++;
            currNode.NumSamples++;

            RTreeDataSample dataSample =
              (RTreeDataSample)trainingDataSet[sample];
            currNode.WeightStats[trueLabel] += dataSample.Weight;
            currNode.TotalWeight += dataSample.Weight;

            // A node flagged terminal ends the descent, even if it still has children.
            if (currNode.IsTerminalNode)
            {
                // arrived at terminal node
                return;
            }
            else
            {
                double diff = dataSample.Features[currNode.FeatureIndex] -
                  currNode.Threshold;
                // This is the same ±1E12 clamp used by the incremental edits, so sums built here
                // and sums adjusted there agree.
                double sdiff = (diff > 1E12) ? 1E12 : (diff < -1E12) ? -1E12 : diff;
                currNode.WeightedDistSum += sdiff * dataSample.Weight;
                currNode.WeightedSquaredDistSum += sdiff * sdiff * dataSample.Weight;
                // Ties go left, as in the crisp descent.
                if (diff >= 0.0)  // goes left
                {
                    classifySample(currNode.LeftChild, sample, trueLabel);
                }
                else
                {
                    classifySample(currNode.RightChild, sample, trueLabel);
                }
            }
        }

        /// <summary>
        /// Indices are assigned in preorder, with the right child before the left. Each parent
        /// therefore precedes its children, as the soft evaluation requires. Terminal nodes stop
        /// the walk, so their pruned children are dropped.
        /// </summary>
        private bool copyFromPrunedRTree(RTreeNode parentNode, RTreeNode prunedRTreeNode, ref int currIndex, int depth, ref int maxDepth)
        {
            // curNode is the preallocated slot at currIndex, which the caller or an earlier step
            // reserved.
            RTreeNode curNode = rtreeNodes[currIndex];
            curNode.NumSamples = prunedRTreeNode.NumSamples;
            curNode.StdDev = prunedRTreeNode.StdDev;
            curNode.Mean = prunedRTreeNode.Mean;
            curNode.WeightSum = prunedRTreeNode.WeightSum;
            curNode.WeightedDistSum = prunedRTreeNode.WeightedDistSum;
            curNode.WeightedSquaredDistSum = prunedRTreeNode.WeightedSquaredDistSum;
            // The new index is the slot position, so NodeIndex matches array order.
            curNode.NodeIndex = currIndex;
            // The parent passed in is already in its slot, so the link points into the new array.
            curNode.Parent = parentNode;
            curNode.NodeLabel = prunedRTreeNode.NodeLabel;
            curNode.NodeLabelName = prunedRTreeNode.NodeLabelName;
            curNode.NodeDepth = depth;
            curNode.IsPruned = false;
            curNode.IsTerminalNode = prunedRTreeNode.IsTerminalNode;
            curNode.FeatureName = prunedRTreeNode.FeatureName;
            curNode.TotalWeight = prunedRTreeNode.TotalWeight;
            // The sample list and confidence array are shared with the old node, not copied.
            curNode.NodeSampleList = prunedRTreeNode.NodeSampleList;
            // The confidence array is shared with the old node as well.
            curNode.IntegratedConfidence = prunedRTreeNode.IntegratedConfidence;

            // The new arrays keep the old length, but only maxNumCategories entries are copied.
            curNode.Statistics = new int[prunedRTreeNode.Statistics.Length];
            for (int i = 0; i < this.maxNumCategories; i++)
            {
                curNode.Statistics[i] = prunedRTreeNode.Statistics[i];
            }

            curNode.WeightStats = new double[prunedRTreeNode.WeightStats.Length];
            for (int i = 0; i < this.maxNumCategories; i++)
            {
                curNode.WeightStats[i] = prunedRTreeNode.WeightStats[i];
            }

            // Split nodes keep their feature and threshold.
            if (!prunedRTreeNode.IsTerminalNode)
            {
                curNode.FeatureIndex = prunedRTreeNode.FeatureIndex;
                curNode.Threshold = prunedRTreeNode.Threshold;

                if (prunedRTreeNode.RightChild != null)
                {
                    // currIndex moves forward before each child, so the child takes the next free
                    // slot. After the right subtree returns, currIndex points at that subtree's
                    // last node.
                    currIndex++;
                    curNode.RightChild = rtreeNodes[currIndex];
                    curNode.RightChild.Parent = curNode;
                    curNode.RightChild.ParentIndex = curNode.NodeIndex;
                    curNode.RightChildIndex = currIndex;

                    copyFromPrunedRTree(curNode, prunedRTreeNode.RightChild, ref currIndex, depth + 1, ref maxDepth);
                }
                // The left child takes the slot after the whole right subtree.
                if (prunedRTreeNode.LeftChild != null)
                {
                    currIndex++;
                    curNode.LeftChild = rtreeNodes[currIndex];
                    curNode.LeftChild.Parent = curNode;
                    curNode.LeftChild.ParentIndex = curNode.NodeIndex;
                    curNode.LeftChildIndex = currIndex;
                    copyFromPrunedRTree(curNode, prunedRTreeNode.LeftChild, ref currIndex, depth + 1, ref maxDepth);
                }
            }
            else
            {
                // Leaves get FeatureIndex 0 and Threshold -1, and their links are cleared.
                curNode.FeatureIndex = 0;
                curNode.Threshold = -1.0;

                // Clearing the links drops the pruned children of collapsed splits from the new
                // structure.
                curNode.LeftChild = null;
                curNode.RightChild = null;
                // Only leaves update the maximum depth, since they are the deepest nodes on each
                // branch.
                if (depth > maxDepth) maxDepth = depth;
            }
            return true;
        }


        /// <summary>
        /// This writes an indented dump recursively, right child first, and adds the mean and
        /// deviation for split nodes.
        /// </summary>
        private void PrintRTreeNode(RTreeNode node, TextWriter output)
        {
            for (int i = 0; i < node.NodeDepth; i++)
                output.Write("   ");
            output.Write("[" + node.NodeDepth + "]"
             + "[" + node.NodeIndex + "]");
            node.ToWriter(output);
            // Children are printed only for split nodes, which must have both children.
            if (!node.IsTerminalNode)
            {
                output.WriteLine(" Mean= " + node.Mean + " StdDev= " + node.StdDev);
                PrintRTreeNode(node.RightChild, output);
                PrintRTreeNode(node.LeftChild, output);
            }
        }

        /// <summary>
        /// Writes preorder with the right child before the left. For two categories an extra 0
        /// column is added, so every leaf line has at least three counts.
        /// </summary>
        private bool writeRTreeNodeToTextFile(RTreeNode node, StreamWriter fStream)
        {
            // Every line starts with the node's depth and index.
            fStream.Write(node.NodeDepth.ToString() + " " + node.NodeIndex.ToString() + " ");
            if (node.IsTerminalNode)
            {
                // A leaf line holds depth, index, label and sample count, then one count per
                // category.
                fStream.Write(node.NodeLabel.ToString() + " " + node.NumSamples.ToString());
                for (int i = 0; i < maxNumCategories; i++)
                {
                    fStream.Write(" " + node.Statistics[i].ToString());
                }
                if (maxNumCategories == 2)
                {
                    fStream.Write(" 0");
                }
                fStream.Write("\n");
            }
            else
            {
                // A split line holds depth, index, -1, feature index, threshold, mean and
                // deviation. The -1 separates split lines from leaf lines, which hold a label in
                // that position.
                fStream.Write("-1 " + node.FeatureIndex.ToString() + " ");
                fStream.Write(node.Threshold.ToString() + " ");
                fStream.Write(node.Mean.ToString() + " " + node.StdDev.ToString() + "\n");
                // The right subtree is written before the left, so a reader rebuilding the tree
                // must expect that order.
                writeRTreeNodeToTextFile(node.RightChild, fStream);
                writeRTreeNodeToTextFile(node.LeftChild, fStream);
            }

            return true;
        }

        /// <summary>
        /// The children are flagged as pruned and kept linked, which is what allows recovery later.
        /// </summary>
        private bool convertToTerminalNode(int nodeIndex)
        {
            // Indices outside the active range report an error and return false.
            if ((nodeIndex < 0) || (nodeIndex >= numNodesInTree))
            {
                Msg.Error("Invalid node index (" + nodeIndex + ").");
                return false;
            }

            // Both children must exist and be terminal, so only splits directly above leaves can
            // be collapsed.
            if (!rtreeNodes[nodeIndex].LeftChild.IsTerminalNode || !rtreeNodes[nodeIndex].RightChild.IsTerminalNode)
            {
                Msg.Error("Failed to convert this node to a terminal node because at least\none of its child nodes is not a terminal node.");
                return false;
            }

            // The children are flagged as pruned but kept linked.
            rtreeNodes[nodeIndex].LeftChild.IsPruned = true;
            rtreeNodes[nodeIndex].RightChild.IsPruned = true;
            rtreeNodes[nodeIndex].IsTerminalNode  = true;

            return true;
        }

        private short getRuleTypeIndex(RuleType_e e)
        {
            if (e == RuleType_e.THRESHOLDING) return 19;
            else return 19;
        }
        private short getCriteriaTypeIndex(CriteriaType_e e)
        {
            if (e == CriteriaType_e.MAXIMUM_ENTROPY) return 0;
            else return 0;
        }

        /// <summary>
        /// This collects the indices of nodes that have no children, right subtree first. Collapsed
        /// splits keep their children, so the walk continues below them.
        /// </summary>
        private bool getSubTerminalNodes(RTreeNode currNode, ref ArrayList terminalNodes)
        {
            if ((currNode.LeftChild == null) && (currNode.RightChild == null))
            {
                // pruned node
                terminalNodes.Add(currNode.NodeIndex);
            }
            else
            {
                // the current node is not the pruned node so go to the lower nodes
                if (currNode.RightChild != null)
                {
                    // Right subtrees come before left, matching the file and table writers.
                    getSubTerminalNodes(currNode.RightChild, ref terminalNodes);
                }

                if (currNode.LeftChild != null)
                {
                    getSubTerminalNodes(currNode.LeftChild, ref terminalNodes);
                }
            }

            return true;
        }

        /// <summary>
        /// This counts the nodes flagged terminal among the active nodes. A collapsed split counts,
        /// and so do its pruned leaves, which stay flagged terminal.
        /// </summary>
        public int getNumTerminalNodes()
        {
            int numTerminalNodes = 0;
            for (int i = 0; i < numNodesInTree; i++)
            {
                if (rtreeNodes[i].IsTerminalNode)
                {
                    numTerminalNodes++;
                }
            }
            return numTerminalNodes;
        }
        /// <summary>
        /// Without pruning, the stored depth is returned; otherwise this is the depth of the
        /// deepest node not flagged pruned.
        /// </summary>
        public int getUpdatedTreeDepth()
        {
            if (NumPrunedNodes == 0)
            { return treeDepth; }

            // Collapsed splits are not flagged pruned, so their own depth still counts.
            int updatedTreeDepth = 0;
            for (int i = 0; i < numNodesInTree; i++)
            {
                if(!rtreeNodes[i].IsPruned)
                {
                    if (rtreeNodes[i].NodeDepth > updatedTreeDepth)
                    {updatedTreeDepth = rtreeNodes[i].NodeDepth;}
                }
            }
            return updatedTreeDepth;
        }
        /// <summary>
        /// This lists the distinct labels of nodes flagged terminal, in ascending order.
        /// </summary>
        private ArrayList getAllCategory()
        {
            ArrayList allCategoryList = new ArrayList();
            for (int i = 0; i < this.numNodesInTree; i++)
            {
                if (rtreeNodes[i].IsTerminalNode)
                {
                    if (!allCategoryList.Contains(rtreeNodes[i].NodeLabel))
                    {
                        allCategoryList.Add(rtreeNodes[i].NodeLabel);
                    }
                }
            }
            // ArrayList.Sort orders the boxed ints by value.
            allCategoryList.Sort();

            return allCategoryList;
        }


        protected void OnDataChanged(string s)
        {
        }

        /// <summary>
        /// This works like GetBranchNonterminalNodes but keeps leaves too. The list runs from the
        /// given node up to the root.
        /// </summary>
        public bool getAllNodesOnPath(int nodeIndex, ref ArrayList nonterminalNodes)
        {
            nonterminalNodes.Clear();

            RTreeNode node = rtreeNodes[nodeIndex];
            while (node.Parent != null)
            {
                // Every node on the path is added, whatever its terminal flag.
                nonterminalNodes.Add(node);
                node = node.Parent;
            }
            // For node 0 the loop adds nothing, so the root appears once.
            nonterminalNodes.Add(rtreeNodes[0]);

            return true;
        }
        #endregion

        #region SVRegulationTreeWrp에서 RTree로 convert하는 함수

        /// <summary>
        /// A child's depth is its parent's depth + 1 at link time, so this is only correct if each
        /// parent is processed before its children.
        /// </summary>
        private bool copyFromSVRegulationTree(SVRegulationTreeWrp rTree, RTreeDataSet theDataSet)
        {
            // One managed node is created per engine node before any links are made, so a link to
            // a later index finds its target.
            this.rtreeNodes = new RTreeNode[rTree.numNodesInTree];
            for (int i = 0; i < rTree.numNodesInTree; i++)
            {
                this.rtreeNodes[i] = new RTreeNode();
            }

            // The root's depth is set first; children take their depth from their parent when they
            // are linked.
            this.rtreeNodes[0].NodeDepth = 0;
            this.rtreeNodes[0].Parent = null;
            this.rtreeNodes[0].ParentIndex = -1;

            int tempInt = 0;
            int l, m, n;
            l = m = n = 0;
            int tempNumSamples = 0;

            double tempThreshold = 0;
            bool tempBool = true;
            // The active node count now equals the engine's count.
            this.numNodesInTree = rTree.numNodesInTree;

            // These buffers are refilled by the engine for each node and copied out before the
            // next call.
            int[] tempWeightIntArr = new int[this.maxNumCategories];
            double[] tempWeightDoubleArr = new double[this.maxNumCategories];

			double tempWeightSum = 0d;
			double tempTotalWeight = 0d;
			double tempMean = 0d;
			double tempStdDev = 0d;
			double tempWeightedDistSum = 0d;
			double tempWeightedSquaredDistSum = 0d;
			
            for (int i = 0; i < rTree.numNodesInTree; i++)
            {
                // The call returns the label in l, the feature index in m, the left child in n and
                // the right child in tempInt, along with the counts, weights and split statistics.
                tempBool = rTree.getNodeInfo(i, ref l, ref m, ref tempThreshold, ref n,
									 ref tempInt, ref tempNumSamples, tempWeightIntArr, tempWeightDoubleArr,
									 ref tempTotalWeight, ref tempMean, ref tempStdDev, ref tempWeightSum, 
									 ref tempWeightedDistSum, ref tempWeightedSquaredDistSum);

                // When the engine reports failure for a node, that node is left as a blank object.
                if (tempBool)
                {
					rtreeNodes[i].NodeLabel = l;
					// A negative label means none, and it gets an empty name.
					if(l >= 0)
					{ rtreeNodes[i].NodeLabelName = this.labelNames[l]; }
					else
					{ rtreeNodes[i].NodeLabelName = String.Empty; }
					// Leaves also take the engine's feature index and threshold, even though
					// nothing routes on them.
					rtreeNodes[i].FeatureIndex = m;
					rtreeNodes[i].Threshold = tempThreshold;
					rtreeNodes[i].TotalWeight = tempTotalWeight;
					rtreeNodes[i].Mean = tempMean;
					rtreeNodes[i].StdDev = tempStdDev;
					rtreeNodes[i].WeightSum = tempWeightSum;
					rtreeNodes[i].WeightedDistSum = tempWeightedDistSum;
					rtreeNodes[i].WeightedSquaredDistSum = tempWeightedSquaredDistSum;

					// Both child indices being -1 marks a leaf, which has no split feature to
					// name.
					if (!(n == -1 && tempInt == -1))
					{
						// The feature name comes from the data set's name column, so m must be a
						// valid feature index there.
						rtreeNodes[i].FeatureName = (String)theDataSet[RTreeDataSet.Index.NameOfFeature, m];
					}
					rtreeNodes[i].NodeIndex = i;

					// Each node gets its own arrays sized by maxNumCategories, which is at least
					// the data set's category count.
					rtreeNodes[i].Statistics = new int[this.maxNumCategories];
					rtreeNodes[i].WeightStats = new double[this.maxNumCategories];
					rtreeNodes[i].NumSamples = tempNumSamples;
					// l is reused as the loop counter after holding the label.
					for (l = 0; l < this.maxNumCategories; l++)
					{
						// The engine's count and weight buffers must hold maxNumCategories
						// entries.
						this.rtreeNodes[i].Statistics[l] = tempWeightIntArr[l];
						rtreeNodes[i].WeightStats[l] = tempWeightDoubleArr[l];
					}

					//rtreeNodes[i] convert
					if (tempInt != -1)
					{
						// Only nodes with a child are set to non-terminal here; leaves keep the
						// flag a new RTreeNode starts with.
						rtreeNodes[i].IsTerminalNode = false;
						this.rtreeNodes[i].RightChild = this.rtreeNodes[tempInt];
						// A child whose index is lower than its parent's would take a depth from a
						// parent not yet placed.
						this.rtreeNodes[i].RightChild.NodeDepth =
							this.rtreeNodes[i].NodeDepth + 1;
						this.rtreeNodes[i].RightChild.Parent = this.rtreeNodes[i];
						this.rtreeNodes[i].RightChildIndex = tempInt;
						this.rtreeNodes[i].RightChild.ParentIndex = i;

					}
					if (n != -1)
					{
						// Either child alone marks the node as a split.
						rtreeNodes[i].IsTerminalNode = false;
						this.rtreeNodes[i].LeftChild = this.rtreeNodes[n];
						this.rtreeNodes[i].LeftChild.NodeDepth =
							this.rtreeNodes[i].NodeDepth + 1;
						this.rtreeNodes[i].LeftChild.Parent = this.rtreeNodes[i];
						this.rtreeNodes[i].LeftChildIndex = n;
						this.rtreeNodes[i].LeftChild.ParentIndex = i;

					}
				}
            }
            return true;
        }

		/// <summary>
		/// Each node gets a row of maxNumCategories + 4 floats at its NodeIndex position. Leaves
		/// store their label and counts, and splits store -1 and then the feature, threshold, mean
		/// and standard deviation.
		/// </summary>
		public float[] GetTreeTable()
		{
			
			// Each row holds depth, index and a type value, then the counts or split values, so a
			// row is maxNumCategories + 4 floats wide.
			int tableWidth = maxNumCategories + 4;
			// Example: 3 categories and 5 nodes give rows of 7 floats and 35 floats in all.
			int tableEntries = tableWidth * NumNodesInTree;
			float[] rtreeTable = new float[tableEntries];
			// Rows are filled by NodeIndex. A row stays all zeros unless its node is reachable
			// from the root through split nodes.
			FillTreeTable(rtreeTable, tableWidth, RootNode, 0);

			return rtreeTable;
		}

		/// <summary>
		/// The depth here is counted by the recursion, starting at 0 for the root, rather than read
		/// from NodeDepth.
		/// </summary>
		protected void FillTreeTable(float[] rtreeTable, int tableWidth, RTreeNode node, int depth)
		{
			// Each node writes into its own row, at the offset given by its index.
			int index = tableWidth * node.NodeIndex;
			rtreeTable[index++] = (float)depth;
			rtreeTable[index++] = node.NodeIndex;
			if(node.IsTerminalNode)
			{
				// A leaf row holds the label, the sample count, and then one count per category.
				rtreeTable[index++] = node.NodeLabel;
				rtreeTable[index++] = node.NumSamples;
				for (int i = 0; i < this.maxNumCategories; i++)
				{ rtreeTable[index++] = node.Statistics[i]; }
			}
			else
			{
				// The value -1 marks a split row, which then holds the feature, threshold, mean
				// and deviation.
				rtreeTable[index++] = -1.0f;
				rtreeTable[index++] = node.FeatureIndex;
				rtreeTable[index++] = (float)node.Threshold;
				rtreeTable[index++] = (float)node.Mean;
				rtreeTable[index++] = (float)node.StdDev;

				// The right subtree is filled first, as in the text writer.
				FillTreeTable(rtreeTable, tableWidth, node.RightChild, depth+1);
				FillTreeTable(rtreeTable, tableWidth, node.LeftChild, depth+1);
			}

		}
		#endregion

		#endregion


		#region fields
		/// <summary>
		/// One logger is shared by every tree.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("RTree");

		/// <summary>
		/// This is the engine from the last build or path load. Initialize and Deserialize do not
		/// set it, so copied and deserialised trees hold null here.
		/// </summary>
		private SVRegulationTreeWrp svRTree;
		/// <summary>
		/// The version 1 stream header.
		/// </summary>
		private const string MagicString = "RTree";
		/// <summary>
		/// The version 2 header, which is the one Serialize writes; Deserialize accepts both.
		/// </summary>
		private const string MagicString2 = "RTree2";
		/// <summary>
		/// This holds the Field list used for FOV matching. Builds keep the caller's list by
		/// reference.
		/// </summary>
		private ArrayList trainingDataSource;
		private RTreeDataSet originalTrainingDataSet;
		/// <summary>
		/// This is written by ComputeErrorRate and serialised with the tree.
		/// </summary>
		private double currentErrorRate;
		private bool applyAsCrispyTreeFlag;
		/// <summary>
		/// This is written only by Deserialize.
		/// </summary>
		private bool deserializationOK = false;
		private bool treeHasBeenEdited = false;
		/// <summary>
		/// This is the active node count, which can be smaller than the array only in a
		/// deserialised tree.
		/// </summary>
		private int numNodesInTree;
		/// <summary>
		/// Index 0 is the root. Each parent has a lower index than its children wherever the soft
		/// evaluation needs it.
		/// </summary>
		private RTreeNode[] rtreeNodes = null;
		private bool treeReady = false;
		private double beta = 0.0;  // 0.0 ~ 1.0
		/// <summary>
		/// This is at least the data set's category count after a build.
		/// </summary>
		private int maxNumCategories;
		private RuleType_e ruleType = RuleType_e.THRESHOLDING;

		/// <summary>
		/// This names the two kinds of data source objects.
		/// </summary>
		public enum DataSourceType_e
		{
			DATA_SET_DATA_OBJECT,
			FEATURE_SET_DATA_OBJECT
		}

		/// <summary>
		/// Only THRESHOLDING is used as a default in this class.
		/// </summary>
		public enum RuleType_e
		{
			THRESHOLDING,
			FISHER_LINEAR,
			BAYES_QUADRATIC,
			OverlapAllMinimum
		}
		/// <summary>
		/// This is the depth of the deepest node, with the root at depth 0.
		/// </summary>
		private int treeDepth;
		/// <summary>
		/// This is the depth limit passed to the engine.
		/// </summary>
		private int maxTreeDepth;
		/// <summary>
		/// This is incremented by 2 per collapsed split and decremented by 2 per recovery.
		/// </summary>
		private int numPrunedNodes = 0;
		/// <summary>
		/// This set is shared with clones and replaced on deserialisation.
		/// </summary>
		private RTreeDataSet trainingDataSet;
		/// <summary>
		/// CriteriaTypeNum casts ints into this enum without checking the range.
		/// </summary>
		private CriteriaType_e criteriaType = CriteriaType_e.MAXIMUM_ENTROPY;
		/// <summary>
		/// This is the minimum sample count that Update passes when it rebuilds.
		/// </summary>
		private int expansionThreshold = 2;


		/// <summary>
		/// Builds default to MAXIMUM_ENTROPY.
		/// </summary>
		public enum CriteriaType_e
		{
			MAXIMUM_ENTROPY,
			MINIMUM_ERROR,
			Gini,
			CategoryOccurrences
		}

		// used for top level class labels and class names
		private int[] labels;
		/// <summary>
		/// This array is indexed by category and read for node label names and CSV headers.
		/// </summary>
		private string[] labelNames;

		// used for voting weight factors
		private bool applyWeightingFactors;
		/// <summary>
		/// This holds one factor per label, read only by ApplyRTreeOnDataSet.
		/// </summary>
		private double[] weightingFactors;

		/// <summary>
		/// This is a square table of true label by predicted label.
		/// </summary>
		private int[,] contingencyTable;
		/// <summary>
		/// At 0.5 the tree is evaluated crisply; see ApplyRTree.
		/// </summary>
		private double alpha = 0.5;
		/// <summary>
		/// This is the largest category count a build accepts, and the default for
		/// maxNumCategories.
		/// </summary>
		private const int TREE_MAX_LABEL = 300;
		/// <summary>
		/// This is 1/sqrt(2π), the normalising factor of the standard normal density.
		/// </summary>
		private const double ONE_OVER_SQRT_2_PI = 0.39894228;
		private const double DEPTH_PENALTY_FACTOR = 0.1;

		#endregion





    }
}
