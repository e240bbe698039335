using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Logic
{
    using static frmTerminalControlSettings;

    public partial class TerminalControl : TextBox
    {
        #region Public Variables

        public int HistorySize { get; set; }
        public bool EnableHistory { get; set; }
        public bool LocalEcho { get; set; }
        public string LogFilePath { get; private set; }
        public RemoteHandler Remote { get; set; }
        public bool RemoteMode { get; set; }
        public bool ShowSettingsOnStartup { get; private set; } = true;
        public bool UseRentaTorSettings { get; private set; } = true;
        public bool ShowCaptureFolderTypeWarning { get; private set; } = true;
        public bool CheckForUpdatesOnStartup { get; private set; } = true;

        #endregion

        #region Private Variables

        /// <summary>
        /// Sent in place of a line feed when Enter is pressed.
        /// </summary>
        private const string _LFCR = "\r";

        private bool _Enter = false;
        private bool _ControlC = false;
        private bool _ControlOther = false;
        private bool _Up = false;
        private bool _Down = false;
        private bool _PageUp = false;
        private bool _PageDown = false;
        private bool _Ignore = false;

        private int _HistoryPosition = 0;
        private int _LogBufferSize = 100;
        private int _CaptureBufferSize = 10;

        private string _SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName, "Settings.xml");
        private List<StringBuilder> _History = null;
        private SerialCommunication _Serial = null;
        private StringBuilder _sbLog = null;
        private List<string> _SessionCaptures = null;
        private const byte EOF = 26;

        #endregion

        #region Constructor

        public TerminalControl() : base()
        {
        }

        #endregion

        #region Events

        public event EventHandler<MessagePrintedEventArgs> MessagePrinted;

        #endregion

        #region Properties

        /// <summary>
        /// The terminal keeps its size on a font change: Mono gives a multiline TextBox back its designed height then.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                Size _Size = Size;
                base.Font = value;
                Size = _Size;
            }
        }

        /// <summary>
        /// Contains settings for communicating with the serial port.
        /// Settings can only be saved once a SerialCommunication object is passed to the control.
        /// </summary>
        [Browsable(false)]
        public SerialCommunication Serial
        {
            get
            {
                return _Serial;
            }
            set
            {
                _Serial = value;

                /// If our settings file exists, then set the serial port to our stored COM port settings,
                /// otherwise keep the current settings of the serial port.
                if (File.Exists(_SettingsPath))
                {
                    Settings Result = null;
                    XmlSerializer Serializer = new XmlSerializer(typeof(Settings));
                    try
                    {
                        using (FileStream _fstream = new FileStream(_SettingsPath, FileMode.Open, FileAccess.Read))
                        {
                            Result = (Settings)Serializer.Deserialize(_fstream);
                            _fstream.Flush();
                            _fstream.Close();
                            _fstream.Dispose();
                        }
                        Serializer = null;

                        if (_Serial != null)
                        {
                            _Serial.Reset(Result.Com.PortName,
                                (SerialCommunication.BaudRates)Result.Com.BaudRate,
                                (Parity)Enum.Parse(typeof(Parity), Result.Com.Parity, true),
                                (SerialCommunication.DataBits)Result.Com.DataBits,
                                (StopBits)Result.Com.StopBits,
                                _Serial.ResponseDelay,
                                _Serial.LineFeed);
                            _Serial.MessageReceived += _Serial_MessageReceived;
                        }

                        /// Apply the visual settings of the form.
                        Font = Result.Visual.Font;
                        BackColor = Result.Visual.BackColor;
                        ForeColor = Result.Visual.TextColor;

                        /// Apply the general settings of the form.
                        ShowSettingsOnStartup = Result.General.ShowOnStartup;
                        UseRentaTorSettings = Result.General.UseRentaTorSettings;
                        ShowCaptureFolderTypeWarning = Result.General.ShowCaptureFolderTypeWarning;
                        CheckForUpdatesOnStartup = Result.General.CheckForUpdatesOnStartup;

                        WordWrap = Result.Visual.WordWrap;
                    }
                    catch (Exception _ex)
                    {
                        /// The stored settings could not be applied; the instrument's output is still shown.
                        if (_Serial != null)
                        {
                            _Serial.MessageReceived -= _Serial_MessageReceived;
                            _Serial.MessageReceived += _Serial_MessageReceived;
                        }
                    }
                }
                else if (_Serial != null)
                {
                    _Serial.MessageReceived += _Serial_MessageReceived;
                }
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// Keeps a buffer of the entire session and dumps it out to the log file when the buffer is full
        /// </summary>
        private void UpdateLog(string _Text = null, bool _Remove = false)
        {
            /// If we're removing, then remove the last character, otherwise add the text to our buffer
            if (_Remove)
            {
                if (_sbLog.Length > 0)
                {
                    _sbLog.Remove(_sbLog.Length - 1, 1);
                }
            }
            else
            {
                _sbLog.Append(_Text);
            }

            /// The log file serves as a backup in case one of the capture files can no longer be written.
            if (_sbLog.Length > _LogBufferSize)
            {
                SaveLog();
            }

            /// Mirror the change into the active captures.
            UpdateCaptures(_Text, _Remove);
        }
        
        /// <summary>
        /// Saves our buffer to the log file
        /// </summary>
        public void SaveLog()
        {
            using (StreamWriter _sw = new StreamWriter(LogFilePath, true))
            {
                _sw.Write(_sbLog.ToString());
                _sw.Flush();
                _sw.Close();
            }

            /// Assign our buffer to a new object to save memory.
            _sbLog = new StringBuilder();
        }

        #endregion

        #region Custom Capture

        /// <summary>
        /// The buffers of the active captures, keyed by capture file path.
        /// </summary>
        private Dictionary<string, StringBuilder> _Captures { get; set; }

        /// <summary>
        /// The currently active captures
        /// </summary>
        public string[] ActiveCaptures { get { return _Captures.Select(_S => _S.Key).ToArray(); } }

        /// <summary>
        /// The capture files which were activated during this session.
        /// </summary>
        public string[] SessionCaptures { get { return _SessionCaptures.ToArray(); } }

        /// <summary>
        /// Starts capturing the session text to the given file.
        /// </summary>
        public void StartCapture(string _CaptureFilePath)
        {
            /// Only add the capture if it is not already active.
            if (!_Captures.ContainsKey(_CaptureFilePath))
            {
                _Captures.Add(_CaptureFilePath, new StringBuilder());
            }
            
            if (!_SessionCaptures.Contains(_CaptureFilePath))
            {
                _SessionCaptures.Add(_CaptureFilePath);
            }
        }

        /// <summary>
        /// Ends the capture process by dumping the buffer to the capture file and unassigning the object.
        /// </summary>
        public void StopCapture(string _CaptureFilePath)
        {
            if (_Captures.ContainsKey(_CaptureFilePath))
            {
                SaveCapture(_CaptureFilePath, _Captures[_CaptureFilePath]);

                /// Remove the stopped capture.
                _Captures.Remove(_CaptureFilePath);
            }
        }

        /// <summary>
        /// Keeps the buffer of each custom capture file in sync with the dumps
        /// </summary>
        private void UpdateCaptures(string _Text = null, bool _Remove = false)
        {
            try
            {
                /// A copy is enumerated: a capture that can't be written is replaced by its restore file.
                foreach (KeyValuePair<string, StringBuilder> _Pair in _Captures.ToList())
                {
                    if (_Remove)
                    {
                        if (_Pair.Value.Length > 0)
                        {
                            _Pair.Value.Remove(_Pair.Value.Length - 1, 1);
                        }
                    }
                    else
                    {
                        _Pair.Value.Append(_Text);
                    }

                    if (_Pair.Value.Length > _CaptureBufferSize)
                    {
                        SaveCapture(_Pair.Key, _Pair.Value);
                    }
                }
            }
            catch (InvalidOperationException _ex)
            {
                /// Just eat the error here.
            }
        }

        /// <summary>
        /// Saves a capture buffer to its capture file
        /// </summary>
        private void SaveCapture(string _FilePath, StringBuilder _sbCapture)
        {
            /// If the capture file can no longer be written (e.g. its folder was moved), restore it from the log instead.
            try
            {
                using (StreamWriter _sw = new StreamWriter(_FilePath, true))
                {
                    _sw.Write(_sbCapture.ToString());
                    _sw.Flush();
                    _sw.Close();
                }

                /// Clear our buffer once it has been written.
                _sbCapture.Clear();
            }
            catch (Exception _ex)
            {
                /// Fall back to a copy of the session log in a restore folder.
                RestoreCaptureFromLog(_FilePath);
            }
        }

        /// <summary>
        /// Saves all buffers to the capture files.
        /// </summary>
        public void SaveCaptures()
        {
            foreach (KeyValuePair<string, StringBuilder> _Pair in _Captures.ToList())
            {
                SaveCapture(_Pair.Key, _Pair.Value);
            }
        }

        public class CaptureErrorEventArgs : EventArgs
        {
            public string OriginalPath { get; set; }
            public string RestoredPath { get; set; }

            public CaptureErrorEventArgs(string OriginalPath, string RestoredPath)
            {
                this.OriginalPath = OriginalPath;
                this.RestoredPath = RestoredPath;
            }
        }

        public event EventHandler<CaptureErrorEventArgs> CaptureError;

        private void RestoreCaptureFromLog(string _CaptureFilePath)
        {
            string _BaseFolder = new DirectoryInfo(Path.GetDirectoryName(LogFilePath)).Parent.FullName;
            string _RestorePath = Path.Combine(_BaseFolder, "CaptureRestore");
            if (!Directory.Exists(_RestorePath))
            {
                Directory.CreateDirectory(_RestorePath);
            }

            string _TempFileName = string.Format("CaptureRestore_{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss"), Path.GetFileName(_CaptureFilePath));
            string _TempFilePath = Path.Combine(_RestorePath, _TempFileName);

            /// Stop tracking the failed capture path.
            if (_Captures.ContainsKey(_CaptureFilePath))
            {
                _Captures.Remove(_CaptureFilePath);
            }
            if (_SessionCaptures.Contains(_CaptureFilePath))
            {
                _SessionCaptures.Remove(_CaptureFilePath);
            }

            /// Save the buffer to the log file first
            SaveLog();

            /// Copy the log to the special restore folder.
            File.Copy(LogFilePath, _TempFilePath);

            /// Wait for the operating system to catch up, otherwise it will lock _TempFilePath as read-only for an unknown amount of time.
            Thread.Sleep(100);

            /// Continue capturing to the restored file.
            StartCapture(_TempFilePath);

            if (CaptureError != null)
            {
                CaptureError(this, new CaptureErrorEventArgs(_CaptureFilePath, _TempFilePath));
            }
        }

        #endregion

        #region Window Stuff

        /// <summary>
        /// The current set of settings of the control and its form.
        /// </summary>
        private Settings Settings
        {
            get
            {
                Form _MainForm = FindForm();
                bool _bLargeToolBar = false;
                CustomToolStrip _ctls = (CustomToolStrip)_MainForm.Controls.Cast<Control>().FirstOrDefault(_F => _F.GetType() == typeof(CustomToolStrip));
                if (_ctls != null)
                {
                    _bLargeToolBar = _ctls.ImageScalingSize.Width > 16;
                }

                FormSettings _FormSettings = new FormSettings(
                    (_MainForm.WindowState == FormWindowState.Normal) ? _MainForm.Location : _MainForm.RestoreBounds.Location,
                    (_MainForm.WindowState == FormWindowState.Normal) ? _MainForm.Size : _MainForm.RestoreBounds.Size,
                    _MainForm.WindowState == FormWindowState.Maximized,
                    _bLargeToolBar);

                return new Settings(
                    new VisualSettings(Font, BackColor, ForeColor, WordWrap),
                    new ComSettings(_Serial.iPortName, (int)_Serial.iBaudRate, Enum.GetName(typeof(Parity), _Serial.iParity), (int)_Serial.iDataBits, (int)_Serial.iStopBits, "None", false, false),
                    new GeneralSettings(ShowSettingsOnStartup, UseRentaTorSettings, ShowCaptureFolderTypeWarning, CheckForUpdatesOnStartup),
                    _FormSettings,
                    OptionsType.Both);
            }
        }

        /// <summary>
        /// Saves the current set of display settings.
        /// </summary>
        public void SaveFormSettings()
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(Settings));

            using (FileStream _fs = new FileStream(_SettingsPath, FileMode.Create, FileAccess.ReadWrite))
            {
                Serializer.Serialize(_fs, Settings);
            }
            Serializer = null;
        }

        /// <summary>
        /// Restores the previously saved set of display settings.
        /// </summary>
        public void RestoreFormSettings()
        {
            Form _MainForm = FindForm();

            try
            {
                if (File.Exists(_SettingsPath))
                {
                    Settings Result = null;

                    XmlSerializer Serializer = new XmlSerializer(typeof(Settings));
                    using (FileStream _fstream = new FileStream(_SettingsPath, FileMode.Open, FileAccess.Read))
                    {
                        Result = (Settings)Serializer.Deserialize(_fstream);
                    }

                    bool _XInRange = false;
                    bool _YInRange = false;
                    foreach (Screen _Screen in Screen.AllScreens)
                    {
                        if (Result.Form.Location.X + Result.Form.Size.Width < _Screen.Bounds.X + _Screen.Bounds.Width)
                        {
                            _XInRange = true;
                        }
                        if (Result.Form.Location.Y + Result.Form.Size.Height < _Screen.Bounds.Y + _Screen.Bounds.Height)
                        {
                            _YInRange = true;
                        }
                    }

                    if ((_XInRange & _YInRange) && Result.Form.Location.X != 0 && Result.Form.Location.Y != 0 && Result.Form.Size.Width != 0 && Result.Form.Size.Height != 0)
                    {
                        _MainForm.WindowState = Result.Form.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
                        // Mono centres a CenterScreen form after Load, over the stored place.
                        _MainForm.StartPosition = FormStartPosition.Manual;
                        _MainForm.Location = Result.Form.Location;
                        _MainForm.Size = Result.Form.Size;
                    }
                    else
                    {
                        _MainForm.WindowState = FormWindowState.Normal;
                        _MainForm.StartPosition = FormStartPosition.CenterScreen;
                    }

                    CustomToolStrip _ctls = (CustomToolStrip)_MainForm.Controls.Cast<Control>().FirstOrDefault(_F => _F.GetType() == typeof(CustomToolStrip));
                    if (_ctls != null)
                    {                        
                        int _ImageScalingSize = (Result.Form.LargeToolbar) ? 32 : 16;
                        int _iNewHeight = (Result.Form.LargeToolbar) ? 50 : 25;

                        _ctls.ImageScalingSize = new Size(_ImageScalingSize, _ImageScalingSize);
                        _ctls.Height = _iNewHeight;

                        foreach (ToolStripItem _Item in _ctls.Items)
                        {
                            _Item.Height = _ImageScalingSize;
                            _Item.Width = _ImageScalingSize;
                        }
                    }
                }
                else
                {
                    _MainForm.WindowState = FormWindowState.Normal;
                    _MainForm.StartPosition = FormStartPosition.CenterScreen;
                }
            }
            catch (Exception _ex)
            {

            }
        }

        #endregion
    }
}
