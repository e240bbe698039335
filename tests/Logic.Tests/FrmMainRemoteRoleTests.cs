using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WinUI;
using Xunit;
using Status = Logic.RemoteHandler.StatusEventArgs.Messages;

namespace Logic.Tests
{
    /// <summary>
    /// WinUI frmMain's branches on Logic.RemoteHandler's role: the Client is the remote viewer (a message from
    /// the host is printed, the status bar shows "Remote", its port is closed while connected); the Host sends
    /// a client's message to the instrument (stubs/device, which logs each line it gets).
    /// </summary>
    [Collection("WinForms")]
    public class FrmMainRemoteRoleTests
    {
        [Theory]
        [InlineData(RemoteHandler.ConnectionTypes.Client)]
        [InlineData(RemoteHandler.ConnectionTypes.Host)]
        public void RemoteMessageGoesToTheTerminalOrTheInstrumentByRole(RemoteHandler.ConnectionTypes _Role)
        {
            using (DeviceStandIn _Device = new DeviceStandIn())
            using (SerialCommunication _Serial = new SerialCommunication(_Device.Port) { iEncoding = Encoding.GetEncoding(1250) })
            {
                StaThread.Run(() =>
                {
                    BindingFlags _Private = BindingFlags.NonPublic | BindingFlags.Instance;
                    frmMain _Form = new frmMain(new string[0]);
                    Func<string, object> _Field = _Name => typeof(frmMain).GetField(_Name, _Private).GetValue(_Form);
                    // Joined as Connect joins them, without frmMain_Load (settings dialog, "COM port busy" box).
                    _Form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), _Form, typeof(frmMain).GetMethod("frmMain_Load", _Private));
                    TerminalControl _Terminal = (TerminalControl)_Field("txtTerminal");
                    typeof(TerminalControl).GetField("_SettingsPath", _Private).SetValue(_Terminal, Path.Combine(_Device.Folder, "Settings.xml"));
                    RemoteHandler _Remote = new RemoteHandler(_Serial);
                    // The role is forced by reflection, with no relay connection behind it.
                    typeof(RemoteHandler).GetProperty("ConnectionStatus").SetValue(_Remote, _Role);
                    typeof(frmMain).GetField("_Serial", _Private).SetValue(_Form, _Serial);
                    typeof(frmMain).GetField("_Remote", _Private).SetValue(_Form, _Remote);
                    _Terminal.Serial = _Serial;
                    _Terminal.Remote = _Remote;
                    _Form.Show();

                    // With null arguments the method is called without parameters. Otherwise it is
                    // called like an event handler, with _Remote as sender and the given event
                    // args.
                    Action<string, object> _Call = (_Name, _Args) => typeof(frmMain).GetMethod(_Name, _Private).Invoke(_Form, _Args == null ? null : new[] { _Remote, _Args });
                    _Call("Remote_MessageReceived", new RemoteHandler.RemoteEventArgs() { Message = "roletest\r" });
                    _Call("UpdateStatusBar", null);
                    string _DeviceLog = Path.Combine(_Device.Folder, "device.log");
                    Func<bool> _Done = () => _Role == RemoteHandler.ConnectionTypes.Client
                        ? _Terminal.Text.Contains("roletest") && ((ToolStripItem)_Field("lblCOMport")).Text == "Remote"
                        : File.ReadAllText(_DeviceLog).Contains("Menu: roletest") && ((ToolStripItem)_Field("lblCOMport")).Text == _Device.Port;
                    DateTime _End = DateTime.Now.AddSeconds(15);
                    // The effects can arrive after the calls return, as the instrument logs a line
                    // only after reading it from the port. So messages are pumped every 20 ms
                    // until the condition holds or 15 s pass.
                    while (!_Done() && DateTime.Now < _End)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    // The failure message shows the terminal text and the port label as they were,
                    // to tell which half of the condition failed.
                    Assert.True(_Done(), _Role + ": terminal \"" + _Terminal.Text + "\", port label \"" + ((ToolStripItem)_Field("lblCOMport")).Text + "\"");

                    if (_Role == RemoteHandler.ConnectionTypes.Client)
                    {
                        Assert.Equal("Remote", ((ToolStripItem)_Field("lblBaudRate")).Text);
                        // The 500 ms wait gives a wrongly forwarded line time to reach the device
                        // log before the log is checked for its absence.
                        Thread.Sleep(500);
                        Assert.DoesNotContain("roletest", File.ReadAllText(_DeviceLog));

                        // Connected as client the port is let go; when the connection closes it is taken again.
                        _Call("Remote_StatusChanged", new RemoteHandler.StatusEventArgs() { Message = Status.ConnectedAsClient });
                        Assert.False(_Serial.IsOpen);
                        _Call("Remote_StatusChanged", new RemoteHandler.StatusEventArgs() { Message = Status.CloseClient });
                        Assert.True(_Serial.IsOpen);
                    }
                    _Form.Close();
                }, 60, "The form did not answer");
            }
        }
    }
}
