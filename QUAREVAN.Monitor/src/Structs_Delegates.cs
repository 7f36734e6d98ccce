using System;
using System.Net;
using System.Windows.Forms;
using QUAREVAN.Utils;

namespace QUAREVAN.Monitor
{
    #region Structures
    /// <summary>
    /// Represents properties of a connected remote client.
    /// </summary>
    public struct ConnectedClient
    {
        /// <summary>
        /// Client IP Address.
        /// </summary>
        public String _clientIP;
        /// <summary>
        /// Port numbers are kept as Int32, which covers the full 0–65535 range.
        /// </summary>
        public Int32 _clientPort;
        public String _localIP;
        public Int32 _localPort;
    }
    /// <summary>
    /// Structure of data that is sent over to the Monitor at the time of process start & resume launch.
    /// </summary>
    public struct DataStruct
    {
        /// <summary>
        /// Bundles the launcher, peer endpoint and approval form, so they can be passed as one
        /// object to a process start or resume launch.
        /// </summary>
        public MonitorLauncher _ml;
        public IPEndPoint _remoteEndPoint;
        public frmApprove _fa;
    }

    #endregion Structures
    #region Delegates

    /// <summary>
    /// Delegate to take over when connection is request by the QUAREVAN Shopper component.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionRequestDelegate(Object sender, ConnectionRequestEventArgs e);

    /// <summary>
    /// Delegate to take over when the connection is confirmed and the Monitor can launch.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionEstablishedDelegate(Object sender, ConnectionEstablishedEventArgs e);

    /// <summary>
    /// Delegate to take over when connection is cancelled.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionCancelledDelegate(Object sender, EventArgs e);

    /// <summary>
    /// Delegate to take over when UDP server needs to be reset.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MonitorLauncherUDPResetDelegate(Object sender, EventArgs e);

    /// <summary>
    /// Delegate to take over when the launcher needs to be reset & restarted.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MonitorLauncherResetDelegate(Object sender, EventArgs e);

    /// <summary>
    /// Delegate to take over when an error needs to be displayed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MonitorLauncherErrorDelegate(Object sender, MonitorLauncherErrorEventArgs e);

    /// <summary>
    /// Delegate to take over when a message string needs to be displayed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MonitorLauncherMessageDelegate(Object sender, MonitorLauncherMessageEventArgs e);

    /// <summary>
    /// Delegate to take over when the about box needs to be displayed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MonitorLauncherAboutDelegate(Object sender, EventArgs e);

    /// <summary>
    /// Delegate to take over when the connection has been approved by the customer.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionApprovedDelegate(Object sender, EventArgs e);

    /// <summary>
    /// Delegate to take over when the connection request has been denied by the customer.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ConnectionRejectedDelegate(Object sender, EventArgs e);

    #endregion Delegates
}
