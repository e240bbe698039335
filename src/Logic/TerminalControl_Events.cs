/*
 * Handles the terminal's start-up, incoming text, keyboard input and options dialog.
 * OnCreateControl creates the log, capture and history buffers and picks the session log path;
 * received serial messages are moved to the UI thread by _Serial_MessageReceived and written by
 * PrintMessage, which passes every change through UpdateLog and from there into the captures. Keys
 * go first through OnKeyDown, which only sets private flags, then through OnKeyPress, which acts
 * on those flags, sends with SendCommand to the remote host or the serial port, and resets all
 * eight flags at the end. ShowOptions shows the settings form, lets SettingsChanged handlers veto
 * COM changes, then applies the result and writes it to the settings file, while Dispose flushes
 * the log and stops every active capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Text;
using System.Windows.Forms;

namespace Logic
{
    using static frmTerminalControlSettings;

    public partial class TerminalControl : TextBox
    {
        #region Child Events

        /// <summary>
        /// Snapshot of the key flags, taken in OnKeyPress just before they are reset and passed to
        /// SerialKeyPressed handlers; there is no member for the Up and Down flags.
        /// </summary>
        public class SerialKeyPressEventArgs : EventArgs
        {
            public bool ControlC { get; set; }
            public bool ControlOther { get; set; }
            public bool Enter { get; set; }
            public bool Ignore { get; set; }
            public char KeyChar { get; set; }
            public bool PageUp { get; set; }
            public bool PageDown { get; set; }

            public SerialKeyPressEventArgs() : base()
            {
            }
        }

        /// <summary>
        /// Passed to SettingsChanged handlers in ShowOptions; a handler that sets Cancel to true
        /// keeps the serial port as it was, and the old COM values are copied back into the
        /// settings that get saved.
        /// </summary>
        public class OptionsEventArgs : EventArgs
        {
            public Settings Settings { get; set; }
            public Settings OldSettings { get; set; }
            public bool Cancel { get; set; }
            public bool IgnoreSpeedChange { get; set; }

            public OptionsEventArgs() : base()
            {
            }
        }

        /// <summary>
        /// Carries the received message exactly as it came from the serial port.
        /// </summary>
        public class MessagePrintedEventArgs : EventArgs
        {
            public string Message { get; set; }

            public MessagePrintedEventArgs() : base()
            {
            }
        }

        #endregion

        #region Events

        protected override void OnCreateControl()
        {
           
            base.OnCreateControl();

            // Nothing is created in the designer, so _sbLog stays null there, which is what
            // Dispose checks before saving.
            if (!DesignMode)
            {
                /// Setup the necessary buffers.
                _Captures = new Dictionary<string, StringBuilder>();
                _SessionCaptures = new List<string>();
                _sbLog = new StringBuilder();

                /// Setup command history.
                _History = new List<StringBuilder>();
                // The last history entry is always the command being typed; UpdateHistory edits it
                // and Enter starts a new one, so the list is never empty.
                _History.Add(new StringBuilder());

                /// Create the master session log.
                string _LogFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName, "Logs");
                if (!System.IO.Directory.Exists(_LogFilePath))
                {
                    System.IO.Directory.CreateDirectory(_LogFilePath);
                }
                // The file name carries the creation time down to the second, so each session
                // writes its own log file in the Logs folder.
                LogFilePath = System.IO.Path.Combine(_LogFilePath, string.Format("Log_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss")));
            }
        }

        private void _Serial_MessageReceived(object sender, SerialCommunication.SerialData e)
        {
            // Invoke blocks the serial thread until the UI thread has run this delegate;
            // PrintMessage only queues its write with BeginInvoke, so MessagePrinted is raised
            // before the text is actually in the box.
            Invoke(new MethodInvoker(() =>
            {
                PrintMessage(e.Message);

                if (MessagePrinted != null)
                {
                    MessagePrinted(this, new MessagePrintedEventArgs() { Message = e.Message });
                }
            }));
        }

        /// <summary>
        /// Queues the write on the UI thread, so it may be called from any thread. The branches are
        /// tried in the order backspace, EOF, bell, and only the first kind found in a message is
        /// handled character by character.
        /// </summary>
        public void PrintMessage(string _Message)
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                if (_Message.Contains("\b"))
                {
                    foreach (char _Char in _Message)
                    {
                        // Character 8 is backspace; each one deletes from the end of the box
                        // rather than being shown.
                        if (_Char == 8)
                        {
                            /// We've been asked to backspace, so remove the last character
                            if (Text.Length > 0)
                            {
                                /// Remove the selection and update the _sbLog

                                Select(Text.Length - 1, 1);

                                // Example: with the text ending "ab\r\n", the last two characters
                                // are both line breaks, so both are selected and removed and the
                                // caret is back at the end of "ab".
                                if (Text.Length > 1)
                                {
                                    /// If the character preceding the end is also a /r or /n, then we want
                                    /// to backspace up to both of those characters so it looks as though the 
                                    /// cursor has come from the 2nd line to the first, otherwise everything moves up one 
                                    /// line.
                                    if (Text[Text.Length - 1] == '\r' || Text[Text.Length - 1] == '\n')
                                    {
                                        if (Text[Text.Length - 2] == '\r' || Text[Text.Length - 2] == '\n')
                                        {
                                            Select(Text.Length - 2, 2);
                                        }
                                    }
                                }

                                // Replacing the selection with an empty string deletes it from the
                                // box.
                                SelectedText = string.Empty;
                                // The log and the captures lose one character for each backspace.
                                UpdateLog(null, true);
                            }
                        }
                        else
                        {
                            AppendText(_Char.ToString());
                            // Appending one character at a time keeps the log in step with each
                            // backspace that follows in the same message.
                            UpdateLog(_Char.ToString());
                        }
                    }

                    /// Move the cursor to the end.
                    Select(Text.Length, 0);
                    // Scrolls so the newest text stays in view.
                    ScrollToCaret();
                }
                else if (_Message.Contains((char)EOF))
                {
                    foreach (char _Char in _Message)
                    {
                        /// Remove the EOF, since it just makes a black box in the text.
                        if (_Char != EOF)
                        {
                            // Character 26 (EOF) is left out of both the box and the log.
                            AppendText(_Char.ToString());
                            UpdateLog(_Char.ToString());
                        }
                    }

                    /// Move the cursor to the end.
                    Select(Text.Length, 0);
                    ScrollToCaret();
                }
                else if (_Message.Contains('\a'))
                {
                    foreach (char _Char in _Message)
                    {
                        /// Trigger a bell, but don't add it to the text box.
                        if (_Char == 7)
                        {
                            // Character 7 only sounds the system beep; it is neither shown nor
                            // logged.
                            SystemSounds.Beep.Play();
                        }
                        else
                        {
                            AppendText(_Char.ToString());
                            UpdateLog(_Char.ToString());
                        }
                    }
                }
                else
                {
                    /// Append the message as is.
                    AppendText(_Message);
                    // Without special characters, the whole message is appended and logged in one
                    // call.
                    UpdateLog(_Message);
                }
            }));
        }

        /// <summary>
        /// SaveLog appends the remaining buffer to the session log, and StopCapture writes each
        /// remaining capture buffer. ActiveCaptures returns a copied array, so StopCapture can
        /// remove entries while the loop runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            /// The log and the captures exist once the control was created.
            if (!DesignMode && _sbLog != null)
            {
                SaveLog();

                /// Save any custom capture buffers as well.
                foreach (string _Path in ActiveCaptures)
                {
                    StopCapture(_Path);
                }
            }
            base.Dispose(disposing);
        }

        #region History

        private void UpdateHistory(char _Char)
        {
            // Only the last entry, the command being typed, is edited.
            StringBuilder _Last = _History[_History.Count - 1];

            /// If the char is a backspace, remove the last character, otherwise store the character in the history command.
            if (_Char == 8)
            {
                if (_Last.Length > 0)
                {
                    // A backspace on an empty entry is ignored.
                    _Last.Remove(_Last.Length - 1, 1);
                }
            }
            else
            {
                _Last.Append(_Char);
            }
        }

        #endregion

        public new void Clear()
        {
            // Clears only the display; the log and capture buffers keep their text.
            base.Clear();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Handled does not stop the KeyPress that follows. OnKeyPress marks the key handled
            // again, so typed characters never go into the box directly and only appear when
            // echoed or received.
            e.Handled = true;

            /// Ctrl, Alt and the left and right arrows give no KeyPress of their own, so their flags end at the next key.
            _ControlOther = _Ignore = false;

            // Ctrl+C is tested before the general Control check, so it ends up sending 0x03
            // instead of its raw character.
            if(e.KeyData == (Keys.C | Keys.Control))
            {
                _ControlC = true;
                return;
            }

            if(e.Control)
            {
                _ControlOther = true;
                return;
            }

            if (e.KeyData == Keys.Down)
            {
                if (EnableHistory)
                {
                    _Down = true;
                    // Arrow keys raise no KeyPress of their own, so a KeyPress with '\0' is raised
                    // here to run the history code.
                    OnKeyPress(new KeyPressEventArgs('\0'));
                }
                return;
            }

            if (e.KeyData == Keys.Up)
            {
                if (EnableHistory)
                {
                    _Up = true;
                    OnKeyPress(new KeyPressEventArgs('\0'));
                }
                return;
            }

            // Prior and Next are Page Up and Page Down; they get the same '\0' KeyPress so that
            // OnKeyPress moves the caret.
            if (e.KeyData == Keys.Prior)
            {
                _PageUp = true;
                OnKeyPress(new KeyPressEventArgs('\0'));
                return;
            }

            if (e.KeyData == Keys.Next)
            {
                _PageDown = true;
                OnKeyPress(new KeyPressEventArgs('\0'));
                return;
            }

            if (e.Alt || e.KeyData == Keys.Left || e.KeyData == Keys.Right)
            {
                _Ignore = true;
                return;
            }

            // KeyCode ignores modifiers, so Shift+Enter also counts; Ctrl+Enter and Alt+Enter have
            // already returned above.
            if (e.KeyCode == Keys.Return)
            {
                _Enter = true;
            }
        }

        public event EventHandler<SerialKeyPressEventArgs> SerialKeyPressed;

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = true;

            /// If we're not using a client remote connection then open the serial port.
            if(Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
            {
                // Outside client mode, the serial port is opened on every key before anything is
                // sent.
                _Serial.Open();
            }

            // For an ignored key, only SerialKeyPressed is raised and the flags are reset.
            if (!_Ignore)
            {
                /// If up or down arrow pressed, send back info from history.
                if (_Up)
                {
                    // Example: history ["ls","cd",""] with position 2. Up gives 1 ("cd"), then 0
                    // ("ls"), then -1, which wraps to Count - 2 = 1 ("cd"). With only the empty
                    // entry, the position stays at 0.
                    _HistoryPosition--;

                    if (_HistoryPosition < 0)
                    {
                        _HistoryPosition = _History.Count - 2;
                    }

                    if (_HistoryPosition < 0)
                    {
                        _HistoryPosition = 0;
                    }

                    string _StoredCommand = _History[_HistoryPosition].ToString();
                    // The recalled command goes straight to the device, and then it replaces the
                    // text in the current entry, so pressing Enter stores it again as a new entry.
                    SendCommand(_StoredCommand);
                    _History[_History.Count - 1].Clear();

                    /// We need to update our history buffer as we move through previous commands
                    foreach (char _Char in _StoredCommand)
                    {
                        UpdateHistory(_Char);
                    }
                }
                else if (_Down)
                {
                    // Example: with 3 entries and position 1, Down gives 2, which reaches Count -
                    // 1, so it wraps to 0; the empty current entry is never recalled.
                    _HistoryPosition++;

                    if (_HistoryPosition >= _History.Count - 1)
                    {
                        _HistoryPosition = 0;
                    }

                    string _StoredCommand = _History[_HistoryPosition].ToString();
                    SendCommand(_StoredCommand);
                    _History[_History.Count - 1].Clear();

                    /// We need to update our history buffer as we move through previous commands
                    foreach (char _Char in _StoredCommand)
                    {
                        UpdateHistory(_Char);
                    }

                }
                else if (_ControlC)
                {
                    // 0x03 is the ASCII control code that Ctrl+C stands for in a terminal.
                    SendCommand(Encoding.ASCII.GetString(new byte[] { 0x03 }));
                }
                /// If we have a ctrl key combination that isn't ctrl+c, send it to the server.
                else if (_ControlOther)
                {
                    // For a Ctrl combination, KeyChar holds the control character itself, for
                    // example 1 for Ctrl+A.
                    SendCommand(e.KeyChar.ToString());
                }
                /// If enter is pressed...
                else if (_Enter)
                {
                    /// Transmit a \r instead of the \n.
                    SendCommand(_LFCR);

                    if (EnableHistory == true)
                    {
                        // An empty line is sent but not stored, so pressing Enter again and again
                        // adds no blank entries.
                        if (_History[_History.Count - 1].Length > 0)
                        {
                            _History.Add(new StringBuilder());
                            _HistoryPosition++;

                            /// If we reach the buffer limit, remove the head.
                            if (_History.Count > HistorySize)
                            {
                                // Example: with HistorySize 3, ["a","b","c"] plus a new empty
                                // entry makes 4 entries, so "a" is dropped and the position moves
                                // back one to stay on the same entry.
                                _History.RemoveAt(0);
                                _HistoryPosition--;
                            }
                        }
                    }

                }
                /// Page up and down through the log.
                else if (_PageUp)
                {
                    /// First determine the amount of lines available per screen.
                    int _LineHeight = (TextRenderer.MeasureText("M\r\nM\r\nM\r\nM", Font).Height / 4);
                    // Line height is four measured lines divided by 4. Example: 60 px / 4 = 15, so
                    // a box 300 px high shows 20 lines.
                    int _iNumberOfVisibleLines = (int)((double)Height / (double)_LineHeight);

                    /// Now select the character index corresponding to the new line
                    int _iLine = GetLineFromCharIndex(SelectionStart);
                    int _iDelta = Math.Max(0, (_iLine - _iNumberOfVisibleLines));
                    int _iNewPosition = GetFirstCharIndexFromLine(_iDelta);

                    SelectionStart = _iNewPosition;
                    ScrollToCaret();
                }
                else if (_PageDown)
                {
                    /// First, find out whether they are already at the end of the scroll buffer
                    int _iLines = Lines.Length;

                    /// Then determine the amount of lines available per screen.
                    int _LineHeight = (TextRenderer.MeasureText("M\r\nM\r\nM\r\nM", Font).Height / 4);
                    int _iNumberOfVisibleLines = (int)((double)Height / (double)_LineHeight);

                    /// Now select the character index corresponding to the new line
                    int _iLine = GetLineFromCharIndex(SelectionStart);
                    int _iDelta = Math.Min(_iLines - 1, (_iLine + _iNumberOfVisibleLines));
                    int _iNewPosition = (_iDelta < (_iLines - 1)) ? GetFirstCharIndexFromLine(_iDelta) : Text.Length;
                    SelectionStart = _iNewPosition;
                    ScrollToCaret();
                }
                else
                {
                    /// Echo if needed.
                    if (LocalEcho)
                    {
                        // The echo goes through PrintMessage, so it is logged and captured like
                        // received text.
                        PrintMessage(e.KeyChar.ToString());
                    }

                    /// Otherwise send the character normally.
                    SendCommand(e.KeyChar.ToString());

                    /// Add the character to the history command buffer.
                    UpdateHistory(e.KeyChar);
                }
            }

            // Raised for every key, ignored ones included, before the flags are reset.
            if(SerialKeyPressed != null)
            {
                SerialKeyPressed(this, new SerialKeyPressEventArgs()
                {
                    ControlC = _ControlC,
                    ControlOther = _ControlOther,
                    Enter = _Enter,
                    Ignore = _Ignore,
                    KeyChar = e.KeyChar,
                    PageUp = _PageUp,
                    PageDown = _PageDown
                });
            }
            // Resetting every flag here keeps one key's state from leaking into the next KeyPress.
            _ControlC = false;
            _ControlOther = false;
            _Enter = false;
            _Ignore = false;
            _Up = false;
            _Down = false;
            _PageUp = false;
            _PageDown = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// async void, so callers cannot await the relay or see its exceptions; in client mode the
        /// text goes to the host with _LFCR added when AppendLineFeed is set.
        /// </summary>
        public async void SendCommand(string Character, bool AppendLineFeed = false)
        {
            if (Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                await Remote.RelayMessageToHost(Character + (AppendLineFeed ? _LFCR : string.Empty));
                System.Threading.Thread.Sleep(1);
            }
            else
            {
                // Outside client mode, the line-feed choice is passed on to the serial layer.
                _Serial.Write(Character, AppendLineFeed);
            }
        }

        /// <summary>
        /// Only shows the text; it is neither sent nor logged.
        /// </summary>
        public void SendText(string Character)
        {
            /// Append the text to the text box.
            AppendText(Character);
        }

        public event EventHandler<OptionsEventArgs> SettingsChanged;

        public ResultTypes ShowOptions(OptionsType _OptionType = OptionsType.Both, bool _IsAfterInstall = false)
        {
            // Snapshot of the current settings, handed to handlers as OldSettings.
            Settings _Settings = Settings;

            Form _MainForm = FindForm();
            CustomToolStrip _ctls = (CustomToolStrip)_MainForm.Controls.Cast<Control>().FirstOrDefault(_F => _F.GetType() == typeof(CustomToolStrip));
            bool _bLargeToolBar = false;
            if (_ctls != null)
            {
                _bLargeToolBar = _ctls.ImageScalingSize.Width > 16;
            }

            // After an install, the three start-up options are switched on before the dialog
            // opens, and they stay on unless the dialog turns them off.
            if (_IsAfterInstall)
            {
                ShowSettingsOnStartup = true;
                ShowCaptureFolderTypeWarning = true;
                CheckForUpdatesOnStartup = true;
            }

            // ShowForm returns an object array with the result type at index 0 and the edited
            // settings at index 1.
            object[] _Results = frmTerminalControlSettings.ShowForm(
                new Settings(
                    new VisualSettings(Font, BackColor, ForeColor, WordWrap),
                    new ComSettings(Serial.iPortName, (int)Serial.iBaudRate, Serial.iParity.ToString(), (int)Serial.iDataBits, (int)Serial.iStopBits, "None", false, false),
                    new GeneralSettings(ShowSettingsOnStartup, UseRentaTorSettings, ShowCaptureFolderTypeWarning, CheckForUpdatesOnStartup),
                    new FormSettings() { LargeToolbar = _bLargeToolBar }, _OptionType));
            Settings _NewSettings = (Settings)_Results[1];
            ResultTypes _Result = (ResultTypes)_Results[0];

            // The serial port is reset only inside this block, so with no SettingsChanged handler
            // the new COM values are saved to the file but not applied to _Serial.
            if (SettingsChanged != null)
            {
                if (_Result != ResultTypes.Cancel)
                {
                    OptionsEventArgs Event = new OptionsEventArgs()
                    {
                        Settings = _NewSettings,
                        OldSettings = _Settings,
                        Cancel = false,
                        IgnoreSpeedChange = _Result == ResultTypes.IgnoreSpeedChange
                    };

                    SettingsChanged(this, Event);

                    /// Apply COM settings immediately.
                    if (!Event.Cancel)
                    {
                        _Serial.Reset(_NewSettings.Com.PortName,
                            (SerialCommunication.BaudRates)_NewSettings.Com.BaudRate,
                            (Parity)Enum.Parse(typeof(Parity), _NewSettings.Com.Parity, true),
                            (SerialCommunication.DataBits)_NewSettings.Com.DataBits,
                            (StopBits)_NewSettings.Com.StopBits,
                            _Serial.ResponseDelay,
                            _Serial.LineFeed);
                    }
                    else
                    {
                        // The old COM values replace the new ones, so the file written below keeps
                        // the port settings in use.
                        _NewSettings.Com = _Settings.Com;
                    }
                }
            }

            if (_Result != ResultTypes.Cancel)
            {
                /// Apply control specific settings.
                Font = _NewSettings.Visual.Font;
                BackColor = _NewSettings.Visual.BackColor;
                ForeColor = _NewSettings.Visual.TextColor;
                ShowSettingsOnStartup = _NewSettings.General.ShowOnStartup;
                CheckForUpdatesOnStartup = _NewSettings.General.CheckForUpdatesOnStartup;
                UseRentaTorSettings = _NewSettings.General.UseRentaTorSettings;
                ShowCaptureFolderTypeWarning = _NewSettings.General.ShowCaptureFolderTypeWarning;

                /// Update the location and size of the form.
                _NewSettings.Form.Location = (_MainForm.WindowState == FormWindowState.Normal) ? _MainForm.Location : _MainForm.RestoreBounds.Location;
                _NewSettings.Form.Size = (_MainForm.WindowState == FormWindowState.Normal) ? _MainForm.Size : _MainForm.RestoreBounds.Size;
                _NewSettings.Form.Maximized = _MainForm.WindowState == FormWindowState.Maximized;
                if (_ctls != null)
                {
                    // Large toolbars use 32 px images on a 50 px strip, small ones 16 px on 25 px,
                    // the same values RestoreFormSettings uses.
                    int _ImageScalingSize = (_NewSettings.Form.LargeToolbar) ? 32 : 16;
                    int _iNewHeight = (_NewSettings.Form.LargeToolbar) ? 50 : 25;

                    _ctls.ImageScalingSize = new Size(_ImageScalingSize, _ImageScalingSize);
                    _ctls.Height = _iNewHeight;

                    foreach (ToolStripItem _Item in _ctls.Items)
                    {
                        _Item.Height = _ImageScalingSize;
                        _Item.Width = _ImageScalingSize;
                    }
                }

                /// Apply wrap setting.
                WordWrap = _NewSettings.Visual.WordWrap;

                /// Save form settings
                System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(frmTerminalControlSettings.Settings));
                // FileMode.Create replaces any existing settings file with the new settings.
                using (System.IO.FileStream _fs = new System.IO.FileStream(_SettingsPath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    Serializer.Serialize(_fs, _NewSettings);
                }
                Serializer = null;
            }

            // On Cancel nothing was applied or saved; the caller gets the dialog's result either
            // way.
            return _Result;
        }

        #endregion
    }
}
