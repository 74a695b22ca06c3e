/*
 * Holds an ordered list of points and a closed flag, edited by appending, dropping the last point
 * or removing a matching point. Points and the copy constructor each copy the list, so a caller
 * never shares it with the region.
 */
using System;
using System.Drawing;
using System.Collections.Generic;


namespace DravoNia.Imaging.Objects
{
  [Serializable]
  public class TeachingRegion : ICloneable
  {

	  public PointF[] Points { 	
		  get {
		    return points.ToArray();
		  }
		  set {
		   points = new List<PointF>(value);
		    }
	    }
    List<PointF> points = new List<PointF>();


	  public TeachingRegion() {
	  }

	  public TeachingRegion(TeachingRegion copy) {
      this.copyFrom(copy);
    }

    public void AppendPoint(PointF append) {
	    points.Add(append);
}

    public void RemovePoint() {
            if(points.Count>0)
            {
                points.RemoveAt(points.Count-1);
            }
    }

    public void RemovePoint(Point point)
    {
        // The Point converts to a PointF and only the first equal entry is removed; with no match
        // the list is unchanged.
        points.Remove(point);
    }

      

      public bool IsClosed {
		get { return isClosed; }
		set { isClosed = value; }
      }
      bool isClosed = false;


    virtual public object Clone() {
      return new TeachingRegion(this);
    }

    void copyFrom(TeachingRegion region) {
      this.points = new List<System.Drawing.PointF>(region.points);
      this.isClosed = region.isClosed;
    }
  }
}
