using System;
using System.Threading;
using System.Windows.Forms;
using QUAREVAN.Properties;

using QUAREVAN.Utils;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// Provides approval confirmation popup and behaviors.
    /// </summary>
    public class ApprovalThread
    {
        #region Variables

        public const String LOG_SOURCE = "QUAREVAN.Monitor.Launcher";
        private static Thread _approvalThread;
        private static frmApprove _fa;
        public event ConnectionApprovedDelegate OnConnectionApproved;
        public event ConnectionRejectedDelegate OnConnectionRejected;

        #endregion Variables

        #region Accessors

        #endregion Accessors

        #region Constructors

        public ApprovalThread()
        {
        }
                        
        #endregion Constructors

        #region Interaction Methods.

        /// <summary>
        /// Replaces any earlier popup with a new one and shows it modally on a fresh thread. The
        /// form and thread are static, so only one approval can be pending at a time.
        /// </summary>
        public void StartApproval()
        {
            if (_fa != null)
            {
                // The earlier popup belongs to the earlier approval thread: it is closed there and
                // that thread ended, its answer going to an instance nobody listens to, not to this
                // request.
                _me = new ApprovalThread();
                CancelApproval();
                _fa = null;
            }

            _fa = new frmApprove();

            // The static worker method raises events through this reference, so the most recent
            // caller receives the result.
            _me = this;

            Utils.Log.Write(LOG_SOURCE,"Starting approval process thread", LogMessageType.Info);

            _approvalThread = new Thread(ApprovalThreadFunc);

            _approvalThread.Start();
        }        
        
        /// <summary>
        /// Closes the popup first, so ShowDialog returns and the thread can end; then waits up to
        /// 100 ms and aborts it.
        /// </summary>
        public void CancelApproval()
        {
            HidePopup();

            try
            {
                Utils.Log.Write(LOG_SOURCE, "Stopping approval process thread", LogMessageType.Info);

                // Throws if no approval was ever started; the catch below swallows that.
                _approvalThread.Join(100);
                // Abort
                _approvalThread.Abort();

                _approvalThread = null;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        #endregion Interaction Methods.

        #region Private

        /// <summary>
        /// Any exception in showing the dialog is treated as a rejection, so the requester always
        /// gets an answer.
        /// </summary>
        private static void ApprovalThreadFunc()
        {
            DialogResult dr = DialogResult.None;

            try
            {
                _fa.TopLevel = true;
                _fa.TopMost = true;
                _fa.BringToFront();
                _fa.Focus();

                Utils.Log.Write(LOG_SOURCE, "About to show approval dialog.", LogMessageType.Info);

                dr = _fa.ShowDialog();

                // Any result other than Yes, including a closed window, counts as a rejection.
                if (dr == DialogResult.Yes)
                {
                    Utils.Log.Write(LOG_SOURCE, "We chose yes!", LogMessageType.Info);

                    // Raise connection approval delegate
                    if (_me.OnConnectionApproved != null)
                    {
                        _me.OnConnectionApproved(_me, new EventArgs());
                    }
                }
                else
                {
                    Utils.Log.Write(LOG_SOURCE, "We chose no!", LogMessageType.Info);

                    // Raise connection denied delegate
                    if (_me.OnConnectionRejected != null)
                    {
                        _me.OnConnectionRejected(_me, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE, "Exception @ ApprovalThreadFunc: " + ex.ToString(), LogMessageType.Warning);

                // Raise connection denied delegate, unless the user answered and a handler of that
                // answer failed: each request gets one outcome.
                if ((dr == DialogResult.None) && (_me.OnConnectionRejected != null))
                {
                    _me.OnConnectionRejected(_me, new EventArgs());
                }                
            }
        }

        private void HidePopup()
        {
            // A popup without a window (closed, or not shown yet) has nothing to hide; Mono
            // refuses to Invoke on it.
            if ((_fa == null) || !_fa.IsHandleCreated)
                return;

            // The popup belongs to the approval thread, so closing it must run on that thread.
            if (_fa.InvokeRequired)
            {
                HidePopupCallback hideCallback = new HidePopupCallback(HidePopup);
                _fa.Invoke(hideCallback);
            }
            else
            {
                _fa.Close();
            }
        }
        #endregion Private

        #region Private variables

        /// <summary>
        /// Delegate for Hiding Popup Form
        /// </summary>
        public delegate void HidePopupCallback();

        /// <summary>
        /// Delegate for Showing Popup Form.
        /// </summary>
        public delegate void ShowPopupCallback();

        private static ApprovalThread _me = null;

        #endregion Private variables
    }
}
