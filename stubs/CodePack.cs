// Stand-in for the Windows API Code Pack (not served as a package): only the members that
// this repository calls. The shell interfaces are Explorer's; no Explorer runs here, so
// nothing hands out objects of them.
using System;

namespace MS.WindowsAPICodePack.Internal
{
    public static class CoreNativeMethods
    {
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Controls
{
    using Microsoft.WindowsAPICodePack.Shell;

    public interface IShellBrowser
    {
        void QueryActiveShellView(ref IShellView ppshv);
    }

    public interface IShellView
    {
    }

    public interface IFolderView2 : IShellView
    {
        void GetSelection(bool fNoneImpliesFolder, ref IShellItemArray ppsia);
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    public interface IShellItemArray
    {
        void GetCount(ref uint pdwNumItems);
        void GetItemAt(uint dwIndex, ref IShellItem ppsi);
    }

    public interface IShellItem
    {
        void GetAttributes(ShellNativeMethods.SFGAO sfgaoMask, ref ShellNativeMethods.SFGAO psfgaoAttribs);
        void GetDisplayName(ShellNativeMethods.SIGDN sigdnName, ref IntPtr ppszName);
    }

    public static class ShellNativeMethods
    {
        [Flags]
        public enum SFGAO : uint
        {
            SFGAO_FOLDER = 0x20000000
        }

        public enum SIGDN : uint
        {
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000
        }
    }
}
