using System;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Utility;

using Imaging = DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views.Imaging 
{
  /// <summary>
  /// Represents a custom gallery tool that draws polygon over the image.
  /// </summary>
  public class GalleryToolViewPolyDrawing : GalleryToolViewLocalDrawing 
  {
    #region Fields
    /// <summary>
    /// Tracks whether a press or drag added points, so mouse-up refreshes the gallery only when
    /// something changed.
    /// </summary>
    bool pointsChangedWhileMouseIsDown = false;
    #endregion

    #region Constructors
    /// <summary>
    /// Default constructor.
    /// </summary>
    public GalleryToolViewPolyDrawing() : base()
    {
      MinPoints = 1;
    }
    #endregion

    #region Methods
    #endregion

    #region Event Handling.
    /// <summary>
    /// Overridden OnMouseMove event that set the location of the gallery cursor(s).
    /// </summary>
    /// <param name="e">The point event args.</param>
    protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
    {
      base.OnMouseMove(e, xwOffset , ywOffset);
      // Cursor positions are converted from pointer coordinates, minus the window offset, before
      // being set.
      if ( Selected && e != null )
        SetCursorPos( PolyUtil.XScreenPos( e.X - xwOffset ), PolyUtil.YScreenPos( e.Y - ywOffset ), ActiveCursors.Move );
    }
    /// <summary>
    /// Overridden OnMouseLeave which resets the gallery cursor(s) to be inactive.
    /// </summary>
    /// <param name="e">The event args.</param>
    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      if ( Selected )
        ResetCursors();
    }
    /// <summary>
    /// Overridden OnMouseDown that adds a min of MinPointsRequired before it stops adding points.
    /// </summary>
    /// <param name="e">The event args.</param>
    protected override void OnMouseDown(PointerEventArgs e)
    {
      // Reset on every press so an earlier gesture cannot trigger a refresh for this one.
      pointsChangedWhileMouseIsDown = false;
      base.OnMouseDown(e);
      // Points are added on click only until the polygon reaches MinPointsRequired; after that
      // clicks add nothing.
      if ( Selected && e != null && PointPoly.Polygon.Points.Count < MinPointsRequired )
      {
        PointPoly.Polygon.AddPoint((int)PolyUtil.XScreenPos(e.X), (int)PolyUtil.YScreenPos(e.Y));
        pointsChangedWhileMouseIsDown = true;
      }
    }
    /// <summary>
    /// Overridden OnMouseUp that checks to see if the points were changed on mousedown 
    /// so the gallery can be refreshed.
    /// </summary>
    /// <param name="e">The event args.</param>
    protected override void OnMouseUp(PointerEventArgs e)
    {
      base.OnMouseUp(e);
      // The refresh is deferred to mouse-up so several points added during a drag cause a single
      // redraw.
      if ( Selected && pointsChangedWhileMouseIsDown ) 
      {
        pointsChangedWhileMouseIsDown = false;
        gallery.Refresh();
      }
    }
    /// <summary>
    /// Overridden OnMouse drag that adds a min of MinPointsRequired before it stops adding points.
    /// </summary>
    /// <param name="e">The event args.</param>
    /// <param name="xOffset">The x offset.</param>
    /// <param name="yOffset">The y offset.</param>
    protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
    {
      base.OnMouseDrag(e, xOffset, yOffset);
      // A drag keeps adding points, one per event, until MinPointsRequired is reached.
      if ( Selected && e != null && PointPoly.Polygon.Points.Count < MinPointsRequired )
      {
        PointPoly.Polygon.AddPoint((int)PolyUtil.XScreenPos(e.X), (int)PolyUtil.YScreenPos(e.Y));
        pointsChangedWhileMouseIsDown = true;
      }
    }

    /// <summary>
    /// Method called to draw the local tool annotations (drawings perhaps) that 
    /// affect the displayed image.  Returns true if the displayed image has
    /// been changed, and this method has therefore updated the local bitmap.
    /// </summary>
    protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
    {
      base.DrawLocal(locale, g, clip, z, t, scale);
      // Always reports the image as changed, whatever the base drew.
      return true;
    }
    #endregion
  }
}
