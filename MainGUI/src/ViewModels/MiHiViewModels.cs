using ValbeVio.Presentation.ViewModels.MiHi;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Views.MiHi;
using DravoNia.Imaging;
using System.Windows;
using DravoNia.Utility;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.Synchronization.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using System.Windows.Controls;
using ValbeVio.MainGUI.Controls.MiHi;
using ValbeVio.MainGUI.Examination.Magnifier;
using System.Drawing;
using Timer = System.Timers.Timer;
using System.Threading;
using Color = System.Drawing.Color;
using Size = System.Drawing.Size;


namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Operation applied across frames in an intensity projection.
    /// </summary>
    public enum IntensityProjectionOperations
    {
        Min,
        Max,
        Mean,
        Median
    }

    /// <summary>
    /// Operations used to reduce an image stack.
    /// </summary>
    public enum ProjectionOperations
    {
        /// <summary>
        /// Extract an indiviudal frame.
        /// </summary>
        Extract_Frame,

        /// <summary>
        /// Perform an intensity operation on a range of frames.
        /// </summary>
        Intensity_Projection,

        /// <summary>
        /// Remove a channel.
        /// </summary>
        Remove_Channel,

        /// <summary>
        /// Keep a specific channel.
        /// </summary>
        Keep_Channel
    }
}
