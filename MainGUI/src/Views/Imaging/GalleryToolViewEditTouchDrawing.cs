using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging 
{
  /// <summary>
  /// GalleryToolViewEditTouchDrawing that handles cursor over polygon, dragging and polygon edit.
  /// </summary>
  public class GalleryToolViewEditTouchDrawing : GalleryToolViewTouchDrawing, 
                                                IGalleryEditDrawing
  {
    #region Fields
    /// <summary>
    /// Owns all edit selection and overlay state; every edit-related member of this class forwards
    /// to it.
    /// </summary>
    protected GalleryEditDrawing fieldEditDrawingManager;
    #endregion
    #region Properties
    /// <summary>
    /// Get/set the currently selected field drawing.
    /// </summary>
    public EditPolyDrawing CurrentlySelectedPolyDrawing
    {
      get { return fieldEditDrawingManager.CurrentlySelectedPolyDrawing; }
      set { fieldEditDrawingManager.CurrentlySelectedPolyDrawing = value; }
    }
    /// <summary>
    /// Get/set the currently selected field drawing.
    /// </summary>
    public List<EditPolyDrawing> CurrentlySelectedPolyDrawings
    {
      get { return fieldEditDrawingManager.CurrentlySelectedPolyDrawings; }
      set { fieldEditDrawingManager.CurrentlySelectedPolyDrawings = value; }
    }
    public IDrawing CurrentlySelectedIDrawing
    {
      get { return fieldEditDrawingManager.CurrentlySelectedIDrawing; }
    }
    /// <summary>
    /// Get/set the currently selected locale. 
    /// Negative value means no selection.
    /// </summary>
    public int CurrentlySelectedLocale
    {
      get {return fieldEditDrawingManager.CurrentlySelectedLocale; }
      set {fieldEditDrawingManager.CurrentlySelectedLocale = value; }
    }
    /// <summary>
    /// Get the edit overlays.
    /// </summary>
    public List<EditShapeDrawing> EditOverlays
    {
      get { return fieldEditDrawingManager.EditOverlays; }
    }
    public EditShapeDrawing EditOverlay
    {
      get { return fieldEditDrawingManager.EditOverlay; }
    }
    /// <summary>
    /// Check whether grip is currently selected.
    /// </summary>
    public bool GripIsSelected
    {
      get { return fieldEditDrawingManager.GripIsSelected; }
    }
    /// <summary>
    /// Get/set whether this poly is editable.
    /// </summary>
    public bool IsCurrentPolyEditable
    {
      get { return fieldEditDrawingManager.IsCurrentPolyEditable; }
      set { fieldEditDrawingManager.IsCurrentPolyEditable = value; }
    }
    /// <summary>
    /// Get/set the polygon edited handler.
    /// </summary>
    public PolygonEditedHandler PolygonEdited
    {
      get { return fieldEditDrawingManager.PolygonEdited; }
      set { fieldEditDrawingManager.PolygonEdited = value; }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Default constructor for GalleryToolViewEditTouchDrawing.
    /// </summary>
    public GalleryToolViewEditTouchDrawing() : base()
    {
      // gallery may not be set yet at construction; Link later gives the manager the real gallery.
      fieldEditDrawingManager = new GalleryEditDrawing(gallery);
    }
    #endregion

    #region Methods
    /// <summary>
    /// should input rge be altered to match qrg
    /// </summary>
    public bool AllowCursorOverride
    {
      get { return fieldEditDrawingManager.AllowCursorOverride; }
      set { fieldEditDrawingManager.AllowCursorOverride = value; }
    }
    /// <summary>
    /// In current mode, allow rotation?
    /// </summary>
    public bool AllowRotate
    {
      get { return fieldEditDrawingManager.AllowRotate; }
      set { fieldEditDrawingManager.AllowRotate = value; }
    }
    /// <summary>
    /// Force move cursor inside poly.
    /// </summary>
    public bool ForceMoveCursorInsidePoly
    {
      get { return fieldEditDrawingManager.ForceMoveCursorInsidePoly; }
      set { fieldEditDrawingManager.ForceMoveCursorInsidePoly = value; }
    }
    /// <summary>
    /// Clear edit selection
    /// </summary>
    public void ClearEditSelection(bool clear = true)
    {
      fieldEditDrawingManager.ClearEditSelection(clear);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygon">The input polygon</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void SetEditSelection(Polygon inputPolygon, IDrawing inputDrawing)
    {
      fieldEditDrawingManager.SetEditSelection(inputPolygon, inputDrawing);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygons">The list of input polygons</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void SetEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings)
    {
      fieldEditDrawingManager.SetEditSelection(inputPolygons, inputDrawings);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygon">The input polygon</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void AddEditSelection(Polygon inputPolygon, IDrawing inputDrawing)
    {
      fieldEditDrawingManager.AddEditSelection(inputPolygon, inputDrawing);
    }
    /// <summary>
    /// Add the edit selection polygon
    /// </summary>
    /// <param name="inputPolygons">The list of input polygons</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void AddEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings)
    {
      fieldEditDrawingManager.AddEditSelection(inputPolygons, inputDrawings);
    }
    /// <summary>
    /// Get/set the minimum number of points.
    /// </summary>
    public int MinNumberOfPoints 
    {
      get { return fieldEditDrawingManager.MinNumberOfPoints; }
      set { fieldEditDrawingManager.MinNumberOfPoints = value; }
    }
    #endregion

    #region Event handling
    /// <summary>
    /// On mouse move, update cursor locations and reset draw polygon accordingly.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
    {
      // the subclass is supposed to have called base.OnMouseMove so the active UI tool has 
      // set the gallery cursor position.  So now we need to sync the edit overlay cursor
      // position, which may be more accurate, with the gallery.
      fieldEditDrawingManager.OnMouseMove(e, xwOffset, ywOffset);
      
      // The edit manager updates before the touch tool's base handling runs.
      base.OnMouseMove(e , xwOffset , ywOffset);
    }
    /// <summary>
    /// On mouse down event, check whether grip cursor should move on mouse drag.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseDown(PointerEventArgs e)
    {
      fieldEditDrawingManager.OnMouseDown(e);
      
      // Edit handling precedes the base press handling, matching the other pointer overrides here.
      base.OnMouseDown(e);
    }
    /// <summary>
    /// On mouse up event.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseUp(PointerEventArgs e)
    {
      fieldEditDrawingManager.OnMouseUp(e);
      
      base.OnMouseUp(e);
    }
    /// <summary>
    /// On mouse drag event, check whether cursor or grip cursor should be moved.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    /// <param name="xOffset">The x-offset.</param>
    /// <param name="yOffset">The y-offset.</param>
    protected override bool OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
    {
      // The edit manager's drag result is discarded; only the base result is returned to the
      // caller.
      fieldEditDrawingManager.OnMouseDrag(e, xOffset, yOffset);

      return base.OnMouseDrag(e, xOffset, yOffset);
    }
    /// <summary>
    /// Draw the poly to the local bitmap.
    /// </summary>
    /// <param name="clip">The clip rectangle</param>
    /// <returns>Return true if the image was changed.</returns>
    protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
    {
      // Only the edit manager draws; the touch tool's base DrawLocal is not called.
      return fieldEditDrawingManager.DrawLocal(locale, g, clip, z, t, scale);
    }
    #endregion

    /// <summary>
    /// Link the gallery with this gallery tool.
    /// </summary>
    /// <param name="gallery">The gallery.</param>
    public override void Link(FieldGallery gallery)
    {
      base.Link(gallery);
      // The edit manager must follow whichever gallery the tool is linked to.
      fieldEditDrawingManager.Gallery = gallery;
    }
  }
}
