namespace ValbeVio.MainGUI.Views.Imaging
{
   using System;
   using System.Collections.Generic;
   using System.Windows.Forms;
   using System.Linq;
   using System.Windows.Forms.Integration;
   using System.Drawing;
   using System.ComponentModel;

   using DravoNia.Imaging;
   using DravoNia.Imaging.Processors;
   using DravoNia.Modeling;
   using DravoNia.Modeling.Documentation;
   using DravoNia.Utility;

   using MainGUI.Controls;
   using MainGUI.Database;
   using MainGUI.Examination.Thresholding;
   using MainGUI.Plots;
   using MainGUI.Utility;
   using MainGUI.ViewModels;

   using ValbeVio.Presentation.Properties;
   using ValbeVio.Presentation.Support;

   using Image = DravoNia.Imaging.Image;

/// <summary>
/// Displays pixel histogram charts for all pixels within a selected set of objects.
/// </summary>
[Spec(107)]
[Spec(108)]
[Spec(109)]
public class ObjectHistogram : UserControl, IFrameSynced, ICornerChart
   {
   #region Constants
[Documentation("Object-based Histogram", Category = "Data Views", Summary =
@"
This panel displays pixel intensity histogram charts for all pixels within a selected set of objects.

[[File:OBH_Summary.png]]

Multiple modes are available for displaying these histograms. Two different Histogram Modes and two different Grouping Modes may be used.

The two Histogram Modes are Whole Object Mode and Radial Band Mode (not yet available).
*Whole Object Mode displays a histogram line for one entire object on a given channel. Multiple objects may be displayed, and they each have their own chart line.
*Radial Band Mode (not yet available) displays a histogram line for each radial band within a single object, on a given channel. Only one object may be displayed at a time.

The two Grouping modes are Group by Object and Group by Channel.
*Group by Object/Group by Radial Band creates one histogram chart per channel. All objects or radial bands are shown together as lines in each chart.
*Group by Channel creates one histogram per object or radial band. All channels are shown together as lines in each chart.

[[File:OBH_GroupObjectsChannels.png]]

",
Actions =
@"
===Displaying the Object-based Histogram Panel===
The Object-based Histogram is located in the ObjectHistogram tab in the upper right corner of the recognition frame.

[[File:OBH_Tab.png]]

===Selecting objects to be displayed in the Histogram===
Objects or tracks may be selected using any normal object selection method - including the Field Gallery, the Recognition Data Control, or the Charts.

===Changing the Histogram Mode===
This action is not currently available.

===Changing the Grouping Mode===
*The grouping mode may be switched between Group by Objects or Group by Channels.
*# Click the Grouping Mode drop down in the tab strip at the top of the ObjectHistogram panel.
*# Select either Group by Objects or Group by Channels from the drop down list.

[[File:OBH_Grouping.png]]

===Changing the Displayed Channels===
*Channels may be toggled on and off for display in the histogram charts.
*# Click the Channels drop down in the tab strip at the top of the ObjectHistogram panel.
*# Select a specific channel to toggle it on or off, OR
*# Select ''All'' to toggle on all channels, ''RGB'' to toggle on only channels that contribute to the combined channel, or ''None'' to toggle off all channels.
*Toggled channels will be added or removed from the charts.

[[File:OBH_Channels.png]]

===Displaying the Legend===
*Click the Legend button in the tab strip at the top of the ObjectHistogram panel.

[[File:OBH_Legend.png]]

===Zooming===
*A section of a histogram chart may be expanded for a more detailed view.
*# Click the Zoom button in the tab strip at the top of the ObjectHistogram panel.
*# Click and drag the mouse over the area of a chart to be magnified.
*# Release the mouse, and the highlighted region will expand to fill the chart.
*# When finished, click the Zoom button again to turn off zooming.
*To restore the chart to its original zoom level, double-click on it.

[[File:OBH_Zooming.png]]

",
Misc =
@"
*Hovering the mouse over a line in a histogram chart will display a tooltip with the name of the line (e.g. ''Object 4'' or ''Channel 2'').
*Some charts may only be visible by scrolling down with the scrollbar on the right side of the ObjectHistogram panel.
*The Channels drop down may display ''Mixed'' if some combination of channels is selected other than ''All'', ''RGB'', or a single channel.
")]
      private const string MODE_W_OBJECT = "Whole Object Mode";
      private const string MODE_R_BAND = "Radial Band Mode";
      private const string GROUP_BY_OBJECT_WO = "Channel Plot";
      private const string GROUP_BY_OBJECT_RB = "Channel Plot";
      private const string GROUP_BY_CHANNEL_WO = "Object Plot";
      private const string GROUP_BY_CHANNEL_RB = "Band Plot";

      private const string ERROR_NO_DATA = "No histogram data to export.";
      private const string ERROR_EXPORT_BUSY = "Histogram data is already being exported.";
      #endregion // Constants

   #region Members
      /// <summary>
      /// The window that will be displayed for modifying chart settings
      /// </summary>
      protected ObjectHistogramSettingsView settingsView;

      /// <summary>
      /// The main panel on which the chart objects are placed.
      /// </summary>
      protected Panel chartsPanel;

      /// <summary>
      /// The toolstrip with all of the GUI elements on it.
      /// </summary>
      protected ToolStrip toolstrip;

      /// <summary>
      /// The label that indicates the dropdown next to it controls which channels are used.
      /// </summary>
      protected ToolStripLabel channelLabel;

      /// <summary>
      /// Export data button.
      /// </summary>
      protected ToolStripButton exportDataButton;

      /// <summary>
      /// Settings button.
      /// </summary>
      protected ToolStripButton settingsButton;

      /// <summary>
      /// The dropdown used to set which mode the control is in.
      /// </summary>
      protected ToolStripComboBox modeDropDown;

      /// <summary>
      /// The dropdown used to set how the charts are grouped.
      /// </summary>
      protected ToolStripComboBox groupingDropDown;

      /// <summary>
      /// The collection of modes and their corresponding MenuItems.
      /// </summary>
      protected Dictionary<HistogramMode, ToolStripMenuItem> modeItems;

      /// <summary>
      /// The collection of groupings and their corresponding MenuItems.
      /// </summary>
      protected Dictionary<HistogramGrouping, ToolStripMenuItem> groupingItems;

      /// <summary>
      /// The panel that is just a space holder to logically put the scrollbar.
      /// </summary>
      protected Panel scrollPlaceholder;

      /// <summary>
      /// For some reason, when a ToolStripCombo box that has the custom draw mode enabled selects an item, it puts
      /// the focus on itself. However, the Form does not redraw when this happens and causes many of the charts to have
      /// their color option setting lost. In order to prevent this, a Control is added to the toolstrip with this
      /// combo box on it (so the location doesn't change when things get added or removed) and every time an item
      /// is selected it will force focus back to that control which will cause the Form to refresh itself.
      /// </summary>
      protected Control focusStealerHackWidget;

      /// <summary>
      /// The chart objects displayed on the panel.
      /// </summary>
      protected List<ObjectHistogramChart> charts;
      
      /// <summary>
      /// Associates various indexing objects with chart objects.
      /// </summary>
      /// <remarks>The type of the object can be used to imply what its purpose is. Charted Channels use Ints for
      /// their index, whereas Whole Object Mode uses Feature objects, and Radial Band Mode uses RadialBandData 
      /// objects. If it isn't clear to you what an index should be, look at the ChannelToIndex, GetObjectIndex,
      /// and GetObjectStats methods to see how it's used.</remarks>
      protected Dictionary<object, ObjectHistogramChart> indexedCharts;
      /// <summary>
      /// Whether or not the Legend is being shown.
      /// </summary>
      protected bool showLegend;

      /// <summary>
      /// The floating legend window.
      /// </summary>
      protected FloatingLegendWindow chartLegend;

      /// <summary>
      /// Whether or not zooming is active.
      /// </summary>
      protected bool zoomActive;

      /// <summary>
      /// A value of -1 means no shared zoom is set, and SynchronizeCharts then derives the bounds
      /// from the charts.
      /// </summary>
      protected int sharedZoomLowerX = -1;
      protected int sharedZoomUpperX = -1;
      /// <summary>
      /// The scale type strings are compared literally with " - Linear" when choosing the lower
      /// zoom bound, so they must match the text that the charts report.
      /// </summary>
      protected string sharedXScaleType = " - Linear";
      protected string sharedYScaleType = " - Linear";

      /// <summary>
      /// Stores the bitmap of the radial bands for including in exports.
      /// </summary>
      protected Bitmap rBandImage;

      /// <summary>
      /// The list of selected Features that will be charted.
      /// </summary>
      protected List<Feature> selectedFeatures;

      /// <summary>
      /// The list of visible RadialBands that will be charted.
      /// </summary>
      protected List<RadialBand> radialBands;

      /// <summary>
      /// DeSelect events are sometimes reported before Select events in the Object Explorer. When moving from one RecognitionFrame to another
      /// DeSelect events could be reported before Select events in the next RecognitionFrame. We don't want this Control updating when this is
      /// reported (we don't want this to go blank during that time) and so when deselection happens while with can't access the data required, 
      /// we put them in here instead, for potential deletion at the next update.
      /// </summary>
      protected List<Feature> delayedDeselectedFeatures;

      /// <summary>
      /// The dimension FOV for ResultsDisplay decided by Document.ActiveFOV.
      /// </summary>
      protected Field targetFOV;

      /// <summary>
      /// The dimension Feature for ResultsDisplay decided by SelectedTraj or SelectedFeature.
      /// </summary>
      protected Feature targetFeature;

      /// <summary>
      /// Stores the mode.
      /// </summary>
      protected HistogramMode mode;

      /// <summary>
      /// Stores the grouping.
      /// </summary>
      protected HistogramGrouping grouping;

      /// <summary>
      /// Caches pixel statistics by feature.
      /// </summary>
      protected Dictionary<Tuple<Feature, Image, int, int>, PixelStats> cache;

      #region Controls
      /// <summary>
      /// The control used to select which channel to chart.
      /// </summary>
      /// <remarks>This control uses an exclusive ChannelSelectionSet (of type "Mixed"). No FOVs will be associated with
      /// it by default. The user selects some combination of FOVs to work with and each channel of each FOV associated
      /// with the control. No mixing or combination of FOVs takes place, so some operations will not work with this
      /// control (e.g. the channel name might be ambiguous if any 2 FOVs have channels of the same name, but there is
      /// no guarantee the channels are the same).</remarks>
      protected ChannelSelectionSetDropdown channelSelector;
      #endregion

      #region ViewModels
      /// <summary>
      /// This is a container for all of the options that can be modified in the chart.
      /// </summary>
      protected ObjectHistogramSettingsViewModel settingsModel;
      #endregion

      #region Projects
      /// <summary>
      /// The guide object (if any). It determines when this control updates and synchronizes its dimensions when it changes.
      /// </summary>
      protected IFrameCursor guide;
      #endregion
   #endregion

   #region Properties
      public HistogramMode Mode
         {
         get
            {
            return mode;
            }
         set
            {
            if (mode != value)
               {
               mode = value;
               // Grouping labels depend on the mode, so they are refreshed before the charts are
               // rebuilt.
               PopulateGroupingMenu();

               if ((modeDropDown != null) && (modeItems.ContainsKey(mode)))
                  {
                  modeDropDown.SelectedItem = modeItems[mode];
                  }

               if (mode == HistogramMode.RadialBand)
                  {
                  // Bands must exist before RebuildCharts, because in band mode the charted
                  // objects come from the radial band list.
                  GenerateRadialBands();
                  }
               RebuildCharts();
               }
            }
         }

      public HistogramGrouping Grouping
         {
         get
            {
            return grouping;
            }
         set
            {
            if (grouping != value)
               {
               grouping = value;

               if ((groupingDropDown != null) && (groupingItems.ContainsKey(grouping)))
                  {
                  groupingDropDown.SelectedItem = groupingItems[grouping];
                  }

               RebuildCharts();
               }
            }
         }

      /// <summary>
      /// The t in which to get data.
      /// </summary>
      public int T { get; set; }

      /// <summary>
      /// The z in which to get data
      /// </summary>
      public int Z { get; set; }

      /// <summary>
      /// The dimension FOV for ResultsDisplay decided by Document.ActiveFOV.
      /// </summary>
      public Field TargetFOV
         {
         get
            {
            return targetFOV;
            }
         set
            {
            if (targetFOV != value)
               {
               targetFOV = value;
               // The channel selector follows the FOV before charts are rebuilt, because chart
               // titles and lines read the selector's channel indexes.
               channelSelector.Set.FOV = value;

               if (Visible)
                  {
                  RebuildCharts();
                  }
               }
            }
         }

      /// <summary>
      /// The dimension Feature for ResultsDisplay decided by SelectedTraj or SelectedFeature.
      /// </summary>
      public Feature TargetFeature
         {
         get
            {
            return targetFeature;
            }
         set
            {
            if (targetFeature != value)
               {
               targetFeature = value;

               // A new target feature matters only in band mode, where the bands are cut from it.
               if ((Visible) && (Mode == HistogramMode.RadialBand))
                  {
                  GenerateRadialBands();
                  RebuildCharts();
                  }
               }
            }
         }
         
      #endregion

   #region initialization
      public ObjectHistogram()
         {
         selectedFeatures = new List<Feature>();
         radialBands = new List<RadialBand>();
         delayedDeselectedFeatures = new List<Feature>();

         charts = new List<ObjectHistogramChart>();
         indexedCharts = new Dictionary<object, ObjectHistogramChart>();
         cache = new Dictionary<Tuple<Feature, Image, int, int>, PixelStats>();

         settingsModel = new ObjectHistogramSettingsViewModel();
         settingsModel.RadialBandSettingsChanged += new EventHandler(HandleRadialBandSettingsChanged);
         settingsModel.SynchronizedChanged += new EventHandler(HandleSynchronizedChanged);

         Dock = DockStyle.Fill;

         // The graphs will never fill both the horizontal and vertical, so make sure we aren't wasting space
         AutoSize = false;
         BackColor = Color.White;
         BorderStyle = BorderStyle.None;

         Z = 0;
         T = 0;

         exportWorker = new BackgroundWorker();
         exportWorker.DoWork += HandleExportWorkerDoWork;
         exportWorker.RunWorkerCompleted += HandleExportWorkerCompleted;

         InitializeGUI();
         PopulateModeMenu();
         PopulateGroupingMenu();
         LayoutCharts();
         }

      /// <summary>
      /// Initializes the GUI.
      /// </summary>
      private void InitializeGUI()
         {

         // A panel to hold the charts
         chartsPanel = new Panel();
         chartsPanel.Dock = DockStyle.None;
         chartsPanel.BackColor = Color.Black;

         // Remove horizontal scrollbar
         chartsPanel.HorizontalScroll.Enabled = false;
         chartsPanel.HorizontalScroll.Visible = false;

         // Force a vertical scrollbar
         chartsPanel.AutoScroll = true;

         scrollPlaceholder = new Panel();
         scrollPlaceholder.Width = 15;
         scrollPlaceholder.Dock = DockStyle.Right;
         scrollPlaceholder.BackColor = Color.LightGray;

         chartsPanel.Controls.Add(scrollPlaceholder);

         toolstrip = new ToolStrip();
         toolstrip.Dock = DockStyle.Top;
         toolstrip.GripStyle = ToolStripGripStyle.Hidden;
         toolstrip.LayoutStyle = ToolStripLayoutStyle.Flow;

         channelLabel = new ToolStripLabel("Channels:");
         channelLabel.AutoSize = false;
         channelLabel.Width = 70;
         channelLabel.TextAlign = ContentAlignment.MiddleLeft;

         channelSelector = new ChannelSelectionSetDropdown();
         channelSelector.ChannelSelectionChanged += new EventHandler(HandleChannelChanged);

         exportDataButton = new ToolStripButton(
         string.Empty,
         Resources.ExcelIcon,
         new EventHandler(HandleExportDataButtonClicked));
         exportDataButton.AutoSize = true;
         exportDataButton.ImageAlign = ContentAlignment.MiddleCenter;
         exportDataButton.ToolTipText = "Export histogram data to Excel";

         settingsButton = new ToolStripButton(
         string.Empty,
         Resources.ToolsIcon,
         new EventHandler(HandleSettingsButtonClicked));
         settingsButton.AutoSize = true;
         settingsButton.ImageAlign = ContentAlignment.MiddleCenter;
         settingsButton.ToolTipText = "Object Histogram Settings...";

         modeDropDown = new ToolStripComboBox();
         modeDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
         modeDropDown.Text = string.Empty;
         modeDropDown.ToolTipText = "Histogram Mode";
         modeDropDown.AutoSize = false;
         modeDropDown.Width = 150;
         modeDropDown.SelectedIndexChanged += new EventHandler(HandleModeChanged);
         modeDropDown.DropDownClosed += new EventHandler(ForceControlUnFocus);
         modeItems = new Dictionary<HistogramMode, ToolStripMenuItem>();

         groupingDropDown = new ToolStripComboBox();
         groupingDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
         groupingDropDown.Text = string.Empty;
         groupingDropDown.ToolTipText = "Grouping Mode";
         groupingDropDown.AutoSize = false;
         groupingDropDown.Width = 150;
         groupingDropDown.SelectedIndexChanged += new EventHandler(HandleGroupingChanged);
         groupingDropDown.DropDownClosed += new EventHandler(ForceControlUnFocus);
         groupingItems = new Dictionary<HistogramGrouping, ToolStripMenuItem>();

         focusStealerHackWidget = new System.Windows.Forms.Control();

         // Add the controls
         toolstrip.Items.Add(modeDropDown);
         toolstrip.Items.Add(groupingDropDown);
         toolstrip.Items.Add(channelLabel);
         toolstrip.Items.Add(channelSelector);
         toolstrip.Items.Add(exportDataButton);
         if (Settings.IsSupportLicensed)
            {
            toolstrip.Items.Add(settingsButton);
            }
         Controls.Add(toolstrip);
         Controls.Add(chartsPanel);

         Controls.Add(focusStealerHackWidget);

         modeDropDown.Enabled = Settings.IsSupportLicensed;
         settingsButton.Enabled = Settings.IsSupportLicensed;
         }
   #endregion

   #region Object Methods
      /// <summary>
      /// Adds or removes selected features, adding or removing charts and lines as necessary.
      /// </summary>
      /// <param name="added">The features that have been added (null or empty to not add any).</param>
      /// <param name="removed">The features that have been removed (null or empty to not remove any).</param>
      protected void AddOrRemoveFeatures(List<Feature> added, List<Feature> removed)
         {
         // Selection changes affect only whole-object mode. In band mode the lines come from the
         // bands of TargetFeature, which are regenerated elsewhere.
         if (Mode != HistogramMode.WholeObject)
            {
            return;
            }
         
         // The way this function works is a little tricky. We've got two dictionaries of charts, first one with
         // concrete objects used as their index (e.g. in whole object mode there just need to be Feature objects
         // to index with). The others are with channel numbers. How each is updated depends on the grouping mode.
         //
         // For grouping objects, when objects get removed or added, indexedCharts need to be updated, so the charts
         // are removed from or added to the charts list as appropriate. When a Chart is removed, its lines get removed
         // (by key), and when a Chart is added, lines for the objects are added.
         //
         // When grouping by channel, the charts themselves never need to be removed or added, so the indexedCharts 
         // dictionary does not need updating. However, a line must be removed or update from every single chart for
         // an object that has been deleted. I don't want to keep an up to date dictionary of every chart index (object
         // reference) + object index (object reference) -> Line index, so instead, I just remove all lines of every
         // chart (by scanning for each line, which takes a little time, since it has to loop through all the charts
         // and lines until one is found which matches the key, but only costs O(n), where n = NumCharts and is also
         // small). The problem is this also removes lines of channels that haven't changed, so those lines need to
         // be gotten and re-added.

         switch (Grouping)
            {
            // In this grouping there is one chart per selected channel. Only lines are added or
            // removed, keyed by (object, channel), so existing charts and their zoom survive.
            case HistogramGrouping.GroupByObject:   // GROUP_BY_OBJECT_WO AND _RB
               {
               List<int> channelIndexes = channelSelector.Set.GetSelectedChannelIndexes();
               foreach (int channelIndex in channelIndexes)
                  {
                  // A channel without a chart is skipped here. Charts for newly selected channels
                  // are created only by RegenerateChartStructure.
                  if (indexedCharts.ContainsKey(channelIndex))
                     {
                     ObjectHistogramChart chart = indexedCharts[channelIndex];

                     if (added != null)
                        {
                        foreach (Feature feature in added)
                           {
                           PixelStats stats = GetObjectStats(feature, channelIndex);
                           Tuple<object, int> key = new Tuple<object, int>(feature, channelIndex);
                           AddLine(chart, key, stats);
                           }
                        }

                     if (removed != null)
                        {
                        foreach (Feature feature in removed)
                           {
                           Tuple<object, int> key = new Tuple<object, int>(feature, channelIndex);
                           chart.RemoveLine(key);
                           }
                        }
                     }
                  }

               break;
               }

            case HistogramGrouping.GroupByChannel:   // GROUP_BY_CHANNEL_WO AND GROUP_BY_CHANNEL_RB
               {
               // In this grouping there is one chart per object, so charts themselves appear and
               // disappear. RegenerateChartStructure reuses the existing charts by object key and
               // creates only the missing ones.
               RegenerateChartStructure();
               break;
               }
            }

         UpdateAfterChartsChanged();
         }

      /// <summary>
      /// Returns the stats for the specified selected object.
      /// </summary>
      /// <param name="selected">The selected object.</param>
      /// <param name="channelIndex">The channel.</param>
      /// <returns>The stats.</returns>
      public PixelStats GetObjectStats(object selected, int channelIndex)
         {
         PixelStats stats = null;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               Feature feature = selected as Feature;
               if (feature != null)
                  {
                  stats = GetFeatureStats(feature, channelIndex, Z, T);
                  }

               break;
               }
            case HistogramMode.RadialBand:
               {
               RadialBand band = selected as RadialBand;
               if ((band != null) && (band.Stats.ContainsKey(channelIndex)))
                  {
                  stats = band.Stats[channelIndex];
                  }
               break;
               }
            }

         return stats;
         }

      /// <summary>
      /// This overload is the same as the one above but uses an explicit z and t, as needed by
      /// export across T. In band mode, z and t are ignored and the band's stored stats are
      /// returned.
      /// </summary>
      public PixelStats GetObjectStats(object selected, int channelIndex, int z, int t)
         {
         PixelStats stats = null;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               Feature feature = selected as Feature;
               if (feature != null)
                  {
                  stats = GetFeatureStats(feature, channelIndex, z, t);
                  }

               break;
               }
            case HistogramMode.RadialBand:
               {
               RadialBand band = selected as RadialBand;
               if ((band != null) && (band.Stats.ContainsKey(channelIndex)))
                  {
                  stats = band.Stats[channelIndex];
                  }
               break;
               }
            }

         return stats;
         }

      /// <summary>
      /// Gets secondary stats (e.g. whole object data when creating objects from bands)
      /// </summary>
      /// <param name="ob"></param>
      /// <returns></returns>
      protected PixelStats GetSecondaryStats(object ob, int channel)
         {
         PixelStats stats = null;

         RadialBand band = ob as RadialBand;
         if ((band != null) && (band.WholeObjectStats.ContainsKey(channel)))
            {
            stats = band.WholeObjectStats[channel];
            }

         return stats;
         }

      /// <summary>
      /// Returns the name of the specified object.
      /// </summary>
      /// <param name="ob">The object.</param>
      /// <returns>The name.</returns>
      protected string GetObjectName(object ob)
         {
         string name = string.Empty;

         Feature feature = null;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               feature = ob as Feature;
               if (feature != null)
                  {
                  // A trajectory is named by its head, so all of its time points share one label.
                  name = feature.Type.Equals(FeatureType.Trajectory) ? ((ModelBase)feature.TrajectoryHead).Name : ((ModelBase)feature).Name;
                  }

               break;
               }

            case HistogramMode.RadialBand:
               {
               RadialBand band = ob as RadialBand;
               if (band != null)
                  {
                  feature = TargetFeature;
                  if (feature != null)
                     {
                     // Band names are prefixed with the target feature's name and " - ". The band
                     // part then reads "Band <index>", followed by " - Center" or " - Edge" when
                     // the band has a name.
                     name = feature.Type.Equals(FeatureType.Trajectory) ? ((ModelBase)feature.TrajectoryHead).Name + " - " : ((ModelBase)feature).Name + " - ";
                     }

                  name += "Band " + band.Index + (string.IsNullOrEmpty(band.Name) ? string.Empty : " - " + band.Name);
                  }

               break;
               }
            }

         return name;
         }

      /// <summary>
      /// Gets the color associated with an object.
      /// </summary>
      /// <param name="ob"></param>
      /// <returns></returns>
      protected Color GetObjectColor(object ob)
         {
         Color color = Color.White;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               Feature feature = ob as Feature;
               if (feature != null)
                  {
                  // The color is derived from the feature label, so an object keeps the same color
                  // across charts and rebuilds.
                  color = DrawUtil.GetContrastColor(feature.Label, true);
                  }

               break;
               }

            case HistogramMode.RadialBand:
               {
               RadialBand band = ob as RadialBand;
               if (band != null)
                  {
                  color = band.Color;
                  }

               break;
               }
            }

         return color;
         }

      /// <summary>
      /// Gets an array of all objects (selected features or bands) to be charted.
      /// </summary>
      /// <returns></returns>
      protected object[] GetAllSelectedObjects()
         {
         object[] obs = null;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               obs = selectedFeatures.ToArray();
               break;
               }

            case HistogramMode.RadialBand:
               {
               obs = radialBands.ToArray();
               break;
               }
            }

         return obs;
         }

      /// <summary>
      /// Checks if the given field/z/t show the object.
      /// </summary>
      /// <param name="obj"></param>
      /// <param name="z"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      protected bool IsObjectVisible(object obj, int z, int t)
         {
         // All of this is kind of intricate. Object could be a Feature or a RadialBand. TargetFeature could be a
         // trajectory head (or a whole object in objects mode - need bits from both modes)
         bool ret = false;

         Feature feature = null;
         switch (Mode)
            {
            case HistogramMode.WholeObject:
               {
               feature = obj as Feature;
               break;
               }

            case HistogramMode.RadialBand:
               {
               // In band mode the bands themselves carry no position, so visibility is decided by
               // the single target feature.
               feature = TargetFeature;
               break;
               }
            }

         if (feature != null)
            {
            // An object is visible only when it belongs to the target FOV, is still in its object
            // list, and sits at the requested Z. For T, a trajectory passes here and its T is
            // checked separately below.
            ret = 
               (feature.Field == TargetFOV) &&
               (TargetFOV.Objects.Contains(feature)) &&
               (feature.Z == z) && ((feature.T == t) || feature.Type.Equals(FeatureType.Trajectory)); // Objects must be in the current global Z/T to be visible

            if (feature.Type.Equals(FeatureType.Trajectory))
               {
               // A trajectory must also have a point at t. Otherwise it would count as visible in
               // every T.
               ret &= feature.GetTrajectoryPointAt(t) != null; // Since we've ruled T is possible, make sure we limited if the trajectory exists in this T
               }
            }

         return ret;
         }

      /// <summary>
      /// Gets the pixel stats for a region/subset of pixels within the field/image channel.
      /// </summary>
      /// <param name="selected">The object whose associated pixels will be returned.</param>
      /// <param name="channelIndex"></param>
      /// <param name="z"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      /// <remarks>Internally, the image resulting from this operation was getting cached for faster access next
      /// (so the same pixels don't have to get extracted again.</remarks>
      public PixelStats GetFeatureStats(Feature selected, int channelIndex, int z, int t)
         {
         // The method returns null for a channel index past the field's channels, or for an object
         // that is not in the target FOV at this Z/T. Both GetObjectStats overloads depend on null
         // meaning "draw no line".
         if ((channelIndex >= TargetFOV.Channels.Count) || (!IsObjectVisible(selected, z, t)))
            {
            return null;
            }
         else
            {
            if (selected.Type.Equals(FeatureType.Trajectory))
               {
               // A trajectory is resolved to its point at t, so the cache key and the mask always
               // refer to a concrete per-time feature.
               selected = selected.GetTrajectoryPointAt(t);
               if (selected == null)
                  {
                  return null;
                  }
               }

            Image channel = TargetFOV.Channels[channelIndex] as Image;
            PixelStats stats = null;
            // The cache is keyed on feature, channel image, z and t together. The same object at
            // another Z/T therefore gets its own entry and never reuses stale stats.
            Tuple<Feature, Image, int, int> cacheKey = new Tuple<Feature, Image, int, int>(selected, channel, z, t);
            
            if (cache.ContainsKey(cacheKey))
               {
               // If the channel index is specified, the channel is part of the field, and the Feature is part of that channel (but may be in different Z and T)
               // We also require that the Z and T have changed, as the only reason we would want to access the same channel in a different Z and T is because a Z and/or T changed and we need to address the new Z and T.
               stats = cache[cacheKey];
               }
            else
               {
               Image featureMask = ImagingUtility.GetFeatureMask(selected);
               if (featureMask != null)
                  {
                  RectangleF source = selected.GetBestBoundingBox();
                  Rectangle bounds = new Rectangle((int)source.X, (int)source.Y, (int)source.Width, (int)source.Height);
                  Image maskedChannelData = null;

                  // For primitives the code first tries only pixels carrying the feature's own
                  // label. If that yields nothing, it falls back to any non-zero mask pixel, with
                  // label 0.
                  if (selected.Type == FeatureType.Primitive)
                     {
                     maskedChannelData = GetPixelsUnderMask(channel, featureMask, bounds, Point.Empty, selected.Label, z, t, z, t);
                     }
                  if (maskedChannelData == null)
                     {
                     maskedChannelData = GetPixelsUnderMask(channel, featureMask, bounds, Point.Empty, 0, z, t, z, t);
                     }

                  if (maskedChannelData != null)
                     {
                     stats = DataManager.Instance.GetPixelStats(maskedChannelData);
                     }

                  // Only non-null stats are cached, so a failed extraction is retried on the next
                  // call instead of being remembered.
                  if (stats != null)
                     {
                     cache.Add(cacheKey, stats);
                     }
                  }
               }

            return stats;
            }
         }

      /// <summary>
      /// Returns the pixels from an image channel corresponding the an object's mask.
      /// </summary>
      /// <param name="channel"></param>
      /// <param name="mask"></param>
      /// <param name="bounds"></param>
      /// <param name="offset"></param>
      /// <param name="label"></param>
      /// <returns></returns>
      public Image GetPixelsUnderMask(Image channel, Image mask, Rectangle bounds, Point offset, int label, int channelZ, int channelT, int maskZ, int maskT)
         {
         if ((channel == null) || (mask == null))
            {
            return null;
            }

         // Bounds are clipped to the channel and to the mask placed at offset before any pixel is
         // read. The Rectangle(x, y, width, height) form gives a right and bottom edge one pixel
         // short of the image, so reads stay inside both images.
         bounds.Intersect(new Rectangle(0, 0, channel.Width - 1, channel.Height - 1));
         bounds.Intersect(new Rectangle(offset.X, offset.Y, mask.Width + offset.X - 1, mask.Height + offset.Y - 1));

         // The Z and T indexes are zero-based, so index+1 must fit within Depth and Span. A label
         // above the mask's maximum value cannot match any pixel, so the method returns null
         // before scanning.
         if ((channelZ + 1 > channel.ByteDims.Depth) || (maskZ + 1 > mask.ByteDims.Depth) || (channelT + 1 > channel.ByteDims.Span) || (maskT + 1 > mask.ByteDims.Span) ||
            (label > mask.MaxPixelValue))
            {
            return null;
            }
         else
            {
            List<int> pixelList = new List<int>();
            Image pixelMask = null;

            // The loops visit every pixel of the clipped bounds, from the top and left edges up to
            // but not including the bottom and right edges. For example, bounds 10..20 in x visit
            // x = 10..19.
            for (int y = bounds.Top; y < bounds.Bottom; y++)
               {
               for (int x = bounds.Left; x < bounds.Right; x++)
                  {
                  // A positive label picks only mask pixels equal to that label. A label of zero
                  // or less picks every non-zero mask pixel.
                  if ((label > 0) && (mask.GetPixel(x - offset.X, y - offset.Y, maskZ, maskT) == label) ||
                     (label <= 0) && (mask.GetPixel(x - offset.X, y - offset.Y, maskZ, maskT) > 0))
                     {
                     pixelList.Add(channel.GetPixel(x, y, channelZ, channelT));
                     }
                  }
               }

            // When no pixel matched, the method returns null rather than an empty image, and
            // callers treat null as "no stats".
            if (pixelList.Count > 0)
               {
               Field dummyField = new Field();
               // The collected pixels are packed into a single-row image of Count×1, at the
               // channel's precision, owned by a throwaway Field, so that PixelStats can be built
               // from them.
               pixelMask = new Image(dummyField, pixelList.Count, 1, 1, 1, channel.Precision);

               for (int i = 0; i < pixelList.Count; i++)
                  {
                  // This uses the same argument order as SetPixel in GetFeatureComponentMask,
                  // where x and y are the third and fourth arguments. Here, i is passed in the x
                  // position.
                  pixelMask.SetPixel(0, 0, i, 0, pixelList[i]);
                  }
               }

            return pixelMask;
            }
         }

      protected void GenerateRadialBands()
         {
         ClearRadialBands();
         radialBands.AddRange(GetRadialBands(Z, T));
         }

      protected List<RadialBand> GetRadialBands(int z, int t)
         {
         List<RadialBand> bands = new List<RadialBand>();

         Feature feature = TargetFeature;
         if ((feature != null) && (feature.Type == FeatureType.Trajectory))
            {
            feature = feature.GetTrajectoryPointAt(t);
            }
         if (feature != null)
            {
            Feature primitiveHead = feature;
            Field field = primitiveHead == null ? null : primitiveHead.Field;
            if (field != null)
               {
               List<Image> bandMasks = GetFeatureBands(feature, z, t);          // Generate radial band masks
               // All channel indexes, not just the selected ones, are used here, so toggling a
               // channel in band mode does not require regenerating the bands.
               List<int> channelIndexes = channelSelector.Set.GetAllChannelIndexes();     // Get all channel indexes (both selected and deselected) so stats can be computed for all channels

               RectangleF sourceRegion = feature.GetBestBoundingBox();
               Rectangle sourceBounds = new Rectangle(
                  (int)sourceRegion.X,
                  (int)sourceRegion.Y,
                  (int)sourceRegion.Width,
                  (int)sourceRegion.Height);
               Point offset = new Point(sourceBounds.X, sourceBounds.Y);

               for (int bandIndex = 0; bandIndex < bandMasks.Count; bandIndex++)
                  {
                  Image bandMask = bandMasks[bandIndex];

                  RadialBand band = new RadialBand();

                  foreach (int channelIndex in channelIndexes)
                     {
                     // The whole-object stats come from the cached feature stats. They are
                     // secondary data on the band and must not be deleted with the band's own
                     // stats.
                     PixelStats stats = GetFeatureStats(TargetFeature, channelIndex, z, t);
                     if (stats != null)
                        {
                        band.WholeObjectStats.Add(channelIndex, stats);
                        }

                     Image channel = field.Channels[channelIndex] as Image;
                     if (channel != null)
                        {
                        // The band mask is cropped to the bounding box, so the offset maps channel
                        // coordinates back onto it. The mask is single-plane, so its Z and T are
                        // always 0, while the channel is read at the requested z/t.
                        Image bandPixels = GetPixelsUnderMask(channel, bandMask, sourceBounds, offset, 0, z, t, 0, 0);
                        if (bandPixels != null)
                           {
                           PixelStats bandPixelStats = new PixelStats(bandPixels);

                           // Index, color and name are set only when a band yields pixels. A band
                           // with no pixels keeps index -1 and an empty name.
                           band.Index = bandIndex;
                           band.Color = GetBandColor(bandIndex);
                           band.Stats[channelIndex] = bandPixelStats;

                           // Band index 0 holds the highest distance range and is named Center.
                           // The last index holds the lowest range and is named Edge.
                           if (bandIndex == 0)
                              {
                              band.Name = "Center";
                              }
                           else if (bandIndex == bandMasks.Count - 1)
                              {
                              band.Name = "Edge";
                              }
                           }
                        }
                     }
                  
                  bands.Add(band);
                  // The band mask is released as soon as its pixels are extracted, because the
                  // band keeps only the derived stats.
                  bandMask.Delete();
                  }
               }
            }

         return bands;
         }

      /// <summary>
      /// Generates a bitmap representing the radial bands.
      /// </summary>
      /// <param name="bands"></param>
      /// <returns></returns>
      protected Bitmap GetRBandBitmap(List<Image> bands)
         {
         Bitmap image = null;
         if ((bands != null) && (bands.Count > 0) && (bands[0] != null) && (bands[0].Width > 0) && (bands[0].Height > 0))
            {
            Size imageSize = bands[0].Size;
            image = new Bitmap(imageSize.Width, imageSize.Height);

            using (Graphics g = Graphics.FromImage(image))
               {
               g.Clear(Color.Black);
               }

            for (int i = 0; i < bands.Count; i++)
               {
               // Later bands paint over earlier ones wherever their masks overlap. All bands must
               // share the first band's size, which sets the bitmap size.
               if (bands[i] != null)
                  {
                  Color col = GetBandColor(i);

                  for (int y = 0; y < imageSize.Height; y++)
                     {
                     for (int x = 0; x < imageSize.Width; x++)
                        {
                        if (bands[i].GetPixel(x, y, 0, 0) > 0)
                           {
                           image.SetPixel(x, y, col);
                           }
                        }
                     }
                  }
               }
            }

         return image;
         }

      /// <summary>
      /// Given a feature, gets the sub-region masks used for radial bands analysis.
      /// </summary>
      /// <param name="selected"></param>
      /// <param name="z"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      public List<Image> GetFeatureBands(Feature selected, int z, int t)
         {
         List<Image> results = new List<Image>();

         if (selected != null)
            {
            Image featureDistXForm = GetFeatureDistXForm(selected, z, t);
            if (featureDistXForm != null)
               {
               PixelStats subRegionStats = new PixelStats(featureDistXForm);
               // The largest distance-transform value sets the full band range. An all-zero
               // transform gives a step of 0, and each band then covers an empty range.
               int stepSize = subRegionStats.GetMax();
               ThresholdParams thresholdParams = new ThresholdParams();
               thresholdParams.ThresholdMode = ThresholdMode.Direct;
               thresholdParams.ThresholdType = ThresholdType.Range;
               for (int bandIndex = 0; bandIndex < settingsModel.NumBands; bandIndex++)
                  {
                  // Generate a sub-region corresponding to the current band
                  Image subRegionImage = new Image(featureDistXForm.Field, featureDistXForm.Width, featureDistXForm.Height, featureDistXForm.Depth, featureDistXForm.Span, featureDistXForm.Precision);

                  // Band b covers distance values from floor(b·max/N)+1 up to floor((b+1)·max/N). With max 20
                  // and N 4, band 0 is 1..5, band 1 is 6..10, and band 3 is 16..20, so the bands
                  // never overlap.
                  thresholdParams.LowerThreshold = (bandIndex * stepSize) / (int)settingsModel.NumBands + 1;
                  thresholdParams.UpperThreshold = ((bandIndex + 1) * stepSize) / (int)settingsModel.NumBands;

                  Thresholding.WriteThreshold(featureDistXForm, thresholdParams, ZTRange.FirstIndex, subRegionImage);
                  // Each band is inserted at the front, so the list runs from the outermost
                  // threshold range to the innermost. Index 0 in GetRadialBands therefore holds
                  // the highest distance values.
                  results.Insert(0, subRegionImage);
                  }

               // The distance image is deleted here once all band masks are built. The band masks
               // themselves are deleted by GetRadialBands after use.
               featureDistXForm.Delete();
               }
            }

         return results;
         }

      /// <summary>
      /// Given a feature, gets a distance transform map of that feature. The Z and T supplied are to ignore all other Z and T in the mask.
      /// </summary>
      /// <param name="selected"></param>
      /// <param name="z"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      public Image GetFeatureDistXForm(Feature selected, int z, int t)
         {
         Image results = null;
         Image featureComponentMask = GetFeatureComponentMask(selected, z, t); // Get the component image mask from a point inside the bounds of the feature, for the specified Z and T.
         if (featureComponentMask != null)
            {
            // The distance transform runs on the 8-bit 0/255 component mask. The mask is then
            // deleted, because only the transform is kept.
            FendevoProcessor.Default.DistanceXform4(featureComponentMask, ref results);
            featureComponentMask.Delete();
            }

         return results;
         }

      public Color GetBandColor(int bandIndex)
         {
         // Bands use the same contrast palette as features, keyed by band index. A band therefore
         // has the same color in the charts and in the band bitmap.
         return DrawUtil.GetContrastColor(bandIndex, true);
         }

      /// <summary>
      /// Given a feature, returns a single-channel 8-bit image of the feature's bounding box in which pixels covered by the
      /// feature mask at the specified Z and T are set to 255. Returns null if the mask could not be fetched or covers no pixels.
      /// </summary>
      /// <param name="feature">The feature.</param>
      /// <param name="z">The Z of the mask to read.</param>
      /// <param name="t">The T of the mask to read.</param>
      /// <returns></returns>
      public Image GetFeatureComponentMask(Feature feature, int z, int t)
         {
         Image singleChannelMaskBytes = null;
         Image maskBytesClipped = ImagingUtility.GetFeatureMask(feature);

         if (maskBytesClipped != null)
            {
            RectangleF source = feature.GetBestBoundingBox();
            Rectangle bounds = new Rectangle((int)source.X, (int)source.Y, (int)source.Width, (int)source.Height);

            if ((bounds.Width > 0) && (bounds.Height > 0))
               {
               Point offset = new Point(bounds.X, bounds.Y);
               Field dummyField = new Field();
               Image singleChannelFeature = new Image(dummyField, bounds.Width, bounds.Height, 1, 1, 8);
               bool unempty = false;

               for (int y = 0; y < bounds.Height; y++)
                  {
                  for (int x = 0; x < bounds.Width; x++)
                     {
                     // The mask is read at bounding-box coordinates plus offset, but written at
                     // 0-based coordinates. The result is therefore cropped to the box, and the
                     // same offset must be passed when it is later used as a band mask.
                     if (maskBytesClipped.GetPixel(x + offset.X, y + offset.Y, z, t) > 0) // put a value in the associated type, initializes to zero
                        {
                        singleChannelFeature.SetPixel(0, 0, x, y, 255);
                        unempty = true;
                        }
                     }
                  }

               // An empty mask is returned as null. Callers such as GetFeatureDistXForm skip the
               // transform for it.
               if (unempty)
                  {
                  singleChannelMaskBytes = singleChannelFeature;
                  }
               }
            }

         return singleChannelMaskBytes;
         }
   #endregion

   #region GUI
      /// <summary>
      /// Fits the charts to the panel.
      /// </summary>
      protected void LayoutCharts()
         {
         // Disable repaints
         FormsUtil.AllowPaint(this, false);

         // Remove the charts and add them back in new positions
         chartsPanel.Controls.Clear();
         // Clearing the panel also removes the scroll placeholder, so it must be added back before
         // the charts.
         chartsPanel.Controls.Add(scrollPlaceholder);

         AutoSizeCharts();

         chartsPanel.Location = new Point(0, toolstrip.Height);

         int curHPosition = 0;

         if ((Mode == HistogramMode.RadialBand) && (rBandImage != null))
            {
            PictureBox pict = new PictureBox();
            pict.Width = chartsPanel.Width;
            pict.Height = rBandImage.Height;
            pict.BackgroundImage = rBandImage;
            pict.BackgroundImageLayout = ImageLayout.Center;
            chartsPanel.Controls.Add(pict);

            curHPosition += pict.Height;
            }

         for (int i = 0; i < charts.Count; i++)
            {
            // Positions are offset by the current scroll position, because child locations in a
            // scrolled panel are relative to the visible area.
            charts[i].Location = new Point(0, curHPosition + chartsPanel.AutoScrollPosition.Y);

            charts[i].ZoomActive = ZoomActive;
            chartsPanel.Controls.Add(charts[i]);
            curHPosition += charts[i].Height;
            // Scrolling each chart into view as it is added lets the panel extend its scroll
            // range. The first chart is brought back into view once layout is done.
            chartsPanel.ScrollControlIntoView(charts[i]);
            }

         // Enable repaints
         FormsUtil.AllowPaint(this, true);

         // Bring first chart into view
         if (charts.Count > 0)
            {
            chartsPanel.ScrollControlIntoView(charts[0]);
            }

         Refresh();
         }

      protected void RegenerateChartStructure()
         {
         switch (Grouping)
            {
            case HistogramGrouping.GroupByObject:
               {
               RegenerateChartStructureGroupByObjects();
               break;
               }
            case HistogramGrouping.GroupByChannel:
               {
               RegenerateChartStructureGroupByChannels();
               break;
               }
            }

         UpdateAfterChartsChanged();
         }

      /// <summary>
      /// Given the indexed charts and chart data held inside the control and parameters, rearranges the charts
      /// appropriately (adding, moving, and deleting as necessary) based on the new parameters.
      /// </summary>
      protected void RegenerateChartStructureGroupByObjects()
         {
         // Clear the current charts, then copy those charts we will use back after clearing their lines
         
         // The new arrangement that will end up being created - stores the Charts to be displayed and their index
         // (which is the index of their channel and thus used with GROUP_BY_OBJECT_WO only).
         charts.Clear();
         // A fresh index is built so that charts for deselected channels drop out. Reused charts
         // keep their lines, and only new charts are filled.
         Dictionary<object, ObjectHistogramChart> newIndexedCharts = new Dictionary<object, ObjectHistogramChart>();
         
         List<int> channelIndexes = channelSelector.Set.GetSelectedChannelIndexes();
         foreach (int channelIndex in channelIndexes)
            {
            if (indexedCharts.ContainsKey(channelIndex))
               {
               ObjectHistogramChart chart = indexedCharts[channelIndex];
               newIndexedCharts.Add(channelIndex, chart);
               charts.Add(chart);
               }
            else
               {
               ObjectHistogramChart chart = new ObjectHistogramChart();
               chart.Settings = settingsModel;
               chart.Title = TargetFOV.ChannelNames[channelIndex];
               chart.ScaleChanged += HandleScaleChanged;

               newIndexedCharts.Add(channelIndex, chart);
               charts.Add(chart);

               FillChannelChart(chart, channelIndex);
               // A newly created chart adopts the shared zoom and scale when synchronisation is
               // on. Otherwise it would show its own range beside the synchronised charts.
               if (settingsModel.Synchronized)
                  {
                  SynchronizeCharts();
                  }
               }
            }

         // Update index to reference new charts
         indexedCharts = newIndexedCharts;
         }

      /// <summary>
      /// Given the indexed charts and chart data held inside the control and parameters, rearranges the charts
      /// appropriately (adding, moving, and deleting as necessary) based on the new parameters.
      /// </summary>
      protected void RegenerateChartStructureGroupByChannels()
         {
         // Clear the current charts, then copy those charts we will use back after clearing their lines
         charts.Clear();
         Dictionary<object, ObjectHistogramChart> newIndexedCharts = new Dictionary<object, ObjectHistogramChart>();

         // All objects will need charts
         object[] objects = GetAllSelectedObjects();
         foreach (object obj in objects)
            {
            // Objects that are not visible at the current Z/T get no chart at all, so the chart
            // count can be lower than the selection count.
            if (IsObjectVisible(obj, Z, T))
               {
               if (indexedCharts.ContainsKey(obj))
                  {
                  // Chart already exists for this object - no need to do anything (lines will get set at the end of the function)
                  ObjectHistogramChart chart = indexedCharts[obj];
                  newIndexedCharts.Add(obj, chart);
                  charts.Add(chart);
                  }
               else
                  {
                  // Need a new chart for this object
                  ObjectHistogramChart chart = new ObjectHistogramChart();
                  chart.Settings = settingsModel;
                  chart.Title = GetObjectName(obj);
                  chart.ScaleChanged += HandleScaleChanged;

                  newIndexedCharts.Add(obj, chart);
                  charts.Add(chart);

                  // When a chart is added, the data for that chart must be generated!
                  FillObjectChart(chart, obj);

                  if (settingsModel.Synchronized)
                     {
                     SynchronizeCharts();
                     }
                  }
               }
            }

         // Update index to reference new chart
         indexedCharts = newIndexedCharts;
         }

      protected void RebuildCharts()
         {
         // Rebuilding is skipped while the control is hidden. OnVisibleChanged rebuilds everything
         // when the control is shown again.
         if (Visible)
            {
            RebuildChartsInternal();
            LayoutCharts();
            }
         }

      /// <summary>
      /// Releases existing chart memory and recreates charts, but does not relayout them.
      /// </summary>
      protected void RebuildChartsInternal()
         {
         // Charts are disposed before the structure is rebuilt. RegenerateChartStructure therefore
         // finds an empty index and creates every chart anew, with full data.
         ReleaseCharts();
         RegenerateChartStructure();
         }

      /// <summary>
      /// Adds lines for each selected channel to a chart object.
      /// </summary>
      /// <param name="chart">The chart.</param>
      /// <param name="channel">The channel.</param>
      protected void FillChannelChart(ObjectHistogramChart obChart, int channel)
         {
         object[] obs = GetAllSelectedObjects();
         foreach (object ob in obs)
            {
            PixelStats data = GetObjectStats(ob, channel);
            if (data != null)
               {
               Tuple<object, int> key = new Tuple<object, int>(ob, channel);
               AddLine(obChart, key, data);
               }
            }
         }

      /// <summary>
      /// Adds lines for each channel to a chart object.
      /// </summary>
      /// <param name="chart">The chart.</param>
      /// <param name="ob">The object.</param>
      protected void FillObjectChart(ObjectHistogramChart obChart, object ob)
         {
         List<int> channelIndexes = channelSelector.Set.GetSelectedChannelIndexes();
         foreach (int i in channelIndexes)
            {
            PixelStats data = GetObjectStats(ob, i);
            if (data != null)
               {
               Tuple<object, int> key = new Tuple<object, int>(ob, i);
               AddLine(obChart, key, data);
               }
            }
         }

      /// <summary>
      /// Adds a line to a Chart.
      /// </summary>
      /// <param name="obChart">The chart object.</param>
      /// <param name="key">The key used to reference the line in the OLD list of indexes (before reordering).</param>
      /// <param name="line">The pixel data.</param>
      protected void AddLine(ObjectHistogramChart obChart, Tuple<object, int> key, PixelStats line)
         {
         Color col = Color.White;
         string title = string.Empty;

         // Secondary stats exist only for radial bands, where they hold the whole-object stats.
         // For features they stay null.
         PixelStats secondaryStats = GetSecondaryStats(key.Item1, key.Item2);

         switch (Grouping)
            {
            case HistogramGrouping.GroupByObject:
               {
               col = GetObjectColor(key.Item1);
               title = GetObjectName(key.Item1);
               break;
               }

            case HistogramGrouping.GroupByChannel:
               {
               // In channel grouping, each line takes the channel's overlay color and name from
               // the target FOV. In object grouping, it takes the object's color and name.
               col = ImageVis.GetChannelMaskOverlaySettings(TargetFOV, key.Item2, -1).Color;
               title = TargetFOV.ChannelNames[key.Item2];
               break;
               }
            }

         obChart.AddLine(line, key, col, title, secondaryStats);
         }

      /// <summary>
      /// Adjusts the control's children's sizes to fit the allocated area.
      /// </summary>
      protected void AutoSizeCharts()
         {
         // The channel dropdown fills the width left by the label and the two buttons. The
         // settings button width is subtracted even when that button is not added to the strip.
         channelSelector.Width = this.Width - channelLabel.Width - exportDataButton.Width - settingsButton.Width - 2;
         modeDropDown.Width = (this.Width / 2) - 4;
         groupingDropDown.Width = (this.Width / 2) - 4;

         chartsPanel.Width = Width;

         // Leave space for the toolstrip and give it the rest of the space
         chartsPanel.Height = Height - toolstrip.Height;
         scrollPlaceholder.Height = chartsPanel.Height;

         foreach (ObjectHistogramChart chart in charts)
            {
            // Charts get the panel width minus the placeholder width, so they never sit under the
            // vertical scrollbar area.
            chart.AdjustSize(this.Width - scrollPlaceholder.Width);
            }
         }

      /// <summary>
      /// Refreshes the Mode menu.
      /// </summary>
      protected void PopulateModeMenu()
         {
         // The current selection index is kept across the refill, so the same position stays
         // selected. If it is out of range, the first item is selected.
         int currentIndex = modeDropDown.SelectedIndex;

         // Reset the menu and associate items with modes again
         modeItems.Clear();
         modeDropDown.Items.Clear();
         AddModeMenuItem(HistogramMode.WholeObject);
         AddModeMenuItem(HistogramMode.RadialBand);

         // Check the first item
         if ((currentIndex >= 0) && (currentIndex < modeDropDown.Items.Count))
            {
            modeDropDown.SelectedIndex = currentIndex;
            }
         else if (modeDropDown.Items.Count > 0)
            {
            modeDropDown.SelectedIndex = 0;
            }
         }

      /// <summary>
      /// Adds a new menu items for a mode and adds it to the menu.
      /// </summary>
      protected void AddModeMenuItem(HistogramMode mode)
         {
         if (!modeItems.ContainsKey(mode))
            {
            ToolStripMenuItem newItem = new ToolStripMenuItem(GetModeText(mode));
            newItem.Tag = mode;
            modeDropDown.Items.Add(newItem);
            modeItems[mode] = newItem;
            }
         }

      /// <summary>
      /// Gets the name of a mode.
      /// </summary>
      public virtual string GetModeText(HistogramMode mode)
         {
         string name = string.Empty;

         switch (mode)
            {
            case HistogramMode.WholeObject:
               {
               name = MODE_W_OBJECT;
               break;
               }

            case HistogramMode.RadialBand:
               {
               name = MODE_R_BAND;
               break;
               }
            }

         return name;
         }

      /// <summary>
      /// Refreshes the Grouping menu.
      /// </summary>
      protected void PopulateGroupingMenu()
         {
         // The grouping list is refilled on mode changes because its texts depend on Mode, as in
         // Band Plot against Object Plot.
         int currentIndex = groupingDropDown.SelectedIndex;

         // Reset the menu and associate items with modes again
         groupingItems.Clear();
         groupingDropDown.Items.Clear();
         AddGroupingMenuItem(HistogramGrouping.GroupByObject);
         AddGroupingMenuItem(HistogramGrouping.GroupByChannel);

         // Check the first item
         if ((currentIndex >= 0) && (currentIndex < groupingDropDown.Items.Count))
            {
            groupingDropDown.SelectedIndex = currentIndex;
            }
         else if (groupingDropDown.Items.Count > 0)
            {
            groupingDropDown.SelectedIndex = 0;
            }
         }

      /// <summary>
      /// Adds a new menu items for a grouping mode and adds it to the menu.
      /// </summary>
      protected void AddGroupingMenuItem(HistogramGrouping grouping)
         {
         if (!groupingItems.ContainsKey(grouping))
            {
            ToolStripMenuItem newItem = new ToolStripMenuItem(GetGroupingText(grouping));
            newItem.Tag = grouping;
            groupingDropDown.Items.Add(newItem);
            groupingItems[grouping] = newItem;
            }
         }

      /// <summary>
      /// Gets the name of a grouping mode.
      /// </summary>
      /// <param name="grouping"></param>
      public virtual string GetGroupingText(HistogramGrouping grouping)
         {
         string name = string.Empty;

         switch (grouping)
            {
            case HistogramGrouping.GroupByObject:
               {
               name = Mode == HistogramMode.WholeObject ? GROUP_BY_OBJECT_WO : GROUP_BY_OBJECT_RB;
               break;
               }

            case HistogramGrouping.GroupByChannel:
               {
               name = Mode == HistogramMode.WholeObject ? GROUP_BY_CHANNEL_WO : GROUP_BY_CHANNEL_RB;
               break;
               }
            }

         return name;
         }

      /// <summary>
      /// Hooks up events needed for the control to work in a RecognitionFrame.
      /// </summary>
      /// <param name="frame"></param>
      public void HookupEvents(RecognitionFrame frame)
         {
         // Unhooking first means calling this again for the same frame never subscribes a handler
         // twice.
         UnhookEvents(frame);
         frame.ModelChanged += HandleActiveFOVChanged;
         frame.Gallery.ActiveFovChanged += HandleActiveFOVChanged;
         if (MainForm.Instance != null)
            {
            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectionChanged += HandleSelectionChanged;
            }
         frame.Viewer.TabItemRenamed += HandleModelChanged;
         frame.Viewer.ChannelMixChanged += HandleModelChanged;
         }

      /// <summary>
      /// Unhooks events previously hooked up during HookupEvents.
      /// </summary>
      /// <param name="frame"></param>
      public void UnhookEvents(RecognitionFrame frame)
         {
         frame.ModelChanged -= HandleActiveFOVChanged;
         frame.Gallery.ActiveFovChanged -= HandleActiveFOVChanged;
         if (MainForm.Instance != null)
            {
            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectionChanged -= HandleSelectionChanged;
            }
         frame.Viewer.TabItemRenamed -= HandleModelChanged;
         frame.Viewer.ChannelMixChanged -= HandleModelChanged;
         }

      /// <summary>
      /// Releases all data from control, and releases memory through DataManager.
      /// </summary>
      public void ClearAll()
         {
         ClearCache();
         ReleaseCharts();
         ClearRadialBands();
         }

      protected void ClearCache()
         {
         foreach (PixelStats stats in cache.Values)
            {
            // Every cached PixelStats owns its extracted pixel image, so that image is deleted
            // along with the cache entry.
            stats.Image.Delete();
            }

         cache.Clear();
         }

      protected void ClearRadialBands()
         {
         foreach (RadialBand band in radialBands)
            {
            foreach (PixelStats stats in band.Stats.Values)
               {
               // Only the band's own stats images are deleted here. WholeObjectStats share
               // instances with the cache and are released by ClearCache.
               stats.Image.Delete();
               }
            }

         radialBands.Clear();
         }

      protected void ReleaseCharts()
         {
         // Remove references to each chart and object stored in the indexedCharts dictionary on each chart
         foreach (ObjectHistogramChart chart in charts)
            {
            chart.Dispose();
            }

         charts.Clear();
         indexedCharts.Clear();
         }

      /// <summary>
      /// Rebuilds all charts and radial bands, and stat images from scratch. Should be called any time the current FOV changes.
      /// </summary>
      public void RebuildAll()
         {
         ClearAll();

         // Select all channels when the new FOV is chosen. This will keep the current selection in the singular FOV "Mixed" set.
         //
         // In other words, since the sets are "Mixed" exclusive sets, it'll proceed like this:
         // When a new set is associated with a FOV (and again, this is a Mixed exclusive set type so only one "Mixed" set can exist at once), the Mixed set will always be empty, and 
         // selecting channels will refer to channels in THAT FOV. When a new FOV is added to the gallery and its channels are selected, the result is that the Mixed set will then
         // contain all selected channels from all FOVs in the gallery, and the channels will still be selected.
         channelSelector.Set.ReInitFOV("Mixed");
         channelSelector.Text = channelSelector.Set.GetSelectedChannelName(); // Updates the dropdown label, because the user doesn't see the gallery change (we did it on their behalf!))

         if (Mode == HistogramMode.RadialBand)
            {
            GenerateRadialBands();
            }
         RebuildCharts();
         }

      protected void SynchronizeCharts(object sender = null)
         {
         // Set the zoom and lock scale type to that of the sender, or to a default

         int lowerX = sharedZoomLowerX;
         int pixelRange = sharedZoomUpperX;

         if (lowerX < 0)
            {
            // Without a shared lower bound, a linear X scale starts at 0. Any other scale starts
            // at 1, because a log axis cannot show 0.
            lowerX = sharedXScaleType == " - Linear" ? 0 : 1;
            }
         // Find the highest intensity of all charts
         if (pixelRange < 0)
            {
            foreach (ObjectHistogramChart chart in charts)
               {
               pixelRange = Math.Max(pixelRange, chart.GetMaximumIntensity());
               }
            }

         foreach (ObjectHistogramChart chart in charts)
            {
            chart.SetPreferredZoom(lowerX, pixelRange);
            chart.XScaleType = sharedXScaleType;
            chart.YScaleType = sharedYScaleType;
            }

         settingsModel.Synchronized = true;
         }

      protected void DeSynchronizeCharts()
         {
         // Only requirement is that the zoom level be unsynchronized 

         sharedZoomLowerX = -1;
         sharedZoomUpperX = -1;

         foreach (ObjectHistogramChart chart in charts)
            {
            chart.SetPreferredZoom(sharedZoomLowerX, sharedZoomUpperX);
            }

         settingsModel.Synchronized = false;
         }

      /// <summary>
      /// Resets the zoom level of all charts.
      /// </summary>
      public void ResetAllZoom()
         {
         foreach (ObjectHistogramChart chart in charts)
            {
            chart.ResetZoom();
            }
         }

      /// <summary>
      /// Captures the histogram charts (and the legend, if shown) as one image.
      /// </summary>
      public virtual Bitmap CaptureImage()
         {
         // Paste all chart captures together into one image
         Bitmap bmp = new Bitmap(chartsPanel.Width, charts.Count > 0 ? charts.Count * charts[0].Height : chartsPanel.Height);
         Graphics g = Graphics.FromImage(bmp);
         g.FillRectangle(new SolidBrush(chartsPanel.BackColor), new Rectangle(0, 0, bmp.Width, bmp.Height));

         if (charts.Count > 0)
            {
            for (int i = 0; i < charts.Count; i++)
               {
               g.DrawImageUnscaled(charts[i].CaptureImage(), new Point(0, i * charts[0].Height));
               }
            }

         if ((ShowLegend) && (chartLegend != null))
            {
            // The legend is merged with the capture relative to the panel's screen position.
            bmp = chartLegend.AppendLegendImage(chartsPanel.PointToScreen(new Point(0, 0)), bmp);
            }

         return bmp;
         }

      public void CopyDataToClipboard()
         {
         IDataObject data = new DataObject();
         data.SetData(DataFormats.UnicodeText, GetChartDataString());
         Clipboard.SetDataObject(data, true);
         }

      /// <summary>
      /// Copies the chart data and calculations to a spreadsheet file of choosing. The exported data matches what is displayed on the control.
      /// </summary>
      /// <remarks>Excel file lists the object ID followed by the value of all pixels (including 0) within that object.</remarks>
      public void ExportDataToExcel()
         {
         if (isExporting)
            {
            LogMessenger.Default.Error(ERROR_EXPORT_BUSY);
            return;
            }

         object[] selectedObjects = GetAllSelectedObjects();

         // Export needs at least one object and either a selected channel or full export mode.
         if ((selectedObjects.Count() > 0) &&
            ((channelSelector.Set.GetSelectedChannelIndexes().Count > 0) || (settingsModel.ExportModeFull)))
            {
            SaveFileDialog selectPath = new System.Windows.Forms.SaveFileDialog();
            selectPath.Title = "Export Object-based Histogram to Excel";
            if (settingsModel.ExportModeBins)
               {
               selectPath.Filter = "Excel Files|*.xls";
               selectPath.DefaultExt = ".xls";
               }
            else
               {
               selectPath.Filter = "Excel Files|*.xlsx";
               selectPath.DefaultExt = ".xlsx";
               }

            DialogResult dlgResult = selectPath.ShowDialog(MainForm.Instance);
            if (dlgResult == DialogResult.OK)
               {
               // The flag is set before the worker starts, so that a second export request is
               // refused until HandleExportWorkerCompleted clears it.
               isExporting = true;

               List<string[,]> entries;
               List<string> tabs;
               // Export data is gathered on the UI thread before the worker starts. The worker
               // only writes the prepared string tables.
               GetExportData(out entries, out tabs);

               Tuple<string, List<string[,]>, List<string>, bool> argument = new Tuple<string, List<string[,]>, List<string>, bool>(
                  selectPath.FileName,
                  entries,
                  tabs,
                  settingsModel.ExportModeBins);

               progressWindow = GetProgressWindow();
               exportWorker.RunWorkerAsync(argument);
               // ShowDialog blocks user input while the worker runs. The completed handler closes
               // this window.
               progressWindow.ShowDialog();
               }
            }
         else
            {
            LogMessenger.Default.Error(ERROR_NO_DATA);
            }
         }

      /// <summary>
      /// Exports all objects in the field to excel, without changing the currently selected objects.
      /// Works by swapping in the set of all objects, exporting from the new "selected" set, then
      /// putting back the old selected set.
      /// </summary>
      public void ExportAllObjectsToExcel()
         {
         // The all-objects set is gathered before the busy check, so this work also happens when
         // an export is already running.
         HashSet<Feature> featuresSet = TargetFOV.GetObjects(Z, T, true);
         List<Feature> allObjectsList = new List<Feature>();

         // HashSets may contain null values for some reason, so filter out the non-null values
         foreach (Feature feature in featuresSet)
            {
            if (feature != null)
               {
               allObjectsList.Add(feature);
               }
            }

         if (isExporting)
            {
            LogMessenger.Default.Error(ERROR_EXPORT_BUSY);
            return;
            }
         if ((allObjectsList.Count > 0) &&
            ((channelSelector.Set.GetSelectedChannelIndexes().Count > 0) || (settingsModel.ExportModeFull)))
            {
            SaveFileDialog selectPath = new SaveFileDialog();
            selectPath.Title = "Export Object-based Histogram (All Objects) to Excel";
            if (settingsModel.ExportModeBins)
               {
               selectPath.Filter = "Excel Files|*.xls";
               selectPath.DefaultExt = ".xls";
               }
            else
               {
               selectPath.Filter = "Excel Files|*.xlsx";
               selectPath.DefaultExt = ".xlsx";
               }

            DialogResult dlgResult = selectPath.ShowDialog(MainForm.Instance);
            if (dlgResult == DialogResult.OK)
               {
               isExporting = true;

               // Swap in a new array of selected objects to be used for export data only
               List<Feature> oldSelectedFeatures = selectedFeatures;
               selectedFeatures = allObjectsList;

               // Rebuild charts and stats relative to the new set
               FormsUtil.AllowPaint(this, false);
               RebuildChartsInternal();

               List<string[,]> entries;
               List<string> tabs;
               GetExportData(out entries, out tabs);

               // Swap back the saved set of selected objects and rebuild
               selectedFeatures = oldSelectedFeatures;
               RebuildCharts();
               FormsUtil.AllowPaint(this, true);

               // Kick off the threaded behavior and the waiting message box
               Tuple<string, List<string[,]>, List<string>, bool> argument = new Tuple<string, List<string[,]>, List<string>, bool>(
                  selectPath.FileName,
                  entries,
                  tabs,
                  settingsModel.ExportModeBins);

               progressWindow = GetProgressWindow();
               exportWorker.RunWorkerAsync(argument);
               progressWindow.ShowDialog();
               }
            }
         else
            {
            LogMessenger.Default.Error(ERROR_NO_DATA);
            }
         }

      private System.Windows.Window GetProgressWindow()
         {
         System.Windows.Controls.ProgressBar bar = new System.Windows.Controls.ProgressBar();
         bar.IsIndeterminate = true;
         bar.Margin = new System.Windows.Thickness(5);

         System.Windows.Window window = GlobalOperations.CreateContentWindow(bar, "Exporting Data...");
         window.Height = 70;
         window.Width = 300;
         window.ResizeMode = System.Windows.ResizeMode.NoResize;
         window.Background = System.Windows.Media.Brushes.WhiteSmoke;

         return window;
         }

      /// <summary>
      /// Assembles a table of object-based histogram data to be written to excel file. The file is written as one or more
      /// tabs, where each tab has a table of entries (one entry per tab), and each entry is a table of cell Z-depth.
      /// </summary>
      /// <param name="tableEntries">Items that will get written to a table in the excel file (one per tab).
      /// Are 2D because each tab gets a 2D table.</param>
      /// <param name="tabs">* Names of each tab. Each tab has one table from tableEntries.</param>
      public void GetExportData(out List<string[,]> tableEntries, out List<string> tabs)
         {
         tableEntries = new List<string[,]>();
         tabs = new List<string>();

         if (settingsModel.ExportModeBins)
            {
            // for combined bins export mode
            tableEntries.Add(GetChartDataStringTable());
            tabs.Add("ObjectHistogram");
            }
         else
            {
            // for full data export mode
            object[] obs = GetAllSelectedObjects();

            // The bin count is derived from the base precision. For 8-bit data, this gives 2^8-1 =
            // 255 as the highest bin index, so there are 256 bins from 0 to 255.
            int bins = (int)(Math.Pow(2, TargetFOV.BasePrecision) - 1); // zero-based, this is the max bin - 1, but is valid because the loops below go up to and including this value
            // One tab is written per T value, from 0 to BaseSpan-1.
            int z = TargetFOV.BaseSpan; // number of tabs
            // The extra row holds the header. With 255 as the highest bin, that gives 257 rows:
            // one header row and 256 intensity rows, 0..255.
            int rows = bins + 2; // bins + wrappers
            int cols = obs.Length + 1; // objects + wrappers

            for (int depth = 0; depth < z; depth++)
               {
               string tabName = "T=" + depth;
               tabs.Add(tabName);

               string[,] table = new string[rows, cols];

               // Prepopulate top row and first row to default values (string.empty, string.zero)
               table[0, 0] = "Intensity";
               for (int c = 1; c < cols; c++)
                  {
                  table[0, c] = string.Empty;
                  }

               for (int r = 1; r < rows; r++)
                  {
                  table[r, 0] = (r - 1).ToString();
                  for (int c = 1; c < cols; c++)
                     {
                     // Each cell starts at zero, so bins with no pixels, and objects with no stats
                     // at a given T, still export as 0.
                     table[r, c] = 0.ToString(); // because default histogram value for a channel -> all zeros
                     }
                  }

               tableEntries.Add(table);
               }

            // Get histogram data
            Image channel = ImagingUtility.GetFeatureChannel(Mode == HistogramMode.WholeObject ? selectedFeatures[0] : TargetFeature);
            int channelIndex = TargetFOV.Channels.IndexOf(channel);

            object[] objs = obs;
            for (int depth = 0; depth < z; depth++)
               {
               if (Mode == HistogramMode.RadialBand) // need different radial bands for each spatial dimension
                  {
                  // Bands depend on the object's shape at each T, so they are regenerated for
                  // every tab.
                  objs = GetRadialBands(Z, depth).ToArray();
                  }

               // The column count was sized from the current selection. Band lists from other T
               // values may be longer, so the loop is capped at the table width.
               for (int objIndex = 0; (objIndex < objs.Length) && (objIndex < cols - 1); objIndex++)
                  {
                  PixelStats stats = GetObjectStats(objs[objIndex], channelIndex, Z, depth);
                  if (stats != null)
                     {
                     uint[] hist = stats.GetHistogram(0, 0);
                     for (int histIndex = 0; (histIndex <= bins) && (histIndex < hist.Length); histIndex++)
                        {
                        tableEntries[depth][histIndex + 1, objIndex + 1] = hist[histIndex].ToString();
                        }
                     }

                  // Now set the column header to the name of the object
                  if (this.Mode == HistogramMode.WholeObject)
                     {
                     tableEntries[depth][0, objIndex + 1] = ((ModelBase)(Feature)objs[objIndex]).Name;
                     }
                  else
                     {
                     tableEntries[depth][0, objIndex + 1] = ((RadialBand)objs[objIndex]).Name;
                     }
                  }
               } 
            }
         }

      /// <summary>
      /// Gets chart data as tabbed/newlined string.
      /// </summary>
      public string GetChartDataString()
         {
         string[,] dataTable = GetChartDataStringTable();
         string clipBoardData = string.Empty;

         int rowTotal = dataTable.GetLength(0);
         int colTotal = dataTable.GetLength(1);

         for (int row = 0; row < rowTotal; row++)
            {
            for (int col = 0; col < colTotal; col++)
               {
               clipBoardData += dataTable[row, col] + "\t";
               }
            clipBoardData += "\n";
            }

         return clipBoardData;
         }

      /// <summary>
      /// Returns ChartData as if it were represented in the binary excel file.
      /// Output file is displayed as 2D cell spreadsheet containing charts list
      /// in order of TabTitle, SeriesName, X, Y triples from left to right.
      /// </summary>
      /// <returns></returns>
      public virtual string[,] GetChartDataStringTable()
         {
         List<Tuple<string, List<ObjectHistogramChart.SeriesDataTable>>> chartsList = GetChartData();
         int numCharts = chartsList.Count;
         int maxObsPerChart = 0; // Needed for proper formatting
         int maxRowsPerChartTable = 0; // Needed for proper formatting (maximum value ranges per object)
         List<List<List<int>>> allChartsIndexing = new List<List<List<int>>>();

         // Since object histograms are unlike charts in that multiple series create multiple inconsistently sized tables, each having a different amount of X values, these have to be accounted for in formatting
         foreach (Tuple<string, List<ObjectHistogramChart.SeriesDataTable>> chartsListData in chartsList)
            {
            int numObsPerChart = chartsListData.Item2.Count;
            maxObsPerChart = Math.Max(maxObsPerChart, numObsPerChart);

            // Build object x -> x index for each object/series in current table
            List<List<int>> objectsIndexing = new List<List<int>>();
            foreach (ObjectHistogramChart.SeriesDataTable dataSet in chartsListData.Item2)
               {
               int rowsPerChart = dataSet.XYValues.Count;
               maxRowsPerChartTable = Math.Max(maxRowsPerChartTable, rowsPerChart);

               // The X keys are sorted once per series, so each row's X value and its Y value come
               // from the same position in order.
               List<int> xIndexing = new List<int>(dataSet.XYValues.Keys);
               xIndexing.Sort();
               objectsIndexing.Add(xIndexing);
               }

            allChartsIndexing.Add(objectsIndexing);
            }

         // Each chart block takes 4 rows more than its longest series: 3 header rows plus 1 blank.
         // With a longest series of 256 X values, each block is 260 rows.
         int chartWidth = maxRowsPerChartTable + 4; // will be blank below the charts, so create space
         int chartHeight = 3; // How many columns it takes to fit a charts data - three are used per object table (two double arrays for x and y, plus 1 string/wrapper)
         // The first 5 rows hold the master header with the FOV name and Z/T. Chart blocks start
         // after them.
         int tableAreaRowTotal = numCharts * chartWidth + 5;
         int tableAreaColTotal = Math.Max(2, maxObsPerChart * chartHeight); // always reserve space for headers at upper left
         string[,] dataStr = new string[tableAreaRowTotal, tableAreaColTotal];

         // Build table
         for (int row = 0; row < tableAreaRowTotal; row++)
            {
            // For row 5 + k·chartWidth + m, this gives chart k and table row m-3. The three header
            // rows of each block get a negative tableRow and receive no data.
            int chartNumber = (row - 5) / chartWidth;    // which chart are we in
            int tableRow = row - chartNumber * chartWidth - (5 + 3); // which row of the table are we in

            for (int col = 0; col < tableAreaColTotal; col++)
               {
               dataStr[row, col] = string.Empty; // filler value

               // Write rows of the table first

               int tableIndex = col / chartHeight;          // which object table in the chart are we in
               // Each series takes three columns: sorted X values, their Y counts, and an empty
               // spacer column.
               if (col % chartHeight == 0)
                  {
                  if (chartNumber < numCharts && tableIndex >= 0 && tableIndex < chartsList[chartNumber].Item2.Count && tableRow >= 0 && tableRow < chartsList[chartNumber].Item2[tableIndex].XYValues.Count)
                     {
                     dataStr[row, col] = allChartsIndexing[chartNumber][tableIndex][tableRow].ToString();
                     }
                  }
               else if (col % chartHeight == 1)
                  {
                  if (chartNumber < numCharts && tableIndex >= 0 && tableIndex < chartsList[chartNumber].Item2.Count && tableRow >= 0 && tableRow < chartsList[chartNumber].Item2[tableIndex].XYValues.Count)
                     {
                     dataStr[row, col] = (chartsList[chartNumber].Item2[tableIndex].XYValues[allChartsIndexing[chartNumber][tableIndex][tableRow]]).ToString();
                     }
                  }
               }

            // Now the non-table sections

            if ((row % chartWidth) == 5)
               {
               // Row of chart titles
               dataStr[row, 0] = chartsList[chartNumber].Item1;
               }
            else if ((row % chartWidth) == 5 + 1)
               {
               // Row of series names in the chart
               for (int i = 0; i < chartsList[chartNumber].Item2.Count; i++)
                  {
                  dataStr[row, i * chartHeight] = chartsList[chartNumber].Item2[i].Name;
                  }
               }
            else if ((row % chartWidth) == 5 + 2)
               {
               // Row of X and Y for each series in the histogram
               for (int i = 0; i < chartsList[chartNumber].Item2.Count; i++)
                  {
                  dataStr[row, i * chartHeight] = "X";
                  dataStr[row, i * chartHeight + 1] = "Y";
                  }
               }
            }

         // Don't forget about the master header with the FOV's info!
         dataStr[0, 0] = "Object Histogram";
         dataStr[1, 0] = ((DravoNia.Modeling.ModelBase)TargetFOV).Name;
         dataStr[2, 0] = "Z:";
         dataStr[3, 0] = "T:";
         dataStr[2, 1] = Z.ToString();
         dataStr[3, 1] = T.ToString();

         return dataStr;
         }

      /// <summary>
      /// Extracts the data from charts as a Tuple, where the Item1 is the chart title, and Item2 is a list of data series, where Item1 is the name of the series, 
      /// and Item2, is a dictionary with keys corresponding to the X-coordinate, and values corresponding to the Y-coordinate.
      /// </summary>
      /// <returns></returns>
      public virtual List<Tuple<string, List<ObjectHistogramChart.SeriesDataTable>>> GetChartData()
         {
         List<Tuple<string, List<ObjectHistogramChart.SeriesDataTable>>> chartsData = new List<Tuple<string, List<ObjectHistogramChart.SeriesDataTable>>>();

         foreach (ObjectHistogramChart chart in charts)
            {
            chartsData.Add(new Tuple<string, List<ObjectHistogramChart.SeriesDataTable>>(chart.Title, chart.GetDataTable()));
            }

         return chartsData;
         }

      /// <summary>
      /// Called to update things after charts are added or removed.
      /// </summary>
      protected void UpdateAfterChartsChanged()
         {
         UpdateLegendContent();
         }
      
      /// <summary>
      /// Updates visibility of dependent components (settings window, zooming and legend).
      /// </summary>
      protected void UpdateVisibility()
         {
         if ((!Visible) 
            || (Width <= 0) 
            || (Height <= 0))
            {
            if (settingsView != null)
               {
               settingsView.Hide();
               }
            ZoomActive = false;
            }

         UpdateLegendVisibility();
         }

      /// <summary>
      /// Updates the legend visibility/location.
      /// </summary>
      protected void UpdateLegendVisibility()
         {
         if ((ShowLegend) && (Visible) && (Width > 0))
            {
            if (chartLegend == null)
               {
               chartLegend = new FloatingLegendWindow();
               UpdateLegendContent();


               // Show and position, because the window infrastructure makes life simpler if the window is visible first
               Form parentForm = FindForm();

               Point screenLoc = chartsPanel.PointToScreen(new Point(0, 0));

               chartLegend.Show();
               chartLegend.Left = screenLoc.X + chartsPanel.Width - scrollPlaceholder.Width - chartLegend.Width;
               chartLegend.Top = screenLoc.Y;


               WPFUtil.SetOwner(chartLegend, parentForm);
               List<object> linkedWindows = new List<object>() { parentForm, MainForm.Instance };
               chartLegend.PinWindow(this, linkedWindows);
               }
            else if (!chartLegend.IsVisible)
               {
               chartLegend.Show();
               }
            }
         else if ((chartLegend != null) && (chartLegend.IsVisible))
            {
            chartLegend.Hide();
            }
         }

      /// <summary>
      /// This should be called after channel mix changes, when the legend isn't null.
      /// </summary>
      protected void UpdateLegendContent()
         {
         if (chartLegend != null)
            {
            chartLegend.Legend.ClearChartData();

            if (charts.Count > 0)
               {
               List<Dundas.Charting.WinControl.Chart> dundasCharts = new List<Dundas.Charting.WinControl.Chart>();
               foreach (ObjectHistogramChart chart in charts)
                  {
                  dundasCharts.Add(chart.DundasChart);
                  }
               chartLegend.Legend.AddChartData(dundasCharts);
               }
            }
         }
   #endregion

   #region Event Handling
      /// <summary>
      /// Updates this class if a change in the current FOV is announced.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleActiveFOVChanged(object sender, EventArgs e)
         {
         FieldGallery gallery = sender as FieldGallery;
         RecognitionFrame rec = sender as RecognitionFrame;
         // Both the gallery and the frame raise this event. TargetFOV changes only when the active
         // FOV actually differs, which avoids needless rebuilds.
         if ((gallery != null) && (gallery.ActiveFov != this.TargetFOV))
            {
            TargetFOV = gallery.ActiveFov;
            }
         else if ((rec != null) && (rec.Gallery.ActiveFov != this.TargetFOV))
            {
            TargetFOV = rec.Gallery.ActiveFov;
            }
         }

      /// <summary>
      /// Handles the event of data selection and updates.
      /// </summary>
      /// <param name="sender">Who send the event?</param>
      /// <param name="selected">The list of selected objects.</param>
      /// <param name="deselected">The list of deselected objects.</param>
      protected void HandleSelectionChanged(object sender, IModel[] selected, IModel[] deselected)
         {
         if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant && MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame != this.FindForm())
            {
            // When the selection event arrives for a frame other than this one, deselections are
            // only stored, so this panel does not go blank while a frame switch is in progress.
            // They are applied at the next update for this frame.
            foreach (IModel d in deselected)
               {
               if (d is Feature && selectedFeatures.Contains(d))
                  {
                  delayedDeselectedFeatures.Add((Feature)d);
                  }
               }
            return;
            }
         else
            {
            // ActiveTrajectory may return null but if there is no SelectedObject of the FeatureType, the HasSelected should be false.
            ObjectTreeView tree = MainForm.Instance.SVCellObjectExplorer.OthersTreeView;

            Feature selection = tree.SelectedObject as Feature;
            // The target feature is cleared only when no Feature at all is selected. A selection
            // of other model types leaves it unchanged.
            if (selection != null || !tree.HasSelected(typeof(Feature)))
               {
               TargetFeature = selection;
               }

            List<Feature> addedFeatures = new List<Feature>();

            List<Feature> removedFeatures = new List<Feature>();
            // Deselections stored earlier are applied first, so that a feature deselected and then
            // reselected in this event ends up selected.
            foreach (Feature deselectedFeature in delayedDeselectedFeatures)
               {
               removedFeatures.Add(deselectedFeature);
               selectedFeatures.Remove(deselectedFeature);
               }
            delayedDeselectedFeatures.Clear();

            foreach (IModel selectedObj in selected)
               {
               Feature sel = selectedObj as Feature;
               if (sel != null && !selectedFeatures.Contains(sel))
                  {
                  if (!removedFeatures.Remove(sel))
                     {
                     addedFeatures.Add(sel);
                     }
                  selectedFeatures.Add(sel);
                  }
               }

            foreach (IModel deselectedObj in deselected)
               {
               Feature desel = deselectedObj as Feature;
               if (desel != null && selectedFeatures.Contains(desel))
                  {
                  removedFeatures.Add(desel);
                  selectedFeatures.Remove(desel);
                  }
               }

            // Selection lists are kept up to date even while hidden. Charts are updated only when
            // the control is visible, and otherwise are rebuilt when it is shown.
            if (this.Visible)
               {
               AddOrRemoveFeatures(addedFeatures, removedFeatures);
               LayoutCharts();
               }
            }
         }

      /// <summary>
      /// Updates the control when a model changes
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleModelChanged(object sender, EventArgs e)
         {
         RebuildAll();
         }

      /// <summary>
      /// Regenerates radial bands data when settings change
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleRadialBandSettingsChanged(object sender, EventArgs e)
         {
         if ((Visible) && (Mode == HistogramMode.RadialBand))
            {
            GenerateRadialBands();
            // This is always true here, because the outer condition already required band mode.
            if (Mode == HistogramMode.RadialBand)
               {
               RebuildCharts(); // Reasonable as long as there are few bands
               }
            }
         }

      /// <summary>
      /// Handles the change in selected channels.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleChannelChanged(object sender, EventArgs e)
         {
         // There are two channels lists - the set of all channels, and the set of selected channels
         List<int> allChannels = channelSelector.Set.GetAllChannelIndexes();
         List<int> selectedIndexes = null;

         switch (Grouping)
            {
            // Channel changes in object grouping add or remove whole charts, so the structure is
            // regenerated and laid out again.
            case HistogramGrouping.GroupByObject:
               {
               RegenerateChartStructure();
               LayoutCharts();
               break;
               }

            case HistogramGrouping.GroupByChannel:
               {
               selectedIndexes = channelSelector.Set.GetSelectedChannelIndexes();
               // After the selected channels are removed, allChannels holds only deselected
               // channels, whose lines are dropped from each object chart.
               foreach (int i in selectedIndexes)
                  {
                  allChannels.Remove(i);
                  }
               // allChannels has been updated so it now contains those channels we want to see removed

               object[] obs = GetAllSelectedObjects();
               foreach (object ob in obs)
                  {
                  if (indexedCharts.ContainsKey(ob))
                     {
                     ObjectHistogramChart obChart = indexedCharts[ob];

                     foreach (int channelIndex in allChannels)
                        {
                        Tuple<object, int> key = new Tuple<object, int>(ob, channelIndex);
                        obChart.RemoveLine(key);
                        }

                     // Lines for every selected channel are then added again. This assumes AddLine
                     // under an existing key does not duplicate the line, which depends on the
                     // chart.
                     FillObjectChart(obChart, ob); // Re-add handles GROUP_BY_CHANNEL and GROUP_BY_OBJECT
                     }
                  }

               break;
               }
            }

         UpdateAfterChartsChanged();
         }

      /// <summary>
      /// This handles mode changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleModeChanged(object sender, EventArgs e)
         {
         ToolStripComboBox modeControl = sender as ToolStripComboBox;
         if ((modeControl != null) && (modeControl.SelectedItem != null))
            {
            ToolStripMenuItem mode = modeControl.SelectedItem as ToolStripMenuItem;

            if ((mode != null) && (mode.Tag is HistogramMode))
               {
               Mode = (HistogramMode)mode.Tag;
               }
            }
         }

      /// <summary>
      /// Handles grouping changes based on menu selections.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleGroupingChanged(object sender, EventArgs e)
         {
         ToolStripComboBox groupingControl = sender as ToolStripComboBox;
         if ((groupingControl != null) && (groupingControl.SelectedItem != null))
            {
            ToolStripMenuItem grouping = groupingControl.SelectedItem as ToolStripMenuItem;

            if ((grouping != null) && (grouping.Tag is HistogramGrouping))
               {
               Grouping = (HistogramGrouping)grouping.Tag;
               }
            }
         }

      /// <summary>
      /// Handles clicks on the export button.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleExportDataButtonClicked(object sender, EventArgs e)
         {
         ToolStripButton exportButton = sender as ToolStripButton;
         if (exportButton != null)
            {
            ExportDataToExcel();
            }
         }

      /// <summary>
      /// Writes the export data to the workbook on the worker thread.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void HandleExportWorkerDoWork(object sender, DoWorkEventArgs e)
         {
         Tuple<string, List<string[,]>, List<string>, bool> argument = e.Argument as Tuple<string, List<string[,]>, List<string>, bool>;
         if (argument != null)
            {
            ExportUtility.ExportExcelWorkbook(argument.Item1, argument.Item2, argument.Item3, argument.Item4, true);
            }
         }

      /// <summary>
      /// Closes the progress window once the export has finished.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void HandleExportWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
         {
         // This runs on the UI thread after the worker ends, whether or not it succeeded, so the
         // busy flag is always cleared.
         progressWindow.Close();
         isExporting = false;
         }

      /// <summary>
      /// Handles clicks on the settings button.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void HandleSettingsButtonClicked(object sender, EventArgs e)
         {
         if (settingsView == null)
            {
            settingsView = new ObjectHistogramSettingsView();
            WPFUtil.SetOwner(settingsView, this.FindForm());
            ElementHost.EnableModelessKeyboardInterop(settingsView);
            settingsView.DataContext = settingsModel;
            }

         settingsView.Show();
         }

      /// <summary>
      /// Forces control unfocus.
      /// This is to prevent the control from getting a focus rectangle when the combo box closes, since the combobox is a custom drawn object (thanks .NET)
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void ForceControlUnFocus(object sender, EventArgs e)
         {
         // Focus moves to the next control, the focus-stealer widget, so the form repaints after
         // the custom-drawn combo box closes.
         this.SelectNextControl(this, forward: true, tabStopOnly: false, nested: true, wrap: true);
         }

      /// <summary>
      /// Updates visibility based on whether or not this control is on the visible tab (of a tab control).
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      public virtual void HandleControlTabChanged(object sender, EventArgs e)
         {
         UpdateVisibility();
         }
   #endregion

   #region Overrides
      /// <summary>
      /// Overridden to move window elements around on size changes.
      /// </summary>
      /// <param name="e">Ignored.</param>
      protected override void OnSizeChanged(EventArgs e)
         {
         base.OnSizeChanged(e);
         LayoutCharts();
         UpdateVisibility();
         }

      protected override void OnVisibleChanged(EventArgs e)
         {
         base.OnVisibleChanged(e);
         // Becoming visible triggers a full rebuild, after catching up on any Z/T change made by
         // the guide while the control was hidden.
         if (Visible && IsHandleCreated)
            {
            if (guide != null)
               {
               // We might not be synced to our guide (if it moved while we weren't looking!)
               if ((Z != guide.Z) || (T != guide.T))
                  {
                  Z = guide.Z;
                  T = guide.T;
                  }
               }

            RebuildAll();
            }
         UpdateVisibility();
         }

      protected void HandleSynchronizedChanged(object sender, EventArgs e)
         {
         if (settingsModel.Synchronized)
            {
            ObjectHistogramChart chart = sender as ObjectHistogramChart;
            if (chart != null)
               {
               sharedZoomLowerX = chart.ZoomLowerX;
               sharedZoomUpperX = chart.ZoomUpperX;
               sharedXScaleType = chart.XScaleType;
               sharedYScaleType = chart.YScaleType;
               }

            SynchronizeCharts();
            }
         else
            {
            DeSynchronizeCharts();
            }

         }

      protected void HandleScaleChanged(object sender, EventArgs e)
         {
         // When chart zoom changes, update shared scale and zoom level

         ObjectHistogramChart chart = sender as ObjectHistogramChart;
         // Outside synchronisation, a chart's zoom stays local and the shared values are left
         // untouched.
         if ((chart != null) && settingsModel.Synchronized) // Only update shared area if synchronized
            {
            sharedZoomLowerX = chart.ZoomLowerX;
            sharedZoomUpperX = chart.ZoomUpperX;
            sharedXScaleType = chart.XScaleType;
            sharedYScaleType = chart.YScaleType;

            SynchronizeCharts(sender);
            }

         }

      #endregion // Overrides

   #region Projects
      /// <summary>
      /// Gets and sets the guide object for this control. The guide object determines when this control updates. Setting it to null will
      /// un-subscribe this object from the old guide (if any) and enable manual updates.
      /// </summary>
      public IFrameCursor Guide
         {
         get
            {
            return guide;
            }
         set
            {
            if (guide != value)
               {
               guide = value;
               if (guide != null)
                  {
                  // The setter registers with the new guide but never removes itself from the old
                  // one.
                  guide.Add(this, SyncPriority.Gui);
                  }
               }
            }
         }

      public void Sync(FrameDims dims, SeekContext context)
         {
         // Only time seeks are handled. Both Z and T are copied from the guide, and rebuilding is
         // skipped when nothing changed or the control is hidden.
         if ((context == SeekContext.Time) && (guide != null))
            {
            if ((Z != guide.Z) || (T != guide.T))
               {
               Z = guide.Z;
               T = guide.T;
               if (Visible)
                  {
                  if (Mode == HistogramMode.RadialBand)
                     {
                     GenerateRadialBands();
                     }
                  RebuildCharts();
                  }
               }
            }
         }
      #endregion // Projects

   #region ICornerChart Members
      /// <summary>
      /// Whether or not this control has a legend.
      /// </summary>
      public bool HasLegend
         {
         get
            {
            return true;
            }
         }

      /// <summary>
      /// Gets or sets whether or not the legend should be visible.
      /// </summary>
      /// <remarks>A ProductNotLicensedException should NEVER occur for this property. If the legend cannot be shown because
      /// the user doesn't have a license for it, no exception is thrown and no legend is shown, but the value of the
      /// property is the same.</remarks>
      public bool ShowLegend
         {
         get
            {
            return showLegend;
            }
         set
            {
            if (showLegend != value)
               {
               showLegend = value;
               UpdateLegendVisibility();
               }
            }
         }

      /// <summary>
      /// Is zooming supported?
      /// </summary>
      public bool CanZoom
         {
         get
            {
            return true;
            }
         }

      /// <summary>
      /// Gets or sets whether or not zooming is active.
      /// </summary>
      public bool ZoomActive
         {
         get
            {
            return zoomActive;
            }
         set
            {
            if (zoomActive != value)
               {
               zoomActive = value;
               if ((charts != null) && (charts.Count > 0))
                  {
                  foreach (ObjectHistogramChart chart in charts)
                     {
                     chart.ZoomActive = value;
                     }
                  }
               }
            }
         }

      /// <summary>
      /// Is resetting the zoom level supported?
      /// </summary>
      public bool CanResetZoom
         {
         get
            {
            return true;
            }
         }

      /// <summary>
      /// Resets the zoom level.
      /// </summary>
      public void ResetZoom()
         {
         ResetAllZoom();
         }

      /// <summary>
      /// Does this control support copying to the clipboard?
      /// </summary>
      public bool CanCopyChart
         {
         get
            {
            return true;
            }
         }

      /// <summary>
      /// Copies the chart to the clipboard.
      /// </summary>
      public void CopyChart()
         {
         Clipboard.SetDataObject(CaptureImage(), true);
         }

      /// <summary>
      /// Does this control support copying data to the clipboard?
      /// </summary>
      public bool CanCopyData
         {
         get
            {
            return true;
            }
         }

      /// <summary>
      /// Copies data to the clipboard.
      /// </summary>
      public void CopyData()
         {
         CopyDataToClipboard();
         }

      /// <summary>
      /// Is saving to an image supported?
      /// </summary>
      public bool CanExportChart
         {
         get
            {
            return false;
            }
         }

      /// <summary>
      /// Saving the chart to an image is not supported.
      /// </summary>
      public void ExportChart()
         {
         }

      /// <summary>
      /// Are we capable of exporting data?
      /// </summary>
      public bool CanExportData
         {
         get
            {
            // Export is offered only while no export worker is running.
            return !isExporting;
            }
         }

      /// <summary>
      /// Exports data.
      /// </summary>
      public void ExportData()
         {
         ExportDataToExcel();
         }
      #endregion // ICornerChart Members

   #region Misc. Nonessentials
      /// <summary>
      /// Stores the data of a radial band.
      /// </summary>
      protected class RadialBand
         {
         public int Index
            {
            get
               {
               return index;
               }
            set
               {
               if (index != value)
                  {
                  index = value;
                  }
               }
            }

         public string Name
            {
            get
               {
               return name;
               }
            set
               {
               if (name != value)
                  {
                  name = value;
                  }
               }
            }

         public Color Color
            {
            get
               {
               return color;
               }
            set
               {
               if (color != value)
                  {
                  color = value;
                  }
               }
            }

         public Dictionary<int, PixelStats> Stats
            {
            get
               {
               return stats;
               }
            set
               {
               if (stats != value)
                  {
                  stats = value;
                  }
               }
            }

         public Dictionary<int, PixelStats> WholeObjectStats
            {
            get
               {
               return wholeObjectStats;
               }
            set
               {
               if (wholeObjectStats != value)
                  {
                  wholeObjectStats = value;
                  }
               }
            }


         /// <summary>
         /// An index of -1 and an empty name mark a band for which no channel produced pixels.
         /// </summary>
         protected int index = -1;
         protected string name = string.Empty;
         protected Color color = Color.White;
         protected Dictionary<int, PixelStats> stats = new Dictionary<int, PixelStats>();
         protected Dictionary<int, PixelStats> wholeObjectStats = new Dictionary<int, PixelStats>();

         public RadialBand()
            {
            }
         }
      
      /// <summary>
      /// The mode in which the histogram is displayed.
      /// </summary>
      public enum HistogramMode
          {
         /// <summary>
         /// Displays histogram lines for each selected object.
         /// </summary>
         WholeObject = 0,

         /// <summary>
         /// Displays histogram lines for each radial band for the selected object.
         /// </summary>
         RadialBand = 1,
         }

      /// <summary>
      /// A grouping mode determines how the selected Channel or Objects are grouped into charts. If GroupByObject is selected,
      /// a chart will be created for each channel selected, and it will include a line for each selected object. If GroupByChannel
      /// is selected, a chart will be created for each object selected, and it will include a line for each selected channel.
      /// </summary>
      public enum HistogramGrouping
         {
         /// <summary>
         /// One chart per channel, with a line for each selected object.
         /// </summary>
         GroupByObject = 0,

         /// <summary>
         /// One chart per object, with a line for each selected channel.
         /// </summary>
         GroupByChannel = 1,
         }

      private BackgroundWorker exportWorker;
      private System.Windows.Window progressWindow;
      private bool isExporting = false;
      #endregion // Misc. Nonessentials
   }
}
