/*
 * Main terminal window for a serially connected instrument. On load it builds one
 * SerialCommunication, a DeviceHelper and a RemoteHandler and hands them to the terminal control
 * txtTerminal. The status bar is refreshed by scraping the terminal text for the clock,
 * configuration and serial number, usually two seconds after an action through RunCodeWithDelay.
 * Long jobs (software update, firmware upload, Xmodem transfers) run on BackgroundWorkers that
 * pass object arrays, with a modal frmAsync shown meanwhile. As a remote client, local serial
 * access is closed and input is relayed to a host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.IO.Compression;
using Logic;
using WinUI.Properties;

namespace WinUI
{
    public partial class frmMain : Form
    {

        #region Event Handling

        /// <summary>
        /// args is kept for frmMain_Load, which looks for the words install and pro in it.
        /// </summary>
        public frmMain(string[] args)
        {
            InitializeComponent();
            this.args = args;
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); // For flicker-free redraw
        }

        /// <summary>
        /// IsTerminating picks the wording that says the program has to close.
        /// </summary>
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleException(e.ExceptionObject, e.IsTerminating);

        }

        /// <summary>
        /// UI-thread exceptions are always reported as non-terminating.
        /// </summary>
        public void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception, false);
        }

        /// <summary>
        /// Shows the error box first. Then, only when the object is an Exception, it writes that
        /// exception and each InnerException in turn to a new log file in the application
        /// directory. A non-Exception object gets the box but no file. The empty catch keeps a
        /// failure while reporting from raising again out of the handler.
        /// </summary>
        private void HandleException(object exception, bool isTerminating)
        {

            try
            {
                                // The name carries the local time to the second
                                // (MM-dd-yyyy_HH-mm-ss). Two errors in the same second share one
                                // name, and the append-mode writer below then adds the second
                                // report after the first.
                                string _Log = System.IO.Path.Combine(ControlHelper.ApplicationDirectory, string.Format("Log_{0}.txt", DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss")));
                string _Content = string.Format("TorsaNex has encountered an error{0}.\nA Log will be written to: {1}.\nIf the problem persists, please contact RentaTor.", isTerminating ? " and needs to close" : string.Empty, _Log);
                MessageBox.Show(this, _Content, "Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                if (exception is Exception)
                {
                    Exception _Exception = (Exception)exception;
                    StringBuilder _Sb = new StringBuilder();

                    // Walks from the outermost exception inward, one starred block per level;
                    // Message and StackTrace lines are left out when they are empty.
                    do
                    {
                        _Sb.AppendLine("************************************************************");
                        _Sb.AppendLine("Type:");
                        _Sb.AppendLine(_Exception.GetType().ToString());
                        _Sb.AppendLine();
                        _Sb.AppendLine("Message:");
                        if (!string.IsNullOrEmpty(_Exception.Message))
                        {
                            _Sb.AppendLine(_Exception.Message);
                        }
                        _Sb.AppendLine();
                        if (!string.IsNullOrEmpty(_Exception.StackTrace))
                        {
                            _Sb.AppendLine("Stack Trace:");
                            _Sb.AppendLine(_Exception.StackTrace);
                            _Sb.AppendLine();
                        }

                        _Exception = _Exception.InnerException;

                    } while (_Exception != null);

                    // The second constructor argument true opens the file in append mode, creating
                    // it when it does not exist.
                    using (StreamWriter _Sw = new StreamWriter(_Log, true))
                    {
                        _Sw.Write(_Sb.ToString());
                        _Sw.Flush();
                        _Sw.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Class Properties

        public string[] args { get; set; }

        #endregion


        #region Class Constants


        /// <summary>
        /// A bare carriage return. It is sent on load and appended to a pasted date when that date
        /// is relayed to a remote host.
        /// </summary>
        string _NewLine = "\r";

        /// <summary>
        /// Read once when the form is constructed; the built-in URL is used only when the
        /// appSettings key SoftwareUpdateServer is missing. File names are appended directly, so
        /// the value must end with a slash.
        /// </summary>
        string _SoftwareUpdateServer = System.Configuration.ConfigurationManager.AppSettings["SoftwareUpdateServer"] ?? "https://updates.example/wp-content/uploads/Software/TorsaNexinal/SoftwareUpdate/";

        /// <summary>
        /// Only the preselected entry in the firmware upload-speed list; the user can pick any
        /// other rate.
        /// </summary>
        SerialCommunication.BaudRates _DownloadBaudRate = SerialCommunication.BaudRates.n115200;
        SerialCommunication.BaudRates _UploadBaudRate = SerialCommunication.BaudRates.n038400;

        #endregion


        #region Class Members

        /// <summary>
        /// Created once in Connect and shared by DeviceHelper, RemoteHandler, the terminal, the
        /// About box and the script window, so they all talk through the same port.
        /// </summary>
        SerialCommunication _Serial;
        DeviceHelper _DeviceHelper;
        /// <summary>
        /// Progress dialog of the background job in progress. Each job assigns a new one before
        /// RunWorkerAsync, and each ProgressChanged handler writes to it without a null check, so
        /// it must be set before a worker reports.
        /// </summary>
        frmAsync _FrmAsync;

        RemoteHandler _Remote;

        // Used for Time Keeping
        DateTime? _DeviceLastTime;
        /// <summary>
        /// Paired with _DeviceLastTime: it is started at the moment a clock is parsed, so the timer
        /// tick can show the parsed time plus the elapsed time. It is null when no clock is known.
        /// </summary>
        Stopwatch _TimeCounter;

        /// <summary>
        /// Remembered after the first non-empty entry and offered as the default in the next
        /// firmware-update prompt.
        /// </summary>
        string _AdminPassword;

        /// <summary>
        /// Clients connected while hosting, raised and lowered by Remote_StatusChanged and reset to
        /// zero on CloseHost.
        /// </summary>
        int _RemoteClientCount;

        /// <summary>
        /// Set from the pro argument and flipped by Ctrl+Shift+Alt+P in frmMain_KeyUp.
        /// </summary>
        bool _IsPro;

        #endregion

        #region Class Helper Methods

        /// <summary>
        /// Runs Method once, on the UI thread, after Delay milliseconds, using a Windows Forms
        /// timer. The tick handler disables the timer before invoking, so Method runs only once
        /// even when it takes longer than the interval. Because these timers tick on the UI thread,
        /// Method may use controls directly; each call makes its own timer and cannot be cancelled.
        /// </summary>
        private void RunCodeWithDelay(int Delay, Action Method)
        {
            System.Windows.Forms.Timer _T = new System.Windows.Forms.Timer() { Interval = Delay };
            _T.Tick += new EventHandler((_s, _e) =>
                {
                    ((System.Windows.Forms.Timer)_s).Enabled = false;
                    Method.Invoke();
                });
            _T.Enabled = true;

        }

        /// <summary>
        /// Image 0 means the port is open and image 1 means it is closed. While a stopwatch runs,
        /// the clock is redrawn as the last parsed time plus the elapsed time: parsed 10:15:30 with
        /// 00:01:05 elapsed shows 10:16:35.
        /// </summary>
        private void tmrTimeCounter_Tick(object sender, EventArgs e)
        {

            lblConnectionStatus.Image = imlConnectionStatus.Images[_Serial.IsOpen ? 0 : 1];
            lblConnectionStatus.ToolTipText = _Serial.IsOpen ? "Connected" : "Disconnected";

            if (_TimeCounter != null && _TimeCounter.IsRunning)
            {
                // _DeviceLastTime.Value cannot be null here, because _TimeCounter is only created
                // right after _DeviceLastTime is set and is reset to null otherwise.
                DateTime _Time = _DeviceLastTime.Value.Add(_TimeCounter.Elapsed);
                lblDate.Text = _Time.ToString("MMM/d/yyyy");
                lblTime.Text = _Time.ToString("HH:mm:ss");
            }


        }

        /// <summary>
        /// Posts its work with BeginInvoke, so it can be called from any thread and returns before
        /// the labels change. The terminal text is read once and searched for three markers, each
        /// by its last occurrence, so the newest screen wins. When a marker is missing or parsing
        /// throws, the old label value is kept; only an N/A or empty label is written as N/A again.
        /// </summary>
        private void UpdateStatusBar()
        {

            this.BeginInvoke(new MethodInvoker(() =>
            {

                // As a remote client there is no local port to report, so both fields read Remote.
                if (this._Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                {
                    lblCOMport.Text = _Serial.iPortName;
                    // The baud rate is shown as the enum's integer value.
                    lblBaudRate.Text = ((int)_Serial.iBaudRate).ToString();

                }
                else
                {
                    lblCOMport.Text = "Remote";
                    lblBaudRate.Text = "Remote";
                }



                // check date and time
               bool found = false;
               // One snapshot of the text is used for all three searches, so they all see the same
               // screen.
               string _Text= txtTerminal.Text;
               found = false;

                string MatchDateTime = "Main Menu\r\n";
                if (_Text.Contains(MatchDateTime))
                {
                  try
                  {
                   // Keeps only the text after the last menu marker.
                   string _DeviceTime = _Text.Substring(_Text.LastIndexOf(MatchDateTime) + MatchDateTime.Length);

                    // Skips past the first line ending in three underscores, removes the line
                    // breaks and trims. It keeps the first 30 characters and splits them on
                    // spaces, dropping empty pieces. Text shorter than 30 characters makes
                    // Substring throw, which the catch below turns into found = false.
                    string[] _TimeArray = _DeviceTime.Substring(_DeviceTime.IndexOf("___\r\n") + 5).Replace("\r\n", string.Empty).Trim().Substring(0, 30).Trim().Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // Builds "[4]-[1]-[2] [3]" from the tokens, so the fifth token comes first,
                    // followed by the second, third and fourth. The string is parsed with
                    // DateTime.Parse under the current culture, and 2 seconds are added. A missing
                    // token or an unparsable string throws and is caught.
                    DateTime _DateTime = DateTime.Parse(string.Format("{0}-{1}-{2} {3}", _TimeArray[4], _TimeArray[1], _TimeArray[2], _TimeArray[3])).AddSeconds(2);

                    lblDate.Text = _DateTime.ToString("MMM/d/yyyy");
                    lblTime.Text = _DateTime.ToString("HH:mm:ss");

                    _DeviceLastTime = _DateTime;
                    // A new stopwatch each time makes the running clock count from this parse
                    // instead of an earlier one.
                    _TimeCounter = new Stopwatch();
                    _TimeCounter.Restart();


                    found = true;
                  }
                    catch (Exception){ found = false; }

                }
                if (!found)
                 {
                  // A clock shown from an earlier scrape stays on screen, and its stopwatch keeps
                  // running. Only an N/A or empty label is reset, and dropping the stopwatch then
                  // keeps the timer tick from overwriting N/A.
                  if ( String.Compare (lblDate.Text, "N/A") == 0 || string.IsNullOrEmpty (lblDate.Text) )
                   {
                     lblDate.Text = "N/A";
                     lblTime.Text = "N/A";

                     _TimeCounter = null;
                    }

                 }


                    
                // check configuration
                found = false;
                // The marker is a line of eleven underscores followed by a line that starts with
                // Config; the last such occurrence is used.
                string MatchConfig = "___________\r\nConfig";
                if (_Text.Contains(MatchConfig))
                {
                  try
                   {
                    string _DeviceConfiguration = _Text.Substring(_Text.LastIndexOf(MatchConfig) + MatchConfig.Length); 
                    // Moves past the first ": " after the marker.
                    _DeviceConfiguration = _DeviceConfiguration.Substring(_DeviceConfiguration.IndexOf(": ") + 2);
                    // Keeps everything up to the next space. With no space left, IndexOf gives -1,
                    // Substring throws, and the previous label value is kept.
                    _DeviceConfiguration = _DeviceConfiguration.Substring(0, _DeviceConfiguration.IndexOf(" "));

                    lblConfiguration.Text = _DeviceConfiguration;
                     found = true;
                    }
                   catch (Exception) { found = false; }

                }

                if (!found)
                 {
                   if ( String.Compare (lblConfiguration.Text, "N/A") == 0 || string.IsNullOrEmpty (lblConfiguration.Text) )
                     {
                       lblConfiguration.Text = "N/A";
                     }
                 }


                // Check serial number
                found = false;
                // The serial number is looked for after the last occurrence of this banner string.
                string MatchSerialNumber = "RentaTor Research Laboratories";
                if (_Text.Contains(MatchSerialNumber))
                {
                  try
                   {
                    string _DeviceSN = _Text.Substring(_Text.LastIndexOf(MatchSerialNumber) + MatchSerialNumber.Length); 
                    // The first cut drops the rest of the banner line, the second drops the
                    // following line, and the value is taken from the third line.
                    _DeviceSN = _DeviceSN.Substring(_DeviceSN.IndexOf("\r\n") + 2);
                    _DeviceSN = _DeviceSN.Substring(_DeviceSN.IndexOf("\r\n") + 2);
                    // Keeps that line up to its CR LF and removes the S/N: prefix. A last line
                    // with no CR LF makes Substring throw, so it is ignored.
                    _DeviceSN = _DeviceSN.Substring(0, _DeviceSN.IndexOf("\r\n")).Replace("S/N:", string.Empty).Trim();

                    // Values of 20 characters or more are rejected, which leaves found false and
                    // the earlier label value in place.
                    if ( _DeviceSN.Length < 20)
                     {
                      lblSerialNumber.Text = _DeviceSN;

                       found = true;
                     }
                    }
                   catch (Exception) {found = false;}

                }
                if (!found)
                  {
                   if ( String.Compare (lblSerialNumber.Text, "N/A") == 0 || string.IsNullOrEmpty (lblSerialNumber.Text) )
                     {
                       lblSerialNumber.Text = "N/A";
                     }
                 }




            }));



        }

        private void SetToolbarIcons()
        {

            // A toolstrip taller than 25 pixels gets the 32-pixel icon set, otherwise the 16-pixel
            // set. The method is re-run on every toolstrip size change.
            bool _x32 = tstTerminal.Height > 25;
            btnSettings.Image = _x32 ? Resources.Settings_32 : Resources.Settings_16;
            btnWakeUp.Image = _x32 ? Resources.WakeUp_32 : Resources.WakeUp_16;

            btnCopy.Image = _x32 ? Resources.Copy_32 : Resources.Copy_16;
            btnPaste.Image = _x32 ? Resources.Paste_32 : Resources.Paste_16;
            btnPasteDate.Image = _x32 ? Resources.PasteDate_32 : Resources.PasteDate_16;

            btnUpdateFirmware.Image = _x32 ? Resources.FirmwareUpdate_32 : Resources.FirmwareUpdate_16;

            btnCaptureStart.Image = _x32 ? Resources.CaptureStart_32 : Resources.CaptureStart_16;
            btnCaptureStop.Image = _x32 ? Resources.CaptureStop_32 : Resources.CaptureStop_16;
            btnCaptureOpen.Image = _x32 ? Resources.Open_32 : Resources.Open_16;

            btnSend.Image = _x32 ? Resources.Send_32 : Resources.Send_16;
            btnReceive.Image = _x32 ? Resources.Receive_32 : Resources.Receive_16;

            btnRemote.Image = _x32 ? Resources.Remote_32 : Resources.Remote_16;

            ptbLogo.Image = _x32 ? Resources.RentaTorLogoLarge3 : Resources.RentaTorLogoSmall3;

            btnScripts.Image = _x32 ? Resources.Admin_32 : Resources.Admin_16;

            // Reposition ptbLogo based on toolbar ht.
            ptbLogo.Left = tstTerminal.Width - ptbLogo.Width - 2;
            // Keeps the logo flush with the toolstrip's right edge: with a toolstrip 800 wide and
            // a logo 200 wide, Left = 800 - 200 - 2 = 598.
            ptbLogo.Top = tstTerminal.Top - 1;
        }

        private void SaveFormSettings()
        {

            // Window and terminal settings are stored and restored by the terminal control itself.
            txtTerminal.SaveFormSettings();
        }

        private void RestoreFormSettings()
        {
            txtTerminal.RestoreFormSettings();

        }

        /// <summary>
        /// Wires the shared port to its helpers, then optionally shows the port settings, warns
        /// about a busy port, and schedules the silent update check and the first status-bar
        /// scrape.
        /// </summary>
        private void Connect(bool _ShowSettings, bool _IsAfterInstall)
        {

            // The port object is created only on the first call; later calls reuse it together
            // with its current settings.
            if (_Serial == null)
            {
                // Starts at COM1, 9600 baud, no parity, 8 data bits and one stop bit, and the
                // settings dialog can change these.
                _Serial = new SerialCommunication("COM1", SerialCommunication.BaudRates.n009600, Parity.None, SerialCommunication.DataBits.n8, StopBits.One, 2000, "\r");


                // Code page 1250 is a single-byte encoding, so every received byte maps to exactly
                // one character.
                _Serial.iEncoding = Encoding.GetEncoding(1250);
            }

            // DeviceHelper and RemoteHandler both wrap the same _Serial, so device commands and
            // remote relays share one port.
            _DeviceHelper = new DeviceHelper(_Serial);
            txtTerminal.Serial = _Serial;

            // The terminal gets the RemoteHandler too, and its MessagePrinted events feed
            // txtTerminal_MessagePrinted, which broadcasts to clients while hosting.
            _Remote = new RemoteHandler(_Serial);
            txtTerminal.Remote = _Remote;
            _Remote.StatusChanged += new EventHandler<RemoteHandler.StatusEventArgs>(Remote_StatusChanged);
            _Remote.MessageReceived += new EventHandler<RemoteHandler.RemoteEventArgs>(Remote_MessageReceived);

            txtTerminal.MessagePrinted += new EventHandler<TerminalControl.MessagePrintedEventArgs>(txtTerminal_MessagePrinted);

            // if needed show settings
            if (_ShowSettings && txtTerminal.ShowOptions(frmTerminalControlSettings.OptionsType.ComPortOnly, _IsAfterInstall) == frmTerminalControlSettings.ResultTypes.Exit)
            {
                this.Close();
            }

            // The busy-port warning is given only when the settings dialog is not configured to
            // appear at startup.
            if (!txtTerminal.ShowSettingsOnStartup)
            {
                CheckPortConnection();
            }

            if (txtTerminal.CheckForUpdatesOnStartup)
            {
                // A silent check never calls ReportProgress. That matters because no frmAsync is
                // created for it, and the progress handler writes to _FrmAsync. Silent mode hides
                // only the "no update" and "unable to check" boxes; a newer version still prompts.
                RunCodeWithDelay(3000, () =>
                {
                    bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Check", "Silent" });
                });

            }

            // The first scrape waits 2 seconds so that text printed after connecting has reached
            // the terminal.
            RunCodeWithDelay(2000, () =>
            {
                UpdateStatusBar();
            });
        }

        private void CheckPortConnection()
        {
            // An existing port that did not open is reported as busy.
            if (_Serial != null && !_Serial.IsOpen)
            {
                MessageBox.Show(this, "The selected COM port is busy.\nIt may be in use by another program", "Serial communication error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #endregion

        #region Event Handling


        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Order matters: settings are restored before the toolbar icons are sized, and Connect
        /// must run before anything that uses _Serial, _Remote or _DeviceHelper. The delayed steps
        /// run after the form is shown.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            RestoreFormSettings();

            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);



            SetToolbarIcons();

            // Each argument is lowercased and compared whole, so INSTALL matches but /install or
            // --install does not.
            bool _IsAfterInstall = args.Select(_S => _S.ToLower()).Contains("install");

            // Settings are forced open right after an install even when the saved option is off.
            bool _ShowSettings = txtTerminal.ShowSettingsOnStartup | _IsAfterInstall;

            Connect(_ShowSettings, _IsAfterInstall);

            // Same whole-argument match as for install, with the word pro.
            _IsPro = args.Select(_S => _S.ToLower()).Contains("pro");
            ToggleProMode(_IsPro);

            // Attach Capture error event for the terminal.
            txtTerminal.CaptureError += new EventHandler<TerminalControl.CaptureErrorEventArgs>(TxtTerminal_CaptureError);

            RunCodeWithDelay(250, () =>
                {
                    // Sends a bare carriage return 250 ms after load and then focuses the
                    // terminal.
                    txtTerminal.SendCommand(_NewLine, false);
                    txtTerminal.Focus();
                });

            RunCodeWithDelay(3000, () =>
                {
                    // After an install, the window steps behind other windows 3 seconds after
                    // load.
                    if (_IsAfterInstall)
                    {
                        this.SendToBack();
                    }
                });




        }

        /// <summary>
        /// Shows or hides the pro-only menu items together; it is used at load and by the keyboard
        /// toggle.
        /// </summary>
        private void ToggleProMode(bool isPro)
        {
            localEchoToolStripMenuItem.Visible = gen3TestToolStripMenuItem.Visible = isPro;

            scriptsToolStripMenuItem.Visible = isPro;

            xModemReceiveToolStripMenuItem.Visible = xModemSendToolStripMenuItem.Visible = isPro;
            gen3TestToolStripMenuItem.Visible = false;
        }

        private void _Serial_StreamReceived(object sender, SerialCommunication.SerialStreamData e)
        {

        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Restores the saved window settings again whenever the display configuration changes.
            RestoreFormSettings();
        }

        private void txtTerminal_SettingsChanged(object sender, TerminalControl.OptionsEventArgs e)
        {
            // Port settings take effect asynchronously, so the busy check and the status refresh
            // wait 2 seconds.
            RunCodeWithDelay(2000, () =>
                {
                    CheckPortConnection();
                    UpdateStatusBar();
                });
        }

        private void txtTerminal_SerialKeyPressed(object sender, Logic.TerminalControl.SerialKeyPressEventArgs e)
        {

            // Only Ctrl+C and Enter schedule a status refresh, 2 seconds later. While remote is in
            // any connected state, a forced status update is also scheduled.
            if (e.ControlC || e.Enter)
            {
                RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });

                if (this._Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Disconnected)
                {
                    RunCodeWithDelay(2000, () =>
                    {
                        _Remote.ForceUpdateStatus();
                    });
                }

            }

        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveFormSettings();
            // Settings are saved before the port is closed.
            _Serial.Close();
        }

        #endregion


        #region Software Update

        private void btnCheckUpdate_Click(object sender, EventArgs e)
        {
            // A new dialog is made before the worker starts, because the progress handler writes
            // to _FrmAsync.
            _FrmAsync = new frmAsync("Software update", string.Empty, false);
            // Make synchro request
            bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Check", "Normal" });
            // ShowDialog blocks here while the worker runs, and RunWorkerCompleted closes the
            // dialog. If the completion handler starts the next stage, that stage's dialog is
            // shown modally from inside the handler, so the stages nest modal loops.
            _FrmAsync.ShowDialog();
        }

        /// <summary>
        /// Runs one of three stages chosen by argument[0]: Check takes [action, Silent|Normal],
        /// Download takes [action, version, file name, MD5], and Prepare takes [action, package
        /// path, MD5]. Every result array starts with the action name, which is what
        /// RunWorkerCompleted branches on.
        /// </summary>
        private void bgwSoftwareUpdate_DoWork(object sender, DoWorkEventArgs e)
        {

            // The OR adds TLS 1.2 to whatever protocols are already enabled instead of replacing
            // them.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            string _Action = (string)((object[])e.Argument)[0];

            if (string.Compare(_Action, "Check") == 0)
            {

                // Compared case-insensitively; any value other than Silent counts as a normal,
                // visible check.
                bool _IsSilent = string.Compare((string)((object[])e.Argument)[1], "Silent", true) == 0;

                if (!_IsSilent)
                {
                    bgwSoftwareUpdate.ReportProgress(1, new object[] { "Check", "Checking for update" });
                }
                bool _Success = true;

                // Load _IndexFile
                string _IndexFile = null;

                ControlHelper.Platform _Plat = ControlHelper.GetPlatform();
                // Mac asks for the _MAC index, Linux for _LINUX, and every other platform for the
                // index with no suffix.
                string _OS = _Plat == ControlHelper.Platform.Mac ? "_MAC" : _Plat == ControlHelper.Platform.Linux ? "_LINUX" : string.Empty;

                // The GUID in N format (32 hex digits) makes every URL unique, so no cache can
                // return an older index; the cache policy and headers also ask for no caching.
                WebRequest _Request = WebRequest.Create( _SoftwareUpdateServer + string.Format("TorsaNexinal_Index{0}.txt?NoCache={1}",_OS,Guid.NewGuid().ToString("N")));
                _Request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                _Request.Headers.Add("pragma", "no-cache");
                _Request.Headers.Add("cache-control", "no-cache");

                try
                {
                    using (WebResponse _Response = _Request.GetResponse())
                    {
                        using (Stream _ResponseStream = _Response.GetResponseStream())
                        {
                            // Read to its end: the index may come in pieces, or with no length.
                            MemoryStream _Bytes = new MemoryStream();
                            _ResponseStream.CopyTo(_Bytes);
                            _ResponseStream.Flush();
                            _IndexFile = Encoding.ASCII.GetString(_Bytes.ToArray());
                        }
                        _Response.Close();
                    }
                    _Request.Abort();
                }
                catch (WebException)
                {
                    _Success = false;
                }


                if (_Success)
                {
                    // Splits on both CR and LF characters and drops empty lines, so the index
                    // works with either line ending. The first line is expected to be "<package
                    // file> <MD5>".
                    string[] _Lines = _IndexFile.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string[] _FileParts = _Lines[0].Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // The name is split on underscores after its last extension is removed:
                    // X_Y_Z_2.1.0.zip becomes X, Y, Z, 2.1.0, so part [3] is 2.1.0.
                    string[] _NameParts = Path.GetFileNameWithoutExtension(_FileParts[0]).Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // Layout read by RunWorkerCompleted: [3] version, [4] name part [1], [5]
                    // package file, [6] MD5. The Trim also removes a trailing CR left when
                    // Environment.NewLine is LF only.
                    e.Result = new object[] { "Check", _Success, _IsSilent, _NameParts[3], _NameParts[1], _FileParts[0], _FileParts[1].Trim() };
                }
                else
                {
                    // A failed check carries only three items; the completion handler reads no
                    // further when _Success is false.
                    e.Result = new object[] { "Check", _Success, _IsSilent };
                }
            }
            else if (string.Compare(_Action, "Download") == 0)
            {

                // The -1 values are boxed longs because ProgressChanged unboxes them as long. They
                // show an indeterminate "Downloading update..." until real byte counts arrive.
                bgwSoftwareUpdate.ReportProgress(1, new object[] { "Download", -1L, -1L });

                bool _Success = true;


                string _Version = (string)((object[])e.Argument)[1];
                string _Filename = (string)((object[])e.Argument)[2];
                string _MD5 = (string)((object[])e.Argument)[3];

                // Download update package
                string _PackageUrl = _SoftwareUpdateServer + string.Format("{0}?NoCache={1}", _Filename, Guid.NewGuid().ToString("N"));

                // The download runs asynchronously on WebClient, while this worker thread polls
                // the _DownloadDone flag that the events below set.
                WebClient _Client = new WebClient();
                bool _DownloadDone = false;
                int _Timeout = 60000;
                // Serves two purposes. It throttles progress to one report per second, and it is
                // the baseline for the 60-second timeout. Because it is reset at each report, the
                // timeout counts from the last report, not from the start. A download that keeps
                // reporting never times out, while one that goes quiet for 60 seconds is
                // cancelled.
                DateTime _Elapsed = DateTime.Now;
                _Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler((_s, _e) =>
                    {
                        if (!_DownloadDone)
                        {
                            if (DateTime.Now.Subtract(_Elapsed).TotalMilliseconds > 1000)
                            {
                                // Report progress maximum every 1 second
                                bgwSoftwareUpdate.ReportProgress(1, new object[] { "Download", _e.BytesReceived, _e.TotalBytesToReceive });
                                _Elapsed = DateTime.Now;
                            }
                        }
                    });

                // Completion, whether it succeeds, fails or is cancelled, ends the polling loop;
                // an error marks the download as failed.
                _Client.DownloadFileCompleted += new AsyncCompletedEventHandler((_s, _e) =>
                    {
                        _DownloadDone = true;
                        if (_e.Error != null)
                        {
                            // Deal with error
                            _Success = false;
                        }
                    });

                string _DownloadFile = null;

                try
                {
                    // Clean updates folder
                    string _DownloadFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName, "Updates"), _Version);

                    // The version folder under the user's ApplicationData\<product>\Updates is
                    // deleted and recreated. That leaves extraction an empty folder, since
                    // ZipFile.ExtractToDirectory throws when a file it writes already exists.
                    if (Directory.Exists(_DownloadFolder))
                    {
                        Directory.Delete(_DownloadFolder, true);
                    }
                    Thread.Sleep(1000);

                    Directory.CreateDirectory(_DownloadFolder);

                    _DownloadFile = Path.Combine(_DownloadFolder, "Release.upd");

                    // Returns at once; the file lands at <folder>\Release.upd.
                    _Client.DownloadFileAsync(new Uri(_PackageUrl), _DownloadFile);

                }
                catch (WebException)
                {
                    _DownloadDone = true;
                    _Success = false;
                }

                // Checks every 200 ms until completion or until 60 seconds pass without a progress
                // report.
                while (!_DownloadDone && DateTime.Now.Subtract(_Elapsed).TotalMilliseconds < _Timeout)
                {
                    System.Threading.Thread.Sleep(200);
                }
                // A download that stalled is stopped and fails.
                if (!_DownloadDone)
                {
                    _Client.CancelAsync();
                    _Success = false;
                }
                _Client.Dispose();

                // _DownloadFile stays null if the folder step failed; the completion handler
                // treats an empty path as a failed download.
                e.Result = new object[] { "Download", _Success, _DownloadFile, _MD5 };

            }
            else if (string.Compare(_Action, "Prepare") == 0)
            {

                // Verifies the package against the MD5 from the index, extracts it beside itself
                // and deletes it. The result carries the folder, which is null when verification
                // fails.
                bool _Success = true;
                bgwSoftwareUpdate.ReportProgress(1, new object[] { "Prepare", "Verifying download" });

                string _DownloadFileTemp = (string)((object[])e.Argument)[1];
                string _MD5 = (string)((object[])e.Argument)[2];

                string _Folder = null;

                _Success = DataConversion.VerifyMD5(_DownloadFileTemp, _MD5);

                if (_Success)
                {
                    bgwSoftwareUpdate.ReportProgress(1, new object[] { "Prepare", "Extracting Update" });
                    try
                    {
                        _Folder = Path.GetDirectoryName(_DownloadFileTemp);
                        // Extracts into the same version folder that holds Release.upd, so the
                        // installer ends up beside where the package was.
                        ZipFile.ExtractToDirectory(_DownloadFileTemp, _Folder);
                        Thread.Sleep(1000);
                        File.Delete(_DownloadFileTemp);
                    }
                    catch (Exception)
                    {
                        _Success = false;
                    }
                }
                e.Result = new object[] { "Prepare", _Success, _Folder };
            }
        }

        /// <summary>
        /// Every report first returns the dialog to an indeterminate bar with cancelling disabled;
        /// only a report with real byte counts switches to a determinate bar with cancelling
        /// enabled.
        /// </summary>
        private void bgwSoftwareUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string _Action = (string)((object[])e.UserState)[0];

            _FrmAsync.AutoProgress = true;
            _FrmAsync.AllowCancel = false;

            if (string.Compare(_Action, "Check") == 0)
            {
                string _Description = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Description;
            }
            else if (string.Compare(_Action, "Download") == 0)
            {

                long _Transferred = (long)((object[])e.UserState)[1];
                long _TotalBytes = (long)((object[])e.UserState)[2];

                // Not sure total bytes, so let async take over.
                if (_Transferred == -1)
                {
                    _FrmAsync.Description = "Downloading update...";
                }
                else
                {
                    _FrmAsync.AutoProgress = false;
                    _FrmAsync.AllowCancel = true;
                    // Floor of the ratio times 100: 1,536,000 of 6,144,000 bytes gives 25, and the
                    // {2:0.0} format then shows it as 25.0%.
                    int _PercentComplete = Convert.ToInt32(Math.Floor(((double)_Transferred / (double)_TotalBytes) * 100));
                    _FrmAsync.Description = string.Format("Downloading {0} of {1}. [{2:0.0}%]", DataConversion.GetLengthString(_Transferred), DataConversion.GetLengthString(_TotalBytes), _PercentComplete);
                    _FrmAsync.Progress = _PercentComplete;
                }
            }
            else if (string.Compare(_Action, "Prepare") == 0)
            {
                string _Description = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Description;
            }
        }

        /// <summary>
        /// Drives the update chain: Check, then a prompt and Download, then Prepare, then a prompt
        /// and the installer launch followed by exit. Each next stage starts from here with a new
        /// modal frmAsync, after the previous dialog is closed.
        /// </summary>
        private void bgwSoftwareUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string _Action = (string)((object[])e.Result)[0];

            // Silent checks never create a dialog, so a check started at load may find none here.
            if (_FrmAsync != null)
            {
                _FrmAsync.Close();
            }

            if (string.Compare(_Action, "Check") == 0)
            {
                bool _Success = (bool)((object[])e.Result)[1];
                bool _Silent = (bool)((object[])e.Result)[2];

                if (_Success)
                {
                    string _Version = (string)((object[])e.Result)[3];
                    string _RemoteFile = (string)((object[])e.Result)[4];
                    string _Filename = (string)((object[])e.Result)[5];
                    string _MD5 = (string)((object[])e.Result)[6];

                    // Version compares each component as a number: remote 2.10.0 against installed
                    // 2.9.3 counts as newer, where a plain string comparison would not.
                    Version _CurrentVersion = new Version(Application.ProductVersion);
                    Version _RemoteVersion = new Version(_Version);

                    // Only a strictly higher version offers the update; an equal or lower one
                    // counts as up to date.
                    if (_RemoteVersion.CompareTo(_CurrentVersion) > 0)
                    {
                        string _Content = string.Format("Update found.\nInstalled version: {0}.\nLatest version: {1}.\n\nContinue with update?", _CurrentVersion, _RemoteVersion);
                        DialogResult _Dr = MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (_Dr == DialogResult.Yes)
                        {
                            _FrmAsync = new frmAsync("Software update", string.Empty, false);
                            // Make synchro request
                            bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Download", _Version, _Filename, _MD5 });
                            _FrmAsync.ShowDialog();
                        }
                    }
                    else
                    {
                        if (!_Silent)
                        {
                            string _Content = string.Format("There are no updates available.\nInstalled version: {0}.", _CurrentVersion);
                            MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
                else
                {
                    if (!_Silent)
                    {
                        string _Content = "Unable to check for updates.\nInternet access may be unavailable.";
                        MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else if (string.Compare(_Action, "Download") == 0)
            {
                if ((bool)((object[])e.Result)[1])
                {
                    string _DownloadFileTemp = (string)((object[])e.Result)[2];
                    string _MD5 = (string)((object[])e.Result)[3];

                    // A reported success with no file path gets the same message as a failed
                    // download.
                    if (!string.IsNullOrEmpty(_DownloadFileTemp))
                    {
                        _FrmAsync = new frmAsync("Software update", string.Empty, false);
                        // Make synchro request
                        bgwSoftwareUpdate.RunWorkerAsync(new object[] { "Prepare", _DownloadFileTemp, _MD5 });
                        _FrmAsync.ShowDialog();
                    }
                    else
                    {
                        string _Content = "Unable to download update.\nInternet access may be unavailable.";
                        MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {

                    string _Content = "Unable to download update.\nInternet access may be unavailable.";
                    MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else if (string.Compare(_Action, "Prepare") == 0)
            {
                if ((bool)((object[])e.Result)[1])
                {
                    string _PreparedFolder = (string)((object[])e.Result)[2];

                    // A success with no folder ends silently, with no installer launched.
                    if (!string.IsNullOrEmpty(_PreparedFolder))
                    {
                        string _Content = "New version downloaded and verified.\nTorsaNex needs to shut down to start the update.\nContinue?";
                        DialogResult _Dr = MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (_Dr == DialogResult.Yes)
                        {

                            ControlHelper.Platform _Plat = ControlHelper.GetPlatform();
                            // The installer is expected in the extracted folder as a fixed base
                            // name with dmg on Mac, msi on Windows and an empty extension on other
                            // platforms.
                            string _FileExt = _Plat == ControlHelper.Platform.Mac ? "dmg" : _Plat == ControlHelper.Platform.Windows ? "msi" : string.Empty;

                            Process _Process = new Process() { StartInfo = ControlHelper.ShellStartInfo(Path.Combine(_PreparedFolder, "TorsaNex." + _FileExt)) };
                            // Started through the shell before the window closes, so the installer
                            // runs after this process exits.
                            _Process.Start();

                            // Delay to give time to close app.
                            Thread.Sleep(250);
                            this.Close();
                            Application.Exit();
                            // Under Mono, Application.Exit ends only the innermost of the update dialogs' modal loops.
                            Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    string _Content = "Unable to verify and extract update package.\nThe downloaded file may have been corrupted";
                    MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                string _Content = "Unable to verify and extract update package.\nThe downloaded file may have been corrupted";
                MessageBox.Show(this, _Content, "Software update", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion

        #region Toolbar functions

        private void btnSettings_Click(object sender, EventArgs e)
        {
            // Shows only the port part of the options; the return value is ignored here, unlike at
            // startup.
            txtTerminal.ShowOptions(frmTerminalControlSettings.OptionsType.ComPortOnly, false);
            txtTerminal.Focus();
        }

        private async void btnWakeUp_Click(object sender, EventArgs e)
        {
            // As a remote client the wake-up is sent to the host as a relayed text message instead
            // of touching the serial port.
            if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                await _Remote.RelayMessageToHost("Wake-UP.");
            }
            else
            {
                // Runs on a separate thread so the UI keeps pumping while the wake-up sequence
                // talks to the instrument; the status bar is refreshed 3 seconds after starting
                // it.
                Thread _T = new Thread(new ThreadStart(() =>
                    {
                        _DeviceHelper.WakeUp_Fast();
                    }));

                _T.Start();
                RunCodeWithDelay(3000, UpdateStatusBar);
            }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Copies the selection when there is one, otherwise the whole terminal text.
            string _Text = txtTerminal.SelectionLength > 0 ? txtTerminal.SelectedText : txtTerminal.Text;
            ControlHelper.SendToClipboard(_Text);

        }

        private void btnPaste_Click(object sender, EventArgs e)
        {
            // Locally the clipboard text is sent to the instrument; as a remote client it is only
            // printed into the terminal.
            if (this._Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
            {
                txtTerminal.SendCommand(ControlHelper.GetFromClipBoard(), false);
            }
            else
            {
                txtTerminal.PrintMessage(ControlHelper.GetFromClipBoard());
            }
        }

        private void btnPasteDate_Click(object sender, EventArgs e)
        {

            // Subscribes only when no window is open, because closing the window clears all
            // subscribers and an open window already has this handler.
            if (!frmDateTime.HasInstance)
            {
                frmDateTime.DateTimePasted += new EventHandler<frmDateTime.DateTimeEventArgs>(async (_s, _e) =>
                {
                    if (this._Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
                    {
                        // The invariant culture fixes the form month/day/year and 24-hour time
                        // with slashes, whatever the PC's regional settings. Locally the text goes
                        // to the instrument; as a client it is relayed with a trailing carriage
                        // return.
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

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes the status-bar text as it stands, so the About box shows N/A when nothing has
            // been scraped yet.
            frmAbout _About = new frmAbout(_Serial, lblConfiguration.Text, lblSerialNumber.Text);
            _About.ShowDialog();
        }


        #endregion

        #region Firmware Update

        private void btnUpdateFirmware_Click(object sender, EventArgs e)
        {
            StartUpdate();
        }

        /// <summary>
        /// Asks for the admin password, prefilled with the last one used; an empty or cancelled
        /// answer stops the update. Non-.ahx files ask for an upload speed, while .ahx files always
        /// use 57600 without asking. The worker gets [password, file path, speed].
        /// </summary>
        private void StartUpdate()
        {
            string _Password = frmPassword.ShowForm("Please provide the admin password required to perform the firmware update.", "Firmware Update", _AdminPassword);

            if (!string.IsNullOrEmpty(_Password))
            {
                _AdminPassword = _Password;

                if (ofdUpdate.ShowDialog() == DialogResult.OK)
                {
                    // The test is a substring match on the lowercased extension, so .AHX counts as
                    // ahx and takes the fixed-speed branch.
                    if (!Path.GetExtension(ofdUpdate.FileName).ToLower().Contains("ahx"))
                    { 
                    // Select upload speed.
                    List<frmChoices.Options.Items> _Speeds = new List<frmChoices.Options.Items>();

                    // One choice per baud-rate enum value, labelled with its integer value, with
                    // _DownloadBaudRate preselected.
                    foreach (SerialCommunication.BaudRates _B in Enum.GetValues(typeof(SerialCommunication.BaudRates)))
                    {
                        _Speeds.Add(new frmChoices.Options.Items() { Description = ((int)_B).ToString(), Value = _B, Selected = _B == _DownloadBaudRate });
                    }

                    List<object> _Result = frmChoices.ShowForm(new frmChoices.Options() { Title = "Upload Speed", Header = "Select the baud rate for the firmware update.", Multiple = false, ChoiceItems = _Speeds, DropDown = true }, true, 248);

                     // A null result means the user dismissed the choice, and no update starts;
                     // [0] is the Value of the chosen item.
                     if (_Result != null)
                    {
                        SerialCommunication.BaudRates _DownloadSpeed = (SerialCommunication.BaudRates)_Result[0];

                        _FrmAsync = new frmAsync("Firmware update", string.Empty, false);

                        // Cancel in the progress dialog is passed to DeviceHelper.CancelEvent.
                        _FrmAsync.Cancel += new EventHandler<EventArgs>((_s, _e) =>
                        {
                            _DeviceHelper.CancelEvent();
                        });
                        bgwUpdate.RunWorkerAsync(new object[] { _Password, ofdUpdate.FileName, _DownloadSpeed });
                        _FrmAsync.ShowDialog();
                    }

                    }
                    else
                    {
                        _FrmAsync = new frmAsync("Firmware update", string.Empty, false);
                        _FrmAsync.Cancel += new EventHandler<EventArgs>((_s, _e) =>
                        {
                            _DeviceHelper.CancelEvent();
                        });
                        bgwUpdate.RunWorkerAsync(new object[] { _Password, ofdUpdate.FileName, SerialCommunication.BaudRates.n057600 });
                        _FrmAsync.ShowDialog();
                    }
                }

            }
        }

        private void bgwUpdate_DoWork_original(object sender, DoWorkEventArgs e)
        {
            string _Password = (string)((object[])e.Argument)[0];
            string _FilePath = (string)((object[])e.Argument)[1];

            // Get selected upload baud rate
            SerialCommunication.BaudRates _DownloadSpeed = (SerialCommunication.BaudRates)((object[])e.Argument)[2];

            bool _Success = true;

            // True if needs to exit PicoDos before exiting.
            bool _IsInPicoDos = false;

            // if file is app set app flag
            bool _IsApp = string.Compare(Path.GetExtension(_FilePath), ".app", true) == 0;

            // Save current baud rate so we can restore after the update.
            SerialCommunication.BaudRates _OriginalBaudRate = _Serial.iBaudRate;

            bgwUpdate.ReportProgress(1, new object[] { false, "Preparing update." });

            // Take to link and wake up.
            _DeviceHelper.WakeUp(3);

            if (_Success)
            {
                _Success = _DeviceHelper.EnterPicoDos(_Password, true);
                _IsInPicoDos = true;
            }

            _DeviceHelper.UploadProgress += new EventHandler<DeviceHelper.DataTransferEventArgs>((_s, _e) =>
                {
                    if (_e.Error)
                    {
                        _Success = false;
                    }
                    else
                    {
                        bgwUpdate.ReportProgress(1, new object[] { true, _e });
                    }
                });

            if (_Success)
            {
                _Success = _DeviceHelper.UploadProgram_CF2(_FilePath, _DownloadSpeed);
            }

            if (_Success)
            {
                bgwUpdate.ReportProgress(1, new object[] { false, "Checking update." });
            }
            if (_Success)
            {
                _Success = _DeviceHelper.SendCR(DeviceHelper.States.Pico, 5000);
            }

            if (_Success)
            {
                _Success = _DeviceHelper.SendYes();
            }

            if (_Success)
            {
                _Success = _DeviceHelper.SendCurrentTime(DeviceHelper.States.Pico);
            }

            if (_Success)
            {
                _Success = _DeviceHelper.SendCR(DeviceHelper.States.TimePrompt, 2000);
            }

            if (_Success)
            {
                bgwUpdate.ReportProgress(1, new object[] { false, "Finalizing update." });
            }

            if (_IsApp)
            {
                // If app we need to exit picodos after pressing ctrl+c
                if (_Success)
                {
                    _Success = _DeviceHelper.EnterPicoDos(_Password, false);
                }
                if (_Success)
                {
                    _Success = _DeviceHelper.ExitPicoDos(true, _OriginalBaudRate);
                }
            }

            e.Result = new object[] { _Success, _IsInPicoDos };
        }

        private  void bgwUpdate_DoWork_TakeToG(object sender, DoWorkEventArgs e)
        {
            string _Password = (string)((object[])e.Argument)[0];
            string _FilePath = (string)((object[])e.Argument)[1];

            // Get selected upload baud rate
            SerialCommunication.BaudRates _DownloadSpeed = (SerialCommunication.BaudRates)((object[])e.Argument)[2];

            bool _Success = true;
            // True if needs to exit PicoDos before exiting.
            bool _IsInPicoDos = false;
            // if file is app set app flag
            bool _IsApp = string.Compare(Path.GetExtension(_FilePath), ".app", true) == 0;
            // Save current baud rate so we can restore after the update.
            SerialCommunication.BaudRates _OriginalBaudRate = _Serial.iBaudRate;

            bgwUpdate.ReportProgress(1, new object[] { false, "Preparing update." });

            // Take to link and wake up.
            _DeviceHelper.WakeUp(3);

            if (_Success)
            {
                _Success = _DeviceHelper.EnterPicoDos(_Password,false);
                _IsInPicoDos = true;
            }


            _DeviceHelper.UploadProgress += new EventHandler<DeviceHelper.DataTransferEventArgs>((_s, _e) =>
            {
                if (_e.Error)
                {
                    _Success = false;
                }
                else
                {
                    bgwUpdate.ReportProgress(1, new object[] { true, _e });
                }
            });

            if (_Success)
            {
                _Success = _DeviceHelper.UploadProgram_CF2(_FilePath, _DownloadSpeed);
            }


            e.Result = new object[] { _Success, _IsInPicoDos };
        }

        // format and Save At the end 
        private void bgwUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // Wakes the instrument, enters its password-protected mode, and uploads with the TT8
            // routine for .ahx files or the CF2 routine otherwise. It then optionally sends S to
            // format and save. The result array is [success, still-in-mode, isApp, needFormat,
            // isAHX].
            string _Password = (string)((object[])e.Argument)[0];
            string _FilePath = (string)((object[])e.Argument)[1];

            // Get selected upload baud rate
            SerialCommunication.BaudRates _DownloadSpeed = (SerialCommunication.BaudRates)((object[])e.Argument)[2];

            bool _Success = true;

            // True if needs to exit PicoDos before exiting.
            bool _IsInPicoDos = false;

            // if file is app set app flag
            bool _IsApp = string.Compare(Path.GetExtension(_FilePath), ".app", true) == 0;

            // check if device configuration is MMP
            bool _NeedFormat = ( lblConfiguration.Text.ToUpper().Contains("MMP") );

            // check if file is ahx
            bool _IsAHX = (string.Compare(Path.GetExtension(_FilePath), ".ahx", true) == 0);


            // Formatting is needed when the configuration shown in the status bar or the firmware
            // file name contains MMP, compared in upper case; .app files never format.
            if (_NeedFormat == false )
            _NeedFormat = ( Path.GetFileName(_FilePath).ToUpper().Contains("MMP") );

            if (_IsApp)
            {
                _NeedFormat = false;
            }

            bgwUpdate.ReportProgress(1, new object[] { false, "Preparing update." });

            // Take to link and wake up.
            _DeviceHelper.WakeUp(3);

            if (_Success)
            {
                _Success = _DeviceHelper.EnterPicoDos(_Password,false);
                // Set whether or not entry worked, and cleared only after a successful upload. Any
                // failure from here on therefore reaches the completion handler with the flag
                // true.
                _IsInPicoDos = true;
            }

            // A transfer error marks the update as failed; other packets are forwarded as progress
            // with the leading flag true.
            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = new EventHandler<DeviceHelper.DataTransferEventArgs>((_s, _e) =>
                {
                    if (_e.Error)
                    {
                        _Success = false;
                    }
                    else
                    {
                        bgwUpdate.ReportProgress(1, new object[] { true, _e });
                    }
                });
            _DeviceHelper.UploadProgress += _Progress;

            if (_Success)
            {
                if (_IsAHX)
                {
                    _Success = _DeviceHelper.UploadProgram_TT8(_FilePath, _DownloadSpeed);
                }
                else
                {
                    _Success = _DeviceHelper.UploadProgram_CF2(_FilePath, _DownloadSpeed); 
                }
            }
            // The handler is removed after the upload, so repeated updates on the long-lived
            // _DeviceHelper do not pile up handlers.
            _DeviceHelper.UploadProgress -= _Progress;


            if (_Success)
            {
                _IsInPicoDos = false;
            }

            // You need to format and save new dat
            // and then save it for power fail.
            if (_NeedFormat)
            {
                // format
                if (_Success)
                {
                    bgwUpdate.ReportProgress(1, new object[] { false, "Formatting and saving..." });
                    // Runs only after a successful upload; the sent command is expected to bring
                    // the instrument back to its main menu.
                    _Success = _DeviceHelper.SendS(DeviceHelper.States.MainMenu, 30000);
                }
            }

            e.Result = new object[] { _Success, _IsInPicoDos, _IsApp, _NeedFormat , _IsAHX};

        }


        /// <summary>
        /// The leading flag picks the mode. True is a transfer packet, shown as a determinate bar
        /// with cancelling enabled. False is a stage text, shown as an indeterminate bar with
        /// cancelling disabled.
        /// </summary>
        private void bgwUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bool _Data = (bool)((object[])e.UserState)[0];

            _FrmAsync.AutoProgress = !_Data;
            _FrmAsync.AllowCancel = _Data;

            if (_Data)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];
                // The text rounds while the bar floors: 99.6% reads 100% in the text while the bar
                // stops at 99.
                _FrmAsync.Description = string.Format("{0} of {1}. [{2:0}%]", _Args.TransferedBytesString, _Args.TotalBytesString, _Args.PercentComplete);
                _FrmAsync.Progress = Convert.ToInt32(Math.Floor(_Args.PercentComplete));
            }
            else
            {
                string _Description = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Description;
            }
        }

        private void bgwUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Items [2] to [4] are read only on success; the failure branch needs just the first
            // two.
            bool _Success = (bool)((object[])e.Result)[0];
            bool _NeedExit = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null)
            {
                _FrmAsync.Close();
            }

            // Delay 250ms to ensure screen is refreshed
            RunCodeWithDelay(250, () =>
            {
                // The refresh runs 250 + 2000 = 2250 ms after completion.
                RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });
            });


            if (_Success)
            {
                bool _IsApp = (bool)((object[])e.Result)[2];
                bool _IsFormat = (bool)((object[])e.Result)[3];
                bool _IsAHX = (bool)((object[])e.Result)[4];

                bool _IsStandard = !(_IsApp) && !(_IsFormat) && !(_IsAHX) ;

                // The first matching type picks the message: app, then format, then ahx, then
                // standard. Only the format case adds the reminder about Ctrl+C.
                string _Message = (_IsApp) ? "Update complete. The system will now restart." :
                                  (_IsFormat) ? "Update complete. The system will now restart.\nPlease remember to type Ctrl+C during the\nauto-deployment count down." :
                                  (_IsAHX) ? "Update complete. The system will now restart." :
                                  (_IsStandard) ? "Update complete." :
                                  string.Empty;

                MessageBox.Show(this, _Message, "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // After the message, app and standard updates send G, format updates send the
                // auto-exec command, and .ahx updates send nothing more.
                if (_IsApp | _IsStandard )
                {
                    // No need to reply so don't pass any match or retries
                    _DeviceHelper.SendG();
                }
                else if (_IsFormat)
                {
                    // Sent after the message box is dismissed, so the user reads the Ctrl+C
                    // reminder first.
                    _DeviceHelper.SendAutoExec();
                }
            }
            else if (_NeedExit)
            {
                // Any failure keeps the flag set, so a failed update always ends with this
                // password message.
                string _Message = "Unable to start update.\nPlease check the administrator password.";
                MessageBox.Show(this, _Message, "Update incomplete", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Delay 250ms to ensure screen is refreshed
            RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });


        }

        #endregion

        #region Data Capture

        private void btnCaptureStart_Click(object sender, EventArgs e)
        {
            // Capture
            bool _Cancel = false;


            // The overwrite prompt is off because the code asks its own append-or-overwrite
            // question below.
            SaveFileDialog _Sfd = new SaveFileDialog() { Filter = "Text Files|*.txt", OverwritePrompt = false };
            if (_Sfd.ShowDialog() == DialogResult.OK)
            {

                if (txtTerminal.ShowCaptureFolderTypeWarning)
                {
                    // Built from a local path, the Uri is a file URI; IsUnc is true for a share
                    // path such as \\server\share\file.txt.
                    Uri _Uri = new Uri(_Sfd.FileName);
                    // A root on a removable, network or other non-fixed drive counts as risky as
                    // well.
                    if (_Uri.IsUnc || new DriveInfo(Path.GetPathRoot(_Sfd.FileName)).DriveType != DriveType.Fixed)
                    {
                        List<object> _Ret = frmChoices.ShowForm(new frmChoices.Options() { Title = "File Location Warning", Header = "The selected path apperas to be a network or removable drive. Data loss may occur if the path becomes unavailable during capture.", Multiple = false, ChoiceItems = new List<frmChoices.Options.Items>() { new frmChoices.Options.Items() { Value = 1, Selected = true, Description = "Cancel and select a different path." }, new frmChoices.Options.Items() { Value = 2, Selected = false, Description = "Continue with file capture. Not recommended." } } }, true, 380);

                        // Closing the warning without a choice abandons the capture; choice 1
                        // cancels and choice 2 continues.
                        if (_Ret == null)
                        { return; }
                        else if (Convert.ToInt32(_Ret[0]) == 1)
                        {
                            _Cancel = true;
                        }
                        else if (Convert.ToInt32(_Ret[0]) == 2) { }
                    }
                }

                // One file cannot be the target of two active captures at once.
                if (!_Cancel && !txtTerminal.ActiveCaptures.Contains(_Sfd.FileName))
                {
                    if (File.Exists(_Sfd.FileName))
                    {
                        // Closing this choice cancels. Choice 1 appends to the existing file;
                        // choice 2 deletes it first, so the capture starts fresh.
                        List<object> _Ret = frmChoices.ShowForm(new frmChoices.Options() { Title = "File already exists", Header = "Please choose how to proceed:", Multiple = false, ChoiceItems = new List<frmChoices.Options.Items>() { new frmChoices.Options.Items() { Value = 1, Selected = true, Description = "Append new capture to end of file." }, new frmChoices.Options.Items() { Value = 2, Selected = false, Description = "Override file with new capture." } } }, false, 248);

                        if (_Ret == null)
                        {
                            _Cancel = true;
                        }
                        else if (Convert.ToInt32(_Ret[0]) == 1) { }
                        else if (Convert.ToInt32(_Ret[0]) == 2)
                        {
                            File.Delete(_Sfd.FileName);
                        }

                    }

                    if (!_Cancel)
                    {
                        txtTerminal.StartCapture(_Sfd.FileName);
                        // Start is disabled while a capture runs, so these buttons start at most
                        // one capture at a time.
                        btnCaptureStart.Enabled = startCaptureToolStripMenuItem.Enabled = false;
                        btnCaptureStop.Enabled = endCaptureToolStripMenuItem.Enabled = true;

                        lblCaptureStatus.Text = "Capturing";
                        lblCaptureStatus.BackColor = Color.Yellow;
                        lblCaptureStatus.ToolTipText = string.Format("{0}", _Sfd.FileName);

                    }

                }
                else if (!_Cancel)
                {
                    MessageBox.Show(this, "The selected file is in use by an active capture", "Active Capture", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void btnCaptureStop_Click(object sender, EventArgs e)
        {
            // Capture
            txtTerminal.StopCapture(txtTerminal.ActiveCaptures[0]);
            // Stops the first active capture in the list, which is the one started from these
            // buttons.
            btnCaptureStart.Enabled = startCaptureToolStripMenuItem.Enabled = true;
            btnCaptureStop.Enabled = endCaptureToolStripMenuItem.Enabled = false;

            lblCaptureStatus.Text = "Not capturing";
            lblCaptureStatus.BackColor = SystemColors.Control;
            lblCaptureStatus.ToolTipText = string.Empty;
        }

        private void btnCaptureOpen_Click(object sender, EventArgs e)
        {
            // Capture
            if (txtTerminal.SessionCaptures.Length > 0)
            {
                // Flushes captured data first, so the newest session capture opened below is up to
                // date.
                txtTerminal.SaveCaptures();
                Process _Process = new Process() { StartInfo = ControlHelper.ShellStartInfo(txtTerminal.SessionCaptures[txtTerminal.SessionCaptures.Length - 1]) };
                _Process.Start();
            }
            else
            {
                MessageBox.Show(this, "There is no active capture to open", "Open Capture", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void TxtTerminal_CaptureError(object sender, Logic.TerminalControl.CaptureErrorEventArgs e)
        {
            // Later captured data goes to the restored path, so the tooltip now points there.
            lblCaptureStatus.ToolTipText = string.Format("{0}", e.RestoredPath);
            string _Message = string.Format("The path to capture file: \"{0}\" is unavailable. A new capture file was automatically created with the entire session content and saved to: \"{1}\"", e.OriginalPath, e.RestoredPath);
            MessageBox.Show(this, _Message, "Capture File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #endregion

        #region Xmodem

        private void btnReceive_Click(object sender, EventArgs e)
        {
            // Save file dialog.

            SaveFileDialog _Sfd = new SaveFileDialog();

            if (_Sfd.ShowDialog() == DialogResult.OK)
            {

                // Show async form
                _FrmAsync = new frmAsync("Xmodem Receive", string.Empty, false);
                _FrmAsync.Cancel += new EventHandler<EventArgs>((_s, _e) =>
                {
                    _DeviceHelper.CancelEvent();
                });
                // The worker gets [file name]; Cancel in the dialog is passed to
                // DeviceHelper.CancelEvent.
                bgwXmodemReceive.RunWorkerAsync(new object[] { _Sfd.FileName });
                _FrmAsync.ShowDialog();
            }
        }

        private void bgwXmodemReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            string _FileName = (string)((object[])e.Argument)[0];

            bool _Success = true;

            // to get control
            bool _Canceled = false;

            bgwXmodemReceive.ReportProgress(1, new object[] { false, "Initializing..." });

            // A packet flagged as an error is recorded as a cancel; the completion handler checks
            // cancels before success.
            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = new EventHandler<DeviceHelper.DataTransferEventArgs>((_s, _e) =>
                {
                    if (_e.Error)
                    {
                        _Canceled = true;
                    }
                    else
                    {
                        bgwXmodemReceive.ReportProgress(1, new object[] { true, _e });
                    }

                });
            // Attached only for this transfer and detached right after it, so handlers do not
            // build up on the shared helper.
            _DeviceHelper.XModemPacketReceived += _Progress;

            _Success = _DeviceHelper.DownloadXmodemFile(_FileName);
            _DeviceHelper.XModemPacketReceived -= _Progress;

            bgwXmodemReceive.ReportProgress(1, new object[] { false, "Finalizing..." });

            e.Result = new object[] { _Success, _Canceled };
        }

        private void bgwXmodemReceive_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bool _Data = (bool)((object[])e.UserState)[0];

            // Receiving shows bytes received only, with no total or percentage.
            _FrmAsync.AllowCancel = true;

            if (_Data)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];
                _FrmAsync.Description = string.Format("Received: {0}", _Args.TransferedBytesString);
            }
            else
            {
                string _Description = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Description;
            }
        }

        private void bgwXmodemReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool _Success = (bool)((object[])e.Result)[0];
            bool _Canceled = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null)
            {
                _FrmAsync.Close();
            }

            // A cancel is reported even when the transfer also returned a result.
            if (_Canceled)
            {
                MessageBox.Show(this, "Xmodem transfer canceled.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (_Success)
            {
                // On success an empty command is sent to the terminal.
                txtTerminal.SendCommand(string.Empty, true);
            }
            else
            {
                MessageBox.Show(this, "Unable to complete Xmodem transfer", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Delay 250ms to ensure screen is refreshed
            RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Open file dialog.

            OpenFileDialog _OFD = new OpenFileDialog();

            if (_OFD.ShowDialog() == DialogResult.OK)
            {
                // Show async form
                _FrmAsync = new frmAsync("Xmodem Send", string.Empty, false);
                _FrmAsync.Cancel += new EventHandler<EventArgs>((_s, _e) =>
                {
                    _DeviceHelper.CancelEvent();
                });
                bgwXmodemSend.RunWorkerAsync(new object[] { _OFD.FileName });
                _FrmAsync.ShowDialog();
            }
        }

        private void bgwXmodemSend_DoWork(object sender, DoWorkEventArgs e)
        {
            string _FileName = (string)((object[])e.Argument)[0];

            bool _Success = true;

            bool _Canceled = false;

            bgwXmodemSend.ReportProgress(1, new object[] { false, "Initializing..." });

            EventHandler<DeviceHelper.DataTransferEventArgs> _Progress = new EventHandler<DeviceHelper.DataTransferEventArgs>((_s, _e) =>
                {
                    if (_e.Error)
                    {
                        _Canceled = true;
                    }
                    else
                    {
                        bgwXmodemSend.ReportProgress(1, new object[] { true, _e });
                    }

                });
            // Same attach-run-detach pattern as receiving, using the sent-packet event.
            _DeviceHelper.XModemPacketSent += _Progress;

            _Success = _DeviceHelper.UploadXmodemFile(_FileName);
            _DeviceHelper.XModemPacketSent -= _Progress;

            e.Result = new object[] { _Success, _Canceled };
        }

        private void bgwXmodemSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bool _Data = (bool)((object[])e.UserState)[0];

            _FrmAsync.AllowCancel = true;
            _FrmAsync.AutoProgress = !_Data;

            if (_Data)
            {
                DeviceHelper.DataTransferEventArgs _Args = (DeviceHelper.DataTransferEventArgs)((object[])e.UserState)[1];

                // At 100% the bar switches to indeterminate with "Finalizing..." until the worker
                // returns.
                if (_Args.PercentComplete >= 100)
                {
                    _FrmAsync.Description = "Finalizing...";
                    _FrmAsync.AutoProgress = true;
                }
                else
                {
                    // One decimal in the text, while the bar floors: 42.37% reads 42.4% and the
                    // bar shows 42.
                    _FrmAsync.Description = string.Format("{0} of {1}. [{2:0.0}%]", _Args.TransferedBytesString, _Args.TotalBytesString, _Args.PercentComplete);
                    _FrmAsync.Progress = Convert.ToInt32(Math.Floor(_Args.PercentComplete));
                }
            }
            else
            {
                string _Description = (string)((object[])e.UserState)[1];
                _FrmAsync.Description = _Description;
            }
        }

        private void bgwXmodemSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool _Success = (bool)((object[])e.Result)[0];
            bool _Canceled = (bool)((object[])e.Result)[1];

            if (_FrmAsync != null)
            {
                _FrmAsync.Close();
            }

            if (_Canceled)
            {
                MessageBox.Show(this, "Xmodem transfer canceled.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (!_Success)
            {
                MessageBox.Show(this, "Unable to complete Xmodem transfer", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Delay 250ms to ensure screen is refreshed
            RunCodeWithDelay(250, () =>
            {
                txtTerminal.Focus();
            });

        }

        #endregion

        #region Logging

        private void lblLog_Click(object sender, EventArgs e)
        {
            // Open log file
            txtTerminal.SaveLog();
            // The log is saved before it is opened through the shell, so the file is current.
            Process _Process = new Process() { StartInfo = ControlHelper.ShellStartInfo(txtTerminal.LogFilePath) };
            _Process.Start();
        }



        private void lblLogFolder_Click(object sender, EventArgs e)
        {
            // Open log folder
            txtTerminal.SaveLog();
            // Opens the folder that holds the saved log.
            Process _Process = new Process() { StartInfo = ControlHelper.ShellStartInfo(Path.GetDirectoryName(txtTerminal.LogFilePath)) };
            _Process.Start();
        }

        #endregion

        #region Visuals

        private void tstTerminal_SizeChanged(object sender, EventArgs e)
        {
            SetToolbarIcons();
        }

        #endregion

        #region Remote Functions

        private void btnRemote_Click(object sender, EventArgs e)
        {
            frmRemote.ShowForm(_Remote);
        }

        private void Remote_MessageReceived(object sender, RemoteHandler.RemoteEventArgs e)
        {
            // A client prints what the host sends; a host feeds what clients send to the
            // instrument as a command. Messages received while disconnected are ignored.
            if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                txtTerminal.PrintMessage(e.Message);
            }
            else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
            {
                txtTerminal.SendCommand(e.Message, false);
            }
        }

        private async void txtTerminal_MessagePrinted(object sender, TerminalControl.MessagePrintedEventArgs e)
        {
            // Only a host broadcasts terminal output, so connected clients mirror the host's
            // screen.
            if (this._Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
            {
                // Display message to all Remote desktops.
                if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
                {
                    await _Remote.BroadcastMessage(e.Message);
                    Thread.Sleep(1);
                }
            }
        }

        private void Remote_StatusChanged(object sender, RemoteHandler.StatusEventArgs e)
        {
            // Invoke runs the body on the UI thread and blocks the raising thread until the body
            // finishes.
            this.Invoke(new MethodInvoker(() =>
            {
                if (e.Message == RemoteHandler.StatusEventArgs.Messages.ConnectedAsHost)
                {
                    btnRemote.Text = "Host. No Client.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ConnectedAsClient)
                {
                    btnRemote.Text = "Client.";
                    // Becoming a client closes the local port and disables settings and firmware
                    // update.
                    SetRemoteMode(false);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingHost)
                {
                    btnRemote.Text = "Host Error.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingClient)
                {
                    btnRemote.Text = "Client Error.";
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ClientConnected)
                {
                    _RemoteClientCount += 1;
                    // "Client" is singular only when the count is 1: one connection reads "Host. 1
                    // Client." and a third reads "Host. 3 Clients."
                    btnRemote.Text = string.Format("Host. {0} Client{1}.", _RemoteClientCount, (_RemoteClientCount == 1 ? string.Empty : "s"));
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostDisconnected)
                {
                    btnRemote.Text = string.Empty;
                    SetRemoteMode(true);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.ClientDisconnected)
                {
                    _RemoteClientCount -= 1;
                    // Going from 2 clients to 1 reads "Host. 1 Client.", and from 1 to 0 reads
                    // "Host. No Client."
                    btnRemote.Text = string.Format("Host. {0} Client{1}.", _RemoteClientCount == 0 ? "No" : _RemoteClientCount.ToString(), _RemoteClientCount > 1 ? "s" : string.Empty);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.CloseHost)
                {
                    // Closing the host resets the count, so the next hosting session starts from
                    // zero.
                    _RemoteClientCount = 0;
                    btnRemote.Text = string.Empty;
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.CloseClient)
                {
                    btnRemote.Text = string.Empty;
                    SetRemoteMode(true);
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.UpdateStatus)
                {
                    // Nothing to do for now
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostUnavailable)
                {
                    // Nothing to do for now
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.WakeUp)
                {
                    _DeviceHelper.WakeUp_Fast();
                }

                // Every status event, handled or not, schedules a status-bar refresh 2 seconds
                // later.
                RunCodeWithDelay(2000, () =>
                {
                    UpdateStatusBar();
                });

            }));
        }

        private void SetRemoteMode(bool State)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                // False disables the settings and firmware update controls and closes the port;
                // true enables them again and reopens the port for local use.
                btnSettings.Enabled = settingsToolStripMenuItem.Enabled = State;
                btnUpdateFirmware.Enabled = firmwareUpdateToolStripMenuItem.Enabled = State;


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

        #endregion

        #region [Copy] [Paste]   [&]

        private void frmMain_KeyUp(object sender, KeyEventArgs e)
        {

            if (_Remote.ConnectionStatus != RemoteHandler.ConnectionTypes.Client)
            {

                // The pro-mode key combination is ignored while acting as a remote client.
                if (e.Control && e.Shift && e.Alt && e.KeyCode == Keys.P)
                {
                    _IsPro = !_IsPro;
                    ToggleProMode(_IsPro);
                }
            } 

        }

        #endregion

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            string _File = Path.Combine(ControlHelper.ApplicationDirectory, "help", "TorsaNex.html");

            if (File.Exists(_File))
            {
                // The process starts with the bare file name and a working directory set to the
                // help folder, so the name resolves there.
                Process _Process = new Process() { StartInfo = ControlHelper.ShellStartInfo(Path.GetFileName(_File)) };
                _Process.StartInfo.WorkingDirectory = Path.GetDirectoryName(_File);
                _Process.Start();
            }
            else
            {
                MessageBox.Show(this, "Unable to locate Help File", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnScripts_Click(object sender, EventArgs e)
        {
            // The script window gets the shared port and opens non-modally beside the terminal.
            frmScript _Script = new frmScript(_Serial);
            _Script.Show();
        }

        private void localEchoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            txtTerminal.LocalEcho = !txtTerminal.LocalEcho;
            // The menu text shows the new state after each toggle.
            localEchoToolStripMenuItem.Text = "Local Echo [" + (txtTerminal.LocalEcho ? "ON" : "OFF") + "]";
        }

        private void gen3TestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frmGen3Test _Test = new frmGen3Test(_Serial);
            _Test.Show();
        }
    }
}
