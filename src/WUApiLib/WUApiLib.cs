namespace WUApiLib
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// These are embedded interop type declarations. The Guid and every DispId must match the
    /// Windows Update Agent type library, or the calls fail at run time.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    public interface ISearchResult
    {
        [DispId(0x60020003)]
        UpdateCollection Updates { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// Only the members this program reads or sets are declared. DispId 0 makes Title the default
    /// member.
    /// </summary>
    [ComImport, Guid("6A92B07A-D821-4682-B423-5C805022CC4D"), TypeIdentifier, DefaultMember("Title")]
    public interface IUpdate
    {
        [DispId(0)]
        string Title { [return: MarshalAs(UnmanagedType.BStr)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(0x60020011)]
        bool IsHidden { [DispId(0x60020011), MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020011)][param: In] set; }

        [DispId(0x60020028)]
        StringCollection KBArticleIDs { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020028), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

}
