/*
 * Main terminal window, built with Eto.Forms. Load calls Connect, which creates the serial link, a
 * DeviceHelper and a RemoteHandler and attaches them to the TerminalControl. Toolbar and menu
 * commands either act on the device or, when this instance is a remote client, relay the request
 * to the host. Long jobs run on BackgroundWorkers: each receives an object[] argument, reports
 * object[] progress that is shown in the shared modal _FrmAsync, and returns an object[] result
 * that its RunWorkerCompleted unpacks by position. The status bar is refreshed by parsing the
 * terminal's text a few seconds after events that may have changed it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

using Eto;
using Eto.Drawing;
using Eto.Forms;



namespace WinUInative
{
    public class frmMain : Form
    {
        private SerialCommunication _Serial;
        private DeviceHelper _DeviceHelper;
        private frmAsync _FrmAsync;
        private RemoteHandler _Remote;

        /// <summary>
        /// Instrument time from the last successful parse in UpdateStatusBar; the tick handler adds
        /// _TimeCounter's elapsed time to it to keep the clock running.
        /// </summary>
        private DateTime? _DeviceLastTime = null;
        private UITimer tmrTimeCounter;
        /// <summary>
        /// Non-null and running only after a successful time parse, so the tick handler reads
        /// _DeviceLastTime only while this is set.
        /// </summary>
        private System.Diagnostics.Stopwatch _TimeCounter;
        /// <summary>
        /// The last non-empty password entered in StartUpdate, offered again the next time the
        /// prompt opens.
        /// </summary>
        private string _AdminPassword = null;

        /// <summary>
        /// Created on the first Help request and stopped by CloseHelpServer, including when the
        /// form closes.
        /// </summary>
        private SimpleHTTPServer _HelpServer = null;
        /// <summary>
        /// Kept in step with ClientConnected and ClientDisconnected events and reset by CloseHost;
        /// it only feeds the toolbar text.
        /// </summary>
        private int _RemoteClientCount = 0;

        private TableLayout Layout;
        private TableRow tbrText;
        private TableCell tbcText;
        private StackLayout sloStatus;
        private TableRow tbrStatus;
        private TableCell tbcStatus;
        private TableLayout tloStatusContent;
        private TableRow tbrStatusContent;
        private TableCell tbcStatusContentStatus;
        private TableCell tbcStatusContentLogo;
        private ImageView imgStatus_ConnectionStatus;
        private Label lblStatus_COMport;
        private ImageView imgStatus_BaudRate;
        private Label lblStatus_BaudRate;
        private ImageView imgStatus_Date;
        private Label lblStatus_Date;
        private ImageView imgStatus_Time;
        private Label lblStatus_Time;
        private Label lblStatus_Capture;
        private Button imgStatus_LogFile;
        private Button imgStatus_LogFolder;
        private ImageView imgStatus_Configuration;
        private Label lblStatus_Configuration;
        private ImageView imgStatus_SerialNumber;
        private Label lblStatus_SerialNumber;
        private ImageView imgStatus_Separator1;
        private ImageView imgStatus_Separator2;
        private ImageView imgStatus_Separator3;
        private ImageView imgStatus_Separator4;
        private ImageView imgStatus_Separator5;
        private MenuBar mnbMain;
        private ToolBar tlbMain;
        private TerminalControl txtTerminal;
        private Command cmdCheckForUpdates;
        private ButtonMenuItem bmiEdit;
        private ButtonMenuItem bmiTools;
        private Command cmdSettings;
        private Command cmdQuit;
        private Command cmdWakeup;
        private Command cmdClear;
        private Command cmdCopy;
        private Command cmdPaste;
        private Command cmdPasteDate;
        private Command cmdFirmwareUpdate;
        private Command cmdStartCapture;
        private Command cmdEndCapture;
        private Command cmdOpenCapture;
        private Button imgLogo;
        private Command cmdRemoteAccess;
        private Command cmdXmodemSend;
        private Command cmdXmodemReceive;
        private Command cmdHelp;
        private Command cmdAbout;
        private AboutDialog dlgAbout;
        private System.ComponentModel.BackgroundWorker bgwSoftwareUpdate;
        private System.ComponentModel.BackgroundWorker bgwUpdate;
        private System.ComponentModel.BackgroundWorker bgwXmodemReceive;
        private System.ComponentModel.BackgroundWorker bgwXmodemSend;

        /// <summary>
        /// Line terminator for text this form sends itself: the startup newline and the relayed
        /// pasted date.
        /// </summary>
        private string _NewLine = "\r";
        /// <summary>
        /// A value in the application's appSettings overrides the built-in default server; this
        /// holds for the remote server below as well.
        /// </summary>
        private string _SoftwareUpdateServer = System.Configuration.ConfigurationManager.AppSettings["SoftwareUpdateServer"] ?? "http://updates.example:8082/external/update/terminal/";
        private string _RemoteServer = System.Configuration.ConfigurationManager.AppSettings["RemoteServer"] ?? "remote.example:9992";
        /// <summary>
        /// Preselected entry in the firmware-update baud rate choice.
        /// </summary>
        private SerialCommunication.BaudRates _DownloadBaudRate = SerialCommunication.BaudRates.n115200;

        /// <summary>
        /// Command-line arguments; Load looks for the exact words "install" and "pro", ignoring
        /// case.
        /// </summary>
        public string[] args { get; set; }



        // Forms constructor
        #region Forms constructor

        public frmMain(string[] args)
        {
            // Both handlers lead to HandleException; registering them before InitializeComponent
            // also covers failures while the window is being built.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.Instance.UnhandledException += new EventHandler<Eto.UnhandledExceptionEventArgs>(Instance_UnhandledException);

            // Initialize Forms
            InitializeComponent();
            Icon = Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            this.args = args;

            // Registering the code-page provider here, before Load runs Connect, lets
            // Encoding.GetEncoding(1250) there succeed on runtimes that ship only the Unicode
            // encodings.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
        #endregion



        // Event Methods
        #region Event Methods

        private void Instance_UnhandledException(object sender, Eto.UnhandledExceptionEventArgs e)
        {
            HandleException(e.ExceptionObject, e.IsTerminating);
        }

        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            HandleException(e.ExceptionObject, e.IsTerminating);
        }

        /// <summary>
        /// Tells the user first and then appends a report of the exception and all its inner
        /// exceptions to a new log file under the user directory.
        /// </summary>
        private void HandleException(object exception, bool isTerminating)
        {
            // The whole body is inside a try so that a failure while reporting, such as an
            // unwritable folder, is dropped instead of being raised again from within the handler.
            try
            {
                // The file name uses the current time down to the second, with the month first.
                string _LogPath = Path.Combine(ControlHelper.UserDirectory, "errorLog", string.Format("Log_{0}.txt", DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss")));
                string _Text = string.Format("TorsaNex has encountered an error{0}.\nA Log will be written to: {1}.\nIf the problem persists, please contact RentaTor.", isTerminating ? " and needs to close" : string.Empty, _LogPath);
                MessageBox.Show(this, _Text, "Application Error", MessageBoxButtons.OK, MessageBoxType.Error);

                // The message box is shown for any thrown object, but a log is written only when
                // the object is an Exception.
                if (exception is Exception)
                {
                    Exception _Exception = (Exception)exception;
                    System.Text.StringBuilder _StringBuilder = new System.Text.StringBuilder();
                    // Walks the InnerException chain from the outermost exception inward; each
                    // level gets a row of asterisks, its type and a Message heading even when the
                    // message is empty.
                    do
                    {
                        _StringBuilder.AppendLine("************************************************************");
                        _StringBuilder.AppendLine("Type:");
                        _StringBuilder.AppendLine(_Exception.GetType().ToString());
                        _StringBuilder.AppendLine();

                        _StringBuilder.AppendLine("Message:");
                        if (!string.IsNullOrEmpty(_Exception.Message))
                        {
                            _StringBuilder.AppendLine(_Exception.Message);
                        }
                        _StringBuilder.AppendLine();

                        if (!string.IsNullOrEmpty(_Exception.StackTrace))
                        {
                            _StringBuilder.AppendLine("Stack Trace:");
                            _StringBuilder.AppendLine(_Exception.StackTrace);
                            _StringBuilder.AppendLine();
                        }

                        _Exception = _Exception.InnerException;
                    } while (_Exception != null);

                    if (!Directory.Exists(Path.GetDirectoryName(_LogPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_LogPath));
                    }
                    // Append mode makes two errors within the same second add to one file instead
                    // of overwriting it.
                    using (StreamWriter _StreamWriter = new StreamWriter(_LogPath, true))
                    {
                        _StreamWriter.Write(_StringBuilder.ToString());
                        _StreamWriter.Flush();
                        _StreamWriter.Close();
                    }
                }
            }
            catch (Exception) { }
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Runs before ShowSettingsOnStartup is read below and before Connect reads the other
            // startup flags of txtTerminal.
            RestoreFormSettings();

            // Matches whole arguments only: "INSTALL" counts, "--install" does not.
            bool _IsAfterInstall = args.Select(_S => _S.ToLower()).Contains("install");

            // The settings dialog opens at startup when the user asked for it or right after an
            // install.
            bool _ConnectSettings = this.txtTerminal.ShowSettingsOnStartup | _IsAfterInstall;
            Connect(_ConnectSettings, _IsAfterInstall);

            bool _IsPro = args.Select(_S => _S.ToLower()).Contains("pro");
            ToggleProMode(_IsPro);

            Version _version = this.GetType().Assembly.GetName().Version;
            // A version of 2.3.0 appends "[2.3]" to the title and 2.3.5 appends "[2.3.5]"; the
            // revision number is never shown.
            this.Title = string.Format("{0} - [{1}.{2}{3}]", this.Title, _version.Major, _version.Minor, _version.Build != 0 ? "." + _version.Build : string.Empty);

            txtTerminal.CaptureError += new EventHandler<TerminalControl.CaptureErrorEventArgs>(TxtTerminal_CaptureError);

            // The delayed actions below run in order of their delay values, not in the order
            // written: toolbar at 100, newline and focus at 250, timer at 2000, send-to-back at
            // 3000.
            ControlHelper.RunCodeWithDelay(250, () =>
            {
                txtTerminal.SendCommand(_NewLine, false);
                txtTerminal.Focus();
            });

            ControlHelper.RunCodeWithDelay(3000, () =>
            {
                if (_IsAfterInstall)
                {
                    SendToBack();
                }
            });

            ControlHelper.RunCodeWithDelay(2000, () =>
            {
                // The timer is created only here, so tmrTimeCounter_Tick does not run in the first
                // seconds after load; an interval of 0.5 refreshes the connection icon and clock
                // twice a second.
                tmrTimeCounter = new UITimer();
                tmrTimeCounter.Elapsed += tmrTimeCounter_Tick;
                tmrTimeCounter.Interval = 0.5;
                tmrTimeCounter.Start();
            });

            ControlHelper.RunCodeWithDelay(100, () =>
            {
                SetToolbar();
            });
        }

        private void FrmMain_LoadComplete(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// _Serial is created in Connect during Load, so this closing step relies on Load having
        /// run; stopping the help server also ends its listener.
        /// </summary>
        private void FrmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveFormSettings();
            _Serial.Close();
            CloseHelpServer();
        }

        // File
        private void CmdQuit_Executed(object sender, EventArgs e)
        {
            Eto.Forms.Application.Instance.Quit();
        }

        // Help
        private void CmdAbout_Executed(object sender, EventArgs e)
        {
            // The {0} and {1} slots are filled from the status bar labels, so the dialog shows
            // whatever UpdateStatusBar last parsed, or "N/A".
            string _Text = "RentaTor Research Laboratories, Inc." + "\r\n" +
                "Example Technology Park" + "\r\n" +
                "100 Example Drive" + "\r\n" +
                "Example City, ST 00000  USA" + "\r\n\r\n" +
                "Tel: +1(555)555-0100" + "\r\n" +
                "Fax: +1(555)555-0199" + "\r\n\r\n" +
                "--------------------------" + "\r\n" +
                "Instrument Config: {0}" + "\r\n" +
                "Instrument S/N: {1}" + "\r\n";
            dlgAbout.Logo = Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            dlgAbout.Website = new Uri("http://www.vendor.example");
            dlgAbout.WebsiteLabel = "http://www.vendor.example";
            dlgAbout.ProgramDescription = string.Format(_Text, lblStatus_Configuration.Text, lblStatus_SerialNumber.Text);
            dlgAbout.ShowDialog(this);
        }



        // Tools
        #region Tools

        private void CmdSettings_Executed(object sender, EventArgs e)
        {
            this.txtTerminal.ShowOptions(frmTerminalControlSettings.OptionsType.Both);
            txtTerminal.Focus();
        }

        private void CmdCheckForUpdates_Executed(object sender, EventArgs e)
        {
            // _FrmAsync must be assigned before the worker starts, because the worker's progress
            // and completion handlers use it; ShowModal blocks until RunWorkerCompleted closes it.
            // "Normal" means not silent, since only "Silent" suppresses messages.
            _FrmAsync = new frmAsync("Software update", string.Empty);
            bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Check", "Normal" });
            _FrmAsync.ShowModal(this);
        }

        private async void CmdWakeup_Executed(object sender, EventArgs e)
        {
            // A remote client has no serial port of its own, because SetRemoteMode closes it on
            // connecting as a client, so the request goes to the host as text.
            if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                await _Remote.RelayMessageToHost("Wake-UP.");
            }
            else
            {
                // WakeUp_Fast runs on its own thread so the window stays responsive, and the
                // status bar is parsed again once the device has had 3 seconds to answer.
                Thread _T = new Thread(new ThreadStart(delegate ()
                {
                    this._DeviceHelper.WakeUp_Fast();
                }));
                _T.Start();

                ControlHelper.RunCodeWithDelay(3000, UpdateStatusBar);
            }
        }

        private async void CmdClear_Executed(object sender, EventArgs e)
        {
            if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                await _Remote.RelayMessageToHost("Clear-Text.");
            }
            else
            {
                txtTerminal.Text = string.Empty;
                ControlHelper.RunCodeWithDelay(3000, UpdateStatusBar);
            }
        }

        private void CmdCopy_Executed(object sender, EventArgs e)
        {
            // Copies the selection, or the whole terminal text when nothing is selected.
            Eto.Forms.Clipboard.Instance.Text = txtTerminal.SelectedText.Length > 0 ? txtTerminal.SelectedText : txtTerminal.Text;
        }

        private void CmdPaste_Executed(object sender, EventArgs e)
        {
            if (Eto.Forms.Clipboard.Instance.ContainsText)
            {
                // Without a client connection the text goes to the device; as a client it is only
                // printed locally and nothing reaches the host.
                if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                {
                    txtTerminal.SendCommand(Eto.Forms.Clipboard.Instance.Text, false);
                }
                else
                {
                    txtTerminal.PrintMessage(Eto.Forms.Clipboard.Instance.Text);
                }
            }
        }

        private void CmdPasteDate_Executed(object sender, EventArgs e)
        {
            LaunchPasteDate();
        }

        private void CmdFirmwareUpdate_Executed(object sender, EventArgs e)
        {
            StartUpdate();
        }

        private void CmdStartCapture_Executed(object sender, EventArgs e)
        {
            bool _Exit = false;
            bool _ExistingFile = false;
            FileDialog _FileDialog = null;

            // Value 0x1 appends to an existing file and 0x2 starts a new one; a null result means
            // the dialog was dismissed and nothing happens.
            List<object> _Items = frmChoices.ShowForm(this, new frmChoices.Options()
            {
                Title = "Save Capture File",
                Header = "Please choose one of the following options:",
                Multiple = false,
                ChoiceItems = new List<frmChoices.Options.Items>()
                {
                        new frmChoices.Options.Items() { Value = 0x1, Selected = true, Description = "Append capture to the end of an existing file." },
                        new frmChoices.Options.Items() { Value = 0x2, Selected = false, Description = "Save capture to a new file." }
                }
            },
            false, 300);

            if (_Items == null)
            {
                _Exit = true;
            }
            else if (Convert.ToInt32(_Items[0]) == 0x1)
            {
                // Appending uses an open dialog, which needs an existing file; a new file uses a
                // save dialog.
                _FileDialog = new OpenFileDialog();
                _ExistingFile = true;
            }
            else if (Convert.ToInt32(_Items[0]) == 0x2)
            {
                _FileDialog = new SaveFileDialog();
            }

            if (!_Exit)
            {
                _FileDialog.Filters.Add(new FileFilter("Text Files", ".txt"));

                if (_FileDialog.ShowDialog(this) == DialogResult.Ok)
                {
                    // A path such as \\host\share\log.txt parses as a UNC URI and counts as a
                    // network path; mapped drive letters are caught by the drive type test below
                    // instead.
                    bool _NetPath = Uri.TryCreate(_FileDialog.FileName, UriKind.Absolute, out Uri _Uri) && _Uri.IsUnc;
                    if (txtTerminal.ShowCaptureFolderTypeWarning)
                    {
                        // The || keeps DriveInfo, which does not accept UNC roots, from being
                        // built for network paths; any drive type other than Fixed also triggers
                        // the warning.
                        if (_NetPath || new DriveInfo(Path.GetPathRoot(_FileDialog.FileName)).DriveType != DriveType.Fixed)
                        {
                            List<object> _ItemsQuestion = frmChoices.ShowForm(this, new frmChoices.Options()
                            {
                                Title = "File Location Warning",
                                Header = "The selected path apperas to be a network or removable drive.\nData loss may occur if the path becomes unavailable.\nPlease choose one of the following options:",
                                Multiple = false,
                                ChoiceItems = new List<frmChoices.Options.Items>()
                                {
                                        new frmChoices.Options.Items() { Value = 0x1, Selected = true, Description = "Cancel and select a different path." },
                                        new frmChoices.Options.Items() { Value = 0x2, Selected = false, Description = "Continue with file capture. Not recommended." }
                                }
                            },
                            true, 380);

                            // Dismissing the warning and choosing 0x1 both cancel; only 0x2
                            // continues with the capture.
                            if (_ItemsQuestion == null)
                            {
                                _Exit = true;
                            }
                            else if (Convert.ToInt32(_ItemsQuestion[0]) == 0x1)
                            {
                                _Exit = true;
                            }
                        }
                    }

                    if (!_Exit)
                    {
                        // A file already being captured is refused; for a new file any existing
                        // copy is deleted first so the capture starts empty, while appending
                        // leaves it in place.
                        if (!txtTerminal.ActiveCaptures.Contains(_FileDialog.FileName))
                        {
                            if (!_ExistingFile && File.Exists(_FileDialog.FileName))
                            {
                                File.Delete(_FileDialog.FileName);
                            }

                            txtTerminal.StartCapture(_FileDialog.FileName);
                            // Only one capture at a time can be started from here: Start is
                            // disabled and Stop enabled until the capture ends.
                            cmdStartCapture.Enabled = false;
                            cmdEndCapture.Enabled = true;
                            this.lblStatus_Capture.Text = "Capture ON";
                            this.lblStatus_Capture.BackgroundColor = Colors.Yellow;
                            this.lblStatus_Capture.ToolTip = string.Format("{0}", _FileDialog.FileName);
                        }
                        else
                        {
                            MessageBox.Show(this, "The selected file is in use by an active capture", "Active Capture", MessageBoxType.Information);
                        }
                    }
                }
            }
        }

        private void CmdEndCapture_Executed(object sender, EventArgs e)
        {
            // Stops the first active capture, which is the only one the Start and Stop toggling
            // allows.
            txtTerminal.StopCapture(txtTerminal.ActiveCaptures[0]);
            cmdStartCapture.Enabled = true;
            cmdEndCapture.Enabled = false;
            this.lblStatus_Capture.Text = "Capture OFF";
            this.lblStatus_Capture.BackgroundColor = SystemColors.Control;
            this.lblStatus_Capture.ToolTip = string.Empty;
        }

        private void CmdOpenCapture_Executed(object sender, EventArgs e)
        {
            // SaveCaptures runs before the newest session capture is opened, and UseShellExecute
            // opens it with the system's default program for the file.
            if (txtTerminal.SessionCaptures.Length > 0)
            {
                txtTerminal.SaveCaptures();
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = new System.Diagnostics.ProcessStartInfo(txtTerminal.SessionCaptures[txtTerminal.SessionCaptures.Length - 1]) { UseShellExecute = true };
                p.Start();
            }
            else
            {
                MessageBox.Show(this, "There is no active capture to open", "Open Capture", MessageBoxType.Information);
            }
        }

        private void CmdRemoteAccess_Executed(object sender, EventArgs e)
        {
            frmRemote.ShowForm(this, _Remote);
        }

        private void CmdXmodemSend_Executed(object sender, EventArgs e)
        {
            OpenFileDialog _OpenFileDialog = new OpenFileDialog();
            if (_OpenFileDialog.ShowDialog(this) == DialogResult.Ok)
            {
                _FrmAsync = new frmAsync("Xmodem Send", string.Empty);
                // Cancel on the progress window is wired to DeviceHelper.CancelEvent; each
                // transfer creates a new frmAsync, so the handler is attached to that instance
                // only.
                _FrmAsync.Cancel += delegate (object _s, EventArgs _e) { _DeviceHelper.CancelEvent(); };
                // The worker reads the file path from index 0 of this array.
                bgwXmodemSend.RunWorkerAsync(new object[] { _OpenFileDialog.FileName });
                _FrmAsync.ShowModal(this);
            }
        }

        private void CmdXmodemReceive_Executed(object sender, EventArgs e)
        {
            SaveFileDialog _SaveFileDialog = new SaveFileDialog();
            if (_SaveFileDialog.ShowDialog(this) == DialogResult.Ok)
            {
                _FrmAsync = new frmAsync("Xmodem Receive", string.Empty);
                _FrmAsync.Cancel += delegate (object _s, EventArgs _e) { _DeviceHelper.CancelEvent(); };
                bgwXmodemReceive.RunWorkerAsync(new object[] { _SaveFileDialog.FileName });
                _FrmAsync.ShowModal(this);
            }
        }

        private void CmdHelp_Executed(object sender, EventArgs e)
        {
            // The server starts on the first request; if no help file is found it stays null and
            // nothing opens after the message CloseHelpServer shows.
            if (_HelpServer == null)
            {
                CloseHelpServer(true);
            }

            if (_HelpServer != null)
            {
                string _Url = string.Format("http://localhost:{0}/TorsaNex.html", _HelpServer.Port);
                try
                {
                    // The built-in help window is tried first; if it throws, the same URL is
                    // handed to the shell to open in the default browser.
                    frmHelp.ShowForm(_Url);
                }
                catch (Exception)
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(_Url) { UseShellExecute = true };
                    p.Start();
                }
            }
        }

        private void ImgStatus_LogFolder_Click(object sender, EventArgs e)
        {
            // SaveLog runs first so the folder holds the log as it is now; the log file button
            // below does the same before opening the file.
            txtTerminal.SaveLog();
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(txtTerminal.LogFilePath)) { UseShellExecute = true };
            p.Start();
            txtTerminal.Focus();
        }

        private void ImgStatus_LogFile_Click(object sender, EventArgs e)
        {
            txtTerminal.SaveLog();
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(txtTerminal.LogFilePath) { UseShellExecute = true };
            p.Start();
            txtTerminal.Focus();
        }

        private void ImgLogo_Click(object sender, EventArgs e)
        {
            txtTerminal.SaveLog();
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(new Uri("http://vendor.example").ToString()) { UseShellExecute = true };
            p.Start();
            txtTerminal.Focus();
        }
        #endregion
        #endregion



        // Background Workers
        #region Background Workers

        private void BgwSoftwareUpdate_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // One worker serves three stages chosen by argument[0], "Check", "Download" and
            // "Prepare"; each result repeats the stage name at index 0 so RunWorkerCompleted can
            // start the next stage. This runs off the UI thread and touches no controls.
            if (string.Compare((string)((object[])e.Argument)[0], "Check") == 0)
            {
                // Only "Silent" (any case) suppresses the progress text here and the "no update"
                // and error messages later.
                bool _Silent = (string.Compare((string)((object[])e.Argument)[1], "Silent", true) == 0);
                if (!_Silent) { bgwSoftwareUpdate.ReportProgress(1, new object[] { "Check", "Checking for update" }); }

                bool _Success = true;
                string _Content = null;
                string _OSType;

                // The platform picks a suffix for the index file name; an unknown platform uses
                // none.
                switch (ControlHelper.GetPlatform())
                {
                    case ControlHelper.Platform.Mac:
                        _OSType = "_MAC";
                        break;
                    case ControlHelper.Platform.Windows:
                        _OSType = "_WIN";
                        break;
                    case ControlHelper.Platform.Linux:
                        _OSType = "_LIN";
                        break;
                    default:
                        _OSType = string.Empty;
                        break;
                }

                System.Net.WebRequest _WebRequest;
                // A fresh GUID in the query makes every URL unique, so together with the no-cache
                // policy and headers no cache can return an old index.
                _WebRequest = System.Net.WebRequest.Create(_SoftwareUpdateServer + string.Format("TorsaNexinal_Index{0}.txt?NoCache={1}", _OSType, Guid.NewGuid().ToString("N")));
                _WebRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                _WebRequest.Headers.Add("pragma", "no-cache");
                _WebRequest.Headers.Add("cache-control", "no-cache");
                try
                {
                    using (System.Net.WebResponse _WebResponse = _WebRequest.GetResponse())
                    {
                        using (Stream _Stream = _WebResponse.GetResponseStream())
                        {
                            // Read to its end: the index may come in pieces, or with no length.
                            MemoryStream _ByteData = new MemoryStream();
                            _Stream.CopyTo(_ByteData);
                            _Stream.Flush();
                            _Content = System.Text.Encoding.ASCII.GetString(_ByteData.ToArray());
                        }
                        _WebResponse.Close();
                    }
                    _WebRequest.Abort();
                }
                catch (System.Net.WebException) { _Success = false; }

                if (_Success)
                {
                    // The index's first non-empty line holds the update file name and its MD5,
                    // separated by spaces; for "a_b_c_2.4.1.zip" the name without extension splits
                    // on "_" into a, b, c and 2.4.1, giving version "2.4.1" at index 3.
                    string[] _Lines = _Content.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string[] _Info = _Lines[0].Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string[] _Update = Path.GetFileNameWithoutExtension(_Info[0]).Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // RunWorkerCompleted reads success, silent, version, file name and MD5 from
                    // indexes 1, 2, 3, 5 and 6.
                    e.Result = new object[] { "Check", _Success, _Silent, _Update[3], _Update[1], _Info[0], _Info[1].Trim() };
                }
                else
                {
                    e.Result = new object[] { "Check", _Success, _Silent };
                }
            }
            else if (string.Compare((string)((object[])e.Argument)[0], "Download") == 0)
            {
                // Sizes of -1 tell ProgressChanged to show indeterminate "Downloading update..."
                // text before real progress arrives.
                bgwSoftwareUpdate.ReportProgress(1, new object[] { "Download", (long)-1, (long)-1 });
                bool _Success = true;
                // RunWorkerCompleted passes the remote version here, so the download lands in a
                // folder named after it, such as Updates/2.4.1/Release.upd under the user
                // directory.
                string _FileName = (string)((object[])e.Argument)[1];
                string _RemoteFileName = (string)((object[])e.Argument)[2];
                string _FileMD5 = (string)((object[])e.Argument)[3];

                string _FileUrl = _SoftwareUpdateServer + string.Format("{0}?NoCache={1}", _RemoteFileName, Guid.NewGuid().ToString("N"));
                System.Net.WebClient _WebClient = new System.Net.WebClient();
                bool _DownloadDone = false;
                // The timeout counts from _Elapsed, which the progress handler resets each time it
                // reports, so the wait ends 60 seconds after the last reported progress rather
                // than 60 seconds after the start.
                int _DownloadTimeout = 60000;
                DateTime _Elapsed = DateTime.Now;
                _WebClient.DownloadProgressChanged += delegate (object _s, System.Net.DownloadProgressChangedEventArgs _e)
                {
                    if (!_DownloadDone)
                    {
                        // Progress is passed on at most once a second, which keeps the UI thread
                        // from being flooded by WebClient events.
                        if (DateTime.Now.Subtract(_Elapsed).TotalMilliseconds > 1000)
                        {
                            bgwSoftwareUpdate.ReportProgress(1, new object[] { "Download", _e.BytesReceived, _e.TotalBytesToReceive });
                            _Elapsed = DateTime.Now;
                        }
                    }
                };
                _WebClient.DownloadFileCompleted += delegate (object _s, System.ComponentModel.AsyncCompletedEventArgs _e)
                {
                    _DownloadDone = true;
                    if (_e.Error != null) { _Success = false; }
                };
                string _FilePath = null;
                try
                {
                    string _UpdateDirectory = Path.Combine(ControlHelper.UserDirectory, "Updates", _FileName);
                    if (Directory.Exists(_UpdateDirectory))
                    {
                        // An older download of the same version is removed, so the folder holds
                        // only this download before extraction.
                        Directory.Delete(_UpdateDirectory, true);
                    }
                    Thread.Sleep(1000);
                    Directory.CreateDirectory(_UpdateDirectory);

                    _FilePath = Path.Combine(_UpdateDirectory, "Release.upd");
                    // DownloadFileAsync returns at once; completion is noticed by polling
                    // _DownloadDone every 200 ms in the loop below.
                    _WebClient.DownloadFileAsync(new Uri(_FileUrl), _FilePath);
                }
                catch (System.Net.WebException)
                {
                    _DownloadDone = true;
                    _Success = false;
                }
                while (!_DownloadDone && DateTime.Now.Subtract(_Elapsed).TotalMilliseconds < _DownloadTimeout) { Thread.Sleep(200); }
                // A download that stalled is stopped and fails.
                if (!_DownloadDone)
                {
                    _WebClient.CancelAsync();
                    _Success = false;
                }
                _WebClient.Dispose();

                // A null path here means the download never started; RunWorkerCompleted treats
                // that as a failed download.
                e.Result = new object[] { "Download", _Success, _FilePath, _FileMD5 };
            }
            else if (string.Compare((string)((object[])e.Argument)[0], "Prepare") == 0)
            {
                bool _Success = true;
                bgwSoftwareUpdate.ReportProgress(1, new object[] { "Prepare", "Verifying download" });
                string _FilePath = (string)((object[])e.Argument)[1];
                string _FileMD5 = (string)((object[])e.Argument)[2];

                string _ExtractFolder = null;
                // Extraction happens only when the downloaded file's MD5 matches the value from
                // the index; a mismatch goes straight to a failed result.
                _Success = DataConversion.VerifyMD5(_FilePath, _FileMD5);

                if (_Success)
                {
                    bgwSoftwareUpdate.ReportProgress(1, new object[] { "Prepare", "Extracting Update" });
                    try
                    {
                        _ExtractFolder = Path.GetDirectoryName(_FilePath);
                        // The package is unpacked next to Release.upd and the archive is then
                        // deleted; any exception in these steps marks the stage as failed.
                        ZipFile.ExtractToDirectory(_FilePath, _ExtractFolder);
                        Thread.Sleep(1000);
                        File.Delete(_FilePath);
                    }
                    catch (Exception)
                    {
                        _Success = false;
                    }
                }

                // The folder is null when verification failed, and RunWorkerCompleted checks it
                // before offering to install.
                e.Result = new object[] { "Prepare", _Success, _ExtractFolder };
            }
        }

        private void BgwSoftwareUpdate_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            string _State = (string)((object[])e.UserState)[0];
            // Each report starts as indeterminate with Cancel disabled; only real download
            // progress switches to a percentage bar with Cancel enabled.
            _FrmAsync.AutoProgress = true;
            _FrmAsync.AllowCancel = false;
            if (string.Compare(_State, "Check") == 0)
            {
                string _Text = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Text;
            }
            else if (string.Compare(_State, "Download") == 0)
            {
                long _TransferedBytes = (long)((object[])e.UserState)[1];
                long _TotalBytes = (long)((object[])e.UserState)[2];
                if (_TransferedBytes == -1)
                {
                    _FrmAsync.Description = "Downloading update...";
                }
                else
                {
                    _FrmAsync.AutoProgress = false;
                    _FrmAsync.AllowCancel = true;
                    // The percentage is floored, so 1,500,000 of 6,000,000 bytes gives 25, shown
                    // as "25.0%" because the integer still passes through the {2:0.0} format.
                    int _Percent = Convert.ToInt32(Math.Floor((double)_TransferedBytes / _TotalBytes * 100));
                    _FrmAsync.Description = string.Format("Downloading {0} of {1}. [{2:0.0}%]",
                        DataConversion.GetLengthString(_TransferedBytes),
                        DataConversion.GetLengthString(_TotalBytes),
                        _Percent);
                    _FrmAsync.Progress = _Percent;
                }
            }
            else if (string.Compare(_State, "Prepare") == 0)
            {
                string _Text = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Text;
            }
        }

        private void BgwSoftwareUpdate_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string _State = (string)((object[])e.Result)[0];
            // The progress window closes first; a following stage restarts this same worker, which
            // is possible because the worker is no longer busy when this event is raised.
            if (_FrmAsync != null) { _FrmAsync.Close(); }
            if (string.Compare(_State, "Check") == 0)
            {
                bool _Success = (bool)((object[])e.Result)[1];
                bool _Silent = (bool)((object[])e.Result)[2];
                if (_Success)
                {
                    string _RemoteVersion = (string)((object[])e.Result)[3];
                    string _RemoteFileName = (string)((object[])e.Result)[5];
                    string _FileMD5 = (string)((object[])e.Result)[6];

                    Version _CurrentVersion = this.GetType().Assembly.GetName().Version;
                    Version _RemoteNewVersion = new Version(_RemoteVersion);
                    if (_RemoteNewVersion.CompareTo(_CurrentVersion) > 0)
                    {
                        string _Text = string.Format("Update found.\nInstalled version: {0}.\nLatest version: {1}.\n\nContinue with update?",
                            _CurrentVersion,
                            _RemoteNewVersion);
                        DialogResult _Result = MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.YesNo, MessageBoxType.Question);
                        if (_Result == DialogResult.Yes)
                        {
                            _FrmAsync = new frmAsync("Software update", string.Empty);
                            // Next stage arguments: the version, which names the download folder,
                            // then the remote file name and the MD5 for verification.
                            bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Download", _RemoteVersion, _RemoteFileName, _FileMD5 });
                            _FrmAsync.ShowModal(this);
                        }
                    }
                    else
                    {
                        if (!_Silent)
                        {
                            string _Text = string.Format("There are no updates available.\nInstalled version: {0}.",
                                _CurrentVersion);
                            MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
                        }
                    }
                }
                else
                {
                    if (!_Silent)
                    {
                        string _Text = "Unable to check for updates.\nInternet access may be unavailable.";
                        MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
                    }
                }
            }
            else if (string.Compare(_State, "Download") == 0)
            {
                if ((bool)((object[])e.Result)[1])
                {
                    string _FilePath = (string)((object[])e.Result)[2];
                    string _FileMD5 = (string)((object[])e.Result)[3];
                    // A successful result without a path is still reported as a failed download.
                    if (!string.IsNullOrEmpty(_FilePath))
                    {
                        _FrmAsync = new frmAsync("Software update", string.Empty);
                        bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Prepare", _FilePath, _FileMD5 });
                        _FrmAsync.ShowModal(this);
                    }
                    else
                    {
                        string _Text = "Unable to download update.\nInternet access may be unavailable.";
                        MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
                    }
                }
                else
                {
                    string _Text = "Unable to download update.\nInternet access may be unavailable.";
                    MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
                }
            }
            else if (string.Compare(_State, "Prepare") == 0)
            {
                if ((bool)((object[])e.Result)[1])
                {
                    string _UpdateFolder = (string)((object[])e.Result)[2];
                    if (!string.IsNullOrEmpty(_UpdateFolder))
                    {
                        string _Text = "New version downloaded and verified.\nTorsaNex needs to shut down to start the update.\nContinue?";
                        DialogResult _Result = MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.YesNo, MessageBoxType.Question);
                        if (_Result == DialogResult.Yes)
                        {
                            string _UpdateExtension;
                            // The installer is looked up as the product name plus .msi on Windows
                            // and .dmg on Mac, with no extension on other platforms.
                            switch (ControlHelper.GetPlatform())
                            {
                                case ControlHelper.Platform.Mac:
                                    _UpdateExtension = ".dmg";
                                    break;
                                case ControlHelper.Platform.Windows:
                                    _UpdateExtension = ".msi";
                                    break;
                                default:
                                    _UpdateExtension = string.Empty;
                                    break;
                            }

                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            p.StartInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(_UpdateFolder, "TorsaNex" + _UpdateExtension)) { UseShellExecute = true };
                            // The installer is launched through the shell, and after a short pause
                            // the window closes, which saves settings, closes the serial port and
                            // stops the help server, before the application quits.
                            p.Start();

                            Thread.Sleep(250);
                            this.Close();
                            Application.Instance.Quit();
                        }
                    }
                }
                else
                {
                    string _Text = "Unable to verify and extract update package.\nThe downloaded file may have been corrupted";
                    MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
                }
            }
            else
            {
                string _Text = "Unable to verify and extract update package.\nThe downloaded file may have been corrupted";
                MessageBox.Show(this, _Text, "Software update", MessageBoxButtons.OK, MessageBoxType.Information);
            }
        }



        /// <summary>
        /// Firmware upload. Arguments are [0] admin password, [1] file path and [2] baud rate; the
        /// local _AdminPassword hides the field of the same name.
        /// </summary>
        private void BgwUpdate_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string _AdminPassword = (string)((object[])e.Argument)[0];
            string _FilePath = (string)((object[])e.Argument)[1];
            SerialCommunication.BaudRates _BaudRate = (SerialCommunication.BaudRates)((object[])e.Argument)[2];
            bool _Success = true;
            bool _IsInPicoDos = false;


            // A ".app" file is never treated as MMP; otherwise MMP applies when either the
            // configuration label or the file name contains "MMP" in any case, and ".ahx" selects
            // the TT8 upload.
            bool _IsApp = string.Compare(Path.GetExtension(_FilePath), ".app", true) == 0;
            // The label is read through Application.Instance.Invoke because this worker thread may
            // not touch controls directly.
            bool _MMPUpdate = Application.Instance.Invoke(() => this.lblStatus_Configuration.Text).ToUpper().Contains("MMP");
            bool _AHXUpdate = string.Compare(Path.GetExtension(_FilePath), ".ahx", true) == 0;
            if (!_MMPUpdate)
            {
                _MMPUpdate = Path.GetFileName(_FilePath).ToUpper().Contains("MMP");
            }
            if (_IsApp) { _MMPUpdate = false; }


            bgwUpdate.ReportProgress(1, new object[] { false, "Preparing update." });
            _DeviceHelper.WakeUp(3);

            // _IsInPicoDos is set even when entering fails and is cleared only after a successful
            // upload, so RunWorkerCompleted shows its password message for a failure in either of
            // these two steps.
            if (_Success)
            {
                _Success = _DeviceHelper.EnterPicoDos(_AdminPassword, false);
                _IsInPicoDos = true;
            }

            // A transfer error reported by DeviceHelper marks the whole update as failed; anything
            // else is passed on as progress. The handler is detached right after the upload so it
            // never reports for a later job.
            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = delegate (object _s, DeviceHelper.DataTransferEventArgs _e)
            {
                if (_e.Error)
                {
                    _Success = false;
                }
                else
                {
                    bgwUpdate.ReportProgress(1, new object[] { true, _e });
                }
            };
            _DeviceHelper.UploadProgress += _Progress;

            if (_Success)
            {
                if (_AHXUpdate)
                {
                    _Success = _DeviceHelper.UploadProgram_TT8(_FilePath, _BaudRate);
                }
                else
                {
                    _Success = _DeviceHelper.UploadProgram_CF2(_FilePath, _BaudRate);
                }
            }
            _DeviceHelper.UploadProgress -= _Progress;

            if (_Success) { _IsInPicoDos = false; }
            // After a successful MMP upload the device gets a further save step, with 30000 passed
            // to SendS.
            if (_MMPUpdate)
            {
                if (_Success)
                {
                    bgwUpdate.ReportProgress(1, new object[] { false, "Formatting and saving..." });
                    _Success = _DeviceHelper.SendS(DeviceHelper.States.Pico, 30000);
                }
            }

            // Result layout: success, still in PicoDos, app, MMP, AHX; RunWorkerCompleted reads
            // them back by position.
            e.Result = new object[] { _Success, _IsInPicoDos, _IsApp, _MMPUpdate, _AHXUpdate };
        }

        private void BgwUpdate_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // true at index 0 means index 1 holds transfer data, shown as a bar that can be
            // cancelled; false means index 1 is plain text shown with an indeterminate bar.
            bool _Transfer = (bool)((object[])e.UserState)[0];
            _FrmAsync.AutoProgress = !_Transfer;
            _FrmAsync.AllowCancel = _Transfer;
            if (_Transfer)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];
                _FrmAsync.Description = string.Format("{0} of {1}. [{2:0}%]", _Args.TransferedBytesString, _Args.TotalBytesString, _Args.PercentComplete);
                _FrmAsync.Progress = Convert.ToInt32(Math.Floor(_Args.PercentComplete));
            }
            else
            {
                string _Text = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Text;
            }
        }

        private void BgwUpdate_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            bool _Success = (bool)((object[])e.Result)[0];
            bool _IsInPicoDos = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null) { _FrmAsync.Close(); }
            // The status bar is parsed again about 2.25 seconds later, after the nested 250 and
            // 2000 delays.
            ControlHelper.RunCodeWithDelay(250, () =>
            {
                ControlHelper.RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });
            });

            if (_Success)
            {
                bool _IsApp = (bool)((object[])e.Result)[2];
                bool _MMPUpdate = (bool)((object[])e.Result)[3];
                bool _AHXUpdate = (bool)((object[])e.Result)[4];
                // A plain update is one that is none of AHX, app or MMP.
                bool _PlainUpdate = !_AHXUpdate && !_IsApp && !_MMPUpdate;

                string _Message;
                if (_IsApp)
                {
                    _Message = "Update complete. The system will now restart.";
                }
                else if (_MMPUpdate)
                {
                    _Message = "Update complete. The system will now restart.\nPlease remember to type Ctrl+C during the\nauto-deployment count down.";
                }
                else if (_AHXUpdate)
                {
                    _Message = "Update complete. The system will now restart.";
                }
                else if (_PlainUpdate)
                {
                    _Message = "Update complete.";
                }
                else
                {
                    _Message = string.Empty;
                }

                MessageBox.Show(this, _Message, "Firmware Update", MessageBoxButtons.OK, MessageBoxType.Information);

                // App and plain updates are followed by SendG and MMP updates by SendAutoExec; an
                // AHX update gets no further command.
                if (_IsApp || _PlainUpdate)
                {
                    _DeviceHelper.SendG();
                }
                else if (_MMPUpdate)
                {
                    _DeviceHelper.SendAutoExec();
                }
            }
            else if (_IsInPicoDos)
            {
                string _Message = "Unable to start update.\nPlease check the administrator password.";
                MessageBox.Show(this, _Message, "Update incomplete", MessageBoxButtons.OK, MessageBoxType.Warning);
            }
            ControlHelper.RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });
        }



        private void BgwXmodemReceive_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string _FilePath = (string)((object[])e.Argument)[0];
            bool _Success = true;
            bool _Canceled = false;
            bgwXmodemReceive.ReportProgress(1, new object[] { false, "Initializing..." });

            // An error from DeviceHelper is recorded as a cancellation, and RunWorkerCompleted
            // then reports "canceled" instead of a failure.
            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = delegate (object _s, DeviceHelper.DataTransferEventArgs _e)
            {
                if (_e.Error)
                {
                    _Canceled = true;
                }
                else
                {
                    bgwXmodemReceive.ReportProgress(1, new object[] { true, _e });
                }
            };
            _DeviceHelper.XModemPacketReceived += _Progress;
            // Blocks until the receive ends; the packet handler is removed right afterwards so it
            // does not fire for later transfers.
            _Success = _DeviceHelper.DownloadXmodemFile(_FilePath);
            _DeviceHelper.XModemPacketReceived -= _Progress;

            bgwXmodemReceive.ReportProgress(1, new object[] { false, "Finalizing..." });

            e.Result = new object[] { _Success, _Canceled };
        }

        private void BgwXmodemReceive_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            bool _Transfer = (bool)((object[])e.UserState)[0];
            _FrmAsync.AllowCancel = true;
            if (_Transfer)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];
                _FrmAsync.Description = string.Format("Received: {0}", _Args.TransferedBytesString);
            }
            else
            {
                string _Text = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Text;
            }
        }

        private void BgwXmodemReceive_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            bool _Success = (bool)((object[])e.Result)[0];
            bool _Canceled = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null) { _FrmAsync.Close(); }
            // Cancellation is checked before success, so a transfer with an error event never
            // shows the failure message.
            if (_Canceled)
            {
                MessageBox.Show(this, "Xmodem transfer canceled.", "Info", MessageBoxButtons.OK, MessageBoxType.Information);
            }
            else
            {
                if (_Success)
                {
                    // After a successful receive an empty SendCommand goes to the terminal.
                    txtTerminal.SendCommand("", true);
                }
                else
                {
                    MessageBox.Show(this, "Unable to complete Xmodem transfer", "Error", MessageBoxButtons.OK, MessageBoxType.Error);
                }
            }
            ControlHelper.RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });
        }



        private void BgwXmodemSend_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string _FilePath = (string)((object[])e.Argument)[0];
            bool _Success = true;
            bool _Canceled = false;
            bgwXmodemSend.ReportProgress(1, new object[] { false, "Initializing..." });

            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = delegate (object _s, DeviceHelper.DataTransferEventArgs _e)
            {
                if (_e.Error)
                {
                    _Canceled = true;
                }
                else
                {
                    bgwXmodemSend.ReportProgress(1, new object[] { true, _e });
                }
            };
            _DeviceHelper.XModemPacketSent += _Progress;

            _Success = _DeviceHelper.UploadXmodemFile(_FilePath);
            _DeviceHelper.XModemPacketSent -= _Progress;

            e.Result = new object[] { _Success, _Canceled };
        }

        private void BgwXmodemSend_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            bool _Transfer = (bool)((object[])e.UserState)[0];
            _FrmAsync.AllowCancel = true;
            _FrmAsync.AutoProgress = !_Transfer;
            if (_Transfer)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];
                // At 100 percent the send is waiting for the end of the transfer, so the bar goes
                // back to indeterminate with "Finalizing...".
                if (_Args.PercentComplete >= 100)
                {
                    _FrmAsync.Description = "Finalizing...";
                    _FrmAsync.AutoProgress = true;
                }
                else
                {
                    _FrmAsync.Description = string.Format("{0} of {1}. [{2:0.0}%]", _Args.TransferedBytesString, _Args.TotalBytesString, _Args.PercentComplete);
                    _FrmAsync.Progress = Convert.ToInt32(Math.Floor(_Args.PercentComplete));
                }
            }
            else
            {
                string _Text = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Text;
            }
        }

        private void BgwXmodemSend_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            bool _Success = (bool)((object[])e.Result)[0];
            bool _Canceled = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null) { _FrmAsync.Close(); }
            if (_Canceled)
            {
                MessageBox.Show(this, "Xmodem transfer canceled.", "Info", MessageBoxButtons.OK, MessageBoxType.Information);
            }
            else
            {
                if (!_Success)
                {
                    MessageBox.Show(this, "Unable to complete Xmodem transfer", "Error", MessageBoxButtons.OK, MessageBoxType.Error);
                }
            }
            ControlHelper.RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });
        }
        #endregion



        // General Methods
        #region General Methods

        private void CheckPortConnection()
        {
            // Warns only when a port object exists but failed to open, which the message puts down
            // to another program holding the port.
            if (_Serial != null && !_Serial.IsOpen)
            {
                MessageBox.Show(this, "The selected COM port is busy.\nIt may be in use by another program", "Serial communication error", MessageBoxButtons.OK, MessageBoxType.Warning);
            }
        }

        private async void txtTerminal_MessagePrinted(object sender, TerminalControl.MessagePrintedEventArgs e)
        {
            // The condition amounts to being a host: every message the terminal prints is
            // broadcast to the connected clients.
            if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client &&
                _Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
            {
                await _Remote.BroadcastMessage(e.Message);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A client prints what the host's terminal showed, a host sends client input to the
        /// device, and a disconnected instance ignores the message.
        /// </summary>
        private void Remote_MessageReceived(object sender, RemoteHandler.RemoteEventArgs e)
        {
            if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                txtTerminal.PrintMessage(e.Message);
            }
            else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
            {
                txtTerminal.SendCommand(e.Message, false);
            }
        }

        private void Remote_StatusChanged(object sender, RemoteHandler.StatusEventArgs e)
        {
            // Status events can come from RemoteHandler's own threads, so all handling is
            // marshalled onto the UI thread.
            Application.Instance.Invoke(new Action(() =>
            {
                if (e.Message == RemoteHandler.StatusEventArgs.Messages.ConnectedAsHost)
                {
                    cmdRemoteAccess.ToolBarText = "Host. No Client.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ConnectedAsClient)
                {
                    cmdRemoteAccess.ToolBarText = "Client.";
                    // Becoming a client disables settings and firmware update and closes the local
                    // port; HostDisconnected and CloseClient undo this.
                    SetRemoteMode(false);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingHost)
                {
                    cmdRemoteAccess.ToolBarText = "Host Error.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingClient)
                {
                    cmdRemoteAccess.ToolBarText = "Client Error.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ClientConnected)
                {
                    _RemoteClientCount++;
                    // One client gives "Host. 1 Client." and two give "Host. 2 Clients."
                    cmdRemoteAccess.ToolBarText = string.Format("Host. {0} Client{1}.", _RemoteClientCount, _RemoteClientCount == 1 ? string.Empty : "s");
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostDisconnected)
                {
                    cmdRemoteAccess.ToolBarText = string.Empty;
                    SetRemoteMode(true);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ClientDisconnected)
                {
                    _RemoteClientCount--;
                    // Falling back to zero gives "Host. No Client."; the plural appears only above
                    // one.
                    cmdRemoteAccess.ToolBarText = string.Format("Host. {0} Client{1}.", _RemoteClientCount == 0 ? "No" : _RemoteClientCount.ToString(), _RemoteClientCount > 1 ? "s" : string.Empty);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.CloseHost)
                {
                    _RemoteClientCount = 0;
                    cmdRemoteAccess.ToolBarText = string.Empty;
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.CloseClient)
                {
                    cmdRemoteAccess.ToolBarText = string.Empty;
                    SetRemoteMode(true);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.UpdateStatus)
                {

                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostUnavailable)
                {

                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.WakeUp)
                {
                    _DeviceHelper.WakeUp_Fast();
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.Clear)
                {
                    txtTerminal.Text = string.Empty;
                }

                // Whatever the event, the status bar is parsed again 2 seconds later.
                ControlHelper.RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });
            }));
        }

        private void TxtTerminal_CaptureError(object sender, TerminalControl.CaptureErrorEventArgs e)
        {
            // The tooltip follows the replacement file, so the status bar shows where the capture
            // continues.
            this.lblStatus_Capture.ToolTip = string.Format("{0}", e.RestoredPath);
            string _Message = string.Format("The path to capture file: \"{0}\" is unavailable. A new capture file was automatically created with the entire session content and saved to: \"{1}\"", e.OriginalPath, e.RestoredPath);
            MessageBox.Show(this, _Message, "Capture File Error", MessageBoxButtons.OK, MessageBoxType.Warning);
        }

        /// <summary>
        /// State false disables settings and firmware update and closes the port if open; true
        /// enables them and opens the port again.
        /// </summary>
        private void SetRemoteMode(bool State)
        {
            Application.Instance.Invoke(new Action(() =>
            {
                cmdSettings.Enabled = State;
                cmdFirmwareUpdate.Enabled = State;
                if (!State)
                {
                    if (_Serial.IsOpen)
                    {
                        _Serial.Close();
                    }
                }
                else
                {
                    _Serial.Open();
                }
            }));
        }

        private void tmrTimeCounter_Tick(object sender, EventArgs e)
        {
            // Twice a second the connection icon and its tooltip follow _Serial.IsOpen.
            imgStatus_ConnectionStatus.Image = Bitmap.FromResource(
                _Serial.IsOpen ?
                "WinUInative.Resources.Connect_16.png" :
                "WinUInative.Resources.Disconnect_16.png");
            imgStatus_ConnectionStatus.ToolTip = _Serial.IsOpen ? "Connected" : "Disconnected";

            if (_TimeCounter != null && _TimeCounter.IsRunning)
            {
                // The shown clock is the last parsed instrument time plus the time since that
                // parse: a parse of 10:00:00 followed by 95 seconds shows 10:01:35.
                DateTime _DeviceTime = _DeviceLastTime.Value.Add(_TimeCounter.Elapsed);
                lblStatus_Date.Text = _DeviceTime.ToString("MMM/d/yyyy");
                lblStatus_Time.Text = _DeviceTime.ToString("HH:mm:ss");
            }
        }

        private void UpdateStatusBar()
        {
            // InvokeAsync queues the work on the UI thread and returns at once, so callers on any
            // thread can use this method.
            Eto.Forms.Application.Instance.InvokeAsync(new Action(() =>
            {
                if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                {
                    lblStatus_COMport.Text = _Serial.iPortName;
                    lblStatus_BaudRate.Text = ((int)_Serial.iBaudRate).ToString();
                }
                else
                {
                    lblStatus_COMport.Text = "Remote";
                    lblStatus_BaudRate.Text = "Remote";
                }
                lblStatus_COMport.ToolTip = lblStatus_COMport.Text;

                bool _Success = false;

                // Bare "\n" line ends become "\r\n" so the markers below, which use "\r\n", can
                // match.
                string _Clean = txtTerminal.Text.Replace("\n", "\r\n");
                string _QMenuSubstring = "Selection";
                // The screen is parsed only when it ends near a "Selection" prompt, with at most
                // 12 characters after it; otherwise the text is emptied and all three parses fail.
                // Without the word at all, any text longer than 20 characters is emptied.
                if (_Clean.Length - (_Clean.LastIndexOf(_QMenuSubstring) + _QMenuSubstring.Length) > 12)
                {
                    _Clean = string.Empty;
                }

                _Success = false;
                string _TimeSubstring = "Main Menu\r\n";
                if (_Clean.Contains(_TimeSubstring))
                {
                    try
                    {
                        // The time is taken after the last "Main Menu" line and the first "___"
                        // line that follows it: line breaks are removed, the first 30 characters
                        // are split on spaces, and fields 4, 1, 2 and 3 are rebuilt as
                        // "year-month-day time" before 2 seconds are added.
                        string _DeviceTime = _Clean.Substring(_Clean.LastIndexOf(_TimeSubstring) + _TimeSubstring.Length);
                        _DeviceTime = _DeviceTime.Substring(_DeviceTime.IndexOf("___\r\n") + 5);
                        string[] _TimeArray = _DeviceTime.Replace("\r\n", string.Empty).Trim().Substring(0, 30).Trim().Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        DateTime _Time = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", _TimeArray[4], _TimeArray[1], _TimeArray[2], _TimeArray[3])).AddSeconds(2);

                        lblStatus_Date.Text = _Time.ToString("MMM/d/yyyy");
                        lblStatus_Time.Text = _Time.ToString("HH:mm:ss");

                        _DeviceLastTime = _Time;
                        // A new stopwatch starts at each successful parse, so the tick handler
                        // counts from this reading.
                        _TimeCounter = new System.Diagnostics.Stopwatch();
                        _TimeCounter.Restart();
                        _Success = true;
                    }
                    catch (Exception) { _Success = false; }
                }
                // On a failed parse the labels become "N/A" only when they are empty or already
                // "N/A"; a value parsed earlier stays on screen and its clock keeps running.
                if (!_Success)
                {
                    if (
                        string.Compare(lblStatus_Date.Text, "N/A") == 0 ||
                        string.IsNullOrEmpty(lblStatus_Date.Text))
                    {
                        lblStatus_Date.Text = "N/A";
                        lblStatus_Time.Text = "N/A";
                        _TimeCounter = null;
                    }
                }

                _Success = false;
                string _ConfigSubstring = "___________\r\nConfig";
                if (_Clean.Contains(_ConfigSubstring))
                {
                    try
                    {
                        // The configuration is the text after the last marker, after the next ": "
                        // and up to the next space: "Config: ABC rest" gives "ABC". If no space
                        // follows, Substring throws and the catch marks the parse as failed.
                        string _DeviceConfiguration = _Clean.Substring(_Clean.LastIndexOf(_ConfigSubstring) + _ConfigSubstring.Length);
                        _DeviceConfiguration = _DeviceConfiguration.Substring(_DeviceConfiguration.IndexOf(": ") + 2);
                        _DeviceConfiguration = _DeviceConfiguration.Substring(0, _DeviceConfiguration.IndexOf(" "));
                        lblStatus_Configuration.Text = _DeviceConfiguration;
                        _Success = true;
                    }
                    catch (Exception) { _Success = false; }
                }

                if (!_Success)
                {
                    if (
                        string.Compare(lblStatus_Configuration.Text, "N/A") == 0 ||
                        string.IsNullOrEmpty(lblStatus_Configuration.Text))
                    {
                        lblStatus_Configuration.Text = "N/A";
                    }
                }

                _Success = false;
                string _SerialNumberSubstring = "RentaTor Research Laboratories";
                if (_Clean.Contains(_SerialNumberSubstring))
                {
                    try
                    {
                        // The serial number is on the second line after the marker line: the
                        // remainder of the marker line and one more line are skipped, "S/N:" is
                        // removed and the rest is trimmed, so "S/N: 1234" gives "1234".
                        string _DeviceSN = _Clean.Substring(_Clean.LastIndexOf(_SerialNumberSubstring) + _SerialNumberSubstring.Length);
                        _DeviceSN = _DeviceSN.Substring(_DeviceSN.IndexOf("\r\n") + 2);
                        _DeviceSN = _DeviceSN.Substring(_DeviceSN.IndexOf("\r\n") + 2);
                        _DeviceSN = _DeviceSN.Substring(0, _DeviceSN.IndexOf("\r\n")).Replace("S/N:", string.Empty).Trim();
                        // A value of 20 or more characters is not accepted and counts as a failed
                        // parse.
                        if (_DeviceSN.Length < 20)
                        {
                            lblStatus_SerialNumber.Text = _DeviceSN;
                            _Success = true;
                        }
                    }
                    catch (Exception) { _Success = false; }
                }

                if (!_Success)
                {
                    if (
                        string.Compare(lblStatus_SerialNumber.Text, "N/A") == 0 ||
                        string.IsNullOrEmpty(lblStatus_SerialNumber.Text))
                    {
                        lblStatus_SerialNumber.Text = "N/A";
                    }
                }
            }));
        }

        private void SaveFormSettings()
        {
            txtTerminal.SaveFormSettings();
        }

        private void RestoreFormSettings()
        {
            txtTerminal.RestoreFormSettings();
        }

        public void LaunchPasteDate()
        {
            if (!frmDateTime.HasInstance)
            {
                // The handler is attached only when frmDateTime reports no instance. The date uses
                // the invariant culture, so the slashes stay literal whatever the local settings;
                // the relayed form carries _NewLine itself.
                frmDateTime.DateTimePasted += new EventHandler<frmDateTime.DateTimeEventArgs>(async delegate (object _s, frmDateTime.DateTimeEventArgs _e)
                {
                    if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                    {
                        txtTerminal.SendCommand(_e.Value.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), true);
                    }
                    else
                    {
                        await _Remote.RelayMessageToHost(_e.Value.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + _NewLine);
                    }
                });
            }
            frmDateTime.ShowForm(this);
        }

        private void ToggleProMode(bool isPro)
        {
        }

        private void txtTerminal_SettingsChanged(object sender, TerminalControl.OptionsEventArgs e)
        {
            // Toolbar state follows the new settings at once, while the port check and status
            // refresh wait 2 seconds, after the new port settings have been applied.
            ControlHelper.RunCodeWithDelay(100, () =>
            {
                SetToolbar();
            });
            ControlHelper.RunCodeWithDelay(2000, () =>
            {
                CheckPortConnection();
                UpdateStatusBar();
            });
        }

        private void txtTerminal_SerialKeyPressed(object sender, TerminalControl.SerialKeyPressEventArgs e)
        {
            // Only Ctrl+C and Enter lead to a status refresh 2 seconds later, and while a remote
            // session is active the other side is told to refresh as well.
            if (e.ControlC || e.Enter)
            {
                ControlHelper.RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });

                if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Disconnected)
                {
                    ControlHelper.RunCodeWithDelay(2000, () =>
                    {
                        _Remote.ForceUpdateStatus();
                    });
                }
            }
        }

        private void SetToolbar()
        {
            // SetRemoteMode(false) also disables cmdFirmwareUpdate; a later call here sets it from
            // the instrument type alone.
            cmdFirmwareUpdate.Enabled = txtTerminal.InstrumentType != frmTerminalControlSettings.GeneralSettings.InstrumentTypes.Prawler;
            cmdPasteDate.Enabled = txtTerminal.InstrumentType != frmTerminalControlSettings.GeneralSettings.InstrumentTypes.Prawler;
        }

        private void StartUpdate()
        {
            string _Password = frmPassword.ShowForm(this,
                "Please provide the admin password\nrequired for the firmware update.",
                "Firmware Update",
                _AdminPassword);
            // A cancelled or empty password aborts the update and leaves the remembered password
            // unchanged.
            if (!string.IsNullOrEmpty(_Password))
            {
                _AdminPassword = _Password;

                OpenFileDialog _OpenFileDialog = new OpenFileDialog();
                if (_OpenFileDialog.ShowDialog(this) == DialogResult.Ok)
                {
                    // Every file except ".ahx" lets the user pick the baud rate from all BaudRates
                    // values, with _DownloadBaudRate preselected; ".ahx" files always use n057600.
                    if (!Path.GetExtension(_OpenFileDialog.FileName).ToLower().Contains("ahx"))
                    {
                        List<frmChoices.Options.Items> _Items = new List<frmChoices.Options.Items>();
                        foreach (SerialCommunication.BaudRates _BaudRate in Enum.GetValues(typeof(SerialCommunication.BaudRates)))
                        {
                            _Items.Add(new frmChoices.Options.Items()
                            {
                                Description = ((int)_BaudRate).ToString(),
                                Value = _BaudRate,
                                Selected = _BaudRate == _DownloadBaudRate
                            });
                        }

                        List<object> _Response = frmChoices.ShowForm(this,
                        new frmChoices.Options()
                        {
                            Title = "Upload Speed",
                            Header = "Select the baud rate for the firmware update.",
                            Multiple = false,
                            ChoiceItems = _Items,
                            DropDown = true
                        },
                        true, 248);
                        if (_Response != null)
                        {
                            // The chosen item's Value is the BaudRates member itself, so it is
                            // cast back directly.
                            SerialCommunication.BaudRates _BaudRate = (SerialCommunication.BaudRates)_Response[0];

                            _FrmAsync = new frmAsync("Firmware update", string.Empty);
                            _FrmAsync.Cancel += delegate (object _s, EventArgs _e) { _DeviceHelper.CancelEvent(); };
                            bgwUpdate.RunWorkerAsync(new object[] { _Password, _OpenFileDialog.FileName, _BaudRate });
                            _FrmAsync.ShowModal(this);
                        }
                    }
                    else
                    {
                        _FrmAsync = new frmAsync("Firmware update", string.Empty);
                        _FrmAsync.Cancel += delegate (object _s, EventArgs _e) { _DeviceHelper.CancelEvent(); };
                        bgwUpdate.RunWorkerAsync(new object[] { _Password, _OpenFileDialog.FileName, SerialCommunication.BaudRates.n057600 });
                        _FrmAsync.ShowModal(this);
                    }
                }
            }
        }

        /// <summary>
        /// Load calls this once. The serial object is created only if missing, with COM1 at 9600
        /// baud and 8N1 as its starting settings, while DeviceHelper and RemoteHandler are created
        /// here and their events wired to this form.
        /// </summary>
        private void Connect(bool _ShowSettings, bool _IsAfterInstall)
        {
            if (_Serial == null)
            {
                _Serial = new SerialCommunication("COM1", SerialCommunication.BaudRates.n009600, System.IO.Ports.Parity.None, SerialCommunication.DataBits.n8, System.IO.Ports.StopBits.One, 2000, "\r");
                _Serial.iEncoding = System.Text.Encoding.GetEncoding(1250);
            }
            _DeviceHelper = new DeviceHelper(_Serial);
            txtTerminal.Serial = _Serial;

            _Remote = new RemoteHandler(_RemoteServer);
            txtTerminal.Remote = _Remote;
            _Remote.StatusChanged += new EventHandler<RemoteHandler.StatusEventArgs>(Remote_StatusChanged);
            _Remote.MessageReceived += new EventHandler<RemoteHandler.RemoteEventArgs>(Remote_MessageReceived);
            txtTerminal.MessagePrinted += new EventHandler<TerminalControl.MessagePrintedEventArgs>(txtTerminal_MessagePrinted);

            if (_ShowSettings)
            {
                txtTerminal.ShowOptions(frmTerminalControlSettings.OptionsType.Both, _IsAfterInstall);
            }
            // With the startup settings dialog off, the port is checked straight away, so a busy
            // port is reported at startup.
            if (!txtTerminal.ShowSettingsOnStartup)
            {
                CheckPortConnection();
            }
            if (txtTerminal.CheckForUpdatesOnStartup)
            {
                // The startup update check is silent, so the user hears only about an available
                // update.
                ControlHelper.RunCodeWithDelay(3000, () =>
                {
                    bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Check", "Silent" });
                });
            }
            ControlHelper.RunCodeWithDelay(2000, () =>
            {
                UpdateStatusBar();
            });
        }

        /// <summary>
        /// Stops any running server; with restart it looks for the help page first under the user's
        /// application data folder and then under the application folder, and serves the folder
        /// that contains it. It returns false only when a restart finds no help file.
        /// </summary>
        private bool CloseHelpServer(bool restart = false)
        {
            bool _Success = true;
            if (_HelpServer != null)
            {
                _HelpServer.Stop();
                _HelpServer = null;
            }

            if (restart)
            {
                string _HelpFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorsaNex", "help", "TorsaNex.html");
                if (!File.Exists(_HelpFile))
                {
                    _HelpFile = Path.Combine(ControlHelper.ApplicationDirectory, "help", "TorsaNex.html");
                }

                if (File.Exists(_HelpFile))
                {
                    _HelpServer = new SimpleHTTPServer(Path.GetDirectoryName(_HelpFile));
                    _Success = true;
                }
                else
                {
                    MessageBox.Show(this, "Unable to locate Help File", "Help", MessageBoxButtons.OK, MessageBoxType.Information);
                    _Success = false;
                }
            }
            return _Success;
        }
        #endregion



        // Designer
        #region Designer

        private void InitializeComponent()
        {
            Layout = new TableLayout();
            tbrText = new TableRow();
            tbcText = new TableCell();
            tbrStatus = new TableRow();
            tbcStatus = new TableCell();
            tloStatusContent = new TableLayout();
            imgStatus_ConnectionStatus = new ImageView();
            lblStatus_COMport = new Label();
            imgStatus_BaudRate = new ImageView();
            lblStatus_BaudRate = new Label();
            imgStatus_Date = new ImageView();
            lblStatus_Date = new Label();
            imgStatus_Time = new ImageView();
            lblStatus_Time = new Label();
            lblStatus_Capture = new Label();
            imgStatus_LogFile = new Button();
            imgStatus_LogFolder = new Button();
            imgStatus_Configuration = new ImageView();
            lblStatus_Configuration = new Label();
            imgStatus_SerialNumber = new ImageView();
            lblStatus_SerialNumber = new Label();
            imgStatus_Separator1 = new ImageView();
            imgStatus_Separator2 = new ImageView();
            imgStatus_Separator3 = new ImageView();
            imgStatus_Separator4 = new ImageView();
            imgStatus_Separator5 = new ImageView();
            sloStatus = new StackLayout();
            tbrStatusContent = new TableRow();
            tbcStatusContentStatus = new TableCell();
            tbcStatusContentLogo = new TableCell();
            mnbMain = new MenuBar();
            tlbMain = new ToolBar();
            txtTerminal = new TerminalControl();
            cmdCheckForUpdates = new Command();
            bmiEdit = new ButtonMenuItem();
            bmiTools = new ButtonMenuItem();
            cmdQuit = new Command();
            cmdWakeup = new Command();
            cmdClear = new Command();
            cmdSettings = new Command();
            cmdCopy = new Command();
            cmdPaste = new Command();
            cmdPasteDate = new Command();
            cmdFirmwareUpdate = new Command();
            cmdStartCapture = new Command();
            cmdEndCapture = new Command();
            cmdOpenCapture = new Command();
            imgLogo = new Button();
            cmdRemoteAccess = new Command();
            cmdXmodemSend = new Command();
            cmdXmodemReceive = new Command();
            cmdHelp = new Command();
            cmdAbout = new Command();
            dlgAbout = new AboutDialog();
            bgwSoftwareUpdate = new System.ComponentModel.BackgroundWorker();
            bgwUpdate = new System.ComponentModel.BackgroundWorker();
            bgwXmodemReceive = new System.ComponentModel.BackgroundWorker();
            bgwXmodemSend = new System.ComponentModel.BackgroundWorker();

            // Form
            Title = "TorsaNex";
            Size = new Size(1020, 700);
            MinimumSize = new Size(1020, 700);
            Content = Layout;
            ContextMenu = new ContextMenu();
            Load += FrmMain_Load;
            LoadComplete += FrmMain_LoadComplete;
            Closing += FrmMain_Closing;

            // Terminal row
            tbcText.ScaleWidth = true;
            tbcText.Control = txtTerminal;
            tbrText.ScaleHeight = true;
            tbrText.Cells.Add(tbcText);

            // Status bar
            imgStatus_ConnectionStatus.Image = Bitmap.FromResource("WinUInative.Resources.Disconnect_16.png");
            imgStatus_ConnectionStatus.ToolTip = "Connection status";
            lblStatus_COMport.Width = 75;
            lblStatus_COMport.Wrap = WrapMode.None;
            lblStatus_BaudRate.Width = 60;
            imgStatus_BaudRate.Image = Bitmap.FromResource("WinUInative.Resources.BaudRate_16.png");
            imgStatus_BaudRate.ToolTip = "Baud rate";
            lblStatus_Date.Width = 90;
            imgStatus_Date.Image = Bitmap.FromResource("WinUInative.Resources.Date_16.png");
            imgStatus_Date.ToolTip = "Instrument date";
            lblStatus_Time.Width = 85;
            lblStatus_Capture.Text = "Capture OFF";
            lblStatus_Capture.TextAlignment = TextAlignment.Center;
            lblStatus_Capture.Width = 85;
            imgStatus_Time.Image = Bitmap.FromResource("WinUInative.Resources.Time_16.png");
            imgStatus_Time.ToolTip = "Instrument time";
            imgStatus_LogFile.Cursor = Cursors.Pointer;
            imgStatus_LogFile.Width = 20;
            imgStatus_LogFile.Click += ImgStatus_LogFile_Click;
            imgStatus_LogFile.Image = Bitmap.FromResource("WinUInative.Resources.LogFile_16.png");
            imgStatus_LogFile.ToolTip = "Open Log file";
            imgStatus_LogFolder.Cursor = Cursors.Pointer;
            imgStatus_LogFolder.Width = 20;
            imgStatus_LogFolder.Click += ImgStatus_LogFolder_Click;
            imgStatus_LogFolder.Image = Bitmap.FromResource("WinUInative.Resources.LogFolder_16.png");
            imgStatus_LogFolder.ToolTip = "Open Log folder";
            lblStatus_Configuration.Width = 80;
            imgStatus_Configuration.Image = Bitmap.FromResource("WinUInative.Resources.Configuration_16.png");
            imgStatus_Configuration.ToolTip = "Instrument configuration";
            lblStatus_SerialNumber.Width = 105;
            imgStatus_SerialNumber.Image = Bitmap.FromResource("WinUInative.Resources.SerialNumber_16.png");
            imgStatus_SerialNumber.ToolTip = "Instrument serial number";
            imgStatus_Separator1.Image = Bitmap.FromResource("WinUInative.Resources.Separator_16.png");
            imgStatus_Separator2.Image = Bitmap.FromResource("WinUInative.Resources.Separator_16.png");
            imgStatus_Separator3.Image = Bitmap.FromResource("WinUInative.Resources.Separator_16.png");
            imgStatus_Separator4.Image = Bitmap.FromResource("WinUInative.Resources.Separator_16.png");
            imgStatus_Separator5.Image = Bitmap.FromResource("WinUInative.Resources.Separator_16.png");

            sloStatus.Orientation = Orientation.Horizontal;
            sloStatus.VerticalContentAlignment = VerticalAlignment.Top;
            sloStatus.Padding = 4;
            sloStatus.Items.Add(imgStatus_ConnectionStatus);
            sloStatus.Items.Add(imgStatus_Separator1);
            sloStatus.Items.Add(lblStatus_COMport);
            sloStatus.Items.Add(new Label() { Text = " " });
            sloStatus.Items.Add(imgStatus_BaudRate);
            sloStatus.Items.Add(lblStatus_BaudRate);
            sloStatus.Items.Add(imgStatus_Separator2);
            sloStatus.Items.Add(imgStatus_Date);
            sloStatus.Items.Add(lblStatus_Date);
            sloStatus.Items.Add(imgStatus_Time);
            sloStatus.Items.Add(lblStatus_Time);
            sloStatus.Items.Add(imgStatus_Separator5);
            sloStatus.Items.Add(lblStatus_Capture);
            sloStatus.Items.Add(imgStatus_Separator3);
            sloStatus.Items.Add(new Label() { Text = "Log:", Wrap = WrapMode.None });
            sloStatus.Items.Add(imgStatus_LogFile);
            sloStatus.Items.Add(imgStatus_LogFolder);
            sloStatus.Items.Add(imgStatus_Separator4);
            sloStatus.Items.Add(imgStatus_Configuration);
            sloStatus.Items.Add(lblStatus_Configuration);
            sloStatus.Items.Add(imgStatus_SerialNumber);
            sloStatus.Items.Add(lblStatus_SerialNumber);

            imgLogo.Cursor = Cursors.Pointer;
            imgLogo.Image = Bitmap.FromResource("WinUInative.Resources.RentaTorLogoSmall3.png");
            imgLogo.Click += ImgLogo_Click;

            tbcStatusContentStatus.Control = sloStatus;
            tbcStatusContentLogo.Control = imgLogo;
            tbrStatusContent.Cells.Add(tbcStatusContentStatus);
            tbrStatusContent.Cells.Add(null);
            tbrStatusContent.Cells.Add(tbcStatusContentLogo);
            tloStatusContent.Rows.Add(tbrStatusContent);
            tbcStatus.Control = tloStatusContent;
            tbrStatus.Cells.Add(tbcStatus);

            Layout.Padding = 2;
            Layout.Rows.Add(tbrText);
            Layout.Rows.Add(tbrStatus);

            // Commands
            cmdQuit.MenuText = Platform.IsMac ? "Quit" : "Exit";
            cmdQuit.Shortcut = Platform.IsMac ? Application.Instance.CommonModifier | Keys.Q : Keys.None;
            cmdQuit.Image = Bitmap.FromResource("WinUInative.Resources.Exit_16.png");
            cmdQuit.Executed += CmdQuit_Executed;

            cmdSettings.MenuText = "Preferences";
            cmdSettings.ToolTip = "Settings";
            cmdSettings.Image = Bitmap.FromResource("WinUInative.Resources.Settings_16.png");
            cmdSettings.Executed += CmdSettings_Executed;

            cmdWakeup.MenuText = "Wake-up";
            cmdWakeup.ToolTip = "Wake-up";
            cmdWakeup.Image = Bitmap.FromResource("WinUInative.Resources.Wakeup_16.png");
            cmdWakeup.Executed += CmdWakeup_Executed;

            cmdClear.MenuText = "Clear";
            cmdClear.ToolTip = "Clear";
            cmdClear.Image = Bitmap.FromResource("WinUInative.Resources.Clear_16.png");
            cmdClear.Executed += CmdClear_Executed;

            cmdCopy.MenuText = "Copy";
            cmdCopy.ToolTip = "Copy";
            cmdCopy.Image = Bitmap.FromResource("WinUInative.Resources.Copy_16.png");
            cmdCopy.Executed += CmdCopy_Executed;

            cmdPaste.MenuText = "Paste";
            cmdPaste.ToolTip = "Paste";
            cmdPaste.Image = Bitmap.FromResource("WinUInative.Resources.Paste_16.png");
            cmdPaste.Executed += CmdPaste_Executed;

            cmdPasteDate.MenuText = "Paste Date";
            cmdPasteDate.ToolTip = "Paste Date";
            cmdPasteDate.Image = Bitmap.FromResource("WinUInative.Resources.PasteDate_16.png");
            cmdPasteDate.Executed += CmdPasteDate_Executed;

            cmdFirmwareUpdate.MenuText = "Firmware Update";
            cmdFirmwareUpdate.ToolTip = "Firmware Update";
            cmdFirmwareUpdate.Image = Bitmap.FromResource("WinUInative.Resources.UpdateFIrmware_16.png");
            cmdFirmwareUpdate.Executed += CmdFirmwareUpdate_Executed;

            cmdStartCapture.MenuText = "Start Capture";
            cmdStartCapture.ToolTip = "Start Capture";
            cmdStartCapture.Image = Bitmap.FromResource("WinUInative.Resources.CaptureStart_16.png");
            cmdStartCapture.Executed += CmdStartCapture_Executed;

            cmdEndCapture.MenuText = "Stop Capture";
            cmdEndCapture.ToolTip = "Stop Capture";
            cmdEndCapture.Image = Bitmap.FromResource("WinUInative.Resources.CaptureStop_16.png");
            cmdEndCapture.Enabled = false;
            cmdEndCapture.Executed += CmdEndCapture_Executed;

            cmdOpenCapture.MenuText = "Open Capture";
            cmdOpenCapture.ToolTip = "Open Capture";
            cmdOpenCapture.Image = Bitmap.FromResource("WinUInative.Resources.CaptureOpen_16.png");
            cmdOpenCapture.Executed += CmdOpenCapture_Executed;

            cmdRemoteAccess.MenuText = "Remote Access";
            cmdRemoteAccess.ToolTip = "Remote Access";
            cmdRemoteAccess.Image = Bitmap.FromResource("WinUInative.Resources.Remote_16.png");
            cmdRemoteAccess.Executed += CmdRemoteAccess_Executed;

            cmdXmodemSend.MenuText = "X-Modem Send";
            cmdXmodemSend.ToolTip = "X-Modem Send";
            cmdXmodemSend.Image = Bitmap.FromResource("WinUInative.Resources.Xmodem_Send_16.png");
            cmdXmodemSend.Executed += CmdXmodemSend_Executed;

            cmdXmodemReceive.MenuText = "X-Modem Receive";
            cmdXmodemReceive.ToolTip = "X-Modem Receive";
            cmdXmodemReceive.Image = Bitmap.FromResource("WinUInative.Resources.Xmodem_Receive_16.png");
            cmdXmodemReceive.Executed += CmdXmodemReceive_Executed;

            dlgAbout.Title = "About";
            cmdAbout.MenuText = "About";
            cmdAbout.Image = Bitmap.FromResource("WinUInative.Resources.About_16.png");
            cmdAbout.Executed += CmdAbout_Executed;

            cmdHelp.MenuText = "Help";
            cmdHelp.Image = Bitmap.FromResource("WinUInative.Resources.Help_16.png");
            cmdHelp.Executed += CmdHelp_Executed;

            cmdCheckForUpdates.MenuText = "Check for Updates";
            cmdCheckForUpdates.Image = Bitmap.FromResource("WinUInative.Resources.CheckUpdate_16.png");
            cmdCheckForUpdates.Executed += CmdCheckForUpdates_Executed;

            // Menus and toolbar
            bmiEdit.Text = "&Edit";
            bmiTools.Text = "&Tools";

            tlbMain.Items.AddRange(new ToolItem[]
            {
                cmdSettings,
                new SeparatorToolItem(),
                cmdWakeup,
                new SeparatorToolItem(),
                cmdClear,
                cmdCopy,
                cmdPaste,
                cmdPasteDate,
                new SeparatorToolItem(),
                cmdFirmwareUpdate,
                new SeparatorToolItem(),
                cmdStartCapture,
                cmdEndCapture,
                cmdOpenCapture,
                new SeparatorToolItem(),
                cmdRemoteAccess,
                new SeparatorToolItem()
            });

            txtTerminal.Size = new Size(-1, -1);
            txtTerminal.SerialKeyPressed += txtTerminal_SerialKeyPressed;
            txtTerminal.SettingsChanged += txtTerminal_SettingsChanged;

            bmiEdit.Items.AddRange(new Command[] { cmdClear, cmdCopy, cmdPaste, cmdPasteDate }, 0);
            bmiTools.Items.AddRange(new Command[] { cmdWakeup, cmdFirmwareUpdate, cmdStartCapture, cmdEndCapture, cmdOpenCapture, cmdRemoteAccess, cmdXmodemSend, cmdXmodemReceive }, 0);
            mnbMain.Items.AddRange(new MenuItem[] { bmiEdit, bmiTools });
            mnbMain.IncludeSystemItems = MenuBarSystemItems.None;
            mnbMain.ApplicationItems.AddRange(new MenuItem[] { cmdSettings, cmdCheckForUpdates });
            mnbMain.QuitItem = cmdQuit;
            mnbMain.AboutItem = cmdAbout;
            mnbMain.HelpItems.Add(cmdHelp, 0);

            Menu = mnbMain;
            ToolBar = tlbMain;

            // Background workers
            bgwSoftwareUpdate.WorkerReportsProgress = true;
            bgwSoftwareUpdate.WorkerSupportsCancellation = true;
            bgwSoftwareUpdate.DoWork += BgwSoftwareUpdate_DoWork;
            bgwSoftwareUpdate.ProgressChanged += BgwSoftwareUpdate_ProgressChanged;
            bgwSoftwareUpdate.RunWorkerCompleted += BgwSoftwareUpdate_RunWorkerCompleted;

            bgwUpdate.WorkerReportsProgress = true;
            bgwUpdate.WorkerSupportsCancellation = true;
            bgwUpdate.DoWork += BgwUpdate_DoWork;
            bgwUpdate.ProgressChanged += BgwUpdate_ProgressChanged;
            bgwUpdate.RunWorkerCompleted += BgwUpdate_RunWorkerCompleted;

            bgwXmodemReceive.WorkerReportsProgress = true;
            bgwXmodemReceive.WorkerSupportsCancellation = true;
            bgwXmodemReceive.DoWork += BgwXmodemReceive_DoWork;
            bgwXmodemReceive.ProgressChanged += BgwXmodemReceive_ProgressChanged;
            bgwXmodemReceive.RunWorkerCompleted += BgwXmodemReceive_RunWorkerCompleted;

            bgwXmodemSend.WorkerReportsProgress = true;
            bgwXmodemSend.WorkerSupportsCancellation = true;
            bgwXmodemSend.DoWork += BgwXmodemSend_DoWork;
            bgwXmodemSend.ProgressChanged += BgwXmodemSend_ProgressChanged;
            bgwXmodemSend.RunWorkerCompleted += BgwXmodemSend_RunWorkerCompleted;
        }
        #endregion
    }
}
