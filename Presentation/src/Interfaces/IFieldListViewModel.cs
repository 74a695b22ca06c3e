/*
 * A view model showing a field list from a source at chosen frame indices; a preview list can
 * stand in for that list for a time. It tracks the selected field by index and by value, reports
 * whether the selection can move, and raises events when order, selection, preview or frame
 * change.
 */
using System;
using DravoNia.Imaging;
using DravoNia.Imaging.Support;

namespace ValbeVio.Presentation.Interfaces
{
    public interface IFieldListViewModel
    {
        bool IsShowingPreview { get; }

        /// <summary>
        /// M, T and Z are the frame indices of the fields being viewed.
        /// </summary>
        int M { get; set; }

        int T { get; set; }

        int Z { get; set; }

        IFieldViewModel[] Fields { get; }

        FieldList List { get; set; }

        IFieldListSource Source { get; set; }

        FieldList PreviewList { get; }

        int SelectedIndex { get; set; }

        IFieldViewModel SelectedField { get; set; }

        bool CanMoveSelectedUp { get; }

        bool CanMoveSelectedDown { get; }

        event EventHandler FieldOrderChanged;

        event EventHandler SelectedFieldChanged;

        event EventHandler PreviewDisplayChanged;

        event EventHandler ViewFrameChanged;

        void DisplayPreview(FieldList preview);

        void DisplayImages();

        /// <summary>
        /// Reorders by index, while the up and down variants take only a source index.
        /// </summary>
        void MoveImage(int sourceIndex, int destinationIndex);

        void MoveImageUp(int sourceIndex);

        void MoveImageDown(int sourceIndex);

        void Add(params Field[] adding);
        void Remove(params Field[] removing);
    }
}
