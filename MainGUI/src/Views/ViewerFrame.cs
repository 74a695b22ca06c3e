/*
 * Shows a set of imaging fields in a presenter-driven frame and wires its toolbar, zoom bar, chart
 * tabs and status bar to a FieldViewer. Init builds the viewer and its side views, gathers
 * per-channel delegates and chart tabs into a ViewingFrameViewModel, and ShowWPFFrame hands that
 * model to a FramePresenter, registers every handler and shows the frame. All handlers are
 * closures over the Viewer field and change gallery state directly. The toggle-off and
 * toggle-on/Triangulation handlers pass a saved image substitution to each other through the
 * FieldList tag "SavedSubstitution~". TestFrame is a separate plain form holding a viewer and a
 * data panel side by side.
 */
using System;
using System.Windows.Forms;

using SVCell.Core;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Presenters;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Utility.Enums;
using ValbeVio.MainGUI.Examination.Thresholding;
using DravoNia.Mining;
using System.Linq;
using System.Collections.Generic;

namespace ValbeVio.MainGUI.Views
{
    public class ViewerFrame: Form, IView
    {
        private static Lazy<ThresholdControlPanel> ThrCP = new Lazy<ThresholdControlPanel>(() => new ThresholdControlPanel { AutoTarget = true, ShowOverlayTogglePanel = false });

        /// <summary>
        /// Created in Init, which every constructor runs. Every handler and the Model property
        /// reach the gallery through this field, so none of them work before Init.
        /// </summary>
        private FieldViewer Viewer;

        #region IModelView Interface
        /// <summary>
        /// The getter returns the viewer's list. The setter stores null or a FieldList as is, wraps
        /// a lone Field in a one-element list, and throws ArgumentException for any other model
        /// type.
        /// </summary>
        public IModel Model
        {
            get { return this.Viewer.FList; }
            set
            {
                if (value == null || value is FieldList)
                {
                    this.Viewer.FList = (FieldList)value;
                }
                else if (value is Field)
                {
                    this.Viewer.FList = new FieldList(new Field[] { (Field)value });
                }
                else
                {
                    throw new ArgumentException("Expected a FieldList.");
                }
            }
        }

        public Form ContainerForm { get { return this; } }

        /// <summary>
        /// Selection state is kept in the main form's field/subset tree, keyed by this frame's
        /// model, not in the frame itself.
        /// </summary>
        public bool Selected
        {
            get { return MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.isSelected(this.Model); }
            set { MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SetSelected(this.Model, value); }
        }

        public void UpdateView()
        {
            ;// nothing to do
        }
        #endregion

        #region CTOR

        /// <summary>
        /// Chains to the list constructor with an empty FieldList, so Init still runs.
        /// </summary>
        public ViewerFrame() : this(new FieldList()) { ; }
        /// <summary>
        /// Wraps the single field in a new list before Init.
        /// </summary>
        public ViewerFrame(Field fov)
        {
            FieldList list = new FieldList();
            list.Add(fov);
            Init(list);
        }
        public ViewerFrame(FieldList list)
        {
            Init(list);
        }

        /// <summary>
        /// The viewer is created and given its list before the delegate builders run, because those
        /// builders read Viewer.Gallery. The side views are built over the same viewer or list.
        /// </summary>
        private void Init(FieldList fovList)
        {
            Viewer = new FieldViewer();
            Viewer.Gallery.DXViewer = true;
            Viewer.FList = fovList;

            var galleryVM = new GalleryViewerViewModel(Viewer.Gallery);
            var talridorView = new WinHostView(new TalridorEqControl(Viewer));
            var galleryView = new ValbeVio.Presentation.Views.GalleryViewer(galleryVM);
            var rdcView = new WinHostView(new ExpDataViewer(fovList));

            List<Delegate> channelBehavior;
            List<string> channelNames;
            List<Delegate> maskBehavior;
            // Builds three parallel lists, one entry per channel of the active field, so index i
            // in each refers to channel i.
            GetChannelMaskBehavior(out channelNames, out channelBehavior, out maskBehavior);

            var viewingFrameModel = new ViewingFrameViewModel(galleryView, rdcView, talridorView, GetChartTabs(), 
                                                                channelBehavior, channelNames, maskBehavior);

            ShowWPFFrame(viewingFrameModel);
        }

        /// <summary>
        /// Converts each Settings.ZoomPcts value to float for the zoom bar. The presenter is set up
        /// in a fixed order, and ShowFrame comes last so every handler is in place before the frame
        /// appears.
        /// </summary>
        private void ShowWPFFrame(ViewingFrameViewModel model)
        {
            List<float> zoomPercentages = new List<float>();
            for (int i = 0; i < Settings.ZoomPcts.Length; i++)
            {
                zoomPercentages.Add((float)Settings.ZoomPcts[i]);
            }

            // Choosing a zoom level writes it straight to the gallery scale, so picking 50 sets
            // ScaleFactor to 50.
            SwapScale swapScale = (float f) => { Viewer.Gallery.ScaleFactor = f; };
            ZoomBarViewModel zoomViewModel = new ZoomBarViewModel(zoomPercentages, Viewer.Gallery.ScaleFactor, swapScale);

            FramePresenter presenter = new FramePresenter(model);

            presenter.LaunchBootstrapper();
            presenter.PrepareZoomBar(zoomViewModel);
            presenter.PrepareToolbar(GetButtonEvents(), GetToggleOnEvents(), 
                                        GetToggleOffEvents(), GetRadioSwitchEvents(), GetChannelMaskContextMenu());

            // The presenter hands back the status-panel callback as an untyped Delegate. It is
            // later called through DynamicInvoke with four strings.
            Delegate temp;
            presenter.PrepareStatusPanel(out temp);
            SetupGalleryEvents(temp);
            
            presenter.RegisterCloseCommand();
            // Flips the WinForms viewer's visibility each time the display-type command fires.
            voidMethod logicDisplayToggle = () => { Viewer.Visible = !Viewer.Visible; };
            presenter.RegisterToggleDisplayTypeCommand(logicDisplayToggle);

            presenter.ShowFrame();
        }

        /// <summary>
        /// Each mouse move over the gallery rebuilds the status text for the cursor position and
        /// pushes it to the status panel.
        /// </summary>
        private void SetupGalleryEvents(Delegate temp)
        {
            Viewer.Gallery.MouseMove += (object o, MouseEventArgs e) =>
            {
                GetSomeText(e.Location.X, e.Location.Y, temp);
            };
        }

        [Spec(78)]
        [Spec(79)]
        private Dictionary<string, WinHostView> GetChartTabs()
        {
            // Charts and headers are parallel arrays of seven, paired by index. The headers become
            // dictionary keys, so a repeated header would make Add throw.
            var charts = new Control[] { new HistogramPlot(), new ScatterPlot(), new ScatterPlot3D(), new TracePlot(), new TraceGrid(), new DisplacementPlot(), new LineagePlot(Viewer.Gallery) };
            var headers = new string[] { "Histogram", "Dot Plot", "3D Dot Plot", "Trace Plot", "Trace Plots", "Directional", "Lineage" };

            var tabs = new Dictionary<string, WinHostView>();
            for (int i = 0; i < headers.Length; i++)
            {
                tabs.Add(headers[i], new WinHostView(charts[i]));
            }
            return tabs;
        }

        /// <summary>
        /// For each channel of the active field, adds the shared channel-switch handler, the
        /// channel name and a loader that builds that channel's mask menu. The channel handler is
        /// created once on the first pass and reused, because its int argument picks the channel. A
        /// channel that is not a FourDimensional makes the Name lookup throw.
        /// </summary>
        private void GetChannelMaskBehavior(out List<string> channelNames, out List<Delegate> channelBehavior,
                                                out List<Delegate> maskBehavior)
        {
            channelBehavior = new List<Delegate>();
            maskBehavior = new List<Delegate>();
            channelNames = new List<string>();
            tabSwitched channelHandler = null;
            
            for (int i = 0; i < Viewer.Gallery.ActiveFov.Channels.Count; i++)
            {
                if (channelHandler == null)
                {
                    channelHandler = (int channelIndex) => { Viewer.Gallery.ActiveChannel = channelIndex; };
                }
                tabSwitched handler = channelHandler;
                channelBehavior.Add(handler);
                channelNames.Add((Viewer.Gallery.ActiveFov.Channels[i] as FourDimensional).Name);
                // The mask array for channel i is fetched here and captured by the loader, so
                // later loads use the masks found at construction.
                var masks = ImagingUtility.GetMasks(Viewer.Gallery.ActiveFov, i);
                // The for variable is shared across iterations, so without this copy every closure
                // would see the final i, which equals the channel count.
                var iteratorCopy = i;
                
                // The loader ignores its channelIndex argument and uses the captured channel. It
                // maps each mask name to the same toggle handler, and when two masks share a name
                // only the first is kept.
                ViewingFrameViewModel.MaskGroupLoad load = (int channelIndex, out Dictionary<string, Delegate> behavior) =>
                {
                    tabSwitched maskHandler = null;
                    behavior = new Dictionary<string, Delegate>();
                    for (int j = 0; j < masks.Length; j++)
                    {
                        if (maskHandler == null)
                        {
                            // Toggles the layer (captured channel, sel). If a matching pair is
                            // already in MaskLayers it is removed, otherwise it is added. For
                            // example, layers [(0,1)] become [] after selecting mask 1 on channel
                            // 0, and [(0,1),(0,2)] after selecting mask 2. The gallery is then
                            // redrawn and refocused.
                            maskHandler = (int sel) =>
                            {
                                ChannelMaskPair newChannelMaskPair = new ChannelMaskPair(iteratorCopy, sel);
                                var newList = new List<ChannelMaskPair> { newChannelMaskPair };
                                ChannelMaskPair removal = null;
                                // ForEach keeps only the last match, so a call removes at most one
                                // entry even when duplicates exist.
                                Viewer.Gallery.MaskLayers.ForEach(ml =>
                                {
                                    if (ml.Channel == newChannelMaskPair.Channel && ml.Mask == newChannelMaskPair.Mask)
                                    {
                                        removal = ml;
                                    }
                                });
                                if (removal != null)
                                {
                                    Viewer.Gallery.MaskLayers.Remove(removal);
                                }
                                else
                                {
                                    Viewer.Gallery.MaskLayers.Add(newChannelMaskPair);
                                }
                                Viewer.Gallery.Refresh();
                                Viewer.Gallery.Focus();
                            };
                        }
                        tabSwitched handler2 = maskHandler;
                        if (!behavior.ContainsKey(masks[j].Name))
                        {
                            behavior.Add(masks[j].Name, handler2);
                        }                        
                    }
                };                
                maskBehavior.Add((ViewingFrameViewModel.MaskGroupLoad)load);                
            }
        }

        /// <summary>
        /// Builds the same toggle as GetChannelMaskBehavior, but for the context menu, keyed by
        /// channel name and then by mask name. The mask index comes from the sender, which must be
        /// a boxed int or the cast throws InvalidCastException. A repeated channel name makes the
        /// outer Add throw.
        /// </summary>
        private Dictionary<string, Dictionary<string, EventHandler>> GetChannelMaskContextMenu()
        {
            var contextMenu = new Dictionary<string, Dictionary<string, EventHandler>>();
            for (int i = 0; i < Viewer.Gallery.ActiveFov.Channels.Count; i++)
            {
                var iteratorCopy = i;
                var masks = ImagingUtility.GetMasks(Viewer.Gallery.ActiveFov, iteratorCopy);
                var menuItemMap = new Dictionary<string, EventHandler>();
                EventHandler maskHandler = null;
                for (int j = 0; j < masks.Length; j++)
                {
                    var iteratorCopy2 = (decimal)j;
                    if (maskHandler == null)
                    {
                        maskHandler = (object o, EventArgs e) =>
                        {
                            // Same toggle as the mask-tab handler: removes the matching (channel,
                            // mask) layer if present, otherwise adds it, then redraws.
                            ChannelMaskPair newChannelMaskPair = new ChannelMaskPair(iteratorCopy, (int)o);
                            var newList = new List<ChannelMaskPair> { newChannelMaskPair };
                            ChannelMaskPair removal = null;
                            Viewer.Gallery.MaskLayers.ForEach(ml =>
                            {
                                if (ml.Channel == newChannelMaskPair.Channel && ml.Mask == newChannelMaskPair.Mask)
                                {
                                    removal = ml;
                                }
                            });
                            if (removal != null)
                            {
                                Viewer.Gallery.MaskLayers.Remove(removal);
                            }
                            else
                            {
                                Viewer.Gallery.MaskLayers.Add(newChannelMaskPair);
                            }                                
                            Viewer.Gallery.Refresh();
                            Viewer.Gallery.Focus();
                        };
                    }
                    EventHandler handler = maskHandler;
                    if (!menuItemMap.ContainsKey(masks[(int)iteratorCopy2].Name))
                    {
                        menuItemMap.Add(masks[(int)iteratorCopy2].Name, handler);
                    }
                }

                contextMenu.Add((Viewer.Gallery.ActiveFov.Channels[i] as FourDimensional).Name, menuItemMap);
            }
            return contextMenu;
        }

        /// <summary>
        /// Handlers for the frame's plain buttons, keyed by button type.
        /// </summary>
        private Dictionary<RFrameButtonType, EventHandler> GetButtonEvents()
        {
            return new Dictionary<RFrameButtonType, EventHandler>()
            {
                { RFrameButtonType.FindMasks, (object o, EventArgs e) =>
                    { 
                        // Drops any mask overrides and hides mask layers.
                        Viewer.Gallery.MaskOverrides = null;   
                        Viewer.Gallery.MaskLayersOn = false;                       
                    }
                },
                { RFrameButtonType.MaskClear, (object o, EventArgs e) => 
                    {
                        // Resets the layers to only the viewer's active channel/mask pair and
                        // shows them.
                        Viewer.Gallery.MaskLayers.Clear();    
                        Viewer.Gallery.MaskLayers.Add(new ChannelMaskPair(Viewer.ActiveChannelIndex, Viewer.ActiveMaskIndex));
                        Viewer.Gallery.MaskLayersOn = true;
                        Viewer.SelectedMaskTabActive = true;  
                    }
                },
                { RFrameButtonType.Triangulation, (object o, EventArgs e) =>
                    {
                        // Shows mask layers, marks the last clicked tab item, and flags the
                        // selected-mask tab when the active pair is already a layer. A saved
                        // substitution is restored and its tag removed, so it is restored only
                        // once.
                        Viewer.Gallery.MaskLayersOn = true;
                        Viewer.LastClickedTabItem.ItemData = true;
                        foreach (var cmp in Viewer.Gallery.MaskLayers)
                        {
                            if (cmp.Channel == Viewer.ActiveChannelIndex && cmp.Mask == Viewer.ActiveMaskIndex)
                            {
                                Viewer.SelectedMaskTabActive = true;
                                break;
                            }
                        }
                        if (Viewer.FList.Tags.Contains("SavedSubstitution~"))
                        {
                            Viewer.ImageSubstitution = (KeyValuePair<string,ChannelMaskPair>)Viewer.FList.Tags["SavedSubstitution~"];
                            Viewer.FList.Tags.Remove("SavedSubstitution~");
                        }                          
                    }
                },
                { RFrameButtonType.FlipAll, (object o, EventArgs e) =>
                    {                        
                        // Null fields are skipped. Objects are deleted from each field before its
                        // Z and T axes are flipped.
                        FieldList fl = Viewer.FList;
                        foreach(var fov in fl.Fields)
                        {
                            if (fov != null)
                            {
                                fov.DeleteObjects();
                                fov.FlipZT();
                            }
                        }
                    }
                },
            };

        }

        /// <summary>
        /// Each radio choice activates a named gallery tool. If the tool is missing,
        /// AddAllKnownTools is called and the lookup retried, and nothing happens if it is still
        /// missing.
        /// </summary>
        private Dictionary<RFrameRadioButtonType, EventHandler> GetRadioSwitchEvents()
        {            
            return new Dictionary<RFrameRadioButtonType, EventHandler>()
            {
                { RFrameRadioButtonType.Selection, (object o, EventArgs e) => 
                    { 
                        if (Viewer.Gallery.GetTool("DefaultPointer") != null)
                        {
                            Viewer.Gallery.GetTool("DefaultPointer").Active = true;
                        }
                        else
                        {
                            Viewer.Gallery.AddAllKnownTools();
                            if (Viewer.Gallery.GetTool("DefaultPointer") != null)
                            {
                                Viewer.Gallery.GetTool("DefaultPointer").Active = true;
                            }
                        }
                    }
                },
                { RFrameRadioButtonType.Magnify, (object o, EventArgs e) => 
                    { 
                        if (Viewer.Gallery.GetTool("Magnifier") != null)
                        {
                            Viewer.Gallery.GetTool("Magnifier").Active = true;                                                
                        }
                        else
                        {
                            Viewer.Gallery.AddAllKnownTools();
                            if (Viewer.Gallery.GetTool("Magnifier") != null)
                            {
                                Viewer.Gallery.GetTool("Magnifier").Active = true;                                                
                            }
                        }
                    }
                },
            };
        }

        /// <summary>
        /// Toggle-on handlers. ToggleOverlays here undoes what the off handler stored.
        /// </summary>
        private Dictionary<RFrameToggleButtonType, EventHandler> GetToggleOnEvents()
        {
            return new Dictionary<RFrameToggleButtonType, EventHandler>()
                {
                     // TOGGLE IMAGE OVERLAYS
                    { RFrameToggleButtonType.ToggleOverlays, (object o, EventArgs e) => 
                            {
                                // Restores the substitution saved by toggle-off and removes the
                                // tag. If no tag is stored, the current substitution is left as it
                                // is.
                                if (Viewer.FList != null && Viewer.FList.Tags.Contains("SavedSubstitution~"))
                                {
                                    Viewer.ImageSubstitution = (KeyValuePair<string,ChannelMaskPair>)Viewer.FList.Tags["SavedSubstitution~"];
                                    Viewer.FList.Tags.Remove("SavedSubstitution~");
                                }
                            }
                    },
                    // SHOW FIELD OBJECTS
                    { RFrameToggleButtonType.AllObjects, (object o, EventArgs e) => 
                            {
                                Viewer.ShowFeatures = true;
                            }
                    },
                    // OVERLAY MASKS
                    { RFrameToggleButtonType.ActiveChannelMask, (object o, EventArgs e) =>
                            {
                                // Like MaskClear, replaces all layers with only the active
                                // channel/mask pair and shows them.
                                Viewer.Gallery.MaskLayers.Clear();    
                                Viewer.Gallery.MaskLayers.Add(new ChannelMaskPair(Viewer.ActiveChannelIndex, Viewer.ActiveMaskIndex));
                                Viewer.Gallery.MaskLayersOn = true;
                            }
                    }                   
                };
        }

        /// <summary>
        /// Toggle-off handlers, matched by type with the toggle-on handlers.
        /// </summary>
        private Dictionary<RFrameToggleButtonType, EventHandler> GetToggleOffEvents()
        {
            return new Dictionary<RFrameToggleButtonType, EventHandler>()
                {
                     // TOGGLE IMAGE OVERLAYS
                    { RFrameToggleButtonType.ToggleOverlays, (object o, EventArgs e) => 
                            {
                                // The current substitution is saved only when it is not already
                                // "BLANK", so turning overlays off twice does not overwrite the
                                // saved one with the blank. For example, a substitution of
                                // ("X",(1,2)) is stored, "BLANK" with pair (0,0) is shown, and
                                // toggling on brings ("X",(1,2)) back.
                                if (Viewer.ImageSubstitution.Key != "BLANK")
                                {
                                    Viewer.FList.Tags["SavedSubstitution~"] = Viewer.ImageSubstitution;
                                }
                                Viewer.ImageSubstitution = new KeyValuePair<string,ChannelMaskPair>(
                                                            "BLANK", new ChannelMaskPair(0,0));
                            }
                    },
                    // OVERLAY MASKS
                    { RFrameToggleButtonType.ActiveChannelMask, (object o, EventArgs e) =>
                            {
                                Viewer.Gallery.MaskOverrides = null;
                                Viewer.Gallery.MaskLayersOn = false;   
                            }
                    },
                    // SHOW FIELD OBJECTS
                    { RFrameToggleButtonType.AllObjects, (object o, EventArgs e) => 
                            {
                                Viewer.ShowFeatures = false;
                            }
                    }
                };
        }

        /// <summary>
        /// Delegate types give the lambdas a concrete type before they are stored or passed as
        /// Delegate.
        /// </summary>
        private delegate void voidMethod();
        private delegate void SwapScale(float f);
        private delegate void resizeBehavior();
        private delegate void tabSwitched(int i);

        #endregion

        #region StatusStrip
        /// <summary>
        /// Builds the position, pixel and field-name parts of the status text for a gallery point.
        /// The finally block always sends the text, so an early return sends blank parts. If an
        /// exception occurs, the text is still sent before the exception propagates.
        /// </summary>
        private void GetSomeText(int x, int y, Delegate temp)
        {
            string xyzt = "";
            string pix = "";
            string nam = "";

            try
            {
                Field f = Viewer.Gallery.MousedFov;
                // Without a field under the cursor, or one with no channels, only blank position
                // and pixel text are sent.
                if (f == null || f.Channels.Count == 0) return;
                nam = string.Format("{0}", f.Name);

                System.Drawing.PointF loc = Viewer.Gallery.MapToFov(new System.Drawing.Point(x, y));
                int ch = Viewer.Gallery.ActiveChannel;
                // A negative active channel falls back to channel 0, whose image then supplies the
                // resolution and the name.
                Image img = (Image)f.Channels[ch >= 0 ? ch : 0];

                if (f.GetBounds().Contains(loc))
                {
                    // Field coordinates are scaled by the image resolution. For example, loc.X 10
                    // with XRes 0.5 shows 5.0.
                    double xPix = loc.X * (double)img.Units.XRes;
                    double yPix = loc.Y * (double)img.Units.YRes;
                    // Fields wider or taller than 999 get six-character X/Y columns instead of
                    // five, so the values stay aligned.
                    var dimFormat = (int)f.Extent.Width > 999 || (int)f.Extent.Height > 999 ? "X:{0,6:0.0}  Y:{1,6:0.0}  Z:{2}  T:{3}" : "X:{0,5:0.0}  Y:{1,5:0.0}  Z:{2}  T:{3}";
                    xyzt = string.Format(dimFormat, xPix, yPix,
                        Viewer.Gallery.Guide.Z, Viewer.Gallery.Guide.T);

                    // Channel -1 shows every channel's value at the point, joined as "RGB: (a, b,
                    // c)".
                    if (ch == -1)
                    {
                        pix = "RGB: (" + StringUtil.FormatList(ImagingUtility.GetPixelChannels(f, (int)loc.X, (int)loc.Y, Viewer.Gallery.Guide.Z, Viewer.Gallery.Guide.T), ", ") + ")";
                    }
                    else
                    {
                        int p = (int)img.GetPixel((int)loc.X, (int)loc.Y, Viewer.Gallery.Guide.Z, Viewer.Gallery.Guide.T);
                        pix = string.Format("{0}: ({1})", img.Name, p);

                        // When an applicable intensity mapping changes the raw value, the mapped
                        // value is appended. For example, raw 200 mapped to 100 shows "Name: (200)
                        // (100)".
                        IntensityMap map2 = Viewer.Model.GetMapping(Viewer.Gallery.MousedView, ch, false);
                        if (map2 != null && map2.IsApplicableTo(img))
                        {
                            int mapped = (int)map2.Map(p);
                            if (mapped != p)
                                pix += string.Format(" ({0})", mapped);
                        }
                    }

                    // The top mask's value at the point is read at Z 0 and T 0 and appended after
                    // " / ".
                    ChannelMaskPair maskPair = Viewer.Gallery.TopMask;
                    if (maskPair != null)
                    {
                        Image mask = maskPair.GetMask(f);
                        if (mask != null)
                        {
                            var mpix = mask.GetPixel((int)loc.X, (int)loc.Y, 0, 0);
                            pix += string.Format(" / {0}", mpix);
                        }
                    }
                }
            }
            finally
            {
                // The callback gets the constant "HI", the active field's base grid size as "W X
                // H", the field name and the combined position and pixel text.
                var mse = string.Format("{0} {1}", xyzt, pix);
                var nut = nam;
                var wsh = Viewer.Gallery.ActiveFov.BaseGrid.Width + " X " + Viewer.Gallery.ActiveFov.BaseGrid.Height;
                temp.DynamicInvoke("HI", wsh, nut, mse);
            }
        }

        #endregion

        #region IView Interface
        /// <summary>
        /// Explicit IView members forward to the Form's own visibility and Close.
        /// </summary>
        bool IView.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        void IView.Close() { this.Close(); }
        #endregion
    }

    /// <summary>
    /// Plain form with a menu, a status strip and a split container. The viewer fills the left
    /// panel and an ExpDataViewer fills the right.
    /// </summary>
    public class TestFrame : Form
    {
        protected Imaging.FieldViewer viewer;
        protected Imaging.ExpDataViewer rdc;
        protected Imaging.TalridorEqControl lut;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private Syncfusion.Windows.Forms.Tools.SplitContainerAdv mainSplitContainer;

        /// <summary>
        /// Layout is suspended while the viewer's list is replaced, then resumed.
        /// </summary>
        public FieldList Fields
        {
            get { return this.viewer.FList; }
            set
            {
                this.SuspendLayout();
                this.viewer.FList = value;
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because initPanels adds controls to
        /// mainSplitContainer, which it creates.
        /// </summary>
        public TestFrame()
        {
            this.InitializeComponent();
            this.initPanels();
        }

        private void initPanels()
        {
            this.viewer = new Imaging.FieldViewer();
            this.viewer.Dock = DockStyle.Fill;
            this.mainSplitContainer.Panel1.Controls.Add(this.viewer);

            this.lut = new Imaging.TalridorEqControl(viewer);
            this.lut.Dock = DockStyle.Fill;

            this.rdc = new Imaging.ExpDataViewer();
            this.rdc.Dock = DockStyle.Fill;
            this.mainSplitContainer.Panel2.Controls.Add(this.rdc);
        }

        /// <summary>
        /// Disposes the designer container, if there is one, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.mainSplitContainer = new Syncfusion.Windows.Forms.Tools.SplitContainerAdv();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(818, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.openToolStripMenuItem.Text = "Open";
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.closeToolStripMenuItem.Text = "Close";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 515);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(818, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.BackgroundColor = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Vertical, System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(235)))), ((int)(((byte)(240))))), System.Drawing.Color.FromArgb(((int)(((byte)(207)))), ((int)(((byte)(211)))), ((int)(((byte)(221))))));
            this.mainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitContainer.FixedPanel = Syncfusion.Windows.Forms.Tools.Enums.FixedPanel.Panel1;
            this.mainSplitContainer.HotBackgroundColor = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Vertical, System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(240)))), ((int)(((byte)(171))))), System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(223)))), ((int)(((byte)(103))))));
            this.mainSplitContainer.HotExpandLine = System.Drawing.Color.FromArgb(((int)(((byte)(101)))), ((int)(((byte)(107)))), ((int)(((byte)(207)))));
            this.mainSplitContainer.Location = new System.Drawing.Point(0, 24);
            this.mainSplitContainer.Name = "mainSplitContainer";
            this.mainSplitContainer.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.mainSplitContainer.Panel1.BackgroundColor = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Rectilinear, System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(194)))), ((int)(((byte)(203))))), System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(227)))), ((int)(((byte)(231))))));
            this.mainSplitContainer.Panel2.BackgroundColor = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Rectilinear, System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(194)))), ((int)(((byte)(203))))), System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(227)))), ((int)(((byte)(231))))));
            this.mainSplitContainer.PanelToBeCollapsed = Syncfusion.Windows.Forms.Tools.Enums.CollapsedPanel.Panel1;
            this.mainSplitContainer.Size = new System.Drawing.Size(818, 491);
            this.mainSplitContainer.SplitterDistance = 300;
            this.mainSplitContainer.Style = Syncfusion.Windows.Forms.Tools.Enums.Style.Office2010;
            this.mainSplitContainer.TabIndex = 4;
            this.mainSplitContainer.Text = "splitContainerAdv1";
            // 
            // TestFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(818, 537);
            this.Controls.Add(this.mainSplitContainer);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "TestFrame";
            this.Text = "TestFrame";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

        

}
