using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;

using DravoNia;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Modules;
using System.Windows.Forms;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// Event for when the model is ready for use.
    /// </summary>
    public delegate void StaticModelEventHandler();
}
