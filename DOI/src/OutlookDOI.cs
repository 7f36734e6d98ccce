#region Using Directives

using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Security.Principal;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using System.Runtime.InteropServices.ComTypes;

#endregion

namespace DOI
{
    #region Interface

    /// <summary>
    /// Outlook DOI interface
    /// </summary>
    public interface IOutlookDOI
    {
        /// <summary>
        /// The result struct marshals its fields as 32-bit integers and BSTR strings, so unmanaged
        /// callers depend on its field order and types.
        /// </summary>
        OutlookReturnValue GetSelectedItems();
        int GetOutlookVersion();
        void ClearSelection();
        int AddAttachment(String fileName);
        bool AttachmentsSupported();
        bool SecuritySufficient();
        bool ViewSupported();

    }

    #endregion

    #region Structures

    /// <summary>
    /// Return values
    /// </summary>
    public struct OutlookReturnValue
    {
        /// <summary>
        /// Error code
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int _errCode;

        /// <summary>
        /// Selected items
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public String _selectedItems;

        /// <summary>
        /// Recurring flag
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public String _recurringFlag;

        /// <summary>
        /// Object type
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int _objType;

        
    }

    /// <summary>
    /// Save structure used to store file names and related appointment instances.
    /// </summary>
    public struct SaveStructure
    {
        ///<summary>
        ///AppointmentItem
        ///</summary>
        public Microsoft.Office.Interop.Outlook.AppointmentItem ai;

        /// <summary>
        /// ContactItem
        /// </summary>
        public Microsoft.Office.Interop.Outlook.ContactItem ci;

        /// <summary>
        /// file name
        /// </summary>
        public String fileName;

        /// <summary>
        /// unique index number, thus this instance can be identified again
        /// </summary>
        public int index;
    }

    #endregion

    /// <summary>
    /// Internal, so it stays out of the public contract and structures above.
    /// </summary>
    internal enum TOKEN_ELEVATION_TYPE
    {
        /// <summary>
        /// Numbering mirrors the Win32 TOKEN_ELEVATION_TYPE values, which start at 1, so any
        /// renumbering would misread values reported by Windows.
        /// </summary>
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull = 2,
        TokenElevationTypeLimited = 3
    }
}
