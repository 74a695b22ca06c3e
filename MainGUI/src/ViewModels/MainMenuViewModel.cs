/*
 * Backs the main window's menu and toolbars by exposing the examination and analysis toolbars,
 * window-state flags, status messages and two bindable lists, the recent files and the open
 * frames. Setting ActiveChild picks the toolbar set of a RecognitionFrame or the shared default
 * set. It also moves the FormClosed and WindowStateChanged subscriptions from the old form to the
 * new one, so IsChildMaximized is re-announced when either fires. The default set is created in
 * the constructor but filled by InitDefaultToolbar. The recent list is rebuilt from Settings
 * whenever RecentFilesChanged fires, while forms enter the open-window list through AddForm and
 * leave it through RemoveForm.
 */
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.Collections.ObjectModel;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Each property setter raises its change notification only when the value actually differs, so
    /// assigning the current value is silent.
    /// </summary>
    public class MainMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Toolbar for examining.
        /// </summary>
        public ToolBarViewModel ExaminationToolBar
        {
            get { return examinationBar; }
            private set
            {
                if(examinationBar!=value)
                {
                    examinationBar=value;
                    OnPropertyChanged(ExaminationToolBarKey);
                }
            }
        }

        /// <summary>
        /// Toolbar for analysis.
        /// </summary>
        public ToolBarViewModel AnalysisToolBar
        {
            get { return analysisBar; }
            private set
            {
                if(analysisBar!=value)
                {
                    analysisBar=value;
                    OnPropertyChanged(AnalysisToolBarKey);
                }
            }
        }

        /// <summary>
        /// Computed from ActiveChild rather than stored, so it must be re-raised by hand: when
        /// ActiveChild changes, when a RecognitionFrame reports WindowStateChanged and when the
        /// child closes. A null child gives false.
        /// </summary>
        public bool IsChildMaximized
        {
            get
            { return ActiveChild != null && ActiveChild.WindowState == FormWindowState.Maximized; }
        }

        /// <summary>
        /// The active MDI child window.
        /// </summary>
        public Form ActiveChild
        {
            get { return activeChild; }
            set
            {
                // Old subscriptions are dropped before the field is replaced, because afterwards
                // the old form is no longer reachable through activeChild and its events would
                // keep calling into this view model.
                if(activeChild!=value)
                {
                    // Unsubscribe from old form.
                    if(activeChild != null)
                    {
                        activeChild.FormClosed -= activeChild_FormClosed;

                        if(activeChild is RecognitionFrame)
                            ((RecognitionFrame)activeChild).WindowStateChanged -= MainMenuViewModel_WindowStateChanged;
                    }

                    activeChild=value;

                    // Only a form whose exact type is RecognitionFrame supplies its own toolbar
                    // set; any other form, a subclass of it, or null falls back to defaultToolBar.
                    if(activeChild != null && activeChild.GetType() == typeof(RecognitionFrame))
                    {
                        setupToolbars( ((RecognitionFrame)activeChild).ToolBarViewModel );
                    }
                    else
                    {
                        setupToolbars(defaultToolBar);
                    }

                    // Subscribe to new form.
                    if(activeChild != null)
                    {
                        activeChild.FormClosed += activeChild_FormClosed;

                        if(activeChild is RecognitionFrame)
                            ((RecognitionFrame)activeChild).WindowStateChanged += MainMenuViewModel_WindowStateChanged;
                    }

                    // Both names are raised because IsChildMaximized depends on the new child's
                    // WindowState.
                    OnPropertyChanged(ActiveChildKey, IsChildMaximizedKey);
                }
            }
        }

        public bool IsUnrestricted
        {
            get
            { return isUnrestricted; }
            set
            {
                if(isUnrestricted!=value)
                {
                    isUnrestricted=value;
                    OnPropertyChanged(IsUnrestrictedKey);
                }
            }
        }

        /// <summary>
        /// Starts true and afterwards tracks the inverse of Settings.IsBioCTViewer only through the
        /// constructor's handler, so until that event fires it may not match the setting.
        /// </summary>
        private bool isImageViewMode = true;
        public bool IsImageViewMode
        {
            get { return isImageViewMode; }
            set
            {
                if(isImageViewMode != value)
                {
                    isImageViewMode = value;
                    OnPropertyChanged(IsImageViewModeKey);
                }
            }
        }

        private bool areMdiControlsVisible = true;
        public bool AreMdiControlsVisible
        {
            get { return areMdiControlsVisible; }
            set
            {
                if(areMdiControlsVisible != value)
                {
                    areMdiControlsVisible = value;
                    OnPropertyChanged(AreMdiControlsVisibleKey);
                }
            }
        }

        /// <summary>
        /// Read-only wrappers over the private collections; they reflect every Add, Remove and
        /// Clear made by updateRecentItems, AddForm and RemoveForm, while binders cannot modify
        /// them.
        /// </summary>
        public ReadOnlyObservableCollection<RecentItemViewModel> RecentItems
        { get { return readonlyRecentItems; } }

        public ReadOnlyObservableCollection<FrameViewModel> OpenWindows
        { get { return readonlyOpenWindows; } }

        private string applicationMessage = string.Empty;
        public string ApplicationMessage
        {
            get { return applicationMessage; }
            set
            {
                if(applicationMessage!=value)
                {
                    applicationMessage=value;
                    OnPropertyChanged(ApplicationMessageKey);
                }
            }
        }

        private string bioStationMessage = string.Empty;
        public string BioStationMessage
        {
            get { return bioStationMessage; }
            set
            {
                if(bioStationMessage != value)
                {
                    bioStationMessage = value;
                    OnPropertyChanged(BioStationMessageKey);
                }
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if(isVisible!=value)
                {
                    isVisible=value;
                    OnPropertyChanged(IsVisibleKey);
                }
            }
        }

        private bool isBioCTVisible;
        public bool IsBioCTVisible
        {
            get { return isBioCTVisible; }
            set
            {
                if(isBioCTVisible!=value)
                {
                    isBioCTVisible=value;
                    OnPropertyChanged(IsBioCTVisibleKey);
                }
            }
        }

        private bool isBioCTon;
        public bool IsBioCTOn
        {
            get
            { return isBioCTon; }
            set
            {
                if(isBioCTon!=value)
                {
                    isBioCTon=value;
                    OnPropertyChanged(IsBioCTOnKey);
                }
            }
        }

        private bool isIncrementalModeVisible;
        public bool IsIncrementalModeVisible
        {
            get
            { return isIncrementalModeVisible; }
            set
            {
                if(isIncrementalModeVisible!=value)
                {
                    isIncrementalModeVisible=value;
                    OnPropertyChanged(IsIncrementalModeVisibleKey);
                }
            }
        }

        private bool isIncrementalModeOn;
        public bool IsIncrementalModeOn
        {
            get
            { return isIncrementalModeOn; }
            set
            {
                if(isIncrementalModeOn!=value)
                {
                    isIncrementalModeOn=value;
                    OnPropertyChanged(IsIncrementalModeOnKey);
                }
            }
        }


        public MainMenuViewModel()
        {
            // defaultToolBar is created here but left unfilled; ExaminationToolBar and
            // AnalysisToolBar stay null until InitDefaultToolbar or the ActiveChild setter calls
            // setupToolbars.
            defaultToolBar = ToolBarSetViewModel.GetDefaultViewModel();
            IsUnrestricted=Settings.IsSupportLicensed;   // Hide toolbars if user has not been validated.

            // The read-only wrappers are built once over these instances, so the inner collections
            // must be cleared and refilled, never replaced.
            recentItems=new ObservableCollection<RecentItemViewModel>();
            readonlyRecentItems = new ReadOnlyObservableCollection<RecentItemViewModel>(recentItems);
            openWindows=new ObservableCollection<FrameViewModel>();
            readonlyOpenWindows = new ReadOnlyObservableCollection<FrameViewModel>(openWindows);
            // Fills the recent list now, since the handler below only reacts to later changes.
            updateRecentItems();

            Settings.RecentFilesChanged    -= (s, e) => { updateRecentItems(); };
            Settings.IsBioCTViewerChanged  -= (s, e) => { AreMdiControlsVisible = !Settings.IsBioCTViewer;
                                                          IsImageViewMode   = !Settings.IsBioCTViewer; };

            // A change of the BioCT viewer setting sets both flags to its inverse, e.g.
            // IsBioCTViewer true makes AreMdiControlsVisible and IsImageViewMode false.
            Settings.RecentFilesChanged    += (s, e) => { updateRecentItems(); };
            Settings.IsBioCTViewerChanged  += (s, e) => { AreMdiControlsVisible = !Settings.IsBioCTViewer;
                                                          IsImageViewMode = !Settings.IsBioCTViewer; };
        }

        /// <summary>
        /// Sets up the default toolbar for the case that there is no active frame.
        /// Frames with their own toolbars will overwrite any settings this sets on their closing.
        /// </summary>
        [Spec(72)]
        public void InitDefaultToolbar()
        {
            // The pointer tool is added before ModuleManager registers module items into the same
            // set, so the enable and visibility passes below reach both the pointer tool and the
            // module items.
            ToolViewModel pointerToolVM = new ToolViewModel(
                new PointerTool(),
                UIItemID.PointerTool,
                Properties.Resources.PointingToolIcon,
                UIItemEnabledState.AllViewModes,
                false
                );
            pointerToolVM.Name="Pointer Tool";
            defaultToolBar.GetBar(UIItemID.ExaminationToolBar).Add(pointerToolVM);

            ModuleManager.Instance.RegisterToolBarItems(defaultToolBar);

            // Disable all, then enable only pointer.
            defaultToolBar.SetEnabled(false);

            // Only items whose IDs appear in RecognitionFrame's examination or analysis ID lists
            // are made visible here; other items keep whatever visibility they already had.
            defaultToolBar.OnAll(item => { item.IsVisible=true; }, RecognitionFrame.GetExaminationItemIDs());
            defaultToolBar.OnAll(item => { item.IsVisible = true; }, RecognitionFrame.GetAnalysisItemIDs());

            // If no frame was active yet, the bars become the default ones here; if they already
            // are, the setters see the same instances and raise nothing.
            setupToolbars(defaultToolBar);
        }

        /// <summary>
        /// Takes the two bars from the given set; each property setter notifies only when its bar
        /// instance differs from the current one.
        /// </summary>
        private void setupToolbars(ToolBarSetViewModel toolbars)
        {
            ExaminationToolBar  = toolbars.GetBar(UIItemID.ExaminationToolBar);
            AnalysisToolBar     = toolbars.GetBar(UIItemID.AnalysisToolBar);
        }

        /// <summary>
        /// Raised by the active RecognitionFrame's WindowStateChanged; only IsChildMaximized needs
        /// re-evaluation.
        /// </summary>
        private void MainMenuViewModel_WindowStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(IsChildMaximizedKey);
        }

        /// <summary>
        /// On close the form stays in activeChild; only IsChildMaximized is re-announced, so
        /// bindings re-read the closed form's WindowState.
        /// </summary>
        private void activeChild_FormClosed(object sender, FormClosedEventArgs e)
        {
            OnPropertyChanged(IsChildMaximizedKey);
        }

        /// <summary>
        /// Rebuilds the list from scratch with 1-based positions, e.g. the third stored path
        /// becomes item 3 and is labelled "_3".
        /// </summary>
        private void updateRecentItems()
        {
            recentItems.Clear();
            for (int i = 0; i < Settings.RecentFiles.Length; i++)
            {
                recentItems.Add(new RecentItemViewModel(Settings.RecentFiles[i], i + 1));
            }
        }

        /// <summary>
        /// A visible form is listed at once, while a hidden one waits for VisibleChanged. Removing
        /// the handler before adding it keeps a form that is added repeatedly while hidden from
        /// holding more than one subscription.
        /// </summary>
        public void AddForm(Form form)
        {
            if (form.Visible)
            {
                openWindows.Add(new FrameViewModel(form));
            }
            else
            {
                form.VisibleChanged -= form_VisibleChanged;
                form.VisibleChanged += form_VisibleChanged;
            }
        }

        /// <summary>
        /// Detaches itself first, then re-enters AddForm, which lists the form if it is now visible
        /// or subscribes again if the change left it hidden.
        /// </summary>
        private void form_VisibleChanged(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            form.VisibleChanged -= form_VisibleChanged;
            this.AddForm(form);
        }

        /// <summary>
        /// If no entry wraps the form, FirstOrDefault yields null and Remove finds nothing, so the
        /// list is left unchanged.
        /// </summary>
        public void RemoveForm(Form form)
        {
            openWindows.Remove(openWindows.FirstOrDefault(vm => vm.Frame == form));
        }

        public const string ExaminationToolBarKey = "ExaminationToolBar";
        public const string AnalysisToolBarKey = "AnalysisToolBar";
        public const string MaximizedMdiChildKey = "MaximizedMdiChild";
        public const string ActiveChildKey = "ActiveChild";
        public const string IsChildMaximizedKey = "IsChildMaximized";
        public const string IsUnrestrictedKey = "IsUnrestricted";
        public const string IsImageViewModeKey = "IsImageViewMode";
        public const string ApplicationMessageKey = "ApplicationMessage";
        public const string BioStationMessageKey = "BioStationMessage";
        public const string IsVisibleKey = "IsVisible";
        public const string IsBioCTVisibleKey = "IsBioCTVisible";
        public const string IsBioCTOnKey = "IsBioCTOn";
        public const string IsIncrementalModeVisibleKey = "IsIncrementalModeVisible";
        public const string IsIncrementalModeOnKey = "IsIncrementalModeOn";
        public const string BioCTMessageKey = "BioCTMessage";
        public const string AreMdiControlsVisibleKey = "AreMdiControlsVisible";

        private ToolBarViewModel examinationBar;
        private ToolBarViewModel analysisBar;
        private Form activeChild;      // for reference.
        private ToolBarSetViewModel defaultToolBar;   // Default toolbars
        private bool isUnrestricted;   // For reference by action view models.
        private ObservableCollection<RecentItemViewModel> recentItems;
        private ReadOnlyObservableCollection<RecentItemViewModel> readonlyRecentItems;
        private ObservableCollection<FrameViewModel> openWindows;
        private ReadOnlyObservableCollection<FrameViewModel> readonlyOpenWindows;
    }

    /// <summary>
    /// Describes one recent path for the menu with a numbered label, an icon chosen by extension or
    /// directory test, and a command that reopens the path through MainForm.
    /// </summary>
    public class RecentItemViewModel
    {
        public System.Windows.Media.Imaging.BitmapSource Icon { get; private set; }

        public string FilePath { get; private set; }

        public string DisplayPath { get; private set; }

        public bool IsDirectory { get; private set; }

        public RelayCommand OpenCommand { get; private set; }

        public RecentItemViewModel(string path, int index)
        {
            this.FilePath = path;
            string indexString = string.Empty;
            // Labels 1 to 9 get "_" before the digit and 10 gets "1_0", e.g. index 4 yields "_4 :
            // name". Indexes above 10 get no prefix, giving " : name".
            if (index < 10)
                indexString = "_" + index;
            else if (index == 10)
                indexString = "1_0";

            this.DisplayPath = string.Format("{0} : {1}", indexString, System.IO.Path.GetFileName(path));

            // The set is rebuilt from KnownExtensions on each construction and uses the default
            // string comparer, so lookups are case-sensitive.
            var know = new HashSet<string>(DravoNia.Utility.ImageFormatUtil.KnownExtensions);

            // GetExtension keeps the leading dot, e.g. "scan.tif" gives ".tif", and the dot is
            // stripped to "tif" before lookup. A path with no extension yields an empty string.
            var ext = System.IO.Path.GetExtension(path).Replace(".", "");

            // The extension test comes before the directory test, so a directory whose name ends
            // in a known extension gets the image icon and IsDirectory stays false.
            if (know.Contains(ext))
            {
                this.Icon = imageIcon;
            }
            else if (System.IO.Directory.Exists(path))
            {
                IsDirectory = true;
                this.Icon = directoryIcon;
            }
            else
            {
                this.Icon = genericIcon;
            }

            this.OpenCommand = new RelayCommand(Open);
        }

        public void Open()
        {
            MainForm.Instance.LoadPaths(null, this.FilePath);
        }

        /// <summary>
        /// Shared by all items; each icon is converted once from its resource image when the class
        /// is first used.
        /// </summary>
        private static readonly System.Windows.Media.Imaging.BitmapSource imageIcon = ValbeVio.Presentation.Support.WPFUtil.CreateBitmapSource(ValbeVio.MainGUI.Properties.Resources.FOVIcon);
        private static readonly System.Windows.Media.Imaging.BitmapSource directoryIcon = ValbeVio.Presentation.Support.WPFUtil.CreateBitmapSource(ValbeVio.MainGUI.Properties.Resources.IconFolderOpen);
        private static readonly System.Windows.Media.Imaging.BitmapSource genericIcon = ValbeVio.Presentation.Support.WPFUtil.CreateBitmapSource(ValbeVio.MainGUI.Properties.Resources.GenericData1);
    }

    public class FrameViewModel : DravoNia.Utility.ViewModelBase
    {
        /// <summary>
        /// Property Title can be used instead. 
        /// Use Frame only for close and active calls.
        /// </summary>
		public Form Frame { get; private set; }

        public string Title
        {
            // A RecognitionFrame supplies its own Title and any other form its Text. The value is
            // read on every get, and this class raises no change notification for it.
            get { return (Frame is RecognitionFrame) ? ((RecognitionFrame)Frame).Title : Frame.Text; }
        }

        public FrameViewModel(Form frame)
        {
            this.Frame = frame;
        }
    }
}
