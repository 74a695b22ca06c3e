/*
 * Shows registered models as a Windows Forms tree, with one top-level group node per supported
 * type. Features get an extra level of sub-group nodes, keyed by field and function tag. The
 * objectNodes dictionary maps each model to its single node. Every selection change funnels
 * through the SetSelected override, which works out the newly selected and deselected models,
 * raises the selection events and sends sample IDs out on the data link. Incoming data-link and GV
 * events turn IDs back into selection through setSelection with broadcasting held off.
 * Object-manager handlers add, rename and remove nodes, children are sorted by a native tree-view
 * message, and a shared context menu is built on demand and then shown or hidden per node type.
 */
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DevComponents.DotNetBar;
using MainGUI;
using ValbeVio.LicenseControl;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.MainGUI.Views;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Views;
using SVCell.Recipes;
using SVCell.Resources.WPF.Converters;
using SVCell.Tokens;
using SVCell.Views;
using SVCell.Wizard;
using SVCell.Wizard.Interfaces;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using Action = System.Action;
using Image = System.Drawing.Image;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Displays objects in a tree view. All objects are assigned a icon according to type.
    /// </summary>
    public class ObjectTreeView : TreeViewEx, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
    {
        #region events

        /// <summary>
        /// Raised by OnSelectedTypeChanged only when the runtime type of the last selected model
        /// differs from the previous one, including a change to or from null.
        /// </summary>
        public event EventHandler SelectedTypeChanged;
        public event SelectionChangedHandler BeforeSelectionChanged;
        /// <summary>
        /// Passes null as the deselected list, the same shape the SelectedObjects setter uses when
        /// it raises BeforeSelectionChanged itself.
        /// </summary>
        protected void callBeforeSelectionChanged(IModel[] selected) {
            if (BeforeSelectionChanged != null) {
                BeforeSelectionChanged(this, selected, null);
            }
        }
        public event SelectionChangedHandler SelectionChanged;
        /// <summary>
        /// Raises SelectionChanged with the models that were added to and dropped from the
        /// selection.
        /// </summary>
        protected void callSelectionChanged(IModel[] selected, IModel[] deselected) {
            if (SelectionChanged != null) {
                SelectionChanged(this, selected, deselected);
            }
        }
        public event SelectionChangedHandler AfterSelectionChanged;
        /// <summary>
        /// AfterSelectionChanged is raised from the finally block of SetSelected, so it fires even
        /// when that method returns false or only clears the selection.
        /// </summary>
        protected void callAfterSelectionChanged(IModel[] selected, IModel[] deselected) {
            if (AfterSelectionChanged != null) {
                AfterSelectionChanged(this, selected, deselected);
            }
        }
        /// <summary>
        /// Raised from OnMouseClick on a right click over an object node, before the data context
        /// menu is built and shown.
        /// </summary>
        public event NodeRightClickedHandler ObjectNodeRightClicked;
        /// <summary>
        /// Raised by AddType and by AddSupportedType, including when AddSupportedType finds the
        /// type already listed.
        /// </summary>
        public event EventHandler ItemAdded;

        #endregion

        #region props

        public virtual int ObjectCount
        {
            // Counts every registered model, including children that populateCollectionNode
            // registered under collection nodes, not only the direct children of group nodes.
            get { return objectNodes.Count; }
        }
        public virtual IModel[] Objects
        {
            get
            {
                // The order follows the dictionary's key enumeration, not the visual order of the
                // tree.
                IModel[] objs = new IModel[objectNodes.Count];
                objectNodes.Keys.CopyTo(objs, 0);
                return objs;
            }
        }
        /// <summary>
        /// Scans each registered node and its subtree with findNode and returns the first node
        /// whose Data equals the model. This costs one pass over all registered nodes instead of a
        /// single dictionary lookup. It also finds nodes that sit in the subtree of a registered
        /// node.
        /// </summary>
        public virtual ObjectTreeNode this[IModel m] {
            get
            {
                // faster equivalent of FirstOrDefault
                foreach (ObjectTreeNode tn in objectNodes.Values) {
                    ObjectTreeNode objNode = findNode(tn, m);
                    if (objNode != null)
                        return objNode;
                }
                return null;
            }
        }

        public virtual int SelectedObjectCount
        {
            get
            {
                // Only object nodes with data count, so group nodes, feature sub-group nodes and
                // nodes whose Data was cleared by Remove are left out.
                return selNodes.Count(t =>
                {
                    ObjectTreeNode selNode = t as ObjectTreeNode;
                    return selNode != null && selNode.Data != null;
                });
            }
        }
        [DesignerSerializationVisibility(
        DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual IModel SelectedObject
        {
            // lastSelected is the Data of the last node in the most recent non-empty list that
            // SetSelected accepted, and is null when that list started with a group node.
            get { return lastSelected; }
            // Wraps a single model in a one-element array; null clears the selection through the
            // setter below.
            set { SelectedObjects = (value == null) ? null : new IModel[] { value }; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual IModel[] SelectedObjects
        {
            get { return SelectedObjectsList.ToArray(); }
            set
            {
                // A null or empty value goes through SetSelected(null). SetSelected then clears
                // the base selection and returns before SelectionChanged, but
                // AfterSelectionChanged still fires with the previous selection as the deselected
                // list.
                if (value == null || value.Length < 1) {
                    BeginUpdate();
                    SetSelected(null);
                    EndUpdate();
                    FormsUtil.Refresh(this);
                    return;
                }
                IModel[] selected = value;
                // A handler of BeforeSelectionChanged can swap in a different selection by setting
                // ForceUpdateSelection. The value is read and reset to null here, so it affects
                // only this one assignment.
                if (BeforeSelectionChanged != null) {
                    BeforeSelectionChanged(this, selected, null);
                    if (forceUpdateSelection != null)
                        selected = forceUpdateSelection;
                    forceUpdateSelection = null;
                }

                BeginUpdate();

                // Models with no registered node are logged and skipped. If none remain, the
                // current selection is left as it was rather than cleared.
                var nodes = new List<TreeNode>(selected.Length);
                foreach (var m in selected) {
                    if (m != null) {
                        ObjectTreeNode node = this[m];

                        if (node == null) {
                            Msg.Debug("Ignored selection of unregistered object " + m.Name);
                            continue;
                        }

                        nodes.Add(node);
                    }
                }
                // nodes is never null here, so only the count matters.
                if (nodes != null && nodes.Count > 0) {
                    SetSelected(nodes);
                }

                EndUpdate();

                FormsUtil.Refresh(this);
            }
        }

        /// <summary>
        /// Builds a new list from selNodes in selection order on every read, so callers such as
        /// setSelection may change it without touching the tree.
        /// </summary>
        public virtual List<IModel> SelectedObjectsList {
            get {
                List<IModel> selObjs = new List<IModel>(selNodes.Count);
                // Node types other than ObjectTreeNode, and nodes whose Data is null, are filtered
                // out before the models are taken.
                selObjs.AddRange(selNodes.OfType<ObjectTreeNode>().Where(selNode => (selNode != null && selNode.Data != null)).Select(selNode => selNode.Data));
                return selObjs;
            }
        }

        /// <summary>
        /// When false, a right click still selects the node but no context menu is shown.
        /// </summary>
        public bool EnableContextMenu = true;
        [Browsable(false)]
        public int? GVSelectedSample {
            get { return _gvSelectedSample; }
            set {
                _gvSelectedSample = value;

                // sync the focuses to this samples ID.
                onDataFocusedChanged();
            }
        }
        [Browsable(false)]
        public virtual TreeNode ClickedNode
        {
            get { return clickedNode; }
        }
        [Browsable(false)]
        public virtual IModel ClickedObject
        {
            get
            {
                ObjectTreeNode n;
                n = clickedNode as ObjectTreeNode;
                if (n == null) { return null; }
                return n.Data;
            }
        }
        /// <summary>
        /// Object nodes copy their group's TypeInfo into Tag, so this works for both kinds of node.
        /// Feature sub-group nodes carry a Field in Tag and yield null.
        /// </summary>
        [Browsable(false)]
        public Type ClickedType
        {
            get
            {
                TypeInfo t;
                t = clickedNode.Tag as TypeInfo;
                if (t == null) { return null; }
                return t.Type;
            }
        }

        /// <summary>
        /// IsModelSupported matches these types exactly, so a subclass of a listed type is not
        /// supported unless it is listed too.
        /// </summary>
        [Browsable(false)]
        public Type[] SupportedIModelTypes
        {
            get { return supportedIModelTypes; }
            set { supportedIModelTypes = value; }
        }
        /// <summary>
        /// When true, HandleObjectsRegistered drops registration notifications, so newly registered
        /// objects get no nodes.
        /// </summary>
        [Browsable(false)]
        public bool IgnoreObjectsRegistered
        {
            get { return ignoreObjectsRegistered; }
            set { ignoreObjectsRegistered = value; }
        }

        protected bool ignoreObjectsRegistered;
        /// <summary>
        /// Meant to be set from a BeforeSelectionChanged handler. Both the SelectedObjects setter
        /// and beforeSelection read it once and then reset it.
        /// </summary>
        public IModel[] ForceUpdateSelection
        {
            get { return forceUpdateSelection; }
            set { forceUpdateSelection = value; }
        }
        /// <summary>
        /// Set by TurnOnGVMode and TurnOffGVMode; HandleViewModeChanged reads it to avoid switching
        /// on twice.
        /// </summary>
        public bool IsInGVMode { get; private set; }
        #endregion

        #region Members
        protected Hashtable disconnected = new Hashtable();
        /// <summary>
        /// Holds two kinds of text key in one table: the plural name of each top-level group, and
        /// "[field][function]" texts for feature sub-groups. A group and a sub-group with the same
        /// text would overwrite each other.
        /// </summary>
        protected Hashtable groupNodesByText = new Hashtable();
        /// <summary>
        /// Maps each supported Type to its top-level group node. Add, populateCollectionNode and
        /// AddFeatureGroup look up parents and tags here.
        /// </summary>
        protected Hashtable groupNodesByType = new Hashtable();
        /// <summary>
        /// Maps Type to a boxed icon index. Add unboxes it with an int cast, so every type added as
        /// a top-level object must have an entry from AddType.
        /// </summary>
        protected Hashtable iconIndexes = new Hashtable();
        // Keeps track of the last mouse location when the mouse was pressed
        // down so we can determine if the user is trying to drag or just click.
        protected Point mouseDownLocation = Point.Empty;
        /// <summary>
        /// Image 0 is the folder icon loaded in InitializeComponent. AddGroupNode and AddType
        /// append further icons, and their indexes are stored per type.
        /// </summary>
        protected ImageList icons;
        /// <summary>
        /// Set in OnMouseDown when the click logic has already run at mouse down, so the click
        /// event that follows does not run it a second time.
        /// </summary>
        private bool mouseClickOverride;
        private System.ComponentModel.IContainer components;
        private Type[] supportedIModelTypes;
        /// <summary>
        /// The last clicked node, also updated when SetSelected gets a single node with no modifier
        /// keys. Shift selection uses it as the anchor of the range.
        /// </summary>
        protected TreeNode clickedNode;
        /// <summary>
        /// Non-null only while Sort runs. CompareNodes indexes into its children, and Sort returns
        /// at once if it is already set.
        /// </summary>
        private TreeNode sortingNode;

        /// <summary>
        /// One node per model: Add returns the existing node for a registered model, and
        /// populateCollectionNode moves an existing node instead of creating a second.
        /// </summary>
        protected Dictionary<IModel, ObjectTreeNode> objectNodes = new Dictionary<IModel, ObjectTreeNode>();
        protected IModel lastSelected;
        /// <summary>
        /// Re-entrancy guard for SetSelected. Selection changes raised from its own events or from
        /// the base call return without work.
        /// </summary>
        protected bool settingSelection;

        /// <summary>
        /// Used by AddType when no object icon is given. It refers to the second image in the list.
        /// </summary>
        protected const int DefaultObjectIconIndex = 1;
        protected bool showEmpty = true;

        /// <summary>
        /// When false, HandleObjectsRemoved leaves nodes in place after their models are removed
        /// from the object manager.
        /// </summary>
        public bool RemoveNodeWhenDataRemoved = true;

        /// <summary>
        /// Collects parent nodes that received inserts while updates were suspended, each parent at
        /// most once.
        /// </summary>
        private readonly List<TreeNode> sortAfterUpdate = new List<TreeNode>();

        /// <summary>
        /// These handler fields are exposed through properties so a data-link hub can subscribe
        /// them. dataUpdatedHandler stays null, so this control does not react to data updates.
        /// </summary>
        protected DataLinkEventHandler dataRemovedHandler;
        protected DataLinkEventHandler2 dataSelectionChangedHandler;
        protected DataLinkEventHandler dataUpdatedHandler;
        protected bool focusLinkListeningEnabled;
        /// <summary>
        /// Backs GVModeBroadcastingEnabled. onDataFocusedChanged checks it before raising
        /// GVSelectionChanged.
        /// </summary>
        protected bool focuseLinkBroadcastingEnabled;
        protected bool dataLinkBroadcastingEnabled = true;
        protected bool dataLinkListeningEnabled = true;

        #endregion

        #region notification events

        /// <summary>
        /// When true, selecting a collection node also selects its direct children, as handled in
        /// SetSelected.
        /// </summary>
        public bool SelectContentsWithList = false;
        /// <summary>
        /// Bound in the constructors to the Handle methods below, for the owner to attach to the
        /// object manager's registered, updated and removed notifications.
        /// </summary>
        internal EventHandler<ObjectsEventArgs> ObjectsRegisteredHandler;
        internal EventHandler<ObjectsEventArgs> ObjectsRemovedHandler;
        internal EventHandler<ObjectsEventArgs> ObjectsUpdatedHandler;

        #endregion

        /// <summary>
        /// Wires the object-manager and data-link handlers to this instance. Tooltips are turned on
        /// so the ToolTipText set on recipe nodes is shown.
        /// </summary>
        public ObjectTreeView()
        {
            InitializeComponent();
            ObjectsRegisteredHandler = HandleObjectsRegistered;
            ObjectsUpdatedHandler = HandleObjectsUpdated;
            ObjectsRemovedHandler = HandleObjectsRemoved;
            dataSelectionChangedHandler = HandleDataSelectionChanged;
            dataUpdatedHandler = null;
            dataRemovedHandler = HandleDataRemoved;
            ShowNodeToolTips = true;
        }
        /// <summary>
        /// Wires the object-manager handlers and sets the supported types from the argument, so
        /// AddType calls for those types take effect at once.
        /// </summary>
        public ObjectTreeView(Type[] types)
        {
            InitializeComponent();
            ObjectsRegisteredHandler = HandleObjectsRegistered;
            ObjectsUpdatedHandler = HandleObjectsUpdated;
            ObjectsRemovedHandler = HandleObjectsRemoved;
            supportedIModelTypes = types;
        }

        #region GV stuff

        /// <summary>
        /// Swaps the ordinary data link for the GV link in both directions, then snapshots the
        /// sample IDs of the currently selected Features into GVSampleIDs.
        /// </summary>
        public void TurnOnGVMode() {
            this.DataLinkBroadcastingEnabled = false;
            this.DataLinkListeningEnabled = false;
            this.GVModeBroadcastingEnabled = true;
            this.GVModeLinkListeningEnabled = true;
            // Only selected objects that are Feature instances contribute an ID; other selected
            // models are ignored.
            GVSampleIDs = SelectedObjects.Where(obj => obj is Feature).Select(obj => ((Feature)obj).SampleID).ToList();
            IsInGVMode = true;
        }

        /// <summary>
        /// Restores the ordinary data link, turns off both GV links and resets GVSampleIDs to an
        /// empty list.
        /// </summary>
        public void TurnOffGVMode() {
            this.DataLinkBroadcastingEnabled = true;
            this.DataLinkListeningEnabled = true;
            this.GVModeBroadcastingEnabled = false;
            this.GVModeLinkListeningEnabled = false;
            GVSampleIDs = new List<int>();
            IsInGVMode = false;
        }

        /// <summary>
        /// Each read wraps HandleViewModeChanged in a new delegate. Delegates with the same target
        /// and method compare equal, so unsubscribing with a fresh read still works.
        /// </summary>
        public EventHandler<DravoNia.Utility.EventArg<DravoNia.Imaging.ViewMode>> GVViewModeChangedHandler
        {
            get { return HandleViewModeChanged; }
        }

        /// <summary>
        /// A GV_DATA view mode turns GV mode on when it is not already on.
        /// </summary>
        public void HandleViewModeChanged(Object sender, EventArg<ViewMode> e) {
            if (e.Value == ViewMode.GV_DATA && !IsInGVMode) {
                this.TurnOnGVMode();
                return;
            } else {
                this.TurnOffGVMode();
            }
        }

        /// <summary>
        /// Raises GVSelectionChanged with empty arguments; listeners read the sample state from
        /// this control's properties.
        /// </summary>
        private void onDataFocusedChanged() {
            if (GVModeBroadcastingEnabled && GVSelectionChanged != null)
                GVSelectionChanged(this, new DataLinkEventArgs());
        }

        private int? _gvSelectedSample;

        #endregion

        #region IGVDataLinkBroadcaster memebrs

        [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FocusLinkListeningEnabled {
            get { return focusLinkListeningEnabled; }
            set { focusLinkListeningEnabled = value; }
        }

        public event DataLinkEventHandler2 DataSelectionChanged;
        public event DataLinkEventHandler DataUpdated;
        public event DataLinkEventHandler DataRemoved;
        public event EventHandler GVDataSorted;
        public event DataLinkEventHandler GVSelectionChanged;
        public event DataLinkEventHandler GVExmainedChanged;

        [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DataLinkListeningEnabled {
            get { return dataLinkListeningEnabled; }
            set { dataLinkListeningEnabled = value; }
        }

        [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DataLinkBroadcastingEnabled {
            get { return dataLinkBroadcastingEnabled; }
            set { dataLinkBroadcastingEnabled = value; }
        }

        [Browsable(false)] [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool GVModeBroadcastingEnabled {
            get { return focuseLinkBroadcastingEnabled; }
            set { focuseLinkBroadcastingEnabled = value; }
        }

        private IList<int> _gvSelectedSamples;

        /// <summary>
        /// Never returns null: a missing list, including one cleared by assigning null, is replaced
        /// with a new empty list on the next read.
        /// </summary>
        [Browsable(false)] public IList<int> GVSelectedSamples {
            get {
                if (_gvSelectedSamples == null)
                    _gvSelectedSamples = new List<int>();

                return _gvSelectedSamples;
            }
            set {
                _gvSelectedSamples = value;
                onDataFocusedChanged();
            }
        }

        public DataLinkEventHandler2 DataSelectionChangedHandler {
            get { return dataSelectionChangedHandler; }
        }
        public DataLinkEventHandler DataUpdatedHandler {
            get { return dataUpdatedHandler; }
        }
        public DataLinkEventHandler DataRemovedHandler {
            get { return dataRemovedHandler; }
        }

        /// <summary>
        /// Filled only by TurnOnGVMode and reset by TurnOffGVMode.
        /// </summary>
        public IList<int> GVSampleIDs {
            get;
            private set;
        }

        private int? _gvExmainedSample;

        /// <summary>
        /// Raises GVExmainedChanged with null arguments, and only when the value actually changes,
        /// so setting the same sample twice raises nothing.
        /// </summary>
        public int? GVExmainedSample {
            get { return _gvExmainedSample; }
            set {
                if (_gvExmainedSample == value)
                    return;

                _gvExmainedSample = value;
                if (this.GVExmainedChanged != null)
                    this.GVExmainedChanged(this, null);
                return;
            }
        }

        // Listeners
        public bool GVModeLinkListeningEnabled { get; set; }
        /// <summary>
        /// Each of these properties returns a delegate to a private handler for the GV link to
        /// subscribe.
        /// </summary>
        public DataLinkEventHandler GVDataRemovedHandler {
            get { return HandleGVModelRemoved; }
        }
        public DataLinkEventHandler GVSelectionChangedHandler {
            get { return HandleGVModelSelectionChanged; }
        }
        public DataLinkEventHandler GVExmainedChangedHandler {
            get { return HandleGVModelExmaineChanged; }
        }
        public EventHandler GVDataSortedHandler { get; private set; }

        #endregion

        [Browsable(false)] public virtual int[] Samples {
            get {
                // Takes every Feature registered with the object manager, not only those shown in
                // this tree.
                IModel[] mdls = (IModel[])ObjectManager.Instance.GetObjects(typeof(Feature));
                Feature[] feats = new Feature[mdls.Length];
                // Array.Copy downcasts each element into the Feature array that GetSampleIDs
                // expects.
                System.Array.Copy(mdls, feats, mdls.Length);
                return DataManager.Instance.GetSampleIDs(feats);
            }
        }

        [Browsable(false)] public virtual int[] SelectedSamples {
            get {
                var ids = new List<int>(selNodes.Count);
                for (int i = 0; i < selNodes.Count; i++) {
                    ObjectTreeNode n = selNodes[i] as ObjectTreeNode;
                    // Compares the short name of the runtime type, so only objects whose class is
                    // named exactly Feature are counted.
                    if ((n != null) && (n.Data != null) && (n.Data.GetType().Name == "Feature"))
                        ids.Add(DataManager.Instance.GetSampleID(n.Data));
                }
                return ids.ToArray();
            }
        }

        #region IGVDataLinkBroadcaster Members

        public event DataLinkEventHandler GVDataRemoved;

        #endregion

        /// <summary>
        /// Adds the objects for the given sample IDs to, or removes them from, the current
        /// selection. Broadcasting is switched off during the assignment so the change is not sent
        /// back out on the data link. For example, with A selected and ids resolving to B, the
        /// selection becomes A and B.
        /// </summary>
        protected virtual void setSelection(int[] ids, bool selected)
        {
            if (ids == null || ids.Length == 0) return;

            // A new list each time, so it can be edited here before being assigned back.
            List<IModel> objs = SelectedObjectsList;
            if (selected)
            {
                objs.AddRange(DataManager.Instance.GetObjects(ids));
            }
            else
            {
                foreach (IModel obj in DataManager.Instance.GetObjects(ids))
                    objs.Remove(obj);
            }

            // adapted from SelectedObjects
            dataLinkBroadcastingEnabled = false;
            SelectedObjects = objs.ToArray();
            // Sets broadcasting back to true afterwards, whatever its value was before the call.
            dataLinkBroadcastingEnabled = true;
        }
        /// <summary>
        /// Removed IDs are only deselected; their nodes stay in the tree.
        /// </summary>
        protected virtual void remove(int[] ids)
        {
            setSelection(ids, false);
        }
        /// <summary>
        /// Fires when sample control knows data selection changed
        /// </summary>
        /// <param name="added"></param>
        /// <param name="old"></param>
        private void OnDataSelectionChanged(IList<int> added, IList<int> old)
        {
            // The added and old ID lists are passed on unchanged in the event arguments.
            if (dataLinkBroadcastingEnabled && this.DataSelectionChanged != null)
                this.DataSelectionChanged(this, new DataLinkEventArgs2(added, old));
        }

        /// <summary>
        /// Only raised for a non-empty ID list while broadcasting is enabled.
        /// </summary>
        protected virtual void OnDataRemoved(IList<int> ids) {
            if (dataLinkBroadcastingEnabled && DataRemoved != null) {
                if (ids != null && ids.Count > 0)
                    DataRemoved(this, new DataLinkEventArgs(ids));
            }
        }

        #region IDataLinkListener members

        /// <summary>
        /// Ignores its own broadcasts. Each added or removed sample also pulls in its trajectory
        /// head. For example, if sample 12 arrives and its head has sample ID 7, setSelection gets
        /// {12, 7}. Features that are their own head, or have no head, add nothing extra.
        /// </summary>
        protected virtual void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e) {
            if (!dataLinkListeningEnabled || this == sender)
                return;

            if (e.AddedDataIDs.Count > 0) {
                int[] added = e.GetAddedIdArray();
                // The set keeps a head that several added features share from being listed more
                // than once.
                HashSet<int> addedSet = new HashSet<int>(added); // Use a hashset to avoid duplicates
                for (int i = 0; i < added.Length; i++) {
                    Feature selectedFeature = DataManager.Instance.GetObject(added[i]);
                    if (selectedFeature == null)
                        continue;
                    // A feature that is its own head is skipped, so its ID is already covered by
                    // the set.
                    Feature trajectoryHead = selectedFeature.TrajectoryHead;
                    if (trajectoryHead == null || trajectoryHead == selectedFeature)
                        continue;
                    addedSet.Add(DataManager.Instance.GetSampleID(trajectoryHead));
                }
                setSelection(addedSet.ToArray(), true);
            }
            // Runs after the added branch, so an ID present in both lists ends up deselected.
            if (e.RemovedDataIDs.Count > 0) {
                int[] removed = e.GetRemovedIdArray();
                HashSet<int> removedSet = new HashSet<int>(removed); // Use a hashset to avoid duplicates
                for (int i = 0; i < removed.Length; i++) {
                    Feature selectedFeature = DataManager.Instance.GetObject(removed[i]);
                    if (selectedFeature == null)
                        continue;
                    Feature trajectoryHead = selectedFeature.TrajectoryHead;
                    if (trajectoryHead == null || trajectoryHead == selectedFeature)
                        continue;
                    removedSet.Add(DataManager.Instance.GetSampleID(trajectoryHead));
                }
                setSelection(removedSet.ToArray(), false);
            }
        }

        /// <summary>
        /// Ignores its own broadcasts and, while listening, only deselects the removed samples.
        /// </summary>
        protected virtual void HandleDataRemoved(object sender, DataLinkEventArgs e) {
            if (!dataLinkListeningEnabled || this == sender)
                return;

            remove(e.GetIdArray());
        }

        #endregion

        #region IGVDataLinkListener members

        /// <summary>
        /// Only the first ID in the arguments is used. The matching Feature is dropped from the
        /// selection and the rest is assigned back, which raises the normal selection events.
        /// </summary>
        private void HandleGVModelRemoved(Object sender, DataLinkEventArgs arg) {
            if (arg == null || arg.DataIDs == null || arg.DataIDs.Count < 1)
                return;

            // Arguments with no IDs return early above, so First always finds a value here.
            int sampleIDToRemove = arg.DataIDs.First();
            List<IModel> selObjs = SelectedObjects.ToList();

            // Assumes every selected object is a Feature, since Cast converts each element it
            // reaches before a match.
            Feature modelInSelObjs = selObjs.Cast<Feature>().FirstOrDefault(x => x != null && x.SampleID == sampleIDToRemove);
            if (modelInSelObjs != null)
                selObjs.Remove(modelInSelObjs);

            // If the removed sample was the only one selected, this assigns an empty array, which
            // clears the selection.
            SelectedObjects = selObjs.ToArray();
        }

        private void HandleGVModelSelectionChanged(Object sender, DataLinkEventArgs arg) {
        }
        /// <summary>
        /// Copies the examined sample from another GV broadcaster. Senders that are not
        /// broadcasters, and this control itself, are ignored.
        /// </summary>
        private void HandleGVModelExmaineChanged(Object sender, DataLinkEventArgs arg) {
            // mimic the focused sample
            var gvSender = sender as IGVDataLinkBroadcaster;
            if (gvSender == null || gvSender == this)
                return;

            // Writing the field rather than the property means no GVExmainedChanged is raised from
            // here.
            this._gvExmainedSample = gvSender.GVExmainedSample;
        }
        #endregion

        #region TreeNodeComparer

        /// <summary>
        /// Sorting comparer used by CompareNodes. Object nodes come before plain nodes, two object
        /// nodes use ObjectTreeNode.CompareTo, and two plain nodes use the text comparer.
        /// </summary>
        public sealed class TreeNodeComparer : IComparer<TreeNode>
        {
            public IComparer<string> TextComparer
            {
                get
                {
                    // Created on first use. A text comparer assigned before first use is used
                    // instead of the default.
                    if (textComparer == null)
                        textComparer = new NaturalStringComparer(true);
                    return textComparer;
                }
                set { textComparer = value; }
            }
            public IComparer<IModel> ObjectComparer
            {
                get
                {
                    // Created on first use over TextComparer, with the comparison keys Type, Text
                    // and Tag in that order.
                    if (objectComparer == null)
                        objectComparer =
                            new ModelComparer(TextComparer, ModelComparison.Type, ModelComparison.Text, ModelComparison.Tag);
                    return objectComparer;
                }
                set { objectComparer = value; }
            }

            /// <summary>
            /// Returns a negative value when x should come first, following the IComparer contract.
            /// </summary>
            public int Compare(TreeNode x, TreeNode y)
            {
                bool xIsModel = x is ObjectTreeNode;
                bool yIsModel =  y is ObjectTreeNode;

                // Both nodes carry models, so the node's own comparison decides, with both
                // comparers passed in.
                if (xIsModel && yIsModel)
                    return ((ObjectTreeNode)x).CompareTo((ObjectTreeNode)y, TextComparer, ObjectComparer);

                // Exactly one is an object node. Since false sorts before true,
                // yIsModel.CompareTo(xIsModel) is -1 when only x is an object node, so x comes
                // first.
                if (xIsModel ^ yIsModel)
                    return yIsModel.CompareTo(xIsModel);

                // Neither node carries a model, for example group or sub-group nodes, so only
                // their labels are compared.
                return TextComparer.Compare(x.Text, y.Text);
            }
            /// <summary>
            /// Public backing fields. The getters above fill them only while they are null.
            /// </summary>
            public IComparer<IModel> objectComparer;
            public IComparer<string> textComparer;
        }

        #endregion

        protected IModel[] forceUpdateSelection;
        #region Collection

        /// <summary>
        /// Checks if the node data type lifetime type is supported by this tree view.
        ///
        /// This is the preffered check for all objects since lists are also supported.
        /// </summary>
        /// <param name="model">The node data object to check</param>
        /// <returns>True if this node data is supported, False otherwise</returns>
        public bool IsModelSupported(IModel model) {
            // A null model is never supported; otherwise the check is on its exact runtime type.
            if (model == null)
                return false;

            return IsModelSupported(model.GetType());
        }

        /// <summary>
        /// Checks if that type of node data is supported by this tree view.
        /// </summary>
        /// <param name="type">The node data type to check</param>
        /// <returns>True if the type is supported, False otherwise</returns>
        public virtual bool IsModelSupported(Type type) {
            // With no supported-type list, nothing is supported. Otherwise the match is by exact
            // Type equality.
            if (type == null || supportedIModelTypes == null)
                return false;

            return supportedIModelTypes.Any(t => type == t);
        }

        /// <summary>
        /// Returns true both when the type is added and when it was already present, and raises
        /// ItemAdded in both cases. Only a null type returns false.
        /// </summary>
        public virtual bool AddSupportedType(Type type) {
            if (type == null)
                return false;

            // An empty list is replaced rather than copied, so the new list holds just this type.
            if (supportedIModelTypes == null || supportedIModelTypes.Length == 0)
                supportedIModelTypes = new Type[] { type };
            else {
                var types = new List<Type>(supportedIModelTypes);
                if (!types.Contains(type)) {
                    types.Add(type);
                    supportedIModelTypes = types.ToArray();
                }
            }

            // ItemAdded is raised even when the type was already supported.
            if (ItemAdded != null)
                ItemAdded(this, new EventArgs());
            return true;
        }

        public virtual void AddType(TypeInfo tinf, Image folderIcon,
            Image objIcon) {
            // AddType does nothing for a type that is not yet supported, so AddSupportedType or
            // the types constructor must come first.
            if (!IsModelSupported(tinf.Type))
                return;

            string pluralName = tinf.Plural;

            // The group node is labelled and named with the plural type name and keeps the
            // TypeInfo in Tag. Object nodes copy that Tag, and ClickedType and HasSelected read
            // it.
            TreeNode group = new TreeNode(pluralName) { Name = pluralName, Tag = tinf };

            // Without a folder icon, the group is recorded in the lookup tables but never added to
            // Nodes, so its children are not shown at the top level.
            if (folderIcon != null)
                AddGroupNode(group, folderIcon);

            // Icon example: with two images in the list and both icons given, AddGroupNode stores
            // the folder at index 2 and the object icon lands at index 3; with no object icon the
            // type uses index 1.
            int newIndex = DefaultObjectIconIndex;
            if (objIcon != null) {
                icons.Images.Add(objIcon);
                newIndex = icons.Images.Count - 1;
            }

            // Re-adding a type replaces its icon index and group node entries; the earlier group
            // node is not removed from the tree.
            iconIndexes[tinf.Type] = newIndex;
            groupNodesByType[tinf.Type] = group;

            groupNodesByText[group.Text] = group;

            if (ItemAdded != null)
                ItemAdded(this, new EventArgs());
        }

        /// <summary>
        /// Creates a feature sub-group under the Feature group, with its Field in Tag. If no
        /// Feature group is registered, the sub-group is still recorded by text but attached
        /// nowhere.
        /// </summary>
        internal virtual TreeNode AddFeatureGroup(string text, Field fov) {
            TreeNode subGroup = new TreeNode(text) { Tag = fov };

            // Add it to its features parent node using its type.
            var parentNode = groupNodesByType[typeof(Feature)] as TreeNode;
            // The Feature group is looked up by type, so AddType for Feature must have run before
            // any feature is added.
            if (parentNode != null)
                parentNode.Nodes.Add(subGroup);

            // Recorded by text so later features with the same field and function reuse this
            // sub-group.
            groupNodesByText[text] = subGroup;

            return subGroup;
        }

        /// <summary>
        /// Wraps the whole batch in one BeginUpdate/EndUpdate pair, so the tree repaints and
        /// deferred EnsureVisible runs once at the end.
        /// </summary>
        internal virtual void Add(IList<IModel> objs) {
            BeginUpdate();
            foreach (IModel m in objs)
                Add(m);
            EndUpdate();
        }

        /// <summary>
        /// m must not be null. Returns null for unsupported types and for features without a field.
        /// Returns the existing node for an already registered model. Otherwise it creates,
        /// registers and inserts a new node.
        /// </summary>
        internal virtual ObjectTreeNode Add(IModel m) {
            // Is this not a supported tree view type?
            if (!this.IsModelSupported(m.GetType()))
                return null;

            // Duplicate registrations return the same node, keeping one node per model.
            if (objectNodes.ContainsKey(m)) {
                return objectNodes[m];
            }

            ObjectTreeNode node;
            TreeNode group;
            Field fov;
            string fovName, funcName, subGroupText;
            Type type;

            // special handling for features, since they are grouped by fov and type

            var feat = m as Feature;
            // Features are placed in a sub-group per field and function tag instead of directly
            // under their type group.
            if (feat != null) {
                fov = feat.Field;

                if (fov == null)
                    return null;

                // The sub-group text is built from these two values, so features with the same
                // field name and function tag share a sub-group.
                fovName = fov.Name;
                funcName = feat.Tags["Function"] as string;
                // Example: field "A1" with function tag "Nucleus" gives "[A1][Nucleus]". A missing
                // tag gives "[A1][]".
                subGroupText = string.Format("[{0}][{1}]", (fovName ?? String.Empty), (funcName ?? String.Empty));
                // Reuses a sub-group found by its text, otherwise creates one with
                // AddFeatureGroup.
                group = groupNodesByText[subGroupText] as TreeNode ??
                            AddFeatureGroup(subGroupText, fov);

                //Insert feature node
                node = new ObjectTreeNode(m) { Tag = ((TreeNode)groupNodesByType[typeof(Feature)]).Tag };
                // Both icon indexes are set to the Feature icon, so a selected feature keeps its
                // icon.
                node.ImageIndex =
                    node.SelectedImageIndex = (int)iconIndexes[typeof(Feature)];
            } else {
                // Remaining objects are grouped by type

                type = m.GetType();
                // Non-feature models need a top-level group registered by AddType for their exact
                // type.
                group = groupNodesByType[type] as TreeNode;

                // Reached when a type is supported but AddType never registered a group for it.
                if (group == null)
                    throw new ApplicationException("Unknown type (" + type.Name + ")");

                //Insert the node
                node = new ObjectTreeNode(m);
                // Recipe nodes show their name as a tooltip; ShowNodeToolTips is turned on in the
                // parameterless constructor.
                if(m is IRecipe)
                    node.ToolTipText = m.Name;

                // Copying the group's TypeInfo lets GetSelected, HasSelected and ClickedType work
                // on object nodes.
                node.Tag = group.Tag;

                node.ImageIndex =
                    node.SelectedImageIndex = (int)iconIndexes[type];
            }

            // Grab info and stow it away.
            objectNodes[m] = node;
            // Registration happens just before the insert, so InsertNode's text update and later
            // lookups already see the node.
            InsertNode(group, node, false);

            //if the node has collections, add its children to it.
            if (m is IModelCollection) {
                // Collection models get their members as child nodes straight away, recursively.
                populateCollectionNode(node, m as IModelCollection);
            }

            return node;
        }


        /// <summary>
        /// Updates thisobj region
        /// </summary>
        /// <param name="m"></param>
        public virtual void Update(IModel m) {
            // Is this not a supported tree view type?
            if (!this.IsModelSupported(m.GetType()))
                return;

            // Update only rebuilds the child nodes of collection models; node text is refreshed by
            // HandleObjectsUpdated instead. Models without a node are ignored.
            var node = this[m];
            if (node == null)
                return;

            if (m is IModelCollection)
                populateCollectionNode(node, m as IModelCollection);
        }

        /// <summary>
        /// Removes region
        /// </summary>
        /// <param name="m"></param>
        public virtual void Remove(IModel m) {
            // Is this not a supported tree view type?
            if (!this.IsModelSupported(m.GetType()))
                return;

            // Unsupported or unregistered models are ignored. Otherwise the node is unregistered,
            // detached and cleared, and removing a Field also removes that field's features.
            ObjectTreeNode node = this[m];

            if (node == null)
                return;

            TypeInfo tinf = node.Tag as TypeInfo;
            TreeNode pnode = node.Parent;

            // Unregistered before the tree is changed, so later lookups for this model find
            // nothing even if the detach below throws.
            objectNodes.Remove(m);

            //Clean up feature nodes
            if (m is Feature && node.Parent.Nodes.Count == 1) { // Last Feature node in FOV
                // When this feature is the last child of its sub-group, the whole sub-group node
                // goes and its text key is freed for a later AddFeatureGroup.
                groupNodesByText.Remove(pnode.Text);
                pnode.Remove();
            } else
                node.Remove();

            // Set to null to release reference of node from Data obj
            node.Data = null;
            // Clearing Data also keeps this node out of every selection count and list that
            // filters on Data.
            node.Tag = null;

            // Remove the features belonging to a removed field.
            if (tinf != null && m is Field) {
                // Each feature of the field is removed through this same method, so empty
                // sub-groups are cleaned up as well.
                Field field = (Field)m;
                foreach (Feature feat in field.Objects) {
                    Remove(feat);
                }
            }
        }

        #endregion

        /// <summary>
        /// Depth-first search that returns startNode when its Data equals the model, otherwise the
        /// first match in its children. Children must be ObjectTreeNodes, since they are cast.
        /// </summary>
        internal ObjectTreeNode findNode(ObjectTreeNode startNode, IModel model)
        {
            if (startNode == null) { return null; }
            // object.Equals handles a null Data or a null model without throwing.
            if (object.Equals(startNode.Data, model)) { return startNode; }
            // Select is lazy and FirstOrDefault stops at the first hit, so later siblings are not
            // searched.
            return startNode.Nodes.Cast<ObjectTreeNode>().Select(subNode =>
            {
                return findNode(subNode, model);
            }).Where(theNode => theNode != null).FirstOrDefault(theNode => theNode != null);
        }

        /// <summary>
        /// Same as Add, with the returned node dropped.
        /// </summary>
        public virtual void populate(IModel m) { Add(m); }

        /// <summary>
        /// Rebuilds the child nodes of a collection node from the collection's current members. A
        /// null collection, an experiment list or a read-only RecipeList leaves the node with no
        /// children. Because the return statements sit inside try, EndUpdate still runs on every
        /// path.
        /// </summary>
        internal void populateCollectionNode(ObjectTreeNode node, IModelCollection imc) {
            if (imc == null)
                return;

            BeginUpdate();
            try {
                // Children removed here stay in objectNodes, so on a repopulate the TryGetValue
                // branch below reattaches the same node objects.
                node.Nodes.Clear();

                // A null collection leaves the node childless after the Clear above.
                if (imc.Collection == null) {
                    return;
                }

                // Experiment lists get a label suffix instead of child nodes.
                if (imc is FieldList && BioCTUtil.IsExperimentList(imc as FieldList)) {
                    node.Text = node.Text + "_Experiment";
                    return;
                }


                // This will hide the recipe lists within superlists!
                if ((imc is RecipeList) && ((RecipeList)imc).ReadOnly)
                    return;

                // Members that are not IModel are skipped.
                foreach (object cm in imc.Collection) {
                    IModel m = cm as IModel;
                    if (m == null)
                        continue;

                    ObjectTreeNode mnode;
                    // If there's already a node representing this object, move it over

                    if (objectNodes.TryGetValue(m, out mnode)) {
                        // An already registered node is detached from wherever it is and moved
                        // under this collection. A model listed twice ends up once, at its later
                        // position.
                        mnode.Remove();
                        node.Nodes.Add(mnode);
                        continue;
 
                    }

                    // Insert the node
                    var obj = new ObjectTreeNode(m);

                    //assign tag
                    Type type = m.GetType();
                    // The tag and icon come from the member's exact type, if a group and icon were
                    // registered for it; otherwise the node keeps its defaults.
                    TreeNode tn = groupNodesByType[type] as TreeNode;

                    if (tn != null) {
                        obj.Tag = tn.Tag;
                    }

                    //assign icon
                    if (iconIndexes.Contains(type)) {
                        // Both icon indexes are set so the icon stays the same when the node is
                        // selected.
                        obj.ImageIndex =
                            obj.SelectedImageIndex = (int)iconIndexes[type];
                    }

                    if (m is IRecipe) {
                        obj.ToolTipText = m.ToString();
                    }

                    node.Nodes.Add(obj);
                    // The TryGetValue check above means this key is new, so Add does not throw
                    // here.
                    objectNodes.Add(obj.Data, obj);

                    if (m is IModelCollection) {
                        populateCollectionNode(obj, m as IModelCollection);
                    }
 
                }
            } finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Matches by the TypeInfo in each selected node's Tag, so a selected group node of the
        /// type counts as well as its objects.
        /// </summary>
        public virtual bool HasSelected(Type t) {
            if (t == null)
                return false;

            // Assumes every selected node's Tag, when set, is a TypeInfo.
            return selNodes.Any(node => node.Tag != null && ((TypeInfo)node.Tag).Type == t);
        }
        /// <summary>
        /// Unsupported types are reported as not selected without searching the selection.
        /// </summary>
        public virtual bool IsSelected(IModel m) {
            if (m == null || !IsModelSupported(m.GetType()))
                return false;

            return isSelected(m);
        }
        /// <summary>
        /// Skips the type check and compares with the selected node's Equals, rather than the
        /// static object.Equals used by isSelected.
        /// </summary>
        public virtual bool IsSelectedQuick(IModel item) {
            return selNodes.OfType<ObjectTreeNode>().Any(selNode => selNode != null
                            && selNode.Data != null
                            && selNode.Data.Equals(item));
        }
        /// <summary>
        /// object.Equals tolerates a null Data or a null model.
        /// </summary>
        internal virtual bool isSelected(IModel m)
        {
            return selNodes.OfType<ObjectTreeNode>().Any(selNode => object.Equals(selNode.Data, m));
        }

        /// <summary>
        /// Returns only the direct children of the top-level group whose type is exactly T. Models
        /// nested in collections are left out.
        /// </summary>
        public virtual List<T> GetObjects<T>() where T : IModel
        {
            // Each top-level node's Tag is cast to TypeInfo and each child is cast to
            // ObjectTreeNode.
            var items = from node in Nodes.Cast<TreeNode>().Where(node => ((TypeInfo)node.Tag).Type == typeof(T))
            from subNode in node.Nodes.Cast<ObjectTreeNode>() where subNode != null && subNode.Data != null select new {node, subNode};

            return (from a in items.Where(a => (a.subNode != null) && (a.subNode.Data != null)) select (T)a.subNode.Data).ToList();
        }

        /// <summary>
        /// Scans the direct children of every top-level group and keeps models assignable to T, so
        /// subclasses of T are included.
        /// </summary>
        public virtual List<T> GetTopLevelObject<T>() where T : IModel
        {
            // The same traversal as GetObjects but without the type filter on the group.
            var items = from node in Nodes.Cast<TreeNode>()
            from subNode in node.Nodes.Cast<ObjectTreeNode>()
            where subNode != null && subNode.Data != null
            select new {node, subNode};

            var data = from a in items.Where(a => (a.subNode != null) && (a.subNode.Data != null))
            where a.subNode.Data is T select (T)a.subNode.Data;

            return data.ToList();
        }

        /// <summary>
        /// Matches by the exact type in the node's TypeInfo, so a subclass of T whose group is its
        /// own type is not returned.
        /// </summary>
        public virtual List<T> GetSelected<T>() where T : IModel
        {
            // Node order follows selNodes.
            return (from node in selNodes.Where(node => node is ObjectTreeNode && node.Tag != null &&((TypeInfo)node.Tag).Type == typeof(T)) select (T)((ObjectTreeNode)node).Data).ToList();
        }

        /// <summary>
        /// Uses an is-test on the data, so subtypes match. The first match in selection order wins,
        /// and null is returned when none match.
        /// </summary>
        public virtual T GetFirstSelected<T>() where T : class, IModel
        {
            // Nodes that are not object nodes become null in the Select and are filtered out.
            return selNodes.Select(node => node as ObjectTreeNode).Where(objectNode => objectNode != null && objectNode.Data is T).Select(objectNode => objectNode.Data as T).FirstOrDefault();
        }

        /// <summary>
        /// A null type gives an empty array rather than null.
        /// </summary>
        public virtual IModel[] GetSelected(Type t)
        {
            if (t == null)
                return new IModel[0];

            return selNodes.Where(node => node is ObjectTreeNode && ((TypeInfo)node.Tag).Type == t).Select(node => ((ObjectTreeNode)node).Data).ToArray();
        }

        /// <summary>
        /// For each selected node, climbs to the nearest ancestor whose model is a collection. The
        /// climb stops at a node whose parent is not an object node. Example: a procedure under a
        /// RecipeList yields the RecipeList, while a top-level non-collection model yields itself,
        /// unless collectionsOnly is set.
        /// </summary>
        public virtual List<IModel> GetSelectedByCollection(bool collectionsOnly)
        {
            List<IModel> ret = new List<IModel>();
            // Result order follows selNodes, and each model is added at most once.
            for (int i = 0; i < selNodes.Count; i++)
            {
                // Selected nodes that are not object nodes become null and are skipped.
                ObjectTreeNode n = selNodes[i] as ObjectTreeNode;
                // ascend parentage path to get collection(s) node
                while ((n != null) && !(n.Data is IModelCollection) &&
                    (n.Parent is ObjectTreeNode && ((ObjectTreeNode)n.Parent).Data != null))
                {

                    n = n.Parent as ObjectTreeNode;
                }
                // A node whose Data was cleared by Remove contributes nothing.
                if ((n != null) && (n.Data != null))
                {
                    if (collectionsOnly && !(n.Data is IModelCollection))
                        continue;
                    if (!ret.Contains(n.Data))
                        ret.Add(n.Data);
                }
            }

            return ret;
        }

        /// <summary>
        /// Unregistered models add a null entry each time. Resolved collections of type T are added
        /// once, and other results add nothing. The output is therefore not index-aligned with the
        /// input.
        /// </summary>
        public virtual List<T> GetParentCollections<T>(System.Collections.IList models) where T : class, IModelCollection
        {
            List<T> parents = new List<T>();

            for (int i = 0; i < models.Count; i++)
            {
                // Each item in the list is cast to IModel for the lookup.
                if (!objectNodes.ContainsKey((IModel)models[i]))
                {
                    parents.Add(null);
                    continue;
                }
                // The climb below is the same as in GetSelectedByCollection.
                ObjectTreeNode n = objectNodes[(IModel)models[i]];

                // ascend parentage path to get collection(s) node
                while ((n != null) && !(n.Data is IModelCollection) &&
                    (n.Parent is ObjectTreeNode && ((ObjectTreeNode)n.Parent).Data != null))
                {
                    n = n.Parent as ObjectTreeNode;
                }

                // A top-level non-collection model resolves to itself, and the as-cast below then
                // leaves it out.
                if (n != null)
                {
                    // parent is a type specified in T
                    var nodeParentCollection = n.Data as T;
                    // The same parent found for several models is listed only once.
                    if (nodeParentCollection != null && !parents.Contains(nodeParentCollection))
                        parents.Add(nodeParentCollection);
                }
            }

            return parents;
        }

        #region model selection

        /// <summary>
        /// T itself must be a listed type, because IsModelSupported compares exactly. A base or
        /// interface type argument makes the method return at once. Models without nodes are
        /// skipped.
        /// </summary>
        public virtual void ReplaceSelection<T>(IList<T> models) where T : IModel
        {
            // The check is on the type argument, not on each model's runtime type.
            if (!IsModelSupported(typeof(T)))
                return;

            BeginUpdate();
            // A forced selection from a BeforeSelectionChanged handler can replace the contents of
            // models. The list must then be resizable, since it is cleared and refilled.
            beforeSelection(models);

            var nodes = new List<TreeNode>();
            foreach (var item in models) {
                ObjectTreeNode tObj = this[item];
                if (tObj != null)
                    nodes.Add(tObj);
            }
            SetSelected(nodes);

            EndUpdate();
            FormsUtil.Refresh(this);
        }

        /// <summary>
        /// Raises BeforeSelectionChanged with the requested models. If a handler set
        /// ForceUpdateSelection, the caller's list is cleared and refilled with those models cast
        /// to T, so each forced model must be a T.
        /// </summary>
        protected void beforeSelection<T>(IList<T> models) where T : IModel
        {
            // With no subscribers, models is used as passed.
            if (BeforeSelectionChanged != null)
            {
                List<IModel> ms = new List<IModel>();
                IModel m;
                IModel[] selected = new IModel[ms.Count];
                // Copies into an IModel list because the event takes IModel[].
                foreach (T wtd in models)
                {
                    m = (IModel)wtd;
                    ms.Add(m);
                }
                selected = new IModel[ms.Count];
                BeforeSelectionChanged(this, ms.ToArray(), null);
                // Each forced model must be assignable to T, or the cast below throws.
                if (forceUpdateSelection != null)
                {
                    selected = forceUpdateSelection;
                    models.Clear();
                    for (int i = 0; i < selected.Length; i++)
                        models.Add((T)selected[i]);
                }
                // Reset only when there are subscribers, so a value set without them waits for the
                // next call that has subscribers.
                forceUpdateSelection = null;
            }
        }

        /// <summary>
        /// Flips the selected state of each model's node. This path raises no
        /// BeforeSelectionChanged.
        /// </summary>
        public virtual void ToggleSelected<T>(IList<T> models) where T : IModel
        {
            if (!IsModelSupported(typeof(T)))
                return;
            BeginUpdate();
            // Starts from a copy of the current selection, so removing nodes from it does not
            // touch selNodes while the loop runs.
            var nodes = new List<TreeNode>(selNodes);

            foreach (var item in models) {
                ObjectTreeNode tObj = this[item];
                if (tObj != null) {
                    if (nodes.Contains(tObj)) {
                        nodes.Remove(tObj);
                    } else
                        nodes.Add(tObj);
                }
            }

            SetSelected(nodes);

            EndUpdate();
            FormsUtil.Refresh(this);
        }

        /// <summary>
        /// Adds the models to, or removes them from, the current selection without creating
        /// duplicates. The requested list may first be rewritten by beforeSelection.
        /// </summary>
        public virtual void SetSelected<T>(IList<T> models, bool selected) where T : IModel
        {
            // Exit if we don't support the model.
            if (!IsModelSupported(typeof(T)))
                return;

            BeginUpdate();
            beforeSelection(models);

            // Works on a copy of selNodes; only SetSelected applies the change.
            var nodes = new List<TreeNode>(selNodes);
            if (selected) {
                foreach (var item in models) {
                    ObjectTreeNode tObj = this[item];
                    if (tObj != null && !nodes.Contains(tObj))
                        nodes.Add(tObj);
                }
            } else {
                foreach (var item in models) {
                    ObjectTreeNode tObj = this[item];
                    if (tObj != null && nodes.Contains(tObj))
                        nodes.Remove(tObj);
                }
            }

            SetSelected(nodes);
            EndUpdate();
            FormsUtil.Refresh(this);
        }

        /// <summary>
        /// Selects or deselects one model without a type check or an update batch. A node is
        /// changed only when its current state differs from the request.
        /// </summary>
        public virtual void SetSelected(IModel m, bool selected)
        {
            IList<IModel> nModel = new List<IModel>();
            nModel.Add(m);
            // A forced selection can replace the single model with several.
            beforeSelection(nModel);

            var nodes = new List<TreeNode>(selNodes);

            foreach (var item in nModel) {
                var tObj = this[item];
                // Compared against selNodes rather than the working copy, so only a real change is
                // made.
                if (tObj != null && selNodes.Contains(tObj) != selected) {
                    if (selected)
                        nodes.Add(tObj);
                    else
                        nodes.Remove(tObj);
                }
            }

            SetSelected(nodes);
        }

        /// <summary>
        /// The one place where selection changes are applied. Example: with A and B selected and
        /// nodes for B and C passed in, selected becomes {C} and deselected {A}. A list holding any
        /// non-object node is cut down to that single node and raises no selection events. The
        /// caller's list may be changed in place.
        /// </summary>
        protected override bool SetSelected(List<TreeNode> nodes)
        {
            // Marshals to the UI thread with a synchronous Invoke, so the caller still gets the
            // result.
            if (InvokeRequired)
                return (bool)Invoke(new Fun<bool, List<TreeNode>>(SetSelected), nodes);

            // A nested call made while this method is running returns true and does nothing.
            if (settingSelection)
                return true;

            List<IModel> deselected = null;
            List<IModel> selected = null;
            try
            {
                settingSelection = true;

                // Loop through selected nodes to watch for any nulls in case this is after a load
                // and then clear node list so that base class can update to avoid event issues.

                selected = nodes == null ? new List<IModel>() : new List<IModel>(nodes.Count);
                // The current selection as models, taken before the base selection changes.
                var selectedObjs = SelectedObjectsList;
                // Starts as every selected model; models that stay selected are taken out below.
                deselected = new List<IModel>(selectedObjs);
                if (nodes != null) {
                    // An empty list is treated like null: the selection is cleared and no
                    // selection events are raised.
                    if (nodes.Count == 0)
                        nodes = null;
                    else {
                        TreeNode singleNode = null;
                        // The first node that is not an object node, such as a group node,
                        // replaces the whole list, so group nodes are selected alone.
                        for (int i = 0; i < nodes.Count; i++) {
                            if (!(nodes[i] is ObjectTreeNode)) {
                                singleNode = nodes[i];
                                nodes.Clear();
                                nodes.Add(singleNode);
                                break;
                            }
                        }
                        // Only lists made entirely of object nodes reach the model bookkeeping.
                        if (singleNode == null) {
                            try {
                                // ADD COLLECTION TREE NODES TO SELECTED
                                if (SelectContentsWithList)
                                {
                                    // Direct members of each selected collection are added once
                                    // each; deeper descendants are not.
                                    var nodess = new List<TreeNode>();
                                    foreach (ObjectTreeNode node in nodes)
                                    {
                                        if (!nodess.Contains(node))
                                            nodess.Add(node);
                                        if (node.Data is IModelCollection)
                                            foreach (TreeNode nod in node.Nodes)
                                                if (!nodess.Contains(nod))
                                                    nodess.Add(nod);
                                    }
                                    nodes = nodess;
                                }

                                // Sorts each node's model into newly selected or still selected.
                                foreach (ObjectTreeNode node in nodes) {
                                    // A node whose data was cleared aborts the whole change before
                                    // the base selection is touched. AfterSelectionChanged still
                                    // fires from the finally block.
                                    if (node.Data == null)
                                        return false;
                                    // A model that was already selected stays selected, so it is
                                    // taken off the deselected list.
                                    if (selectedObjs.Contains(node.Data))
                                        deselected.Remove(node.Data);
                                    else
                                        selected.Add(node.Data);
                                }
                            } catch
                            {
                                // Any exception while sorting nodes, such as a cast failure, is
                                // turned into a false result.
                                return false;
                            }
                        }
                    }
                }

                // The base class applies the node selection; if it refuses, no events or state
                // changes follow.
                if (!base.SetSelected(nodes)) return false;
                // The clear path ends here, so SelectionChanged and SelectedTypeChanged are not
                // raised for a clear.
                if (nodes == null) return true;

                var oldSelectedModel = lastSelected;
                // The last node in the list becomes lastSelectedNode, unless the list starts with
                // a group node.
                lastSelectedNode =
                    nodes != null && nodes[0] is ObjectTreeNode ? nodes[nodes.Count - 1] : null;
                lastSelected = (lastSelectedNode is ObjectTreeNode) ? ((ObjectTreeNode)lastSelectedNode).Data : null;

                // Only a single plain selection moves the shift-range anchor; Ctrl or Shift
                // selections leave it where it is.
                if (nodes.Count == 1 && ModifierKeys == Keys.None)
                    clickedNode = nodes[0];

                // Events are raised only when at least one model was added or removed.
                if ((selected.Count > 0) || (deselected.Count > 0))
                {
                    OnSelectionChanged(selected, deselected);

                    OnSelectedTypeChanged(oldSelectedModel != null ? oldSelectedModel.GetType() : null,
                        lastSelected != null ? lastSelected.GetType() : null);
                }

                // Force the setting of selection if there is no experiment node clicked
                // Necessary for when a main window is accessed via the main menu and not
                // directly through the data view tree
                if (this.selNodes.Count == 0)
                {
                    // Uses the main form's active MDI child, which only applies when it exposes a
                    // model this tree supports.
                    var activeChild = MainForm.Instance.ActiveMdiChild as IView;

                    if (activeChild != null && activeChild.Model != null && this.IsModelSupported(activeChild.Model))
                        MainForm.Instance.SVCellObjectExplorer.SetSelected(activeChild.Model, true);
                }
            } finally
            {
                // The guard is cleared before AfterSelectionChanged, so its handlers can change
                // the selection again.
                settingSelection = false;
                if(AfterSelectionChanged != null && selected!= null && deselected != null)
                    AfterSelectionChanged(this, selected.ToArray(), deselected.ToArray());
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Passing an empty list goes through the clear path of SetSelected.
        /// </summary>
        public virtual void clearAllSelection()
        {
            var nodes = new List<TreeNode>(selNodes);
            nodes.Clear();
            SetSelected(nodes);
        }

        #region private main members

        /// <summary>
        /// Off the UI thread the rename is queued with BeginInvoke and happens later. An empty name
        /// is ignored, a null node means the SelectedNode, and a locked object node keeps its text.
        /// </summary>
        public virtual void RenameNode(TreeNode node, string name)
        {
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the caller returns before the text changes.
                BeginInvoke(new Proc<TreeNode, string>(RenameNode), node, name);
                return;
            }
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            if (node == null)
            {
                node = SelectedNode;
                if (node == null)
                {
                    return;
                }
            }
            ObjectTreeNode objTreeNode = node as ObjectTreeNode;
            // Locked object nodes keep their text. Plain nodes have no lock and are always
            // renamed.
            if (objTreeNode != null && objTreeNode.Locked)
            {
                return;
            }
            node.Text = name;
        }
        /// <summary>
        /// Off the UI thread the change is queued. A null node means the SelectedNode, and only if
        /// it is an object node.
        /// </summary>
        public virtual void LockNode(ObjectTreeNode node, bool locked)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Proc<ObjectTreeNode, bool>(LockNode), node, locked);
                return;
            }
            if (node == null)
            {
                node = SelectedNode as ObjectTreeNode;
                if (node == null)
                {
                    return;
                }
            }
            node.Locked = locked;
        }
        /// <summary>
        /// Off the UI thread the change is queued. An empty tooltip is ignored, so a tooltip cannot
        /// be cleared through this method.
        /// </summary>
        public virtual void SetNodeTooltip(TreeNode node, string tooltip)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Proc<TreeNode, string>(SetNodeTooltip), node, tooltip);
                return;
            }
            if (String.IsNullOrEmpty(tooltip))
            {
                return;
            }
            if (node == null)
            {
                node = SelectedNode;
                if (node == null)
                {
                    return;
                }
            }
            node.ToolTipText = tooltip;
        }
        #endregion

        /// <summary>
        /// Print tree nodes to the console as indented lists of hierarchy for
        /// testing.
        /// </summary>
        private void PrintToTestFile()
        {
            // Writes each root and its subtree, one node per line, with one tab per level of
            // depth.
            StringBuilder tree = new StringBuilder();
            foreach (TreeNode node in Nodes)
            {
                PrintToTestFileHelper(0, node, tree);
            }
            // Write all data to the console.
            Console.WriteLine(tree);

        }
        /// <summary>
        /// This method will traverse the tree like DFS and indent the tree element labels to show
        /// the heirarchy.
        /// </summary>
        /// <param name="depth">Integer depth to indent</param>
        /// <param name="currentNode">Node to recurse on</param>
        /// <param name="tree">StringBuilder to modify</param>
        private void PrintToTestFileHelper(
            int depth,
            TreeNode currentNode,
            StringBuilder tree)
        {
            // Insert tab indentation depth time.
            tree.Append('\t', depth);
            // Example: a group "Recipes" containing "List1" prints "Recipes" and then a tab
            // followed by "List1".
            tree.Append(currentNode.Text + '\n');
            depth++;
            foreach (TreeNode th in currentNode.Nodes)
            {
                PrintToTestFileHelper(
                    depth,
                    th,
                    tree);
            }
            return;
        }

        public void HandleModelRemoved(Object sender, DataLinkEventArgs arg)
        {
        }

        /// <summary>
        /// Each call returns a new Font, which the caller owns and should dispose.
        /// </summary>
        protected Font GetFont()
        {
            return new Font(Font.FontFamily, Font.Size, FontStyle.Regular);
        }

        protected Font GetFont(FontStyle style)
        {
            return new Font(Font.FontFamily, Font.Size, style);
        }

        #region object manager handlers

        /// <summary>
        /// Ignored after disposal or while IgnoreObjectsRegistered is set. Otherwise the batch goes
        /// to Add(IList), which skips unsupported types and reuses existing nodes.
        /// </summary>
        protected virtual void HandleObjectsRegistered(object sender, ObjectsEventArgs e)
        {
            if (IsDisposed || IgnoreObjectsRegistered)
                return;

            // A synchronous Invoke, so the nodes exist by the time the notification returns.
            if (InvokeRequired)
            {
                Invoke(new Proc<IList<IModel>>(Add), new object[] { e.Objects });
                return;
            }
            // The event's object array implements IList of IModel, so the cast succeeds.
            Add((IList<IModel>)e.Objects);
        }

        /// <summary>
        /// Renames the nodes of registered models to their current names. A batch whose first
        /// object is not a supported type is ignored.
        /// </summary>
        protected virtual void HandleObjectsUpdated(object sender, ObjectsEventArgs e)
        {
            if (IsDisposed)
                return;

            // Only the first object's type is checked, so a batch is handled as a single type.
            if (!IsObjectSupportedType(e))
                return;

            ObjectTreeNode node;
            foreach (IModel m in e.Objects)
            {
                // RenameNode marshals itself to the UI thread and skips locked nodes.
                if (objectNodes.TryGetValue(m, out node))
                    RenameNode(node, m.Name);
            }
        }

        /// <summary>
        /// Compares the full type name of the first object with each supported type. An empty or
        /// null batch counts as unsupported.
        /// </summary>
        private bool IsObjectSupportedType(ObjectsEventArgs e)
        {
            if (e.Objects == null || e.Objects.Length == 0)
                return false;

            for (int i = 0; i < supportedIModelTypes.Length; i++)
            {
                // Full-name comparison matches a type only when the namespace and name are both
                // the same.
                if (supportedIModelTypes[i].FullName == e.Objects[0].GetType().FullName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the nodes of removed models and clears every selection reference to them
        /// directly. Going around SetSelected means no selection events are raised. Features are
        /// skipped here and keep their nodes.
        /// </summary>
        protected virtual void HandleObjectsRemoved(object sender, ObjectsEventArgs e)
        {
            if (IsDisposed || !RemoveNodeWhenDataRemoved)
                return;

            if (!IsObjectSupportedType(e))
                return;

            // Determine whether every selected object is being removed.
            bool allSelectedRemoved = false;
            bool found = false;
            // allSelectedRemoved ends up true only when something is selected and every selected
            // object node's model is in the batch. Selected group nodes are ignored in this test.
            if (selNodes.Count > 0)
            {
                allSelectedRemoved = true;
                foreach (TreeNode selNode in selNodes)
                {
                    ObjectTreeNode objNode = selNode as ObjectTreeNode;
                    if (objNode == null)
                        continue;

                    found = false;
                    foreach (IModel m in e.Objects)
                    {
                        if (objNode.Data == m)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        allSelectedRemoved = false;
                        break;
                    }
                }
            }

            // Models without nodes are skipped.
            foreach (IModel m in e.Objects)
            {
                // Features are skipped in this loop; their nodes stay in the tree.
                if (m is Feature)
                    continue;

                ObjectTreeNode node = this[m];
                if (node == null)
                    continue;

                // When the node's parent carries one of the removed models in its Tag, the whole
                // parent node is detached and each child model is unregistered.
                if (node.Parent != null && node.Parent.Tag is IModel && Array.IndexOf<object>(e.Objects, node.Parent.Tag) != -1)
                {
                    foreach (ObjectTreeNode child in node.Parent.Nodes)
                    {
                        // Only children that were still registered go through the reference
                        // cleanup.
                        if (objectNodes.Remove(child.Data))
                        {
                            if (selNodes.Contains(node))
                                selNodes.Remove(node);
                            if (lastSelectedNode == node)
                                lastSelectedNode = null;
                            if (lastSelected == node.Data)
                                lastSelected = null;
                            if (clickedNode == node)
                                clickedNode = null;
                        }
                    }
                    node.Parent.Remove();
                }
                else
                {
                    // Drops every reference to the node before detaching it, so later reads of
                    // lastSelected, lastSelectedNode or clickedNode do not return a removed
                    // object.
                    if (selNodes.Contains(node))
                        selNodes.Remove(node);
                    if (lastSelectedNode == node)
                        lastSelectedNode = null;
                    if (lastSelected == node.Data)
                        lastSelected = null;
                    if (clickedNode == node)
                        clickedNode = null;
                    node.Remove();
                    objectNodes.Remove(m);
                }
            }

            // With nothing left selected, or with the whole selection removed, lastSelected falls
            // back to the SelectedNode's model, or null when that is not an object node.
            if (SelectedObjectCount <= 0 || allSelectedRemoved)
            {
                ObjectTreeNode selectedNode = SelectedNode as ObjectTreeNode;
                if (selectedNode != null)
                {
                    lastSelected = selectedNode.Data;
                    return;
                }
                lastSelected = null;
            }
        }

        /// <summary>
        /// Refreshes the views of trajectory-head features that changed state and raises
        /// SelectionChanged. It then maps the models to sample IDs and broadcasts only when at
        /// least one ID is valid.
        /// </summary>
        protected virtual void OnSelectionChanged(List<IModel> newSelected, List<IModel> deselected)
        {
            foreach (IModel m in deselected)
            {
                if (m is Feature && ((Feature)m).IsTrajectoryHead)
                {
                    foreach (IView view in ViewManager.Instance.GetViews(m))
                        view.UpdateView();
                }
            }
            foreach (IModel m in newSelected)
            {
                if (m is Feature && ((Feature)m).IsTrajectoryHead)
                {
                    foreach (IView view in ViewManager.Instance.GetViews(m))
                        view.UpdateView();
                }
            }

            // SelectionChanged fires before the data-link broadcast, so local listeners see the
            // change first.
            if (SelectionChanged != null)
                SelectionChanged(this, newSelected.ToArray(), deselected.ToArray());

            // Example: selecting two models, one with sample ID 5 and one with no sample, sends
            // added {5}.
            var addedIds = new List<int>(newSelected.Count);
            for (int i = 0; i < newSelected.Count; i++)
            {
                int id = DataManager.Instance.GetSampleID(newSelected[i]);
                // int.MinValue marks a model with no sample ID, and such models are left out of
                // the broadcast.
                if (id != int.MinValue)
                    addedIds.Add(id);
            }

            var removedIds = new List<int>(deselected.Count);
            for (int i = 0; i < deselected.Count; i++)
            {
                int id = DataManager.Instance.GetSampleID(deselected[i]);
                if (id != int.MinValue)
                    removedIds.Add(id);
            }

            // OnDataSelectionChanged sends only while broadcasting is enabled.
            if (addedIds.Count > 0 || removedIds.Count > 0)
                OnDataSelectionChanged(addedIds, removedIds);
        }

        /// <summary>
        /// A change from null to a type, or back, counts as a type change.
        /// </summary>
        protected virtual void OnSelectedTypeChanged(Type oldType, Type newType)
        {
            if (SelectedTypeChanged != null && oldType != newType)
                SelectedTypeChanged(this, new SelectedTypeChangedEventArgs(oldType, newType));
        }

        /// <summary>
        /// A plain double click displays the selected model. A Ctrl double click opens a field in a
        /// viewer frame and does nothing for other models. In one product configuration, recipe
        /// nodes are not opened at all.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            ObjectTreeNode node = SelectedNode as ObjectTreeNode;
            if (node != null)
            {
                // The product check comes first, so it blocks both the Ctrl and the plain path for
                // recipes.
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant && node.Data is IRecipe)
                    return;

                // Any combination that includes Ctrl takes this branch, since the test masks only
                // the Control bit.
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    if (node.Data is Field)
                    {
                        new ViewerFrame((Field)node.Data);
                        return;
                    }
                }
                else
                {
                    // ViewManager decides how the model is displayed.
                    ViewManager.Instance.Display(node.Data);
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself on entry, so one subscription displays the selected model once.
        /// </summary>
        protected virtual void HandleIdleAfterDoubleClick(object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterDoubleClick;
            ObjectTreeNode node = SelectedNode as ObjectTreeNode;
            if (node != null)
            {
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant && node.Data is IRecipe)
                    return;

                ViewManager.Instance.Display(node.Data);
            }
        }

        #endregion

        /// <summary>
        /// Group nodes default to image 0. A given icon is appended and its new index used, which
        /// also shifts where AddType's object icon lands.
        /// </summary>
        protected void AddGroupNode(TreeNode node, Image icon)
        {
            node.ImageIndex = node.SelectedImageIndex = 0;
            if (icon != null)
            {
                icons.Images.Add(icon);
                node.ImageIndex = node.SelectedImageIndex = icons.Images.Count - 1;
            }

            Nodes.Add(node);
        }

        /// <summary>
        /// Loads the icon list from resources, with image 0 as the default for nodes that have no
        /// type icon. AllowDrop makes the control a drop target.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                    new System.ComponentModel.ComponentResourceManager(typeof(ObjectTreeView));
            this.icons = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // icons
            // 
            this.icons.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons.ImageStream")));
            this.icons.TransparentColor = System.Drawing.Color.Transparent;
            this.icons.Images.SetKeyName(0, "Folder_Blue.ico");
            // 
            // ObjectTreeView
            // 
            this.AllowDrop = true;
            this.ImageIndex = 0;
            this.ImageList = this.icons;
            this.SelectedImageIndex = 0;
            this.ResumeLayout(false);

        }

        // Used in conjunction with beginupdate
        private TreeNode ensureVisibleAfterUpdate;
        
        /// <summary>
        /// Always adds the node. The extra work runs only when the parent is a root node and the
        /// parent is expanded, ensureVisible is requested or this is its first child. During an
        /// update batch, sorting and EnsureVisible are deferred.
        /// </summary>
        protected void InsertNode(TreeNode parent, TreeNode node, bool ensureVisible)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            // The node is attached before any check, so children of unattached groups are still
            // kept.
            parent.Nodes.Add(node);

            // Only update if parent is in the tree.
            if (Nodes.Contains(parent))
            {
                // Collapsed parents that already have children get no extra work here; their empty
                // texts are filled in OnBeforeExpand.
                if (ensureVisible || parent.IsExpanded || parent.Nodes.Count == 1)
                {
                    // Insert of node may have inserted empty node, so update it.
                    if (parent.Nodes.Count == 1 && (node.Text == "") && node is ObjectTreeNode)
                        ((ObjectTreeNode)node).UpdateText(true);

                    // Sort after update if there are multiple updates
                    if (suspend > 0)
                    {
                        // Queued at most once per parent, however many nodes go into the batch.
                        if (!sortAfterUpdate.Contains(parent))
                            sortAfterUpdate.Add(parent);

                        if (ensureVisible)
                            ensureVisibleAfterUpdate = node;
                    }
                    else if (ensureVisible)
                        node.EnsureVisible();
                }
            }
        }
        /// <summary>
        /// Fills in empty texts on the children of an object node just before it opens. A wait
        /// cursor is shown when there are more than 16 children and the cursor is the default, and
        /// the old cursor is restored in finally.
        /// </summary>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            if (e.Node is ObjectTreeNode)
            {
                Cursor tcur = Cursor;
                // A cursor that is not the default, for example one set by an outer operation, is
                // left alone.
                bool toCatch = (e.Node.Nodes.Count > 16 && Cursor == Cursors.Default);
                try
                {
                    if (toCatch)
                        Cursor = Cursors.WaitCursor;
                    // Only children with empty text are updated, so repeated expansions cost
                    // little.
                    for (int i = 0; i < e.Node.Nodes.Count; i++)
                    {
                        var n = e.Node.Nodes[i] as ObjectTreeNode;
                        if (n != null && n.Text == "")
                            n.UpdateText(true);
                    }
                }
                finally
                {
                    if (toCatch)
                        Cursor = tcur;
                }
            }
            base.OnBeforeExpand(e);
        }
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            HighlightSelected();
        }
        protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
        {
            base.OnBeforeCollapse(e);
        }

        #region Win32 sorting code

        protected TreeNodeComparer nodeComparer;

        /// <summary>
        /// Created on first use; assign a different comparer to change how Sort orders children.
        /// </summary>
        public TreeNodeComparer NodeComparer
        {
            get
            {
                if (nodeComparer == null) nodeComparer = new TreeNodeComparer();
                return nodeComparer;
            }
            set { nodeComparer = value; }
        }

        /// <summary>
        /// Tree-view message numbers and marshalled structures for the native sort and for the
        /// per-item lParam.
        /// </summary>
        protected class Win32
        {
            public const uint TVIF_PARAM        = 0x4;
            public const uint TV_FIRST          = 0x1100;
            public const uint TVM_EXPAND        = TV_FIRST + 2;
            public const uint TVM_GETITEMA      = TV_FIRST + 12;
            public const uint TVM_SETITEMA      = TV_FIRST + 13;
            public const uint TVM_SORTCHILDRENCB = TV_FIRST + 21;
            /// <summary>
            /// Field order and types follow the native item structure. With mask TVIF_PARAM, only
            /// lParam is read or written.
            /// </summary>
            public struct TVITEM
            {
                public uint mask;
                public IntPtr hItem;
                public uint state;
                public uint stateMask;
                public IntPtr pszText;
                public int cchTextMax;
                public int iImage;
                public int iSelectedImage;
                public int cChildren;
                public IntPtr lParam;
            }

            /// <summary>
            /// Callback signature for the native sort: two item lParams and the application value
            /// from TV_SORTCB.
            /// </summary>
            public delegate int CompareNodesCall(IntPtr lParam1, IntPtr lParam2, IntPtr lParamSort);
            /// <summary>
            /// Passed by pointer with TVM_SORTCHILDRENCB. The delegate field is marshalled as a
            /// native function pointer.
            /// </summary>
            public struct TV_SORTCB
            {
                public IntPtr hParent;
                [MarshalAs(UnmanagedType.FunctionPtr)]
                public CompareNodesCall lpfnCompare;
                public IntPtr lParam;
            }
        }

        /// <summary>
        /// Sorts the direct children of a visible node with at least two children, using
        /// NodeComparer. Each child's lParam is set to its index so the native callback can find
        /// the managed nodes. Example: children C, A, B get 0, 1, 2, and comparing 0 with 1
        /// compares C with A.
        /// </summary>
        public void Sort(TreeNode node)
        {
            // A sort already running blocks nested sorts, since CompareNodes depends on
            // sortingNode.
            if (sortingNode != null) return;
            if (!node.IsVisible || node.Nodes.Count < 2)
                return;
            Cursor tcur = Cursor;
            bool toCatch = (node.Nodes.Count > 50 && Cursor == Cursors.Default);
            try
            {
                if (toCatch)
                    Cursor = Cursors.WaitCursor;
                sortingNode = node;
                // Empty texts are filled first, so the comparer never sees blank labels.
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    if ((node.Nodes[i].Text == "") && node.Nodes[i] is ObjectTreeNode)
                        ((ObjectTreeNode)node.Nodes[i]).UpdateText(true);

                    SetSortID(node.Nodes[i], i);
                }

                // lParam stays zero, since CompareNodes does not use it.
                Win32.TV_SORTCB sinfo;
                sinfo.hParent = node.Handle;
                sinfo.lpfnCompare = CompareNodes;
                sinfo.lParam = IntPtr.Zero;
                IntPtr lpSortInfo;
                // The structure is copied into unmanaged memory for the message, and freed once
                // SendMessage returns.
                lpSortInfo = Marshal.AllocHGlobal(Marshal.SizeOf(sinfo));
                Marshal.StructureToPtr(sinfo, lpSortInfo, false);
                if (Native.SendMessage(Handle, Win32.TVM_SORTCHILDRENCB, IntPtr.Zero, lpSortInfo) == IntPtr.Zero)
                {
                    Msg.Debug("TVM_SORTCHILDRENCB unsuccessful");
                }
                // A failed sort is only logged; the children keep their order.
                Marshal.FreeHGlobal(lpSortInfo);
                FormsUtil.Refresh(this);
            } catch (Exception ex)
            {
                Msg.DebugWithData("Sort failed: " + ex.Message, ex);
            }
            finally
            {
                sortingNode = null;
                if (toCatch)
                    Cursor = tcur;
            }
        }

        /// <summary>
        /// lParam1 and lParam2 are the indexes stored by SetSortID. They index sortingNode.Nodes,
        /// which is only valid while Sort is running.
        /// </summary>
        private int CompareNodes(IntPtr lParam1, IntPtr lParam2, IntPtr lParamSort)
        {
            return NodeComparer.Compare(sortingNode.Nodes[lParam1.ToInt32()], sortingNode.Nodes[lParam2.ToInt32()]);
        }

        /// <summary>
        /// Reads back the lParam stored by SetSortID using TVM_GETITEMA; a failed message is only
        /// logged.
        /// </summary>
        private int GetSortID(TreeNode node)
        {
            Win32.TVITEM item;
            item = new Win32.TVITEM();
            item.mask = Win32.TVIF_PARAM;
            item.hItem = node.Handle;
            IntPtr lpItem;
            lpItem = Marshal.AllocHGlobal(Marshal.SizeOf(item));
            Marshal.StructureToPtr(item, lpItem, false);
            if (Native.SendMessage(Handle, Win32.TVM_GETITEMA, IntPtr.Zero, lpItem) == IntPtr.Zero)
            {
                Msg.Debug("TVM_GETITEMA unsuccessful");
            }
            item = (Win32.TVITEM)Marshal.PtrToStructure(lpItem, typeof(Win32.TVITEM));
            Marshal.FreeHGlobal(lpItem);

            return ((IntPtr)item.lParam).ToInt32();
        }

        /// <summary>
        /// Stores an integer in the native item's lParam through TVM_SETITEMA; a failed message is
        /// only logged.
        /// </summary>
        private void SetSortID(TreeNode node, int lParam)
        {
            Win32.TVITEM item;
            item = new Win32.TVITEM();
            item.mask = Win32.TVIF_PARAM;
            item.hItem = node.Handle;
            item.lParam = (IntPtr)lParam;
            IntPtr lpItem;
            lpItem = Marshal.AllocHGlobal(Marshal.SizeOf(item));
            Marshal.StructureToPtr(item, lpItem, false);
            if (Native.SendMessage(Handle, Win32.TVM_SETITEMA, IntPtr.Zero, lpItem) == IntPtr.Zero)
            {
                Msg.Debug("TVM_SETITEMA unsuccessful");
            }
            Marshal.FreeHGlobal(lpItem);
        }

        #endregion

        #region beginupdate
        /// <summary>
        /// Depth of nested BeginUpdate calls. Deferred EnsureVisible runs only when this drops back
        /// to zero.
        /// </summary>
        int suspend = 0;
        /// <summary>
        /// Marshals to the UI thread. Every call also suspends the base control, so calls must be
        /// paired with EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            if (InvokeRequired) {
                Invoke(new Proc(BeginUpdate));
                return;
            }
            base.BeginUpdate();
            suspend++;
        }
        /// <summary>
        /// Always resumes the base once, then lowers the depth. When it reaches zero, any deferred
        /// EnsureVisible runs.
        /// </summary>
        public void EndUpdate()
        {
            if (InvokeRequired) {
                Invoke(new Proc(EndUpdate));
                return;
            }
            base.EndUpdate();
            // A call with no matching BeginUpdate leaves the counter at zero.
            if (suspend == 0)
                return;

            // Example: two nested BeginUpdate calls need two EndUpdate calls before the deferred
            // node is scrolled into view.
            if (--suspend == 0) {
                if (ensureVisibleAfterUpdate != null)
                    ensureVisibleAfterUpdate.EnsureVisible();
                ensureVisibleAfterUpdate = null;
            }
        }
        /// <summary>
        /// Lets the tree repaint in the middle of a batch by undoing each suspension, refreshing
        /// and suspending again. The counter is unchanged.
        /// </summary>
        public void OverrideUpdate()
        {
            for (int i = 0; i < suspend; i++)
                base.EndUpdate();

            FormsUtil.Refresh(this);

            for (int i = 0; i < suspend; i++)
                base.BeginUpdate();
        }
        #endregion

        #region selection events

        /// <summary>
        /// Applies click selection rules. Group nodes with a TypeInfo get a highlight, and a left
        /// click selects all models below them, adding to the selection with Ctrl. Object nodes
        /// support Ctrl toggling, Shift ranges and plain single selection. A right click on an
        /// already selected node keeps the whole selection.
        /// </summary>
        protected virtual void SetNodeSelection(
            TreeNode clickedNode, Keys modifierKeys, MouseButtons mouseDownButton)
        {
            // clear any pseudo seleection
            ClearTopLevelPseudoSelection(clickedNode.TreeView);

            // Feature sub-group nodes carry a Field instead of a TypeInfo, so clicks on them
            // change nothing.
            ObjectTreeNode objNode = clickedNode as ObjectTreeNode;
            if (objNode == null)
            {
                // Only top-level group nodes carry a TypeInfo.
                if (clickedNode.Tag is TypeInfo)
                {
                    if (mouseDownButton == MouseButtons.Left)
                    {
                        if (modifierKeys == Keys.Control)
                        {
                            //-- Select additional groups of nodes by holding CTRL.
                            //   (Just insert the nodes found when traversing the tree into
                            //   the currently selected nodes, and ensure existence of group node.)

                            var mlist = this.GetModelsFromTree(clickedNode);
                            // The current selection is appended, and models present in both lists
                            // appear twice; SetSelected sorts each of them into still selected.
                            mlist.AddRange(this.SelectedObjects);

                            var nodes = GetTreeNodesFromModels(mlist);
                            SetSelected(nodes);
                        }
                        else
                        {
                            SelectAllModels(clickedNode);
                        }
                    }

                    // The group gets a highlight colour, which ClearTopLevelPseudoSelection resets
                    // on the next click.
                    clickedNode.BackColor = SystemColors.Highlight;
                    clickedNode.ForeColor = SystemColors.HighlightText;
                }
            }
            else
            {
                // Snapshot taken before this click changes anything.
                IModel[] selectedObjects = SelectedObjects;
                List<IModel> newSelection = new List<IModel>();
                bool isAlreadySelected = false;

                foreach (IModel selectedObj in selectedObjects)
                {
                    if (selectedObj == objNode.Data)
                    {
                        isAlreadySelected = true;
                        break;
                    }
                }

                // Ctrl toggles a left click on a selected node but always adds on a right click,
                // so a right click never deselects.
                if (modifierKeys == Keys.Control)
                {
                    //-- Select additional groups of nodes by holding CTRL.
                    //   (Just insert the nodes found when traversing the tree into
                    //   the currently selected nodes, and ensure existence of group node.)
                    newSelection.AddRange(selectedObjects);
                    if (isAlreadySelected && mouseDownButton != MouseButtons.Right)
                        newSelection.Remove(objNode.Data);
                    else
                        newSelection.Add(objNode.Data);
                }
                else if (modifierKeys == Keys.Shift && selectedObjects.Length > 0)
                {
                    // low is the previous anchor (the field) and high is the clicked node (the
                    // parameter) sharing its name.
                    TreeNode low = this.clickedNode, high = clickedNode;
                    List<TreeNode> selectRange = new List<TreeNode>();

                    // Walks visible nodes from the first root until it meets either end, which
                    // gives the upper end of the range.
                    TreeNode curNode = Nodes[0];
                    for (; curNode != low && curNode != high; curNode = curNode.NextVisibleNode) ;

                    // Collects from that end until the previous visible node is the other end.
                    // Example: anchor on row 5 and click on row 2 gives rows 2 to 5.
                    for (TreeNode b = (curNode != low) ? low : high;
                        curNode != null && curNode.PrevVisibleNode != b;
                        curNode = curNode.NextVisibleNode)
                    {
                        selectRange.Add(curNode);
                    }

                    foreach (TreeNode n in selectRange)
                    {
                        if (n is ObjectTreeNode)
                            newSelection.Add(((ObjectTreeNode)n).Data);
                    }
                }
                else if (!isAlreadySelected || mouseDownButton != MouseButtons.Right)
                {
                    // A plain click, or any click on an unselected node, selects just this node.
                    newSelection.Add(((ObjectTreeNode)clickedNode).Data);
                }
                else
                {
                    // A right click on an already selected node keeps the whole selection, so the
                    // menu applies to all of it.
                    newSelection.AddRange(selectedObjects);
                }

                // Models without nodes are logged and skipped while being turned back into nodes.
                SetSelected(GetTreeNodesFromModels(newSelection));

                // Set after SetSelected, which may have set it to another node.
                this.lastSelectedNode = clickedNode;
            }
        }

        /// <summary>
        /// Resets the colours of every root node by walking siblings from the first root. The tree
        /// must have at least one root.
        /// </summary>
        protected virtual void ClearTopLevelPseudoSelection(TreeView toClear)
        {
            TreeNode t;
            // NextNode walks siblings at the same level, so only root nodes are reset.
            for (t = toClear.Nodes[0]; t != null && t.Level == 0; t = t.NextNode)
            {
                t.BackColor = SystemColors.ControlLightLight;
                t.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Selects every model in the subtree, including the start node's own model when it has
        /// one.
        /// </summary>
        public virtual void SelectAllModels(TreeNode clickedNode)
        {
            var mlist = this.GetModelsFromTree(clickedNode);
            SetSelected(GetTreeNodesFromModels(mlist));
        }

        #endregion

        #region handlers

        /// <summary>
        /// Passes focus to the main form and does not call the base method, so this control's
        /// GotFocus event is not raised.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            MainForm.Instance.Focus();
        }

        /// <summary>
        /// Runs the click logic at mouse down for unselected nodes and for right clicks, then flags
        /// it so OnMouseClick skips. A left press on an already selected node is left to the click
        /// event, keeping a multi-selection intact for a drag started in OnMouseMove.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            TreeNode node = GetNodeAt(e.X, e.Y);
            mouseDownLocation = e.Location;

            if (node == null)
                return;

            // Is already selected
            bool alreadySelected = SelectedNodes.Contains(node);

            // Reset on every press, so a skipped click affects only the click after this press.
            mouseClickOverride = false;
            // For these cases OnMouseClick is called early and sets clickedNode before the base
            // handling runs.
            if (!alreadySelected || e.Button == MouseButtons.Right)
            {
                OnMouseClick(e);
                mouseClickOverride = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (mouseClickOverride)
                return;

            // Clicks on empty space do nothing and leave clickedNode unchanged.
            TreeNode node = GetNodeAt(e.X, e.Y);
            if (node == null)
                return;

            // For nodes with children, a click in the 15 pixels left of the node's icon counts as
            // the expand box. Such a click neither changes the selection nor opens a menu.
            bool isExpandBox = false; 
            if (node.FirstNode != null)
            {
                // Bounds start at the text, so the icon width is subtracted to reach the icon's
                // left edge.
                Rectangle r = node.Bounds;
                if (node.TreeView.ImageList.Images[node.ImageIndex] != null)
                    r.X -= node.TreeView.ImageList.Images[node.ImageIndex].Width;
                // Example: text left at 60 with a 16-pixel icon gives 44, so clicks with X from
                // about 29 to 44 hit the expand box.
                isExpandBox =
                    MathUtil.Between(e.Location.X, r.Left - 15, r.Left);
            }

            // Clicks on the expand box leave the selection unchanged.
            if (!isExpandBox)
            {
                SetNodeSelection(node, ModifierKeys, e.Button);
            }

            ButtonItem contextMenu = null;

            // Menus open only for right clicks outside the expand box, and only while
            // EnableContextMenu is set.
            if (e.Button == MouseButtons.Right &&
                EnableContextMenu &&
                    !isExpandBox)
            {
                var objNode = node as ObjectTreeNode;
                if (objNode != null)
                {
                    if (ObjectNodeRightClicked != null)
                        ObjectNodeRightClicked(this, objNode);

                    // Returns the shared menu after its items have been set up for this node's
                    // data.
                    contextMenu = SetDataContextMenu(objNode);

                    if (contextMenu != null)
                        contextMenu.PopupMenu(MousePosition);

                }
                else if (node.Tag is TypeInfo)
                {
                    // Group nodes use a separate shared menu from the main form, and it is skipped
                    // when the form has none.
                    contextMenu = MainForm.Instance.ContextMenus["DataGroupContextMenu"] as ButtonItem;

                    if (contextMenu != null)
                    {
                        TypeInfo typeInf = node.Tag as TypeInfo;
                        Type t = typeInf.Type;

                        bool isVisible = true;
                        // Groups of types that implement an interface named IRecipe hide the
                        // display-all and hide-all items.
                        if(t.GetInterface("IRecipe") != null) {
                            isVisible = false;
                        }

                        ButtonItem dAll = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataGroupDisplayAll") as ButtonItem;
                        if(dAll != null)
                            dAll.Visible = isVisible;

                        dAll = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataGroupHideAll") as ButtonItem;
                        if (dAll != null)
                            dAll.Visible = isVisible;

                        ButtonItem dNew = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataGroupNewDefault") as ButtonItem;
                        if (dNew != null)
                        {
                            // The new-default item is shown only for types the object manager can
                            // build.
                            bool cansInterBuild = ObjectManager.Instance.IsBuildable(t);
                            dNew.Visible = cansInterBuild;
                        }

                        contextMenu.PopupMenu(MousePosition);
                    }
                }
            }

            // Updated for every click on a node, including clicks on the expand box.
            clickedNode = node;
            mouseDownLocation = e.Location;
            base.OnMouseClick(e);

        }

        /// <summary>
        /// Models without nodes are logged and skipped; null entries are skipped silently.
        /// </summary>
        private List<TreeNode> GetTreeNodesFromModels(List<IModel> selectedModels)
        {
            List<TreeNode> newSelection = new List<TreeNode>(selectedModels.Count);

            foreach (IModel m in selectedModels)
            {
                if (m == null)
                    continue;

                ObjectTreeNode node = this[m];
                if (node == null)
                {
                    Msg.Debug("Ignored selection of unregistered object " + m.Name);
                    continue;
                }

                newSelection.Add(node);
            }
            return newSelection;
        }

        /// <summary>
        /// Collects models from the subtree in depth-first pre-order, starting with the start
        /// node's own model.
        /// </summary>
        private List<IModel> GetModelsFromTree(TreeNode parentNode)
        {
            // Initialize our arraylist with a generous initial capacity.
            List<IModel> items = new List<IModel>(100);

            GetModelsFromTreeHelper(parentNode, items);

            return items;
        }

        /// <summary>
        /// Recursive helper; plain nodes add no model but their children are still visited.
        /// </summary>
        private void GetModelsFromTreeHelper(TreeNode parentNode, IList<IModel> models)
        {
            if (parentNode is ObjectTreeNode)
            {
                ObjectTreeNode objectNode = parentNode as ObjectTreeNode;
                if (objectNode.Data != null)
                    models.Add(objectNode.Data);
            }            

            foreach (TreeNode child in parentNode.Nodes)
            {
                this.GetModelsFromTreeHelper(child, models);
            }
        }

        /// <summary>
        /// Works on the recipes tree of the main form's explorer, not necessarily this control. A
        /// clicked RecipeList is promoted; otherwise the first selected RecipeList directly under a
        /// top-level group is promoted. The new super recipe gets its node before the old list is
        /// removed and unregistered.
        /// </summary>
        private void promoteRecipe() {
            var experimentView = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView;

            // A clicked RecipeList takes priority over the selection.
            if (experimentView.ClickedObject is RecipeList)
            {
                RecipeList toPromote = (RecipeList)experimentView.ClickedObject;
                SuperRecipe sup = new SuperRecipe((RecipeList)experimentView.ClickedObject);
                experimentView.populate(sup);
                experimentView.Remove(toPromote);
                ObjectManager.Instance.Remove(toPromote);
                ObjectManager.Instance.Import(sup);
                return;
            }

            // Level 1 means a direct child of a top-level group, so lists nested in collections
            // are not promoted.
            foreach (TreeNode tn in SelectedNodes)
            {
                if (tn is ObjectTreeNode && tn.Level == 1)
                {
                    ObjectTreeNode objNode = (ObjectTreeNode)tn;
                    if (objNode.Data is RecipeList)
                    {
                        RecipeList toPromote = (RecipeList)objNode.Data;
                        SuperRecipe sup = new SuperRecipe((RecipeList)objNode.Data);
                        experimentView.populate(sup);
                        experimentView.Remove(toPromote);

                        ObjectManager.Instance.Remove(toPromote);
                        ObjectManager.Instance.Import(sup);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Demotes only the first selected SuperRecipe, because the loop breaks after one.
        /// </summary>
        private void demoteRecipe() {
            var recipesView = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView;
            foreach (SuperRecipe sup in MainForm.Instance.SVCellObjectExplorer.GetSelected<SuperRecipe>())
            {
                // The promoted list is restored, shown again, and given the super recipe's license
                // ID and name before the object manager swaps the objects.
                RecipeList list = sup.PromotedRecipe;
                // With the path tag cleared, GetPaths returns null for this list, so its reload
                // item stays disabled.
                list.Tags["Uri"] = null;
                list.UnlockList();
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.populate(list);
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(list);
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Remove(sup);
                list.LicenseID = sup.LicenseID;
                list.Name = sup.Name;

                ObjectManager.Instance.Remove(sup);
                ObjectManager.Instance.Import(list);
                // Ends after the first super recipe.
                break;
            }
            
        }
        /// <summary>
        /// Which object is shown depends on the explorer's active tree: the first selected Field in
        /// the fields tree, or the first selected recipe in the recipes tree.
        /// </summary>
        private void displayProperties() {
            var svCellExplorer = MainForm.Instance.SVCellObjectExplorer;
            if (svCellExplorer.ActiveTreeView == svCellExplorer.FovsSubsetsTreeView)
                displayProperties(svCellExplorer.FovsSubsetsTreeView.GetFirstSelected<Field>());
            else if (svCellExplorer.ActiveTreeView == svCellExplorer.RecipesTreeView) {
                GlobalOperations.DisplayProperties(svCellExplorer.RecipesTreeView.GetFirstSelected<IRecipe>());
            }
        }
        /// <summary>
        /// Shows the field's action history in a modal dialog centred on its parent.
        /// </summary>
        private void displayProperties(Field field) {
            ActionHistoryViewer view = new ActionHistoryViewer(field.Name, field.ActionHistory);
            view.StartPosition = FormStartPosition.CenterParent;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens a modal WPF window for the first selected SwitchableRecipe. Its callbacks import
        /// or remove recipes through the object manager and refresh this control. Nothing happens
        /// when none is selected.
        /// </summary>
        private void selectAlternatives()
        {
            var mainForm = MainForm.Instance;
            var explorer = mainForm.SVCellObjectExplorer;
            var treeview = explorer.RecipesTreeView;

            // Reads the selection from the explorer, not from this control.
            var swit = explorer.GetSelected<SwitchableRecipe>().FirstOrDefault();

            if (swit != null)
            {
                var wiz = new SwitchableRecipeSetupView();
                // The view model gets every RecipeList from the recipes tree as candidate
                // alternatives.
                wiz.ViewModel = new SwitchableRecipeSetupViewModel(
                    swit,
                    explorer.RecipesTreeView.GetObjects<RecipeList>(),
                    new RecipeUIHack((recipe) => { ObjectManager.Instance.Import(recipe); }),
                    new RecipeUIHack((recipe) => { ObjectManager.Instance.Remove(recipe); }),
                    new Action(Refresh));
                System.Windows.Window w = new System.Windows.Window();
                w.Width = 500;
                w.Height = 500;
                w.Title = string.Format("Select recipes for {0}", swit.Name);
                // Centred against the explorer once the window has loaded.
                w.Loaded += (s, e) => { DravoNia.Utility.GuiUtil.centerWindow(explorer, s as System.Windows.Window); };
                w.Content = wiz;
                w.ShowDialog();
            }
        }

        /// <summary>
        /// Starts a drag when the left button is held on an object node and the pointer leaves the
        /// drag rectangle centred on the mouse-down point. Example: with a 4 by 4 drag size and a
        /// press at (100,50), the rectangle covers x 98 to 101, so moving to (103,50) starts a
        /// drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The drag is tied to clickedNode, which OnMouseClick or the early click in
            // OnMouseDown set.
            if (e.Button == MouseButtons.Left && clickedNode is ObjectTreeNode)
            {
                Size dragSize = SystemInformation.DragSize;
                Rectangle rect = new Rectangle(
                    new Point(mouseDownLocation.X - (dragSize.Width / 2),
                    mouseDownLocation.Y - (dragSize.Height / 2)), dragSize);

                // Small movements inside the system drag size count as part of the click.
                if (!rect.Contains(e.X, e.Y))
                {
                    try
                    {
                        // The whole selection is dragged, not just the node under the pointer, in
                        // a named custom format as a copy.
                        IModel[] dragItems = SelectedObjects;
                        dragItems = CollapseSubsets(dragItems);
                        DoDragDrop(new DataObject("SVCell Objects", dragItems), DragDropEffects.Copy);
                    }
                    catch (Exception ex)
                    {
                        Msg.Debug(ex);
                    }
                }
            }
            base.OnMouseMove(e);
        }
        /// <summary>
        /// For recipe drags, drops every selected list or procedure already contained in another
        /// selected list, so it is carried once through its parent. Example: L1 holding L2 and
        /// procedure P, with L1, L2 and P selected, gives just L1. The result lists come first,
        /// then procedures.
        /// </summary>
        private IModel[] CollapseSubsets(IModel[] dragItems)
        {
            if (dragItems.Length <= 0)
                return dragItems;

            // Only the first item decides whether collapsing applies.
            if (dragItems[0] is IRecipe)
            {
                List<RecipeList> recipeLists = new List<RecipeList>(5);
                List<IRecipe> procedures = new List<IRecipe>(5);

                foreach (IModel dragItem in dragItems)
                {
                    if (dragItem is RecipeList)
                        recipeLists.Add((RecipeList)dragItem);
                    else
                        procedures.Add(dragItem as IRecipe);
                }

                // The index is advanced by hand because RemoveSubRecipes can remove entries on
                // either side of the current list.
                for (int i = 0; i < recipeLists.Count; )
                {
                    RecipeList searchList = recipeLists[i];

                    // After removals, the search resumes just after the current list's new
                    // position. In the example L1 is at 0, so i becomes 1 and the loop ends.
                    if (RemoveSubRecipes(searchList, recipeLists, procedures))
                    {
                        //if the search list (parent) is removed, we don't need to include any of its sub-recipe lists
                        i = recipeLists.IndexOf(searchList) + 1;
                    }
                    else
                    {
                        i++;
                    }
                }

                List<IModel> val = new List<IModel>(recipeLists.Count + procedures.Count);

                val.AddRange(recipeLists);
                val.AddRange(procedures);
                dragItems = val.ToArray();
            }

            return dragItems;
        }

        /// <summary>
        /// DFS find if any of the recipe lists in lists were sub-recipes, remove the sub-recipe list from the lists if needed
        /// </summary>
        /// <param name="searchList">The starting point of the search</param>
        /// <param name="lists">Contains all the recipe list to consider removing</param>
        /// <param name="procedures">Contains procedures to be considered for removal, this should not be changed</param>
        /// <returns>True if a sub-recipe was found, else False</returns>
        private bool RemoveSubRecipes(RecipeList searchList, List<RecipeList> lists, List<IRecipe> procedures)
        {
            // Depth-first over searchList's recipes. It descends into nested lists even when they
            // are not selected, and removes selected nested lists and procedures from both lists.
            // Returns true when anything below was removed.
            bool atLeastOne = false;

            // Members are visited in the list's own order.
            foreach (object thisRecipe in searchList.Recipes)
            {
                if (thisRecipe is RecipeList)
                {
                    if (lists.Contains(thisRecipe as RecipeList))
                    {
                        // Recursion runs before the removal, so deeper items are cleaned up first.
                        RemoveSubRecipes(thisRecipe as RecipeList, lists, procedures);

                        lists.Remove(thisRecipe as RecipeList);
                        atLeastOne = true;
                    }
                    else
                        atLeastOne = atLeastOne || RemoveSubRecipes(thisRecipe as RecipeList, lists, procedures);
                }
                else if (thisRecipe is IRecipe)
                    if (procedures.Contains(thisRecipe as IRecipe))
                    {
                        // A procedure found at any depth below a selected list is removed from the
                        // procedure list.
                        procedures.Remove(thisRecipe as IRecipe);
                        atLeastOne = true;
                    }
            }

            return atLeastOne;
        }

        /// <summary>
        /// Ctrl+A selects every sibling of the last selected node, or its children when it is a
        /// root. Other keys go to the base class; Ctrl+A does not.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Nothing happens without a last selected node, and the key then reaches the base
            // class.
            if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control && lastSelectedNode != null)
            {
                TreeNode parentNode = lastSelectedNode.Parent;
                // For a root node its own children are used, so Ctrl+A on a group selects its
                // members.
                TreeNodeCollection children = parentNode == null ? lastSelectedNode.Nodes : parentNode.Nodes;

                IModel[] nodesToAdd = new IModel[children.Count];

                for (int i = 0; i < nodesToAdd.Length; i++)
                    nodesToAdd[i] = ((ObjectTreeNode)children[i]).Data;

                SelectedObjects = nodesToAdd;
            }
            else
                base.OnKeyDown(e);
        }

        #endregion

        #region context menu

        /// <summary>
        /// Reuses the main form's shared data-node menu. It makes sure the custom items exist, then
        /// sets visibility for fields, field lists and recipes. For other data only the select-all,
        /// display and hide items are shown; other items keep whatever state the previous menu
        /// left.
        /// </summary>
        private ButtonItem SetDataContextMenu(ObjectTreeNode node)
        {
            if (node == null)
                return null;

            // The menu object is shared, so changes here persist to the next right click.
            ButtonItem contextMenu = MainForm.Instance.ContextMenus["DataNodeContextMenu"] as ButtonItem;

            // Adds any missing custom items before they are looked up below.
            createContextMenuItems(contextMenu, ToolBarAndMenuManager.Instance);
            ButtonItem selectAll = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataNodeSelectAll") as ButtonItem;
            BaseItem display = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataNodeDisplay");
            BaseItem hide = ToolBarAndMenuManager.Instance.GetBarItem(contextMenu, "DataNodeHide");

            if (node.Data is FieldList)
                getFieldListContextMenu(contextMenu, (FieldList)node.Data, node);

            else if (node.Data is Field)
                getFieldContextMenu(contextMenu, ((Field)node.Data), node);

            else if (node.Data is IRecipe)
                getRecipeContextMenu(contextMenu, (IRecipe)node.Data, node);

            else
            {
                // The base items must exist in the shared menu, since they are changed without a
                // null check.
                selectAll.Visible = true;
                display.Visible = true;
                hide.Visible = true;
            }

            return contextMenu;
        }

        /// <summary>
        /// Returns the load paths for field lists, the single load path for a field, or the path
        /// tag for a recipe. Returns null when there is none or the first entry is null. Reload
        /// relies on this.
        /// </summary>
        private static string[] GetPaths(IModel m) {
            string[] paths = null;
            if (m is FieldList) {
                paths = ((FieldList)m).LoadPaths;
            } else if (m is Field) {
                paths = new string[] { ((Field)m).LoadPath };
            } else if (m is IRecipe) {
                paths = new string[] { m.Tags["Uri"] as string };
            }

            // A path array whose first entry is null is treated as no paths.
            if (paths != null &&
                paths.FirstOrDefault() != null)
                return paths;
            return null;
        }

        /// <summary>
        /// Inserts a new button right after the first sub-item whose text equals insertAfter,
        /// unless an item with that name exists. With no matching text, nothing is added. With add
        /// false, the named item is removed.
        /// </summary>
        [Obsolete("Not sure if this is the best option.")]
        private void SneakButton(bool add, ButtonItem menu, string insertAfter, string name, string text, EventHandler onClick = null)
        {
            if (add)
            {
                if (!menu.SubItems.Contains(name))
                {
                    for (int i = 0; i < menu.SubItems.Count; i++)
                    {
                        // Matches on display text, not on item name.
                        if (menu.SubItems[i].Text == insertAfter)
                        {
                            var newItem = new ButtonItem(name, text);

                            if (onClick != null)
                                newItem.Click += onClick;

                            menu.SubItems.Insert(i + 1, newItem);
                            break;
                        }
                    }
                }

            }
            else
            {
                // Removes by name.
                if (menu.SubItems.Contains(name))
                    menu.SubItems.Remove(name);
            }
        }

        /// <summary>
        /// Reloads the clicked object of the explorer's active tree from its load paths after a
        /// yes/no prompt. Its views are hidden and it is unregistered first. The reload then
        /// redisplays it only if it was displayed before.
        /// </summary>
        private void reloadItems() {
            var model = MainForm.Instance.SVCellObjectExplorer.ActiveTreeView.ClickedObject;
            var paths = GetPaths(model);

            if (paths != null) {
                // Example prompt: "Reload Plate1 from disk?" for a model named Plate1.
                string confirmTex = string.Join(" ", new string[] { "Reload", model.Name ?? "", "from disk?" });
                if (MessageBox.Show(confirmTex, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                    return;
                }

                bool multiloadPrompt = Settings.MultiLoadDisplayMode == MultiLoadDisplay.Prompt;

                // Views are counted before Hide, since hiding would change them.
                bool isPrevDisplayed = false;
                IView[] views = ViewManager.Instance.GetViews(model);
                if (views.Length > 0) {
                    isPrevDisplayed = true;
                }
                //Unload items
                ViewManager.Instance.Hide(model);
                // The object is unregistered before LoadPaths runs, so the reloaded copy does not
                // meet the old one.
                ObjectManager.Instance.Remove(model);

                //Reload
                MainForm.Instance.LoadPaths(
                    worker => MainForm.Instance.ReloadCheck(worker, isPrevDisplayed),
                    model.Name, isPrevDisplayed, multiloadPrompt, paths);
            }
        }

        /// <summary>
        /// Adds each custom item only when a lookup by name fails, so repeated right clicks do not
        /// duplicate items. On the first run the items inserted at index 0 end up in the order:
        /// recipe console, convert, procedure control, wizard.
        /// </summary>
        [Spec(515), Spec(530)]
        private void createContextMenuItems(ButtonItem menu, ToolBarAndMenuManager toolbar)
        {
            // Conditionally remove menu items for recipe nodes (these are added back when using recipes node path)

            var updateItem = toolbar.GetBarItem(menu, "WizardUpdate#Handle:i") as ButtonItem;
            var convertItem = toolbar.GetBarItem(menu, "WizardConvert#Handle:i") as ButtonItem;
            var procedureControlItem = toolbar.GetBarItem(menu, "ProcedureControlUpdate#Handle:i") as ButtonItem;

            var sort = toolbar.GetMenuItem(menu, "SortFieldList") as ButtonItem;
            var lockItem = toolbar.GetBarItem(menu, "LockRecipeList") as ButtonItem;
            var promote = toolbar.GetBarItem(menu, "btnPromoteRecipe") as ButtonItem;
            var demote = toolbar.GetBarItem(menu, "btnDemoteRecipe") as ButtonItem;

            var properties = toolbar.GetMenuItem(menu, "btnProperties") as ButtonItem;
            var rc = toolbar.GetMenuItem(menu, "LaunchRecipeConsole") as ButtonItem;
            var addAlts = toolbar.GetMenuItem(menu, "btnAddAlternatives") as ButtonItem;
            var reload = toolbar.GetMenuItem(menu, "btnReload") as ButtonItem;
            var exportRecipe = toolbar.GetMenuItem(menu, "btnExportRecipe") as ButtonItem;

            // The sort submenu gets ascending and descending children only when it is first
            // created.
            if (sort == null)
            {
                sort = new ButtonItem("SortFieldList", "Sort");
                menu.SubItems.Add(sort);
                var len = new ButtonItem("SortFieldListNameAscending#Enable:a#Handle:e{CoreModule}","A-Z");
                sort.SubItems.Add(len);
                len = new ButtonItem("SortFieldListNameDescending#Enable:a#Handle:e{CoreModule}", "Z-A");
                sort.SubItems.Add(len);
            }

            // The wizard, procedure control and convert items are copies placed at the top and
            // open to the right.
            if (updateItem == null) {
                updateItem = new ButtonItem("WizardUpdate#Handle:i", "Wizard");
                updateItem = updateItem.Copy() as ButtonItem;
                updateItem.PopupSide = ePopupSide.Right;
                // Each later insert at index 0 pushes earlier ones down.
                menu.SubItems.Add(updateItem, 0);
                updateItem.Enabled = false;
            }
            if (procedureControlItem == null) {
                procedureControlItem = new ButtonItem("ProcedureControlUpdate#Handle:i", "Procedure Control");
                procedureControlItem = procedureControlItem.Copy() as ButtonItem;
                procedureControlItem.PopupSide = ePopupSide.Right;
                menu.SubItems.Add(procedureControlItem, 0);
                procedureControlItem.Enabled = true;
            }
            if (convertItem == null) {
                convertItem = new ButtonItem("WizardConvert#Handle:i", "Convert Recipe");
                convertItem = convertItem.Copy() as ButtonItem;
                convertItem.PopupSide = ePopupSide.Right;
                menu.SubItems.Add(convertItem, 0);
                convertItem.Enabled = true;
            }

            // Lock, promote and demote are created together, only when the lock item is missing.
            if(lockItem == null) {
                lockItem = new ButtonItem("LockRecipeList#Enable:a#Handle:e{CoreModule}", "Lock Procedure List");
                menu.SubItems.Add(lockItem);

                promote = new ButtonItem("btnPromoteRecipe", "Promote to Recipe");
                promote.Click += (sender, e) => { promoteRecipe(); };
                menu.SubItems.Add(promote);

                demote = new ButtonItem("btnDemoterecipe", "Demote to Procedure list");
                demote.Click += (sender, e) => { demoteRecipe(); };
                menu.SubItems.Add(demote);
            }


            // The recipe console item also goes to the top, ahead of the three items above.
            if (rc == null)
            {
                rc = new ButtonItem("LaunchRecipeConsole", "Update with recipe console");
                rc.Click += (s, e) => { ApplicationStateModel.WizardStringHack("LaunchRecipeConsole"); };
                menu.SubItems.Add(rc, 0);
            }

            if (properties == null)
            {
                properties = new ButtonItem("btnProperties", "Properties");
                properties.Click += (sender, e) => { displayProperties(); };
                menu.SubItems.Add(properties);
            }

            if (addAlts == null)
            {
                addAlts = new ButtonItem("btnAddAlternatives", "Add Alternative Recipes");
                addAlts.Click += (sender, e) => { selectAlternatives(); };
                menu.SubItems.Add(addAlts);
            }

            if (reload == null) {
                var dataNodeHide = toolbar.GetBarItem(menu, "DataNodeHide");
                // Reload is placed right after the hide item. If the hide item is not found,
                // IndexOf gives -1 and reload goes to index 0.
                int indexInMenu = menu.SubItems.IndexOf(dataNodeHide);
                reload = new ButtonItem("btnReload", "Reload");
                reload.Click += (s, e) => { reloadItems(); };
                menu.SubItems.Add(reload, indexInMenu + 1);
            }

            if (exportRecipe == null) {
                exportRecipe = new ButtonItem("btnExportRecipe#Enable:a#Handle:i", "Export Recipe Text");
                menu.SubItems.Add(exportRecipe);
            }
        }

        /// <summary>
        /// Hides every custom and base item before a type-specific menu shows its own. Each lookup
        /// must find its item, so createContextMenuItems must have run first.
        /// </summary>
        private void hideAllContextMenuItems(ButtonItem menu, ToolBarAndMenuManager toolbar)
        {
            // Conditionally remove menu items for recipe nodes
            var updateItem = toolbar.GetBarItem(menu, "WizardUpdate#Handle:i") as ButtonItem;
            var convertItem = toolbar.GetBarItem(menu, "WizardConvert#Handle:i") as ButtonItem;
            var procedureControlItem = toolbar.GetBarItem(menu, "ProcedureControlUpdate#Handle:i") as ButtonItem;
            ButtonItem selectAll = toolbar.GetBarItem(menu, "DataNodeSelectAll") as ButtonItem;
            BaseItem displayItem = toolbar.GetBarItem(menu, "DataNodeDisplay");
            BaseItem hideItem = toolbar.GetBarItem(menu, "DataNodeHide");

            var sort = toolbar.GetMenuItem(menu, "SortFieldList") as ButtonItem;

            ButtonItem lockItem = toolbar.GetBarItem(menu, "LockRecipeList") as ButtonItem;
            var promote = toolbar.GetBarItem(menu, "btnPromoteRecipe") as ButtonItem;
            var demote = toolbar.GetBarItem(menu, "btnDemoteRecipe") as ButtonItem;
            BaseItem properties = toolbar.GetBarItem(menu, "btnProperties");
            var rc = toolbar.GetBarItem(menu, "LaunchRecipeConsole") as ButtonItem;
            var addAlts = toolbar.GetMenuItem(menu, "btnAddAlternatives") as ButtonItem;
            var reload = toolbar.GetMenuItem(menu, "btnReload") as ButtonItem;
            var exportRecipe = toolbar.GetMenuItem(menu, "btnExportRecipe") as ButtonItem;

            // Setting Visible on a null entry would throw, which is why every item has to exist.
            BaseItem[] items = { updateItem, convertItem, procedureControlItem, selectAll, displayItem, hideItem, sort, lockItem, promote, demote, properties, rc, rc, addAlts, reload, exportRecipe };

            foreach (BaseItem item in items)
            {
                item.Visible = false;
            }
        }

        /// <summary>
        /// Starts from a fully hidden menu and turns on items by recipe kind. Convert appears only
        /// for updatable recipes not made by the wizard. Display and hide apply to non-list recipes
        /// that are not wizard-made. Lock and promote apply to RecipeLists, demote to other
        /// collections when licensed. Reload is enabled only for top-level nodes with a load path.
        /// </summary>
        private void getRecipeContextMenu(ButtonItem menu, IRecipe recipe, ObjectTreeNode node)
        {
            IUpdatableRecipe ur = recipe as IUpdatableRecipe;
            var toolbar = ToolBarAndMenuManager.Instance;

            // Hiding everything first keeps items from an earlier menu out of this one.
            hideAllContextMenuItems(menu, ToolBarAndMenuManager.Instance);

            // Conditionally remove menu items for recipe nodes
            var updateItem = toolbar.GetBarItem(menu, "WizardUpdate#Handle:i") as ButtonItem;
            var convertItem = toolbar.GetBarItem(menu, "WizardConvert#Handle:i") as ButtonItem;
            var procedureControlItem = toolbar.GetBarItem(menu, "ProcedureControlUpdate#Handle:i") as ButtonItem;
            ButtonItem selectAll = toolbar.GetBarItem(menu, "DataNodeSelectAll") as ButtonItem;
            BaseItem displayItem = toolbar.GetBarItem(menu, "DataNodeDisplay");
            BaseItem hideItem = toolbar.GetBarItem(menu, "DataNodeHide");
            ButtonItem lockItem = toolbar.GetBarItem(menu, "LockRecipeList") as ButtonItem;
            var promote = toolbar.GetBarItem(menu, "btnPromoteRecipe") as ButtonItem;
            var demote = toolbar.GetBarItem(menu, "btnDemoteRecipe") as ButtonItem;
            var rc = toolbar.GetBarItem(menu, "LaunchRecipeConsole") as ButtonItem;
            var addAlts = toolbar.GetMenuItem(menu, "btnAddAlternatives") as ButtonItem;
            BaseItem properties = toolbar.GetBarItem(menu, "btnProperties");
            ButtonItem reload = toolbar.GetMenuItem(menu, "btnReload") as ButtonItem;
            var exportRecipe = toolbar.GetMenuItem(menu, "btnExportRecipe") as ButtonItem;

            // Convert is offered only with the support license, for recipes that can be updated
            // but were not made by the wizard.
            if (Settings.IsSupportLicensed && ur != null && !ur.WizardCreatedRecipe) {
                convertItem.Visible = true;
                convertItem.Enabled = true;
            } else {
                convertItem.Visible = false;
                convertItem.Enabled = false;
            }

            // For controllable recipes the label depends on whether the recipe can be updated, and
            // a license check decides whether the item is enabled.
            if (recipe is IControllableRecipe) {
                procedureControlItem.Text = ur.IsUpdateable ? "Update with Procedure Control" : "Review with Wizard";
                procedureControlItem.Enabled = SVLicenseControl.Instance.Check(SVLicenseControl.MeasurementFeature);
            }

            // Wizard-made recipes get the wizard item instead of display and hide.
            if (ur != null && ur.WizardCreatedRecipe) {
                updateItem.Text = ur.IsUpdateable ? "Update with Wizard" : "Review with Wizard";
                updateItem.Visible = true;
                updateItem.Enabled = SVLicenseControl.Instance.Check(SVLicenseControl.MeasurementFeature);
            } else {
                // Lists and super recipes are never displayed directly, so both items stay hidden
                // for them.
                displayItem.Visible = !(recipe is RecipeList) && !(recipe is SuperRecipe);
                hideItem.Visible = displayItem.Visible;

                IView view = ViewManager.Instance.GetTopView(recipe);
                // Display is enabled only when no visible top view exists, and hide is its
                // opposite.
                displayItem.Enabled = (view == null || !view.Visible);
                hideItem.Enabled = !displayItem.Enabled;

            }

            // Collection-only items follow.
            if (recipe is IRecipeCollection)
            {
                RecipeList list = recipe as RecipeList;
                if (list != null)
                {
                    lockItem.Text = list.ReadOnly ? "Unlock Procedure List" : "Lock Procedure List";
                    lockItem.Visible = true;
                    lockItem.Enabled = true;
                }

                if (recipe is SwitchableRecipe)
                {
                    addAlts.Visible = Settings.IsSupportLicensed;
                }

                // Example: a RecipeList with the license shows promote and hides demote; a
                // collection that is not a RecipeList shows demote instead.
                demote.Visible = !(list != null) && Settings.IsSupportLicensed;
                promote.Visible = !demote.Visible && Settings.IsSupportLicensed;

                rc.Visible = true;
            }

            // Reload is enabled only for nodes whose parent is not an object node and that have a
            // load path from GetPaths.
            reload.Enabled = !(node.Parent is ObjectTreeNode) && (GetPaths(node.Data) != null);
            reload.Visible = true;

            exportRecipe.Enabled = Settings.IsSupportLicensed;
            exportRecipe.Visible = Settings.IsSupportLicensed;

            properties.Visible = Settings.IsSupportLicensed;
        }

        /// <summary>
        /// Shows reload, display and hide, and properties when the support license is present.
        /// Reload is enabled only for top-level fields that have a load path.
        /// </summary>
        private void getFieldContextMenu(ButtonItem menu, Field field, ObjectTreeNode node)
        {
            hideAllContextMenuItems(menu, ToolBarAndMenuManager.Instance);

            // Hide all of the context menu items we don't want to see
            var display = ToolBarAndMenuManager.Instance.GetBarItem(menu, "DataNodeDisplay");
            var hide = ToolBarAndMenuManager.Instance.GetBarItem(menu, "DataNodeHide");
            var properties = ToolBarAndMenuManager.Instance.GetBarItem(menu, "btnProperties");
            var reload = ToolBarAndMenuManager.Instance.GetMenuItem(menu, "btnReload") as ButtonItem;

            // A field nested under another object node cannot be reloaded on its own.
            reload.Enabled = !(node.Parent is ObjectTreeNode) && (GetPaths(node.Data) != null);
            reload.Visible = true;

            // The display and hide state is taken from the whole selection, not just this field.
            determineDisplayHideState(display, hide);
            properties.Visible = Settings.IsSupportLicensed;
        }

        /// <summary>
        /// Shows reload, display and hide, and a sort item that appears only when the list has more
        /// than one field.
        /// </summary>
        private void getFieldListContextMenu(ButtonItem menu, FieldList list, ObjectTreeNode node)
        {
            hideAllContextMenuItems(menu, ToolBarAndMenuManager.Instance);

            // Hide all of the context menu items we don't want to see
            var display = ToolBarAndMenuManager.Instance.GetBarItem(menu, "DataNodeDisplay");
            var hide = ToolBarAndMenuManager.Instance.GetBarItem(menu, "DataNodeHide");
            var sort = ToolBarAndMenuManager.Instance.GetMenuItem(menu, "SortFieldList") as ButtonItem;
            var reload = ToolBarAndMenuManager.Instance.GetMenuItem(menu, "btnReload") as ButtonItem;

            // Example: a list with one field hides the sort item; with two or more it is shown and
            // enabled.
            sort.Enabled = list.Fields.Count > 1;
            sort.Visible = sort.Enabled;

            reload.Enabled = !(node.Parent is ObjectTreeNode) && (GetPaths(node.Data) != null);
            reload.Visible = true;

            determineDisplayHideState(display, hide);
        }

        /// <summary>
        /// Shows both items. Display is enabled if any selected object has no top view, and hide if
        /// any has one. Example: with two selected, one displayed and one not, both are enabled;
        /// with none selected, both stay disabled.
        /// </summary>
        private void determineDisplayHideState(BaseItem displayItem, BaseItem hideItem)
        {
            // Show both always with enabled depending on subject's state
            displayItem.Visible = true;
            displayItem.Enabled = false;
            hideItem.Visible = true;
            hideItem.Enabled = false;

            // Uses the whole selection, so a mixed multi-selection can enable both items.
            foreach (IModel m in SelectedObjects)
            {
                if (ViewManager.Instance.GetTopView(m) == null)
                    displayItem.Enabled = true;
                else
                    hideItem.Enabled = true;
            }
        }
        #endregion context menu

        /// <summary>
        /// Delegate for calls that take a single model and return nothing.
        /// </summary>
        internal delegate void AddObjDelegate(IModel m);
    }
}
