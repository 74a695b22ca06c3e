/*
 * Keeps the registry of loaded modules and forwards calls to them. Registration stores a module
 * once and extracts its operations. Lookups search by name or by type name. The broadcast methods
 * pass toolbars, applicators or a recognition frame to each module in registration order. The most
 * recently constructed instance is the one exposed through Instance.
 */
namespace ValbeVio.MainGUI.Modules
{
	public class ModuleManager : IModuleManager
	{
		private static ModuleManager instance;

		public static ModuleManager Instance
		{
			get
			{
				return instance;
			}
		}

		public System.Collections.Generic.List<SVModule> Modules
		{
			get
			{
				return modules;
			}
		}

		private System.Collections.Generic.List<SVModule> modules = new System.Collections.Generic.List<SVModule>();

		public ModuleManager()
		{
			instance = this;
		}

		public bool Initialize()
		{
			return true;
		}

		public void RegisterModule(SVModule module)
		{
			// A module already in the list is not added again, but ExtractOps still runs on every
			// call.
			if (!modules.Contains(module))
			{
				modules.Add(module);
			}
			OpsManager.Instance.ExtractOps(module);
		}

		public bool IsRegisteredModule(SVModule module)
		{
			return modules.Contains(module);
		}

		public SVModule GetModuleByName(string moduleName)
		{
			foreach (SVModule module in modules)
			{
				// The first match in registration order wins. Equals here is an ordinal,
				// case-sensitive comparison.
				if (module.Name.Equals(moduleName))
				{
					return module;
				}
			}
			return null;
		}

		public SVModule GetModuleByClassName(string moduleName)
		{
			foreach (SVModule module in modules)
			{
				// This is a suffix match on the short type name, so "Manager" matches any type
				// whose name ends that way. The first such module is returned.
				if (module.GetType().Name.EndsWith(moduleName))
				{
					return module;
				}
			}
			return null;
		}

		/// <summary>
		/// Every module gets a Close attempt even after another fails or throws. The result is
		/// false if any module returned false or threw.
		/// </summary>
		public bool CloseModules()
		{
			bool result = true;
			foreach (SVModule module in modules)
			{
				try
				{
					if (!module.Close())
					{
						result = false;
					}
				}
				catch (System.Exception ex)
				{
					DravoNia.Utility.LogMessenger.Default.DebugWithData("Module " + module.GetType().Name + " shutdown failed:", ex);
					result = false;
				}
			}
			return result;
		}

		public SVModule[] GetTopLevelModules()
		{
			return System.Array.FindAll(modules.ToArray(), (SVModule module) => module.TopLevel);
		}

		public void RegisterToolBarItems(ViewModels.ToolBarSetViewModel view)
		{
			foreach (SVModule module in modules)
			{
				module.RegisterToolBars(view);
			}
		}

		public void RegisterApplicator(DravoNia.Recipe.Interface.IRecipeApplicator applicator)
		{
			foreach (SVModule module in modules)
			{
				module.RegisterApplicators(applicator);
			}
		}

		public System.Collections.Generic.List<MainGUI.Views.Imaging.RecognitionFrame.DynamicCornerControl> GetDynamicCornerControls(MainGUI.Views.Imaging.RecognitionFrame frame)
		{
			System.Collections.Generic.List<MainGUI.Views.Imaging.RecognitionFrame.DynamicCornerControl> list = new System.Collections.Generic.List<MainGUI.Views.Imaging.RecognitionFrame.DynamicCornerControl>();
			foreach (SVModule module in modules)
			{
				list.AddRange(module.GetDynamicCornerControls(frame));
			}
			return list;
		}
	}
}
