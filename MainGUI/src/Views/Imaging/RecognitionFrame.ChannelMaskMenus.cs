/*
 * Builds the right-click context menu for the channel and mask tabs of the recognition editor and
 * handles the actions its items trigger. getTabItemContextMenu picks insert, delete, rename, load
 * and save items from the product configuration and the strip that owns the tab. It then adds
 * pseudocolor and channel color submenus for channels, or a mask color submenu for masks. Items
 * carry their target in Tag (the right-clicked tab item, a tab index or an IntensityMap), and the
 * click handlers read it back. Add and delete handlers change the active field and then rebuild
 * the affected tab strip, while pseudocolor choices are written into the display model's mapping
 * for every selected field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Views.Dialogs;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Objects;
using SVCell.Mining;
using ValbeVio.MainGUI.Utility;
using DevComponents.DotNetBar;
using DravoNia.Utility;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Views.Imaging
{
  /// <summary>
  /// Title image recognition editor form.
  /// </summary>
  public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
  {

    /// <summary>
    /// Utilty method for TabItem of viewer to get approriate image.
    /// </summary>
    Image getTabItemImage(TabItem item) {
      // Returns null for the combined tab. Otherwise the image is looked up by the strips' current
      // selection indices, not by the position of the item passed in.
      Image img = null;
      if (FieldViewer.IsCombinedTabItem(item))
        return img; // composite sub doesn't correspond to any one channel / mask

      // Any tab whose parent is not the channel strip is treated as a mask tab.
      if (item.Parent == this.chanTabStrip) // checks for Channel
          img = ImagingUtility.GetChannel(ActiveFov, chanTabStrip.SelectedChanTabIndex);
      else
          img = ImagingUtility.GetMask(ActiveFov, chanTabStrip.SelectedChanTabIndex, maskTabStrip.SelectedTabIndex);
      return img;
    }
    /// <summary>
    /// Generate context menu for a channel or mask tab item.
    /// </summary>
    protected virtual ButtonItem getTabItemContextMenu(TabItem tabItem) {
      // Tabs not attached to a strip get no menu, and the caller receives null.
      if (tabItem == null || tabItem.Parent == null)
        return null;

      bool isEditable = true; // right-click creation/deletion allowed?
      // Under CellQuant, delete stays enabled only for images whose creation type is OnDemand.
      // When no image is found, isEditable keeps its default of true.
      if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) {
          Image img = getTabItemImage(tabItem);
          if (img != null) {
              isEditable = img.CreationType == DravoNia.Imaging.Objects.CreationType.OnDemand ? true : false;
          }
      }

      TabStrip tabStrip = tabItem.Parent;
      // This is the position in the strip. For the channel strip it is replaced by GetChanIndex,
      // so later lookups into ActiveFov.Channels use a channel index rather than a tab position.
      int tabIndex = tabStrip.Tabs.IndexOf(tabItem);
      // convert to channel index if its the channel tab strip
      if (tabStrip is TabStripEx && tabStrip == this.chanTabStrip) {
        tabIndex = (tabStrip as TabStripEx).GetChanIndex(tabItem);
      }

      ButtonItem menu = new ButtonItem();              
      ButtonItem addItem = null, deleteItem = null, colorPicker=null;

      // Insert, delete, load and save exist only outside CellQuant. Rename and the color submenus
      // are built in every configuration.
      if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) {
          addItem = new ButtonItem("addItem");
          if (tabStrip == chanTabStrip) {
              addItem.Text = "Insert Channel";
          } else {
              addItem.Text = "Insert Mask";
          }
          addItem.Click += HandleAddChannelOrMaskButtonClick;
          // The Tag is the rightClickedTabItem field rather than the tabItem parameter, and the
          // handlers resolve their target from this Tag.
          addItem.Tag = this.rightClickedTabItem;
          menu.SubItems.Add(addItem);

          // Delete channel menu item ok to delete if not disabled
          deleteItem = null;
          // The combined channel tab never gets a delete item, while every mask tab does.
          if (tabStrip == chanTabStrip && !FieldViewer.IsCombinedTabItem(tabItem)) { // delete channel
              deleteItem = new ButtonItem("deleteItem", "Delete Channel");
          } else if (tabStrip == maskTabStrip) { // delete mask
              deleteItem = new ButtonItem("deleteItem", "Delete Mask");
          }
          if (deleteItem != null) {
              deleteItem.Click += HandleDeleteChannelOrMaskButtonClick;
              deleteItem.Tag = this.rightClickedTabItem;
              menu.SubItems.Add(deleteItem);
              deleteItem.Enabled = isEditable;
          }
      }

      // rename channel menu item
      ButtonItem renameItem = null;
      // Rename is offered for any non-combined tab, whether channel or mask.
      if (!FieldViewer.IsCombinedTabItem(tabItem)) {
        renameItem = new ButtonItem("renameItem");
        if (tabStrip == chanTabStrip) {
          renameItem.Text = "Rename Channel";
        } else {
          renameItem.Text = "Rename Mask";
        }
        renameItem.Click += HandleRenameChannelOrMaskButtonClick;
        renameItem.Tag = this.rightClickedTabItem;
        menu.SubItems.Add(renameItem);
      }

      if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) {
          // load channel/mask menu items
          if (!FieldViewer.IsCombinedTabItem(tabItem) && Settings.IsSupportLicensed) {
              ButtonItem loadMenuItem = null;
              if (tabStrip == chanTabStrip) { // load channel
                  loadMenuItem = new ButtonItem("loadItem", "Load Channel...");
              } else if (tabStrip == maskTabStrip) { // load mask
                  loadMenuItem = new ButtonItem("loadItem", "Load Mask...");
              }
              if (loadMenuItem != null) {
                  loadMenuItem.Click += loadItem_Click;
                  loadMenuItem.Tag = rightClickedTabItem;
                  // Insert(0) moves load to the top of the menu, above insert, delete and rename.
                  menu.SubItems.Insert(0, loadMenuItem);
              }
          }

          // save channel/mask menu items
          foreach (var item in getSaveChannelMaskItems(tabStrip)) {
              // Each save item is inserted at position 0 in turn, so the last one in the list ends
              // up first. For the list [Save, Save to Native] the menu starts with Save to Native,
              // then Save, then Load.
              menu.SubItems.Insert(0, item);
          }
      }

      if (tabStrip == chanTabStrip) {
        if (!FieldViewer.IsCombinedTabItem(tabItem)) {

          // The pseudocolor submenu reflects this channel's current intensity mapping.
          menu.SubItems.Add(GetPseudocolorMenu(tabIndex));

          // channel color menu
          bool combinedEnabled = (viewer.combinedTab != null);
          // Passes -1 as the mask index, the same value the Default handler uses when clearing the
          // channel's own color tag.
          Color fgcolor = ImageVis.GetChannelMaskOverlaySettings(ActiveFov, tabIndex, -1).Color;
          ButtonItem colorMenu = new ButtonItem("channelColor", "Channel Color");
          colorMenu.Tag = tabIndex;
          // default
          var resetItem = new ButtonItem("resetColor", "Default");
          resetItem.Click += HandleChannelColorResetItemClick;
          // brightfield
          var grayItem = new ButtonItem("grayColor", "Brightfield");
          // Brightfield is checked when the overlay color's hex form equals white's. Custom takes
          // the opposite state, so exactly one of the two is checked and Default never is.
          grayItem.Checked = fgcolor.ToHexRgb() ==  Color.White.ToHexRgb();
          grayItem.Click += HandleChannelColorBrightfieldItemClick;
          // custom
          var pickItem = new ButtonItem("colorPicker", "Custom");
          pickItem.PopupType = ePopupType.ContainerControl;
          pickItem.Checked = !grayItem.Checked;
          pickItem.Tag = tabItem; // is used to determine whether to apply color to all channels
          // add items
          colorMenu.SubItems.Add(resetItem);
          colorMenu.SubItems.Add(grayItem);
          colorMenu.SubItems.Add(pickItem);
          menu.SubItems.Add(colorMenu);

          // used to check/uncheck this menu item
          var combMemberItem = new ButtonItem("combinedMemberItem", "Include in RGB");

          combMemberItem.Enabled = combinedEnabled;
          // The same handler serves both cases. Only the label flips, to Exclude, when the channel
          // already belongs to the combined image.
          if (ImagingUtility.IsCombinedChannelMember(ActiveFov.Channels[tabIndex])) {
            combMemberItem.Text = "Exclude from RGB";
          }
          combMemberItem.Click += HandleCombinedMemberItemClick;
          menu.SubItems.Add(combMemberItem);
        }
      }

      if (tabStrip == maskTabStrip) {
        // The mask color submenu appears only when the active field has at least one mask.
        if (viewer.ActiveFov != null && viewer.ActiveFov.Masks.Count > 0)
          menu.SubItems.Add(getMaskColorItems(tabItem, tabIndex));
      }


      // if multiple fovs selected, disable adding and deleting channels / masks
      if (SelectedFovs.Count > 1) {
        if (colorPicker != null) {
          colorPicker.Enabled = false;
        }
        if (addItem != null) {
          addItem.Enabled = false;
        }
        if (deleteItem != null) {
          deleteItem.Enabled = false;
        }
      }

      return menu;
    }

    /// <summary>
    /// Channel saves are offered only while Shift, Control and Alt are all held as the menu is
    /// built; mask saves are always offered. The native variant also requires the support licence,
    /// and the list comes back as [save, native].
    /// </summary>
    protected IEnumerable<ButtonItem> getSaveChannelMaskItems(TabStrip tabStrip) {
      var items = new List<ButtonItem>();

      // only for channels.  require shift+control+alt
      string text;
      if (this.chanTabStrip == tabStrip) {
        // ModifierKeys reads the keyboard at call time, so the result depends on the keys held
        // when the menu opens.
        Keys keyMods = Control.ModifierKeys;
        if (!keyMods.HasFlag(Keys.Shift) || !keyMods.HasFlag(Keys.Control) || !keyMods.HasFlag(Keys.Alt))
          return new List<ButtonItem>();
        text = "Save Channel";
      } else {
        text = "Save Mask";
      }

      var saveItem = new ButtonItem("saveItem", text);
      saveItem.Click += saveItem_Click;
      saveItem.Tag = this.rightClickedTabItem;
      items.Add(saveItem);

      if (Settings.IsSupportLicensed) {
        var nativeItem = new ButtonItem("saveAsNative", text + " to Native");
        nativeItem.Click += saveNativeItem_Click;
        nativeItem.Tag = this.rightClickedTabItem;
        items.Add(nativeItem);
      }

      return items;
    }

    protected ButtonItem getMaskColorItems(TabItem tabItem, int tabIndex) {

      // Define "Mask Color" item
      var maskColorItem = new ButtonItem("maskColor", "Mask Color");
      var addMaskColorItem = maskColorItem;
      // The color comes from the viewer's active channel, with tabIndex used as the mask index.
      Color color = ImageVis.GetChannelMaskOverlaySettings(viewer.ActiveFov,
      viewer.ActiveChannelIndex, tabIndex).Color;
      // True only when the ColorByLUT tag exists and its string form equals bool.TrueString
      // ("True"). A missing tag or any other value gives false.
      var colorByLUT = (ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov,
        viewer.ActiveChannelIndex, tabIndex, "ColorByLUT") != null) &&
        ImagingUtility.GetChannelMaskTagObject(viewer.ActiveFov,
        viewer.ActiveChannelIndex, tabIndex, "ColorByLUT").ToString() == bool.TrueString
        ? true : false;

      var colorItem = new ButtonItem("colorPicker", "Custom");
      // MakeItem adds Color by Label to the submenu first, so the order is Color by Label, Custom,
      // Mask Transparency.
      var colorByLabelItem = MakeItem(addMaskColorItem, "autoColor", "Color by Label",
        color.IsEmpty, colorByLabelItem_Click);
      // This assignment sets the final check state from the ColorByLUT tag, and Custom takes the
      // opposite.
      colorByLabelItem.Checked = colorByLUT;

      colorItem.Checked = !colorByLabelItem.Checked;
      colorItem.PopupType = ePopupType.ContainerControl;
      colorItem.Tag = tabItem; // is used to determine whether to apply color to all channels
      addMaskColorItem.SubItems.Add(colorItem);


      // This scales alpha to a 0–10 step. For example, A = 128 gives 128 × 10 / 255 ≈ 5.02, which
      // rounds to 5.
      double t = Math.Round(color.A * 10.0f / 255);
      var item = new ButtonItem("transparencyPicker", "Mask Transparency");
      item.PopupType = ePopupType.ContainerControl;
      addMaskColorItem.SubItems.Add(item);

      return maskColorItem;
    }


    /// <summary>
    /// Sets Checked only when it is true, leaving the item's default otherwise. It attaches the
    /// item to menu and returns it so the caller can configure it further.
    /// </summary>
    private ButtonItem MakeItem(ButtonItem menu, string name, string text, bool Checked, EventHandler clickHandler) {
      var item = new ButtonItem(name, text);
      if (Checked) item.Checked = Checked;
      item.Click += clickHandler;
      menu.SubItems.Add(item);
      return item;
    }

    /// <summary>
    /// Handle channel/mask add button click event
    /// </summary>
    [Obsolete]
    protected virtual void HandleAddChannelOrMaskButtonClick(object sender, EventArgs e) {
      ButtonItem bi = sender as ButtonItem;
      if (bi == null || ActiveFov == null)
        return;

      // Determine where to add the channel
      TabItem tabItem = null;
      TabStrip tabStrip = null;
      // bi's tag can be either TabStrip or TabItem
      if (bi.Tag is TabStrip) { // tag can be tabstrip in case of empty chanTabStrip or maskTabStrip
        tabStrip = bi.Tag as TabStrip;
      } else if (bi.Tag is TabItem) { // else it's an existing TabItem
        tabItem = bi.Tag as TabItem;
        tabStrip = tabItem.Parent;
      }

      if (tabStrip == null)
        return;

      int tabIndex = -1;
      if (tabItem != null)
        tabIndex = tabStrip.Tabs.IndexOf(tabItem);
      // convert to channel index if its a channel tab strip
      if (tabStrip != null && tabStrip is TabStripEx && tabStrip == this.chanTabStrip) {
        tabIndex = (tabStrip as TabStripEx).GetChanIndex(tabItem);
      }

      if (tabStrip == chanTabStrip) {
        // An item whose text contains "Combined Channel" switches combined mode on instead of
        // adding a channel, then selects the combined tab if it is on the channel strip.
        if (bi.Text.Contains("Combined Channel")) {
          viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Enabled;
          // if combined tab exists, select it
          if (viewer.combinedTab != null && viewer.combinedTab.Parent == chanTabStrip) {
            this.viewer.LastClickedTabItem = viewer.combinedTab;
          }
        } else {
          int addedIndex = -1;
          // A null result aborts without a message, unlike the mask branch, which reports its
          // failure.
          Image img = viewer.AddChannel(null, tabIndex, ref addedIndex, true, "");
          if (img == null)
            return;

            // Marking the new channel OnDemand is what keeps its delete item enabled under
            // CellQuant in getTabItemContextMenu.
            img.CreationType = DravoNia.Imaging.Objects.CreationType.OnDemand;
        }

        viewer.UpdateChannelTabStrip();

      } else if (tabStrip == maskTabStrip) {
        // The new mask is created under the viewer's active channel, at tabIndex within its mask
        // list.
        Image img = viewer.AddMask(viewer.ActiveChannelIndex, tabIndex, true);
        if (img == null) {
          Msg.Error("Failed to add new mask.");
          return; // failed to add mask
        }

        img.CreationType = DravoNia.Imaging.Objects.CreationType.OnDemand;

        viewer.UpdateMaskTabStrip();
      }
    }


    /// <summary>
    /// Deletes a channel or mask depending on the tab that initiated the call.
    /// </summary>
    public virtual void HandleDeleteChannelOrMaskButtonClick(Object sender, EventArgs e) {

      ButtonItem bi = sender as ButtonItem;
      if (bi == null)
        return;

      TabItem tabItem = null;
      TabStrip tabStrip = null;
      if (bi.Tag is TabStrip) {
        tabStrip = bi.Tag as TabStrip;
      } else if (bi.Tag is TabItem) {
        tabItem = bi.Tag as TabItem;
        tabStrip = tabItem.Parent;
      }

      if (tabStrip == null)
        return;



      // Both the viewer and the form suspend updates. The finally block resumes them in reverse
      // order, even if a removal throws.
      viewer.BeginUpdate();
      BeginUpdate();
      try {
        int channelIndex = -1;
        int maskIndex = -1;
        // Find location of Image in channel/masks list
        ImagingUtility.LookupChannelMaskIndices(ActiveFov, tabItem.Tag as Image, ref channelIndex, ref maskIndex);
        if (tabStrip == chanTabStrip) {
          // When the image is not one of the channels, deleting a channel tab switches combined
          // mode off instead.
          if (channelIndex >= 0) {
            viewer.RemoveChannel(channelIndex);
          } else {
            viewer.CombinedChannelMode = FieldViewer.CombinedChannelMode_e.Disabled;
          }

          viewer.UpdateChannelTabStrip();
        } else if (tabStrip == maskTabStrip) {

          // Mask removal uses both indices from the lookup, so it targets the mask under the
          // channel that owns the image.
          viewer.RemoveChannelMask(channelIndex, maskIndex);
          viewer.UpdateMaskTabStrip();
        }
        viewer.UpdateImages();
      } finally {
        this.EndUpdate(false); ;
        viewer.EndUpdate();
      }

      // When a channel gets deleted, the initial profile also has to be changed
      if (this.eqControl != null) {
        this.eqControl.UpdateChartTitles();
        this.eqControl.Refresh();
      }

    }

    /// <summary>
    /// Renames a channel or mask depending on the tab that initiated the call.
    /// </summary>
    protected void HandleRenameChannelOrMaskButtonClick(object sender, EventArgs e) {
      ButtonItem bi = sender as ButtonItem;
      if (bi == null)
        return;

      TabItem tabItem = null;
      TabStripEx tabStrip = null;
      if (bi.Tag is TabStrip) {
        // A strip Tag renames that strip's selected tab. A strip that is not a TabStripEx yields
        // null, and nothing happens.
        tabStrip = bi.Tag as TabStripEx;
      } else if (bi.Tag is TabItem) {
        tabItem = bi.Tag as TabItem;
        tabStrip = tabItem.Parent as TabStripEx;
      }

      if (tabStrip == null)
        return;

      if (tabItem == null)
        tabItem = tabStrip.SelectedTab;

      tabStrip.DoRenameTab(tabItem);
    }

    #region Pseudocolor

    /// <summary>
    /// Convenience overload for callers that do not need to know whether the current scale was
    /// recognised.
    /// </summary>
    private ButtonItem GetPseudocolorMenu(int tabIndex) {
      bool unknownScale;
      return GetPseudocolorMenu(tabIndex, out unknownScale);
    }

    internal ButtonItem GetPseudocolorMenu(int tabIndex, out bool unknownScale) {
      DisplayModel cx = Viewer.Model;

      bool caution = true;
      // A missing mapping is replaced by an empty one, so the checks below need no null tests.
      IntensityMap map = cx.GetMapping(ActiveFov, tabIndex, caution) ?? new IntensityMap(null, Color.Empty, Color.Empty, false);

      ColorScale coloring = map.Coloring;

      // Parent item
      var root = new ButtonItem("pseudoColor", "Pseudocolor");
      root.Tag = tabIndex;

      // Clear
      var item = new ButtonItem("noPseudo", "Cleared") { Checked = coloring == null && map.ColorOver.IsEmpty && map.ColorUnder.IsEmpty };
      item.Tag = new IntensityMap();
      item.Click += HandleChannelPseudocolorItemClick;
      root.SubItems.Add(item);

      // Mapped to
      item = new ButtonItem("pseudoScale", "Mapping");
      item.Checked = !(coloring == null);
      item.Tag = root.Tag;
      root.SubItems.Add(item);

      Image img = Viewer.ViewModel.SelectedField.GetChannel(tabIndex).ChannelImage;
      string scaleName = (img != null && !string.IsNullOrEmpty(img.Name))
        ? img.Name + " colors"
        : null;

      // unknownScale becomes true when AddColorScaleMenu returns false. Each scale choice replaces
      // only the scale and keeps the current end colors and inclusive flag.
      unknownScale = !ColorMenuUtil.AddColorScaleMenu(item, true, coloring,
        s => ApplyPseudocolor(tabIndex, s, map.ColorOver, map.ColorUnder, map.ColorInclusive),
        scaleName);

      item = new ButtonItem("pseudoEnds", "End Colors");
      item.Checked = (!map.ColorOver.IsEmpty || !map.ColorUnder.IsEmpty);
      item.Tag = root.Tag;
      root.SubItems.Add(item);

      // separated?
      bool done = false;
      bool sep = false;
      // Text ending in ">" makes a color picker dropdown instead of a swatch. sep sets BeginGroup
      // on only the next item. The return value is the checked state, so callers can accumulate
      // whether a preset matched.
      Func<string, string, Color, bool, object, bool> addColor = (name, text, icon, czeched, tag) => {
        ButtonItem sub;
        if (text.EndsWith(">")) { // picker dropdown
          var over = new ColorPickerDropDown("pseudoEnds" + name, StringUtil.Slice(text, -1)) {
            DisplayThemeColors = false,   // others imply ends should be colored
          };
          over.SelectedColor = icon;
          over.SelectedColorChanged += HandleChannelPseudocolorItemClick;
          sub = over;
        } else { // color swatch
          sub = new ButtonItem("pseudoEnds" + name, text);
          ((ButtonItem)sub).Click += HandleChannelPseudocolorItemClick;
        }
        sub.Tag = tag;
        ToolBarAndMenuManager.CreateColorIcon(sub, icon);
        sub.BeginGroup = sep;
        sep = false;
        ((ButtonItem)sub).Checked = czeched;
        item.SubItems.Add(sub);
        return czeched;
      };
      // both none
      addColor("None", "None", Color.Empty,
        map.ColorOver.IsEmpty && map.ColorUnder.IsEmpty,
        new IntensityMap(coloring, Color.Empty, Color.Empty, map.ColorInclusive));

      Proc<string, string> addLabel = (name, text) => {
        var blank = new LabelItem("pseudoEnds" + name, text);
        blank.Font = new Font(Control.DefaultFont, FontStyle.Italic);
        blank.PaddingTop = 10;
        blank.PaddingBottom = 5;
        blank.TextAlignment = System.Drawing.StringAlignment.Center;
        item.SubItems.Add(blank);

      };

      addLabel("OverLabel", "Upper end");
      // Presets are compared by ToArgb, so a named color matches an equal ARGB value. For example,
      // an upper color of opaque green (0xFF00FF00) matches no preset, so done stays false and
      // Custom shows green and is checked.
      done = addColor("RedOver", "Red", Color.Red,
              map.ColorOver.ToArgb() == Color.Red.ToArgb(),
              new IntensityMap(coloring, Color.Red, map.ColorUnder, map.ColorInclusive));
      done |= addColor("WhiteOver", "White", Color.White,
              map.ColorOver.ToArgb() == Color.White.ToArgb(),
              new IntensityMap(coloring, Color.White, map.ColorUnder, map.ColorInclusive));
      done |= addColor("BlackOver", "Black", Color.Black,
              map.ColorOver.ToArgb() == Color.Black.ToArgb(),
              new IntensityMap(coloring, Color.Black, map.ColorUnder, map.ColorInclusive));
      addColor("Over", "Custom>", done ? Color.Empty : map.ColorOver,
              !done && !map.ColorOver.IsEmpty,
              new IntensityMap(coloring, map.ColorOver, map.ColorUnder, map.ColorInclusive));

      addLabel("UnderLabel", "Lower end");
      // done is reset so the lower-end Custom item is judged only by the lower-end presets.
      done = false;
      done = addColor("RedUnder", "Red", Color.Red,
              map.ColorUnder.ToArgb() == Color.Red.ToArgb(),
              new IntensityMap(coloring, map.ColorOver, Color.Red, map.ColorInclusive));
      done |= addColor("WhiteUnder", "White", Color.White,
              map.ColorUnder.ToArgb() == Color.White.ToArgb(),
              new IntensityMap(coloring, map.ColorOver, Color.White, map.ColorInclusive));
      done |= addColor("BlackUnder", "Black", Color.Black,
              map.ColorUnder.ToArgb() == Color.Black.ToArgb(),
              new IntensityMap(coloring, map.ColorOver, Color.Black, map.ColorInclusive));
      addColor("Under", "Custom>", done ? Color.Empty : map.ColorUnder,
              !done && !map.ColorUnder.IsEmpty,
              new IntensityMap(coloring, map.ColorOver, map.ColorUnder, map.ColorInclusive));

      // inclusive methods
      sep = true;
      // Inclusive starts a new group because sep was set. Its Tag holds the flipped flag, so
      // clicking toggles it.
      var cheez = map.ColorInclusive;
      addColor("Inclusive", "Include Min/Max", Color.Empty,
        cheez,
        new IntensityMap(coloring, map.ColorOver, map.ColorUnder, !cheez));

      return root;
    }

    internal void HandleChannelPseudocolorItemClick(object sender, EventArgs e) {
      // Clicks whose channel cannot be resolved are ignored.
      int index = GetClickChannel(sender);
      if (index == -1)
        return;

      IntensityMap map = (sender as ButtonItem).Tag as IntensityMap;
      if (map == null)
        return;

      // For a picker, the chosen color is written into the map stored on the item. Names ending in
      // "Over" set the upper end and all others the lower end, and the map object stays attached
      // to the item afterwards.
      var picker = sender as ColorPickerDropDown;
      if (picker != null) {
        if (picker.Name.EndsWith("Over")) {
          map.ColorOver = picker.SelectedColor;
        } else {
          map.ColorUnder = picker.SelectedColor;
        }
      }

      ApplyPseudocolor(index, map.Coloring, map.ColorOver, map.ColorUnder, map.ColorInclusive);
    }
    internal void ApplyPseudocolor(int chan, ColorScale scale,
      Color over, Color under, bool inclusive) {

      try {
        // The same channel index is edited in every selected field, then the equalizer is enabled.
        // An exception ends the loop silently, and fields already edited keep their new mapping.
        foreach (var fovIndex in Viewer.SelectedFovsIndexes) {
          Viewer.Model.EditMapping(fovIndex, chan, map => map.SetColoring(scale, over, under, inclusive));
        }
        Viewer.Model.EqEnabled = true;
      } catch { }
    }

    #endregion Pseudocolor

    #region color menu items
    internal void HandleChannelColorResetItemClick(object sender, EventArgs e) {
      int channel = GetClickChannel(sender);
      if (channel == -1)
        return;
      // Default removes the channel's MaskColor tag by writing null with mask index -1.
      ImagingUtility.SetChannelMaskTagObject(ActiveFov, channel, -1, "MaskColor", null, false);

      viewer.RefreshPixels();
      viewer.UpdateChannelTabStrip();
    }
    internal void HandleChannelColorBrightfieldItemClick(object sender, EventArgs e) {
      int channel = GetClickChannel(sender);
      if (channel == -1)
        return;

      // Applies to all selected fields, not just the active one.
      foreach (var field in SelectedFovs) {
        var img = ImagingUtility.GetChannel(field, channel);
        // Checked is read as it is at click time and its opposite is applied to the same channel
        // index in every selected field.
        img.IsBrightField = !(sender as ButtonItem).Checked;
      }

      // Pixels are refreshed before the channel strip is rebuilt, so the tabs reflect the new
      // color state.
      viewer.RefreshPixels();
      viewer.UpdateChannelTabStrip();
    }
    #endregion color menu items
  }
}
