/*
 * Declares the interop types for working with Explorer windows: a result struct marshalled as
 * integers and BSTRs, the COM IServiceProvider interface, an interface of Explorer queries and
 * file operations, and a point struct.
 */
namespace WindowsExplorer.DOI
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Automation;
    using Microsoft.WindowsAPICodePack.Shell;
    using System.Runtime.InteropServices;
    using Shell32;
    using SHDocVw;
    using WindowsExplorerNativeDOI;
    using QUAREVAN.Utils;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// Each field is marshalled as a 32-bit integer or a BSTR, so the struct can cross a COM
    /// boundary.
    /// </summary>
    public struct ExplorerReturnValue
    {
        [MarshalAs(UnmanagedType.I4)]
        public int _type;
        [MarshalAs(UnmanagedType.BStr)]
        public string _contents;
        [MarshalAs(UnmanagedType.BStr)]
        public string _path;
        [MarshalAs(UnmanagedType.BStr)]
        public string _title;
        [MarshalAs(UnmanagedType.I4)]
        public int _errCode;
    }

    /// <summary>  IOleServiceProvider, one of the WSH interfaces. Not to be redefined.  </summary>
    [ComImport,
     Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     ComVisible(true)]
    public interface IServiceProvider
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing on failure, so callers
        /// must check the returned value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int QueryService(ref Guid guidService, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    public interface IWEDOI
    {
        [MTAThread]
        ExplorerReturnValue GetSelectedItem(int x, int y, Int64 wnd);
        /// <summary>
        /// The struct is passed in and returned by value, so callers receive a separate copy.
        /// </summary>
        [MTAThread]
        ExplorerReturnValue GetFullFileName(ExplorerReturnValue val, string fileName);
        [MTAThread]
        int SetFile(Int64 wnd, string tmpFileName, string originalFileName);
        [MTAThread]
        bool FileExists(Int64 wnd, string fileName);
        [MTAThread]
        bool EnoughSpace(Int64 wnd, Int64 totalSize);
        [MTAThread]
        bool SufficientPermissions(Int64 wnd);
    }

    /// <summary>
    /// Sequential layout keeps X before Y, matching a native point made of two 32-bit integers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagPOINT
    {
        public int X;
        public int Y;
    }
}
