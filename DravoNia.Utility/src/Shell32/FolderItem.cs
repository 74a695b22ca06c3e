/*
 * Declares a COM view of a shell folder item that exposes only its link object, returned as an
 * IDispatch property.
 */
namespace Shell32
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, DefaultMember("Name"), Guid("FAC32C80-CBE4-11CE-8350-444553540000"), TypeIdentifier]
    public interface FolderItem
    {
        /// <summary>
        /// Reserves five vtable slots so that GetLink binds to its real position in the interface.
        /// </summary>
        void _VtblGap1_5();

        object GetLink
        {
            [DispId(0x60020005)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
