/*
 * Runs the recipe executor module inside the main GUI: it sets up the recognition frame's menus,
 * toolbars and docked recipe wizard, keeps menu and toolbar state matched to the loaded image and
 * masks through viewer and frame events, and handles the load, save, close and overlay menu
 * commands. A static Instance, set by the constructor, lets static helpers reach the wizard view
 * model. Trial state is kept in registry values passed through StringEncryption. It is read during
 * frame setup and written when a Fleet-branded frame is shown. The CQDist code imports experiments
 * posted by a peer node and serves the current field list back.
 */
#region Using directives

using DevComponents.DotNetBar;
using Microsoft.Win32;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Controls.RecipeManager;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVInterface;
using ValbeVio.SVRecipeExecutor.Controls;
using ValbeVio.SVRecipeExecutor.CalnoLor;
using ValbeVio.SVTracking.SoftTracking;
using SVCell.TelmeRen;
using SVCell.TelmeRen.Controls;
using SVCell.TelmeRen.ViewModels;
using SVCell.TelmeRen.Views;
using ValbeVio.TelmeRen.Views;
using CyriRex.SVRecipeExecutor;
using DravoNia.Communication;
using DravoNia.Imaging;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Image = DravoNia.Imaging.Image;
using WinFormsIntegration = ValbeVio.Presentation.Controls.KeyInteropElementHost;

#endregion

namespace ValbeVio.SVRecipeExecutor
{
    /// <summary>
    /// Module object whose constructor stores itself in the static instance field, so the last
    /// constructed object is the one that Instance, reinitAppFrame, removeFieldList and
    /// validateRecipes use. Per-frame state lives in instance fields: the wizard dock, the display
    /// frame and the CQDist node. The registry path, the node names and the CQID counter are
    /// static.
    /// </summary>
    [DravoNia.Modeling.Documentation.Documentation("SVRecipeExecutor", Category = "Modules")]
    [DravoNia.Modeling.Documentation.Spec(2638)]
    [MainGUI.Modules.Module("RecipeExecutor")]
    public class SVRecipeExecutor : MainGUI.Modules.SVModule
    {
        /// <summary>
        /// Guards processingRecipe and exitOnRecipeDone, which the closing handler and the
        /// recipe-done handler read and write through the locking properties below.
        /// </summary>
        protected object mutex = new object();
        /// <summary>
        /// Name of the registry value that holds the trial data, used in both the LocalMachine and
        /// the CurrentUser keys.
        /// </summary>
        private const string RegTrialName = "Debug Level";
        /// <summary>
        /// Registry subkey for trial data, built from the product company and the application's
        /// major and minor version. For version 3.2 the key ends in "CQ 3.2", so each minor version
        /// keeps its own trial record.
        /// </summary>
        public static string RERegistryPath = String.Format(@"Software\{0}\CQ {1}.{2}", GlobalInfo.ProductCompany, GlobalInfo.AppVersion.Major, GlobalInfo.AppVersion.Minor);

        const bool BACKGROUND_MODE = false; // Run Instruments in background

        protected IRecipe processingRecipe = null;
        /// <summary>
        /// Recipe currently being applied. While it is non-null, closing the frame asks whether to
        /// let it finish; HandleApplyRecipeDone sets it back to null.
        /// </summary>
        protected IRecipe ProcessingRecipe
        {
            get { lock (mutex) return processingRecipe; }
            set { lock (mutex) processingRecipe = value; }
        }

        protected bool exitOnRecipeDone = false;
        /// <summary>
        /// Set when the user chooses to let a running recipe finish during close;
        /// HandleApplyRecipeDone then calls Application.Exit.
        /// </summary>
        protected bool ExitOnRecipeDone
        {
            get { lock (mutex) return exitOnRecipeDone; }
            set { lock (mutex) exitOnRecipeDone = value; }
        }
        /// <summary>
        /// When true, closing the frame prompts to save images and to confirm unsaved recipes. The
        /// constructor sets it false, and AbortInstance clears it around its own close and sets it
        /// true afterwards.
        /// </summary>
        public bool AskToSave { get; set; }
        /// <summary>
        /// Folder under the application path, used as the start folder for recipe save dialogs.
        /// </summary>
        public static String RecipeDirectory { get { return Path.Combine(GlobalInfo.AppPath, "Recipes"); } }

        protected TelmeRenForm activeWizardForm;
        protected ApplicationWizard appWizardPanel;
        private ICommunicator commNode;
        private WizardDock dock;
        private WizardDockViewModel wizardDockViewModel;
        private RecipeWizardDisplayFrame displayFrame;
        private CalnoLorModule CalnolorModule;
        /// <summary>
        /// CQDist node created by InitCQDistNode. It stays null if creation fails, in which case
        /// OnRESend returns without posting.
        /// </summary>
        private CQDistWrapper.CQDistNode node;

        /// <summary>
        /// Filters for the image open dialog. OnRELoad preselects the one matching the last loaded
        /// extension and then checks the chosen files itself, because the "All" filter admits
        /// anything.
        /// </summary>
        private static readonly FileFilterCollection FileFilters = new FileFilterCollection(new FileFilter[]
        {
            new FileFilter("All", new string[] { "*" }),
            new FileFilter("TIFF", new string[] { "tif", "tiff" }),
            new FileFilter("ND2", new string[] { "nd2" })
        });

        /// <summary>
        /// Module logger, shared with the static helpers and with other classes in the assembly.
        /// </summary>
        static internal LogMessenger Msg = new LogMessenger("RecipeExecutor");
        /// <summary>
        /// Last constructed module. Static helpers such as removeFieldList, reinitAppFrame and
        /// validateRecipes dereference it, so a module must have been constructed before they run.
        /// </summary>
        public static SVRecipeExecutor Instance { get { return instance; } }
        static SVRecipeExecutor instance = null;
        private static IntPtr mainFormHandle = IntPtr.Zero;

        /// <summary>
        /// Node names: RE_NODE is the name this process registers under, and NIS_NODE is the peer
        /// that posts experiments and serves their data.
        /// </summary>
        internal static string RE_NODE = "default";
        internal static string NIS_NODE = "anon";
        /// <summary>
        /// Next id handed out by GetCQID. It starts at 1 and only grows for the life of the
        /// process.
        /// </summary>
        private static int NEXT_CQID = 1;

        public override string TreeViewIconsName
        {
            get { return "Brown"; }
        }

        /// <summary>
        /// Resolves the main form through its cached window handle. When the handle does not map to
        /// a MainForm (on first use, while it is still zero, or after the handle was recreated), it
        /// falls back to MainForm.Instance and caches that form's handle.
        /// </summary>
        public static MainForm MF
        {
            get
            {
                MainForm mainForm = Control.FromHandle(mainFormHandle) as MainForm;
                if (mainForm == null)
                {
                    mainFormHandle = MainForm.Instance.Handle;
                    mainForm = MainForm.Instance;
                    Msg.Debug("Lost mainform handle, recreating it");
                }
                return mainForm;
            }
        }

        public SVRecipeExecutor()
        {
            instance = this;
            this.AskToSave = false;
        }

        #region Init/Shutdown
        /// <summary>
        /// Runs after fields are loaded and records the extension of each field's load path,
        /// without the dot and lower-cased, so ".TIF" becomes "tif". The last field with a path
        /// wins, and OnRELoad uses this value to preselect the dialog filter.
        /// </summary>
        void ApplicationStateModel_CQFieldsLoaded(object sender, EventArgs e)
        {
            RecognitionFrame mf = MainForm.Instance.AppForm as RecognitionFrame;
            foreach (Field f in mf.FList.Fields)
            {
                if (f.LoadPath != null)
                    Settings.LastLoadedImageExtension = Path.GetExtension(f.LoadPath).Remove(0, 1).ToLower();
            }
        }

        /// <summary>
        /// Runs before fields are loaded (loadItems raises this event) and resets the frame's
        /// guide. It does nothing when the app form is not a RecognitionFrame.
        /// </summary>
        void ApplicationStateModel_CQFieldsLoading(object sender, EventArgs e)
        {
            RecognitionFrame mf = MainForm.Instance.AppForm as RecognitionFrame;
            if (mf != null)
            {
                mf.Guide.Pause(); // so async isn't triggered on reset, because current thread is locked on cq fields, causing a hang
                mf.Guide.Reset();
            }
        }

        /// <summary>
        /// Only when the main form is not allowed to become visible does this start a
        /// CalnoLorModule and hook session ending. At session end the handler logs and forces down
        /// the module held in the CalnolorModule field.
        /// </summary>
        public override void AppLoaded()
        {
            if (!MainForm.Instance.AllowVisible)
            {
                Microsoft.Win32.SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                CalnoLorModule calnoLorModule = new CalnoLorModule();
                calnoLorModule.Start();

            }
        }

        /// <summary>
        /// Logs shutdown and, if the CalnolorModule field is set, forces that module down. When the
        /// field is null, only the log line is written.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            //Shutdown the calnolormodule when program closes
            Logger.WriteLine("Shutting Down");
            if (CalnolorModule != null)
            {
                CalnolorModule.ForceShutdown();
            }    
        }

        #region ToolBars and Menus
        /// <summary>
        /// Snapshots of bars, main menu buttons and context menus, filled by saveNecessaryBars and
        /// used by ReloadAppToolBars to restore what a container lacks.
        /// </summary>
        List<DevComponents.DotNetBar.Bar> savedBars = new List<DevComponents.DotNetBar.Bar>();
        List<DevComponents.DotNetBar.ButtonItem> savedMainMenuItems = new List<ButtonItem>();
        List<DevComponents.DotNetBar.BaseItem> savedMainMenuContextMenus = new List<BaseItem>();
        /// <summary>
        /// Copies every bar and every context menu, but only the ButtonItem entries of the main
        /// menu bar. The lists are appended to, so a second call stores each entry again.
        /// </summary>
        private void saveNecessaryBars(ToolBarAndMenuManager barContainer)
        {
            foreach (DevComponents.DotNetBar.Bar bb in barContainer.MainBarManager.Bars)
            {
                savedBars.Add(bb);
            }

            foreach (DevComponents.DotNetBar.BaseItem item in barContainer.MainMenuBar.Items)
            {
                if (item is DevComponents.DotNetBar.ButtonItem)
                {
                    savedMainMenuItems.Add(item as DevComponents.DotNetBar.ButtonItem);
                }
            }

            foreach (DevComponents.DotNetBar.BaseItem item in barContainer.MainBarManager.ContextMenus)
            {
                savedMainMenuContextMenus.Add(item);
            }
        }

        /// <summary>
        /// Restores only the five toolbars named below. A saved bar is added when the container has
        /// no bar of that name, or its bar has fewer items than the saved one: a saved bar of 8
        /// items is added if the current bar has 5, not if it has 8. Context menus are added only
        /// when no menu of that name exists.
        /// </summary>
        public void ReloadAppToolBars(ToolBarAndMenuManager barContainer)
        {
            List<String> lst = new List<string>(new String[] { "AnalysisToolBar", "ExaminationToolBar", 
                                                                        "TrackingToolBar", "MeasurementToolBar", "RecognitionToolBar" });
            foreach (DevComponents.DotNetBar.Bar bb in savedBars)
            {
                DevComponents.DotNetBar.Bar newBar = barContainer.GetBar(bb.Name);
                if (lst.Contains(bb.Name))
                {
                    if (newBar == null || newBar.Items.Count < bb.Items.Count)
                    {
                        barContainer.AddToolBar(bb);
                    }
                }
            }

            foreach (DevComponents.DotNetBar.BaseItem item in this.savedMainMenuContextMenus)
            {
                BaseItem b = barContainer.GetContextMenu(item.Name);
                if (b == null)
                {
                    barContainer.AddContextMenu(item);
                }
            }
        }

        public void ReloadMainFormToolBars(ToolBarAndMenuManager barContainer)
        {
        }
        #endregion


        /// <summary>
        /// Prepares a newly created recognition frame, and the order matters. Toolbar items are
        /// registered before LinkMenuToolBar looks them up. The dock view model and its recipe-set
        /// handlers exist before addRecipeWizard fills it. Finally the frame is placed at the
        /// origin, sized to its screen's working area and maximized.
        /// </summary>
        void InitAppFrame(RecognitionFrame rf)
        {
            // Read-only pass: loads trial values without writing them and without marking setup
            // done, so the writing pass in RecognitionFrame_Shown can still run.
            InitTrialPeriod(true);

            rf.Title = GlobalInfo.ProductName;
            rf.ShowIcon = false;

            MainGUI.Modules.ModuleManager.Instance.RegisterToolBarItems(rf.ToolBarViewModel);

            LinkMenuToolBar(rf.ToolBarViewModel);

            // add in additional corner controls to the application frame
            rf.AddDynamicCornerControls(MainGUI.Modules.ModuleManager.Instance.GetDynamicCornerControls(rf));

            initAppFrameMenu(rf);

            rf.Viewer.Gallery.AddAllKnownTools();
            UpdateMenuBarForImage(rf);

            wizardDockViewModel = SVCell.TelmeRen.TelmeRen.CreateDockViewModel(MainForm.Instance);
            // Selection changes are forwarded to the wizard, and collection changes keep the
            // per-recipe name listeners and BufferedRecipeList current.
            wizardDockViewModel.RecipeSet.PropertyChanged += new PropertyChangedEventHandler(HandleRecipeSetPropertyChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)wizardDockViewModel.RecipeSet.Collections).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SVRecipeExecutor_CollectionChanged);
            addRecipeWizard(rf, wizardDockViewModel);
            rf.ResumeLayout(true);

            rf.Location = new System.Drawing.Point(0, 0);
            rf.Size = System.Windows.Forms.Screen.FromControl(rf).WorkingArea.Size;
            rf.WindowState = System.Windows.Forms.FormWindowState.Maximized;

            // Any model change clears the undo/redo history held by the action controller.
            rf.ModelChanged += delegate
            {
                ApplicationStateModel.ActionController.Clear();
            };

            rf.Shown += RecognitionFrame_Shown;
        }

        /// <summary>
        /// Clears the wizard's recipe when the recipe it shows is among the removed items,
        /// comparing the recipe model by reference, so the wizard does not keep showing a recipe
        /// that has left the list.
        /// </summary>
        void RecipeList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            IRecipeCollectionViewModel selectedRecipe = wizardDockViewModel.WizardViewModel.Recipe;
            if (e.OldItems != null && selectedRecipe != null)
            {
                foreach (SuperRecipe oldItem in e.OldItems)
                {
                    if (selectedRecipe.RecipeModel == oldItem)
                    {
                        wizardDockViewModel.WizardViewModel.Recipe = null;
                    }
                }
            }
        }

        /// <summary>
        /// Text summary of the loaded recipes grouped by application, rebuilt by the collection
        /// handler and the recipe-rename handler.
        /// </summary>
        public static String BufferedRecipeList { get; private set; }

        /// <summary>
        /// Groups recipes by converted application name, then writes one "app:names;" entry per
        /// group. Within a group, SortedSet sorts the names and drops duplicates, and ", " is
        /// collapsed to ",". If FormatList joins a and b as "a, b", recipes b and a under app X
        /// give "X:a,b;". Groups follow the dictionary's enumeration order, and an empty set gives
        /// an empty string.
        /// </summary>
        public static String CreateListBuffer(IEnumerable<IRecipeCollectionViewModel> set)
        {
            //application to collection of analysis names
            Dictionary<String, List<IRecipeCollectionViewModel>> gloss = new Dictionary<string, List<IRecipeCollectionViewModel>>();
            foreach (IRecipeCollectionViewModel recipe in set)
            {
                String app = RecipeUtil.convertApplicationName(recipe.Application);
                if (!(gloss.ContainsKey(app)))
                    gloss[app] = new List<IRecipeCollectionViewModel>();
                gloss[app].Add(recipe);
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<String, List<IRecipeCollectionViewModel>> e in gloss)
            {
                IEnumerable<string> names = e.Value.Select(collection => collection.RecipeName);
                SortedSet<String> set2 = new SortedSet<string>(names);
                sb.Append(String.Format("{0}:{1};", e.Key, StringUtil.FormatList(set2).Replace(", ", ",")));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Moves PropertyChanged subscriptions from removed to added recipes so that renames
        /// rebuild the summary. It then rebuilds the summary from the sender when the sender is a
        /// sequence of recipe view models.
        /// </summary>
        void SVRecipeExecutor_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IRecipeCollectionViewModel old in e.OldItems)
                {
                    old.PropertyChanged -= recipe_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (IRecipeCollectionViewModel nevv in e.NewItems)
                {
                    nevv.PropertyChanged += recipe_PropertyChanged;
                }
            }

            IEnumerable<IRecipeCollectionViewModel> recipeSet = sender as IEnumerable<IRecipeCollectionViewModel>;
            if (recipeSet != null)
                BufferedRecipeList = CreateListBuffer(recipeSet);
        }

        /// <summary>
        /// Only a RecipeName change alters the summary, so other property notifications are
        /// ignored.
        /// </summary>
        void recipe_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecipeName")
            {
                BufferedRecipeList = SVRecipeExecutor.CreateListBuffer(this.wizardDockViewModel.RecipeSet.Collections);
            }
        }

        /// <summary>
        /// Checks the current Windows identity for the built-in Administrators role. Any exception
        /// yields false, which sends InitTrialPeriod down its non-administrator path.
        /// </summary>
        public static Boolean IsUserAdministrator()
        {
            bool isAdmin;
            try
            {
                //get the currently logged in user
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        /// <summary>
        /// Second trial pass after the frame appears, for Fleet branding only. This call may write
        /// the registry and mark setup done.
        /// </summary>
        void RecognitionFrame_Shown(object sender, EventArgs e)
        {
            if (GlobalInfo.ProductBranding == ProductBranding.Fleet)
            {
                InitTrialPeriod(); // write to registry if not read_only
            }
        }

        public static void ReadTrialPeriod() { }
        /// <summary>
        /// Loads trial state into ApplicationStateModel and, unless readOnly, advances it and
        /// stores it. It returns immediately once a writing call has completed. Administrators use
        /// the LocalMachine key directly. Other users read the LocalMachine value when one exists
        /// and otherwise use their own CurrentUser key. Any exception, including a value that fails
        /// to decrypt or parse, marks the trial expired.
        /// </summary>
        public static void InitTrialPeriod(Boolean readOnly = false)
        {
            if (ApplicationStateModel.IsTrialPeriodSetup)
                return;
            try
            {
                //if the user is an admin use the local machine, otherwise use the current users profile
                if (IsUserAdministrator())
                {
                    // Write encrypted information in the registry
                    RegistryKey licenseRegistry = Registry.LocalMachine.CreateSubKey(RERegistryPath);
                    WriteOrReadRegistryValue(licenseRegistry, readOnly);
                }
                else
                {

                    // Opened for reading only, so the value is used only if it was already stored
                    // under LocalMachine by an administrator run.
                    RegistryKey licenseRegistry = Registry.LocalMachine.OpenSubKey(RERegistryPath);
                    if (licenseRegistry != null && licenseRegistry.GetValue(RegTrialName) != null)
                    {
                        int localMachineLaunchNumber = 0;
                        switch (ApplicationStateModel.CurrentTrialType)
                        {
                            // Date trials take the start date from the machine value and write
                            // nothing.
                            case ApplicationStateModel.TrialTypes.TrialExpDate:
                                ApplicationStateModel.TrialStartingDate = DateTime.Parse(StringEncryption.DecryptString((byte[])licenseRegistry.GetValue(RegTrialName)));
                                break;
                            // The launch count is the larger of the machine and user counts, plus
                            // one unless readOnly. Machine 5 and user 7 give 8, which is written
                            // back to the user key only; this path never changes the machine
                            // value.
                            case ApplicationStateModel.TrialTypes.NumberOfLaunches:
                                localMachineLaunchNumber = int.Parse(StringEncryption.DecryptString((byte[])licenseRegistry.GetValue(RegTrialName)));
                                licenseRegistry = Registry.CurrentUser.CreateSubKey(RERegistryPath);
                                if (licenseRegistry.GetValue(RegTrialName) != null)
                                    ApplicationStateModel.CurrentTrialLaunchNumber = Math.Max(int.Parse(StringEncryption.DecryptString((byte[])licenseRegistry.GetValue(RegTrialName))), localMachineLaunchNumber) + (readOnly ? 0 : 1);
                                else
                                    ApplicationStateModel.CurrentTrialLaunchNumber = localMachineLaunchNumber + (readOnly ? 0 : 1);
                                if (!readOnly)
                                    licenseRegistry.SetValue(RegTrialName, StringEncryption.EncryptString(ApplicationStateModel.CurrentTrialLaunchNumber.ToString()));
                                break;
                        }
                        // Closes whichever key licenseRegistry refers to at this point: the
                        // machine key for date trials, the user key for launch counts.
                        licenseRegistry.Close();
                    }
                    else
                    {
                        // With no machine-wide value, the trial is tracked in the user's own key,
                        // which is created if absent.
                        licenseRegistry = Registry.CurrentUser.CreateSubKey(RERegistryPath);
                        WriteOrReadRegistryValue(licenseRegistry, readOnly);
                    }
                }
            }
            catch
            {
                // A failure pushes the state to its expired extreme: a start date of
                // DateTime.MinValue or a launch count of int.MaxValue.
                Logger.WriteLine("Error parsing trial period, assuming trial has expired.");
                switch (ApplicationStateModel.CurrentTrialType)
                {
                    case ApplicationStateModel.TrialTypes.TrialExpDate:
                        ApplicationStateModel.TrialStartingDate = DateTime.MinValue;
                        break;
                    case ApplicationStateModel.TrialTypes.NumberOfLaunches:
                        ApplicationStateModel.CurrentTrialLaunchNumber = int.MaxValue; // force expired
                        break;
                }
            }
            // Only a writing pass marks setup complete; read-only calls leave later calls free to
            // run.
            if (!readOnly)
                ApplicationStateModel.IsTrialPeriodSetup = true;
        }

        /// <summary>
        /// Starts or continues a trial in the given key, then closes the key. With no value stored,
        /// a date trial starts now and a launch trial starts at 1 (0 when readOnly). With a value
        /// stored, the date is read back or the count is incremented, so a stored 4 becomes 5. New
        /// values are written only when not readOnly.
        /// </summary>
        private static void WriteOrReadRegistryValue(Microsoft.Win32.RegistryKey licenseRegistry, Boolean readOnly)
        {
            if (licenseRegistry.GetValue(RegTrialName) == null)
            {
                switch (ApplicationStateModel.CurrentTrialType)
                {
                    case ApplicationStateModel.TrialTypes.TrialExpDate:
                        ApplicationStateModel.TrialStartingDate = DateTime.Now;
                        if (!readOnly)
                            licenseRegistry.SetValue(RegTrialName, StringEncryption.EncryptString(ApplicationStateModel.TrialStartingDate.ToString()));
                        break;
                    case ApplicationStateModel.TrialTypes.NumberOfLaunches:
                        ApplicationStateModel.CurrentTrialLaunchNumber = readOnly ? 0 : 1;
                        if (!readOnly)
                            licenseRegistry.SetValue(RegTrialName, StringEncryption.EncryptString(ApplicationStateModel.CurrentTrialLaunchNumber.ToString()));
                        break;
                }
            }
            else
            {
                switch (ApplicationStateModel.CurrentTrialType)
                {
                    case ApplicationStateModel.TrialTypes.TrialExpDate:
                        ApplicationStateModel.TrialStartingDate = DateTime.Parse(StringEncryption.DecryptString((byte[])licenseRegistry.GetValue(RegTrialName)));
                        break;
                    case ApplicationStateModel.TrialTypes.NumberOfLaunches:
                        ApplicationStateModel.CurrentTrialLaunchNumber = int.Parse(StringEncryption.DecryptString((byte[])licenseRegistry.GetValue(RegTrialName))) + (readOnly ? 0 : 1);
                        if (!readOnly)
                            licenseRegistry.SetValue(RegTrialName, StringEncryption.EncryptString(ApplicationStateModel.CurrentTrialLaunchNumber.ToString()));
                        break;
                }
            }
            licenseRegistry.Close();
        }

        /// <summary>
        /// Builds the recipe dock. Each fully loaded recipe is wrapped in a view model; one whose
        /// creation throws is reported, marked not fully loaded and deleted from memory and disk.
        /// The first recipe is selected and the WPF dock is hosted in the frame's recipe-apply
        /// corner panel. Its key handler keeps frame shortcuts working while the dock has focus,
        /// and the chart panel is widened by the dock's minimum width plus 200. Last, it creates
        /// the display frame that UpdateRecipeWizardImage later feeds.
        /// </summary>
        void addRecipeWizard(RecognitionFrame appFrame, WizardDockViewModel wizard)
        {
            dock = new WizardDock();
            List<IRecipeCollection> existingRecipes = GetLoadedRecipes();
            List<IRecipeCollectionViewModel> vmList = new List<IRecipeCollectionViewModel>();
            foreach (IRecipeCollection recipe in existingRecipes)
            {
                try
                {
                    vmList.Add(MainForm.Instance.ViewModelFactory.CreateViewModel(recipe) as IRecipeCollectionViewModel);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Error loading recipe " + recipe.Name, "Error", MessageBoxButtons.OK);
                    LogMessenger.Default.LogWithData(Level.Error, "Error loading recipe", new Object[] { recipe.Name, e.Message });
                    SuperRecipe sr = recipe as SuperRecipe;
                    // if the recipe load fails, remove it from the manager
                    ((SuperRecipeViewModel)dock.ManagerViewModel.FindModel(sr)).FullyLoaded = false;
                    dock.ManagerViewModel.DeleteRecipeFromMemoryAndDisk(sr);
                }
            }
            wizard.RecipeSet.AddRecipes(vmList.ToArray());
            wizard.RecipeSet.SelectedRecipeIndex = 0;
            dock.ViewModel = wizardDockViewModel;
            appFrame.AddCornerControl<WinFormsIntegration>(
                "Measure",
                 new WinFormsIntegration { Child = dock, Dock = DockStyle.Fill },
                 0,
                 RecognitionFrame.CornerControl.RecipeApplyPanel);

            dock.KeyDown += new System.Windows.Input.KeyEventHandler(appFrame.HandleWPFKeyDown);
            appFrame.ChartPanelExpansion = (int)dock.MinWidth + 200;

            displayFrame = new RecipeWizardDisplayFrame(appFrame);
            displayFrame.ImageView = wizard.ImageView;
            appFrame.VisibleCornerControl = RecognitionFrame.CornerControl.RecipeApplyPanel;
        }



        /// <summary>
        /// Wraps the field list in a new view model and forwards it to the overload below.
        /// </summary>
        public void UpdateRecipeWizardImage(FieldList newImage)
        {
            IFieldListViewModel vm = new FieldListViewModel(newImage);
            UpdateRecipeWizardImage(vm);
        }

        /// <summary>
        /// Points the wizard's original image and the display frame at the new image, switches to
        /// run-on-all and widens the apply range to the whole Z/T range. It returns without effect
        /// until addRecipeWizard has created the display frame.
        /// </summary>
        public void UpdateRecipeWizardImage(IFieldListViewModel newImage)
        {
            if (displayFrame == null)
            {
                return;
            }

            wizardDockViewModel.OriginalImageView = newImage;
            displayFrame.ImageView = newImage;
            wizardDockViewModel.IsRunOnAll = true;
            ApplicationStateModel.RecipeApplyRange = ZTRange.Infinite;
        }

        /// <summary>
        /// Attaches or detaches the frame and SVInterface handlers. Removal works with freshly
        /// created delegates because delegates compare equal when they wrap the same method on the
        /// same target. Each add call subscribes again, so a frame should be added once.
        /// </summary>
        public void SetHandlerState(RecognitionFrame appFrame, bool add)
        {
            if (add)
            {
                appFrame.Viewer.ActiveMaskIndexChanged += new EventHandler(HandleActiveMaskChanged);
                appFrame.Viewer.SelectedMaskTabActiveChanged += new EventHandler(HandleSelectedMaskTabActiveChanged);
                appFrame.Viewer.ChannelMaskAdded += new EventHandler(Viewer_ChannelMaskChanged);
                appFrame.Viewer.ChannelMaskRemoved += new EventHandler(Viewer_ChannelMaskChanged);

                appFrame.ModelChanged += new EventHandler<DataEventArgs>(HandleAppFrameModelChanged);

                appFrame.FormClosing += new FormClosingEventHandler(HandleAppFrameClosing);

                // HandleAppFrameFirstDisplayed unsubscribes itself after its first run.
                appFrame.VisibleChanged += new EventHandler(HandleAppFrameFirstDisplayed);

                // Keep notified of recipeApplyDone SVInterface events
                SVInterface.SVInterface.Instance.RecipeApplyDone += new RecipeApplyDoneHandler(HandleApplyRecipeDone);

            }
            else
            {
                appFrame.Viewer.ActiveMaskIndexChanged -= new EventHandler(HandleActiveMaskChanged);
                appFrame.Viewer.SelectedMaskTabActiveChanged -= new EventHandler(HandleSelectedMaskTabActiveChanged);
                appFrame.Viewer.ChannelMaskAdded -= new EventHandler(Viewer_ChannelMaskChanged);
                appFrame.Viewer.ChannelMaskRemoved -= new EventHandler(Viewer_ChannelMaskChanged);

                appFrame.ModelChanged -= new EventHandler<DataEventArgs>(HandleAppFrameModelChanged);

                appFrame.FormClosing -= new FormClosingEventHandler(HandleAppFrameClosing);

                appFrame.VisibleChanged -= new EventHandler(HandleAppFrameFirstDisplayed);

                // Stop being notified of recipeApplyDone SVInterface events
                SVInterface.SVInterface.Instance.RecipeApplyDone -= new RecipeApplyDoneHandler(HandleApplyRecipeDone);
            }
        }

        /// <summary>
        /// Fills View &gt; Zoom only while it has no sub-items, using clones of the visible,
        /// non-LUT buttons of the zoom toolbar. Without that toolbar the menu is disabled instead.
        /// Lookup failures are logged and leave the menu as it was.
        /// </summary>
        void initAppFrameMenu(RecognitionFrame appFrame)
        {
            DevComponents.DotNetBar.Bar mainMenu = appFrame.Bars["MainMenu"];
            if (mainMenu != null)
            {
                try
                {
                    DevComponents.DotNetBar.BaseItem menu = mainMenu.Items["ViewMenu"].SubItems["ZoomMenu"];
                    if (menu != null && menu.SubItems.Count == 0)
                    {
                        DevComponents.DotNetBar.Bar zoomToolBar = appFrame.Bars["zoomToolBar"];
                        if (zoomToolBar != null)
                        {
                            foreach (DevComponents.DotNetBar.BaseItem item in zoomToolBar.Items)
                            {
                                if (!item.Name.Contains("LUT") && item is DevComponents.DotNetBar.ButtonItem && item.Visible)
                                {
                                    menu.SubItems.Add((DevComponents.DotNetBar.BaseItem)item.Clone());
                                }
                            }
                        }
                        else
                            menu.Enabled = false;
                    }
                }
                catch (Exception ex)
                {
                    LogMessenger.Default.Error("Init App Frame encountered an error {0}\n {1}\n", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// One-time setup when the frame first becomes visible. It refreshes the measure,
        /// recent-files and undo/redo menus, ends the layout suspension and update batch, activates
        /// the frame, then stops listening.
        /// </summary>
        void HandleAppFrameFirstDisplayed(object sender, EventArgs e)
        {
            var appFrame = sender as RecognitionFrame;
            UpdateMeasureMenu(appFrame); //send notice

            UpdateRecentItemMenu(appFrame);
            UpdateUndoRedoMenuItems(); // init state

            appFrame.ResumeLayout();
            appFrame.EndUpdate();

            appFrame.Activate();

            appFrame.VisibleChanged -= new EventHandler(HandleAppFrameFirstDisplayed);
        }

        /// <summary>
        /// Closes the frame without save or exit prompts by clearing AskToSave around Close.
        /// Afterwards AskToSave is true regardless of its earlier value.
        /// </summary>
        internal void AbortInstance()
        {
            RecognitionFrame frame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (frame != null)
            {
                AskToSave = false;
                frame.Close();
                AskToSave = true;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Loads the given files into the current frame with a save prompt. It does nothing when
        /// the app form is not a RecognitionFrame.
        /// </summary>
        void LoadImagesWrapper(string[] filesToLoad)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (appFrame == null)
            {
                return;
            }
            // at this point we are committed to loading the images, if we can get the frame

            // load the fileToLoad, true passed in for ConfirmSave
            loadItems(appFrame, filesToLoad, true);
        }

        /// A helper method to setup the app form and load the images when recipe manager sends
        /// the load command.
        public void AutoLayout(RecognitionFrame appForm)
        {
            // Lays out only when there is an image and no field swap is in progress. With
            // FasterDisplayDefaults the image is shown at 100% zoom and centred; otherwise it is
            // fitted to the form.
            if (!appForm.IsEmpty && !appForm.IsFieldSwapping)
            {
                if (Settings.FasterDisplayDefaults)
                {
                    appForm.ViewerVM.Zoom = 1.0F;
                    appForm.CenterImage();
                }
                else
                {
                    appForm.FitImageToForm(true);
                }
            }
        }

        /// <summary>
        /// Fits the image and checks the zoom-to-fit button. Both are skipped for an empty frame or
        /// during a field swap.
        /// </summary>
        public void fitImageToFrame(RecognitionFrame appForm)
        {
            if (!appForm.IsEmpty && !appForm.IsFieldSwapping)
            {
                appForm.FitImageToForm(true);
                ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", true);
            }
        }

        /// <summary>
        /// Returns true if the object manager has at least one 
        /// recipe inside of any of the recipe tree items.
        /// </summary>
        /// <returns></returns>
        public static bool HasAvailableRecipes()
        {
            // Returns false when ObjectManager has no instance. Otherwise any recipe category node
            // with at least one child counts.
            if (ObjectManager.Instance != null)
            {
                foreach (TreeNode node in MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Nodes)
                {
                    if (node.Nodes.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the wizard dock's live recipe collection. InitAppFrame must already have created
        /// the dock view model.
        /// </summary>
        public IEnumerable<IRecipeViewModel> GetRecipeSet()
        {
            return wizardDockViewModel.RecipeSet.Collections;
        }
        /// <summary>
        /// Flattens the recipe manager's recipe tree and keeps only fully loaded recipes. Each
        /// entry must be a SuperRecipeViewModel, since the foreach casts to that type.
        /// </summary>
        public static List<IRecipeCollection> GetLoadedRecipes()
        {
            List<IRecipeCollection> ir = new List<IRecipeCollection>();
            var linear = ApplicationStateModel.FlattenSet(ApplicationStateModel.RecipeManagerRecipeList);
            foreach (SuperRecipeViewModel recipe in linear)
            {
                if (recipe.FullyLoaded)
                {
                    ir.Add((IRecipeCollection)recipe.RecipeModel);
                }
            }
            return ir;
        }
        #endregion

        /// <summary>
        /// Reattaches the frame handlers and restores toolbars through the static Instance, for a
        /// frame that is being set up again.
        /// </summary>
        public static void reinitAppFrame(RecognitionFrame appFrame)
        {
            Instance.SetHandlerState(appFrame, true);
            Instance.ReloadAppToolBars(ToolBarAndMenuManager.Instance);
        }

        #region Link Menu ToolBar

        /// <summary>
        /// Links toolbar state changes to View menu check marks so the two stay in sync. Each tool
        /// and button must exist in the set, because the lookups are dereferenced directly.
        /// </summary>
        void LinkMenuToolBar(ToolBarSetViewModel toolBarSet)
        {
            toolBarSet.GetTool(UIItemID.PointerTool).PropertyChanged += HandlePointerTool_PropertyChanged;
            toolBarSet.GetTool(UIItemID.MagnifierTool).PropertyChanged += HandleMagnifierTool_PropertyChanged;
            toolBarSet.GetGlobalToggleButtonViewModel(UIItemID.CENTER_ON_FOV).GlobalState.Toggled += HandleMaskDisplayOptions_IsCheckChanged;
            toolBarSet.GetGlobalToggleButtonViewModel(UIItemID.TrackSettings).GlobalState.Toggled += HandleTrackSettings_IsCheckedChanged;
            toolBarSet.GetToggleButton(UIItemID.OverlayChannelOnly).IsCheckedChanged += HandleOverlayChannelOnly_CheckChanged;
            toolBarSet.GetToggleButton(UIItemID.OverlayMasksOnly).IsCheckedChanged += HandleOverlayMasksOnly_CheckChanged;
            toolBarSet.GetToggleButton(UIItemID.Overlay).IsCheckedChanged += HandleOverlay_CheckChanged;
        }

        /// <summary>
        /// Each of the three overlay toggles mirrors its checked state onto the Layers submenu item
        /// of the same meaning.
        /// </summary>
        private void HandleOverlayChannelOnly_CheckChanged(object sender, ToggleButtonEventArgs e)
        {
            syncLayerMenuItem(e.ViewModel, "RELayersChannels");
        }

        private void HandleOverlayMasksOnly_CheckChanged(object sender, ToggleButtonEventArgs e)
        {
            syncLayerMenuItem(e.ViewModel, "RELayersMasks");
        }

        private void HandleOverlay_CheckChanged(object sender, ToggleButtonEventArgs e)
        {
            syncLayerMenuItem(e.ViewModel, "ViewOverlay");
        }

        /// <summary>
        /// Global toggle states are mirrored onto the display-options menu items; the sender must
        /// be a GlobalToggleState.
        /// </summary>
        private void HandleTrackSettings_IsCheckedChanged(object sender, EventArgs e)
        {
            GlobalToggleState ts = sender as GlobalToggleState;
            syncMenuItem(ts.IsToggled, "OpenTrackDisplayOptions");
        }

        private void HandleMaskDisplayOptions_IsCheckChanged(object sender, EventArgs e)
        {
            GlobalToggleState ts = sender as GlobalToggleState;
            syncMenuItem(ts.IsToggled, "OpenMaskDisplayOptions");
        }

        /// <summary>
        /// Only IsActive changes move the menu check; other property notifications are ignored.
        /// </summary>
        private void HandlePointerTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsActive"))
            {
                var viewModel = (ToolViewModel)sender;
                syncMenuItem(viewModel.IsActive, "DefaultPointer");
            }
        }

        private void HandleMagnifierTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsActive"))
            {
                var viewModel = (ToolViewModel)sender;
                syncMenuItem(viewModel.IsActive, "Magnifier");
            }
        }


        /// <summary>
        /// Sets the check mark of a direct sub-item of the View menu. It does nothing when there is
        /// no View menu.
        /// </summary>
        private void syncMenuItem(Boolean isChecked, String menuItemName)
        {
            var viewMenu = tbamm.GetBarItem("ViewMenu");
            if (viewMenu != null)
            {
                ButtonItem item = (ButtonItem)tbamm.GetSubItem(viewMenu, menuItemName);
                tbamm.SetItemCheckedState(item, isChecked);
            }
        }

        /// <summary>
        /// Works like syncMenuItem, but for items nested one level deeper under View &gt; Layers.
        /// </summary>
        private void syncLayerMenuItem(ToggleButtonViewModel button, string itemName)
        {
            var viewMenu = tbamm.GetBarItem("ViewMenu");
            if (viewMenu != null)
            {
                var layersMenu = tbamm.GetSubItem(viewMenu, "LayersMenu");
                ButtonItem item = (ButtonItem)tbamm.GetSubItem(layersMenu, itemName);
                item.Checked = button.IsChecked;
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Points save dialogs at the Recipes folder before delegating to CoreModule, and returns
        /// CoreModule's result.
        /// </summary>
        public static Boolean SaveRecipe(IRecipe saveRecipe)
        {
            CommonFileDialog.StartFolder = RecipeDirectory;
            return CoreModule.Instance.Save( saveRecipe);
        }

        /// <summary>
        /// Asks whether to exit when any of the recipes has unsaved changes.
        /// Returns true if the exit should be abandoned.
        /// </summary>
        /// <param name="saveModels"></param>
        /// <returns></returns>
        public Boolean doConfirmExit(IEnumerable<IRecipeCollectionViewModel> saveModels)
        {
            // Asks once, at the first modified recipe. Answering Yes (exit anyway) returns false;
            // answering No returns true, which keeps the frame open.
            foreach (IRecipeCollectionViewModel saveModel in saveModels)
            {
                if (saveModel.IsModified)
                {
                    return DialogResult.No == System.Windows.Forms.MessageBox.Show("There are unsaved recipes, do you still wish to exit?",
                        "Confirm Exit", MessageBoxButtons.YesNo);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the caller may proceed (saved, declined, or nothing to save) and false
        /// only on Cancel.
        /// </summary>
        public Boolean doConfirmSave(Field[] fovs)
        {
            // Return true if no fovs to save
            if (fovs == null || fovs.Length == 0)
            {
                return true;
            }

            // Any modified field sets drawn and any saved field sets saved. Three unmodified
            // fields with one of them saved skip the prompt, while unmodified fields that were
            // never saved still prompt.
            Boolean drawn = false, saved = false; // checks for image modifications
            foreach (Field f in fovs)
            {
                drawn |= f.Modified;
                saved |= f.Saved;
            }

            // return if not drawn, but has been saved
            if (!drawn && saved)
            {
                return true;
            }

            String item = (fovs.Length == 1) ? "FOV" : "FOVs";
            DialogResult result;
            Boolean exportSuccessful;
            // The prompt repeats while a Yes save fails, so the user can retry or choose No or
            // Cancel.
            do
            {
                result = System.Windows.Forms.MessageBox.Show(string.Format("Save the current {0}?", item),
                                              "Save?",
                                              MessageBoxButtons.YesNoCancel,
                                              MessageBoxIcon.Question,
                                              MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Cancel) // cancelled save
                {
                    return false;
                }
                else if (result == DialogResult.Yes) // do the save
                {
                    exportSuccessful = CoreModule.Instance.Save(fovs);
                }
                else // no save
                {
                    exportSuccessful = true; // have to break the while loop...
                }

            } while (!exportSuccessful);

            return true;
        }

        /// <summary>
        /// On a selection change, turns off help on the recipe currently showing it, then hands the
        /// newly selected recipe to the wizard.
        /// </summary>
        private void HandleRecipeSetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedRecipe")
            {
                RecipeWizardViewModel wizardVM = this.wizardDockViewModel.WizardViewModel;
                if (wizardVM.DisplayedHelpRecipe != null)
                {
                    wizardVM.DisplayedHelpRecipe.IsDisplayingHelp = false;
                }
                wizardVM.Recipe = wizardDockViewModel.RecipeSet.SelectedRecipe;
            }
        }

        /// <summary>
        /// Keeps the undo and redo items in step with changes to the action history.
        /// </summary>
        private void ActionController_HistoriesChanged(object sender, EventArgs e)
        {
            UpdateUndoRedoMenuItems();
        }

        /// <summary>
        /// Looks up the Edit menu's undo and redo items by their full item names, including the
        /// embedded enable and handler directives, and lets MainForm set their state. A missing
        /// frame, menu bar or Edit menu leaves them unchanged.
        /// </summary>
        static void UpdateUndoRedoMenuItems()
        {
            var appFrame = MainForm.Instance.AppForm as RecognitionFrame;
            if (appFrame != null)
            {
                var mm = appFrame.GetMainMenuBar();
                if (mm != null)
                {
                    var em = mm.Items["EditMenuItem"];
                    if (em != null)
                    {
                        var undo = em.SubItems["EditUndo#Enable:i#Handle:e{CoreModule}"];
                        var redo = em.SubItems["EditRedo#Enable:i#Handle:e{CoreModule}"];
                        MainForm.UpdateUndoRedoMenuItems(undo, redo);
                    }
                }
            }
        }
        /// <summary>
        /// Re-entrancy flag. It is set while HandleAppFrameModelChanging removes a model, and the
        /// mask handlers check it so that events raised by the removal are ignored.
        /// </summary>
        protected Boolean updating = false;

        /// <summary>
        /// Before the frame changes model, removes the first outgoing model from ObjectManager when
        /// it is an IModel. The updating flag keeps nested change events from starting another
        /// removal.
        /// </summary>
        private void HandleAppFrameModelChanging(object sender, DataEventArgs e)
        {
            var appFrame = sender as RecognitionFrame;
            if (appFrame == null)
            {
                return;
            }

            // make sure it is not double updating
            if (!updating)
            {
                object[] mmodels = e.Data as object[];
                if (!ArrayUtil.IsNullOrEmpty(mmodels))
                {
                    if (mmodels[0] is IModel)
                    {
                        updating = true;
                        ObjectManager.Instance.Remove(mmodels[0] as IModel);
                        updating = false;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the frame after its model changes, inside a suspended layout and update batch.
        /// Menus go first so tool availability matches the new image, then the charts. The frame is
        /// restored if minimized, the image fitted and the measure menu updated, and finally the
        /// app form is brought forward.
        /// </summary>
        private void HandleAppFrameModelChanged(object sender, DataEventArgs e)
        {
            var appFrame = sender as RecognitionFrame;
            if (appFrame == null)
            {
                return;
            }

            appFrame.BeginUpdate();
            appFrame.SuspendLayout();

            // RecognitionAppForm has been modified or a new one has been loaded, check if tools is available
            // Need to update the menus first
            UpdateMenuBarForImage(appFrame);
            UpdateUndoRedoMenuItems();

            appFrame.ReinitCharts();
            appFrame.UpdateCharts();
            if (appFrame.WindowState == FormWindowState.Minimized)
            {
                appFrame.WindowState = FormWindowState.Maximized;
            }

            fitImageToFrame(appFrame);
            UpdateMeasureMenu(appFrame); //send notice

            appFrame.ResumeLayout();
            appFrame.EndUpdate();

            MainForm.Instance.AppForm.BringToFront();
            MainForm.Instance.AppForm.Activate();
        }

        /// <summary>
        /// Finds the frame from the sending viewer, or falls back to the app form, and refreshes
        /// the measure menu under suspended layout.
        /// </summary>
        void HandleActiveFovChanged(object sender, IndexChangedEventArgs e)
        {
            RecognitionFrame appFrame = null;
            FieldViewer f = sender as FieldViewer;
            if (f != null)
            {
                appFrame = f.FindForm() as RecognitionFrame;
            }
            else
            {
                appFrame = MainForm.Instance.AppForm as RecognitionFrame;
            }

            appFrame.SuspendLayout();

            UpdateMeasureMenu(appFrame); //send notice

            appFrame.ResumeLayout();
        }

        /// <summary>
        /// Sets menu and toolbar enablement for the frame's current image. With an image, File,
        /// View and Measure are enabled and the first field becomes active if none is.
        /// Mask-dependent tools and menu items follow whether the active field has masks; without
        /// masks, channel-only overlay is forced on. A showing preview disables RESaveImage.
        /// Without an image, the File group is disabled except its first and last items, and View
        /// and Measure are disabled. The File menu itself always ends enabled.
        /// </summary>
        private void UpdateMenuBarForImage(RecognitionFrame rf)
        {
            if (rf == null)
            {
                return;
            }

            DevComponents.DotNetBar.Bar mmbar = rf.Bars["MainMenu"];
            if (mmbar == null)
            {
                return;
            }

            if (!rf.IsEmpty)
            {
                tbamm.SetItemGroupEnabled(mmbar.Items["FileMenu"], true);
                mmbar.Items["ViewMenu"].Enabled = true;
                mmbar.Items["MeasureMenu"].Enabled = true;

                // Update image specific toolbar buttons
                if (rf.ActiveFov == null && rf.FList.Fields.Count > 0)
                {
                    rf.ActiveFov = rf.FList.Fields[0];
                }
                if (rf.ActiveFov != null)
                {
                    // if no stencils assign nothing so nothing is inverted
                    Boolean hasMask = !ArrayUtil.IsNullOrEmpty(rf.ActiveFov.Masks);
                    rf.UpdateOverlayMenuEnabled();

                    rf.ToolBarViewModel.OnAll(item => item.IsEnabled = hasMask, new UIItemID[]
                {
                    UIItemID.NEXT_MASK, UIItemID.PREVIOUS_MASK, 
                    UIItemID.OverlayMasksOnly, 
                    UIItemID.Overlay,
                    UIItemID.REMaskOverlay_RGB
                 });
                    if (!hasMask)
                    {
                        rf.ToolBarViewModel.GetToggleButton(UIItemID.OverlayChannelOnly).IsChecked = true;
                    }

                    // Update image specific menu items
                    tbamm.SetItemGroupEnabled(tbamm.GetActiveContainerItem("ToggleOverlay"), hasMask);
                    tbamm.SetItemGroupEnabled(tbamm.GetActiveContainerItem("RELayersMasks"), hasMask);
                    tbamm.SetItemGroupEnabled(tbamm.GetActiveContainerItem("ViewOverlay"), hasMask);
                }
                if (wizardDockViewModel != null &&
                    wizardDockViewModel.ImageView.IsShowingPreview)
                {
                    BaseItem bi = ToolBarAndMenuManager.Instance.GetBarItem(mmbar, "FileMenu");
                    ToolBarAndMenuManager.Instance.GetSubItem(bi, "RESaveImage").Enabled = false;
                }
            }
            else
            {
                tbamm.SetItemGroupEnabled(mmbar.Items["FileMenu"], false);
                mmbar.Items["FileMenu"].SubItems[0].Enabled = true; // Open first item
                // last item should be save button if lic permits; must be last item in list...
                mmbar.Items["FileMenu"].SubItems[mmbar.Items["FileMenu"].SubItems.Count - 1].Enabled = true;
                mmbar.Items["ViewMenu"].Enabled = false;
                mmbar.Items["MeasureMenu"].Enabled = false;
            }

            mmbar.Items["FileMenu"].Enabled = true;
        }

        /// <summary>
        /// Applies the menu font change, then rebuilds File &gt; Open Recent from
        /// Settings.RecentFiles with the click handler below.
        /// </summary>
        public void UpdateRecentItemMenu(RecognitionFrame appFrame)
        {
            (MainForm.Instance.AppForm as RecognitionFrame).JapanifyMenuFont();
            GlobalOperations.AddRecentlyUsedFiles(getMainMenuItem(appFrame, "File", "Open Recent"), MainForm.Instance, new EventHandler(handleRecentlyOpenedFileItem_Clicked), null, Settings.RecentFiles);
        }

        /// <summary>
        /// Opens the clicked recent path with a save prompt. With Ctrl+Shift held and a support
        /// licence, it shows the path in Explorer instead, using the parent folder when the path is
        /// not a directory.
        /// </summary>
        void handleRecentlyOpenedFileItem_Clicked(object sender, EventArgs e)
        {
            ButtonItem item = sender as ButtonItem;
            String path = item.Tag as String;
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (Control.ModifierKeys == (Keys.Shift | Keys.Control) && Settings.IsSupportLicensed)
            {
                if (!Directory.Exists(path))
                    path = Path.GetDirectoryName(path);
                Process.Start("explorer.exe", "\"" + path + "\"");
            }
            else
                loadItems(appFrame, new string[] { path }, true);
        }

        /// <summary>
        /// Returns the first sub-item whose text equals itemText under the first top-level menu
        /// whose text equals menuText. It returns null when no sub-item matches or the match is not
        /// a ButtonItem.
        /// </summary>
        static ButtonItem getMainMenuItem(RecognitionFrame appFrame, String menuText, String itemText)
        {
            DevComponents.DotNetBar.Bar mmbar = appFrame.Bars["MainMenu"];
            BaseItem menu = null;
            for (int i = 0; i < mmbar.Items.Count; i++)
            {
                if (mmbar.Items[i].Text == menuText)
                {
                    menu = mmbar.Items[i];
                    break;
                }
            }
            ButtonItem retItem = null;
            for (int i = 0; i < menu.SubItems.Count; i++)
            {
                if (menu.SubItems[i].Text == itemText)
                {
                    retItem = menu.SubItems[i] as ButtonItem;
                    break;
                }
            }
            return retItem;
        }

        /// <summary>
        /// Measure is enabled only when an image is loaded and the wizard set holds at least one
        /// recipe.
        /// </summary>
        void UpdateMeasureMenu(RecognitionFrame rf)
        {
            bool shouldItemsBeEnabled = (!rf.IsEmpty && GetRecipeSet().Count() > 0);
            setMeasureMenuEnabled(rf, shouldItemsBeEnabled);
        }

        /// <summary>
        /// Resynchronises the overlay buttons when the mask tab's active state changes. It is
        /// skipped during model removal or when the sender is not a viewer.
        /// </summary>
        void HandleSelectedMaskTabActiveChanged(object sender, EventArgs e)
        {
            if (updating) return;

            FieldViewer fv = sender as FieldViewer;
            if (fv == null)
                return;
            RecognitionFrame mf = (MF.AppForm as RecognitionFrame);
            if (mf == null)
                return;

            mf.SynchOverlayButtonStates();
        }
        /// <summary>
        /// Refreshes overlay menu enablement and, when the overlay menu is enabled, stores the
        /// active channel and mask overlay colour in the REOverlayColor item's Tag.
        /// OnPopupContainerLoad uses that Tag to preselect the picker colour. Any exception is
        /// swallowed, so a failed lookup only leaves the menu unchanged.
        /// </summary>
        void HandleActiveMaskChanged(object sender, EventArgs e)
        {
            RecognitionFrame appFrame = null;
            FieldViewer f = sender as FieldViewer;
            if (f != null)
            {
                appFrame = f.FindForm() as RecognitionFrame;
            }
            else
            {
                appFrame = MainForm.Instance.AppForm as RecognitionFrame;
            }
            if (appFrame == null)
            {
                return;
            }

            DevComponents.DotNetBar.Bar mmbar = appFrame.Bars["MainMenu"];
            if (mmbar == null)
            {
                return;
            }

            try
            {

                BaseItem om = mmbar.Items["ViewMenu"].SubItems["OverlayMenu"];
                if (om != null)
                {
                    appFrame.UpdateOverlayMenuEnabled();
                    if (om.Enabled)
                    {
                        Color c = ImageVis.GetChannelMaskOverlaySettings(appFrame.ActiveFov, appFrame.Viewer.ActiveChannelIndex,
                                                                appFrame.Viewer.ActiveMaskIndex).Color;
                        tbamm.GetMenuItem(om, "REOverlayColor").Tag = c;
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Adding or removing a mask can change whether mask tools apply, so the menu bar is
        /// re-evaluated for the viewer's frame.
        /// </summary>
        void Viewer_ChannelMaskChanged(object sender, EventArgs e)
        {
            if (updating) return;
            FieldViewer fv = sender as FieldViewer;
            if (fv == null)
                return;
            RecognitionFrame appFrame = fv.FindForm() as RecognitionFrame;
            if (appFrame == null)
            {
                return;
            }
            UpdateMenuBarForImage(appFrame);
        }

        /// <summary>
        /// Builds popup content when the popup opens: a colour picker seeded from the item's Tag
        /// for REOverlayColor, or a transparency picker for REOverlayTransparency. The control is
        /// placed at the container's origin and the container is sized to fit it. Other items get
        /// no content.
        /// </summary>
        public override void OnPopupContainerLoad(BaseItem item)
        {
            Control popupControl = null;
            if (tbamm.GetItemBaseName(item) == "REOverlayColor")
            {
                ColorPicker colorSelectCB = new ColorPicker();
                colorSelectCB.ColorSelected += HandleColorSelected;
                if (item.Tag is Color)
                {
                    colorSelectCB.SelectedColor = (Color)item.Tag;
                }

                popupControl = colorSelectCB;
            }
            else if (tbamm.GetItemBaseName(item) == "REOverlayTransparency")
            {
                RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
                TransparencyPicker pc = new TransparencyPicker(appFrame);

                popupControl = pc;
            }

            if (popupControl != null)
            {
                DevComponents.DotNetBar.PopupContainerControl pcc = (item as DevComponents.DotNetBar.PopupItem).PopupContainerControl as DevComponents.DotNetBar.PopupContainerControl;
                pcc.Controls.Add(popupControl);
                popupControl.Location = pcc.ClientRectangle.Location;
                pcc.ClientSize = popupControl.Size;
            }
        }

        /// <summary>
        /// Applies the chosen colour to the active mask: the mask tab's text colour and the overlay
        /// settings of each selected FOV for the active channel. The ColorByLUT tag is cleared so
        /// the plain colour is drawn. The gallery's update batch is ended in finally even if a step
        /// throws.
        /// </summary>
        void HandleColorSelected(object sender, EventArgs e)
        {
            ColorPicker colorSelectCB = sender as ColorPicker;
            if (colorSelectCB == null)
            {
                return;
            }

            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            if (appFrame == null)
            {
                return;
            }

            int index = appFrame.Viewer.ActiveMaskIndex;
            if (index == -1)
            {
                return;
            }

            //modify the color of the selected tab to match the overlay color
            DevComponents.DotNetBar.TabItem selectedTab = appFrame.Viewer.MaskTabs.Tabs[index];

            selectedTab.TextColor = colorSelectCB.SelectedColor;

            appFrame.Viewer.Gallery.BeginUpdate();
            try
            {
                foreach (Field field in appFrame.Viewer.Gallery.SelectedFovs)
                {
                    OverlayImageDrawingSettings settings = appFrame.Viewer.Gallery.GetMaskSettings(field, appFrame.Viewer.ActiveChannelIndex, index);

                    if (settings != null)
                    {
                        settings.Color = colorSelectCB.SelectedColor;
                    }

                    ImagingUtility.SetChannelMaskTagObject(field, appFrame.Viewer.ActiveChannelIndex, index, "ColorByLUT", null); // for Color by LUT overlay
                }
            }
            finally
            {
                appFrame.Viewer.Gallery.EndUpdate();
            }
        }


        /// <summary>
        /// Handles the frame closing. First it records the selected recipe name. If a recipe is
        /// processing, answering Yes sets ExitOnRecipeDone and cancels the close while the recipe
        /// still runs; either answer then returns early. With AskToSave set, a cancelled save
        /// prompt or a declined exit cancels the close. Otherwise it unchecks tools and overlays,
        /// detaches handlers, empties the field list, posts a disconnect for a
        /// TalridorCommunicator, closes the main form and exits.
        /// </summary>
        void HandleAppFrameClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // closes the wizard
            if (CoreModule.InWizardMode)
            {
                SVCell.TelmeRen.TelmeRen.CloseActiveWizardSession();
            }

            RecognitionFrame appFrame = sender as RecognitionFrame;
            if (appFrame != null)
            {
                var ctrl = appFrame.GetCornerControl(RecognitionFrame.CornerControl.RecipeApplyPanel) as RecipeApplyPanel;

                if (ctrl != null && ctrl.recipesComboBox.SelectedItem is IRecipe)
                    Settings.LastSelectedRecipe = (ctrl.recipesComboBox.SelectedItem as IRecipe).Name;
            }


            if (ProcessingRecipe != null)
            {
                DialogResult result = MessageBox.Show(String.Format("The recipe {0} is currently processing.  Allow recipe to complete processing?", ProcessingRecipe.Name), "Recipe Processing",
                                             MessageBoxButtons.YesNo,
                                             MessageBoxIcon.Question,
                                             MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes)
                {
                    ExitOnRecipeDone = true;
                    // Checked again because the recipe may have finished between the prompt and
                    // here; if it has, the close goes ahead.
                    if (ProcessingRecipe != null)
                    {
                        e.Cancel = true;
                    }
                }
                return;
            }

            if (AskToSave)
            {
                // 1. Cancel this close process if client doesn't say 'yes' or 'no'
                if (!doConfirmSave(appFrame.FList.Fields.ToArray()))
                {
                    e.Cancel = true;
                    return;
                }

                // 2. Cancel this close process if client doesn't confirm the exit
                if (doConfirmExit(wizardDockViewModel.RecipeSet.Collections))
                {
                    e.Cancel = true;
                    return;
                }
            }
            if (ToolBarAndMenuManager.Instance != null)
            {
                BaseItem roi = ToolBarAndMenuManager.Instance.GetBarItem("AnnotationTool");
                if (roi != null)
                {
                    ButtonItem roiItem = roi as ButtonItem;
                    if (roiItem != null)
                        ToolBarAndMenuManager.Instance.SetItemCheckedState(roiItem, false);
                }
            }

            RecognitionFrame mf = (MainForm.Instance.AppForm as RecognitionFrame);
            this.SetHandlerState(mf, false);
            mf.Hide();
            ButtonItem ti = ToolBarAndMenuManager.Instance.GetBarItem(appFrame.Bars,
                                                                            appFrame.Gallery.ActiveTool.Name)
                                                                            as ButtonItem;
            if (ti != null)
                ToolBarAndMenuManager.Instance.SetItemCheckedState(ti, false);


            if (mf != null)
            {
                mf.Gallery.MetaOverlayOn = false;
                mf.Gallery.ScaleOverlayOn = false;
                var tb = mf.ToolBarViewModel;
                tb.GetToggleButton(UIItemID.ToggleMetaData).IsChecked = false;
                tb.GetToggleButton(UIItemID.ToggleScale).IsChecked = false;
                if (wizardDockViewModel.WizardViewModel.DisplayedHelpRecipe != null)
                {
                    wizardDockViewModel.WizardViewModel.DisplayedHelpRecipe.IsDisplayingHelp = false;
                }
            }


            // Removing the list clears tool state and the wizard image and drops the list from
            // ObjectManager before the frame gets an empty list.
            removeFieldList(appFrame.FList, appFrame);
            appFrame.FList = FieldList.GetEmptyFieldList();
            if (commNode is TalridorCommunicator)
                (commNode as TalridorCommunicator).Post(CQDistWrapper.CQIDCode.CQ_DISCONNECT);
            MainForm.Instance.Close();

            Application.Exit();
        }

        /// <summary>
        /// Deactivates the active tool and clears the merge-map, centre-on-FOV and track-settings
        /// toggles. It then resets the wizard's original image to an empty list and removes the old
        /// list from ObjectManager. It relies on Instance being set.
        /// </summary>
        static void removeFieldList(FieldList removing, RecognitionFrame frame)
        {
            ToolBarSetViewModel tbs = frame.ToolBarViewModel;

            tbs.ActiveTool.IsActive = false;
            tbs.GetToggleButton(UIItemID.REMergeMap).IsChecked = false;
            tbs.GetGlobalToggleButtonViewModel(UIItemID.CENTER_ON_FOV).IsChecked = false;
            tbs.GetGlobalToggleButtonViewModel(UIItemID.TrackSettings).IsChecked = false;
            Instance.wizardDockViewModel.OriginalImageView = new FieldListViewModel(FieldList.GetEmptyFieldList());
            ObjectManager.Instance.Remove(removing);
        }

        /// <summary>
        /// The getter returns the first recipe MainForm reports as selected, or null when none is.
        /// The setter selects the first wizard recipe with the same name, so value must not be
        /// null.
        /// </summary>
        public IRecipe SelectedRecipe
        {
            get
            {
                IRecipe[] recipes = MainForm.GetSelectedRecipes();
                if (recipes.Length <= 0)
                {
                    return null;
                }
                else
                {
                    return MainForm.GetSelectedRecipes()[0];
                }
            }
            set
            {
                wizardDockViewModel.RecipeSet.SelectFirstRecipeWithName(value.Name);
            }
        }

        /// <summary>
        /// Runs when SVInterface finishes applying a recipe. It re-enables the frame, clears
        /// ProcessingRecipe and pushes the result field, or each field of a result list, to
        /// ObjectManager; other results update nothing. It redraws, resets the title and menus, and
        /// checks NEXT_MASK when any field has objects. It exits if ExitOnRecipeDone is set. It
        /// then shows the charts, brings the frame forward and selects an arbitrary trajectory head
        /// of the active field in the object explorer.
        /// </summary>
        [Spec(1578)]
        private void HandleApplyRecipeDone(object sender, RunWorkerCompletedEventArgs e)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (appFrame == null)
            {
                return;
            }
            appFrame.SetEnabled(true);
            ProcessingRecipe = null;
            List<Field> fovs = new List<Field>();
            IModel m = e.Result as IModel;
            if (m is Field)
            {
                fovs.Add(m as Field);
            }
            else
            {
                if (m is FieldList)
                {
                    fovs.AddRange(((FieldList)m).Fields);
                }
            }
            foreach (var field in fovs)
            {
                ObjectManager.Instance.Update(field);
            }
            ((IView)appFrame).UpdateView(); // needed here as the overlay may have been drawn by finalization filters
            appFrame.Title = GlobalInfo.ProductName;

            UpdateMenuBarForImage(appFrame);

            appFrame.ToolBarViewModel.GetToggleButton(UIItemID.NEXT_MASK).IsChecked =
                                            appFrame.FList.Fields.Any(field => field.Objects.Count > 0);

            if (ExitOnRecipeDone)
                Application.Exit();

            appFrame.Charts.TheActiveControl = appFrame.TChart;
            appFrame.VisibleCornerControl = RecognitionFrame.CornerControl.Charts;

            MainForm.Instance.AppForm.BringToFront();
            MainForm.Instance.AppForm.Activate();

            //select the object in the object explorer
            Feature track = appFrame.ActiveFov.GetArbitraryTrajectoryHead();
            if (track != null)
            {
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject = track;
                appFrame.Gallery.Update();
                appFrame.Gallery.TracksController.Update(); //update selected field's tracks
            }

        }

        /// <summary>
        /// After a drop, runs AutoLayout only if some dropped model is a Field or FieldList; other
        /// data leaves the layout alone.
        /// </summary>
        private void Instance_DataDropped(object sender, EventArgs e)
        {
            bool shouldFitImageToForm = false;
            DataEventArgs args = e as DataEventArgs;
            if (args == null || args.Data == null)
            {
                return;
            }

            IModel[] models = args.Data as IModel[];
            if (models == null)
            {
                return;
            }

            RecognitionFrame af = (MainForm.Instance.AppForm as RecognitionFrame);
            af.BeginUpdate();

            foreach (IModel model in models)
            {
                if (model is Field || model is FieldList)
                {
                    shouldFitImageToForm = true;
                    break;
                }
            }

            if (shouldFitImageToForm)
            {
                // Perform layout changes
                AutoLayout(af);
            }
            af.EndUpdate(false);
        }

        /// <summary>
        /// Locking disables and hides the frame; unlocking enables, shows and activates it.
        /// </summary>
        private void setAppFormLocked(RecognitionFrame appForm, Boolean lockDownForm)
        {
            if (lockDownForm)
            {
                appForm.Enabled = false;
                appForm.Hide();
            }
            else
            {
                appForm.Enabled = true;
                appForm.Show();
                appForm.Activate();
            }
        }

        /// <summary>
        /// After the application wizard closes, hides the main form and restores the frame with
        /// overlays off and all FOVs selected. The update batch is ended even if a step throws.
        /// </summary>
        private void HandleApplicationWizardClosed(object sender, EventArgs e)
        {
            var mf = MF;
            RecognitionFrame appFrame = (mf.AppForm as RecognitionFrame);

            mf.Hide();

            try
            {
                appFrame.BeginUpdate();
                setAppFormLocked(appFrame, false);
                appFrame.SetOverlayVisibleState(false);
                appFrame.SelectAllFovs();
            }
            finally { appFrame.EndUpdate(); }
            UpdateUndoRedoMenuItems();
        }

        private void appWizardForm_Disposed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the active wizard form and switches visibility from the main form back to the app
        /// form.
        /// </summary>
        private void HandleSubWizardDisposed(object sender, EventArgs e)
        {
            this.activeWizardForm = null;
            MainForm.Instance.Hide();
            MainForm.Instance.AppForm.Show();
        }

        /// <summary>
        /// Changes Measure's enabled state only when the main menu bar and its Measure item both
        /// exist.
        /// </summary>
        private void setMeasureMenuEnabled(RecognitionFrame appForm, Boolean enabled)
        {
            if (appForm.Bars.Contains("MainMenu") && appForm.Bars["MainMenu"] != null &&
                appForm.Bars["MainMenu"].Items.Contains("MeasureMenu") &&
                appForm.Bars["MainMenu"].Items["MeasureMenu"] != null)
            {
                DevComponents.DotNetBar.Bar mmbar = appForm.Bars["MainMenu"];
                mmbar.Items["MeasureMenu"].Enabled = enabled;
            }
        }

        #region MenuItemCallbacks
        /// <summary>
        /// Prompts for images until the selection is valid or the dialog is cancelled, and acts
        /// only when the frame is the active MDI child. Every file must be ND2 or TIFF (extension
        /// checked case-insensitively), and the selection must be TIFFs only or a single ND2. Three
        /// TIFFs pass; one ND2 with one TIFF is rejected as mixed; two ND2 files are rejected; a
        /// JPEG anywhere makes the selection invalid.
        /// </summary>
        protected void OnRELoad(DevComponents.DotNetBar.BaseItem item)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (appFrame == null)
            {
                return;
            }

            if (appFrame != MainForm.Instance.ActiveMdiChild)
            {
                return;
            }

            // choose file(s) to import
            bool isValidFileSelection = false;
            while (!isValidFileSelection)
            {
                // Keep count of each file type selected
                int bellerioFilesChosen = 0;
                int tiffFilesChosen = 0;
                int invalidFilesChosen = 0;

                bool filesWereLoaded = CommonFileDialog.OpenFile("Open File(s)", FileFilters, true, FileFilters.FindFilterByExtension(Settings.LastLoadedImageExtension));

                if (!filesWereLoaded)
                {
                    return;
                }

                foreach (string loadPath in CommonFileDialog.OpenFileNames)
                {
                    string lowerPath = loadPath.ToLower();
                    if (lowerPath.EndsWith(".nd2"))
                    {
                        bellerioFilesChosen++;
                    }
                    else if (lowerPath.EndsWith(".tif") || lowerPath.EndsWith(".tiff"))
                    {
                        tiffFilesChosen++;
                    }
                    else
                    {
                        invalidFilesChosen++;
                    }
                }

                if (invalidFilesChosen > 0 || (bellerioFilesChosen == 0 && tiffFilesChosen == 0)) // no valid files selected
                {
                    MainForm.ShowMessageBox("Invalid files to load. Please select valid ND2 or TIFF files.",
                                       "Invalid Load", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else if (bellerioFilesChosen >= 1 && tiffFilesChosen >= 1)
                {
                    MainForm.ShowMessageBox("Mixed ND2/TIFF format loading is not supported. Select multiple TIFF files or single a ND2 file.",
                                       "Invalid Load", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else if (bellerioFilesChosen > 1)
                {
                    MainForm.ShowMessageBox("Multiple ND2 loading is not supported. Select a single a ND2 file.",
                                       "Invalid Load", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    isValidFileSelection = true;
                }
            }

            string[] filesToLoad = CommonFileDialog.OpenFileNames;

            // load the fileToLoad
            loadItems(appFrame, filesToLoad, true);
        }

        /// <summary>
        /// Loads the given paths into the frame, asking to save the current images first if requested.
        /// </summary>
        /// <param name="appFrame"></param>
        /// <param name="loadPath"></param>
        /// <param name="confirmSave"></param>
        void loadItems(RecognitionFrame appFrame, String[] loadPath, Boolean confirmSave)
        {
            // if confirmSave is true and the field list has fields, ask the user to save the current image;
            // return if the user cancels
            if (confirmSave && !FieldList.IsEmptyFieldList(appFrame.FList) && !doConfirmSave(appFrame.FList.Fields.ToArray()))
            {
                return;
            }

            // Load the image
            FieldList existingList = appFrame.FList;
            // The current list is captured first so the callback can remove it once the new model
            // arrives. On failure the callback reports and stops. Otherwise, in an update batch,
            // it raises CQFieldsLoading, and for exactly one Field or FieldList model it replaces
            // the old list and fits and shows masks and objects. Only a FieldList also updates the
            // wizard image and raises CQFieldsLoaded. Recent files and the measure menu are
            // updated after each successful load.
            MainForm.Instance.LoadPaths(

                delegate(ObjectManager.LoadWorker loadModel)
                {
                    if (loadModel.ThrownException != null)
                    {
                        //Cannot load the image so show MessageBox
                        MessageBox.Show("No files loaded");
                        return;
                    }

                    try
                    {
                        appFrame.BeginUpdate();


                        ApplicationStateModel.PushCQFieldsLoading(this, new EventArgs());
                        // Get the model
                        IModel[] models = loadModel.Models;

                        if (models.Length == 1) // only process if one file loaded, not for wavelength switching
                        {
                            // If it is an FOV or FieldList, set the image and show the appropriate tools
                            if (models[0] is Field || models[0] is FieldList)
                            {
                                if (existingList != null)
                                {
                                    removeFieldList(existingList, appFrame);
                                }
                                FieldList f = models[0] as FieldList;

                                if (f != null)
                                {
                                    UpdateRecipeWizardImage(f);
                                    ApplicationStateModel.PushCQFieldsLoaded(this, EventArgs.Empty);
                                }

                                fitImageToFrame(appFrame);
                                appFrame.DisplayMasksIfPresent();
                                appFrame.DisplayObjectsIfPresent();
                                appFrame.Activate();
                            }
                        }

                        // Add/Update Recent Files
                        if (loadPath.Length > 0)
                        {
                            Settings.RecentFiles = GlobalOperations.UpdateRecentFiles(Settings.RecentFiles, Settings.MaxRecentFiles, loadPath);
                            UpdateRecentItemMenu(appFrame);
                        }

                        UpdateMeasureMenu(appFrame); //send notice
                        appFrame.Cursor = Cursors.Default;
                    }
                    finally
                    {
                        appFrame.EndUpdate();
                    }
                },
                loadPath);
        }

        /// <summary>
        /// Returns the frame's load paths, or null when there is no frame, no list or no field; the
        /// returned paths themselves may still be null.
        /// </summary>
        static String[] GetLoadPath(RecognitionFrame rf)
        {
            if (rf == null || rf.FList == null || rf.FList.Fields.Count == 0)
            {
                return null;
            }

            String[] loadPaths = rf.FList.LoadPaths;

            return loadPaths;
        }

        /// <summary>
        /// Reload is enabled only when the frame has fields and GetLoadPath returns a non-null
        /// array.
        /// </summary>
        protected Boolean EnableREReloadImage()
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            String[] loadPath = GetLoadPath(appFrame);//might be null...
            if (loadPath == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reloads from the wizard's original image paths rather than from the frame's list,
        /// prompting to save first.
        /// </summary>
        protected void OnREReloadImage(BaseItem item)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            String[] loadPath = wizardDockViewModel.OriginalImageView.List.LoadPaths;
            if (loadPath == null)
            {
                return;
            }

            // load the fileToLoad
            loadItems(appFrame, loadPath, true);
        }

        /// <summary>
        /// Saves the frame's image. For a single field the dialog offers TIFF only while
        /// isAviEnabled is false. Filter index 0 saves a TIFF; another index exports AVI after a
        /// large-image check and the AVI options dialog, whose Cancel abandons the save. Several
        /// fields are saved together as the frame's model through CoreModule. The frame is
        /// reactivated afterwards unless the AVI dialog was cancelled.
        /// </summary>
        protected void OnRESaveImage(BaseItem item)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            if (appFrame == null || appFrame.IsEmpty)
            {
                return;
            }

            if (appFrame.FList.Fields.Count == 1)
            {
                Field field = appFrame.FList.Fields[0];

                bool isAviEnabled = false;  // show the AVI option
                string[] filterNames = isAviEnabled ? new string[] { "TIFF", "AVI" } : new string[] { "TIFF" };
                string[] filterPatterns = isAviEnabled ? new string[] { "tif,tiff", "avi" } : new string[] { "tif,tiff" };
                string filePath;
                int selectedFilterIndex;
                if (CoreModule.AskToSave("Save FOV As", filterNames, filterPatterns, field.Name, out filePath, out selectedFilterIndex))
                {
                    ProgressJobController jc = new ProgressJobController();
                    GlobalOperations.CreateAndLinkProgressDialog(jc, 1, 1, "Initializing");
                    using (IJob job = jc.StartJob(1, "Saving"))
                    {
                        if (selectedFilterIndex == 0)
                        {
                            CoreModule.Instance.SaveFov(field, filePath, jc, ErrorPolicy.Ask);
                        }
                        else if (CoreModule.ConfirmSaveIfLargeImage(field))
                        {
                            int fps = appFrame.Viewer.TFps;
                            FrameDims loop = FrameDims.T;
                            using (AviSaveDialog saveAviDialog = new AviSaveDialog(field, appFrame.Viewer.TFps))
                            {
                                if (saveAviDialog.ShowDialog() == DialogResult.Cancel)
                                {
                                    return;
                                }
                                fps = saveAviDialog.Fps;
                                loop = saveAviDialog.Loop;
                            }
                            CoreModule.ExportAvi(field, appFrame, filePath, loop, fps, true, "Save FOV", jc);
                        }
                    }
                }
            }
            else
            {
                DravoNia.Modeling.IModel[] models = new DravoNia.Modeling.IModel[] { appFrame.Model };
                CoreModule.Instance.Save(models);
            }

            appFrame.Activate();
        }
        /// <summary>
        /// Saves every field of the active frame under a progress dialog, one field through
        /// StartSaveFov and several through a batch Save, then refreshes recent files. It does
        /// nothing unless the frame is the active MDI child.
        /// </summary>
        protected void OnRESave(BaseItem item)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            if (appFrame == null || appFrame.FList == null)
            {
                return;
            }

            if (appFrame != MainForm.Instance.ActiveMdiChild)
            {
                return;
            }

            ProgressJobController jc = new ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(jc, 1, 1, "Saving");
            using (IJob job = jc.StartJob(appFrame.FList.Fields.Count, "Saving Fields"))
            {
                if (appFrame.FList.Fields.Count == 1)
                {
                    CoreModule.Instance.StartSaveFov(appFrame.FList.Fields[0], jc, null, ErrorPolicy.Ask);
                }
                else
                {
                    CoreModule.Instance.Save(appFrame.FList.Fields.ToArray(), ErrorPolicy.Ask, String.Empty, jc, true);
                }
            }

            UpdateRecentItemMenu(appFrame);
        }

        protected void OnREPrintToExcel(BaseItem item)
        {
            CoreModule.Instance.PrintToExcel_Click();
        }
        protected void OnREPrintTracksToExcel(BaseItem item)
        {
            CoreModule.Instance.PrintTracksToExcel_Click();
        }
        /// <summary>
        /// Writes track locations to CSV and shows any exception's message in a box instead of
        /// letting it propagate.
        /// </summary>
        protected void OnRESaveTrackLocationsToCSV()
        {
            try
            {
                SoftTracking.SaveTrackLocationsToCSV(true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Issue saving CSV", MessageBoxButtons.OK);
            }
        }

        protected void OnRECloseImage(BaseItem item)
        {

            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            // Nothing to close when there is no frame or list, or the list has no fields.
            if (appFrame == null || appFrame.FList == null || appFrame.FList.Fields.Count == 0)
            {
                return;
            }

            // Only remove the list and do nothing else..
            ObjectManager.Instance.Remove(appFrame.FList);
        }

        /// <summary>
        /// Returns early for senders that are not ButtonItems; otherwise only resolves the item's
        /// base name.
        /// </summary>
        protected override void HandleGlobalItemClicked(object sender, EventArgs e)
        {
            var toggleState = sender as ButtonItem;
            if (toggleState == null)
            {
                return;
            }

            String guid = ToolBarAndMenuManager.Instance.GetItemBaseName(toggleState);
        }

        protected void HandleToggleItemClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises the overlay opacity of the active mask on each selected FOV to the next multiple
        /// of 10 percent, capped at 100. Opacity is a 0–1 fraction rounded to whole percent first:
        /// 0.35 becomes 0.40, 0.40 becomes 0.50, and 0.95 becomes 1.00.
        /// </summary>
        protected void OnREOverlayIncOpacity(BaseItem item) // OpacitySetting>
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            if (appFrame == null)
            {
                return;
            }

            int index = appFrame.Viewer.ActiveMaskIndex;
            if (index == -1)
            {
                return;
            }
            int cindex = appFrame.Viewer.ActiveChannelIndex;

            appFrame.Viewer.Gallery.BeginUpdate();
            try
            {
                foreach (Field field in appFrame.Viewer.Gallery.SelectedFovs)
                {
                    OverlayImageDrawingSettings s = appFrame.Viewer.Gallery.GetMaskSettings(field, cindex, index);

                    if (s != null)
                    {
                        int alpha = (int)Math.Round(s.Opacity * 100);

                        if (alpha % 10 == 0)
                        {
                            // Increment in intervals of 10
                            alpha = Math.Min(100, alpha + 10);
                        }
                        else
                        {
                            // Increment by the remainder
                            alpha = Math.Min(100, alpha + 10 - (alpha % 10));
                        }
                        s.Opacity = alpha / 100f;
                    }
                }
            }
            finally
            {
                appFrame.Viewer.Gallery.EndUpdate();
            }
        }

        /// <summary>
        /// Lowers opacity to the previous multiple of 10 percent, floored at 0: 35% becomes 30%,
        /// 40% becomes 30%, and 0% stays 0%.
        /// </summary>
        protected void OnREOverlayDecOpacity(BaseItem item) // OpacitySetting>
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);

            if (appFrame == null)
            {
                return;
            }

            int index = appFrame.Viewer.ActiveMaskIndex;
            if (index == -1)
            {
                return;
            }
            int cindex = appFrame.Viewer.ActiveChannelIndex;

            appFrame.Viewer.Gallery.BeginUpdate();
            try
            {
                foreach (Field field in appFrame.Viewer.Gallery.SelectedFovs)
                {
                    OverlayImageDrawingSettings s = appFrame.Viewer.Gallery.GetMaskSettings(field, cindex, index);

                    if (s != null)
                    {
                        int alpha = (int)Math.Round(s.Opacity * 100);

                        if (alpha % 10 == 0)
                        {
                            // Decrement in intervals of 10
                            alpha = Math.Max(0, alpha - 10);
                        }
                        else
                        {
                            // Decrement by remainder
                            alpha = Math.Max(0, alpha - (alpha % 10));
                        }
                        s.Opacity = alpha / 100f;
                    }
                }
            }
            finally
            {
                appFrame.Viewer.Gallery.EndUpdate();
            }
        }

        protected void OnRERecipeManager(BaseItem item)
        {
        }

        protected void OnREAbout(BaseItem item)
        {
            MainForm.ShowSplash();
        }

        protected void OnREHelpContents(BaseItem item)
        {
            MainGUI.HelpManager.ShowHelp(MainForm.Instance.ActiveRecognitionFrame, MainGUI.GlobalInfo.HelpFilePath, Msg);
        }

        /// <summary>
        /// Runs re_recipe_check.mac through NISInterface, looking beside the executing assembly
        /// first and then in the NIS folder under the application path. The second path is used
        /// without an existence check. It returns false and logs an error when the macro fails to
        /// run.
        /// </summary>
        protected Boolean startHaspCheckMacro()
        {
            string regCheck = "re_recipe_check.mac";

            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string regCheckFilePath = Path.Combine(executingDir, regCheck);
            if (!File.Exists(regCheckFilePath))
                regCheckFilePath = Path.Combine(GlobalInfo.AppPath, "NIS\\" + regCheck);

            Msg.Debug("Calling macro {0}", regCheckFilePath);
            if (!NISInterface.RunNISMacro(regCheckFilePath))
            {
                Msg.Error("Failed to run regcheck macro");
                return false;
            }

            return true;
        }

        private void HandleLoadRestricting(object loaded, CancelEventArgs e)
        {

        }

        #endregion

        #endregion

        #region New Licensing Methods

        /// <summary>
        /// Grants every recipe: returns one true per recipe in input order, so three recipes give
        /// three true values.
        /// </summary>
        public bool[] CheckRecipeLicenses(params IRecipe[] recipesToCheck)
        {
            return recipesToCheck.Select(r => true).ToArray();
        }

        /// <summary>
        /// Unwraps each view model's recipe and defers to the overload above.
        /// </summary>
        public bool[] CheckRecipeLicenses(params IRecipeViewModel[] recipesToCheck)
        {
            List<IRecipe> recipes = new List<IRecipe>();
            foreach (IRecipeViewModel recipe in recipesToCheck)
            {
                recipes.Add(recipe.RecipeModel);
            }
            return CheckRecipeLicenses(recipes.ToArray());
        }
        private static bool ar(IRecipe r) { return true; }

        /// <summary>
        /// Checks the tree items as recipe view models, counts refusals for an info log line, and
        /// returns the per-recipe results in input order.
        /// </summary>
        private static bool[] validateRecipes(RecipeTreeViewItem[] models)
        {
            List<Boolean> lics = new List<bool>();
            bool[] licensePermissions = Instance.CheckRecipeLicenses((IRecipeViewModel[])models);
            int invalids = 0;
            foreach (bool licensePermission in licensePermissions)
            {
                if (!licensePermission)
                {
                    invalids++;
                }
            }

            Logger.Log(Level.Info, "Recipe Validation", String.Format("Validating {0} number of recipes. Returned with {1} invalid recipes",
                models.Length, invalids));
            return licensePermissions;
        }

        #endregion

        /// <summary>
        /// Claims only the exact, case-sensitive "-ping" argument and returns false for every other
        /// argument.
        /// </summary>
        public override Boolean HandleCommandLineArg(String arg)
        {
            if (arg == "-ping")
                return true;
            return false;
        }


        #region CQDIST

        /// <summary>
        /// Creates the CQDist node with verbose logging and registers it as RE_NODE with the post
        /// and request handlers. Any failure is only logged at debug level.
        /// </summary>
        void InitCQDistNode()
        {
            try
            {
                node = new CQDistWrapper.CQDistNode();
                node.StartLog(CQDistWrapper.CQDistVerbosity.Verbose, HandleCQDLogMessage);
                node.Register(RE_NODE,
                              HandleCQDPost,
                              HandleCQDRequestExp,
                              HandleCQDRequestChan,
                              HandleCQDRequestMask,
                              HandleCQDRequestTag);
            }
            catch (Exception e)
            {
                SVRecipeExecutor.Msg.Debug(e);
            }

        }

        /// <summary>
        /// Returns the model's CQID tag, assigning the next counter value on first use. The first
        /// two distinct lists get 1 and 2, and asking again for the first returns 1. FindFList
        /// compares request ids against this value.
        /// </summary>
        internal static int GetCQID(IModel m)
        {
            if (!m.Tags.Contains("CQID"))
            {
                m.Tags["CQID"] = NEXT_CQID;
                return NEXT_CQID++;
            }
            return (int)m.Tags["CQID"];
        }

        /// <summary>
        /// Posts the current list's CQID to NIS_NODE so the peer can request that experiment back.
        /// Errors are logged, not thrown.
        /// </summary>
        protected void OnRESend(BaseItem item)
        {
            RecognitionFrame appFrame = (MainForm.Instance.AppForm as RecognitionFrame);
            if (appFrame == null || appFrame.FList == null)
            {
                return;
            }
            if (node == null)
            {
                return;
            }

            Msg.Debug("CQDIST POST");

            try
            {
                node.Post(NIS_NODE, GetCQID(appFrame.FList));
            }
            catch (Exception e)
            {
                Msg.ErrorWithData(e.Message, e);
            }
        }

        /// <summary>
        /// Marshals to the UI thread first by invoking itself there. It then logs levels below
        /// Trace as info and the rest as debug, with the level prefixed.
        /// </summary>
        internal void HandleCQDLogMessage(CQDistWrapper.CQDistVerbosity level, String message)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                MainForm.Instance.AppForm.Invoke((Proc)
                    delegate
                    {
                        HandleCQDLogMessage(level, message);
                    }
                );
                return;
            }

            if (level < CQDistWrapper.CQDistVerbosity.Trace)
            {
                Msg.Info(message);
            }
            else
            {
                Msg.Debug("CQDP: {0}: {1}", level, message);
            }
        }

        /// <summary>
        /// Clamps each count to at least 1 so the loops in Import run and the strip division has a
        /// non-zero divisor. Counts with Z=0 and Strip=0 become Z=1 and Strip=1.
        /// </summary>
        internal static CQDistWrapper.YZTCM CheckDims(CQDistWrapper.YZTCM counts)
        {
            counts.Strip = Math.Max(1, counts.Strip);
            counts.Z = Math.Max(1, counts.Z);
            counts.T = Math.Max(1, counts.T);
            counts.C = Math.Max(1, counts.C);
            counts.M = Math.Max(1, counts.M);
            return counts;
        }

        /// <summary>
        /// Handles a post from the peer on the UI thread: requests the experiment by id, imports it
        /// and displays it in the frame. Errors are logged and rethrown to the caller.
        /// </summary>
        void HandleCQDPost(int id)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                MainForm.Instance.AppForm.Invoke((Proc)
                    delegate
                    {
                        HandleCQDPost(id);
                    }
                    );
                return;
            }

            try
            {
                var exp = node.Request(NIS_NODE, id);
                var lst = Import(exp);

                var rf = MainForm.Instance.AppForm as RecognitionFrame;
                if (rf != null)
                {
                    ViewManager.Instance.Display(rf, lst);
                    rf.Activate();
                }
            }
            catch (Exception e)
            {
                SVRecipeExecutor.Msg.ErrorWithData(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Builds a field list from a remote experiment. Counts are clamped and one field is
        /// created per multipoint M. Each channel is either bound to a delayed reader or filled now
        /// by requesting every strip of every Z and T plane. Masks follow the same pattern per mask
        /// index. The experiment is stored in the list's Experiment tag.
        /// </summary>
        internal FieldList Import(CQDistWrapper.Experiment exp)
        {
            exp.Counts = CheckDims(exp.Counts);

            FieldList lst = CreateFList(exp.Name, exp.Counts.M, exp.PlaneSize, exp.Counts.Z, exp.Counts.T, exp.Chans);

            ImageMetaData meta = CQDistReader.Convert(exp);
            CQDistWrapper.ChanData image = new CQDistWrapper.ChanData(exp.ID);

            // the host sends planes in strips; the last strip takes the remaining rows
            int strip = exp.PlaneSize.Height / exp.Counts.Strip;
            int height = strip;
            for (int m = 0; m < exp.Counts.M; m++)
            {
                for (int c = 0; c < exp.Chans.Length; c++)
                {
                    Image chan = (Image)lst.Fields[m].Channels[c];
                    // Largest value for the channel's precision: 12 bits gives (1 << 12) - 1 =
                    // 4095.
                    chan.Tags["DeviceMax"] = (1 << exp.Chans[c].Precision) - 1;
                    // With delayed loading, a reader fetches planes on demand, so nothing is
                    // requested here.
                    if (Settings.DelayLoading)
                    {
                        chan.Fill(new CQDistChannelReader(node, NIS_NODE, exp, m, meta), c, true, null);
                        continue;
                    }
                    // The batch scope groups all pixel writes for this channel.
                    using (var bscope = new Image.BatchRwScope(chan, true))
                    {
                        for (int t = 0; t < exp.Counts.T; t++)
                        {
                            for (int z = 0; z < exp.Counts.Z; z++)
                            {
                                for (int s = 0; s < exp.Counts.Strip; s++)
                                {
                                    height = strip;
                                    // The last strip takes the remainder: a height of 1000 in 3
                                    // strips gives 333, 333 and 1000 - 2*333 = 334 rows.
                                    if (s == exp.Counts.Strip - 1)
                                    {
                                        height = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * strip;
                                    }
                                    // Row bytes are width times bytes per sample, so 512 pixels at
                                    // 16 bits give 1024 bytes; the request buffer holds height
                                    // such rows.
                                    int w = exp.PlaneSize.Width * (exp.Chans[c].Bits / 8);
                                    image.Pos = new CQDistWrapper.YZTCM(s, z, t, c, m);
                                    image.Data =
                                        new byte[height * w];
                                    node.Request(NIS_NODE, ref image);
                                    if (image.Data != null && image.Data.Length > 0)
                                    {
                                        // A single strip covers the whole plane and is written in
                                        // one call. Otherwise each row is copied out and written
                                        // at its absolute row, s*strip + h.
                                        if (strip == exp.PlaneSize.Height)
                                        {
                                            image.Data = CQDistChannelReader.CheckBuffer(image.Data, exp.PlaneSize, exp.Chans[c].Bits);
                                            chan.SetPixels(z, t, image.Data);
                                        }
                                        else
                                        {
                                            int p = s * strip;
                                            for (int h = 0; h < height; h++)
                                            {
                                                byte[] b = new byte[w];
                                                Buffer.BlockCopy(image.Data, h * w, b, 0, w);
                                                b = CQDistChannelReader.CheckBuffer(b, new Size(exp.PlaneSize.Width, 1), exp.Chans[c].Bits);
                                                chan.SetPixels(p + h, z, t, b);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            height = strip;

            CQDistWrapper.MaskData mask = new CQDistWrapper.MaskData(exp.ID);
            for (int a = 0; a < exp.Masks.Length; a++)
            {
                CQDistWrapper.MaskInfo maskInfo = exp.Masks[a];
                // Masks whose multipoint or channel index falls outside the imported fields are
                // skipped.
                if (maskInfo.Pos.M < 0 || maskInfo.Pos.M >= exp.Counts.M)
                {
                    continue;
                }
                Field f = lst.Fields[maskInfo.Pos.M];
                if (maskInfo.Pos.C < 0 || maskInfo.Pos.C >= f.Channels.Count)
                {
                    continue;
                }
                // Each mask image spans the full plane and the whole Z/T range, 16 bits deep for
                // deep masks and 8 bits otherwise.
                Image img = new Image(f, exp.PlaneSize.Width, exp.PlaneSize.Height, exp.Counts.Z, exp.Counts.T, maskInfo.Deep ? 16 : 8);
                img.Name = maskInfo.Name;
                if (maskInfo.Color.ToArgb() != 0)
                {
                    img.Tags["MaskColor"] = maskInfo.Color;
                }

                ImagingUtility.AddMask(f, img, maskInfo.Pos.C);

                // A negative Z or T marks a mask fixed along that axis; it is read from position 0
                // only, with length 1.
                if (maskInfo.Pos.Z < 0)
                {
                    maskInfo.Pos.Z = 0;
                    maskInfo.ZLen = 1;
                    img.IsFixedZ = true;
                }
                if (maskInfo.Pos.T < 0)
                {
                    maskInfo.Pos.T = 0;
                    maskInfo.TLen = 1;
                    img.IsFixedT = true;
                }
                if (Settings.DelayLoading)
                {
                    // The delayed mask reader's index comes after the image channels, at
                    // meta.Channels + a.
                    img.Fill(new CQDistMaskReader(node, NIS_NODE, exp, maskInfo.Pos.M, meta), meta.Channels + a, true, null);
                    continue;
                }
                // Bytes per transferred row: the width for shallow masks and four per pixel for
                // deep ones. Decoded strips are height * data bytes.
                int data = exp.PlaneSize.Width * (maskInfo.Deep ? 4 : 1);
                mask.Index = a;
                // Run-length masks reuse one buffer the size of a full strip plus 1024 bytes,
                // since PackBits output can be longer than the raw data.
                byte[] rleBuffer = (maskInfo.Rle) ? new byte[strip * data + 1024] : null;
                for (int t = 0; t < maskInfo.TLen; t++)
                {
                    for (int z = 0; z < maskInfo.ZLen; z++)
                    {
                        for (int s = 0; s < exp.Counts.Strip; s++)
                        {
                            height = strip;
                            if (s == exp.Counts.Strip - 1)
                            {
                                height = exp.PlaneSize.Height - (exp.Counts.Strip - 1) * strip;
                            }
                            mask.Pos = new CQDistWrapper.YZTCM(s, maskInfo.Pos.Z + z, maskInfo.Pos.T + t, maskInfo.Pos.C, maskInfo.Pos.M);
                            mask.Data = maskInfo.Rle ? rleBuffer : new byte[height * data];
                            node.Request(NIS_NODE, ref mask);
                            if (mask.Data != null && mask.Data.Length > 0)
                            {
                                mask.Data = CQDistMaskReader.Decode(mask.Data, maskInfo, height * data);
                                if (strip == exp.PlaneSize.Height)
                                {
                                    img.SetPixels(mask.Pos.Z, mask.Pos.T, mask.Data);
                                }
                                else
                                {
                                    // Deep masks are written at half the transfer row width, that
                                    // is two bytes per pixel.
                                    int rowBytes = data;
                                    if (maskInfo.Deep)
                                    {
                                        rowBytes /= 2;
                                    }
                                    int rowStart = s * strip;
                                    for (int row = 0; row < height; row++)
                                    {
                                        byte[] rowData = new byte[rowBytes];
                                        Buffer.BlockCopy(mask.Data, row * rowBytes, rowData, 0, rowBytes);
                                        img.SetPixels(rowStart + row, mask.Pos.Z, mask.Pos.T, rowData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            lst.Tags["Experiment"] = exp;

            return lst;
        }

        /// <summary>
        /// Creates count fields, each with one image per channel of the given size and Z/T lengths.
        /// Bit depths other than 8 or 16 are stored as 8-bit, so a 12-bit channel becomes 8-bit. A
        /// non-zero channel colour goes into the Color tag. Fields are named "name - i" when there
        /// are several and just name otherwise. The list is imported into ObjectManager before it
        /// is returned.
        /// </summary>
        internal static FieldList CreateFList(String name, int count, Size size, int zlen, int tlen, CQDistWrapper.ChanInfo[] chans)
        {
            FieldList lst = new FieldList();
            lst.Name = name;

            for (int i = 0; i < count; ++i)
            {
                Field f = new Field();
                for (int j = 0; j < chans.Length; ++j)
                {
                    int d = chans[j].Bits;
                    switch (d)
                    {
                        case 8:
                        case 16:
                            break;

                        default:
                            d = 8;
                            break;
                    }

                    Image img = new Image(f, size.Width, size.Height, zlen, tlen, d);
                    img.Name = chans[j].Name;
                    if (chans[j].Color.ToArgb() != 0)
                    {
                        img.Tags["Color"] = chans[j].Color;
                    }
                    f.Channels.Add(img);
                }

                lst.Add(f);

                if (count > 1)
                {
                    f.Name = String.Format("{0} - {1}", name, i);
                }
                else
                {
                    f.Name = name;
                }
            }

            ObjectManager.Instance.Import(lst);

            return lst;
        }

        /// <summary>
        /// Only the frame's current list can be served: the id must equal its CQID, otherwise
        /// NOT_FOUND is raised. The lookup also assigns a CQID to the current list if it has none
        /// yet.
        /// </summary>
        internal static FieldList FindFList(Int32 id)
        {
            RecognitionFrame rf = MainForm.Instance.AppForm as RecognitionFrame;

            if (rf == null || rf.FList == null)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.NOT_FOUND, "No experiment currently available");
            }
            else
            {
                int lid = GetCQID(rf.FList);
                if (id != lid)
                {
                    throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.NOT_FOUND, "Experiment no longer exists");
                }
                else
                {
                    return rf.FList;
                }
            }
        }

        /// <summary>
        /// Describes each channel for the peer: name, overlay colour, bits as Bpp*8, and precision.
        /// A null field gives an empty array.
        /// </summary>
        internal static CQDistWrapper.ChanInfo[] GetChanInfo(Field fov)
        {
            if (fov == null)
            {
                return new CQDistWrapper.ChanInfo[] { };
            }

            List<CQDistWrapper.ChanInfo> lst = new List<CQDistWrapper.ChanInfo>();

            for (int j = 0; j < fov.Channels.Count; ++j)
            {
                Image img = (Image)fov.Channels[j];
                OverlayImageDrawingSettings settings = ImageVis.GetChannelMaskOverlaySettings(fov, j, -1);

                lst.Add(new CQDistWrapper.ChanInfo(img.Name, settings.Color, img.Bpp * 8, img.Precision));
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Uses the channel count of the first non-null field for the whole list, and returns an
        /// empty array when there is no such field.
        /// </summary>
        internal static CQDistWrapper.MaskInfo[] GetMaskInfo(FieldList flist)
        {
            Field first = CollUtil.FirstNotNull<Field>(flist.Fields);
            if (first == null)
            {
                return new CQDistWrapper.MaskInfo[] { };
            }

            return GetMaskInfo(flist, first.Channels.Count);
        }

        /// <summary>
        /// Lists masks channel by channel, then field by field, so a mask's position in this array
        /// is the index the peer uses in mask requests and GetMaskData resolves. Each entry's
        /// position records only channel and field.
        /// </summary>
        internal static CQDistWrapper.MaskInfo[] GetMaskInfo(FieldList flist, int chanCount)
        {
            List<CQDistWrapper.MaskInfo> lst = new List<CQDistWrapper.MaskInfo>();

            for (int c = 0; c < chanCount; ++c)
            {
                for (int m = 0; m < flist.Fields.Count; ++m)
                {
                    Field f = flist.Fields[m];
                    if (f == null)
                    {
                        continue;
                    }

                    foreach (MaskAssignment assign in ImagingUtility.GetMaskAssignments(f, c, false))
                    {
                        Image mask = assign.Mask;
                        OverlayImageDrawingSettings settings = ImageVis.GetChannelMaskOverlaySettings(f, c, assign.Index);

                        CQDistWrapper.MaskInfo mi = new CQDistWrapper.MaskInfo(mask.Name, settings.Color, false, true,
                                                              new CQDistWrapper.YZTCM(0, 0, 0, c, m),
                                                              mask.Depth, mask.Span);

                        lst.Add(mi);
                    }
                }
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Describes the current list for the peer. Plane size, depth, span and precision come from
        /// the first field. The strip count equals the row count for row-based fields and 1
        /// otherwise. Channel and field counts and the channel and mask details are added. A list
        /// with no non-null field yields an empty experiment.
        /// </summary>
        CQDistWrapper.Experiment HandleCQDRequestExp(Int32 id)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                return (CQDistWrapper.Experiment)MainForm.Instance.AppForm.Invoke((Func<CQDistWrapper.Experiment>)
                    delegate
                    {
                        return HandleCQDRequestExp(id);
                    }
                );
            }

            Msg.Debug("CQDIST Experiment Requested ({0})", id);

            FieldList f = FindFList(id);
            Field r = CollUtil.FirstNotNull<Field>(f.Fields);

            if (r == null)
            {
                return new CQDistWrapper.Experiment(id, f.Name, Size.Empty, new CQDistWrapper.YZTCM(), 0, 0);
            }
            else
            {
                CQDistWrapper.Experiment ret = new CQDistWrapper.Experiment(
                    id, f.Name, r.BaseGrid,
                    new CQDistWrapper.YZTCM(r.RowBased ? r.BaseGrid.Height : 1, r.BaseDepth, r.BaseSpan, r.Channels.Count, f.Fields.Count),
                    r.BasePrecision
                    );

                ret.Chans = GetChanInfo(r);
                ret.Masks = GetMaskInfo(f, ret.Chans.Length);
                return ret;
            }
        }

        /// <summary>
        /// Serves one plane of a channel or, for row-based fields, one row. Each index is
        /// range-checked and reported as BAD_ARGUMENTS with the valid range; M=5 on a 3-field list
        /// reports 0 to 2.
        /// </summary>
        internal CQDistWrapper.ChanData HandleCQDRequestChan(int exp, CQDistWrapper.YZTCM pos)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                return (CQDistWrapper.ChanData)MainForm.Instance.AppForm.Invoke((Func<CQDistWrapper.ChanData>)
                    delegate
                    {
                        return HandleCQDRequestChan(exp, pos);
                    }
                );
            }

            Msg.Debug("CQDIST ChanData Requested  EXP({0}) POS({1})", exp, pos);

            FieldList f = FindFList(exp);

            if (pos.M < 0 || pos.M >= f.Fields.Count)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Multipoint index {0} is invalid - Expecting index between 0 and {1}", pos.M, f.Fields.Count - 1));
            }

            Field fov = f.Fields[pos.M];

            if (pos.C < 0 || pos.C >= fov.Channels.Count)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Channel index {0} is invalid - Expecting index between 0 and {1}", pos.C, fov.Channels.Count - 1));
            }

            if (pos.Z < 0 || pos.Z >= fov.BaseDepth || pos.T < 0 || pos.T >= fov.BaseSpan)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("ZT index ({0},{1}) is invalid - Expecting index between (0,0) and ({2},{3})", pos.Z, pos.T, fov.BaseDepth - 1, fov.BaseSpan - 1));
            }

            if (fov.RowBased)
            {
                if (pos.Strip < 0 || pos.Strip >= fov.BaseGrid.Height)
                {
                    throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Strip index {0} is invalid - Expecting index between 0 and {1}", pos.Strip, fov.BaseGrid.Height - 1));
                }
            }
            else if (pos.Strip != 0)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Strip index {0} is invalid - Expecting index 0", pos.Strip));
            }

            CQDistWrapper.ChanData ret = new CQDistWrapper.ChanData(exp, pos);

            Image img = (Image)fov.Channels[pos.C];

            if (fov.RowBased)
            {
                ret.Data = img.GetPixels(pos.Strip, pos.Z, pos.T, false);
            }
            else
            {
                ret.Data = img.GetPixels(pos.Z, pos.T);
            }

            Msg.Debug("CQDIST ChanData Created");

            return ret;
        }

        /// <summary>
        /// Serves raw, not run-length, mask data through GetMaskData on the UI thread.
        /// </summary>
        internal CQDistWrapper.MaskData HandleCQDRequestMask(int exp, Int32 index, CQDistWrapper.YZTCM pos)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                return (CQDistWrapper.MaskData)MainForm.Instance.AppForm.Invoke((Func<CQDistWrapper.MaskData>)
                    delegate
                    {
                        return HandleCQDRequestMask(exp, index, pos);
                    }
                );
            }

            Msg.Debug("CQDIST MaskData Requested  EXP({0}) INDEX({1}) POS({2})", exp, index, pos);

            FieldList f;
            Image mask;

            return GetMaskData(exp, index, pos, false, out f, out mask);
        }

        /// <summary>
        /// Resolves the mask index by position in GetMaskInfo, taking channel and field from that
        /// entry and Strip, Z and T from the request. The mask is found by name among the field's
        /// masks for that channel; if none matches, the reply carries no data. With rle, the bytes
        /// are PackBits-encoded into a buffer with 1024 bytes of slack and trimmed to the encoded
        /// length.
        /// </summary>
        internal static CQDistWrapper.MaskData GetMaskData(Int32 exp, Int32 index, CQDistWrapper.YZTCM pos, bool rle, out FieldList flist, out Image img)
        {
            img = null;

            flist = FindFList(exp);

            CQDistWrapper.MaskInfo[] mlist = GetMaskInfo(flist);
            if (index < 0 || index >= mlist.Length)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Maskindex {0} is invalid - Expecting index between 0 and {1}", index, mlist.Length - 1));
            }

            CQDistWrapper.MaskInfo mi = mlist[index];

            pos = new CQDistWrapper.YZTCM(pos.Strip, pos.Z, pos.T, mi.Pos.C, mi.Pos.M);

            if (pos.M < 0 || pos.M >= flist.Fields.Count)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Multipoint index {0} is invalid - Expecting index between 0 and {1}", pos.M, flist.Fields.Count - 1));
            }

            Field fov = flist.Fields[pos.M];

            if (fov.RowBased)
            {
                if (pos.Strip < 0 || pos.Strip >= fov.BaseGrid.Height)
                {
                    throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Strip index {0} is invalid - Expecting index between 0 and {1}", pos.Strip, fov.BaseGrid.Height - 1));
                }
            }
            else if (pos.Strip != 0)
            {
                throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.BAD_ARGUMENTS, String.Format("Strip index {0} is invalid - Expecting index 0", pos.Strip));
            }

            CQDistWrapper.MaskData ret = new CQDistWrapper.MaskData(exp, index, pos);

            foreach (Image i in ImagingUtility.GetMasks(fov, pos.C))
            {
                if (i.Name == mi.Name)
                {
                    img = i;
                    break;
                }
            }

            byte[] data = null;
            if (img != null)
            {
                if (fov.RowBased)
                {
                    data = img.GetPixels(pos.Strip, pos.Z, pos.T, false);
                }
                else
                {
                    data = img.GetPixels(pos.Z, pos.T);
                }
            }

            if (data != null)
            {
                if (rle)
                {
                    byte[] ddata = new byte[data.Length + 1024];
                    int dlen = TiffPackBits.Encode(data, 0, data.Length, ddata, 0);

                    ret.Data = new byte[dlen];
                    Buffer.BlockCopy(ddata, 0, ret.Data, 0, dlen);
                }
                else
                {
                    ret.Data = data;
                }
            }

            Msg.Debug("CQDIST MaskData Created");

            return ret;
        }

        /// <summary>
        /// Tag requests are answered on the UI thread with a NOT_FOUND error every time.
        /// </summary>
        internal CQDistWrapper.TagData HandleCQDRequestTag(int exp, Int32 index)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                return (CQDistWrapper.TagData)MainForm.Instance.AppForm.Invoke((Func<CQDistWrapper.TagData>)
                    delegate
                    {
                        return HandleCQDRequestTag(exp, index);
                    }
                );
            }

            Msg.Debug("CQDIST TagData Requested  EXP({0}) INDEX({1})", exp, index);

            throw new CQDistWrapper.CQDistException(CQDistWrapper.CQDistError.NOT_FOUND);
        }
        #endregion // End CQDIST
    }
}
