// Stands in for PluginInterface_m's PluginUtil_m, which loads a user's native plug-in DLL from a folder.
// Native Windows DLLs cannot be loaded here: a plug-in is found when its DLL file exists, and is then run by the
// plain stand-in in Plugin_m.
using System.IO;

namespace PluginInterface_m
{
    public static class PluginUtil_m
    {
        /// <summary>Null when the DLL is not there, so the caller drops the function.</summary>
        public static Plugin_m GetPluginInFolder(string dllPath, string dllName, string functionName, UserFIDFunctionType type)
        {
            if (string.IsNullOrEmpty(dllPath) || !File.Exists(dllPath))
                return null;
            return new Plugin_m(dllPath, dllName, functionName, type);
        }
    }
}
