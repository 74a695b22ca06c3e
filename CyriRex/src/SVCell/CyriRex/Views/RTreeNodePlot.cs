using System;
using DravoNia.Mining.RTree;
using System.Drawing.Drawing2D;
using System.Drawing;
using DravoNia.Mining.RTree.Objects;

namespace SVCell.CyriRex.Views
{
    /// <summary>
    /// Responsible for plotting decision tree node.
    /// </summary>
    public class RTreeNodePlot
    {
        /// <summary>
        /// Padding between a box's text and its border, added to both sides of every box that
        /// plotTextAndBox draws.
        /// </summary>
        private const int boxMargin = 3;
        // Define margins for elements
        private const int margin = 5;
        // The length of node shape
        private const int length = 11;
        // Font attribute
        private Font cFont = new Font("Arial", 8);
        // the number of colors used
        private int numColors;
        // Used brush colors
        private Color[] brushColor;
        // Node plotting location
        private Point nodeLocation;
        // Full width of the text labels
        private int textWidth;
        // the right most border of the node
        private int xMax;
        // the bottom most border of the node
        private int yMax;
        // visible mode
        private bool visible = true;
        // Label Text
        private string nodeText = "";
        // Current state of the node collpased/expanded
        private bool collapsed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="labelColors"></param>
        public RTreeNodePlot(Color[] labelColors)
        {
            // labelColors must hold at least one colour, because every colour lookup takes an
            // index modulo its length.
            this.nodeLocation = new Point(0, 0);
            this.textWidth = 0;
            this.brushColor = labelColors;
            this.numColors = labelColors.Length;
        }

        #region Properties

        /// <summary>
        /// Property to access plotting location.
        /// </summary>
        public Point NodeLocation
        {
            get { return this.nodeLocation; }
            set { this.nodeLocation = value; }
        }

        /// <summary>
        /// Property to access visible mode.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        /// <summary>
        /// Property to access node collapsed/expanded state.
        /// </summary>
        public bool Collapsed
        {
            get { return this.collapsed; }
            set { this.collapsed = value; }
        }

        /// <summary>
        /// Property to acceess node text width.
        /// </summary>
        public int TextWidth
        {
            get { return textWidth; }
        }

        /// <summary>
        /// Property to access node text.
        /// </summary>
        public string NodeText
        {
            get { return nodeText; }
        }

        /// <summary>
        /// Property to access X-Max of the plot.
        /// </summary>
        public int XMax
        {
            get { return xMax; }
        }

        /// <summary>
        /// Property to access Y-Max of the plot.
        /// </summary>
        public int YMax
        {
            get { return yMax; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the node location.
        /// </summary>
        /// <param name="x">X Position.</param>
        /// <param name="y">Y Position.</param>
        /// <returns>Completion status.</returns>
        public bool SetNodeLocation(int x, int y)
        {
            // This writes the backing field directly, because NodeLocation returns a copy of the
            // Point struct and assigning to that copy's X would not be allowed.
            this.nodeLocation.X = x;
            this.nodeLocation.Y = y;
            return true;
        }

        /// <summary>
        /// Check whether the node is selected by the mouse.
        /// </summary>
        /// <param name="x">X Position.</param>
        /// <param name="y">Y Position.</param>
        /// <param name="isInsideSquare">True if inside squre, false if inside text bar.</param>
        /// <returns>True if the node is selected.</returns>
        public bool IsSelectedNode(int x, int y, ref bool isInsideSquare)
        {
            // If not in visible mode, there is no way the node is selected.
            if (!visible) return false;

            // Check range first
            if (x < this.NodeLocation.X - margin || x > this.NodeLocation.X + margin + textWidth ||
                y < this.NodeLocation.Y - margin || y > this.NodeLocation.Y + margin)
            {
                // The hit area runs from 5 pixels before the node to 5 pixels past the end of its
                // text row, and 5 pixels above or below its centre. Example: a node at (100, 50)
                // with textWidth 80 is hit for x from 95 to 185 and y from 45 to 55.
                return false;
            }

            // Check whether it is in the square or text bar area
            if (x >= this.NodeLocation.X - margin && x <= this.NodeLocation.X + margin)
            {
                // It is inside square
                isInsideSquare = true;
            }
            else
            {
                // It isn't inside square.  Must of in the text bar
                isInsideSquare = false;
            }

            return true;
        }

        /// <summary>
        ///  Gets the node color for the score board value display.
        /// </summary>
        /// <returns>Color used for drawing node border.</returns>
        public Color GetNodeColor(int nodeIndex)
        {
            // Indices wrap around the palette, and zero or negative indices fall back to the first
            // colour. Example: with 5 colours, index 7 gives colour 2.
            if (nodeIndex > 0)
            {
                int colorIndex = nodeIndex % numColors;
                return brushColor[colorIndex];
            }
            return brushColor[0];
        }

        /// <summary>
        /// Plot the node as selected.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="theNode"></param>
        /// <returns></returns>
        public bool PlotAsSelected(Graphics g, RTreeNode theNode)
        {
            Pen penColor = Pens.Red;

            if (theNode.IsTerminalNode)
            {
                // A terminal node is framed in its class colour, so the frame matches the node's
                // filled square.
                int terminalIndex = theNode.NodeLabel % numColors;
                penColor = new Pen(brushColor[terminalIndex], 2);

            }
            else
            {
                penColor = new Pen(Brushes.Gray, 2);

            }

            // This frame sits one pixel outside the text row, which starts at X + margin + 3 and Y
            // - margin - 3. Its width comes from textWidth, so the node must be plotted before it
            // is selected.
            g.DrawRectangle(penColor, new Rectangle(this.nodeLocation.X + margin + 2,
                                        this.nodeLocation.Y - margin - 3,
                                        textWidth + 3, 17));
            return true;
        }

        /// <summary>
        /// Plot the node as deselected.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="theNode"></param>
        /// <returns></returns>
        public bool PlotAsDeselected(Graphics g, RTreeNode theNode)
        {
            // This erases the selection by drawing white over the same rectangle as
            // PlotAsSelected. The two methods must keep the same geometry, or a coloured trace is
            // left behind.
            Pen penColor = new Pen(Brushes.White, 2);
            g.DrawRectangle(penColor, new Rectangle(this.nodeLocation.X + margin + 2,
                                        this.nodeLocation.Y - margin - 3,
                                        textWidth + 3, 17));
            return true;
        }

        /// <summary>
        /// Plot the node in normal mode.
        /// </summary>
        /// <param name="g">Graphics reference.</param>
        /// <param name="theNode">The node plotted.</param>
        /// <param name="parentNode">The parent node connected to.</param>
        /// <param name="parentNodePlot">The parent node's plotting info.</param>
        /// <returns>Plotting completion status.</returns>
        /// <remarks>
        /// The nodes are plotted in the folllowing order:
        /// 1. Node symbol, filled with the label color for terminal nodes.
        /// 2. Node text.
        /// 3. The connection line to the parent node.
        /// </remarks>
        public bool PlotNode(Graphics g, RTreeNode theNode,
                             RTreeNode parentNode, RTreeNodePlot parentNodePlot)
        {
            // If not in visible mode, there is no need to continue.
            if (!visible) return false;

            // 1. Plotting border and color fill-up
            this.plotNodeSymbol(g, theNode);

            // 2. Plotting text for the normal mode
            this.plotNormalText(g, theNode);

            // 3. Plotting link to the parent node
            this.plotLinkToParent(g, theNode, parentNode, parentNodePlot);

            // 4. Set X-max, and Y-max
            xMax = nodeLocation.X + textWidth;
            // The text has to be drawn before this step, because plotting the text sets textWidth,
            // which feeds XMax, the hit test and the selection frame.
            yMax = nodeLocation.Y + margin;

            return true;
        }

        /// <summary>
        ///  Plot node and its relevant information in likelihood mode.
        /// </summary>
        /// <param name="g">The graphics reference.</param>
        /// <param name="theNode">The current node being printed.</param>
        /// <param name="parentNode">The parent node </param>
        /// <param name="parentNodePlot">The parent node's plotting info.</param>
        /// <returns></returns>
        public bool PlotLikelihood(Graphics g, RTreeNode theNode,
                                  RTreeNode parentNode, RTreeNodePlot parentNodePlot)
        {
            // If not in visible mode, there is no need to continue.
            if (!visible) return false;

            // 1. Plotting border and color fill-up
            this.plotNodeSymbol(g, theNode);

            // 2.Plotting various text for likelihood mode.
            this.plotLikelihoodText(g, theNode);

            // 3. Plotting link to the parent node
            this.plotLinkToParent(g, theNode, parentNode, parentNodePlot);

            // 4. Set X-max, and Y-max
            xMax = nodeLocation.X + textWidth;
            yMax = nodeLocation.Y + margin;

            return true;
        }

        /// <summary>
        /// This plots the node with reliability measures, rank and confidence instead of the plain
        /// statistics. numTerminalNodes is only used to show the rank as "rank / total".
        /// </summary>
        public bool PlotRuleRanking(Graphics g, RTreeNode theNode,
                                    RTreeNode parentNode, RTreeNodePlot parentNodePlot,
                                    int numTerminalNodes )
        {
            // If not in visible mode, there is no need to continue.
            if (!visible) return false;

            // 1. Plotting border and color fill-up
            this.plotNodeSymbol(g, theNode);

            // 2. Plotting text for the rule ranking mode
            this.plotRuleRankingText(g, theNode, numTerminalNodes );

            // 3. Plotting link to the parent node
            this.plotLinkToParent(g, theNode, parentNode, parentNodePlot);

            // 4. Set X-max, and Y-max
            xMax = nodeLocation.X + textWidth;
            yMax = nodeLocation.Y + margin;

            return true;
        }

        /// <summary>
        /// Draw the title which includes information about the tree.
        /// </summary>
        /// <param name="g">Graphics object.</param>
        /// <param name="numOfNodes">Number of nodes.</param>
        /// <param name="depth">Number of depth.</param>
        /// <param name="alpha">Complexity coefficient</param>
        /// <param name="errorRate">Current error rate.</param> 
        /// <param name="x">X-position.</param>
        /// <param name="y">Y-position.</param>
        /// <returns></returns>
        public bool PlotTreeTitle(Graphics g, int numOfNodes, int depth, double alpha,
                                        double errorRate, int x, int y)
        {
            // width of the text being printed
            int cumulWidth = 0;
            // width of the current box
            int squareWidth = 0;

            // Back ground color
            Color clr = Color.FromArgb(230, 230, 230);
            // Label boxes use this grey fill and value boxes use white, so each pair reads as
            // label then value.
            SolidBrush myBrush = new SolidBrush(clr);

            // Number of Nodes
            this.plotTextAndBox(g, "Num of Nodes", cFont, Brushes.Black, myBrush, Pens.Gray,
                                x, y, false, ref squareWidth);
            cumulWidth += squareWidth;

            // number of nodes
            this.plotTextAndBox(g, numOfNodes.ToString(), cFont, Brushes.Black, Brushes.White,
                                Pens.Gray, x + cumulWidth, y, false, ref squareWidth);
            // Each label/value pair is followed by a 10 pixel gap before the next pair.
            cumulWidth += squareWidth + 10;

            // depth of the tree
            this.plotTextAndBox(g, "Depth", cFont, Brushes.Black, myBrush, Pens.Gray,
                                x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth;
            this.plotTextAndBox(g, depth.ToString(), cFont, Brushes.Black, Brushes.White,
                                Pens.Gray, x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth + 10;

            // alpha
            System.Globalization.NumberFormatInfo numFormatInfo = new System.Globalization.NumberFormatInfo();
            // A fresh NumberFormatInfo uses invariant symbols, so the text does not depend on the
            // user's culture. With "f" and 4 digits, an alpha of 0.01234 shows as "0.0123".
            numFormatInfo.NumberDecimalDigits = 4;

            this.plotTextAndBox(g, "Alpha", cFont, Brushes.Black, myBrush, Pens.Gray,
                                x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth;
            this.plotTextAndBox(g, alpha.ToString("f", numFormatInfo), cFont, Brushes.Black, Brushes.White,
                                Pens.Gray, x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth + 10;

            // errorRate
            this.plotTextAndBox(g, "Error Rate", cFont, Brushes.Black, myBrush, Pens.Gray,
                    x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth;

            // error rate value
            this.plotTextAndBox(g, errorRate.ToString("0.00 %", numFormatInfo),
                                   cFont, Brushes.Black, Brushes.White,
                                    Pens.Gray, x + cumulWidth, y, false, ref squareWidth);
            cumulWidth += squareWidth;

            // get the maximum X position
            this.xMax = Math.Max(this.xMax, x + cumulWidth);

            return true;
        }
        /// <summary>
        /// Plots the labels
        /// </summary>
        /// <param name="g">Graphics object.</param>
        /// <param name="labelNames">Collection of label names.</param>
        /// <param name="x">X-position.</param>
        /// <param name="y">Y-position.</param>
        /// <param name="categoryLocations">Location for interacting.</param>
        /// <returns></returns>
        public bool PlotCategoryList(Graphics g, string[] labelNames, int x, int y,
                                     ref Rectangle[] categoryLocations)
        {
            // width of the text being printed
            int cumulWidth = 0;
            // width of the current box
            int squareWidth = 0;

            // Determine the height of the text
            SizeF fontSize = g.MeasureString("ABC", cFont);

            // The height of a fixed sample string gives one row height for every legend entry.
            int fontHeight = 1 + (int)fontSize.Height;

            // Plot each label
            for (int i = 0; i < labelNames.Length; i++)
            {
                // Labels starting with "_" are left out of the legend, and their categoryLocations
                // entries are not touched. Every name must be at least one character long, because
                // Substring(0, 1) throws on an empty string.
                if (labelNames[i].Substring(0, 1).Equals("_")) continue;

                // Colours come from the label's position modulo the palette size, the same rule
                // used for NodeLabel on terminal nodes, so a legend swatch matches the nodes of
                // that label.
                int colorIndex = i % numColors;

                // Draw the color square
                SolidBrush myBrush = new SolidBrush(brushColor[colorIndex]);
                Pen myPen = new Pen(myBrush, 1);

                // Two spaces give an empty box filled with the label colour, which serves as the
                // colour swatch.
                this.plotTextAndBox(g, "  ", cFont, Brushes.Black, myBrush, myPen,
                                    x + cumulWidth, y, false, ref squareWidth);
                cumulWidth += squareWidth;
                // Record the location
                categoryLocations[i].X = x + cumulWidth;
                categoryLocations[i].Y = y;
                categoryLocations[i].Width = squareWidth;

                // Draw the label name
                this.plotTextAndBox(g, labelNames[i], cFont, Brushes.Black, Brushes.White,
                                    myPen, x + cumulWidth, y, false, ref squareWidth);
                // Legend entries are separated by 6 pixels.
                cumulWidth += squareWidth + 6;

                categoryLocations[i].Width += squareWidth;
                categoryLocations[i].Height = fontHeight;

                // Keep track of the highest x
                this.xMax = Math.Max(this.xMax, categoryLocations[i].X +
                                                categoryLocations[i].Width);
            }

            return true;
        }
        /// <summary>
        /// Plots the branch direction.
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="x">X-position.</param>
        /// <param name="y">Y-position.</param>
        /// <returns></returns>
        public bool PlotBranchDirection(Graphics g, int x, int y)
        {
            // Show only when this node is not collpased.
            if (this.collapsed) return true;

            // "Yes" is drawn below the node and "No" above it, matching the link code, which
            // attaches the left child to the bottom edge of its parent.
            g.DrawString("Yes", cFont, Brushes.Black, this.nodeLocation.X - 25,
                          this.nodeLocation.Y + 15);
            g.DrawString("No", cFont, Brushes.Black, this.nodeLocation.X - 21,
                         this.nodeLocation.Y - 28);
            return true;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// This fills an 11 by 11 square centred on NodeLocation. Pruned nodes are drawn at alpha
        /// 25 out of 255 so they fade.
        /// </summary>
        private bool plotNodeSquare(Graphics g, Color theColor, bool isPruned)
        {
            // Fill up the color.  If the node is pruned, raise the transparency.
            int trans = 255;
            if (isPruned)
            {
                trans = 25;
            }
            Color clr = Color.FromArgb(trans, theColor);
            SolidBrush myBrush = new SolidBrush(clr);
            g.FillRectangle(myBrush, new Rectangle(this.nodeLocation.X - margin,
                        this.nodeLocation.Y - margin, length, length));

            return true;
        }

        private bool plotNonterminalNodeSquare(Graphics g, Color theColor, bool isPruned)
        {
            // Draw a small '+' mark in the middle
            // Change line color to Green for visual clarity
            if (isPruned)
            {
                // DrawRectangle covers width + 1 pixels, so length - 1 makes the outline cover the
                // same 11 pixels as a filled square.
                g.DrawRectangle(Pens.LightGray, this.nodeLocation.X - margin,
                       this.nodeLocation.Y - margin, length - 1, length - 1);
            }
            else
                if (this.collapsed)
                {
                    g.DrawRectangle(Pens.Red, this.nodeLocation.X - margin,
                                      this.nodeLocation.Y - margin, length - 1, length - 1);

                    // Strokes run from offset 3 to 7 within the square, centred at offset 5. A
                    // collapsed node shows a red "+".
                    int margin2 = 5;
                    g.DrawLine(Pens.Red, this.nodeLocation.X - margin + 3,
                          this.nodeLocation.Y - margin + margin2, this.nodeLocation.X - margin + 7,
                          this.nodeLocation.Y - margin + margin2);

                    g.DrawLine(Pens.Red, this.nodeLocation.X - margin + margin2,
                        this.nodeLocation.Y - margin + 3, this.nodeLocation.X - margin + margin2,
                        this.nodeLocation.Y - margin + 7);

                }
                else
                {
                    // An expanded node shows a green "-" with only the horizontal stroke.
                    g.DrawRectangle(Pens.Green, this.nodeLocation.X - margin, this.nodeLocation.Y - margin, length - 1, length - 1);

                    int margin2 = 5;
                    g.DrawLine(Pens.Green, this.nodeLocation.X - margin + 3, this.nodeLocation.Y - margin + margin2,
                                this.nodeLocation.X - margin + 7, this.nodeLocation.Y - margin + margin2);
                }

            return true;
        }

        private bool plotNodeSymbol(Graphics g, RTreeNode theNode)
        {
            // plotting border and color fill-up
            if (theNode.IsTerminalNode)
            {
                // The class colour is chosen by NodeLabel modulo the palette size, so labels
                // beyond the palette reuse colours.
                int terminalIndex = theNode.NodeLabel % numColors;
                this.plotNodeSquare(g, brushColor[terminalIndex], theNode.IsPruned);
            }
            else
            {
                this.plotNonterminalNodeSquare(g, Color.LightGray, theNode.IsPruned);
            }
            return true;
        }

        /// <summary>
        /// Plotting various text for the normal view.
        /// </summary>
        /// <param name="g">Graphics reference.</param> 
        /// <param name="theNode">The current node being plotted.</param>
        /// <returns></returns>
        private bool plotNormalText(Graphics g, RTreeNode theNode)
        {
            nodeText = "";

            string ruleText = null;
            int orgX;
            int orgY;

            // Column width summations
            int width = 0;
            int squareWidth = 0;

            // Color info: Light Green for Terminal Node
            //             Light Gray for Node
            Brush genBrush = Brushes.Black;

            // Create various brushes starting from the class defined brush array
            int terminalIndex;
            Pen terminalPen;

            Color bkgClr = Color.FromArgb(200, 255, 200);
            SolidBrush terminalBrush = new SolidBrush(bkgClr);

            bkgClr = Color.FromArgb(230, 230, 230);
            SolidBrush nonTerminalBrush = new SolidBrush(bkgClr);

            // Check if it pruned node
            if (theNode.IsPruned)
            {
                genBrush = Brushes.LightGray;
            }

            // Set Initial Position
            orgX = this.nodeLocation.X + margin + 3;
            orgY = this.nodeLocation.Y - margin - 3;

            // 1. Print tree node depth info
            this.plotTextAndBox(g, theNode.NodeDepth.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth;

            // 2. Print node number
            this.plotTextAndBox(g, theNode.NodeIndex.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
            // Each group of boxes is followed by a 2 pixel gap, while boxes within a group touch.
            width += squareWidth + 2;

            // 3. Print terminal node label info
            if (theNode.IsTerminalNode)
            {
                terminalIndex = theNode.NodeLabel % numColors;
                terminalPen = new Pen(brushColor[terminalIndex], 1);

                this.plotTextAndBox(g, theNode.NodeLabelName.ToString(), cFont, genBrush, Brushes.White, terminalPen, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth + 2;

                // 3-a. Print statistics info
                this.plotTextAndBox(g, "Stats", cFont, genBrush, terminalBrush, Pens.SeaGreen, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                this.plotTextAndBox(g, theNode.NumSamples.ToString(), cFont, genBrush, terminalBrush, Pens.SeaGreen, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
            }
            else
            {// 3-b. Print Rule
                // Non terminal rule
                this.plotTextAndBox(g, "Rule", cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
                this.plotTextAndBox(g, theNode.FeatureIndex.ToString(), cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                // Create the rule name
                System.Globalization.NumberFormatInfo numFormatInfo = new System.Globalization.NumberFormatInfo();
                numFormatInfo.NumberDecimalDigits = 4;
                // The rule reads as "feature > threshold" with four decimals.
                ruleText = theNode.FeatureName + " > " + theNode.Threshold.ToString("f", numFormatInfo);

                this.plotTextAndBox(g, ruleText, cFont, genBrush, Brushes.White, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth + 2;

                // 3-b. Print statistics info for branch node
                this.plotTextAndBox(g, "Stats", cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                this.plotTextAndBox(g, theNode.NumSamples.ToString(), cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
            }

            // 4. Print weight stats info
            for (int i = 0; i < theNode.WeightStats.Length; i++)
            {
                // Weights are truncated toward zero for display, so 2.9 shows as 2.
                int weight = (int)theNode.WeightStats[i];
                this.plotTextAndBox(g, weight.ToString(), cFont, genBrush, Brushes.White, Pens.SeaGreen, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
            }

            // The total width becomes textWidth, which drives hit testing, the selection frame and
            // XMax.
            this.textWidth = width;

            return true;
        }

        /// <summary>
        /// Plotting various text for likelihood view.
        /// </summary>
        /// <param name="g">Graphics reference</param>
        /// <param name="theNode">The current node being plotted.</param>
        /// <returns></returns>
        private bool plotLikelihoodText(Graphics g, RTreeNode theNode)
        {
            string ruleText = null;
            int orgX;
            int orgY;

            // Column width summations
            int width = 0;
            int squareWidth = 0;

            // Color info
            Brush genBrush = Brushes.Black;


            Color bkgClr = Color.FromArgb(191, 255, 191);
            SolidBrush likelihoodBrush = new SolidBrush(bkgClr);

            bkgClr = Color.FromArgb(255, 255, 183);
            SolidBrush confidenceBrush = new SolidBrush(bkgClr);

            // Check if it pruned node
            if (theNode.IsPruned)
            {
                genBrush = Brushes.LightGray;
            }

            // Set initial position
            orgX = this.nodeLocation.X + margin + 3;
            orgY = this.nodeLocation.Y - margin - 3;

            // 1. Print the node depth and index
            this.plotTextAndBox(g, theNode.NodeDepth.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth;

            this.plotTextAndBox(g, theNode.NodeIndex.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth + 2;

            // 2. Print Likelihood
            this.plotTextAndBox(g, "Lkhd", cFont, genBrush, likelihoodBrush, Pens.Olive, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth;

            System.Globalization.NumberFormatInfo numFormatInfo = new System.Globalization.NumberFormatInfo();
            numFormatInfo.NumberDecimalDigits = 6;
            // Values at or below 1e-6 are shown as "0" instead of as six decimals, which keeps
            // very small likelihoods short.
            if (theNode.Probability > 0.000001)
            {
                ruleText = theNode.Probability.ToString("f", numFormatInfo);
            }
            else
            {
                ruleText = "0";
            }
            this.plotTextAndBox(g, ruleText, cFont, genBrush, Brushes.White, Pens.Olive,
                     orgX + width, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth + 2;

            // 3. If it is a terminal node, print confidence
            double conf = 0;
            if (theNode.IsTerminalNode)
            {
                this.plotTextAndBox(g, "Conf", cFont, genBrush, confidenceBrush, Pens.Orange, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                for (int i = 0; i < theNode.WeightStats.Length; i++)
                {
                    // Confidence is the node probability times this class's share of the total
                    // weight. Example: a probability of 0.5 and a weight of 30 out of 60 give
                    // 0.250000. Because the division is on doubles, a total weight of zero raises
                    // no exception; 0/0 gives NaN, which fails the test below and shows as "0".
                    conf = theNode.Probability * (double)theNode.WeightStats[i] / (double)theNode.TotalWeight;
                    if (conf > 0.000001)
                    {
                        ruleText = conf.ToString("f", numFormatInfo);
                    }
                    else
                    {
                        ruleText = "0";
                    }
                    this.plotTextAndBox(g, ruleText, cFont, genBrush, Brushes.White, Pens.Orange, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                    width += squareWidth;
                }
            }

            this.textWidth = width;

            return true;
        }

        private bool plotRuleRankingText(Graphics g, RTreeNode theNode, int numTerminalNodes )
        {
            nodeText = "";

            string ruleText = null;
            int orgX;
            int orgY;

            // Column width summations
            int width = 0;
            int squareWidth = 0;

            // Color info: Light Blue for Terminal Node
            //             Light Gray for Node

            // Various brush colors
            Brush genBrush = Brushes.Black;

            // Create various brushes starting from the class defined brush array
            int terminalIndex;
            Pen terminalPen;

            Color bkgClr = Color.FromArgb(189, 237, 255);
            SolidBrush terminalBrush = new SolidBrush(bkgClr);

            bkgClr = Color.FromArgb(230, 230, 230);
            SolidBrush nonTerminalBrush = new SolidBrush(bkgClr);

            bkgClr = Color.FromArgb(255,214 , 151);
            SolidBrush confidenceBrush = new SolidBrush(bkgClr);

            // Check if it pruned node

            if (theNode.IsPruned)
            {
                genBrush = Brushes.LightGray;
            }
            // Set Initial Position
            orgX = this.nodeLocation.X + margin + 3;
            orgY = this.nodeLocation.Y - margin - 3;

            this.plotTextAndBox(g, theNode.NodeDepth.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth;

            // 2. Print node number
            this.plotTextAndBox(g, theNode.NodeIndex.ToString(), cFont, genBrush, Brushes.White, Pens.Olive, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
            width += squareWidth + 2;


            // 3. Print terminal node label info
            if (theNode.IsTerminalNode)
            {
                terminalIndex = theNode.NodeLabel % numColors;
                terminalPen = new Pen(brushColor[terminalIndex], 1);

                this.plotTextAndBox(g, theNode.NodeLabelName.ToString(), cFont, genBrush, Brushes.White, terminalPen, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth + 2;

                // For reliability measure
                this.plotTextAndBox(g, "IC", cFont, genBrush, terminalBrush, Pens.RoyalBlue, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                for (int i = 0; i < theNode.IntegratedConfidence.Length; i++)
                {
                    this.plotTextAndBox(g, theNode.IntegratedConfidence[i].ToString("0.00"), cFont, genBrush, Brushes.White, Pens.RoyalBlue, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                    width += squareWidth;
                }

                this.plotTextAndBox(g, "CRM", cFont, genBrush, terminalBrush, Pens.RoyalBlue, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
                for (int i = 0; i < theNode.CombinedReliabilityMeasure.Length; i++)
                {
                    this.plotTextAndBox(g, theNode.CombinedReliabilityMeasure[i].ToString("0.00"), cFont, genBrush, Brushes.White, Pens.RoyalBlue, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                    width += squareWidth;
                }

                // For Rule ranking
                this.plotTextAndBox(g, "Rank", cFont, genBrush, confidenceBrush, Pens.Orange, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
                this.plotTextAndBox(g, theNode.RuleRank.ToString() + " / " + numTerminalNodes.ToString(), cFont, genBrush, Brushes.White, Pens.Orange, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                // confidence only used for the rule reliability measure
                double confidence = (theNode.ReliabilityMeasureConfidence + theNode.IntegratedConfidence[theNode.NodeLabel]) * 0.5;
                                     
                this.plotTextAndBox(g, confidence.ToString("0.0000"), cFont, genBrush, Brushes.White, Pens.Orange, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

            }
            else
            {

                // Print Rule
                // Non terminal rule
                this.plotTextAndBox(g, "Rule", cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;
                this.plotTextAndBox(g, theNode.FeatureIndex.ToString(), cFont, genBrush, nonTerminalBrush, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth;

                // Create the rule name
                System.Globalization.NumberFormatInfo numFormatInfo = new System.Globalization.NumberFormatInfo();
                numFormatInfo.NumberDecimalDigits = 4;
                ruleText = theNode.FeatureName + " > " + theNode.Threshold.ToString("f", numFormatInfo);

                this.plotTextAndBox(g, ruleText, cFont, genBrush, Brushes.White, Pens.Gray, orgX + width, orgY, theNode.IsPruned, ref squareWidth);
                width += squareWidth + 2;
            }

            this.textWidth = width;

            return true;
        }

        /// <summary>
        /// Plots the text swith border and filled color.
        /// </summary>
        /// <param name="theText">Text to be printed.</param>
        /// <param name="cFont">Font to be used.</param>
        /// <param name="textBrush">Brush of text color.</param>
        /// <param name="backBrush">Brush of back ground color.</param>
        /// <param name="borderPen">Pen of border color.</param>
        /// <param name="orgX">X position.</param>
        /// <param name="orgY">Y position.</param>
        /// <param name="transparent">True if Transparent.</param>
        /// <param name="squareWidth">Width of the box.</param>
        private void plotTextAndBox(Graphics g, string theText, Font cFont,
                Brush textBrush, Brush backBrush, Pen borderPen, int orgX,
                int orgY, bool transparent, ref int squareWidth)
        {
            // Determine the size of the text
            SizeF fontSize = g.MeasureString(theText, cFont);

            // The measured size is rounded down and then increased by one, and the box adds
            // boxMargin on both sides. Example: a measured width of 20.4 gives 21 + 3 + 3 = 27.
            int fontWidth = 1 + (int)fontSize.Width;
            int fontHeight = 1 + (int)fontSize.Height;

            // Box width.
            squareWidth = fontWidth + boxMargin + boxMargin;

            // Print the text
            if (transparent)
            {
                // Pruned boxes keep their layout but draw at alpha 50, with light grey text
                // whatever textBrush is.
                int alpha = 50;
                // When transparent is true, backBrush must be a SolidBrush, because it is cast to
                // read its colour.
                Color clr = Color.FromArgb(alpha, ((SolidBrush)backBrush).Color);
                SolidBrush myBrush = new SolidBrush(clr);

                // Boxes start one pixel below orgY, and the text one pixel lower still.
                g.FillRectangle(myBrush, new Rectangle(orgX, orgY + 1, squareWidth, fontHeight));
                g.DrawString(theText, cFont, Brushes.LightGray, 
                                    new Rectangle(orgX + boxMargin, 
                                    orgY + 2, squareWidth, fontHeight));

                clr = Color.FromArgb(alpha, borderPen.Color);
                Pen borderPenColor = new Pen(clr, 1);
                g.DrawRectangle(borderPenColor, orgX, orgY + 1, squareWidth, fontHeight);
            }
            else
            {
                g.FillRectangle(backBrush, new Rectangle(orgX, orgY + 1, squareWidth, fontHeight));
                g.DrawString(theText, cFont, textBrush, 
                                    new Rectangle(orgX + boxMargin, 
                                    orgY + 2, squareWidth, fontHeight));

                g.DrawRectangle(borderPen, orgX, orgY + 1, squareWidth, fontHeight);
            }
        }

        /// <summary>
        /// This overload always draws unpruned links in black.
        /// </summary>
        public bool plotLinkToParent(Graphics g, RTreeNode theNode, RTreeNode parentNode, 
                                        RTreeNodePlot parentNodePlot)
        {
            return  PlotLinkToParent(g,theNode,parentNode, parentNodePlot,Pens.Black);
        }

        public bool PlotLinkToParent(Graphics g, RTreeNode theNode, RTreeNode parentNode, 
                                        RTreeNodePlot parentNodePlot, Pen pen)
        {
            Pen penColor = null;

            // Select the line color
            if (theNode.IsPruned)
            {
                // Links to pruned nodes are drawn in light grey, whatever pen is passed in.
                penColor = Pens.LightGray;
            }
            else
            {
                penColor = pen;
            }
            // A non-null parentNode requires parentNodePlot and parentNode.LeftChild to be
            // non-null as well.
            if (parentNode != null)
            {
                //                          Child Edge          Parent Edge
                g.DrawLine(penColor, this.nodeLocation.X - margin, this.nodeLocation.Y,
                    parentNodePlot.NodeLocation.X, this.nodeLocation.Y);

                // The link is an elbow: a horizontal line at the child's height out to the
                // parent's X, then a vertical line to the parent square. A left child joins the
                // bottom edge at Y + 6, and a right child joins the top edge at Y - 6.
                if (theNode.NodeIndex == parentNode.LeftChild.NodeIndex)
                {
                    // Plot for left child
                    g.DrawLine(penColor, parentNodePlot.NodeLocation.X, this.nodeLocation.Y,
                        parentNodePlot.NodeLocation.X, parentNodePlot.NodeLocation.Y +
                       margin + 1);
                }
                else
                {
                    // Plot for right child
                    g.DrawLine(penColor, parentNodePlot.NodeLocation.X, this.nodeLocation.Y,
                        parentNodePlot.NodeLocation.X, parentNodePlot.NodeLocation.Y -
                                        margin - 1);
                }
            }
            else
            {
                // No parent exists.  Draw the line facing left
                g.DrawLine(penColor, this.nodeLocation.X - margin, this.nodeLocation.Y,
                    this.nodeLocation.X - margin - 20, this.nodeLocation.Y);
            }
            // The root has no parent, so it gets a 20 pixel stub pointing left from its square.
            return true;
        }

        #endregion
    }
}
