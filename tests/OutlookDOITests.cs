/*
 * Tests drive OutlookDataExtractor through IOutlookDOI. They create items on an Outlook
 * Application object and add them to the active explorer's selection or open them as drafts.
 * Dispose runs after each test, clearing the selection and resetting the current folder to a mail
 * folder, so every test starts with nothing selected in a mail view.
 */
using System;
using System.IO;
using DOI;
using Microsoft.Office.Interop.Outlook;
using Xunit;

public class OutlookDOITests : IDisposable
{
    private readonly Application _outlook = new Application();
    private readonly IOutlookDOI _doi = new OutlookDataExtractor();

    public void Dispose()
    {
        _outlook.ActiveExplorer().ClearSelection();
        // Undoes the task folder set by TaskFolderIsNotSupported.
        _outlook.ActiveExplorer().CurrentFolder = new MAPIFolder { DefaultItemType = OlItemType.olMailItem };
    }

    private T Create<T>(OlItemType type, string subject) where T : OutlookItem
    {
        T item = (T)_outlook.CreateItem(type);
        item.Subject = subject;
        return item;
    }

    [Fact]
    public void SelectedItemsAreSavedInOrderWithTheirRecurringFlags()
    {
        AppointmentItem meeting = Create<AppointmentItem>(OlItemType.olAppointmentItem, "Weekly");
        meeting.IsRecurring = true;
        _outlook.ActiveExplorer().AddToSelection(meeting);
        _outlook.ActiveExplorer().AddToSelection(Create<MailItem>(OlItemType.olMailItem, "Report"));
        _outlook.ActiveExplorer().AddToSelection(Create<ContactItem>(OlItemType.olContactItem, "Ann"));

        OutlookReturnValue items = _doi.GetSelectedItems();

        Assert.Equal(OutlookDataExtractor.OL_DOI_NO_ERR, items._errCode);
        // The object type is taken from the first selected item, the appointment.
        Assert.Equal((int)OlObjectClass.olAppointment, items._objType);
        // One flag per selected item, in selection order and joined by '|'. Only the meeting
        // recurs, giving "1|0|0".
        Assert.Equal("1|0|0", items._recurringFlag);
        string[] files = items._selectedItems.Split('|');
        // Each saved file's extension follows its item type: appointment .ics, mail .msg, contact
        // .vcf.
        Assert.Equal(new[] { ".ics", ".msg", ".vcf" }, Array.ConvertAll(files, Path.GetExtension));
        Assert.Contains("Subject: Weekly", File.ReadAllText(files[0]));
        Assert.Contains("Subject: Report", File.ReadAllText(files[1]));
    }

    [Fact]
    public void NothingSelectedIsAnError()
    {
        // Dispose cleared the selection, so nothing is selected here.
        Assert.Equal(OutlookDataExtractor.OL_DOI_ERR_NO_SELECTION, _doi.GetSelectedItems()._errCode);
    }

    [Fact]
    public void TaskFolderIsNotSupported()
    {
        // A task folder as the current view makes the view unsupported. GetSelectedItems then
        // refuses even though a mail item is selected.
        _outlook.ActiveExplorer().CurrentFolder = new MAPIFolder { DefaultItemType = OlItemType.olTaskItem };
        _outlook.ActiveExplorer().AddToSelection(Create<MailItem>(OlItemType.olMailItem, "Report"));

        Assert.False(_doi.ViewSupported());
        Assert.Equal(OutlookDataExtractor.OL_DOI_ERR_UNSUPPORTED_VIEW, _doi.GetSelectedItems()._errCode);
    }

    [Fact]
    public void AttachmentGoesToTheOpenMailAndAMissingFileIsRefused()
    {
        MailItem draft = Create<MailItem>(OlItemType.olMailItem, "Draft");
        // Display opens the draft as the open mail that AddAttachment adds to.
        draft.Display();
        string file = Path.GetTempFileName();

        Assert.True(_doi.AttachmentsSupported());
        Assert.Equal(OutlookDataExtractor.OL_DOI_NO_ERR, _doi.AddAttachment(file));
        // The missing file is refused without adding anything, so the draft keeps one attachment.
        Assert.Equal(OutlookDataExtractor.OL_DOI_ERR_FILE_NOT_FOUND, _doi.AddAttachment(file + ".missing"));
        Assert.Equal(1, draft.Attachments.Count);
        // Attachments.Item is 1-based.
        Assert.Equal(Path.GetFileName(file), draft.Attachments.Item(1).FileName);
        File.Delete(file);
    }
}
