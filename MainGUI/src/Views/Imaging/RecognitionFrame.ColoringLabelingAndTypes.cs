/*
 * Part of the recognition frame form: it turns pointer hover over objects and tracks into
 * status-bar text, and holds the frame's state for object coloring, labeling and the label-manager
 * panel. Hover handlers build text from DataManager measures for the active channel and mask, or
 * from a track's label template or frame range, and pass it to WriteOverlayStatus and
 * WriteTrackStatus. The coloring setters all go through SetObjectColoring, which keeps the mode
 * field, the enabled flag, the toolbar toggle and the gallery's ObjectsController in step. The two
 * ObjectColoringControl panels are created lazily and send user edits back through their
 * ColorSettingChanged handlers. Labeling switches the decision label managers of the fields in
 * FList and shows one shared label-manager control in the main form's object explorer. A nested
 * configurator saves toolbar and side-content settings, and nested enums, a struct and delegates
 * support the frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        #region Properties

        /// <summary>
        /// Handles the overlay's FeatureEnter event by updating the references of the statusbar panels
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The pointer event arguments.</param>
        private void HandleObjectEnter( Object sender, PointerEventArgs e )
        {
            // Any exception raised while building the hover text goes to Msg.Debug and is not
            // rethrown, so a failed lookup leaves the status bar as it was.
            try
            {
                Feature feature = null;
                if ( sender is FeatureOverlay2 )
                {
                    feature = ( ( FeatureOverlay2 )sender ).Feature;

                    // The list of hover measures is built only once, on the first object hover,
                    // and then reused until mouseoverMeasures is cleared elsewhere.
                    if ( feature != null && ArrayUtil.IsNullOrEmpty( mouseoverMeasures ) )
                    {
                        List<string> measures = new List<string>();
                        // Area and mean-intensity measure names are gathered by name pattern, and
                        // the names keep this order. Later code reads values by the same index j
                        // into this array.
                        measures.AddRange( DataManager.Instance.GetAllMeasures( ".*_Area" ) );
                        measures.AddRange( DataManager.Instance.GetAllMeasures( ".*_MeanIntensity" ) );
                        mouseoverMeasures = measures.ToArray();
                    }
                }
                else if ( sender is TrackView )
                {
                    // Track branch: for a labelled track it shows the label of the trajectory
                    // point at the current frame T. Otherwise it shows the track's frame range.
                    // Both cases return before the measure text below is built.
                    feature = ( ( TrackView )sender ).Feature;
                    var loctailFeature = feature.GetTrajectoryPointAt( T );
                    var head = feature.TrajectoryHead;
                    // The frame-range branch runs whenever this test fails, including when the
                    // head has a label template but no trajectory point exists at frame T.
                    if ( head.Tags["Label Template"] is LabelTemplateEx && loctailFeature != null )
                    {
                        var labelTemplateEx = head.Tags["Label Template"] as LabelTemplateEx;
                        DataManager.PreventLookupNextAccess();
                        // The measure value is used as an index into the template's labels. For
                        // example, a value of 2.0 selects Labels[2]. A NaN value skips the return,
                        // so the code falls through to the generic measure text below.
                        var val = DataManager.Instance.GetValue( labelTemplateEx.MeasureName, loctailFeature );
                        if ( !double.IsNaN( val ) )
                        {
                            WriteTrackStatus( head.Name );
                            WriteOverlayStatus( string.Format( "{0} = {1:F}", labelTemplateEx.MeasureName, ((ObjectLabel)labelTemplateEx.Labels[( int )val]).Name ), head.Name );
                            return;
                        }
                    }
                    else
                    {
                        // By default the range is the frame of the trajectory head and the frame
                        // of its last point with XY. The integer tags StartFrame and EndFrame
                        // override either end when present.
                        int start = ( int )head.Location.T;
                        int end = ( int )head.TrajectoryTailWithXY.Location.T;
                        if ( head.Tags["StartFrame"] is int )
                        {
                            start = ( int )head.Tags["StartFrame"];
                        }
                        if ( head.Tags["EndFrame"] is int )
                        {
                            end = ( int )head.Tags["EndFrame"];
                        }
                        WriteTrackStatus( head.Name );
                        WriteOverlayStatus( string.Format( "Start: {0}  End: {1}", start, end ), head.Name );
                        return;
                    }
                }

                // With no feature, for example when the sender is neither kind of view, both
                // status areas are cleared.
                if ( feature == null )
                {
                    WriteTrackStatus( "" );
                    WriteOverlayStatus( "", "" );
                    return;
                }

                StringBuilder mouseoverMeasureValString = new StringBuilder();
                if ( !ArrayUtil.IsNullOrEmpty( mouseoverMeasures ) )
                {
                    // A value of -1 means no active channel or mask. With no channel, no mask is
                    // looked up, so no measure text is shown.
                    int cIndex = viewer.ActiveChannelIndex;
                    int mIndex = viewer.ActiveMaskIndex;

                    string selMaskName = null;
                    if ( cIndex != -1 )
                    {
                        // Mask choice, in order: the active mask, then the mask whose ID equals
                        // the field's Primary Mask tag, then the first non-null mask that
                        // ImagingUtility returns for the active channel.
                        if ( mIndex != -1 )
                        {
                            selMaskName = ActiveFov.Masks[mIndex].Name;
                        }
                        else if ( ActiveFov.Tags.Contains( "Primary Mask" ) )
                        {
                            Guid id = ( Guid )ActiveFov.Tags["Primary Mask"];
                            foreach ( var m in ActiveFov.Masks )
                            {
                                if ( m.ID.Equals( id ) )
                                {
                                    selMaskName = m.Name;
                                    break;
                                }
                            }
                        }
                        if ( selMaskName == null )
                        {
                            foreach ( var m in ImagingUtility.GetMasks( ActiveFov, cIndex ) )
                            {
                                if ( m != null )
                                {
                                    selMaskName = m.Name;
                                    break;
                                }
                            }
                        }
                    }
                    if ( selMaskName != null )
                    {
                        string selChnlName = ActiveFov.Channels[cIndex].Name;
                        double[] vals = null;
                        List<string> measures = null;
                        List<double> values = null;

                        for ( int j = 0; j < mouseoverMeasures.Length; j++ )
                        {
                            string measure = mouseoverMeasures[j];
                            // Only measures named with the prefix "channel-mask" for the selected
                            // channel and mask are shown. For example, with channel C1 and mask
                            // M1, "C1-M1_Area" matches and "C2-M1_Area" does not.
                            if ( measure.StartsWith( selChnlName + "-" + selMaskName ) )
                            {
                                if ( vals == null )
                                {
                                    // All hover measures are fetched together in one GetValues
                                    // call, and only when the first matching name is found, so
                                    // nothing is fetched if none match. vals[j] lines up with
                                    // mouseoverMeasures[j].
                                    vals = DataManager.Instance.GetValues( mouseoverMeasures, feature );
                                }
                                if ( !double.IsNaN( vals[j] ) )
                                {
                                    if ( measures == null )
                                    {
                                        measures = new List<string>();
                                        values = new List<double>();
                                    }
                                    // Only the text after the last underscore is shown, so
                                    // "C1-M1_MeanIntensity" appears as "MeanIntensity". NaN values
                                    // are dropped.
                                    measures.Add( measure.Substring( measure.LastIndexOf( '_' ) + 1 ) );
                                    values.Add( vals[j] );
                                }
                            }
                        }
                        // The pairs are joined with ", " in fixed-point format, for example "Area:
                        // 120.00, MeanIntensity: 35.40". The feature's name goes to the right
                        // status panel.
                        if ( measures != null && measures.Count > 0 )
                        {
                            for ( int j = 0; j < measures.Count; j++ )
                            {
                                if ( j > 0 )
                                {
                                    mouseoverMeasureValString.Append( ", " );
                                }
                                mouseoverMeasureValString.AppendFormat( "{0}: {1:F}", measures[j], values[j] );
                            }
                        }
                    }
                }
                WriteOverlayStatus( mouseoverMeasureValString.ToString(), feature.Name );
            }
            catch ( Exception ex )
            {
                Msg.Debug( ex );
            }
        }

        /// <summary>
        /// Leaving an object or track clears both the track status and the overlay status panels.
        /// </summary>
        private void HandleObjectLeave( Object sender, PointerEventArgs e )
        {
            WriteTrackStatus( "" );
            WriteOverlayStatus( "", "" );
        }

        /// <summary>
        /// The frame text goes to the main form's left status panel and the app text to its right
        /// status panel.
        /// </summary>
        private void WriteOverlayStatus( string frameText, string appText )
        {
            MainForm.Instance.LeftStatusPanelText = frameText;
            MainForm.Instance.RightStatusPanel.Text = appText;
        }
        private void WriteTrackStatus( string trackText )
        {
            TrackStatusText = trackText;
        }

        #region feature coloring, labeling, and label building properties/methods

        /// <summary>
        /// Setting the same value does nothing. A new value is passed to the gallery's objects
        /// controller, which is then updated and refreshed so the coloring shows at once.
        /// </summary>
        public FeatureColoringMode FeatureColoring
        {
            get
            {
                return featureColoring;
            }
            set
            {
                if ( featureColoring == value )
                {
                    return;
                }
                featureColoring = value;

                if ( gallery.ObjectsController != null )
                {
                    gallery.ObjectsController.FeatureColoring = value;
                }

                if ( Gallery != null )
                {
                    if ( gallery.ObjectsController != null )
                    {
                        gallery.ObjectsController.Update();
                        gallery.ObjectsController.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// The flag is stored even when FList is null or empty. Each field that has a decision
        /// label manager gets AllowAdd set to match it.
        /// </summary>
        public bool EnableLabeling
        {
            get
            {
                return enableLabeling;
            }
            set
            {
                enableLabeling = value;                
                if ( FList != null && FList.Fields.Count > 0 )
                {
                    foreach ( var fv in FList.Fields )
                    {
                        var dlblMgr = DataManager.Instance.GetDecisionLabelManager( fv );
                        if ( dlblMgr != null )
                        {
                            dlblMgr.AllowAdd = enableLabeling;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Changing the type asks for confirmation when any field already holds labels of a
        /// different type. The first such field's type appears in the dialog title.
        /// </summary>
        public LabelingType LabelingType
        {
            get
            {
                return labelingType;
            }
            set
            {
                if ( labelingType != value )
                {
                    bool warningNeeded = false;
                    string exstLabelingType = string.Empty; ;
                    foreach ( var fld in FList.Fields )
                    {
                        var labelMgr = DataManager.Instance.GetDecisionLabelManager( fld );
                        if ( labelMgr != null && labelMgr.LabelTable.Count > 0 && labelMgr.Type != value )
                        {
                            warningNeeded = true;
                            exstLabelingType = labelMgr.Type.ToString();
                            break;
                        }
                    }
                    bool proceed = true;
                    if ( warningNeeded )
                    {
                        if ( MessageBox.Show(
                            "Existing labeling information will be lost.\n\nWould you like to continue?",
                            "Warning: Switching labeling type from " + exstLabelingType + " to " + value.ToString(),
                            MessageBoxButtons.YesNo ) == DialogResult.No )
                        {
                            proceed = false;
                        }
                    }

                    if ( proceed ) //switch labeling type on a per field basis
                    {
                        // On confirmation, each field's decision label manager is removed and then
                        // requested again, and the new type is set on the manager that comes back.
                        // This is the "existing labeling information will be lost" step.
                        labelingType = value;
                        foreach ( var fld in FList.Fields )
                        {
                            DataManager.Instance.RemoveDecisionLabelManager( fld );
                            var labelMgr = DataManager.Instance.GetDecisionLabelManager( fld );
                            labelMgr.Type = value;
                        }
                    }
                    else //restore original toool bar item
                    {
                        // On refusal the type field stays unchanged, and the PerformLabeling
                        // submenu entry whose text matches the current type is checked again. The
                        // text-to-type mapping is Object Labeling, Track Point Labeling and
                        // Trajectory Labeling.
                        var item = ToolBarAndMenuManager.Instance.GetBarItem( "MiningToolBar", "PerformLabeling" )as ButtonItem;
                        if ( item != null )
                        {
                            string index = string.Empty;
                            if ( labelingType == LabelingType.Object )
                            {
                                index = "Object Labeling";
                            }
                            else if ( labelingType == LabelingType.TrackPoint )
                            {
                                index = "Track Point Labeling";
                            }
                            else if ( labelingType == LabelingType.Track )
                            {
                                index = "Trajectory Labeling";
                            }
                            foreach ( ButtonItem subItem in item.SubItems )
                            {
                                if ( subItem.Text.Equals( index ) )
                                {
                                    subItem.Checked = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public MiningLabelMgr LabelMgr
        {
            get
            {
                return labelMgrControl;
            }
        }

        /// <summary>
        /// Only values above 1 are stored. A value of 1, 0 or a negative number is ignored without
        /// any message, and the previous depth stays.
        /// </summary>
        public int MaxDecisionTreeDepth
        {
            get
            {
                return maxDecisionTreeDepth;
            }
            set
            {
                if ( value > 1 )
                {                    
                    maxDecisionTreeDepth = value;
                }
            }
        }

        /// <summary>
        /// The state is kept in the toolbar toggle item, not in a field. The setter writes to the
        /// toolbar only when the value differs from the current state.
        /// </summary>
        public bool TogglePerformLabelingSelected
        {
            get
            {
                return ToolBarAndMenuManager.Instance.GetToolBarToggleItemState( "MiningToolBar", "PerformLabeling" );
            }
            set
            {
                if ( TogglePerformLabelingSelected != value )
                {
                    ToolBarAndMenuManager.Instance.SetToolBarToggleItemState( "MiningToolBar", "PerformLabeling", value );
                }
            }
        }
        #endregion label building properties/methods

        #region Object Coloring public properties/methods
        /// <summary>
        /// Get/sets the object coloring based on pre-defined profiles.
        /// </summary>
        public bool EnableObjectColoring
        {
            get
            {
                return enableObjectColoring;
            }
            set
            {
                // Only the enabled flag changes. The current coloring mode is passed along
                // unchanged.
                SetObjectColoring( objectColoringMode, value );
            }
        }

        /// <summary>
        /// Gets/sets the coloring mode, which is one of None(disabled) or Color By Label
        /// </summary>
        public ObjectColoringMode ObjectColoringMode
        {
            get
            {
                return objectColoringMode;
            }
            set
            {
                // Only the mode changes. The current enabled flag is passed along unchanged.
                SetObjectColoring( value, enableObjectColoring );
            }
        }

        /// <summary>
        /// Single path for changing object coloring. It updates the mode and the enabled flag,
        /// syncs the ToggleObjectColoring button, and reconfigures the gallery display.
        /// </summary>
        public void SetObjectColoring( ObjectColoringMode mode, bool enabled )
        {
            // Passing None never stores None as the mode. With enabled true it means "turn
            // coloring off and keep the current mode", and with enabled false it does nothing.
            if ( mode == ObjectColoringMode.None )
            {
                if ( enabled )
                {
                    mode = objectColoringMode;
                    enabled = false;
                }
                else
                {
                    return; //do nothing
                }
            }
            // Same mode and same flag: no work. Same mode with a different flag falls through to
            // the enable and display update below.
            if ( mode == objectColoringMode )
            {
                if ( enableObjectColoring == enabled )
                {
                    return; //if object coloring mode is unchanged
                }
            }
            else
            {
                objectColoringMode = mode;
                UpdateObjectColoringIcons();
                // For a new mode, the coloring panels are shown only when coloring goes from off
                // to on. For example, switching from ByFov (off) to BySubset with enabled true
                // shows them.
                if ( enabled && !enableObjectColoring )
                {
                    ShowLabelColoringControls( mode );
                }
            }
            enableObjectColoring = enabled;

            var butt = ToolBarAndMenuManager.Instance.GetBarItem( Bars, "ToggleObjectColoring" ) as ButtonItem;
            if ( butt != null && butt.Checked != enabled )
            {
                butt.Checked = enabled;
            }

            updateObjectColoringDisplay( mode, enabled );
        }

        private void updateObjectColoringDisplay( ObjectColoringMode mode, bool enabled )
        {
            // All changes are made between BeginConfig and EndConfig. EndConfig receives the
            // frame's ShowObjectBoundary setting. Modes other than ByFov and BySubset change
            // nothing here.
            var objController = gallery.ObjectsController;
            objController.BeginConfig();
            if ( mode == ObjectColoringMode.ByFov )
            {
                // ByFov coloring turns label coloring off. BySubset turns FOV coloring off. So
                // only one of the two is active at a time.
                objController.EnableLabels = false;
                objController.ColorByFov = enabled;

                //initialize FvColor every time, since colorByFOVControl is created only once during initialization
                //we need to load the current color from colorbyFOVControl. 
                if ( enabled )
                {
                    objController.FovColors = colorByFOVControl.Settings;
                }
            }
            else if ( mode == ObjectColoringMode.BySubset )
            {
                objController.ColorByFov = false;
                objController.EnableLabels = enabled;
            }
            objController.EndConfig( ShowObjectBoundary );
        }

        /// <summary>
        /// Exposes control containing a map of views and colors
        /// </summary>
        public ObjectColoringControl ColorByFOVControl
        {
            get
            {
                return colorByFOVControl;
            }
        }

        /// <summary>
        /// Exposes control containing a map of labels and colors
        /// </summary>
        public ObjectColoringControl ColorBySubsetControl
        {
            get
            {
                return colorBySubsetControl;
            }
        }
        #endregion

        #region handling of overrides of Control methods
        protected override void OnDragEnter( DragEventArgs e )
        {
            if ( e.Data.GetDataPresent( "SVCell Objects" ) )
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                base.OnDragEnter( e );
            }
        }

        /// <summary>
        /// Only calls the base drop handling. OnDragEnter accepts "SVCell Objects" data as a copy.
        /// </summary>
        protected override void OnDragDrop( DragEventArgs e )
        {
            base.OnDragDrop( e );
        }
        #endregion

        /// <summary>
        /// Shows the label manager without adding another SelectionChanged subscription when the
        /// control already exists.
        /// </summary>
        public MiningLabelMgr ShowLabelManagerControl( LabelTemplate tmpl )
        {
            return ShowLabelManagerControl( tmpl, false );
        }

        /// <summary>
        /// Only has an effect when a tracks controller exists. In that case it sets the labeling
        /// type field to Track directly, whatever the mode value is, so the confirmation in the
        /// LabelingType setter is not shown.
        /// </summary>
        public void SetTrackEditingMode( bool mode )
        {
            if ( gallery.TracksController != null )
            {
                gallery.TracksController.EnableTrackEditing = mode;
                labelingType = LabelingType.Track;
            }
        }
        /// <summary>
        /// Creates the shared label-manager control on first use, loads a template into it, and
        /// shows it in the main form's object explorer. It returns null when there is no main form.
        /// </summary>
        protected MiningLabelMgr ShowLabelManagerControl( LabelTemplate tmpl, bool addHandler )
        {
            bool newLabelMgr = false;
            
            if ( labelMgrControl == null )
            {
                // The kind of control is chosen only at creation. A tracking-state template
                // creates a TrackingStateLabelMgr. Templates passed later reuse the existing
                // control, whatever its kind.
                if ( tmpl is TrackingStateLabelTemplate )
                {
                    labelMgrControl = new TrackingStateLabelMgr( true );
                }
                else
                {
                    labelMgrControl = new MiningLabelMgr( true );
                }
                labelMgrControl.LabelDataGridView.SelectionChanged += new EventHandler( HandleSelectedLabelChanged );
                newLabelMgr = true;
            }
            // A new control is subscribed once above. Each later call with addHandler true on an
            // existing control adds one more SelectionChanged subscription.
            if ( addHandler && !newLabelMgr )
            {
                labelMgrControl.LabelDataGridView.SelectionChanged += new EventHandler( HandleSelectedLabelChanged );
            }
            if ( tmpl != null )
            {
                // The control receives the clone, not the caller's template object.
                var newtmpl = tmpl.Clone() as LabelTemplate;
                labelMgrControl.Template = newtmpl;
            }
            else
            {
                // With no template given, an empty control takes a clone of the first label
                // template found among the fields' decision label managers. A control that already
                // has labels keeps its template.
                if ( labelMgrControl.Template.Count == 0 )
                {
                    foreach ( var fov in FList.Fields )
                    {
                        var labelMgr = DataManager.Instance.GetDecisionLabelManager( fov );
                        if ( labelMgr != null && labelMgr.LabelTmpl != null )
                        {
                            var newtmpl = labelMgr.LabelTmpl.Clone() as LabelTemplate;
                            labelMgrControl.Template = newtmpl;
                            break;
                        }
                    }
                }
            }

            if ( MainForm.Instance == null )
            {
                return null;
            }

            // A new control, or a tab owned by another frame, is displayed again under "Labels".
            // Otherwise the Controls tab is selected and the control is switched to, or displayed
            // if the explorer no longer holds it.
            if ( newLabelMgr || !MainForm.Instance.SVCellObjectExplorer.CheckControlTabOwnership( this ) )
            {
                MainForm.Instance.SVCellObjectExplorer.DisplayControl( this, labelMgrControl, "Labels", Properties.Resources.Labeling );
            }
            else
            {
                MainForm.Instance.SVCellObjectExplorer.SwitchBottomTabControl( "Controls" );
                if ( MainForm.Instance.SVCellObjectExplorer.ContainsControl( labelMgrControl ) )
                {
                    MainForm.Instance.SVCellObjectExplorer.SwitchControl( this, labelMgrControl );
                }
                else
                {
                    MainForm.Instance.SVCellObjectExplorer.DisplayControl( this, labelMgrControl, "Labels", Properties.Resources.Labeling );
                }
            }

            return labelMgrControl;
        }

        private void InitColoringControls()
        {
            // Takes a snapshot of the gallery items as models. The FOV coloring panel builds its
            // rows from this snapshot only when it is first created.
            IModel[] models = new IModel[gallery.ItemCount];
            Array.Copy( gallery.Items.ToArray(), models, models.Length );

            // Each panel is created and subscribed only once. Later calls keep the existing
            // instances and their settings.
            if ( colorByFOVControl == null )
            {
                colorByFOVControl = new ObjectColoringControl();
                colorByFOVControl.ReverseColorOrder = true;
                colorByFOVControl.Initialize( models );
                colorByFOVControl.ColorSettingChanged += HandleColorByFovSettingsChanged;
            }

            if ( colorBySubsetControl == null )
            {
                colorBySubsetControl = new ObjectColoringControl();
                // The subset panel starts with no models. Rows are added later through
                // addColorBySubset.
                colorBySubsetControl.Initialize( new IModel[0] );
                colorBySubsetControl.ColorSettingChanged += HandleColorBySubsetSettingsChanged;
            }
        }
        protected void ShowLabelColoringControls( ObjectColoringMode mode )
        {
            if ( MainForm.Instance == null )
            {
                return;
            }

            InitColoringControls();

            // When this frame already owns the explorer tab and the subset panel is in it, it is
            // only brought to the front.
            if ( MainForm.Instance.SVCellObjectExplorer.CheckControlTabOwnership( this ) && MainForm.Instance.SVCellObjectExplorer.ContainsControl( colorBySubsetControl ) )
            {
                MainForm.Instance.SVCellObjectExplorer.SwitchControl( this, colorBySubsetControl );
                return;
            }

            // Only the subset panel is displayed here, under "Color By Subset". It is switched to
            // only in BySubset mode.
            MainForm.Instance.SVCellObjectExplorer.DisplayControls( this, new Control[] { colorBySubsetControl }, new string[] { "Color By Subset" }, null );

            if ( mode == ObjectColoringMode.BySubset )
            {
                MainForm.Instance.SVCellObjectExplorer.SwitchControl( this, colorBySubsetControl );
            }
        }

        /// <summary>
        /// Runs for edits in the FOV panel but is ignored unless the mode is ByFov. The entry key
        /// must be a Field and the value FeatureOverlaySettings, or nothing changes.
        /// </summary>
        public void HandleColorByFovSettingsChanged( object sender, DictionaryEntry objAndSetting )
        {
            if ( objectColoringMode != ObjectColoringMode.ByFov )
            {
                return;
            }

            Field fov = objAndSetting.Key as Field;
            FeatureOverlaySettings setting = objAndSetting.Value as FeatureOverlaySettings;

            if ( fov == null || setting == null )
            {
                return;
            }

            // Stores the per-field setting in the controller's map and commits it, without the
            // Begin/EndConfig pair used in updateObjectColoringDisplay.
            gallery.ObjectsController.FovColors[fov] = setting;
            gallery.ObjectsController.CommitConfig();
        }

        /// <summary>
        /// Ignored unless the mode is BySubset. The key must be a Subset. The value is cast
        /// directly, so a value of another type throws.
        /// </summary>
        public void HandleColorBySubsetSettingsChanged( object sender, DictionaryEntry objAndSetting )
        {
            if ( objectColoringMode != ObjectColoringMode.BySubset )
            {
                return;
            }

            Subset subset = objAndSetting.Key as Subset;
            if ( subset == null )
            {
                return;
            }
            FeatureOverlaySettings col = ( FeatureOverlaySettings )objAndSetting.Value;

            var mgr = DataManager.Instance.GetLabelManager( ActiveFov );
            if ( mgr == null )
            {
                return;
            }
            // Only the first label in the active field's label table whose name equals the
            // subset's name is recoloured.
            foreach ( ObjectLabel label in mgr.LabelTable.Values )
            {
                if ( label.Name == subset.Name )
                {
                    // Opacity becomes the alpha value, for example 0.5 × 254 = 127. A deactivated
                    // setting sets Color.Empty.
                    label.Color = col.Activated ? Color.FromArgb( ( int )( col.FillColorOpacity * 254f ), col.FillColor ) : Color.Empty;

                    break;
                }
            }
            gallery.ObjectsController.CommitConfig();
        }

        /// <summary>
        /// Keeps the objects controller's active label equal to the row selected in the label
        /// manager, so new labels use that selection.
        /// </summary>
        private void HandleSelectedLabelChanged( Object sender, EventArgs e )
        {
            if ( labelMgrControl != null )
            {
                gallery.ObjectsController.ActiveLabel = labelMgrControl.SelectedLabel;
            }
        }

        /// <summary>
        /// Turns labeling on or off for both the objects and tracks controllers. Turning it off
        /// only refreshes the view.
        /// </summary>
        public void SetLabelingMode( bool enable )
        {
            this.EnableLabeling = enable;

            if ( gallery.ObjectsController != null )
            {
                gallery.ObjectsController.EnableObjLabeling = enable;
            }

            if ( gallery.TracksController != null )
            {
                gallery.TracksController.EnableObjLabeling = enable;
                if ( enable )
                {
                    // While labeling, tracks are shown with a visible length of 1.
                    gallery.TracksController.VisibleTrackLength = 1;
                }
            }

            if ( !enable )
            {
                ( ( IView )this ).UpdateView();
                return;
            }

            ShowObjectBoundary = true;
            // Enabling shows the label manager before the update block, so the active label is
            // taken from its selection. ObjectLabel.None is used if no control exists.
            ShowLabelManagerControl( null );
            BeginUpdate();
            try
            {
                gallery.ObjectsController.ActiveLabel = labelMgrControl == null ? ObjectLabel.None : labelMgrControl.SelectedLabel;
                ShowObjectBoundary = true;
            }
            finally
            {
                EndUpdate();
            }
        }
        /// <summary>
        /// Adds a row for the subset to the subset coloring panel, or does nothing if that panel
        /// has not been created.
        /// </summary>
        private void addColorBySubset( Subset addedSubset, bool addNewRow, Color subsetColor )
        {
            if ( colorBySubsetControl == null )
            {
                return;
            }

            Color clr = Color.Empty;
            // Color precedence: a non-empty subsetColor, then the matching label in the label
            // manager's template, then the subset's LabelColor tag. When the manager has a
            // template, the tag is never read, even if no label name matches.
            if ( subsetColor != Color.Empty )
            {
                clr = subsetColor;
            }
            else if ( labelMgrControl != null && labelMgrControl.Template != null )
            {
                ObjectLabel lbl = labelMgrControl.Template.GetLabelByName( addedSubset.Name );
                if ( lbl != null )
                {
                    clr = lbl.Color;
                }
            }
            else if ( addedSubset.Tags["LabelColor"] != null )
            {
                clr = ( Color )addedSubset.Tags["LabelColor"];
            }
            colorBySubsetControl.AddRow( addedSubset, clr, addNewRow );
        }


        private void UpdateObjectColoringIcons()
        {
            Bar bar = barManager.Bars["AnalysisToolBar"];            
        }

        #region IView Members

        /// <summary>
        /// The IView members forward to the form's own Visible and Close.
        /// </summary>
        bool IView.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        void IView.Close()
        {
            this.Close();
        }
        #endregion
        /// <summary>
        /// Saves and restores the frame's visible toolbars and side-content setting under the
        /// "RecognitionFrame" section. Unknown keys read as null and are ignored when written.
        /// </summary>
        public class RecognitionFrameConfigurator : Configurator
        {
            public RecognitionFrameConfigurator() : base("RecognitionFrame") { }
            public override string[] Keys
            {
                get
                {
                    return new string[] { "VisibleRecognitionFrameToolBars", "ShowSideContent" };
                }
            }
            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "VisibleRecognitionFrameToolBars":
                            return VisibleRecognitionFrameToolBars;
                        case "ShowSideContent":
                            // In the CellQuant product configuration the side-content value reads
                            // as null and every write is ignored, so neither setting is restored
                            // there.
                            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                                return null;
                            return ShowSideContent;
                    }
                    return null;
                }
                set
                {
                    if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                        return;
                    switch (key)
                    {
                        case "VisibleRecognitionFrameToolBars":
                            // Values are cast directly, so a stored value of the wrong type throws
                            // here.
                            VisibleRecognitionFrameToolBars = (string[])value;
                            break;
                        case "ShowSideContent":
                            ShowSideContent = (bool)value;
                            break;
                    }
                }
            }
        }
        #region Enum Types & Structs & Delegates
        /// <summary>
        /// Corner panel kinds. None is 0 and the rest follow in declaration order, so adding a
        /// member in the middle shifts the values of all later ones.
        /// </summary>
        public enum CornerControl
        {
            None = 0,
            RecipeApplyPanel, LUT, Charts, AnnotationsPanel, MeasurementAnnotationPanel, MaskEditPanel, EnhancementTool,
            // Corners and panels the measurement (SVMeasurement) and examination (RalnoTec) modules name.
            Annotations, LayerControls, Plot, Invisible, Home, UpperLeft, UpperRight, OverviewMap,
            // The partition frame (SVRecognition) shows only its channel toggle: neither LUT nor charts.
            AllChannelToggle,
            // Named by the tracking module (SVTracking) after tracking; no control is added under it, so the
            // corner panel stays as it is.
            View
        }

        /// <summary>
        /// Describes a control placed in a corner: the control, its corner kind, a name and an
        /// index.
        /// </summary>
        public struct DynamicCornerControl
        {
            public Control control;
            public CornerControl type;
            public string name;
            public int index;
        }

        public enum MainTab
        {
            /// <summary>
            /// Images and Mask share List's value and Graph shares Data's, so comparisons and
            /// switch cases can't tell them apart, and ToString may give either name.
            /// </summary>
            None, List, Data, Config, AnnotationsTab,
            // The tracking module (SVTracking) shows the mask on the images tab.
            Images = List, Graph = Data, Mask = List
        }

        /// <summary>
        /// Signature for change notifications of channel and mask colors, with details in
        /// ChannelMaskColorChangeEventArgs.
        /// </summary>
        public delegate void ChannelMaskColorChangedHandler( object sender, ChannelMaskColorChangeEventArgs args );

        /// <summary>
        /// Frame-level event signature that passes the frame itself together with DataEventArgs.
        /// </summary>
        public delegate void RecognitionFrameEvent( RecognitionFrame frame, DataEventArgs e );
        #endregion
    }
    #endregion
}
