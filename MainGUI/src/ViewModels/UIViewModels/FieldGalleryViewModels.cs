/*
 * Declares the delegate types for toolbar, tool and toggle-button property-change events, each in
 * the usual sender-and-args form.
 */
using GalaSoft.MvvmLight;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.MainGUI.Utility;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using DravoNia.Imaging;
using System.Drawing;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.Presentation.Controls;
using ValbeVio.MainGUI.Utility.Synchronization.ViewModels;
using DravoNia.Utility;
using DravoNia.UI.WPF.Controls;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Events.Presentation;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Monitoring;
using ValbeVio.MainGUI.Monitoring.Event_Data;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// Delegates for toolbar, tool and toggle-button property-change notifications; each carries
    /// its own event-args type.
    /// </summary>
    public delegate void ToolBarPropertyChanged(object sender, ToolBarEventArgs e);

    /// <summary>
    /// Being its own delegate type, this is not interchangeable with
    /// EventHandler&lt;ToolEventArgs&gt;, even though the signatures match.
    /// </summary>
    public delegate void ToolPropertyChanged(object sender, ToolEventArgs e);

    /// <summary>
    /// A handler gets the raising object as sender and the details in a ToggleButtonEventArgs.
    /// </summary>
    public delegate void ToggleButtonPropertyChanged(object sender, ToggleButtonEventArgs e);
}
