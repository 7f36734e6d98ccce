/*
 * Runs the launcher as a hidden form whose only face is a tray icon, joining a MonitorLauncher
 * that listens for requests with an ApprovalThread that asks the user to approve them. A CONNECT
 * reaches _ml_OnConnectionRequest on the form's thread, which records the requester and opens the
 * approval popup. The popup's answer comes back on the approval thread, where a Yes starts the
 * Monitor and anything else sends DENY. The Monitor's start and exit come back as
 * OnConnectionEstablished, which shows or hides the menu item that ends the session and, on exit,
 * tears down the approval thread and refreshes the tray. Both helpers live in static fields shared
 * by all handlers, and the launcher must be started from the form's thread so that its events are
 * posted there.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

using QUAREVAN.Properties;
using QUAREVAN.Utils;

using MS.WindowsAPICodePack.Internal;
using System.Media;
using System.IO;
using System.Runtime.InteropServices;

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// This is the frmMain of the MonitorLauncher application. 
    /// The purpose of the application is to wait for a QUAREVAN Shopper "Connect" request locally.
    /// Once a request is established the Launcher will then launch the QUAREVAN Monitor application.
    /// </summary>
    public partial class frmMain : Form
    {
        #region Constants
        public const int WM_MOUSEMOVE = 0x200;        
        public const String LOG_SOURCE = "QUAREVAN.Monitor.Launcher";
        #endregion Constants

        #region Private variables

        /// <summary>
        /// Shared by every handler and replaced wholesale by _ml_OnLauncherReset, so code reads the
        /// field each time instead of keeping a copy.
        /// </summary>
        private static MonitorLauncher _ml                  = new MonitorLauncher();
        /// <summary>
        /// The sender of the latest CONNECT that was taken; the approval handlers and the quit item
        /// answer this endpoint, and while it is still null Send does nothing.
        /// </summary>
        private static IPEndPoint _remoteEndPoint           = null;
        /// <summary>
        /// Chooses between balloon tips and message boxes for errors and messages; set once in the
        /// constructor.
        /// </summary>
        private static Boolean _showBalloon                 = true;
        /// <summary>
        /// Set to null when a session ends or listening resumes, and built and subscribed again by
        /// the next connection request.
        /// </summary>
        private static ApprovalThread _approvalThread       = new ApprovalThread();
        private static frmMain _me                          = null;

        #endregion Private variables

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out CoreNativeMethods.RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        #region Public Methods

        public frmMain()
        {
            InitializeComponent();
            // Ends Monitor processes left over from an earlier run before any request can start a
            // new one.
            _ml.KillMonitorProcess();

            // Default for a missing value under an existing key. A stored 0 converts to false; if
            // the key itself is absent GetValue returns null, which Convert.ToBoolean also turns
            // into false, so message boxes are used.
            Object oBalloon = true;

            // Check if we have to disable balloon notifications.
            _showBalloon = Convert.ToBoolean(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "EnableBalloonTips", oBalloon));

            this.Visible = false;
            // Hiding and then showing the tray icon has it added to the notification area afresh.
            launcherIcon.Visible = false;
            launcherIcon.Visible = true;
            
            QUAREVAN.Utils.Log.Write(LOG_SOURCE, "QUAREVAN Monitor Initializing", LogMessageType.Info);

            #region Event subscription

            // Each handler is a method of this form, so the same set can be removed and added
            // again by value in _ml_OnLauncherReset.
            _ml.OnConnectionEstablished += new ConnectionEstablishedDelegate(_ml_OnConnectionEstablished);
            _ml.OnConnectionRequest += new ConnectionRequestDelegate(_ml_OnConnectionRequest);
            _ml.OnConnectionCancelled += new ConnectionCancelledDelegate(_ml_OnConnectionCancelled);
            _ml.OnLauncherError += new MonitorLauncherErrorDelegate(_ml_OnLauncherError);
            _ml.OnLauncherReset += new MonitorLauncherResetDelegate(_ml_OnLauncherReset);
            _ml.OnLauncherMessage += new MonitorLauncherMessageDelegate(_ml_OnLauncherMessage);
            _ml.OnLauncherAbout += new MonitorLauncherAboutDelegate(_ml_OnLauncherAbout);
            _ml.OnLauncherUDPReset += new MonitorLauncherUDPResetDelegate(_ml_OnLauncherUDPReset);
            
            // ApprovalThread raises these directly, so they run on the approval thread, not on the
            // form's thread.
            _approvalThread.OnConnectionApproved += new ConnectionApprovedDelegate(_approvalThread_OnConnectionApproved);
            _approvalThread.OnConnectionRejected += new ConnectionRejectedDelegate(_approvalThread_OnConnectionRejected);
            
            launcherIcon.BalloonTipClicked += new EventHandler(launcherIcon_BalloonTipClicked);
            launcherIcon.BalloonTipClosed += new EventHandler(launcherIcon_BalloonTipClicked);

            #endregion Event subscription

            launcherIcon.BalloonTipText = Utils.Localization.GetString("Balloon.Message.ConnectionRequest");
            launcherIcon.BalloonTipTitle = Utils.Localization.GetString("Balloon.Title.Message");
            
            aboutToolStripMenuItem.Text = Utils.Localization.GetString("Launcher.ContextMenu.About");
            quitToolStripMenuItem.Text = Utils.Localization.GetString("Launcher.ContextMenu.Exit");
            commConfToolStripMenuItem.Text = Utils.Localization.GetString("Launcher.ContextMenu.CommConfig");
            resumeListeningMenuItem.Text = Utils.Localization.GetString("Launcher.ContextMenu.Disconnect");
            // Hidden until a Monitor session starts; _ml_OnConnectionEstablished shows and hides
            // it.
            resumeListeningMenuItem.Visible = false;

            this.FormClosing += new FormClosingEventHandler(frmMain_FormClosing);            

            _me = this;
        }
        
        #endregion Public Methods
        #region ApprovalThreadManager - To handle popup to approve connection.

        /// <summary>
        /// Runs on the approval thread when the popup ends with anything but Yes, or fails before
        /// an answer. Passing true frees the launcher for the next CONNECT and releases the MAC
        /// unless a Monitor still runs.
        /// </summary>
        private void _approvalThread_OnConnectionRejected(object sender, EventArgs e)
        {
            _ml.RequestResult = DialogResult.No;
            _ml.ResultObtained = true;

            _ml.SendDenyNotice( _remoteEndPoint, true);
        }

        private void _approvalThread_OnConnectionCancelled(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on the approval thread after a Yes. Any running Monitor, this launcher's or a
        /// leftover found by name, is ended first; StartMonitorProcess then answers ACCEPT and
        /// posts the session's start to the form's thread.
        /// </summary>
        private void _approvalThread_OnConnectionApproved(object sender, EventArgs e)
        {
            _ml.RequestResult = DialogResult.Yes;
            _ml.ResultObtained = true;

            // start a new connection. if monitor is already running then kill it.
            if (_ml.MonitorProcessRunning())
            {
                _ml.KillMonitorProcess();
            }

            _ml.StartMonitorProcess(_remoteEndPoint);
        }
        #endregion ApprovalThreadManager - To handle popup to approve connection.
        #region _ml event manager

        /// <summary>
        /// Raised when a receive fails on the live socket; RestartUDP closes and rebinds, and only
        /// a failed bind leads on to OnLauncherReset.
        /// </summary>
        void _ml_OnLauncherUDPReset(object sender, EventArgs e)
        {
            _ml.RestartUDP();
        }

        void _ml_OnLauncherReset(object sender, EventArgs e)
        {
            #region Unsubscribe all events

            // Handlers come off the old launcher before it is stopped, so the session end raised
            // by its killed Monitor, and anything else it raises later, reaches no handler.
            _ml.OnConnectionEstablished -= new ConnectionEstablishedDelegate(_ml_OnConnectionEstablished);
            _ml.OnConnectionRequest -= new ConnectionRequestDelegate(_ml_OnConnectionRequest);
            _ml.OnConnectionCancelled -= new ConnectionCancelledDelegate(_ml_OnConnectionCancelled);
            _ml.OnLauncherError -= new MonitorLauncherErrorDelegate(_ml_OnLauncherError);
            _ml.OnLauncherReset -= new MonitorLauncherResetDelegate(_ml_OnLauncherReset);
            _ml.OnLauncherMessage -= new MonitorLauncherMessageDelegate(_ml_OnLauncherMessage);
            _ml.OnLauncherAbout -= new MonitorLauncherAboutDelegate(_ml_OnLauncherAbout);
            _ml.OnLauncherUDPReset -= new MonitorLauncherUDPResetDelegate(_ml_OnLauncherUDPReset);

            #endregion Unsubscribe all events

            _ml.Stop(false);
            _ml = null;
            // The new launcher reads its port from the configuration again, so a Port changed only
            // on the old instance does not carry over; its MAC starts empty.
            _ml = new MonitorLauncher();

            #region Re-subscribe all events

            _ml.OnConnectionEstablished += new ConnectionEstablishedDelegate(_ml_OnConnectionEstablished);
            _ml.OnConnectionRequest += new ConnectionRequestDelegate(_ml_OnConnectionRequest);
            _ml.OnConnectionCancelled += new ConnectionCancelledDelegate(_ml_OnConnectionCancelled);
            _ml.OnLauncherError += new MonitorLauncherErrorDelegate(_ml_OnLauncherError);
            _ml.OnLauncherReset += new MonitorLauncherResetDelegate(_ml_OnLauncherReset);
            _ml.OnLauncherMessage += new MonitorLauncherMessageDelegate(_ml_OnLauncherMessage);
            _ml.OnLauncherAbout += new MonitorLauncherAboutDelegate(_ml_OnLauncherAbout);
            _ml.OnLauncherUDPReset += new MonitorLauncherUDPResetDelegate(_ml_OnLauncherUDPReset);

            #endregion Re-subscribe all events

            // Called on the form's thread, as the reset event was posted here, so the new launcher
            // captures this context as well.
            _ml.Start(false);
        }

        /// <summary>
        /// Handler to take over when corresponding delegate is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ml_OnLauncherError(Object sender, MonitorLauncherErrorEventArgs e)
        {
            // Balloons stay for five seconds; the text comes already formatted from the launcher.
            if (_showBalloon)
            {
                launcherIcon.ShowBalloonTip(5000, Utils.Localization.GetString("Balloon.Title.Error"), e.Error, ToolTipIcon.Error);
            }
            else
            {
                MessageBox.Show(e.Error);
            }            
        }

        void _ml_OnLauncherMessage(Object sender, MonitorLauncherMessageEventArgs e)
        {
            // Show a balloon notification or a message box depending on the status of {Enable Balloon Tips} check.
            if (_showBalloon)
            {
                launcherIcon.ShowBalloonTip(5000, Utils.Localization.GetString("Balloon.Title.Message"), e.Message, ToolTipIcon.Info);
            }
            else
            {
                MessageBox.Show(e.Message);
            }
        }

        void _ml_OnLauncherAbout(Object sender, EventArgs e)
        {
            ShowAbout();
        }

        /// <summary>
        /// Handler to take over when corresponding delegate is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ml_OnConnectionRequest(Object sender, ConnectionRequestEventArgs e)
        {
            // Play alert sound on connection request.
            String path = ConfigurationManager.AppSettings["Monitor.ConnectionRequest.Sound.Location"];
            // A missing setting gives a null path, for which File.Exists returns false, so no
            // sound is tried; Play returns at once and plays in the background, and failures are
            // only logged.
            try
            {
                if (File.Exists(path))
                {
                    SoundPlayer s = new SoundPlayer(path);
                    s.Play();
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE, "Exception while trying to play sound file: " + path + ". Exception: " + ex.ToString(), LogMessageType.Error);
            }

            try
            {
                // Recorded before the popup opens, since the approval handlers answer whatever
                // endpoint this field holds when the user decides.
                _remoteEndPoint = e.RemoteEndPoint;

                if (launcherIcon.Visible)
                {
                    launcherIcon.Visible = false;
                }

                launcherIcon.Visible = true;

                // The field is null after a session has ended or listening resumed; the fresh
                // instance needs its handlers, or the answer would reach no one.
                if (_approvalThread == null)
                {
                    _approvalThread = new ApprovalThread();
                    _approvalThread.OnConnectionApproved += new ConnectionApprovedDelegate(_approvalThread_OnConnectionApproved);
                    _approvalThread.OnConnectionRejected += new ConnectionRejectedDelegate(_approvalThread_OnConnectionRejected);
                }

                // StartApproval first closes a popup still open from an earlier request, then
                // shows a new one on its own thread.
                _approvalThread.StartApproval();
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE, "Exception when displaying balloon icon: " + ex.ToString(), LogMessageType.Error);
            }            
        }

        /// <summary>
        /// Handler to take over when corresponding delegate is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ml_OnConnectionEstablished(Object sender, ConnectionEstablishedEventArgs e)
        {
            // Established is true when StartMonitorProcess started the Monitor and false when that
            // Monitor exited.
            if (e.Established)
            {
                ShowResumeListening();
            }
            else
            {
                HideResumeListening();

                if (_approvalThread != null)
                {
                    // Unsubscribed before cancelling, so a popup closed here reports its result to
                    // no handler and sends nothing for a request that is over.
                    _approvalThread.OnConnectionApproved -= new ConnectionApprovedDelegate(_approvalThread_OnConnectionApproved);
                    _approvalThread.OnConnectionRejected -= new ConnectionRejectedDelegate(_approvalThread_OnConnectionRejected);

                    _approvalThread.CancelApproval();
                    _approvalThread = null;
                }

                Boolean exitApplicationOnTransactionEnd;
                exitApplicationOnTransactionEnd = Convert.ToBoolean(ConfigurationManager.AppSettings["Launcher.ExitOnMonitor"]);
                Log.Write(LOG_SOURCE, "Received communication disconnect event.", LogMessageType.Info);

                // Hack to fix ghost tray icon
                IntPtr trayHandle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", "");
                // Each search uses the window found by the previous one as parent, walking from
                // the taskbar down to the toolbar that holds the notification icons.
                IntPtr notificationAreaHandle = FindWindowEx(trayHandle, IntPtr.Zero, "TrayNotifyWnd", "");
                IntPtr ptrPager = FindWindowEx(notificationAreaHandle, IntPtr.Zero, "SysPager", "");
                IntPtr notifyIconHandle = FindWindowEx(ptrPager, IntPtr.Zero, "ToolbarWindow32", "Notification Area");

                // No toolbar found: the sweep is skipped and the icon is not shown again here.
                if (notifyIconHandle == IntPtr.Zero)
                {
                    return;
                }

                CoreNativeMethods.RECT rc;

                GetClientRect(notifyIconHandle, out rc);
                // Sends a mouse move to every point of a 5-pixel grid over the toolbar, x in the
                // low and y in the high 16 bits of lParam; a 40 by 20 area gives 32 messages, and
                // the point x 35, y 10 is sent as (10 << 16) + 35 = 655395.
                for (int x = 0; x < rc.right; x += 5)
                    for (int y = 0; y < rc.bottom; y += 5)
                        SendMessage(notifyIconHandle, WM_MOUSEMOVE, IntPtr.Zero, new IntPtr((y << 16) + x));

                // Sleep for a brief moment and make the icon visible again.
                Thread.Sleep(30);
                // This handler runs on the form's thread, so the short sleep above holds the
                // form's message loop.
                launcherIcon.Visible = true;
            }
        }

        /// <summary>
        /// Handler to take over when corresponding delegate is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ml_OnConnectionCancelled(Object sender, EventArgs e)
        {
            // cancel the approval process
            if (_ml.DuringApproval)
            {
                // ApprovalThread keeps its popup and thread in static fields, so a fresh instance
                // still reaches what an earlier one opened.
                if (_approvalThread == null)
                {
                    _approvalThread = new ApprovalThread();
                }

                _approvalThread.CancelApproval();

                // set this flag back to false, since the confirmation has been cancelled.
                _ml.DuringApproval = false;
            }
        }
        #endregion _ml event manager
        #region frmMain Event Handlers

        /// <summary>
        /// Registered to report closure of the form on the console.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only writes the reason to the console; the close goes ahead.
            Console.WriteLine("Someone is trying to close me!" + e.CloseReason.ToString());
        }

        /// <summary>
        /// Handler for when balloon is clicked to dismiss it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void launcherIcon_BalloonTipClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Initial form load for setting of properties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // The form starts minimized and stays hidden; the tray icon is its only interface.
            this.Visible = false;
            launcherIcon.Visible = false;
            launcherIcon.Visible = true;

            String err = String.Empty;

            // Checks that the Monitor executable exists and that the port can be bound
            // exclusively; either failure ends the program before listening starts.
            if (!_ml.SufficientRequirements(ref err))
            {
                MessageBox.Show(err, Utils.Localization.GetString("Balloon.Title.Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Application.Exit();
            }
            else
            {
                // Started on the form's thread, so the launcher captures this thread's context and
                // posts every event back to it.
                _ml.Start(false);
            }
        }

        #region Context Menu Event Handlers
        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Tells the last requester it is denied; with no request yet the endpoint is null
                // and nothing is sent.
                _ml.SendDenyNotice(_remoteEndPoint);                
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE,"Exception at quitToolStripMenuItem_Click@SendDenyNotice: " + ex.ToString(), LogMessageType.Error);
            }

            try
            {
                // Set before the socket closes, so the receive loop ends quietly instead of asking
                // for a rebind.
                _ml.Closing = true;
                Thread.Sleep(100);
                // True unhooks the Monitor's exit first, so killing it here raises no session end
                // on a form that is going away.
                _ml.Stop(true);

                if (_approvalThread != null)
                {
                    _approvalThread.CancelApproval();
                    _approvalThread = null;
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE,"Exception at quitToolStripMenuItem_Click: " + ex.ToString(), LogMessageType.Error);
            }

            Utils.Log.Write(LOG_SOURCE, "Application Exiting", LogMessageType.Info);
            // The tray icon goes before exit: Mono's finalizer of a live icon can keep the process from ending.
            launcherIcon.Dispose();
            System.Windows.Forms.Application.Exit();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAbout();
        }

        private void resumeListeningMenuItem_Click(object sender, EventArgs e)
        {
            // Released before the stop, so the next CONNECT from any client can be taken.
            _ml.MAC = string.Empty;
            try
            {
                _ml.Closing = true;
                Thread.Sleep(300);
                // Closes the socket and kills the Monitor; its exit is still hooked, so the
                // session end is posted to this thread and handled after this click handler
                // returns.
                _ml.Stop(false);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE, "Exception at quitToolStripMenuItem_Click: " + ex.ToString(), LogMessageType.Error);
            }

            try
            {
                if (_approvalThread != null)
                {
                    _approvalThread.OnConnectionApproved -= new ConnectionApprovedDelegate(_approvalThread_OnConnectionApproved);
                    _approvalThread.OnConnectionRejected -= new ConnectionRejectedDelegate(_approvalThread_OnConnectionRejected);

                    _approvalThread.CancelApproval();
                    _approvalThread = null;
                }

                HideResumeListening();                
            }
            catch (Exception ex)
            {
                Utils.Log.Write(LOG_SOURCE, "Exception at quitToolStripMenuItem_Click: " + ex.ToString(), LogMessageType.Error);
            }

            // True also clears DuringApproval and ResultObtained, so a request cut short here does
            // not block the next one; Closing is reset and the port bound again.
            _ml.Start(true);
        }

        private void commConfToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog gets the live launcher; ShowDialog blocks this handler until it closes.
            frmCommConfig comm = new frmCommConfig(_ml);

            comm.ShowDialog();
        }
        
        #endregion Context Menu Event Handlers        

        /// <summary>
        /// Hooked only to the installer started by HandleFirstTime; it records the install as done,
        /// so later runs read True and skip it.
        /// </summary>
        void p_Exited(object sender, EventArgs e)
        {
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Quavilor Electronics", "PIAInstalled", "True");
            QUAREVAN.Utils.Log.Write(LOG_SOURCE,"PIA Installation Complete...", LogMessageType.Info);
        }

        private void HandleFirstTime()
        {
            // GetValue gives null, not the default, while the key itself does not exist yet.
            String b = (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Quavilor Electronics","PIAInstalled","False") ?? "False").ToString();

            // Convert.ToBoolean accepts True or False in any letter case; any other text stored
            // there throws FormatException.
            Boolean bFirstTime = Convert.ToBoolean(b);

            if (!bFirstTime)
            {
                QUAREVAN.Utils.Log.Write(LOG_SOURCE,"Snap N' Go - Running for first time. Installing PIA...", LogMessageType.Info);

                // Display initialize balloon 2 seconds after start.
                launcherIcon.ShowBalloonTip(2000, Utils.Localization.GetString("Balloon.Title.Message"), Utils.Localization.GetString("Launcher.Initialization"), ToolTipIcon.Info);

                // Launch the install.                
                Process p = new Process();
                p.StartInfo.FileName = "vs_piaredist.exe";
                p.StartInfo.Arguments = "/Q";
                // Set before Start, so that an installer that exits very quickly is still seen.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(p_Exited);
                // Started without waiting for it; p_Exited runs on a pool thread when the
                // installer ends.
                p.Start();
            }
        }

        #endregion frmMain Event Handlers
        #region Callbacks

        private void ShowAbout()
        {
            // OnLauncherAbout already arrives on the form's thread, so Invoke is needed only for
            // calls from elsewhere, and it blocks the caller until the box closes.
            if (this.InvokeRequired)
            {
                ShowAboutCallback showAbout = new ShowAboutCallback(ShowAbout);
                this.Invoke(showAbout);
            }
            else
            {
                QUAREVANAboutBox ab = new QUAREVANAboutBox();
                ab.ShowDialog();
            }
        }        

        /// <summary>
        /// Reached from the session-start event, which the launcher posts to the form's thread, so
        /// the direct branch is the usual one.
        /// </summary>
        private void ShowResumeListening()
        {
            if (this.InvokeRequired)
            {
                ShowResumeListeningCallback showResumeListening = new ShowResumeListeningCallback(ShowResumeListening);
                this.Invoke(showResumeListening);
            }
            else
            {
                resumeListeningMenuItem.Visible = true;
            }
        }

        private void HideResumeListening()
        {
            // Called from the session end and from the resume item, both of which already run on
            // the form's thread.
            if (this.InvokeRequired)
            {
                HideResumeListeningCallback hideResumeListening = new HideResumeListeningCallback(HideResumeListening);
                this.Invoke(hideResumeListening);
            }
            else
            {
                resumeListeningMenuItem.Visible = false;
            }
        }

        public delegate void ShowPopupCallback();
        public delegate void HidePopupCallback();
        public delegate void ShowAboutCallback();
        public delegate void ShowResumeListeningCallback();
        public delegate void HideResumeListeningCallback();


        #endregion Callbacks
    }

}
