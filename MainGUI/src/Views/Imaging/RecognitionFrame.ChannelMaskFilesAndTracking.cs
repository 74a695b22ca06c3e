/*
 * Handles the context menus, colour and opacity popups, file save and load, and drag-and-drop for
 * this frame's channel and mask tab strips. It also exposes object and track display settings, and
 * most of them pass straight through to the gallery's trajectory controller. A right-click on a
 * tab stores that tab in rightClickedTabItem and on the viewer, and the save, colour,
 * colour-by-label and transparency actions that follow read it. A popup control opened by
 * barManager is kept in barManagerPopupControl until the popup unloads, and only then is a
 * transparency change reported. Saves and loads use the current Z and T plane of ActiveFov, then
 * refresh the viewer and raise ChannelMaskSaved, ChannelMaskLoaded or ChannelMaskColorChanged so
 * listeners can follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Mining;
using DravoNia.Recipe;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Undo;
using ValbeVio.MainGUI.Utility;
using DevComponents.DotNetBar;
using System.Drawing.Drawing2D;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        /// <summary>A channel or mask was saved to a file (OptString: the path).</summary>
        public event EventHandler<ChannelMaskEventArgs> ChannelMaskSaved;

        /// <summary>A channel or mask was loaded from a file (OptString: the path).</summary>
        public event EventHandler<ChannelMaskEventArgs> ChannelMaskLoaded;

        /// <summary>The colour or opacity of a channel or mask was changed through the frame.</summary>
        public event ChannelMaskColorChangedHandler ChannelMaskColorChanged;

        #region Channel and Mask tab menu handling
        /// <summary>
        /// Adds the clicked channel to the combined channel, or removes it, on every selected field
        /// by setting its "SelectedCombinedChannel" tag to bool.TrueString or bool.FalseString. The
        /// menu item's text decides which: it must start with "Include" or "Exclude". Exclusion
        /// checks every selected field before it changes any of them, so a single failing field
        /// aborts the whole action and leaves no field half-updated.
        /// </summary>
        internal void HandleCombinedMemberItemClick(object sender, EventArgs e)
        {
            // GetClickChannel returns -1 when no channel can be resolved, and then nothing is
            // changed or refreshed.
            int chan = GetClickChannel(sender);
            
            if (chan == -1)
            {
                return;
            }

            if (((ButtonItem)sender).Text.StartsWith("Include"))
            {
                foreach (Field fov in SelectedFovs)
                {
                    ImagingUtility.SetChannelMaskTagObject(fov, chan, -1, "SelectedCombinedChannel", bool.TrueString);
                }
            }
            else if (((ButtonItem)sender).Text.StartsWith("Exclude"))
            {
                foreach (Field fov in SelectedFovs)
                {
                    int count = 0;
                    // Counts the channels of this field that are currently combined members. With
                    // two members (count 2) the exclusion may go on; with one member (count 1) it
                    // is refused, because the combined channel would be left empty.
                    for (int i = 0; i < fov.Channels.Count; ++i)
                    {
                        if (fov.Channels[i].IsCombinedChannelMember())
                        {
                            count++;
                        }
                    }
                    if (count <= 1)
                    {
                        MessageBox.Show("The combined channel must include at least one channel.", "Error");
                        return;
                    }
                }
                foreach (Field fov in SelectedFovs)
                {
                    ImagingUtility.SetChannelMaskTagObject(fov, chan, -1, "SelectedCombinedChannel", bool.FalseString);
                }
            }
            // These run after every branch, including a text that matches neither prefix. They let
            // the viewer recompute the RGB combination, redraw the pixels and update the channel
            // tabs.
            viewer.RGBIncludeChanged();
            viewer.RefreshPixels();
            viewer.UpdateChannelTabStrip();
        }
        /// <summary>
        /// Resolves the channel that a menu item refers to. An int stored in the Tag of the item's
        /// parent menu wins. Otherwise the channel index of the last right-clicked tab in the
        /// channel strip is used. The result stays -1 when neither gives a channel.
        /// </summary>
        private int GetClickChannel(object sender)
        {
            int idx = -1;
            ButtonItem clicker = (ButtonItem)sender;
            if (null != clicker.Parent && clicker.Parent.Tag is int)
            {

                idx = (int)clicker.Parent.Tag;
            }
            else
            {
                idx = chanTabStrip.IndexOfChan(rightClickedTabItem);
            }
            return idx;
        }
        /// <summary>
        /// Menu handler that runs LoadSelected and reports any exception. Exceptions that
        /// MainForm.IsWithinUserContext accepts get a debug log plus a short message with
        /// ex.Message. All others go through Msg.ErrorWithData together with the exception.
        /// </summary>
        private void loadItem_Click(object sender, EventArgs e)
        {
            try
            {
                LoadSelected();
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                {
                    Msg.Debug(ex);
                    Msg.Error("Unable to load: " + ex.Message);
                }
                else
                {
                    Msg.ErrorWithData("Unable to load.", ex);
                }
            }
        }
        /// <summary>
        /// Saves the channel or mask behind the right-clicked tab, with a file dialog.
        /// LookupChannelMaskIndices fills c and m from that tab, and a false result means the tab
        /// maps to nothing, so no save happens. The "No image data to save." exception from
        /// SaveSelected reaches the user through the catch below.
        /// </summary>
        private void saveItem_Click(object sender, EventArgs e)
        {
            try
            {
                int c = -1;
                int m = -1;
                if (!Viewer.LookupChannelMaskIndices(rightClickedTabItem, ref c, ref m))
                {
                    return;
                }

                SaveSelected(c, m, null, true);
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                {
                    Msg.Debug(ex);
                    Msg.Error("Unable to save: " + ex.Message);
                }
                else
                {
                    Msg.ErrorWithData("Unable to save.", ex);
                }
            }
        }
        /// <summary>
        /// Same lookup and error handling as saveItem_Click, but the image is written through
        /// saveActiveAsNative instead of SaveSelected.
        /// </summary>
        private void saveNativeItem_Click(object sender, EventArgs e)
        {
            try
            {
                int c = -1;
                int m = -1;
                if (!Viewer.LookupChannelMaskIndices(rightClickedTabItem, ref c, ref m))
                {
                    return;
                }
                saveActiveAsNative(c, m);
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                {
                    Msg.Debug(ex);
                    Msg.Error("Unable to save: " + ex.Message);
                }
                else
                {
                    Msg.ErrorWithData("Unable to save.", ex);
                }
            }
        }
        /// <returns>The path where the file was saved, if any.</returns>
        public string SaveSelected()
        {
            int cidx = viewer.ActiveChannelIndex;
            int midx = viewer.ActiveMaskIndex;

            return SaveSelected(cidx, midx, null, true);
        }
        /// <returns>The path where the file was saved, if any.</returns>
        public virtual string SaveSelected(int c, int m, string path, bool prompt = true)
        {
            if (null == ActiveFov)
            {
                return null;
            }
            // Z and T are read once, so the emptiness check, the default name and the written
            // pixels all refer to the same plane.
            int z = Z;
            int t = T;
            string dummyName = null;
            ImageFormat format = System.Drawing.Imaging.ImageFormat.Tiff;
            Bitmap activeBitmap = null;
            DravoNia.Imaging.Image activeImage = null;
            // The user can decline to save a large image, and then the method returns null before
            // any image is fetched.
            if (!CoreModule.ConfirmSaveIfLargeImage(ActiveFov))
            {
                return null;
            }
            if (m < 0)
            {
                if (c >= 0)
                {
                    activeImage = ImagingUtility.GetChannel(ActiveFov, c);
                }
                else
                {
                    // OnMissing.DrawSpecial means planes with no data are still drawn in the
                    // composite rather than causing a failure.
                    activeBitmap = ImageVis.ToBitmap(
                        ActiveFov, z, t, OnMissing.DrawSpecial);
                }

                dummyName = ImagingUtility.FormatName(ActiveFov, c, z, t);
            }
            else
            {
                activeImage = ImagingUtility.GetMask(ActiveFov, c, m);
                dummyName = ImagingUtility.FormatName(
                    ActiveFov, c, m, z, t);
            }
            // Only images fetched from the model are checked for data. A rendered composite bitmap
            // is always written. A null or empty image aborts with an ApplicationException that
            // the menu handlers turn into a message.
            if (activeBitmap == null)
            {
                if (null == activeImage || activeImage.IsEmptyBlock(z, t))
                {
                    throw new ApplicationException("No image data to save.");
                }
            }

            if (prompt)
            {
                // A path passed in together with prompt=true only seeds the dialog's file name;
                // the folder and the final path come from the dialog. Path.GetFileName exceptions
                // (for example, on invalid characters) are ignored, and the generated default name
                // is kept.
                if (!String.IsNullOrEmpty(path))
                {
                    try
                    {
                        dummyName = Path.GetFileName(path);
                    }
                    catch { }
                }

                // activeImage cannot be null here when activeBitmap is null, because of the throw
                // above. Bitmaps and 8-bit images may be saved in any format the bitmap dialog
                // offers. Higher precisions go through the TIFF-only branch below.
                if (activeBitmap != null ||
                    8 == activeImage.Precision)
                {
                    if (!CoreModule.AskToSaveBitmap(
                        "Save As",
                        dummyName,
                        out path, out format))
                    {
                        return null;
                    }
                }
                else
                {
                    // Used to allow the user to choose the format to use,
                    // but it affects code that tries to reload the saved
                    // file, so we have to always use TIFF until accounting
                    // for the other formats in code.
                    if (!CoreModule.AskToSave(
                        "Save As", "TIFF", "tif,tiff",
                        dummyName,
                        out path))
                    {
                        return null;
                    }

                    format = ImageFormat.Tiff;
                }
            }

            // Rendered bitmaps are written directly in the chosen format. The model images below
            // are written from their raw pixel plane.
            if (null != activeBitmap)
            {
                ImagingUtility.Save(
                    activeBitmap, path, format.GetFileFormat());
            }
            else if (ImageFormat.Tiff == format)
            {
                try
                {
                    using (FileStream stream = File.OpenWrite(path))
                    {

                        // QuickTiff receives the raw plane together with width, height and
                        // precision, so images deeper than 8 bits keep their bit depth.
                        QuickTiff.Write(
                            activeImage.GetPixels(z, t, true),
                            activeImage.Width, activeImage.Height,
                            activeImage.Precision, stream);
                    }
                }
                catch
                {
                    // Any failure in the QuickTiff path, including failure to open the stream,
                    // falls back to the general ImagingUtility.Save with a single plane array.
                    ImagingUtility.Save(
                        new byte[][] {
                            activeImage.GetPixels(z, t, true) },
                        activeImage.Width, activeImage.Height,
                        path, format.GetFileFormat()
                        );
                }
            }
            else
            {
                ImagingUtility.Save(
                    new byte[][] {
                        activeImage.GetPixels(z, t, true) },
                    activeImage.Width, activeImage.Height,
                    path, format.GetFileFormat()
                    );
            }
            // OptString carries the final path, which may differ from the path argument because
            // the dialog can change it.
            if (null != ChannelMaskSaved)
            {
                ChannelMaskEventArgs cmea =
                    new ChannelMaskEventArgs();
                cmea.Type = ChannelMaskEventArgs.ChannelMaskEventType.Save;
                cmea.ChannelIndex = c;
                cmea.MaskIndex = m;
                cmea.OptString = path;

                ChannelMaskSaved(this, cmea);
            }
            return path;
        }
        /// <summary>
        /// Writes one plane of a mask or channel through FENDEVOManagedInterface.SaveAsNative to a
        /// .bmp file the user picks. A mask index of 0 or more takes precedence and selects mask
        /// maskIndex of channel channelIndex. Otherwise a channel index of 0 or more selects that
        /// channel. With both negative, null is returned before any dialog is shown.
        /// </summary>
        private string saveActiveAsNative(int channelIndex, int maskIndex)
        {
            if (null == ActiveFov)
            {
                return null;
            }
            int z = Z;
            int t = T;
            DravoNia.Imaging.Image activeImage;
            if (maskIndex >= 0)
            {
                activeImage = ImagingUtility.GetMask(ActiveFov, channelIndex, maskIndex);
            }
            else if (channelIndex >= 0)
            {
                activeImage = ImagingUtility.GetChannel(ActiveFov, channelIndex);
            }
            else
            {
                return null;
            }

            if (null == activeImage || activeImage.IsEmptyBlock(z, t))
            {
                throw new ApplicationException("No image data to save.");
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Native bitmap |*.bmp";
            sfd.Title = "Save Native Image";
            sfd.OverwritePrompt = true;

            // On cancel, nothing is written, and the dialog's FileName is still returned.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                FENDEVOManagedInterface.SaveAsNative(activeImage, z, t, sfd.FileName);
            }
            return sfd.FileName;
        }
        /// <summary>
        /// Loads an image file into the active channel or mask of ActiveFov at the current Z and T,
        /// and returns true only if a file was chosen and loaded. The strip clicked last decides
        /// the target. The channel strip needs a valid active channel and loads into it with mask
        /// -1. The mask strip loads into the active mask of the active channel. If neither strip
        /// was clicked last, the active channel is used with mask -1 and without the negative-index
        /// check.
        /// </summary>
        public bool LoadSelected()
        {
            if (null == ActiveFov)
            {
                return false;
            }

            int z = Z;
            int t = T;

            int cidx = viewer.ActiveChannelIndex;
            int midx = -1;
            if ((object)viewer.LastClickedTabStrip == (object)chanTabStrip)
            {
                if (cidx < 0)
                {
                    return false;
                }
            }
            else if ((object)viewer.LastClickedTabStrip == (object)maskTabStrip)
            {
                cidx = viewer.ActiveChannelIndex;
                midx = viewer.ActiveMaskIndex;
            }

            // The open dialog filters by ImageFormatUtil.KnownExtensions, and cancelling it
            // returns false with nothing changed.
            if (!CommonFileDialog.OpenFile(
                    "Image", ImageFormatUtil.KnownExtensions, false))
            {
                return false;
            }

            string path = CommonFileDialog.OpenFileName;
            if (!CoreModule.LoadChannelMaskFromFile(
                path, ActiveFov, cidx, midx, z, t, false))
            {
                return false;
            }

            // The viewer is redrawn before listeners hear of the load, so handlers of
            // ChannelMaskLoaded see the new pixels.
            viewer.RefreshPixels();

            if (null != ChannelMaskLoaded)
            {
                ChannelMaskEventArgs cmea =
                    new ChannelMaskEventArgs();
                cmea.Type = ChannelMaskEventArgs.ChannelMaskEventType.Load;
                cmea.ChannelIndex = cidx;
                cmea.MaskIndex = midx;
                cmea.OptString = path;

                ChannelMaskLoaded(this, cmea);
            }
            return true;
        }
        /// <summary>
        /// This is the (right click) context menu for items inside the tab strip.
        /// </summary>
        protected void HandleChanMaskTabRightClick(object sender, MouseEventArgs e)
        {
            // Only right-clicks on a tab item are handled here; clicks on the empty strip area go
            // to HandleChanMaskTabStripRightClick.
            if (!(sender is TabItem))
            {
                return;
            }
            // Stored before the menu is built, because GetClickChannel, the save handlers,
            // colour-by-label and the transparency picker read rightClickedTabItem when their menu
            // items run.
            rightClickedTabItem = (TabItem)sender;
            viewer.LastClickedTabItem = rightClickedTabItem;
            ButtonItem itemPopup = getTabItemContextMenu(rightClickedTabItem);
            // A null menu, or one with no items, shows nothing. The stored tab still stays set.
            if (null == itemPopup ||
                0 == (itemPopup).SubItems.Count)
            {
                return;
            }
            // The popup is registered with barManager before it is shown, so the manager can route
            // its item clicks and popup-container events to this frame.
            barManager.RegisterPopup(itemPopup);
            itemPopup.PopupType = ePopupType.Menu;
            itemPopup.Popup(Control.MousePosition);
        }
        protected void HandleNonGalleryLeftClick(object sender, MouseEventArgs e)
        {
            // Any left-click outside the gallery hands keyboard focus back to the gallery.
            viewer.Gallery.Focus();
        }

        /// <summary>
        /// This is the (right click) context menu for all the tab strips.
        /// </summary>
        protected void HandleChanMaskTabStripRightClick(object sender, MouseEventArgs e)
        {
            // Unlike the tab handler, this does not change rightClickedTabItem, so actions that
            // read it still target the tab that was right-clicked last.
            TabStrip tabStrip = sender as TabStrip;
            if (null == tabStrip)
            {
                return;
            }
            ButtonItem itemPopup = getTabStripContextMenu(tabStrip);
            if (null == itemPopup ||
                0 == (itemPopup).SubItems.Count)
            {
                return;
            }
            barManager.RegisterPopup(itemPopup);
            itemPopup.PopupType = ePopupType.Menu;
            itemPopup.Popup(Control.MousePosition);
        }
        /// <summary>
        /// Looks up the settings for the given channel or mask tab.
        /// </summary>
        /// <returns>The current settings.</returns>
        private OverlayImageDrawingSettings GetSettings(DevComponents.DotNetBar.TabItem tab)
        {
            if(null == tab)
            {
                return null;
            }

            OverlayImageDrawingSettings ois = null;
            if ((object)tab.Parent == (object)chanTabStrip)
            {
                ois = ImageVis.GetChannelMaskOverlaySettings(
                    ActiveFov,
                    chanTabStrip.GetChanIndex(tab),
                    -1);
            }
            else if ((object)tab.Parent == (object)maskTabStrip)
            {
                ois = ImageVis.GetChannelMaskOverlaySettings(
                    ActiveFov,
                    viewer.ActiveChannelIndex,
                    maskTabStrip.Tabs.IndexOf(tab));
            }
            return ois;
        }
        /// <summary>
        /// Fills a popup container when barManager opens it, choosing the control by the item's
        /// base name. The colour picker takes the target tab from the item's Tag, starts at that
        /// tab's current overlay colour when settings exist, and reports through
        /// colorPicker_ColorSelected. The transparency picker edits the image stored in the Tag of
        /// the last right-clicked tab. Any other name leaves the popup empty.
        /// </summary>
        protected virtual void barManager_PopupContainerLoad(object sender, EventArgs e)
        {
            ButtonItem bi = sender as ButtonItem;
            if (null == bi)
            {
                return;
            }

            Control content = null;

            string name = ToolBarAndMenuManager.Instance.GetItemBaseName(bi);

            if ("colorPicker" == name)
            {
                ColorPicker cp = new ColorPicker();
                cp.Tag = bi.Tag;
                OverlayImageDrawingSettings ois = 
                    GetSettings(bi.Tag as DevComponents.DotNetBar.TabItem);

                if (null != ois)
                {
                    cp.SelectedColor = ois.Color;
                }
                cp.ColorSelected += colorPicker_ColorSelected;
                content = cp;
            }
            else if ("transparencyPicker" == name)
            {
                TransparencyPicker transPicker = new TransparencyPicker(this);
                transPicker.DestinationImage =
                    rightClickedTabItem.Tag as DravoNia.Imaging.Image;

                TransparencyPicker tp = transPicker;
                content = tp;
            }
            if (null == content)
            {
                return;
            }
            // Kept so that barManager_PopupContainerUnload can read the picker's final value when
            // the popup closes.
            barManagerPopupControl = content;

            PopupContainerControl pcc = (bi).PopupContainerControl;
            pcc.Controls.Add(content);
            // The popup is sized to the control, so the control fills it exactly.
            content.Location = pcc.ClientRectangle.Location;
            pcc.ClientSize = content.Size;
        }
        /// <summary>
        /// Reports a transparency change when its popup closes. Nothing is raised if the value
        /// equals the picker's original value. The picker value is a transparency percentage and is
        /// sent as an opacity, 1 - value/100: for example, 25 becomes 0.75 and 100 becomes 0. The
        /// event uses the viewer's active channel and mask indices. The field is cleared for every
        /// kind of popup.
        /// </summary>
        protected virtual void barManager_PopupContainerUnload(object sender, EventArgs e)
        {
            if (barManagerPopupControl is TransparencyPicker)
            {
                // Note: assume color picker handled event immediately
                TransparencyPicker tp = barManagerPopupControl
                    as TransparencyPicker;

                int ch = viewer.ActiveChannelIndex;
                int mk = viewer.ActiveMaskIndex;
                int oldTr = tp.OriginalValue;

                if (oldTr != tp.Value)
                {
                    if (null != ChannelMaskColorChanged)
                    {
                        ChannelMaskColorChanged(sender,
                           new ChannelMaskColorChangeEventArgs(
                               ch, mk, 1.0f - (tp.Value / 100.0f)
                               ));
                    }
                }
            }

            barManagerPopupControl = null;
        }
        /// <summary>
        /// Flips the menu item's check mark and applies colour-by-label to the active mask of every
        /// selected field. Only the colour returned for the last field is kept. A non-empty colour
        /// goes into the event; an empty one, including the case with no selected fields, uses the
        /// constructor without a colour. The gallery is refreshed even when nobody listens to the
        /// event.
        /// </summary>
        private void colorByLabelItem_Click(object sender, EventArgs e)
        {
            if (rightClickedTabItem == null)
                return;
            ButtonItem menuItem = sender as ButtonItem;
            if (null == menuItem)
            {
                return;
            }
            // The new check state is passed to ToggleColorByLabel, so the mark and the mask state
            // stay in step.
            menuItem.Checked = !menuItem.Checked;

            Color resultFromMask = Color.Empty;
            foreach (Field fov in SelectedFovs)
            {
                resultFromMask = gallery.MaskController.ToggleColorByLabel(
                    menuItem.Checked, 
                    fov,
                    viewer.ActiveChannelIndex,
                    viewer.ActiveMaskIndex);
            }
            {
                ChannelMaskColorChangeEventArgs cmcc = null;
                if (resultFromMask != Color.Empty)
                    cmcc = new ChannelMaskColorChangeEventArgs(viewer.ActiveChannelIndex,
                                                               viewer.ActiveMaskIndex, resultFromMask);
                else
                    cmcc = new ChannelMaskColorChangeEventArgs(viewer.ActiveChannelIndex,
                                                               viewer.ActiveMaskIndex);
                if (null != ChannelMaskColorChanged)
                {
                    ChannelMaskColorChanged(sender, cmcc);
                }

                gallery.Refresh();
            }
        }
        /// <summary>
        /// Applies the chosen colour to the target tab's text and to the overlay settings of every
        /// selected gallery field, then raises ChannelMaskColorChanged with the tab as sender. The
        /// target is the tab stored in the picker's Tag, or else the last right-clicked tab. A tab
        /// that belongs to neither strip only gets its text colour changed.
        /// </summary>
        private void colorPicker_ColorSelected(object sender, EventArgs e)
        {
            int ch = -1;
            int mk = -1;

            ColorPicker cp = sender as ColorPicker;
            if (null == cp)
            {
                return;
            }

            TabItem targetTab = (cp.Tag as TabItem) ??
                rightClickedTabItem;
            if (null == targetTab)
            {
                return;
            }

            targetTab.TextColor = cp.SelectedColor;

            if ((object)targetTab.Parent == (object)chanTabStrip)
            {
                ch = chanTabStrip.GetChanIndex(targetTab);

                foreach (Field fov in gallery.SelectedFovs)
                {
                    ImageVis.GetChannelMaskOverlaySettings(
                        fov, ch, -1).Color = cp.SelectedColor;
                }

                // A volume renderer, when one is present, rebuilds its intensity mapping so 3-D
                // rendering uses the new channel colour.
                if (null != viewer.VolumeRenderer)
                {
                    viewer.VolumeRenderer.UpdateIntensityMapping();
                }

                viewer.RefreshPixels();
                viewer.UpdateChannelTabStrip();

                if (null != ChannelMaskColorChanged)
                {
                    ChannelMaskColorChanged(targetTab,
                        new ChannelMaskColorChangeEventArgs(
                            ch, -1, cp.SelectedColor));
                }
            }
            else if ((object)targetTab.Parent == (object)maskTabStrip)
            {
                // Wrapping the mask updates in BeginUpdate and EndUpdate lets the gallery redraw
                // once, after all fields are updated. finally makes sure EndUpdate runs even if a
                // field throws.
                gallery.BeginUpdate();
                try
                {
                    mk = maskTabStrip.Tabs.IndexOf(targetTab);

                    foreach (Field fov in gallery.SelectedFovs)
                    {
                        OverlayImageDrawingSettings ois =
                            gallery.GetMaskSettings(
                            fov, viewer.ActiveChannelIndex, mk);
                        // The "ColorByLUT" tag is set to null before the plain colour is written,
                        // turning off lookup-table colouring for this mask.
                        fov.SetChannelMaskTagObject(
                            viewer.ActiveChannelIndex, mk,
                            "ColorByLUT", null);
                        if (null != ois)
                        {
                            ois.Color = cp.SelectedColor;
                        }
                    }

                    if (null != ChannelMaskColorChanged)
                    {
                        ChannelMaskColorChanged(targetTab,
                            new ChannelMaskColorChangeEventArgs(
                                viewer.ActiveChannelIndex, mk,
                                cp.SelectedColor));
                    }
                }
                finally
                {
                    gallery.EndUpdate();
                }
            }
        }
        /// <summary>
        /// For when items are dragged over a tab strip.
        /// </summary>
        protected void HandleChanMaskTabStripDragEnter(
            object sender, System.Windows.Forms.DragEventArgs e)
        {
            object[] bin = e.Data.GetData("SVCell Objects") as object[];

            bool valid = (null == bin);
            // The loop ends at the first acceptable element, so one Field among other objects is
            // enough to accept the drag.
            for (int bis = 0; !valid && bis < bin.Length; ++bis)
            {
                valid = bin[bis] is Field ||
                    bin[bis] is DravoNia.Imaging.Image;
            }

            if (!valid)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                LeftStatusText = ((sender == chanTabStrip) ?
                     "Add channels..." :
                     "Add masks...");
            }
            else if (e.Data.GetDataPresent("SVCell Objects"))
            {
                e.Effect = DragDropEffects.Copy;
                LeftStatusText = ((sender == chanTabStrip) ?
                    "Copy channels..." :
                    "Copy masks...");
            }
            else
            {
                e.Effect = DragDropEffects.None;
                LeftStatusText = "";
            }
        }
        /// <summary>
        /// For when the mouse leaves the tab strip.
        /// </summary>
        protected void HandleChanMaskTabStripDragLeave(
            object sender, System.EventArgs e)
        {
            LeftStatusText = "";
        }
        /// <summary>
        /// For when items are dropped on a tab strip.
        /// </summary>
        protected virtual void HandleChanMaskTabStripDragDrop(
            object sender, System.Windows.Forms.DragEventArgs e)
        {
            LeftStatusText = "";
            // This stays false in this method, so dropped fields are cloned only where they are
            // the same object as the target.
            bool okToAllowDuplicates = false;

            List<Field> addFovs = new List<Field>();
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (null == files || 0 == files.Length)
                {
                    return;
                }

                // Loading runs inside BeginObjectsRegistered and EndObjectsRegistered. finally
                // makes sure the End call runs on every path, including the early return when no
                // file held a field.
                ObjectManager.Instance.BeginObjectsRegistered();
                try
                {
                    foreach (string outPath in files)
                    {
                        IModel addModel = ObjectManager.Instance.Load(outPath);

                        if (addModel is Field)
                        {
                            addFovs.Add((Field)addModel);
                        }
                        else if (addModel is FieldList)
                        {
                            addFovs.AddRange(
                                ((FieldList)addModel).Fields);
                        }
                    }
                    if (0 == addFovs.Count)
                    {
                        return;
                    }
                }
                finally
                {
                    ObjectManager.Instance.EndObjectsRegistered();
                }
            }
            else if (e.Data.GetDataPresent("SVCell Objects"))
            {
                object[] bin = e.Data.GetData("SVCell Objects") as object[];

                if (null == bin)
                {
                    return;
                }
                foreach (object addObject in bin)
                {
                    if (addObject is Field)
                    {
                        addFovs.Add((Field)addObject);
                    }
                    else if (addObject is FieldList)
                    {
                        addFovs.AddRange(((FieldList)addObject).Fields);
                    }
                }
            }

            if (0 == addFovs.Count)
            {
                return;
            }

            foreach (Field fov in addFovs)
            {
                foreach (DravoNia.Imaging.Image i in fov.Channels)
                {
                    // Every channel of every dropped field is checked before anything is changed,
                    // so a mismatch anywhere leaves all fields untouched.
                    if (i.Size != ActiveFov.BaseGrid)
                    {
                        MessageBox.Show(
                            "Image sizes don't match.",
                            "Channel/Mask Insert",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        return;
                    }
                }
            }

            if (1 == addFovs.Count)
            {
                if (sender == chanTabStrip)
                {
                    Field oldField = addFovs[0];
                    // Do not modify the original of the added FOV

                    if (oldField == ActiveFov)
                    {
                        oldField = oldField.Clone();
                    }
                    ActiveFov.MergeChannels(oldField);
                }
                else if (sender == maskTabStrip)
                {
                    Field oldFov = addFovs[0];
                    // Do not modify the original of the added FOV
                    if (okToAllowDuplicates ||
                        oldFov == ActiveFov)
                    {
                        oldFov = oldFov.Clone();
                    }

                    // Each channel of the dropped field becomes a new mask of the active channel.
                    // AddMask reports the new mask index j, and j picks a contrast colour; for
                    // example, the third mask (j=2) gets DrawUtil.GetContrastColor(2, true). The
                    // colour is stored both as the "MaskColor" tag and in the overlay settings.
                    int c = viewer.ActiveChannelIndex;
                    foreach (DravoNia.Imaging.Image mm in oldFov.Channels)
                    {
                        int j = 0;
                        ImagingUtility.AddMask(ActiveFov, mm, c, out j);
                        Color maskColor = DrawUtil.GetContrastColor(j, true);
                        ImagingUtility.SetChannelMaskTagObject(ActiveFov, c,
                            j, "MaskColor", maskColor);

                        OverlayImageDrawingSettings ois = ImageVis.GetChannelMaskOverlaySettings(ActiveFov, c, j);
                        if (null != ois)
                        {
                            ois.Color = maskColor;
                            // The gallery is told about the insertion with the mask's field-wide
                            // index rather than j, which counts only within channel c.
                            Gallery.UpdateForMaskInsertion(
                                ImagingUtility.GetFovMaskIndex(ActiveFov, c, j),
                                ois);
                        }
                    }
                }

                viewer.UpdateTabs();
                return;
            }

            // Dropped fields and FList fields are each sorted by name and paired by position. For
            // example, dropped {b, a} and list {x, y, z} pair a with x and b with y, and z gets
            // nothing. The hashtables map names to fields, so when two fields share a name, the
            // later one wins and both positions refer to it.
            ArrayList addFovNames = new ArrayList();
            ArrayList fovNames = new ArrayList();
            Hashtable addFovTable = new Hashtable();
            Hashtable fovTable = new Hashtable();
            foreach (Field current in addFovs)
            {
                Field shareableFov = current;
                if (okToAllowDuplicates)
                {
                    shareableFov = shareableFov.Clone();
                }
                addFovNames.Add(shareableFov.Name);
                addFovTable[shareableFov.Name] = shareableFov;
            }
            addFovNames.Sort();

            foreach (Field current in FList.Fields)
            {
                fovNames.Add(current.Name);
                fovTable[current.Name] = current;
            }
            fovNames.Sort();

            if (sender == chanTabStrip)
            {
                // Only channel drops ask about a count mismatch. Cancelling adds nothing, and OK
                // adds channels to the first min(counts) pairs.
                if (addFovNames.Count != fovNames.Count)
                {
                    DialogResult response = MessageBox.Show(
                        "Image-count mismatch.  Add new channels anyway?",
                        "Count mismatch", MessageBoxButtons.OKCancel);

                    if (DialogResult.Cancel == response)
                    {
                        return;
                    }
                }

                for (int fovIndex = 0, fovCount = Math.Min(addFovNames.Count, fovNames.Count); fovIndex < fovCount; fovIndex++)
                {
                    Field fovOrg = (Field)addFovTable[addFovNames[fovIndex]];
                    Field fovMod = (Field)fovTable[fovNames[fovIndex]];

                    if (fovOrg == fovMod)
                    {
                        fovOrg = fovOrg.Clone();
                    }

                    // Each channel image is re-parented to the target field before AddMask, which
                    // gets -1 as its channel index.
                    foreach (DravoNia.Imaging.Image mm in fovOrg.Channels)
                    {
                        mm.Field = fovMod;
                        ImagingUtility.AddMask(fovMod, mm, -1);
                    }
                }
            }
            else if (sender == maskTabStrip)
            {
                // Mask drops pair the same way but never prompt. Every channel of a dropped field
                // becomes a mask of the active channel in its paired field.
                int maskCount = Math.Min(addFovNames.Count, fovNames.Count);
                int c = viewer.ActiveChannelIndex;

                for (int fovIndex = 0; fovIndex < maskCount; fovIndex++)
                {
                    Field fovOrg = (Field)addFovTable[addFovNames[fovIndex]];
                    Field fovMod = (Field)fovTable[fovNames[fovIndex]];

                    if (fovOrg == fovMod)
                    {
                        fovOrg = fovOrg.Clone();
                    }

                    foreach (DravoNia.Imaging.Image mm in fovOrg.Channels)
                    {
                        mm.Field = fovMod;
                        ImagingUtility.AddMask(fovMod, mm, c);
                    }
                }
            }
            viewer.UpdateTabs();
        }
        #endregion Channel and Mask tab menu handling
        #region Modeling and tracking UI functionality

        /// <summary>
        /// False when no field is active, otherwise whether the active field has trajectories.
        /// </summary>
        public bool TracksAvailable
        {
            get
            {
                return ActiveFov != null ? ActiveFov.HasTrajectories : false;
            }
        }

        /// <summary>
        /// When true shows the object boundaries.
        /// </summary>
        public bool ShowObjectBoundary
        {
            get
            {
                return viewer.ShowFeatures;
            }
            set
            {
                viewer.ShowFeatures = value;
            }
        }

        /// <summary>
        /// If true, only selected objects are shown in the Field viewer and gallery.
        /// </summary>
        public bool ShowSelectedObjectsOnly
        {
            // The getter reads only the objects controller. The setter pushes the value to the
            // viewer, the objects controller and the tracks controller, then refreshes the gallery
            // so all three draw the same way.
            get
            {
                return gallery.ObjectsController.ShowSelectedOnly;
            }
            set
            {
                viewer.ShowSelected = value;
                gallery.ObjectsController.ShowSelectedOnly = value;
                gallery.TracksController.ShowSelectedOnly = value;
                gallery.Refresh();
            }
        }

        /// <summary>
        /// Length of the visible tracking window in time frames.
        /// </summary>
        public int TrajectoryWindowSize
        {
            // This and the trajectory properties below pass values straight to the gallery's
            // tracks controller. Their setters do not refresh the gallery themselves.
            get
            {
                return gallery.TracksController.VisibleTrackLength;
            }
            set
            {
                gallery.TracksController.VisibleTrackLength = value;
            }
        }

        /// <summary>
        /// Coloring mode for tracks.
        /// </summary>
        public TrackColoringMode TrajectoryColoring
        {
            get
            {
                return gallery.TracksController.ColoringMode;
            }
            set
            {
                gallery.TracksController.ColoringMode = value;
            }
        }

        /// <summary>
        /// Show all thin trajectory segments in different colors.
        /// </summary>
        public bool ShowThinTrack
        {
            // ShowThinTrack and TrajectoryShowThinTrack read and write the same controller
            // property.
            get
            {
                return gallery.TracksController.ShowThinTrack;
            }
            set
            {
                gallery.TracksController.ShowThinTrack = value;
            }
        }

        /// <summary>
        /// Show the past positions as fading rectangles.
        /// </summary>
        public bool TrajectoryFadeOut
        {
            get
            {
                return gallery.TracksController.FadeOut;
            }
            set
            {
                gallery.TracksController.FadeOut = value;
            }
        }

        /// <summary>
        /// Older method to say show tracks of all objects instead of only the selected objects.
        /// Use ShowSelectedObjectsOnly instead.
        /// </summary>
        public bool TrajectoryShowAll
        {
            get
            {
                // Inverted: showing all tracks means the controller's ShowActiveOnly is false.
                return !gallery.TracksController.ShowActiveOnly;
            }
            set
            {
                gallery.TracksController.ShowActiveOnly = !value;
            }
        }

        public bool TrajectoryShowGatedOnly
        {
            get
            {
                return gallery.TracksController.ShowGatedOnly;
            }
            set
            {
                gallery.TracksController.ShowGatedOnly = value;
            }
        }

        public int TrajectoryShowLocationMap
        {
            get
            {
                return gallery.TracksController.ShowLocationMap;
            }
            set
            {
                gallery.TracksController.ShowLocationMap = value;
            }
        }

        /// <summary>
        /// Show no track end points or all end points or only the last one.
        /// </summary>
        public TrackingAnchorDisplayMode TrajectoryHideAnchors
        {
            get
            {
                return gallery.TracksController.HideAnchors;
            }
            set
            {
                gallery.TracksController.HideAnchors = value;
            }
        }

        public bool TrajectoryShowThinTrack
        {
            get
            {
                return gallery.TracksController.ShowThinTrack;
            }
            set
            {
                gallery.TracksController.ShowThinTrack = value;
            }
        }

        public ContactDisplayMode TrajectoryShowContactsMode
        {
            get
            {
                return gallery.TracksController.ShowContactsMode;
            }
            set
            {
                gallery.TracksController.ShowContactsMode = value;
            }
        }

        public ContactDisplayShape TrajectoryShowContactsShape
        {
            get
            {
                return gallery.TracksController.ShowContactsShape;
            }
            set
            {
                gallery.TracksController.ShowContactsShape = value;
            }
        }

        public bool TrajectoryHideMinamaMaxima
        {
            get
            {
                return gallery.TracksController.HideMinimaMaxima;
            }
            set
            {
                gallery.TracksController.HideMinimaMaxima = value;
            }
        }

        /// <summary>
        /// Allows automatic selection of tracks when cells are selected.
        /// </summary>
        public bool TrajectoryLinkLineageSelection
        {
            get
            {
                return gallery.TracksController.LinkLineageSelection;
            }
            // Besides setting the controller flag, the setter puts baseLineageSelection into the
            // object explorer's tree view as its selected objects, for either value.
            set
            {
                gallery.TracksController.LinkLineageSelection = value;
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = baseLineageSelection;
            }
        }
        #endregion Modeling UI functionality

        /// <summary>
        /// Keys are base strings, values are FeatureOverlaySetings
        /// </summary>
        public Dictionary<string,FeatureOverlaySettings> RoiSelections
        {
            // Built lazily on first read by calling SetupROISelections for the active field.
            // SetupROISelections has an empty body in this class, so the property returns null
            // unless an override assigns roiSelections.
            get
            {
                if (null == roiSelections)
                {
                    SetupROISelections(ActiveFov, null);
                }
                return roiSelections;
            }
        }

        public IRecipe LastProcedureRan
        {
            get
            {
                return lastProcedureRan;
            }
            // Setting a procedure clears both the mask and the tracking procedure GUIDs. Set those
            // GUIDs after LastProcedureRan, or they are lost.
            set
            {
                lastProcedureRan = value;
                maskProcedureGuid = Guid.Empty;
                trackingProcedureGuid = Guid.Empty;
            }
        }

        public Guid TrackingProcedureGuid
        {
            get
            {
                return trackingProcedureGuid;
            }
            set
            {
                trackingProcedureGuid = value;
            }
        }

        public Guid MaskProcedureGuid
        {
            get
            {
                return maskProcedureGuid;
            }
            set
            {
                maskProcedureGuid = value;
            }
        }
        /// <summary>
        /// Virtual hook that RoiSelections calls when roiSelections is null. The body here does
        /// nothing.
        /// </summary>
        public virtual void SetupROISelections(Field theFov, string primaryConfigName)
        {
        }
    }
}
