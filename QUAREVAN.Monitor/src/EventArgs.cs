/*
 * Event argument types for the launcher's events. Each carries one value, which is set in its
 * constructor and read-only to handlers through a private setter. They cover a connect request
 * with the endpoint that asked, a session starting or ending, and an error or message text from
 * the launcher.
 */
using System;
using System.Net;

namespace QUAREVAN.Monitor
{
    /// <summary>
    /// A Shopper asks to connect from RemoteEndPoint.
    /// </summary>
    public class ConnectionRequestEventArgs : EventArgs
    {
        public ConnectionRequestEventArgs(IPEndPoint remoteEndPoint)
        {
            RemoteEndPoint = remoteEndPoint;
        }

        public IPEndPoint RemoteEndPoint { get; private set; }
    }

    /// <summary>
    /// A session started (Established) or ended.
    /// </summary>
    public class ConnectionEstablishedEventArgs : EventArgs
    {
        public ConnectionEstablishedEventArgs(Boolean established)
        {
            Established = established;
        }

        public Boolean Established { get; private set; }
    }

    /// <summary>
    /// Neither text constructor checks for null or empty strings.
    /// </summary>
    public class MonitorLauncherErrorEventArgs : EventArgs
    {
        public MonitorLauncherErrorEventArgs(String error)
        {
            Error = error;
        }

        public String Error { get; private set; }
    }

    public class MonitorLauncherMessageEventArgs : EventArgs
    {
        public MonitorLauncherMessageEventArgs(String message)
        {
            Message = message;
        }

        public String Message { get; private set; }
    }
}
