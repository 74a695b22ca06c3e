/*
 * Hosts an explorer for IModel objects in four ObjectTreeView tabs (FOVs, procedures, templates
 * and others). Below them sits a bottom tab strip with a property panel, a shared controls panel
 * and a Z/T range editor. GetTreeView sends each type-based query to the first tree whose
 * IsModelSupported accepts the type, and most typed public methods go through it. Selection
 * changes from all four trees feed HandleSelectionChanged, which updates lastSelected and raises
 * SelectedTypeChanged. Callers share the bottom Controls tab through an owner check and a string
 * lock. The range editor and ApplicationStateModel.RecipeApplyRange are synced both ways, with
 * isUpdating stopping the write-back.
 */
namespace ValbeVio.MainGUI.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using DevComponents.DotNetBar;

    using SVCell;

    using DravoNia.Imaging;
    using DravoNia.Mining;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using DravoNia.Utility;
    using Image = System.Drawing.Image;

    /// <summary>
    /// The constructor has to call InitializeComponent before anything else, because every tree,
    /// tab and panel touched later is created there. After that it changes the layout by product
    /// configuration: outside CellQuant it adds the Measure tab, and in CellQuant it detaches the
    /// FOV tree and the property panel.
    /// </summary>
    public class SVCellObjectExplorer : UserControl
    {
        #region Private fields

        /// <summary>
        /// A single comparer instance that the constructor assigns to all four trees, replacing the
        /// ones built in InitializeComponent. Setting TextComparer or ObjectComparer on this
        /// control therefore changes the comparer that every tree holds, not just the visible one.
        /// </summary>
        private ObjectTreeView.TreeNodeComparer nodeComparer = new ObjectTreeView.TreeNodeComparer();

        /// <summary>
        /// Holds the most recently selected model. The SelectedObject setter and
        /// HandleSelectionChanged write it. EnsureLastSelectedVisible reads it to pick a tab, and
        /// HandleSelectionChanged reads it to find the previous type before overwriting it.
        /// </summary>
        private IModel lastSelected;
        private IContainer components;
        /// <summary>
        /// A null value means the controls panel is unlocked. Any non-null string makes
        /// DisplayControl, DisplayControls, ResetControlTab, ForceResetControlTab and both
        /// SwitchControl overloads log the string and return false. SetControlsPanelLock is the
        /// checked way to set it, but because the field is public it can also be assigned directly.
        /// </summary>
        public string ControlsPanelLock;
        private DevComponents.DotNetBar.TabControl ObjectTypeTab;
        private PanelEx FOVAndSubsetTabPage;
        private TabControlPanel tabControlPanel1;
        private ObjectTreeView templatesTreeView;
        private TabItem templatesTab;
        private PanelEx RecipeTabPage;
        private ObjectTreeView recipesTreeView;
        private ObjectTreeView superRecipeTreeView;
        private PanelEx OthersTabPage;
        private ObjectTreeView othersTreeView;
        private TabItem FOVsSubsetsTab;
        private TabItem recipesTab;
        private TabItem othersTab;
       
        private DevComponents.DotNetBar.TabControl PropertyTabControl;
       
        private PanelEx ContentsTabPage;
        private TabControlPanel tabControlPanel2;
       
        private TabItem chartsTabItem;
        private TabControlPanel tabControlPanel3;
        private TabItem controlsTabItem;
        private PanelEx PropertyTabPage;
        private TabItem contentsTab;
        private TabItem propertiesTab;
        private ExpandableSplitter middleSplitter;
        private ImageList imageList1;
        /// <summary>
        /// Backing delegate for SelectedTypeChanged. It is updated only through the
        /// compare-exchange loops in the event accessors and is read when HandleSelectionChanged
        /// fires.
        /// </summary>
        private EventHandler ev_selectedTypeChanged;
        /// <summary>
        /// Backing delegate for SelectedTabChanging. The lambda wired in the constructor reads it
        /// on each bottom-tab change, so handlers added after construction are still called.
        /// </summary>
        private EventHandler<TabChangingEventArgs> ev_selectedTabChanging;
      
        private ObjectTreeView fovsSubsetsTreeView;
        /// <summary>
        /// Set to true only while HandleRecipeApplyRangeChanged pushes application state into the
        /// range control. A ParamsChanged raised during that assignment is then not written back to
        /// ApplicationStateModel.
        /// </summary>
        private bool isUpdating;
       
        private SwitchableControlsPanel multipleChartsPanel1;
        private SwitchableControlsPanel multipleControlsPanel1;
        private PropertyTreeListViewPanel propertyTreeListViewPanel1;
        public Panel alternatePanel;
        private TabControlPanel tabControlPanel4;
        private TabControlPanel tabControlPreview;
        private ZTMRangeControl ztmRangeControl1;
        private TabItem measureTabItem;
        private TabItem previewTabItem;
        private PreviewControl previewControl;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Gets or sets an IComparer instance which will be used to compare the text in
        /// two nodes. If this value is null (by default) then nodes will be displayed in
        /// the order they were added 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IComparer<string> TextComparer
        {
            get { return this.nodeComparer.TextComparer; }

            set
            {
                // Null is rejected here, so this setter can swap the text comparer but cannot put
                // it back to null.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.nodeComparer.TextComparer = value;
            }
        }

        /// <summary>
        /// Gets or sets an IComparer instance which will be used to compare each node's
        /// associated IModel. If this value is null (by default) then nodes will be
        /// displayed in the order they were added
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IComparer<IModel> ObjectComparer
        {
            get { return this.nodeComparer.ObjectComparer; }

            set
            {
                // Same null rule as TextComparer. The object comparer can be replaced but not
                // cleared through this property.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this.nodeComparer.ObjectComparer = value;
            }
        }

        /// <summary>
        /// Gets the sub-tree view that hosts the FOVs.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView FovsSubsetsTreeView
        {
            get { return this.fovsSubsetsTreeView; }
        }

        #endregion Public properties

        /// <summary>
        /// Empties the FOV tab page and puts the given control in its place. fovsSubsetsTreeView is
        /// still held in its field, so GetTreeView, selection calls and event wiring keep using it
        /// even though it is no longer shown. It also sets MainForm.Instance.DataExplorerExpansion
        /// to 600.
        /// </summary>
        public void ReplaceFovTreeView(Control c)
        {
            PanelEx panel = FOVAndSubsetTabPage;
            panel.Controls.Clear();
            panel.Controls.Add(c);
            MainForm.Instance.DataExplorerExpansion = 600;
        }

        /// <summary>
        /// Finds the tab whose attached control is a PanelEx that directly holds the tree, then
        /// sets that tab's visibility and stops at the first match. Only immediate children of each
        /// page are compared. A tree not found that way, including null, leaves every tab
        /// unchanged.
        /// </summary>
        public void SetTreeTabVisibility(ObjectTreeView treeView, bool isVisible)
        {
            foreach (var item in ObjectTypeTab.Tabs)
            {
                TabItem tabItem = item as TabItem;                
                PanelEx itemPanel = tabItem.AttachedControl as PanelEx;
                if (itemPanel != null)
                {
                    foreach (Control c in itemPanel.Controls)
                    {
                        if (c == treeView)
                        {
                            tabItem.Visible = isVisible;
                            return;
                        }
                    }
                }
            }
        }

        #region Public properties

        /// <summary>
        /// Gets the sub-tree view that hosts the recipes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView RecipesTreeView
        {
            get { return this.recipesTreeView; }
        }

        /// <summary>
        /// Gets the sub-tree view that hosts the templates.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView TemplatesTreeView
        {
            get { return this.templatesTreeView; }
        }

        /// <summary>
        /// Gets the sub-tree view that hosts the other (not FOV, Recipe, or Template)
        /// model types.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView OthersTreeView
        {
            get { return this.othersTreeView; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PropertyTreeListViewPanel ObjectPropertyGrid
        {
            get { return propertyTreeListViewPanel1; }
        }



        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public SwitchableControlsPanel ControlsPanel
        {
            get
            {
                return multipleControlsPanel1;
            }
        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        public ZTMRangeControl ZTMControls
        {
            get
            {
                return this.ztmRangeControl1;
            }
        }

        /// <summary>
        /// Gets or sets the visible sub-tree view.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView ActiveTreeView
        {
            get
            {
                // The tree is taken from the selected tab of ObjectTypeTab, not from keyboard
                // focus. A selected tab that matches none of the four returns null, and the
                // Clicked*, SelectedObjects and drag members all treat null as "nothing active".
                TabItem activeTab = ObjectTypeTab.SelectedTab;

                if (activeTab == FOVsSubsetsTab)
                {
                    return fovsSubsetsTreeView;
                }
                else if (activeTab == recipesTab)
                {
                    return recipesTreeView;
                }
                else if (activeTab == templatesTab)
                {
                    return templatesTreeView;
                }
                else if (activeTab == othersTab)
                {
                    return othersTreeView;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // A value that is none of the four trees, null included, leaves selectTab null.
                // The current tab then stays as it is instead of being cleared.
                TabItem selectTab = null;
                if (value == fovsSubsetsTreeView)
                {
                    selectTab = FOVsSubsetsTab;

                }                
                else if (value == recipesTreeView)
                {
                    selectTab = recipesTab;
                }
                else if (value == templatesTreeView)
                {
                    selectTab = templatesTab;
                }
                else if (value == othersTreeView)
                {
                    selectTab= othersTab;
                }

                if (selectTab != null)
                {
                    ObjectTypeTab.SelectedTab = selectTab;
                }
            }
        }

        /// <summary>
        /// Gets an array of this control's sub-tree views.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectTreeView[] AvailableTreeViews
        {
           // Builds a new array on every call, always in the order fovs, recipes, templates,
           // others. superRecipeTreeView is not part of it.
           get { return new ObjectTreeView[] { this.fovsSubsetsTreeView, this.recipesTreeView, this.templatesTreeView, this.othersTreeView }; }
        }

        /// <summary>
        /// Gets the type of the object represented by the last clicked node, whether or not the
        /// node is selected.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Type ClickedType
        {
            // ClickedType, ClickedNode and ClickedObject all forward to the visible tree only. A
            // click recorded in a tree whose tab is no longer selected is not reported here.
            get { return (this.ActiveTreeView != null ? this.ActiveTreeView.ClickedType : null); }
        }

        /// <summary>
        /// Gets the last clicked node, whether or not the node is selected.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeNode ClickedNode
        {
            get { return (this.ActiveTreeView != null ? this.ActiveTreeView.ClickedNode : null); }
        }

        /// <summary>
        /// Gets the IModel associated with the last clicked node, whether or not the node is
        /// selected.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IModel ClickedObject
        {
            get { return (this.ActiveTreeView != null ? this.ActiveTreeView.ClickedObject : null); }
        }

        /// <summary>
        /// Gets or sets one of the currently selected IModel objects.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IModel SelectedObject
        {
            // Reads only the visible tree's selection through SelectedObjects, unlike
            // AllSelectedObjects, which spans all four trees.
            get { return ArrayUtil.First(this.SelectedObjects); }

            set
            {
                // A null argument is ignored. Selection cannot be cleared through this property;
                // assigning null or an empty array to SelectedObjects does that.
                if (value == null)
                {
                    return;
                }

                // Goes through the SelectedObjects setter, which splits models across trees by
                // type. lastSelected is also set directly here, in case the trees raise no
                // SelectionChanged during the assignment.
                this.SelectedObjects = new IModel[] { value };

                this.lastSelected = value;
            }
        }

        /// <summary>
        /// Gets all of the currently selected IModel objects, union is all the sub-tree views
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IModel[] AllSelectedObjects
        {
            get
            {
                // Joins the four trees' selections in the fixed order fovs, recipes, templates,
                // others. Duplicates are kept, and a tree whose field is null is skipped.
                List<IModel> list = new List<IModel>();
                if (this.fovsSubsetsTreeView != null)
                {
                    list.AddRange(this.fovsSubsetsTreeView.SelectedObjects);
                }
                if (this.recipesTreeView != null)
                {
                    list.AddRange(this.recipesTreeView.SelectedObjects);
                }
                if (this.templatesTreeView != null)
                {
                    list.AddRange(this.templatesTreeView.SelectedObjects);
                }
                if (this.othersTreeView != null)
                {
                    list.AddRange(this.othersTreeView.SelectedObjects);
                }

                return list.ToArray();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(false)]
        public bool IsSplitterExapnded
        {
            get { return middleSplitter.Expanded;  }
            set { middleSplitter.Expanded = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsSplitterExpandable
        {
            get { return middleSplitter.Expandable; }
            set { middleSplitter.Expandable = value; }
        }

        /// <summary>
        /// Gets or sets the array of selected IModel objects in the visible sub-tree view.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IModel[] SelectedObjects
        {
            // Returns an empty array, never null, when no tab maps to a tree. UpdatePropertyView
            // treats that as "nothing selected".
            get { return (this.ActiveTreeView != null ? this.ActiveTreeView.SelectedObjects : new IModel[0]); }

            set
            {
                // Null or empty input clears the selection in all four trees at once, whichever
                // tab is visible.
                if (value == null || value.Length == 0)
                {
                    this.fovsSubsetsTreeView.SelectedObjects = null;
                    this.recipesTreeView.SelectedObjects = null;
                    this.templatesTreeView.SelectedObjects = null;                    
                    this.othersTreeView.SelectedObjects = null;
                    return;
                }

                // An array whose elements are all null changes nothing, so the trees keep their
                // previous selection.
                var first = ArrayUtil.FirstNotNull(value);
                if (first == null)
                {
                    return;
                }

                ParseSelectObjects(value);
            }
        }

        #endregion Public properties

        /// <summary>
        /// Sorts models into buckets by runtime type. FieldList and Field go to the FOV tree,
        /// IRecipe goes to the recipes tree, and every other type goes to the others tree. The
        /// templates tree never receives a selection from here. The type tests run in order, so a
        /// model that is both a Field and an IRecipe counts as a FOV.
        /// </summary>
        private void ParseSelectObjects(IModel[] selected)
        {
            List<IModel> fovs = new List<IModel>();
            List<IModel> recipes = new List<IModel>();
            List<IModel> others = new List<IModel>();
            for (var i = 0; i < selected.Length; i++)
            {
                if (selected[i] is FieldList)
                {
                    FieldList fli = selected[i] as FieldList;
                    // A list holding exactly one field is replaced by that field, so the tree
                    // selects the field's node rather than the list's. For example [F1] selects
                    // F1, while [F1, F2] or an empty list selects the FieldList itself.
                    if (fli.Fields.Count == 1)
                    {
                        fovs.Add(fli.Fields[0]);
                    }
                    else
                    {
                        fovs.Add(fli);
                    }
                }
                else if (selected[i] is Field)
                {
                    fovs.Add(selected[i]);
                }
                else if (selected[i] is IRecipe)
                {
                    recipes.Add(selected[i]);
                }
                else
                {
                    others.Add(selected[i]);
                }
            }

            // Only non-empty buckets are applied. Selecting a single recipe, for example, sets the
            // recipes tree but leaves the existing FOV and others selections as they are.
            if (fovs.Count > 0)
            {
                this.fovsSubsetsTreeView.SelectedObjects = fovs.ToArray();
            }
            if (recipes.Count > 0)
            {
                this.recipesTreeView.SelectedObjects = recipes.ToArray();
            }
            if (others.Count > 0)
            {
                this.othersTreeView.SelectedObjects = others.ToArray();
            }
        }

        #region Public events
        /// <summary>
        /// Occurs after the selected IModel objects in any sub-tree view are changed.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged
        {
            // Fans one handler out to all four trees, so it runs whenever any tree's selection
            // changes and gets that tree as sender. Removal must pass the same delegate to detach
            // it from all four.
            add
            {
                this.fovsSubsetsTreeView.SelectionChanged += value;
                this.recipesTreeView.SelectionChanged += value;
                this.templatesTreeView.SelectionChanged += value;
                this.othersTreeView.SelectionChanged += value;
            }

            remove
            {
                this.fovsSubsetsTreeView.SelectionChanged -= value;
                this.recipesTreeView.SelectionChanged -= value;
                this.templatesTreeView.SelectionChanged -= value;
                this.othersTreeView.SelectionChanged -= value;
            }
        }

        /// <summary>
        /// Occurs after a node is clicked on, whether or not it becomes selected.
        /// </summary>
        public event TreeNodeMouseClickEventHandler NodeMouseClick
        {
            // Like SelectionChanged, the handler is attached to each tree's NodeMouseClick, and
            // the sender identifies which tree was clicked.
            add
            {
                this.fovsSubsetsTreeView.NodeMouseClick += value;
                this.recipesTreeView.NodeMouseClick += value;
                this.templatesTreeView.NodeMouseClick += value;
                this.othersTreeView.NodeMouseClick += value;                
            }

            remove
            {
                this.fovsSubsetsTreeView.NodeMouseClick -= value;
                this.recipesTreeView.NodeMouseClick -= value;
                this.templatesTreeView.NodeMouseClick -= value;
                this.othersTreeView.NodeMouseClick -= value;
            }
        }

        /// <summary>
        /// Occurs after the type of object the user has selected changes.
        /// </summary>
        public event EventHandler SelectedTypeChanged
        {
            add
            {
                // Combines the handler into a new delegate, then stores it with CompareExchange
                // only if the field still holds the value just read. If another add or remove
                // changed the field in between, the loop retries with the newer value, so neither
                // update overwrites the other.
                var ev_SelectedTypeChangedPrev = this.ev_selectedTypeChanged;
                EventHandler ev_SelectedTypeChangedCurr;

                do
                {
                    ev_SelectedTypeChangedCurr = ev_SelectedTypeChangedPrev;
                    var ev_SelectedTypeChangedNext = (EventHandler)System.Delegate.Combine(ev_SelectedTypeChangedCurr, value);
                    ev_SelectedTypeChangedPrev = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.ev_selectedTypeChanged, ev_SelectedTypeChangedNext, ev_SelectedTypeChangedCurr);
                }
                while (ev_SelectedTypeChangedPrev != ev_SelectedTypeChangedCurr);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves the invocation list unchanged.
                var ev_SelectedTypeChangedPrev = this.ev_selectedTypeChanged;
                EventHandler ev_SelectedTypeChangedCurr;

                do
                {
                    ev_SelectedTypeChangedCurr = ev_SelectedTypeChangedPrev;
                    var ev_SelectedTypeChangedNext = (EventHandler)System.Delegate.Remove(ev_SelectedTypeChangedCurr, value);
                    ev_SelectedTypeChangedPrev = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.ev_selectedTypeChanged, ev_SelectedTypeChangedNext, ev_SelectedTypeChangedCurr);
                }
                while (ev_SelectedTypeChangedPrev != ev_SelectedTypeChangedCurr);
            }
        }

        /// <summary>
        /// Raised only from the PropertyTabControl handler that the constructor wires outside
        /// CellQuant, so under CellQuant no handler is ever invoked.
        /// </summary>
        public event EventHandler<TabChangingEventArgs> SelectedTabChanging
        {
            add
            {
                var ev_SelectedTabChangingPrev = this.ev_selectedTabChanging;
                EventHandler<TabChangingEventArgs> ev_SelectedTabChangingCurr;

                do
                {
                    ev_SelectedTabChangingCurr = ev_SelectedTabChangingPrev;
                    var ev_SelectedTabChangingNext = (EventHandler<TabChangingEventArgs>)System.Delegate.Combine(ev_SelectedTabChangingCurr, value);
                    ev_SelectedTabChangingPrev = System.Threading.Interlocked.CompareExchange<EventHandler<TabChangingEventArgs>>(ref this.ev_selectedTabChanging, ev_SelectedTabChangingNext, ev_SelectedTabChangingCurr);
                }
                while (ev_SelectedTabChangingPrev != ev_SelectedTabChangingCurr);
            }
            remove
            {
                var ev_SelectedTabChangingPrev = this.ev_selectedTabChanging;
                EventHandler<TabChangingEventArgs> ev_SelectedTabChangingCurr;

                do
                {
                    ev_SelectedTabChangingCurr = ev_SelectedTabChangingPrev;
                    var ev_SelectedTabChangingNext = (EventHandler<TabChangingEventArgs>)System.Delegate.Remove(ev_SelectedTabChangingCurr, value);
                    ev_SelectedTabChangingPrev = System.Threading.Interlocked.CompareExchange<EventHandler<TabChangingEventArgs>>(ref this.ev_selectedTabChanging, ev_SelectedTabChangingNext, ev_SelectedTabChangingCurr);
                }
                while (ev_SelectedTabChangingPrev != ev_SelectedTabChangingCurr);
            }
        }
        #endregion Public events

        #region public class EventArgs
        /// <summary>
        /// Carries the bottom strip's previous and new tab as public fields. The constructor copies
        /// them from the DotNetBar event, and the explorer is the sender.
        /// </summary>
        public class TabChangingEventArgs : EventArgs
        {
            public TabItem OldTab;
            public TabItem NewTab;
            public TabChangingEventArgs(TabItem oldTab, TabItem newTab)
            {
                OldTab = oldTab;
                NewTab = newTab;
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Initializes a new instance of the SVCellObjectExplorer class.
        /// </summary>
        public SVCellObjectExplorer()
        {
            // All the configuration below uses controls created here, so this call must come
            // first.
            this.InitializeComponent();

            // Outside CellQuant the Measure tab, which holds the Z/T range control, is added to
            // the bottom strip, and the strip's tab-changing event is re-raised as
            // SelectedTabChanging.
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                PropertyTabControl.Tabs.Add(this.measureTabItem);
                PropertyTabControl.SelectedTabChanging += (sender, e) =>
                {
                    if (ev_selectedTabChanging != null)
                    {
                        // The backing field is checked and invoked at event time, so handlers
                        // added after construction are included.
                        ev_selectedTabChanging(this, new TabChangingEventArgs(e.OldTab, e.NewTab));
                    }
                };
            }

            // The Properties tab attached to PropertyTabPage stays hidden. The visible tab titled
            // "Properties" is contentsTab, which holds the property panel.
            propertiesTab.Visible = false;
            // These lines replace the null supported-types list, and the comparer, that
            // InitializeComponent gave the FOV tree, so Field and FieldList lookups through
            // GetTreeView land here.
            this.fovsSubsetsTreeView.SupportedIModelTypes = new System.Type[] { typeof(Field), typeof(FieldList) };
            this.fovsSubsetsTreeView.NodeComparer = nodeComparer;
            this.fovsSubsetsTreeView.SelectContentsWithList = true;

            // In CellQuant the FOV tree is taken off its page but stays referenced. GetTreeView
            // still checks it first, and the event wiring below still attaches to it.
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                this.FOVAndSubsetTabPage.Controls.Remove( this.fovsSubsetsTreeView );
                this.Controls.Remove(this.propertyTreeListViewPanel1);
            }

            // GetTreeView asks the trees in the order fovs, recipes, templates, others, so a type
            // accepted by more than one of them is routed to the first.
            this.recipesTreeView.SupportedIModelTypes = new System.Type[] { };
            this.recipesTreeView.NodeComparer = nodeComparer;

            this.templatesTreeView.NodeComparer = nodeComparer;
            // The others tree accepts Feature and ExternalFile.
            this.othersTreeView.SupportedIModelTypes = new System.Type[] { typeof(Feature), typeof(ExternalFile) };
            this.othersTreeView.NodeComparer = nodeComparer;

            // The M panel of the range control is hidden, and only Z and T are written back to
            // application state.
            this.ztmRangeControl1.ApplyButtonVisible = true;
            this.ztmRangeControl1.mPanel.Visible = false;
            this.ztmRangeControl1.ParamsChanged += this.HandleZTMRangeParamsChanged;
            // The handler is attached to a static event, so Dispose must detach it or the static
            // event keeps referencing this control. The direct call right after it loads the
            // current range into the control.
            ApplicationStateModel.RecipeApplyRangeChanged += this.HandleRecipeApplyRangeChanged;
            this.HandleRecipeApplyRangeChanged();


            // One delegate is shared by all four trees. HandleSelectionChanged uses the sender to
            // read which tree's selection changed.
            SelectionChangedHandler selChange = new SelectionChangedHandler(this.HandleSelectionChanged);
            this.fovsSubsetsTreeView.SelectionChanged += selChange;
            this.recipesTreeView.SelectionChanged += selChange;
            this.templatesTreeView.SelectionChanged += selChange;
            this.othersTreeView.SelectionChanged += selChange;

            // Delete or Backspace released in any of the trees runs DoDelete(null), which acts on
            // the visible tree's selection.
            System.Windows.Forms.KeyEventHandler keyUpHandler = new System.Windows.Forms.KeyEventHandler(this.HandleTreeViewKeyUp);
            this.fovsSubsetsTreeView.KeyUp += keyUpHandler;            
            this.recipesTreeView.KeyUp += keyUpHandler;
            this.templatesTreeView.KeyUp += keyUpHandler;
            this.othersTreeView.KeyUp += keyUpHandler;
        }

        /// <summary>
        /// Gets whether or not any nodes are selected whose Tag would match the specified type in this
        /// control's sub-tree views.
        /// </summary>
        /// <param name="t">The type of Tag to match.</param>
        public bool HasSelected(Type t)
        {
            // Null returns false. A type no tree supports also returns false, because GetTreeView
            // gives null.
            if (t == null)
            {
                return false;
            }

            var tre = this.GetTreeView(t);
            return tre != null && tre.HasSelected(t);
        }

        /// <summary>
        /// Gets whether or not an IModel is selected in this control's sub-tree views.
        /// </summary>
        /// <param name="m">The IModel instance match in determining if it's selected.</param>
        public bool IsSelected(IModel m)
        {
            if (m == null)
            {
                return false;
            }

            // Routing uses the model's runtime type, so a derived model goes to whichever tree
            // first accepts its concrete type.
            var tre = this.GetTreeView(m.GetType());
            return tre != null && tre.isSelected(m);
        }

        /// <summary>
        /// Gets all nodes whose Tag matches the specified type currently selected in this control.
        /// </summary>
        /// <param name="t">The type of Tag to match.</param>
        public IModel[] GetSelected(Type t)
        {
            // Returns an empty array, not null, when no tree supports the type.
            var tre = this.GetTreeView(t);
            if (tre == null)
            {
                return new IModel[0];
            }

            return tre.GetSelected(t);
        }

        /// <summary>
        /// Generic version of [ GetSelected(Type t) ].
        /// </summary>
        public List<T> GetSelected<T>() where T : IModel
        {
            // Routes by the type argument T, not by each model's runtime type, so the same model
            // may resolve to a different tree than IsSelected would pick.
            var tre = this.GetTreeView(typeof(T));
            if (tre == null)
            {
                return new List<T>();
            }

            return tre.GetSelected<T>();
        }

        /// <summary>
        /// Sets whether or not an IModel is selected in this control's sub-tree views.
        /// </summary>
        /// <param name="m">The IModel value to match when determining selection.</param>
        public void SetSelected(IModel m, bool selected)
        {
            // A null model or an unsupported type is ignored without any error.
            if (m == null)
            {
                return;
            }

            var tre = this.GetTreeView(m.GetType());
            if (tre != null)
            {
                tre.SetSelected(m, selected);
            }
        }

        /// <summary>
        /// Ensures the last selected IModel is displayed in the visible sub-tree view.
        /// </summary>
        public void EnsureLastSelectedVisible()
        {
            if (this.lastSelected == null)
            {
                return;
            }

            // Only switches to the tab of the tree that supports the last selected type. If no
            // tree supports it, the setter gets null and the tab stays unchanged. It does not
            // scroll to or expand the node.
            this.ActiveTreeView = this.GetTreeView(this.lastSelected.GetType());
        }

        #endregion Public methods

        #region Private methods


        /// <summary>
        /// Checks the trees in a fixed order and returns the first one that supports the type, or
        /// null. HasSelected, IsSelected, GetSelected, SetSelected, AddType, GetSelectedObject and
        /// EnsureLastSelectedVisible all depend on this order.
        /// </summary>
        private ObjectTreeView GetTreeView(System.Type type)
        {
            if (this.fovsSubsetsTreeView.IsModelSupported(type))
            {
                return this.fovsSubsetsTreeView;
            }
            else if (this.recipesTreeView.IsModelSupported(type))
            {
                return this.recipesTreeView;
            }
            else if (this.templatesTreeView.IsModelSupported(type))
            {
                return this.templatesTreeView;
            }
            else if (this.othersTreeView.IsModelSupported(type))
            {
                return this.othersTreeView;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Adds the specified TypeInfo to the sub-tree view that supports its type.
        /// </summary>
        /// <param name="tinf">The TypeInfo to add.</param>
        /// <param name="folderIcon">
        /// The Icon to use for nodes associated with the TypeInfo.
        /// </param>
        public void AddType(TypeInfo tinf, Image folderIcon, Image objIcon)
        {
            // A null TypeInfo, or one whose Type no tree supports, is dropped silently.
            if (tinf == null)
            {
                return;
            }

            var tre = this.GetTreeView(tinf.Type);
            if (tre != null)
            {
                tre.AddType(tinf, folderIcon, objIcon);
            }
        }

        /// <summary>
        /// Gets the IModel associated with an arbitrary selected node in the specified type's sub-tree view.
        /// </summary>
        /// <param name="objType">The type corresponding the sub-tree view to search.</param>
        public IModel GetSelectedObject(Type objType)
        {
            // Returns null for a null type or an unsupported type. Otherwise it returns the owning
            // tree's SelectedObject, whether or not that tree is visible.
            if (objType == null)
            {
                return null;
            }

            var tre = this.GetTreeView(objType);
            if (tre == null)
            {
                return null;
            }

            return tre.SelectedObject;
        }

        /// <summary>
        /// Unlike GetSelectedObject, this looks only at the visible tree and ignores type.
        /// </summary>
        public IModel GetSelectedObjectOfActiveTreeView()
        {
            if (this.ActiveTreeView == null)
            {
                return null;
            }

            return this.ActiveTreeView.SelectedObject;            
        }

        /// <summary>
        /// Works out what to delete. With no locus, it takes the visible tree's selected nodes.
        /// With a locus inside the selection, it takes the whole selection. Otherwise it takes only
        /// the locus, for example a right-clicked node outside the selection. It then gathers the
        /// models and their TypeInfos, asks for confirmation, and removes the models through
        /// ObjectManager.
        /// </summary>
        public void DoDelete(TreeNode locus)
        {
            ObjectTreeView tree = locus == null ? this.ActiveTreeView : (ObjectTreeView)locus.TreeView;            

            IList<TreeNode> toDel = null;
            if (locus == null || tree.SelectedNodes.Contains(locus))
            {
                toDel = tree.SelectedNodes;
            }
            else
            {
                toDel = new List<TreeNode>(1);
                toDel.Add(locus);
            }

            List<IModel> models = new List<IModel>();
            List<TypeInfo> tinfs = new List<TypeInfo>();
            foreach (TreeNode tnode in toDel)
            {
                // Every node's Tag is cast to TypeInfo. For object nodes it is then replaced by
                // ObjectManager's TypeInfo for the data's runtime type.
                var tinf = (TypeInfo)tnode.Tag;
                var objectNode = tnode as ObjectTreeNode;
                if (objectNode != null)
                {
                    // Skips an object node whose parent folder is also being deleted, because the
                    // folder branch adds all its children. For example, with folder "Features" and
                    // its child F1 both selected, F1 is collected once, from the folder.
                    if (!toDel.Contains(objectNode.Parent))
                    {
                        models.Add(objectNode.Data);
                        tinf = ObjectManager.Instance.GetTypeInfo(objectNode.Data.GetType());
                        if (!tinfs.Contains(tinf))
                        {
                            tinfs.Add(tinf);
                        }
                    }
                }
                else if (tnode.Nodes.Count > 0)
                {
                    tinfs.Add(tinf);
                    foreach (ObjectTreeNode n in tnode.Nodes)
                    {
                        models.Add(n.Data);
                    }
                }
            }

            // If nothing resolved to a model, no prompt is shown and nothing is removed.
            if (models.Count == 0)
            {
                return;
            }

            string text = "";

            // For one model the prompt names its type and, if it has a name, the name as well. For
            // example, a Feature named "Cell1" gives "Feature, 'Cell1'", and an unnamed one gives
            // just "Feature".
            if (models.Count == 1)
            {
                text = tinfs[0].Name;
                if (!string.IsNullOrEmpty(models[0].Name))
                {
                    text = String.Format("{0}, '{1}'", text, models[0].Name);
                }
            }
            else
            {
                // For several models the prompt lists each collected TypeInfo's Plural field, read
                // by reflection and joined with ", ". The text around the last comma is then
                // rebuilt so the final separator reads as " and". With a single type and many
                // models there is no comma, so only that plural is shown.
                text = tinfs.FormatList(", ", typeof(TypeInfo).GetField("Plural"));

                var last = text.LastIndexOf(",");
                if (last != -1)
                {
                    text = text.Slice(last) + " and" + text.Slice(last + 1, null);
                }
            }

            // Yes is the default button. Only an explicit No cancels, and any other result goes on
            // to delete.
            if (MessageBox.Show(
                    String.Format("Are you sure you want to delete the {0}?", text),
                    "Confirm Delete",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                return;
            }

            // Redraw is suspended only around the bulk removal, then re-enabled before the
            // property view is refreshed.
            ViewManager.Instance.SuspendRedraw = true;
            ObjectManager.Instance.Remove(models);
            ViewManager.Instance.SuspendRedraw = false;
            // Clears the property panel only if the visible tree has nothing selected after the
            // removal.
            this.UpdatePropertyView();
        }

        public void UpdatePreview(object handler)
        {
            // Acts only while the Preview tab is selected. The handler is forwarded only if the
            // first child of that tab's panel is a PreviewControl.
            if (previewTabItem.IsSelected )
            {
                var controlPanel = previewTabItem.AttachedControl as TabControlPanel;
                if (controlPanel.Controls[0] is PreviewControl)
                {
                    ( controlPanel.Controls[ 0 ] as PreviewControl ).UpdateViewPanel( handler );
                }
            }
        }

        public void ClearPropertyView()
        {
            // Skipped in CellQuant, where the constructor removes the property panel.
            if ( GlobalInfo.ProductConfiguration != ProductConfig.CellQuant )
            {
                this.propertyTreeListViewPanel1.Clear();
            }
        }
        public void UpdatePropertyView()
        {
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                // Only clears. It never fills the panel when something is selected.
                if (this.SelectedObjects == null || this.SelectedObjects.Length == 0)
                {
                    ClearPropertyView();
                }
            }
        }

        #region Display Control Functions

        /// <summary>
        /// Display the given control.
        /// </summary>
        /// <param name="theOwner">Given controls' owner.</param>
        /// <param name="theControl">The given control.</param>
        /// <param name="title">The given control's title.</param>
        public bool DisplayControl( object theOwner, Control theControl, string title, System.Drawing.Icon icon )
        {
            // Any null argument returns false before the lock is checked, and nothing is logged.
            // The icon is optional.
            if ( theOwner == null || theControl == null || title == null )
                return false;

            // While a lock is held, the lock string is logged as an info message and the call is
            // refused.
            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            // Wraps the single control, title and optional icon into one-element arrays, then
            // shows the tab whose text is "Controls".
            ControlsPanel.InitializeControls( theOwner, new Control[] { theControl }, new string[] { title }
                                            , icon != null ? new Icon[] { icon } : null );
            this.SwitchBottomTabControl( "Controls" );
            return true;
        }

        /// <summary>
        /// Display a set of controls.
        /// </summary>
        /// <param name="theOwner">Given controls' owner.</param>
        /// <param name="theControls">The given control array.</param>
        /// <param name="titles">The given control array's titles.</param>
        public bool DisplayControls( object theOwner, Control[] theControls, String[] titles, System.Drawing.Icon[] icons )
        {
            // Titles must match the control count, and icons must be null or match it too. Two
            // controls with two titles and null icons pass. Two controls with one icon return
            // false.
            if ( theOwner == null || theControls == null || theControls.Length <= 0
                || titles == null || titles.Length != theControls.Length
                || ( icons != null && icons.Length != theControls.Length ) )
                return false;

            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            ControlsPanel.InitializeControls( theOwner, theControls, titles, icons );
            this.SwitchBottomTabControl( "Controls" );
            return true;
        }

        /// <summary>
        /// Reset the visible control in tab.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool ResetControlTab( object owner )
        {
            // Requires the caller to be the current owner. The lock is checked only after
            // ownership, so a non-owner gets false without a log message.
            if ( ControlsPanel.Owner != owner )  // If given owner is not the control's onwer, do nothing, return false
                return false;

            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            ControlsPanel.Reset();
            return true;
        }

        /// <summary>
        /// Forcely reset the visible control in tab.
        /// </summary>
        /// <returns></returns>
        public bool ForceResetControlTab()
        {
            // Skips the owner check but still respects the lock.
            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            ControlsPanel.Reset();
            return true;
        }

        /// <summary>
        /// Switch the given control to be displayed.
        /// </summary>
        /// <param name="owner">The given control's owner.</param>
        /// <param name="theControl">The given control to switch.</param>
        /// <returns></returns>
        public bool SwitchControl( object owner, Control theControl )
        {
            // Passes when the panel has no owner or the caller is that owner, then shows the
            // Controls tab. The index overload below requires an exact owner match, so it refuses
            // when no owner is set, and it does not switch tabs.
            if ( ControlsPanel.Owner != null && ControlsPanel.Owner != owner )  // If given owner is not the control's onwer, do nothing, return false
                return false;

            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            ControlsPanel.SwitchControl( theControl );
            this.SwitchBottomTabControl( "Controls" );
            return true;
        }

        /// <summary>
        /// A plain query with no owner or lock check.
        /// </summary>
        public bool ContainsControl( Control theControl )
        {
            return ControlsPanel.ContainsControl( theControl );
        }

        /// <summary>
        /// Switch the given control to be displayed.
        /// </summary>
        /// <param name="owner">The given control's owner.</param>
        /// <param name="theControlIndex">Index of given control to switch.</param>
        /// <returns></returns>
        public bool SwitchControl( object owner, int theControlIndex )
        {
            if ( ControlsPanel.Owner != owner )  // If given owner is not the control's onwer, do nothing, return false
                return false;

            if ( this.ControlsPanelLock != null )
            {
                LogMessenger.Default.Info( this.ControlsPanelLock );
                return false;
            }

            ControlsPanel.SwitchControl( theControlIndex );
            return true;
        }

        /// <summary>
        /// Check if the given owner has the control tab authority. If return true, the given owner can call control tab API
        /// to display its own controls.
        /// </summary>
        /// <param name="owner"></param>
        public bool CheckControlTabOwnership( object owner )
        {
            // A null owner always fails. An unowned panel accepts any non-null owner, and
            // ownership is otherwise compared with Equals.
            if ( owner == null )
                return false;

            return ControlsPanel.Owner == null || owner.Equals( ControlsPanel.Owner );
        }

        #endregion

        /// <summary>
        /// Matches tab text exactly and case-sensitively, and selects the first match. contentsTab
        /// and propertiesTab both read "Properties", so that name selects contentsTab because it
        /// was added first. Returns false if no tab has the text.
        /// </summary>
        public bool SwitchBottomTabControl( string tabName )
        {
            foreach ( TabItem tabItem in PropertyTabControl.Tabs )
            {
                if ( tabItem.Text.Equals( tabName ) )
                {
                    PropertyTabControl.SelectedTab = tabItem;
                    PropertyTabControl.Refresh();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resize the DevComponents.DotNetBar.TabControl to show the given control completely.
        /// A value equal to 0 in any field means that dimension will be left unchanged
        /// </summary>
        public void ResizeBottomTabControlPage( int theWidth, int theHeight )
        {
            // Width only grows. A zero width, or one not above the current width, is ignored. For
            // example, at width 404 a request of 300 changes nothing and 500 sets 500.
            if ( theWidth != 0 && theWidth > this.Width )
            {
                this.Width = theWidth;
            }

            if ( theHeight != 0 )
            {
                // The height is set, not grown, so it can also shrink the strip. The tab strip
                // height, the controls panel title height and a fixed 2 are added to the requested
                // height.
                this.PropertyTabControl.Height = theHeight + PropertyTabControl.TabStrip.Height + SwitchableControlsPanel.TitlePanelHeight + 2;
            }
        }

        private void treeView_DragEnter(object sender, DragEventArgs e)
        {
            // Drag events are passed on only from the visible tree. They are re-raised through
            // OnDragEnter, OnDragDrop and OnDragOver, so the explorer's own drag subscribers
            // handle them.
            ObjectTreeView treeView = sender as ObjectTreeView;
            if (treeView == null || treeView != this.ActiveTreeView)
            {
                return;
            }

            this.OnDragEnter(e);
        }

        private void treeView_DragDrop(object sender, DragEventArgs e)
        {
            ObjectTreeView treeView = sender as ObjectTreeView;
            if (treeView == null || treeView != this.ActiveTreeView)
            {
                return;
            }

            this.OnDragDrop(e);
        }

        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            ObjectTreeView treeView = sender as ObjectTreeView;
            if (treeView == null || treeView != this.ActiveTreeView)
            {
                return;
            }

            this.OnDragOver(e);
        }

        /// <summary>
        /// Returns true and sets or clears the lock when no lock is held or the caller passes the
        /// same string. A different string already holding the lock gives false. For example, with
        /// "Busy" held, ("Other", true) fails and ("Busy", false) frees the lock.
        /// </summary>
        public bool SetControlsPanelLock(string lockString, bool setting)
        {
            if (this.ControlsPanelLock != null && this.ControlsPanelLock != lockString)
            {
                return false;
            }

            this.ControlsPanelLock = setting ? lockString : null;

            return true;
        }
        #endregion Private methods
                
        #region Private events

        private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
        {
            // The previous model is captured before lastSelected is replaced by the sender's
            // SelectedObject. The sender's selection can be null after a deselect, which gives a
            // null new type.
            var oldModel = this.lastSelected;
            this.lastSelected = sender.SelectedObject;
            var oldType = oldModel != null ? oldModel.GetType() : null;
            var newType = this.lastSelected != null ? this.lastSelected.GetType() : null;

            // Choosing a recipe brings the Measure tab forward, but only where the constructor
            // added that tab, which it does not under CellQuant.
            if (this.lastSelected is IRecipe  && PropertyTabControl.Tabs.Contains( measureTabItem ) )
            {
                PropertyTabControl.SelectedTab = measureTabItem;
            }
            
            // Fires only when the runtime type changes. Field to another Field raises nothing,
            // while Field to a recipe, or Field to nothing, raises it with the old and new types.
            if (this.ev_selectedTypeChanged != null && oldType != newType)
            {
                this.ev_selectedTypeChanged(this, new SelectedTypeChangedEventArgs(oldType, newType));
            }
        }

        void HandleTreeViewKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Both Delete and Backspace start the confirmed delete of the visible tree's
            // selection.
            if ( e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back )
            {
                this.DoDelete(null);
            }
        }

        private void HandleRecipeApplyRangeChanged()
        {
            // The guard is set so that the ParamsChanged raised by the Ranges assignment is not
            // written back. Z and T come from application state, and the third range is always
            // Infinite.
            this.isUpdating = true;
            var zt = ApplicationStateModel.RecipeApplyRange;
            this.ztmRangeControl1.Ranges = new ZTMRange(zt.Z, zt.T, DravoNia.Utility.Range.Infinite);
            this.isUpdating = false;
        }

        private void HandleZTMRangeParamsChanged(object sender, EventArgs e)
        {
            // Skips the echo from HandleRecipeApplyRangeChanged. Otherwise the control's Z and T
            // are stored as the new application-wide range, and M is not stored.
            if (this.isUpdating)
            {
                return;
            }

            ApplicationStateModel.RecipeApplyRange = new ZTRange(this.ztmRangeControl1.ZRange, this.ztmRangeControl1.TRange);
        }

        #endregion Private events
        #region TreeView Events

        /// <summary>
        /// Three of the trees share AfterTreeNodeLabelEdit. The others tree has no label-edit
        /// handler wired.
        /// </summary>
        private void fovsSubsetsTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            AfterTreeNodeLabelEdit(sender, e);
        }

        private void recipesTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            AfterTreeNodeLabelEdit(sender, e);
        }

        private void templatesTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            AfterTreeNodeLabelEdit(sender, e);
        }


        /// <summary>
        /// Top-level nodes, which are folders, always have the edit cancelled. A deeper
        /// ObjectTreeNode with a non-empty label is renamed through ObjectManager and reselected. A
        /// null or empty label changes nothing. In every case the sending tree's LabelEdit is then
        /// turned off, so it must be enabled again before each rename.
        /// </summary>
        private void AfterTreeNodeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var node = e.Node;
            if (node != null && node.Level > 0)
            {
                var objNode = e.Node as ObjectTreeNode;
                if (objNode != null && e.Label != null && !e.Label.Equals(string.Empty))
                {
                    // A label that fails the filename check cancels the edit, so the node keeps
                    // its old text and nothing is renamed.
                    if (FileUtil.IsValidFilename(e.Label))
                    {
                        ObjectManager.Instance.Rename(objNode.Data, e.Label);
                        this.SelectedObject = objNode.Data;
                    }
                    else
                    {
                        e.CancelEdit = true;
                    }
                }
            }
            else if (node != null)
            {
                e.CancelEdit = true;
            }

            ((TreeView)sender).LabelEdit = false;
        }

        private void templatesTreeView_ItemAdded(object sender, EventArgs e)
        {
            // Runs on each item added to the templates tree. The tab is shown only when
            // Settings.IsSupportLicensed is true and hidden otherwise.
            this.templatesTab.Visible = Settings.IsSupportLicensed;
        }
        #endregion


        #region Auto-generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container that holds the TabItems and the image list created
            // in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Detaches the static range event on both the disposing and the finalizing path, so
            // application state stops calling into a disposed control.
            ApplicationStateModel.RecipeApplyRangeChanged -= this.HandleRecipeApplyRangeChanged;
            base.Dispose(disposing);
        }


#region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ObjectTreeView.TreeNodeComparer objectTreeNodeComparer1 = new ObjectTreeView.TreeNodeComparer();
            DravoNia.Modeling.ModelComparer modelComparer1 = new DravoNia.Modeling.ModelComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer1 = new DravoNia.Utility.NaturalStringComparer();
            DravoNia.Modeling.OperatorComparer operatorComparer1 = new DravoNia.Modeling.OperatorComparer();
            DravoNia.Utility.SequenceComparer sequenceComparer1 = new DravoNia.Utility.SequenceComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer2 = new DravoNia.Utility.NaturalStringComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer3 = new DravoNia.Utility.NaturalStringComparer();
            DravoNia.Modeling.SessionComparer sessionComparer1 = new DravoNia.Modeling.SessionComparer();
            DravoNia.Modeling.AgentComparer agentComparer1 = new DravoNia.Modeling.AgentComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer4 = new DravoNia.Utility.NaturalStringComparer();
            ObjectTreeView.TreeNodeComparer objectTreeNodeComparer2 = new ObjectTreeView.TreeNodeComparer();
            DravoNia.Modeling.ModelComparer modelComparer2 = new DravoNia.Modeling.ModelComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer5 = new DravoNia.Utility.NaturalStringComparer();
            ObjectTreeView.TreeNodeComparer objectTreeNodeComparer3 = new ObjectTreeView.TreeNodeComparer();
            DravoNia.Modeling.ModelComparer modelComparer3 = new DravoNia.Modeling.ModelComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer6 = new DravoNia.Utility.NaturalStringComparer();
            ObjectTreeView.TreeNodeComparer objectTreeNodeComparer4 = new ObjectTreeView.TreeNodeComparer();
            DravoNia.Modeling.ModelComparer modelComparer4 = new DravoNia.Modeling.ModelComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer7 = new DravoNia.Utility.NaturalStringComparer();
            ObjectTreeView.TreeNodeComparer objectTreeNodeComparer5 = new ObjectTreeView.TreeNodeComparer();
            DravoNia.Modeling.ModelComparer modelComparer5 = new DravoNia.Modeling.ModelComparer();
            DravoNia.Utility.NaturalStringComparer naturalStringComparer8 = new DravoNia.Utility.NaturalStringComparer();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SVCellObjectExplorer));
            this.ObjectTypeTab = new DevComponents.DotNetBar.TabControl();
            this.FOVAndSubsetTabPage = new DevComponents.DotNetBar.PanelEx();
            this.RecipeTabPage = new DevComponents.DotNetBar.PanelEx();
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.templatesTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.OthersTabPage = new DevComponents.DotNetBar.PanelEx();
            this.FOVsSubsetsTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.recipesTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.othersTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.PropertyTabControl = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel4 = new DevComponents.DotNetBar.TabControlPanel();
            this.tabControlPreview = new DevComponents.DotNetBar.TabControlPanel();
            this.measureTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.previewTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.ContentsTabPage = new DevComponents.DotNetBar.PanelEx();
            this.tabControlPanel3 = new DevComponents.DotNetBar.TabControlPanel();
            this.controlsTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.PropertyTabPage = new DevComponents.DotNetBar.PanelEx();
            this.contentsTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.propertiesTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
            this.chartsTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.middleSplitter = new DevComponents.DotNetBar.ExpandableSplitter();
            this.alternatePanel = new System.Windows.Forms.Panel();
            this.templatesTreeView = new ObjectTreeView();
            this.recipesTreeView = new ObjectTreeView();
            this.superRecipeTreeView = new ObjectTreeView();
            this.fovsSubsetsTreeView = new ObjectTreeView();
            this.othersTreeView = new ObjectTreeView();
            this.propertyTreeListViewPanel1 = new PropertyTreeListViewPanel();
            this.ztmRangeControl1 = new ZTMRangeControl();
            this.previewControl = new PreviewControl();
            this.multipleControlsPanel1 = new SwitchableControlsPanel();
            this.multipleChartsPanel1 = new SwitchableControlsPanel();
            ((System.ComponentModel.ISupportInitialize)(this.ObjectTypeTab)).BeginInit();
            this.ObjectTypeTab.SuspendLayout();
            this.FOVAndSubsetTabPage.SuspendLayout();
            this.RecipeTabPage.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            this.OthersTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PropertyTabControl)).BeginInit();
            this.PropertyTabControl.SuspendLayout();
            this.tabControlPanel4.SuspendLayout();
            this.ContentsTabPage.SuspendLayout();
            this.tabControlPanel3.SuspendLayout();
            this.tabControlPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ObjectTypeTab
            // 
            this.ObjectTypeTab.AllowDrop = true;
            this.ObjectTypeTab.CanReorderTabs = true;
            this.ObjectTypeTab.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.ObjectTypeTab.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
            this.ObjectTypeTab.ColorScheme.TabBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.ObjectTypeTab.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.ObjectTypeTab.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.ObjectTypeTab.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.ObjectTypeTab.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.ObjectTypeTab.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.ObjectTypeTab.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.ObjectTypeTab.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.ObjectTypeTab.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.ObjectTypeTab.Controls.Add(this.RecipeTabPage);
            this.ObjectTypeTab.Controls.Add(this.tabControlPanel1);
            this.ObjectTypeTab.Controls.Add(this.FOVAndSubsetTabPage);
            this.ObjectTypeTab.Controls.Add(this.OthersTabPage);
            this.ObjectTypeTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ObjectTypeTab.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.ObjectTypeTab.Location = new System.Drawing.Point(0, 0);
            this.ObjectTypeTab.Name = "ObjectTypeTab";
            this.ObjectTypeTab.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ObjectTypeTab.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.ObjectTypeTab.SelectedTabIndex = 0;
            this.ObjectTypeTab.ShowFocusRectangle = false;
            this.ObjectTypeTab.Size = new System.Drawing.Size(404, 237);
            this.ObjectTypeTab.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Document;
            this.ObjectTypeTab.TabIndex = 1;
            this.ObjectTypeTab.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.ObjectTypeTab.Tabs.Add(this.FOVsSubsetsTab);
            this.ObjectTypeTab.Tabs.Add(this.recipesTab);
            this.ObjectTypeTab.Tabs.Add(this.templatesTab);            
            this.ObjectTypeTab.Tabs.Add(this.othersTab);
            // 
            // FOVAndSubsetTabPage
            // 
            this.FOVAndSubsetTabPage.AllowDrop = true;
            this.FOVAndSubsetTabPage.AutoScroll = true;
            this.FOVAndSubsetTabPage.Controls.Add(this.fovsSubsetsTreeView);
            this.FOVAndSubsetTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FOVAndSubsetTabPage.Location = new System.Drawing.Point(0, 25);
            this.FOVAndSubsetTabPage.Name = "FOVAndSubsetTabPage";
            this.FOVAndSubsetTabPage.Size = new System.Drawing.Size(404, 212);
            this.FOVAndSubsetTabPage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.FOVAndSubsetTabPage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.FOVAndSubsetTabPage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.FOVAndSubsetTabPage.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.FOVAndSubsetTabPage.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.FOVAndSubsetTabPage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.FOVAndSubsetTabPage.Style.GradientAngle = 90;
            this.FOVAndSubsetTabPage.TabIndex = 0;
            this.FOVAndSubsetTabPage.Text = "FOVs ";
            // 
            // RecipeTabPage
            // 
            this.RecipeTabPage.AllowDrop = true;
            this.RecipeTabPage.AutoScroll = true;
            this.RecipeTabPage.Controls.Add(this.recipesTreeView);
            this.RecipeTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RecipeTabPage.Location = new System.Drawing.Point(0, 25);
            this.RecipeTabPage.Name = "RecipeTabPage";
            this.RecipeTabPage.Size = new System.Drawing.Size(404, 212);
            this.RecipeTabPage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.RecipeTabPage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.RecipeTabPage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.RecipeTabPage.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.RecipeTabPage.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.RecipeTabPage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.RecipeTabPage.Style.GradientAngle = 90;
            this.RecipeTabPage.TabIndex = 2;
            this.RecipeTabPage.Text = "Procedures ";
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.AllowDrop = true;
            this.tabControlPanel1.Controls.Add(this.templatesTreeView);
            this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel1.Location = new System.Drawing.Point(0, 25);
            this.tabControlPanel1.Name = "tabControlPanel1";
            this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(0);
            this.tabControlPanel1.Size = new System.Drawing.Size(404, 212);
            this.tabControlPanel1.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.tabControlPanel1.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
            | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.tabControlPanel1.Style.GradientAngle = 90;
            this.tabControlPanel1.TabIndex = 4;
            this.tabControlPanel1.TabItem = this.templatesTab;
            // 
            // templatesTab
            // 
            this.templatesTab.AttachedControl = this.tabControlPanel1;
            this.templatesTab.Name = "templatesTab";
            this.templatesTab.Text = "Templates";            
            this.templatesTab.Visible = false;
            // 
            // OthersTabPage
            // 
            this.OthersTabPage.AllowDrop = true;
            this.OthersTabPage.Controls.Add(this.othersTreeView);
            this.OthersTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OthersTabPage.Location = new System.Drawing.Point(0, 25);
            this.OthersTabPage.Name = "OthersTabPage";
            this.OthersTabPage.Size = new System.Drawing.Size(404, 212);
            this.OthersTabPage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.OthersTabPage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.OthersTabPage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.OthersTabPage.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.OthersTabPage.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.OthersTabPage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.OthersTabPage.Style.GradientAngle = 90;
            this.OthersTabPage.TabIndex = 3;
            this.OthersTabPage.Text = "Others";
            // 
            // FOVsSubsetsTab
            // 
            this.FOVsSubsetsTab.AttachedControl = this.FOVAndSubsetTabPage;
            this.FOVsSubsetsTab.Name = "FOVsSubsetsTab";
            this.FOVsSubsetsTab.Text = "FOVs";
            // 
            // recipesTab
            // 
            this.recipesTab.AttachedControl = this.RecipeTabPage;
            this.recipesTab.Name = "recipesTab";
            this.recipesTab.Text = "Procedures";
            // 
            // othersTab
            // 
            this.othersTab.AttachedControl = this.OthersTabPage;
            this.othersTab.Name = "othersTab";
            this.othersTab.Text = "Others";        
            this.othersTab.Visible = false;
            // 
            // PropertyTabControl
            // 
            this.PropertyTabControl.CanReorderTabs = false;
            this.PropertyTabControl.Controls.Add(this.ContentsTabPage);
            this.PropertyTabControl.Controls.Add(this.tabControlPanel4);
            this.PropertyTabControl.Controls.Add(this.tabControlPanel3);
            this.PropertyTabControl.Controls.Add(this.PropertyTabPage);
            this.PropertyTabControl.Controls.Add(this.tabControlPreview);
            this.PropertyTabControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PropertyTabControl.Location = new System.Drawing.Point(0, 242);
            this.PropertyTabControl.Name = "PropertyTabControl";
            this.PropertyTabControl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.PropertyTabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.PropertyTabControl.SelectedTabIndex = 0;
            this.PropertyTabControl.ShowFocusRectangle = false;
            this.PropertyTabControl.Size = new System.Drawing.Size(404, 274);
            this.PropertyTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Dock;
            this.PropertyTabControl.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Bottom;
            this.PropertyTabControl.TabIndex = 4;
            this.PropertyTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.PropertyTabControl.Tabs.Add(this.contentsTab);
            this.PropertyTabControl.Tabs.Add(this.propertiesTab);
            this.PropertyTabControl.Tabs.Add(this.controlsTabItem);
            //
            // tabControlPanel4
            // 
            this.tabControlPanel4.Controls.Add(this.ztmRangeControl1);
            this.tabControlPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel4.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel4.Name = "tabControlPanel4";
            this.tabControlPanel4.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel4.Size = new System.Drawing.Size(404, 248);
            this.tabControlPanel4.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tabControlPanel4.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel4.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.tabControlPanel4.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPanel4.Style.GradientAngle = -90;
            this.tabControlPanel4.TabIndex = 4;
            this.tabControlPanel4.TabItem = this.measureTabItem;
            // 
            // tabControlPreview
            // 
            this.tabControlPreview.Controls.Add(this.previewControl);
            this.tabControlPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPreview.Location = new System.Drawing.Point(0, 0);
            this.tabControlPreview.Name = "tabControlPreview";
            this.tabControlPreview.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPreview.Size = new System.Drawing.Size(404, 248);
            this.tabControlPreview.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tabControlPreview.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPreview.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.tabControlPreview.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPreview.Style.GradientAngle = -90;
            this.tabControlPreview.TabIndex = 4;
            this.tabControlPreview.TabItem = this.previewTabItem;
            // 
            // measureTabItem
            // 
            this.measureTabItem.AttachedControl = this.tabControlPanel4;
            this.measureTabItem.Name = "measureTabItem";
            this.measureTabItem.Text = "Measure";
            // 
            // previewTabItem
            // 
            this.previewTabItem.AttachedControl = this.tabControlPreview;
            this.previewTabItem.Name = "previewTabItem";
            this.previewTabItem.Text = "Preview";
            // 
            // ContentsTabPage
            // 
            this.ContentsTabPage.Controls.Add(this.propertyTreeListViewPanel1);            
            this.ContentsTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContentsTabPage.Location = new System.Drawing.Point(0, 0);
            this.ContentsTabPage.Name = "ContentsTabPage";
            this.ContentsTabPage.Size = new System.Drawing.Size(404, 248);
            this.ContentsTabPage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.ContentsTabPage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.ContentsTabPage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.ContentsTabPage.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.ContentsTabPage.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.ContentsTabPage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.ContentsTabPage.Style.GradientAngle = 90;
            this.ContentsTabPage.TabIndex = 1;
            this.ContentsTabPage.Text = "Contents";
            // 
            // tabControlPanel3
            // 
            this.tabControlPanel3.Controls.Add(this.multipleControlsPanel1);
            this.tabControlPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel3.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel3.Name = "tabControlPanel3";
            this.tabControlPanel3.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel3.Size = new System.Drawing.Size(404, 248);
            this.tabControlPanel3.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.tabControlPanel3.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel3.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.tabControlPanel3.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPanel3.Style.GradientAngle = -90;
            this.tabControlPanel3.TabIndex = 3;
            this.tabControlPanel3.TabItem = this.controlsTabItem;
            // 
            // controlsTabItem
            // 
            this.controlsTabItem.AttachedControl = this.tabControlPanel3;
            this.controlsTabItem.Name = "controlsTabItem";
            this.controlsTabItem.Text = "Controls";
            // 
            // PropertyTabPage
            // 
            this.PropertyTabPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertyTabPage.Location = new System.Drawing.Point(0, 0);
            this.PropertyTabPage.Name = "PropertyTabPage";
            this.PropertyTabPage.Size = new System.Drawing.Size(404, 248);
            this.PropertyTabPage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.PropertyTabPage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.PropertyTabPage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground2;
            this.PropertyTabPage.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.PropertyTabPage.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.PropertyTabPage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.PropertyTabPage.Style.GradientAngle = 90;
            this.PropertyTabPage.TabIndex = 0;
            this.PropertyTabPage.Text = "Properties";
            // 
            // contentsTab
            // 
            this.contentsTab.AttachedControl = this.ContentsTabPage;
            this.contentsTab.Name = "contentsTab";
            this.contentsTab.Text = "Properties";
            // 
            // propertiesTab
            // 
            this.propertiesTab.AttachedControl = this.PropertyTabPage;
            this.propertiesTab.Name = "propertiesTab";
            this.propertiesTab.Text = "Properties";
            this.propertiesTab.Visible = false;
            // 
            // tabControlPanel2
            // 
            this.tabControlPanel2.Controls.Add(this.multipleChartsPanel1);
            this.tabControlPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel2.Location = new System.Drawing.Point(0, 0);
            this.tabControlPanel2.Name = "tabControlPanel2";
            this.tabControlPanel2.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel2.Size = new System.Drawing.Size(404, 248);
            this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(251)))), ((int)(((byte)(250)))), ((int)(((byte)(247)))));
            this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.tabControlPanel2.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
            | DevComponents.DotNetBar.eBorderSide.Top)));
            this.tabControlPanel2.Style.GradientAngle = -90;
            this.tabControlPanel2.TabIndex = 2;
            this.tabControlPanel2.TabItem = this.chartsTabItem;
            // 
            // chartsTabItem
            // 
            this.chartsTabItem.AttachedControl = this.tabControlPanel2;
            this.chartsTabItem.Name = "chartsTabItem";           
            this.chartsTabItem.Text = "Charts";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "BlueArrowHead.ico");
            this.imageList1.Images.SetKeyName(1, "RedArrowHead.ico");
            this.imageList1.Images.SetKeyName(2, "GreenArrowHead.ico");
            this.imageList1.Images.SetKeyName(3, "PinkArrowHead.ico");
            this.imageList1.Images.SetKeyName(4, "SkyBlueArrowHead.ico");
            this.imageList1.Images.SetKeyName(5, "OrangeArrowHead.ico");
            this.imageList1.Images.SetKeyName(6, "PurpleArrowHead.ico");
            // 
            // middleSplitter
            // 
            this.middleSplitter.BackColor2 = System.Drawing.SystemColors.ControlDarkDark;
            this.middleSplitter.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.middleSplitter.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBackground;
            this.middleSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.middleSplitter.ExpandableControl = this.PropertyTabControl;
            this.middleSplitter.ExpandFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
            this.middleSplitter.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ButtonPressedBackground;
            this.middleSplitter.ExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.middleSplitter.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.middleSplitter.GripDarkColor = System.Drawing.SystemColors.ControlText;
            this.middleSplitter.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.middleSplitter.GripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.middleSplitter.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemBackground;
            this.middleSplitter.HotBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(209)))), ((int)(((byte)(255)))));
            this.middleSplitter.HotBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.middleSplitter.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground2;
            this.middleSplitter.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground;
            this.middleSplitter.HotExpandFillColor = System.Drawing.SystemColors.ControlDarkDark;
            this.middleSplitter.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.middleSplitter.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.middleSplitter.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.middleSplitter.HotGripDarkColor = System.Drawing.SystemColors.ControlDarkDark;
            this.middleSplitter.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.TabItemSelectedBorder;
            this.middleSplitter.HotGripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.middleSplitter.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemBackground;
            this.middleSplitter.Location = new System.Drawing.Point(0, 237);
            this.middleSplitter.Name = "middleSplitter";
            this.middleSplitter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.middleSplitter.Size = new System.Drawing.Size(404, 5);
            this.middleSplitter.TabIndex = 6;
            this.middleSplitter.TabStop = false;
            // 
            // alternatePanel
            // 
            this.alternatePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.alternatePanel.Location = new System.Drawing.Point( 0, 0 );
            this.alternatePanel.Name = "alternatePanel";
            this.alternatePanel.Size = new System.Drawing.Size( 404, 516 );
            this.alternatePanel.TabIndex = 7;
            // 
            // templatesTreeView
            // 
            this.templatesTreeView.AllowDrop = true;
            this.templatesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.templatesTreeView.IgnoreObjectsRegistered = false;
            this.templatesTreeView.ImageIndex = 0;
            this.templatesTreeView.Location = new System.Drawing.Point(1, 1);
            this.templatesTreeView.Name = "templatesTreeView";
            modelComparer1.NameComparer = naturalStringComparer1;
            modelComparer1.Order = new DravoNia.Modeling.ModelComparison[] {
            DravoNia.Modeling.ModelComparison.Name,
            DravoNia.Modeling.ModelComparison.TransientID,
            DravoNia.Modeling.ModelComparison.ObjectType};
            sequenceComparer1.ItemComparer = naturalStringComparer2;
            operatorComparer1.InputsComparer = sequenceComparer1;
            operatorComparer1.NameComparer = naturalStringComparer3;
            operatorComparer1.Order = new DravoNia.Modeling.OpComparison[] {
            DravoNia.Modeling.OpComparison.Name,
            DravoNia.Modeling.OpComparison.Inputs,
            DravoNia.Modeling.OpComparison.Property};
            agentComparer1.Order = new DravoNia.Modeling.AgentComparison[] {
            DravoNia.Modeling.AgentComparison.Text,
            DravoNia.Modeling.AgentComparison.Type,
            DravoNia.Modeling.AgentComparison.ID};
            agentComparer1.TextComparer = naturalStringComparer4;
            sessionComparer1.AgentComparer = agentComparer1;
            sessionComparer1.Order = new DravoNia.Modeling.SessionComparison[] {
            DravoNia.Modeling.SessionComparison.Name,
            DravoNia.Modeling.SessionComparison.Type,
            DravoNia.Modeling.SessionComparison.ID};
            operatorComparer1.OriginComparer = sessionComparer1;
            modelComparer1.SourceComparer = operatorComparer1;
            objectTreeNodeComparer1.ObjectComparer = modelComparer1;
            objectTreeNodeComparer1.TextComparer = naturalStringComparer1;
            this.templatesTreeView.NodeComparer = objectTreeNodeComparer1;
            this.templatesTreeView.SelectedImageIndex = 0;
            this.templatesTreeView.ShowNodeToolTips = true;
            this.templatesTreeView.Size = new System.Drawing.Size(402, 210);
            this.templatesTreeView.SupportedIModelTypes = new System.Type[0];
            this.templatesTreeView.TabIndex = 0;
            this.templatesTreeView.ItemAdded += new System.EventHandler(this.templatesTreeView_ItemAdded);
            this.templatesTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.templatesTreeView_AfterLabelEdit);
            this.templatesTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            this.templatesTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            this.templatesTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
            // 
            // recipesTreeView
            // 
            this.recipesTreeView.AllowDrop = true;
            this.recipesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.recipesTreeView.IgnoreObjectsRegistered = false;
            this.recipesTreeView.ImageIndex = 0;
            this.recipesTreeView.Location = new System.Drawing.Point(0, 0);
            this.recipesTreeView.Name = "recipesTreeView";
            modelComparer2.NameComparer = naturalStringComparer5;
            modelComparer2.Order = new DravoNia.Modeling.ModelComparison[] {
            DravoNia.Modeling.ModelComparison.Name,
            DravoNia.Modeling.ModelComparison.TransientID,
            DravoNia.Modeling.ModelComparison.ObjectType};
            modelComparer2.SourceComparer = operatorComparer1;
            objectTreeNodeComparer2.ObjectComparer = modelComparer2;
            objectTreeNodeComparer2.TextComparer = naturalStringComparer5;
            this.recipesTreeView.NodeComparer = objectTreeNodeComparer2;
            this.recipesTreeView.SelectedImageIndex = 0;
            this.recipesTreeView.ShowNodeToolTips = true;
            this.recipesTreeView.Size = new System.Drawing.Size(404, 212);
            this.recipesTreeView.SupportedIModelTypes = null;
            this.recipesTreeView.TabIndex = 0;
            this.recipesTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler( this.recipesTreeView_AfterLabelEdit );
            this.recipesTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            this.recipesTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            this.recipesTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
            // 
            // superRecipeTreeView
            // 
            this.superRecipeTreeView.AllowDrop = false;
            this.superRecipeTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.superRecipeTreeView.Size = new System.Drawing.Size(404, 212);
            // 
            // fovsSubsetsTreeView
            // 
            this.fovsSubsetsTreeView.AllowDrop = true;
            this.fovsSubsetsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fovsSubsetsTreeView.IgnoreObjectsRegistered = false;
            this.fovsSubsetsTreeView.ImageIndex = 0;
            this.fovsSubsetsTreeView.Location = new System.Drawing.Point(0, 0);
            this.fovsSubsetsTreeView.Margin = new System.Windows.Forms.Padding(0);
            this.fovsSubsetsTreeView.Name = "fovsSubsetsTreeView";
            modelComparer3.NameComparer = naturalStringComparer6;
            modelComparer3.Order = new DravoNia.Modeling.ModelComparison[] {
            DravoNia.Modeling.ModelComparison.Name,
            DravoNia.Modeling.ModelComparison.TransientID,
            DravoNia.Modeling.ModelComparison.ObjectType};
            modelComparer3.SourceComparer = operatorComparer1;
            objectTreeNodeComparer3.ObjectComparer = modelComparer3;
            objectTreeNodeComparer3.TextComparer = naturalStringComparer6;
            this.fovsSubsetsTreeView.NodeComparer = objectTreeNodeComparer3;
            this.fovsSubsetsTreeView.SelectedImageIndex = 0;
            this.fovsSubsetsTreeView.ShowNodeToolTips = true;
            this.fovsSubsetsTreeView.Size = new System.Drawing.Size(404, 212);
            this.fovsSubsetsTreeView.SupportedIModelTypes = null;
            this.fovsSubsetsTreeView.TabIndex = 0;
            this.fovsSubsetsTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.fovsSubsetsTreeView_AfterLabelEdit);
            this.fovsSubsetsTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            this.fovsSubsetsTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            this.fovsSubsetsTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
            // 
            // othersTreeView
            // 
            this.othersTreeView.AllowDrop = true;
            this.othersTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.othersTreeView.IgnoreObjectsRegistered = false;
            this.othersTreeView.ImageIndex = 0;
            this.othersTreeView.Location = new System.Drawing.Point(0, 0);
            this.othersTreeView.Name = "othersTreeView";
            modelComparer4.NameComparer = naturalStringComparer7;
            modelComparer4.Order = new DravoNia.Modeling.ModelComparison[] {
            DravoNia.Modeling.ModelComparison.Name,
            DravoNia.Modeling.ModelComparison.TransientID,
            DravoNia.Modeling.ModelComparison.ObjectType};
            modelComparer4.SourceComparer = operatorComparer1;
            objectTreeNodeComparer4.ObjectComparer = modelComparer4;
            objectTreeNodeComparer4.TextComparer = naturalStringComparer7;
            this.othersTreeView.NodeComparer = objectTreeNodeComparer4;
            this.othersTreeView.SelectedImageIndex = 0;
            this.othersTreeView.ShowNodeToolTips = true;
            this.othersTreeView.Size = new System.Drawing.Size(404, 212);
            this.othersTreeView.SupportedIModelTypes = null;
            this.othersTreeView.TabIndex = 0;
            this.othersTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            this.othersTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            this.othersTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView_DragEnter);
            // 
            // propertyTreeListViewPanel1
            // 
            this.propertyTreeListViewPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyTreeListViewPanel1.Location = new System.Drawing.Point( 0, 0 );
            this.propertyTreeListViewPanel1.Name = "propertyTreeListViewPanel1";
            this.propertyTreeListViewPanel1.Size = new System.Drawing.Size( 404, 248 );
            this.propertyTreeListViewPanel1.TabIndex = 0;
            // 
            // ztmRangeControl1
            // 
            this.ztmRangeControl1.ApplyAll = true;
            this.ztmRangeControl1.ApplyButtonEnabled = true;
            this.ztmRangeControl1.ApplyButtonVisible = true;
            this.ztmRangeControl1.AutoScroll = true;
            this.ztmRangeControl1.AutoSize = true;
            this.ztmRangeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ztmRangeControl1.Location = new System.Drawing.Point(1, 1);
            this.ztmRangeControl1.MMax = 255;
            this.ztmRangeControl1.MMin = 0;
            this.ztmRangeControl1.MRange = null;
            this.ztmRangeControl1.Name = "ztmRangeControl1";
            this.ztmRangeControl1.Padding = new System.Windows.Forms.Padding(3);
            this.ztmRangeControl1.Ranges = null;
            this.ztmRangeControl1.ShowApplyAllOption = true;
            this.ztmRangeControl1.Size = new System.Drawing.Size(402, 246);
            this.ztmRangeControl1.TabIndex = 0;
            this.ztmRangeControl1.TMax = 255;
            this.ztmRangeControl1.TMin = 0;
            this.ztmRangeControl1.TRange = null;
            this.ztmRangeControl1.ZMax = 255;
            this.ztmRangeControl1.ZMin = 0;
            this.ztmRangeControl1.ZRange = null;
            // 
            // multipleControlsPanel1
            // 
            this.multipleControlsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multipleControlsPanel1.Location = new System.Drawing.Point(1, 1);
            this.multipleControlsPanel1.Name = "multipleControlsPanel1";
            this.multipleControlsPanel1.Size = new System.Drawing.Size(402, 246);
            this.multipleControlsPanel1.TabIndex = 0;
            this.multipleControlsPanel1.TitleText = "";
            // 
            // multipleChartsPanel1
            // 
            this.multipleChartsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multipleChartsPanel1.Location = new System.Drawing.Point(1, 1);
            this.multipleChartsPanel1.Name = "multipleChartsPanel1";
            this.multipleChartsPanel1.Size = new System.Drawing.Size(402, 246);
            this.multipleChartsPanel1.TabIndex = 0;
            this.multipleChartsPanel1.TitleText = "";
            // 
            // SVCellObjectExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ObjectTypeTab);
            this.Controls.Add(this.middleSplitter);
            this.Controls.Add(this.PropertyTabControl);
            this.Controls.Add(alternatePanel);
            this.Name = "SVCellObjectExplorer";
            this.Size = new System.Drawing.Size(404, 516);
            ((System.ComponentModel.ISupportInitialize)(this.ObjectTypeTab)).EndInit();
            this.ObjectTypeTab.ResumeLayout(false);
            this.FOVAndSubsetTabPage.ResumeLayout(false);
            this.RecipeTabPage.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            this.OthersTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PropertyTabControl)).EndInit();
            this.PropertyTabControl.ResumeLayout(false);
            this.tabControlPanel4.ResumeLayout(false);
            this.tabControlPanel4.PerformLayout();
            this.tabControlPreview.ResumeLayout(false);
            this.tabControlPreview.PerformLayout();
            this.ContentsTabPage.ResumeLayout(false);
            this.tabControlPanel3.ResumeLayout(false);
            this.tabControlPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
#endregion
#endregion



    }
}
