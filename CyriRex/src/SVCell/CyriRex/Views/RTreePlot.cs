using System;
using System.Windows.Forms;
using System.Drawing;

using DravoNia.Mining.RTree.Objects;

namespace SVCell.CyriRex.Views
{
    /// <summary>
    /// This module implements the plotting of the Rtree nodes.
    /// </summary>
    public class RTreePlot
    {
        #region Constants

        private const int treeXStep = 30;
        private const int treeYStep = 20;

        private const int margin = 5;
        private const int length = 11;

        #endregion

        #region Member Variables

        private RTree rtree = null; // the rtree object that is to be plotted.
        private RTreeNodePlot[] rtreeNodePlot = null; // the array of node plot object.
        private Color[] nodeLabelColors = null; // the label colours given to each node plot object.

        // Rectangles that represent the location of the category names in the title bar.
        private Rectangle[] categoryLocations = null;

        #endregion

        #region Properties

        public RTree Rtree
        {
            get { return rtree; }
            set { rtree = value; rtreeNodePlot = null; Init(value, nodeLabelColors); }
        }

        public RTreeNodePlot this[int index]
        {
            get
            {
                // Only the upper bound is checked; a negative index is not guarded here.
                if (rtreeNodePlot != null && index < rtree.NumNodesInTree)
                {
                    return rtreeNodePlot[index];
                }
                return null;
            }
        }

        #endregion

        #region Constructors

        public RTreePlot(RTree theRtree)
        {
            // RTreeNodePlot receives this list of label colours; the order in which they are used
            // is decided there.
            Color[] labelColors = new Color[]
            {
                Color.Gold, 
                Color.Aqua, 
                Color.Plum, 
                Color.LightCoral, 
                Color.Tan, 
                Color.LightGreen, 
                Color.LightPink, 
                Color.LimeGreen, 
                Color.Purple, 
                Color.SteelBlue, 
                Color.Orange, 
                Color.Blue, 
                Color.Gray, 
                Color.Green, 
                Color.Pink, 
                Color.LightGoldenrodYellow, 
                Color.Salmon, 
                Color.Peru, 
                Color.Navy,
                Color.SeaGreen,
                Color.DarkRed
            };
            Init(theRtree, labelColors);
        }

        public RTreePlot(RTree theRtree, Color[] labelColors)
        {
            Init(theRtree, labelColors);
        }

        private void Init(RTree theRtree, Color[] labelColors)
        {
            nodeLabelColors = labelColors;
            // With a null tree no plot array is made, and the other plot methods except PlotRTree
            // use it without checking.
            if (theRtree != null)
            {
                rtree = theRtree;
                rtreeNodePlot = new RTreeNodePlot[rtree.NumNodesInTree];
                for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
                {
                    rtreeNodePlot[ii] = new RTreeNodePlot(labelColors);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Plot the RTree graphic and return the width and height of this graphic for 
        /// autoscrolling feature.
        /// </summary>
        public bool PlotRTree(Graphics g, ref int xMax, ref int yMax)
        {
            try
            {
                if (rtree == null)
                {
                    return false;
                }

                xMax = 0;
                yMax = 0;

                // Enumerate the nodes in the RTree and draw each node object.
                for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
                {
                    // The parent's plot object is passed so the node can be drawn relative to its
                    // parent; the root has no parent and gets null.
                    rtreeNodePlot[ii].PlotNode(g, rtree[ii], rtree[ii].Parent, 
                        (rtree[ii].Parent == null) ? null : 
                        rtreeNodePlot[rtree[ii].ParentIndex]);

                    // store the dimensions of the largest width and height among the node objects.
                    if (xMax < rtreeNodePlot[ii].XMax)
                    {
                        xMax = rtreeNodePlot[ii].XMax;
                    }
                    if (yMax < rtreeNodePlot[ii].YMax)
                    {
                        yMax = rtreeNodePlot[ii].YMax;
                    }
                }
                
                // Draw the tree statistics on the title area.
                PlotTreeInfo(g);
                // Draw the category labels at the title area.
                PlotCategoryInfo(g);

                if (rtreeNodePlot != null && rtreeNodePlot.Length > 0)
                {
                    // Node 0 also draws the title and category list, so its extents are read again
                    // after those are drawn.
                    xMax = Math.Max(xMax, rtreeNodePlot[0].XMax);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plot the tree statistics in the title area.
        /// </summary>
        public bool PlotTreeInfo(Graphics g)
        {
            int offsetX = 0;
            int offsetY = 0;

            offsetX = 16;
            offsetY = 2;
            // The node count shown leaves out pruned nodes.
            rtreeNodePlot[0].PlotTreeTitle(g, rtree.NumNodesInTree - rtree.NumPrunedNodes,
                rtree.getUpdatedTreeDepth(), rtree.Alpha, rtree.CurrentErrorRate,
                offsetX, offsetY);

            // Arrow, line, and direction indicator according to the current sort parameter.
            offsetX = 5;
            offsetY = 60;
            rtreeNodePlot[0].PlotBranchDirection(g, offsetX, offsetY);

            return true;
        }

        public bool PlotCategoryInfo(Graphics g)
        {
            int offsetX = 0;
            int offsetY = 0;

            // Category labels.
            offsetX = 16;
            offsetY = 22;
            // The rectangles are rebuilt on every draw, one per training category, and filled by
            // the category list drawing; hit tests use the last drawn layout.
            categoryLocations = new Rectangle[rtree.TrainingDataSet.NumCategories];
            rtreeNodePlot[0].PlotCategoryList(g, rtree.LabelNames, offsetX, offsetY, 
                ref categoryLocations);
            return true;
        }

        public bool PlotLikehood(Graphics g, ref int xMax, ref int yMax)
        {
            try
            {
                xMax = 0;
                yMax = 0;

                // Enumerate the nodes in the RTree and draw each node object.
                for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
                {
                    rtreeNodePlot[ii].PlotLikelihood(g, rtree[ii], rtree[ii].Parent,
                        (rtree[ii].Parent == null) ? null :
                        rtreeNodePlot[rtree[ii].ParentIndex]);

                    // store the dimensions of the largest width and height among the node objects.
                    if (xMax < rtreeNodePlot[ii].XMax)
                    {
                        xMax = rtreeNodePlot[ii].XMax;
                    }
                    if (yMax < rtreeNodePlot[ii].YMax)
                    {
                        yMax = rtreeNodePlot[ii].YMax;
                    }
                }

                // Draw the tree statistics on the title area.
                PlotTreeInfo(g);
                // Draw the category labels at the title area.
                PlotCategoryInfo(g);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool PlotRuleRanking(Graphics g, ref int xMax, ref int yMax)
        {
            try
            {
                xMax = 0;
                yMax = 0;
                int numTerminalNodes = rtree.getNumTerminalNodes();

                // Enumerate the nodes in the RTree and draw each node object.
                for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
                {
                    rtreeNodePlot[ii].PlotRuleRanking(g, rtree[ii], rtree[ii].Parent,
                        (rtree[ii].Parent == null) ? null :
                        rtreeNodePlot[rtree[ii].ParentIndex], numTerminalNodes);

                    // store the dimensions of the largest width and height among the node objects.
                    if (xMax < rtreeNodePlot[ii].XMax)
                    {
                        xMax = rtreeNodePlot[ii].XMax;
                    }
                    if (yMax < rtreeNodePlot[ii].YMax)
                    {
                        yMax = rtreeNodePlot[ii].YMax;
                    }
                }

                // Draw the tree statistics on the title area.
                PlotTreeInfo(g);
                // Draw the category labels at the title area.
                PlotCategoryInfo(g);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the node that is at the specified position.
        /// </summary>
        public bool GetSelectedNode(int x, int y, ref RTreeNode theNode, ref bool isInsideSquare)
        {
            for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
            {
                // Pruned nodes are skipped so a click never selects them; the first match in index
                // order wins.
                if (!rtree[ii].IsPruned && rtreeNodePlot[ii].IsSelectedNode(x, y, ref isInsideSquare))
                {
                    theNode = rtree[ii];
                    break;
                }
            }

            // theNode is not cleared first, so a caller must pass null to learn that nothing was
            // hit.
            return (theNode == null) ? false : true;
        }

        /// <summary>
        /// If the mouse is clicked on the category label area, this function identifies which
        /// category label was pressed and returns the category id.
        /// </summary>
        public bool GetSelectedCategory(int x, int y, ref int theCategory)
        {
            if (categoryLocations != null && categoryLocations.Length > 0)
            {
                for (int ii = 0; ii < categoryLocations.Length; ii++)
                {
                    // Rectangle bounds are inclusive here: X 10 with Width 5 accepts x from 10 to
                    // 14.
                    int xMax = categoryLocations[ii].X + categoryLocations[ii].Width - 1;
                    int yMax = categoryLocations[ii].Y + categoryLocations[ii].Height - 1;
                    if (x >= categoryLocations[ii].X && x <= xMax && y >= categoryLocations[ii].Y
                        && y <= yMax)
                    {
                        // The category id is the index in categoryLocations, which follows the
                        // order of the label names.
                        theCategory = ii;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool saveAsBitmaps(string path)
        {
            int xMax = 0;
            int yMax = 0;
            // The bitmap size is taken from the extents of the last draw, so the tree should have
            // been drawn once before saving.
            for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
            {
                if (xMax < rtreeNodePlot[ii].XMax)
                {
                    xMax = rtreeNodePlot[ii].XMax;
                }
                if (yMax < rtreeNodePlot[ii].YMax)
                {
                    yMax = rtreeNodePlot[ii].YMax;
                }
            }

            // Ten pixels of padding are added on each axis; with no earlier draw the bitmap is
            // only 10 by 10.
            Image img = new Bitmap(xMax+10, yMax+10);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.Clear(Color.White);
                int xm = 0;
                int ym = 0;
                PlotRTree(g, ref xm, ref ym);
            }

            try 
            { 
                // save to BMP file
                img.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch
            {
                return false;
            }
            finally
            {
                // The bitmap is disposed whether or not the save succeeds.
                if (img != null)
                {
                    img.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// This function is to be used only when the visibility of the nodes is being calculated.
        /// </summary>
        public bool SetAllNodesInvisible()
        {
            // Enumerate the nodes in the RTree and set the visibility to false.
            for (int ii = 0; ii < rtree.NumNodesInTree; ii++)
            {
                rtreeNodePlot[ii].Visible = false;
            }
            return true;
        }

        /// <summary>
        /// This function is a recursive function that starts from the specified root node
        /// and sets the position of each node if this was to be drawn on a canvas of infinitely
        /// large size. Later, when the tree is to be drawn in a panel, we shall have the panel
        /// use these locations to determine which nodes are visible and make the others invisible
        /// through the plotter.
        /// </summary>
        private bool setTreeNodeLocation(RTreeNode currNode, int xOffset, ref int currLoc, 
            ref int sizeX, ref int sizeY)
        {
            // Plot objects are found by NodeIndex, so node indices must match positions in the
            // array built in Init.
            RTreeNodePlot currNodePlot = rtreeNodePlot[currNode.NodeIndex];

            // If this is a terminal node, allocate a slot in the specified row.
            if (currNode.LeftChild == null && currNode.RightChild == null)
            {
                // Column comes only from depth: a node at depth 3 with xOffset 5 sits at x = 3 *
                // 30 + 5 = 95, whatever its row.
                int xLoc = currNode.NodeDepth * treeXStep + xOffset;
                if (xLoc > sizeX)
                {
                    sizeX = xLoc;
                }
                if (currLoc > sizeY)
                {
                    sizeY = currLoc;
                }
                currNodePlot.SetNodeLocation(xLoc, currLoc);
                currNodePlot.Visible = true;
                // Each placed node takes one row of treeYStep (20) pixels, so rows follow visiting
                // order: right subtree, this node, then left subtree.
                currLoc += treeYStep;
            }
            else // if this is a non-terminal node, first visit the right node, allocate a slot
                 // for this node, and then visit the left node.
            {
                // A collapsed node still gets its own slot, but none of its subtree is placed or
                // set visible, so hidden rows take no vertical space.
                if (!currNodePlot.Collapsed && currNode.RightChild != null)
                {
                    setTreeNodeLocation(currNode.RightChild, xOffset, ref currLoc, ref sizeX, ref sizeY);
                }

                int xLoc = currNode.NodeDepth * treeXStep + xOffset;
                if (xLoc > sizeX)
                {
                    sizeX = xLoc;
                }
                if (currLoc > sizeY)
                {
                    sizeY = currLoc;
                }
                currNodePlot.SetNodeLocation(xLoc, currLoc);
                currNodePlot.Visible = true;

                currLoc += treeYStep;

                if (!currNodePlot.Collapsed && currNode.LeftChild != null)
                {
                    setTreeNodeLocation(currNode.LeftChild, xOffset, ref currLoc, ref sizeX, ref sizeY);
                }
            }

            return true;
        }

        public bool SetTreeNodePlotLocations(int xOffset, int yOffset, ref int sizeX,
            ref int sizeY)
        {
            int currLoc = yOffset;
            sizeX = 0;
            sizeY = 0;
            // The walk starts at the root and fills rows downward from yOffset; currLoc ends one
            // step past the last row.
            setTreeNodeLocation(rtree.RootNode, xOffset, ref currLoc, ref sizeX, ref sizeY);
            // The extra 400 leaves room to the right of the deepest node, and treeXStep (30)
            // rather than treeYStep pads the bottom; with yOffset 0 and three leaves the last slot
            // is at 40, so sizeY becomes 70.
            sizeX += 400;
            sizeY += treeXStep;
            return true;
        }
        #endregion

    }
}
