using System.Windows.Forms;
using ValbeVio.MainGUI.DotNetBar;

namespace ValbeVio.SVRecognition
{
    /// <summary>
    /// The module's design form (found by SVModule by its name). It holds no bars of its own (the
    /// module's menu items are in the main bar file), only the icon list the pre-processing
    /// operations list shows, keyed by operation; the icons are not shipped, so the list is empty.
    /// </summary>
    public class DesignForm : DotNetBarDesignForm
    {
        public ImageList iconsImageList = new ImageList();
    }
}
