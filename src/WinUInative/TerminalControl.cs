/*
 * Turns an Eto text area into a serial terminal. Key presses become characters or control codes,
 * which are sent either through a SerialCommunication port or, when the remote handler is a
 * client, relayed to a host; replies arrive on MessageReceived and are drawn by PrintMessage. The
 * area never inserts typed text itself: OnKeyDown sets one per-keystroke flag and calls
 * OnKeyPress, which acts on that flag and then clears all flags. Every printed character also
 * feeds a session log buffer and any active capture buffers, and these are appended to their files
 * once they pass small size thresholds. An XML settings file is read by the Serial setter,
 * RestoreFormSettings and ShowOptions, and written by ShowOptions and SaveFormSettings. OnLoad
 * must run before logging, captures or history are used, and Remote and Serial must be assigned
 * before keys are pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace WinUInative
{
    public class TerminalControl : Eto.Forms.TextArea
    {
        #region Variables

        #region Flags
        /// <summary>
        /// Per-keystroke flags: OnKeyDown sets at most one of them right before calling OnKeyPress,
        /// which reads it and clears them all at its end.
        /// </summary>
        private bool _Enter = false;
        private bool _Backspace = false;
        private bool _Tab = false;
        private bool _ControlC = false;
        private bool _ControlOther = false;
        private bool _Shift = false;
        private bool _Up = false;
        private bool _Down = false;
        private bool _PageUp = false;
        private bool _PageDown = false;
        private bool _Ignore = false;
        #endregion

        #region Settings
        /// <summary>
        /// Shared by the Serial setter, RestoreFormSettings, ShowOptions and SaveFormSettings;
        /// OnLoad creates its folder under the user's application-data directory.
        /// </summary>
        private string _SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorsaNex", "Settings.xml");

        /// <summary>
        /// The log and capture buffers are written to disk once they grow past these lengths, that
        /// is at the 101st and the 11th character.
        /// </summary>
        private int _LogBufferSize = 100;
        private int _CaptureBufferSize = 10;
        #endregion

        #region Unprintable Characters
        /// <summary>
        /// Holds only the character with code 0; PrintMessage drops any character found here.
        /// </summary>
        private char[] _Unprintable = new byte[] { 0 }.Select(_S => (char)_S).ToArray();
        #endregion

        #region Modifiers
        /// <summary>
        /// A bare modifier press reaches OnKeyPress with its own key, and this list keeps it out of
        /// the mapping branch so it sends nothing.
        /// </summary>
        private Eto.Forms.Keys[] _Modifiers =
        {
            Eto.Forms.Keys.LeftControl,
            Eto.Forms.Keys.RightControl,
            Eto.Forms.Keys.LeftShift,
            Eto.Forms.Keys.RightShift,
            Eto.Forms.Keys.LeftAlt,
            Eto.Forms.Keys.RightAlt
        };
        #endregion

        #region Mappings
        /// <summary>
        /// Index 0 is sent normally and index 1 with Shift (or with Caps Lock for letters);
        /// one-character entries send the same character either way, e.g. Shift+D1 sends '!' while
        /// Shift+Tab still sends a tab. Enter without modifiers goes through the _Enter branch and
        /// sends LineFeed, so its entry here is only reached with Shift held.
        /// </summary>
        private Dictionary<Eto.Forms.Keys, char[]> _Mappings = new Dictionary<Eto.Forms.Keys, char[]>
        {
            { Eto.Forms.Keys.Enter, new char[] {'\u0002'} },
            { Eto.Forms.Keys.Escape, new char[] {'\u0003' } },
            { Eto.Forms.Keys.Backspace, new char[] { '\u0008' } },
            { Eto.Forms.Keys.Tab, new char[] { '\t' } },
            { Eto.Forms.Keys.Space, new char[] { ' ' } },

            { Eto.Forms.Keys.A, new char[]{ 'a', 'A' } },
            { Eto.Forms.Keys.B, new char[]{ 'b', 'B' } },
            { Eto.Forms.Keys.C, new char[]{ 'c', 'C' } },
            { Eto.Forms.Keys.D, new char[]{ 'd', 'D' } },
            { Eto.Forms.Keys.E, new char[]{ 'e', 'E' } },
            { Eto.Forms.Keys.F, new char[]{ 'f', 'F' } },
            { Eto.Forms.Keys.G, new char[]{ 'g', 'G' } },
            { Eto.Forms.Keys.H, new char[]{ 'h', 'H' } },
            { Eto.Forms.Keys.I, new char[]{ 'i', 'I' } },
            { Eto.Forms.Keys.J, new char[]{ 'j', 'J' } },
            { Eto.Forms.Keys.K, new char[]{ 'k', 'K' } },
            { Eto.Forms.Keys.L, new char[]{ 'l', 'L' } },
            { Eto.Forms.Keys.M, new char[]{ 'm', 'M' } },
            { Eto.Forms.Keys.N, new char[]{ 'n', 'N' } },
            { Eto.Forms.Keys.O, new char[]{ 'o', 'O' } },
            { Eto.Forms.Keys.P, new char[]{ 'p', 'P' } },
            { Eto.Forms.Keys.Q, new char[]{ 'q', 'Q' } },
            { Eto.Forms.Keys.R, new char[]{ 'r', 'R' } },
            { Eto.Forms.Keys.S, new char[]{ 's', 'S' } },
            { Eto.Forms.Keys.T, new char[]{ 't', 'T' } },
            { Eto.Forms.Keys.U, new char[]{ 'u', 'U' } },
            { Eto.Forms.Keys.V, new char[]{ 'v', 'V' } },
            { Eto.Forms.Keys.W, new char[]{ 'w', 'W' } },
            { Eto.Forms.Keys.X, new char[]{ 'x', 'X' } },
            { Eto.Forms.Keys.Y, new char[]{ 'y', 'Y' } },
            { Eto.Forms.Keys.Z, new char[]{ 'z', 'Z' } },

            { Eto.Forms.Keys.D0, new char[]{ '0', ')' } },
            { Eto.Forms.Keys.D1, new char[]{ '1', '!' } },
            { Eto.Forms.Keys.D2, new char[]{ '2', '@' } },
            { Eto.Forms.Keys.D3, new char[]{ '3', '#' } },
            { Eto.Forms.Keys.D4, new char[]{ '4', '$' } },
            { Eto.Forms.Keys.D5, new char[]{ '5', '%' } },
            { Eto.Forms.Keys.D6, new char[]{ '6', '^' } },
            { Eto.Forms.Keys.D7, new char[]{ '7', '&' } },
            { Eto.Forms.Keys.D8, new char[]{ '8', '*' } },
            { Eto.Forms.Keys.D9, new char[]{ '9', '(' } },

            //NumLock + numpad
            { Eto.Forms.Keys.Decimal, new char[]{ '.', 'd' } },
            { Eto.Forms.Keys.Keypad0, new char[]{ '0', 'p'} },
            { Eto.Forms.Keys.Keypad1, new char[]{ '1', 'e'} },
            { Eto.Forms.Keys.Keypad2, new char[]{ '2', 'f'} },
            { Eto.Forms.Keys.Keypad3, new char[]{ '3', 'g' } },
            { Eto.Forms.Keys.Keypad4, new char[]{ '4', 'd' } },
            { Eto.Forms.Keys.Keypad5, new char[]{ '5', 'e' } },
            { Eto.Forms.Keys.Keypad6, new char[]{ '6', 'f' } },
            { Eto.Forms.Keys.Keypad7, new char[]{ '7', 'g'} },
            { Eto.Forms.Keys.Keypad8, new char[]{ '8', 'd'} },
            { Eto.Forms.Keys.Keypad9, new char[]{ '9', 'e'} },

            //Punctuation
            { Eto.Forms.Keys.Equal, new char[]{ '=', '+' } },
            { Eto.Forms.Keys.Minus, new char[]{ '-', '_' } },

            { Eto.Forms.Keys.RightBracket, new char[]{ ']', '}' } },
            { Eto.Forms.Keys.LeftBracket, new char[]{ '[', '{' } },
            { Eto.Forms.Keys.Backslash, new char[]{ '\\', '|' } },
            { Eto.Forms.Keys.Quote, new char[]{ '\'', '"' } },
            { Eto.Forms.Keys.Slash, new char[]{ '/', '?' } },

            { Eto.Forms.Keys.Period, new char[]{ '.', '>' } },

            { Eto.Forms.Keys.Semicolon, new char[]{ ';', ':' } },
            { Eto.Forms.Keys.Comma, new char[]{ ',', '<' } }
        };

        /// <summary>
        /// Only these keys are raised by Caps Lock; digits and punctuation need Shift for their
        /// second character. Caps Lock and Shift together still give the uppercase letter, because
        /// the test is an OR.
        /// </summary>
        private Eto.Forms.Keys[] _CapsCapable =
        {
            Eto.Forms.Keys.A,
            Eto.Forms.Keys.B,
            Eto.Forms.Keys.C,
            Eto.Forms.Keys.D,
            Eto.Forms.Keys.E,
            Eto.Forms.Keys.F,
            Eto.Forms.Keys.G,
            Eto.Forms.Keys.H,
            Eto.Forms.Keys.I,
            Eto.Forms.Keys.J,
            Eto.Forms.Keys.K,
            Eto.Forms.Keys.L,
            Eto.Forms.Keys.M,
            Eto.Forms.Keys.N,
            Eto.Forms.Keys.O,
            Eto.Forms.Keys.P,
            Eto.Forms.Keys.Q,
            Eto.Forms.Keys.R,
            Eto.Forms.Keys.S,
            Eto.Forms.Keys.T,
            Eto.Forms.Keys.U,
            Eto.Forms.Keys.V,
            Eto.Forms.Keys.W,
            Eto.Forms.Keys.X,
            Eto.Forms.Keys.Y,
            Eto.Forms.Keys.Z
        };

        //Control + letter sends the matching ASCII control code
        private Dictionary<Eto.Forms.Keys, byte> _CtrlMappings = new Dictionary<Eto.Forms.Keys, byte>
        {
            { Eto.Forms.Keys.A, 0x01 },
            { Eto.Forms.Keys.B, 0x02 },
            { Eto.Forms.Keys.C, 0x03 },
            { Eto.Forms.Keys.D, 0x04 },
            { Eto.Forms.Keys.E, 0x05 },
            { Eto.Forms.Keys.F, 0x06 },
            { Eto.Forms.Keys.G, 0x07 },
            { Eto.Forms.Keys.H, 0x08 },
            { Eto.Forms.Keys.I, 0x09 },
            { Eto.Forms.Keys.J, 0x0A },
            { Eto.Forms.Keys.K, 0x0B },
            { Eto.Forms.Keys.L, 0x0C },
            { Eto.Forms.Keys.M, 0x0D },
            { Eto.Forms.Keys.N, 0x0E },
            { Eto.Forms.Keys.O, 0x0F },
            { Eto.Forms.Keys.P, 0x10 },
            { Eto.Forms.Keys.Q, 0x11 },
            { Eto.Forms.Keys.R, 0x12 },
            { Eto.Forms.Keys.S, 0x13 },
            { Eto.Forms.Keys.T, 0x14 },
            { Eto.Forms.Keys.U, 0x15 },
            { Eto.Forms.Keys.V, 0x16 },
            { Eto.Forms.Keys.W, 0x17 },
            { Eto.Forms.Keys.X, 0x18 },
            { Eto.Forms.Keys.Y, 0x19 },
            { Eto.Forms.Keys.Z, 0x1A }
        };
        #endregion

        #region Options/Settings
        /// <summary>
        /// Appended by SendCommand to relayed text when a line feed is requested; the serial path
        /// uses the port's own LineFeed instead.
        /// </summary>
        private string _LFCR { get; set; }
        /// <summary>
        /// Computed on each read from InstrumentType, so it changes as soon as InstrumentType does;
        /// the Serial setter and ShowOptions copy it into the port after setting InstrumentType,
        /// and OnKeyPress sends it for Enter.
        /// </summary>
        public string LineFeed
        {
            get
            {
                // Only the instrument type compared here gets CR LF; every other type gets a lone
                // CR.
                return InstrumentType == frmTerminalControlSettings.GeneralSettings.InstrumentTypes.Prawler ? "\r\n" : "\r";
            }
        }

        /// <summary>
        /// Caps the list including the buffer being typed: with 5, at most four past commands are
        /// kept, and the oldest is dropped when Enter would make a sixth entry.
        /// </summary>
        public int HistorySize { get; set; }
        /// <summary>
        /// When false, Up and Down do nothing and Enter doesn't start a new history entry, though
        /// typed characters still go into the current buffer.
        /// </summary>
        public bool EnableHistory { get; set; }
        /// <summary>
        /// When true, each mapped key is printed locally before being sent, so it shows even if the
        /// device doesn't echo; control codes, Enter and history recalls aren't echoed.
        /// </summary>
        public bool LocalEcho { get; set; }
        /// <summary>
        /// Set once in OnLoad to a timestamped file; SaveLog and RestoreCaptureFromLog need it, so
        /// neither works before the control loads.
        /// </summary>
        public string LogFilePath { get; private set; }

        /// <summary>
        /// These general flags are loaded by the Serial setter and ShowOptions and written back
        /// through Settings; RestoreFormSettings restores only ShowSettingsOnStartup and
        /// InstrumentType.
        /// </summary>
        public bool ShowSettingsOnStartup { get; private set; }
        public bool UseRentaTorSettings { get; private set; }
        public bool ShowCaptureFolderTypeWarning { get; private set; }
        public bool CheckForUpdatesOnStartup { get; private set; }
        /// <summary>
        /// Drives LineFeed, so after changing it the port's LineFeed has to be copied again, as the
        /// Serial setter and ShowOptions do.
        /// </summary>
        public frmTerminalControlSettings.GeneralSettings.InstrumentTypes InstrumentType { get; set; }
        #endregion

        #region Remote Host
        /// <summary>
        /// Must be set before keys are pressed or Paste is used: OnKeyPress, Paste and SendCommand
        /// read its ConnectionStatus, and in Client mode output goes to the host instead of the
        /// serial port.
        /// </summary>
        public RemoteHandler Remote { get; set; }
        public bool RemoteMode { get; set; }
        #endregion

        #region Serial
        /// <summary>
        /// Index of the entry last recalled with Up or Down; Enter advances it by one when it
        /// starts a new entry.
        /// </summary>
        private int _HistoryPosition = 0;
        /// <summary>
        /// The last builder is the command being typed, and earlier ones are past commands, oldest
        /// first. OnLoad creates the list with one empty builder, and removal only follows an add,
        /// so Count stays at least 1 after load.
        /// </summary>
        private List<StringBuilder> _History = null;

        private SerialCommunication _Serial = null;
        /// <summary>
        /// Assigning a port rereads the settings file, reopens the port with the stored name,
        /// speed, parity, data bits and stop bits while keeping its ResponseDelay, then applies the
        /// stored font, colours, flags and instrument type. In every path where the port isn't
        /// null, its MessageReceived ends up hooked to _Serial_MessageReceived. Browsable(false)
        /// hides the property from designer property grids.
        /// </summary>
        [Browsable(false)]
        public SerialCommunication Serial
        {
            get { return _Serial; }
            set
            {
                _Serial = value;

                //Try to read and apply settings
                if (File.Exists(_SettingsPath))
                {
                    frmTerminalControlSettings.Settings SettingsRead = null;
                    XmlSerializer xsSettings = new XmlSerializer(typeof(frmTerminalControlSettings.Settings));

                    try
                    {
                        //Load the settings
                        using (FileStream fsXml = new FileStream(_SettingsPath, FileMode.Open, FileAccess.Read))
                        {
                            // An unreadable or mismatched file throws here and goes to the catch,
                            // leaving the port and the look unchanged.
                            SettingsRead = (frmTerminalControlSettings.Settings)xsSettings.Deserialize(fsXml);
                            fsXml.Flush();
                            fsXml.Close();
                            fsXml.Dispose();
                        }

                        xsSettings = null;

                        if (_Serial != null)
                        {
                            // Reset closes and disposes the old inner port and builds a new one.
                            // Parity is stored as text and parsed ignoring case, so "none" and
                            // "None" both give Parity.None.
                            _Serial.Reset(SettingsRead.Com.PortName,
                                          (SerialCommunication.BaudRates)SettingsRead.Com.BaudRate,
                                          (Parity)Enum.Parse(typeof(Parity), SettingsRead.Com.Parity, true),
                                          (SerialCommunication.DataBits)SettingsRead.Com.DataBits,
                                          (StopBits)SettingsRead.Com.StopBits,
                                          _Serial.ResponseDelay,
                                          _Serial.LineFeed);

                            // The handler sits on the SerialCommunication object, not its inner
                            // port, so later Reset calls keep it.
                            _Serial.MessageReceived += new EventHandler<SerialCommunication.SerialData>(_Serial_MessageReceived);
                        }

                        // Starts with no style bits and ORs in bold and italic as stored.
                        FontStyle fsFontStyle = new FontStyle();
                        if (SettingsRead.Visual.FontBold)
                            fsFontStyle |= FontStyle.Bold;

                        if (SettingsRead.Visual.FontItalic)
                            fsFontStyle |= FontStyle.Italic;

                        base.Font = new Eto.Drawing.Font(new Eto.Drawing.FontFamily(SettingsRead.Visual.FontName), SettingsRead.Visual.Font.Size, fsFontStyle);
                        base.BackgroundColor = SettingsRead.Visual.BackColor;
                        base.TextColor = SettingsRead.Visual.TextColor;

                        ShowSettingsOnStartup = SettingsRead.General.ShowOnStartup;
                        UseRentaTorSettings = SettingsRead.General.UseRentaTorSettings;
                        ShowCaptureFolderTypeWarning = SettingsRead.General.ShowCaptureFolderTypeWarning;
                        CheckForUpdatesOnStartup = SettingsRead.General.CheckForUpdatesOnStartup;
                        InstrumentType = SettingsRead.General.InstrumentType;

                        // Must follow the InstrumentType assignment, because LineFeed is computed
                        // from it. When _Serial is null this line throws and the catch runs, which
                        // then has nothing to hook.
                        _Serial.LineFeed = LineFeed;

                        base.Wrap = SettingsRead.Visual.WordWrap;
                    }
                    catch (Exception _Ex)
                    {
                        //The stored settings could not be applied; the instrument's output is still shown
                        if (_Serial != null)
                        {
                            // Removing before adding leaves exactly one subscription, whether the
                            // failure came before or after the try added the handler.
                            _Serial.MessageReceived -= _Serial_MessageReceived;
                            _Serial.MessageReceived += _Serial_MessageReceived;
                        }
                    }
                }
                else
                {
                    // Without a settings file, the port keeps the settings it was built with.
                    if (_Serial != null)
                        _Serial.MessageReceived += new EventHandler<SerialCommunication.SerialData>(_Serial_MessageReceived);
                }
            }
        }
        #endregion

        #region Standard Log
        /// <summary>
        /// Created in OnLoad and replaced by SaveLog; Dispose uses its null check to tell whether
        /// the control was loaded.
        /// </summary>
        private StringBuilder _sbLog;
        /// <summary>
        /// Appends text, or with _Remove drops the last buffered character, then flushes once the
        /// buffer passes _LogBufferSize, e.g. the 101st character triggers a write. A removal only
        /// reaches characters still in the buffer, so a backspace right after a flush leaves the
        /// log file unchanged. The captures then get the same edit.
        /// </summary>
        private void UpdateLog(string _Text = null, bool _Remove = false)
        {
            if (_Remove)
            {
                if (_sbLog.Length > 0)
                    _sbLog.Remove(_sbLog.Length - 1, 1);
            }
            else
                _sbLog.Append(_Text);

            if (_sbLog.Length > _LogBufferSize)
                SaveLog();

            UpdateCaptures(_Text, _Remove);
        }
        /// <summary>
        /// Appends the buffer to LogFilePath, creating the file on first use, then starts a new
        /// empty buffer. File-system exceptions are not caught here.
        /// </summary>
        public void SaveLog()
        {
            using (StreamWriter swLog = new StreamWriter(LogFilePath, true))
            {
                swLog.Write(_sbLog.ToString());
                swLog.Flush();
                swLog.Close();
            }

            _sbLog = new StringBuilder();
        }
        #endregion

        #region Capture
        /// <summary>
        /// Every capture path started this session; StopCapture leaves paths here, while
        /// RestoreCaptureFromLog removes the failed path and adds the restore file.
        /// </summary>
        private List<string> _SessionCaptures;

        /// <summary>
        /// Active captures keyed by file path, each holding text not yet written.
        /// </summary>
        private Dictionary<string, StringBuilder> _Captures { get; set; }
        /// <summary>
        /// Returns a copy of the keys, so callers can stop captures while looping over it, as
        /// Dispose does.
        /// </summary>
        public string[] ActiveCaptures
        {
            get
            {
                return _Captures.Select(_S => _S.Key).ToArray();
            }
        }
        public string[] SessionCaptures
        {
            get
            {
                return _SessionCaptures.ToArray();
            }
        }

        /// <summary>
        /// Repeated calls for the same path keep the existing buffer. A path started again after
        /// StopCapture appends to its file, since captures are written in append mode.
        /// </summary>
        public void StartCapture(string _CaptureFilePath)
        {
            if (!_Captures.ContainsKey(_CaptureFilePath))
                _Captures.Add(_CaptureFilePath, new StringBuilder());

            if (!_SessionCaptures.Contains(_CaptureFilePath))
                _SessionCaptures.Add(_CaptureFilePath);
        }
        /// <summary>
        /// Writes whatever is buffered before forgetting the path, and an unknown path is ignored.
        /// If that write fails, the restore step has already removed the path and started its
        /// replacement, so the Remove finds nothing.
        /// </summary>
        public void StopCapture(string _CaptureFilePath)
        {
            if (_Captures.ContainsKey(_CaptureFilePath))
            {
                SaveCapture(_CaptureFilePath, _Captures[_CaptureFilePath]);
                _Captures.Remove(_CaptureFilePath);
            }
        }
        /// <summary>
        /// Applies the same append or removal to every active capture, and writes any buffer that
        /// grows past _CaptureBufferSize, e.g. on its 11th character.
        /// </summary>
        private void UpdateCaptures(string _Text = null, bool _Remove = false)
        {
            try
            {
                //A copy is walked: a capture that can't be written is replaced by its restore file
                foreach (KeyValuePair<string, StringBuilder> kvpCapture in _Captures.ToList())
                {
                    if (_Remove)
                    {
                        if (kvpCapture.Value.Length > 0)
                            kvpCapture.Value.Remove(kvpCapture.Value.Length - 1, 1);
                    }
                    else
                        kvpCapture.Value.Append(_Text);

                    // UpdateLog appended this text to the log buffer first, so if this write
                    // fails, the restore copy made from the log still includes it.
                    if (kvpCapture.Value.Length > _CaptureBufferSize)
                        SaveCapture(kvpCapture.Key, kvpCapture.Value);
                }
            }
            catch (InvalidOperationException _IOEx)
            {
                //We can ignore this, just catching if the "_Captures" dictionary is modified during enumeration
            }
        }
        /// <summary>
        /// The buffer is cleared only after a successful write; on failure the capture moves to a
        /// restore file built from the log, so its text isn't dropped.
        /// </summary>
        private void SaveCapture(string _FilePath, StringBuilder _sbCapture)
        {
            try
            {
                using (StreamWriter swCapture = new StreamWriter(_FilePath, true))
                {
                    swCapture.Write(_sbCapture.ToString());
                    swCapture.Flush();
                    swCapture.Close();
                }

                _sbCapture.Clear();
            }
            catch (Exception _Ex)
            {
                //We were not able to save the capture so restore from LOG so nothing is lost and then fire an event telling the form what happened
                RestoreCaptureFromLog(_FilePath);
            }
        }
        /// <summary>
        /// Flushes every active capture without stopping any; walking a list copy lets a failing
        /// write swap in a restore capture during the loop.
        /// </summary>
        public void SaveCaptures()
        {
            foreach (KeyValuePair<string, StringBuilder> kvpCapture in _Captures.ToList())
                SaveCapture(kvpCapture.Key, kvpCapture.Value);
        }
        #endregion

        #region Capture Event
        /// <summary>
        /// Carries the capture path whose write failed and the restore file that now receives its
        /// text.
        /// </summary>
        public class CaptureErrorEventArgs : EventArgs { public string OriginalPath { get; set; } public string RestoredPath { get; set; } public CaptureErrorEventArgs(string OriginalPath, string RestoredPath) { this.OriginalPath = OriginalPath; this.RestoredPath = RestoredPath; } }
        public event EventHandler<CaptureErrorEventArgs> CaptureError;
        /// <summary>
        /// The restore folder sits beside the log folder: the log lives in &lt;user dir&gt;/Logs,
        /// so restores go to &lt;user dir&gt;/CaptureRestore.
        /// </summary>
        private void RestoreCaptureFromLog(string _CaptureFilePath)
        {
            //Create a restore file that contains everything that has been captured and stop the original capture file
            string sCaptureRestoreDirectory = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(LogFilePath)).Parent.FullName, "CaptureRestore");
            if (!Directory.Exists(sCaptureRestoreDirectory))
                Directory.CreateDirectory(sCaptureRestoreDirectory);

            // The name joins the time to the second and the failed file's name, e.g. a failing
            // capture.txt becomes CaptureRestore_<timestamp>_capture.txt.
            string sFileName = string.Format("CaptureRestore_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss"), Path.GetFileName(_CaptureFilePath));
            string sFilePath = Path.Combine(sCaptureRestoreDirectory, sFileName);

            // Removed from both lists before StartCapture, so the failed path stops being written
            // and the restore path takes its place.
            if (_Captures.ContainsKey(_CaptureFilePath))
                _Captures.Remove(_CaptureFilePath);

            if (_SessionCaptures.Contains(_CaptureFilePath))
                _SessionCaptures.Remove(_CaptureFilePath);

            // Flushing first makes the log file hold every printed character, including the text
            // whose capture write just failed; the copy then covers the whole session since load.
            SaveLog();

            //Copy the Log we have by far.  This will contain the complete capture up to this point in time.
            System.IO.File.Copy(LogFilePath, sFilePath);
            Thread.Sleep(100); //Take a moment and let the file be written to the FS

            //Start capture on the restored file so nothing is missed during this exception
            this.StartCapture(sFilePath);

            //Fire event so other section of the app know we have lost the current capture file!  We need to switch to the new file so capture can continue!!!
            CaptureError?.Invoke(this, new CaptureErrorEventArgs(_CaptureFilePath, sFilePath));
        }
        #endregion
        #endregion

        #region Settings Save/Restore
        /// <summary>
        /// Overwrites the settings file with the current snapshot from Settings; this needs a
        /// parent Form and a Serial port, because that property reads both.
        /// </summary>
        public void SaveFormSettings()
        {
            XmlSerializer xsSettings = new XmlSerializer(typeof(frmTerminalControlSettings.Settings));
            using (FileStream fsXml = new FileStream(_SettingsPath, FileMode.Create, FileAccess.ReadWrite))
                xsSettings.Serialize(fsXml, Settings);

            xsSettings = null;
        }
        /// <summary>
        /// Restores the parent window's state, position and size plus two general flags. Any
        /// failure, such as a missing parent Form or an unreadable file, is swallowed and stops the
        /// remaining steps.
        /// </summary>
        public void RestoreFormSettings()
        {
            Eto.Forms.Form fParent = (Eto.Forms.Form)this.ParentWindow;

            try
            {
                if (File.Exists(_SettingsPath))
                {
                    //Load the settings
                    frmTerminalControlSettings.Settings SettingsRead = null;
                    XmlSerializer xsSettings = new XmlSerializer(typeof(frmTerminalControlSettings.Settings));
                    using (FileStream fsXml = new FileStream(_SettingsPath, FileMode.Open, FileAccess.Read))
                        SettingsRead = (frmTerminalControlSettings.Settings)xsSettings.Deserialize(fsXml);

                    //Apply settings
                    bool bPositionValid_X = false;
                    bool bPositionValid_Y = false;
                    // Each axis passes if the stored far edge lies inside the right or bottom edge
                    // of any screen, and the two axes may pass on different screens. E.g. a stored
                    // X of 1800 with width 400 fails on a single screen spanning 0 to 1920, since
                    // 2200 is not below 1920.
                    foreach (Eto.Forms.Screen _OneScreen in Eto.Forms.Screen.Screens)
                    {
                        if (SettingsRead.Form.Location.X + SettingsRead.Form.Size.Width < _OneScreen.Bounds.X + _OneScreen.Bounds.Width) bPositionValid_X = true;
                        if (SettingsRead.Form.Location.Y + SettingsRead.Form.Size.Height < _OneScreen.Bounds.Y + _OneScreen.Bounds.Height) bPositionValid_Y = true;
                    }

                    // A zero X, Y, width or height also counts as invalid, so a window stored
                    // exactly at a screen edge of 0 is reset to Normal.
                    if (bPositionValid_X && bPositionValid_Y && SettingsRead.Form.Location.X != 0 && SettingsRead.Form.Location.Y != 0 && SettingsRead.Form.Size.Width != 0 && SettingsRead.Form.Size.Height != 0)
                    {
                        fParent.WindowState = (SettingsRead.Form.Maximized ? Eto.Forms.WindowState.Maximized : Eto.Forms.WindowState.Normal);
                        fParent.Location = SettingsRead.Form.Location;
                        fParent.Size = SettingsRead.Form.Size;
                    }
                    else
                    {
                        //The stored values are bogus!  Reset the window state
                        fParent.WindowState = Eto.Forms.WindowState.Normal;
                    }

                    // Only these two general values are restored here; the other flags are loaded
                    // by the Serial setter.
                    ShowSettingsOnStartup = SettingsRead.General.ShowOnStartup;
                    InstrumentType = SettingsRead.General.InstrumentType;
                }
                else
                {
                    //Default load
                    fParent.WindowState = Eto.Forms.WindowState.Normal;
                }
            }
            catch (Exception _Ex)
            {
            }
        }
        #endregion

        #region Show Settings Window
        /// <summary>
        /// Builds a fresh snapshot on each read. When the window is maximized or minimized,
        /// RestoreBounds gives the normal-state position and size, so the saved geometry is the one
        /// to return to, with Maximized recorded separately.
        /// </summary>
        private frmTerminalControlSettings.Settings Settings
        {
            get
            {
                Eto.Forms.Form fParent = (Eto.Forms.Form)this.ParentWindow;

                frmTerminalControlSettings.FormSettings FormSettings = new frmTerminalControlSettings.FormSettings((fParent.WindowState == Eto.Forms.WindowState.Normal ? fParent.Location : fParent.RestoreBounds.Location),
                                                                                                                   (fParent.WindowState == Eto.Forms.WindowState.Normal ? fParent.Size : fParent.RestoreBounds.Size),
                                                                                                                   fParent.WindowState == Eto.Forms.WindowState.Maximized);

                FontStyle fsFontStyle = new FontStyle();
                if (base.Font.Bold)
                    fsFontStyle |= FontStyle.Bold;

                if (base.Font.Italic)
                    fsFontStyle |= FontStyle.Italic;

                return new frmTerminalControlSettings.Settings(new frmTerminalControlSettings.VisualSettings(new Eto.Drawing.Font(base.Font.FamilyName, base.Font.Size, fsFontStyle), base.BackgroundColor, base.TextColor, base.Wrap),
                                                               new frmTerminalControlSettings.ComSettings(_Serial.iPortName, (int)_Serial.iBaudRate, Enum.GetName(typeof(Parity), _Serial.iParity), (int)_Serial.iDataBits, (int)_Serial.iStopBits, "None", false, false),
                                                               new frmTerminalControlSettings.GeneralSettings(ShowSettingsOnStartup, UseRentaTorSettings, ShowCaptureFolderTypeWarning, CheckForUpdatesOnStartup, InstrumentType),
                                                               FormSettings, frmTerminalControlSettings.OptionsType.Both);
            }
        }

        /// <summary>
        /// Handlers can set Cancel to keep the old COM settings. IgnoreSpeedChange reports the
        /// dialog's result and isn't read by ShowOptions itself.
        /// </summary>
        public class OptionsEventArgs : EventArgs { public frmTerminalControlSettings.Settings Settings { get; set; } public frmTerminalControlSettings.Settings OldSettings { get; set; } public bool Cancel { get; set; } public bool IgnoreSpeedChange { get; set; } }
        public event EventHandler<OptionsEventArgs> SettingsChanged;
        /// <summary>
        /// Shows the settings dialog and lets SettingsChanged handlers veto the COM part; unless
        /// the dialog was cancelled, it then applies and saves everything.
        /// </summary>
        public frmTerminalControlSettings.ResultTypes ShowOptions(frmTerminalControlSettings.OptionsType _OptionType = frmTerminalControlSettings.OptionsType.Both, bool _IsAfterInstall = false)
        {
            // Taken before the dialog, so handlers get the values in force when it opened.
            frmTerminalControlSettings.Settings OldSettings = this.Settings;
            Eto.Forms.Form fParent = (Eto.Forms.Form)this.ParentWindow;

            if (_IsAfterInstall)
            {
                ShowSettingsOnStartup = true;
                ShowCaptureFolderTypeWarning = true;
                CheckForUpdatesOnStartup = true;
            }

            // ShowForm returns an array whose first element is the result type and second the
            // edited settings. The dialog gets empty form geometry, which is refilled from the
            // live window before saving.
            object[] oResults = frmTerminalControlSettings.ShowForm(fParent, new frmTerminalControlSettings.Settings(new frmTerminalControlSettings.VisualSettings(base.Font, base.BackgroundColor, base.TextColor, base.Wrap),
                                                                                                                     new frmTerminalControlSettings.ComSettings(Serial.iPortName, (int)Serial.iBaudRate, Serial.iParity.ToString(), (int)Serial.iDataBits, (int)Serial.iStopBits, "None", false, false),
                                                                                                                     new frmTerminalControlSettings.GeneralSettings(ShowSettingsOnStartup, UseRentaTorSettings, ShowCaptureFolderTypeWarning, CheckForUpdatesOnStartup, InstrumentType),
                                                                                                                     new frmTerminalControlSettings.FormSettings(),
                                                                                                                     _OptionType));
            frmTerminalControlSettings.Settings Settings = (frmTerminalControlSettings.Settings)oResults[1];
            frmTerminalControlSettings.ResultTypes Result = (frmTerminalControlSettings.ResultTypes)oResults[0];

            // With no SettingsChanged handler the port is not reset here, though the new COM
            // values are still saved and take effect the next time Serial is assigned.
            if (SettingsChanged != null && Result != frmTerminalControlSettings.ResultTypes.Cancel)
            {
                OptionsEventArgs oea = new OptionsEventArgs()
                {
                    Settings = Settings,
                    OldSettings = OldSettings,
                    Cancel = false,
                    IgnoreSpeedChange = Result == frmTerminalControlSettings.ResultTypes.IgnoreSpeedChange
                };
                SettingsChanged(this, oea);

                // A cancel puts the old COM values back into Settings, so the file written below
                // keeps the port unchanged while the visual and general edits still apply.
                if (!oea.Cancel)
                {
                    _Serial.Reset(Settings.Com.PortName,
                                  (SerialCommunication.BaudRates)Settings.Com.BaudRate,
                                  (Parity)Enum.Parse(typeof(Parity), Settings.Com.Parity, true),
                                  (SerialCommunication.DataBits)Settings.Com.DataBits,
                                  (StopBits)Settings.Com.StopBits,
                                  _Serial.ResponseDelay,
                                  _Serial.LineFeed);
                }
                else
                    Settings.Com = OldSettings.Com;
            }

            if (Result != frmTerminalControlSettings.ResultTypes.Cancel)
            {
                base.Font = Settings.Visual.Font;
                base.BackgroundColor = Settings.Visual.BackColor;
                base.TextColor = Settings.Visual.TextColor;

                ShowSettingsOnStartup = Settings.General.ShowOnStartup;
                CheckForUpdatesOnStartup = Settings.General.CheckForUpdatesOnStartup;
                UseRentaTorSettings = Settings.General.UseRentaTorSettings;
                ShowCaptureFolderTypeWarning = Settings.General.ShowCaptureFolderTypeWarning;
                InstrumentType = Settings.General.InstrumentType;

                // Copied after InstrumentType is set, since LineFeed depends on it.
                _Serial.LineFeed = this.LineFeed;

                Settings.Form.Location = (fParent.WindowState == Eto.Forms.WindowState.Normal ? fParent.Location : fParent.RestoreBounds.Location);
                Settings.Form.Size = (fParent.WindowState == Eto.Forms.WindowState.Normal ? fParent.Size : fParent.RestoreBounds.Size);
                Settings.Form.Maximized = fParent.WindowState == Eto.Forms.WindowState.Maximized;

                base.Wrap = Settings.Visual.WordWrap;

                XmlSerializer xsSettings = new XmlSerializer(typeof(frmTerminalControlSettings.Settings));
                // FileMode.Create truncates an existing file, so the saved file holds only this
                // snapshot.
                using (FileStream fsXml = new FileStream(_SettingsPath, FileMode.Create, FileAccess.ReadWrite))
                    xsSettings.Serialize(fsXml, Settings);
            }

            return Result;
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// Builds a right-click menu whose items are enabled or disabled each time it opens.
        /// </summary>
        private void AddContextMenu()
        {
            Eto.Forms.ContextMenu cms = new Eto.Forms.ContextMenu();

            Eto.Forms.ButtonMenuItem tsmiCopy = new Eto.Forms.ButtonMenuItem() { Text = "Copy" };
            tsmiCopy.Click += new EventHandler<EventArgs>((object sender, EventArgs e) => { Copy(); });
            cms.Items.Add(tsmiCopy);

            Eto.Forms.ButtonMenuItem tsmiPaste = new Eto.Forms.ButtonMenuItem() { Text = "Paste" };
            tsmiPaste.Click += new EventHandler<EventArgs>((object sender, EventArgs e) => { Paste(); });
            cms.Items.Add(tsmiPaste);

            Eto.Forms.ButtonMenuItem tsmiPasteDate = new Eto.Forms.ButtonMenuItem() { Text = "Paste Date" };
            tsmiPasteDate.Click += new EventHandler<EventArgs>((object sender, EventArgs e) => {
                Eto.Forms.Form fParent = (Eto.Forms.Form)this.ParentWindow;
                // The parent form's type must define a public instance method LaunchPasteDate with
                // no parameters, which is found here by reflection.
                fParent.GetType().GetMethod("LaunchPasteDate").Invoke(fParent, null);
            });
            cms.Items.Add(tsmiPasteDate);

            cms.Items.Add(new Eto.Forms.SeparatorMenuItem());

            Eto.Forms.ButtonMenuItem tsmiSelectAll = new Eto.Forms.ButtonMenuItem() { Text = "Select All" };
            tsmiSelectAll.Click += new EventHandler<EventArgs>((object sender, EventArgs e) => { this.SelectAll(); });
            cms.Items.Add(tsmiSelectAll);


            cms.Opening += new EventHandler<EventArgs>((object sender, EventArgs e) =>
            {
                // Copy needs a selection, the paste items need the area to be editable, and Select
                // All is offered only while some text is not yet selected.
                tsmiCopy.Enabled = Eto.Forms.RangeExtensions.Length(this.Selection) > 0;
                tsmiPaste.Enabled = !this.ReadOnly && Eto.Forms.Clipboard.Instance.ContainsText;
                tsmiPasteDate.Enabled = !this.ReadOnly;
                tsmiSelectAll.Enabled = this.Text.Length > 0 && Eto.Forms.RangeExtensions.Length(this.Selection) < this.Text.Length;
            });

            this.MouseDown += new EventHandler<Eto.Forms.MouseEventArgs>((object _s, Eto.Forms.MouseEventArgs _e) =>
            {
                // Alternate is the secondary mouse button; the menu opens at the click point.
                if (_e.Buttons == Eto.Forms.MouseButtons.Alternate)
                    cms.Show(this, _e.Location);
            });
        }
        private void Copy()
        {
            Eto.Forms.Clipboard.Instance.Text = this.SelectedText;
        }
        /// <summary>
        /// As a remote client, the clipboard text is only shown locally. Otherwise it is sent as-is
        /// over the serial port, with no line feed added and no local echo.
        /// </summary>
        private void Paste()
        {
            if (Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                SendCommand(Eto.Forms.Clipboard.Instance.Text, false);
            else
                PrintMessage(Eto.Forms.Clipboard.Instance.Text);
        }
        #endregion

        #region Serial Events
        public class MessagePrintedEventArgs : EventArgs { public string Message { get; set; } public MessagePrintedEventArgs(){ } }
        public event EventHandler<MessagePrintedEventArgs> MessagePrinted;
        /// <summary>
        /// Serial data arrives on the port's thread, so printing and MessagePrinted are moved to
        /// the UI thread. PrintMessage queues its own work again, so MessagePrinted can run before
        /// the text appears.
        /// </summary>
        private void _Serial_MessageReceived(object sender, SerialCommunication.SerialData e)
        {
            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                PrintMessage(e.Message);
                if (this.MessagePrinted != null)
                    this.MessagePrinted(this, new MessagePrintedEventArgs() { Message = e.Message});
            });
        }

        /// <summary>
        /// Normalizes line endings to \n, then writes each character to the area and to the log and
        /// captures, applying backspaces as deletions. It can be called from any thread, because
        /// the work is queued onto the UI thread.
        /// </summary>
        public void PrintMessage(string _Message)
        {
            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                /*
                 * The CR / LF situation
                 * CR = \r
                 * LF = \n
                */

                //Remove CR at end of message and LF at front of message if two exist (\r\n becomes \r)
                if (_Message.EndsWith("\r") && _Message.Length > 1)
                    _Message = _Message.Substring(0, _Message.Length - 1);
                else if (_Message.StartsWith("\n") && _Message.Length > 1)
                    _Message = "\r\n" + _Message.Substring(1);

                // After trimming, every \n\r, \r\n and lone \r becomes one \n, e.g. "A\r\nB\r"
                // loses its trailing \r and then becomes "A\nB". A trailing \r on a longer message
                // adds no newline, while a message of just "\r" is too short to trim and prints
                // one newline.
                _Message = _Message.Replace("\n\r", "\n");
                _Message = _Message.Replace("\r\n", "\n");
                _Message = _Message.Replace("\r", "\n");

                foreach (char _Char in _Message)
                {
                    // Characters in _Unprintable are skipped and reach neither the display nor the
                    // log.
                    if (!_Unprintable.Contains(_Char))
                    {
                        if (_Char == (char)10) //New Line
                        {
                            // Only newlines scroll the area to the caret; ordinary characters are
                            // appended without scrolling.
                            this.Append("\n", true);
                            UpdateLog("\n");
                        }
                        else if (_Char == (char)7) //Bell, ignored
                        {
                        }
                        else if (_Char == (char)8) //Backspace
                        {
                            // Backspace deletes the last character on screen and removes one
                            // character from the log and capture buffers; on an empty area it does
                            // nothing.
                            if (this.Text.Length > 0)
                            {
                                //We need to now force the remove of the last character
                                this.Selection = new Eto.Forms.Range<int>(this.Text.Length - 1, this.Text.Length);
                                this.SelectedText = string.Empty;
                                UpdateLog("", true);
                            }
                        }
                        else
                        {
                            this.Append(_Char.ToString(), false);
                            UpdateLog(_Char.ToString());
                        }
                    }
                }

                // Leaves the caret after the newest text with an empty selection.
                this.Selection = new Eto.Forms.Range<int>(this.Text.Length, this.Text.Length);
                this.SelectedText = string.Empty;
            });
        }
        #endregion

        #region Forms Overrides

        #region Load
        /// <summary>
        /// Creates the log, capture and history buffers and the log file path, so members that use
        /// them need the control loaded first. CreateDirectory does nothing when the folder already
        /// exists, so the settings folder call needs no check.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _Captures = new Dictionary<string, StringBuilder>();
            _SessionCaptures = new List<string>();
            _sbLog = new StringBuilder();
            _History = new List<StringBuilder>() { new StringBuilder() };

            string sLogDirectory = Path.Combine(ControlHelper.UserDirectory, "Logs");
            // One log file per load, named with the load time to the second.
            LogFilePath = Path.Combine(sLogDirectory, string.Format("Log_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss")));

            if (!Directory.Exists(sLogDirectory))
                Directory.CreateDirectory(sLogDirectory);
            Directory.CreateDirectory(Path.GetDirectoryName(_SettingsPath));
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Writes the remaining log text and stops every active capture, which flushes each buffer;
        /// both are skipped when the control was never loaded.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //The log and the captures exist once the control was loaded
            if (_sbLog != null)
            {
                SaveLog();
                foreach (string sCaptureFilePath in ActiveCaptures)
                    StopCapture(sCaptureFilePath);
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Edits only the last entry, the command being typed; a backspace on an empty entry is
        /// ignored.
        /// </summary>
        private void UpdateHistory(char _Char)
        {
            StringBuilder sbCommand = (_History[_History.Count - 1]);
            if (_Char == (char)8) //Backspace
            {
                if (sbCommand.Length > 0)
                    sbCommand.Remove(sbCommand.Length - 1, 1);
            }
            else
                sbCommand.Append(_Char);
        }
        /// <summary>
        /// Marks every key as handled so the text area doesn't act on it, except PageUp and
        /// PageDown. Exactly one branch runs: it sets the matching flag and calls OnKeyPress, so
        /// the order matters. E.g. Ctrl+Shift+A takes the Control route and sends 0x01.
        /// </summary>
        protected override void OnKeyDown(Eto.Forms.KeyEventArgs e)
        {
            e.Handled = true;

            // Checked before the general Control branch. Ctrl+C sends 0x03 and, being handled,
            // doesn't copy to the clipboard.
            if (e.KeyData == (Eto.Forms.Keys.Control | Eto.Forms.Keys.C))
            {
                _ControlC = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.KeyData.HasFlag(Eto.Forms.Keys.Control) && !new Eto.Forms.Keys[] { Eto.Forms.Keys.RightControl, Eto.Forms.Keys.LeftControl }.Contains(e.Key))
            {
                // A bare Control key press is excluded above and falls through to the last branch,
                // where _Modifiers stops it from sending anything.
                _ControlOther = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(e.Key, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.KeyData.HasFlag(Eto.Forms.Keys.Shift) && !new Eto.Forms.Keys[] { Eto.Forms.Keys.LeftShift, Eto.Forms.Keys.RightShift }.Contains(e.Key))
            {
                _Shift = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(e.Key, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.KeyData == Eto.Forms.Keys.Down)
            {
                // With history off, Up and Down are swallowed: no key press is processed and
                // SerialKeyPressed isn't raised.
                if (EnableHistory)
                {
                    _Down = true;
                    OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
                }
            }
            else if (e.KeyData == Eto.Forms.Keys.Up)
            {
                if (EnableHistory)
                {
                    _Up = true;
                    OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
                }
            }
            else if (e.KeyData == Eto.Forms.Keys.PageDown)
            {
                // Left unhandled so the area's own paging still runs; OnKeyPress sends nothing for
                // these and only reports them through SerialKeyPressed.
                e.Handled = false;
                _PageDown = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.KeyData == Eto.Forms.Keys.PageUp)
            {
                e.Handled = false;
                _PageUp = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.Alt || e.KeyData == Eto.Forms.Keys.Left || e.KeyData == Eto.Forms.Keys.Right)
            {
                // Alt combinations and Left/Right are reported but send nothing; being handled,
                // the arrows don't move the caret either.
                _Ignore = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.Key == Eto.Forms.Keys.Backspace)
            {
                // Backspace and Tab go through the mapping table like printable keys: they send
                // their control characters and edit the history buffer, and with LocalEcho the
                // echoed backspace deletes the last character on screen.
                _Backspace = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.Backspace, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.Key == Eto.Forms.Keys.Tab)
            {
                _Tab = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.Tab, Eto.Forms.KeyEventType.KeyDown));
            }
            else if (e.Key == Eto.Forms.Keys.Enter)
            {
                // Passed with Keys.None, so only the _Enter flag decides; OnKeyPress sends
                // LineFeed and may start a new history entry.
                _Enter = true;
                OnKeyPress(new Eto.Forms.KeyEventArgs(Eto.Forms.Keys.None, Eto.Forms.KeyEventType.KeyDown));
            }
            else
                OnKeyPress(new Eto.Forms.KeyEventArgs(e.Key, Eto.Forms.KeyEventType.KeyDown));
        }

        /// <summary>
        /// Copies the per-key flags, so listeners see how OnKeyPress classified the key, including
        /// keys that sent nothing.
        /// </summary>
        public class SerialKeyPressEventArgs : EventArgs
        {
            public bool ControlC { get; set; }
            public bool ControlOther{ get; set; }
            public bool Enter{ get; set; }
            public bool Ignore{ get; set; }
            public char KeyChar{ get; set; }
            public bool PageUp{ get; set; }
            public bool PageDown{ get; set; }
        }
        public event EventHandler<SerialKeyPressEventArgs> SerialKeyPressed;

        /// <summary>
        /// Cancelling all text input keeps the area from inserting typed characters; what appears
        /// comes only from PrintMessage, through local echo or device output.
        /// </summary>
        protected override void OnTextInput(Eto.Forms.TextInputEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Acts on the flag OnKeyDown set, checked in order: history recall, Ctrl+C, other control
        /// keys, Enter, then mapped characters. Outside client mode it first reopens the serial
        /// port if it is closed. All flags are cleared at the end, so each applies to one key only.
        /// </summary>
        protected void OnKeyPress(Eto.Forms.KeyEventArgs e)
        {
            if (Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
            {
                //Try and open
                _Serial.Open();
            }

            if (!_Ignore)
            {
                #region Arrows
                if (_Up)
                {
                    // Stepping back wraps from the oldest entry to the newest past command,
                    // skipping the buffer being typed. E.g. with ["ls", "dir", ""] at position 2,
                    // Up gives "dir", then "ls", then "dir" again. With no past commands, Count-2
                    // is -1, so the position is held at 0 and the buffer itself is recalled.
                    _HistoryPosition--;
                    if (_HistoryPosition < 0)
                        _HistoryPosition = _History.Count - 2;

                    if (_HistoryPosition < 0)
                        _HistoryPosition = 0;

                    string sCommand = _History[_HistoryPosition].ToString();
                    SendCommand('\u0025' + sCommand, false);

                    _History[_History.Count - 1].Clear();
                    foreach (char _Char in sCommand)
                        UpdateHistory(_Char);
                }
                else if (_Down)
                {
                    // Stepping forward past the newest command wraps to the oldest, e.g. from
                    // position 1 with ["ls", "dir", ""], Down goes to 0 and recalls "ls".
                    _HistoryPosition++;
                    if (_HistoryPosition >= _History.Count - 1)
                        _HistoryPosition = 0;

                    string sCommand = _History[_HistoryPosition].ToString();
                    SendCommand('\u0025' + sCommand, false);

                    _History[_History.Count - 1].Clear();
                    foreach (char _Char in sCommand)
                        UpdateHistory(_Char);
                }
                #endregion
                #region Keys
                else if (_ControlC)
                    SendCommand(Encoding.ASCII.GetString(new byte[] { 0x03 }), false);
                else if (_ControlOther)
                {
                    // Only letters A to Z have codes, so Ctrl with a digit or punctuation key
                    // sends nothing.
                    if (_CtrlMappings.ContainsKey(e.Key))
                        SendCommand(Encoding.ASCII.GetString(new byte[] { _CtrlMappings[e.Key] }), false);
                }
                else if (_Enter)
                {
                    // Sends LineFeed as text with AppendLineFeed false, so SendCommand doesn't add
                    // a second terminator.
                    SendCommand(LineFeed, false);

                    // A new entry starts only if something was typed, so repeated Enters don't
                    // fill the history with blanks.
                    if (EnableHistory && _History[_History.Count - 1].Length > 0)
                    {
                        _History.Add(new StringBuilder());
                        _HistoryPosition++;

                        // Dropping the oldest entry shifts every index down by one, so the
                        // position moves with it.
                        if (_History.Count > HistorySize)
                        {
                            _History.RemoveAt(0);
                            _HistoryPosition--;
                        }
                    }
                }
                #endregion
                #region Mapping
                else if (!_PageUp && !_PageDown && !_Modifiers.Contains(e.Key) && _Mappings.ContainsKey(e.Key))
                {
                    // Shift picks the second character for any two-character entry, but Caps Lock
                    // does so only for letters: Shift+D1 gives '!', Caps Lock with D1 gives '1',
                    // and Caps Lock with A gives 'A'.
                    char cKey = (_Shift || IsCapsLockOn() && _CapsCapable.Contains(e.Key)) && _Mappings[e.Key].Length > 1 ? _Mappings[e.Key][1] : _Mappings[e.Key][0];
                    if (LocalEcho)
                        PrintMessage(cKey.ToString());

                    SendCommand(cKey.ToString(), false);
                    // The typed character also edits the current history entry, whatever
                    // EnableHistory is set to.
                    UpdateHistory(cKey);
                }
                #endregion
            }

            // Raised for every key that reaches this method, including ignored ones, before the
            // flags are cleared.
            if (SerialKeyPressed != null)
                SerialKeyPressed(this, new SerialKeyPressEventArgs() { ControlC = _ControlC, ControlOther = _ControlOther, Enter = _Enter, Ignore = _Ignore, KeyChar = e.KeyChar, PageUp = _PageUp, PageDown = _PageDown });

            _ControlC = _ControlOther = _Enter = _Shift = _Backspace = _Tab = _Ignore = _Up = _Down = _PageUp = _PageDown = false;
        }

        /// <summary>
        /// Console.CapsLock is read only on Windows; on other platforms Caps Lock is reported off,
        /// so letters rise only with Shift.
        /// </summary>
        private bool IsCapsLockOn()
        {
            bool bOn = false;
            if (ControlHelper.GetPlatform() == ControlHelper.Platform.Windows)
                bOn = Console.CapsLock;

            return bOn;
        }
        #endregion

        #endregion

        #region Communication
        /// <summary>
        /// An empty string is sent only when a line feed is requested. As a client, the text plus
        /// _LFCR (when AppendLineFeed is set) is relayed to the host. Otherwise it goes to the
        /// serial port, whose Write appends the port's LineFeed when asked and reopens a closed
        /// port; its true/false result isn't used here.
        /// </summary>
        public async void SendCommand(string Character, bool AppendLineFeed = false)
        {
            if (!string.IsNullOrEmpty(Character) || AppendLineFeed)
            {
                if (Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
                {
                    await Remote.RelayMessageToHost(Character + (AppendLineFeed ? _LFCR : string.Empty));
                    Thread.Sleep(1); //This isnt the best solution but we need to let the message hit the host before continueing!
                }
                else
                    _Serial.Write(Character, AppendLineFeed);
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Shows text in the area with scrolling to the caret, without sending it and without
        /// touching the log or captures, unlike PrintMessage.
        /// </summary>
        public void SendText(string Character)
        {
            this.Append(Character, true);
        }
        #endregion
    }
}
