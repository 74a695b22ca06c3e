/*
 * Contract for editing polygon drawings in a gallery. It keeps both a single and a multiple
 * selection of edit drawings and their overlays. Callers can set, add to or clear that selection
 * using polygons paired with drawings, one at a time or as lists. It also exposes switches for
 * editability, cursor override, rotation, keeping the move cursor inside the polygon and a minimum
 * point count. Edits are reported through the PolygonEdited handler.
 */
using System.Collections.Generic;
using ValbeVio.MainGUI.Utility;


namespace ValbeVio.MainGUI.Views.Imaging
{
    public interface IGalleryEditDrawing
    {
        EditPolyDrawing CurrentlySelectedPolyDrawing { get; set; }
        List<EditPolyDrawing> CurrentlySelectedPolyDrawings { get; set; }
        IDrawing CurrentlySelectedIDrawing { get; }
        EditShapeDrawing EditOverlay { get; }
        List<EditShapeDrawing> EditOverlays { get; }
        int CurrentlySelectedLocale { get; set; }

        void ClearEditSelection(bool clear = true);

        void SetEditSelection(Polygon inputPolygon, IDrawing inputDrawing);

        void SetEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings);

        void AddEditSelection(Polygon inputPolygon, IDrawing inputDrawing);

        void AddEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings);

        bool GripIsSelected { get; }

        bool IsCurrentPolyEditable { get; set; }
        bool AllowCursorOverride { get; set; }
        bool AllowRotate { get; set; }
        bool ForceMoveCursorInsidePoly { get; set; }
        PolygonEditedHandler PolygonEdited { get; set; }
        int MinNumberOfPoints { get; set; }
    }
}
