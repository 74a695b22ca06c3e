/*
 * Draws a zoomable, pannable tree of TreeDiagramNode objects, with an information panel and colour
 * legend fixed in the top-left corner of the control. It also keeps node selection in step with
 * DataManager sample IDs. The view state is a diagram-space point (x, y), shown at the centre of
 * the control's display area, plus a clamped zoom factor; Draw, ZoomToPoint and the translate
 * helpers all use this one mapping. Mouse and context-menu handlers change the collapse state, the
 * layout or the view, then raise OnDisplayChanged so the host can repaint. A selection click is
 * not applied directly: it is published on DataSelectionChanged, and the constructor subscribes
 * HandleDataSelectionChanged to that same event, so local clicks and outside selections both take
 * one path through featureNodeMap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;


using DravoNia.Imaging;
using DravoNia.Modeling;

namespace SVCell.ZenreRo.Views
{
    public class TreeDiagram : IDataLinkListener, IDataLinkBroadcaster
    {
        /// <summary>
        /// Font for the info panel lines; its integer Size (12) plus DIAGRAM_LINE_SPACING gives a
        /// 17 pixel step per line in both drawing and sizing.
        /// </summary>
        private static readonly Font DIAGRAM_INFO_FONT = new Font("Times New Roman", 12f);
        private static readonly Brush DIAGRAM_INFO_BACKGROUND_COLOR = Brushes.LightBlue;
        private static readonly Pen DIAGRAM_INFO_BORDER_COLOR = Pens.Black;

        private const int DIAGRAM_INFO_PADDING = 5;
        private const int DIAGRAM_LINE_SPACING = 5;
        private const int LEGEND_LABEL_PADDING = 6;

        /// <summary>
        /// Origin of the info panel in display space. The parameterless RedoLayout places the tree
        /// starting at the panel's left edge and below its bottom edge.
        /// </summary>
        private const int DIAGRAM_INFO_X = 0;
        private const int DIAGRAM_INFO_Y = 0;
        /// <summary>
        /// Positions of the lines as resetDiagramInfo builds them: node count, then a blank line,
        /// then the selected node's measures.
        /// </summary>
        private const int NODE_COUNT_INDEX = 0;
        private const int BLANK_LINE_INDEX = 1;
        private const int SELECTED_NODE_INFO_INDEX = 2;

        /// <summary>
        /// First zoom offered in the Zoom submenu; getDefaultMenuItems doubles it for each of the
        /// NUM_ZOOM_LEVELS entries.
        /// </summary>
        private const float MENU_LOWEST_ZOOM = 0.125f;
        private const int NUM_ZOOM_LEVELS = 7; // Note: 0.125, 0.25, 0.5, 1, 2, 4, 8

        /// <summary>
        /// Lower and upper bounds applied by both the ZoomScale setter and ZoomToPoint.
        /// </summary>
        private const float MIN_ZOOM_SCALE = 0.01f;
        private const float MAX_ZOOM_SCALE = 8.0f;

        /*Data*/
        private Rectangle bounds;
        /// <summary>
        /// Field passed to the constructor; it is only stored here.
        /// </summary>
        private Field sourceField;
        private TreeDiagramNode root;

        /// <summary>
        /// Set by layout and zoom changes and cleared at the start of Draw; hosts read it through
        /// NeedsRedraw.
        /// </summary>
        private bool needsRedraw = true;

        /*Diagram Info Members*/
        private Rectangle diagramInfoBounds;

        /// <summary>
        /// One legend entry: a colour swatch followed by its text, both bordered in Color.
        /// </summary>
        private struct LegendLabel
        {
            public string Label;
            public Brush Color;
        }
        private List<LegendLabel> legendLabels = new List<LegendLabel>();

        /// <summary>
        /// treeContextMenu opens on empty space and nodeContextMenu on a node; the node menu adds
        /// "Center on Node", which acts on rightClickedNode.
        /// </summary>
        private ContextMenu treeContextMenu, nodeContextMenu;
        private int nodeCount;
        private string[] diagramInfo = new string[0];

        /*Events*/
        public EventHandler OnDisplayChanged { get; set; }

        /*Display Data*/
        private float x;
        /// <summary>
        /// Diagram-space X shown at the horizontal centre of the display; OnDisplayChanged is
        /// raised only when the value actually changes.
        /// </summary>
        public float X
        {
            get { return x; }
            set
            {
                if (x != value)
                {
                    x = value;
                    if (OnDisplayChanged != null)
                        OnDisplayChanged(this, EventArgs.Empty);
                }
            }
        }

        private float y;
        public float Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    if (OnDisplayChanged != null)
                        OnDisplayChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sets both coordinates together so that only one OnDisplayChanged is raised; the
        /// comparison uses the current location read through the getter.
        /// </summary>
        public PointF DisplayLocation
        {
            get { return new PointF(x, y); }
            set
            {
                if (DisplayLocation != value)
                {
                    x = value.X;
                    y = value.Y;
                    if (OnDisplayChanged != null)
                        OnDisplayChanged(this, EventArgs.Empty);
                }
            }
        }

        private float zoomScale = 1.0f;
        /// <summary>
        /// The change check runs before clamping, so assigning 20 while the scale is already 8
        /// clamps back to 8 and still raises OnDisplayChanged.
        /// </summary>
        public float ZoomScale
        {
            get { return zoomScale; }
            set
            {
                if (zoomScale != value)
                {
                    zoomScale = value;
                    if (zoomScale < MIN_ZOOM_SCALE)
                        zoomScale = MIN_ZOOM_SCALE;
                    else if (zoomScale > MAX_ZOOM_SCALE)
                        zoomScale = MAX_ZOOM_SCALE;

                    needsRedraw = true;
                    if (OnDisplayChanged != null)
                        OnDisplayChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Client size of the control, copied by HandleDisplayAreaChanged. Until that runs it is
        /// zero, and the view centre maps to display point (0, 0).
        /// </summary>
        private SizeF displayArea;

        public bool NeedsRedraw { get { return needsRedraw; } }

        /// <summary>
        /// Node under the cursor at the last right click; the "Center on Node" menu item reads it
        /// later.
        /// </summary>
        private TreeDiagramNode rightClickedNode;
        /// <summary>
        /// Nodes currently selected, in the order HandleDataSelectionChanged added them;
        /// SelectedNode is the first one.
        /// </summary>
        private List<TreeDiagramNode> selectedNodes = new List<TreeDiagramNode>();

        /// <summary>
        /// Maps each Feature to its node so that sample IDs from selection events can be resolved;
        /// remapTree rebuilds it whenever Root changes.
        /// </summary>
        private Dictionary<Feature, TreeDiagramNode> featureNodeMap = new Dictionary<Feature,TreeDiagramNode>();

        /// <summary>
        /// Starts with an empty root and a zero-size info panel at the panel origin.
        /// </summary>
        public TreeDiagram(Field skeletonField)
        {
            sourceField = skeletonField;
            root = new TreeDiagramNode();
            diagramInfoBounds = new Rectangle(DIAGRAM_INFO_X, DIAGRAM_INFO_Y, 0, 0);
            initContextMenus();

            // Wires local selection handling through the public event: a left click raises
            // DataSelectionChanged, and because this handler is subscribed, the diagram updates
            // its own selection by the same route as for outside changes.
            dataSelectionChangedHandler += HandleDataSelectionChanged;
            DataSelectionChanged += DataSelectionChangedHandler;
        }

        /// <summary>
        /// Both menus share the default items; the node menu appends a separator and "Center on
        /// Node".
        /// </summary>
        private void initContextMenus()
        {
            treeContextMenu = new ContextMenu(getDefaultMenuItems());

            List<MenuItem> nodeMenuItems = new List<MenuItem>(getDefaultMenuItems());
            MenuItem separatorMenuItem = new MenuItem("-");
            nodeMenuItems.Add(separatorMenuItem);
            MenuItem centerOnNodeMenuItem = new MenuItem("Center on Node", (sender, e) => centerOnNode(rightClickedNode));
            nodeMenuItems.Add(centerOnNodeMenuItem);

            nodeContextMenu = new ContextMenu(nodeMenuItems.ToArray());
        }

        /// <summary>
        /// Builds fresh MenuItem instances on each call, because the two context menus need
        /// separate items.
        /// </summary>
        private MenuItem[] getDefaultMenuItems()
        {
            MenuItem collapseMenuItem = new MenuItem("Collapse All", OnCollapseAllClicked);
            MenuItem expandMenuItem = new MenuItem("Expand All", OnExpandAllClicked);
            MenuItem resetViewMenuItem = new MenuItem("Reset View", OnResetViewClicked);
            // "Show selected" collapses everything except the paths leading to selected nodes.
            MenuItem showSelectedOnlyMenuItem = new MenuItem("Show selected", (sender, e) => hideUnselectedNodes());

            MenuItem zoomMenu = new MenuItem("Zoom");
            var zoom = MENU_LOWEST_ZOOM;
            // Produces NUM_ZOOM_LEVELS entries whose Tag holds the boxed float zoom, which
            // OnZoomMenuItemClicked casts back.
            for (int i = 0; i < NUM_ZOOM_LEVELS; ++i)
            {
                string zoomLabel = String.Format("{0:#.###}%", zoom);
                MenuItem zoomItem = new MenuItem(zoomLabel, OnZoomMenuItemClicked);
                zoomItem.Tag = zoom;
                zoomMenu.MenuItems.Add(zoomItem);
                zoom *= 2f;
            }

            return new MenuItem[] { collapseMenuItem, expandMenuItem, resetViewMenuItem, showSelectedOnlyMenuItem, zoomMenu };
        }

        /// <summary>
        /// Replacing the root runs a fixed sequence: clear the selection, count the nodes, rebuild
        /// featureNodeMap, rebuild the info lines (just the count and a blank line, since nothing
        /// is selected), lay out the tree, then centre the view on the new root at zoom 1.
        /// </summary>
        public TreeDiagramNode Root
        {
            get { return root; }
            set
            {
                if (root != value)
                {
                    root = value;
                    selectedNodes.Clear();
                    nodeCount = root.GetNodeCount();
                    remapTree();
                    resetDiagramInfo();

                    RedoLayout();
                    OnResetViewClicked(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// First selected node, or null when nothing is selected; the info panel and the zoom menu
        /// use only this node.
        /// </summary>
        private TreeDiagramNode SelectedNode
        {
            get 
            {
                if (selectedNodes.Count > 0)
                    return selectedNodes[0];
                else
                    return null;
            }
        }

        public Size MinimumSize { get; set; }

        /// <summary>
        /// Lays out the whole tree below the info panel. The diagram bounds are the wider of the
        /// panel and the tree, as tall as the tree's bottom, and at least MinimumSize.
        /// </summary>
        public void RedoLayout()
        {
            root.BuildSubTreeSizes();
            root.ReCenterNode(diagramInfoBounds.Left, diagramInfoBounds.Bottom);

            Size size = new Size(
                Math.Max(diagramInfoBounds.Width, root.SubTreeBounds.Width),
                root.SubTreeBounds.Bottom);

            bounds = new Rectangle(new Point(0, 0), size);
            bounds.Width = Math.Max(bounds.Width, MinimumSize.Width);
            bounds.Height = Math.Max(bounds.Height, MinimumSize.Height);

            // Grows the bounds by one pixel in each direction after the MinimumSize clamp.
            bounds.Width += 1;
            bounds.Height += 1;

            needsRedraw = true;
            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lays out again while keeping trackedNode fixed on screen. The view centre is shifted by
        /// the same amount the node's VisualArea location moved, so a node that moves 40 units
        /// right also moves the view 40 units right. This overload lays out from (0, 0), not below
        /// the info panel.
        /// </summary>
        public void RedoLayout(TreeDiagramNode trackedNode)
        {
            Rectangle beforeBounds = trackedNode.VisualArea;
            PointF beforeCenter = beforeBounds.Location;

            root.BuildSubTreeSizes();
            root.ReCenterNode(0, 0);
            bounds = root.SubTreeBounds;

            PointF afterCenter = trackedNode.VisualArea.Location;
            x += afterCenter.X - beforeCenter.X;
            y += afterCenter.Y - beforeCenter.Y;

            needsRedraw = true;
            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /* Pan and center */
        public void Draw(Graphics g, Rectangle clippingRectangle)
        {
            // Cleared first, so a change made during drawing marks the diagram for another redraw.
            needsRedraw = false;

            // With Append order, a diagram point is shifted by (-x, -y), then scaled, then moved
            // to the display centre. This matches translateToDisplaySpace, so the point (x, y)
            // lands at the middle of the control.
            g.TranslateTransform(-x, -y, System.Drawing.Drawing2D.MatrixOrder.Append);
            g.ScaleTransform(zoomScale, zoomScale, System.Drawing.Drawing2D.MatrixOrder.Append);
            g.TranslateTransform(displayArea.Width / 2f, displayArea.Height / 2f, System.Drawing.Drawing2D.MatrixOrder.Append);

            // Nodes are tested against the clip region in diagram coordinates, because they are
            // drawn under the transform.
            clippingRectangle = translateToDiagramSpace(clippingRectangle);
            root.Draw(g, clippingRectangle);

            // Resets to the identity so the info panel is drawn in fixed display pixels,
            // unaffected by pan or zoom.
            g.Transform = new System.Drawing.Drawing2D.Matrix();
            drawDiagramInfo(g, clippingRectangle);
        }

        private Point translateToDiagramSpace(Point displaySpaceCoordinate)
        {
            PointF p = translateToDiagramSpace((PointF)displaySpaceCoordinate);
            return new Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// Inverse of translateToDisplaySpace. With a display width of 800, zoom 2 and x = 100,
        /// display X 600 becomes (600 - 400) / 2 + 100 = 200.
        /// </summary>
        private PointF translateToDiagramSpace(PointF displaySpaceCoordinate)
        {
            return new PointF(
                (displaySpaceCoordinate.X - displayArea.Width / 2f) / zoomScale + x,
                (displaySpaceCoordinate.Y - displayArea.Height / 2f) / zoomScale + y);
        }

        /// <summary>
        /// Converts both corners separately, so the size scales by 1 / zoomScale; the integer
        /// version truncates each corner.
        /// </summary>
        private Rectangle translateToDiagramSpace(Rectangle displayRectangle)
        {
            Point topLeft = displayRectangle.Location;
            Point bottomRight = new Point(displayRectangle.Right, displayRectangle.Bottom);

            topLeft = translateToDiagramSpace(topLeft);
            bottomRight = translateToDiagramSpace(bottomRight);
            return new Rectangle(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        private RectangleF translateToDiagramSpace(RectangleF displayRectangle)
        {
            PointF topLeft = displayRectangle.Location;
            PointF bottomRight = new PointF(displayRectangle.Right, displayRectangle.Bottom);

            topLeft = translateToDiagramSpace(topLeft);
            bottomRight = translateToDiagramSpace(bottomRight);
            return new RectangleF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        private Point translateToDisplaySpace(Point diagramSpaceCoordinate)
        {
            PointF p = translateToDisplaySpace((PointF)diagramSpaceCoordinate);
            return new Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// Maps diagram coordinates to display pixels: the offset from the view centre (x, y) is
        /// multiplied by zoomScale and then moved to the centre of the display area.
        /// </summary>
        private PointF translateToDisplaySpace(PointF diagramSpaceCoordinate)
        {
            return new PointF(
                (diagramSpaceCoordinate.X - x) * zoomScale + displayArea.Width / 2f,
                (diagramSpaceCoordinate.Y - y) * zoomScale + displayArea.Height / 2f);
        }

        private Rectangle translateToDisplaySpace(Rectangle diagramRectangle)
        {
            Point topLeft = diagramRectangle.Location;
            Point bottomRight = new Point(diagramRectangle.Right, diagramRectangle.Bottom);

            topLeft = translateToDisplaySpace(topLeft);
            bottomRight = translateToDisplaySpace(bottomRight);
            return new Rectangle(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        private RectangleF translateToDisplaySpace(RectangleF diagramRectangle)
        {
            PointF topLeft = diagramRectangle.Location;
            PointF bottomRight = new PointF(diagramRectangle.Right, diagramRectangle.Bottom);

            topLeft = translateToDisplaySpace(topLeft);
            bottomRight = translateToDisplaySpace(bottomRight);
            return new RectangleF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        /// <summary>
        /// Draws the panel background and border, the legend row inside the padding, and then one
        /// line of diagramInfo per 17 pixel step below the legend.
        /// </summary>
        private void drawDiagramInfo(Graphics g, Rectangle clippingRectangle)
        {
            g.FillRectangle(DIAGRAM_INFO_BACKGROUND_COLOR, diagramInfoBounds);
            g.DrawRectangle(DIAGRAM_INFO_BORDER_COLOR, diagramInfoBounds);

            Rectangle drawnLegendBounds;
            drawLegendLabels(g, DIAGRAM_INFO_PADDING + diagramInfoBounds.X, DIAGRAM_INFO_PADDING + diagramInfoBounds.Y, out drawnLegendBounds);

            int y = drawnLegendBounds.Bottom + DIAGRAM_INFO_PADDING;
            int x = drawnLegendBounds.X;

            foreach (var info in diagramInfo)
            {
                g.DrawString(info, DIAGRAM_INFO_FONT, Brushes.Black, x, y);
                y += (int)DIAGRAM_INFO_FONT.Size + DIAGRAM_LINE_SPACING;
            }
        }

        /// <summary>
        /// Lays the legend out left to right: for each entry, a swatch box filled with its colour,
        /// then a white box holding its text, both bordered in that colour. LEGEND_LABEL_PADDING
        /// separates entries and is removed again after the last one. The height comes from
        /// measuring a sample string in the info font. The same routine also serves as the
        /// measuring pass for findDiagramInfoBounds.
        /// </summary>
        private void drawLegendLabels(Graphics g, int x, int y, out Rectangle legendBounds)
        {
            int startingX = x;
            int width = 0;

            SizeF measuredSize = g.MeasureString("ABC", DIAGRAM_INFO_FONT);
            int height = (int)measuredSize.Height;

            int currentWidth;
            for (int i = 0; i < legendLabels.Count; ++i)
            {
                var curr = legendLabels[i];
                Pen borderPen = new Pen(curr.Color,1f);
                plotTextAndBox(g, "  ", DIAGRAM_INFO_FONT, Brushes.Black, curr.Color, borderPen, x + width, y, false, out currentWidth);
                width += currentWidth;
                plotTextAndBox(g, curr.Label, DIAGRAM_INFO_FONT, Brushes.Black, Brushes.White, borderPen, x + width, y, false, out currentWidth);
                width += currentWidth + LEGEND_LABEL_PADDING;
            }
            legendBounds = new Rectangle(startingX, y, width - LEGEND_LABEL_PADDING, height);
            
        }

        /// <summary>
        /// Sizes the info panel by running the legend layout on a 1x1 bitmap's Graphics, which
        /// measures without drawing on screen.
        /// </summary>
        private Rectangle findDiagramInfoBounds()
        {
            Bitmap bmp = new Bitmap(1, 1);
            Graphics g = Graphics.FromImage(bmp);

            Rectangle legendBounds;
            drawLegendLabels(g, DIAGRAM_INFO_PADDING, DIAGRAM_INFO_PADDING, out legendBounds);

            // Text lines are given a fixed width of 300; their height is the line count times 17,
            // so three lines take 51 pixels below the legend.
            Rectangle approximateBounds = new Rectangle(DIAGRAM_INFO_X, legendBounds.Bottom,
                300, diagramInfo.Length * ((int)DIAGRAM_INFO_FONT.Size + DIAGRAM_LINE_SPACING));

            int x, y;
            x = y = 0;

            // The panel spans from (0, 0) to the larger right and bottom edges of legend and text,
            // plus DIAGRAM_INFO_PADDING.
            int maxWidth = Math.Max(legendBounds.Right, approximateBounds.Right) + DIAGRAM_INFO_PADDING;
            int maxHeight = Math.Max(approximateBounds.Bottom, legendBounds.Bottom) + DIAGRAM_INFO_PADDING;
            return new Rectangle(x, y, maxWidth - x, maxHeight - y);
        }

        /// <summary>
        /// Helper function that plots a text string onto the Device Context
        /// at the passed x,y coordinates and draws a small box around it.
        /// This function allows for transparency of the box
        /// </summary>
        /// <param name="theText">The string to be plotted</param>
        /// <param name="cFont">The font to be used</param>
        /// <param name="textBrush">The brush to be used for the text</param>
        /// <param name="backBrush">The brush to be used to fill the box around the text</param>
        /// <param name="borderPen">The pen to be used to draw a border around the text box</param>
        /// <param name="orgX">The X origin where the plotting is to start</param>
        /// <param name="orgY">The Y origin where the plotting is to start</param> 
        /// <param name="squareWidth">Returns the width of the text square</param>
        private void plotTextAndBox(Graphics g, string theText, Font cFont,
                             Brush textBrush, Brush backBrush, Pen borderPen,
                             int orgX, int orgY, bool transparent, out int squareWidth)
        {
            //Draw Text 1st to get text rect
            SizeF sizeText = g.MeasureString(theText, cFont);
            // Measured sizes are truncated and then increased by one; squareWidth then adds 10,
            // leaving 5 pixels of margin on each side because the text is inset by 5.
            int textWidth = 1 + (int)sizeText.Width;
            int textHeight = 1 + (int)sizeText.Height;

            //Make some space around the text
            squareWidth = textWidth + 10;



            // The transparent path needs backBrush to be a SolidBrush because of the cast. It uses
            // alpha 50 for the fill and the border and draws the text in LightGray in place of
            // textBrush.
            if (transparent)
            {
                int aTransparency = 50;
                Color semiTransFillColor = Color.FromArgb(aTransparency, ((SolidBrush)backBrush).Color);
                SolidBrush semiTransBrush = new SolidBrush(semiTransFillColor);

                //Draw the filled box around the text
                g.FillRectangle(semiTransBrush, new Rectangle(orgX, orgY + 1, squareWidth, textHeight));
                g.DrawString(theText, cFont, Brushes.LightGray, new Rectangle(orgX + 5, orgY + 2, squareWidth, textHeight));

                //Draw border around box
                semiTransFillColor = Color.FromArgb(aTransparency, borderPen.Color);
                Pen semiTransBorderPen = new Pen(semiTransFillColor, 1.0f);
                g.DrawRectangle(semiTransBorderPen, orgX, orgY + 1, squareWidth, textHeight);
            }
            else
            {
                //Draw the filled box around the text
                g.FillRectangle(backBrush, new Rectangle(orgX, orgY + 1, squareWidth, textHeight));
                g.DrawString(theText, cFont, textBrush, new Rectangle(orgX + 5, orgY + 2, squareWidth, textHeight));

                //Draw border around box
                g.DrawRectangle(borderPen, orgX, orgY + 1, squareWidth, textHeight);
            }
        }

        /// <summary>
        /// Expects a point already in diagram space; the callers convert mouse locations first.
        /// </summary>
        private TreeDiagramNode getClickedNode(Point click)
        {
            return root.GetClickedNode(click);
        }

        /// <summary>
        /// Collapses every node, lays out from (0, 0) and moves the view centre back to the diagram
        /// origin.
        /// </summary>
        public void CollapseAll()
        {
            root.CollapseAll();

            root.BuildSubTreeSizes();
            root.ReCenterNode(0, 0);
            bounds = root.SubTreeBounds;

            needsRedraw = true;
            x = y = 0;

            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Expands every node and shifts the view by half of the growth in tree size, using integer
        /// division; if the width grows from 100 to 300, x increases by 100.
        /// </summary>
        public void ExpandAll()
        {
            Rectangle prevBounds = root.SubTreeBounds;
            root.ExpandAll();

            root.BuildSubTreeSizes();
            root.ReCenterNode(0, 0);
            bounds = root.SubTreeBounds;

            needsRedraw = true;

            Rectangle newBounds = root.SubTreeBounds;
            x += (newBounds.Width - prevBounds.Width) / 2;
            y += (newBounds.Height - prevBounds.Height) / 2;

            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Appends a legend entry and re-measures the info panel at once, so its bounds include the
        /// new entry. The tree layout is not redone here.
        /// </summary>
        public void AddLegendLabel(string label, Brush labelColor)
        {
            var l = new LegendLabel();
            l.Label = label;
            l.Color = labelColor;

            legendLabels.Add(l);
            diagramInfoBounds = findDiagramInfoBounds();
        }

        /// <summary>
        /// Builds the panel text: the node count, a blank line, and, when a node is selected, one
        /// "measure: value" line for each measure of that node's sample. Each value is matched to
        /// its measure by index.
        /// </summary>
        private void resetDiagramInfo()
        {
            List<string> info = new List<string>(3);
            info.Add("Number of Nodes: " + nodeCount.ToString());
            info.Add("");
            if (SelectedNode != null)
            {
                int sampleId = DataManager.Instance.AcquireSampleID(SelectedNode.Data);
                var measures = DataManager.Instance.GetAllMeasures(sampleId, false);
                var values = DataManager.Instance.GetValues(new List<string>(measures), sampleId);
                for (int i = 0; i < measures.Length; ++i)
                {
                    info.Add(string.Format("{0}: {1}", measures[i], values[i]));
                }
            }

            diagramInfo = info.ToArray();
            
        }

        #region helpers

        /// <summary>
        /// Clears the map before refilling it from the current root, so features from a replaced
        /// tree are not kept.
        /// </summary>
        private void remapTree()
        {
            featureNodeMap.Clear();
            root.MapDataToNode(featureNodeMap);
        }

        /// <summary>
        /// Collapses the whole tree, then expands only the proper ancestors of each selected node,
        /// so every selected node becomes visible. The selected nodes themselves stay collapsed
        /// unless they are also ancestors of another selected node.
        /// </summary>
        private void hideUnselectedNodes()
        {
            var subTreeVisible = new Dictionary<TreeDiagramNode, bool>(nodeCount);
            root.CollapseAll();

            // initialize subtree structure
            foreach (var f in featureNodeMap.Values)
            {
                // Every node held in featureNodeMap starts out hidden; the indexer below requires
                // each ancestor it visits to be one of these keys.
                subTreeVisible.Add(f, false);
            }

            // For each selected node mark every node above as visible
            foreach (var n in selectedNodes)
            {
                // The walk up from a node stops at the first ancestor that is already marked,
                // because everything above that ancestor was marked by an earlier walk.
                for (TreeDiagramNode curr = n.Parent; curr != null && !subTreeVisible[curr]; curr = curr.Parent)
                {
                    subTreeVisible[curr] = true;
                }
            }

            // foreach node, set expanded to true iff the subtree contains a selected node
            foreach (var nd in subTreeVisible.Keys)
            {
                nd.IsCollapsed = !subTreeVisible[nd];
            }

            RedoLayout();
        }

        /// <summary>
        /// Makes the node's centre the view centre, which puts it in the middle of the display at
        /// the current zoom.
        /// </summary>
        private void centerOnNode(TreeDiagramNode centerNode)
        {
            x = centerNode.CenterX;
            y = centerNode.CenterY;

            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Zooms while keeping the diagram point under displayPoint fixed. With a display width of
        /// 800, displayPoint.X 600, x = 0 and zoom 1 becoming 2, x becomes 200 - 100 = 100, and the
        /// point under the cursor stays at 200 before and after.
        /// </summary>
        public void ZoomToPoint(Point displayPoint, float newZoom)
        {
            if (newZoom < MIN_ZOOM_SCALE)
                newZoom = MIN_ZOOM_SCALE;
            else if (newZoom > MAX_ZOOM_SCALE)
                newZoom = MAX_ZOOM_SCALE;

            x = (displayPoint.X - (displayArea.Width / 2f))/zoomScale + x - (displayPoint.X - (displayArea.Width / 2f)) / newZoom;
            y = (displayPoint.Y - (displayArea.Height / 2f))/zoomScale + y - (displayPoint.Y - (displayArea.Height / 2f)) / newZoom;
            zoomScale = newZoom;
            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }
        #endregion

        #region eventHandlers

        /// <summary>
        /// Left clicks select nodes or toggle collapse; right clicks open a context menu. Other
        /// buttons are ignored.
        /// </summary>
        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                onMouseLeftClicked(sender, e);
            else if (e.Button == MouseButtons.Right)
                onMouseRightClicked(sender, e);
        }

        private void onMouseLeftClicked(object sender, MouseEventArgs e)
        {
            // Mouse locations arrive in display pixels and must be converted before hit-testing.
            Point click = translateToDiagramSpace(e.Location);

            TreeDiagramNode n = root.GetClickedNode(click);

            if (n != null)
            {
                // A click on the collapse button toggles the node and relayouts with that node
                // held in place on screen. A click anywhere else on the node selects it.
                if (n.IsCollapseButtonClicked(click))
                {
                    n.ToggleCollapse();
                    this.RedoLayout(n);
                }
                else
                {
                    // The selection is replaced rather than extended: every selected sample is
                    // listed as removed and the clicked one as added. Removals are applied before
                    // additions, so clicking a node that is already selected leaves it selected.
                    var addedIds = new List<int>();
                    var removedIds = new List<int>();


                    foreach (var f in selectedNodes)
                    {
                        removedIds.Add(DataManager.Instance.GetSampleID(f.Data));
                    }
                    // GetSampleID is used here, while resetDiagramInfo uses AcquireSampleID.
                    addedIds.Add(DataManager.Instance.GetSampleID(n.Data));

                    var args = new DataLinkEventArgs2(addedIds, removedIds);

                    if(DataSelectionChanged != null)
                        DataSelectionChanged(this, args);

                }
            }
        }

        private void onMouseRightClicked(object sender, MouseEventArgs e)
        {
            Point locationClicked = e.Location;
            Point diagramLoc = translateToDiagramSpace(locationClicked);
            // Records the node under the cursor, or null on empty space; this choice sets which
            // menu opens and which node "Center on Node" uses.
            rightClickedNode = getClickedNode(diagramLoc);

            Control c = sender as Control;
            // A menu is shown only when the sender is a Control, because the menu is positioned
            // relative to it.
            if (c != null)
            {
                if (rightClickedNode == null)
                {
                    treeContextMenu.Show(c, locationClicked);
                }
                else
                {
                    nodeContextMenu.Show(c, locationClicked);
                }
            }
        }

        /// <summary>
        /// Applies a selection change given as sample IDs. Each ID is resolved to its owning
        /// Feature and then to a node through featureNodeMap; IDs with no owner or no node in this
        /// tree are skipped. Afterwards the info lines and the panel size are rebuilt.
        /// </summary>
        public void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
        {
            foreach (var id in e.RemovedDataIDs)
            {
                Feature f = DataManager.Instance.GetOwner<Feature>(id);
                TreeDiagramNode n;

                if (f != null && featureNodeMap.TryGetValue(f, out n))
                {
                    n.IsSelected = false;
                    selectedNodes.Remove(n);
                }
            }

            foreach (var id in e.AddedDataIDs)
            {
                Feature f = DataManager.Instance.GetOwner<Feature>(id); 
                TreeDiagramNode n;

                if (f != null && featureNodeMap.TryGetValue(f, out n))
                {
                    n.IsSelected = true;
                    selectedNodes.Add(n);
                }
            }

            resetDiagramInfo();
            diagramInfoBounds = findDiagramInfoBounds();

            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        public void HandleDisplayAreaChanged(object sender, EventArgs e)
        {
            // The sender must be the hosting Control; its client size becomes the display area
            // that every coordinate mapping centres on.
            Rectangle d = (sender as Control).ClientRectangle;
            displayArea = new SizeF(d.Width, d.Height);
            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts a drag in pixels into diagram units; dragging 20 pixels right at zoom 2 moves
        /// the view centre 10 units left, so the content follows the cursor.
        /// </summary>
        public void OnDiagramDragged(int dx, int dy)
        {
            x -= dx/zoomScale;
            y -= dy/zoomScale;
            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A double click anywhere on a node toggles its collapse state, the same as a click on its
        /// collapse button.
        /// </summary>
        public void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point click = e.Location;
            click = translateToDiagramSpace(click);

            TreeDiagramNode n = getClickedNode(click);

            if (n != null)
            {
                n.ToggleCollapse();
                this.RedoLayout(n);
            }
        }

        public void OnCollapseAllClicked(object sender, EventArgs e)
        {
            CollapseAll();
        }

        public void OnExpandAllClicked(object sender, EventArgs e)
        {
            ExpandAll();
        }

        /// <summary>
        /// Returns to zoom 1 centred on the root, assigning the fields directly so OnDisplayChanged
        /// is raised only once.
        /// </summary>
        public void OnResetViewClicked(object sender, EventArgs e)
        {
            zoomScale = 1.0f;

            x = root.CenterX;
            y = root.CenterY;

            if (OnDisplayChanged != null)
                OnDisplayChanged(this, EventArgs.Empty);
        }

        /// Note: MenuItem tag should be the float of what the zoom should be.
        public void OnZoomMenuItemClicked(object sender, EventArgs e)
        {
            // The Tag must hold a boxed float, as getDefaultMenuItems sets it; any other type
            // makes the cast throw.
            MenuItem mItem = (MenuItem)sender;
            float zoom = (float)mItem.Tag;

            // When a node is selected, the zoom keeps that node's LeftCenter point fixed on
            // screen; otherwise the ZoomScale setter zooms around the view centre.
            if(SelectedNode != null)
            {
                ZoomToPoint(translateToDisplaySpace(SelectedNode.LeftCenter), zoom);
                return;
            }
            
            ZoomScale = zoom;
        }


        #endregion eventHandlers
        #region IDataLinkListener
        /// <summary>
        /// Built in the constructor around HandleDataSelectionChanged and exposed through
        /// DataSelectionChangedHandler.
        /// </summary>
        protected DataLinkEventHandler2 dataSelectionChangedHandler;
        public event DataLinkEventHandler2 DataSelectionChanged;

        protected DataLinkEventHandler dataUpdatedHandler;
        public event DataLinkEventHandler DataUpdated;

        protected DataLinkEventHandler dataRemovedHandler;
        public event DataLinkEventHandler DataRemoved;

        public event DataLinkEventHandler GVSelectionChanged;

        /// <summary>
        /// Listening starts enabled and focus-link listening starts disabled; these properties only
        /// store the flags.
        /// </summary>
        protected bool dataLinkListeningEnabled = true;
        public bool DataLinkListeningEnabled { get { return dataLinkListeningEnabled; } set { dataLinkListeningEnabled = value; } }

        protected bool focusLinkListeningEnabled = false;
        public bool FocusLinkListeningEnabled { get { return focusLinkListeningEnabled; } set { focusLinkListeningEnabled = value; } }

        public DataLinkEventHandler2 DataSelectionChangedHandler { get { return dataSelectionChangedHandler; } }
        public DataLinkEventHandler DataUpdatedHandler { get { return dataUpdatedHandler; } }
        public DataLinkEventHandler DataRemovedHandler { get { return dataRemovedHandler; } }
        public DataLinkEventHandler GVSelectionChangedHandler { get; private set; }
        #endregion

        #region IDataLinkBroadcaster
        /// <summary>
        /// Broadcasting starts enabled; OnDataSelectionChanged checks this flag before raising the
        /// event.
        /// </summary>
        protected bool dataLinkBroadcastingEnabled = true;
        public bool DataLinkBroadcastingEnabled { get { return dataLinkBroadcastingEnabled; } set { dataLinkBroadcastingEnabled = value; } }

        protected bool focusLinkBroadcastingEnabled = false;
        public bool GVModeBroadcastingEnabled { get { return focusLinkBroadcastingEnabled; } set { focusLinkBroadcastingEnabled = value; } }
        #endregion

        #region IDataLinkListener/Broadcaster Protocol
        /// <summary>
        /// Returns an empty array on each read.
        /// </summary>
        public int[] Samples
        {
            get { return new int[0]; }
        }

        public int[] SelectedSamples
        {
            get { return new int[0]; }
        }

        public int? GVSelectedSample { get { return null; } }



        /// <summary>
        /// Raises DataSelectionChanged only when broadcasting is enabled and at least one
        /// subscriber is attached.
        /// </summary>
        private void OnDataSelectionChanged(IList<int> added, IList<int> removed)
        {
            if (this.dataLinkBroadcastingEnabled && DataSelectionChanged != null)
            {
                DataSelectionChanged(this, new DataLinkEventArgs2(added, removed));
            }
        }
        #endregion
    }
}
