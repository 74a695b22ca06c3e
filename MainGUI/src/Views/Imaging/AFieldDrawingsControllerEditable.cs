/*
 * Abstract field-drawings controller that adds polygon editing by delegating to a
 * GalleryEditDrawing helper. The selection, edit options and polygon-edited callback all read and
 * write that helper's state directly. Every pointer event goes to the helper first and then to the
 * base controller. Draw lets the base draw, then has the helper draw in field coordinates inside a
 * graphics container. EditPolyDrawing pairs a polygon with its drawing, and the event args carry a
 * copied list of such pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public abstract class AFieldDrawingsControllerEditable<
      D1, 
      D2
    > : 
      AFieldDrawingsController<D1, D2>,
      IGalleryEditDrawing
        where D1 : AFieldDrawingsGroup<D2>
        where D2 : class, IDrawing
    {
        /// <summary>
        /// Created in both constructors from the inherited gallery; Link can later point it at a
        /// different gallery.
        /// </summary>
        private GalleryEditDrawing editDrawing;
        public AFieldDrawingsControllerEditable(string name) : base(name)
        {
            editDrawing = new GalleryEditDrawing(gallery);
        }

        public EditPolyDrawing CurrentlySelectedPolyDrawing { 
            get { return editDrawing.CurrentlySelectedPolyDrawing; } 
            set { editDrawing.CurrentlySelectedPolyDrawing = value;} 
        }

        public List<EditPolyDrawing> CurrentlySelectedPolyDrawings
        {
            get { return editDrawing.CurrentlySelectedPolyDrawings; }
            set { editDrawing.CurrentlySelectedPolyDrawings = value; }
        }

        public IDrawing CurrentlySelectedIDrawing
        {
            get { return editDrawing.CurrentlySelectedIDrawing; } 
        }

        public int CurrentlySelectedLocale
        {  get {return editDrawing.CurrentlySelectedLocale;}
           set {editDrawing.CurrentlySelectedLocale = value;} 
        }
        public List<EditShapeDrawing> EditOverlays { get {return editDrawing.EditOverlays;} }
        public EditShapeDrawing EditOverlay { get {return editDrawing.EditOverlay;} }
        public bool GripIsSelected
        {
            get { return editDrawing.GripIsSelected; }
        }
        public bool IsCurrentPolyEditable{
            get { return editDrawing.IsCurrentPolyEditable; }
            set { editDrawing.IsCurrentPolyEditable = value;}
        }
        public PolygonEditedHandler PolygonEdited { get { return editDrawing.PolygonEdited; } set { editDrawing.PolygonEdited = value; } }
        public AFieldDrawingsControllerEditable() 
        {
            editDrawing = new GalleryEditDrawing(gallery);
        }

        public bool AllowCursorOverride { get { return editDrawing.AllowCursorOverride; } set { editDrawing.AllowCursorOverride = value; } }
        public bool AllowRotate { get { return editDrawing.AllowRotate; } set { editDrawing.AllowRotate = value; } }
        public bool ForceMoveCursorInsidePoly { get { return editDrawing.ForceMoveCursorInsidePoly; } set { editDrawing.ForceMoveCursorInsidePoly = value; } }
        public void ClearEditSelection(bool clear = true) { editDrawing.ClearEditSelection(clear); }
        public void SetEditSelection(Polygon inputPolygon, IDrawing inputDrawing) { editDrawing.SetEditSelection(inputPolygon, inputDrawing); }
        public void SetEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings) { editDrawing.SetEditSelection(inputPolygons, inputDrawings); }
        public void AddEditSelection(Polygon inputPolygon, IDrawing inputDrawing) { editDrawing.AddEditSelection(inputPolygon, inputDrawing); }
        public void AddEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings) { editDrawing.AddEditSelection(inputPolygons, inputDrawings); }
        public int MinNumberOfPoints { get { return editDrawing.MinNumberOfPoints; } set { editDrawing.MinNumberOfPoints = value; } }

        /// <summary>
        /// Each pointer override hands the event to the edit helper before the base controller
        /// handles it.
        /// </summary>
        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
        {
            editDrawing.OnMouseMove(e, xwOffset, ywOffset);
            base.OnMouseMove(e, xwOffset, ywOffset);
        }
        protected override void OnMouseDown(PointerEventArgs e)
        {
            editDrawing.OnMouseDown(e);
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(PointerEventArgs e)
        {
            editDrawing.OnMouseUp(e);
            base.OnMouseUp(e);

        }
        protected override void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
        {
            editDrawing.OnMouseDrag(e, xOffset, yOffset);
            base.OnMouseDrag(e, xOffset, yOffset);
        }

        public virtual void Link(FieldGallery gallery)
        {
            this.editDrawing.Gallery = gallery;
        }

        /// <summary>
        /// The helper's state changes inside the container are undone by EndContainer, so the base
        /// drawing is unaffected. The two translate and scale steps are prepended, so a field point
        /// is shifted by the offset first and then scaled: with offset (100, 0) and scale 0.5, the
        /// point (10, 10) becomes (55, 5) before the existing transform applies.
        /// </summary>
        public override bool Draw(int index, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            bool redraw = base.Draw(index, g, clip, z, t, scale);
            var gState = g.BeginContainer();

            PointF offset = this.gallery.GetOffset(index);
            // convert clip to field coordinated
            clip = clip.Add(-offset.X, -offset.Y);

            // enable field coordinates
            g.ScaleTransform(scale, scale, MatrixOrder.Prepend);
            g.TranslateTransform(offset.X, offset.Y, MatrixOrder.Prepend);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Combining the results with OR reports a redraw when either the base or the helper
            // asks for one.
            redraw |= editDrawing.DrawLocal(index, g, clip, z, t, scale);
           

            g.EndContainer(gState);

            return redraw;
        }
       
    }

    public class EditPolyDrawingEventArgs : EventArgs
    {
        public List<EditPolyDrawing> PolyDrawings
        {
            get;
            private set;
        }

        public EditPolyDrawingEventArgs(List<EditPolyDrawing> drawings)
        {
            // Copies the list, so later changes to the caller's list do not alter the event
            // arguments.
            PolyDrawings = new List<EditPolyDrawing>(drawings);
        }

    }

    /// <summary>
    /// Pairs a polygon being edited with the drawing it belongs to.
    /// </summary>
    public class EditPolyDrawing
    {
        public Polygon poly;
        public IDrawing drawing;
        public EditPolyDrawing(Polygon inputPoly, IDrawing inputDrawing)
        {
            poly = inputPoly;
            drawing = inputDrawing;
        }
    }
}
