// The module's resource strings; no resource file of the module is in the tree. ModuleName is the module's
// name as ZenreRo.Name gives it (the name MainApplication loads it by).
namespace SVCell.ZenreRo.Properties
{
    internal static class Resources
    {
        internal static string ModuleName
        {
            get { return "ZenreRo"; }
        }
    }
}
