/*
 * Builds a dendritic spine as a polyline skeleton with per-point radii, attached to a parent
 * Dendrite, and reports its lengths, volume and location as named measurements. Each constructor
 * copies or scales a trace from a processing wrapper. The constructors that take a SpineWrapper or
 * SpineWrapper4AlgNeuron also find where the spine's base meets the parent skeleton and create a
 * Head from the same wrapper. Calibrated total length and neck length stay zero until a non-null
 * Field is assigned, which triggers calculateSpineLength using that field's base resolution. The
 * Measurements getters then combine the spine's own values with the head's, and CreateDiagram
 * nests the head's node under the spine's.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Utility.Extension;
using DravoNia.Modeling;
using GarraNor;
using FENDEVO;


namespace SVCell.ZenreRo.Neuron
{
  /// <summary>
  /// a spine usually is part of a dendrite.  it usually does not exists by itself.
  /// </summary>
  [Serializable]
  [Model (Name = "Spine")]
  public class Spine : NeuronPiece
  {
    #region data members

    /// <summary>
    /// the dendrite that this spine associated with.
    /// </summary>
    private Dendrite parent;

    private NeuronStructure parentNeuron;

    /// <summary>
    /// the index of the base point of the spine in the skeleton.
    /// </summary> 
    private int startIndex;

    private int pieceID;

    /// <summary>
    /// total volume of this spine.
    /// </summary>
    private float spineVolume;

    /// <summary>
    /// total surface of this spine.
    /// </summary>
    private float spineVolumeSurface;
    private float spineCrossSection;

    /// <summary>
    /// radius of spine (ordered from base to tip).
    /// </summary>
    private float[] spineRadii;

    /// <summary>
    /// distance from the closet point on the Dendrite trace.
    /// </summary>
    private float spineLengthOnDendrite;

    private float spineLength;

    private Head head;

    /// <summary>
    /// Sums of calibrated segment lengths, written only by calculateSpineLength; both stay 0 until
    /// a non-null Field is set.
    /// </summary>
    public double CalibratedSpineLength { get; private set; }
    public double CalibratedSpineNeckLength { get; private set; } 

    #endregion

    #region properties

    [ModelRelation]
    public override Field Field
    {
      get
      {
        return base.Field;
      }
      set
      {
        base.Field = value;

        // Assigning a field recalculates the calibrated lengths, because they depend on its XRes,
        // YRes and ZRes. Assigning null leaves the previous values in place.
        if( null != Field )
          calculateSpineLength();
      }
    }

    public Head Head
    {
      get
      {
        return head;
      }

      private set
      {
        head = value;
      }
    }

    public float SpineVolume
    {
      get
      {
        return spineVolume;
      }

      private set
      {
        spineVolume = value;
      }
    }

    public float SpineVolumeSurface
    {
      get
      {
        return spineVolumeSurface;
      }

      private set
      {
        spineVolumeSurface = value;
      }
    }

    public float SpineCrossSection
    {
      get
      {
        return spineCrossSection;
      }

      private set
      {
        spineCrossSection = value;
      }
    }

    public float SpineHeadVolume
    {
      // Reads through head, which only the SpineWrapper and SpineWrapper4AlgNeuron constructors
      // create.
      get
      {
        return head.HeadVolume;
      }

      private set
      {
        head.HeadVolume = value;
      }
    }

    public Point3F SpineHeadCentroid
    {
      get
      {
        return head.HeadCentroid;
      }

      private set
      {
        head.HeadCentroid = value;
      }
    }

    public float[] SpineRadii
    {
      get
      {
        return spineRadii;
      }

      private set
      {
        spineRadii = value;
      }
    }

    public override ConfocalType ConfocalType
    {
      get
      {
        return ConfocalType.Line;
      }
    }

    public float SpineLength
    {
      get
      {
        return spineLength;
      }
    }

    public float SpineLengthOnDendrite
    {
      get
      {
        return spineLengthOnDendrite;
      }

      private set
      {
        spineLengthOnDendrite = value;
      }
    }

    public int NeckStartIndex { get; private set; } 
    public int NeckEndIndex { get; private set; } 

    #endregion
    
    static public readonly System.Drawing.Brush SPINE_NODE_COLOR = System.Drawing.Brushes.MediumSeaGreen;
    #region constructors
    public Spine( NeuronSpineWrapper sourceSpine, Dendrite mamaDentrite, float scale )
    {
      parent = mamaDentrite;

      // 1 create the skeleton for the spine.
      NeuronPieceWrapper root = sourceSpine.Root;

      SVPoint3D4AlgNeuron[] tempPoints = root.Trace;
      // Root trace points are scaled into Point3F; this list collects the whole skeleton.
      var spinePoints = tempPoints.Select<SVPoint3D4AlgNeuron, Point3F>( t => new Point3F( t.X * scale, t.Y * scale, t.Z * scale ) ).ToList(); // convert it into triple;

      NeuronBranchWrapper[] branches = sourceSpine.Branches;
      // Volume scales by the cube and surface by the square of scale. With scale 2, a volume of 10
      // becomes 80 and a surface of 10 becomes 40.
      SpineVolume = sourceSpine.WholeVolume  * (float)Math.Pow(scale, 3);
      SpineVolumeSurface = sourceSpine.VolumeSurface * (float)Math.Pow(scale, 2);
      SVPoint3D4AlgNeuron[] tempPoints2;

      for( int i = 0; i < branches.Length; i++)
      {
        // currentTemps refers to the same list as spinePoints, so AddRange appends each branch to
        // the skeleton itself.
        var currentTemps = spinePoints;

        tempPoints2 = branches[i].Trace;
        currentTemps.AddRange( tempPoints2.Select<SVPoint3D4AlgNeuron, Point3F>( t => new Point3F( t.X * scale, t.Y * scale, t.Z * scale ) ) );

        // For every branch except the last, the branch trace is appended again in reverse, so the
        // polyline walks back along the branch before the next branch is added. With branches of
        // 3, 4 and 2 points, the skeleton grows by 6, 8 and 2 points.
        if( i != branches.Length - 1 )
        {
          for( int j = branches[i].Trace.Length - 1; j >= 0; j-- ) // trace downwards
            spinePoints.Add( new Point3F( branches[i].Trace[j].X * scale, branches[i].Trace[j].Y * scale, branches[i].Trace[j].Z * scale ) );
        }
      }

      this.skeleton = spinePoints.ToArray();
      
      // 2 create the spine radii.
      this.skeletonRadii = new float[this.skeleton.Length];
      for( int k = 0; k < skeleton.Length; k++ )
      {
        // Every point gets the fixed radius 2.0. This overload sets no head, neck indices or
        // parent location.
        this.skeletonRadii[k] = 2.0f;
      }
    }


    public Spine( SpineWrapper4AlgNeuron sourceSpine, Dendrite mamaDentrite )
    {
      parent = mamaDentrite;
      // 1 create the skeleton for the spine.
      SVPoint3D4AlgNeuron[] tempPoints = sourceSpine.Trace;
      NeckStartIndex = sourceSpine.NeckStartIndex;
      NeckEndIndex = sourceSpine.NeckEndIndex;
      float[] tempRadii = sourceSpine.TraceRadii;
      // The radius at NeckStartIndex and at index 0 is set to -1 before the radii are copied into
      // skeletonRadii.
      tempRadii[NeckStartIndex] = -1;
      tempRadii[0] = -1;

      skeleton = new Point3F[tempPoints.Length];
      skeletonRadii = new float[tempRadii.Length];

      for( int i = 0; i < tempPoints.Length; i++ )
      {
        skeleton[i] = new Point3F( tempPoints[i].X, tempPoints[i].Y, tempPoints[i].Z );
        skeletonRadii[i] = tempRadii[i];
      }

      // The base of the spine is the skeleton start when endingIndex is positive; otherwise it is
      // the last point. DistanceToBase measures from this point.
      if( sourceSpine.endingIndex > 0 )
      {
        startIndex = 0;
      }
      else
        startIndex = skeleton.Length - 1;

      // 2 copy radii, volume and the traced length
      this.SpineVolume = sourceSpine.WholeVolume;
      this.SpineRadii = sourceSpine.TraceRadii;
      this.spineLength = sourceSpine.SpineLength;


      // Counts parent skeleton points up to and including the first one within 3 units of the
      // base. If no point matches, or the match is the last point, the count equals the length and
      // the location becomes -1. Otherwise the location is the number of parent points after the
      // match. With 10 points and the first match at index 3, the count is 4 and the location is
      // 6. An empty parent skeleton also gives -1.
      int distanceToParent = 0;
      foreach( Point3F pt in parent.Skeleton )
      {
        distanceToParent++;
        if( this.DistanceToBase( pt ) < 3 )
        {
          break;
        }
      }
      if( distanceToParent == parent.Skeleton.Length )
        distanceToParent = -1;
      else
        distanceToParent = parent.Skeleton.Length - distanceToParent;

      this.SpineLengthOnDendrite = distanceToParent;
      // 3 create the head based on the given data. don't need to check the validity of the spine head because the 
      // transition function has checked it.

      head = new Head( sourceSpine );
    }

    /// <summary>
    /// Adds the calibrated distance of each consecutive skeleton pair. Only segments whose start
    /// index i satisfies NeckStartIndex &lt;= i &lt; NeckEndIndex count toward the neck. With a
    /// neck from 2 to 5, segments 2, 3 and 4 are included.
    /// </summary>
    private void calculateSpineLength()
    {
      CalibratedSpineLength = 0;
      CalibratedSpineNeckLength = 0;
      for( int i = 0; i < skeleton.Length - 1; ++i )
      {
        var p1 = skeleton[i];
        var p2 = skeleton[i + 1];
        var distance = calculateLengthHelper( field.BaseRes.XRes, field.BaseRes.YRes, field.BaseRes.ZRes, p1, p2 );
        CalibratedSpineLength += distance;
        if( i >= NeckStartIndex && i < NeckEndIndex )
          CalibratedSpineNeckLength += distance;
      }
    }

    /// <summary>
    /// Linear scan of the parent skeleton. Because only strictly greater distances are skipped, a
    /// tie picks the later point. Returns the smallest distance, the query point and the nearest
    /// parent point. An empty skeleton returns double.MaxValue and a default point.
    /// </summary>
    private Tuple<double, Point3F, Point3F> leastDistanceToMamaDendrite( Point3F pt )
    {
      double leastDistance = double.MaxValue;
      var leastDistNeurotic = new Point3F();
      foreach( var pt2 in parent.Skeleton )
      {
        var dist = pt.DistanceTo( pt2 );
        if( leastDistance < dist )
          continue;

        leastDistance = dist;
        leastDistNeurotic = pt2;
      }

      return new Tuple<double, Point3F, Point3F>( leastDistance, pt, leastDistNeurotic );
    }

    /// <summary>
    /// create a spine from GPU processing result.
    /// </summary>
    /// <param name="sourceSpine"></param>
    public Spine( SpineWrapper sourceSpine, Dendrite mamaDentrite )
    {
      // Unlike the SpineWrapper4AlgNeuron overload, this one leaves the neck indices and
      // spineLength at 0 and does not overwrite any radii.
      parent = mamaDentrite;
      // 1 create the skeleton for the spine.
      SVPoint3D[] tempPoints = sourceSpine.Trace;
      float[] tempRadii = sourceSpine.TraceRadii;


      skeleton = new Point3F[tempPoints.Length];
      skeletonRadii = new float[tempRadii.Length];

      for( int i = 0; i < tempPoints.Length; i++ )
      {
        skeleton[i] = new Point3F( tempPoints[i].X, tempPoints[i].Y, tempPoints[i].Z );
        skeletonRadii[i] = tempRadii[i];
      }

      if( sourceSpine.endingIndex > 0 )
      {
        startIndex = 0;
      }
      else
        startIndex = skeleton.Length - 1;

      // 2 copy radii and volume
      this.SpineVolume = sourceSpine.WholeVolume;
      this.SpineRadii = sourceSpine.TraceRadii;


      int distanceToParent = 0;
      foreach( Point3F pt in parent.Skeleton )
      {
        distanceToParent++;
        if( this.DistanceToBase( pt ) < 3 )
        {
          break;
        }
      }
      if( distanceToParent == parent.Skeleton.Length )
        distanceToParent = -1;
      else
        distanceToParent = parent.Skeleton.Length - distanceToParent;

      this.SpineLengthOnDendrite = distanceToParent;
      // 3 create the head based on the given data. don't need to check the validity of the spine head because the 
      // transition function has checked it.

      head = new Head( sourceSpine );
    }
    #endregion

    #region methods
    /// <summary>
    /// calculate the straight-line distance from the given point to the base of the spine.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public double DistanceToBase( Point3F other )
    {
      // Euclidean distance in uncalibrated skeleton units from the point at startIndex.
      return Math.Sqrt( Math.Pow( skeleton[startIndex].X - other.X, 2 ) + Math.Pow( skeleton[startIndex].Y - other.Y, 2 ) + Math.Pow( skeleton[startIndex].Z - other.Z, 2 ) );

    }



    #endregion

    #region inherited
    private PointF[] SmoothOutline( PointF[] trace )
    {
      int numTraceCoords = trace.Length;
      // The stopping tolerance grows with the point count: 20 points give a tolerance of 1.0 in
      // total movement per pass.
      double gTol = 0.05f * numTraceCoords; // tolerance

      PointF[] newTrace= new PointF[trace.Length];
      for (int i=0;i<numTraceCoords;i++)
      {
          newTrace[i] = trace[i];
      }

      double g = gTol * 2.0;
      PointF oldCoord, tempCoord;
      int iter = 0;
      // Passes repeat until the total movement of the interior points in one pass is at or below
      // the tolerance. The endpoints never move. With two or fewer points no interior point
      // exists, so g becomes 0 and the loop ends after one pass.
      while( g > gTol )
      {
        g = 0;
        for( int i = 1; i < numTraceCoords - 1; i++ )
        {
          oldCoord = new PointF( newTrace[i].X, newTrace[i].Y );

          tempCoord = new PointF( trace[i].X - newTrace[i].X, trace[i].Y - newTrace[i].Y );
          tempCoord.X *= 0.5f;
          tempCoord.Y *= 0.5f;
          newTrace[i]= new PointF( newTrace[i].X + tempCoord.X, newTrace[i].Y + tempCoord.Y );

          // The second half-step pulls the point toward the midpoint of the original previous
          // point and the current next point, which smooths the curve. The first half-step pulls
          // it back toward its original position.
          tempCoord = new PointF( trace[i - 1].X + newTrace[i + 1].X - 2.0f * newTrace[i].X, trace[i - 1].Y + newTrace[i + 1].Y - 2.0f * newTrace[i].Y );
          tempCoord.X *= 0.5f;
          tempCoord.Y *= 0.5f;
          newTrace[i] = new PointF( newTrace[i].X + tempCoord.X, newTrace[i].Y + tempCoord.Y );


          g += Math.Sqrt( Math.Pow( oldCoord.X - newTrace[i].X, 2 ) + Math.Pow( oldCoord.Y - newTrace[i].Y, 2 ) );
        }

        ++iter;
      }


      return newTrace;

    }
    public override PointF[] GetOutline()
    {
      // The outline is the skeleton projected onto XY, one point per skeleton point in the same
      // order.
      PointF[] outline = new PointF[skeleton.Length];
      for( int i = 0; i < outline.Length; i++ )
      {
        outline[i] = new PointF( skeleton[i].X, skeleton[i].Y );
      }

      return outline;
    }

    public override SVCell.ZenreRo.Views.TreeDiagramNode CreateDiagram()
    {
      SVCell.ZenreRo.Views.TreeDiagramNode root = new SVCell.ZenreRo.Views.TreeDiagramNode();
      root.FillColor = SPINE_NODE_COLOR;
      // The title is one less than the piece ID, matching Head.CreateDiagram.
      root.Title = (this.PieceID - 1).ToString();
      root.Data = this;
      
      if( null != this.head )
        root.AddChild( this.head.CreateDiagram() );
      return root;
    }

    public override string ToString()
    {
      return "Spine";
    }

    public override Dictionary<string, double> Measurements
    {
      get
      {
        var spineMeasurements = new Dictionary<string, double>();

        spineMeasurements.Add( ScaleConverter.SpineLengthName, CalibratedSpineLength );
        spineMeasurements.Add( ScaleConverter.SpineVolumeName, spineVolume );
        spineMeasurements.Add( "Spine Location", SpineLengthOnDendrite );
        spineMeasurements.Add( ScaleConverter.NeckLengthName, CalibratedSpineNeckLength );

        if( null != this.Head )
        {
          // Reading this property assigns the spine's field to the head as a side effect.
          head.Field = this.field;

          //if this is 1.5 times larger than the hos volume, the spine is going to be mushroom. mark this with 0 in the prediction.
          spineMeasurements.Add( "Neck type", (spineVolume / head.HeadVolume > 1.5) ? 0 : 1 );

          foreach( var item in this.head.Measurements )
          {
            if( item.Value < 0 ) continue; // negative value indicates no measurement;
            spineMeasurements.Add( item.Key, item.Value );
          }
        }

        return spineMeasurements;
      }
    }


    public override Dictionary<string, double> MeasurementsSIM
    {
      get
      {
        // The cross-section is volume divided by calibrated length. It is infinite or NaN while
        // the length is still 0 because no field has been set.
        return new Dictionary<string, double>() { { ScaleConverter.SpineLengthName, CalibratedSpineLength },
                { ScaleConverter.SpineVolumeName, spineVolume},  
                { ScaleConverter.SpineVolumeSurfaceName, spineVolumeSurface},  
                { ScaleConverter.SpineCrossSectionAreaName, spineVolume/ CalibratedSpineLength}};
      }
    }

    public override Dictionary<string, double> Measurements2D
    {
      get
      {
        var spineMeasurements = new Dictionary<string, double>();

        // Radius of a sphere with the head's volume, r = cbrt(3V / (4π)); a volume of about 4.19
        // gives r ≈ 1. Without a head the radius is 0.
        double radius = null != head ? Math.Pow( (head.HeadVolume / 4f * 3) / Math.PI, 1.0 / 3 ) : 0;

        // The reported 2D length adds the head radius to the traced length and never falls below
        // 1.
        spineMeasurements.Add( "Spine Length", Math.Max( 1, SpineLength + radius ) );
        spineMeasurements.Add( "Spine Location", SpineLengthOnDendrite );

        if( null != this.head )
        foreach( var item in this.head.Measurements2D )
        {
          if( item.Value < 0 ) continue; // negative value indicates no measurement;
          spineMeasurements.Add( item.Key, item.Value );
        }

        return spineMeasurements;
      }
    }
    #endregion

    public override bool IsLineFeature
    {
      get
      {
        return true;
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
  }
}
