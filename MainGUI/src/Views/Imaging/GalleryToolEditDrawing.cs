using System.Collections.Generic;
using System.Windows.Forms;
using Imaging = DravoNia.Imaging;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using System.Drawing;

namespace ValbeVio.MainGUI.Views.Imaging {
  /// <summary>
  /// Represents a custom gallery tool that draws polygon over the image.
  /// </summary>
  public abstract class GalleryToolEditDrawing : GalleryToolUIBase, IGalleryEditDrawing {
    #region Fields
    /// <summary>
    /// The user control gallery tool.
    /// </summary>
    protected GalleryEditDrawing editDrawing;
    #endregion


    #region Properties
    /// <summary>
    /// Get/set the currently selected poly drawing.
    /// </summary>
    public EditPolyDrawing CurrentlySelectedPolyDrawing {
      // All selection and edit state lives in editDrawing; this class only forwards to it.
      get { return editDrawing.CurrentlySelectedPolyDrawing; }
      set { editDrawing.CurrentlySelectedPolyDrawing = value; }
    }
    /// <summary>
    /// Get/set the currently selected poly drawing.
    /// </summary>
    public List<EditPolyDrawing> CurrentlySelectedPolyDrawings {
      get { return editDrawing.CurrentlySelectedPolyDrawings; }
      set { editDrawing.CurrentlySelectedPolyDrawings = value; }
    }
    public IDrawing CurrentlySelectedIDrawing {
      get { return editDrawing.CurrentlySelectedIDrawing; }
    }
    /// <summary>
    /// Get/set the currently selected locale. 
    /// Negative value means no selection.
    /// </summary>
    public int CurrentlySelectedLocale {
      get { return editDrawing.CurrentlySelectedLocale; }
      set { editDrawing.CurrentlySelectedLocale = value; }
    }
    /// <summary>
    /// Get the edit overlays.
    /// </summary>
    public List<EditShapeDrawing> EditOverlays {
      get { return editDrawing.EditOverlays; }
    }
    public EditShapeDrawing EditOverlay {
      get { return editDrawing.EditOverlay; }
    }
    /// <summary>
    /// Check whether grip is currently selected.
    /// </summary>
    public bool GripIsSelected {
      get { return editDrawing.GripIsSelected; }
    }
    /// <summary>
    /// Get/set whether this poly can be edited.
    /// </summary>
    public bool IsCurrentPolyEditable {
      get { return editDrawing.IsCurrentPolyEditable; }
      set { editDrawing.IsCurrentPolyEditable = value; }
    }
    /// <summary>
    /// Get/set the polygon edited handler.
    /// </summary>
    public PolygonEditedHandler PolygonEdited {
      get { return editDrawing.PolygonEdited; }
      set { editDrawing.PolygonEdited = value; }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Default constructor for GalleryToolEditDrawing.
    /// </summary>
    public GalleryToolEditDrawing()
      : base() {
      // gallery may not be set yet at construction; Link assigns the real gallery to editDrawing
      // later.
      editDrawing = new GalleryEditDrawing(gallery);
    }
    #endregion


    #region Methods
    /// <summary>
    /// should input rge be altered to match qrg
    /// </summary>
    public bool AllowCursorOverride {
      get { return editDrawing.AllowCursorOverride; }
      set { editDrawing.AllowCursorOverride = value; }
    }
    /// <summary>
    /// In current mode, allow rotation?
    /// </summary>
    public bool AllowRotate {
      get { return editDrawing.AllowRotate; }
      set { editDrawing.AllowRotate = value; }
    }
    /// <summary>
    /// Force move cursor inside poly.
    /// </summary>
    public bool ForceMoveCursorInsidePoly {
      get { return editDrawing.ForceMoveCursorInsidePoly; }
      set { editDrawing.ForceMoveCursorInsidePoly = value; }
    }
    /// <summary>
    /// Clear edit selection
    /// </summary>
    public void ClearEditSelection(bool clear = true) {
      editDrawing.ClearEditSelection(clear);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygon">The input polygon</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void SetEditSelection(Polygon inputPolygon, IDrawing inputDrawing) {
      editDrawing.SetEditSelection(inputPolygon, inputDrawing);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygons">The list of input polygons</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void SetEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings) {
      editDrawing.SetEditSelection(inputPolygons, inputDrawings);
    }
    /// <summary>
    /// Set the edit selection polygon
    /// </summary>
    /// <param name="inputPolygon">The input polygon</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void AddEditSelection(Polygon inputPolygon, IDrawing inputDrawing) {
      editDrawing.AddEditSelection(inputPolygon, inputDrawing);
    }
    /// <summary>
    /// Add the edit selection polygon
    /// </summary>
    /// <param name="inputPolygons">The list of input polygons</param>
    /// <param name="inputDrawings">The list of input drawing base</param>
    public void AddEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings) {
      editDrawing.AddEditSelection(inputPolygons, inputDrawings);
    }
    /// <summary>
    /// Get/set the minimum number of points.
    /// </summary>
    public int MinNumberOfPoints {
      get { return editDrawing.MinNumberOfPoints; }
      set { editDrawing.MinNumberOfPoints = value; }
    }
    #endregion

    #region Event handling
    /// <summary>
    /// On mouse move, update cursor locations and reset draw polygon accordingly.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset) {
      // The subcalss is supposed to have called base.OnMouseMove so the active UI tool has 
      // set the gallery cursor position.  So now we need to sync the edit overlay cursor
      // position, which may be more accurate, with the gallery.
      
      base.OnMouseMove(e, xwOffset, ywOffset);
      editDrawing.OnMouseMove(e, xwOffset, ywOffset);     
      
    }
    /// <summary>
    /// On mouse down event, check whether grip cursor should move on mouse drag.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseDown(PointerEventArgs e) {
      // Same order as mouse move: the base tool handles the event, then editDrawing.
      base.OnMouseDown(e);
      editDrawing.OnMouseDown(e);    
    }
    /// <summary>
    /// On mouse up event.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseUp(PointerEventArgs e) {
      base.OnMouseUp(e);
      editDrawing.OnMouseUp(e); 
    }
    /// <summary>
    /// On mouse drag event, check whether cursor or grip cursor should be moved.
    /// </summary>
    /// <param name="e">The pointer event args.</param>
    protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset) {
      base.OnMouseDrag(e, xOffset, yOffset);
      editDrawing.OnMouseDrag(e, xOffset, yOffset);

    }
    /// <summary>
    /// Draw the poly to the local bitmap.
    /// </summary>
    /// <param name="clip">The clip rectangle</param>
    /// <returns>Return true if the image was changed.</returns>
    protected override bool DrawLocal(int locale, System.Drawing.Graphics g, System.Drawing.RectangleF clip, int z, int t, float scale) {
      // Drawing is fully delegated; the base DrawLocal is not called, so only editDrawing paints
      // the local bitmap.
      return editDrawing.DrawLocal(locale,g,clip,z,t,scale);
    }
    #endregion
    /// <summary>
    /// Link the gallery with this gallery tool.
    /// </summary>
    /// <param name="gallery">The gallery.</param>
    public override void Link(FieldGallery gallery) {
      // editDrawing must get the same gallery as the tool, or edits and redraws go to the wrong
      // gallery.
      base.Link(gallery);
      editDrawing.Gallery = gallery;
    }
  }
}
