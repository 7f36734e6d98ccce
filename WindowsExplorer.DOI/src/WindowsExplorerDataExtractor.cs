/*
 * Finds the files a user points at or has selected in a Windows Explorer window or on the desktop,
 * and places a dropped file into the folder such a window shows. GetSelectedItem starts each
 * lookup: it climbs from the snapped window to its top-level ancestor and matches that handle
 * against the shell's open Explorer windows. It stores the point, the handles and the matched
 * browser object in fields, clears the last error, and routes by window class to the legacy
 * list-view helpers or to the DirectUI helpers that read those fields. The helpers prefer the
 * Explorer shell view, fall back to UI Automation, and settle ambiguous names by a simulated copy
 * read back from the clipboard; the files they return have passed FileAvailable, and several paths
 * are joined with '|'. SetFile, FileExists, EnoughSpace and SufficientPermissions resolve a target
 * folder through GetFolder from a window handle alone, without reading the lookup's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SHDocVw;
using System.IO;
using QUAREVAN.Utils;

namespace WindowsExplorer.DOI
{
    /// <summary>
    /// Windows Explorer data extractor COM object.
    /// </summary>
    public class WindowsExplorerDataExtractor : IWEDOI
    {
        /// <summary>
        /// The log's source.
        /// </summary>
        public const string LOG_SOURCE      = @"QUAREVAN.WE.DOI";

        #region Error codes
        /// <summary>
        /// These codes are returned in ExplorerReturnValue._errCode and by SetFile and GetFolder,
        /// and they are kept in _lastError between helpers. Zero means success, and a successful
        /// lookup pairs it with _type 1.
        /// </summary>
        public const int WE_DOI_NO_ERR                      = 0;
        public const int WE_DOI_ERR_FILE_NOT_FOUND          = 100;
        public const int WE_DOI_ERR_FILE_IN_USE             = 101;
        public const int WE_DOI_ERR_UNSUPPORTED_FOLDER      = 102;
        public const int WE_DOI_ERR_GENERAL                 = 103;
        public const int WE_DOI_ERR_PERMISSION_DENIED       = 104;
        public const int WE_DOI_ERR_UNSUPPORTED_VIEW        = 105;

        public const int WE_INTERNAL_NO_DATA                = 1000;
        #endregion

        #region Native methods
        /// <summary>
        /// Native method to get a windows' class name.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="buf">Buffer to fill.</param>
        /// <param name="nMaxCount">Maximum characters to retrieve.</param>
        /// <returns>The length of the retrieved class name.</returns>
        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder buf, int nMaxCount);

        /// <summary>
        /// Returns the parent window handle from the child window handle.
        /// </summary>
        /// <param name="hWnd">The child window handle.</param>
        /// <returns>The parent window handle or 0 on failure.</returns>
        [DllImport("user32.dll", EntryPoint = "GetParent", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Returns the length of the specified window's title bar text.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <returns>The length in characters.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// Copies the title bar text of the specified window.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="lpString">The string buffer.</param>
        /// <param name="nMaxCount">The string buffer's size.</param>
        /// <returns>The length in characters of the string.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Retrieves disk space information.
        /// </summary>
        /// <param name="lpDirectoryName">Input directory.</param>
        /// <param name="lpFreeBytesAvailable">[OUT] Free bytes available.</param>
        /// <param name="lpTotalNumberOfBytes">[OUT] Total number of bytes on disk.</param>
        /// <param name="lpTotalNumberOfFreeBytes">[OUT] Total number of free bytes.</param>
        /// <returns>True on success, false on failure.</returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern int GetDiskFreeSpaceEx(string lpDirectoryName,
        out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes,
            out ulong lpTotalNumberOfFreeBytes);
        #endregion

        /// <summary>
        /// This is the last failure reason set by the helpers; GetSelectedItem clears it first.
        /// </summary>
        private int _lastError;
        /// <summary>
        /// This holds the browser object only from a match in GetSelectedItem onward. It keeps that
        /// value after the call returns, until the next GetSelectedItem resets it to null.
        /// </summary>
        private IWebBrowserApp _wba;

        /// <summary>
        /// These hold the screen point and snapped window handle of the current GetSelectedItem
        /// call. The UI Automation helpers take the element under the point and the window to
        /// search from these fields, not from parameters, so they give meaningful results only
        /// after GetSelectedItem has set them; until then the fields hold -1.
        /// </summary>
        private int _x                      = -1;
        private int _y                      = -1;
        private long _wnd                   = -1;
        /// <summary>
        /// This is the top-level ancestor found by GetSelectedItem's parent walk. It is zero when
        /// the snapped window has no parent.
        /// </summary>
        private long _hwnd                  = -1;

        /// <summary>
        /// This is the entry point of a lookup. It returns _type 1 with _contents and _path both
        /// holding one full path, or several joined by '|', or _type -1 with an error code. Apart
        /// from its result, it leaves _x, _y, _wnd, _hwnd and _wba set for the private helpers it
        /// calls, so none of those helpers may run before it.
        /// </summary>
        [MTAThread]
        public ExplorerReturnValue GetSelectedItem(int x, int y, long wnd)
        {
            // The result starts as a failure with no error code, and each branch below fills in
            // only the fields it uses.
            ExplorerReturnValue evRetValue              = new ExplorerReturnValue();
            evRetValue._type                            = -1;
            evRetValue._errCode                         = WE_DOI_NO_ERR;

            bool bFound                                 = false;

            // The class of the snapped window itself, not that of its ancestor, picks the route
            // inside the Explorer match below.
            StringBuilder   sbClassName                 = new StringBuilder(1024);
            GetClassName((IntPtr)wnd, sbClassName, 1024);

            IntPtr hParent                              = GetParent((IntPtr)wnd);
            IntPtr hTemp                                = IntPtr.Zero;

            // The loop climbs the parent chain until GetParent returns zero, so hTemp ends at the
            // topmost ancestor. For example, a list view inside a pane inside an Explorer frame
            // leaves hTemp at the frame, and a snapped window with no parent leaves hTemp at zero.
            for (; hParent != IntPtr.Zero; hParent = GetParent(hParent))
            {
                Log.Write(LOG_SOURCE, @"Parent of: " + wnd.ToString() + ". Is: " + hParent.ToString(), LogMessageType.VERBOSE_LEVEL_INFO);
                hTemp                                   = hParent;
            }

            // These values are stored for GetDirectUIFiles and the UI Automation helpers.
            _x                                          = x;
            _y                                          = y;
            
            _wnd                                        = wnd;
            _hwnd                                       = (long)hTemp;

            // The browser and the error of an earlier call are not this window's.
            _wba                                        = null;
            _lastError                                  = WE_DOI_NO_ERR;

            // This is the class of the top-level ancestor, read here only for the log line.
            // GetXPFileAtPoint reads it again itself to recognise the desktop.
            StringBuilder sbHWNDClassName               = new StringBuilder(4096);
            GetClassName(hTemp, sbHWNDClassName, 4096);

            Log.Write(LOG_SOURCE, @"Windows Explorer DOI. WND Class name: " + sbClassName + ". HWND Class name: " + sbHWNDClassName.ToString()
                + @". X [" + x.ToString() + @"], Y [" + y.ToString() + @"], Snapped Window Handle: " + wnd.ToString() 
                + @", Parent Window Handle: " + hTemp.ToInt32().ToString(), LogMessageType.VERBOSE_LEVEL_INFO);

            IShellWindows swspShellWindows              = new ShellWindowsClass();

            // Each shell window must pass two tests: the file name of its host executable, without
            // extension and in lower case, is 'explorer', and its HWND equals the top-level
            // ancestor found above. Windows of other processes or other frames are passed over.
            foreach (WebBrowser itWebBrowser in swspShellWindows)
            {
                string sExplorerName                    = System.IO.Path.GetFileNameWithoutExtension(itWebBrowser.FullName).ToLower();
                if ((sExplorerName.ToLower() == @"explorer") && (itWebBrowser.HWND == (long)hTemp))
                {
                    // bFound tells GetXPFileAtPoint that the point lies in an Explorer window. On
                    // systems that use the native hit test, that selects the Explorer mode, with
                    // _title as the base folder.
                    bFound                              = true;

                    IWebBrowserApp wba                  = itWebBrowser;

                    // The stored browser object is reused later in this call by GetSelectedFileCount
                    // and GetDirectUISelectedFiles. When it was not set, those methods fall back to
                    // UI Automation.
                    _wba                                = wba;

                    // This is the legacy list-view route. GetXPFolderPath returns the folder with
                    // a trailing backslash, or '::{' when reading it failed, and a path with that
                    // prefix is refused before any file is examined.
                    if (sbClassName.ToString().ToLower() == @"syslistview32")
                    {
                        evRetValue._title               = GetXPFolderPath(wba);

                        if (evRetValue._title.StartsWith(@"::{"))
                        {
                            Log.Write(LOG_SOURCE, @"Folder path: " + evRetValue._title + @" is that of the recycle bin. Not supported.", LogMessageType.VERBOSE_LEVEL_WARN);
                            evRetValue._type             = -1;
                            evRetValue._errCode          = WE_DOI_ERR_UNSUPPORTED_FOLDER;
                            _lastError                  = WE_DOI_ERR_UNSUPPORTED_FOLDER;

                            return evRetValue;
                        }

                        // GetXPSelectedFiles returns text only for two or more selected items, so
                        // a single selection goes on to the point lookup. When Version.IsVista()
                        // is true, the list view is handed to the DirectUI lookup with the folder
                        // just read. Otherwise continue moves on to the next shell window, and
                        // once the loop ends the point lookup below runs with bFound set and
                        // _title holding the folder.
                        string sXPSelectedFiles         = GetXPSelectedFiles(wba);
                        if (sXPSelectedFiles != string.Empty)
                        {
                            // For a multiple selection, _contents and _path carry the same
                            // '|'-joined list.
                            evRetValue._type            = 1;
                            evRetValue._contents        = sXPSelectedFiles;
                            evRetValue._path            = sXPSelectedFiles;

                            return evRetValue;
                        }
                        else
                        {
                            if (QUAREVAN.Utils.Version.IsVista())
                            {
                                return GetDirectUIFiles(false, evRetValue._title);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else if (sbClassName.ToString().ToLower() == @"directuihwnd")
                    {
                        // The DirectUI route always returns from this branch. After the marker
                        // check, GetDirectUIFiles looks for the item under the stored point, below
                        // the folder just read.
                        evRetValue._title               = GetXPFolderPath(wba);

                        // The same marker check as above: the marker is no folder to look in.
                        if (evRetValue._title.StartsWith(@"::{"))
                        {
                            // _type is still at its initial -1, so only the error code needs to be
                            // set.
                            evRetValue._errCode          = WE_DOI_ERR_UNSUPPORTED_FOLDER;
                            _lastError                  = WE_DOI_ERR_UNSUPPORTED_FOLDER;

                            return evRetValue;
                        }

                        return GetDirectUIFiles(false, evRetValue._title);
                    }
                }
            }

            // This is reached when no Explorer window matched, as on the desktop, or when the
            // list-view route continued. _title is passed as the base folder, and it was set only
            // if the list-view route ran.
            string sXPFileAtPoint                       = GetXPFileAtPoint((long)hTemp, wnd, x, y, bFound, evRetValue._title);
            // The point lookup reports failure as an empty string, and the added null test keeps a
            // null from being stored as a path.
            if ((sXPFileAtPoint != string.Empty) && (sXPFileAtPoint != null))
            {
                evRetValue._type                        = 1;
                evRetValue._contents                    = evRetValue._path = sXPFileAtPoint;
            }
            else
            {
                evRetValue._type                        = -1;                
                // The error code is whatever a helper of this call recorded; file not found when
                // none did.
                evRetValue._errCode                     = (GetLastError() != WE_DOI_NO_ERR) ? GetLastError() : WE_DOI_ERR_FILE_NOT_FOUND;
            }

            return evRetValue;
        }

        /// <summary>
        /// This builds a new result whose _contents and _path are val._path followed by the bare
        /// file name of fileName, so any directories in fileName are dropped. For example,
        /// val._path 'C:\Docs\' and fileName 'D:\tmp\a.txt' give 'C:\Docs\a.txt'. No separator is
        /// inserted, so val._path must end with its own backslash. The error code is not carried
        /// over.
        /// </summary>
        [MTAThread]
        public ExplorerReturnValue GetFullFileName(ExplorerReturnValue val, string fileName)
        {
            string fn                               = System.IO.Path.GetFileName(fileName);
            return new ExplorerReturnValue()
            { 
                _title                              = val._title, 
                _type                               = val._type, 
                _contents                           = val._path + fn,
                _path                               = val._path + fn 
            };
        }

        /// <summary>
        /// This moves a temporary file into the folder GetFolder resolves from wnd, under the bare
        /// name of originalFileName. The order of checks decides the code: a missing temporary file
        /// gives file not found, and a folder that can't be resolved gives GetFolder's code. A deny
        /// rule naming the current account gives permission denied, and any exception from the copy
        /// or the delete gives the general error.
        /// </summary>
        [MTAThread]
        public int SetFile(long wnd, string tmpFileName, string originalFileName)
        {
            if (!System.IO.File.Exists(tmpFileName))
            {
                return WE_DOI_ERR_FILE_NOT_FOUND;
            }

            string folder                           = string.Empty;

            int retCode                             = GetFolder(wnd, ref folder);
            if (retCode != WE_DOI_NO_ERR)
            {
                return retCode;
            }

            if (!FolderAvailable(folder))
            {
                return WE_DOI_ERR_PERMISSION_DENIED;
            }

            // On success GetFolder's result ends with a backslash, so appending the bare name is
            // enough. For example, folder 'C:\Target\' and originalFileName 'D:\x\report.pdf' give
            // 'C:\Target\report.pdf'.
            folder += System.IO.Path.GetFileName(originalFileName);

            try
            {
                // The temporary file is copied over an existing file of the same name, which stays
                // as it was if the copy fails, and then removed, so after success it no longer
                // exists at tmpFileName.
                System.IO.File.Copy(tmpFileName, folder, true);
                System.IO.File.Delete(tmpFileName);
            }
            catch (Exception exc)
            {
                Log.Write(LOG_SOURCE, @"Exception while posting file: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                return WE_DOI_ERR_GENERAL;
            }

            return WE_DOI_NO_ERR;
        }

        /// <summary>
        /// This tells whether a file with the bare name of fileName already exists in the folder
        /// GetFolder resolves from wnd. A folder that can't be resolved answers false, the same as
        /// a missing file.
        /// </summary>
        [MTAThread]
        public bool FileExists(long wnd, string fileName)
        {
            string folder                           = string.Empty;

            int retCode                             = GetFolder(wnd, ref folder);
            if (retCode != WE_DOI_NO_ERR)
            {
                return false;
            }

            folder                                  += System.IO.Path.GetFileName(fileName);

            if (System.IO.File.Exists(folder))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This compares totalSize with the bytes available to the current user on the drive or
        /// share holding the folder GetFolder resolves from wnd. A folder that can't be resolved
        /// answers false.
        /// </summary>
        [MTAThread]
        public bool EnoughSpace(long wnd, long totalSize)
        {
            string folder               = string.Empty;
            
            int retCode                 = GetFolder(wnd, ref folder);
            if (retCode != WE_DOI_NO_ERR)
            {
                return false;
            }

            // A drive path is cut before its first backslash, so 'C:\Docs\' becomes 'C:'. A path
            // that starts with a backslash, such as a share path, is kept whole and gets one more
            // backslash appended.
            if (!folder.StartsWith(@"\"))
            {
                int index               = folder.IndexOf(@"\", 0);
                folder                  = folder.Substring(0, index);
            }
            else
            {
                folder                  += @"\";
            }

            ulong freeBytesAvailable, totalNumberOfBytes, totalNumberOfFreeBytes;

            // The call fills all three values, but only the bytes available to the caller take
            // part in the test.
            GetDiskFreeSpaceEx(folder, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);

            // The test is strict: with 1000 bytes available, a totalSize of 999 answers true and
            // 1000 answers false.
            if (totalSize < (long)freeBytesAvailable)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This resolves the folder the same way as the other folder methods, then answers with
        /// FolderAvailable, which looks only for a deny rule naming the current account. A folder
        /// that can't be resolved answers false.
        /// </summary>
        [MTAThread]
        public bool SufficientPermissions(long wnd)
        {
            string folder               = string.Empty;
            int retCode                 = GetFolder(wnd, ref folder);
            if (retCode != WE_DOI_NO_ERR)
            {
                return false;
            }

            return FolderAvailable(folder);
        }

        /// <summary>
        /// Gets the folder path of a Windows Explorer instance on XP.
        /// </summary>
        /// <param name="wba">Windows Explorer's COM object.</param>
        /// <returns>The folder path of the window</returns>
        private string GetXPFolderPath(IWebBrowserApp wba)
        {
            // The path is read through the shell's folder-view automation: the browser's Document
            // is cast to IShellFolderViewDual, and the folder's own item supplies the path. Any
            // failure along this chain, such as a document that is not a folder view, is logged
            // and answered with '::{', which every caller treats as an unsupported folder.
            try
            {
                Shell32.IShellFolderViewDual sfvd       = (Shell32.IShellFolderViewDual)wba.Document;
                Shell32.Folder folder                   = sfvd.Folder;
                Shell32.Folder2 folder2                 = (Shell32.Folder2)folder;
                Shell32.FolderItem folderItem           = folder2.Self;

                String path                             = folderItem.Path;
                // The trailing backslash lets callers append a file name directly: 'C:\Docs'
                // becomes 'C:\Docs\', while 'C:\' stays as it is.
                if (!path.EndsWith("\\"))
                {
                    path                                += @"\";
                }

                return path;
            }
            catch (Exception exc)
            {
                Log.Write(LOG_SOURCE, @"Exception @ GetXPFolderPath: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_WARN);
                return "::{";
            }
        }

        /// <summary>
        /// Gets the files that are currently selected in a XP Windows Explorer instance.
        /// </summary>
        /// <param name="wba">Windows Explorer's COM object.</param>
        /// <returns>The file names of the selected files, path-included.</returns>
        private string GetXPSelectedFiles(IWebBrowserApp wba)
        {
            // Only a multiple selection is returned; one selected item or none gives an empty
            // string, which GetSelectedItem takes as its cue to look at the point. An item without
            // a path records file not found. An item that fails FileAvailable records file in use,
            // which replaces the permission code FileAvailable may have set. Both codes stay
            // recorded even when other items make the result non-empty.
            Shell32.IShellFolderViewDual sfvd       = (Shell32.IShellFolderViewDual)wba.Document;
            Shell32.Folder f                        = sfvd.Folder;
            Shell32.Folder2 f2                      = (Shell32.Folder2)f;
            Shell32.FolderItem fi                   = f2.Self;

            if (sfvd.SelectedItems().Count > 1)
            {
                string ret                          = string.Empty;

                foreach (Shell32.FolderItem item in sfvd.SelectedItems())
                {
                    string sItemPath                = item.Path;
                    if (sItemPath == string.Empty)
                    {
                        _lastError                  = WE_DOI_ERR_FILE_NOT_FOUND;
                    }
                    else if (!FileAvailable(sItemPath))
                    {
                        _lastError                  = WE_DOI_ERR_FILE_IN_USE;
                    }
                    else
                    {
                        // Paths are joined with '|' and no separator comes first, so 'C:\a.txt'
                        // followed by 'C:\b.txt' gives 'C:\a.txt|C:\b.txt'.
                        if (ret == string.Empty)
                        {
                            ret                     += sItemPath;
                        }
                        else
                        {
                            ret                     += (@"|" + sItemPath);
                        }
                    }
                }

                return ret;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the files that are currently pointed to by X and Y on XP.
        /// </summary>
        /// <param name="hwnd">Direct parent window handle</param>
        /// <param name="wnd">Snapped window handle.</param>
        /// <param name="x">X coord</param>
        /// <param name="y">Y coord</param>
        /// <param name="bExplorer">Is the window handle of a Windows Explorer instance?</param>
        /// <param name="basePath">The folder path of the Windows Explorer instance. Empty if not an explorer instance.</param>
        /// <returns>The full path of the file at the X/Y location; string.Empty on failure.</returns>
        private string GetXPFileAtPoint(long hwnd, long wnd, int x, int y, bool bExplorer, string basePath)
        {
            // The route depends on the system and the window. When Version.IsVista() or
            // Version.IsWin7() is true, it always uses the DirectUI lookup with the desktop
            // directory as base, even for an Explorer window. Otherwise a native COM object does
            // the hit test: mode 1 with no base path for the desktop classes, mode 0 with basePath
            // for an Explorer window. Any other window leaves the path empty and ends in file not
            // found, and an exception also records file not found.
            try
            {
                WindowsExplorerNativeDOI.IWindowsExplorerNative nativeExtractObject 
                                                                            = new WindowsExplorerNativeDOI.CWindowsExplorerNativeClass();

                StringBuilder sbString                                      = new StringBuilder(4096);
                GetClassName((IntPtr)hwnd, sbString, 4096);
                StringBuilder sbSnapped                                     = new StringBuilder(4096);
                GetClassName((IntPtr)wnd, sbSnapped, 4096);

                string sPath                                                = string.Empty;

                Log.Write(LOG_SOURCE, @"@GetXPFileAtPoint - HWND Class name: " + sbString, LogMessageType.VERBOSE_LEVEL_INFO);
                Log.Write(LOG_SOURCE, @"@GetXPFileAtPoint - WND Class name: " + sbSnapped, LogMessageType.VERBOSE_LEVEL_INFO);

                if (QUAREVAN.Utils.Version.IsVista() || QUAREVAN.Utils.Version.IsWin7())
                {
                    // Only _contents is kept. The code of a failed DirectUI lookup stays in
                    // _lastError, where GetSelectedItem picks it up.
                    return GetDirectUIFiles(true, string.Empty)._contents;
                }
                else if ((sbString.ToString().ToLower() == "progman") || (sbString.ToString().ToLower() == "workerw"))
                {
                    // The desktop classes 'progman' and 'workerw', compared in lower case, use
                    // mode 1 with no base path. GetFolder tests the same pair, and the answer
                    // comes back through sPath.
                    nativeExtractObject.GetSelectedFile(x, y, wnd, 1, string.Empty, ref sPath);

                    // An answer of '***' is reported as an unsupported folder, and no file is
                    // returned.
                    if (sPath.ToLower() == @"***")
                    {
                        Log.Write(LOG_SOURCE, @"X/Y are pointing at a folder.", LogMessageType.VERBOSE_LEVEL_WARN);
                        _lastError                                          = WE_DOI_ERR_UNSUPPORTED_FOLDER;
                        return string.Empty;
                    }

                    Log.Write(LOG_SOURCE, @"received " + sPath + @" from COM object.", LogMessageType.VERBOSE_LEVEL_INFO);

                    // Several paths come back joined by '|'. Each one is kept only if
                    // FileAvailable accepts it, and the survivors are joined again, so
                    // 'C:\a.txt|C:\b.txt' with b locked gives 'C:\a.txt'. When none survive, an
                    // empty string is returned and the code FileAvailable recorded stays in
                    // _lastError.
                    if (sPath.Contains(@"|"))
                    {
                        string[] asPaths                                    = sPath.Split(new char[] { '|' });
                        string sRet                                         = string.Empty;

                        foreach (string sNext in asPaths)
                        {
                            if (FileAvailable(sNext))
                            {
                                if (sRet == string.Empty)
                                {
                                    sRet                                    = sNext;
                                }
                                else
                                {
                                    sRet                                    += (@"|" + sNext);
                                }
                            }
                        }

                        return sRet;
                    }
                }
                else if (bExplorer)
                {
                    // Mode 0 passes the folder that GetXPFolderPath read, so the native lookup can
                    // answer with full paths. Its answer is handled the same way as in the desktop
                    // branch above.
                    nativeExtractObject.GetSelectedFile(x, y, wnd, 0, basePath, ref sPath);
                    
                    if (sPath.ToLower() == @"***")
                    {
                        Log.Write(LOG_SOURCE, @"X/Y are pointing at a folder.", LogMessageType.VERBOSE_LEVEL_WARN);
                        _lastError                                          = WE_DOI_ERR_UNSUPPORTED_FOLDER;
                        return string.Empty;
                    }

                    Log.Write(LOG_SOURCE, @"received " + sPath + @" from COM object.", LogMessageType.VERBOSE_LEVEL_INFO);

                    if (sPath.Contains(@"|"))
                    {
                        string[] asPaths                                    = sPath.Split(new char[] { '|' });
                        string sRet                                         = string.Empty;

                        foreach (string sNext in asPaths)
                        {
                            if (FileAvailable(sNext))
                            {
                                if (sRet == string.Empty)
                                {
                                    sRet                                    = sNext;
                                }
                                else
                                {
                                    sRet                                    += (@"|" + sNext);
                                }
                            }
                        }

                        return sRet;
                    }
                }

                // A single path must be non-empty, non-null and an existing file, checked in that
                // order, and the first failure records file not found. Only then does
                // FileAvailable decide.
                if (sPath == string.Empty)
                {
                    Log.Write(LOG_SOURCE, @"path is empty.", LogMessageType.VERBOSE_LEVEL_INFO);
                    _lastError                  = WE_DOI_ERR_FILE_NOT_FOUND;
                    return string.Empty;
                }

                if (sPath == null)
                {
                    Log.Write(LOG_SOURCE, @"path is null.", LogMessageType.VERBOSE_LEVEL_INFO);
                    _lastError                  = WE_DOI_ERR_FILE_NOT_FOUND;
                    return string.Empty;
                }

                // A folder path also fails File.Exists, so a folder that reaches this test is
                // reported as file not found.
                if (!System.IO.File.Exists(sPath))
                {
                    Log.Write(LOG_SOURCE, @"file at path [" + sPath + @"] does not exist.", LogMessageType.VERBOSE_LEVEL_INFO);
                    _lastError                  = WE_DOI_ERR_FILE_NOT_FOUND;
                    return string.Empty;
                }
                else
                {
                    if (!FileAvailable(sPath))
                    {
                        Log.Write(LOG_SOURCE, @"file at path [" + sPath + @"] is not available.", LogMessageType.VERBOSE_LEVEL_INFO);

                        // FileAvailable has already recorded permission denied or file in use;
                        // this keeps that code and fills in a code only when none is set.
                        if (_lastError == WE_DOI_NO_ERR)
                        {
                            _lastError              = WE_DOI_ERR_FILE_IN_USE;
                        }
                        return string.Empty;
                    }
                    else
                    {
                        return sPath;
                    }
                }
            }
            catch (Exception exc)
            {
                _lastError                  = WE_DOI_ERR_FILE_NOT_FOUND;
                Log.Write(LOG_SOURCE, @"Exception @ GetXPFileAtPoint: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the selected files in a Windows Vista+ desktop/explorer window.
        /// </summary>
        /// <param name="desktop">Is the window a desktop window?</param>
        /// <param name="basePath">The base path of the window, if it's an Explorer instance. Empty if desktop.</param>
        /// <returns>The return value</returns>
        private ExplorerReturnValue GetDirectUIFiles(bool desktop, string basePath)
        {
            // This finds the item under the stored point in a DirectUI view through UI Automation
            // and turns its display name into a full path. A multiple selection is handed to
            // GetDirectUISelectedFiles. Hidden extensions are resolved against the folder's files,
            // and a name that stays ambiguous or unresolved is settled by copying the item and
            // reading the clipboard. Any exception gives the general error, including
            // DeduceFileNameByElementIndex's ArgumentException for a missing folder.
            try
            {
                // pointElm is the element under the screen point and snapElm the element of the
                // snapped window. Candidates are searched below snapElm and compared with
                // pointElm.
                System.Windows.Point p                          = new System.Windows.Point(_x, _y);

                System.Windows.Automation.AutomationElement pointElm
                                                                = System.Windows.Automation.AutomationElement.FromPoint(p);
                System.Windows.Automation.AutomationElement snapElm
                                                                = System.Windows.Automation.AutomationElement.FromHandle((IntPtr)_wnd);

                // Candidates are list items of the snapped window's process anywhere in its
                // subtree. A window that exposes no list items is searched for edit controls
                // instead.
                System.Windows.Automation.Condition condFinder  = new System.Windows.Automation.AndCondition
                    (
                        new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ProcessIdProperty, snapElm.Current.ProcessId),
                        new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ControlTypeProperty, System.Windows.Automation.ControlType.ListItem)
                    );

                System.Windows.Automation.AutomationElementCollection elems
                                                                = snapElm.FindAll(System.Windows.Automation.TreeScope.Subtree, condFinder);

                if (elems.Count <= 0)
                {
                    System.Windows.Automation.Condition condFinder2
                                                                = new System.Windows.Automation.AndCondition
                        (
                            new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ProcessIdProperty, snapElm.Current.ProcessId),
                            new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ControlTypeProperty, System.Windows.Automation.ControlType.Edit)
                        );

                    elems                                       = snapElm.FindAll(System.Windows.Automation.TreeScope.Subtree, condFinder2);
                }

                string sBaseFolder                              = string.Empty;
                // The desktop lookup always uses the user's desktop directory; otherwise basePath
                // is used. Either way a trailing backslash is added so that the item name can be
                // appended.
                if (desktop)
                {
                    sBaseFolder                                 = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
                else
                {
                    sBaseFolder                                 = basePath;
                }

                if (!sBaseFolder.EndsWith("\\"))
                {
                    sBaseFolder                                 += @"\";
                }

                List<System.Windows.Automation.AutomationElement> targets
                                                                = new List<System.Windows.Automation.AutomationElement>();
                targets.Clear();

                string sFullFilePath                            = string.Empty;

                List<System.Windows.Automation.AutomationElement> temp
                                                                = new List<System.Windows.Automation.AutomationElement>();

                bool bMultiNames                                = false;

                // With two or more selected items the point is not examined at all, and every
                // selected file is returned. single is false, so GetDirectUISelectedFiles would
                // refuse a selection of exactly one.
                if (GetSelectedFileCount() > 1)
                {
                    return GetDirectUISelectedFiles(sBaseFolder, false);
                }

                System.Windows.Automation.AutomationElement target
                                                                = null;
                // The first candidate that is the element under the point, or contains it, becomes
                // the target. Two elements count as the same when the first two entries and the
                // last entry of their runtime IDs agree and their names match, ignoring case. For
                // example, when the point lands on text inside a list item, the item itself fails
                // the test, but a descendant of the point element's control type passes, so the
                // list item is chosen.
                foreach (System.Windows.Automation.AutomationElement elm in elems)
                {
                    System.Windows.Automation.Condition condFinder3
                                                                = new System.Windows.Automation.AndCondition
                        (
                            new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ProcessIdProperty, snapElm.Current.ProcessId),
                            new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ControlTypeProperty, pointElm.Current.ControlType)
                        );

                    bool bAtPoint                               = false;
                    if ((elm.GetRuntimeId()[0] == pointElm.GetRuntimeId()[0]) &&
                        (elm.GetRuntimeId()[1] == pointElm.GetRuntimeId()[1]) &&
                        (elm.GetRuntimeId()[elm.GetRuntimeId().Length - 1] == pointElm.GetRuntimeId()[pointElm.GetRuntimeId().Length - 1]) &&
                        (elm.Current.Name.ToLower() == pointElm.Current.Name.ToLower()))
                    {
                        bAtPoint                                = true;
                    }
                    else
                    {
                        System.Windows.Automation.AutomationElementCollection subElem
                                                                = elm.FindAll(System.Windows.Automation.TreeScope.Subtree, condFinder3);

                        foreach (System.Windows.Automation.AutomationElement el in subElem)
                        {
                            if ((el.GetRuntimeId()[0] == pointElm.GetRuntimeId()[0]) &&
                                (el.GetRuntimeId()[1] == pointElm.GetRuntimeId()[1]) &&
                                (el.GetRuntimeId()[el.GetRuntimeId().Length - 1] == pointElm.GetRuntimeId()[pointElm.GetRuntimeId().Length - 1]) &&
                                (el.Current.Name.ToLower() == pointElm.Current.Name.ToLower()))
                            {
                                bAtPoint                        = true;
                                break;
                            }
                        }
                    }

                    if (bAtPoint)
                    {
                        target                                  = elm;
                        break;
                    }
                }

                // No candidate was at the point, so there is no item to name.
                if (target == null)
                {
                    _lastError                                  = WE_DOI_ERR_FILE_NOT_FOUND;
                    return new ExplorerReturnValue()
                    {
                        _type                                   = -1,
                        _errCode                                = WE_DOI_ERR_FILE_NOT_FOUND,
                        _contents                               = string.Empty,
                        _path                                   = string.Empty,
                        _title                                  = string.Empty
                    };
                }

                // The item's display name is appended to the folder. With extensions hidden, a
                // name such as 'report' for 'report.txt' gives 'C:\Docs\report', which does not
                // exist and must be resolved below.
                string sFileName                                = target.Current.Name;

                sFullFilePath                                   = sBaseFolder + sFileName;

                if (FileExtensionsHidden())
                {
                    if (!System.IO.File.Exists(sFullFilePath))
                    {
                        bool bFound                             = false;
                        // This resolves a name without extension to one real file in the folder.
                        // It reports through bMultiNames when several files share that name, and
                        // through bFound when at least one match was seen.
                        sFullFilePath                           
                            = DeduceFileNameByElementIndex(sBaseFolder, target.Current.AutomationId, sFullFilePath, ref bMultiNames, ref bFound);

                        // An empty result means the name matched no visible file, or more than
                        // one. With several matches, such as 'report.txt' and 'report.pdf', the
                        // name alone can't pick one, so the item is copied and the file list is
                        // read back from the clipboard.
                        if (sFullFilePath == string.Empty)
                        {
                            if (bMultiNames)
                            {
                                // The item is added to the selection only if it was not selected,
                                // and it is removed again after the read, so when no exception
                                // occurs the selection ends as it began. At the count test above
                                // at most one item was selected, so the copy holds the target and
                                // at most one other file.
                                try
                                {
                                    System.Windows.Automation.SelectionItemPattern itemPattern
                                                                = target.GetCurrentPattern(System.Windows.Automation.SelectionItemPattern.Pattern)
                                                                as System.Windows.Automation.SelectionItemPattern;

                                    bool bOld                   =
                                                            itemPattern.Current.IsSelected;

                                    if ((itemPattern != null) && (!bOld))
                                    {
                                        itemPattern.AddToSelection();
                                    }

                                    // The copy shortcut goes to the foreground window. The
                                    // clipboard is emptied first, so that an earlier file list is
                                    // never read as the answer, and Explorer's list is waited for,
                                    // a second at most.
                                    System.Windows.Forms.Clipboard.Clear();
                                    QUAREVAN.Utils.KeyboardSimulator.SimulateStandardShortcut(QUAREVAN.Utils.StandardShortcut.Copy);
                                    for (int i = 0; (i < 20) && !System.Windows.Forms.Clipboard.ContainsFileDropList(); i++)
                                    {
                                        System.Threading.Thread.Sleep(50);
                                    }

                                    ExplorerReturnValue evRetValue
                                                                                            = new ExplorerReturnValue();

                                    // Each file of the drop list that passes FileAvailable is kept
                                    // and joined with '|'. _title and _path are set to the
                                    // directory of each file in turn, so they end with the last
                                    // file's directory, without a trailing backslash.
                                    if (System.Windows.Forms.Clipboard.ContainsFileDropList())
                                    {
                                        string tRet                  = string.Empty;

                                        string tPath                 = string.Empty;

                                        System.Collections.Specialized.StringCollection strFiles
                                                                    = System.Windows.Forms.Clipboard.GetFileDropList();
                                        foreach (string file in strFiles)
                                        {
                                            tPath                   = System.IO.Path.GetDirectoryName(file);

                                            evRetValue._title       = tPath;
                                            evRetValue._path        = tPath;
                                            if (tRet == string.Empty)
                                            {
                                                if (FileAvailable(file))
                                                {
                                                    tRet            += file;
                                                }
                                            }
                                            else
                                            {
                                                if (FileAvailable(file))
                                                {
                                                    tRet            += (@"|" + file);
                                                }
                                            }
                                        }

                                        // With no file that can be opened, the error is the one
                                        // FileAvailable recorded.
                                        evRetValue._type            = (tRet == string.Empty) ? -1 : 1;
                                        evRetValue._errCode         = (tRet == string.Empty) ? _lastError : WE_DOI_NO_ERR;
                                        evRetValue._contents        = tRet;

                                    }
                                    else
                                    {
                                        // If no file list reached the clipboard within the wait,
                                        // the selection is read from the shell view with single
                                        // true, so one selected item is accepted. This runs before
                                        // the selection is undone below, so the added item still
                                        // counts as selected.
                                        evRetValue                  = GetDirectUISelectedFiles(sBaseFolder, true);
                                    }

                                    // Only a selection that this code added is removed.
                                    if (!bOld)
                                    {
                                        itemPattern.RemoveFromSelection();
                                    }

                                    return evRetValue;
                                }
                                catch (Exception e)
                                {
                                    Log.Write(LOG_SOURCE, @"[multiple file names] Exception while trying to toggle selection on " + target.Current.Name
                                        + @". Exception: " + e.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                                    // A failure of the selection pattern, the clipboard or the
                                    // simulated copy is reported as an unsupported view.
                                    _lastError = WE_DOI_ERR_UNSUPPORTED_VIEW;
                                    return new ExplorerReturnValue()
                                    {
                                        _type = -1,
                                        _errCode = WE_DOI_ERR_UNSUPPORTED_VIEW,
                                        _contents = string.Empty,
                                        _path = string.Empty,
                                        _title = string.Empty
                                    };
                                }
                            }
                            else
                            {
                                // No visible file carries the item's name; a folder is one such
                                // item, because DeduceFileNameByElementIndex lists files only. The
                                // same copy and clipboard read as above decides what the item is.
                                if (!bFound)
                                {
                                    try
                                    {
                                        System.Windows.Automation.SelectionItemPattern itemPattern
                                                                    = target.GetCurrentPattern(System.Windows.Automation.SelectionItemPattern.Pattern)
                                                                    as System.Windows.Automation.SelectionItemPattern;

                                        bool bOld                   =
                                                                itemPattern.Current.IsSelected;

                                        if ((itemPattern != null) && (!bOld))
                                        {
                                            itemPattern.AddToSelection();
                                        }
                                        System.Windows.Forms.Clipboard.Clear();
                                        KeyboardSimulator.SimulateStandardShortcut(StandardShortcut.Copy);
                                        for (int i = 0; (i < 20) && !System.Windows.Forms.Clipboard.ContainsFileDropList(); i++)
                                        {
                                            System.Threading.Thread.Sleep(50);
                                        }

                                        ExplorerReturnValue evRetValue
                                                                    = new ExplorerReturnValue();

                                        if (System.Windows.Forms.Clipboard.ContainsFileDropList())
                                        {
                                            string tRet                  = string.Empty;
                                            string tPath                 = string.Empty;
                                            System.Collections.Specialized.StringCollection strFiles
                                                                        = System.Windows.Forms.Clipboard.GetFileDropList();
                                            // A copied folder also reaches FileAvailable here,
                                            // which can't open it for reading, so it is not kept.
                                            foreach (string file in strFiles)
                                            {
                                                tPath                   = System.IO.Path.GetDirectoryName(file);

                                                evRetValue._title       = tPath;
                                                evRetValue._path        = tPath;

                                                if (tRet == string.Empty)
                                                {
                                                    if (FileAvailable(file))
                                                    {
                                                        tRet            += file;
                                                    }
                                                }
                                                else
                                                {
                                                    if (FileAvailable(file))
                                                    {
                                                        tRet            += (@"|" + file);
                                                    }
                                                }

                                            }

                                            evRetValue._type            = (tRet == string.Empty) ? -1 : 1;
                                            evRetValue._errCode         = (tRet == string.Empty) ? _lastError : WE_DOI_NO_ERR;
                                            evRetValue._contents        = tRet;
                                        }
                                        else
                                        {
                                            evRetValue                  = GetDirectUISelectedFiles(sBaseFolder, true);
                                        }

                                        if (!bOld)
                                        {
                                            itemPattern.RemoveFromSelection();
                                        }

                                        return evRetValue;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Write(LOG_SOURCE, @"[bFound = false] Exception while trying to toggle selection on " + target.Current.Name
                                            + @". Exception: " + e.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                                        _lastError = WE_DOI_ERR_UNSUPPORTED_VIEW;
                                        return new ExplorerReturnValue()
                                        {
                                            _type = -1,
                                            _errCode = WE_DOI_ERR_UNSUPPORTED_VIEW,
                                            _contents = string.Empty,
                                            _path = string.Empty,
                                            _title = string.Empty
                                        };
                                    }
                                }
                            }

                            if (sFullFilePath == string.Empty)
                            {
                                _lastError = WE_DOI_ERR_FILE_NOT_FOUND;
                                return new ExplorerReturnValue()
                                {
                                    _type = -1,
                                    _errCode = WE_DOI_ERR_FILE_NOT_FOUND,
                                    _contents = string.Empty,
                                    _path = string.Empty,
                                    _title = string.Empty
                                };
                            }

                        }
                    }
                }

                // This is the success path: either the name resolved directly, or extensions are
                // visible. As on the other paths, the item has to be a file that can be opened; a
                // folder is unsupported.
                if (!System.IO.File.Exists(sFullFilePath) || !FileAvailable(sFullFilePath))
                {
                    // When the file exists but FileAvailable refused it, _lastError already holds
                    // the permission or in-use code, and that code is returned unchanged.
                    // Otherwise the path names a folder, reported as unsupported, or nothing at
                    // all.
                    if (!System.IO.File.Exists(sFullFilePath))
                    {
                        _lastError = System.IO.Directory.Exists(sFullFilePath) ? WE_DOI_ERR_UNSUPPORTED_FOLDER : WE_DOI_ERR_FILE_NOT_FOUND;
                    }

                    return new ExplorerReturnValue()
                    {
                        _type = -1,
                        _errCode = _lastError,
                        _contents = string.Empty,
                        _path = string.Empty,
                        _title = string.Empty
                    };
                }

                // On success, _title is the folder with its trailing backslash, and _lastError is
                // cleared so that an earlier code from this call does not linger.
                ExplorerReturnValue ret         = new ExplorerReturnValue();

                ret._type       = 1;
                ret._errCode    = WE_DOI_NO_ERR;
                ret._contents   = sFullFilePath;
                ret._path       = sFullFilePath;
                ret._title      = sBaseFolder;

                _lastError                      = WE_DOI_NO_ERR;

                return ret;
            }
            catch (Exception exc)
            {
                Log.Write(LOG_SOURCE, @"Exception @ GetDirectUIFiles. Exception: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                _lastError                      = WE_DOI_ERR_GENERAL;
                return new ExplorerReturnValue()
                {
                    _type = -1,
                    _errCode = WE_DOI_ERR_GENERAL,
                    _contents = string.Empty,
                    _path = string.Empty,
                    _title = string.Empty
                };
            }
        }
        
        /// <summary>
        /// Deduces the full file name of an item whose extension is hidden, by matching the names of the folder's visible files.
        /// </summary>
        /// <param name="baseFolder">The base folder of the search. Cannot be null or empty.</param>
        /// <param name="automationID">Search index of the element we're looking for.</param>
        /// <param name="fullFileName">The base full path of the file.</param>
        private string DeduceFileNameByElementIndex(string baseFolder, string automationID, string fullFileName, 
                                                                ref bool multipleNames, ref bool bFound)
        {
            // This matches fullFileName, a folder plus a name without extension, against each
            // non-hidden file of baseFolder, comparing the file's path without extension and
            // ignoring case. Exactly one match returns that file's path; none returns empty with
            // bFound false; two or more return empty with bFound and multipleNames true. For
            // example, 'C:\Docs\report' against 'report.txt' alone gives 'C:\Docs\report.txt', but
            // against 'report.txt' and 'report.pdf' it gives empty. Both ref flags are written on
            // every return.
            if ((baseFolder == null) || (baseFolder == string.Empty))
            {
                throw new ArgumentException(@"Invalid folder. Cannot be null or empty.");
            }

            if (!System.IO.Directory.Exists(baseFolder))
            {
                throw new ArgumentException(@"Invalid folder. Folder does not exist.");
            }
            
            if ((automationID != null) && (automationID != string.Empty))
            {
                Convert.ToInt32(automationID);
            }

            string [] sFolders                  = System.IO.Directory.GetDirectories(baseFolder);

            string[] nonfolders                 = System.IO.Directory.GetFiles(baseFolder);

            List<string> fileList               = new List<string>();

            int nUnhiddenCount                  = 0;
            string retFileName                  = string.Empty;

            foreach (string file in nonfolders)
            {
                System.IO.FileInfo fInfo        = new System.IO.FileInfo(file);
                // Hidden files never match, so a hidden 'report.txt' next to a visible
                // 'report.pdf' leaves a single match.
                if ((fInfo.Attributes & System.IO.FileAttributes.Hidden) != System.IO.FileAttributes.Hidden)
                {
                    // GetDirectoryName keeps the backslash of a drive root, so 'C:\a.txt' gives
                    // 'C:\'; only deeper folders need a backslash added before the name.
                    string tmp                  = System.IO.Path.GetDirectoryName(file);
                    if (!tmp.EndsWith(@"\"))
                    {
                        tmp                     += @"\";
                    }

                    tmp                         += (System.IO.Path.GetFileNameWithoutExtension(file));

                    // retFileName keeps the last match, but it is returned only when it is the
                    // only match.
                    if (tmp.ToLower() == fullFileName.ToLower())
                    {
                        retFileName                 = file;
                        bFound                      = true;
                        nUnhiddenCount++;
                    }

              
                    fileList.Add(file);
                }
            }

            if (nUnhiddenCount > 1)
            {
                bFound                      = true;
                multipleNames               = true;
                return string.Empty;
            }
            else if (nUnhiddenCount == 0)
            {
                bFound                       = false;
                multipleNames                = false;
                return string.Empty;
            }
            else
            {
                bFound                      = true;
                multipleNames               = false;
                return retFileName;
            }
        }

        /// <summary>
        /// Returns UI automation selected files.
        /// </summary>
        /// <param name="baseFolder">The base folder of the provided x/y coords.</param>
        /// <returns>The file names, path-included, selected in the UI. Concatenated with '|' if multiple, string.Empty on failure.</returns>
        private ExplorerReturnValue GetUIAutomationSelectedFiles(string baseFolder, bool single)
        {
            // This is the UI Automation path for a selection, used by GetDirectUISelectedFiles
            // when no browser object was matched. It collects the list items of the snapped
            // window's process whose selection pattern reports them selected, and turns each
            // item's value into a full path below baseFolder. Unlike DeduceFileNameByElementIndex,
            // a hidden extension resolves to the first file with that name; several files sharing
            // the name are not refused.
            ExplorerReturnValue evRetValue      = new ExplorerReturnValue();

            evRetValue._type                    = -1;
            evRetValue._path                    = string.Empty;
            evRetValue._title                   = string.Empty;
            evRetValue._contents                = string.Empty;

            string sBaseFolder                  = baseFolder;
            if (!sBaseFolder.EndsWith(@"\"))
            {
                sBaseFolder                     += @"\";
            }

            System.Windows.Point p              = new System.Windows.Point(_x, _y);

            System.Windows.Automation.AutomationElement pointElm
                                                = System.Windows.Automation.AutomationElement.FromPoint(p);
            System.Windows.Automation.AutomationElement snapElm
                                                = System.Windows.Automation.AutomationElement.FromHandle((IntPtr)_wnd);
             
            System.Windows.Automation.Condition condFinder
                                                = new System.Windows.Automation.AndCondition
                (
                    new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ProcessIdProperty, snapElm.Current.ProcessId),
                    new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ControlTypeProperty, System.Windows.Automation.ControlType.ListItem)
                );

            System.Windows.Automation.AutomationElementCollection elems
                                                = snapElm.FindAll(System.Windows.Automation.TreeScope.Subtree, condFinder);

            List<System.Windows.Automation.AutomationElement> targets
                                                = new List<System.Windows.Automation.AutomationElement>();

            foreach (System.Windows.Automation.AutomationElement it in elems)
            {
                System.Windows.Automation.SelectionItemPattern sip  
                                                = it.GetCurrentPattern(System.Windows.Automation.SelectionItemPattern.Pattern) 
                                                as System.Windows.Automation.SelectionItemPattern;

                if (sip.Current.IsSelected)
                {
                    targets.Add(it);
                }
            }

            // With single false, exactly one selected item is refused as file not found, the same
            // test GetDirectUISelectedFiles applies. These early returns leave _lastError
            // unchanged.
            if ((targets.Count == 1) && (!single))
            {
                return new ExplorerReturnValue()
                {
                    _errCode                        = WE_DOI_ERR_FILE_NOT_FOUND,
                    _contents                       = string.Empty,
                    _path                           = string.Empty,
                    _title                          = string.Empty,
                    _type                           = -1
                };
            }

            if (targets.Count < 1)
            {
                return new ExplorerReturnValue()
                {
                    _errCode                        = WE_DOI_ERR_FILE_NOT_FOUND,
                    _contents                       = string.Empty,
                    _path                           = string.Empty,
                    _title                          = string.Empty,
                    _type                           = -1
                };
            }
            else
            {
                string sRet                         = string.Empty;

                foreach (System.Windows.Automation.AutomationElement elem in targets)
                {
                    System.Windows.Automation.ValuePattern vp
                                                    = elem.GetCurrentPattern(System.Windows.Automation.ValuePattern.Pattern)
                                                    as System.Windows.Automation.ValuePattern;

                    // Items with an empty or null value are skipped without recording a code.
                    if ((vp.Current.Value != null) && (vp.Current.Value != string.Empty))
                    {
                        string fullPath             = sBaseFolder + vp.Current.Value;
                        bool bFound                 = false;

                        // When extensions are hidden, the name is matched against real files. When
                        // they are visible, it is the file's name; an item that is no file, such as
                        // a folder, is reported as unsupported and left out.
                        if (FileExtensionsHidden())
                        {
                            // The folder is scanned using the baseFolder argument as passed, while
                            // fullPath uses the copy with a trailing backslash, and the comparison
                            // ignores case. For example, base 'C:\Docs' and value 'Report' give
                            // 'C:\Docs\Report', which matches 'C:\Docs\report.txt', and that
                            // file's path replaces fullPath.
                            string [] folderFiles   = System.IO.Directory.GetFiles(baseFolder);

                            foreach (string file in folderFiles)
                            {
                                string tmp          = System.IO.Path.GetDirectoryName(file).ToLower();
                                
                                if (!tmp.EndsWith(@"\"))
                                {
                                    tmp             += @"\";
                                }

                                tmp                 += (System.IO.Path.GetFileNameWithoutExtension(file));

                                if (fullPath.ToLower() == tmp.ToLower())
                                {
                                    fullPath        = file;
                                    bFound          = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bFound                  = System.IO.File.Exists(fullPath);
                        }

                        if (bFound)
                        {
                            // An item that throws is logged and skipped, so it does not stop the
                            // remaining items.
                            try
                            {
                                if (FileAvailable(fullPath))
                                {
                                    if (sRet == string.Empty)
                                    {
                                        sRet            += fullPath;
                                    }
                                    else
                                    {
                                        sRet            += (@"|" + fullPath);
                                    }
                                }
                                else
                                {
                                    Log.Write(LOG_SOURCE, @"@GetUIAutomationSelectedFiles - File: " + fullPath + @". Is not available. Skipping", 
                                                            LogMessageType.VERBOSE_LEVEL_WARN);
                                }
                            }
                            catch (Exception exc)
                            {
                                Log.Write(LOG_SOURCE, @"@GetUIAutomationSelectedFiles - File: " + fullPath + @". Is not available [Received exception: " + exc.ToString()
                                    + @"]. Skipping", LogMessageType.VERBOSE_LEVEL_WARN);
                            }
                        }
                        else
                        {
                            _lastError              = WE_DOI_ERR_UNSUPPORTED_FOLDER;
                        }
                    }
                }

                // When no file was kept, the recorded code is returned, or file in use when none
                // was recorded. On success _title is baseFolder as passed, which may lack the
                // trailing backslash that the paths received.
                if (sRet == string.Empty)
                {
                    if (_lastError == WE_DOI_NO_ERR)
                    {
                        _lastError                  = WE_DOI_ERR_FILE_IN_USE;
                    }

                    evRetValue._type                = -1;
                    evRetValue._errCode             = _lastError;
                    evRetValue._contents            = string.Empty;
                    evRetValue._path                = string.Empty;
                    evRetValue._title               = string.Empty;
                }
                else
                {
                    evRetValue._type                = 1;
                    evRetValue._errCode             = WE_DOI_NO_ERR;
                    evRetValue._contents            = sRet;
                    evRetValue._path                = sRet;
                    evRetValue._title               = baseFolder;
                }

                return evRetValue;
            }
        }

        /// <summary>
        /// Gets files from an Explorer folder that is in DirectUI mode.
        /// </summary>
        /// <param name="baseFolder">File's base folder.</param>
        /// <param name="single">TRUE if simply getting a single file.</param>
        /// <returns>A string, containing the folder name of the located files (or empty if failure).</returns>
        private ExplorerReturnValue GetDirectUISelectedFiles(string baseFolder, bool single)
        {
            // When a browser object was matched, the selection is read straight from the Explorer
            // shell view. QueryService on the browser yields an object cast to IShellBrowser,
            // whose active view is cast to IFolderView2 to fetch the selected items as a shell
            // item array. GetSelectedFileCount and GetFolder use the same identifiers and the same
            // chain. With no browser object, it falls back to GetUIAutomationSelectedFiles with
            // the same arguments.
            string sSelectedFiles           = string.Empty;

            ExplorerReturnValue evRetValue  = new ExplorerReturnValue();

            evRetValue._type                = -1;
            evRetValue._path                = string.Empty;
            evRetValue._title               = string.Empty;
            evRetValue._contents            = string.Empty;

            if (_wba == null)
            {
                return GetUIAutomationSelectedFiles(baseFolder, single);
            }

            IServiceProvider iSrvProv       = (IServiceProvider)_wba;

            object ppvObject                = new object();
            Guid sid                        = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");
            Guid riid                       = new Guid("000214E2-0000-0000-C000-000000000046");

            iSrvProv.QueryService(ref sid, ref riid, out ppvObject);

            Microsoft.WindowsAPICodePack.Controls.IShellBrowser isb
                                                                    = (Microsoft.WindowsAPICodePack.Controls.IShellBrowser)ppvObject;

            Microsoft.WindowsAPICodePack.Controls.IShellView ppshv  = null;
            isb.QueryActiveShellView(ref ppshv);

            Microsoft.WindowsAPICodePack.Controls.IFolderView2 ifv2
                                                                    = (Microsoft.WindowsAPICodePack.Controls.IFolderView2)ppshv;

            Microsoft.WindowsAPICodePack.Shell.IShellItemArray ppenum 
                                                                    = null;

            ifv2.GetSelection(false, ref ppenum);

            uint count              = 0;

            ppenum.GetCount(ref count);

            // With single false, one selected item is refused, because GetDirectUIFiles passes
            // false only after counting two or more. With single true, the one item is accepted.
            if ((count == 1) && (!single))
            {
                return new ExplorerReturnValue()
                {
                    _errCode                    = WE_DOI_ERR_FILE_NOT_FOUND,
                    _contents                   = string.Empty,
                    _path                       = string.Empty,
                    _title                      = string.Empty,
                    _type                       = -1
                };
            }

            // Items are visited in the order of the array, and each one contributes at most one
            // path.
            if (count >= 1)
            {
                Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO sfgao
                                                    = default(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO);

                for (uint i = 0; i < count; i++)
                {
                    Microsoft.WindowsAPICodePack.Shell.IShellItem itemRetrieved 
                                                        = null;
                    ppenum.GetItemAt(i, ref itemRetrieved);

                    // GetAttributes is asked only for the folder bit, so the result equals
                    // SFGAO_FOLDER exactly when the item is a folder. Folders are skipped with
                    // unsupported folder recorded, and the other items still count.
                    itemRetrieved.GetAttributes(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO.SFGAO_FOLDER, ref sfgao);

                    if (sfgao == Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO.SFGAO_FOLDER)
                    {
                        _lastError          = WE_DOI_ERR_UNSUPPORTED_FOLDER;

                        continue;
                    }
                    else
                    {
                        IntPtr pStr        = IntPtr.Zero;

                        // The item's desktop absolute parsing name is taken as its path. The
                        // string is allocated by the shell, so it is released with FreeCoTaskMem
                        // once it has been copied into a managed string.
                        itemRetrieved.GetDisplayName(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, ref pStr);
                        String name        = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pStr);

                        // An item whose name contains '$Recycle.Bin' ends the whole call with
                        // unsupported folder and discards files already gathered; _lastError is
                        // not set on this path.
                        if (name.Contains(@"$Recycle.Bin"))
                        {
                            evRetValue._type       = -1;
                            evRetValue._errCode    = WE_DOI_ERR_UNSUPPORTED_FOLDER;

                            return evRetValue;
                        }

                        evRetValue._title       = System.IO.Path.GetDirectoryName(name);

                        if (!evRetValue._title.EndsWith("\\"))
                        {
                            evRetValue._title   += (@"\");
                        }

                        // A file that fails FileAvailable is logged and skipped, leaving its code
                        // in _lastError for the empty-result case below.
                        if (!FileAvailable(name))
                        {
                            Log.Write(LOG_SOURCE, @"File: " + name + @". Is not available. Skipping", LogMessageType.VERBOSE_LEVEL_WARN);
                        }
                        else
                        {
                            if (sSelectedFiles == string.Empty)
                            {
                                sSelectedFiles          += name;
                            }
                            else
                            {
                                sSelectedFiles          += (@"|" + name);
                            }
                        }
                    }
                }

                // An empty result takes the recorded code, or file in use when none was recorded.
                // Success returns the '|'-joined paths with baseFolder as _title, replacing the
                // per-item directory written above.
                if (sSelectedFiles == string.Empty)
                {
                    if (_lastError == WE_DOI_NO_ERR)
                    {
                        _lastError          = WE_DOI_ERR_FILE_IN_USE;
                    }

                    evRetValue._type        = -1;
                    evRetValue._errCode     = _lastError;
                    evRetValue._contents    = string.Empty;
                    evRetValue._path        = string.Empty;
                    evRetValue._title       = string.Empty;
                }
                else
                {
                    evRetValue._type        = 1;
                    evRetValue._errCode     = WE_DOI_NO_ERR;
                    evRetValue._contents    = sSelectedFiles;
                    evRetValue._path        = sSelectedFiles;
                    evRetValue._title       = baseFolder;
                }

                return evRetValue;
            }

            // With no selected item at all, the result is file not found.
            evRetValue._errCode             = WE_DOI_ERR_FILE_NOT_FOUND;
            evRetValue._contents            = string.Empty;
            evRetValue._path                = string.Empty;
            evRetValue._title               = string.Empty;
            evRetValue._type                = -1;

            return evRetValue;
        }

        /// <summary>
        /// This counts the selected items of the matched Explorer window through the same
        /// shell-view chain as GetDirectUISelectedFiles, and counts through UI Automation when no
        /// browser object is set. GetDirectUIFiles uses the count only to choose between the point
        /// and the whole selection.
        /// </summary>
        private int GetSelectedFileCount()
        {
            if (_wba == null)
            {
                Log.Write(LOG_SOURCE, @"Web Browser Application instance is NULL. Trying UI Automation.", LogMessageType.VERBOSE_LEVEL_INFO);
                return GetUIAutomationSelectedFilesCount();
            }

            IServiceProvider iSrvProv       = (IServiceProvider)_wba;

            object ppvObject                = new object();
            Guid sid                        = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");
            Guid riid                       = new Guid("000214E2-0000-0000-C000-000000000046");

            iSrvProv.QueryService(ref sid, ref riid, out ppvObject);

            Microsoft.WindowsAPICodePack.Controls.IShellBrowser isb
                                                                    = (Microsoft.WindowsAPICodePack.Controls.IShellBrowser)ppvObject;

            Microsoft.WindowsAPICodePack.Controls.IShellView ppshv  = null;
            isb.QueryActiveShellView(ref ppshv);

            Microsoft.WindowsAPICodePack.Controls.IFolderView2 ifv2
                                                                    = (Microsoft.WindowsAPICodePack.Controls.IFolderView2)ppshv;

            Microsoft.WindowsAPICodePack.Shell.IShellItemArray ppenum 
                                                                    = null;

            ifv2.GetSelection(false, ref ppenum);

            uint count              = 0;

            ppenum.GetCount(ref count);

            return System.Convert.ToInt32(count);
        }

        /// <summary>
        /// This counts list items of the snapped window's process, anywhere below that window,
        /// whose selection pattern reports them selected. It reads _x, _y and _wnd as set by
        /// GetSelectedItem.
        /// </summary>
        private int GetUIAutomationSelectedFilesCount()
        {
            System.Windows.Point p              = new System.Windows.Point(_x, _y);

            System.Windows.Automation.AutomationElement pointElm
                                                = System.Windows.Automation.AutomationElement.FromPoint(p);
            System.Windows.Automation.AutomationElement snapElm
                                                = System.Windows.Automation.AutomationElement.FromHandle((IntPtr)_wnd);
             
            System.Windows.Automation.Condition condFinder
                                                = new System.Windows.Automation.AndCondition
                (
                    new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ProcessIdProperty, snapElm.Current.ProcessId),
                    new System.Windows.Automation.PropertyCondition(System.Windows.Automation.AutomationElement.ControlTypeProperty, System.Windows.Automation.ControlType.ListItem)
                );

            System.Windows.Automation.AutomationElementCollection elems
                                                = snapElm.FindAll(System.Windows.Automation.TreeScope.Subtree, condFinder);

            int nItems                          = 0;

            foreach (System.Windows.Automation.AutomationElement it in elems)
            {
                System.Windows.Automation.SelectionItemPattern sip  
                                                = it.GetCurrentPattern(System.Windows.Automation.SelectionItemPattern.Pattern) 
                                                as System.Windows.Automation.SelectionItemPattern;

                if (sip.Current.IsSelected)
                {
                    ++nItems;
                }
            }

            Log.Write(LOG_SOURCE, @"Total selected count: " + nItems.ToString(), LogMessageType.VERBOSE_LEVEL_INFO);
            return nItems;
        }

        /// <summary>
        /// Deduces old file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>-1 on failure, otherwise, the index of the element.</returns>
        private int DeduceFileName(string fileName)
        {
            // This maps the stored point to a position in the snapped window's grid. The
            // multiple-view pattern's view name decides what is returned: the row for 'details' or
            // 'list', the cell's AutomationId parsed as a number for 'content', and the column for
            // any other view. A window without that pattern, or a point outside every cell, gives
            // -1.
            System.Windows.Point pointer    = new System.Windows.Point(_x, _y);
            System.Windows.Automation.AutomationElement hParent
                                            = System.Windows.Automation.AutomationElement.FromHandle((IntPtr)_wnd);

            System.Windows.Rect rectBounding   = hParent.Current.BoundingRectangle;

            int nItemDistance               = System.Convert.ToInt32(rectBounding.X - _x);

            bool bDetails                   = false;
            bool bContent                   = false;

            object pattern;
            if (hParent.TryGetCurrentPattern(System.Windows.Automation.MultipleViewPattern.Pattern, out pattern))
            {
                System.Windows.Automation.MultipleViewPattern mvp
                                            = pattern
                                            as System.Windows.Automation.MultipleViewPattern;
                
                if ((mvp.GetViewName(mvp.Current.CurrentView).ToLower() == "details") || (mvp.GetViewName(mvp.Current.CurrentView).ToLower() == "list"))
                {
                    bDetails                = true;
                    bContent                = false;
                }
                else if (mvp.GetViewName(mvp.Current.CurrentView).ToLower() == "content")
                {
                    bContent                = true;
                    bDetails                = false;
                }
                else
                {
                    bDetails                = false;
                    bContent                = false;
                }
            }
            else
            {
                return -1;
            }

            int iColumn                     = 0;
            int iRow                        = 0;

            System.Windows.Automation.AutomationPattern [] supportedPatterns
                                            = hParent.GetSupportedPatterns();
            foreach (System.Windows.Automation.AutomationPattern ap in supportedPatterns)
            {
                object grid;

                // Each supported pattern is tried, and only a grid pattern is walked. Cells are
                // visited row by row, and the first cell whose bounding rectangle contains the
                // point decides. For example, a point in row 3, column 1 returns 3 in the details
                // view and 1 in a view with another name.
                if ((hParent.TryGetCurrentPattern(ap, out grid)) && (grid is System.Windows.Automation.GridPattern))
                {
                    System.Windows.Automation.GridPattern gp 
                                            = grid as System.Windows.Automation.GridPattern;

                    for (int r = 0; r < gp.Current.RowCount; r++)
                    {
                        iRow                = r;

                        for (int c = 0; c < gp.Current.ColumnCount; c++)
                        {
                            iColumn         = c;

                            System.Windows.Automation.AutomationElement el
                                            = gp.GetItem(r, c);

                            if (el.Current.BoundingRectangle.Contains(pointer))
                            {
                                if (bDetails)
                                {
                                    return iRow;
                                }
                                else if (bContent)
                                {
                                    return System.Convert.ToInt32(el.Current.AutomationId);
                                }
                                else
                                {
                                    return iColumn;
                                }
                            }
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns {true} if the file is accessible, {false} otherwise.
        /// </summary>
        /// <param name="file">File name.</param>
        /// <returns>{true} if the file is accessible, {false} otherwise.</returns>
        private bool FileAvailable(string file)
        {
            // Two tests run in order. A deny rule in the file's access list whose identity equals
            // the current account name gives permission denied; a failed open for reading, which
            // also covers a missing or locked file, gives file in use. Only the failing test
            // records its code in _lastError, and a success leaves _lastError untouched.
            bool isFileUnavailable              = false;

            System.Security.Principal.WindowsPrincipal principal 
                                                = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

            try
            {
                System.Security.AccessControl.FileSecurity fs
                                                    = System.IO.File.GetAccessControl(file);

                foreach (System.Security.AccessControl.FileSystemAccessRule fsar in fs.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
                {
                    string userName                 = fsar.IdentityReference.Value;

                    // Only rules that name the account itself can match, because group identities
                    // are not compared, and Allow rules are ignored.
                    if ((userName == principal.Identity.Name) 
                        && (fsar.AccessControlType == System.Security.AccessControl.AccessControlType.Deny))
                    {
                        _lastError                  = WE_DOI_ERR_PERMISSION_DENIED;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // A missing file, or an access list that can't be read, leaves the read open below
                // to decide.
                Log.Write(LOG_SOURCE, @"Exception while reading the access rules of file [" + file + @"]: " + e.ToString(), 
                                                                                                 LogMessageType.VERBOSE_LEVEL_WARN);
            }

            try
            {
                // The stream is opened and closed at once, because whether it opens is the whole
                // test.
                using (System.IO.FileStream fs2     = System.IO.File.OpenRead(file))
                {
                    fs2.Close();

                    isFileUnavailable               = false;
                }
            }
            catch (Exception e)
            {
                Log.Write(LOG_SOURCE, @"Exception while trying to open file [" + file + @"] for reading: " + e.ToString(), 
                                                                                                 LogMessageType.VERBOSE_LEVEL_ERROR);

                isFileUnavailable                           = true;
            }
            
            if (isFileUnavailable)
            {
                //
                // File doesn't exist or it's being used
                //
                _lastError                                  = WE_DOI_ERR_FILE_IN_USE;
                return false;
            }

            return true;
        }

        private bool FolderAvailable(string path)
        {
            // This applies only FileAvailable's deny-rule test, to a directory. A deny rule naming
            // the current account records permission denied and answers false; every other case
            // answers true, including a folder that does not exist.
            System.Security.Principal.WindowsPrincipal principal 
                                                = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

            try
            {
                System.Security.AccessControl.DirectorySecurity ds
                                                    = System.IO.Directory.GetAccessControl(path);

                foreach (System.Security.AccessControl.FileSystemAccessRule fsar in ds.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
                {
                    string userName                 = fsar.IdentityReference.Value;

                    if ((userName == principal.Identity.Name) 
                        && (fsar.AccessControlType == System.Security.AccessControl.AccessControlType.Deny))
                    {
                        _lastError                  = WE_DOI_ERR_PERMISSION_DENIED;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // An access list that can't be read holds no deny rule that can be seen.
                Log.Write(LOG_SOURCE, @"Exception while reading the access rules of folder [" + path + @"]: " + e.ToString(), 
                                                                                                 LogMessageType.VERBOSE_LEVEL_WARN);
            }

            return true;
        }

        /// <summary>
        /// Returns the folder of the open Windows Explorer window.
        /// </summary>
        /// <param name="wnd">Window handle.</param>
        /// <param name="folderName">Out parameter that get filled with the folder name on success or folder name.</param>
        /// <returns>int error code</returns>
        private int GetFolder(long wnd, ref string folderName)
        {
            // This resolves the target folder of a window handle without the fields
            // GetSelectedItem sets. It climbs to the top-level ancestor and matches it against the
            // shell's Explorer windows as GetSelectedItem does. A legacy list view gives the
            // folder the window shows, and a DirectUI view gives a folder only when exactly one
            // item is selected and that item is a folder. Failing those, a desktop ancestor gives
            // the user's desktop, and any other case returns unsupported folder. On success
            // folderName ends with a backslash.
            Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO sfgao
                                                    = default(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO);

            StringBuilder sbClassName               = new StringBuilder(1024);
            GetClassName((IntPtr)wnd, sbClassName, 1024);

            IntPtr hParent                          = GetParent((IntPtr)wnd);
            IntPtr hTemp                            = IntPtr.Zero;

            for (; hParent != IntPtr.Zero; hParent = GetParent(hParent))
            {
                hTemp                               = hParent;
            }

            IShellWindows swspShellWindows          = new ShellWindowsClass();

            foreach (WebBrowser itWebBrowser in swspShellWindows)
            {
                string sExplorerName                = System.IO.Path.GetFileNameWithoutExtension(itWebBrowser.FullName).ToLower();
                if ((sExplorerName.ToLower() == @"explorer") && (itWebBrowser.HWND == (long)hTemp))
                {
                    Log.Write(LOG_SOURCE, @"Found windows explorer. Class name: " + sbClassName, 
                                                            LogMessageType.VERBOSE_LEVEL_INFO);

                    IWebBrowserApp wba              = itWebBrowser;

                    if (sbClassName.ToString().ToLower() == @"syslistview32")
                    {
                        // GetXPFolderPath has already appended the backslash. The marker '::{'
                        // gets one too but still starts with '::{', so the test below catches it,
                        // and folderName is written even then.
                        string sWindowsXPFolder     = GetXPFolderPath(wba);
                        if (!sWindowsXPFolder.EndsWith("\\"))
                        {
                            sWindowsXPFolder        += @"\";
                        }

                        folderName                  = sWindowsXPFolder;

                        if (sWindowsXPFolder.StartsWith(@"::{"))
                        {
                            return WE_DOI_ERR_UNSUPPORTED_FOLDER;
                        }

                        return WE_DOI_NO_ERR;
                    }
                    else if (sbClassName.ToString().ToLower() == @"directuihwnd")
                    {
                        IServiceProvider iSrvProv   = (IServiceProvider)wba;

                        object ppvObject            = new object();
                        Guid sid                    = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");
                        Guid riid                   = new Guid("000214E2-0000-0000-C000-000000000046");

                        iSrvProv.QueryService(ref sid, ref riid, out ppvObject);

                        Microsoft.WindowsAPICodePack.Controls.IShellBrowser isb
                                                    = (Microsoft.WindowsAPICodePack.Controls.IShellBrowser)ppvObject;

                        Microsoft.WindowsAPICodePack.Controls.IShellView ppshv
                                                    = null;
                        isb.QueryActiveShellView(ref ppshv);

                        Microsoft.WindowsAPICodePack.Controls.IFolderView2 ifv2
                                                    = (Microsoft.WindowsAPICodePack.Controls.IFolderView2)ppshv;

                        Microsoft.WindowsAPICodePack.Shell.IShellItemArray ppenum 
                                                    = null;
                        ifv2.GetSelection(false, ref ppenum);

                        uint count                  = 0;

                        // Unlike the list-view route, the DirectUI route targets the selected
                        // subfolder, not the folder the window shows.
                        ppenum.GetCount(ref count);

                        // A folder is returned from the selection only when one item is selected
                        // and that item is itself a folder. Its absolute parsing name becomes the
                        // result.
                        if (count == 1)
                        {
                            Microsoft.WindowsAPICodePack.Shell.IShellItem itemRetrieved 
                                                    = null;
                            ppenum.GetItemAt(0, ref itemRetrieved);

                            itemRetrieved.GetAttributes(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO.SFGAO_FOLDER, ref sfgao);

                            if (sfgao == Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SFGAO.SFGAO_FOLDER)
                            {
                                IntPtr pStr     = IntPtr.Zero;
                                itemRetrieved.GetDisplayName(Microsoft.WindowsAPICodePack.Shell.ShellNativeMethods.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, 
                                                                                                                                ref pStr);
                                String name     = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
                                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pStr);

                                // A selected folder whose name contains '$Recycle.Bin' is refused.
                                if (name.Contains(@"$Recycle.Bin"))
                                {
                                    return WE_DOI_ERR_UNSUPPORTED_FOLDER;
                                }

                                // For example, a selected folder 'C:\Docs\Sub' becomes
                                // 'C:\Docs\Sub\'.
                                folderName      = name;

                                if (!folderName.EndsWith("\\"))
                                {
                                    folderName  += @"\";
                                }

                                return WE_DOI_NO_ERR;
                            }
                        }
                    }
                }
            }

            // This is reached when no Explorer window produced a folder, including a DirectUI
            // window without a single selected folder. Only the desktop classes are accepted here.
            StringBuilder   sbHWNDClassName         = new StringBuilder(4096);

            GetClassName(hTemp, sbHWNDClassName, 4096);

            string sFolderName                      = string.Empty;
            if ((sbHWNDClassName.ToString().ToLower() == @"progman") || (sbHWNDClassName.ToString().ToLower() == @"workerw"))
            {
                sFolderName         = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            if (sFolderName == string.Empty)
            {
                Log.Write(LOG_SOURCE, @"Failed to find folder from window handle: " + wnd.ToString() + @", extracted window class is: " + sbHWNDClassName.ToString(), 
                                                                                                                LogMessageType.VERBOSE_LEVEL_ERROR);
                return WE_DOI_ERR_UNSUPPORTED_FOLDER;
            }
            else
            {
                if (!sFolderName.EndsWith("\\"))
                {
                    sFolderName                     += @"\";
                }

                folderName                          = sFolderName;
                return WE_DOI_NO_ERR;
            }
        }

        /// <summary>
        /// This reads the current user's HideFileExt value under Explorer's Advanced settings and
        /// converts it to a bool, so a nonzero value means extensions are hidden. A missing value
        /// converts to false, and a missing key, or any other failure, is logged and also answers
        /// false, so names are then taken as complete file names.
        /// </summary>
        private bool FileExtensionsHidden()
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\" 
                + @"Explorer\Advanced");
            try
            {
                return Convert.ToBoolean(regKey.GetValue(@"HideFileExt"));
            }
            catch (Exception exc)
            {
                Log.Write(LOG_SOURCE, @"Exception @ FileExtensionsHidden - Exception: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                return false;
            }
            finally
            {
                // The key is closed on every path, including the return from the catch.
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// This returns the error recorded by the most recent helper. GetSelectedItem clears the
        /// value when it starts.
        /// </summary>
        private int GetLastError()
        {
            return _lastError;
        }
    }
}
