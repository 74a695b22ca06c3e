/*
 * Declares a COM view of a shell item collection that can be enumerated and indexed with an
 * optional variant index.
 */
namespace Shell32
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("744129E0-CBE5-11CE-8350-444553540000")]
    public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// Skips three vtable slots so that Item binds to its correct position.
        /// </summary>
        void _VtblGap1_3();

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x60020003)]
        FolderItem Item([In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
