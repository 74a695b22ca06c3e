using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.DotNetBar;

namespace ValbeVio.SVRecognition
{
    /// <summary>
    /// The module's design form (found by SVModule by its name). Its bar file holds the module's
    /// tool bar (the module's menu items are in the main bar file); it also holds the icon list the
    /// pre-processing operations list shows, keyed by operation; the icons are not shipped, so the
    /// list is empty.
    /// </summary>
    public class DesignForm : DotNetBarDesignForm
    {
        private DotNetBarManager barManager = new DotNetBarManager { DefinitionName = "DesignForm.barManager.xml" };
        public ImageList iconsImageList = new ImageList();
    }
}
