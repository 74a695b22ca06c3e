/*
 * Displays a regulation tree model in a scrollable white panel and lets the user select, collapse,
 * prune and recover its nodes. Setting Model builds an RTreePlot and lays out node locations. The
 * inner panel's Paint handler then draws the tree, likelihood or rule-ranking view chosen by
 * plotType, and resizes that panel to the drawn extent so the outer control's AutoScroll can
 * scroll it. Mouse clicks and incoming data-link selections use the same routine to deselect and
 * select a node and its path and store the result in currSelectedNode; clicks also send the
 * selected terminal nodes' samples to a parallel coordinate plot and the object explorer. Most
 * pruning and recovery commands repaint and then call UpdateToolbar, which first enables every
 * context-menu item and then disables the ones that do not fit the current selection.
 */
namespace SVCell.CyriRex.Views
{
    using DevComponents.DotNetBar;
    using ValbeVio.MainGUI;
    using ValbeVio.MainGUI.DotNetBar;
    using ValbeVio.MainGUI.Utility;
    using ValbeVio.MainGUI.Views;
    using DravoNia.Imaging;
    using DravoNia.Mining.RTree.Objects;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Utility;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Listens to DataLinker events for the tree's training data set. The data constructor
    /// registers it, and both OnClosing and Dispose unregister it.
    /// </summary>
    [Spec(2654)]
    public class RTreePlotPanel : UserControl, IDataLinkListener
    {
        public event RTreeSelectionEventHandler DisplayMontageButtonClicked;

        /// <summary>
        /// When false, HandleDataSelected ignores incoming selections and SelectObjsInTreeView does
        /// nothing. The panel then neither reacts to selections nor pushes its own selection to the
        /// object explorer.
        /// </summary>
        public bool DataLinkListeningEnabled
        {
            get
            {
                return dataLinkListeningEnabled;
            }
            set
            {
                dataLinkListeningEnabled = value;
            }
        }

        public bool FocusLinkListeningEnabled
        {
            get
            {
                return focusLinkListeningEnabled;
            }
            set
            {
                focusLinkListeningEnabled = value;
            }
        }

        /// <summary>
        /// Handed to the data linker; the constructor points it at HandleDataSelected.
        /// </summary>
        public DataLinkEventHandler2 DataSelectionChangedHandler
        {
            get
            {
                return dataSelectionChangedHandler;
            }
        }

        public DataLinkEventHandler DataUpdatedHandler
        {
            get
            {
                return dataUpdatedHandler;
            }
        }

        public DataLinkEventHandler DataRemovedHandler
        {
            get
            {
                return dataRemovedHandler;
            }
        }

        public DataLinkEventHandler GVSelectionChangedHandler { get; private set; }

        /// <summary>
        /// Null while nothing is selected. A click on empty plot space clears it, and so does
        /// RemovePrunedNodes.
        /// </summary>
        public RTreeNode CurrentSelectedNode
        {
            get
            {
                return this.currSelectedNode;
            }
        }

        /// <summary>
        /// PruneChildNodes and AutoPrune set this to true and only RecoverAllNodes resets it.
        /// RecoverChildNodes and RemovePrunedNodes leave it unchanged.
        /// </summary>
        public bool TreeIsPruned
        {
            get
            {
                return this.treeIsPruned;
            }
        }

        public RTree RegulationTree
        {
            get
            {
                return rtree;
            }
        }

        public UserControl ContainerForm
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Target that node clicks feed through DisplayParallelCoordinatePlot(). While it is null,
        /// a click selects the node without updating any plot.
        /// </summary>
        public ParallelCoordinatePlotPanel ParallelCoordinatePlot
        {
            get
            {
                return parallelCoordinatePlot;
            }
            set
            {
                parallelCoordinatePlot = value;
            }
        }

        /// <summary>
        /// See <see cref="IModelView.Model"/>.
        /// </summary>
        public IModel Model
        {
            get
            {
                return this.rtree;
            }

            // A value that is not an RTree leaves rtree null. A new RTreePlot is built only for a
            // real tree.
            set
            {
                this.rtree = value as RTree;
                if (this.rtree != null)
                {
                    // GetLabelColors reads labelTemplate, so the template must be assigned before
                    // Model for its colors to be used; the two-argument constructor keeps this
                    // order.
                    this.rtreePlot = new RTreePlot(this.rtree, this.GetLabelColors());
                }

                // UpdateView lays out the nodes and sets rtreeReady. The Paint handler draws
                // nothing until that has happened.
                this.UpdateView();
            }
        }

        /// <summary>
        /// See <see cref="IModelView.ReadOnly"/>.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }

            set
            {
                readOnly = value;
            }
        }

        private RTree rtree;
        private RTreePlot rtreePlot;
        /// <summary>
        /// False until UpdateView has run once. Paint, DisplayTree, DisplayContingencyTable and
        /// ComputeLikelihood check it before drawing or computing.
        /// </summary>
        private bool rtreeReady;
        /// <summary>
        /// Selects which plot the Paint handler draws; it defaults to RTREE, the first enum member.
        /// </summary>
        private PlotType_e plotType;
        /// <summary>
        /// Built on first request by getClassificationResultTable and reused afterwards;
        /// updateClassifiedResultInTable rewrites only its Classified column.
        /// </summary>
        private DataTable classificationResultTable;
        private LabelTemplate labelTemplate;
        private int numRulaRankingLayers;
        private double[] confidenceParameters;
        private double[] reliabilityParameters;
        private ParallelCoordinatePlotPanel parallelCoordinatePlot;
        protected bool focusLinkListeningEnabled;
        protected DataLinkEventHandler2 dataSelectionChangedHandler;
        protected DataLinkEventHandler dataUpdatedHandler;
        protected DataLinkEventHandler dataRemovedHandler;
        protected bool readOnly;
        /// <summary>
        /// Mirrors the node that is drawn as selected. Every path that changes it also redraws the
        /// old and new highlight, or repaints the whole panel.
        /// </summary>
        private RTreeNode currSelectedNode;
        private bool treeIsPruned;
        private IContainer components;
        /// <summary>
        /// The drawing surface. Paint sets its size to the plot extent so the outer control scrolls
        /// over it.
        /// </summary>
        private Panel rtreePlotPanel1;
        private ToolBarAndMenuManager toolBarAndMenuManager = ToolBarAndMenuManager.Instance;
        /// <summary>
        /// Record the last painted plot size plus a 10-pixel margin.
        /// </summary>
        private int bitmapWidth = 100;
        private int bitmapHeight = 100;
        private double penaltyBeta = 1.0;
        internal static LogMessenger Msg = new LogMessenger("RTreePlotPanel");
        /// <summary>
        /// Starts true, so a new panel reacts to data-link selections immediately.
        /// </summary>
        protected bool dataLinkListeningEnabled = true;

        // plot type
        public enum PlotType_e
        {
            RTREE,
            LIKELIHOOD,
            RULE_RANKING,
        };

        /// <summary>
        /// Builds the panel without a model. UpdateView uses rtreePlot, so it must not run until
        /// Model has been given a tree.
        /// </summary>
        public RTreePlotPanel()
        {
            this.InitializeComponent();
            this.rtreePlotPanel1.Paint += this.rtreePlotPanel1_Paint;
            this.confidenceParameters = new double[4];
            this.reliabilityParameters = new double[4];
            // Selection events from the linker are routed to HandleDataSelected.
            this.dataSelectionChangedHandler = this.HandleDataSelected;
            this.dataRemovedHandler = this.HandleDataRemoved;
        }

        /// <summary>
        /// data must be non-null, because its TrainingDataSet is registered with the DataLinker at
        /// the end.
        /// </summary>
        public RTreePlotPanel(RTree data, LabelTemplate theLabelTemplate)
            : this()
        {
            // Set before Model so that GetLabelColors can take the colors from this template.
            this.labelTemplate = theLabelTemplate;
            this.Model = data;

            this.confidenceParameters = new double[4];
            this.reliabilityParameters = new double[4];

            // The panel registers for data link events on the training data set. Dispose removes
            // it again.
            DataLinker.Instance.AddListener(this, data.TrainingDataSet);
        }

        /// <summary>
        /// See <see cref="IModelView.UpdateModel"/>.
        /// </summary>
        public void UpdateModel()
        {
        }

        /// <summary>
        /// Gathers the terminal nodes below the selected node, then maps every sample index in
        /// their NodeSampleList to that training sample's ObjectID. For example, two terminal nodes
        /// holding 3 and 2 samples give 5 IDs in node order. currSelectedNode must be non-null; the
        /// mouse handler only calls this when a node is selected.
        /// </summary>
        public Guid[] GetSelectedTerminalNodeIDs()
        {
            System.Collections.ArrayList selectedIndexList = new System.Collections.ArrayList();
            this.rtree.GetSelectedTerminalNodes(this.currSelectedNode.NodeIndex, ref selectedIndexList);

            var idsList = new System.Collections.ArrayList();
            for (int i = 0; i < selectedIndexList.Count; i++)
            {
                int selectedNodeIndex = (int)selectedIndexList[i];

                for (int j = 0; j < this.rtree[selectedNodeIndex].NodeSampleList.Count; j++)
                {
                    int idx = (int)this.rtree[selectedNodeIndex].NodeSampleList[j];
                    idsList.Add(this.rtree.TrainingDataSet[idx].ObjectID);
                }
            }

            return (Guid[])idsList.ToArray(typeof(Guid));
        }

        /// <summary>
        /// Scans every training sample and keeps the ObjectIDs whose ClassifiedCategory equals
        /// categoryIndex. It returns an empty array when no sample matches.
        /// </summary>
        public Guid[] GetDataSampleOfCategory(int categoryIndex)
        {
            ArrayList sampleIDList = new ArrayList();
            for (int i = 0; i < this.rtree.TrainingDataSet.NumSamples; ++i)
            {
                if (this.rtree.TrainingDataSet[i].ClassifiedCategory == categoryIndex)
                {
                    sampleIDList.Add(this.rtree.TrainingDataSet[i].ObjectID);
                }
            }

            return (Guid[])sampleIDList.ToArray(typeof(Guid));
        }

        /// <summary>
        /// See <see cref="IModelView.UpdateView"/>.
        /// </summary>
        public void UpdateView()
        {
            // Recomputes every node location. The width and height outputs are discarded here,
            // because Paint sizes the panel.
            RTree rtree = this.Model as RTree;

            int width = 0;
            int height = 0;
            this.rtreePlot.SetTreeNodePlotLocations(25, 50, ref width, ref height);
            this.rtreeReady = true;

            // Refresh repaints synchronously, so the new layout is drawn before this returns.
            this.Text = "Regulation Tree - " + rtree.Name;
            this.Refresh();
        }

        /// <summary>
        /// See <see cref="IModelView.UpdateData"/>.
        /// </summary>
        public void UpdateData()
        {
        }

        /// <summary>
        /// Returns false only when no node is selected. Otherwise it returns true even when the
        /// tree reports no change, in which case it skips the repaint but still marks the tree as
        /// pruned.
        /// </summary>
        public bool PruneChildNodes()
        {
            if (this.currSelectedNode == null)
            {
                return false;
            }

            if (this.rtree.PruneRTreeNode(currSelectedNode.NodeIndex, true))
            {
                this.Refresh();
            }

            this.treeIsPruned = true;

            UpdateToolbar();

            return true;
        }

        /// <summary>
        /// Reports success without doing anything while no plot is attached. Otherwise it forwards
        /// to the overload, which can still return false when no node is selected.
        /// </summary>
        public bool DisplayParallelCoordinatePlot()
        {
            if (this.parallelCoordinatePlot == null)
            {
                return true;
            }

            return this.DisplayParallelCoordinatePlot(parallelCoordinatePlot);
        }

        /// <summary>
        /// Stores the given plot as the target for later clicks. It sends that plot the selected
        /// node's terminal nodes and the nonterminal nodes of its branch, together with the
        /// training set and labels. The data source is set before the node data.
        /// </summary>
        public bool DisplayParallelCoordinatePlot(ParallelCoordinatePlotPanel theParallelCoordinatePlot)
        {
            if (theParallelCoordinatePlot == null)
            {
                return false;
            }

            if (this.currSelectedNode == null)
            {
                return false;
            }

            this.parallelCoordinatePlot = theParallelCoordinatePlot;

            ArrayList nodesToPlot = new ArrayList();
            this.rtree.GetSelectedTerminalNodes(currSelectedNode.NodeIndex, ref nodesToPlot);

            ArrayList branchNonterminalNodes = new ArrayList();
            this.rtree.GetBranchNonterminalNodes(currSelectedNode.NodeIndex, ref branchNonterminalNodes);

            theParallelCoordinatePlot.InitializeDataSource(this.rtree.TrainingDataSet, labelTemplate);
            theParallelCoordinatePlot.InitializeData(this.rtree, this.currSelectedNode, nodesToPlot, branchNonterminalNodes, this.rtree.Labels);

            return true;
        }

        /// <summary>
        /// Same pattern as PruneChildNodes: false only without a selection, and a repaint only when
        /// the tree reports a change. treeIsPruned is not touched.
        /// </summary>
        public bool RecoverChildNodes()
        {
            if (this.currSelectedNode == null)
            {
                return false;
            }

            if (rtree.RecoverChildNodes(currSelectedNode.NodeIndex, true))
            {
                this.Refresh();
            }

            UpdateToolbar();

            return true;
        }

        /// <summary>
        /// Unlike RecoverChildNodes, the tree call takes no second argument here. Otherwise the
        /// selection check, the conditional repaint and the toolbar update are the same.
        /// </summary>
        public bool RecoverAllSubNodes()
        {
            if (this.currSelectedNode == null)
            {
                return false;
            }

            if (rtree.RecoverAllSubNodes(currSelectedNode.NodeIndex))
            {
                this.Refresh();
            }

            UpdateToolbar();

            return true;
        }

        /// <summary>
        /// Works on the whole tree, so no selection is needed. UpdateToolbar reads NumPrunedNodes
        /// from the tree rather than treeIsPruned, so the flag being set after it has no effect on
        /// the menu.
        /// </summary>
        public bool AutoPrune()
        {
            if (this.rtree.AutoPrune())
            {
                this.Refresh();
            }

            UpdateToolbar();

            this.treeIsPruned = true;

            return true;
        }

        /// <summary>
        /// When nodes are removed, the selection is dropped and a fresh RTreePlot is built and laid
        /// out, because the old plot was built for the previous node set and is indexed by
        /// NodeIndex. When nothing is removed, nothing is redrawn and the toolbar is not updated.
        /// </summary>
        public bool RemovePrunedNodes()
        {
            if (this.rtree.RemovePrunedNodes())
            {
                currSelectedNode = null;

                // Reset nodes' locations in tree.
                int width = 0;
                int height = 0;

                this.rtreePlot = new RTreePlot(this.rtree, this.GetLabelColors());
                this.rtreePlot.SetTreeNodePlotLocations(25, 50, ref width, ref height);

                this.Refresh();

                this.UpdateToolbar();
            }

            return true;
        }

        /// <summary>
        /// Clears treeIsPruned whatever the tree reports.
        /// </summary>
        public bool RecoverAllNodes()
        {
            if (this.rtree.RecoverAllNodes())
            {
                this.Refresh();
            }

            this.treeIsPruned = false;

            UpdateToolbar();

            return true;
        }

        /// <summary>
        /// Switches back to the tree drawing once a tree is ready. Both toolbar branches end in
        /// UpdateToolbar, because InitializeToolbar only forwards to it.
        /// </summary>
        public bool DisplayTree()
        {
            if (this.rtreeReady)
            {
                this.plotType = PlotType_e.RTREE;
                this.Refresh();
            }

            if (currSelectedNode == null)
            {
                InitializeToolbar();
            }
            else
            {
                UpdateToolbar();
            }

            return true;
        }

        /// <summary>
        /// Always returns true, whether or not a tree is ready.
        /// </summary>
        public bool DisplayContingencyTable()
        {
            if (this.rtreeReady)
            {
                displayContingencyTableForm();
            }

            InitializeToolbar();

            return true;
        }

        /// <summary>
        /// Opens a modal dialog listing rtree.LabelNames. The node label changes only when the user
        /// confirms and the tree accepts the new category. The method returns true even when the
        /// dialog is cancelled.
        /// </summary>
        public bool ChangeNodeCategory()
        {
            if (this.currSelectedNode == null)
            {
                return false;
            }

            NewCategoryDialog newCategoryDialog = new NewCategoryDialog();
            newCategoryDialog.initNewCategoryDialog(this.rtree.LabelNames);
            newCategoryDialog.ShowDialog(this);

            if (newCategoryDialog.IsOK)
            {
                int newCategory = newCategoryDialog.SelectedCategory;

                if (this.rtree.ChangeNodeLabel(this.currSelectedNode.NodeIndex, newCategory))
                {
                    this.Refresh();
                }
            }

            return true;
        }

        /// <summary>
        /// Computes likelihoods on the tree before switching to the LIKELIHOOD view. In that view
        /// node clicks are ignored and only the context menu opens.
        /// </summary>
        public bool ComputeLikelihood()
        {
            if (this.rtreeReady)
            {
                this.rtree.ComputeLikelihood(0);

                this.plotType = PlotType_e.LIKELIHOOD;
                this.Refresh();
            }

            this.InitializeToolbar();

            return true;
        }

        /// <summary>
        /// Works in two phases: ReactivateAllToolbar enables every item, then this method disables
        /// what does not apply. Example: a terminal node with no children and no pruned nodes in
        /// the tree ends with PruneChildNodes, RecoverChildNodes, RecoverAllSubNodes,
        /// RemovePrunedNodes and RecoverPrunedNodes disabled and TerminalNodeRuleRanking enabled;
        /// FindRuleRank is enabled only in RULE_RANKING mode. Any exception while looking up or
        /// setting items makes it return false and can leave the items partly updated.
        /// </summary>
        public bool UpdateToolbar()
        {
            if (!this.ReactivateAllToolbar())
            {
                return false;
            }

            try
            {
                BaseItem item = ToolBarAndMenuManager.Instance.GetContextMenu("RTreeContextMenu");

                // Enable/disable menu items depending on current situation.
                if (this.currSelectedNode == null)
                {
                    // If no node is selected, all other options except rank all rules should be disabled.
                    item.SubItems["DisplayNodeSamples#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["ChangeNodeLabel#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["PruneChildNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["TerminalNodeRuleRanking#Enable:i#Handle:i"].Enabled = false;
                }
                else if (this.currSelectedNode.IsTerminalNode)
                {
                    // Terminal node selected, pruning should be disabled.
                    item.SubItems["PruneChildNodes#Enable:i#Handle:i"].Enabled = false;

                    // A child node is not pruned, recovery should be disabled.
                    if ((this.currSelectedNode.LeftChild != null && !this.currSelectedNode.LeftChild.IsPruned) || (this.currSelectedNode.RightChild != null && !this.currSelectedNode.RightChild.IsPruned))
                    {
                        item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = false;
                        item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = false;
                    }

                    // No child node.
                    if (this.currSelectedNode.LeftChild == null && this.currSelectedNode.RightChild == null)
                    {
                        item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = false;
                        item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = false;
                    }

                    // Terminal node, enable rule ranking.
                    item.SubItems["TerminalNodeRuleRanking#Enable:i#Handle:i"].Enabled = true;
                }
                else
                {
                    // Non-terminal node is selected, terminal related option should be disabled.
                    item.SubItems["PruneChildNodes#Enable:i#Handle:i"].Enabled = true;
                    item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["TerminalNodeRuleRanking#Enable:i#Handle:i"].Enabled = false;
                }

                // Rule ranking.
                if (this.plotType == PlotType_e.RULE_RANKING)
                {
                    // FindRuleRank is set explicitly in both branches, because
                    // ReactivateAllToolbar does not touch it.
                    item.SubItems["FindRuleRank#Enable:i#Handle:i"].Enabled = true;
                }
                else
                {
                    item.SubItems["FindRuleRank#Enable:i#Handle:i"].Enabled = false;
                }

                // Make sense only if there are pruned nodes.
                if (this.rtree.NumPrunedNodes == 0)
                {
                    item.SubItems["RemovePrunedNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverPrunedNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = false;
                    item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards to the tree without repainting or updating the toolbar.
        /// </summary>
        public bool ChangeDataSampleLabel(int sampleID, int newLabel)
        {
            return this.rtree.ChangeDataSampleLabel(sampleID, newLabel);
        }

        public bool ChangeDataSampleWeight(int sampleID, double newWeight)
        {
            return this.rtree.ChangeDataSampleWeight(sampleID, newWeight);
        }

        public bool updateRTreeErrorRate()
        {
            this.Refresh();
            this.rtree.UpdateErrorRate();

            return true;
        }

        /// <summary>
        /// Recomputes the error rate and rewrites the Classified column of the cached table. When
        /// the table has not been built yet, the helper leaves it alone, and the method returns
        /// true either way.
        /// </summary>
        public bool updateContingencyTableForm()
        {
            this.Refresh();
            this.rtree.UpdateErrorRate();


            this.updateClassifiedResultInTable(this.rtree.TrainingDataSet, this.classificationResultTable);

            return true;
        }

        internal bool displayContingencyTableForm()
        {
            return true;
        }

        /// <summary>
        /// Rows are matched to samples by position. A null argument or a row count different from
        /// the sample count returns false and changes nothing.
        /// </summary>
        private bool updateClassifiedResultInTable(RTreeDataSet inputDataSet, DataTable table)
        {
            if (inputDataSet == null || table == null || inputDataSet.NumSamples != table.Rows.Count)
            {
                return false;
            }

            for (int i = 0; i < inputDataSet.NumSamples; i++)
            {
                table.Rows[i]["Classified"] = this.rtree.LabelNames[inputDataSet[i].ClassifiedCategory];
            }

            return true;
        }

        /// <summary>
        /// Returns the cached table, building it from the tree's training data set on first use.
        /// </summary>
        private DataTable getClassificationResultTable(RTreeDataSet inputDataSet)
        {
            this.getClassificationResultTable(this.rtree.TrainingDataSet, ref this.classificationResultTable);

            return this.classificationResultTable;
        }

        /// <summary>
        /// Builds the table only when outputTable is null. An existing table is returned unchanged,
        /// even if the data set has changed since it was built.
        /// </summary>
        private DataTable getClassificationResultTable(RTreeDataSet inputDataSet, ref DataTable outputTable)
        {
            if (outputTable == null)
            {
                // Create a new table
                outputTable = new DataTable("Classification Result");

                // Create sample ID column
                DataColumn theSampleIDColumn = null;
                theSampleIDColumn = new DataColumn("Sample ID", typeof(int));
                outputTable.Columns.Add(theSampleIDColumn);

                // Create Label column
                DataColumn theLabelColumn = null;
                theLabelColumn = new DataColumn("Label", typeof(string));
                outputTable.Columns.Add(theLabelColumn);

                // Create Classified column
                DataColumn classifiedColumn = null;
                classifiedColumn = new DataColumn("Classified", typeof(string));
                outputTable.Columns.Add(classifiedColumn);

                // Create Weight column
                DataColumn theWeightColumn = null;
                theWeightColumn = new DataColumn("Weight", typeof(double));
                outputTable.Columns.Add(theWeightColumn);

                // Create T-Node column
                DataColumn theNodeColumn = null;
                theNodeColumn = new DataColumn("T-Node", typeof(int));
                outputTable.Columns.Add(theNodeColumn);

                int theSampleLabel = 0;
                int theSampleClassifiedLabel = 0;
                int theSampleNode = 0;
                double theSampleWeight = 0;

                inputDataSet.getDataSampleInfo(0, ref theSampleLabel, ref theSampleWeight, ref theSampleClassifiedLabel, ref theSampleNode);

                for (int i = 0; i < inputDataSet.NumSamples; i++)
                {
                    DataRow curRow = outputTable.NewRow();
                    // Sample ID is the sample's position in the data set, which also ties each row
                    // to its sample in updateClassifiedResultInTable.
                    curRow["Sample ID"] = i;

                    inputDataSet.getDataSampleInfo(i, ref theSampleLabel, ref theSampleWeight, ref theSampleClassifiedLabel, ref theSampleNode);

                    curRow["Label"] = this.rtree.LabelNames[theSampleLabel];
                    curRow["Weight"] = theSampleWeight;
                    curRow["T-Node"] = theSampleNode;
                    // A misclassified sample gets a trailing " *". Example: with LabelNames
                    // {"A","B","C"}, label 1 and classified 2 give Label "B" and Classified "C *".
                    if (theSampleLabel == theSampleClassifiedLabel)
                    {
                        curRow["Classified"] = this.rtree.LabelNames[theSampleClassifiedLabel];
                    }
                    else
                    {
                        curRow["Classified"] = this.rtree.LabelNames[theSampleClassifiedLabel] + " *";
                    }

                    outputTable.Rows.Add(curRow);
                }
            }

            return outputTable;
        }

        /// <summary>
        /// Returns the file name without directory or extension, prefixed with two spaces. Example:
        /// "C:\data\run1.csv" gives "  run1".
        /// </summary>
        private string getFileNameWithoutExtension(string thePath)
        {
            string path = thePath;

            path.Replace('/', '\\');

            return "  " + Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Reactivate all context menu to display all items.
        /// </summary>
        /// <returns>
        /// Reactivate all context menu to display all items.
        /// </returns>
        private bool ReactivateAllToolbar()
        {
            try
            {
                BaseItem item = ToolBarAndMenuManager.Instance.GetContextMenu("RTreeContextMenu");

                item.SubItems["DisplayTree#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["DisplayAllSamples#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["ComputeLikelihood#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RankAllRules#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["DisplayContingencyTable#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["AutoPrune#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RemovePrunedNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RecoverPrunedNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["DisplayNodeSamples#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["ChangeNodeLabel#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["PruneChildNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RecoverChildNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["RecoverAllSubNodes#Enable:i#Handle:i"].Enabled = true;
                item.SubItems["TerminalNodeRuleRanking#Enable:i#Handle:i"].Enabled = true;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void InitializeToolbar()
        {
            this.UpdateToolbar();
        }

        /// <summary>
        /// Uses the template's label colors in label order, or a fixed palette of 21 colors when
        /// there is no template or it has no labels. Every template label must be an ObjectLabel,
        /// because a failed cast yields null and reading its Color throws.
        /// </summary>
        private Color[] GetLabelColors()
        {
            Color[] colors;

            if (this.labelTemplate == null || this.labelTemplate.Labels.Count == 0)
            {
                colors = new Color[] { Color.Gold, Color.Aqua, Color.Plum, Color.LightCoral, Color.Tan, Color.LightGreen, Color.LightPink, Color.LimeGreen, 
                                        Color.Purple, Color.SteelBlue, Color.Orange, Color.Blue, Color.Gray, Color.Green, Color.Pink, Color.LightGoldenrodYellow, 
                                        Color.Salmon, Color.Peru, Color.Navy, Color.SeaGreen, Color.DarkRed};
                return colors;
            }

            colors = new Color[this.labelTemplate.Labels.Count];
            for (int i = 0; i < this.labelTemplate.Labels.Count; i++)
            {
                colors[i] = (this.labelTemplate.Labels[i] as ObjectLabel).Color;
            }

            return colors;
        }

        /// <summary>
        /// Redraws the whole plot for the current mode. The selection overlay is drawn again
        /// afterwards so that it survives any repaint.
        /// </summary>
        private void rtreePlotPanel1_Paint(object sender, PaintEventArgs e)
        {
            if (!this.rtreeReady)
            {
                return;
            }

            int width = 0;
            int height = 0;

            switch (this.plotType)
            {
                case PlotType_e.RTREE:
                    {
                        this.rtreePlot.PlotRTree(e.Graphics, ref width, ref height);

                        if (this.currSelectedNode != null)
                        {
                            this.displayNodePath(e.Graphics, this.currSelectedNode, true);
                            this.rtreePlot[this.currSelectedNode.NodeIndex].PlotAsSelected(e.Graphics, this.currSelectedNode);
                        }

                        break;
                    }

                case PlotType_e.LIKELIHOOD:
                    {
                        this.rtreePlot.PlotLikehood(e.Graphics, ref width, ref height);
                        break;
                    }

                case PlotType_e.RULE_RANKING:
                    {
                        this.rtreePlot.PlotRuleRanking(e.Graphics, ref width, ref height);

                        if (this.currSelectedNode != null)
                        {
                            this.displayNodePath(e.Graphics, this.currSelectedNode, true);
                            this.rtreePlot[this.currSelectedNode.NodeIndex].PlotAsSelected(e.Graphics, this.currSelectedNode);
                        }

                        break;
                    }
            }

            // The panel grows to the plot extent plus a 10-pixel margin. For example, a 400x300
            // drawing gives a 410x310 panel, which the outer AutoScroll control then scrolls.
            this.rtreePlotPanel1.Width = width + 10;
            this.rtreePlotPanel1.Height = height + 10;
            this.bitmapWidth = width + 10;
            this.bitmapHeight = height + 10;
        }

        /// <summary>
        /// Select the given Objects in TreeView1.
        /// This will not broadcast anything.
        /// </summary>
        /// <param name="ids">
        /// The objs to select
        /// </param>
        private void SelectObjsInTreeView(Guid[] ids)
        {
            if (!this.dataLinkListeningEnabled)
            {
                return;
            }

            if (ids == null)
            {
                MainForm.Instance.SVCellObjectExplorer.SelectedObject = null;
                return;
            }

            Feature[] objs = (Feature[])ObjectManager.Instance.GetObjects(typeof(Feature), ids);

            var selObjs = new List<Feature>(objs.Length);

            foreach (var obj in objs)
            {
                if (obj == null)
                {
                    continue;
                }

                if (obj.Predecessor == null)
                {
                    selObjs.Add(obj);
                }
                else if (!selObjs.Contains(obj.TrajectoryHead))
                {
                    selObjs.Add(obj.TrajectoryHead);
                }
            }

            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.ReplaceSelection(selObjs);
        }

        /// <summary>
        /// Handles node clicks only in RTREE and RULE_RANKING mode. In other modes a right click
        /// just opens the context menu.
        /// </summary>
        private void rtreePlotPanel1_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.plotType == PlotType_e.RTREE || this.plotType == PlotType_e.RULE_RANKING)
            {
                // Mouse clicked a node.
                using (var rtreeDrawingContext = this.rtreePlotPanel1.CreateGraphics())
                {
                    RTreeNode newSelectedNode = null;
                    bool collapseBtnSelected = false;
                    // A miss clears the highlight and the selection, updates the toolbar before
                    // any context menu opens, and clears the explorer selection. When the click
                    // falls on a category area, that category's samples are then selected instead.
                    if (!this.rtreePlot.GetSelectedNode(e.X, e.Y, ref newSelectedNode, ref collapseBtnSelected))
                    {
                        // No node is selected, clear drawing and selection, disable all
                        // functions that rely on currently selected node.
                        if (this.currSelectedNode != null)
                        {
                            this.rtreePlot[this.currSelectedNode.NodeIndex].PlotAsDeselected(rtreeDrawingContext, this.currSelectedNode);
                            this.displayNodePath(rtreeDrawingContext, this.currSelectedNode, false);
                        }

                        this.currSelectedNode = null;

                        if (e.Button == MouseButtons.Right && !this.ReadOnly)
                        {
                            this.UpdateToolbar();
                            this.toolBarAndMenuManager.ShowContextMenu("RTreeContextMenu");
                        }

                        this.UpdateToolbar();

                        this.SelectObjsInTreeView(null);

                        int categoryIndex = 0;
                        if (this.rtreePlot.GetSelectedCategory(e.X, e.Y, ref categoryIndex))
                        {
                            this.SelectObjsInTreeView(this.GetDataSampleOfCategory(categoryIndex));
                        }

                        return;
                    }

                    // Toggle collapse state if the newly selected one is nonterminal.
                    if (collapseBtnSelected && !newSelectedNode.IsTerminalNode)
                    {
                        if (this.rtreePlot[newSelectedNode.NodeIndex].Collapsed)
                        {
                            this.rtreePlot[newSelectedNode.NodeIndex].Collapsed = false;
                        }
                        else
                        {
                            this.rtreePlot[newSelectedNode.NodeIndex].Collapsed = true;
                        }

                        this.currSelectedNode = newSelectedNode;
                        this.rtreePlot.SetAllNodesInvisible();
                        this.UpdateView();

                        return;
                    }

                    // Mark newly selected node to selected.
                    if (this.currSelectedNode == null)
                    {
                        this.rtreePlot[newSelectedNode.NodeIndex].PlotAsSelected(rtreeDrawingContext, newSelectedNode);
                        this.displayNodePath(rtreeDrawingContext, newSelectedNode, true);
                        this.currSelectedNode = newSelectedNode;

                        this.DisplayParallelCoordinatePlot();
                    }
                    else if (newSelectedNode.NodeIndex != this.currSelectedNode.NodeIndex)
                    {
                        this.rtreePlot[this.currSelectedNode.NodeIndex].PlotAsDeselected(rtreeDrawingContext, this.currSelectedNode);
                        this.displayNodePath(rtreeDrawingContext, this.currSelectedNode, false);
                        this.rtreePlot[newSelectedNode.NodeIndex].PlotAsSelected(rtreeDrawingContext, newSelectedNode);
                        this.displayNodePath(rtreeDrawingContext, newSelectedNode, true);
                        this.currSelectedNode = newSelectedNode;

                        this.DisplayParallelCoordinatePlot();
                    }

                    if (e.Button == MouseButtons.Right && !this.ReadOnly)
                    {
                        this.UpdateToolbar();
                        this.toolBarAndMenuManager.ShowContextMenu("RTreeContextMenu");
                    }
                }
            }
            else
            {
                // RIGHT
                if (e.Button == MouseButtons.Right && !this.ReadOnly)
                {
                    this.toolBarAndMenuManager.ShowContextMenu("RTreeContextMenu");
                }
            }

            // Runs for every handled click that is not returned early. In non-tree modes a node
            // selected earlier still sends its terminal samples to the explorer.
            this.UpdateToolbar();

            if (this.currSelectedNode != null)
            {
                this.SelectObjsInTreeView(this.GetSelectedTerminalNodeIDs());
            }
        }

        /// <summary>
        /// Does the same drawing as a click and also scrolls to the node, but it neither updates
        /// the parallel plot nor the toolbar. Indices at or beyond NumNodesInTree are rejected, and
        /// scrolling only happens when the selection actually changes.
        /// </summary>
        public bool selectATreeNode(int nodeIndex)
        {
            if (nodeIndex >= this.rtree.NumNodesInTree)
            {
                return false;
            }

            RTreeNode newSelectedNode = this.rtree[nodeIndex];

            using (Graphics rtreeDrawingContext = this.rtreePlotPanel1.CreateGraphics())
            {
                if (this.currSelectedNode == null)
                {
                    this.rtreePlot[newSelectedNode.NodeIndex].PlotAsSelected(rtreeDrawingContext, newSelectedNode);
                    this.displayNodePath(rtreeDrawingContext, newSelectedNode, true);
                    this.currSelectedNode = newSelectedNode;

                    this.setScrollPosition(this.rtreePlot[this.currSelectedNode.NodeIndex].NodeLocation);
                }
                else if (newSelectedNode.NodeIndex != this.currSelectedNode.NodeIndex)
                {
                    this.rtreePlot[this.currSelectedNode.NodeIndex].PlotAsDeselected(rtreeDrawingContext, this.currSelectedNode);
                    this.displayNodePath(rtreeDrawingContext, this.currSelectedNode, false);
                    this.rtreePlot[newSelectedNode.NodeIndex].PlotAsSelected(rtreeDrawingContext, newSelectedNode);
                    this.displayNodePath(rtreeDrawingContext, newSelectedNode, true);
                    this.currSelectedNode = newSelectedNode;

                    this.setScrollPosition(this.rtreePlot[this.currSelectedNode.NodeIndex].NodeLocation);
                }
            }

            return true;
        }

        /// <summary>
        /// Scrolls vertically so that the view starts 50 pixels above the node, clamped at the top.
        /// Example: a node at Y=120 scrolls to 70, and a node at Y=30 scrolls to 0.
        /// </summary>
        private bool setScrollPosition(Point viewPoint)
        {
            int posY = viewPoint.Y;
            if (posY - 50 < 0)
            {
                posY = 0;
            }
            else
            {
                posY = posY - 50;
            }

            this.AutoScrollPosition = new Point(0, posY);

            return true;
        }

        /// <summary>
        /// Draws the links from each node on the path to its parent. The root passes a null parent
        /// plot.
        /// </summary>
        private bool displayNodePath(Graphics g, RTreeNode selectedNode, bool option)
        {
            ArrayList pathInfo = new ArrayList();

            this.rtree.getAllNodesOnPath(selectedNode.NodeIndex, ref pathInfo);
            Pen thePen = null;

            if (option)
            {
                thePen = new Pen(Brushes.Red, 2);
                for (int i = 0; i < pathInfo.Count; i++)
                {
                    RTreeNode currNode = (RTreeNode)pathInfo[i];
                    this.rtreePlot[currNode.NodeIndex].PlotLinkToParent(g, currNode, currNode.Parent, currNode.Parent == null ? null : this.rtreePlot[currNode.ParentIndex], thePen);
                }
            }
            else
            {
                // Highlight the path with white color.
                thePen = new Pen(Brushes.White, 2);
                for (int i = 0; i < pathInfo.Count; i++)
                {
                    RTreeNode currNode = (RTreeNode)pathInfo[i];
                    this.rtreePlot[currNode.NodeIndex].PlotLinkToParent(g, currNode, currNode.Parent, currNode.Parent == null ? null : this.rtreePlot[currNode.ParentIndex], thePen);
                }

                // Redraw all links with black color.
                thePen = new Pen(Brushes.Black, 1);
                for (int i = 0; i < pathInfo.Count; i++)
                {
                    RTreeNode currNode = (RTreeNode)pathInfo[i];
                    this.rtreePlot[currNode.NodeIndex].PlotLinkToParent(g, currNode, currNode.Parent, currNode.Parent == null ? null : this.rtreePlot[currNode.ParentIndex], thePen);
                }
            }

            return true;
        }

        private void RTreePlotForm_Deactivate(object sender, EventArgs e)
        {
            Msg.Debug("treePlot Deactivated");
        }

        private void RTreePlotForm_Activated(object sender, EventArgs e)
        {
            Msg.Debug("treePlot Activated");
        }

        /// <summary>
        /// Closes every other view of the same tree registered with ViewManager, then unregisters
        /// this panel from the DataLinker.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            IView[] allRTreeViews = ViewManager.Instance.GetViews(this.rtree);
            if (allRTreeViews != null)
            {
                for (int i = 0; i < allRTreeViews.Length; ++i)
                {
                    if (allRTreeViews[i] != this)
                    {
                        allRTreeViews[i].Close();
                    }
                }
            }

            DataLinker.Instance.Remove(this);
        }

        /// <summary>
        /// Ignores events this panel raised itself. It reacts only when exactly one data ID is
        /// added, by selecting the terminal node that holds that sample; two or more IDs are
        /// ignored.
        /// </summary>
        protected virtual void HandleDataSelected(object sender, DataLinkEventArgs2 e)
        {
            if (!this.dataLinkListeningEnabled || this == sender)
            {
                return;
            }

            if (e.AddedDataIDs.Count == 1)
            {
                this.selectATreeNode(this.rtree.GetSampleNode(e.AddedDataIDs[0]).NodeIndex);
            }
        }

        protected virtual void HandleDataRemoved(object sender, DataLinkEventArgs e)
        {
        }

        private void RTreePlotForm_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unregisters from the DataLinker before releasing the components, so that no link event
        /// reaches a disposed panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataLinker.Instance.Remove(this);
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The inner panel sits at the origin of the outer control, which has AutoScroll on. Paint
        /// resizes the inner panel and thereby sets the scroll range.
        /// </summary>
        private void InitializeComponent()
        {
            this.rtreePlotPanel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // rtreePlotPanel1
            // 
            this.rtreePlotPanel1.BackColor = System.Drawing.Color.White;
            this.rtreePlotPanel1.Location = new System.Drawing.Point(0, 0);
            this.rtreePlotPanel1.Name = "rtreePlotPanel1";
            this.rtreePlotPanel1.Size = new System.Drawing.Size(259, 235);
            this.rtreePlotPanel1.TabIndex = 1;
            this.rtreePlotPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.rtreePlotPanel1_Paint);
            this.rtreePlotPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.rtreePlotPanel1_MouseDown);
            // 
            // RTreePlotPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.rtreePlotPanel1);
            this.Name = "RTreePlotPanel";
            this.Size = new System.Drawing.Size(297, 278);
            this.ResumeLayout(false);

        }
    }
}
