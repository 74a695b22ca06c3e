using System.Collections.Generic;

namespace ValbeVio.MainGUI.Modules
{
    /// <summary>
    /// Represents interface implemented by Model.
    /// </summary>
    public interface IModuleManager
    {
        /// <summary>
        /// Determines whether or not a module is already registered.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>Returns true if module is registered. False otherwise.</returns>
        bool IsRegisteredModule(SVModule module);

        /// <summary>
        /// The collection of modules.
        /// </summary>
        List<SVModule> Modules { get;}
    }
}
