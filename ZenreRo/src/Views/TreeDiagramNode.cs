using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.Contracts;
using DravoNia.Imaging;
using DravoNia.Utility.Extension;


namespace SVCell.ZenreRo.Views
{
  public class TreeDiagramNode
  {
    static private readonly Size DEFAULT_NODE_SIZE = new Size( 30, 30 );
    private const int NODE_PADDING = 5;
    private const int BRANCH_DRAWING_WIDTH = 25;
    private const int SYMBOL_PADDING = 5;
    private const int CHILD_CONNECTION_DISTANCE_FROM_PARENT = 5;

    private readonly Font INFORMATION_FONT = new Font( FontFamily.GenericMonospace, 8f );
    static private readonly Brush TEXT_BACKGROUND = new SolidBrush( Color.FromArgb( 115, Color.White ) );
    static private readonly Pen TEXT_BORDER = Pens.Red;
    private readonly Pen SELECTION_OUTLINE = new Pen( Color.Red, 8f );
    #region instance data members
    private bool isCollapsed;
    private bool isSelected;
    private List<TreeDiagramNode> children;
    private int depth;

    private Size dataView;

    /// <summary>
    /// the subtree's size. this attribute is needed to perform transformation between viewport and workspace
    /// </summary>
    private Rectangle subTreeBounds;

    /// <summary>
    /// the color with which the node is filled with.
    /// </summary>
    private Brush fillColor;

    private TreeDiagram diagram;
    #endregion

    #region public accessor
    #region size and display
    /// <summary>
    /// the rectangle in which this node is displayed.
    /// </summary>
    public Rectangle VisualArea { get; set; }

    /// <summary>
    /// the data this node represents.
    /// </summary>
    public Feature Data { get; set; }
    #endregion

    #region hierarchy
    public TreeDiagram Diagram
    {
      get
      {
        return diagram;
      }

      set
      {
        this.diagram = value;
        foreach( var child in children )
          child.Diagram = value;
      }
    }

    /// <summary>
    /// the parent to this node.
    /// </summary>
    public TreeDiagramNode Parent { get; set; }

    /// <summary>
    /// the text to be displayed on the node
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// the text to display near this node when the node is in focus.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// this is a property, so that the diagram can perform the check easily.
    /// </summary>
    public bool IsLeaf
    {
      get
      {
        return 0 >= children.Count;
      }
    }

    /// <summary>
    /// switch that controls if the node should show the subtree when the parent is selected.
    /// </summary>
    public bool IsCollapsed
    {
      get
      {
        return isCollapsed;
      }
      set
      {
        isCollapsed = value;
      }
    }

    /// <summary>
    /// the bounds for the subtree with its root specified by this node.
    /// </summary>
    public Rectangle SubTreeBounds
    {
      get
      {
        return subTreeBounds;
      }


    }

    /// <summary>
    /// the y in workspace of the center of this node.
    /// </summary>
    public int CenterY
    {
      get
      {
        var nodeBounds = VisualArea;
        return (nodeBounds.Top + VisualArea.Bottom) / 2;
      }
    }

    /// <summary>
    /// the x in workspace of the center of this rectangle.
    /// </summary>
    public int CenterX
    {
      get
      {
        var nodeBounds = VisualArea;
        return (nodeBounds.Right + VisualArea.Left) / 2;
      }
    }

    /// <summary>
    /// the point in the workspace that connected to its left node.
    /// </summary>
    public Point LeftCenter
    {
      get
      {
        var nodeBounds = VisualArea;
        return new Point( nodeBounds.Left, ( VisualArea.Top + VisualArea.Bottom ) / 2 );
      }
    }

    /// <summary>
    /// the point in the workspace from which it connects to its right node(s).
    /// </summary>
    public Point RightCenter
    {
      get
      {
        var nodeBounds = VisualArea;
        return new Point( nodeBounds.Right, ( VisualArea.Top + VisualArea.Bottom ) / 2 );
      }
    }

    /// <summary>
    /// the point in the workspace. the top center of this node's view port.
    /// </summary>
    public Point TopCenter
    {
      get
      {
        var nodeBounds = VisualArea;
        return new Point( ( nodeBounds.Left + VisualArea.Right ) / 2, VisualArea.Top );
      }
    }

    /// <summary>
    /// the point in the workspace. the bot center of this node's view port.
    /// </summary>
    public Point BottomCenter
    {
      get
      {
        var nodeBounds = VisualArea;
        return new Point( ( nodeBounds.Left + VisualArea.Right ) / 2, VisualArea.Bottom );
      }
    }
    #endregion

    /// <summary>
    /// this flag determines if the node is selected. a feature being selected also means that other instances refering to the
    /// same feauture should also be selected in the display. this state also means the feature it refers to has been selected.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return isSelected;
      }
      set
      {
        if( isSelected != value )
        {
          isSelected = value;
          if( null != SelectionChanged )
            SelectionChanged( this, new EventArgs() );
        }
      }
    }

    public System.Windows.Forms.MouseEventHandler MouseClick { get; set; }
    public System.Windows.Forms.MouseEventHandler MouseDoubleClick { get; set; }
    public EventHandler SelectionChanged { get; set; }

    /// <summary>
    /// the color with which this node is filled.
    /// </summary>
    public Brush FillColor
    {
      get
      {
        return fillColor;
      }

      set
      {
        fillColor = value;
      }
    }

    /// <summary>
    /// the area in which the collapse button resides.
    /// </summary>
    public Rectangle CollapseButtonArea
    {
      get
      {
        //get the right end of node's visual area, vertically centered.
        var nodeBounds = VisualArea;
        // a 10×10 box whose left edge is 10 pixels inside the node's right edge, vertically
        // centred.
        Point cornerPoint = new Point( nodeBounds.Right - 10, CenterY - 10 / 2 );
        return new Rectangle( cornerPoint, new Size( 10, 10 ) );
      }
    }

    /// <summary>
    /// determines if this node is displayed.
    /// other modules should use only this property to control display state. this property in turns query its parent for its 
    /// displayed state.  before that the parent node has collapsed from this procedure.
    /// </summary>
    public bool IsDisplayed
    {
      get
      {
        // the direct parent's collapsed flag is checked, then the flags further up the tree.
        return ( Parent == null || ( !Parent.isCollapsed && Parent.IsDisplayed ) );
      }
    }
    #endregion

    /// <summary>
    /// create the default node with default display size
    /// </summary>
    public TreeDiagramNode()
    {
      isCollapsed = false;
      isSelected = false;

      Parent = null;
      depth = 0;
      dataView = DEFAULT_NODE_SIZE;

      children = new List<TreeDiagramNode>();

      fillColor = Brushes.Teal;
    }

    /// <summary>
    /// add a child to this node.
    /// </summary>
    /// <param name="child"></param>
    public void AddChild( TreeDiagramNode child )
    {
      child.Parent = this;
      child.depth = this.depth + 1;
      children.Add( child );
    }
    #region drawing
    /// <summary>
    /// not considering node alignment at this stage.
    /// </summary>
    /// <param name="g"></param>
    public void Draw( Graphics g, Rectangle clippingRectangle )
    {
      // subtrees outside the clip area are skipped entirely. This relies on subTreeBounds having
      // been laid out by BuildSubTreeSizes and ReCenterNode.
      if( !subTreeBounds.IntersectsWith( clippingRectangle ) )
        return;

      g.FillEllipse( fillColor, VisualArea );

      if( IsSelected )
        g.DrawEllipse( SELECTION_OUTLINE, VisualArea );

      if( IsLeaf )// don't need to draw anything else for leaves
      {
        g.DrawString( this.Title, INFORMATION_FONT, Brushes.Black, VisualArea.Location );
        return;
      }

      // draw the information inside this node.
      g.DrawString( this.Title, INFORMATION_FONT, Brushes.Black, VisualArea.Location );

      // draw the expand/collapse symbol and update its view area
      if( !isCollapsed )
        g.DrawEllipse( Pens.Black, CollapseButtonArea);
      else
        g.FillEllipse( Brushes.Black, CollapseButtonArea );

      // if this node is collapsed, don't draw anything else.
      if( isCollapsed )
        return;

      // draw branches from one node to another.  this node has to consider that the heights from the children differs greatly.
      Point newParentCorner = RightCenter;
      newParentCorner.X += SYMBOL_PADDING;
      g.DrawLine( Pens.Black, RightCenter, newParentCorner );

      //maximum height of point on vertical line. the line will be drawn between the minimum and the maximum.
      int verticalLineShortest = children[0].CenterY, verticalLineLongest = children[0].CenterY;
      foreach( var child in children )
      {
        int childCenterY = child.CenterY;

        child.Draw( g, clippingRectangle );

        // this node can only be drawn after the position of this child is available, so draw the node, then connect its center to horizontal line.
        g.DrawLine( Pens.Black, newParentCorner.X, childCenterY, child.VisualArea.Left, childCenterY );

        // with else-if, a child below the current maximum is not also checked against the minimum.
        // This is correct because both values start at the first child's position.
        if( childCenterY < verticalLineShortest )
          verticalLineShortest = childCenterY;
        else if( childCenterY > verticalLineLongest )
          verticalLineLongest = childCenterY;

      }

      //draw the vertical line.
      g.DrawLine( Pens.Black, newParentCorner.X, verticalLineShortest, newParentCorner.X, verticalLineLongest );
    }


    public void DrawText( Graphics g, Rectangle clippingRectangle, Rectangle diagramBounds, Font nodeFont )
    {
      if( !IsDisplayed )
        return;

      var stringSize = g.MeasureString( Text, nodeFont );
      Point stringLoc = TopCenter;
      // the text box sits directly above the node, with its left edge at the node's horizontal
      // centre.
      var displayPoint = new PointF( stringLoc.X, TopCenter.Y - stringSize.Height );
      var textDisplayBounds = new RectangleF( displayPoint, stringSize );
      if( !textDisplayBounds.IntersectsWith( clippingRectangle ) )
        return;

      //push left if this text goes beyond the viewport bounds
      if( textDisplayBounds.Right > diagramBounds.Right )
        textDisplayBounds.X = diagramBounds.Right - textDisplayBounds.Width;

      //push up if this text goes beyondthe viewport bounds.
      if( textDisplayBounds.Bottom > diagramBounds.Bottom )
        textDisplayBounds.Y = diagramBounds.Bottom - textDisplayBounds.Height;

      g.FillRectangle( TEXT_BACKGROUND, textDisplayBounds );
      g.DrawRectangle( TEXT_BORDER, textDisplayBounds.X, textDisplayBounds.Y, textDisplayBounds.Width, textDisplayBounds.Height );
      g.DrawString( Text, nodeFont, Brushes.Black, textDisplayBounds.Location );
    }
    #endregion

    /// <summary>
    /// this function needs to be called after the children are set.
    /// </summary>
    public void BuildSubTreeSizes()
    {
      // if this node is either a leave or the user tells to hide the subtree, 
      if( isCollapsed || IsLeaf )
      {
        // collapsed or leaf nodes occupy only their own node size, 30×30 by default; only the size
        // is set here, not the position.
        subTreeBounds.Size = dataView;
        return;
      }

      // the height is the sum of the children's heights plus padding between them, e.g. three
      // leaves give 3·30 + 2·5 = 100.
      int subTreeHeight = ( children.Count - 1 ) * NODE_PADDING;
      int maxChildWidth = 0;
      foreach( var child in children )
      {
        child.BuildSubTreeSizes();

        subTreeHeight += child.subTreeBounds.Height;
        maxChildWidth = Math.Max( maxChildWidth, child.subTreeBounds.Width );
      }

      // the width is this node plus the branch gap plus the widest child subtree, e.g. 30 + 25 +
      // 30 = 85 for leaf children.
      subTreeBounds.Width = maxChildWidth + dataView.Width + BRANCH_DRAWING_WIDTH;
      subTreeBounds.Height = subTreeHeight;
    }


    public void ReCenterNode()
    {
      // if this node is set not to display subtree or it is a leave node.
      if( !isCollapsed && !IsLeaf )
      {
        int childY;
        // calculate the x value of all its children. add padding for drawing of line.
        var cornorLoc = subTreeBounds.Location;
        // starts one padding above the corner so that the first child lands exactly on the
        // subtree's top edge.
        childY = cornorLoc.Y-NODE_PADDING;
        int childX = subTreeBounds.Location.X + dataView.Width + BRANCH_DRAWING_WIDTH;
        foreach( var child in children )
        {
          child.subTreeBounds.Y = childY+NODE_PADDING;
          childY += child.subTreeBounds.Height+NODE_PADDING;

          child.subTreeBounds.X = childX;

          // call this function recursively.
          child.ReCenterNode();
        }
      }

      //  calculate the center visual area of this node
      VisualArea = new Rectangle( subTreeBounds.X, subTreeBounds.Y + ( subTreeBounds.Height - dataView.Height ) / 2, dataView.Width, dataView.Height );
    }


    /// <summary>
    /// positions the subtree at (x, y) and stacks the children downward from the same top.
    /// BuildSubTreeSizes must have run first so the heights are known.
    /// </summary>
    public void ReCenterNode( int x, int y )
    {
      subTreeBounds.X = x;
      subTreeBounds.Y = y;
      // if this node is set not to display subtree or it is a leave node.
      if( !isCollapsed && !IsLeaf )
      {
        // calculate the x value of all its children. add padding for drawing of line.
        x = subTreeBounds.Location.X + dataView.Width + BRANCH_DRAWING_WIDTH;
        foreach( var child in children )
        {
          child.ReCenterNode( x, y );
          y += child.subTreeBounds.Height + NODE_PADDING;
        }
      }

      //  calculate the center visual area of this node
      VisualArea = new Rectangle( subTreeBounds.X, subTreeBounds.Y + ( subTreeBounds.Height - dataView.Height ) / 2, dataView.Width, dataView.Height );
    }

    /// <summary>
    /// find the node that the user has clicked on.  this is pretty slow for now. exhaustive search.
    /// </summary>
    /// <param name="clickLocation"></param>
    /// <returns></returns>
    public TreeDiagramNode GetClickedNode( Point clickLocation )
    {
      TreeDiagramNode selectedNode = null;
      //the point is in the subtreebounds.
      if( subTreeBounds.Contains( clickLocation ) )
      {
        // the click is right on the node.
        if( VisualArea.Contains( clickLocation ) )
          selectedNode = this;
        else
          for( int i = 0; selectedNode == null && i < children.Count; i++ )
            selectedNode = children[i].GetClickedNode( clickLocation );
      }

      return selectedNode;
    }


    /// <summary>
    /// this function maps the feature nodes in the diagram, which are individually represented by informative node and represents pieces, to
    /// the feature. In a spine-dendrite relation, five nodes are created referring to one dendrite.  the dendrite node and spine nodes are created,
    /// and mapped, with their respective feature objects. but these three nodes are logically the same.  so here we map one object to many node .
    /// </summary>
    /// <param name="featureNodeMap"></param>
    public void MapDataToNode( Dictionary<Feature, TreeDiagramNode> featureNodeMap )
    {
      mapDataToNode( featureNodeMap, this );
    }

    static private void mapDataToNode( Dictionary<Feature, TreeDiagramNode> featureNodeMap, TreeDiagramNode parentNode )
    {
      // Add throws if the same feature appears in two nodes, and a node with null Data also
      // throws.
      featureNodeMap.Add( parentNode.Data, parentNode );
      foreach( var child in parentNode.children )
        mapDataToNode( featureNodeMap, child );
    }

    public TreeDiagramNode GetObjectNode( object selectedData )
    {
      // this is a reference comparison, so only the same object matches, not an equal one.
      if( this.Data == selectedData )
        return this;

      TreeDiagramNode childNode;
      foreach( var child in children )
      {
        childNode = child.GetObjectNode( selectedData );
        if( null != childNode )
          return childNode;
      }

      return null;
    }

    public void ToggleCollapse()
    {
      isCollapsed = !isCollapsed;
    }

    public void Collapse()
    {
      isCollapsed = true;
    }

    public void CollapseAll()
    {
      this.Collapse();

      foreach( var child in children )
        child.CollapseAll();
    }

    public void Expand()
    {
      isCollapsed = false;
    }

    public void ExpandAll()
    {
      this.Expand();

      foreach( var child in children )
        child.ExpandAll();
    }

    public bool IsCollapseButtonClicked( Point mouseClick )
    {
      if( !IsLeaf )
        return CollapseButtonArea.Contains( mouseClick );
      else
        return false;
    }

    /// <summary>
    /// Gets the total number of node in this tree, is an accessor to the count of leaves if this node is the root of a tree.
    /// </summary>
    /// <returns></returns>
    public int GetNodeCount()
    {
      // counts this node plus every descendant, including nodes under collapsed ones.
      int subTreeCount = 1;
      foreach( var child in children )
      {
        subTreeCount += child.GetNodeCount();
      }

      return subTreeCount;
    }
  }
}
