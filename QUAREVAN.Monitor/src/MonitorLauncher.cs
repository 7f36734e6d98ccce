using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using QUAREVAN.Utils;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// Waits on a UDP port of this machine for the Shopper's plain-text requests (CONNECT &lt;MAC&gt;,
    /// CANCEL, ABOUT, DISCONNECT) and runs the Monitor application for the approved requester,
    /// answering it ACCEPT or DENY.
    /// </summary>
    public class MonitorLauncher
    {
        #region Variables

        public const String LOG_SOURCE = "QUAREVAN.Monitor.Launcher";
        public const String PORT_SETTING = "Launcher.Port";
        public const String MONITOR_SETTING = "Monitor.Path";

        public event ConnectionRequestDelegate OnConnectionRequest;
        public event ConnectionEstablishedDelegate OnConnectionEstablished;
        public event ConnectionCancelledDelegate OnConnectionCancelled;
        public event MonitorLauncherUDPResetDelegate OnLauncherUDPReset;
        public event MonitorLauncherResetDelegate OnLauncherReset;
        public event MonitorLauncherErrorDelegate OnLauncherError;
        public event MonitorLauncherMessageDelegate OnLauncherMessage;
        public event MonitorLauncherAboutDelegate OnLauncherAbout;

        private UdpClient _udp;
        /// <summary>
        /// The Monitor process this launcher started; its exit ends the session.
        /// </summary>
        private Process _monitor;
        private readonly Object _requestLock = new Object();
        /// <summary>
        /// The thread that started the launcher (the form's); events are raised there.
        /// </summary>
        private SynchronizationContext _context;

        #endregion Variables

        #region Accessors

        public DialogResult RequestResult { get; set; }
        public Boolean ResultObtained { get; set; }
        public Boolean DuringApproval { get; set; }
        /// <summary>
        /// Set before the socket is closed on purpose, so the receive loop does not ask for a reset.
        /// </summary>
        public Boolean Closing { get; set; }
        /// <summary>
        /// The MAC of the client whose request or session holds the launcher; empty when free.
        /// </summary>
        public String MAC { get; set; }
        /// <summary>
        /// The UDP port listened on; a new value takes effect on the next bind.
        /// </summary>
        public Int32 Port { get; set; }

        private static String MonitorPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[MONITOR_SETTING] ?? String.Empty); }
        }

        #endregion Accessors

        #region Constructors

        public MonitorLauncher()
        {
            MAC = String.Empty;
            Port = Convert.ToInt32(ConfigurationManager.AppSettings[PORT_SETTING]);
        }

        #endregion Constructors

        #region Interaction Methods

        /// <summary>
        /// Binds the port and starts the receive thread. resume is true when listening resumes
        /// after a disconnect: the previous request's approval state is cleared as well.
        /// </summary>
        public void Start(Boolean resume)
        {
            _context = SynchronizationContext.Current;
            Closing = false;
            if (resume)
            {
                DuringApproval = false;
                ResultObtained = false;
            }

            try
            {
                Bind();
            }
            catch (Exception ex)
            {
                Log.Write(LOG_SOURCE, "Exception @ Start: " + ex.ToString(), LogMessageType.Error);
                Raise(OnLauncherError, new MonitorLauncherErrorEventArgs(String.Format(Localization.GetString("Launcher.Error.PortInUse"), Port)));
            }
        }

        /// <summary>
        /// Closes the socket and ends a running Monitor. exiting is true only when the program
        /// quits: the Monitor then ends without raising the session's end, as nobody is left to
        /// show it.
        /// </summary>
        public void Stop(Boolean exiting)
        {
            CloseSocket();

            Process monitor = _monitor;
            if (exiting && (monitor != null))
            {
                monitor.Exited -= new EventHandler(Monitor_Exited);
            }

            KillMonitorProcess();
        }

        /// <summary>
        /// Rebinds the port after a receive failure; raises OnLauncherReset when that fails.
        /// </summary>
        public void RestartUDP()
        {
            CloseSocket();

            try
            {
                Bind();
            }
            catch (Exception ex)
            {
                Log.Write(LOG_SOURCE, "Exception @ RestartUDP: " + ex.ToString(), LogMessageType.Error);
                Raise(OnLauncherReset, new EventArgs());
            }
        }

        /// <summary>
        /// False, with the reason in err, when the Monitor application is missing or the port is taken.
        /// </summary>
        public Boolean SufficientRequirements(ref String err)
        {
            if (!File.Exists(MonitorPath))
            {
                err = String.Format(Localization.GetString("Launcher.Error.MonitorMissing"), MonitorPath);
                return false;
            }

            try
            {
                Listen().Close();
            }
            catch (SocketException)
            {
                err = String.Format(Localization.GetString("Launcher.Error.PortInUse"), Port);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the Monitor for the requester, answers it ACCEPT and raises the session's start.
        /// </summary>
        public void StartMonitorProcess(IPEndPoint remoteEndPoint)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = MonitorPath;
                p.StartInfo.Arguments = remoteEndPoint.Address + " " + remoteEndPoint.Port;
                p.StartInfo.UseShellExecute = false;
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(Monitor_Exited);
                // Set before the start, so that a Monitor that ends at once still ends the session.
                _monitor = p;
                p.Start();

                Log.Write(LOG_SOURCE, "Monitor started for " + remoteEndPoint, LogMessageType.Info);
                DuringApproval = false;
                Send("ACCEPT", remoteEndPoint);

                Raise(OnConnectionEstablished, new ConnectionEstablishedEventArgs(true));
            }
            catch (Exception ex)
            {
                _monitor = null;
                Log.Write(LOG_SOURCE, "Exception @ StartMonitorProcess: " + ex.ToString(), LogMessageType.Error);
                SendDenyNotice(remoteEndPoint, true);
                Raise(OnLauncherError, new MonitorLauncherErrorEventArgs(String.Format(Localization.GetString("Launcher.Error.MonitorStart"), ex.Message)));
            }
        }

        /// <summary>
        /// Whether the Monitor this launcher started, or one left over from an earlier run, runs.
        /// </summary>
        public Boolean MonitorProcessRunning()
        {
            return MonitorProcesses().Count > 0;
        }

        /// <summary>
        /// Ends the Monitor this launcher started and any left over from an earlier run.
        /// </summary>
        public void KillMonitorProcess()
        {
            foreach (Process p in MonitorProcesses())
            {
                try
                {
                    p.Kill();
                }
                catch (Exception ex)
                {
                    Log.Write(LOG_SOURCE, "Exception @ KillMonitorProcess: " + ex.ToString(), LogMessageType.Warning);
                }
            }
        }

        public void SendDenyNotice(IPEndPoint remoteEndPoint)
        {
            Send("DENY", remoteEndPoint);
        }

        /// <summary>
        /// endRequest is true when the denied request is over: the launcher is free for the next
        /// one, and the MAC is released unless a Monitor still runs for it.
        /// </summary>
        public void SendDenyNotice(IPEndPoint remoteEndPoint, Boolean endRequest)
        {
            if (endRequest)
            {
                DuringApproval = false;
                if (_monitor == null)
                {
                    MAC = String.Empty;
                }
            }

            SendDenyNotice(remoteEndPoint);
        }

        #endregion Interaction Methods

        #region Private

        /// <summary>
        /// A socket on Port that no other may share: a port that another program holds is refused
        /// (Mono shares UDP ports unless told not to).
        /// </summary>
        private UdpClient Listen()
        {
            UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
            udp.ExclusiveAddressUse = true;
            udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, Port));
            return udp;
        }

        private void Bind()
        {
            UdpClient udp = Listen();
            _udp = udp;

            Thread receiveThread = new Thread(ReceiveThreadFunc);
            receiveThread.IsBackground = true;
            receiveThread.Start(udp);

            Log.Write(LOG_SOURCE, "Listening on UDP port " + Port, LogMessageType.Info);
        }

        private void CloseSocket()
        {
            UdpClient udp = _udp;
            _udp = null;

            if (udp != null)
            {
                udp.Close();
            }
        }

        private void ReceiveThreadFunc(Object state)
        {
            UdpClient udp = (UdpClient)state;

            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                String message;

                try
                {
                    message = Encoding.ASCII.GetString(udp.Receive(ref sender)).Trim();
                }
                catch (Exception ex)
                {
                    // A socket closed on purpose, or already replaced by a rebind, ends the loop quietly.
                    if (!Closing && (udp == _udp))
                    {
                        Log.Write(LOG_SOURCE, "Exception @ ReceiveThreadFunc: " + ex.ToString(), LogMessageType.Warning);
                        Raise(OnLauncherUDPReset, new EventArgs());
                    }
                    return;
                }

                Log.Write(LOG_SOURCE, "Received [" + message + "] from " + sender, LogMessageType.Info);
                String[] words = message.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                String command = (words.Length > 0) ? words[0].ToUpperInvariant() : String.Empty;

                if (command == "CONNECT")
                {
                    Request((words.Length > 1) ? words[1].Trim() : String.Empty, sender);
                }
                else if (command == "CANCEL")
                {
                    Raise(OnConnectionCancelled, new EventArgs());
                }
                else if (command == "ABOUT")
                {
                    Raise(OnLauncherAbout, new EventArgs());
                }
                else if (command == "DISCONNECT")
                {
                    KillMonitorProcess();
                }
            }
        }

        /// <summary>
        /// A CONNECT is taken when no approval is pending and no other client's MAC holds the
        /// launcher; otherwise the sender is denied.
        /// </summary>
        private void Request(String mac, IPEndPoint sender)
        {
            Boolean taken;

            lock (_requestLock)
            {
                taken = !DuringApproval && ((MAC == String.Empty) || (MAC == mac));
                if (taken)
                {
                    MAC = mac;
                    DuringApproval = true;
                    ResultObtained = false;
                }
            }

            if (taken)
            {
                Raise(OnConnectionRequest, new ConnectionRequestEventArgs(sender));
                return;
            }

            SendDenyNotice(sender);
            Raise(OnLauncherMessage, new MonitorLauncherMessageEventArgs(String.Format(Localization.GetString("Launcher.Message.Busy"), sender)));
        }

        private void Send(String message, IPEndPoint remoteEndPoint)
        {
            UdpClient udp = _udp;
            if ((remoteEndPoint == null) || (udp == null))
            {
                return;
            }

            Byte[] data = Encoding.ASCII.GetBytes(message);
            udp.Send(data, data.Length, remoteEndPoint);
        }

        /// <summary>
        /// Raises an event on the thread that started the launcher: the form's handlers touch the
        /// tray icon, which only that thread may do.
        /// </summary>
        private void Raise(Delegate handler, EventArgs e)
        {
            if (handler == null)
            {
                return;
            }

            SendOrPostCallback call = delegate { handler.DynamicInvoke(this, e); };
            if (_context != null)
            {
                _context.Post(call, null);
            }
            else
            {
                call(null);
            }
        }

        /// <summary>
        /// The Monitor this launcher started has ended: the session is over and the MAC released.
        /// </summary>
        private void Monitor_Exited(Object sender, EventArgs e)
        {
            if (sender != _monitor)
            {
                return;
            }

            _monitor = null;
            MAC = String.Empty;
            Log.Write(LOG_SOURCE, "Monitor exited; session ended.", LogMessageType.Info);

            Raise(OnConnectionEstablished, new ConnectionEstablishedEventArgs(false));
        }

        /// <summary>
        /// The Monitor this launcher started, while it runs, and those left over from an earlier
        /// run, found by the Monitor executable's name; never this process or another of its name
        /// (under Mono every program is named mono).
        /// </summary>
        private List<Process> MonitorProcesses()
        {
            List<Process> processes = new List<Process>();
            Process own = _monitor;
            Int32 ownId = -1;

            try
            {
                if ((own != null) && !own.HasExited)
                {
                    processes.Add(own);
                    ownId = own.Id;
                }
            }
            catch (InvalidOperationException)
            {
                // Not started.
            }

            String name = Path.GetFileNameWithoutExtension(MonitorPath);
            Process me = Process.GetCurrentProcess();

            if (String.Equals(name, me.ProcessName, StringComparison.OrdinalIgnoreCase))
            {
                return processes;
            }

            foreach (Process p in Process.GetProcessesByName(name))
            {
                if ((p.Id != me.Id) && (p.Id != ownId))
                {
                    processes.Add(p);
                }
            }

            return processes;
        }

        #endregion Private
    }
}
