/*
 * Runs the launcher's tray form frmMain on its own STA thread as a class fixture shared by every
 * LauncherTests test. Each test then plays one or more Shoppers that send CONNECT, DISCONNECT or
 * CANCEL texts over loopback UDP to the launcher's port and read back ACCEPT or DENY. frmMain's
 * private fields (the static _ml launcher and menu items) are read by reflection, and popups are
 * found by polling Application.OpenForms. Every control is clicked through Invoke on the UI
 * thread. A running Monitor is detected by scanning /proc command lines for the Shopper's port.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using QUAREVAN.Monitor;
using Xunit;

/// <summary>
/// The launcher's tray form on a UI thread of its own, run as Program.Main runs it.
/// </summary>
public class LauncherFixture : IDisposable
{
    /// <summary>
    /// Assigned on the UI thread. Tests read it only after the constructor has seen Load fire.
    /// </summary>
    public frmMain Form;

    public LauncherFixture()
    {
        // Load is raised inside Application.Run, so once it is signalled the form exists and its
        // message loop is running.
        ManualResetEvent loaded = new ManualResetEvent(false);
        Thread ui = new Thread(() =>
        {
            Form = new frmMain();
            Form.Load += delegate { loaded.Set(); };
            Application.Run(Form);
        });
        // Windows Forms needs a single-threaded apartment.
        ui.SetApartmentState(ApartmentState.STA);
        // A background thread does not keep the test process alive if the message loop is still
        // running.
        ui.IsBackground = true;
        ui.Start();
        Assert.True(loaded.WaitOne(30000), "the launcher did not start");
    }

    public void Dispose()
    {
        // xUnit disposes the fixture after all tests in the class, and quitting through the menu
        // ends the message loop.
        LauncherTests.Click(Form, "quitToolStripMenuItem");
    }
}

/// <summary>
/// The Shopper's side of the UDP talk.
/// </summary>
class Shopper : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port. That port is where the launcher answers and what
    /// the Monitor's command line carries.
    /// </summary>
    private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public int Port { get { return ((IPEndPoint)_udp.Client.LocalEndPoint).Port; } }

    public void Send(string message, int launcherPort)
    {
        byte[] data = Encoding.ASCII.GetBytes(message);
        _udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, launcherPort));
    }

    public string Answer()
    {
        // After 15 s Receive throws a SocketException rather than blocking the test forever.
        _udp.Client.ReceiveTimeout = 15000;
        IPEndPoint from = null;
        return Encoding.ASCII.GetString(_udp.Receive(ref from));
    }

    public void Dispose()
    {
        _udp.Close();
    }
}

public class LauncherTests : IClassFixture<LauncherFixture>
{
    private readonly frmMain _form;

    public LauncherTests(LauncherFixture fixture)
    {
        _form = fixture.Form;
    }

    private static object Field(object owner, string name)
    {
        // Fields are always looked up on frmMain. A null owner reads static fields such as _ml.
        return typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
    }

    /// <summary>
    /// Read anew on each use because a launcher reset replaces _ml.
    /// </summary>
    private static MonitorLauncher Launcher { get { return (MonitorLauncher)Field(null, "_ml"); } }

    internal static void Click(frmMain form, string menuItem)
    {
        // Invoke blocks until the click has run on the UI thread.
        form.Invoke(new Action(() => ((ToolStripMenuItem)Field(form, menuItem)).PerformClick()));
    }

    /// <summary>
    /// The Available state of this menu item tells whether a session is connected.
    /// </summary>
    private bool DisconnectShown { get { return ((ToolStripMenuItem)Field(_form, "resumeListeningMenuItem")).Available; } }

    private static T WaitFor<T>(Func<T> found)
    {
        // Polls every 50 ms for up to 15 s, treating default(T) as not yet. False, null and 0 all
        // mean keep waiting, so MonitorProcess returning 0 keeps the loop going.
        for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(50))
        {
            try
            {
                T value = found();
                if (!Equals(value, default(T)))
                {
                    return value;
                }
            }
            catch (InvalidOperationException)
            {
                // The open forms changed while they were read.
            }
        }
        throw new TimeoutException("waited in vain");
    }

    private static Form OpenForm(Func<Form, bool> which)
    {
        return WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && which(f)));
    }

    private static frmApprove Popup()
    {
        return (frmApprove)OpenForm(f => f is frmApprove);
    }

    private static void Press(Form form, string button)
    {
        // Controls[button] looks the button up by its Name.
        form.Invoke(new Action(() => ((Button)form.Controls[button]).PerformClick()));
    }

    /// <summary>
    /// The Monitor stand-in's process started for a Shopper's port, or 0.
    /// </summary>
    private static int MonitorProcess(int shopperPort)
    {
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            try
            {
                if (File.ReadAllText(dir + "/cmdline").Replace('\0', ' ').Contains("Monitor.exe 127.0.0.1 " + shopperPort))
                {
                    return int.Parse(Path.GetFileName(dir));
                }
            }
            catch (IOException)
            {
                // Ended meanwhile.
            }
        }
        return 0;
    }

    /// <summary>
    /// CONNECT, the popup, Yes: the Monitor runs for the Shopper, which gets ACCEPT.
    /// </summary>
    private void Connect(Shopper shopper, string mac)
    {
        // Sends CONNECT, answers the popup with Yes, and expects ACCEPT. It then waits until the
        // disconnect item shows and the Monitor process for this Shopper's port appears.
        shopper.Send("CONNECT " + mac, Launcher.Port);
        Press(Popup(), "btnYes");
        Assert.Equal("ACCEPT", shopper.Answer());
        WaitFor(() => DisconnectShown);
        WaitFor(() => MonitorProcess(shopper.Port));
    }

    [Fact]
    public void ApprovalStartsTheMonitorAndDisconnectEndsIt()
    {
        using (Shopper shopper = new Shopper())
        {
            Connect(shopper, "00:00:00:00:00:01");

            // Choosing the disconnect menu item must hide it again and end the Monitor process.
            Click(_form, "resumeListeningMenuItem");
            WaitFor(() => !DisconnectShown && (MonitorProcess(shopper.Port) == 0));
        }
    }

    [Fact]
    public void DisconnectRequestEndsTheMonitor()
    {
        using (Shopper shopper = new Shopper())
        {
            Connect(shopper, "00:00:00:00:00:02");

            // A DISCONNECT sent by the Shopper has the same effect as the menu item.
            shopper.Send("DISCONNECT", Launcher.Port);
            WaitFor(() => !DisconnectShown && (MonitorProcess(shopper.Port) == 0));
        }
    }

    [Fact]
    public void SessionEndsWhenTheMonitorExitsAndTheLauncherIsFreeAgain()
    {
        using (Shopper shopper = new Shopper())
        using (Shopper other = new Shopper())
        {
            Connect(shopper, "00:00:00:00:00:03");

            // Killing the Monitor must end the session, and a new CONNECT getting a popup shows
            // the launcher accepts requests again.
            System.Diagnostics.Process.GetProcessById(MonitorProcess(shopper.Port)).Kill();
            WaitFor(() => !DisconnectShown);

            other.Send("CONNECT 00:00:00:00:00:04", Launcher.Port);
            Press(Popup(), "btnNo");
            Assert.Equal("DENY", other.Answer());
        }
    }

    [Fact]
    public void RejectionAnswersDeny()
    {
        using (Shopper shopper = new Shopper())
        {
            shopper.Send("CONNECT 00:00:00:00:00:05", Launcher.Port);
            Press(Popup(), "btnNo");

            Assert.Equal("DENY", shopper.Answer());
            // A rejected request leaves no session.
            Assert.False(DisconnectShown);
        }
    }

    [Fact]
    public void CancelClosesThePopup()
    {
        using (Shopper shopper = new Shopper())
        {
            shopper.Send("CONNECT 00:00:00:00:00:06", Launcher.Port);
            // Waiting for the popup first ensures CANCEL arrives while the request is pending.
            Popup();
            shopper.Send("CANCEL", Launcher.Port);

            // CANCEL closes the popup, and the waiting Shopper still gets DENY.
            WaitFor(() => !Application.OpenForms.OfType<frmApprove>().Any(f => f.Visible));
            Assert.Equal("DENY", shopper.Answer());
        }
    }

    [Fact]
    public void SecondRequestDuringApprovalIsDenied()
    {
        using (Shopper first = new Shopper())
        using (Shopper second = new Shopper())
        {
            first.Send("CONNECT 00:00:00:00:00:07", Launcher.Port);
            frmApprove popup = Popup();

            second.Send("CONNECT 00:00:00:00:00:08", Launcher.Port);
            // With one popup pending, a second CONNECT is answered DENY at once, and the first
            // popup stays open.
            Assert.Equal("DENY", second.Answer());

            Press(popup, "btnNo");
            Assert.Equal("DENY", first.Answer());
        }
    }

    [Fact]
    public void ARequestAfterALauncherResetReplacesThePendingPopup()
    {
        using (Shopper first = new Shopper())
        using (Shopper second = new Shopper())
        {
            first.Send("CONNECT 00:00:00:00:00:0A", Launcher.Port);
            frmApprove earlier = Popup();

            // The launcher is rebuilt, as when its socket fails and can't be bound again.
            _form.Invoke(new Action(() => typeof(frmMain).GetMethod("_ml_OnLauncherReset", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { null, EventArgs.Empty })));
            // Launcher reads _ml again, so this CONNECT goes to the rebuilt launcher's port.
            second.Send("CONNECT 00:00:00:00:00:0B", Launcher.Port);
            frmApprove popup = (frmApprove)OpenForm(f => (f is frmApprove) && (f != earlier));
            // The earlier popup must be hidden once the new one is shown.
            WaitFor(() => !earlier.Visible);

            Press(popup, "btnYes");
            Assert.Equal("ACCEPT", second.Answer());
            Click(_form, "resumeListeningMenuItem");
            WaitFor(() => !DisconnectShown && (MonitorProcess(second.Port) == 0));
        }
    }

    [Fact]
    public void RequirementsFailWhileThePortIsTaken()
    {
        // A second launcher on the port the running one holds cannot bind it, so its check fails
        // and the error names the port.
        MonitorLauncher second = new MonitorLauncher();
        second.Port = Launcher.Port;
        string err = null;

        Assert.False(second.SufficientRequirements(ref err));
        Assert.Contains(Launcher.Port.ToString(), err);
    }

    [Fact]
    public void ConfigDialogRefusesAnEmptyPortAndAppliesAGoodOne()
    {
        MonitorLauncher launcher = Launcher;
        // Picks a port different from the current one: 47102 if the launcher is on 47101, else
        // 47101.
        int port = (launcher.Port == 47101) ? 47102 : 47101;
        frmCommConfig dialog = null;

        _form.Invoke(new Action(() =>
        {
            dialog = new frmCommConfig(launcher);
            dialog.Show();
            dialog.Controls["txtPort"].Text = string.Empty;
        }));
        // BeginInvoke is used because OK with an empty port opens a modal box captioned like the
        // dialog. Invoke would block this thread until that box closed, and only this thread
        // closes it.
        _form.BeginInvoke(new Action(() => ((Button)dialog.Controls["btnOK"]).PerformClick()));
        Form refusal = OpenForm(f => (f != dialog) && (f.Text == dialog.Text));
        refusal.Invoke(new Action(refusal.Close));
        // After the refusal the dialog stays open with no result.
        Assert.True(dialog.Visible);
        Assert.Equal(DialogResult.None, dialog.DialogResult);

        _form.Invoke(new Action(() => dialog.Controls["txtPort"].Text = port.ToString()));
        Press(dialog, "btnOK");
        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        _form.Invoke(new Action(dialog.Close));

        using (Shopper shopper = new Shopper())
        {
            // A popup on the new port shows that the launcher now listens there.
            shopper.Send("CONNECT 00:00:00:00:00:09", port);
            Press(Popup(), "btnNo");
            Assert.Equal("DENY", shopper.Answer());
        }
        // The new port must also be saved to the executable's appSettings under "Launcher.Port".
        Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        Assert.Equal(port.ToString(), config.AppSettings.Settings["Launcher.Port"].Value);
    }
}
