using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using WinUInative;
using Xunit;

namespace WinUInative.Tests
{
    /// <summary>
    /// The jobs of the Eto program (issue 14), each through frmMain's own Commands and controls on the
    /// stand-in Mac platform; the instrument jobs against the instrument stand-in (stubs/device), with
    /// the program run in the device's folder so that its default port "COM1" is the device.
    /// </summary>
    [Collection("Eto")]
    public class FrmMainJobsTests : IDisposable
    {
        private const string PROMPT = "Selection  [ ] ? ";

        private readonly EtoPlatformFixture _Eto;
        private readonly string _Folder = Directory.GetCurrentDirectory();
        private readonly List<frmMain> _Forms = new List<frmMain>();
        private DeviceStandIn _Device;
        private DateTime _LastStart;

        public FrmMainJobsTests(EtoPlatformFixture eto)
        {
            _Eto = eto;
        }

        public void Dispose()
        {
            // A form sends its first CR 250 ms after it loads, opening "COM1" in the current folder of
            // that moment: a form closed sooner would open the next test's instrument there.
            TimeSpan _Left = _LastStart.AddSeconds(1) - DateTime.UtcNow;
            if (_Left > TimeSpan.Zero)
            {
                Thread.Sleep(_Left);
            }
            foreach (frmMain _Form in _Forms)
            {
                _Eto.Run(() => _Form.Close());
            }
            Directory.SetCurrentDirectory(_Folder);
            _Device?.Dispose();
            // The next start gets the defaults again.
            File.Delete(SettingsPath);
        }

        #region Helpers

        private static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorsaNex", "Settings.xml");

        /// <summary>Starts the program's main window; <paramref name="remoteServer"/> stands for the RemoteServer setting.</summary>
        private frmMain Start(string remoteServer = null)
        {
            frmMain _Form = _Eto.Run(() => new frmMain(new string[0]));
            if (remoteServer != null)
            {
                typeof(frmMain).GetField("_RemoteServer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(_Form, remoteServer);
            }
            _Forms.Add(_Form);
            _LastStart = DateTime.UtcNow;
            _Eto.Post(() => _Form.Show());
            return _Form;
        }

        /// <summary>Starts the instrument stand-in and the program in its folder; waits for the status bar the first CR fills.</summary>
        private frmMain StartWithDevice(params string[] options)
        {
            return StartWithDevice(null, options);
        }

        private frmMain StartWithDevice(string remoteServer, string[] options)
        {
            _Device = new DeviceStandIn(options);
            Directory.SetCurrentDirectory(_Device.Folder);
            frmMain _Form = Start(remoteServer);
            _Eto.WaitFor(() => Field<Label>(_Form, "lblStatus_SerialNumber").Text, _T => _T == Option(options, "--serial", "SN12345"));
            return _Form;
        }

        private static string Option(string[] options, string name, string value)
        {
            int _Index = Array.IndexOf(options, name);
            return _Index < 0 ? value : options[_Index + 1];
        }

        private static T Field<T>(object owner, string name)
        {
            return EtoPlatformFixture.Field<T>(owner, name);
        }

        private static TerminalControl Terminal(frmMain form)
        {
            return Field<TerminalControl>(form, "txtTerminal");
        }

        /// <summary>Runs a Command of the form; modal ones are queued (the test then drives their dialog).</summary>
        private void Execute(frmMain form, string command, bool modal = false)
        {
            Command _Command = Field<Command>(form, command);
            if (modal)
            {
                _Eto.Post(() => _Command.Execute());
            }
            else
            {
                _Eto.Run(() => _Command.Execute());
            }
        }

        /// <summary>Waits until the terminal's text passes <paramref name="until"/>.</summary>
        private string WaitForText(frmMain form, Func<string, bool> until, int seconds = 30)
        {
            return _Eto.WaitFor(() => Terminal(form).Text, until, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>Types text into the terminal key by key, then Enter.</summary>
        private void Type(frmMain form, string text, bool enter = true)
        {
            _Eto.Run(() =>
            {
                foreach (char _Char in text)
                {
                    Keys _Key = _Char == ' ' ? Keys.Space : _Char == '.' ? Keys.Period : char.IsDigit(_Char) ? Keys.D0 + (_Char - '0') : (Keys)Enum.Parse(typeof(Keys), _Char.ToString(), true);
                    Eto.Mac.Platform.TypeKey(Terminal(form), _Key, _Char);
                }
                if (enter)
                {
                    Eto.Mac.Platform.TypeKey(Terminal(form), Keys.Enter, '\r');
                }
            });
        }

        #endregion

        [Fact]
        public void Settings_SavedThroughTheDialog_AreBackAtTheNextStart()
        {
            frmMain _Form = Start();
            _Eto.WaitFor(() => Field<Label>(_Form, "lblStatus_BaudRate").Text, _T => _T == "9600");

            Execute(_Form, "cmdSettings", true);
            frmTerminalControlSettings _Dialog = _Eto.WaitForWindow<frmTerminalControlSettings>();
            Eto.Mac.Platform.Answers.Enqueue(Colors.Red);
            _Eto.Run(() =>
            {
                Field<Button>(_Dialog, "btnTextColor").PerformClick();
                Field<DropDown>(_Dialog, "cboBaudRate").SelectedKey = "19200";
                Field<DropDown>(_Dialog, "cboFontSize").SelectedKey = "16";
                Field<CheckBox>(_Dialog, "chkWrap").Checked = false;
                Field<Button>(_Dialog, "btnSave").PerformClick();
            });
            _Eto.WaitFor(() => Field<Label>(_Form, "lblStatus_BaudRate").Text, _T => _T == "19200");
            _Eto.Run(() => { _Form.Location = new Point(120, 80); _Form.Size = new Size(1100, 760); _Form.Close(); });

            frmMain _Next = Start();
            _Eto.WaitFor(() => Field<Label>(_Next, "lblStatus_BaudRate").Text, _T => _T == "19200");
            Assert.Equal(16f, _Eto.Run(() => Terminal(_Next).Font.Size));
            Assert.False(_Eto.Run(() => Terminal(_Next).Wrap));
            Assert.Equal(Colors.Red, _Eto.Run(() => Terminal(_Next).TextColor));
            Assert.Equal(new Rectangle(120, 80, 1100, 760), _Eto.Run(() => new Rectangle(_Next.Location, _Next.Size)));
        }

        [Fact]
        public void Terminal_TypedKeysReachTheInstrument_StatusBarAndAboutReadItsMainMenu()
        {
            frmMain _Form = StartWithDevice("--config", "CTD7", "--serial", "SN777");

            // The first CR (250 ms after the start) brought the main menu; the status bar reads it.
            Assert.EndsWith(PROMPT, _Eto.Run(() => Terminal(_Form).Text));
            Assert.Equal("CTD7", _Eto.Run(() => Field<Label>(_Form, "lblStatus_Configuration").Text));
            DateTime _Shown = DateTime.ParseExact(_Eto.Run(() => Field<Label>(_Form, "lblStatus_Date").Text + " " + Field<Label>(_Form, "lblStatus_Time").Text), "MMM/d/yyyy HH:mm:ss", null);
            Assert.InRange(_Shown, DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(10));
            string _Time = _Eto.Run(() => Field<Label>(_Form, "lblStatus_Time").Text);
            _Eto.WaitFor(() => Field<Label>(_Form, "lblStatus_Time").Text, _T => _T != _Time);

            // Keys typed go to the instrument, its echo and answer show (also after an arrow or a
            // page key, which send nothing); Ctrl+C is sent as such.
            _Eto.Run(() => { Eto.Mac.Platform.TypeKey(Terminal(_Form), Keys.Left); Eto.Mac.Platform.TypeKey(Terminal(_Form), Keys.PageDown); });
            Type(_Form, "q");
            WaitForText(_Form, _T => _T.EndsWith("q\nPassword: "));
            _Eto.Run(() => Eto.Mac.Platform.TypeKey(Terminal(_Form), Keys.Control | Keys.C, 'c'));
            WaitForText(_Form, _T => _T.Contains("Password: ^C\n") && _T.EndsWith(PROMPT));

            _Eto.TakeShown();
            _Eto.Run(() => EtoPlatformFixture.MenuItem(_Form, "About").PerformClick());
            Assert.Contains(_Eto.TakeShown(), _S => _S.StartsWith("About: ") && _S.Contains("Instrument Config: CTD7\r\nInstrument S/N: SN777"));
        }

        [Fact]
        public void Start_WithASettingsFileItCannotRead_StillShowsTheInstrument()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllText(SettingsPath, "not settings");
            frmMain _Form = StartWithDevice();
            Assert.EndsWith(PROMPT, _Eto.Run(() => Terminal(_Form).Text));
        }

        [Fact]
        public void WakeUp_WakesTheSleepingInstrumentToItsMainMenu()
        {
            frmMain _Form = StartWithDevice();
            Type(_Form, "4");
            WaitForText(_Form, _T => _T.EndsWith("Suspended ... "));

            Execute(_Form, "cmdWakeup");
            WaitForText(_Form, _T => _T.Substring(_T.LastIndexOf("Suspended")).Contains("Main Menu") && _T.EndsWith(PROMPT));
        }

        [Fact]
        public void CopyClearPasteAndPasteDate_GoThroughTheClipboardAndToTheInstrument()
        {
            frmMain _Form = StartWithDevice();
            string _Text = _Eto.Run(() => Terminal(_Form).Text);

            // Copy without a selection takes the whole terminal; Clear empties it.
            Execute(_Form, "cmdCopy");
            Assert.Equal(_Text, _Eto.Run(() => Clipboard.Instance.Text));
            Execute(_Form, "cmdClear");
            Assert.Equal(string.Empty, _Eto.Run(() => Terminal(_Form).Text));

            // Paste sends the clipboard to the instrument (no CR): its echo shows.
            _Eto.Run(() => Clipboard.Instance.Text = "xyz");
            Execute(_Form, "cmdPaste");
            WaitForText(_Form, _T => _T == "xyz");

            // Paste Date opens the date and time window; Paste and Close sends its date with a CR,
            // as MM/dd/yyyy whatever separators the PC's culture writes.
            CultureInfo _Culture = _Eto.Run(() => CultureInfo.CurrentCulture);
            _Eto.Run(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            frmDateTime _DateTime;
            try
            {
                Execute(_Form, "cmdPasteDate");
                _DateTime = _Eto.WaitForWindow<frmDateTime>();
                _Eto.WaitFor(() => Field<TextBox>(Field<TimePicker>(_DateTime, "tmpTime"), "txtHeader").Text, _T => _T.Length == 8);
                _Eto.Run(() => Field<Button>(_DateTime, "btnPasteAndClose").PerformClick());
            }
            finally
            {
                _Eto.Run(() => CultureInfo.CurrentCulture = _Culture);
            }
            string _Sent = WaitForText(_Form, _T => _T.EndsWith(PROMPT));
            Assert.Matches(@"^xyz" + DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + @" \d\d:\d\d:\d\d\n", _Sent);
            Assert.DoesNotContain(_DateTime, _Eto.Run(() => Application.Instance.Windows.ToArray()));
        }

        [Fact]
        public void Capture_AppendsToAnExistingFileOrOverwritesIt()
        {
            frmMain _Form = StartWithDevice();
            string _Capture = Path.Combine(_Device.Folder, "capture.txt");
            File.WriteAllText(_Capture, "earlier\n");

            // Append (the preselected choice) to the file the open dialog gives; an Enter brings the menu.
            StartCapture(_Form, _Capture, 0);
            Assert.Equal("Capture ON", _Eto.Run(() => Field<Label>(_Form, "lblStatus_Capture").Text));
            Type(_Form, string.Empty);
            WaitForText(_Form, _T => _T.Split("Main Menu").Length == 3 && _T.EndsWith(PROMPT));
            Execute(_Form, "cmdEndCapture");
            Assert.Equal("Capture OFF", _Eto.Run(() => Field<Label>(_Form, "lblStatus_Capture").Text));
            string _Appended = File.ReadAllText(_Capture);
            Assert.StartsWith("earlier\n\nRentaTor Research Laboratories", _Appended);
            Assert.EndsWith(PROMPT, _Appended);

            // A new file (the save dialog) in the same place replaces it.
            StartCapture(_Form, _Capture, 1);
            Type(_Form, "q");
            WaitForText(_Form, _T => _T.EndsWith("Password: "));
            Execute(_Form, "cmdEndCapture");
            Assert.Equal("q\nPassword: ", File.ReadAllText(_Capture));

            // A capture whose folder went away goes on in a copy of the session log.
            string _Lost = Path.Combine(_Device.Folder, "gone", "lost.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(_Lost));
            StartCapture(_Form, _Lost, 1);
            Directory.Delete(Path.GetDirectoryName(_Lost));
            _Eto.TakeShown();
            _Eto.Run(() => Terminal(_Form).SaveCaptures());
            Assert.Contains(_Eto.TakeShown(), _S => _S.StartsWith("Capture File Error: The path to capture file: \"" + _Lost));
            string _Restored = _Eto.Run(() => Terminal(_Form).ActiveCaptures.Single());
            Assert.Contains("CaptureRestore", _Restored);
            Execute(_Form, "cmdEndCapture");
            File.Delete(_Restored);
        }

        /// <summary>Start Capture: picks choice <paramref name="choice"/> in its dialog, the file dialog answers <paramref name="file"/>.</summary>
        private void StartCapture(frmMain form, string file, int choice)
        {
            Eto.Mac.Platform.Answers.Enqueue(file);
            Execute(form, "cmdStartCapture", true);
            frmChoices _Choices = _Eto.WaitForWindow<frmChoices>();
            _Eto.Run(() =>
            {
                ((RadioButton)Field<StackLayout>(_Choices, "pnlChoices").Items[choice].Control).Checked = true;
                Field<Button>(_Choices, "btnOK").PerformClick();
            });
            _Eto.WaitFor(() => Field<Label>(form, "lblStatus_Capture").Text, _T => _T == "Capture ON");
        }

        [Fact]
        public void Help_OpensTheHelpWindowOnThePageItsServerAnswers()
        {
            frmMain _Form = Start();
            Execute(_Form, "cmdHelp");
            frmHelp _Help = _Eto.WaitForWindow<frmHelp>();
            Uri _Url = _Eto.Run(() => Field<WebView>(_Help, "wbvHelp").Url);
            Assert.Equal("http://localhost:" + _Url.Port + "/TorsaNex.html", _Url.ToString());
            using (HttpClient _Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                Assert.Contains("TorsaNex", _Client.GetStringAsync(_Url).Result);
            }
            _Eto.Run(() => _Help.Close());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // an app: loaded at its textAddr and padded to 64 KiB
        public void FirmwareUpdate_WithPasswordAndThePreselectedSpeed_LoadsTheProgram(bool _App)
        {
            frmMain _Form = StartWithDevice("--config", "CTD7", "--password", "secret");
            // 940 text bytes: a last block of 16 bytes, shorter than the header.
            byte[] _Code;
            string _Program = _Device.WriteProgram(940, out _Code, _App);

            Eto.Mac.Platform.Answers.Enqueue(_Program);
            Execute(_Form, "cmdFirmwareUpdate", true);
            frmPassword _Password = _Eto.WaitForWindow<frmPassword>();
            _Eto.Run(() =>
            {
                Field<PasswordBox>(_Password, "txtPassword").Text = "secret";
                Field<Button>(_Password, "btnOK").PerformClick();
            });

            // The upload speed opens on 115200 and OK gives it.
            frmChoices _Speed = _Eto.WaitForWindow<frmChoices>();
            ComboBox _Speeds = _Eto.Run(() => (ComboBox)Field<StackLayout>(_Speed, "pnlChoices").Items[0].Control);
            Assert.Equal("115200", _Eto.Run(() => ((ListItem)_Speeds.SelectedValue).Text));
            _Eto.TakeShown();
            // With no speed chosen OK does nothing.
            _Eto.Run(() => { _Speeds.SelectedKey = null; Field<Button>(_Speed, "btnOK").PerformClick(); });
            Assert.Contains(_Speed, _Eto.Run(() => Application.Instance.Windows.ToArray()));
            _Eto.Run(() => { _Speeds.SelectedKey = "n115200"; Field<Button>(_Speed, "btnOK").PerformClick(); });

            List<string> _Shown = new List<string>();
            _Eto.WaitFor(() => { _Shown.AddRange(_Eto.TakeShown()); return _Shown; }, _S => _S.Contains(_App ? "Firmware Update: Update complete. The system will now restart." : "Firmware Update: Update complete."), TimeSpan.FromSeconds(60));
            byte[] _Loaded = File.ReadAllBytes(Path.Combine(_Device.Folder, "load.bin"));
            Assert.Equal(_Code, _App ? _Loaded.Take(_Code.Length) : _Loaded);
            Assert.Contains(_App ? "LOAD at 115200 baud to 0x00E40000, 65536 bytes" : "LOAD at 115200 baud to 0x00010000", File.ReadAllText(Path.Combine(_Device.Folder, "device.log")));
        }

        [Fact]
        public void XModem_SendsAndReceivesAFileThroughTheInstrument()
        {
            frmMain _Form = StartWithDevice();
            byte[] _Data = Enumerable.Range(0, 3000).Select(_I => (byte)(_I * 13)).ToArray();
            string _Out = Path.Combine(_Device.Folder, "out.bin"), _In = Path.Combine(_Device.Folder, "in.bin");
            File.WriteAllBytes(_Out, _Data);

            // The instrument receives up.bin (started from the terminal), then the program sends.
            Type(_Form, "xrecv up.bin");
            WaitForText(_Form, _T => _T.Contains("start the X-Modem send."));
            Eto.Mac.Platform.Answers.Enqueue(_Out);
            Execute(_Form, "cmdXmodemSend", true);
            _Eto.WaitForWindow<frmAsync>();
            _Eto.WaitFor(() => Application.Instance.Windows.OfType<frmAsync>().Any(), _Open => !_Open, TimeSpan.FromSeconds(60));
            Assert.Equal(_Data, File.ReadAllBytes(Path.Combine(_Device.Folder, "up.bin")).Take(_Data.Length));

            // The instrument sends it back (xsend), the program receives it into the file the save dialog gives.
            Type(_Form, "xsend up.bin");
            WaitForText(_Form, _T => _T.Contains("start the X-Modem receive."));
            Eto.Mac.Platform.Answers.Enqueue(_In);
            Execute(_Form, "cmdXmodemReceive", true);
            // Done, the program sends a CR: the instrument's menu follows.
            WaitForText(_Form, _T => _T.Substring(_T.LastIndexOf("start the X-Modem receive.")).EndsWith(PROMPT), 60);
            Assert.Equal(_Data, File.ReadAllBytes(_In));
            Assert.Empty(_Eto.TakeShown().Where(_S => _S.Contains("Xmodem")));
        }

        [Fact]
        public void RemoteAccess_ClientJoinsTheHostByItsId_SeesItsOutputTypesAndClears()
        {
            using (RelayFixture _Relay = new RelayFixture())
            {
                string _Server = "127.0.0.1:" + _Relay.Port;
                frmMain _Client = Start(_Server);
                // Its port tried (at the start and with the first CR) before the instrument's folder becomes the current one.
                _Eto.WaitFor(() => Field<Label>(_Client, "lblStatus_COMport").Text, _T => _T == "COM1");
                frmMain _Host = StartWithDevice(_Server, new string[0]);

                // The host starts hosting and shows its id; the client joins by that id.
                string _Id = Remote(_Host, "btnConnectHost", _W => Field<Label>(_W, "lblHostId").Text != "000-000-000");
                Remote(_Client, "btnConnectClient", _W => ToolBarText(_Client) == "Client.", _Id);
                _Eto.WaitFor(() => ToolBarText(_Host), _T => _T == "Host. 1 Client.");
                _Eto.WaitFor(() => Field<Label>(_Client, "lblStatus_COMport").Text, _T => _T == "Remote");

                // A key the client types goes through the host to the instrument; both see its echo.
                Type(_Client, "q", false);
                WaitForText(_Host, _T => _T.EndsWith(PROMPT + "q"));
                WaitForText(_Client, _T => _T == "q");

                // The client's Clear clears the host's terminal.
                Execute(_Client, "cmdClear");
                WaitForText(_Host, _T => _T == string.Empty);

                // The client leaves. (RemoteHandler keeps one hub connection per process, so the host's
                // Stop Host cannot be tried in the same process after the client's.)
                Remote(_Client, "btnConnectClient", _W => ToolBarText(_Client) == string.Empty);
                _Eto.WaitFor(() => ToolBarText(_Host), _T => _T == "Host. No Client.");
            }
        }

        private static string ToolBarText(frmMain form)
        {
            return Field<Command>(form, "cmdRemoteAccess").ToolBarText;
        }

        /// <summary>Clicks <paramref name="button"/> in the form's remote access window until <paramref name="done"/>, closes it and gives the host id it showed.</summary>
        private string Remote(frmMain form, string button, Func<frmRemote, bool> done, string hostId = null)
        {
            Execute(form, "cmdRemoteAccess", true);
            frmRemote _Window = _Eto.WaitFor(() => Application.Instance.Windows.OfType<frmRemote>().LastOrDefault(_W => _W.Owner == form), _W => _W != null);
            _Eto.Run(() =>
            {
                if (hostId != null)
                {
                    Field<MaskedTextBox>(_Window, "txtRemoteHostId").Text = hostId;
                }
                Field<Button>(_Window, button).PerformClick();
            });
            _Eto.WaitFor(() => done(_Window), _D => _D);
            return _Eto.Run(() =>
            {
                string _Id = Field<Label>(_Window, "lblHostId").Text;
                Field<Button>(_Window, "btnOk").PerformClick();
                return _Id;
            });
        }
    }
}
