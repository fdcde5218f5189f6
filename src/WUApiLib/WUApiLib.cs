/*
 * Declares, as COM interop interfaces, the part of the Windows Update Agent API that Program uses.
 * That covers creating a session, getting a searcher, running a search, walking the result's
 * updates and their KB IDs, and reading or setting IsHidden. ComImport with Guid ties each
 * interface to the COM interface of that ID, and TypeIdentifier marks these as type-equivalent
 * local definitions. DispId names each member's dispatch ID.
 */
namespace WUApiLib
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    public interface ISearchResult
    {
        /// <summary>
        /// The returned collection is walked through IEnumerable, as described on UpdateCollection.
        /// </summary>
        [DispId(0x60020003)]
        UpdateCollection Updates { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    [ComImport, Guid("6A92B07A-D821-4682-B423-5C805022CC4D"), TypeIdentifier, DefaultMember("Title")]
    public interface IUpdate
    {
        [DispId(0)]
        string Title { [return: MarshalAs(UnmanagedType.BStr)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// Writable because Program sets it to true to hide an update; [In] passes the value to the
        /// COM side only.
        /// </summary>
        [DispId(0x60020011)]
        bool IsHidden { [DispId(0x60020011), MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)][param: In] set; }

        /// <summary>
        /// Yields the update's KB IDs as strings, which Program compares with bare numbers.
        /// </summary>
        [DispId(0x60020028)]
        StringCollection KBArticleIDs { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020028), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// CoClass lets the program write new UpdateSession(), which creates UpdateSessionClass.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), CoClass(typeof(UpdateSessionClass))]
    public interface UpdateSession
    {
        [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IUpdateSearcher CreateUpdateSearcher();
    }

    [ComImport, TypeIdentifier, Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    public interface IUpdateSearcher
    {
        /// <summary>
        /// criteria is marshaled as a BSTR in the agent's query syntax, for example "IsInstalled=0
        /// And IsHidden=0" from Program.
        /// </summary>
        [DispId(0x6002000C), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISearchResult Search([In, MarshalAs(UnmanagedType.BStr)] string criteria);
    }

    /// <summary>
    /// The collections are only walked with foreach. Their enumerator is DISPID_NEWENUM (-4),
    /// which IEnumerable reaches.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("07F7438C-7709-4CA5-B518-91279288134E")]
    public interface UpdateCollection : IEnumerable
    {
    }

    [ComImport, TypeIdentifier, Guid("EFF90582-2DDC-480F-A06D-60F3FBC362C3")]
    public interface StringCollection : IEnumerable
    {
    }
}
