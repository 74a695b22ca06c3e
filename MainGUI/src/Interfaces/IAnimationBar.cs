/*
 * Exposes a settable child animation bar.
 */
using ValbeVio.MainGUI.Views.Imaging;
using DevComponents.DotNetBar;

namespace ValbeVio.MainGUI.Interfaces
{
    public interface IAnimationBar
    {
        TalridorAnimationBar ChildBar { get; set; }
        
    }
}
