/*
 * Teaches and applies soft-matching segmentation: regions drawn in a viewer are tagged want,
 * don't-want or background, in single or multi-label form, then rasterized or turned into polygons
 * for InteractiveSegWrapper, which learns a recipe or writes an enhanced confidence image plane by
 * plane. OnMultiWantSMImage drives an interactive learn, thresholds the result and opens the
 * threshold side panel; ApplyRecipe, ApplySegmentationRecipe and the enhance methods run stored
 * recipes over Z/T planes. These paths share enhanced images through getTaggedImage and the
 * ModuleTag key. Static code reaches instance methods through the instance the constructor stores,
 * and learn regions round-trip through SVG files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.Spots;

using FENDEVO;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

using SoftMatching_m;

using SpotSeg_m;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.SoftMatching {
    /// <summary>
    /// Registers the class as the "Soft Matching" module. Most members are static; the instance
    /// side holds the threshold side-panel wiring and the per-plane and 3D enhancement helpers,
    /// which apply3DSegmentation reaches through the static Instance property and
    /// OnMultiWantSMImage calls directly.
    /// </summary>
    [MainGUI.Modules.Module( "Soft Matching" )]
    public class SoftMatching : SVModule {
        /// <summary>
        /// Handler for PreviewStateChanged events.
        /// </summary>
        protected EventHandler thresholdPanelPreviewStateChangedHandler;

        /// <summary>
        /// Set to true only while thresholdEnhancedImage inserts the threshold panel into the
        /// frame's right side panel or selects its tab, and reset right after, so code triggered by
        /// those assignments sees true.
        /// </summary>
        protected bool updating;

        /// <summary>
        /// Holds the most recently constructed module; each constructor call overwrites it, so with
        /// several instances only the last is reachable. It stays null until a constructor has run,
        /// and apply3DSegmentation dereferences it through Instance.
        /// </summary>
        protected static SoftMatching instance = null;

        /// <summary>
        /// Single logger for user-facing errors and debug output in both the static and the
        /// instance code paths.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger( "SoftMatching" );

        /// <summary>
        /// Key of the right-side panel tab that holds the SMThresholdParamsPanel.
        /// thresholdEnhancedImage and UpdateThresholdControls look the panel up by it, and it is
        /// compared with the selected tab's Name, so the key and the tab name must stay equal.
        /// </summary>
        public static string softMatchingTag = "Confidence Mapping";
        /// <summary>
        /// Tag under which the enhanced image for a field, channel and mask is stored by
        /// getTaggedImage. thresholdEnhancedImage reads it without creating it, so the threshold
        /// panel can only open after some enhancement pass has created that image.
        /// </summary>
        public static string ModuleTag = "SMEnhancedImage";

        public static string DataSoftMatchingTag = "DataSoftMatching";
        /// <summary>
        /// Key in an image's Tags that points at the RecognitionChannelSubRecipe which produced it.
        /// enhanceImageSub writes it on newly added confidence channels and, for wizard-created
        /// recipes, reuses an existing channel only while this tag still refers to the same sub
        /// recipe.
        /// </summary>
        public static string SoftMatchingDerivedSource = "SoftMatchingDerivedSource~";

        private static readonly Color unassignedColor = Color.White;
        /// <summary>
        /// Dash colours for multi-label regions. getMultiWantColor reads index value minus one, so
        /// multi types with values 1 to 4 map to Black, Blue, White and BlueViolet, while
        /// Unassigned and NumTypes fall back to entry 0. Entry 0 is also the dash colour given to
        /// single-label regions loaded from SVG.
        /// </summary>
        private static readonly
        Color[] multiColors = {
            Color.Black,
            Color.Blue,
            Color.White,
            Color.BlueViolet,
        };

        private static readonly Color wantColor = Color.Lime;
        private static readonly Color dontwantColor = Color.Red;
        private static readonly Color backgroundColor = Color.Yellow;

        /// <summary>
        /// Fill colours read by casting a SoftMatchingRegionType to int, so the entries must stay
        /// in the order of that enum's numeric values. The rest of the code treats slot 1 as
        /// don't-want and slot 3 as want: AssignRegionType fills multi-label regions from those
        /// slots, and ClassifyLearnRegions sorts into lists with the same indices.
        /// </summary>
        public static Color[] RegionColors = {
             unassignedColor, dontwantColor, backgroundColor, wantColor
        };

        /// <summary>
        /// Prefix on SVG group names marking multi-label regions. SaveSMRegionsAsSVG prepends it to
        /// every group, single-label ones included, and LoadRegionsFromSVG strips it before parsing
        /// the RegionType name, then parses the tag as a multi-label enum.
        /// </summary>
        private static string MultiString = "Multi";

        /// <summary>
        /// The instance of enhancement.
        /// </summary>
        public static new SoftMatching Instance {
            // Returns the static field set by the constructor, hiding the base class property of
            // the same name; null until a SoftMatching has been constructed.
            get {
                return instance;
            }
        }

        /// <summary>
        /// The shortcut name of TreeView Icon.
        /// </summary>
        public override String TreeViewIconsName {
            get {
                return "Brown";
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SoftMatching() {

            // Both view-manager handlers have empty bodies, so these subscriptions trigger no
            // work; they do make ViewManager.Instance hold a reference to this module.
            ViewManager.Instance.ObjectDisplayed += HandleObjectDisplayed;

            ViewManager.Instance.ObjectHidden += HandleObjectHidden;

            instance = this;
        }

        #region Event Handling

        /// <summary>
        /// Occurs when an object is displayed in a view
        /// </summary>
        protected void HandleObjectDisplayed( object sender, EventArgs e ) {
        }

        /// <summary>
        /// Occurs when an object is hidden in a view
        /// </summary>
        protected void HandleObjectHidden( object sender, EventArgs e ) {
        }

        private void HandleActiveFovChanged( object sender, IndexChangedEventArgs e ) { }

        private void HandleActiveMaskIndexChanged( object sender, EventArgs e ) {}

        private void HandleRightSidePanelExpandedChanged( object sender, ExpandedChangeEventArgs e ) { }

        private void HandleRightSidePanelSelectedTabChanged( object sender, TabStripTabChangedEventArgs e ) { }

        #endregion ( Event Handling )

        /// <summary>
        /// Decides which channel and mask the threshold panel should follow, then shows or hides
        /// it. An explicit non-negative maskIndex wins; otherwise the viewer's top mask, then its
        /// active channel and mask, are tried. If thresholdEnhancedImage cannot set the panel up,
        /// no mask was found, or the side panel is collapsed and forceOn is false, the panel is
        /// disabled and hidden, the overlay removed and gallery thresholding turned off.
        /// OnMultiWantSMImage passes forceOn true, so there only a failed setup or a negative mask
        /// hides the panel.
        /// </summary>
        private void UpdateThresholdControls( RecognitionFrame rf, int channelIndex, int maskIndex, bool forceOn ) {
            // The exact-type comparison means frames whose type derives from RecognitionFrame are
            // ignored as well, not only nulls.
            if( rf == null || rf.RightSidePanel == null || rf.GetType() != typeof( RecognitionFrame ) ) return;
            FieldViewer viewer = rf.Viewer;

            if( maskIndex < 0 ) {
                ChannelMaskPair topMask = viewer.TopMask;
                if( topMask != null ) {
                    channelIndex = topMask.Channel;
                    maskIndex = topMask.Mask;
                }
            }

            // Still negative after the top-mask fallback, so the viewer's active channel and mask
            // are used; these may also be negative, which leads into the hiding branch below.
            if( maskIndex < 0 ) {
                channelIndex = viewer.ActiveChannelIndex;
                maskIndex = viewer.ActiveMaskIndex;
            }

            // The -1 initial threshold is handed straight to the panel's Init. This returns false
            // when the frame has no right side panel or no image tagged ModuleTag exists yet for
            // this field, channel and mask.
            bool okay = thresholdEnhancedImage( rf, channelIndex, maskIndex, rf.Z, rf.T, -1, forceOn );
            if( !okay || maskIndex < 0 || ( !rf.RightSidePanelExpanded && !forceOn ) ) {
                // If! Confidence mapping panel is not available or there is 
                // no mask on or it is nor showing in control panel. We then
                // remove the confidence mapping panel; close overlay and set
                // the view to normal view.
                SMThresholdParamsPanel tpp = rf.RightSidePanel[softMatchingTag] as SMThresholdParamsPanel;

                if( tpp != null) {
                    tpp.Disable();
                    tpp.Visible = false;
                    tpp.UpdateOutputPanel = false;
                    // Clearing Tag makes the next thresholdEnhancedImage call treat the
                    // channel/mask pair as new, so it re-initialises and shows the panel instead
                    // of taking its early return.
                    tpp.Tag = null;
                }

                viewer.ActiveOverlay = null;
                viewer.Gallery.ThresholdOn = false;
            }
        }

        /// <summary>
        /// Three-dimensional path of ApplyRecipe: each field is enhanced as one stack by
        /// enhance3DImage, reached through Instance, so a module must have been constructed. The
        /// result is installed as thresholding input with Thresholding.SetInput. The first field
        /// whose enhancement returns null stops the loop and makes the result false; fields before
        /// it keep their new input. An AbortException also clears success but is rethrown, so the
        /// caller sees the exception, not false.
        /// </summary>
        private static bool apply3DSegmentation( Field[] fields, int channelIndex, int maskIndex,
                    MultiTypeSoftMatchingSegRecipe segmentationRecipe, ZTRange applyRange,
                    IList<Rectangle> processingRegions, IJobController controller ) {
            bool success = true;

            using( IJob job = controller.StartNestedJob( fields.Length, "Applying Segmentation..." ) ) {
                try {
                    foreach( Field field in fields ) {
                        Image enhancedImage = null;
                        enhancedImage = Instance.enhance3DImage( field, channelIndex, maskIndex, segmentationRecipe );
                        if( enhancedImage == null ) {
                            success = false;
                            break;
                        }
                        MainGUI.Examination.Thresholding.Thresholding.SetInput( field, channelIndex, maskIndex, enhancedImage );
                        job.Advance();
                    }
                } catch( AbortException ) {
                    success = false;
                    throw;
                }
                return success;
            }
        }

        /// <summary>
        /// Applies a segmentation recipe to fields plane by plane. Null fields or a null recipe
        /// give false at once. A multi-type recipe with a 3D part is routed to apply3DSegmentation;
        /// otherwise each field's Z/T range, cut to applyRange when given, is walked with
        /// enhanceImage. For Z 0..2 step 1 and T 0..4 step 2 that is 3 x 3 = 9 calls. A failing
        /// plane stops that field, logs an error and makes the result false, but the loop still
        /// goes on to the remaining fields.
        /// </summary>
        public static bool ApplyRecipe( Field[] fields, int channelIndex, int maskIndex,
                                        ISegmentationRecipe recipe, ZTRange applyRange,
                                        IList<Rectangle> processingRegions, IJobController jobController ) {
            if( fields == null || recipe == null ) return false;

            using( jobController.StartJob( "Segmenting..." ) ) {

                MultiTypeSoftMatchingSegRecipe sMTypeSoftMatchingSegRecipe = recipe as MultiTypeSoftMatchingSegRecipe;
                // Has3DRecipe decides the whole call: a recipe with a 3D part never reaches the
                // per-plane loop below.
                if( sMTypeSoftMatchingSegRecipe != null && sMTypeSoftMatchingSegRecipe.Has3DRecipe() ) {
                    return apply3DSegmentation( fields, channelIndex, maskIndex, sMTypeSoftMatchingSegRecipe,
                                                applyRange, processingRegions, jobController );
                }

                bool success = true;

                using( IJob job = jobController.StartNestedJob( fields.Length ) ) {

                    foreach( Field field in fields ) {
                        if( field != null ) {

                            // Reapplies the combined-channel settings that learnMultiWant stores
                            // in the parent recipe in learn mode, before any plane of this field
                            // is enhanced.
                            if( recipe.ParentRecipe != null  &&  recipe.ParentRecipe.CombinedChannelSettings != null ) {
                                ImageVis.ApplyCombinedChannelSettings( field, recipe.ParentRecipe.CombinedChannelSettings, maskIndex );
                            }

                            ZTRange range = ZTRange.GetRange( field );
                            // A null applyRange means the field's full range; otherwise only the
                            // overlap is processed, and an empty overlap skips the field without
                            // advancing the outer job.
                            if( applyRange != null )
                                range = range.GetIntersection( applyRange );

                            // With a single-frame offset the range is rebuilt: Z is set to
                            // Range.FirstIndex and T to a single point returned by the offset's
                            // Map over the field's T span, so only planes at that one T are
                            // enhanced for this field.
                            if( !range.IsEmpty ) {
                                // remember the fields full time inteval
                                if( recipe.ParentRecipe != null && recipe.ParentRecipe.SingleFrameOffset != null ) {
                                    // convert from T index to time
                                    range = new ZTRange( Range.FirstIndex, Range.GetPointRange( (int)recipe.ParentRecipe.SingleFrameOffset.Map( range.T.Min, range.T.Max, 0 ) ) );
                                }

                                Stopwatch sw = new Stopwatch();

                                try {
                                    // The nested job is sized by range.Count, one step per
                                    // enhanced plane.
                                    using( IJob fieldJob = jobController.StartNestedJob( range.Count ) ) {
                                        for( int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval ) {
                                            for( int t = range.T.Min; t <= range.T.Max; t += range.T.Interval ) {
                                                sw.Start();

                                                if( !enhanceImage( field, channelIndex, maskIndex, z, t, processingRegions, recipe ) ) {
                                                    Msg.Error( "Error while processing {0}.", field.Name );
                                                    success = false;
                                                    break;
                                                }
                                                sw.Stop();
                                                sw.Reset();

                                                // Checked after each plane so cancellation surfaces
                                                // as AbortException between planes; the catch below
                                                // only rethrows it, and the using blocks end the
                                                // jobs as the stack unwinds.
                                                job.AbortThrow();
                                                fieldJob.Advance();
                                            }
                                            // Leaves the Z loop after a failed plane; the field
                                            // still advances the outer job and the next field is
                                            // processed.
                                            if( !success ) break;
                                        }
                                    }
                                } catch( AbortException ) {
                                    throw;
                                }
                                job.Advance();
                            }
                        }
                    }
                }

                return success;
            }
        }

        #region Saving / Loading Soft Matching Regions

        /// <summary>
        /// Handler for HandleFrameDragEnter.
        /// </summary>
        public static void HandleFrameDragEnter( object sender, DragEventArgs e ) {
            // Offers a copy effect when at least one dropped file ends in .svg in any letter case;
            // otherwise the Effect set by the caller is left unchanged.
            if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
                foreach( string path in (IList)e.Data.GetData( DataFormats.FileDrop ) ) {
                    if( Path.GetExtension( path ).ToUpper() == ".SVG" ) {
                        e.Effect = DragDropEffects.Copy;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for HandleFrameDragDrop.
        /// </summary>
        public static void HandleFrameDragDrop( object sender, DragEventArgs e ) {
            // Loads learn regions from the first dropped SVG that yields any regions and adds them
            // to the field view under the mouse. The sender must be a FieldGallery whose parent is
            // a FieldViewer. A mask is created first when none is active (see CreateMask), and the
            // RegionTool is activated. If the mouse is not over a valid view the regions are
            // dropped, but the method still refreshes and returns, so later files are not tried.
            if( e == null || e.Data == null ) return;

            if( !e.Data.GetDataPresent( DataFormats.FileDrop ) ) return;

            FieldGallery gallery = sender as FieldGallery;
            if( gallery == null ) return;
            FieldViewer viewer = gallery.Parent as FieldViewer;
            if( viewer == null ) return;

            foreach( string path in (IList)e.Data.GetData( DataFormats.FileDrop ) ) {
                if( Path.GetExtension( path ).ToUpper() != ".SVG" ) continue;

                List<RegionDrawing> learnRegions = LoadRegionsFromSVG( path );

                if( learnRegions != null && learnRegions.Count > 0 ) {
               
                    // No Mask
                    if( viewer.ActiveMaskIndex < 0 ) CreateMask( viewer );

                    RegionTool regionTool = gallery.SetActiveTool<RegionTool>( true ) as RegionTool;
                    if( regionTool == null ) return;
                    // MousedView indexes the tool's per-view groups; a negative value or one at or
                    // past the list count means there is no target view.
                    if( gallery.MousedView > -1 && gallery.MousedView < regionTool.List.Count ) {
                        RegionTool.FieldGroup fov = regionTool.List[gallery.MousedView];
                        foreach( RegionDrawing learnRegion in learnRegions )
                            fov.Add( learnRegion );
                    }

                    gallery.Refresh();
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one SVG per learned sample of each soft-matching sub recipe. Regions of all three
        /// kinds are grouped by a key built from MultiString, the RegionType name and the tag, e.g.
        /// a Freehand region tagged Want goes to "MultiFreehand_Want"; each group keeps the colour
        /// of its first region. Files go to the folder of CommonFileDialog.SaveFileName, named
        /// saveName - channel recipe - sub recipe - field - channel, e.g. "Cells - DAPI - Nuclei -
        /// F1 - Combined.svg". A write error is only logged at debug level and the remaining files
        /// are still written.
        /// </summary>
        public static void SaveSMRegionsAsSVG( RecognitionRecipe recipe, string saveName ) {
            for( int c = 0; c < recipe.ChannelRecipes.Length; c++ ) {
                RecognitionChannelRecipe channelRecipe = recipe.ChannelRecipes[c];
                if( channelRecipe == null ) continue;

                for( int s = 0; s < channelRecipe.SubRecipes.Length; s++ ) {
                    RecognitionChannelSubRecipe subRecipe = channelRecipe.SubRecipes[s];
                    if( subRecipe == null ) continue;

                    ISoftMatchingSegRecipe smSubRecipe = subRecipe.SegmentationRecipe as ISoftMatchingSegRecipe;
                    if( smSubRecipe == null )
                        continue;

                    // Sample data is gathered first so a sub recipe without learned images is
                    // skipped before any grouping work.
                    ArrayList sampleDatas = new ArrayList();
                    foreach( IModel model in smSubRecipe.LearnedImages ) {
                        sampleDatas.Add( smSubRecipe.GetLearnedSampleData( model ) );
                    }

                    if( sampleDatas.Count == 0 ) continue;

                    foreach( SoftMatchingLearnDataSample sampleData in sampleDatas ) {
                        Hashtable regionGroupData = new Hashtable();

                        // group the same region types together
                        string group = null;
                        // The three loops below differ only in their source list; all share
                        // regionGroupData, so regions of different kinds whose RegionType and tag
                        // text match end up in one group.
                        foreach( RegionDrawing region in sampleData.WantRegions ) {
                            group = string.Format( "{0}_{1}", MultiString + region.RegionType.ToString(), region.Tag.ToString() );
                            // KeyValuePair is a struct, but its Key is an ArrayList reference, so
                            // adding points to list.Key below updates the stored group without
                            // writing the pair back to the table.
                            KeyValuePair<ArrayList, Color> list;
                            if( regionGroupData.ContainsKey( group ) )
                                list = (KeyValuePair<ArrayList, Color>)regionGroupData[group];
                            else {
                                list = new KeyValuePair<ArrayList, Color>( new ArrayList(), region.Color );
                                regionGroupData[group] = list;
                            }

                            ArrayList points = list.Key;
                            // Each region adds one point array, so a group becomes a list of
                            // paths, one per region.
                            points.Add( region.Shape.Points );
                        }

                        foreach( RegionDrawing region in sampleData.DontWantRegions ) {
                            group = string.Format( "{0}_{1}", MultiString + region.RegionType.ToString(), region.Tag.ToString() );
                            KeyValuePair<ArrayList, Color> list;
                            if( regionGroupData.ContainsKey( group ) )
                                list = (KeyValuePair<ArrayList, Color>)regionGroupData[group];
                            else {
                                list = new KeyValuePair<ArrayList, Color>( new ArrayList(), region.Color );
                                regionGroupData[group] = list;
                            }

                            ArrayList points = list.Key;
                            points.Add( region.Shape.Points );
                        }

                        foreach( RegionDrawing region in sampleData.BackgroundRegions ) {
                            group = string.Format( "{0}_{1}", MultiString + region.RegionType.ToString(), region.Tag.ToString() );
                            KeyValuePair<ArrayList, Color> list;
                            if( regionGroupData.ContainsKey( group ) )
                                list = (KeyValuePair<ArrayList, Color>)regionGroupData[group];
                            else {
                                list = new KeyValuePair<ArrayList, Color>( new ArrayList(), region.Color );
                                regionGroupData[group] = list;
                            }

                            ArrayList points = list.Key;
                            points.Add( region.Shape.Points );
                        }
                        
                        // convert to 1-based multi-dimensional array of paths
                        string[] types = new string[regionGroupData.Keys.Count];
                        Color[] colors = new Color[types.Length];
                        // Hashtable key order is unspecified, so the group order in the file can
                        // vary between runs, but types, colors and allPaths share index i and stay
                        // aligned.
                        regionGroupData.Keys.CopyTo( types, 0 );
                        PointF[][][] allPaths = new PointF[types.Length][][];
                        for( int i = 0; i < types.Length; i++ ) {
                            group = types[i];
                            if( regionGroupData.ContainsKey( group ) ) {
                                KeyValuePair<ArrayList, Color> list = (KeyValuePair<ArrayList, Color>)regionGroupData[group];
                                ArrayList pointsList = list.Key;
                                allPaths[i] = new PointF[pointsList.Count][];
                                for( int j = 0; j < pointsList.Count; j++ ) {
                                    allPaths[i][j] = (PointF[])pointsList[j];
                                }

                                colors[i] = list.Value;
                            }
                        }

                        // write out the file
                        try {
                            // Only Field and Image samples get names and an extent; any other
                            // model type is written with empty names and FourSpace.Empty as
                            // document size. A Field sample is labelled as the combined channel.
                            IModel learnedImage = sampleData.LearnedImage;
                            string fieldName = "";
                            string channelName = "";
                            FourSpace extent = FourSpace.Empty;
                            if( learnedImage is Field ) {
                                Field field = learnedImage as Field;
                                fieldName = field.Name;
                                channelName = "Combined";
                                extent = field.Extent;
                            }
                            else if( learnedImage is Image ) {
                                Image image = learnedImage as Image;
                                if( image.Field != null ) fieldName = image.Field.Name;
                                channelName = image.Name;
                                extent = image.Extent;
                            }

                            FileUtil.Write( string.Format( "{0}{1}{2} - {3} - {4} - {5} - {6}.svg",
                                Path.GetDirectoryName( CommonFileDialog.SaveFileName ),
                                Path.DirectorySeparatorChar,
                                saveName, channelRecipe.Name, subRecipe.Name, fieldName, channelName ),
                                                DrawUtil.CreateSvgDoc( types, allPaths, colors, null, "Soft Matching Learn Regions", extent.Size, Color.Black ) );

                        } catch( Exception ex ) {
                            Msg.DebugWithData( "Error writing svg for soft matching recipe:", ex );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads an SVG written by SaveSMRegionsAsSVG, or one with plain group names, back into
        /// RegionDrawing objects. A group name splits at its last underscore into type and
        /// assignment: "MultiFreehand_Want" gives type "MultiFreehand" and assignment "Want". Names
        /// without an underscore are accepted only as "Want", "Don't Want" or "Background", which
        /// become Freehand regions; any other such name is skipped. Each point list in a group
        /// becomes one region, and an unparsable type name falls back to Freehand.
        /// </summary>
        public static List<RegionDrawing> LoadRegionsFromSVG( string svgPath ) {
            List<string> paths;
            List<List<List<PointF>>> dataPoints;
            DrawUtil.ReadSvgPaths( File.ReadAllText( svgPath ), out paths, out dataPoints );

            // Add data points to the learn regions.
            List<RegionDrawing> learnRegions = new List<RegionDrawing>();
            for( int p = 0; p < paths.Count; p++ ) {

                string path = paths[p];

                string type = "Freehand";
                string assigned = null;

                // Splitting at the last underscore lets the type part itself contain underscores;
                // the assignment is only the text after it.
                if( path.LastIndexOf( '_' ) >= 0 ) {
                    type = path.Substring( 0, path.LastIndexOf( '_' ) );
                    assigned = path.Substring( path.LastIndexOf( '_' ) + 1 );
                }
                else {
                    // Assgined
                    switch( path ) {
                    case "Want":
                        assigned = "_Want"; break;
                    case "Don't Want":
                        assigned = "_DontWant"; break;
                    case "Background":
                        assigned = "_Background"; break;
                    default:
                        continue;
                    }
                }

                for( int d = 0; d < dataPoints[p].Count; d++ ) {
                    bool isMultiLabel = false;
                    string regionTypeName = type;
                    // Stripping the prefix marks the region as multi-label, which decides below
                    // whether the assignment is parsed as a multi-label enum or mapped to a plain
                    // SoftMatchingRegionType.
                    if( regionTypeName.StartsWith( MultiString ) ) {
                        regionTypeName = regionTypeName.Substring( MultiString.Length );
                        isMultiLabel = true;
                    }
                    RegionType tempType;
                    try {
                        // Enum.Parse throws ArgumentException for a name that is not a RegionType
                        // member; such regions become Freehand instead of being dropped.
                        tempType = (RegionType)Enum.Parse( typeof( RegionType ), regionTypeName );
                    }
                    catch( ArgumentException ) {
                        tempType = RegionType.Freehand;
                    }

                    RegionDrawing learnRegion = new RegionDrawing( tempType, dataPoints[p][d].ToArray() );
                    // DontWant is tested before Want because "DontWant" contains "Want"; in the
                    // other order every don't-want region would be read as want. An assignment
                    // containing neither word and not "Background" still yields a region, with no
                    // tag and the colours the constructor set.
                    if( ( assigned as string ).Contains( "DontWant" ) ) {
                        if (isMultiLabel) {
                            try {
                                // A multi-label assignment must parse as a
                                // SoftMatchingMultiDontWantRegionType name; any exception in this
                                // block is swallowed, leaving Tag and DashColor as the constructor
                                // set them, while the fill colour below is still applied.
                                learnRegion.Tag = (Enum)Enum.Parse( typeof(SoftMatchingMultiDontWantRegionType),(assigned as string));
                                learnRegion.DashColor = getMultiWantColor( (SoftMatchingMultiWantRegionType)learnRegion.Tag); 
                            }
                            catch { }
                        }
                        else {
                            // Single-label regions get the black dash colour from entry 0 and a
                            // plain SoftMatchingRegionType tag.
                            learnRegion.DashColor = multiColors[0];
                            learnRegion.Tag = SoftMatchingRegionType.DontWant;
                        }
                        learnRegion.Color = dontwantColor;
                    }
                    else if( ( assigned as string ).Contains( "Want" ) ) {
                        if( isMultiLabel ) {
                            try {
                                // The assignment text is parsed as a
                                // SoftMatchingMultiWantRegionType name; if that fails the tag
                                // stays unset, but the region still gets the want fill colour
                                // below.
                                learnRegion.Tag = (Enum)Enum.Parse( typeof( SoftMatchingMultiWantRegionType ), ( assigned as string ) );
                                learnRegion.DashColor = getMultiWantColor( (SoftMatchingMultiWantRegionType)learnRegion.Tag ); 
                            }
                            catch { }
                        }
                        else {
                            learnRegion.DashColor = multiColors[0];
                            learnRegion.Tag = SoftMatchingRegionType.Want;
                        }
                        learnRegion.Color = wantColor;
                    }
                    else if( ( assigned as string ).Contains( "Background" ) ) {
                        // Background has no multi-label form here, so the prefix makes no
                        // difference for it.
                        learnRegion.Color = backgroundColor;
                        learnRegion.DashColor = multiColors[0];
                        learnRegion.Tag = SoftMatchingRegionType.Background;
                    }
                    learnRegions.Add( learnRegion );
                }
            }
            return learnRegions;
        }

        #endregion ( Saving / Loading Soft Matching Regions)
        #region Learn Data Regions Status Management

        /// <summary>
        /// The three toolbar handlers tag only the currently selected regions; SetSMRegionsAs lets
        /// other callers choose between selected and all regions.
        /// </summary>
        public void OnSMSetAsWant() {
            this.AssignRegions( SoftMatchingRegionType.Want, true );
        }

        public void OnSMSetAsDontWant() {
            this.AssignRegions( SoftMatchingRegionType.DontWant, true );
        }

        public void OnSMSetAsBackground() {
            this.AssignRegions( SoftMatchingRegionType.Background, true );
        }

        /// <summary>
        /// Set regions as given type.
        /// This is a general call used by soft matching managers  
        /// </summary>
        /// <param name="regionType">Assign as type</param>
        /// <param name="selectedRegionsOnly">whether to assign only selected regions or all</param>
        public void SetSMRegionsAs( SoftMatchingRegionType regionType, bool selectedRegionsOnly ) {
            this.AssignRegions( regionType, selectedRegionsOnly );
        }

        /// <summary>
        /// Set regions as given type.
        /// </summary>
        /// <param name="regionType">Assign as type</param>
        /// <param name="selectedRegionsOnly">whether to assign only selected regions or all</param>
        protected void AssignRegions( SoftMatchingRegionType regionType, bool selectedRegionsOnly ) {
            // call general version
            this.AssignRegions( (Enum)regionType, selectedRegionsOnly );
        }

        /// <summary>
        /// Set regions as given type.
        /// The parameters are not restricted to types used in soft-matching.
        /// It also put the soft-matching and original mask together, so 
        /// user could visualize conveniently.
        /// </summary>
        /// <param name="regionType">Assign as type</param>
        /// <param name="selectedRegionsOnly">whether to assign only selected regions or all</param>
        protected void AssignRegions( Enum regionType, bool selectedRegionsOnly ) {
            // Does nothing unless the active MDI child shows a viewer; the regions are taken from
            // that form's viewer.
            if( !( MainForm.Instance.ActiveMdiChild is IViewerForm ) ) return;
            FieldViewer viewer = ( (IViewerForm)MainForm.Instance.ActiveMdiChild ).Viewer;

            AssignRegionType( regionType, selectedRegionsOnly, viewer );
        }

        /// <summary>
        /// Assigns the given type to the current regions of the viewer.
        /// </summary>
        public static void AssignRegionType( Enum regionType, bool selectedRegionsOnly, FieldViewer viewer ) {
            // Tags and colours regions for learning. It refuses when more than one field is
            // selected and returns quietly when no regions match. A mask is created first if none
            // is active, which moves the no-mask regions onto it. Multi-label want and don't-want
            // tags get a dash colour from getMultiWantColor and the plain Want or DontWant fill; a
            // plain SoftMatchingRegionType gets a black dash and its own fill; any other enum only
            // becomes the tag. Every region is deselected, so a later selected-only call will not
            // reach it again.
            if( viewer.SelectedFovs.Count > 1 ) {
                Msg.Error( "Please select only one image at a time for soft-matching." );
                return;
            }

            // Get regions fit the setting
            RegionDrawingBase[] allRegions = GetCurrentRegions( selectedRegionsOnly, viewer );

            if( ArrayUtil.IsNullOrEmpty( allRegions ) ) return;

            // No Mask
            if( viewer.ActiveMaskIndex < 0 ) CreateMask( viewer );

            // Assign region type
            foreach( RegionDrawingBase region in allRegions ) {
                if( region != null ) {
                    if( regionType is SoftMatchingMultiWantRegionType ) {
                        region.DashColor = getMultiWantColor( (SoftMatchingMultiWantRegionType)regionType ); // multicolor only used as dash line
                        region.Color = RegionColors[(int)SoftMatchingRegionType.Want];
                    } else if( regionType is SoftMatchingMultiDontWantRegionType ) {
                        region.DashColor = getMultiWantColor( (SoftMatchingMultiWantRegionType)regionType ); // multicolor only used as dash line
                        region.Color = RegionColors[(int)SoftMatchingRegionType.DontWant];
                    }
                    else if( regionType is SoftMatchingRegionType ) {
                        region.DashColor = Color.Black;
                        region.Color = RegionColors[(int)(SoftMatchingRegionType)regionType];

                    }
                    region.Tag = regionType;
                    region.Selected = false;
                }
            }

            // The mask tab strip is refreshed because CreateMask may have added a mask above.
            viewer.UpdateMaskTabStrip();
            viewer.Refresh();
        }

        /// <summary>
        /// Get regions as current setting
        /// </summary>
        /// <param name="selectedRegionsOnly">if true, only get selected regions</param>
        /// <param name="viewer">field viewer</param>
        /// <returns>regions</returns>
        private static RegionDrawingBase[] GetCurrentRegions( bool selectedRegionsOnly, FieldViewer viewer ) {
            // multi channel / tracking enhanced soft-matching
            bool multi3D = ( viewer.CurrentViewMode == ViewMode.MultiChannel3D );

            // In the multi-channel 3D view volume regions are used instead of plane regions;
            // selectedRegionsOnly picks between the SVRecognition Active and All getters for that
            // kind.
            RegionDrawingBase[] allRegions;

            if( selectedRegionsOnly ) {// selected only
                if( multi3D ) {
                    allRegions = SVRecognition.GetActiveVolumeRegions( viewer );
                }
                else {
                    allRegions = SVRecognition.GetActiveRegions( viewer );
                }
            }
            else {// all
                if( multi3D ) {
                    allRegions = SVRecognition.GetAllVolumeRegions( viewer );
                }
                else {
                    allRegions = SVRecognition.GetAllRegions( viewer );

                }
            }
            return allRegions;
        }

        /// <summary>
        /// Changes the visible type level only while a RegionTool is the viewer's active tool;
        /// otherwise the call is ignored. The getter below reads the level regardless of the active
        /// tool.
        /// </summary>
        public static void setCurrentVisibleLevel( int level, FieldViewer viewer ) {
            bool multiSoftMatching = viewer.ActiveTool is RegionTool;
            if( multiSoftMatching ) {
                SVRecognition.SetCurrentlyVisibleTypeLevel( level, viewer );
            }
        }

        public static int getCurrentVisibleLevel( FieldViewer viewer ) {
            return SVRecognition.GetCurrentlyVisibleTypeLevel( viewer );
        }

        /// <summary>
        /// Removes, from the active RegionTool, every region whose multi-label tag has the numeric
        /// value type. Regions with any other tag, or none, count as 0, so type 0 also removes
        /// plain want, don't-want, background and untagged regions. Returns whether a RegionTool
        /// was active; the viewer is refreshed only in that case.
        /// </summary>
        public static bool clearWantType( int type, FieldViewer viewer ) {
            bool multiSoftMatching = viewer.ActiveTool is RegionTool;
            if( multiSoftMatching ) {
                RegionTool tool = (RegionTool)viewer.ActiveTool;
                RegionDrawingBase[] allRegions = tool.AllRegions;
                object tag;
                foreach( RegionDrawingBase region in allRegions ) {
                    tag = region.Tag;
                    int regionIndex = 0;
                    if( tag is SoftMatchingMultiWantRegionType ) {
                        regionIndex = (int)(SoftMatchingMultiWantRegionType)tag;
                    } else if( tag is SoftMatchingMultiDontWantRegionType ) {
                        regionIndex = (int)(SoftMatchingMultiDontWantRegionType)tag;
                    }
                    if( regionIndex == type ) {
                        tool.RemoveRegion( region );
                    }
                }
                viewer.Refresh();
            }
            return multiSoftMatching;
        }

        /// <summary>
        /// Maps a multi-label value to a dash colour: value n reads multiColors[n - 1], e.g. 2
        /// gives Blue. Unassigned and NumTypes return Black; the table has four entries, so it
        /// covers values 1 to 4.
        /// </summary>
        public static Color getMultiWantColor( SoftMatchingMultiWantRegionType regionType ) {
            if( regionType.Equals( SoftMatchingMultiWantRegionType.Unassigned ) ||
                regionType.Equals( SoftMatchingMultiWantRegionType.NumTypes ) ) {
                return multiColors[0];
            }
            return multiColors[(int)regionType - 1];
        }
        #endregion ( Learn Data Regions Status Management )

        /// <summary>
        /// Handles the multi-type menu items before the base class. The item's Tag holds a position
        /// into Enum.GetValues, which lists the enum's values sorted by numeric value, so Tag "2"
        /// picks the third value, not necessarily the one equal to 2. A non-numeric Tag makes
        /// int.Parse throw. The chosen type is applied to selected regions only; every other item
        /// goes to the base handler.
        /// </summary>
        protected override void HandleGlobalItemClicked( object sender, EventArgs e ) {
            BaseItem item = sender as BaseItem;
            if( item == null ) return;

            string itemName = MainGUI.DotNetBar.ToolBarAndMenuManager.Instance.GetItemBaseName( item );

            if( itemName.StartsWith( "SMSetAsMultiWantType" ) ) {
                int n = int.Parse( item.Tag.ToString() );
                Array v = Enum.GetValues( typeof( SoftMatchingMultiWantRegionType ) );
                SoftMatchingMultiWantRegionType smType = (SoftMatchingMultiWantRegionType)v.GetValue( n );
                this.AssignRegions( smType, true );
                return;
            } else if( itemName.StartsWith( "SMSetAsMultiDontWantType" ) ) {
                int n = int.Parse( item.Tag.ToString() );
                Array v = Enum.GetValues( typeof( SoftMatchingMultiDontWantRegionType ) );
                SoftMatchingMultiDontWantRegionType smType = (SoftMatchingMultiDontWantRegionType)v.GetValue( n );
                this.AssignRegions( smType, true );
                return;
            }

            base.HandleGlobalItemClicked( sender, e );
        }

        #region Recipes

        /// <summary>
        /// Create a new mask as model used for softmatch.
        /// </summary>
        /// <returns></returns>
        protected static void CreateMask( FieldViewer viewer ) {
            // Gives the active field a real mask when none is active; with a mask already active
            // it returns at once. Regions drawn without a mask are read first, then cleared from
            // that no-mask layer, then re-added to the newly acquired mask, plane regions at the
            // viewer's Z/T and volume regions at its T. Reading must come before clearing, or the
            // regions would be lost. The active RegionTool is re-initialised so it sees the moved
            // regions.
            int channel = viewer.ActiveChannelIndex;
            int mask = viewer.ActiveMaskIndex;

            if( mask >= 0 ) return;

            RegionDrawingBase[] regionsToBeTransfered = SVRecognition.GetActiveRegions( viewer );
            ImagingUtility.ClearRegions( viewer.ActiveFov, channel, mask );

            RegionDrawingBase[] volumeRegionsToBeTransfered = SVRecognition.GetActiveVolumeRegions( viewer );
            ImagingUtility.ClearVolumeRegions( viewer.ActiveFov, channel, mask );

            // Create new mask
            viewer.AcquireMask( out mask, true, true );

            // Restore the changed ROI if any
            if( !regionsToBeTransfered.IsNullOrEmpty() )
                ImagingUtility.GetRegions( viewer.ActiveFov, channel, mask, viewer.Z, viewer.T, true, true ).AddRange( regionsToBeTransfered );
            if( !volumeRegionsToBeTransfered.IsNullOrEmpty() )
                ImagingUtility.GetVolumeRegions( viewer.ActiveFov, channel, mask, viewer.T, true, true ).AddRange( volumeRegionsToBeTransfered );

            RegionTool regionTool = viewer.ActiveTool as RegionTool;
            if( regionTool != null )
                regionTool.Init();
        }

        /// <summary>
        /// Get image from given mask
        /// </summary>
        /// <param name="field"></param>
        /// <param name="channelIndex"></param>
        /// <param name="maskIndex"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static Image getTaggedImage( Field field, int channelIndex, int maskIndex, string tag, bool create ) {
            // Finds the image stored under tag for this field, channel and mask, and creates it
            // when missing and create is true. A channel in range is the template and gives its
            // name; a negative channel uses channel 0 as template with the name "Combined"; a
            // channel at or past the count logs an error and returns null. A new image is named
            // e.g. "DAPI SMEnhancedImage 0", registered under the tag and added as transient data
            // of the field. With create false a missing image gives null.
            Image resultImage = ImagingUtility.GetChannelMaskTagObject( field, channelIndex, maskIndex, tag ) as Image;

            if( resultImage == null && create ) {
                Image inputImage = null;
                string channelName = "";
                if( channelIndex >= 0 && channelIndex < field.Channels.Count ) {
                    // channel 
                    inputImage = (Image)field.Channels[channelIndex];
                    channelName = inputImage.Name;
                }
                else if( channelIndex < 0 ) {
                    // combined
                    inputImage = (Image)field.Channels[0];
                    channelName = "Combined";
                }
                if( inputImage == null ) {
                    Msg.Error( "The required input channel ({0}) does not exist.", channelIndex );
                    return null;
                }
                // resultImage is still null here, so a fresh image with the template's geometry is
                // built rather than an existing one reshaped.
                CreateNewMaskFromTemplate( inputImage, ref resultImage );
                resultImage.Name = channelName + " " + tag + " " + maskIndex;
                resultImage.Tags["TaggedImage"] = tag;

                ImagingUtility.SetChannelMaskTagObject( field, channelIndex, maskIndex, tag, resultImage, true );
                field.AddTransientData( resultImage );
            }
            return resultImage;
        }

        /// <summary>
        /// Builds or reshapes outImage after template. Nothing changes when template is null or is
        /// outImage itself. A new image copies geometry and type, gets a new ID and the field's
        /// owner, and is 8-bit unless Settings.CreateMasksAsImageBitDepth keeps the template
        /// precision; an existing image is reshaped and takes the template's precision. The name is
        /// copied in both cases, and getTaggedImage overwrites it afterwards.
        /// </summary>
        private static void CreateNewMaskFromTemplate( Image template, ref Image outImage ) {
            if( template == null || template == outImage )
                return;
            if( outImage == null ) {
                outImage = new Image( template.Field,
                                       template.IsFixedZ,
                                       template.IsFixedT,
                                       template.Location,
                                       template.Extent,
                                       template.Units,
                                       Settings.CreateMasksAsImageBitDepth ? template.Precision : 8,
                                       template.ImageType );
                outImage.ID = Guid.NewGuid();
                outImage.Owner = template.Field != null ? template.Field.Owner : null;
            } else {
                outImage.Extent = template.Extent;
                outImage.Units = template.Units;
                outImage.ImageType = template.ImageType;
                outImage.Precision = template.Precision;
            }
            outImage.Name = template.Name;
        }

        /// <summary>
        /// Rasterizes regions into value-coded masks. Line regions are drawn filled and as outlines
        /// into linesMask, other regions filled into regionsMask. With subLinesForEmptyRegions and
        /// no non-line regions, the line mask is copied into regionsMask. The AND with 1 and 2
        /// keeps bit 0 of region pixels and bit 1 of line pixels, so the OR gives 0 for nothing, 1
        /// for region only, 2 for line only and 3 for both; a pixel drawn as 255 in both masks
        /// becomes 1 | 2 = 3.
        /// </summary>
        private static void generateRegionsMask( ArrayList regions,
            FENDEVO.SVRowWiseImage regionsMask, FENDEVO.SVRowWiseImage linesMask,
            FENDEVO.SVRowWiseImage combinedMask, bool subLinesForEmptyRegions ) {
            
            List<RegionDrawing> nonlineRegions = new List<RegionDrawing>();
            List<RegionDrawing> lineRegions = new List<RegionDrawing>();

            foreach( RegionDrawing region in regions ) {
                if( region.RegionType == RegionType.Line )
                    lineRegions.Add( region );
                else 
                    nonlineRegions.Add( region );
            }

            SVRecognition.DrawRegions( nonlineRegions, regionsMask, false, true );
            SVRecognition.DrawRegions( lineRegions, linesMask, false, true );
            SVRecognition.DrawRegionOutlines( lineRegions, linesMask, false, false );

            // subtract lines from regions if region size is 0
            if( subLinesForEmptyRegions && nonlineRegions.Count == 0 ) {
                // Sometimes, regions are the big reginos covering whole image
                // We don't want subtract lines from big images.
                // Use only regions __mask__ if it has regions in it.
                SVRowWiseImageProcessor.Default.CopyImage( linesMask, regionsMask );
            }
            FENDEVO.SVRowWiseImageProcessor.Default.PixelAnd( regionsMask, 1, regionsMask );
            FENDEVO.SVRowWiseImageProcessor.Default.PixelAnd( linesMask, 2, linesMask );

            // combine only after regions and lines are correctly masked with in range
            FENDEVO.SVRowWiseImageProcessor.Default.PixelOr( regionsMask, linesMask, combinedMask );
        }

        /// <summary>
        /// Multi-label counterpart of generateRegionsMask: every region, lines included, goes
        /// through SVRecognition.DrawMultiRegions into regionsMask. Only regionsMask is written.
        /// </summary>
        private static void generateMultiRegionsMask( ArrayList regions,
    FENDEVO.SVRowWiseImage regionsMask, FENDEVO.SVRowWiseImage linesMask,
    FENDEVO.SVRowWiseImage combinedMask, bool subLinesForEmptyRegions ) {
            List<RegionDrawing> nonlineRegions = new List<RegionDrawing>();

            foreach( RegionDrawing region in regions ) {
                    nonlineRegions.Add( region );
            }

            SVRecognition.DrawMultiRegions( nonlineRegions, regionsMask, false );
        }
        #endregion ( Recipes )

        /// <summary>
        /// Never returns null: when the learning regions are null (several fields selected or no
        /// active field) ClassifyLearnRegions yields four empty lists, so callers can index the
        /// slots directly.
        /// </summary>
        public static ArrayList[] GetClassifiedActiveLearningRegions( FieldViewer regionViewer ) {
            return ClassifyLearnRegions( GetActiveLearningRegions( regionViewer ) );
        }

        /// <summary>
        /// Collects the learn regions of the active field, channel and mask: the plane regions at
        /// the viewer's Z/T plus the volume regions at its T. Returns null when several fields are
        /// selected (after logging an error) or no field is active; otherwise a list that may be
        /// empty.
        /// </summary>
        public static ArrayList GetActiveLearningRegions( FieldViewer regionViewer ) {
            if( regionViewer.SelectedFovs.Count > 1 ) {
                Msg.Error( "Please select only one image at a time for soft-matching." );
                return null;
            }

            if( regionViewer.ActiveFov == null ) return null;

            int channel = regionViewer.ActiveChannelIndex;
            int mask = regionViewer.ActiveMaskIndex;

            Field fov = regionViewer.ActiveFov;
            ArrayList activeRegions = ImagingUtility.GetRegions( fov, channel, mask, regionViewer.Z, regionViewer.T, false, false );
            if( activeRegions == null )
                activeRegions = new ArrayList();
            ArrayList activeVolumeRegions = ImagingUtility.GetVolumeRegions( fov, channel, mask, regionViewer.T, false, false );
            if( activeVolumeRegions != null )
                activeRegions.AddRange( activeVolumeRegions );

            return activeRegions;
        }

        /// <summary>
        /// Reports whether any multi-label region in slot 3 (want) or, when includeDontWant is set,
        /// slot 1 (don't-want) has the numeric value type. Plain-tagged regions in those slots are
        /// skipped because only multi-label tags are compared. Each scan stops at the first match;
        /// no regions or no match gives false.
        /// </summary>
        public static bool IsMultiWantTypeSet( int type, bool includeDontWant, FieldViewer viewer ) {
            ArrayList[] lists = SoftMatching.GetClassifiedActiveLearningRegions( viewer );

            bool typeUsed = false;

            if( lists != null
                && ( lists[3].Count > 0 || ( includeDontWant && lists[1].Count > 0 ) ) ) {
                RegionDrawingBase tmpRegion;
                foreach( object region in lists[3] ) {
                    tmpRegion = region as RegionDrawingBase;
                    if( tmpRegion.Tag is SoftMatchingMultiWantRegionType || tmpRegion.Tag is SoftMatchingMultiDontWantRegionType ) {
                        typeUsed |= ( (int)tmpRegion.Tag == type );
                        if( typeUsed )
                            break;
                    }
                }
                if( includeDontWant && !typeUsed ) {
                    foreach( object region in lists[1] ) {
                        tmpRegion = region as RegionDrawingBase;
                        if( tmpRegion.Tag is SoftMatchingMultiWantRegionType || tmpRegion.Tag is SoftMatchingMultiDontWantRegionType ) {
                            typeUsed |= ( (int)tmpRegion.Tag == type );
                            if( typeUsed )
                                break;
                        }
                    }
                }
            }
            return typeUsed;
        }

        /// <summary>
        /// Checks that a multi-label want region with value type exists. For type 1 the check is
        /// stricter: a multi-label don't-want region with value 1 must also exist. Example: a want
        /// tag 1 without a don't-want tag 1 gives false, while a want tag 2 alone gives true for
        /// type 2. Plain-tagged regions never count; null or empty input gives false.
        /// </summary>
        public static bool IsMultiWantTypeValid( int type, ArrayList learnRegions ) {
            bool isMultiWantTypeValid = false;
            if( learnRegions != null && learnRegions.Count > 0 ) {
                RegionDrawingBase tmpRegion;
                foreach( object region in learnRegions ) {
                    tmpRegion = region as RegionDrawingBase;
                    if( tmpRegion.Tag is SoftMatchingMultiWantRegionType ) {
                        isMultiWantTypeValid |= ( (int)tmpRegion.Tag == type );
                        if( isMultiWantTypeValid ) break;
                    }
                }
                RegionDrawingBase tmpRegion2;
                if( type == 1 ) {
                    if( isMultiWantTypeValid ) {
                        isMultiWantTypeValid = false;
                        foreach( object region in learnRegions ) {
                            tmpRegion2 = region as RegionDrawingBase;
                            if( tmpRegion2.Tag is SoftMatchingMultiDontWantRegionType ) {
                                isMultiWantTypeValid |= ( (int)tmpRegion2.Tag == type );
                                if( isMultiWantTypeValid ) break;
                            }
                        }
                    }
                }
            }
            return isMultiWantTypeValid;
        }

        /// <summary>
        /// True when at least one region carries the plain Background tag; multi-label tags and
        /// untagged regions are ignored, and null or empty input gives false.
        /// </summary>
        public static bool IsBackgroundTypeValid( ArrayList learnRegions ) {
            bool isBackgroundTypeValid = false;
            if( learnRegions != null && learnRegions.Count > 0 ) {
                RegionDrawingBase tmpRegion;
                foreach( object region in learnRegions ) {
                    tmpRegion = region as RegionDrawingBase;
                    if( tmpRegion.Tag is SoftMatchingRegionType ) {
                        isBackgroundTypeValid |= ( (SoftMatchingRegionType)tmpRegion.Tag == SoftMatchingRegionType.Background );
                        if( isBackgroundTypeValid ) break;
                    }
                }
            }
            return isBackgroundTypeValid;
        }
        #region New Soft Matching Interface

        #region Multitype softmatching recipe relearning

        /// <summary>
        /// Relearns the given soft matching recipe on all the images/regions in the learn frames
        /// </summary>
        /// <param name="recipe">The recipe to relearn</param>
        /// <returns>True if the recipe was successfully relearned</returns>
        public static bool RelearnMultiWantSMRecipe( MultiTypeSoftMatchingSegRecipe recipe ) {
            // Retrains a multi-type recipe from its stored samples after ResetLearnedData clears
            // the old model. Only samples whose LearnedImage is an Image are used: stacks deeper
            // than one plane go to multiFrameImages, single planes are reduced to 8 bits and go to
            // singleFrameImages, and each sample's regions become polygons clipped to its extent.
            // If any sample's first want region is 3D, the 2.5D learner runs and receives only the
            // stacks; otherwise the 2D learner receives only the single-frame images. A learner
            // reporting failure shows an error and returns false.
            recipe.ResetLearnedData( recipe.AlgType );

            // Use turbo learn setting
            bool turboLearn = Settings.TurboSoftMatchTeaching;

            // Save values for regular turbo mode learning
            recipe.IsTurboModeLearned = turboLearn;
            // Fixed fractions passed with the turbo flag to the learner; the same 0.2 and 0.8 are
            // used in CreateSegmentationTraining and learnMultiWant.
            float prepercentage = 0.2f;
            float postPercentage = 0.8f;

            bool update25D = false;
            List<FENDEVO.SVRowWiseImage> singleFrameImages = new List<FENDEVO.SVRowWiseImage>();
            List<FENDEVO.SVRowWiseImageStack> multiFrameImages = new List<FENDEVO.SVRowWiseImageStack>();
            List<List<FENDEVO.SVPolygon>> allWantRegions = new List<List<FENDEVO.SVPolygon>>();
            List<List<FENDEVO.SVPolygon>> allDontWantRegions = new List<List<FENDEVO.SVPolygon>>();
            List<List<FENDEVO.SVPolygon>> allBackgroundRegions = new List<List<FENDEVO.SVPolygon>>();
            foreach( IModel m in recipe.LearnedImages ) {
                SoftMatchingLearnDataSample data = recipe.GetLearnedSampleData( m );

                if( data != null && data.LearnedImage is Image ) {
                    Image inputImage = data.LearnedImage as Image;
                    if( inputImage.Depth > 1 ) {
                        FENDEVO.SVRowWiseImageStack tempImageStack = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( inputImage, 0 );
                        multiFrameImages.Add( tempImageStack );
                    }
                    else {
                        FENDEVO.SVRowWiseImage tempImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage( inputImage, 0, 0 );
                        // Convert byte16 image for soft matching
                        if( tempImage.Precision == 16 ) {
                            // The 16-bit plane is mapped to 8 bits in a temporary image, then the
                            // same wrapper is reallocated at 8 bits and filled from it, so the
                            // object kept in the list holds the 8-bit data and the temporary is
                            // disposed.
                            using( FENDEVO.SVRowWiseImage newImage = new FENDEVO.SVRowWiseImage() ) {
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( tempImage, FENDEVO.ImageMappingType.Auto, newImage );
                                tempImage.Allocate( newImage.Width, newImage.Height, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.CopyImage( newImage, tempImage );
                            }
                        }
                        singleFrameImages.Add( tempImage );
                    }

                    // Check for 3D regions
                    if( data.WantRegions.Count > 0 && data.WantRegions[0] is RegionDrawing3D ) {
                        // Only the first want region of each sample is inspected; a single 3D
                        // sample switches the whole relearn to the 2.5D path.
                        update25D = true;
                    }
                    // Each usable sample adds one entry to each of the three polygon lists, in
                    // sample order, even when a region list is empty.
                    allWantRegions.Add( convertLearnRegionsToSVPolygons( data.WantRegions, inputImage.Extent ) );
                    allDontWantRegions.Add( convertLearnRegionsToSVPolygons( data.DontWantRegions, inputImage.Extent ) );
                    allBackgroundRegions.Add( convertLearnRegionsToSVPolygons( data.BackgroundRegions, inputImage.Extent ) );
                }
            }

            // The learn runs at most twice. A successful pass leaves the loop through the break.
            // An exception on the first pass is swallowed and the loop runs again, as the catch
            // block explains. An exception on the second pass returns false. The finally block
            // disposes the converted images and polygons once no further pass will run.
            for( int i = 0; i < 2; i++ ) {
                bool retry = false;
                try {
                    if( update25D ) {
                        if( !InteractiveSegWrapper.MultiChannelSMLearn25D( multiFrameImages.ToArray(),
                            allWantRegions.ToArray(),
                            allDontWantRegions.ToArray(),
                            allBackgroundRegions.ToArray(),
                            recipe ) ) {
                            // Returning from inside try still runs the finally block with retry
                            // false, so the converted images and polygons are disposed on this
                            // path too.
                            MainForm.Error( "Error updating recipe" );
                            return false;
                        }
                    }
                    else {
                        if( !InteractiveSegWrapper.LearnOrUpdateMultiTypeSoftMatch( singleFrameImages.ToArray(),
                            allWantRegions.ToArray(),
                            allDontWantRegions.ToArray(),
                            allBackgroundRegions.ToArray(),
                            turboLearn,
                            prepercentage,
                            postPercentage,
                            recipe ) ) {
                            MainForm.Error( "Error updating recipe" );
                            return false;
                        }
                    }
                    break;
                } catch {
                    // On first time through and an exception, try again. This is
                    // a workaround for disposed polygons in FENDEVO upon initial learn.
                    if( i > 0 ) return false;
                    retry = true;
                } finally {
                    // Skipped only when the first pass threw, so the second pass can reuse the
                    // same converted inputs.
                    if( !retry ) {
                        // Free up resources
                        foreach( FENDEVO.SVRowWiseImage wrapper in singleFrameImages ) {
                            if( wrapper != null ) wrapper.Dispose();
                        }
                        foreach( FENDEVO.SVRowWiseImageStack stack in multiFrameImages ) {
                            if( stack != null ) stack.Dispose();
                        }
                        disposePolygons( allWantRegions, allDontWantRegions, allBackgroundRegions );
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs a SegmentationRecipe over fields: soft matching first when enabled and trained,
        /// then intensity thresholding when switched on. applyRange must not be null; its Z and T
        /// ranges are used for every field. A field with too few channels for InputChannelIndex
        /// makes the method return false at once, after any earlier fields were already processed;
        /// otherwise the result is true.
        /// </summary>
        [DravoNia.Modeling.Documentation.Spec( 526 )]
        public static bool ApplySegmentationRecipe( Field[] fields,
                                                    SegmentationRecipe recipe,
                                                    ZTRange applyRange,
                                                    IJobController controller ) {
            Range range_T = applyRange.T;
            Range range_Z = applyRange.Z;

            using( controller.StartJob( "Segmentation" ) ) {
                foreach( Field field in fields ) {

                    ZTRange fovRange = new ZTRange( range_Z, range_T );

                    if( field.Channels.Count <= recipe.InputChannelIndex )
                        return false;

                    Image inputImage = (field.Channels[recipe.InputChannelIndex] as Image);

                    Image enhancedImage;
                    // With saving on, the confidence image is a new channel at
                    // OutputConfidenceImageIndex named "Confidence"; otherwise it is a detached
                    // image with the input's width, height, depth, span and precision. Without
                    // trained soft matching the raw input channel is thresholded directly.
                    if( recipe.DoSoftMatching && recipe.IsSoftMatchingTrained ) {
                        // Create confidence image if save is checked.
                        if( recipe.IsConfidenceImageSaved ) {
                            ImagingUtility.AddChannel( field, recipe.OutputConfidenceImageIndex );
                            enhancedImage = (field.Channels[recipe.OutputConfidenceImageIndex] as Image);
                            enhancedImage.Name = "Confidence";
                        }
                        else {
                            enhancedImage = new Image( null,
                                                       inputImage.Width,
                                                       inputImage.Height,
                                                       inputImage.Depth,
                                                       inputImage.Span,
                                                       inputImage.Precision );
                        }

                        // Apply soft matching and output into enhancedImage.
                        WriteConfidenceImage( inputImage, recipe, fovRange, enhancedImage );
                    }
                    else {
                        enhancedImage = inputImage;
                    }

                    // Do intensity-based threshold
                    if( recipe.Threshold.ThresholdOn ) {
                        // maskindex is a local copy passed by ref, so any index GetMask settles on
                        // stays local and recipe.OutputMaskindex is left as it was.
                        int maskindex = recipe.OutputMaskindex;
                        Image maskImage = ImagingUtility.GetMask( field, recipe.OutputChannelIndex, ref maskindex, true );
                        MainGUI.Examination.Thresholding.Thresholding.WriteThreshold( enhancedImage,
                                                                  recipe.Threshold,
                                                                  fovRange,
                                                                  maskImage );
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Create a multi-type LearnedDataWrapper object
        /// </summary>
        /// <param name="recipe">The subrecipe containing the segmentation settings</param>
        /// <returns>A multi-type LearnedDataWrapper containing the learned soft match information</returns>
        public static SoftMatchingLearnedData CreateSegmentationTraining( SegmentationRecipe recipe, IJobController controller ) {

            // Builds new learned data from the recipe's teaching samples: channel 0 of each sample
            // image is converted and reduced to 8 bits, and its regions become polygons labelled
            // by getSamplePolygons. Since each sample adds one list to each region kind even when
            // empty, the "Failed to teach recipe." exception fires only when there are no samples.
            // A learner failure shows an error and returns null; images and polygons are disposed
            // either way. The data constructor receives 1 for fluorescent recipes and 0 otherwise.
            bool turboLearn = Settings.TurboSoftMatchTeaching;

            // Save values for regular turbo mode learning
            SoftMatchingLearnedData trainingData = new SoftMatchingLearnedData( recipe.IsFluorescent ? 1 : 0 );
            float prepercentage = 0.2f;
            float postPercentage = 0.8f;

            List<FENDEVO.SVRowWiseImage> enhancementImages = new List<FENDEVO.SVRowWiseImage>();
            List<List<FENDEVO.SVPolygon>> allWantRegions = new List<List<FENDEVO.SVPolygon>>();
            List<List<FENDEVO.SVPolygon>> allDontWantRegions = new List<List<FENDEVO.SVPolygon>>();
            List<List<FENDEVO.SVPolygon>> allBackgroundRegions = new List<List<FENDEVO.SVPolygon>>();

            FENDEVO.SVRowWiseImage inputImageManaged;
            using( IJob starterJob = controller.StartNestedJob( 2 ) ) {
                // One progress step per sample, with a cancellation check after each step.
                using( IJob sampleJob = controller.StartNestedJob( recipe.Samples.Length, "Processing Samples" ) ) {
                    foreach( SoftMatchingTeachingSample teachingSample in recipe.Samples ) {
                        // Convert the image
                        Image outputImage = teachingSample.TeachingImage.Channels[0] as Image;
                        inputImageManaged = FENDEVOManagedInterface.ConvertToSVRowWiseImage( outputImage, 0, 0 );

                        // Convert byte16 image for soft matching
                        if( inputImageManaged.Precision == 16 ) {
                            using( FENDEVO.SVRowWiseImage newImage = new FENDEVO.SVRowWiseImage() ) {
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( inputImageManaged, FENDEVO.ImageMappingType.Auto, newImage );
                                inputImageManaged.Allocate( newImage.Width, newImage.Height, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.CopyImage( newImage, inputImageManaged );
                            }
                        }

                        enhancementImages.Add( inputImageManaged );

                        List<FENDEVO.SVPolygon> want;
                        List<FENDEVO.SVPolygon> dontWant;
                        List<FENDEVO.SVPolygon> background;

                        getSamplePolygons( teachingSample, out want, out dontWant, out background );

                        allWantRegions.Add( want );
                        allDontWantRegions.Add( dontWant );
                        allBackgroundRegions.Add( background );
                        sampleJob.Advance();
                        sampleJob.AbortThrow();
                    }
                }

                if( allWantRegions.Count == 0 || allDontWantRegions.Count == 0 || allBackgroundRegions.Count == 0 ) throw new Exception( "Failed to teach recipe." );

                using( IJob learningJob = controller.StartNestedJob( 1, "Learning" ) ) {
                    try {
                        // Train the recipe
                        if( !InteractiveSegWrapper.LearnOrUpdateMultiTypeSoftMatch( enhancementImages.ToArray(),
                                                                                    allWantRegions.ToArray(),
                                                                                    allDontWantRegions.ToArray(),
                                                                                    allBackgroundRegions.ToArray(),
                                            turboLearn,
                                            prepercentage,
                                            postPercentage,
                                            trainingData ) ) {

                            // Error
                            MainForm.Error( "Error updating recipe" );
                            return null;
                        }
                    }
                    finally {
                        // Free up resources
                        foreach( FENDEVO.SVRowWiseImage wrapper in enhancementImages ) {
                            wrapper.Dispose();
                        }
                        disposePolygons( allWantRegions, allDontWantRegions, allBackgroundRegions );
                    }
                }
            }

            return trainingData;
        }

        /// <summary>
        /// Disposes the polygons in the given lists
        /// </summary>
        /// <param name="lists">The lists of polygons to be disposed</param>
        private static void disposePolygons( params List<List<FENDEVO.SVPolygon>>[] lists ) {
            // Disposes every polygon in every sample list of every group passed; the lists
            // themselves stay filled with disposed polygons, so they must not be reused
            // afterwards.
            foreach( List<List<FENDEVO.SVPolygon>> list in lists ) {
                foreach( List<FENDEVO.SVPolygon> subList in list ) {
                    foreach( FENDEVO.SVPolygon p in subList ) {
                        p.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the SVPolygon objects for the given sample
        /// </summary>
        /// <param name="sample">The teaching sample to be converted</param>
        /// <param name="want">The list of SVPolygons that should be populated with the Want regions from the sample</param>
        /// <param name="dontWant">The list of SVPolygons that should be populated with the Don't Want regions from the sample</param>
        /// <param name="background">The list of SVPolygons that should be populated with the Background regions from the sample</param>
        internal static void getSamplePolygons( SoftMatchingTeachingSample sample, out List<FENDEVO.SVPolygon> want, out List<FENDEVO.SVPolygon> dontWant, out List<FENDEVO.SVPolygon> background ) {
            // Sorts a sample's teaching regions into three new lists by region type, skipping any
            // other type. Each polygon's Label is the 1-based index of its region set, replacing
            // the 1 set by convertRegionToPolygon: regions in Sets[0] get label 1, those in
            // Sets[2] label 3. Through convertLearnData, set i holds regions whose old multi-label
            // tag was i, so tag 2 becomes label 3.
            want = new List<FENDEVO.SVPolygon>();
            dontWant = new List<FENDEVO.SVPolygon>();
            background = new List<FENDEVO.SVPolygon>();
            SoftMatchingRegionSet[] sets = sample.Sets;
            for( int setIndex = 0; setIndex < sets.Length; setIndex++ ) {
                foreach( SoftMatchingTeachingRegion region in sets[setIndex].Regions ) {
                    List<FENDEVO.SVPolygon> list;
                    switch( region.RegionType ) {
                    case DataModels.SoftMatchingRegionType.Want:
                        list = want;
                        break;
                    case DataModels.SoftMatchingRegionType.DontWant:
                        list = dontWant;
                        break;
                    case DataModels.SoftMatchingRegionType.Background:
                        list = background;
                        break;
                    default:
                        continue;
                    }
                    FENDEVO.SVPolygon polygon = convertRegionToPolygon( region );
                    polygon.Label = setIndex + 1;
                    list.Add( polygon );
                }
            }
        }

        /// <summary>
        /// Converts a region drawing to an SVPolygon
        /// </summary>
        /// <param name="region">The region to convert</param>
        /// <returns>An SVPolygon representing the given region</returns>
        private static FENDEVO.SVPolygon convertRegionToPolygon( SoftMatchingTeachingRegion region ) {
            // Label 1 and weight 1 are defaults; getSamplePolygons overwrites the label with the
            // set index.
            return new FENDEVO.SVPolygon() { Points = region.Points, IsClosed = region.IsClosed, Label = 1, Weight = 1f };
        }

        /// <summary>
        /// Create a confidence image from the given image
        /// </summary>
        /// <param name="inputImage">The image to create the confidence image from</param>
        /// <param name="recipe">The recipe containing the learned data</param>
        /// <returns>The confidence image</returns>
        public static Image CreateConfidenceImage( Image inputImage, SegmentationRecipe recipe ) {
            // Makes a detached 8-bit image with the input's width, height, depth and span, and
            // fills every plane because ZTRange.Infinite covers the whole image.
            Image confidenceImage = new Image( null, inputImage.Width, inputImage.Height, inputImage.Depth, inputImage.Span, 8 );
            WriteConfidenceImage( inputImage, recipe, ZTRange.Infinite, confidenceImage );
            return confidenceImage;
        }

        /// <summary>
        /// Apply the specified segmentation recipe to the given input image and
        /// write the output confidence mask into the given confidence image
        /// </summary>
        /// <param name="inputImage">The image to segment</param>
        /// <param name="recipe">The recipe that contains the training information</param>
        /// <param name="confidenceImage">The output confidence image</param>
        public static void WriteConfidenceImage( Image inputImage, SegmentationRecipe recipe, ZTRange applyRange, Image confidenceImage ) {
            // Only planes inside both the image and applyRange are processed. Step sizes below 1
            // are raised to 1, so an interval of 0 cannot loop forever. Example: an overlap of Z
            // 0..4 and T 0..0 with Z interval 2 gives planes (0,0), (2,0) and (4,0).
            ZTRange intersection = inputImage.GetIntersection( applyRange );

            int zIncrement = Math.Max( 1, applyRange.Z.Interval );
            int tIncrement = Math.Max( 1, applyRange.T.Interval );

            for( int z = intersection.Z.Min; z <= intersection.Z.Max; z += zIncrement ) {
                for( int t = intersection.T.Min; t <= intersection.T.Max; t += tIncrement ) {
                    writeConfidenceImage( inputImage, recipe, z, t, confidenceImage );
                }
            }
        }

        /// <summary>
        /// Apply the specified segmentation recipe to the given input image and
        /// write the output confidence mask into the given confidence image
        /// </summary>
        /// <param name="inputImage">The image to segment</param>
        /// <param name="recipe">The recipe that contains the training information</param>
        /// <param name="confidenceImage">The output confidence image</param>
        private static void writeConfidenceImage( Image inputImage, SegmentationRecipe recipe, int zIndex, int tIndex, Image confidenceImage ) {
            // Wraps one Z/T plane of the input and of the output, applies the recipe's learned
            // data, and copies the result back into confidenceImage at the same plane. A failed
            // apply throws, which ends WriteConfidenceImage before its remaining planes.
            using( FENDEVO.SVRowWiseImage inputImageManaged = FENDEVOManagedInterface.ConvertToSVRowWiseImage( inputImage, zIndex, tIndex ) ) {
                using( FENDEVO.SVRowWiseImage confidenceImageManaged = FENDEVOManagedInterface.ConvertToSVRowWiseImage( confidenceImage, zIndex, tIndex ) ) {

                    if( !InteractiveSegWrapper.ApplyMultiTypeSoftMatch( inputImageManaged, recipe.LearnedData, confidenceImageManaged ) ) {
                        throw new Exception( "Error generating confidence image" );
                    }

                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage( confidenceImageManaged, confidenceImage, zIndex, tIndex );
                }
            }
        }
        #endregion ( Multitype softmatching recipe relearning )

        #region Conversion from/to wizard

        /// <summary>
        /// Converts a RecognitionRecipe built by the wizard into a SegmentationRecipe with soft matching and thresholding
        /// </summary>
        /// <param name="recipe">The wizard recipe to convert</param>
        /// <returns>The equivalent SegmentationRecipe</returns>
        public static SegmentationRecipe Convert( RecognitionRecipe recipe ) {
            // Turns a wizard RecognitionRecipe into a SegmentationRecipe. The sub recipe found by
            // getRecognitionSubRecipeIndex supplies teaching samples, threshold and confidence
            // settings; the learned model comes from a clone of its segmentation recipe stripped
            // of learned images, wrapped as multi-type when needed. The channel index is used for
            // both input and output channel and the sub recipe index as output mask: indices (1,
            // 2) give InputChannelIndex 1, OutputChannelIndex 1 and OutputMaskindex 2. Returns
            // null when no sub recipe is found.
            Tuple<int,int> indices = getRecognitionSubRecipeIndex( recipe );
            
            if( indices != null ) {
                RecognitionChannelSubRecipe subRecipe = recipe.ChannelRecipes[indices.Item1].SubRecipes[indices.Item2];
                SegmentationRecipe segRecipe = convertSubRecipe( subRecipe );
                if( subRecipe.SegmentationRecipe != null ) {

                    ISegmentationRecipe smCopy = subRecipe.SegmentationRecipe.Clone();
                    // Learned images are removed from the clone so only model data goes into
                    // LearnedData; the samples were already copied into segRecipe by
                    // convertSubRecipe.
                    while( smCopy.LearnedImages.Count > 0 ) {
                        smCopy.RemoveLearnedImage( smCopy.LearnedImages[0] as IModel );
                    }

                    if( subRecipe.SegmentationRecipe is MultiTypeLearnedDataWrapper ) {
                        segRecipe.LearnedData = new SoftMatchingLearnedData( smCopy as MultiTypeLearnedDataWrapper, 0 );
                    }
                    else if( subRecipe.SegmentationRecipe is LearnedDataWrapper ) {
                        segRecipe.LearnedData = new SoftMatchingLearnedData( new MultiTypeLearnedDataWrapper( smCopy as LearnedDataWrapper, 0 ), 0 );
                    }
                    else {
                        throw new NotSupportedException( "Unsupported segmentation recipe." );
                    }
                }
                else {
                    // Without a segmentation recipe the result carries no samples or learned data,
                    // only the threshold and the settings copied below.
                    segRecipe = new SegmentationRecipe();
                }
                segRecipe.Threshold = subRecipe.ThresholdRecipe;
                segRecipe.InputChannelIndex = indices.Item1;
                segRecipe.OutputChannelIndex = indices.Item1;
                segRecipe.OutputMaskindex = indices.Item2;

                segRecipe.IsConfidenceImageSaved = subRecipe.SaveConfidenceImage;
                if( segRecipe.IsConfidenceImageSaved ) {
                    segRecipe.OutputConfidenceImageIndex = subRecipe.ConfidenceImageChannel;
                }

                segRecipe.Name = recipe.Name;
                segRecipe.ApplicationName = recipe.ApplicationName;
                segRecipe.UpdateFromScratch = recipe.UpdateFromScratch;
                segRecipe.Visibility = recipe.Visibility;
                segRecipe.CustomAnnotation = recipe.CustomAnnotation;
                segRecipe.IsUpdateable = recipe.IsUpdateable;

                return segRecipe;
            }
            return null;
        }

        /// <summary>
        /// A wizard-created recipe with both wizard indices non-negative names its sub recipe
        /// directly; any other recipe falls back to the first sub recipe that has a threshold
        /// recipe.
        /// </summary>
        private static Tuple<int,int> getRecognitionSubRecipeIndex( RecognitionRecipe recipe ) {
            Tuple<int,int> indices;
            int recipeChannelIndex = recipe.WizardChannelIndex;
            int recipeMaskIndex = recipe.WizardMaskIndex;
            
            if( recipe.WizardCreatedRecipe && recipeChannelIndex > -1 && recipeMaskIndex > -1 ) {
                indices = new Tuple<int,int>( recipeChannelIndex, recipeMaskIndex );
            }
            else {
                indices = findOldStyleSubRecipe( recipe );
            }
            return indices;
        }

        /// <summary>
        /// Scans channel recipes, then their sub recipes, in index order and returns the first
        /// non-null sub recipe with a ThresholdRecipe; null when none has one.
        /// </summary>
        private static Tuple<int, int> findOldStyleSubRecipe( RecognitionRecipe recipe ) {
            for( int i = 0; i < recipe.ChannelRecipes.Length; i++ ) {
                RecognitionChannelRecipe channelRecipe = recipe.ChannelRecipes[i];
                if( channelRecipe == null || channelRecipe.SubRecipes == null ) continue;
                for( int j = 0; j < channelRecipe.SubRecipes.Length; j++ ) {
                    if( channelRecipe.SubRecipes[j] == null ) continue;
                    if( channelRecipe.SubRecipes[j].ThresholdRecipe == null ) continue;
                    return new Tuple<int, int>( i, j );
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null unless the segmentation recipe is a soft-matching one. Each learned image
        /// that is an Image is cloned into a new Field named "Teaching Sample i", with i its index
        /// in the learned-image list, so the names skip numbers when other model types are present.
        /// Its stored regions become region sets via convertLearnData, and the threshold recipe is
        /// cloned.
        /// </summary>
        private static SegmentationRecipe convertSubRecipe( RecognitionChannelSubRecipe recipe ) {
            if( !( recipe.SegmentationRecipe is ISoftMatchingSegRecipe ) ) {
                return null;
            }

            SegmentationRecipe result = new SegmentationRecipe();
            
            ISoftMatchingSegRecipe softMatchingSegmentationRecipe = recipe.SegmentationRecipe as ISoftMatchingSegRecipe;
            
            // convert teaching samples
            for( int i = 0; i < softMatchingSegmentationRecipe.LearnedImages.Count; i++ ) {
                Image inputImage = softMatchingSegmentationRecipe.LearnedImages[i] as Image;

                if( inputImage != null ) {

                    // clone input image without cloning dependencies
                    Image clonedImage = inputImage.Clone( true, true );
                    clonedImage.Name = "Teaching Sample " + i;
                    Field field = new Field( clonedImage );

                    SoftMatchingTeachingSample sample = new SoftMatchingTeachingSample( field );

                    SoftMatchingLearnDataSample oldSample = softMatchingSegmentationRecipe.GetLearnedSampleData( inputImage );

                    sample.Sets = convertLearnData( oldSample ).ToArray();

                    result.AddSample( sample );
                }
            }

            // assign parameters
            result.Threshold = recipe.ThresholdRecipe.Clone();

            return result;
        }

        /// <summary>
        /// Builds one region set per want tag slot. Set i gets the want regions tagged i and the
        /// don't-want regions tagged i; don't-want slots at or above the want slot count are not
        /// carried over, and the background regions in slot 0 go to set 0. Example: want tags
        /// {plain, 2} give three sets, with set 1 empty.
        /// </summary>
        private static List<SoftMatchingRegionSet> convertLearnData( SoftMatchingLearnDataSample sample ) {
            List<SoftMatchingTeachingRegion>[] wantRegions = convertRegions( sample.WantRegions, DataModels.SoftMatchingRegionType.Want );
            List<SoftMatchingTeachingRegion>[] dontWantRegions = convertRegions( sample.DontWantRegions, DataModels.SoftMatchingRegionType.DontWant );
            List<SoftMatchingTeachingRegion>[] backgroundRegions = convertRegions( sample.BackgroundRegions, DataModels.SoftMatchingRegionType.Background );

            List<SoftMatchingRegionSet> result = new List<SoftMatchingRegionSet>( wantRegions.Length );
            for( int i = 0; i < wantRegions.Length; i++ ) {
                result.Add( new SoftMatchingRegionSet() );
            }
            for( int i = 0; i < wantRegions.Length; i++ ) {
                result[i].AddRange( wantRegions[i] );
                if( i < dontWantRegions.Length ) result[i].AddRange( dontWantRegions[i] );
            }
            result[0].AddRange( backgroundRegions[0] );

            return result;
        }

        /// <summary>
        /// Groups converted regions by a slot number: the numeric value of an enum tag other than
        /// SoftMatchingRegionType, otherwise 0, so plain-tagged and untagged regions land in slot
        /// 0. Example: tags {plain, multi 2} give keys 0 and 2 and a three-entry array whose entry
        /// 1 is empty. No regions give an empty array.
        /// </summary>
        private static List<SoftMatchingTeachingRegion>[] convertRegions( IList oldRegions, DataModels.SoftMatchingRegionType type ) {
            Dictionary<int,List<SoftMatchingTeachingRegion>> result = new Dictionary<int,List<SoftMatchingTeachingRegion>>();
            foreach( RegionDrawing region in oldRegions ) {

                SoftMatchingTeachingRegion newRegion = new SoftMatchingTeachingRegion() {
                    Points = region.Poly.Points,
                    IsClosed = region.Poly.Closed,
                    RegionType = type
                };

                int tagInt = 0; // Default
                if( region.Tag is Enum && !( region.Tag is SoftMatchingRegionType ) ) {
                    tagInt = System.Convert.ToInt32( region.Tag );
                }

                if( !result.ContainsKey( tagInt ) ) {
                    result[tagInt] = new List<SoftMatchingTeachingRegion>();
                }
                result[tagInt].Add( newRegion );
            }
            // The output array has one entry per distinct tag and is filled by key 0, 1, 2 and so
            // on. Tag values that are not used get an empty list.
            List<SoftMatchingTeachingRegion>[] resultArray = new List<SoftMatchingTeachingRegion>[result.Count == 0 ? 0 : result.Keys.Max() + 1];
            for( int i = 0; i < resultArray.Length; i++ ) {
                resultArray[i] = result.ContainsKey( i ) ? result[i] : new List<SoftMatchingTeachingRegion>();
            }
            return resultArray;
        }
        #endregion ( Conversion from/to wizard )

        #region Soft Matching Enhancement (Based on old Soft Matching module)

        /// <summary>
        /// Learn a single frame with given regions
        /// </summary>
        protected static bool learnMultiWant( Field field, int channel, int zIndex, int tIndex, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions, MultiTypeSoftMatchingSegRecipe recipe, Image enhanced ) {

            // Learns one Z/T plane into recipe and writes the enhanced result into enhanced at
            // that plane. Want, don't-want and background lists must all be non-empty. Want and
            // don't-want regions are rasterized by generateMultiRegionsMask, background by
            // generateRegionsMask into a 1/2/3 coded mask. The input is the channel plane, or for
            // a negative channel the combined view's Y grayscale, reduced to 8 bits when 16-bit.
            // In learn mode the plane, the regions and the field's combined-channel settings are
            // stored in the recipe, which then needs a ParentRecipe.
            if( field == null || field.Channels == null || channel >= field.Channels.Count ) {
                Msg.Warning( "Not learning field {0} because invalid channel information." );
                return false;
            }

            if( wantRegions == null || wantRegions.Count <= 0 ) {
                Msg.Error( "Please specify the WANT regions for image {0}.", field.Name );
                return false;
            }

            if( dontwantRegions == null || dontwantRegions.Count <= 0 ) {
                Msg.Error( "Please specify the DON'T WANT regions for image {0}.", field.Name );
                return false;
            }

            if( backgroundRegions == null || backgroundRegions.Count <= 0 ) {
                Msg.Error( "Please specify the BACKGROUND regions for image {0}.", field.Name );
                return false;
            }

            // Use turbo learn setting
            bool turboLearn = Settings.TurboSoftMatchTeaching;

            // Save values for regular turbo mode learning
            recipe.IsTurboModeLearned = turboLearn;
            float prepercentage = 0.2f;
            float postPercentage = 0.8f;

            // Masks and the combined grayscale are sized by the field's base grid, while the
            // enhanced buffer takes the size and precision of the enhanced image.
            Size gridSize = field.BaseGrid;

            Image inputImage = null;
            FENDEVO.SVRowWiseImage inputImageManaged = null;

            try {
                using( FENDEVO.SVRowWiseImage backgroundRegionsMask = new FENDEVO.SVRowWiseImage( gridSize, 8 ) )
                using( FENDEVO.SVRowWiseImage linesMask = new FENDEVO.SVRowWiseImage( gridSize, 8 ) )
                using( FENDEVO.SVRowWiseImage wantRegionsMask = new FENDEVO.SVRowWiseImage( gridSize, 8 ) )
                using( FENDEVO.SVRowWiseImage dontWantRegionsMask = new FENDEVO.SVRowWiseImage( gridSize, 8 ) )
                using( FENDEVO.SVRowWiseImage backgroundLearnRegionsMask = new FENDEVO.SVRowWiseImage( gridSize, 8 ) )
                using( FENDEVO.SVRowWiseImage enhancedImage = new FENDEVO.SVRowWiseImage( enhanced.Width, enhanced.Height, enhanced.Precision ) ) {

                    // New Multi-Want regions
                    generateMultiRegionsMask( wantRegions, wantRegionsMask, linesMask, wantRegionsMask, true );
                    generateMultiRegionsMask( dontwantRegions, dontWantRegionsMask, linesMask, dontWantRegionsMask, false );
                    // Only this call writes linesMask, the buffer shared with the two calls above;
                    // the learner receives the 1/2/3 coded backgroundLearnRegionsMask.
                    generateRegionsMask( backgroundRegions, backgroundRegionsMask, linesMask, backgroundLearnRegionsMask, true );

                    if( channel >= 0 ) {
                        inputImage = field.Channels[channel] as Image;
                        if( inputImage == null ) {
                            Msg.Error( "Channel {0} is undefined in field {1}.", channel, field );
                            return false;
                        }

                        // Use the channel image
                        inputImageManaged = FENDEVOManagedInterface.ConvertToSVRowWiseImage( inputImage, zIndex, tIndex );
                    }
                    else {
                        // Use the combined image
                        using( Bitmap combinedBitmap = ImageVis.ToBitmap( field, zIndex, tIndex, OnMissing.ReturnBlank ) ) {
                            if( combinedBitmap == null ) {
                                Msg.Error( "Error getting combined color image." );
                                return false;
                            }

                            byte[] grayscale = DravoNia.Utility.ImageUtil.GetGrayscale( combinedBitmap, DravoNia.Utility.GrayscaleMethod.Y );
                            inputImageManaged = new FENDEVO.SVRowWiseImage( grayscale, gridSize.Width, gridSize.Height );
                        }
                    }

                    // Same 16-to-8-bit reduction as in RelearnMultiWantSMRecipe, here with the
                    // temporary sized by the base grid.
                    if( inputImageManaged.Precision == 16 ) {
                        using( FENDEVO.SVRowWiseImage newImage = new FENDEVO.SVRowWiseImage( gridSize, 8 ) ) {
                            FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( inputImageManaged, FENDEVO.ImageMappingType.Auto, newImage );
                            inputImageManaged.Allocate( gridSize.Width, gridSize.Height, 8 );
                            FENDEVO.SVRowWiseImageProcessor.Default.CopyImage( newImage, inputImageManaged );
                        }
                    }

                    if( !InteractiveSegWrapper.LearnMultiTypeSoftMatch( inputImageManaged, wantRegionsMask, dontWantRegionsMask, backgroundLearnRegionsMask, turboLearn, prepercentage, postPercentage, recipe, enhancedImage ) ) {
                        MainForm.Error( "Error learning field {0}.", field );
                        return false;
                    }

                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage( enhancedImage, enhanced, zIndex, tIndex );
                }

                // Learned samples are kept only in learn mode; application calls just produce the
                // enhanced plane.
                if( CoreModule.InLearnMode ) {
                    // Add learned image and regions to recipe
                    Image learnedImage = null;
                    inputImage = null;
                    if( channel >= 0 ) {
                        inputImage = (Image)field.Channels[channel];
                        // A single-plane clone of the channel at the learned Z/T; for images
                        // deeper than 8 bits the preview mapping is copied so the stored sample
                        // displays the same way.
                        learnedImage = inputImage.Clone( zIndex, tIndex, false );
                        if( inputImage.Precision > 8 ) {
                            learnedImage.PreviewMapping = inputImage.PreviewMapping;
                        }
                    }
                    else {
                        // For the combined input the stored sample is an 8-bit copy of the
                        // grayscale data the learner actually used.
                        learnedImage = new Image( field, field.BaseGrid.Width, field.BaseGrid.Height, 1, 1, 8 );
                        learnedImage.SetPixels( 0, 0, inputImageManaged.GetData() );
                    }
                    // Named after the field and plane, e.g. "F1_z0_t3" for Z 0 and T 3.
                    learnedImage.Name = string.Format( "{0}_z{1}_t{2}", field.Name, zIndex, tIndex );
                    recipe.AddLearnedImage( learnedImage, wantRegions, dontwantRegions, backgroundRegions );
                    recipe.ParentRecipe.CombinedChannelSettings = (Hashtable)ImageVis.GetCombinedChannelSettings( field );
                }
                return true;
            }
            finally {
                // The input wrapper is created inside the using block but not declared by it, so
                // it is freed here on every exit.
                if( inputImageManaged != null ) inputImageManaged.Dispose();
            }
        }
        #endregion ( Soft Matching Enhancement )

        /// <summary>
        /// Apply soft matching recipe
        /// </summary>
        protected static bool enhanceImage( Field field, int channelIndex, int maskIndex, int zIndex, int tIndex, IList<Rectangle> processingRegions, ISegmentationRecipe recipe ) {
            // A null recipe gives false before any image work; the actual work is in
            // enhanceImageSub.
            if( recipe == null ) {
                return false;
            }
            return enhanceImageSub( field, channelIndex, maskIndex, zIndex, tIndex, processingRegions, recipe );
        }

        /// <summary>
        /// Apply soft matching recipe on the image.
        /// Different recipe will use different soft matching techniques.  
        /// </summary>
        protected static bool enhanceImageSub( Field field, int channelIndex, int maskIndex, int zIndex, int tIndex, IList<Rectangle> processingRegions, ISegmentationRecipe recipe ) {
            // Enhances one Z/T plane with a single-type, multi-type or spots recipe and installs
            // the result as thresholding input; any other recipe type is rejected. For a
            // non-negative channel the input is SVRecognition.GetInput for this channel and mask,
            // falling back to the raw channel; for a negative channel the combined view is
            // rendered instead. The output is a saved confidence channel when the sub recipe asks
            // for one, else the image tagged ModuleTag.
            if( !(recipe is SoftMatchingSegRecipe) && !(recipe is MultiTypeSoftMatchingSegRecipe) && !(recipe is SpotsSegRecipe) ) {
                Msg.Error( "Unsupported recipe: " + recipe );
                return false;
            }

            Image inputImage = null;
            if( channelIndex >= 0 ) {
                inputImage = SVRecognition.GetInput( field, channelIndex, maskIndex );
                if( inputImage == null ) {
                    inputImage = field.Channels[channelIndex] as Image;
                }

                if( inputImage == null ) {
                    Msg.Error( "Failed to get soft-matching input image." );
                    return false;
                }
            }

            // The recipe must have a ParentRecipe; it is dereferenced right below.
            RecognitionChannelSubRecipe subRecipe = recipe.ParentRecipe;

            // Get the enhanced image
            Image enhancedImage = null;
            // The confidence channel index moves up by one when it equals the input channel, so
            // input 2 with confidence channel 2 writes to channel 3. For wizard-created recipes an
            // existing channel there is reused only if its SoftMatchingDerivedSource tag is this
            // sub recipe and it carries no preprocessing-derived tag; otherwise a new channel is
            // added, named e.g. "DAPI_Confidence" and tagged with this sub recipe. For other
            // recipes any existing channel at that index is reused.
            if( subRecipe.SaveConfidenceImage ) {
                // adjust channel index if input channel and conf img channel are the same
                int confidenceImageChannel = channelIndex == subRecipe.ConfidenceImageChannel ? subRecipe.ConfidenceImageChannel + 1 : subRecipe.ConfidenceImageChannel;

                enhancedImage = ImagingUtility.GetChannel( field, confidenceImageChannel, false );
                if( enhancedImage != null && subRecipe.ParentRecipe.ParentRecipe.WizardCreatedRecipe ) {
                    if ( !enhancedImage.Tags.Contains( SoftMatchingDerivedSource ) || 
                         enhancedImage.Tags[SoftMatchingDerivedSource] != subRecipe ||
                         enhancedImage.Tags[PreProcessing.PreProcessing.PreProcessingDerivedSource] != null
                    ) {
                        enhancedImage = null;
                    }
                }


                if( enhancedImage == null ) {
                    ObjectManager.Instance.BeginObjectsRegistered();
                    enhancedImage = ImagingUtility.AddChannel( field, confidenceImageChannel );
                    ObjectManager.Instance.EndObjectsRegistered( false );

                    if( enhancedImage == null ) {
                        Msg.Error( "Failed to create enhanced image for field {0} channel {1}.", field, channelIndex );
                        return false;
                    }

                    enhancedImage.Name = string.Format( "{0}_Confidence", inputImage != null ? inputImage.Name : "Combined" );

                    enhancedImage.Tags[SoftMatchingDerivedSource] = subRecipe;
                    enhancedImage.Tags["Derived"] = bool.TrueString;
                }

                // Marks the confidence channel as not a member of the combined channels.
                ImagingUtility.SetCombinedChannelMemberStatus( field, confidenceImageChannel, false );
            }

            // Null here only when no confidence channel is saved; the result then goes to the
            // transient image tagged ModuleTag.
            if( enhancedImage == null ) {
                enhancedImage = getTaggedImage( field, channelIndex, maskIndex, ModuleTag, true );
            }
            if( enhancedImage == null ) {
                Msg.Error( "Failed to create enhanced image for field {0} channel {1}.", field, channelIndex );
                return false;
            }
            
            // Result buffer with the output image's size and precision, cleared to 0 before use.
            FENDEVO.SVRowWiseImage newImage = new FENDEVO.SVRowWiseImage( enhancedImage.Width, enhancedImage.Height, enhancedImage.Precision );

            FENDEVO.SVRowWiseImage confidenceImage = null;
            FENDEVO.SVRowWiseImage redChannel = null;
            FENDEVO.SVRowWiseImage greenChannel = null;
            FENDEVO.SVRowWiseImage blueChannel = null;

            FENDEVO.SVRowWiseImage srcCorrected = new FENDEVO.SVRowWiseImage();

            try {
                newImage.ConstFill( 0 );
                // confidenceImage receives the input plane here despite its name. In the combined
                // case it is set only for spots and multi-type recipes, as Y grayscale; a
                // single-type recipe gets separate red, green and blue planes instead.
                if( channelIndex >= 0 ) {
                    confidenceImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage( inputImage, zIndex, tIndex );
                }
                else {
                    using( Bitmap combinedBitmap = ImageVis.ToBitmap( field, zIndex, tIndex, OnMissing.ReturnBlank ) ) {
                        if( combinedBitmap == null ) {
                            Msg.Error( "Error getting combined color image." );
                            return false;
                        }
                        if( recipe is SoftMatchingSegRecipe ) {
                            // Separate color channels
                            redChannel = new FENDEVO.SVRowWiseImage( DravoNia.Utility.ImageUtil.GetChannel( combinedBitmap, DravoNia.Utility.RGB.Red ), combinedBitmap.Width, combinedBitmap.Height );
                            greenChannel = new FENDEVO.SVRowWiseImage( DravoNia.Utility.ImageUtil.GetChannel( combinedBitmap, DravoNia.Utility.RGB.Green ), combinedBitmap.Width, combinedBitmap.Height );
                            blueChannel = new FENDEVO.SVRowWiseImage( DravoNia.Utility.ImageUtil.GetChannel( combinedBitmap, DravoNia.Utility.RGB.Blue ), combinedBitmap.Width, combinedBitmap.Height );
                        }
                        else if( recipe is SpotsSegRecipe || recipe is MultiTypeSoftMatchingSegRecipe ) {
                            byte[] grayscale = DravoNia.Utility.ImageUtil.GetGrayscale( combinedBitmap, DravoNia.Utility.GrayscaleMethod.Y );
                            confidenceImage = new FENDEVO.SVRowWiseImage( grayscale, combinedBitmap.Width, combinedBitmap.Height );
                        }
                    }
                }

                try {
                    // The single-type and multi-type branches reduce 16-bit input to 8 bits in a
                    // temporary image first; the spots branch receives the plane as converted.
                    if( recipe is SoftMatchingSegRecipe ) {
                        SoftMatchingSegRecipe testRecipe16Bit = recipe as SoftMatchingSegRecipe;
                        if( channelIndex >= 0 ) {
                            FENDEVO.SVRowWiseImage outImg = confidenceImage;
                            FENDEVO.SVRowWiseImage image8Bit = null;
                            if( outImg.Precision == 16 ) {
                                image8Bit = new FENDEVO.SVRowWiseImage( outImg.Size, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( outImg, FENDEVO.ImageMappingType.Auto, image8Bit );
                                outImg = image8Bit;
                            }
                            if( !InteractiveSegWrapper.EnhanceImage( outImg, testRecipe16Bit, newImage ) ) {
                                MainForm.Error( "Error encountered while processing {0}.", field );
                                return false;
                            }
                            if( image8Bit != null ) image8Bit.Dispose();
                        }
                        else {
                            // Convert to 8 bit image manually
                            FENDEVO.SVRowWiseImage outImgRed = redChannel;
                            FENDEVO.SVRowWiseImage outImgGreen = greenChannel;
                            FENDEVO.SVRowWiseImage outImgBlue = blueChannel;
                            FENDEVO.SVRowWiseImage red8Bit = null;
                            FENDEVO.SVRowWiseImage green8Bit = null;
                            FENDEVO.SVRowWiseImage blue8Bit = null;
                            if( outImgRed.Precision == 16 ) {
                                red8Bit = new FENDEVO.SVRowWiseImage( outImgRed.Size, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( outImgRed, FENDEVO.ImageMappingType.Auto, red8Bit );
                                outImgRed = red8Bit;
                            }
                            if( outImgGreen.Precision == 16 ) {
                                green8Bit = new FENDEVO.SVRowWiseImage( outImgGreen.Size, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( outImgGreen, FENDEVO.ImageMappingType.Auto, green8Bit );
                                outImgGreen = green8Bit;
                            }
                            if( outImgBlue.Precision == 16 ) {
                                blue8Bit = new FENDEVO.SVRowWiseImage( outImgBlue.Size, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( outImgBlue, FENDEVO.ImageMappingType.Auto, blue8Bit );
                                outImgBlue = blue8Bit;
                            }
                            // The colour variant also fills srcCorrected, though only the spots
                            // branch saves that image below.
                            if( !InteractiveSegWrapper.EnhanceColorImage( outImgRed, outImgGreen, outImgBlue, testRecipe16Bit, newImage, srcCorrected ) ) {
                                MainForm.Error( "Error encountered while processing {0}.", field );
                                return false;
                            }
                            if( red8Bit != null ) red8Bit.Dispose();
                            if( green8Bit != null ) green8Bit.Dispose();
                            if( blue8Bit != null ) blue8Bit.Dispose();
                        }
                    }

                    else if( recipe is MultiTypeSoftMatchingSegRecipe ) {
                        MultiTypeSoftMatchingSegRecipe testRecipe16Bit = recipe as MultiTypeSoftMatchingSegRecipe;
                        
                        FENDEVO.SVRowWiseImage testOutImg = confidenceImage;
                        FENDEVO.SVRowWiseImage img8Bit = null;
                        if( testOutImg.Precision == 16 ) {
                            img8Bit = new FENDEVO.SVRowWiseImage( testOutImg.Size, 8 );
                            FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( testOutImg, FENDEVO.ImageMappingType.Auto, img8Bit );
                            testOutImg = img8Bit;
                        }
                        if( !InteractiveSegWrapper.ApplyMultiTypeSoftMatch( testOutImg, testRecipe16Bit, newImage ) ) {
                            MainForm.Error( "Error encountered while processing {0}.", field );
                            return false;
                        }
                        if( img8Bit != null ) img8Bit.Dispose();
                    }
                    else if( recipe is SpotsSegRecipe ) {
                        SpotsSegRecipe spotsSegRecipe = recipe as SpotsSegRecipe;
                        // Spots enhancement writes the corrected source into srcCorrected and
                        // passes the recipe's InvertImage setting through.
                        SpotSegWrapper.EnhanceImage( confidenceImage, spotsSegRecipe, newImage, srcCorrected, spotsSegRecipe.InvertImage );
                    }
                }
                catch( Exception ex ) {
                    // Any exception from the wrappers is logged at debug level and reported once
                    // to the user, then rethrown; the finally block still disposes the buffers.
                    Msg.Debug( ex );
                    MainForm.Error( "Error encountered during soft-matching operation." );
                    throw;
                }

                // Copies the result into the output image at this plane only; other planes keep
                // their contents.
                FENDEVOManagedInterface.ConvertFromSVRowWiseImage( newImage, enhancedImage, zIndex, tIndex );

                // Only spots recipes with SaveCorrectedImage keep the corrected source, in an
                // image tagged "Spots Corrected". Its time axis is fixed when the sub recipe has a
                // single-frame offset and not fixed otherwise, and it is added to the field's
                // channels once, inside a registration batch.
                if( recipe is SpotsSegRecipe && ( (SpotsSegRecipe)recipe ).SaveCorrectedImage ) {
                    Image correctedImage = getTaggedImage( field, channelIndex, maskIndex, "Spots Corrected", true );
                    if( correctedImage == null ) {
                        Msg.Error( "Failed to create corrected image for field {0} channel {1}.", field, channelIndex );
                        return false;
                    }

                    // an applied intensity correction whose field has a single-frame offset should have a static time interval
                    if( subRecipe != null && subRecipe.SingleFrameOffset != null ) {
                        correctedImage.IsFixedT = true;
                    }
                    else {
                        correctedImage.IsFixedT = false;
                    }

                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage( srcCorrected, correctedImage, zIndex, tIndex );

                    if( !field.Channels.Contains( correctedImage ) ) {
                        ObjectManager.Instance.BeginObjectsRegistered();
                        field.Channels.Add( correctedImage );
                        ObjectManager.Instance.EndObjectsRegistered( false );
                    }
                }

                // Set (but do not commit) the mask. The view and other clients will be updated.
                MainGUI.Examination.Thresholding.Thresholding.SetInput( field, channelIndex, maskIndex, enhancedImage );
            }
            catch( OutOfMemoryException ) {
                throw;
            }
            finally {
                if( confidenceImage != null ) confidenceImage.Dispose();
                if( redChannel != null ) redChannel.Dispose();
                if( greenChannel != null ) greenChannel.Dispose();
                if( blueChannel != null ) blueChannel.Dispose();
                if( newImage != null ) newImage.Dispose();
                if( srcCorrected != null ) srcCorrected.Dispose();
            }
            return true;
        }




        /// <summary>
        /// 2D regions become one polygon clipped to bounds by GetPolygonFromRegion. RegionDrawing3D
        /// objects that fail the first test give three polygons, the view-aligned XY, YZ and XZ
        /// shapes, with the polygon constructor's default label and weight. Any other object is
        /// skipped, so the result can be shorter or longer than the input.
        /// </summary>
        internal static List<FENDEVO.SVPolygon> convertLearnRegionsToSVPolygons( IList regionDrawings, FourSpace bounds ) {
            // Convert the learn regions to polygons
            List<FENDEVO.SVPolygon> polygons = new List<FENDEVO.SVPolygon>();
            foreach( object obj in regionDrawings ) {
                if( obj is RegionDrawing ) {
                    polygons.Add( GetPolygonFromRegion( obj as RegionDrawing, bounds ) );
                }
                else if( obj is RegionDrawing3D ) {
                    RegionDrawing3D region3D = obj as RegionDrawing3D;
                    polygons.Add( new FENDEVO.SVPolygon( region3D.GetViewAlignedXYShape().Points ) );
                    polygons.Add( new FENDEVO.SVPolygon( region3D.GetViewAlignedYZShape().Points ) );
                    polygons.Add( new FENDEVO.SVPolygon( region3D.GetViewAlignedXZShape().Points ) );
                }
            }

            return polygons;
        }

        /// <summary>
        /// Clamps the polygon's bounding box to the image: X0 and Y0 no lower than 0, X1 and Y1 no
        /// higher than size minus 1, e.g. X1 600 on a 512-wide image becomes 511. A multi-label tag
        /// becomes the label; otherwise Freehand gives 1 and any other shape 2. Weight and
        /// closedness come from the region.
        /// </summary>
        public static FENDEVO.SVPolygon GetPolygonFromRegion( RegionDrawing polygonSource, FourSpace bounds ) {

            FENDEVO.SVPolygon p = new FENDEVO.SVPolygon( polygonSource.Shape.Points );
            p.X0 = Math.Max( p.X0, 0 );
            p.Y0 = Math.Max( p.Y0, 0 );
            p.X1 = (int)Math.Min( p.X1, bounds.Width - 1 );
            p.Y1 = (int)Math.Min( p.Y1, bounds.Height - 1 );
            if( polygonSource.Tag is SoftMatchingMultiWantRegionType || polygonSource.Tag is SoftMatchingMultiDontWantRegionType ) {
                p.Label = (int)polygonSource.Tag; // Allows 32-bit labels
            }
            else {
                p.Label = ( polygonSource.RegionType == RegionType.Freehand ? 1 : 2 );
            }
            p.Weight = polygonSource.RegionWeight;
            p.IsClosed = polygonSource.Closed;
            return p;
        }

        /// <summary>
        /// Compute teaching score (sample, learn-regions-mask, want-lines-mask, don't-want-lines-mask, background-lines-mask, handle turbo-learn mode)
        /// </summary>
        public static unsafe bool ComputeTeachingScore( MultiTypeSoftMatchingSegRecipe recipe, Image enhanced, ref float score ) {
            // Scores the enhanced image's first plane (Z 0, T 0) against the regions of every
            // stored sample whose learned image is an Image, drawn onto three zero-filled masks
            // sized like the enhanced image; regions of different samples share the same masks.
            // score is read as the starting value, passed by pointer to the wrapper and written
            // back. The method returns true whenever it returns normally.
            using( FENDEVO.SVRowWiseImage wrappedImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage( enhanced, 0, 0 ) ) {
                // Copy all regions to one image
                using( FENDEVO.SVRowWiseImage imgWantRegions = new FENDEVO.SVRowWiseImage( enhanced.Width, enhanced.Height, enhanced.Precision ) )
                using( FENDEVO.SVRowWiseImage imgDontWantRegions = new FENDEVO.SVRowWiseImage( enhanced.Width, enhanced.Height, enhanced.Precision ) )
                using( FENDEVO.SVRowWiseImage imgBackgroundRegions = new FENDEVO.SVRowWiseImage( enhanced.Width, enhanced.Height, enhanced.Precision ) ) {
                    imgWantRegions.ConstFill( 0 );
                    imgDontWantRegions.ConstFill( 0 );
                    imgBackgroundRegions.ConstFill( 0 );
                    // Add all currently learned references to the drawings
                    foreach( IModel model in recipe.LearnedImages ) {
                        SoftMatchingLearnDataSample dataItem = recipe.GetLearnedSampleData( model );
                        if( dataItem != null ) {
                            if( !( dataItem.LearnedImage is DravoNia.Imaging.Image) ) continue;
                            RegionDrawing[] temp1 = new RegionDrawing[dataItem.WantRegions.Count];
                            RegionDrawing[] temp2 = new RegionDrawing[dataItem.DontWantRegions.Count];
                            RegionDrawing[] temp3 = new RegionDrawing[dataItem.BackgroundRegions.Count];
                            dataItem.WantRegions.CopyTo( temp1, 0 );
                            dataItem.DontWantRegions.CopyTo( temp2, 0 );
                            dataItem.BackgroundRegions.CopyTo( temp3, 0 );
                            SVRecognition.DrawRegions( temp1, imgWantRegions, false, false );
                            SVRecognition.DrawRegions( temp2, imgDontWantRegions, false, false );
                            SVRecognition.DrawRegions( temp3, imgBackgroundRegions, false, false );
                        }
                    }

                    float teachingScore = score;
                    InteractiveSegWrapper.ComputeSMTeachingScore( wrappedImage, imgWantRegions, imgDontWantRegions, imgBackgroundRegions, &teachingScore );
                    score = teachingScore;
                }
            }

            return true;
        }


        /// <summary>
        /// Sorts regions by tag into four lists: a plain SoftMatchingRegionType goes to the slot of
        /// its numeric value, multi-label want to 3, multi-label don't-want to 1, and anything else
        /// to 0. Null entries are skipped and null input gives four empty lists. Slots 1 and 3 can
        /// therefore hold plain and multi-label regions together.
        /// </summary>
        public static ArrayList[] ClassifyLearnRegions( IList regions ) {
            ArrayList[] classifiedRegion = new ArrayList[4];
            classifiedRegion[0] = new ArrayList();
            classifiedRegion[3] = new ArrayList();
            classifiedRegion[1] = new ArrayList();
            classifiedRegion[2] = new ArrayList();
            if( regions != null ) {
                SoftMatchingRegionType type;
                foreach( RegionDrawingBase region in regions ) {
                    if( region != null ) {
                        if( region.Tag is SoftMatchingRegionType ) {
                            type = (SoftMatchingRegionType)region.Tag;
                            classifiedRegion[(int)type].Add( region );
                        }
                        else if( region.Tag is SoftMatchingMultiWantRegionType ) {
                            classifiedRegion[3].Add( region );
                        }
                        else if( region.Tag is SoftMatchingMultiDontWantRegionType ) {
                            classifiedRegion[1].Add( region );
                        }
                        else {
                            // Shouldn't happen. Just put it in the all "all" category as a placeholder
                            classifiedRegion[0].Add( region );
                        }
                    }
                }
            }
            return classifiedRegion;
        }


        /// <summary>
        /// Relearn/Train soft matching recipe on a view, assign score to a given value (TURBO MODE)
        /// </summary>
        public Image ApplyRelearnMultiWantSMRecipe( Field fov,
                                                             int channelIndex,
                                                             int maskIndex,
                                                             RecognitionChannelSubRecipe recipe,
                                                             ref float score ) {
            // Generate enhanced image
            Image enhancedImage = generateEnhancedImage( fov, channelIndex, maskIndex, recipe );

            // Get application scores
            ComputeTeachingScore( (MultiTypeSoftMatchingSegRecipe)recipe.SegmentationRecipe, enhancedImage, ref score );
            // The teaching score is computed on the freshly generated image;
            // recipe.SegmentationRecipe must be a MultiTypeSoftMatchingSegRecipe for both calls.
            return enhancedImage;
        }

        /// <summary>
        /// Relearn/Train soft matching recipe on a view, assign score to a given value (25D TURBO MODE)
        /// </summary>
        public Image ApplyRelearnMultiWantSMRecipe25D( Field fov,
                                                             int channelIndex,
                                                             int maskIndex,
                                                             RecognitionChannelSubRecipe recipe,
                                                             ref float score ) {
            // Generate enhanced image
            Image enhancedImage = generateEnhancedImage( fov, channelIndex, maskIndex, recipe );
            // Unlike the 2D variant this one leaves score untouched and only generates the image.
            return enhancedImage;
        }

        /// <summary>
        /// Generate the result enhanced image after applying the given recipe to the given image
        /// </summary>
        /// <param name="field">The image to be enhanced</param>
        /// <param name="channelIndex">The channel index</param>
        /// <param name="maskIndex">The mask index (ignored)</param>
        /// <param name="softMatchingRecipe">The soft matching recipe to use</param>
        /// <returns>The resulting enhanced image</returns>
        private Image enhanceImage( Field field, int channelIndex, int maskIndex, MultiTypeSoftMatchingSegRecipe softMatchingRecipe ) {
            // Enhances every Z/T plane of the field, with counts taken from the field's extent,
            // into the image tagged ModuleTag. Each plane is the channel plane, or the combined Y
            // grayscale for a negative channel, reduced to 8 bits when 16-bit, and the output
            // buffer takes the reduced precision. An error returns null, leaving planes already
            // written in the tagged image.
            Image result = getTaggedImage( field, channelIndex, maskIndex, ModuleTag, true );
            Image inputImage = null;

            if( channelIndex >= 0 ) {
                inputImage = field.Channels[channelIndex] as Image;
                if( inputImage == null ) {
                    Msg.Error( "Channel {0} is undefined in field {1}.", channelIndex, field );
                    return null;
                }
            }

            // Convert input image to byte since soft-matching only accepts byte
            FENDEVO.SVRowWiseImage wrapperImage = null;
            int numZ = (int)field.Extent.Depth;
            int numT = (int)field.Extent.Span;

            try {
                for( int zIndex = 0; zIndex < numZ; zIndex++ ) {
                    for( int tIndex = 0; tIndex < numT; tIndex++ ) {
                        if( inputImage != null && channelIndex >= 0 ) {
                            // A new wrapper is made for each plane and disposed when the plane
                            // is done. The finally block frees it on an early exit.
                            wrapperImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage( inputImage, zIndex, tIndex );
                        }
                        else {
                            // Get combined image
                            using( Bitmap combinedBitmap = ImageVis.ToBitmap( field, zIndex, tIndex, OnMissing.ReturnBlank ) ) {
                                if( combinedBitmap == null ) {
                                    Msg.Error( "Error getting combined color image." );
                                    return null;
                                }
                                byte[] grayscale = DravoNia.Utility.ImageUtil.GetGrayscale( combinedBitmap, DravoNia.Utility.GrayscaleMethod.Y );
                                wrapperImage = new FENDEVO.SVRowWiseImage( grayscale, (int)field.Extent.Width, (int)field.Extent.Height );
                            }
                        }

                        // convert image to 8-bits
                        if( wrapperImage.Precision == 16 ) {
                            // Convert byte16 image for soft matching
                            using( FENDEVO.SVRowWiseImage newImage = new FENDEVO.SVRowWiseImage( wrapperImage.Size, 8 ) ) {
                                FENDEVO.SVRowWiseImageProcessor.Default.ConvertImageDepths( wrapperImage, FENDEVO.ImageMappingType.Auto, newImage );
                                wrapperImage.Allocate( newImage.Width, newImage.Height, 8 );
                                FENDEVO.SVRowWiseImageProcessor.Default.CopyImage( newImage, wrapperImage );
                            }
                        }

                        using( FENDEVO.SVRowWiseImage newImageWrapper = new FENDEVO.SVRowWiseImage( wrapperImage.Width, wrapperImage.Height, wrapperImage.Precision ) ) {
                            // Apply the soft matching recipe to enhance the image
                            if( !InteractiveSegWrapper.ApplyMultiTypeSoftMatch( wrapperImage, softMatchingRecipe, newImageWrapper ) ) {
                                MainForm.Error( "Error encountered while processing {0}.", field );
                                return null;
                            }
                            FENDEVOManagedInterface.ConvertFromSVRowWiseImage( newImageWrapper, result, zIndex, tIndex );
                        }
                        // Nulling after disposal keeps the finally block from disposing the same
                        // wrapper a second time.
                        wrapperImage.Dispose();
                        wrapperImage = null;
                    }
                }
            }
            finally {
                // Free up resources
                if( wrapperImage != null ) {
                    wrapperImage.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Generate the 3D result enhanced image after applying the given recipe to the given image
        /// </summary>
        /// <param name="field">The image to be enhanced</param>
        /// <param name="channelIndex">The channel index</param>
        /// <param name="maskIndex">The mask index (ignored)</param>
        /// <param name="recipe">The soft matching recipe to use</param>
        /// <returns>The resulting enhanced image</returns>
        private Image enhance3DImage( Field field, int channelIndex, int maskIndex, MultiTypeSoftMatchingSegRecipe recipe ) {
            // Enhances the whole volume at T 0 in one wrapper call. The output stack wraps the
            // image tagged ModuleTag; the input stack is the channel at T 0, or for a negative
            // channel the combined view's Y grayscale at each Z. Both stacks are disposed after
            // the result is copied back; a missing channel returns null.
            Image enhancedImage = getTaggedImage( field, channelIndex, maskIndex, ModuleTag, true );

            // Convert input image to byte since soft-matching only accepts byte
            FENDEVO.SVRowWiseImageStack enhancedStack = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( enhancedImage, 0 );

            FENDEVO.SVRowWiseImageStack[] wrapperImages;

            Image inputImage = null;

            if( channelIndex >= 0 ) {
                inputImage = field.Channels[channelIndex] as Image;

                if( inputImage == null ) {
                    Msg.Error( "Channel {0} is undefined in field {1}.", channelIndex, field );
                    return null;
                }
            }

            // The stack is built from T 0 of the input channel. For a negative channel index
            // (the combined view) it is built from the combined image's Y grayscale planes, as
            // enhanceImage does plane by plane.
            if( inputImage != null ) {
                wrapperImages = new FENDEVO.SVRowWiseImageStack[1] { FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( inputImage, 0 ) };
            }
            else {
                List<FENDEVO.SVRowWiseImage> combinedPlanes = new List<FENDEVO.SVRowWiseImage>();
                for( int zIndex = 0; zIndex < (int)field.Extent.Depth; zIndex++ ) {
                    using( Bitmap combinedBitmap = ImageVis.ToBitmap( field, zIndex, 0, OnMissing.ReturnBlank ) ) {
                        byte[] grayscale = DravoNia.Utility.ImageUtil.GetGrayscale( combinedBitmap, DravoNia.Utility.GrayscaleMethod.Y );
                        combinedPlanes.Add( new FENDEVO.SVRowWiseImage( grayscale, combinedBitmap.Width, combinedBitmap.Height ) );
                    }
                }
                wrapperImages = new FENDEVO.SVRowWiseImageStack[1] { FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( combinedPlanes ) };
            }

            try {
                InteractiveSegWrapper.MultiChannelSMEnhance25D( wrapperImages, recipe, enhancedStack );

                FENDEVOManagedInterface.ConvertFromSVRowWiseImageStack( enhancedStack, enhancedImage, 0 );

            } finally {
                if( enhancedStack != null ) enhancedStack.Dispose();
                if( wrapperImages != null ) for( int i = 0; i < wrapperImages.Length; i++ ) {
                        wrapperImages[i].Dispose();
                }
            }

            return enhancedImage;
        }

        /// <summary>
        /// Takes a frame and a recipe and produces an enhanced image based on the recipe and the frame
        /// </summary>
        /// <param name="field">The frame to enhance</param>
        /// <param name="channelIndex">The channel index</param>
        /// <param name="maskIndex">The mask index</param>
        /// <param name="recipe">The soft matching recipe to use</param>
        /// <returns></returns>
        private Image generateEnhancedImage( Field field, int channelIndex, int maskIndex, RecognitionChannelSubRecipe recipe ) {
            // Chooses the 3D or per-plane path by Has3DRecipe; the sub recipe's segmentation
            // recipe must be multi-type, since the cast result is used directly.
            MultiTypeSoftMatchingSegRecipe segRecipe = recipe.SegmentationRecipe as MultiTypeSoftMatchingSegRecipe;

            if( segRecipe.Has3DRecipe() ) {
                return enhance3DImage( field, channelIndex, maskIndex, segRecipe );
            } else {
                return enhanceImage( field, channelIndex, maskIndex, segRecipe );
            }
        }

        #region Handel button Click

        /// <summary>
        /// Runs one interactive learn or apply on the active field of the active recognition frame.
        /// In learn mode the sub recipe is selected or created, snapshotted and given a multi-type
        /// recipe and threshold parameters; otherwise a fresh recipe and a relative 0 to 100
        /// percent threshold are used. Want, don't-want and background regions must all be present.
        /// learnMultiWant enhances the viewer's current Z/T, the result becomes thresholding input
        /// and is thresholded at the current T, and the threshold panel is forced open.
        /// </summary>
        public void OnMultiWantSMImage() {
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if( frame == null ) return;

            FieldViewer viewer = frame.Viewer;

            if( viewer.SelectedFovs.Count > 1 ) {
                Msg.Error( "Please select only one image at a time for soft-matching." );
                return;
            }

            Field field = viewer.ActiveFov;
            if( viewer.ActiveFov == null ) return;

            int channel = viewer.ActiveChannelIndex;

            // The frame's ROIs limit the thresholding pass below.
            Rectangle[] rois = RalnoTec.RalnoTec.GetRois( frame );

            RecognitionRecipe recipe = null;
            RecognitionChannelRecipe parentRecipe = null;
            RecognitionChannelSubRecipe subRecipe = null;
            MultiTypeSoftMatchingSegRecipe smSegRecipe = null;
            ThresholdParams thresholdRecipe = null;

            int mask = viewer.ActiveMaskIndex;

            if( CoreModule.InLearnMode ) {
                // do learning
                bool hasMask = false;

                // The mask index is passed by ref and may be changed by the selection; the
                // enhanced image and the thresholding below use the returned value.
                subRecipe = SVRecognition.Instance.SelectRecognitionChannelSubRecipe<RecognitionRecipe>( viewer, ref mask, /* Created scheme */ true, ref hasMask );
                if( subRecipe == null ) {
                    Msg.Error( "Internal error: null subRecipe." );
                    return;
                }

                // The snapshot is taken before the sub recipe's segmentation and threshold
                // settings are changed below.
                if( subRecipe.ParentRecipe != null && subRecipe.ParentRecipe.ParentRecipe != null )
                    subRecipe.ParentRecipe.ParentRecipe.TakeSnapshot( subRecipe );


                parentRecipe = subRecipe.ParentRecipe;
                recipe = parentRecipe.ParentRecipe;

                if( subRecipe.SegmentationRecipe == null || !( subRecipe.SegmentationRecipe is MultiTypeSoftMatchingSegRecipe ) ) {
                    // use the soft-matching recipe
                    subRecipe.SegmentationRecipe = new MultiTypeSoftMatchingSegRecipe();
                }
                smSegRecipe = subRecipe.SegmentationRecipe as MultiTypeSoftMatchingSegRecipe;
                if( subRecipe.ThresholdRecipe == null )
                    subRecipe.ThresholdRecipe = new ThresholdParams();
                thresholdRecipe = subRecipe.ThresholdRecipe;
                subRecipe.ApplyThresholding = true;
            }
            else {
                // do application
                smSegRecipe = new MultiTypeSoftMatchingSegRecipe();
                thresholdRecipe = new ThresholdParams() { ThresholdType = ThresholdType.Relative, ThresholdScale = ThresholdScale.Percentage, LowerThreshold = 0, UpperThreshold = 100 };
            }


            if( smSegRecipe == null ) {
                Msg.Error( "Please select a valid softmatching recipe." );
                return;
            }

            MultiTypeSoftMatchingSegRecipe testRecipe = smSegRecipe;

            Field[] fields = new Field[] { field };
            bool applyOkay = false;
            // The array holds only the active field, so the loop body runs at most once.
            foreach( Field field2 in fields ) {
                if( field2 == null ) continue;

                // For an incompatible learn image the user either cancels, or the last selected
                // recipe is cleared and the whole handler starts again so a new recipe is
                // selected.
                if( CoreModule.InLearnMode && recipe != null && !recipe.IsCompatible( field2 ) ) {
                    if( !MainForm.AskYesNo( "Learn image is incompatible with the selected recipe.  Create new recipe?", "Incompatible recipe" ) ) {
                        return;
                    }
                    else {
                        // Create new image instead, use default selection
                        SVRecognition.Instance.LastSelectedRecipe = null;
                        OnMultiWantSMImage();
                        return;
                    }
                }

                IModel targetImage = null;
                // A non-negative channel targets that channel image when it exists; a negative
                // channel targets the field itself. An out-of-range channel leaves targetImage
                // null and the field is skipped.
                if( channel >= 0 ) {
                    if( channel < field2.Channels.Count ) {
                        targetImage = field2.Channels[channel] as IModel;
                    }
                }
                else {
                    targetImage = field2;
                }

                if( targetImage != null ) {
                    // Call soft-matching wrapper
                    // Generate regions mask
                    ArrayList[] learnRegions = GetClassifiedActiveLearningRegions( viewer );
                    // ClassifyLearnRegions files multi-label want regions in slot 3 and don't-want
                    // in slot 1; with the slot order RegionColors uses these are the Want and
                    // DontWant slots read here, so either kind satisfies the check.
                    if( learnRegions[(int)SoftMatchingRegionType.Want].Count == 0 ||
                        learnRegions[(int)SoftMatchingRegionType.DontWant].Count == 0 ||
                        learnRegions[(int)SoftMatchingRegionType.Background].Count == 0 ) {
                        Msg.Error( "Not all softmatch regions are defined for field {0}.", field2 );
                        return;
                    }
                    ArrayList wantRegions = learnRegions[(int)SoftMatchingRegionType.Want];
                    ArrayList dontwantRegions = learnRegions[(int)SoftMatchingRegionType.DontWant];
                    ArrayList backgroundRegions = learnRegions[(int)SoftMatchingRegionType.Background];
                    
                    Image enhanced = getTaggedImage( field2, channel, mask, SoftMatching.ModuleTag, true );
                    if( enhanced == null ) {
                        Msg.Error( "Failed to create enhanced image for field {0} channel {1}.", field2, channel );
                        return;
                    }

                    // If the recipe is not a single-frame offset recipe, make sure that it operates on all Ts
                    if( testRecipe.ParentRecipe == null || testRecipe.ParentRecipe.SingleFrameOffset == null ) {
                        enhanced.IsFixedT = false;
                    }

                    // Use if learning
                    if( learnMultiWant( field2, channel, viewer.Z, viewer.T, wantRegions, dontwantRegions, backgroundRegions, testRecipe, enhanced ) ) {
                        // Add to current recipe
                        MainGUI.Examination.Thresholding.Thresholding.SetInput( field2, channel, mask, enhanced );

                        // Thresholding failures other than out-of-memory and abort are logged and
                        // shown, but the learn still counts as done and the panel is opened.
                        try {
                            // Apply thresholding
                            Field[] array = new Field[] { field2 };
                            MainGUI.Examination.Thresholding.Thresholding.Process( array,
                                                               channel,
                                                               mask,
                                                               thresholdRecipe,
                                                               new ZTRange( viewer.T, viewer.T, 1 ),
                                                               subRecipe != null ? subRecipe.SingleFrameOffset : null,
                                                               rois,
                                                               new DummyJobController() );
                        } catch( OutOfMemoryException ) {
                            throw;
                        } catch( AbortException ) {
                            throw;
                        } catch( Exception ex ) {
                            Msg.Debug( ex );
                            MainForm.Error( "Thresholding operation failed." );
                        }

                        applyOkay = true;
                    }
                }
            }

            if( !applyOkay ) return;

            // Update mask tab
            frame.SetActiveTool<RegionTool>( false );
            UpdateThresholdControls( frame, channel, mask, true );
            frame.RightSidePanelExpanded = true;
        }

        /// <summary>
        /// Create the thresholding params panel for given frame (allow channelIndex and maskIndex to be 
        /// not necessary to be the same as currently activated one))
        /// </summary>
        protected bool thresholdEnhancedImage( RecognitionFrame frame, int channelIndex, int maskIndex, int zIndex, int tIndex, int initialThreshold, bool forceOn ) {
            // SMThresholdParamsPanel Initialized here
            if( frame.RightSidePanel == null ) return false;

            // Sets up the threshold panel for a channel and mask that need not be the active ones.
            // It returns false when the frame has no side panel or no ModuleTag image exists,
            // since create is false. A panel is created when the frame has none under
            // softMatchingTag and wired to the preview and execute handlers. Its Tag remembers the
            // last channel/mask pair: for the same pair the panel is re-initialised only while its
            // tab is selected; for a new pair the overlay is cleared, the panel re-initialised and
            // shown, and with forceOn preview is switched on and its tab selected.
            Image originalimage = getTaggedImage( frame.ActiveFov, channelIndex, maskIndex, ModuleTag, false );

            if( originalimage == null ) return false;

            // Set up a template image 
            SMThresholdParamsPanel tpp = frame.RightSidePanel[softMatchingTag] as SMThresholdParamsPanel;
            if( tpp == null ) {
                // New tab with controls
                tpp = new SMThresholdParamsPanel();
                tpp.ViewMode = SVEnhancement.Controls.FendevoOpParamsPanel.OpViewMode.Debug;
                tpp.Dock = DockStyle.Fill;
                tpp.OpPreviewed += new EventHandler( thresholdPanel_OpPreviewed );
                tpp.OpExecuted += new EventHandler( thresholdPanel_OpExecuted );
                // add threshold preview changed event handler
                tpp.PreviewStateChanged += thresholdPanelPreviewStateChangedHandler;
                updating = true;
                frame.RightSidePanel[softMatchingTag] = tpp;
                updating = false;
            }

            // Create a dummy image as target.
            // Because I need to synchronize parameter without messing the overlay for original image
            Image templateimage = new Image( null, originalimage.IsFixedZ, originalimage.IsFixedT, originalimage.Location, originalimage.Extent, originalimage.Units, 8, originalimage.ImageType );

            // A new args object is used unless the Tag already holds one, which is then updated in
            // place below.
            ChannelMaskEventArgs param = new ChannelMaskEventArgs();
            if( tpp.Tag is ChannelMaskEventArgs ) {
                param = tpp.Tag as ChannelMaskEventArgs;
                if( param.ChannelIndex == channelIndex && param.MaskIndex == maskIndex ) {


                    if( frame.RightSidePanel.SelectedTab.Name == softMatchingTag ) {
                        tpp.Init( originalimage, templateimage, initialThreshold );
                        tpp.ShowThresholdControl();
                    }


                    return true; // parent recipe to keep track of different threshold and confidence image
                }
            }
            param.ChannelIndex = channelIndex;
            param.MaskIndex = maskIndex;
            tpp.Tag = param; // parent recipe to keep track of different threshold and confidence image

            // Clear current mask
            frame.Viewer.ActiveOverlay = null;

            // Load up attributes
            tpp.Init( originalimage, templateimage, initialThreshold );

            // Show control panel
            tpp.Visible = true;
            tpp.UpdateOutputPanel = false;
            tpp.ShowThresholdControl();

            if( forceOn ) {
                updating = true;
                tpp.Preview = forceOn;
                frame.RightSidePanel.SelectedTabName = softMatchingTag;
                updating = false;
            }


            return true;
        }

        /// <summary>
        /// Commits the panel's output to the active mask at the frame's Z and the viewer's T. The
        /// active channel and mask at execution time are used, not the pair stored in the panel's
        /// Tag. Afterwards preview is turned off, the mask shown and tabs updated; in learn mode
        /// the panel's parameters are written back to the thresholding recipe.
        /// </summary>
        public void thresholdPanel_OpExecuted( object sender, EventArgs e ) {
            SMThresholdParamsPanel thresholdParamsPanel = sender as SMThresholdParamsPanel;
            if( thresholdParamsPanel == null ) return;

            RecognitionFrame frame = thresholdParamsPanel.FindForm() as RecognitionFrame;
            if( frame == null ) return;

            if( thresholdParamsPanel.OutputImage == null ) {
                Msg.Error( "Internal error." );
                return;
            }

            // Copy the result to the mask.
            FieldViewer viewer = frame.Viewer;
            int channelIndex = viewer.ActiveChannelIndex;
            int maskIndex = viewer.ActiveMaskIndex;

            Image inputImage = thresholdParamsPanel.OutputImage;
            Image outputImage = ImagingUtility.GetMask( viewer.ActiveFov, channelIndex, maskIndex );

            if( inputImage == null || outputImage == null ) {
                Msg.Error( "Internal error." );
                return;
            }

            int selectZ = frame.Z;
            int selectT = viewer.T;

            // Only this one plane is copied; other planes of the mask keep their contents.
            outputImage.SetPixels( selectZ, selectT, inputImage.GetPixels( selectZ, selectT, false ) );

            thresholdParamsPanel.Preview = false;
            viewer.ShowMask( viewer.ActiveChannelIndex, viewer.ActiveMaskIndex, true );
            viewer.UpdateTabs();

            if( CoreModule.InLearnMode ) {
                // Update thresholding recipe
                SVRecognition.Instance.UpdateThresholdingRecipe( thresholdParamsPanel.Params, true, true );
            }

        }

        /// <summary>
        /// Redraws the preview overlay: with Preview on, the panel's output bitmap is shown as a
        /// red mask overlay; with it off, the overlay is removed. Calls from a hidden panel or from
        /// a panel outside a RecognitionFrame are ignored.
        /// </summary>
        private void thresholdPanel_OpPreviewed( object sender, EventArgs e ) {
            // Refreshing, sent by sync with templateimage
            SMThresholdParamsPanel tpp = sender as SMThresholdParamsPanel;
            if( tpp == null || !tpp.Visible ) return;

            RecognitionFrame frame = tpp.FindForm() as RecognitionFrame;
            if( frame == null ) return;

            FieldViewer viewer = frame.Viewer;

            // Transform thresholdimage to mask overlay
            if( tpp.Preview ) {
                // A null bitmap leaves the current overlay in place.
                System.Drawing.Bitmap thresholdimage = tpp.GetOutputBitmap();
                if( thresholdimage != null ) {
                    viewer.ActiveOverlay = new MaskOverlayImageDrawing( thresholdimage, Color.Red );
                }
            }
            else {
                viewer.ActiveOverlay = null;
            }

            frame.Refresh();
        }
        #endregion ( Handel button Click )
        #endregion
    }
}
