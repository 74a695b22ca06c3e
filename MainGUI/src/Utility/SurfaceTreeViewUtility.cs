/*
 * Builds and keeps up a settings tree in a TreeViewAdv, one top node per channel. Each channel
 * node holds a raw Volume node, a volume Mask node and a Surface node, and the Surface node holds
 * surface Volume, Mask (with per-mask children), Tracks and Contacts nodes. Built channel nodes
 * are cached by channel index; lookups and removals go through that cache, and GetMasksNode walks
 * channel, then Surface, then Masks by NodeTag type. UpdateIfNeeded is the refresh path: it fills
 * empty Masks nodes, refreshes the panel of the selected node, pushes global settings to every
 * panel, then asks the active recognition frame's renderer to update its masks. Callers must keep
 * SelectedNode in step with the tree, since the refresh dispatches on it.
 */
using System;
using System.Collections.Generic;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Controls.RenderingTreeControls;
using Syncfusion.Windows.Forms.Tools;
using DravoNia.Imaging;
using DravoNia.Modeling;
using System.Windows.Forms;
using Microsoft.Win32;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.Utility
{
    public class SurfaceTreeViewUtility
    {
        
        /// <summary>
        /// Keyed by channel index; each value's Tag is a NodeTag of type Channel with that same
        /// index. Removing a node from the tree leaves its entry here, so AddChannelNode can
        /// re-attach the cached node later.
        /// </summary>
        private Dictionary<int, TreeNodeAdv> channelNodes;
        /// <summary>
        /// Set by callers. UpdateIfNeeded dispatches on this node, while UpdateTracks and
        /// UpdateContacts read tree.SelectedNode instead.
        /// </summary>
        private TreeNodeAdv selectedNode;
        private LogMessenger Msg;

        public SurfaceTreeViewUtility()
        {
            Msg = new LogMessenger("SurfaceTreeUtility");
            channelNodes = new Dictionary<int, TreeNodeAdv>();
            selectedNode = null;
        }

        public TreeNodeAdv SelectedNode
        {
            get { return selectedNode; }
            set { selectedNode = value; }
        }

        /// <summary>
        /// Compares references, so only the exact cached node instance counts as displaying.
        /// </summary>
        public bool IsNodeDisplaying(TreeNodeAdv node)
        {
            return (node == selectedNode);
        }

        public Dictionary<int, TreeNodeAdv> ChannelNodes
        {
            get { return channelNodes; }
            set { channelNodes = value; }
        }
        #region ------ Tree Setup ---------
        /// <summary>
        /// Searches the cache by the NodeTag index of each stored node. On a match it re-attaches
        /// that node to the tree if needed and returns null, so null here means the channel already
        /// exists, not a failure. For example, a second call for channel 2 returns null and builds
        /// nothing.
        /// </summary>
        public TreeNodeAdv AddChannelNode(TreeViewAdv tree, Field fov, int channelIndex, int maskIndex, int tFrame, DisplayModel model)
        {
            foreach (KeyValuePair<int, TreeNodeAdv> entry in channelNodes)
            {
                if (((NodeTag)entry.Value.Tag).Index == channelIndex)
                {
                    if (!tree.Nodes.Contains(entry.Value))
                    {
                        tree.Nodes.Add(entry.Value);
                    }
                        
                    return null;
                }
            }
            // channelIndex must be a valid index into fov.ChannelNames.
            TreeNodeAdv channelNode = new TreeNodeAdv(fov.ChannelNames[channelIndex]);
            channelNode.Checked = true;

            // Children are added in this order: Volume, Mask, Surface; GetMasksNode later finds
            // Surface by its tag type, not by position.
            AddRawVolumeNode(fov, channelNode, channelIndex, tFrame, model);
            AddVolumeMaskNode(channelNode, model);
            AddSurfaceNode(fov, channelNode, channelIndex, maskIndex, tFrame, model);

            // The tag must be set before caching, because the lookup loop above casts every cached
            // node's Tag to NodeTag.
            channelNode.Tag = new NodeTag(NodeTag.NodeTypes.Channel, channelIndex);

            // Dictionary.Add throws on a duplicate key; the loop above prevents that only while
            // each cached tag index equals its key.
            channelNodes.Add(channelIndex, channelNode);
            tree.Nodes.Add(channelNode);
            channelNode.ExpandAll();
            Msg.Debug("Channel Node " + channelNode.Text + " added with " + channelNode.Nodes.Count + " children.");
            return channelNode;
        }

        public SettingsNode AddRawVolumeNode(Field fov, TreeNodeAdv channelNode, int channelIndex, int tFrame, DisplayModel model)
        {
            // Each node gets its own fresh RenderSettingsModel rather than a shared one.
            RenderSettingsModel globalTVSM = new RenderSettingsModel();
            SettingsNode volumeNode = new SettingsNode("Volume", new RawVolumeRenderingSettingsPanel(channelIndex, tFrame, globalTVSM, model));
            // The checkbox mirrors the display model's ShowVolume flag.
            volumeNode.Checked = model.VolumeModel.ShowVolume;
            volumeNode.Tag = new NodeTag(NodeTag.NodeTypes.RawVolume, 0);

            channelNode.Nodes.Add(volumeNode);
            Msg.Debug("Volume Node " + volumeNode.Text + " added.");
            return volumeNode;
        }

        public SettingsNode AddVolumeMaskNode(TreeNodeAdv channelNode, DisplayModel model)
        {
            SettingsNode volumeMaskNode = new SettingsNode("Mask", new MaskVolumeRenderingSettingsPanel(model));
            volumeMaskNode.Tag = new NodeTag(NodeTag.NodeTypes.RawVolumeMask, 0);

            channelNode.Nodes.Add(volumeMaskNode);
            // The checkbox is set after the node is attached; its state comes from ShowVolumeMask.
            volumeMaskNode.Checked = model.VolumeModel.ShowVolumeMask;
            Msg.Debug("Volume Mask Node " + volumeMaskNode.Text + " added.");
            return volumeMaskNode;
        }
 
        public SettingsNode AddSurfaceNode(Field fov, TreeNodeAdv channelNode, int channelIndex, int maskIndex, int tFrame, DisplayModel model)
        {
            RenderSettingsModel globalSVSM = new RenderSettingsModel();
            SettingsNode surfaceNode = new SettingsNode("Surface", new SurfaceRenderingSettingsPanel(globalSVSM));
            // The checkbox is read back from the constructed panel's Settings.Shown.
            surfaceNode.Checked = ((SurfaceRenderingSettingsPanel)surfaceNode.Panel).Settings.Shown;
            surfaceNode.Tag = new NodeTag(NodeTag.NodeTypes.Surface, 0);

            // All four children are built before the Surface node itself is attached to the
            // channel node.
            AddVolumeNode(fov, surfaceNode, channelIndex, tFrame, model);
            AddMasksNode(fov, surfaceNode, channelIndex, maskIndex, tFrame, model.VolumeModel);
            AddTracksNode(fov, surfaceNode, channelIndex, maskIndex, tFrame, model);
            AddContactsNode(fov, surfaceNode, channelIndex, maskIndex, tFrame, model);

            channelNode.Nodes.Add(surfaceNode);
            Msg.Debug("Surface Node " + surfaceNode.Text + " added with" + surfaceNode.Nodes.Count + " children.");

            return surfaceNode;
        }

        public SettingsNode AddVolumeNode(Field fov, SettingsNode surfaceNode, int channelIndex, int tFrame, DisplayModel model)
        {
            RenderSettingsModel globalVVSM = new RenderSettingsModel();
            SettingsNode volumeNode = new SettingsNode("Volume", new VolumeSurfaceRenderingSettingsPanel(channelIndex, tFrame, globalVVSM, model));
            volumeNode.Checked = ((VolumeSurfaceRenderingSettingsPanel)volumeNode.Panel).Settings.Shown;
            volumeNode.Tag = new NodeTag(NodeTag.NodeTypes.SurfaceVolume, 0);

            surfaceNode.Nodes.Add(volumeNode);
            Msg.Debug("SurfaceVolume Node " + volumeNode.Text + " added.");

            return volumeNode;
        }

        public SettingsNode AddMasksNode(Field fov, SettingsNode surfaceNode, int channelIndex, int maskIndex, int tFrame, VolumeDisplayModel model)
        {
            RenderSettingsModel globalMVSM = new RenderSettingsModel();
            // Shown is set before the model is handed to the panel whose Settings.Shown then sets
            // the checkbox.
            globalMVSM.Shown = true;
            SettingsNode maskNode = new SettingsNode("Mask", new MasksRenderingSettingsPanel(channelIndex, tFrame, globalMVSM, model));
            maskNode.Checked = ((MasksRenderingSettingsPanel)maskNode.Panel).Settings.Shown;
            maskNode.Tag = new NodeTag(NodeTag.NodeTypes.Masks, 0);
            
            // AddMaskNode casts masksNode.Panel to MasksRenderingSettingsPanel, which holds here
            // because the node was just built with one.
            AddMaskNode(fov, channelIndex, maskIndex, tFrame, maskNode);
            
            surfaceNode.Nodes.Add(maskNode);
            Msg.Debug("Masks Node " + maskNode.Text + " added.");

            return maskNode;
        }

        public SettingsNode AddTracksNode(Field fov, SettingsNode surfaceNode, int channelIndex, int maskIndex, int tFrame, DisplayModel model)
        {
            RenderSettingsModel globalTVSM = new RenderSettingsModel();
            SettingsNode tracksNode = new SettingsNode("Tracks", new TrackRenderingSettingsPanel(fov, channelIndex, maskIndex, tFrame, globalTVSM, model.TrackModel));
            // Tracks visibility follows the display model's ShowFeatures flag.
            tracksNode.Checked = model.ShowFeatures;
            tracksNode.Tag = new NodeTag(NodeTag.NodeTypes.Tracks, 0);

            surfaceNode.Nodes.Add(tracksNode);
            Msg.Debug("Tracks Node " + tracksNode.Text + " added.");

            return tracksNode;
        }

        public SettingsNode AddContactsNode(Field fov, SettingsNode surfaceNode, int channelIndex, int maskIndex, int tFrame, DisplayModel model)
        {
            RenderSettingsModel globalTVSM = new RenderSettingsModel();
            globalTVSM.Shown = false;

            SettingsNode ContactsNode = new SettingsNode("Contacts", new ContactRenderingSettingsPanel(fov, channelIndex, maskIndex, tFrame, globalTVSM));
            // Checked only when contacts are drawn as lines and features are shown; any other
            // shape leaves it unchecked.
            ContactsNode.Checked = model.TrackModel.ShowContactsShape == ContactDisplayShape.Lines && model.ShowFeatures;
            ContactsNode.Tag = new NodeTag(NodeTag.NodeTypes.Contacts, 0);

            surfaceNode.Nodes.Add(ContactsNode);
            Msg.Debug("Contacts Node " + ContactsNode.Text + " added.");

            return ContactsNode;
        }

        /// <summary>
        /// Gathers the objects of frame tFrame with type Mask from each object set whose GUID
        /// resolves to a mask image of this channel, then adds one child for maskIndex. Returns
        /// null when maskIndex is not below fov.Masks.Count.
        /// </summary>
        public SettingsNode AddMaskNode(Field fov, int channelIndex, int maskIndex, int tFrame, SettingsNode masksNode)
        {
            SettingsNode maskNode =  null;
            List<VolumeObject> channelObjects = new List<VolumeObject>();
            RenderSettingsModel render_model=null;

            // The settings come from the active frame's renderer when available, so the panel can
            // share the renderer's global mask settings.
            render_model = GetRenderSettingsModel(channelIndex);

            foreach (KeyValuePair<Guid, List<VolumeObject>> pair in fov.VolumeObjects)
            {
                Image channelMask = ImagingUtility.GetMaskImageByGUID(fov, channelIndex, pair.Key);

                if (channelMask != null)
                {
                    foreach (VolumeObject vo in pair.Value)
                    {
                        if (vo.T == tFrame && vo.Type == VolumeDisplayType.Mask)
                        {
                            channelObjects.Add(vo);
                        }
                    }
                }
            }

            // Example: with two masks, maskIndex 2 adds no node and the method returns null.
            if (fov.Masks.Count > maskIndex)
            {
                maskNode = new SettingsNode((fov.Masks[maskIndex] as Image).Name, new MaskRenderingSettingsPanel(channelObjects, channelIndex, tFrame, render_model));
                maskNode.Checked = ((MaskRenderingSettingsPanel)maskNode.Panel).Settings.Shown;
                maskNode.Tag = new NodeTag(NodeTag.NodeTypes.Mask, maskIndex);

                // The parent Masks panel is told about the child only after it is in the tree.
                masksNode.Nodes.Add(maskNode);
                ((MasksRenderingSettingsPanel)masksNode.Panel).MaskNodeAdded(maskNode);
                Msg.Debug("Mask Node '" + maskNode.Text + "' added.");
            }
            
            return maskNode;
        }

        /// <summary>
        /// Asks the active recognition frame's renderer for its global Mask settings for the
        /// channel. With no active frame, or when the renderer returns null, a new default model is
        /// returned, so the result is never null.
        /// </summary>
        public static RenderSettingsModel GetRenderSettingsModel(int channelIndex)
        {
            RenderSettingsModel render_model =null;
            RecognitionFrame rgFrame=MainForm.Instance.ActiveRecognitionFrame;
            if (rgFrame != null)
            {
                render_model =rgFrame.Viewer.VolumeRenderer.GetGlobalSettings(NodeTag.NodeTypes.Mask, channelIndex);
            }
            if (render_model == null)
            {
                render_model = new RenderSettingsModel();
            }
            
            return render_model;
        }
        #endregion

        #region ------ Tree Removal ---------

        /// <summary>
        /// Each key comes from the cache itself, so the lookup inside RemoveChannelNode cannot
        /// miss. Nodes are removed from the tree only, so the dictionary is not changed while it is
        /// enumerated.
        /// </summary>
        public bool RemoveAllChannelNodesExcept(TreeViewAdv tree, int channelIndex)
        {
            bool success = true;
            foreach (KeyValuePair<int, TreeNodeAdv> entry in channelNodes)
            {
                if (entry.Key != channelIndex)
                {
                    success &= RemoveChannelNode(tree, entry.Key);
                }
            }
            return success;
        }

        /// <summary>
        /// Returns false only when the channel was never cached; the cache entry is kept either
        /// way.
        /// </summary>
        public bool RemoveChannelNode(TreeViewAdv tree, int channelIndex)
        {
            try
            {
                tree.Nodes.Remove(channelNodes[channelIndex]);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Removes the first child of the channel's Masks node whose NodeTag index equals maskIndex
        /// and reports whether one was found. The channel must be cached and must have a Surface
        /// and a Masks node.
        /// </summary>
        public bool RemoveMaskNode(TreeViewAdv tree, int channelIndex, int maskIndex)
        {
            bool success = false;
            SettingsNode maskNode = GetMasksNode(tree, channelIndex);
            for (int i = 0; i < maskNode.Nodes.Count; i++)
            {
                if (((NodeTag)maskNode.Nodes[i].Tag).Index == maskIndex)
                {
                    maskNode.Nodes.RemoveAt(i);
                    success = true;
                    break;
                }
            }
            return success;
        }

        #endregion

        #region ------ Tree Updating ------
        
        /// <summary>
        /// A c of -1 means every channel. For example, with three channels and c = -1, each of
        /// channels 0 to 2 whose Masks node is empty gets a child for mask 0, whatever mask was
        /// passed.
        /// </summary>
        public void UpdateIfNeeded(Field fov, TreeViewAdv tree, int c, int mask, int t)
        {
            if (c == -1)
            {
                for (int i = 0; i < fov.Channels.Count; i++)
                {
                    // Every index below fov.Channels.Count needs a cached channel node, since
                    // GetMasksNode indexes the cache directly.
                    SettingsNode maskNode = GetMasksNode(tree, i);
                    if (maskNode.Nodes.Count == 0)
                    {
                        AddMaskNode(fov, i, 0, t, maskNode);
                    }
                }
            }
            else
            {
                SettingsNode maskNode = GetMasksNode(tree, c);
                if (maskNode.Nodes.Count == 0)
                {
                    AddMaskNode(fov, c, 0, t, maskNode);
                }
            }
            // Empty Masks nodes are filled even with no active frame; only the steps below need
            // one.
            RecognitionFrame rgFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (rgFrame == null)
            {
                return;
            }
            // Only the first matching panel type in this chain is refreshed.
            if (SelectedNode is SettingsNode && ((SettingsNode)selectedNode).Panel is MaskRenderingSettingsPanel)
            {
                // With c equal to -1 there is no single channel, so the panel's own channel index
                // is used.
                MaskRenderingSettingsPanel maskPanel = (MaskRenderingSettingsPanel)((SettingsNode)selectedNode).Panel;
                // The mask grid is rebuilt from the active frame's field, not from the fov
                // argument.
                UpdateMask(rgFrame.ActiveFov, tree, (c == -1) ? maskPanel.ChannelIndex : c, mask, t);
            }
            else if (SelectedNode is SettingsNode && ((SettingsNode)selectedNode).Panel is ContactRenderingSettingsPanel)
            {
                ((ContactRenderingSettingsPanel)((SettingsNode)selectedNode).Panel).UpdateContacts(fov, mask, t, true);
            }
            else if (SelectedNode is SettingsNode && ((SettingsNode)selectedNode).Panel is TrackRenderingSettingsPanel)
            {
                ((TrackRenderingSettingsPanel)((SettingsNode)selectedNode).Panel).UpdateTracks(fov, mask, t);
            }
            else if (SelectedNode is SettingsNode && ((SettingsNode)selectedNode).Panel is VolumeSurfaceRenderingSettingsPanel)
            {
                VolumeSurfaceRenderingSettingsPanel sourcePanel = ((VolumeSurfaceRenderingSettingsPanel)((SettingsNode)selectedNode).Panel);
                // The channel GUID is looked up in the active field; with c = -1 the panel's own
                // channel index is used.
                string channelGUID = (c==-1) ? ImagingUtility.GetChannelGuid(rgFrame.ActiveFov,sourcePanel.ChannelIndex):
                                              ImagingUtility.GetChannelGuid(rgFrame.ActiveFov,c);
                sourcePanel.UpdateVolumeSurface(channelGUID, t);
            }
            else if (SelectedNode is SettingsNode && ((SettingsNode)selectedNode).Panel is MasksRenderingSettingsPanel)
            {
                ((MasksRenderingSettingsPanel)((SettingsNode)selectedNode).Panel).UpdateMasksPanel(t);
            }

            // Global settings are pushed to all panels after the selected panel has been
            // refreshed.
            UpdateAllGlobals();

            // The renderer receives c as given, including -1.
            rgFrame.Viewer.VolumeRenderer.UpdateMasks(c, t);
        }

        public void UpdateAllGlobals()
        {
            // Walks every cached channel node, including ones currently detached from the tree.
            foreach (KeyValuePair<int, TreeNodeAdv> entry in channelNodes)
            {
                UpdateNodes(entry.Value);
            }
        }

        /// <summary>
        /// Recurses depth-first, so children are refreshed before their parent's panel. Every
        /// descendant is cast to SettingsNode by the foreach, so only SettingsNode children are
        /// allowed under a channel node.
        /// </summary>
        public void UpdateNodes(TreeNodeAdv node)
        {
            foreach (SettingsNode childNode in node.Nodes)
            {
                if (childNode.Nodes.Count > 0)
                {
                    UpdateNodes(childNode);
                }
                UpdateGlobalNodePanel(childNode.Panel);
            }
        }

        /// <summary>
        /// Dispatches on the panel's type; mask, masks, surface and volume-mask panels are left
        /// unchanged here.
        /// </summary>
        public void UpdateGlobalNodePanel(System.Windows.Forms.UserControl panel)
        {
            if (panel is TrackRenderingSettingsPanel)
            {
                ((TrackRenderingSettingsPanel)panel).UpdateGlobalTrack();
            }
            else if (panel is ContactRenderingSettingsPanel)
            {
                ((ContactRenderingSettingsPanel)panel).UpdateGlobalContact();
            }
            else if (panel is RawVolumeRenderingSettingsPanel)
            {
                ((RawVolumeRenderingSettingsPanel)panel).UpdateGlobalVolume();
            }
            else if (panel is VolumeSurfaceRenderingSettingsPanel)
            {
                ((VolumeSurfaceRenderingSettingsPanel)panel).UpdateGlobalVolumeSurfaceForCreation(-2);
            }

        }

        /// <summary>
        /// Rebuilds the object list from every object set whose mask belongs to the channel, and
        /// repopulates the grid once with it.
        /// </summary>
        public void UpdateMask(Field fov, TreeViewAdv tree, int channelIndex, int maskIndex, int tFrame)
        {
            // Contains prevents the same object from being added twice when it appears in more
            // than one matching object set.
            List<VolumeObject> channelObjects = new List<VolumeObject>();
            // Records whether any object set maps to a mask of this channel; if none does, the
            // tree is left as is.
            bool hasMask = false;
            foreach (KeyValuePair<Guid, List<VolumeObject>> pair in fov.VolumeObjects)
            {
                Image channelMask = ImagingUtility.GetMaskImageByGUID(fov, channelIndex, pair.Key);
                if (channelMask != null)
                {
                    hasMask = true;
                    foreach (VolumeObject vo in pair.Value)
                    {
                        if (vo.T == tFrame && vo.Type == VolumeDisplayType.Mask && !channelObjects.Contains(vo))
                        {
                            channelObjects.Add(vo);
                        }
                    }
                }
            }
            if (hasMask)
            {
                SettingsNode maskNode = GetMasksNode(tree, channelIndex);
                // An empty Masks node gets a new child built by AddMaskNode, which gathers its own
                // object list, and its grid is refreshed; otherwise the existing child is
                // repopulated with the list built above.
                if (maskNode.Nodes.Count == 0)
                {
                    SettingsNode maskNodeSettings = AddMaskNode(fov, channelIndex, maskIndex, tFrame, maskNode);
                    ((MaskRenderingSettingsPanel)maskNodeSettings.Panel).RefreshVolumeDataGrid();
                }
                else
                {
                    foreach (SettingsNode child in maskNode.Nodes)
                    {
                        // A child must match both the Mask type and maskIndex; only the first
                        // match is repopulated.
                        if (((NodeTag)child.Tag).Type == NodeTag.NodeTypes.Mask && ((NodeTag)child.Tag).Index == maskIndex)
                        {
                            ((MaskRenderingSettingsPanel)child.Panel).RepopulateGrid(channelObjects, tFrame);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the tree's selected panel is a track panel for the same channel; any
        /// other selection does nothing.
        /// </summary>
        public void UpdateTracks(Field fov, TreeViewAdv tree, int channelIndex, int maskIndex, int tFrame)
        {
            if (tree.SelectedNode is SettingsNode && ((SettingsNode)tree.SelectedNode).Panel is TrackRenderingSettingsPanel)
            {
                TrackRenderingSettingsPanel trackPanel = ((TrackRenderingSettingsPanel)((SettingsNode)tree.SelectedNode).Panel);
                if (trackPanel.GetChannelIndex() == channelIndex)
                {
                    trackPanel.UpdateTracks(fov, maskIndex, tFrame);
                }
            }
        }

        /// <summary>
        /// Same rule as UpdateTracks, for contact panels; the contacts are refreshed with the final
        /// flag set to true.
        /// </summary>
        public void UpdateContacts(Field fov, TreeViewAdv tree, int channelIndex, int maskIndex, int tFrame)
        {
            if (tree.SelectedNode is SettingsNode && ((SettingsNode)tree.SelectedNode).Panel is ContactRenderingSettingsPanel)
            {
                ContactRenderingSettingsPanel contactPanel = ((ContactRenderingSettingsPanel)((SettingsNode)tree.SelectedNode).Panel);
                if (contactPanel.GetChannelIndex() == channelIndex)
                {
                    contactPanel.UpdateContacts(fov, maskIndex, tFrame, true);
                }
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an uncached channel. Returns null
        /// when the channel has no Surface node or the Surface node has no Masks child.
        /// </summary>
        private SettingsNode GetMasksNode(TreeViewAdv tree, int channelIndex)
        {   
            TreeNodeAdv cn = channelNodes[channelIndex];
            foreach (SettingsNode n in cn.Nodes)
            {
                if (((NodeTag)n.Tag).Type == NodeTag.NodeTypes.Surface)
                {
                    foreach (SettingsNode sn in n.Nodes)
                    {
                       if (((NodeTag)sn.Tag).Type == NodeTag.NodeTypes.Masks)
                       {
                           return sn;
                       }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
