/*
 * A dialog for volume rendering settings: it shows a checkable tree of the rendered objects of the
 * active field of view, grouped by channel, beside the settings panel of the selected node. The
 * constructor seeds the tree through SurfaceTreeViewUtility and joins the active frame's viewer
 * guide. From then on the guide calls Sync, which compares the guide's channel and time with the
 * last ones seen and rebuilds or refreshes nodes. Checking a node toggles its panel's rendering
 * and copies the check state onto related nodes while ignoreTreeSelection is raised. The static
 * Current property and Show keep a single dialog on screen, and Dispose takes the dialog back out
 * of the guide.
 */
using Syncfusion.Windows.Forms.Tools;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls.RenderingTreeControls;
using ValbeVio.MainGUI.DotNetBar;
using System.Diagnostics;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.Controls
{
	/// <summary>
	/// Dialog that shows the rendered objects in a tree and the settings panel of the selected object.
	/// </summary>
	[DocumentationAttribute("Volume Rendering", Category= "Controls",
			Summary = @"
Displays Z series images in 3D volume with 3D mask overlays and trajectory display.

Toolbar Icon: [[File:Icon_Rendering.png]]",
			Actions = @"
*User Interaction:
*# Mouse Controls
*#* Rotate: Volume can be rotated up/down, left/right by mouse left-click and drag inside the display area
*#* Move: Volume can be moved left/right, up/down by mouse right-click and drag inside the display area
*#* Zoom/Scale: Volume zoom/scale can be adjusted by mouse scrollwheel
*# Mask overlay: Mask overlay can be toggled On/Off by
*#* Clicking on mask tab
*#* Clicking 'View Overlay' button [[File:Icon_ViewOverlay.png]] 
*#* Via Channel/Mask Manager
*# Trajectory overlay: Trajectory overlay can be toggled On/Off by
*#* Clicking 'Toggle bounding box' button [[File:Icon_BoundingBox.png]]
*# Projection mode dropdown: Selects the projection mode:
*#* Max Projection: Renders using the maximum intensity projection
*#* Alpha Blending: Renders using alpha-blending projection
*#* Mask Z Alpha: Renders mask overlays using Z-based alpha projection
*#** Pixels at a higher Z plane have a higher alpha value [[File:Projection_Example.png]]
*# 'Reset Camera' button: Resets the camera position and angle to their default values [[File:ResetCamera_Example.png]]
*# Z-scale dropdown: Selects the Z-scaling value [[File:ZScale_Example.png]]
*# Special Conditions/Limitations:
*#* In multi-point of FOV list, only the first image will be rendered under 3D volume mode
*#* Masks belonging to another channel cannot be overlayed on the current channel
*#* Color/RGB volume display is not supported
",
			Misc = @"

")]
	public class ViewerSettingsDialog : System.Windows.Forms.Form, IFrameSynced
    {
        #region Private Fields

		// Wiki-style image markup strings, in the same form as the ones embedded in the
		// documentation attribute text above.
		private const string DIALOG_EXAMPLE = "[[File:ViewerSettingsDialog_Example.png]]";
		private const string ZSCALE_EXAMPLE = "[[File:ZScale_Example.png]]";
		private const string RESETCAMERA_EXAMPLE = "[[File:ResetCamera_Example.png]]";
		private const string PROJECTION_EXAMPLE = "[[File:Projection_Example.png]]";
		private const string VIEWOVERLAY_ICON = "[[File:Icon_ViewOverlay.png]]";
		private const string BOUNDINGBOX_ICON = "[[File:Icon_BoundingBox.png]]";
		private const string RENDERING_ICON = "[[File:Icon_Rendering.png]]";
		private const string DIALOG_ICON = "[[File:Icon_ViewerSettingsDialog.png]]";

		/// <summary>
		/// The location of the user in the stack.
		/// </summary>
		IFrameCursor guide;

		/// <summary>
		/// The current time point; also stored in the state.
		/// </summary>
		int t;

		/// <summary>
		/// the current chanel
		/// </summary>
		int c;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The logger.
        /// </summary>
		LogMessenger Msg;

        /// <summary>
        /// Internal reference to the DisplayModel
        /// </summary>
		private DravoNia.Imaging.DisplayModel displayModel;

        // Builds and finds the channel nodes and their settings nodes in treeView. It stays null
        // when the constructor returns early because there is no active frame or field of view.
        private SurfaceTreeViewUtility treeUtil;

        // Set once the dialog has left the guide, either in Dispose or in the finalizer, so that a
        // late Sync call does no tree work.
        private bool isDisposing;

        // The frame whose guide this dialog joined in the constructor.
        private RecognitionFrame guideFrame;

        // Raised only while SetCheckedWithNoSelection copies a check state, so the AfterCheck
        // events that this change fires return at once instead of toggling panels again.
        private bool ignoreTreeSelection;

        private System.Windows.Forms.ColorDialog colorDialog1;
        // Holds at most one control at a time: the panel of the selected SettingsNode, swapped in
        // by treeViewAdv1_AfterSelect.
        private System.Windows.Forms.Panel settingsPanel;
        private Syncfusion.Windows.Forms.Tools.TreeViewAdv treeView;
        private System.Windows.Forms.CheckBox renderSurfaceCheckBox;

        // After construction this holds either the track model's current mode or, when that mode
        // is Off, DrawLineToTracedContacts, so it is never Off.
        [DocumentationAttribute("Viewer Settings Dialog", Category = "Controls",
            Summary = "\r\n\t\tThis control gives a hierarchical view of the objects being rendered and access to the controls for them.\r\n\r\n\t\tToolbar Icon: [[File:Icon_ViewerSettingsDialog.png]]\r\n\r\n\t\t[[File:ViewerSettingsDialog_Example.png]]",
            Actions = "\r\n\t\t*Using this control:\r\n\t\t*# Left click the Render Sufraces button to toggle on and off the action of rendering surfaces\r\n\t\t*# Left click a tree node to access the associated panel controls of that object type\r\n\t\t",
            Misc = "\r\n\r\n\t\t")]
        private ContactDisplayMode contactDisplayMode = ContactDisplayMode.DrawLineToTracedContacts;

        #endregion

        #region Renderables Enum

        private enum RenderObjects
        {
            BoundingBoxObject,
            VolumeObject,
            SurfaceObject,
            MasksObject,
            TracksObject,
            ContactsObject
        };

        #endregion

        #region Static Fields

        // Backing field for Current. It can still point at a disposed form, which the getter
        // hides.
        private static ViewerSettingsDialog current;

        #endregion

        #region Constructors and Destructors

        /// <summary>
		/// Initializes a new instance of the <see cref="ViewerSettingsDialog"/> class.
		/// </summary>
		/// <param name="model"> The model to use.
		/// </param>
		public ViewerSettingsDialog(DisplayModel model, RecognitionFrame activeRF)
		{
		   	// Must run first so that treeView exists before any channel node is added to it.
		   	InitializeComponent();

			this.Msg = new LogMessenger("ViewerSettingsDialog");
			this.displayModel = model;
			// Surface opacity is reset to full (255) each time a dialog is created.
			this.displayModel.VolumeModel.SurfaceOpacity = 255;
            if (this.displayModel.TrackModel.ShowContactsMode != ContactDisplayMode.Off)
                this.contactDisplayMode = this.displayModel.TrackModel.ShowContactsMode;
            else
                this.contactDisplayMode = ContactDisplayMode.DrawLineToTracedContacts;

			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

			// The tree and the guide use the main form's active frame, which is not necessarily
			// the activeRF argument.
			RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;

            // With no active frame or field of view, construction ends here. The tree stays empty,
            // treeUtil stays null, no guide is joined, and the dialog does not follow activeRF
            // closing.
            if (activeForm == null)
                return;

            if (activeForm.ActiveFov == null)
                return;

            this.treeUtil = new SurfaceTreeViewUtility();
			// Seeds channel 0 at time 0, which matches the initial values of c and t. A first Sync
			// with guide.C equal to 0 therefore keeps this node rather than rebuilding it.
			treeUtil.AddChannelNode(this.treeView, activeForm.ActiveFov, 0, 0, 0, displayModel);
            
            // the cursor
			activeForm.Viewer.Guide.Add(this, SyncPriority.BEFORE_MOST);
			// Remembered so that Dispose removes the dialog from this frame's guide even if
			// another frame has become active by then.
			this.guideFrame = activeForm;

			Msg.Info("Viewer Settings Dialog fully initialized.");

			// Closing activeRF also closes this dialog, which leads to Dispose.
			activeRF.FormClosing += new FormClosingEventHandler(activeRF_FormClosing);
		}

		
		void activeRF_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.Close();
		}
		#endregion

		// Removes the dialog from the guide of whichever frame is active when the finalizer runs,
		// and marks the dialog as having left the guide.
		~ViewerSettingsDialog()
		{
			// uninit code here
			RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;
			if (activeForm == null) return;
			activeForm.Viewer.Guide.Remove(this);
			isDisposing = true;
			this.guide = null;
		}

        #region Properties

        // Returns null for a disposed instance, so a closed dialog counts as absent and a new one
        // can take its place.
        public static ViewerSettingsDialog Current
        {
            get
            {
                if (current != null && !current.IsDisposed)
                    return current;
                else 
                    return null;
            }
            set
            {
                current = value;
            }
        }

        // The first dialog shown becomes Current and is shown normally. A later instance restores
        // the existing dialog if it is minimized, brings it to the front, and disposes itself
        // without ever being shown.
        public void Show()
        {
            if (ViewerSettingsDialog.Current == null)
                ViewerSettingsDialog.Current = this;
            else if (ViewerSettingsDialog.Current != this)
            {
                if (ViewerSettingsDialog.Current.WindowState == FormWindowState.Minimized)
                    ViewerSettingsDialog.Current.WindowState = FormWindowState.Normal;
                ViewerSettingsDialog.Current.BringToFront();
                this.Dispose();
                return;
            }
            base.Show();
        }
        #endregion

        #region IFrameSynced Members

        /// <summary>
		/// Gets or sets the guide.
		/// </summary>
		/// <value>The guide.</value>
		public IFrameCursor Guide
		{
			[DebuggerStepThrough()]
			get { return guide; }
			set { this.guide = value; }
		}

		/// <summary>
		/// Synchronizes this instance with the guide.
		/// </summary>
		public void Sync(FrameDims dims, SeekContext context)
		{
            // Any seek other than FULL disables the dialog and skips the update; the next FULL
            // seek enables it again.
            if (context != SeekContext.FULL)
            {
                this.Enabled = false;
                return;
            }
            else
                this.Enabled = true;
			RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;
			// Does no work without a guide or an active frame, or after the dialog has left the
			// guide.
			if (this.guide == null 
				|| activeForm == null
                || isDisposing)
				return;

			// we assume that z-plane was already "synced"
            bool tc = t != guide.T;
            // The change flags are computed before c and t are overwritten. For example, last c =
            // 0 and guide.C = 2 give cc = true, then c becomes 2, and syncTree rebuilds the tree
            // for channel 2.
            bool cc = (c != guide.C);

            c = guide.C;
            t = guide.T;
            syncTree(activeForm.ActiveFov, cc, tc);
		}

        // A channel change rebuilds the channel nodes. When c is -1 there is one node for each
        // channel of fov; for example, with three channels the nodes are 0, 1 and 2, all at time
        // t. Otherwise only channel c is added. Any change then lets treeUtil refresh what depends
        // on c and t; a change of time alone skips the rebuild.
        private void syncTree(Field fov, bool cChanged, bool tChanged)
        {
            // The guide can still call in after the tree control has been disposed.
            if (this.treeView.IsDisposed) return;
            // look if the channel needs to update
            if (cChanged)
            {
                if (c == -1)
                {
                    treeUtil.RemoveAllChannelNodesExcept(this.treeView, -1);
                    for (int i = 0; i < fov.Channels.Count; i++)
                    {
                        treeUtil.AddChannelNode(this.treeView, fov, i, 0, t, displayModel);
                    }
                }
                else
                {
                    treeUtil.RemoveAllChannelNodesExcept(this.treeView, c);
                    treeUtil.AddChannelNode(this.treeView, fov, c, 0, t, displayModel);
                }
            }
           
            // see if the node's panel needs updating
            if (tChanged || cChanged)
            {
                treeUtil.UpdateIfNeeded(fov, this.treeView, c, 0, t);
            }
        }

        // Refreshes a panel that has just been shown, for the current time t. For volume surfaces,
        // the channel is the panel's own channel when c is -1 and c otherwise. Panel types with
        // nothing to refresh are listed on purpose, so that any unknown type reaches the throw.
        void UpdateNodePanel(UserControl panel)
        {
            RecognitionFrame recognitionFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (recognitionFrame == null) return;

            if (panel is ContactRenderingSettingsPanel)
            {
                // update contacts
                ((ContactRenderingSettingsPanel)panel).UpdateContacts(recognitionFrame.ActiveFov, 0, t, true);
            }
            else if (panel is MaskRenderingSettingsPanel)
            {
                // A single mask node is refreshed through treeUtil, using the panel's own channel
                // index rather than c.
                treeUtil.UpdateMask(recognitionFrame.ActiveFov, treeView, ((MaskRenderingSettingsPanel)panel).ChannelIndex, 0, t);
            }
            else if (panel is MasksRenderingSettingsPanel)
            {
                // update masks
                ((MasksRenderingSettingsPanel)panel).UpdateMasksPanel(t);
            }
            else if (panel is RawVolumeRenderingSettingsPanel)
            {
                // no updates to do.
            }
            else if (panel is SurfaceRenderingSettingsPanel)
            {
                // no updates to do.
            }
            else if (panel is TrackRenderingSettingsPanel)
            {
                // update tracks
                if (this.c == -1)
                    ((TrackRenderingSettingsPanel)panel).UpdateTracks(recognitionFrame.ActiveFov, 0, t);
                else
                    ((TrackRenderingSettingsPanel)panel).UpdateTracks(recognitionFrame.ActiveFov, 0, t);
            }
            else if (panel is VolumeSurfaceRenderingSettingsPanel)
            {
                // update volume surface
                if (c == -1)
                    ((VolumeSurfaceRenderingSettingsPanel)panel).UpdateVolumeSurface(ImagingUtility.GetChannelGuid(recognitionFrame.ActiveFov, ((VolumeSurfaceRenderingSettingsPanel)panel).ChannelIndex), t);
                else 
                    ((VolumeSurfaceRenderingSettingsPanel)panel).UpdateVolumeSurface(ImagingUtility.GetChannelGuid(recognitionFrame.ActiveFov, c), t);
            }
            else if (panel is MaskVolumeRenderingSettingsPanel)
            {
            }
            else
            {
                // Every panel type created for the tree must be handled above; anything else fails
                // loudly.
                throw new Exception("Invalid control panel type in node panel.");
            }
        }
        #endregion

        // Copies n's check state onto s while the flag is raised, so s's own AfterCheck returns
        // without toggling s's panel.
        private void SetCheckedWithNoSelection(TreeNodeAdv s, TreeNodeAdv n)
        {
            this.ignoreTreeSelection = true;
            s.Checked = n.Checked;
            this.ignoreTreeSelection = false;
        }

        // Reacts to a user check. It shows the selected node's panel, selects the checked node,
        // toggles that node's rendering, copies the state onto related nodes, and then has the
        // renderer refresh its masks.
        private void treeViewAdv1_AfterCheck(object sender, TreeNodeAdvEventArgs e)
        {
            if (this.ignoreTreeSelection)
                return;
            // Indeterminate states are ignored, so only a definite on or off toggles anything.
            if (e.Node.CheckState != CheckState.Indeterminate)
            {
                treeViewAdv1_AfterSelect(this, new EventArgs());

                if (e.Node is SettingsNode)
                {
                    SettingsNode n = (SettingsNode)e.Node;
                    if (!this.ignoreTreeSelection)
                    {
                        // The checked node becomes the selected node both in the control and in
                        // treeUtil.
                        this.treeView.SelectedNode = n;
                        treeUtil.SelectedNode = n;
                    }

                    if (n.Panel is ContactRenderingSettingsPanel)
                    {
                        ((ContactRenderingSettingsPanel)n.Panel).ToggleContacts(n.Checked);
                    }
                    else if (n.Panel is MaskRenderingSettingsPanel)
                    {
                        ((MaskRenderingSettingsPanel)n.Panel).ToggleMask(n.Checked);
                    }
                    else if (n.Panel is MasksRenderingSettingsPanel)
                    {

                        ((MasksRenderingSettingsPanel)n.Panel).ToggleMasks(n.Checked);
                        // Child mask nodes only follow the checkbox here; their own panels are not
                        // toggled one by one.
                        foreach (SettingsNode sn in n.Nodes)
                        {
                            SetCheckedWithNoSelection(sn, e.Node);
                        }
                    }
                    else if (n.Panel is RawVolumeRenderingSettingsPanel)
                    {
                        ((RawVolumeRenderingSettingsPanel)n.Panel).ToggleVolume(n.Checked);
                        // The volume check is mirrored onto the raw-volume node under every
                        // channel node and stored in ShowVolume. All channels therefore share one
                        // on/off state.
                        foreach (KeyValuePair<int, TreeNodeAdv> vp in treeUtil.ChannelNodes)
                        {
                            foreach (SettingsNode sn2 in vp.Value.Nodes)
                            {
                                if (sn2.Panel is RawVolumeRenderingSettingsPanel)
                                    SetCheckedWithNoSelection(sn2, e.Node);
                            }
                        }
                        this.displayModel.VolumeModel.ShowVolume = n.Checked;
                    }
                    else if (n.Panel is SurfaceRenderingSettingsPanel)
                    {
                        ((SurfaceRenderingSettingsPanel)n.Panel).ToggleSurface(n.Checked);
                        // The child nodes of a surface node take its check state.
                        foreach (SettingsNode sn2 in n.Nodes)
                        {
                            SetCheckedWithNoSelection(sn2, e.Node);
                        }
                    }
                    else if (n.Panel is TrackRenderingSettingsPanel)
                    {
                        ((TrackRenderingSettingsPanel)n.Panel).ToggleTracks(n.Checked);
                        // Track nodes sit two levels below each channel node. Each of them takes
                        // the new state, and ShowFeatures follows it.
                        foreach (KeyValuePair<int, TreeNodeAdv> vp in treeUtil.ChannelNodes)
                        {
                            foreach (SettingsNode sn in vp.Value.Nodes)
                            {
                                foreach (SettingsNode sn2 in sn.Nodes)
                                {
                                    if (sn2.Panel is TrackRenderingSettingsPanel)
                                        SetCheckedWithNoSelection(sn2, e.Node);
                                }
                            }
                        }
                        this.displayModel.ShowFeatures = n.Checked;
                        ToggleBoundingButton(n.Checked, ToolBarAndMenuManager.Instance);
                    }
                    else if (n.Panel is VolumeSurfaceRenderingSettingsPanel)
                    {
                        ((VolumeSurfaceRenderingSettingsPanel)n.Panel).ToggleVolumeSurface(n.Checked);
                    }
                    else if (n.Panel is MaskVolumeRenderingSettingsPanel)
                    {
                        ((MaskVolumeRenderingSettingsPanel)n.Panel).ToggleVolumeMask(n.Checked);
                    }
                    else
                    {
                        throw new Exception("Invalid control panel type in node panel.");
                    }
                }
                else if (e.Node != null)
                {
                    // A plain node, such as a channel node, passes its state to its direct
                    // children. Because the flag is raised, their AfterCheck handlers return at
                    // once, so only the checkboxes change and no panel is toggled.
                    foreach (TreeNodeAdv tna in e.Node.Nodes)
                        SetCheckedWithNoSelection(tna, e.Node);
                }
                else
                {
                    // A null node reaches this throw.
                    throw new Exception("Invalid Node type was checked in surface tree view.");
                }

                RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;
                if (activeForm == null) return;

                // After every definite check change, the renderer, if there is one, refreshes its
                // masks for the current c and t.
                if (activeForm.Viewer.VolumeRenderer != null)
                {
                    activeForm.Viewer.VolumeRenderer.UpdateMasks(c, t);
                }
            }
        }

        private void ToggleBoundingButton(bool on, ToolBarAndMenuManager tbamm)
        {
            tbamm.GetBarItem("ToggleAllObjectBoundary");
            RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;
        }

        private void treeViewAdv1_AfterSelect(object sender, EventArgs e)
        {
            // Acts only when the selected node's panel is not already shown. A node that is not a
            // SettingsNode leaves the settings area empty.
            if (!treeUtil.IsNodeDisplaying(this.treeView.SelectedNode))
            {
                treeUtil.SelectedNode = this.treeView.SelectedNode;
                this.settingsPanel.Controls.Clear();
                if (this.treeView.SelectedNode is SettingsNode)
                {
                    this.settingsPanel.Controls.Add(((SettingsNode)this.treeView.SelectedNode).Panel);
                    UpdateNodePanel(((SettingsNode)this.treeView.SelectedNode).Panel);
                }

            }
        }

        private void renderSurfaceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RecognitionFrame activeForm = MainForm.Instance.ActiveRecognitionFrame;
            if (activeForm == null) return;

            // TurnOnSurfaceRendering returns false when surface rendering cannot be turned on.
            // When the box is being checked, the user is told why and the box is unchecked again.
            // That change re-enters this handler with Checked false, which skips the message and
            // runs syncTree, so syncTree runs twice in this case.
            if (!activeForm.Viewer.VolumeRenderer.TurnOnSurfaceRendering(this.renderSurfaceCheckBox.Checked)
                && this.renderSurfaceCheckBox.Checked)
            {
                MainForm.ShowMessageBox("Image has exceeded the maximum number of individual objects for surface rendering (65536). Try thresholding or cropping the image.",
                    "Cannot Enable Surface Rendering.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                this.renderSurfaceCheckBox.Checked = !this.renderSurfaceCheckBox.Checked;
            }
            // The tree is rebuilt as if both channel and time had changed.
            syncTree(activeForm.ActiveFov, true, true);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components first.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Leaves the guide of the frame joined in the constructor. Setting guideFrame to null
            // makes a second Dispose skip this block.
            if (disposing && guideFrame != null)
            {
                guideFrame.Viewer.Guide.Remove(this);
                guideFrame = null;
                isDisposing = true;
                this.guide = null;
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
            Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.treeView = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
            this.settingsPanel = new System.Windows.Forms.Panel();
            this.renderSurfaceCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).BeginInit();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.AccelerateScrolling = Syncfusion.Windows.Forms.AccelerateScrollingBehavior.Immediate;
            treeNodeAdvStyleInfo1.EnsureDefaultOptionedChild = true;
            this.treeView.BaseStylePairs.AddRange(new Syncfusion.Windows.Forms.Tools.StyleNamePair[] {
            new Syncfusion.Windows.Forms.Tools.StyleNamePair("Standard", treeNodeAdvStyleInfo1)});
            // 
            // 
            // 
            this.treeView.HelpTextControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView.HelpTextControl.Location = new System.Drawing.Point(0, 0);
            this.treeView.HelpTextControl.Name = "helpText";
            this.treeView.HelpTextControl.Size = new System.Drawing.Size(49, 15);
            this.treeView.HelpTextControl.TabIndex = 0;
            this.treeView.HelpTextControl.Text = "help text";
            this.treeView.InteractiveCheckBoxes = true;
            this.treeView.Location = new System.Drawing.Point(0, 29);
            this.treeView.Name = "treeView";
            this.treeView.ShowCheckBoxes = true;
            this.treeView.Size = new System.Drawing.Size(161, 447);
            this.treeView.TabIndex = 25;
            this.treeView.Text = "treeViewAdv1";
            // 
            // 
            // 
            this.treeView.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
            this.treeView.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView.ToolTipControl.Location = new System.Drawing.Point(0, 0);
            this.treeView.ToolTipControl.Name = "toolTip";
            this.treeView.ToolTipControl.Size = new System.Drawing.Size(41, 15);
            this.treeView.ToolTipControl.TabIndex = 1;
            this.treeView.ToolTipControl.Text = "toolTip";
            this.treeView.AfterSelect += new System.EventHandler(this.treeViewAdv1_AfterSelect);
            this.treeView.AfterCheck += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvEventHandler(this.treeViewAdv1_AfterCheck);
            // 
            // settingsPanel
            // 
            this.settingsPanel.Location = new System.Drawing.Point(164, 1);
            this.settingsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.settingsPanel.Name = "settingsPanel";
            this.settingsPanel.Size = new System.Drawing.Size(260, 475);
            this.settingsPanel.TabIndex = 26;
            // 
            // renderSurfaceCheckBox
            // 
            this.renderSurfaceCheckBox.AutoSize = true;
            this.renderSurfaceCheckBox.Location = new System.Drawing.Point(10, 6);
            this.renderSurfaceCheckBox.Name = "renderSurfaceCheckBox";
            this.renderSurfaceCheckBox.Size = new System.Drawing.Size(151, 17);
            this.renderSurfaceCheckBox.TabIndex = 27;
            this.renderSurfaceCheckBox.Text = "Enable Surface Rendering";
            this.renderSurfaceCheckBox.UseVisualStyleBackColor = true;
            this.renderSurfaceCheckBox.Visible = false;
            this.renderSurfaceCheckBox.CheckedChanged += new System.EventHandler(this.renderSurfaceCheckBox_CheckedChanged);
            // 
            // ViewerSettingsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(426, 478);
            this.Controls.Add(this.renderSurfaceCheckBox);
            this.Controls.Add(this.settingsPanel);
            this.Controls.Add(this.treeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ViewerSettingsDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Volume Render Settings";
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
