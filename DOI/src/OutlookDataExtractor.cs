/*
 * Gives a caller access to the running Outlook through the one Application object each instance
 * holds. It saves the items selected in the active explorer to files in the temp folder, attaches
 * files to the item open in the active inspector, and reports Outlook's major version and whether
 * the process token and current folder allow the work. GetSelectedItems checks ViewSupported
 * first, then saves each supported item and joins the file paths and recurring flags into two
 * '|'-separated strings in matching order. AddAttachment and AttachmentsSupported share
 * OpenItemAttachments, so both apply the same rule for which open item takes files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Office.Interop.Outlook;
using QUAREVAN.Utils;

namespace DOI
{
    /// <summary>
    /// Outlook data extractor COM object.
    /// </summary>
    public class OutlookDataExtractor : IOutlookDOI
    {
        /// <summary>
        /// The log's source.
        /// </summary>
        public const string LOG_SOURCE      = @"QUAREVAN.OUTLOOK.DOI";

        #region Error codes
        /// <summary>
        /// GetSelectedItems puts these codes in _errCode and AddAttachment returns them; 0 means
        /// success and the errors start at 200.
        /// </summary>
        public const int OL_DOI_NO_ERR                      = 0;
        public const int OL_DOI_ERR_NO_SELECTION            = 200;
        public const int OL_DOI_ERR_UNSUPPORTED_VIEW        = 201;
        public const int OL_DOI_ERR_FILE_NOT_FOUND          = 202;
        public const int OL_DOI_ERR_NO_ITEM_OPEN            = 203;
        public const int OL_DOI_ERR_GENERAL                 = 204;
        #endregion

        #region Native methods
        /// <summary>
        /// TOKEN_INFORMATION_CLASS value that asks for the token's elevation type.
        /// </summary>
        private const int TokenElevationType = 18;

        /// <summary>
        /// SecuritySufficient passes a 4-byte buffer, which is enough for the elevation type's enum
        /// value, and reads only the boolean result.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(IntPtr TokenHandle, int TokenInformationClass, IntPtr TokenInformation,
            uint TokenInformationLength, out uint ReturnLength);
        #endregion

        /// <summary>
        /// Outlook's running application.
        /// </summary>
        private readonly Application _app   = new Application();

        /// <summary>
        /// Sets _errCode on every path. The two strings start empty, so a failing call returns
        /// empty strings rather than null.
        /// </summary>
        public OutlookReturnValue GetSelectedItems()
        {
            OutlookReturnValue retValue         = new OutlookReturnValue();
            retValue._selectedItems             = string.Empty;
            retValue._recurringFlag             = string.Empty;

            try
            {
                // Runs before the selection is touched, so an unsupported folder returns
                // OL_DOI_ERR_UNSUPPORTED_VIEW with no files written.
                if (!ViewSupported())
                {
                    retValue._errCode           = OL_DOI_ERR_UNSUPPORTED_VIEW;
                    return retValue;
                }

                List<SaveStructure> saved       = new List<SaveStructure>();
                int index                       = 0;

                // Each mail, appointment or contact is saved to the temp folder; other items are skipped.
                foreach (object item in _app.ActiveExplorer().Selection)
                {
                    SaveStructure ss            = new SaveStructure();
                    // The number is taken before the type check, so a skipped item still uses one:
                    // with a task and then a mail selected, the mail is saved as
                    // "1_<subject>.msg".
                    ss.index                    = index++;
                    OlObjectClass itemClass;

                    if (item is MailItem)
                    {
                        MailItem mi             = (MailItem)item;
                        ss.fileName             = TempFileName(ss.index, mi.Subject, @".msg");
                        mi.SaveAs(ss.fileName, OlSaveAsType.olMSG);
                        itemClass               = mi.Class;
                    }
                    else if (item is AppointmentItem)
                    {
                        // The appointment is kept in ss.ai so the second loop can read
                        // IsRecurring.
                        ss.ai                   = (AppointmentItem)item;
                        ss.fileName             = TempFileName(ss.index, ss.ai.Subject, @".ics");
                        ss.ai.SaveAs(ss.fileName, OlSaveAsType.olICal);
                        itemClass               = ss.ai.Class;
                    }
                    else if (item is ContactItem)
                    {
                        ss.ci                   = (ContactItem)item;
                        ss.fileName             = TempFileName(ss.index, ss.ci.FullName, @".vcf");
                        ss.ci.SaveAs(ss.fileName, OlSaveAsType.olVCard);
                        itemClass               = ss.ci.Class;
                    }
                    else
                    {
                        Log.Write(LOG_SOURCE, @"Skipping unsupported item " + item, LogMessageType.VERBOSE_LEVEL_WARN);
                        continue;
                    }

                    // Only the first saved item sets _objType, so a mail followed by a contact
                    // reports the mail's class.
                    if (saved.Count == 0)
                    {
                        retValue._objType       = (int)itemClass;
                    }
                    saved.Add(ss);
                }

                // Also reached when every selected item was of a skipped kind, not only when
                // nothing was selected.
                if (saved.Count == 0)
                {
                    retValue._errCode           = OL_DOI_ERR_NO_SELECTION;
                    return retValue;
                }

                // The flags stand in the same order as the files: "1" for a recurring appointment.
                foreach (SaveStructure ss in saved)
                {
                    // For example, a mail and then a recurring appointment give
                    // "<temp>\0_Report.msg|<temp>\1_Meeting.ics" and "0|1".
                    string separator            = (retValue._selectedItems == string.Empty) ? string.Empty : @"|";
                    retValue._selectedItems     += separator + ss.fileName;
                    // Only appointments set ss.ai, so mails and contacts always give "0".
                    retValue._recurringFlag     += separator + (((ss.ai != null) && ss.ai.IsRecurring) ? @"1" : @"0");
                }

                retValue._errCode               = OL_DOI_NO_ERR;
            }
            catch (System.Exception exc)
            {
                // Files saved before the failure stay in the temp folder.
                Log.Write(LOG_SOURCE, @"Exception @ GetSelectedItems: " + exc.ToString(), LogMessageType.VERBOSE_LEVEL_ERROR);
                retValue._errCode               = OL_DOI_ERR_GENERAL;
            }

            return retValue;
        }

        public int GetOutlookVersion()
        {
            return Convert.ToInt32(_app.Version.Split('.')[0]);
        }

        public void ClearSelection()
        {
            _app.ActiveExplorer().ClearSelection();
        }

        public int AddAttachment(String fileName)
        {
            // Checked first, so a missing file returns OL_DOI_ERR_FILE_NOT_FOUND even when no item
            // is open.
            if (!File.Exists(fileName))
            {
                Log.Write(LOG_SOURCE, @"File to attach does not exist: " + fileName, LogMessageType.VERBOSE_LEVEL_WARN);
                return OL_DOI_ERR_FILE_NOT_FOUND;
            }

            Attachments attachments             = OpenItemAttachments();
            // Null when no inspector is open, or when the open item is neither a mail nor an
            // appointment.
            if (attachments == null)
            {
                return OL_DOI_ERR_NO_ITEM_OPEN;
            }

            attachments.Add(fileName);
            return OL_DOI_NO_ERR;
        }

        public bool AttachmentsSupported()
        {
            // Applies the same rule as AddAttachment, so true means AddAttachment has an item to
            // attach to.
            return OpenItemAttachments() != null;
        }

        /// <summary>
        /// An elevated process can't reach a non-elevated Outlook, so a full (elevated) token is
        /// not sufficient. A token that tells no elevation type has no UAC split, which is.
        /// </summary>
        public bool SecuritySufficient()
        {
            // The finally block frees this on every path, including the early return.
            IntPtr info                         = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                uint length;
                if (!GetTokenInformation(WindowsIdentity.GetCurrent().Token, TokenElevationType, info, sizeof(int), out length))
                {
                    // A failed query counts as sufficient.
                    return true;
                }

                // Only the full type gives false; the default and limited types give true.
                return (TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(info) != TOKEN_ELEVATION_TYPE.TokenElevationTypeFull;
            }
            finally
            {
                Marshal.FreeHGlobal(info);
            }
        }

        public bool ViewSupported()
        {
            // The folder's default item type decides this, not the selected items, so a mail
            // folder passes whatever is selected.
            OlItemType itemType                 = _app.ActiveExplorer().CurrentFolder.DefaultItemType;

            return (itemType == OlItemType.olMailItem) || (itemType == OlItemType.olAppointmentItem)
                || (itemType == OlItemType.olContactItem);
        }

        /// <summary>
        /// The attachments of the item open in the active inspector, when it takes them (a mail or
        /// an appointment); null otherwise.
        /// </summary>
        private Attachments OpenItemAttachments()
        {
            Inspector inspector                 = _app.ActiveInspector();
            // The null check covers the case where no item window is open.
            object item                         = (inspector == null) ? null : inspector.CurrentItem;

            if (item is MailItem)
            {
                return ((MailItem)item).Attachments;
            }
            if (item is AppointmentItem)
            {
                return ((AppointmentItem)item).Attachments;
            }
            // An open contact also ends here, so contacts take no attachments.
            return null;
        }

        /// <summary>
        /// A file in the temp folder named after the item's index and title.
        /// </summary>
        private static string TempFileName(int index, string title, string extension)
        {
            // The index comes first, so two items with the same subject get distinct names. A null
            // title gives just "3_".
            string name                         = index.ToString() + @"_" + (title ?? string.Empty);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Each invalid character becomes '_', so a subject of "Q3: plan" at index 0 is
                // saved as "0_Q3_ plan".
                name                            = name.Replace(c, '_');
            }

            // A later call with the same index and title gives the same path.
            return Path.Combine(Path.GetTempPath(), name + extension);
        }
    }
}
