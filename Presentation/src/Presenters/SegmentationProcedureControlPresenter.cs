/*
 * Concrete segmentation presenter that adds no members: all of its behaviour, including the empty
 * unequipAllGears hook, comes from ProcedureControlPresenter, and this class leaves MainFrame and
 * GalleryView unset.
 */
using ValbeVio.Presentation.Thumbnails;
using ValbeVio.Presentation.ViewModels.ProcedureViewModels;
using System.Windows;
using System.Windows.Forms;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Events;
using DravoNia.Utility.Enums;
using Microsoft.Practices.Prism.Events;
using ValbeVio.Presentation.Views;
using DravoNia.Recipe;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.Engine;
using ValbeVio.Presentation.Plugins;
using Microsoft.Practices.Prism.Commands;
using ValbeVio.Presentation.Commands;
namespace ValbeVio.Presentation.Presenters
{
    public class SegmentationProcedureControlPresenter : ProcedureControlPresenter
    {

    }
}
