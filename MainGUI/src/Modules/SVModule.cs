/*
 * Base class for application modules that plug a designer form's menus, toolbars and dock windows
 * into shared singleton managers, and that route recipe application to the module owning each
 * recipe type. The constructor finds a DesignForm type by naming convention and registers its bars
 * and menus. It then reacts to selection and key events from the main form. Menu and popup events
 * reach handler methods found by reflection from the item's base name. Static helpers look up a
 * recipe's owner through ObjectManager, raise static events, and run the owner's Apply for each
 * field. The "Recipe Apply Range" tag on the recipe carries the range between these helpers, Apply
 * and EstimateProcessingTime.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

using DevComponents.DotNetBar;

using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Recipe.Interface;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.CADTools.Procedure.CADPointToPoint;

using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.MainGUI.Modules
{
	/// <summary>
	/// Contract the host uses to drive a module: lifecycle, registration of views and converters,
	/// menu callbacks, data loading and saving, and recipe application hooks.
	/// </summary>
	public interface ISVModule
	{
		string Name { get; }
		void AppLoaded();
		bool Close();
		bool LoadControl(DockContainerItem container);
		bool TopLevel { get; }
		List<string> ToolbarItemsToRemove { get; }
		List<string> ToolbarItemsToInclude { get; }
		string TreeViewIconsName { get; }
		List<IOperator> ExtractOps();
		List<IOperator> ExtractUserOps();
		void RegisterToolBars(ToolBarSetViewModel toolBarSet);
		void RegisterPropertyViewModels(PropertiesViewModelFactory factory);
		void RegisterPropertyViews(PropertiesViewSelector selector);
		void RegisterRecipeViewModels(IRecipeViewModelFactory viewModelFactory);
		void RegisterRecipeViews(RecipeViewFactory viewFactory);
		void RegisterConverters(RecipeConverter converter);
		void RegisterApplicators(IRecipeApplicator applicator);
		bool HandleCommandLineArg(string arg);
		IList GetPlugins(Type pluginType);
		List<RecognitionFrame.DynamicCornerControl> GetDynamicCornerControls(RecognitionFrame frame);
		IView GetObjectView(IModel m);
		IView GetObjectView(IModel m, Type viewType);
		bool CanGetObjectView(IModel m, Type viewType);
		string[] GetSaveFileExts(Type type);
		IModel LoadByOwner(string path, IJobController controller, out bool trustMeDontBother);
		bool SaveByOwner(IModel m, string path);
		bool IsBuildable(Type type);
		IModel BuildDefault(Type type);
		void OnMenuItemSelection(BaseItem item);
		void OnPopupContainerLoad(BaseItem item);
		void OnPopupContainerUnload(BaseItem item);
		void OnPopupShowing(BaseItem item);
		void OnBeforeApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e);
		void OnAfterApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e);
		void OnBeforeApplyRecipeToList(IRecipe recipe, Field[] inputs, CancelEventArgs e);
		bool PostApply(IRecipe recipe, Field[] inputs, RecipeApplyStatus recipeApplyStatus);
		bool OnAfterApplyRecipeList(IRecipe[] list, IRecipe currentRecipe, Field[] inputs);
		void Apply(IRecipe recipe, bool asyncMode, IJobController jobController, CancelEventArgs cea);
		void Apply(IRecipe recipe, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea);
	}

	/// <summary>
	/// Abstract module base whose virtual members default to doing nothing or to returning empty,
	/// false or null, so a subclass overrides only what it supports.
	/// </summary>
	public abstract class SVModule : ISVModule
	{
		/// <summary>
		/// One logger shared by every module instance, tagged "ModuleBase".
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("ModuleBase");

		/// <summary>
		/// Static events are shared by all modules, so a subscriber sees the notifications for
		/// every owner's recipes, not only one module's.
		/// </summary>
		public static event BeforeProcedureApplyHandler BeforeApplyProcedureToField = null;
		public static event EventHandler BeforeApplyRecipeToField = null;
		public static event EventHandler AfterApplyRecipeToField = null;
		public static event EventHandler BeforeApplyRecipeList = null;
		public static event EventHandler AfterApplyRecipeList = null;
		public static event EventHandler AfterApplyRecipeListToField = null;
		public static event EventHandler BeforeParallelApplyRecipeList = null;

		#region Properties

		public virtual string TreeViewIconsName { get { return "Brown"; } }
		/// <summary>
		/// Reads the Name property of ModuleAttribute on the concrete type. It falls back to the
		/// class name when the attribute is absent or Name is not a string, so an unattributed
		/// FooModule reports "FooModule".
		/// </summary>
		public virtual string Name
			{ get { return (TypeUtil.GetAttributeProperty(
				GetType(), typeof(ModuleAttribute), "Name", false, false)
				as string) ?? GetType().Name; } }

		/// <summary>
		/// True only when ModuleAttribute is present and its TopLevel property is true. The
		/// &amp;&amp; short-circuit keeps the bool cast from running when there is no attribute.
		/// </summary>
		public virtual bool TopLevel		{ get {
			return (TypeUtil.HasAttribute(GetType(), typeof(ModuleAttribute), false)) &&
				(bool)TypeUtil.GetAttributeProperty(GetType(), typeof(ModuleAttribute),
				"TopLevel", false, false); } }

		public DotNetBarDesignForm DesignForm { get { return designForm; } }
		/// <summary>
		/// Each get builds a new empty list, so a caller that changes the result does not affect
		/// later reads.
		/// </summary>
		public virtual List<string> ToolbarItemsToRemove
			{ get { return new List<string>(); } }

		public virtual List<string> ToolbarItemsToInclude
			{ get { return new List<string>(); } }

		#endregion

		/// <summary>
		/// Shared singletons cached by the constructor. Subclasses use them for menus, dock
		/// windows, object ownership and views.
		/// </summary>
		protected ToolBarAndMenuManager tbamm;
		protected DockableControlManager dcm;
		protected ObjectManager om;
		protected ViewManager vm;
		protected SVCellObjectExplorer oe;
		protected DotNetBarDesignForm designForm;

		#region Infrastructure

		/// <summary>
		/// The order matters. The design form must exist before the Register and Show steps,
		/// because they read designForm and do nothing when it is null. Initialize runs last, once
		/// all registration is done. MainForm.Instance must already exist, because its explorer and
		/// KeyDown event are used here.
		/// </summary>
		public SVModule()
		{
			InstantiateDesignForm();
			if (designForm != null)
			{
				designForm.LoadDefinition();
			}
			tbamm = ToolBarAndMenuManager.Instance;
			dcm = DockableControlManager.Instance;
			om = ObjectManager.Instance;
			vm = ViewManager.Instance;
			oe = MainForm.Instance.SVCellObjectExplorer;

			MainForm.Instance.SVCellObjectExplorer.SelectedTypeChanged += new EventHandler(OnSelectedTypeChanged);
			MainForm.Instance.KeyDown += new KeyEventHandler(HandleGlobalKeyDown);

			RegisterModule();
			RegisterTypes();
			// Only the converter hook gets a registry here; the other Register overloads that take
			// a factory are left for the host to call.
			RegisterConverters(ApplicationStateModel.RecipeConverter);
			RegisterContextMenus();
			RegisterDockableWindows();
			RegisterToolBars();

			// Menus are merged and shown only after the toolbars and dock windows are registered.
			ShowBars();

			tbamm.GlobalItemClicked += new EventHandler(HandleGlobalItemClicked);
			tbamm.ToggleItemClicked += new EventHandler(HandleGlobalItemClicked);
			Initialize();
		}

		/// <summary>
		/// Override in descendants to provide initialization (such as loading configuration)
		/// after infrastructure has been completed.
		/// </summary>
		protected virtual void Initialize() {}

		/// <summary>
		/// Override in descendants to perform tasks when the application is ready to start,
		/// such as initial manipulation of the Object Explorer or Design tabs.
		/// </summary>
		public virtual void AppLoaded() {}

		/// <summary>
		/// Adds this instance to ModuleManager; an override that skips the base call leaves the
		/// module unregistered.
		/// </summary>
		protected virtual void RegisterModule()
		{
			ModuleManager.Instance.RegisterModule(this);
		}

		protected virtual void RegisterTypes() {}
		protected virtual void RegisterOps() {}
		public virtual List<IOperator> ExtractOps() { return new List<IOperator>(); }
		public virtual List<IOperator> ExtractUserOps() { return new List<IOperator>(); }

		/// <summary>
		/// Passes each designer context menu to the toolbar manager; does nothing without a form or
		/// menus.
		/// </summary>
		protected virtual void RegisterContextMenus()
		{
			if ((designForm == null) || (designForm.ContextMenus == null))
			{
				return;
			}
			foreach (BaseItem item in designForm.ContextMenus)
			{
				tbamm.AddContextMenu(item);
			}
		}

		/// <summary>
		/// Registers only the designer bars laid out as dock containers. A failed registration is
		/// logged and the loop goes on with the remaining bars.
		/// </summary>
		protected virtual void RegisterDockableWindows()
		{
			if ((designForm == null) || (designForm.Bars == null))
			{
				return;
			}
			foreach (Bar bar in designForm.Bars)
			{
				if (bar.LayoutType == eLayoutType.DockContainer)
				{
					Bar b = dcm.AddControlWindow(this, bar);
					if (b == null)
					{
						Msg.Error("Unable to register DockableWindow bar named " + bar.Name);
					}
				}
			}
		}

		/// <summary>
		/// Registers the designer's non-menu toolbars that have at least one item. Bars whose name
		/// ends in "#Unfinished" are skipped unless SHOW_UNFINISHED is set. Under the CLQuant
		/// configuration every bar, including menus and dock containers, has its shortcuts stripped
		/// before this filter.
		/// </summary>
		protected virtual void RegisterToolBars()
		{
			if ((designForm == null) || (designForm.Bars == null))
			{
				return;
			}
			foreach (Bar bar in designForm.Bars)
			{
				if (GlobalInfo.ProductConfiguration == ProductConfig.CLQuant)
					RemoveBarShortcuts(bar);

				if (bar.LayoutType == eLayoutType.Toolbar && !bar.MenuBar && bar.Items.Count != 0)
				{
					if (bar.Name.EndsWith("#Unfinished") && !GlobalInfo.SHOW_UNFINISHED)
						continue;

					// Read once per bar, because each property get builds a new list.
					var toolbarItemsToRemove = this.ToolbarItemsToRemove;
					var toolbarItemsToInclude = this.ToolbarItemsToInclude;

					// Items are matched by base name. Removal is checked before inclusion, so a
					// name in both lists ends up visible: a visible item is hidden by the first
					// test, then shown again by the second.
					foreach (BaseItem item in bar.Items)
					{
						if (item.Visible && toolbarItemsToRemove.Contains(tbamm.GetItemBaseName(item.Name)))
							item.Visible = false;
						if (!item.Visible && toolbarItemsToInclude.Contains(tbamm.GetItemBaseName(item.Name)))
							item.Visible = true;
					}

					Bar b = tbamm.AddToolBar(bar);
					if (b == null)
					{
						Msg.Error("Unable to register toolbar named " + bar.Name);
					}
				}
			}
		}

		/// <summary>
		/// Strips the '&amp;' mnemonic markers from each top-level item and from its ButtonItem
		/// sub-items, and clears those sub-items' shortcuts. For example "&amp;Open" becomes
		/// "Open". Only one level of sub-items is visited, and shortcuts on top-level items are
		/// kept.
		/// </summary>
		public static void RemoveBarShortcuts(Bar menu)
		{
			foreach (BaseItem item in menu.Items)
			{
				item.Text = item.Text.Replace("&", "");
				foreach (BaseItem subItem in item.SubItems)
				{
					if (subItem is ButtonItem)
					{
						// Removes the first entry until none are left, rather than removing while
						// enumerating the same collection.
						while (subItem.Shortcuts.Count > 0)
						{
							subItem.Shortcuts.Remove(subItem.Shortcuts[0]);
						}
						subItem.Text = subItem.Text.Replace("&", "");
					}
				}
			}
		}

		/// <summary>
		/// Empty registration hooks. The host calls them with its registries, and a subclass
		/// overrides the ones it contributes to.
		/// </summary>
		public virtual void RegisterToolBars(ToolBarSetViewModel toolBarSet)
		{
		}

		public virtual void RegisterPropertyViewModels(PropertiesViewModelFactory factory)
		{
		}

		public virtual void RegisterPropertyViews(PropertiesViewSelector selector)
		{
		}

		public virtual void RegisterRecipeViewModels(IRecipeViewModelFactory viewModelFactory)
		{
		}

		public virtual void RegisterRecipeViews(RecipeViewFactory viewFactory)
		{
		}

		public virtual void RegisterConverters(RecipeConverter converter)
		{
		}

		public virtual void RegisterApplicators(IRecipeApplicator applicator)
		{
		}

		/// <summary>
		/// False tells the caller that this module did not handle the argument.
		/// </summary>
		public virtual bool HandleCommandLineArg(string arg)
		{
			return false;
		}

		/// <summary>
		/// An empty array serves as the empty IList when the module offers no plugins.
		/// </summary>
		public virtual IList GetPlugins(Type pluginType)
		{
			return new object[0];
		}

		public virtual List<RecognitionFrame.DynamicCornerControl> GetDynamicCornerControls(
			RecognitionFrame frame)
		{
			return new List<RecognitionFrame.DynamicCornerControl>();
		}

		protected virtual void HandleGlobalItemClicked(object sender, EventArgs e) {}

		/// <summary>
		/// Looks for a type named "&lt;module namespace&gt;.DesignForm" in the concrete module's
		/// assembly. For a module in namespace A.B that is A.B.DesignForm, created through its
		/// parameterless constructor. When the type is absent, designForm stays null and all
		/// designer-driven registration is skipped.
		/// </summary>
		protected virtual void InstantiateDesignForm()
		{
			Assembly asm = Assembly.GetAssembly(GetType());
			Type formType = asm.GetType(GetType().Namespace + ".DesignForm");
			if (formType != null)
			{
				designForm = (DotNetBarDesignForm)Activator.CreateInstance(formType);
			}
		}

		/// <summary>
		/// For each default menu, a module main-menu item with the same name is updated, the
		/// default is restored, and then the module's items are merged into it. Otherwise the
		/// default menu itself is updated. The flag limits updates to data-specific items.
		/// </summary>
		protected virtual void UpdateDefaultMenus(bool dataSpecificItemsOnly)
		{
			if (designForm == null)
			{
				return;
			}

			BaseItem menu;
			foreach (BaseItem defaultItem in tbamm.DefaultMenus)
			{
				if ((designForm.MainMenuBar != null) &&
					designForm.MainMenuBar.Items.Contains(defaultItem.Name))
				{
					menu = designForm.MainMenuBar.Items[defaultItem.Name];
					tbamm.UpdateMenu(menu, dataSpecificItemsOnly);
					tbamm.RestoreDefaultMenu(menu.Name);
					tbamm.MergeWithDefaultMenu(menu);
				}
				else
				{
					tbamm.UpdateMenu(defaultItem, dataSpecificItemsOnly);
				}
			}
		}

		protected virtual void UpdateModuleMenus(bool dataSpecificItemsOnly)
		{
			if ((designForm == null) || (designForm.MainMenuBar == null))
			{
				return;
			}

			// Iterates a copy of the items, so changes to the bar's collection during the loop do
			// not disturb the enumeration.
			ArrayList menus = new ArrayList(designForm.MainMenuBar.Items);
			DNBItemNameData[] subName;
			foreach (BaseItem menu in menus)
			{
				// A name that yields no enable data is logged and skipped. Default menus are left
				// to UpdateDefaultMenus, and the first part's IsIgnoredItem flag excludes a menu.
				subName = tbamm.GetEnablePart(menu.Name);
				if (subName == null)
				{
					Msg.Error("Malformed menu name {0}; failed to get enable data.",
					          menu.Name);
				}
				else
				{
					if (!tbamm.IsDefaultMenu(menu) && !subName[0].IsIgnoredItem)
					{
						tbamm.UpdateMenu(menu, dataSpecificItemsOnly);
					}
				}
			}
		}

		/// <summary>
		/// Adds each non-ignored frame menu from the designer; unlike the main-menu updates, it has
		/// no data-specific mode.
		/// </summary>
		protected virtual void UpdateFrameMenus()
		{
			if ((designForm == null) || (designForm.FrameMenuBar == null))
			{
				return;
			}

			ArrayList menus = new ArrayList(designForm.FrameMenuBar.Items);
			DNBItemNameData[] subName;
			foreach (BaseItem menu in menus)
			{
				subName = tbamm.GetEnablePart(menu.Name);
				if (subName == null)
				{
					Msg.Error("Malformed menu name {0}; failed to get enable data.",
					          menu.Name);
				}
				else
				{
					if (!subName[0].IsIgnoredItem)
					{
						tbamm.AddFrameMenu(menu);
					}
				}
			}
		}


		protected virtual void UpdateDataMenu(Type type)
		{
		}

		/// <summary>
		/// A full, not data-specific, update of default, module and frame menus, followed by a
		/// refresh of the main menu bar.
		/// </summary>
		protected virtual void ShowBars()
		{
			UpdateDefaultMenus(false);
			UpdateModuleMenus(false);
			UpdateFrameMenus();

			FormsUtil.Refresh(MainForm.Instance.MainMenuBar);
		}

		/// <summary>
		/// True lets the application close; an override returns false to veto.
		/// </summary>
		public virtual bool Close() { return true; }

		#endregion //Infrastructure

		#region Menu Event Callbacks

		/// <summary>
		/// Private bridge to the main form's KeyDown, so subclasses override OnGlobalKeyDown
		/// instead of subscribing themselves.
		/// </summary>
		private void HandleGlobalKeyDown(object sender, KeyEventArgs e)
		{
			OnGlobalKeyDown(e);
		}
		protected virtual void OnGlobalKeyDown(KeyEventArgs e) {}

		/// <summary>
		/// Ignores events that do not carry SelectedTypeChangedEventArgs. Every module refreshes
		/// only its data-specific menu items, and only the module that owns the newly selected type
		/// gets UpdateDataMenu.
		/// </summary>
		protected void OnSelectedTypeChanged(object sender, EventArgs e)
		{
			var args = e as SelectedTypeChangedEventArgs;
			if (null == args)
			{
				return;
			}

			UpdateDefaultMenus(true);
			UpdateModuleMenus(true);

			if (om.GetOwner(args.NewType) == this)
			{
				UpdateDataMenu(args.NewType);
			}
		}

		// Generic menu item event handler.
		public virtual void OnMenuItemSelection(BaseItem item)
		{
			string itemName = tbamm.GetItemBaseName(item);

			// Look for the callback function with the item name.
			string callbackName = "On" + itemName;
			// Public and protected handlers are found anywhere in the hierarchy, but a private
			// handler only when it is declared on the concrete type itself.
			BindingFlags flags =
				BindingFlags.NonPublic | BindingFlags.Public |
				BindingFlags.Instance | BindingFlags.FlattenHierarchy;

			// For example, an item whose base name is "Export" calls OnExport; an item with no
			// matching method is ignored.
			MethodInfo callback = GetType().GetMethod(callbackName, flags);
			if (callback == null)
			{
				return;
			}

			// Found it, check to see if the arguments are as expected.
			try
			{
				// A handler taking one BaseItem, or a subclass of it, receives the clicked item;
				// any other handler is invoked with no arguments.
				ParameterInfo[] param = callback.GetParameters();
				if ((param != null) && (param.Length == 1) &&
					(param[0].ParameterType == typeof(BaseItem) ||
					 param[0].ParameterType.IsSubclassOf(typeof(BaseItem))))
				{
					callback.Invoke(this, new object[] { item });
				}
				else
				{
					callback.Invoke(this, null);
				}
			}
			catch (TargetInvocationException te)
			{
				ProcessCallbackError(te.InnerException);
			}
		}

		// Generic menu item pop-up load handler.
		public virtual void OnPopupContainerLoad(BaseItem item)
		{
			string itemName = tbamm.GetItemBaseName(item);

			// Look for the callback function with the item name.
			string callbackName = "On" + itemName + "PopupContainerLoad";
			// The handler name adds a suffix, so item "Zoom" maps to OnZoomPopupContainerLoad.
			// Without FlattenHierarchy it is invoked with no arguments.
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
			MethodInfo callback = GetType().GetMethod(callbackName, flags);
			if (callback == null)
			{
				return;
			}

			try
			{
				callback.Invoke(this, null);
			}
			catch (TargetInvocationException te)
			{
				ProcessCallbackError(te.InnerException);
			}
		}

		// Generic menu item pop-up unload handler.
		public virtual void OnPopupContainerUnload(BaseItem item)
		{
			string itemName = tbamm.GetItemBaseName(item);

			// Look for the callback function with the item name.
			string callbackName = "On" + itemName + "PopupContainerUnload";
			// Same lookup and invocation as the load handler, with the "PopupContainerUnload"
			// suffix.
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
			MethodInfo callback = GetType().GetMethod(callbackName, flags);
			if (callback == null)
			{
				return;
			}

			try
			{
				callback.Invoke(this, null);
			}
			catch (TargetInvocationException te)
			{
				ProcessCallbackError(te.InnerException);
			}
		}

		// Generic menu item pop-up showing handler.
		public virtual void OnPopupShowing(BaseItem item)
		{
			string itemName = tbamm.GetItemBaseName(item);

			// Look for the callback function with the item name.
			string callbackName = "On" + itemName + "PopupShowing";
			// Same lookup and invocation as the load handler, with the "PopupShowing" suffix.
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
			MethodInfo callback = GetType().GetMethod(callbackName, flags);
			if (callback == null)
			{
				return;
			}

			try
			{
				callback.Invoke(this, null);
			}
			catch (TargetInvocationException te)
			{
				ProcessCallbackError(te.InnerException);
			}
		}

		/// <summary>
		/// Logs the full exception and the last interop status at debug level. The user then sees a
		/// fixed message for out-of-memory, the exception's own message when MainForm judges it
		/// within user context, and otherwise the generic unexpected-error text.
		/// </summary>
		protected virtual void ProcessCallbackError(Exception x)
		{
			// Only "in-context" messages make it through the exception handler.
			Msg.Debug("Last Win32 status: {0}", Runtime.LastInteropError);
			Msg.Debug(x);

			if (x is OutOfMemoryException)
			{
				Msg.Error(
					"There is not enough memory available to perform the requested operation.");
			}
			else if (MainForm.IsWithinUserContext(x))
			{
				Msg.Error(x.Message);
			}
			else
			{
				Msg.Error(GlobalInfo.UnexpectedErrorMessage);
			}
		}

		#endregion //Menu Event Callbacks

		/// <summary>
		/// Loads the named user control into the container item's control container in the
		/// user control.
		/// </summary>
		public virtual bool LoadControl(DockContainerItem container)
		{
			// The container's Name must match a non-public instance field declared on the design
			// form's own class, not a base class. False is returned when there is no form, no such
			// field, or the field does not hold a Control.
			if (designForm == null)
			{
				return false;
			}

			const BindingFlags bf = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			FieldInfo fi = designForm.GetType().GetField(container.Name, bf);
			if (fi == null)
			{
				return false;
			}

			object src = fi.GetValue(designForm);
			Control ctrl = src as Control;
			if (ctrl == null)
			{
				return false;
			}

			container.Control = ctrl as Control;
			return true;
		}

		#region ViewModel Management

		/// <summary>
		/// In this base class the result is null, because the two-argument overload rejects a null
		/// view type.
		/// </summary>
		public virtual IView GetObjectView(IModel m)
		{
			return GetObjectView(m, null);
		}

		/// <summary>
		/// The view type must implement an interface named "IView". A constructor taking the
		/// model's runtime type is preferred; otherwise a parameterless instance gets Model
		/// assigned. Any creation failure is logged at debug level and yields null.
		/// </summary>
		public virtual IView GetObjectView(IModel m, Type viewType)
		{
			if ((m == null) || (viewType == null))
			{
				return null;
			}

			IView view = null;
			try
			{
				if (viewType.GetInterface("IView") != null)
				{
					if (viewType.GetConstructor(new Type[] { m.GetType() }) != null)
					{
						view = (IView)Activator.CreateInstance(viewType, new Object[] { m });
					}
					else
					{
						view = (IView)Activator.CreateInstance(viewType);
						view.Model = m;
					}
				}
			}
			catch (Exception x)
			{
				Msg.Debug(x);
			}

			return view;
		}

		/// <summary>
		/// Answers by building a full view instance, so any side effects of view construction
		/// happen here too.
		/// </summary>
		public virtual bool CanGetObjectView(IModel m, Type viewType)
		{
			return GetObjectView(m, viewType) != null;
		}


		#endregion ViewModel Management

		#region Data Management

		/// <summary>
		/// Null means this module offers no save extensions for the type.
		/// </summary>
		public virtual string[] GetSaveFileExts(Type type)
		{
			return null;
		}

		/// <summary>
		/// The default loads nothing: it returns a null model and sets trustMeDontBother to false.
		/// </summary>
		public virtual IModel LoadByOwner(string path, IJobController controller,
			out bool trustMeDontBother)
		{
			// Host must override this
			trustMeDontBother = false;
			return null;
		}

		public virtual bool SaveByOwner(IModel m, string path)
		{
			// Host must override this but will occasionally not want to.
			return false;
		}

		public virtual bool IsBuildable(Type type)
		{
			// Host must override this
			// Host is responsible for adding / removing objects from ObjectExplorer
			return false;
		}

		public virtual IModel BuildDefault(Type type)
		{
			// Host must override this if the host IsBuildable
			// Host is responsible for adding / removing objects from ObjectExplorer
			return null;
		}
		#endregion //Data Management

		#region Recipe Events

		/// <summary>
		/// Runs only when ActivityMemLimit is positive, and compares pixel area with the square of
		/// the maximum dimension. With a maximum of 10000, a 12000×9000 field (108,000,000) is
		/// cancelled, while 11000×8000 (88,000,000) passes even though its width exceeds the
		/// maximum.
		/// </summary>
		public virtual void OnBeforeApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e)
		{
			// We do check the max image size here because this is the most important case that blocks the calculation.
			if (GlobalInfo.ActivityMemLimit > 0 && input != null &&
				input.Extent.Width * input.Extent.Height >
				GlobalInfo.MaxRecipeSupportedImageDimension * GlobalInfo.MaxRecipeSupportedImageDimension)
			{
				Msg.Error("The selected FOV size ({0}×{1}) is larger than the maximum supported size ({2}×{3}).Please try downsampling the FOV and try again.",
					input.Extent.Width, input.Extent.Height, GlobalInfo.MaxRecipeSupportedImageDimension, GlobalInfo.MaxRecipeSupportedImageDimension);

				e.Cancel = true;
				return;
			}
		}

		public virtual void OnAfterApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e) {}

		public virtual void OnBeforeApplyRecipeToList(IRecipe recipe, Field[] inputs, CancelEventArgs e) {}

		public virtual void OnAfterApplyRecipeToList(IRecipe recipe, Field[] inputs) {}

		/// <summary>
		/// False means this module did not handle post-processing.
		/// </summary>
		public virtual bool PostApply(IRecipe recipe, Field[] inputs, RecipeApplyStatus recipeApplyStatus)
		{
			return false;
		}

		/// <summary>
		/// Sends post-apply processing to the module that owns the recipe's type; false when no
		/// owner is found.
		/// </summary>
		public static bool PostApplyByOwner(IRecipe recipe, Field[] inputs, RecipeApplyStatus status)
		{
			var owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return false;
			}

			return owner.PostApply(recipe, inputs, status);
		}

		public virtual bool OnAfterApplyRecipeList(IRecipe[] list, IRecipe currentRecipe,
			Field[] inputs)
		{
			return false;	// Not handled
		}

		#region Static Notify functions

		/// <summary>
		/// Called off the UI thread, it re-enters itself synchronously through Invoke, so any
		/// Cancel set by the owner is visible to the caller on return. The static event gets the
		/// owner as sender and [recipe, input] as data, but not the cancel arguments; only the
		/// owner's hook can cancel.
		/// </summary>
		public static void NotifyBeforeApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e)
		{
			if (MainForm.Instance.InvokeRequired)
			{
				MainForm.Instance.Invoke(new Proc<IRecipe, Field, CancelEventArgs>(NotifyBeforeApplyRecipeToField), recipe, input, e);
				return;
			}

			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			if (BeforeApplyRecipeToField != null)
			{
				Object[] args = new Object[2];
				args[0] = recipe;
				args[1] = input;
				BeforeApplyRecipeToField(owner, new DataEventArgs(args));
			}
			owner.OnBeforeApplyRecipeToField(recipe, input, e);
		}

		/// <summary>
		/// Unlike the Before notification, it is not marshalled and runs on the caller's thread.
		/// </summary>
		public static void NotifyAfterApplyRecipeToField(IRecipe recipe, Field input, CancelEventArgs e)
		{
			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			if (AfterApplyRecipeToField != null)
			{
				Object[] args = new Object[2];
				args[0] = recipe;
				args[1] = input;
				AfterApplyRecipeToField(owner, new DataEventArgs(args));
			}
			owner.OnAfterApplyRecipeToField(recipe, input, e);
		}

		/// <summary>
		/// Raises the procedure event with the recipe and fields when anyone subscribes.
		/// </summary>
		public static void NotifyBeforeApplyProcedureToField(IRecipe recipe, Field[] input, CancelEventArgs e)
		{
			var handler = BeforeApplyProcedureToField;
			if (null != handler)
			{
				BeforeApplyProcedureToField(recipe, input);
			}
		}

		/// <summary>
		/// Forwards to the owning module's hook, which may set Cancel; no static event is raised.
		/// </summary>
		public static void NotifyBeforeApplyRecipeToList(IRecipe recipe, Field[] inputs, CancelEventArgs e)
		{
			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			owner.OnBeforeApplyRecipeToList(recipe, inputs, e);
		}

		/// <summary>
		/// Raised with a null sender and [recipe, field] as data.
		/// </summary>
		public static void NotifyAfterApplyRecipeListToField(IRecipe recipe, Field field)
		{
			if (AfterApplyRecipeListToField != null)
			{
				Object[] args = new Object[2];
				args[0] = recipe;
				args[1] = field;
				AfterApplyRecipeListToField(null, new DataEventArgs(args));
			}
		}

		/// <summary>
		/// Cancel is first reset to false, so it ends true only when a subscriber sets Cancel on
		/// the DataCancelEventArgs carrying the recipe list.
		/// </summary>
		public static void NotifyBeforeApplyRecipeList(List<IRecipe> recipeList, Field[] inputs,
			CancelEventArgs e)
		{
			e.Cancel = false;
			if (BeforeApplyRecipeList != null)
			{
				DataCancelEventArgs dce = new DataCancelEventArgs(false, recipeList);
				BeforeApplyRecipeList(null, dce);
				e.Cancel = dce.Cancel;
			}
		}

		/// <summary>
		/// Walks the list from last to first, recursing into collections through their flattened
		/// children. Each leaf's owner receives the whole list at this level. The first owner
		/// returning true stops the walk at that level only, since a true inside a nested call does
		/// not stop the outer loop. Afterwards the active frame's data panel is expanded if it has
		/// measurements.
		/// </summary>
		public static void NotifyAfterApplyRecipeList(IRecipe[] recipeList, Field[] inputs)
		{
			MainForm MainForm = MainForm.Instance;

			for (int i = recipeList.Length - 1; i >= 0; i--)
			{
				IRecipe r = recipeList[i];
				if (r is IRecipeCollection)
				{
					IRecipeCollection rci = (IRecipeCollection)r;
					NotifyAfterApplyRecipeList(rci.Flatten(), inputs);
				}
				else
				{
					SVModule owner = ObjectManager.Instance.GetOwner(r.GetType());

					if (null == owner || owner.GetType() == typeof(SVModule))
					{
						continue;
					}
					else if (owner.OnAfterApplyRecipeList(recipeList, r, inputs))
					{
						break;
					}
				}
			}

			if (MainForm.ActiveRecognitionFrame != null && MainForm.ActiveRecognitionFrame.DataControl.MeasureCount > 0)
				MainForm.ActiveRecognitionFrame.DataPanelExpanded = true;

		}

		/// <summary>
		/// Raised with a null sender and [recipeList, inputs] as data.
		/// </summary>
		public static void NotifyAfterApplyTopLevelRecipe(IRecipe[] recipeList, Field[] inputs)
		{
			if (AfterApplyRecipeList != null)
			{
				Object[] args = new Object[2];
				args[0] = recipeList;
				args[1] = inputs;
				AfterApplyRecipeList(null, new DataEventArgs(args));
			}
		}
		#endregion //Static Notify functions
		#endregion //Recipe Events

		#region Recipe Management

		/// <summary>
		/// Applies to the fields currently selected in the main form through the field-array
		/// overload.
		/// </summary>
		public virtual void Apply(IRecipe recipe, bool asyncMode, IJobController jobController, CancelEventArgs cea)
		{
			Field[] srcFields = MainForm.GetSelectedFields();
			Apply(recipe, srcFields, asyncMode, jobController, cea);
		}

		/// <summary>
		/// The base throws, naming the recipe type and this module, so a module that owns recipe
		/// types must override it.
		/// </summary>
		public virtual void Apply(IRecipe recipe, Field[] inputs, bool asyncMode,
				IJobController jobController, CancelEventArgs cea)
		{
			throw new Exception(String.Format("Recipe type {0} not supported by {1}.", recipe.GetType().Name, Name));
		}

		/// <summary>
		/// Runs the owner's selection-based Apply and logs its elapsed time in milliseconds; does
		/// nothing when no owner is found.
		/// </summary>
		public static void ApplyByOwner(IRecipe recipe, bool asyncMode, IJobController jobController, CancelEventArgs cea)
		{
			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			DateTime start = DateTime.Now;
			owner.Apply(recipe, asyncMode, jobController, cea);
			Msg.Timing("Recipe {0} processing time = {1}", recipe.Name, PrettyPrinter.FormatTimeSpanInMilliseconds(DateTime.Now.Subtract(start).Ticks));
		}

		/// <summary>
		/// Applies field by field, each through its own Before and After notifications. A missing
		/// cancel argument is replaced so cancellation still works. A cancel before a field skips
		/// it and all later fields. A cancel after a field stops the loop once its per-field tag
		/// has been cleared.
		/// </summary>
		public static void ApplyByOwner(IRecipe recipe, Field[] inputs,
			bool asyncMode, IJobController jobController, CancelEventArgs cea)
		{
			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			if (null == cea)
			{
				cea = new CancelEventArgs();
			}

			var presetRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
			foreach (Field field in inputs)
			{
				NotifyBeforeApplyRecipeToField(recipe, field, cea);
				if (cea.Cancel)
				{
					Msg.Info("Recipe {0} cancelled.", recipe.Name);
					return;
				}
				DateTime start = DateTime.Now;
				// A range already stored under "Recipe Apply Range" before the call is reused for
				// every field; without one, each field gets its own range for its own apply.
				var applyRange = presetRange;
				if (applyRange == null)
				{
					applyRange = ZTRange.GetRange(field);
					recipe.Tags["Recipe Apply Range"] = applyRange;
				}
				Msg.Info("Processing recipe {0} {1}", recipe.Name, applyRange.ToString());
				owner.Apply(recipe, new Field[] { field },
					asyncMode, jobController, cea);
				Msg.Timing("Recipe {0} processing time = {1}", recipe.Name, PrettyPrinter.FormatTimeSpanInMilliseconds(DateTime.Now.Subtract(start).Ticks));
				NotifyAfterApplyRecipeToField(recipe, field, cea);
				if (presetRange == null)
				{
					recipe.Tags["Recipe Apply Range"] = null;
				}
				if (cea.Cancel)
				{
					Msg.Info("Recipe {0} cancelled.", recipe.Name);
					return;
				}
			}
		}

		/// <summary>
		/// Uses the given range unless it is null or infinite, in which case each field's own range
		/// applies. For a recipe collection the tag is written on the collection and on every
		/// flattened child. The tags stay set after return, and no timing is logged.
		/// </summary>
		public static void ApplyByOwner(IRecipe recipe, Field[] inputs, ZTRange applyRange,
				bool asyncMode, IJobController jobController, CancelEventArgs cea)
		{
			SVModule owner = ObjectManager.Instance.GetOwner(recipe.GetType());
			if (null == owner || owner.GetType() == typeof(SVModule))
			{
				return;
			}

			if (null == cea)
			{
				cea = new CancelEventArgs();
			}

			IRecipeCollection seq = recipe as IRecipeCollection;

			foreach (Field field in inputs)
			{
				NotifyBeforeApplyRecipeToField(recipe, field, cea);
				if (cea.Cancel)
				{
					Msg.Info("Recipe {0} cancelled.", recipe.Name);
					return;
				}
				var recipeRange = applyRange;
				if (recipeRange == null || recipeRange.IsInfinite)
				{
					recipeRange = ZTRange.GetRange(field);
				}
				if (seq != null)
				{
					seq.Tags["Recipe Apply Range"] = recipeRange;
					foreach (var childRecipe in seq.Flatten())
					{
						childRecipe.Tags["Recipe Apply Range"] = recipeRange;
					}
				}
				else
				{
					recipe.Tags["Recipe Apply Range"] = recipeRange;
				}
				owner.Apply(recipe, new Field[] { field },
					asyncMode, jobController, cea);
				NotifyAfterApplyRecipeToField(recipe, field, cea);
				if (cea.Cancel)
				{
					Msg.Info("Recipe {0} cancelled.", recipe.Name);
					return;
				}
			}
		}

		/// <summary>
		/// Sums the range Count over the selected fields, not over any apply inputs, skipping null
		/// fields. With a tagged range each field adds its intersection: intersections of 5 and 3
		/// give 8. Without a tag, each field's full range counts.
		/// </summary>
		public virtual int EstimateProcessingTime(IRecipe recipe)
		{
			// By default we count the number of intersecting lines
			var appliedRange = recipe.Tags["Recipe Apply Range"] as ZTRange;
			int totalCount = 0;
			foreach (var field in MainForm.GetSelectedFields())
			{
				if (field != null)
				{
					totalCount += (appliedRange == null ? ZTRange.GetRange(field) : appliedRange.GetIntersection(field)).Count;
				}
			}
			return totalCount;
		}

		#endregion //Recipe Management
	}
}
