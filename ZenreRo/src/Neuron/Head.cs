/*
 * Models a dendritic spine head as a one-point piece: a single skeleton point with one radius,
 * plus a volume and a centroid. The point is taken from a spine trace at its ending index, from a
 * 2D point, or from another head with every length doubled. A Spine builds its head from the same
 * wrapper it was built from, adds the head's diagram node as its own child, and copies the head's
 * measurement entries into its own, skipping negative values. All outputs come from the
 * one-element skeleton arrays and the volume and centroid fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using GarraNor;
using FENDEVO;


namespace SVCell.ZenreRo.Neuron
{
  [Serializable]
  [Model (Name = "Head")]
  public class Head : NeuronPiece
  {
    /// <summary>
    /// Fill brush for this head's diagram node, so head nodes are drawn in a different color from
    /// spine nodes.
    /// </summary>
    static public readonly System.Drawing.Brush HEAD_NODE_COLOR = System.Drawing.Brushes.HotPink;


    #region data members
    private float headVolume;
    private Point3F headCentroid;
    /// <summary>
    /// Set through PieceID; CreateDiagram shows this value minus one as the node title.
    /// </summary>
    private int pieceID;
    private NeuronStructure parentNeuron;

    private Dendrite parent;
    /// <summary>
    /// The end of spine index, also indicate the index of head location.
    /// </summary>
    private int endIndex;
    #endregion

    #region properties
    public int EndIndex
    {
      get
      {
        return endIndex;
      }

      private set
      {
        endIndex = value;
      }
    }

    public float HeadVolume
    {
      get
      {
        return headVolume;
      }

      set
      {
        headVolume = value;
      }
    }

    public override ConfocalType ConfocalType
    {
      get
      {
        return ConfocalType.Dots;
      }
    }

    public Point3F HeadCentroid
    {
      get
      {
        return headCentroid;
      }

      set
      {
        headCentroid = value;
      }
    }
    #endregion

    /// <summary>
    /// the constructor is specifically made for head represented by morse smale spine. this head is only one point in GPU.
    /// </summary>
    /// <param name="sourceSpine"></param>
    public Head( SpineWrapper4AlgNeuron sourceSpine )
    {
      SVPoint3D4AlgNeuron[] tempPoints = sourceSpine.Trace;
      float[] tempRadii = sourceSpine.TraceRadii;

      // Only the trace point and radius at endingIndex are kept, so that index must be valid for
      // both Trace and TraceRadii; the rest of the trace stays with the Spine.
      endIndex = sourceSpine.endingIndex;
      skeleton = new Point3F[1];
      skeletonRadii = new float[1];

      skeleton[0] = new Point3F( tempPoints[endIndex].X, tempPoints[endIndex].Y, tempPoints[endIndex].Z );
      skeletonRadii[0] = tempRadii[endIndex];

      this.HeadVolume = sourceSpine.HeadVolume;
      this.HeadCentroid = new Point3F( sourceSpine.HeadCentroid.X, sourceSpine.HeadCentroid.Y, sourceSpine.HeadCentroid.Z );
    }

    public Head( PointF pt )
    {

      HeadVolume = 1; // a small volume will not affect the visualization of the reult.

      skeleton = new Point3F[1];
      // Z is fixed at 0 and the radius at 1, and the centroid is the same single point, so a head
      // made from a 2D click sits on the XY plane.
      skeleton[0] = new Point3F( pt.X, pt.Y, 0 );

      skeletonRadii = new float[1];
      skeletonRadii[0] = 1;

      HeadCentroid = skeleton[0];
    }

    public Head( SpineWrapper sourceSpine )
    {
      SVPoint3D[] tempPoints = sourceSpine.Trace;
      float[] tempRadii = sourceSpine.TraceRadii;

      endIndex = sourceSpine.endingIndex;
      skeleton = new Point3F[1];
      skeletonRadii = new float[1];

      skeleton[0] = new Point3F( tempPoints[endIndex].X, tempPoints[endIndex].Y, tempPoints[endIndex].Z );
      skeletonRadii[0] = tempRadii[endIndex];

      this.HeadVolume = sourceSpine.HeadVolume;
      this.HeadCentroid = new Point3F( sourceSpine.HeadCentroid.X, sourceSpine.HeadCentroid.Y, sourceSpine.HeadCentroid.Z );
    }


    /// <summary>
    /// copy constructor used to transform head drawing size.
    /// </summary>
    /// <param name="sourceHead"></param>
    public Head( Head sourceHead )
    {
      // Lengths scale by ratio and volume by ratio cubed. For example, a head at (3,4,5) with
      // radius 1.5 and volume 10 becomes (6,8,10) with radius 3 and volume 80.
      float ratio = 2f;
      float ratio3 = ratio*ratio*ratio;

      endIndex = sourceHead.endIndex;
      skeleton = new Point3F[1];
      skeletonRadii = new float[1];

      skeleton[0] = new Point3F( sourceHead.skeleton[0].X*ratio, sourceHead.skeleton[0].Y*ratio, sourceHead.skeleton[0].Z*ratio );
      skeletonRadii[0] = sourceHead.skeletonRadii[0]*ratio;


      this.HeadVolume = sourceHead.HeadVolume*ratio3;
      this.HeadCentroid = new Point3F( sourceHead.HeadCentroid.X*ratio, sourceHead.HeadCentroid.Y*ratio, sourceHead.HeadCentroid.Z* ratio );
    }
    /// <summary>
    /// The outline is the single skeleton point projected onto XY; Z is dropped.
    /// </summary>
    public override PointF[] GetOutline()
    {
      return new PointF[] { new PointF( skeleton[0].X, skeleton[0].Y ) };
    }


    public override SVCell.ZenreRo.Views.TreeDiagramNode CreateDiagram()
    {
      // The title is one less than pieceID, so piece 5 is shown as "4".
      return new SVCell.ZenreRo.Views.TreeDiagramNode() { FillColor = HEAD_NODE_COLOR, Title = (this.pieceID - 1).ToString(), Data = this };
    }

    public override string ToString()
    {
      return "Head";
    }

    public override bool IsDotFeature
    {
      get { return true; }
    }

    public override Dictionary<string, double> Measurements
    {
      get
      {
        // A new dictionary is built on each read. Spine.Measurements copies these entries into its
        // own dictionary and skips any with a negative value.
        return new Dictionary<string, double>() { { "Head Volume", HeadVolume },
                  {"Head Centroid X", HeadCentroid.X},
                  {"Head Centroid Y", HeadCentroid.Y},
                  {"Head Centroid Z", HeadCentroid.Z}};
      }
    }

    public override Dictionary<string, double> Measurements2D
    {
      get
      {
        // Only the centroid's X and Y are reported here; the volume and Z are left out of the 2D
        // set.
        return new Dictionary<string, double>() { {"Head Centroid X", HeadCentroid.X},
                  {"Head Centroid Y", HeadCentroid.Y}};
      }
    }

    public override NeuronStructure Neuron
    {
      get
      {
        return parentNeuron;
      }
      set
      {
        parentNeuron = value;
      }
    }

    public override int PieceID
    {
      get
      {
        return pieceID;
      }
      set
      {
        pieceID = value;
      }
    }

    public override int[] LinkedIDs
    {
      get { throw new NotImplementedException(); }

    }
  }
}
