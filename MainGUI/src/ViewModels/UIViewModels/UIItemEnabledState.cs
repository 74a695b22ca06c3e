using System;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// bit mask to determine which ui items should be enabled and which should not (since some items are enabled
    /// only sometimes).  No zero since it acts like a boolean and is to complicated of a concept to explain otherwise.
    /// </summary>
    [Flags]
    public enum UIItemEnabledState
    {
        /// <summary>
        /// ui is enabled when the fields within the current experiment have Z's.
        /// </summary>
        HasZ = 0x01,

        /// <summary>
        /// ui is enabled when the fields within the current experimtn have times.
        /// </summary>
        HasT = 0x02,

        /// <summary>
        /// members before this are all determine state based off if the fields within the experiment have Z's or T's.
        /// setting this to false will override that.  members after this are used when a state must be selected based
        /// off the current view model type.
        /// </summary>
        AllViewModes = 0x04,

        /// <summary>
        /// ui is enabled when the current view mode is a single view (psuedo 3d) mode.
        /// </summary>
        DXRenderer = 0x20,

        /// <summary>
        /// ui is enabled when the current view mode is hte real 3d render mode.
        /// </summary>
        VolumeView = 0x40,

        /// <summary>
        /// ui is enbaled when the current view mode is the maximum intensity projection mode.
        /// </summary>
        MipView = 0x80,

        /// <summary>
        /// ui is enabled when the view mode is a gallery view, where you can view multiple fields
        /// of images at same time.
        /// </summary>
        GalleryView = 0x100,
    }
}
