using System;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Utility;
using System.Windows.Forms;

using ValbeVio.MainGUI.DotNetBar;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A SingleComboTrackBar derived widget for dynamically changing mask transparency.
    /// </summary>
    public class TransparencyPicker : SingleComboTrackBar
    {
        #region Fields
        Image destinationImage;
        #endregion //Fields


        #region Properties

        /// <summary>
        /// Gets or sets the destination image.
        /// </summary>
        /// <value>The destination image, or <see langword="null"/> if not defined.</value>
        /// <remarks>
        /// The destination image can be overridden to indicate the user wants to modify the transparency
        /// of a mask other than the one associated with the active mask in <c>Rframe</c>.
        /// Calling <see cref="Refresh"/> will not reset this value.
        /// <br/>
        /// The mask transparency picker will alter the transparency of a mask whose 
        /// destination (a.k.a. output) image is this image object, instead of the 
        /// active mask, when no mask is active and DestinationImage is not null.
        /// </remarks>
        public Image DestinationImage
        {
            get { return this.destinationImage; }
            set { this.destinationImage = value; }
        }

        RecognitionFrame rframe;
        public RecognitionFrame RFrame
        {
            get { return rframe; }
            set
            { 
                if (rframe != value)
                {
                    rframe = value;
                    // Resync only when the frame actually changes; assigning the same frame leaves
                    // the slider where the user put it.
                    Refresh();
                }
            }
        }

        public int OriginalValue { get; set; }
            
        #endregion Properties

        #region Constructor

        public TransparencyPicker(RecognitionFrame frame)
        {
            this.rframe = frame;

            this.TickFrequency = 10;
            this.Size = new System.Drawing.Size(200, 40);

            Refresh();

            this.ValueChanged += new EventHandler(HandleMaskTransparencyPickerValueChanged);

            // Wire in handler for Esc key to cancel out of picker 
            this.KeyUp += new KeyEventHandler(transparencyPicker_KeyUp);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Sync transparency track bar position with transparency settings
        /// </summary>
        void Refresh()
        {
            // Without a frame there are no settings to read, and the slider keeps its current
            // value.
            if (rframe == null) 
                return;

            OverlayImageDrawingSettings settings = ImagingUtility.GetChannelMaskTagObject(rframe.ActiveFov,
                rframe.Viewer.ActiveChannelIndex, 
                rframe.Viewer.ActiveMaskIndex, 
                "MaskColor") as OverlayImageDrawingSettings;
            
            if (settings != null)
            {
                // Opacity is stored as 0..1 and the slider shows transparency in percent, so the
                // value is inverted: opacity 0.25 gives 100 - 25 = 75.
                Value = 100 - (Int32)Math.Round(settings.Opacity * 100);
                // Kept so a caller can restore the position the slider had when it was last
                // synced.
                OriginalValue = Value;
            }
        }

        protected void Dispose()
        {
            base.Dispose();
        }
        #endregion Public Methods

        #region Event Handlers
        /// <summary>
        /// Sets the current mask color transparency to that of the TrackBarX.Value
        /// </summary>
        void HandleMaskTransparencyPickerValueChanged(object sender, EventArgs e)
        {
            if (rframe == null) 
                return;

            // lock update to control redraw + refresh mask pickers 
            rframe.Gallery.BeginUpdate();

            try
            {
                int chanIndex = rframe.Viewer.ActiveChannelIndex;
                int maskIndex = rframe.Viewer.ActiveMaskIndex;
                // With no active mask (-1), fall back to the mask whose output is
                // DestinationImage; if that lookup fails, nothing changes.
                if (maskIndex == -1 && destinationImage != null)
                {
                    if (!ImagingUtility.LookupChannelMaskIndices(rframe.ActiveFov, destinationImage,
                        ref chanIndex, ref maskIndex))
                        return;
                }
                
                // Applies the same opacity to every selected field of view, skipping fields that
                // have no such mask.
                foreach (Field fov in rframe.Gallery.SelectedFovs)
                {
                    OverlayImageDrawingSettings mask = rframe.Gallery.GetMaskSettings(fov, chanIndex, maskIndex);
                    if (mask == null)
                        continue;
                    // Inverse of Refresh: slider 75 gives (100 - 75) / 100 = 0.25 opacity.
                    mask.Opacity = (100 - Value) / 100.0f;
                }
            }
            finally
            {
                // EndUpdate is in finally so the gallery is never left locked, including after the
                // early return above.
                rframe.Gallery.EndUpdate();
            }
        }

        void transparencyPicker_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData != Keys.Escape)
                return;

            // The cast throws if the parent is some other control type; a null parent passes
            // through to the check below.
            PopupContainerControl popupControl = (PopupContainerControl)this.Parent;
            
            if (popupControl != null && popupControl.ParentItem != null)
            {
                ToolBarAndMenuManager.Instance.CollapseItem(popupControl.ParentItem);  
            }      
        }
        #endregion Event Handlers
    }
}
