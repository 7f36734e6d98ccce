/*
 * Tests drive WindowsExplorerDataExtractor through IWEDOI, giving it a desktop list-view handle
 * and working with files in the user's Desktop folder. File tests create their own files and
 * delete them in finally blocks.
 */
using System;
using System.IO;
using WindowsExplorer.DOI;
using Xunit;

public class ExplorerDOITests
{
    /// <summary>
    /// The stand-in desktop's list view: Progman > SHELLDLL_DefView > SysListView32 (stubs/native/user32.c).
    /// </summary>
    private const long DesktopListView = 0x20030;

    /// <summary>
    /// xUnit builds a new test-class instance per test, so each test gets its own extractor.
    /// </summary>
    private readonly IWEDOI _doi = new WindowsExplorerDataExtractor();

    [Fact]
    public void FullFileNameJoinsTheFolderAndTheFileName()
    {
        // The upload path's folders are dropped and only "report.pdf" is kept. It is appended to
        // "C:\Docs\" to give "C:\Docs\report.pdf", and _contents must hold that same path.
        ExplorerReturnValue full = _doi.GetFullFileName(new ExplorerReturnValue { _path = @"C:\Docs\", _type = 1 }, "/tmp/upload/report.pdf");

        Assert.Equal(@"C:\Docs\report.pdf", full._path);
        Assert.Equal(full._path, full._contents);
    }

    [Fact]
    public void FileExistsLooksInTheDesktopFolder()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string file = Path.Combine(desktop, "explorer-doi-test.txt");
        // The Desktop folder may be absent on a test machine, and CreateDirectory does nothing
        // when it already exists.
        Directory.CreateDirectory(desktop);
        File.WriteAllText(file, "test");
        try
        {
            // The handle resolves to the Desktop folder, so only bare file names are passed.
            Assert.True(_doi.FileExists(DesktopListView, "explorer-doi-test.txt"));
            Assert.False(_doi.FileExists(DesktopListView, "explorer-doi-missing.txt"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void SetFileMovesTheUploadIntoTheDesktopFolderOverAFileOfThatName()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string posted = Path.Combine(desktop, "explorer-doi-posted.txt");
        // GetTempFileName creates an empty file, which is then filled with "new".
        string upload = Path.GetTempFileName();
        Directory.CreateDirectory(desktop);
        File.WriteAllText(posted, "old");
        File.WriteAllText(upload, "new");
        try
        {
            // A result of 0 means success. The upload must have replaced "old" in the posted file
            // and no longer exist at its temp path.
            Assert.Equal(0, _doi.SetFile(DesktopListView, upload, "explorer-doi-posted.txt"));
            Assert.Equal("new", File.ReadAllText(posted));
            Assert.False(File.Exists(upload));
        }
        finally
        {
            File.Delete(posted);
        }
    }

    [Fact]
    public void EnoughSpaceComparesWithTheFreeSpaceOfTheDesktopFolder()
    {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

        Assert.True(_doi.EnoughSpace(DesktopListView, 1024));
        // No drive has long.MaxValue bytes free, so this request must fail, while 1024 bytes fits.
        Assert.False(_doi.EnoughSpace(DesktopListView, long.MaxValue));
    }

    [Fact]
    public void NothingAtThePointOnTheDesktopIsFileNotFound()
    {
        // The native helper's GetSelectedFile sets the path to empty, so nothing is found at (10,
        // 10). The result is then a _type of -1 with the file-not-found code.
        ExplorerReturnValue selected = _doi.GetSelectedItem(10, 10, DesktopListView);

        Assert.Equal(-1, selected._type);
        Assert.Equal(WindowsExplorerDataExtractor.WE_DOI_ERR_FILE_NOT_FOUND, selected._errCode);
    }
}
