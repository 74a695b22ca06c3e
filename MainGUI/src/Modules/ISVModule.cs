/*
 * Contract each module implements. It has a name, a hook for when the application has loaded, and
 * a Close that returns a bool. It has handlers for menu item selection and for popup containers
 * loading, unloading and showing. Two methods return lists of operators, one of them for user
 * operators.
 */
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Utility.Drawing;
using DravoNia.Recipe;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Rendering;
using ValbeVio.MainGUI.DotNetBar;
using System.Windows.Forms;
using ValbeVio.MainGUI.DotNetBar.SVItems;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Event_Log;
using ValbeVio.MainGUI.ContainerInterfaces;
using ValbeVio.MainGUI.DotNetBar.SVMenuItems;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging.DrawingTools;
using ValbeVio.MainGUI.Views.Imaging.DrawingTools.GalleryViewerDrawingTool;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Modules
{
    /// <summary>
    /// Interface to be implemented by all modules.
    /// </summary>
    public interface ISVModule
    {
        string Name { get; }
        
        void AppLoaded();
        bool Close();

        /// <summary>
        /// Each handler receives the DotNetBar item involved, so one module can serve many items by
        /// testing which one arrived. IToolBarAndMenuManager.GetItemBaseName gives text to compare
        /// without auxiliary markup.
        /// </summary>
        void OnMenuItemSelection(BaseItem item);
        void OnPopupContainerLoad(BaseItem item);
        void OnPopupContainerUnload(BaseItem item);
        void OnPopupShowing(BaseItem item);
        List<IOperator> ExtractOps();
        List<IOperator> ExtractUserOps();
    }
}
