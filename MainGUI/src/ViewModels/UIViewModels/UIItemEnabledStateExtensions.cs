/*
 * Decides whether a UI item flagged with UIItemEnabledState is enabled for a view mode, for
 * whether the fields have Z or T, or for both together as read from a FieldViewerViewModel.
 */
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    public static class UIItemEnabledStateExtensions
    {
        /// <summary>
        /// Without the AllViewModes bit the mode flags are ignored. With it, the item is enabled
        /// only when the flag for the current mode is set; ScaffoldRenderer shares the DXRenderer
        /// flag, and any unlisted mode gives false.
        /// </summary>
        public static bool IsEnabled(this UIItemEnabledState state, ViewMode mode)
        {
            // if not mode specified, then always enbaled
            if ((state & UIItemEnabledState.AllViewModes) == 0)
                return true;

            switch(mode)
            {
                case ViewMode.DxRenderer:
                    return state.HasFlag(UIItemEnabledState.DXRenderer);

                case ViewMode.VolRenderer:
                    return state.HasFlag(UIItemEnabledState.VolumeView);

                case ViewMode.MaxIntensityProj:
                    return state.HasFlag(UIItemEnabledState.MipView);

                case ViewMode.ScaffoldRenderer:
                    return state.HasFlag(UIItemEnabledState.DXRenderer);

                case ViewMode.GalleryView:
                    return state.HasFlag(UIItemEnabledState.GalleryView);

                default:
                    return false;
            }
        }

        /// <summary>
        /// If neither HasZ nor HasT is set, the result is true. Otherwise a set HasZ flag with Z
        /// data present passes, and the remaining cases pass only when HasT is set and T data
        /// exists. So HasZ|HasT passes with Z or T data, and HasZ alone with hasZ false fails.
        /// </summary>
        public static bool IsEnabled(this UIItemEnabledState state, bool hasZ, bool hasT)
        {
            if (state.HasFlag(UIItemEnabledState.HasZ) || state.HasFlag(UIItemEnabledState.HasT))
            {
                if (!state.HasFlag(UIItemEnabledState.HasZ) || !hasZ)
                    return state.HasFlag(UIItemEnabledState.HasT) ? hasT : false;
            }
            return true;
        }

        /// <summary>
        /// Both the view-mode check and the Z/T check must pass.
        /// </summary>
        public static bool IsEnabled(this UIItemEnabledState state, FieldViewerViewModel model)
        {
            return state.IsEnabled(model.ViewMode) && state.IsEnabled(model.HasZ, model.HasT);
        }
    }
}
