using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using DravoNia.Utility.RefCounting;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.BioCT;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Views;
using Action = System.Action;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// The main window. The constructor builds the window (bars, object explorer, status bar,
    /// panels) and the application singletons; Initialize wires the managers and creates the core
    /// module before the modules are loaded; InitMainMenu builds the main menu view model once the
    /// modules are loaded.
    /// The WPF parts (main menu, its view model, the BioCT batch view, the recipe view factories)
    /// are kept in fields typed object and created in methods of their own, so the window still
    /// runs where WPF cannot load.
    /// </summary>
    public class MainForm : DotNetBarDesignForm
    {
        #region Static

        /// <summary>
        /// Logging facility of the main window.
        /// </summary>
        public static LogMessenger Msg = new LogMessenger("MainForm");

        private static MainForm instance;

        /// <summary>
        /// The main window, or null before it is built.
        /// </summary>
        public static MainForm Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True when views are children of the main window; false when they are top-level windows.
        /// </summary>
        public static bool IsMdiMode = true;

        #endregion

        #region Fields

        private IContainer components;
        private DotNetBarManager barManager;
        private DockSite barTopDockSite;
        private DockSite barBottomDockSite;
        private DockSite barLeftDockSite;
        private DockSite barRightDockSite;
        private LabelItem leftStatusPanel;
        private LabelItem middleStatusPanel;
        private LabelItem rightStatusPanel;

        private Panel dataExplorerPanel;
        private ExpandableSplitter dataExplorerPanelSplitter;
        private SVCellObjectExplorer svCellObjectExplorer;
        private Panel wizardPanel;

        private ImageList recipeIconsList;
        private ImageList folderIconsList;
        private ImageList templateIconsList;

        private IWizardFactory wizardFactory;

        // WPF parts, typed object (see the class remarks).
        private object mainMenu;
        private object mainMenuHost;
        private object mainMenuVM;
        private object bioCTBatchApplyView;
        private object viewModelFactory;
        private object viewFactory;

        private bool allowVisible = true;
        private bool lockMdiChild;
        private bool frozen;
        private bool showMainToolBar = true;
        private Form sdiActiveChild;
        private readonly List<Form> knownChildren = new List<Form>();
        private readonly List<KeyValuePair<LinkedStateScopeNode<Form>, Cursor>> cursorScopes =
            new List<KeyValuePair<LinkedStateScopeNode<Form>, Cursor>>();
        private BackgroundWorker taskWorker;
        private static readonly Dictionary<Type, IFloatingWindow> floatingWindows =
            new Dictionary<Type, IFloatingWindow>();

        /// <summary>
        /// Data of the drag in progress over a viewer, kept so it can be dropped later.
        /// </summary>
        public object dragData;

        /// <summary>
        /// Formats of the drag in progress over a viewer.
        /// </summary>
        public string[] dragFormats;

        /// <summary>
        /// Set while a progress dialog is shown, so nested operations share it.
        /// </summary>
        public bool ProgressDialogOpen { get; set; }

        /// <summary>
        /// When set, files dropped on the window are not loaded.
        /// </summary>
        public bool IgnoreDrops { get; set; }

        #endregion

        #region Construction

        public MainForm()
        {
            instance = this;

            InitializeComponent();

            new Settings.GeneralConfigurator();
            new Settings.CustomConfigurator();
            Configuration.ConfigurationEditor.AddPanel(new Configuration.AdvancedSettingsPanel());

            wizardFactory = new WizardFactory();

            // SVModule's view registration names WPF types, and the object manager hooks the object
            // explorer (WPF panels): where WPF cannot load the window goes on without them.
            TryCreate("module manager", () => new ModuleManager());
            new OpsManager();
            TryCreate("object manager", () => new ObjectManager(new Settings(), new WinFormsInvoker(this), ModuleManager.Instance));
            new ViewManager();
            new ToolBarAndMenuManager();
            new DockableControlManager();
        }

        /// <summary>
        /// Builds the window: the bars, the object explorer with its splitter, the wizard panel
        /// and the status bar.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            SuspendLayout();

            IsMdiContainer = IsMdiMode;
            Text = GlobalInfo.ProductName;
            if (GlobalInfo.AppIcon != null)
                Icon = GlobalInfo.AppIcon;
            Size = new Size(1280, 900);
            StartPosition = FormStartPosition.CenterScreen;
            AllowDrop = true;
            KeyPreview = true;

            // Bars
            barManager = new DotNetBarManager(components);
            barTopDockSite = new DockSite();
            barBottomDockSite = new DockSite();
            barLeftDockSite = new DockSite();
            barRightDockSite = new DockSite();
            barTopDockSite.Dock = DockStyle.Top;
            barBottomDockSite.Dock = DockStyle.Bottom;
            barLeftDockSite.Dock = DockStyle.Left;
            barRightDockSite.Dock = DockStyle.Right;
            barManager.TopDockSite = barTopDockSite;
            barManager.BottomDockSite = barBottomDockSite;
            barManager.LeftDockSite = barLeftDockSite;
            barManager.RightDockSite = barRightDockSite;
            barManager.ParentForm = this;
            barManager.ShowCustomizeContextMenu = false;

            // The bars come from the definition file beside MainGUI.dll; dock container items
            // load their controls through the dockable control manager.
            barManager.DefinitionName = "DesignForm.barManager.xml";
            barManager.ContainerLoadControl += HandleContainerLoadControl;
            LoadDefinition();
            Bar statusBar = barManager.Bars.Contains("StatusBar") ? barManager.Bars["StatusBar"] : null;
            if (statusBar != null)
            {
                leftStatusPanel = statusBar.Items["leftStatusPanel"] as LabelItem;
                middleStatusPanel = statusBar.Items["middleStatusPanel"] as LabelItem;
                rightStatusPanel = statusBar.Items["rightStatusPanel"] as LabelItem;
            }

            // Object explorer on the left, behind an expandable splitter
            dataExplorerPanel = new Panel();
            dataExplorerPanel.Name = "dataExplorerPanel";
            dataExplorerPanel.Dock = DockStyle.Left;
            dataExplorerPanel.Width = 300;
            TryCreate("object explorer", CreateObjectExplorer);
            dataExplorerPanelSplitter = new ExpandableSplitter();
            dataExplorerPanelSplitter.Name = "dataExplorerPanelSplitter";
            dataExplorerPanelSplitter.Dock = DockStyle.Left;
            dataExplorerPanelSplitter.ExpandableControl = dataExplorerPanel;
            dataExplorerPanelSplitter.Expandable = true;
            dataExplorerPanelSplitter.Expanded = true;

            // Wizard panel on the right; shown while it holds a wizard
            wizardPanel = new Panel();
            wizardPanel.Name = "wizardPanel";
            wizardPanel.Dock = DockStyle.Right;
            wizardPanel.Width = 400;
            wizardPanel.Visible = false;
            wizardPanel.ControlAdded += (s, e) => wizardPanel.Visible = true;
            wizardPanel.ControlRemoved += (s, e) => wizardPanel.Visible = wizardPanel.Controls.Count > 0;

            // Tree view icons by module colour (blank placeholders)
            recipeIconsList = CreateIconList();
            folderIconsList = CreateIconList();
            templateIconsList = CreateIconList();

            Controls.Add(wizardPanel);
            Controls.Add(dataExplorerPanelSplitter);
            Controls.Add(dataExplorerPanel);
            Controls.Add(barLeftDockSite);
            Controls.Add(barRightDockSite);
            Controls.Add(barTopDockSite);
            Controls.Add(barBottomDockSite);

            ResumeLayout(false);
            PerformLayout();
        }

        private static void TryCreate(string what, Action create)
        {
            try
            {
                create();
            }
            catch (Exception x)
            {
                Msg.Error("The {0} is not available: {1}", what, x.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateObjectExplorer()
        {
            SVCellObjectExplorer explorer = new SVCellObjectExplorer();
            explorer.Dock = DockStyle.Fill;
            dataExplorerPanel.Controls.Add(explorer);
            svCellObjectExplorer = explorer;
        }

        private void HandleContainerLoadControl(object sender, EventArgs e)
        {
            DockContainerItem container = sender as DockContainerItem;
            if (container != null && DockableControlManager.Instance != null)
                DockableControlManager.Instance.ContainerLoadControl(container);
        }

        private ImageList CreateIconList()
        {
            ImageList list = new ImageList(components);
            list.ImageSize = new Size(16, 16);
            foreach (string name in new string[] { "Blue", "Brown", "Green", "Orange", "Red" })
            {
                Bitmap bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                using (Brush b = new SolidBrush(Color.FromName(name)))
                {
                    g.FillRectangle(b, 3, 3, 10, 10);
                }
                list.Images.Add(name, bmp);
            }
            return list;
        }

        /// <summary>
        /// Wires the managers to the window and creates the core module. Runs before any module is
        /// loaded.
        /// </summary>
        public void Initialize()
        {
            // The start-up may switch to SDI after the window was built.
            if (IsMdiContainer != IsMdiMode)
                IsMdiContainer = IsMdiMode;

            if (!ToolBarAndMenuManager.Instance.Initialize())
                throw new ApplicationException("Unable to initialize the menus and toolbars.");
            if (!DockableControlManager.Instance.Initialize())
                throw new ApplicationException("Unable to initialize the dockable windows.");

            MessageHandler.Init();
            DialogHandler.Init();
            new ExitManager();

            try
            {
                CreateMainMenu();
            }
            catch (Exception x)
            {
                Msg.Debug("The main menu is not available: {0}", x.Message);
            }

            new CoreModule();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateMainMenu()
        {
            mainMenu = new Views.MainMenu();
        }

        /// <summary>
        /// Builds the main menu view model and its default toolbar once the modules are loaded, and
        /// shows the main menu.
        /// </summary>
        public void InitMainMenu()
        {
            try
            {
                CreateMainMenuViewModel();
            }
            catch (Exception x)
            {
                Msg.Debug("The main menu view model is not available: {0}", x.Message);
            }

            if (mainMenu != null)
            {
                try
                {
                    HostMainMenu();
                }
                catch (Exception x)
                {
                    Msg.Debug("The main menu cannot be shown: {0}", x.Message);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateMainMenuViewModel()
        {
            MainMenuViewModel vm = new MainMenuViewModel();
            vm.InitDefaultToolbar();
            mainMenuVM = vm;
            foreach (Form child in MdiChildren)
                vm.AddForm(child);
            vm.ActiveChild = ActiveMdiChild;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HostMainMenu()
        {
            Views.MainMenu menu = (Views.MainMenu)mainMenu;
            if (mainMenuVM != null)
                menu.ViewModel = (MainMenuViewModel)mainMenuVM;
            System.Windows.Forms.Integration.ElementHost host = new System.Windows.Forms.Integration.ElementHost();
            host.Dock = DockStyle.Top;
            host.Height = 60;
            host.Child = menu;
            Controls.Add(host);
            host.BringToFront();
            mainMenuHost = host;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public SVCellObjectExplorer SVCellObjectExplorer
        {
            get { return svCellObjectExplorer; }
        }

        /// <summary>
        /// The form the application runs: the main window, or in SDI mode the first top-level
        /// recognition frame once there is one.
        /// </summary>
        public Form AppForm
        {
            get
            {
                if (IsMdiMode)
                    return this;
                Form frame = MdiChildren.FirstOrDefault(f => f is RecognitionFrame);
                return frame ?? this;
            }
        }

        /// <summary>
        /// False keeps the window hidden (silent runs).
        /// </summary>
        public bool AllowVisible
        {
            get { return allowVisible; }
            set
            {
                allowVisible = value;
                if (!value && Visible)
                    Hide();
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && allowVisible);
        }

        public IRecipeViewModelFactory ViewModelFactory
        {
            get { return (IRecipeViewModelFactory)viewModelFactory; }
            set { viewModelFactory = value; }
        }

        public RecipeViewFactory ViewFactory
        {
            get { return (RecipeViewFactory)viewFactory; }
            set { viewFactory = value; }
        }

        public IWizardFactory WizardFactory
        {
            get { return wizardFactory; }
        }

        public Views.MainMenu MainMenu
        {
            get { return (Views.MainMenu)mainMenu; }
        }

        public MainMenuViewModel MainMenuVM
        {
            get { return (MainMenuViewModel)mainMenuVM; }
        }

        /// <summary>
        /// The BioCT batch apply window, created on first use.
        /// </summary>
        public BatchApplyView BioCTBatchApplyView
        {
            get
            {
                if (bioCTBatchApplyView == null)
                    bioCTBatchApplyView = new BatchApplyView();
                return (BatchApplyView)bioCTBatchApplyView;
            }
        }

        public bool ShowMainToolBar
        {
            get { return showMainToolBar; }
            set
            {
                showMainToolBar = value;
                foreach (Bar bar in Bars)
                {
                    if (bar != MainMenuBar && bar != FrameMenuBar && bar.Name != "StatusBar" && bar.LayoutType == eLayoutType.Toolbar)
                        bar.Visible = value;
                }
            }
        }

        public ImageList RecipeIconsList { get { return recipeIconsList; } }
        public ImageList FolderIconsList { get { return folderIconsList; } }
        public ImageList TemplateIconsList { get { return templateIconsList; } }

        public LabelItem LeftStatusPanel { get { return leftStatusPanel; } }
        public LabelItem MiddleStatusPanel { get { return middleStatusPanel; } }
        public LabelItem RightStatusPanel { get { return rightStatusPanel; } }

        public string LeftStatusPanelText
        {
            get { return leftStatusPanel.Text; }
            set { SetStatusPanelText(leftStatusPanel, value); }
        }

        public ExpandableSplitter DataExplorerPanelSplitter
        {
            get { return dataExplorerPanelSplitter; }
        }

        /// <summary>
        /// Width of the object explorer panel.
        /// </summary>
        public int DataExplorerExpansion
        {
            get { return dataExplorerPanel.Width; }
            set { dataExplorerPanel.Width = value; }
        }

        public Panel WizardPanel
        {
            get { return wizardPanel; }
        }

        public int RightSidePanelWidth
        {
            get { return wizardPanel.Width; }
            set { wizardPanel.Width = value; }
        }

        /// <summary>
        /// While frozen the window and its children take no input.
        /// </summary>
        public bool Frozen
        {
            get { return frozen; }
            set
            {
                frozen = value;
                Enabled = !value;
                foreach (Form child in MdiChildren)
                    child.Enabled = !value;
            }
        }

        /// <summary>
        /// The area the views are shown in.
        /// </summary>
        public Control MdiArea
        {
            get
            {
                foreach (Control c in Controls)
                {
                    if (c is MdiClient)
                        return c;
                }
                return this;
            }
        }

        #endregion

        #region Child windows

        /// <summary>
        /// The views: the MDI children, or in SDI mode the open top-level views.
        /// </summary>
        public new Form[] MdiChildren
        {
            get
            {
                if (IsMdiMode)
                    return base.MdiChildren;
                return Application.OpenForms.Cast<Form>()
                    .Where(f => f != this && f is IView && !f.IsDisposed).ToArray();
            }
        }

        /// <summary>
        /// The active view. Setting it activates the form, unless the active child is locked.
        /// </summary>
        public new Form ActiveMdiChild
        {
            get
            {
                if (IsMdiMode)
                    return base.ActiveMdiChild;
                if (sdiActiveChild != null && !sdiActiveChild.IsDisposed)
                    return sdiActiveChild;
                return MdiChildren.FirstOrDefault();
            }
            set
            {
                if (value == null || lockMdiChild)
                    return;
                if (IsMdiMode && value.MdiParent == this)
                {
                    ActivateMdiChild(value);
                    value.Activate();
                }
                else
                {
                    sdiActiveChild = value;
                    value.Activate();
                    OnMdiChildActivate(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// While set, the active child is not changed through ActiveMdiChild.
        /// </summary>
        public bool LockMdiChild
        {
            get { return lockMdiChild; }
            set { lockMdiChild = value; }
        }

        public RecognitionFrame ActiveRecognitionFrame
        {
            get { return (ActiveMdiChild as RecognitionFrame) ?? (AppForm as RecognitionFrame); }
        }

        protected override void OnMdiChildActivate(EventArgs e)
        {
            Form child = ActiveMdiChild;
            if (child != null && !knownChildren.Contains(child))
            {
                knownChildren.Add(child);
                child.FormClosed += HandleChildClosed;
                if (mainMenuVM != null)
                    Msg.Try(() => MainMenuVM.AddForm(child));
            }
            if (mainMenuVM != null)
                Msg.Try(() => MainMenuVM.ActiveChild = child);
            base.OnMdiChildActivate(e);
        }

        private void HandleChildClosed(object sender, FormClosedEventArgs e)
        {
            Form child = (Form)sender;
            child.FormClosed -= HandleChildClosed;
            knownChildren.Remove(child);
            if (child == sdiActiveChild)
                sdiActiveChild = null;
            if (mainMenuVM != null)
                Msg.Try(() => MainMenuVM.RemoveForm(child));
        }

        /// <summary>
        /// Fits the image of every recognition frame to its window, after arranging the children.
        /// </summary>
        public void ExpandImages()
        {
            foreach (Form child in MdiChildren)
            {
                RecognitionFrame rf = child as RecognitionFrame;
                if (rf != null && rf.Gallery != null)
                    rf.Gallery.ZoomFitToWindow();
            }
        }

        /// <summary>
        /// Restores the window bounds and the explorer width saved at the last exit.
        /// </summary>
        public void RestoreFormLocation()
        {
            Hashtable custom = Settings.CustomSettings;
            if (custom["MainFormBounds"] is Rectangle)
            {
                Rectangle bounds = (Rectangle)custom["MainFormBounds"];
                if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds)))
                {
                    StartPosition = FormStartPosition.Manual;
                    Bounds = bounds;
                }
            }
            if (custom["MainFormMaximized"] is bool && (bool)custom["MainFormMaximized"])
                WindowState = FormWindowState.Maximized;
            if (custom["DataExplorerWidth"] is int)
                DataExplorerExpansion = (int)custom["DataExplorerWidth"];
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            Settings.CustomSettings["MainFormMaximized"] = WindowState == FormWindowState.Maximized;
            Settings.CustomSettings["MainFormBounds"] = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (SecretKeys.ProcessCmdKey(ref msg, keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Status, cursor and tasks

        /// <summary>
        /// Sets the text of a status panel; safe from any thread.
        /// </summary>
        public void SetStatusPanelText(BaseItem panel, string text)
        {
            if (panel == null)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<BaseItem, string>(SetStatusPanelText), panel, text);
                return;
            }
            panel.Text = text ?? string.Empty;
        }

        /// <summary>
        /// Shows the cursor until the returned scope is disposed; nested scopes restore in turn.
        /// </summary>
        public LinkedStateScopeNode<Form> StartCursor(Cursor cursor)
        {
            LinkedStateScopeNode<Form> node = null;
            node = new LinkedStateScopeNode<Form>(this, form => EndCursor(node));
            cursorScopes.Add(new KeyValuePair<LinkedStateScopeNode<Form>, Cursor>(node, cursor));
            ApplyCursor();
            return node;
        }

        private void EndCursor(LinkedStateScopeNode<Form> node)
        {
            cursorScopes.RemoveAll(pair => pair.Key == node);
            ApplyCursor();
        }

        private void ApplyCursor()
        {
            Cursor c = cursorScopes.Count > 0 ? cursorScopes[cursorScopes.Count - 1].Value : Cursors.Default;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { Cursor = c; Cursor.Current = c; }));
                return;
            }
            Cursor = c;
            Cursor.Current = c;
        }

        /// <summary>
        /// Runs work in the background. Returns false, starting nothing, while another task runs.
        /// </summary>
        public bool BeginTask(DoWorkEventHandler start, object argument, int estimatedTime,
            ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler done)
        {
            if (taskWorker != null && taskWorker.IsBusy)
                return false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = progress != null;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += start;
            if (progress != null)
                worker.ProgressChanged += progress;
            LinkedStateScopeNode<Form> cursor = StartCursor(Cursors.AppStarting);
            worker.RunWorkerCompleted += (s, e) =>
            {
                cursor.Dispose();
                if (taskWorker == worker)
                    taskWorker = null;
            };
            if (done != null)
                worker.RunWorkerCompleted += done;

            Msg.Debug("Starting task (estimated {0} ms)", estimatedTime);
            taskWorker = worker;
            worker.RunWorkerAsync(argument);
            return true;
        }

        #endregion

        #region Models, loading and drops

        /// <summary>
        /// Refreshes every view of the model.
        /// </summary>
        public void UpdateModel(IModel model)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<IModel>(UpdateModel), model);
                return;
            }
            foreach (IView view in ViewManager.Instance.GetViews(model))
                view.UpdateView();
        }

        /// <summary>
        /// Shows the properties of the model in the object explorer.
        /// </summary>
        public void DisplayProperties(IModel model)
        {
            svCellObjectExplorer.ObjectPropertyGrid.DisplayProperties(model);
        }

        /// <summary>
        /// Loads the files in the background and displays them as Settings.MultiLoadDisplayMode
        /// says; the callback runs on the UI thread when loading is done.
        /// </summary>
        public void LoadPaths(LoadCompleteEvent callback, params string[] paths)
        {
            LoadPaths(callback, null, true, Settings.MultiLoadDisplayMode == MultiLoadDisplay.Prompt, paths);
        }

        /// <summary>
        /// Loads the files in the background (as one list named listName when several are loaded
        /// as a list); when display is set the loaded items are shown, asking first when prompt is
        /// set. The callback runs on the UI thread when loading is done.
        /// </summary>
        public void LoadPaths(LoadCompleteEvent callback, string listName, bool display, bool prompt, string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return;

            ObjectManager.LoadWorker worker;
            ObjectManager.Instance.StartLoad(paths, ObjectManager.Instance.ErrorPolicy,
                Settings.LoadMultipleImagesAsList, listName, out worker,
                w => HandlePathsLoaded(w, display, prompt), callback);

            foreach (string path in paths)
                Settings.RecentFiles = GlobalOperations.UpdateRecentFiles(Settings.RecentFiles, Settings.MaxRecentFiles, path);
        }

        private void HandlePathsLoaded(ObjectManager.LoadWorker worker, bool display, bool prompt)
        {
            if (!display || worker.Models == null || worker.Models.Length == 0)
                return;

            IModel[] models = worker.Models;
            bool all = Settings.MultiLoadDisplayMode == MultiLoadDisplay.AllImages;
            if (prompt && models.Length > 1)
            {
                all = AskYesNo(string.Format("Display all {0} loaded items?", models.Length), "Display");
            }
            if (all)
                ViewManager.Instance.Display(models, ErrorPolicy.Log);
            else
                ViewManager.Instance.Display(models[0], ErrorPolicy.Log);
        }

        /// <summary>
        /// Completion check of a reload: reports a failed reload, otherwise selects the reloaded
        /// items when they were displayed before.
        /// </summary>
        public void ReloadCheck(ObjectManager.LoadWorker worker, bool isPrevDisplayed)
        {
            if (worker.ThrownException != null || worker.Models == null || worker.Models.Length == 0)
            {
                Error("Unable to reload {0}.", worker.Paths == null ? "" : string.Join(", ", worker.Paths));
                return;
            }
            if (isPrevDisplayed)
            {
                ViewManager.Instance.Display(worker.Models, ErrorPolicy.Log);
                svCellObjectExplorer.SelectedObjects = worker.Models;
            }
        }

        /// <summary>
        /// Loads dropped files (a file drop list or a single path).
        /// </summary>
        public void AcceptDrop(object data)
        {
            if (IgnoreDrops || data == null)
                return;
            string[] paths = data as string[];
            if (paths == null && data is string)
            {
                string path = ExtractPath((string)data);
                if (path != null)
                    paths = new string[] { path };
            }
            if (paths != null && paths.Length > 0)
                LoadPaths(null, paths);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (!IgnoreDrops && (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text)))
                e.Effect = DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            object data = e.Data.GetData(DataFormats.FileDrop) ?? e.Data.GetData(DataFormats.Text);
            AcceptDrop(data);
        }

        /// <summary>
        /// The file or folder path in a dragged text (plain or file: URI, possibly quoted), or
        /// null when the text names none.
        /// </summary>
        public static string ExtractPath(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            string path = FileUtil.ExtractPath(text);
            if (path != null && (File.Exists(path) || Directory.Exists(path)))
                return path;
            path = text.Trim().Trim('"').Trim();
            Uri uri;
            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(path, UriKind.Absolute, out uri))
                path = uri.LocalPath;
            if (File.Exists(path) || Directory.Exists(path))
                return path;
            return null;
        }

        #endregion

        #region Selection

        /// <summary>
        /// The selected FOVs, including those of selected lists; without a selection, the active
        /// frame's FOV.
        /// </summary>
        public static Field[] GetSelectedFields()
        {
            if (Instance == null)
                return new Field[0];

            List<Field> fields = new List<Field>();
            SVCellObjectExplorer explorer = Instance.SVCellObjectExplorer;
            foreach (Field f in explorer.GetSelected<Field>())
            {
                if (f != null && !fields.Contains(f))
                    fields.Add(f);
            }
            foreach (FieldList list in explorer.GetSelected<FieldList>())
            {
                if (list == null)
                    continue;
                foreach (Field f in list.Fields)
                {
                    if (f != null && !fields.Contains(f))
                        fields.Add(f);
                }
            }
            if (fields.Count == 0)
            {
                RecognitionFrame frame = Instance.ActiveRecognitionFrame;
                if (frame != null && frame.ActiveFov != null)
                    fields.Add(frame.ActiveFov);
            }
            return fields.ToArray();
        }

        /// <summary>
        /// The recipes selected in the recipe tree.
        /// </summary>
        public static IRecipe[] GetSelectedRecipes()
        {
            if (Instance == null)
                return new IRecipe[0];
            IModel[] selected = Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObjects;
            if (selected == null)
                return new IRecipe[0];
            return selected.OfType<IRecipe>().ToArray();
        }

        /// <summary>
        /// The form that holds the control.
        /// </summary>
        public static Form GetParentForm(Control control)
        {
            return control == null ? null : control.FindForm();
        }

        #endregion

        #region Messages and questions

        public static void Error(object message, params object[] data) { Msg.Error(message, data); }
        public static void Debug(object message, params object[] data) { Msg.Debug(message, data); }
        public static void Info(object message, params object[] data) { Msg.Info(message, data); }
        public static void Note(object message, params object[] data) { Msg.Note(message, data); }

        /// <summary>
        /// Shows a message box owned by the main window, on its thread.
        /// </summary>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            MainForm owner = Instance;
            if (owner != null && !owner.IsDisposed && owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(new Func<DialogResult>(
                    () => ShowMessageBox(text, caption, buttons, icon, defaultButton)));
            }
            if (owner != null && !owner.IsDisposed && owner.Visible)
                return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        public static bool AskYesNo(string question, string caption, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            return ShowMessageBox(question, caption, MessageBoxButtons.YesNo, icon) == DialogResult.Yes;
        }

        /// <summary>
        /// Asks for a folder; null when cancelled.
        /// </summary>
        public static string AskForFolder(string description, bool showNewFolderButton)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = showNewFolderButton;
                if (dialog.ShowDialog(Instance) != DialogResult.OK)
                    return null;
                return dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Queues a message for the next message dialog (messages arriving together are shown in
        /// one box); it is also logged when log is set.
        /// </summary>
        public static void QueueDialogMessage(string message, string source, Level level, bool log, object[] data)
        {
            if (log)
                new LogMessenger(source ?? "").Log(level, message);
            DialogHandler.HandleDialogMessage(new DialogMessageArgs(level, source, message, data, message));
        }

        /// <summary>
        /// True when the message of the exception is meant for the user.
        /// </summary>
        public static bool IsWithinUserContext(Exception x)
        {
            if (x == null)
                return false;
            DravoNiaException dx = x as DravoNiaException;
            if (dx != null)
                return dx.MessageHasUserRelevance;
            return x is ApplicationException;
        }

        /// <summary>
        /// Logs the memory use of the process and of the garbage collected heap.
        /// </summary>
        public static void PrintMemStats()
        {
            GlobalInfo.PrintMemUsage(Msg, "Memory statistics");
            Msg.Info("Managed heap {0} MB, collections gen0 {1}, gen1 {2}, gen2 {3}",
                GC.GetTotalMemory(false) / (1024 * 1024),
                GC.CollectionCount(0), GC.CollectionCount(1), GC.CollectionCount(2));
        }

        /// <summary>
        /// Stops (true) or restores (false) input to the application windows.
        /// </summary>
        public static void FreezeAllInput(bool freeze)
        {
            if (Instance != null)
                Instance.Frozen = freeze;
        }

        /// <summary>
        /// Names the undo and redo items after the actions they would revert or run, and enables
        /// them only when there is such an action.
        /// </summary>
        public static void UpdateUndoRedoMenuItems(BaseItem undo, BaseItem redo)
        {
            SVActionController controller = ApplicationStateModel.ActionController;
            SVAction last = controller.GetLastAction();
            SVAction next = controller.GetNextRedoAction();
            if (undo != null)
            {
                undo.Text = last != null ? "Undo " + last.Name : "Undo";
                undo.Enabled = last != null;
            }
            if (redo != null)
            {
                redo.Text = next != null ? "Redo " + next.Name : "Redo";
                redo.Enabled = next != null;
            }
        }

        #endregion

        #region Splash

        /// <summary>
        /// Shows the splash screen until the user closes it.
        /// </summary>
        public static void ShowSplash()
        {
            ShowSplash(null, -1, true, true);
        }

        /// <summary>
        /// Shows the splash screen with an optional message; it closes after duration ms (never
        /// when negative). A modal splash returns when it closes.
        /// </summary>
        public static void ShowSplash(string message, int duration, bool topMost, bool modal)
        {
            SplashForm.Instance.ShowSplash(message, duration, topMost, modal);
        }

        #endregion

        #region Floating windows

        /// <summary>
        /// The floating window registered for the editor type, or null.
        /// </summary>
        public static IFloatingWindow getFloatingWindow(Type editorType)
        {
            IFloatingWindow window;
            if (editorType != null && floatingWindows.TryGetValue(editorType, out window))
            {
                Form f = window as Form;
                if (f == null || !f.IsDisposed)
                    return window;
                floatingWindows.Remove(editorType);
            }
            return null;
        }

        /// <summary>
        /// Creates a floating window owned by the main window for the editor and its control, and
        /// registers it under the editor type.
        /// </summary>
        public static IFloatingWindow addFloatingWindowWinForm(IFloatingEditor editor, UserControl control, Type editorType)
        {
            FloatingWindowWinForm window = new FloatingWindowWinForm(editor, control);
            if (Instance != null)
                window.Owner = Instance;
            if (editorType != null)
                floatingWindows[editorType] = window;
            return window;
        }

        #endregion
    }
}
