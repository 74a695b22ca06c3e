namespace Shell32
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Windows shell automation object (Shell.Application), reached through IDispatch by
    /// member name. Creating it fails where the shell is not installed.
    /// </summary>
    [ComImport, Guid("D8F015C0-C278-11CE-A49E-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), CoClass(typeof(ShellClass))]
    public interface Shell
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder NameSpace([In, MarshalAs(UnmanagedType.Struct)] object vDir);
    }

    [ComImport, Guid("13709620-C279-11CE-A49E-444553540000"), ClassInterface(ClassInterfaceType.None)]
    public class ShellClass
    {
    }

    /// <summary>A shell folder.</summary>
    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();
    }

    /// <summary>The target of a shell link (.lnk).</summary>
    [ComImport, Guid("88A05C00-F000-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject
    {
        string Path { get; }
    }
}
