/*
 * Gallery model with a sort value, an examined flag and a delete command, plus events for
 * examining, delete requests, annotation selection and selection.
 */
using System;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.ViewModels.UIViewModels;

namespace ValbeVio.MainGUI.Interfaces.GalleryViewer
{
	public interface IGVModel : IGVBasicModel
	{
		double SortingValue { get; set; }
		bool IsExamined { get; set; }

        event EventHandler IsExamineChanged;
        event EventHandler DeleteRequested;
        event EventHandler SelectedAnnotationChanged;
        event EventHandler Selected;
		RelayCommand DeleteCmd { get; }
	}
}
