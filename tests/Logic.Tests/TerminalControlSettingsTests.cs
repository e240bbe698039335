/*
 * Exercises TerminalControl's settings round trip, its options dialog, key handling and capture
 * saving, each on an STA thread. NewTerminal builds a form holding the terminal and a toolbar, and
 * points the private _SettingsPath into the test's folder. Answer then works a dialog that
 * ShowOptions holds open modally, using a timer that fires inside the modal loop. The static
 * _FirstShown flag is shared by every dialog in the process, so tests that depend on which dialog
 * comes first reset it with SetFirstDialogOfRun.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Logic;
using Xunit;
using static Logic.frmTerminalControlSettings;

namespace Logic.Tests
{
    /// <summary>
    /// The settings dialog and Settings.xml as TerminalControl uses them, and its keys and captures.
    /// Each terminal's Settings.xml is pointed at a folder of its own; the dialog is answered by
    /// finding the open form and working its controls.
    /// </summary>
    [Collection("WinForms")]
    public class TerminalControlSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, created in
        /// the constructor and deleted with all its contents in Dispose.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "TerminalControlSettingsTests_" + Guid.NewGuid().ToString("N"));

        public TerminalControlSettingsTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private string SettingsPath => Path.Combine(_Folder, "Settings.xml");

        /// <summary>
        /// A terminal on a main form with a toolbar, reading and writing SettingsPath.
        /// </summary>
        private TerminalControl NewTerminal(SerialCommunication _Serial, int _ToolbarImageSize = 16)
        {
            Form _Form = new Form();
            TerminalControl _Terminal = new TerminalControl() { Multiline = true };
            _Form.Controls.Add(_Terminal);
            // The toolbar's image size is among the saved and restored values, so the size given
            // here can be checked after a reload.
            _Form.Controls.Add(new CustomToolStrip() { ImageScalingSize = new Size(_ToolbarImageSize, _ToolbarImageSize) });
            // The path is set before Serial is assigned, so the terminal uses this test's
            // Settings.xml from that point on.
            typeof(TerminalControl).GetField("_SettingsPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_Terminal, SettingsPath);
            _Terminal.Serial = _Serial;
            return _Terminal;
        }

        private static void RunSta(Action _Action)
        {
            StaThread.Run(_Action, 60, "The settings dialog was not answered");
        }

        private static IEnumerable<Control> AllControls(Control _Parent)
        {
            // Depth-first, with each control before its own children, so buttons and boxes nested
            // in panels are found too.
            return _Parent.Controls.Cast<Control>().SelectMany(_C => new[] { _C }.Concat(AllControls(_C)));
        }

        /// <summary>
        /// Answers the next settings dialog that opens, on the UI thread.
        /// </summary>
        private static void Answer(Action<frmTerminalControlSettings> _Action)
        {
            // A WinForms timer ticks on the thread that started it, and ShowDialog's modal loop
            // keeps dispatching those ticks while ShowOptions waits.
            System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer() { Interval = 100 };
            _Timer.Tick += (_s, _e) =>
            {
                frmTerminalControlSettings _Dialog = Application.OpenForms.OfType<frmTerminalControlSettings>().FirstOrDefault(_F => _F.Visible);
                // Ticks before the dialog is visible are ignored, so the timer can be started
                // before ShowOptions is called.
                if (_Dialog == null) return;
                // The timer is disposed before acting, so clicking a button that closes the dialog
                // cannot lead to a second answer.
                _Timer.Dispose();
                _Action(_Dialog);
            };
            _Timer.Start();
        }

        private static void Click(Form _Dialog, string _Text)
        {
            // Matches the button's visible text exactly; PerformClick runs it as a user's click
            // would.
            AllControls(_Dialog).OfType<Button>().First(_B => _B.Text == _Text).PerformClick();
        }

        private static void SetFirstDialogOfRun()
        {
            // Setting the static flag to false makes the next dialog behave as the first one of
            // the run.
            typeof(frmTerminalControlSettings).GetField("_FirstShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        [Fact]
        public void SavedSettingsComeBackAtTheNextStart()
        {
            RunSta(() =>
            {
                // Every value differs from what the second terminal starts with, so each value in
                // the asserts can only have come from the file.
                TerminalControl _First = NewTerminal(new SerialCommunication("COM7", SerialCommunication.BaudRates.n057600, Parity.Even, SerialCommunication.DataBits.n7, StopBits.Two), 32);
                _First.Font = new Font(FontFamily.GenericMonospace, 14, FontStyle.Bold | FontStyle.Italic);
                _First.BackColor = Color.Navy;
                _First.ForeColor = Color.Yellow;
                _First.WordWrap = true;
                Form _FirstForm = _First.FindForm();
                _FirstForm.StartPosition = FormStartPosition.Manual;
                _FirstForm.Location = new Point(20, 30);
                _FirstForm.Size = new Size(300, 200);
                // Writes the serial line, font, colours, word wrap, window place and size, and
                // toolbar image size to Settings.xml.
                _First.SaveFormSettings();

                SerialCommunication _Serial = new SerialCommunication("COM1");
                TerminalControl _Next = NewTerminal(_Serial);
                Form _NextForm = _Next.FindForm();
                // As frmMain: centred by default, the stored place restored in Load.
                _NextForm.StartPosition = FormStartPosition.CenterScreen;
                _NextForm.Load += (_s, _e) => _Next.RestoreFormSettings();
                _NextForm.Show();

                // The second terminal's serial object started as COM1 with default line settings
                // and now carries every value of the first.
                Assert.Equal(new object[] { "COM7", SerialCommunication.BaudRates.n057600, Parity.Even, SerialCommunication.DataBits.n7, StopBits.Two },
                             new object[] { _Serial.iPortName, _Serial.iBaudRate, _Serial.iParity, _Serial.iDataBits, _Serial.iStopBits });
                Assert.Equal(new object[] { _First.Font.Name, 14f, true, true, Color.Navy.ToArgb(), Color.Yellow.ToArgb(), true },
                             new object[] { _Next.Font.Name, _Next.Font.Size, _Next.Font.Bold, _Next.Font.Italic, _Next.BackColor.ToArgb(), _Next.ForeColor.ToArgb(), _Next.WordWrap });
                // The toolbar comes back at 32 although this terminal was built with 16.
                Assert.Equal(new object[] { new Point(20, 30), new Size(300, 200), new Size(32, 32) },
                             new object[] { _NextForm.Location, _NextForm.Size, _NextForm.Controls.OfType<CustomToolStrip>().Single().ImageScalingSize });
                _NextForm.Close();
            });
        }

        /// <summary>
        /// Opened as after install: Save applies a new speed, a typed port and a style; Cancel
        /// and Exit leave the port and the terminal as they were. Only Cancel writes nothing.
        /// </summary>
        [Theory]
        [InlineData("Save", ResultTypes.Commit, "COM9", SerialCommunication.BaudRates.n115200, true, true)]
        [InlineData("Cancel", ResultTypes.Cancel, "COM1", SerialCommunication.BaudRates.n009600, false, false)]
        [InlineData("Exit", ResultTypes.Exit, "COM1", SerialCommunication.BaudRates.n009600, false, true)]
        public void ShowOptionsAppliesTheDialogsAnswer(string _Button, ResultTypes _Expected, string _Port, SerialCommunication.BaudRates _Baud, bool _Bold, bool _Saved)
        {
            RunSta(() =>
            {
                SerialCommunication _Serial = new SerialCommunication("COM1");
                TerminalControl _Terminal = NewTerminal(_Serial);
                _Terminal.Font = new Font(FontFamily.GenericMonospace, 10);
                // Stays null unless SettingsChanged is raised, which is why its old settings are
                // read only when the answer is not Cancel.
                TerminalControl.OptionsEventArgs _Event = null;
                _Terminal.SettingsChanged += (_s, _e) => _Event = _e;
                SetFirstDialogOfRun();

                Answer(_Dialog =>
                {
                    // The fixed RentaTor line settings (on by default) lock the speed.
                    AllControls(_Dialog).OfType<CheckBox>().First(_C => _C.Text == "RentaTor Settings").Checked = false;
                    ComboBox[] _Combos = AllControls(_Dialog).OfType<ComboBox>().ToArray();
                    // The port box is the one editable drop-down, which is how a port that is not
                    // in the list is typed.
                    _Combos.First(_C => _C.DropDownStyle == ComboBoxStyle.DropDown).Text = "COM9";
                    _Combos.First(_C => _C.Items.Contains("115200")).SelectedItem = "115200";
                    _Combos.First(_C => _C.Items.Contains("Bold")).SelectedItem = "Bold";
                    Click(_Dialog, _Button);
                });
                ResultTypes _Result = _Terminal.ShowOptions(OptionsType.ComPortOnly, true);

                Assert.Equal(new object[] { _Expected, _Port, _Baud, _Bold, _Saved },
                             new object[] { _Result, _Serial.iPortName, _Serial.iBaudRate, _Terminal.Font.Bold, File.Exists(SettingsPath) });
                if (_Result != ResultTypes.Cancel)
                {
                    // The old settings show the 9600 the terminal had before the dialog, for Exit
                    // as well as Save.
                    Assert.Equal(SerialCommunication.BaudRates.n009600, (SerialCommunication.BaudRates)_Event.OldSettings.Com.BaudRate);
                }
            });
        }

        [Fact]
        public void OnlyTheStartupDialogOffersExit()
        {
            RunSta(() =>
            {
                TerminalControl _Terminal = NewTerminal(new SerialCommunication("COM1"));
                List<bool> _ExitShown = new List<bool>();
                SetFirstDialogOfRun();

                // Two dialogs in a row: Exit shows on the first only, the second standing for any
                // later dialog in the same run.
                for (int i = 0; i < 2; i++)
                {
                    Answer(_Dialog =>
                    {
                        _ExitShown.Add(AllControls(_Dialog).OfType<Button>().Single(_B => _B.Text == "Exit").Visible);
                        Click(_Dialog, "Cancel");
                    });
                    Assert.Equal(ResultTypes.Cancel, _Terminal.ShowOptions(OptionsType.ComPortOnly, false));
                }

                Assert.Equal(new[] { true, false }, _ExitShown);
            });
        }

        [Fact]
        public void UnreadableSettingsStillShowTheInstrumentsOutput()
        {
            RunSta(() =>
            {
                // This content cannot be read as settings, so loading fails.
                File.WriteAllText(SettingsPath, "not settings");
                SerialCommunication _Serial = new SerialCommunication("COM1");
                NewTerminal(_Serial);
                // MessageReceived's backing field is non-null only when something subscribed, so
                // the terminal still hooked the serial output after the failed load.
                Assert.NotNull(typeof(SerialCommunication).GetField("MessageReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Serial));
            });
        }

        /// <summary>
        /// An arrow or Alt pressed alone gives no KeyPress: the next key is typed as usual.
        /// </summary>
        [Fact]
        public void KeyAfterAnArrowOrAltAloneIsTyped()
        {
            RunSta(() =>
            {
                TerminalControl _Terminal = NewTerminal(new SerialCommunication("COM1"));
                _Terminal.Remote = new RemoteHandler(_Terminal.Serial);
                _Terminal.FindForm().Show();
                List<TerminalControl.SerialKeyPressEventArgs> _Typed = new List<TerminalControl.SerialKeyPressEventArgs>();
                _Terminal.SerialKeyPressed += (_s, _e) => _Typed.Add(_e);
                MethodInfo _KeyDown = typeof(TerminalControl).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                // Left alone and Alt alone (Menu with the Alt modifier) are each followed by Q's
                // KeyDown and KeyPress, so two q's should reach SerialKeyPressed without being
                // ignored.
                foreach (Keys _Alone in new[] { Keys.Left, Keys.Menu | Keys.Alt })
                {
                    _KeyDown.Invoke(_Terminal, new object[] { new KeyEventArgs(_Alone) });
                    _KeyDown.Invoke(_Terminal, new object[] { new KeyEventArgs(Keys.Q) });
                    typeof(TerminalControl).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_Terminal, new object[] { new KeyPressEventArgs('q') });
                }
                Assert.Equal(2, _Typed.Count(_K => _K.KeyChar == 'q' && !_K.Ignore));
                _Terminal.FindForm().Close();
            });
        }

        /// <summary>
        /// A capture file that can no longer be written goes on in a copy of the session log; the
        /// other captures are saved as before.
        /// </summary>
        [Fact]
        public void CaptureThatCanNoLongerBeWrittenGoesOnInARestoredCopy()
        {
            RunSta(() =>
            {
                TerminalControl _Terminal = NewTerminal(new SerialCommunication("COM1"));
                _Terminal.FindForm().Show();
                string _Lost = Path.Combine(_Folder, "gone", "lost.txt");
                string _Kept = Path.Combine(_Folder, "kept.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(_Lost));
                _Terminal.StartCapture(_Lost);
                _Terminal.StartCapture(_Kept);
                // A non-recursive Delete removes the folder only while it holds no file, so
                // lost.txt has not been written yet; from here on that capture's path cannot be
                // written.
                Directory.Delete(Path.GetDirectoryName(_Lost));
                TerminalControl.CaptureErrorEventArgs _Error = null;
                _Terminal.CaptureError += (_s, _e) => _Error = _e;

                // Writes every active capture; the lost one raises CaptureError and continues in a
                // restored copy.
                _Terminal.SaveCaptures();

                Assert.Equal(_Lost, _Error.OriginalPath);
                // ActiveCaptures now lists the restored copy in place of the lost path, next to
                // the kept one; sorting both sides makes the order irrelevant.
                Assert.Equal(new[] { _Error.RestoredPath, _Kept }.OrderBy(_P => _P), _Terminal.ActiveCaptures.OrderBy(_P => _P));
                Assert.True(File.Exists(_Kept));
                _Terminal.FindForm().Close();
                // The restored copy's place comes from the terminal, so it is deleted here rather
                // than left to Dispose's folder removal.
                File.Delete(_Error.RestoredPath);
            });
        }
    }
}
