// Stands in for Prism 4's Microsoft.Practices.Prism.Modularity: a catalog of module types and a manager
// that creates each module and calls its Initialize. Written from the callers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules { get { return modules.AsReadOnly(); } }

        public virtual void AddModule(ModuleInfo moduleInfo) { modules.Add(moduleInfo); }

        public ModuleCatalog AddModule(Type moduleType)
        {
            AddModule(new ModuleInfo(moduleType.Name, moduleType.AssemblyQualifiedName));
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>Creates every catalogued module with the given factory and initializes it, in catalog order.</summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog catalog;
        private readonly Func<Type, object> create;

        public ModuleManager(IModuleCatalog catalog, Func<Type, object> create)
        {
            this.catalog = catalog;
            this.create = create;
        }

        public void Run()
        {
            foreach (ModuleInfo info in catalog.Modules)
            {
                Type type = Type.GetType(info.ModuleType, true);
                ((IModule)create(type)).Initialize();
            }
        }
    }
}
