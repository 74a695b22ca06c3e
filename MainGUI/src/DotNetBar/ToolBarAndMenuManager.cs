/*
 * Drives the enabled state and click handling of the main form's DotNetBar menus and toolbars from
 * a naming rule carried in each item's Name. A name is split on '#': the first part is the base
 * name, "Enable:flag" and "Handle:flag" parts are parsed into DNBItemNameData, and words such as
 * Toggle, Ignore or OptionGroup mark behaviour. UpdateItems sets Enabled by asking modules,
 * through reflection, for a parameterless bool method named "Enable" plus the base name. Click
 * routes a click to modules' OnMenuItemSelection or raises this class's events. Initialize must
 * succeed before most members are used, because it fills the bar fields and the default-menu
 * snapshot.
 */
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.DotNetBar
{
    public sealed class ToolBarAndMenuManager : IToolBarAndMenuManager
    {
        /// <summary>
        /// One logger shared by every instance; errors about malformed item names and debug traces
        /// of unknown flags go through it.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("ToolBarAndMenuManager");
        private static ToolBarAndMenuManager instance = null;
        /// <summary>
        /// Bar and item names that callers pass to the lookup methods; lookups reduce both sides to
        /// base names, so a constant matches an item whose name only adds '#' parts to it.
        /// </summary>
        public const string EXAMINATION_TOOLBAR = "ExaminationToolBar";
        public const string ANALYSIS_TOOLBAR = "AnalysisToolBar";
        public const string MEASUREMENT_TOOLBAR = "MeasurementToolBar";
        public const string TRACKING_TOOLBAR = "TrackingToolBar";
        public const string ENHANCEMENT_TOOLBAR = "EnhancementToolBar";
        /// <summary>
        /// To select region(s) that fit some threshold.
        /// </summary>
        public const string TOGGLE_THRESHOLD = "ToggleThreshold";
        /// <summary>
        /// To save current selected region(s) into segmentMask.
        /// </summary>
        public const string SAVE_THRESHOLD = "ThresholdToSegMask";
        public const string MODIFY_FRAMES = "ModifyFrames";
        public const string MIP_PROJECTION = "MipProjection";
        public const string MASK_EDIT_TOOL = "MaskEditTool";
        public const string IMAGE_ALIGNMENT = "ImageAlignment";
        public const string MASK_LAYERS = "RELayersMasks";
        public const string CHANNEL_LAYERS = "RELayersChannels";
        /// <summary>
        /// To select whether the mask is visible or invisible.
        /// </summary>
        public const string MASK_SELECTOR = "ToggleOverlay";
        public const string METADATA_DISPLAY = "ToggleMetadata";
        public const string SCALE_DISPLAY = "ToggleScale";
        public const string TOGGLE_OBJECT_BOUNDARY = "ToggleAllObjectBoundary";
        public const string MASK_DISPLAY_OPTIONS = "OpenMaskDisplayOptions";
        public const string GATE = "Gate";
        public const string GATE_BY_RULES = "GateByRules";
        public const string SHOW_LABELING = "ShowLabeling";
        public const string TRACK_EDITING_TOOL = "TrackEditor";
        public const string TRACK_DISPLAY_OPTIONS = "OpenTrackDisplayOptions";
        public const string MEASUREMENT_TOOL = "MeasurementTool";
        public const string ZOOM_LEVEL_MENU = "ImageZoomSubMenu";
        public const string ENHANCEMENT_MODULE = "ToggleEnhancement";
        public const string ENHANCEMENT_TOOL = "ToggleEnhancementTool";
        public const string ANNOTATIONS_TOOL = "AnnotationTool";
        private const char ITEM_NAME_PART_DELIMETER = '#';
        private const char ITEM_NAME_FLAG_DELIMETER = ':';
        /// <summary>
        /// Top-level main-menu items as they were when Initialize ran; IsDefaultMenu and
        /// GetDefaultMenu search this list, not the live bar.
        /// </summary>
        private List<BaseItem> defaultMenus = new List<BaseItem>();
        private Dictionary<string, BaseItem> savedMenus = new Dictionary<string, BaseItem>();
        /// <summary>
        /// Subitem count of each default menu at Initialize, keyed by item name; RestoreDefaultMenu
        /// starts its search for merged groups at this index.
        /// </summary>
        private Dictionary<string, int> defaultSubItemCounts = new Dictionary<string, int>();
        private ModuleManager moduleManager;
        private DotNetBarManager mainBarManager;
        private Bar mainMenuBar;
        private Bar frameMenuBar;
        private Timer flashingTimer = new Timer();
        private List<ButtonItem> flashingItems = new List<ButtonItem>();
        /// <summary>
        /// Set by Click after the combo-box swap, so for a combo box it holds the selected entry
        /// rather than the combo itself.
        /// </summary>
        private BaseItem lastClickedItem;

        /// <summary>
        /// Returns the instance most recently constructed; it stays null until the constructor has
        /// run once.
        /// </summary>
        public static ToolBarAndMenuManager Instance
        {
            get
            {
                return ToolBarAndMenuManager.instance;
            }
        }

        public List<BaseItem> DefaultMenus
        {
            get
            {
                return this.defaultMenus;
            }
        }

        public Bar MainMenuBar
        {
            get
            {
                return this.mainMenuBar;
            }
        }

        public Bar FrameMenuBar
        {
            get
            {
                return this.frameMenuBar;
            }
        }

        public DotNetBarManager MainBarManager
        {
            get
            {
                return this.mainBarManager;
            }
        }

        /// <summary>
        /// The setter stores nothing itself: it performs Click(value, false), which records the
        /// item only when it is non-null, enabled, not marked Ignore and its name parses.
        /// </summary>
        public BaseItem LastClickedItem
        {
            get
            {
                return this.lastClickedItem;
            }
            set
            {
                this.Click(value, false);
            }
        }

        /// <summary>
        /// Looked up by the exact item name, not by base name, so an item whose name carries extra
        /// '#' parts is not found here.
        /// </summary>
        public BaseItem DataMenu
        {
            get
            {
                return this.mainMenuBar.Items["DataMenu"];
            }
        }

        public BaseItem AutomationMenu
        {
            get
            {
                return this.mainMenuBar.Items["AutomationMenu"];
            }
        }

        /// <summary>
        /// Raised by Click once for each handle part flagged global, with the clicked item as
        /// sender and null arguments.
        /// </summary>
        public event EventHandler GlobalItemClicked;

        /// <summary>
        /// Raised after a toggle button was flipped and its copies synced; the sender is the
        /// toolbar copy when one exists.
        /// </summary>
        public event EventHandler ToggleItemClicked;

        /// <summary>
        /// Raised by every SetItemCheckedState call with a non-null item, whether or not the
        /// checked state actually changed.
        /// </summary>
        public event EventHandler ToggleItemCheckChanged;

        /// <summary>
        /// Raised by SetItemGroupEnabled once per item touched, children before their parent.
        /// </summary>
        public event EventHandler ItemEnabledChanged;

        public event EventHandler FloatToTopItemClicked;

        /// <summary>
        /// Raised only when a toggle item that is also an OptionGroup item ends a click in the
        /// checked state.
        /// </summary>
        public event EventHandler OptionGroupItemClicked;

        /// <summary>
        /// Raised after every module named in a SpecifiedModule handle part has received
        /// OnPopupContainerLoad.
        /// </summary>
        public event EventHandler PopupContainerLoad;

        public event EventHandler PopupContainerUnload;

        /// <summary>
        /// Raised only when no module named in the item's handle parts took the popup; see
        /// HandlePopupShowing.
        /// </summary>
        public event EventHandler PopupShowing;

        /// <summary>
        /// Each construction replaces the static instance, so the last object built is the one
        /// Instance returns.
        /// </summary>
        public ToolBarAndMenuManager()
        {
            ToolBarAndMenuManager.instance = this;
        }

        /// <summary>
        /// Wires this manager to MainForm and ModuleManager; returns false with a logged error when
        /// the module manager, the form's bar manager or the "MenuBar" bar is missing, leaving the
        /// remaining fields unset.
        /// </summary>
        internal bool Initialize()
        {
            this.moduleManager = ModuleManager.Instance;
            if (this.moduleManager == null)
            {
                ToolBarAndMenuManager.Msg.Error("Got null ModuleManager.", new object[0]);
                return false;
            }
            if (MainForm.Instance == null || MainForm.Instance.BarManager == null)
            {
                ToolBarAndMenuManager.Msg.Error("Got null BarManager from MainForm.", new object[0]);
                return false;
            }
            this.mainBarManager = MainForm.Instance.BarManager;
            this.RegisterBarManager(this.mainBarManager);
            // From here on every item click anywhere in the main bar manager passes through
            // HandleItemClick and then Click.
            this.mainBarManager.ItemClick += new EventHandler(this.HandleItemClick);
            this.mainMenuBar = MainForm.Instance.Bars["MenuBar"];
            if (this.mainMenuBar == null)
            {
                ToolBarAndMenuManager.Msg.Error("Got null MainMenuBar from mainBarManager.", new object[0]);
                return false;
            }
            this.frameMenuBar = MainForm.Instance.Bars["FrameMenuBar"];
            // The frame menu bar starts hidden; AddFrameMenu hides it again on each call.
            this.frameMenuBar.Visible = false;
            // Snapshot taken before modules merge items into the menus, so the recorded subitem
            // counts are the original lengths RestoreDefaultMenu trims back to.
            foreach (BaseItem baseItem in this.mainMenuBar.Items)
            {
                this.defaultMenus.Add(baseItem);
                this.savedMenus[baseItem.Name] = baseItem;
                this.defaultSubItemCounts[baseItem.Name] = baseItem.SubItems.Count;
            }
            // Ticks every 500 ms once started; the handler alternates the hover look of flashing
            // items each tick.
            this.flashingTimer.Interval = 500;
            this.flashingTimer.Tick += new EventHandler(this.HandleFlashingTimerTick);
            MainForm.Instance.MdiChildActivate += new EventHandler(this.HandleMdiFormActivate);
            // Called once by hand with null arguments so the menus reflect the current MDI child
            // immediately; the handler uses neither argument.
            this.HandleMdiFormActivate(null, null);
            return true;
        }

        /// <summary>
        /// Recomputes the enabled state of the menu's subitems only, not of the menu item itself;
        /// UpdateItems recurses into enabled submenus.
        /// </summary>
        public void UpdateMenu(BaseItem menu, bool dataSpecificItemsOnly)
        {
            this.UpdateItems(menu.SubItems, dataSpecificItemsOnly);
        }

        /// <summary>
        /// Each item's enable parts are alternatives tried in order, and the first that leaves the
        /// item enabled ends the search. Each branch asks a different source: any module, the owner
        /// of the selected object, owners of named types, named modules, or the selected object's
        /// type. An item whose name fails to parse is logged and keeps its previous Enabled value.
        /// </summary>
        public void UpdateItems(SubItemsCollection items, bool dataSpecificItemsOnly)
        {
            bool unfinished;
            string baseItemName;
            DNBItemNameData[] enablePart;
            DNBItemNameData[] handlePart;
            // Computed once per pass; items whose first enable part is not flagged Always are
            // switched off when the active MDI child is not a RecognitionFrame.
            bool frameActive = MainForm.Instance.ActiveMdiChild is RecognitionFrame;
            foreach (BaseItem baseItem in items)
            {
                if (!this.GetItemNameParts(baseItem.Name, out unfinished, out baseItemName, out enablePart, out handlePart))
                    ToolBarAndMenuManager.Msg.Error("Item name {0} is malformed; failed to get item name parts.  Ignored.", new object[1]
                    {
            baseItem.Name
                    });
                else if (enablePart == null)
                {
                    ToolBarAndMenuManager.Msg.Error("Item name {0} is malformed; failed to get enable data.  Ignored.", new object[1]
                    {
            baseItem.Name
                    });
                }
                else
                {
                    // The value an item gets when an enable test succeeds: true, unless the name
                    // ends in "#Unfinished" and GlobalInfo.SHOW_UNFINISHED is off, in which case
                    // every success still yields false.
                    bool enabled = !unfinished || GlobalInfo.SHOW_UNFINISHED;
                    baseItem.Enabled = enabled;
                    foreach (DNBItemNameData dnbItemNameData in enablePart)
                    {
                        // Global: every loaded module is asked in turn and the first whose Enable
                        // method returns true wins. Unlike the branches below, Enabled is not
                        // cleared first, so when no module has the method or all return false the
                        // item keeps the value set just above.
                        if (dnbItemNameData.IsGlobalItem)
                        {
                            // The base name keeps any unrecognized '#' parts, so for a name
                            // "Crop#Extra#Enable:flag" the method searched for is
                            // "EnableCrop#Extra", while "Crop#Enable:flag" gives "EnableCrop".
                            string name = "Enable" + baseItemName;
                            // Non-public methods are included so modules may keep their Enable
                            // methods private; the method is invoked with no arguments and its
                            // result is cast to bool.
                            BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                            foreach (ISVModule svModule in ModuleManager.Instance.Modules)
                            {
                                MethodInfo method = svModule.GetType().GetMethod(name, bindingAttr);
                                if (!(method == null) && (bool)method.Invoke(svModule, null))
                                {
                                    baseItem.Enabled = enabled;
                                    break;
                                }
                            }
                        }
                        else if (dnbItemNameData.IsSelectedDataOwnerItem)
                        {
                            // No selection in the active tree view disables the item and moves on
                            // to the next enable part.
                            if (MainForm.Instance.SVCellObjectExplorer.GetSelectedObjectOfActiveTreeView() == null)
                            {
                                baseItem.Enabled = false;
                                continue;
                            }
                            IModel selectedObjectOfActiveTreeView = MainForm.Instance.SVCellObjectExplorer.GetSelectedObjectOfActiveTreeView();
                            // The owner module is chosen by the runtime type of the selected
                            // object.
                            ISVModule owner = ObjectManager.Instance.GetOwner(selectedObjectOfActiveTreeView.GetType());
                            if (owner == null)
                            {
                                ToolBarAndMenuManager.Msg.Error("Selected object is non-null, but selected object's owner is null.", new object[0]);
                                // This return ends the whole pass, so later items in the same
                                // collection keep their previous Enabled values.
                                return;
                            }
                            baseItem.Enabled = false;
                            string name = "Enable" + baseItemName;
                            BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                            MethodInfo method = owner.GetType().GetMethod(name, bindingAttr);
                            // A missing Enable method or a false result leaves the item disabled
                            // and tries the next enable part; a true result ends the search for
                            // this item.
                            if (!(method != null) || !(bool)method.Invoke(owner, null))
                                continue;
                            baseItem.Enabled = enabled;
                            break;
                        }
                        else if (dnbItemNameData.IsSpecifiedDataOwnerItem)
                        {
                            // DataTypes holds type names here; each is resolved to a type, its
                            // owner module is asked, and the first owner answering true enables
                            // the item.
                            baseItem.Enabled = false;
                            string name = "Enable" + baseItemName;
                            foreach (string typeString in dnbItemNameData.DataTypes)
                            {
                                // The type is resolved the same way as on the click path. If it
                                // cannot be found, GetOwner is called with null.
                                ISVModule owner = ObjectManager.Instance.GetOwner(TypeUtil.FindType(typeString, false));
                                if (owner == null)
                                    ToolBarAndMenuManager.Msg.Debug("Unable to find owner module of {0} type.", new object[1]
                                    {
                    typeString
                                    });
                                else
                                {
                                    BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                                    MethodInfo method = owner.GetType().GetMethod(name, bindingAttr);
                                    if (!(method == null) && (bool)method.Invoke(owner, null))
                                    {
                                        baseItem.Enabled = enabled;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (dnbItemNameData.IsSpecifiedModuleItem)
                        {
                            // DataTypes holds module class names here; the first module whose
                            // Enable method returns true enables the item.
                            baseItem.Enabled = false;
                            string name = "Enable" + baseItemName;
                            foreach (string className in dnbItemNameData.DataTypes)
                            {
                                ISVModule module = ModuleManager.Instance.GetModuleByClassName(className);
                                // An unknown class name ends the whole pass, not just this item,
                                // so later siblings are left as they were.
                                if (module == null)
                                    return;
                                BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                                MethodInfo method = module.GetType().GetMethod(name, bindingAttr);
                                if (!(method == null) && (bool)method.Invoke(module, null))
                                {
                                    baseItem.Enabled = enabled;
                                    break;
                                }
                            }
                        }
                        else if (dnbItemNameData.IsDataSelectedItem)
                        {
                            // DataSelected: the item is enabled when something is selected and its
                            // runtime type's short Name, without namespace, equals one of
                            // DataTypes; a first entry of "*" accepts any selection.
                            IModel selectedObjectOfActiveTreeView = MainForm.Instance.SVCellObjectExplorer.GetSelectedObjectOfActiveTreeView();
                            if (selectedObjectOfActiveTreeView == null)
                            {
                                baseItem.Enabled = false;
                                continue;
                            }
                            if (dnbItemNameData.DataTypes[0] == "*")
                            {
                                baseItem.Enabled = enabled;
                                continue;
                            }
                            // Enabled is not cleared before this loop, so a selection of a
                            // non-listed type leaves the value set by the earlier steps.
                            foreach (string typeString in dnbItemNameData.DataTypes)
                            {
                                if (selectedObjectOfActiveTreeView.GetType().Name == typeString)
                                {
                                    baseItem.Enabled = enabled;
                                    break;
                                }
                            }
                        }
                        else
                            ToolBarAndMenuManager.Msg.Debug("Unknown enabling method: {0}", new object[1]
                            {
                dnbItemNameData.Flag
                            });
                        // Stops at the first enable part that left the item enabled; later parts
                        // can only run while the item is still disabled.
                        if (baseItem.Enabled)
                            break;
                    }
                    // Only the first enable part's Always flag counts; for instance a name whose
                    // second part is flagged Always is still tied to frameActive.
                    if (!enablePart[0].IsAlwaysItem)
                        baseItem.Enabled &= frameActive;
                    // Only enabled parents are descended into, so children of a disabled submenu
                    // keep whatever state they had from an earlier pass.
                    if (baseItem.SubItems.Count > 0 && baseItem.Enabled)
                        this.UpdateMenu(baseItem, dataSpecificItemsOnly);
                }
            }
        }

        /// <summary>
        /// A frame menu with the same name is removed before the new one is added, so re-adding a
        /// menu moves it to the end; returns false only before Initialize set the frame bar.
        /// </summary>
        public bool AddFrameMenu(BaseItem menu)
        {
            if (this.frameMenuBar == null)
                return false;
            this.frameMenuBar.Visible = false;
            if (this.frameMenuBar.Items.Contains(menu.Name))
                this.frameMenuBar.Items.Remove(menu.Name);
            this.frameMenuBar.Items.Add(menu);
            return true;
        }

        /// <summary>
        /// Compares full names exactly, unlike GetDefaultMenu, which compares base names.
        /// </summary>
        public bool IsDefaultMenu(BaseItem item)
        {
            if (item == null)
                return false;
            foreach (BaseItem baseItem in this.defaultMenus)
            {
                if (item.Name == baseItem.Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the menu's subitems to the main-menu item with exactly the same name and marks
        /// the first appended item BeginGroup; that separator is what RestoreDefaultMenu later
        /// looks for when cutting merged items off. An empty menu returns true and changes nothing.
        /// </summary>
        public bool MergeWithDefaultMenu(BaseItem menu)
        {
            BaseItem baseItem = this.mainMenuBar.Items[menu.Name];
            if (baseItem == null)
                return false;
            if (menu.SubItems.Count > 0)
            {
                menu.SubItems[0].BeginGroup = true;
                foreach (BaseItem subItem in (BaseCollection)menu.SubItems)
                    baseItem.SubItems.Add(subItem);
            }
            return true;
        }

        /// <summary>
        /// Swaps in the new menu at the same position, so menu order in the bar is kept; returns
        /// false when no item has that exact name.
        /// </summary>
        public bool ReplaceDefaultMenu(BaseItem menu)
        {
            int index = this.mainMenuBar.Items.IndexOf(menu.Name);
            if (index < 0)
                return false;
            this.mainMenuBar.Items.Remove(index);
            this.mainMenuBar.Items.Insert(index, menu);
            return true;
        }

        /// <summary>
        /// Cuts away merged subitems, starting at the first BeginGroup item at or after the default
        /// subitem count; when no such item exists nothing is removed.
        /// </summary>
        public bool RestoreDefaultMenu(string menuName)
        {
            BaseItem baseItem = this.mainMenuBar.Items[menuName];
            if (baseItem == null)
                return false;
            int index;
            int defaultCount;
            // A menu added after Initialize has no recorded count, so the search starts at index 0
            // and everything from its first separator on is removed.
            if (!this.defaultSubItemCounts.TryGetValue(baseItem.Name, out defaultCount))
                defaultCount = 0;
            // Everything from the first BeginGroup subitem past the menu's default items onward is
            // removed, so the default menu's own group separators are kept.
            for (index = defaultCount; index < baseItem.SubItems.Count && !baseItem.SubItems[index].BeginGroup; ++index)
                ;
            // Example: a menu had 5 default subitems and a merge added 3 with the first marked
            // BeginGroup, giving 8; the search stops at index 5, and items are removed there until
            // the count is back to 5.
            while (baseItem.SubItems.Count > index)
                baseItem.SubItems.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The requested name is reduced to its base name first, so "Data#Enable:flag" finds an
        /// item named "Data#Handle:flag"; this comparison is case-sensitive, unlike GetBar and
        /// GetBarItem.
        /// </summary>
        public BaseItem GetMainMenu(string menuName)
        {
            string itemBaseName = this.GetItemBaseName(menuName);
            foreach (BaseItem baseItem in (BaseCollection)this.mainMenuBar.Items)
            {
                if (this.GetItemBaseName(baseItem) == itemBaseName)
                    return baseItem;
            }
            return null;
        }

        public BaseItem GetFrameMenu(string menuName)
        {
            string itemBaseName = this.GetItemBaseName(menuName);
            foreach (BaseItem baseItem in (BaseCollection)this.frameMenuBar.Items)
            {
                if (this.GetItemBaseName(baseItem) == itemBaseName)
                    return baseItem;
            }
            return null;
        }

        public BaseItem GetDefaultMenu(string menuName)
        {
            string itemBaseName = this.GetItemBaseName(menuName);
            foreach (BaseItem baseItem in this.defaultMenus)
            {
                if (this.GetItemBaseName(baseItem) == itemBaseName)
                    return baseItem;
            }
            return null;
        }

        /// <summary>
        /// Searches the '#' parts after the base name for the first one equal to modifier, ignoring
        /// case, or starting with modifier plus ':'. data keeps the part's original case; it is an
        /// empty array when nothing matches and the method returns false.
        /// </summary>
        public bool GetItemModifierData(string name, string modifier, out string[] data)
        {
            data = new string[0];
            modifier = modifier.ToLower();
            string[] parts = name.Split(new char[1] { '#' });
            for (int index = 0; index < parts.Length; ++index)
            {
                string lowerPart = parts[index].ToLower();
                if (index != 0 && (lowerPart.Equals(modifier) || lowerPart.StartsWith(modifier + ":")))
                {
                    // The returned data includes the modifier word itself as element 0, because
                    // the whole matched part is split. A part matches when its text equals the
                    // modifier or is the modifier followed by ":"-data.
                    data = parts[index].Split(new char[1] { ':' });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses an item name: the first '#' part is the base name, a last part equal to
        /// "unfinished" sets the flag, and parts starting "enable" or "handle" must read
        /// action:flag with a flag DNBItemNameData.Parse accepts. Ignore, Flashing, Toggle,
        /// FloatToTop and any part starting OptionGroup are dropped, ignoring case, and every other
        /// part is appended back to the base name with '#'. Returns false on the first malformed
        /// action part, leaving the out values partly set.
        /// </summary>
        public bool GetItemNameParts(string name, out bool unfinished, out string baseItemName, out DNBItemNameData[] enablePart, out DNBItemNameData[] handlePart)
        {
            baseItemName = "";
            List<DNBItemNameData> enableList = new List<DNBItemNameData>();
            List<DNBItemNameData> handleList = new List<DNBItemNameData>();
            string[] parts = name.Split(new char[1] { '#' });
            // Defaults so callers can index element 0 of either array without a null check when
            // the name has no enable or handle part.
            enablePart = new DNBItemNameData[1]
      {
        DNBItemNameData.Default
      };
            handlePart = new DNBItemNameData[1]
            {
        DNBItemNameData.Default
            };
            unfinished = false;
            for (int index = 0; index < parts.Length; ++index)
            {
                string lower = parts[index].ToLower();
                if (index == 0)
                    baseItemName = parts[index];
                else if (index == parts.Length - 1 && lower == "unfinished")
                    unfinished = true;
                else if (lower.StartsWith("handle") || lower.StartsWith("enable"))
                {
                    // Only the text between the first and second ':' reaches Parse; anything after
                    // a second ':' is not used here.
                    string[] actionAndFlag = parts[index].Split(new char[1]
          {
            ':'
                    });
                    if (actionAndFlag.Length < 2)
                    {
                        ToolBarAndMenuManager.Msg.Error("Malformed item name: {0}.  Must have at least action type and flag.", new object[1]
                        {
              name
                        });
                        return false;
                    }
                    DNBItemNameData dnbItemNameData = DNBItemNameData.Parse(actionAndFlag[1]);
                    if (dnbItemNameData == null)
                    {
                        ToolBarAndMenuManager.Msg.Error("Malformed item name: {0}.  Invalid data part: {1}.", new object[2]
                        {
              name,
              actionAndFlag[1]
                        });
                        return false;
                    }
                    // The action is checked exactly after the prefix test, so a part such as
                    // "Enabled:flag" passes the prefix test but fails here as an invalid action
                    // type.
                    string action = actionAndFlag[0].ToLower();
                    if (action == "enable")
                        enableList.Add(dnbItemNameData);
                    else if (action == "handle")
                        handleList.Add(dnbItemNameData);
                    else
                    {
                        ToolBarAndMenuManager.Msg.Error("Malformed item name: {0}.  Invalid action type: {1}.", new object[2]
                        {
              name,
              action
                        });
                        return false;
                    }
                }
                else if (!(lower == "ignore") && !(lower == "flashing") && (!lower.StartsWith("optiongroup") && !(lower == "toggle")) && !(lower == "floattotop"))
                {
                    baseItemName = baseItemName + "#" + parts[index];
                }
            }
            if (enableList.Count > 0)
                enablePart = enableList.ToArray();
            if (handleList.Count > 0)
                handlePart = handleList.ToArray();
            return true;
        }

        public string GetItemBaseName(BaseItem item)
        {
            return this.GetItemBaseName(item.Name);
        }

        /// <summary>
        /// Returns null when the name fails to parse; otherwise the base name, which may still
        /// contain '#' for unrecognized parts.
        /// </summary>
        public string GetItemBaseName(string itemName)
        {
            string baseItemName;
            bool unfinished;
            DNBItemNameData[] enablePart;
            DNBItemNameData[] handlePart;
            if (!this.GetItemNameParts(itemName, out unfinished, out baseItemName, out enablePart, out handlePart))
                return null;
            return baseItemName;
        }

        public DNBItemNameData[] GetEnablePart(BaseItem item)
        {
            return this.GetEnablePart(item.Name);
        }

        /// <summary>
        /// Null only when the name fails to parse; otherwise at least one element,
        /// DNBItemNameData.Default when the name has no enable part.
        /// </summary>
        public DNBItemNameData[] GetEnablePart(string itemName)
        {
            string baseItemName;
            bool unfinished;
            DNBItemNameData[] enablePart;
            DNBItemNameData[] handlePart;
            if (!this.GetItemNameParts(itemName, out unfinished, out baseItemName, out enablePart, out handlePart))
                return null;
            return enablePart;
        }

        public DNBItemNameData[] GetHandlePart(BaseItem item)
        {
            return this.GetHandlePart(item.Name);
        }

        /// <summary>
        /// Null only when the name fails to parse; otherwise at least one element,
        /// DNBItemNameData.Default when the name has no handle part.
        /// </summary>
        public DNBItemNameData[] GetHandlePart(string itemName)
        {
            string baseItemName;
            bool unfinished;
            DNBItemNameData[] enablePart;
            DNBItemNameData[] handlePart;
            if (!this.GetItemNameParts(itemName, out unfinished, out baseItemName, out enablePart, out handlePart))
                return null;
            return handlePart;
        }

        public string GetItemOptionGroup(ButtonItem item)
        {
            string[] data = null;
            // data[0] is the modifier word itself; the group name, when present, follows it.
            if (!this.GetItemModifierData(item.Name, "OptionGroup", out data) || ArrayUtil.IsNullOrEmpty((Array)data))
                return null;
            // Example: "View#Toggle#OptionGroup:Zoom" gives data {"OptionGroup", "Zoom"} and
            // returns "Zoom"; a bare "#OptionGroup" part gives {"OptionGroup"} and returns
            // "OptionGroup".
            return data.Length > 1 ? data[1] : data[0];
        }

        public bool IsIgnoreItem(BaseItem item)
        {
            return item != null && this.IsIgnoreItem(item.Name);
        }

        /// <summary>
        /// A case-sensitive substring test, so it also matches a part like "#IgnoreMe" and misses
        /// "#ignore", while GetItemNameParts drops the part ignoring case and only when it equals
        /// "ignore".
        /// </summary>
        public bool IsIgnoreItem(string itemName)
        {
            return itemName != null && itemName.Contains("#Ignore");
        }

        public bool IsToggleItem(BaseItem item)
        {
            return item != null && this.IsToggleItem(item.Name);
        }

        public bool IsToggleItem(string itemName)
        {
            // Case-sensitive substring: "#ToggleThreshold" in a name would count as a toggle
            // marker, and "#toggle" would not.
            return itemName != null && itemName.Contains("#Toggle");
        }

        public bool IsFlashingItem(BaseItem item)
        {
            return item != null && this.IsFlashingItem(item.Name);
        }

        public bool IsFlashingItem(string itemName)
        {
            return itemName != null && itemName.Contains("#Flashing");
        }

        public bool IsFloatToTopItem(BaseItem item)
        {
            return item != null && this.IsFloatToTopItem(item.Name);
        }

        public bool IsFloatToTopItem(string itemName)
        {
            return itemName != null && itemName.Contains("#FloatToTop");
        }

        public bool IsOptionGroupItem(BaseItem item)
        {
            return item != null && this.IsOptionGroupItem(item.Name);
        }

        public bool IsOptionGroupItem(string itemName)
        {
            // Matches both a bare "#OptionGroup" part and "#OptionGroup:name", because only the
            // prefix is tested.
            return itemName != null && itemName.Contains("#OptionGroup");
        }

        /// <summary>
        /// Climbs while the parent has the same runtime type, so a ButtonItem nested in ButtonItems
        /// rises to the topmost ButtonItem and stops below a parent of another type; a null item
        /// returns null.
        /// </summary>
        public BaseItem FindRootBaseItem(BaseItem item)
        {
            while (item != null && item.Parent != null && item.GetType() == item.Parent.GetType())
                item = item.Parent;
            return item;
        }

        /// <summary>
        /// Null when the root item is null or its container is not a WinForms Control.
        /// </summary>
        public Form FindContainerForm(BaseItem item)
        {
            item = this.FindRootBaseItem(item);
            if (item != null && item.ContainerControl is Control)
                return ((Control)item.ContainerControl).FindForm();
            return null;
        }

        public ButtonItem SetItemCheckedState(string item, bool isChecked, bool floatToTop = false)
        {
            // The lookup order is toolbars, then the main menu bar, then the active MDI child's
            // bars; a match that is not a ButtonItem falls through to the next source.
            return this.SetItemCheckedState(this.GetToolBarItem(item) as ButtonItem ?? this.GetMenuBarItem(item) as ButtonItem ?? this.GetActiveContainerItem(item) as ButtonItem, isChecked, floatToTop);
        }

        /// <summary>
        /// Set one button item's state, and sync up other same type wahen move to first.
        /// </summary>
        public ButtonItem SetItemCheckedState(ButtonItem item, bool isChecked, bool floatToTop = false)
        {
            if (item == null)
                return null;
            // All three copies are looked up by base name before any change, so the loop below
            // works on that fixed set even if a float-to-top rename happens during it.
            ButtonItem menuCopy = this.GetMenuBarItem(item.Name) as ButtonItem;
            ButtonItem toolBarCopy = this.GetToolBarItem(item.Name) as ButtonItem;
            ButtonItem frameCopy = this.GetActiveContainerItem(item.Name) as ButtonItem;
            List<ButtonItem> buttonItemList = new List<ButtonItem>();
            if (menuCopy != null)
                buttonItemList.Add(menuCopy);
            if (toolBarCopy != null)
                buttonItemList.Add(toolBarCopy);
            if (frameCopy != null)
                buttonItemList.Add(frameCopy);
            // The passed item is added only if the lookups did not already return it, so no copy
            // is set twice.
            if (!buttonItemList.Contains(item))
                buttonItemList.Add(item);
            foreach (ButtonItem copy in buttonItemList)
            {
                // For a float-to-top child inside a float-to-top parent, the parent takes the
                // child's image, icon, name, text, tooltip and final checked state, so the
                // dropdown head shows the last chosen entry. The child itself is not checked on
                // this path. Because lookups visit an item before its subitems, later name lookups
                // find the renamed parent first.
                if (floatToTop && isChecked && this.IsFloatToTopItem(copy) && this.IsFloatToTopItem(copy.Parent))
                {
                    ButtonItem parentItem = copy.Parent as ButtonItem;
                    parentItem.Image = copy.Image;
                    parentItem.Icon = copy.Icon;
                    parentItem.Name = copy.Name;
                    parentItem.Text = copy.Text;
                    parentItem.Tooltip = copy.Tooltip;
                    parentItem.Checked = copy.Checked;
                    parentItem.Checked = isChecked;
                }
                else
                {
                    copy.Checked = isChecked;
                }
            }
            // The toolbar copy, when present, becomes both the return value and the event sender,
            // so listeners see the same object whichever copy was clicked.
            item = toolBarCopy ?? item;

            if (this.ToggleItemCheckChanged != null)
                this.ToggleItemCheckChanged(item, null);
            return item;
        }

        public void Click(string baseName, bool forceClick = false)
        {
            // Resolves the name through GetBarItem, so toolbars are searched before the menu bar
            // and the active frame.
            this.Click(this.GetBarItem(baseName), forceClick);
        }

        /// <summary>
        /// forceClick skips only the enabled and Ignore checks; the name must still parse for
        /// anything to happen.
        /// </summary>
        public void Click(BaseItem item, bool forceClick = false)
        {
            if (item == null || !forceClick && (!item.Enabled || this.IsIgnoreItem(item)))
                return;

            DNBItemNameData[] itempartsEnablePart = this.GetEnablePart(item);
            DNBItemNameData[] itemPartsHandlePart = this.GetHandlePart(item);

            // GetHandlePart returns null only when the name fails to parse, so an item with
            // subitems and a parsable name goes on to normal click handling below.
            if (item.SubItems.Count > 0 && !(item is ComboBoxItem) && itemPartsHandlePart == null)
            {
                if (itempartsEnablePart == null || itempartsEnablePart[0] == null)
                    return;
                if (!item.IsContainer && !itempartsEnablePart[0].IsIgnoredItem)
                    this.UpdateMenu(item, false);

                return;
            }

            // A combo box is replaced by its selected entry, so the checked-state sync,
            // lastClickedItem and the handle parts below all use the entry's name.
            if (item is ComboBoxItem)
            {
                ComboBoxItem comboBoxItem = item as ComboBoxItem;
                item = comboBoxItem.Items[comboBoxItem.SelectedIndex] as BaseItem;
            }

            if (itemPartsHandlePart == null)
                return;
            this.lastClickedItem = item;
            if (item is ButtonItem)
            {
                ButtonItem buttonItem = (ButtonItem)item;
                bool isToggle = this.IsToggleItem(buttonItem);
                // Toggle items flip their checked state; other buttons keep it, but every copy is
                // still synced and ToggleItemCheckChanged still fires.
                bool isChecked = isToggle ? !buttonItem.Checked : buttonItem.Checked;
                ButtonItem syncedItem = this.SetItemCheckedState(buttonItem, isChecked, true);
                // Events fire in this order: float-to-top, then option group (only when the toggle
                // ended checked), then toggle, each with the synced copy as sender.
                if (this.IsFloatToTopItem(syncedItem))
                    this.OnFloatToTopItemClicked(syncedItem);
                if (isToggle)
                {
                    if (syncedItem.Checked && this.IsOptionGroupItem(syncedItem))
                        this.OnOptionGroupItemClicked(syncedItem);
                    this.OnToggleItemClicked(syncedItem);
                }
            }

            // Re-read because item may now be the combo entry, whose handle parts are the ones
            // acted on.
            itemPartsHandlePart = this.GetHandlePart(item);
            // Every handle part runs, so one click can raise GlobalItemClicked and also notify
            // several modules; unknown flags are only logged.
            foreach (DNBItemNameData itemNameData in itemPartsHandlePart)
            {
                if (itemNameData.IsGlobalItem)
                {
                    if (this.GlobalItemClicked != null)
                        this.GlobalItemClicked(item, null);
                }
                else if (itemNameData.IsSpecifiedDataOwnerItem)
                {
                    // Each listed type is resolved and its owner module notified; types without an
                    // owner are skipped silently.
                    foreach (string typeString in itemNameData.DataTypes)
                    {
                        ISVModule owner = ObjectManager.Instance.GetOwner(TypeUtil.FindType(typeString, false));
                        if (owner != null)
                            owner.OnMenuItemSelection(item);
                    }
                }
                else if (itemNameData.IsSpecifiedModuleItem)
                {
                    foreach (string className in itemNameData.DataTypes)
                    {
                        ISVModule moduleByClassName = ModuleManager.Instance.GetModuleByClassName(className);
                        if (moduleByClassName != null)
                            moduleByClassName.OnMenuItemSelection(item);
                    }
                }
                else if (itemNameData.IsSelectedDataOwnerItem)
                {
                    // The owner is found from the runtime type of the object selected in the
                    // active tree view.
                    IModel selectedObjectOfActiveTreeView = MainForm.Instance.SVCellObjectExplorer.GetSelectedObjectOfActiveTreeView();
                    ISVModule owner = ObjectManager.Instance.GetOwner(selectedObjectOfActiveTreeView.GetType());
                    if (owner != null)
                        owner.OnMenuItemSelection(item);
                }
                else
                    ToolBarAndMenuManager.Msg.Debug("Unknown handling method: {0}", new object[1]
                    {
            itemNameData.Flag
                    });
            }
        }

        public void AddContextMenu(BaseItem menu)
        {
            this.mainBarManager.ContextMenus.Add(menu);
        }

        /// <summary>
        /// Looks up by exact context-menu name; null when the manager has no menu of that name.
        /// </summary>
        public BaseItem GetContextMenu(string menuName)
        {
            if (!this.mainBarManager.ContextMenus.Contains(menuName))
                return null;
            BaseItem contextMenu = this.mainBarManager.ContextMenus[menuName];
            return contextMenu;
        }

        /// <summary>
        /// Only a ButtonItem context menu can be shown; its subitems' enabled state is refreshed
        /// first, then it is registered as a popup and opened at the current screen cursor
        /// position.
        /// </summary>
        public void ShowContextMenu(string menuName)
        {
            if (!this.mainBarManager.ContextMenus.Contains(menuName))
                return;
            ButtonItem buttonItem = this.mainBarManager.ContextMenus[menuName] as ButtonItem;
            if (buttonItem == null)
                return;
            this.UpdateMenu(buttonItem, false);
            this.mainBarManager.RegisterPopup((PopupItem)buttonItem);
            ((PopupItem)buttonItem).PopupMenu(Control.MousePosition);
        }

        /// <summary>
        /// An existing toolbar with the same name takes the new bar's items, the first marked
        /// BeginGroup to start a new group. Otherwise a new Bar is added to the manager, takes the
        /// incoming bar's Definition, and is docked 10 pixels further along than the last bar. In
        /// both paths the last statement sets Visible from MainForm.ShowMainToolBar, so that
        /// setting decides the final visibility.
        /// </summary>
        public Bar AddToolBar(Bar bar)
        {
            Bar mainToolBar = this.mainBarManager.Bars[bar.Name];
            if (mainToolBar != null && mainToolBar.LayoutType == eLayoutType.Toolbar)
            {
                if (bar.Items.Count > 0)
                {
                    BaseItem[] items = new BaseItem[bar.Items.Count];
                    bar.Items.CopyTo(items, 0);
                    items[0].BeginGroup = true;
                    mainToolBar.Items.AddRange(items);
                }
            }
            else
            {
                // Read before the new bar is added, so lastBar is the previous last bar, not the
                // one being created.
                Bar lastBar = this.mainBarManager.Bars.Count > 0 ? this.mainBarManager.Bars[this.mainBarManager.Bars.Count - 1] : (Bar)null;
                mainToolBar = new Bar();
                this.mainBarManager.Bars.Add(mainToolBar);
                try
                {
                    mainToolBar.Definition = bar.Definition;
                    if (lastBar != null)
                        mainToolBar.DockOffset = lastBar.DockOffset + 10;
                    if (mainToolBar.DockLine == 0)
                        mainToolBar.DockLine = 1;
                    DNBItemNameData[] enablePart = this.GetEnablePart(mainToolBar.Name);
                    if (enablePart != null && enablePart[0].IsGlobalItem)
                        mainToolBar.Visible = true;
                }
                catch (Exception ex)
                {
                    ToolBarAndMenuManager.Msg.ErrorWithData(ex.Message, ex);
                }
            }
            mainToolBar.Visible = MainForm.Instance.ShowMainToolBar;
            return mainToolBar;
        }

        /// <summary>
        /// Case-insensitive base-name match; the first bar in manager order wins.
        /// </summary>
        public Bar GetBar(string baseName)
        {
            foreach (Bar bar in (BaseCollection)this.mainBarManager.Bars)
            {
                if (this.GetItemBaseName(bar.Name).ToUpper().Equals(baseName.ToUpper()))
                    return bar;
            }
            return null;
        }

        /// <summary>
        /// Depth-first search that tests an item before its subitems, comparing base names without
        /// regard to case.
        /// </summary>
        public BaseItem GetBarItem(BaseItem baseItem, string itemName)
        {
            if (this.GetItemBaseName(baseItem.Name).ToUpper().Equals(this.GetItemBaseName(itemName).ToUpper()))
                return baseItem;
            if (baseItem.SubItems != null)
            {
                foreach (BaseItem baseItem1 in baseItem.SubItems)
                {
                    BaseItem barItem = this.GetBarItem(baseItem1, itemName);
                    if (barItem != null)
                        return barItem;
                }
            }
            return null;
        }

        public BaseItem GetMenuBarItem(string itemName)
        {
            return this.GetBarItem(this.mainMenuBar, itemName);
        }

        /// <summary>
        /// Falls back from Image, to Icon converted to a new bitmap on each call, to the manager's
        /// image list entry at ImageIndex when that index is in range; otherwise null.
        /// </summary>
        public Image GetMenuBarItemImage(string itemName)
        {
            ButtonItem buttonItem = this.GetBarItem(this.mainMenuBar, itemName) as ButtonItem;
            if (buttonItem == null)
                return null;
            if (buttonItem.Image != null)
                return buttonItem.Image;
            if (buttonItem.Icon != null)
                return buttonItem.Icon.ToBitmap();
            if (this.mainBarManager.Images != null && buttonItem.ImageIndex >= 0 && buttonItem.ImageIndex < this.mainBarManager.Images.Images.Count)
                return this.mainBarManager.Images.Images[buttonItem.ImageIndex];
            return null;
        }

        /// <summary>
        /// Draws a 12 by 12 filled square with a one-pixel black border as the item's image; an
        /// empty color leaves the image unchanged.
        /// </summary>
        public static void CreateColorIcon(ButtonItem item, Color color)
        {
            if (color.IsEmpty)
                return;
            int width = 12;
            Bitmap bitmap = new Bitmap(width, width);
            using (Graphics graphics = Graphics.FromImage((Image)bitmap))
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    using (Pen pen = new Pen(System.Drawing.Color.Black))
                    {
                        graphics.FillRectangle((Brush)brush, 0, 0, width, width);
                        // The outline is drawn with size width minus 1 because a drawn rectangle
                        // covers one pixel past its size, so 11 keeps the border inside the
                        // 12-pixel bitmap.
                        graphics.DrawRectangle(pen, 0, 0, width - 1, width - 1);
                    }
                }
            }
            item.Image = (Image)bitmap;
        }

        /// <summary>
        /// Only bars that are not menu bars and use toolbar layout are searched, in manager order.
        /// </summary>
        public BaseItem GetToolBarItem(string itemName)
        {
            if (this.mainBarManager == null || this.mainBarManager.Bars == null)
                return null;
            foreach (Bar bar in (BaseCollection)this.mainBarManager.Bars)
            {
                if (!bar.MenuBar && bar.LayoutType == eLayoutType.Toolbar)
                {
                    BaseItem barItem = this.GetBarItem(bar, itemName);
                    if (barItem != null)
                        return barItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the active MDI child's bars only when that child implements IBarContainer;
        /// otherwise null.
        /// </summary>
        public BaseItem GetActiveContainerItem(string itemName)
        {
            if (MainForm.Instance == null)
                return null;
            return this.GetBarItem((MainForm.Instance.ActiveMdiChild as IBarContainer), itemName);
        }

        public BaseItem GetBarItem(IBarContainer container, string itemName)
        {
            if (container == null)
                return null;
            return this.GetBarItem(container.Bars, itemName);
        }

        /// <summary>
        /// The shared lookup order used by Click(string) and GetToolBarToggleItemState: toolbars,
        /// main menu bar, active frame.
        /// </summary>
        public BaseItem GetBarItem(string itemName)
        {
            return this.GetToolBarItem(itemName) ?? this.GetMenuBarItem(itemName) ?? this.GetActiveContainerItem(itemName);
        }

        public BaseItem GetBarItem(Bar bar, string itemName)
        {
            if (bar == null)
                return null;
            // The item name is reduced to its base name once here before each top-level item's
            // subtree is searched.
            itemName = this.GetItemBaseName(itemName);
            foreach (BaseItem baseItem in (BaseCollection)bar.Items)
            {
                BaseItem barItem = this.GetBarItem(baseItem, itemName);
                if (barItem != null)
                    return barItem;
            }
            return null;
        }

        public BaseItem GetBarItem(Bars bars, string itemName)
        {
            if (bars == null)
                return null;
            return this.GetBarItem(bars, itemName, false);
        }

        /// <summary>
        /// When ignoreDisabledBars is true, bars whose Enabled is false are skipped.
        /// </summary>
        public BaseItem GetBarItem(Bars bars, string itemName, bool ignoreDisabledBars)
        {
            if (bars == null || itemName == null)
                return null;
            BaseItem baseItem = null;
            foreach (Bar bar in (BaseCollection)bars)
            {
                if (!ignoreDisabledBars || bar.Enabled)
                {
                    baseItem = this.GetBarItem(bar, itemName);
                    if (baseItem != null)
                        return baseItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the bar's top-level items, without recursion, and compares against
        /// itemName as given, so callers must pass a base name.
        /// </summary>
        public BaseItem GetBarItem(string barName, string itemName)
        {
            Bar bar = this.GetBar(barName);
            if (bar != null)
            {
                foreach (BaseItem baseItem in (BaseCollection)bar.Items)
                {
                    if (this.GetItemBaseName(baseItem.Name).ToUpper().Equals(itemName.ToUpper()))
                        return baseItem;
                }
            }
            return null;
        }

        public BaseItem GetMenuItem(BaseItem menu, string itemName)
        {
            return this.GetSubItem(menu, itemName);
        }

        public BaseItem GetMenuItem(string menuName, string itemName)
        {
            return this.GetSubItem(this.GetMainMenu(menuName), itemName);
        }

        /// <summary>
        /// Direct children only; subItemName is compared as given, ignoring case, against each
        /// child's base name.
        /// </summary>
        public BaseItem GetSubItem(BaseItem item, string subItemName)
        {
            if (item == null || subItemName == null)
                return null;
            foreach (BaseItem baseItem in (BaseCollection)item.SubItems)
            {
                if (this.GetItemBaseName(baseItem.Name).ToUpper().Equals(subItemName.ToUpper()))
                    return baseItem;
            }
            return null;
        }

        /// <summary>
        /// The result has one entry per requested name in the same order, with null for names not
        /// found; null when item is null.
        /// </summary>
        public BaseItem[] GetSubItems(BaseItem item, params string[] subItemNames)
        {
            if (item == null)
                return null;
            List<BaseItem> baseItemList = new List<BaseItem>(subItemNames.Length);
            foreach (string subItemName in subItemNames)
                baseItemList.Add(this.GetSubItem(item, subItemName));
            return baseItemList.ToArray();
        }

        /// <summary>
        /// Every subitem must be a ButtonItem, because the foreach casts each element; the first
        /// checked one is returned.
        /// </summary>
        public ButtonItem GetCheckedSubItem(BaseItem item)
        {
            foreach (ButtonItem buttonItem in (BaseCollection)item.SubItems)
            {
                if (buttonItem != null && buttonItem.Checked)
                    return buttonItem;
            }
            return null;
        }

        /// <summary>
        /// Clicks only when the checked state differs from the requested one, so handlers run and
        /// the toggle flips once; a disabled or Ignore item is left unchanged by Click.
        /// </summary>
        public void SetToolBarToggleItemState(string barName, string itemName, bool enabled)
        {
            ButtonItem buttonItem = this.GetBarItem(barName, itemName) as ButtonItem;
            if (buttonItem == null || buttonItem.Checked == enabled)
                return;
            this.Click(buttonItem, false);
        }

        public bool GetToolBarToggleItemState(string itemName)
        {
            ButtonItem buttonItem = this.GetBarItem(itemName) as ButtonItem;
            return buttonItem != null && buttonItem.Checked;
        }

        public bool GetToolBarToggleItemState(string barName, string itemName)
        {
            ButtonItem buttonItem = this.GetBarItem(barName, itemName) as ButtonItem;
            return buttonItem != null && buttonItem.Checked;
        }

        /// <summary>
        /// Routes this manager's popup events to modules; each call adds the handlers again, so
        /// registering one manager twice runs them twice.
        /// </summary>
        public void RegisterBarManager(DotNetBarManager barManager)
        {
            barManager.PopupContainerLoad += new EventHandler(this.HandlePopupContainerLoad);
            barManager.PopupContainerUnload += new EventHandler(this.HandlePopupContainerUnload);
            barManager.PopupShowing += new EventHandler(this.HandlePopupShowing);
        }

        /// <summary>
        /// Sums sizes along each item's own orientation: two horizontal items of 30 by 20 and 40 by
        /// 24 give a width of 70 and a height of 24. Returns false only for a null bar, with both
        /// sizes 0.
        /// </summary>
        public bool CalculateBarSize(Bar bar, bool visibleOnly, out int barWidth, out int barHeight)
        {
            barWidth = 0;
            barHeight = 0;
            if (bar == null)
                return false;
            foreach (BaseItem baseItem in (BaseCollection)bar.Items)
            {
                if (baseItem.Visible || !visibleOnly)
                {
                    if (baseItem.Orientation == eOrientation.Horizontal)
                    {
                        barWidth += baseItem.DisplayRectangle.Width;
                        barHeight = Math.Max(barHeight, baseItem.DisplayRectangle.Height);
                    }
                    else
                    {
                        barWidth = Math.Max(barWidth, baseItem.DisplayRectangle.Width);
                        barHeight += baseItem.DisplayRectangle.Height;
                    }
                }
            }
            return true;
        }

        public void PrintBars()
        {
            foreach (Bar bar in (BaseCollection)this.mainBarManager.Bars)
                ToolBarAndMenuManager.Msg.Debug("bar: {0} at {1},{2},{3} is {4},{5}", new object[6]
                {
          bar.Name,
          bar.DockedSite.Name,
          bar.DockLine,
          bar.DockOffset,
          ((Control) bar).Width,
          ((Control) bar).Height
                });
        }

        /// <summary>
        /// Copies the checked state of each top-level toggle button in the given bars onto the main
        /// toolbar item with the same base name; Checked is set directly, so no events fire.
        /// </summary>
        public void ReconcileToggleButtonsToFrame(Bars bars)
        {
            foreach (Bar bar in (BaseCollection)bars)
            {
                if (bar != null && bar.Items != null)
                {
                    foreach (BaseItem barItemBase in (BaseCollection)bar.Items)
                    {
                        ButtonItem button = barItemBase as ButtonItem;
                        if (button != null && this.IsToggleItem(button))
                        {
                            ButtonItem buttonItem = this.GetToolBarItem(button.Name) as ButtonItem;
                            if (buttonItem != null)
                                buttonItem.Checked = button.Checked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up through expanded ancestors and stops at the first one that is not expanded.
        /// </summary>
        public void CollapseItem(BaseItem item)
        {
            for (BaseItem baseItem = item; baseItem != null && baseItem.Expanded; baseItem = baseItem.Parent)
                baseItem.Expanded = false;
        }

        public void SetBarEnabled(string barName, bool enabled)
        {
            Bar bar = this.GetBar(barName);
            this.SetBarEnabled(bar, enabled);
        }

        /// <summary>
        /// Changes every item and descendant of the bar, not the bar's own Enabled property.
        /// </summary>
        public void SetBarEnabled(Bar bar, bool enabled)
        {
            if (bar == null)
                return;
            foreach (BaseItem baseItem in (BaseCollection)bar.Items)
                this.SetItemGroupEnabled(baseItem, enabled);
        }

        /// <summary>
        /// Children are set before their parent, and ItemEnabledChanged fires for every item in the
        /// subtree.
        /// </summary>
        public void SetItemGroupEnabled(BaseItem item, bool enabled)
        {
            if (item == null)
                return;
            foreach (BaseItem baseItem in (BaseCollection)item.SubItems)
                this.SetItemGroupEnabled(baseItem, enabled);
            item.Enabled = enabled;
            if (this.ItemEnabledChanged == null)
                return;
            this.ItemEnabledChanged(item, null);
        }

        public void SetItemGroupEnabled(string itemName, bool enabled)
        {
            // Same lookup order as SetItemCheckedState; only ButtonItem matches are used.
            this.SetItemGroupEnabled((BaseItem)(this.GetToolBarItem(itemName) as ButtonItem ?? this.GetMenuBarItem(itemName) as ButtonItem ?? this.GetActiveContainerItem(itemName) as ButtonItem), enabled);
        }

        private void OnToggleItemClicked(ButtonItem item)
        {
            // Copying the delegate to a local before the null test keeps a handler removed in
            // between from causing a null call.
            EventHandler eventHandler = this.ToggleItemClicked;
            if (eventHandler == null)
                return;
            eventHandler(item, EventArgs.Empty);
        }

        private void OnOptionGroupItemClicked(ButtonItem item)
        {
            EventHandler eventHandler = this.OptionGroupItemClicked;
            if (eventHandler == null)
                return;
            eventHandler(item, EventArgs.Empty);
        }

        private void OnFloatToTopItemClicked(ButtonItem item)
        {
            EventHandler eventHandler = this.FloatToTopItemClicked;
            if (eventHandler == null)
                return;
            eventHandler(item, EventArgs.Empty);
        }

        /// <summary>
        /// Exceptions from Click or from module handlers are logged at debug level and not passed
        /// back into the bar manager's event.
        /// </summary>
        private void HandleItemClick(object sender, EventArgs e)
        {
            try
            {
                this.Click(sender as BaseItem, false);
            }
            catch (Exception ex)
            {
                ToolBarAndMenuManager.Msg.Debug(ex);
            }
        }

        /// <summary>
        /// Notifies every module named in a SpecifiedModule handle part, then raises
        /// PopupContainerLoad; items whose sender is not a BaseItem are ignored.
        /// </summary>
        private void HandlePopupContainerLoad(object sender, EventArgs e)
        {
            BaseItem baseItem = sender as BaseItem;
            if (baseItem == null)
                return;
            this.GetEnablePart(baseItem);
            foreach (DNBItemNameData itemNameData in this.GetHandlePart(baseItem))
            {
                if (itemNameData.IsSpecifiedModuleItem)
                {
                    foreach (string className in itemNameData.DataTypes)
                    {
                        ISVModule moduleByClassName = ModuleManager.Instance.GetModuleByClassName(className);
                        if (moduleByClassName != null)
                            moduleByClassName.OnPopupContainerLoad(baseItem);
                    }
                }
            }
            EventHandler eventHandler = this.PopupContainerLoad;
            if (eventHandler == null)
                return;
            eventHandler(baseItem, EventArgs.Empty);
        }

        private void HandlePopupContainerUnload(object sender, EventArgs e)
        {
            BaseItem baseItem = sender as BaseItem;
            if (baseItem == null)
                return;
            this.GetEnablePart(baseItem);
            foreach (DNBItemNameData itemNameData in this.GetHandlePart(baseItem))
            {
                if (itemNameData.IsSpecifiedModuleItem)
                {
                    foreach (string className in itemNameData.DataTypes)
                    {
                        ISVModule moduleByClassName = ModuleManager.Instance.GetModuleByClassName(className);
                        if (moduleByClassName != null)
                            moduleByClassName.OnPopupContainerUnload(baseItem);
                    }
                }
            }
            EventHandler eventHandler = this.PopupContainerUnload;
            if (eventHandler == null)
                return;
            eventHandler(baseItem, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike load and unload, the first module found handles the popup and the method returns,
        /// so later modules and the PopupShowing event are skipped.
        /// </summary>
        private void HandlePopupShowing(object sender, EventArgs e)
        {
            BaseItem baseItem = sender as BaseItem;
            if (baseItem == null)
                return;
            this.GetEnablePart(baseItem);
            DNBItemNameData[] handlePart = this.GetHandlePart(baseItem);
            foreach (DNBItemNameData itemNameData in handlePart)
            {
                if (itemNameData.IsSpecifiedModuleItem)
                {
                    foreach (string className in itemNameData.DataTypes)
                    {
                        ISVModule moduleByClassName = ModuleManager.Instance.GetModuleByClassName(className);
                        if (moduleByClassName != null)
                        {
                            moduleByClassName.OnPopupShowing(baseItem);
                            return;
                        }
                    }
                }
            }
            EventHandler eventHandler = this.PopupShowing;
            if (eventHandler == null)
                return;
            eventHandler(baseItem, EventArgs.Empty);
        }

        /// <summary>
        /// Refreshes the subitems of every top-level main menu, then every item of the active
        /// RecognitionFrame's bars; frames being disposed or without bars are skipped.
        /// </summary>
        private void HandleMdiFormActivate(object sender, EventArgs e)
        {
            foreach (BaseItem baseItem in (BaseCollection)this.MainMenuBar.Items)
                this.UpdateMenu(baseItem, false);
            RecognitionFrame recognitionFrame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (recognitionFrame == null || recognitionFrame.Disposing || recognitionFrame.Bars == null)
                return;
            foreach (Bar bar in (BaseCollection)recognitionFrame.Bars)
                this.UpdateItems(bar.Items, false);
        }

        /// <summary>
        /// The timer's Tag holds the phase as the string "True" or "False". The phase flips for
        /// each qualifying item, not once per tick, so with two checked, enabled items one gets the
        /// hover look and the other loses it in the same tick.
        /// </summary>
        private void HandleFlashingTimerTick(object sender, EventArgs e)
        {
            foreach (ButtonItem buttonItem in this.flashingItems)
            {
                if (buttonItem != null && buttonItem.Checked && buttonItem.Enabled)
                {
                    if (this.flashingTimer.Tag.Equals(bool.TrueString))
                    {
                        buttonItem.InternalMouseEnter();
                        this.flashingTimer.Tag = bool.FalseString;
                    }
                    else
                    {
                        buttonItem.InternalMouseLeave();
                        this.flashingTimer.Tag = bool.TrueString;
                    }
                }
            }
        }
    }
}
