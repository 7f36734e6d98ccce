// Does the Shopper's part: loads the DOIs and calls them as the Shopper does, printing each result.
using System;
using System.IO;
using System.Runtime.InteropServices;
using WindowsExplorer.DOI;

static class Program
{
    [DllImport("user32.dll")]
    static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    static void Main()
    {
        // The desktop's list view: Progman > SHELLDLL_DefView > SysListView32.
        IntPtr desktop = FindWindowEx(FindWindowEx(FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null), IntPtr.Zero, "SysListView32", null);
        string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string file = Path.Combine(desktopFolder, "doi-example.txt");
        Directory.CreateDirectory(desktopFolder);
        File.WriteAllText(file, "example");

        IWEDOI explorer = new WindowsExplorerDataExtractor();
        ExplorerReturnValue full = explorer.GetFullFileName(new ExplorerReturnValue { _path = @"C:\Docs\" }, @"D:\tmp\report.pdf");
        Console.WriteLine("GetFullFileName: " + full._path);
        Console.WriteLine("FileExists(doi-example.txt) on the desktop: " + explorer.FileExists((long)desktop, "doi-example.txt"));
        Console.WriteLine("FileExists(missing.txt) on the desktop: " + explorer.FileExists((long)desktop, "missing.txt"));
        ExplorerReturnValue selected = explorer.GetSelectedItem(10, 10, (long)desktop);
        Console.WriteLine("GetSelectedItem at 10,10 on the desktop: _type " + selected._type + ", _errCode " + selected._errCode);
        File.Delete(file);
    }
}
