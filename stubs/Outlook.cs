// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook, not served as a
// package): the members that the Outlook DOI calls, over one running Outlook per process.
// The host's side (the example, a test) makes items with CreateItem, selects them with
// AddToSelection, opens one with Display and sets the explorer's CurrentFolder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olNoteItem = 5 }

    public enum OlObjectClass { olAppointment = 26, olContact = 40, olMail = 43 }

    public enum OlSaveAsType { olMSG = 3, olVCard = 6, olICal = 8 }

    public class Application
    {
        private static readonly Explorer _explorer = new Explorer();
        internal static Inspector _inspector;

        public string Version { get { return "16.0.0.0"; } }

        public Explorer ActiveExplorer() { return _explorer; }

        public Inspector ActiveInspector() { return _inspector; }

        public object CreateItem(OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olMailItem: return new MailItem();
                case OlItemType.olAppointmentItem: return new AppointmentItem();
                case OlItemType.olContactItem: return new ContactItem();
                default: throw new ArgumentException("Not an item type of this stand-in: " + itemType);
            }
        }
    }

    public class Explorer
    {
        private readonly Selection _selection = new Selection();

        public Explorer() { CurrentFolder = new MAPIFolder { DefaultItemType = OlItemType.olMailItem }; }

        public Selection Selection { get { return _selection; } }

        public MAPIFolder CurrentFolder { get; set; }

        public void AddToSelection(object item) { _selection.Items.Add(item); }

        public void ClearSelection() { _selection.Items.Clear(); }
    }

    public class Selection : IEnumerable
    {
        internal readonly List<object> Items = new List<object>();

        public int Count { get { return Items.Count; } }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class MAPIFolder
    {
        public OlItemType DefaultItemType { get; set; }
    }

    public class Inspector
    {
        public object CurrentItem { get; internal set; }
    }

    /// <summary>
    /// What the stand-in's items share; Outlook's own items are separate interfaces.
    /// </summary>
    public abstract class OutlookItem
    {
        public string Subject { get; set; }

        public abstract OlObjectClass Class { get; }

        /// <summary>
        /// Writes the item's fields as text, one "Name: value" line each.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            StringBuilder text = new StringBuilder();
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if ((p.PropertyType == typeof(string)) || p.PropertyType.IsValueType)
                {
                    text.AppendLine(p.Name + ": " + p.GetValue(this, null));
                }
            }
            File.WriteAllText(Path, text.ToString());
        }

        /// <summary>
        /// Opens the item in an inspector, which becomes the active one.
        /// </summary>
        public void Display() { Application._inspector = new Inspector { CurrentItem = this }; }
    }

    public class MailItem : OutlookItem
    {
        private readonly Attachments _attachments = new Attachments();

        public override OlObjectClass Class { get { return OlObjectClass.olMail; } }
        public string To { get; set; }
        public string Body { get; set; }
        public Attachments Attachments { get { return _attachments; } }
    }

    public class AppointmentItem : OutlookItem
    {
        private readonly Attachments _attachments = new Attachments();

        public override OlObjectClass Class { get { return OlObjectClass.olAppointment; } }
        public DateTime Start { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Settable here; in Outlook, GetRecurrencePattern makes an appointment recurring.
        /// </summary>
        public bool IsRecurring { get; set; }
        public Attachments Attachments { get { return _attachments; } }
    }

    public class ContactItem : OutlookItem
    {
        public override OlObjectClass Class { get { return OlObjectClass.olContact; } }
        public string FullName { get; set; }
        public string Email1Address { get; set; }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> _items = new List<Attachment>();

        public int Count { get { return _items.Count; } }

        /// <summary>
        /// 1-based, as in Outlook.
        /// </summary>
        public Attachment Item(int Index) { return _items[Index - 1]; }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            Attachment attachment = new Attachment { FileName = System.IO.Path.GetFileName((string)Source) };
            _items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class Attachment
    {
        public string FileName { get; internal set; }
    }
}
