// Stand-in for Explorer's COM interop (SHDocVw and Shell32) and for the product's native
// list-view helper (WindowsExplorerNativeDOI): only the members that the Explorer DOI calls.
// Explorer is a host program that does not run here, so ShellWindows lists no windows.
using System.Collections;

namespace SHDocVw
{
    public interface IWebBrowserApp
    {
        string FullName { get; }
        int HWND { get; }
        object Document { get; }
    }

    public interface WebBrowser : IWebBrowserApp
    {
    }

    public interface IShellWindows : IEnumerable
    {
    }

    public class ShellWindowsClass : IShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return new WebBrowser[0].GetEnumerator();
        }
    }
}

namespace Shell32
{
    public interface FolderItem
    {
        string Path { get; }
    }

    public interface FolderItems : IEnumerable
    {
        int Count { get; }
    }

    public interface Folder
    {
    }

    public interface Folder2 : Folder
    {
        FolderItem Self { get; }
    }

    public interface IShellFolderViewDual
    {
        Folder Folder { get; }
        FolderItems SelectedItems();
    }
}

namespace WindowsExplorerNativeDOI
{
    /// <summary>
    /// Stand-in for the product's native helper that reads another process's list view at a
    /// point. The desktop list view here holds no items, so it finds none.
    /// </summary>
    public interface IWindowsExplorerNative
    {
        void GetSelectedFile(int x, int y, long wnd, int desktop, string basePath, ref string path);
    }

    public class CWindowsExplorerNativeClass : IWindowsExplorerNative
    {
        public void GetSelectedFile(int x, int y, long wnd, int desktop, string basePath, ref string path)
        {
            path = string.Empty;
        }
    }
}
