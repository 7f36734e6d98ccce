// Does the Shopper's part: loads the DOIs and calls them as the Shopper does, printing each result.
using System;
using System.IO;
using System.Runtime.InteropServices;
using DOI;
using Microsoft.Office.Interop.Outlook;
using WindowsExplorer.DOI;

static class Program
{
    /// <summary>
    /// A zero parent searches the top-level windows, and each nested call searches the children of
    /// the window the previous call found.
    /// </summary>
    [DllImport("user32.dll")]
    static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    static void Main()
    {
        // The desktop's list view: Progman > SHELLDLL_DefView > SysListView32.
        IntPtr desktop = FindWindowEx(FindWindowEx(FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null), IntPtr.Zero, "SysListView32", null);
        // The desktop folder is created if it is missing, so the write below can't fail for want
        // of it. FileExists and SetFile then look for this one file, and it is deleted afterwards.
        string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string file = Path.Combine(desktopFolder, "doi-example.txt");
        Directory.CreateDirectory(desktopFolder);
        File.WriteAllText(file, "example");

        IWEDOI explorer = new WindowsExplorerDataExtractor();
        ExplorerReturnValue full = explorer.GetFullFileName(new ExplorerReturnValue { _path = @"C:\Docs\" }, @"D:\tmp\report.pdf");
        Console.WriteLine("GetFullFileName: " + full._path);
        // The two calls differ only in the name: one was written above and one never was.
        Console.WriteLine("FileExists(doi-example.txt) on the desktop: " + explorer.FileExists((long)desktop, "doi-example.txt"));
        Console.WriteLine("FileExists(missing.txt) on the desktop: " + explorer.FileExists((long)desktop, "missing.txt"));
        ExplorerReturnValue selected = explorer.GetSelectedItem(10, 10, (long)desktop);
        Console.WriteLine("GetSelectedItem at 10,10 on the desktop: _type " + selected._type + ", _errCode " + selected._errCode);
        Console.WriteLine("EnoughSpace(1 KB) on the desktop: " + explorer.EnoughSpace((long)desktop, 1024));
        // This asks for more bytes than any volume holds, to show the other outcome.
        Console.WriteLine("EnoughSpace(long.MaxValue) on the desktop: " + explorer.EnoughSpace((long)desktop, long.MaxValue));
        string upload = Path.GetTempFileName();
        File.WriteAllText(upload, "posted");
        // Concatenation runs left to right, so SetFile finishes before ReadAllText, and the
        // printed text is the file's content after the call.
        Console.WriteLine("SetFile(an upload as doi-example.txt) on the desktop: " + explorer.SetFile((long)desktop, upload, "doi-example.txt") + ", it now reads: " + File.ReadAllText(file));
        // Only the desktop file is removed; the upload file stays in the temp folder.
        File.Delete(file);

        // The running Outlook (a stand-in): a mail, a recurring appointment and a contact
        // selected, and a mail open.
        Application outlook = new Application();
        MailItem mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
        mail.Subject = "Quarterly report";
        AppointmentItem meeting = (AppointmentItem)outlook.CreateItem(OlItemType.olAppointmentItem);
        meeting.Subject = "Weekly meeting";
        // This makes the second flag in _recurringFlag "1".
        meeting.IsRecurring = true;
        ContactItem contact = (ContactItem)outlook.CreateItem(OlItemType.olContactItem);
        contact.FullName = "Ann Example";
        outlook.ActiveExplorer().AddToSelection(mail);
        outlook.ActiveExplorer().AddToSelection(meeting);
        outlook.ActiveExplorer().AddToSelection(contact);
        MailItem draft = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
        // Displaying the draft makes it the open item, so AttachmentsSupported and AddAttachment
        // have a mail to work on.
        draft.Display();

        IOutlookDOI doi = new OutlookDataExtractor();
        Console.WriteLine("SecuritySufficient: " + doi.SecuritySufficient());
        Console.WriteLine("GetOutlookVersion: " + doi.GetOutlookVersion());
        Console.WriteLine("ViewSupported: " + doi.ViewSupported());
        // With the three items selected in this order, the call saves "0_Quarterly report.msg",
        // "1_Weekly meeting.ics" and "2_Ann Example.vcf", and _recurringFlag reads "0|1|0".
        OutlookReturnValue items = doi.GetSelectedItems();
        Console.WriteLine("GetSelectedItems: _errCode " + items._errCode + ", _objType " + items._objType);
        Console.WriteLine("  _selectedItems " + items._selectedItems);
        Console.WriteLine("  _recurringFlag " + items._recurringFlag);
        Console.WriteLine("AttachmentsSupported: " + doi.AttachmentsSupported());
        // The first '|'-separated path is the saved mail, which exists, so it is attached to the
        // open draft.
        Console.WriteLine("AddAttachment(first saved file): " + doi.AddAttachment(items._selectedItems.Split('|')[0]));
        // The relative name is resolved against the working directory, so the call returns 202
        // unless such a file exists there.
        Console.WriteLine("AddAttachment(missing.txt): " + doi.AddAttachment("missing.txt"));
        doi.ClearSelection();
        // The selection is now empty, so the call returns 200 (OL_DOI_ERR_NO_SELECTION), provided
        // the folder is still a supported view.
        Console.WriteLine("After ClearSelection, GetSelectedItems: _errCode " + doi.GetSelectedItems()._errCode);
    }
}
