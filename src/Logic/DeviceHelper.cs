/*
 * Drives a serial-connected instrument through its text menus, GUI mode, PicoDOS and PBM prompts,
 * and moves files and programs over the same link. Every exchange goes through the shared
 * SerialCommunication object. A command is written, the reply is read after a delay, and
 * CheckState matches the reply against the prompt patterns in _StateMapping to choose the next
 * step. Most GUI-mode transfers run in one order: ChangeBaudRate to the transfer speed, send a
 * request, run XModem on a temporary port while the shared port is closed, then restore the
 * original speed. Two of the program uploaders read a 28-byte big-endian header into PCMHandler
 * and stream the image in 1024-byte blocks, and cancellation works through a shared flag checked
 * between blocks and packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Logic;
using System.Windows.Forms;

namespace Logic
{
    /// <summary>
    /// Wraps one SerialCommunication and steers the instrument between its prompts. Many methods
    /// expect a particular starting prompt and return false, without sending more, when a reply
    /// does not match it.
    /// </summary>
    public class DeviceHelper
    {
        #region Variables

        /// <summary>
        /// The only link to the instrument. The XModem methods close it for the length of a
        /// transfer and reopen it afterward.
        /// </summary>
        private SerialCommunication _Serial;
        /// <summary>
        /// Set by CancelEvent and cleared at the start of each file or program transfer. The upload
        /// loops poll it between blocks, and the XModem progress events report it as Error.
        /// </summary>
        private bool _CancelRequest = false;
        /// <summary>
        /// Kept after each XModem transfer so that CancelEvent can reach the transfer in progress.
        /// The next transfer replaces it; nothing sets it back to null.
        /// </summary>
        private XModem _CurrentXModem = null;
        /// <summary>
        /// Running totals used only for progress events. Each XModem method resets its own counter
        /// before it starts.
        /// </summary>
        private int _XModemBytesReceived = 0;
        private int _XModemBytesSent = 0;

        private string _DND = Encoding.ASCII.GetString(new byte[] { 0x11, 0x08 });

        /// <summary>
        /// Each entry holds { string[] patterns, bool mustEnd }. The patterns are literal prompt
        /// text with placeholders that CheckState turns into regex: {w} is any whitespace, {c} is
        /// one character, {s} is any run of characters, {1} is one digit and {9} is one or more
        /// digits. When the flag is true the pattern must match at the very end of the reply;
        /// otherwise it may appear anywhere in it.
        /// </summary>
        private Dictionary<States, object[]> _StateMapping = new Dictionary<States, object[]>()
        {
            { States.DoNotDisturb, new object[] { new string[] { Encoding.ASCII.GetString(new byte[] { 0x11, 0x08 }) }, false } },
            { States.MainMenu, new object[] { new string[] { "Selection{w}[{s}]{w}?{w}", "Selection{w}?{w}" }, false } },
            { States.TimePrompt, new object[] { new string[] { "Change [N] ?", "(Yes/No)", "Change it [N] ?" }, false } },
            { States.Asleep, new object[] { new string[] { "?", "Suspended ... " }, true } },
            { States.GUI, new object[] { new string[] { ">" }, true } },
            { States.Password, new object[] { new string[] { "Password:" }, false } },
            { States.Pico, new object[] { new string[] { "C:\\>", "CF2>", "TOM8>" }, true } },
            { States.PBM, new object[] { new string[] { "PBM>" }, true } },
            { States.YesNoPrompt, new object[] { new string[] { "[N] ? " }, true } },
            { States.WaitingForEvent, new object[] { new string[] { "Waiting for Event " }, false } },
            { States.DeploymentMenu, new object[] { new string[] { "Selection  [ ] ? " }, true } },
            { States.GUIcommandError, new object[] { new string[] { "Invalid Command" }, false } },
            { States.MMPCountDown, new object[] { new string[] { " seconds" }, true } }
        };

        /// <summary>
        /// Snapshot filled by GetInfo. The string fields start as "N/A", and Error stays true
        /// unless the whole info reply parsed.
        /// </summary>
        public class DeviceInfo
        {
            public string Config { get; set; }
            public string Serial { get; set; }
            public string Firmware { get; set; }
            public DateTime Clock { get; set; }
            public Dictionary<string, string> Extra { get; set; }
            public DateTime AcquisitionTime { get; set; }
            public bool Error { get; set; }

            /// <summary>
            /// Derived from Config by substring tests in a fixed order, so a config containing both
            /// "PST" and "MMP" reports PST. Null, empty or "N/A" gives Unknown.
            /// </summary>
            public Instruments Instrument
            {
                get
                {
                    Instruments _Inst = Instruments.Unknown;
                    if (!string.IsNullOrEmpty(Config))
                    {
                        if (Config.Contains("PST")) { _Inst = Instruments.PST; }
                        else if (Config.Contains("LV")) { _Inst = Instruments.LV; }
                        else if (Config.Contains("RAS")) { _Inst = Instruments.RAS; }
                        else if (Config.Contains("MMP")) { _Inst = Instruments.MMP_ITP; }
                    }
                    return _Inst;
                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The serial object should already be configured: ChangeBaudRate compares against its
        /// iBaudRate, and the XModem methods copy its port settings.
        /// </summary>
        public DeviceHelper(SerialCommunication Serial) : base()
        {
            _Serial = Serial;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the regexes from the mapping on every call and reports whether any of the
        /// state's patterns matches _TextToCheck. Regex.IsMatch is not anchored at the start, so a
        /// "must end" pattern means the reply ends with the prompt, not that it equals the prompt.
        /// A state with no entry, such as Unknown, makes the dictionary lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public bool CheckState(States _State, string _TextToCheck)
        {
            // Retrieve a string[] array with the sequences of characters associated with this State
            string[] _SpecialSequences = ((string[])_StateMapping[_State][0]).ToArray();

            // Retrieve the [bool] indicating whether the texts must be exactly the same (IsEqualRequired = true)
            // OR whether we should use Regex.IsMatch (IsEqualRequired = false)
            bool _IsEqualRequired = (bool)_StateMapping[_State][1];


            // These characters are escaped so that prompt text such as "[N] ?" or "C:\>" is
            // matched literally. The backslash comes first in the list so the backslashes added
            // for later characters are not escaped a second time. Braces are not in the list,
            // which keeps the placeholders intact.
            string[] _Special = new string[] { @"\", @".", @",", @"^", @":", @">", @"<", @"=", @"!", @"[", @"]", "(", ")", "?", "*", "+" };

            // This matrix has new-->old format, in other words, replacements must be in this order
            string[,] _Replacements =
            {
                { "{w}", @"\s*" },
                { "{c}", @"." },
                { "{s}", @".*" },
                { "{1}", @"\d" },
                { "{9}", @"\d+" }
            };

            // Escaping runs before placeholder replacement so the regex syntax inserted for the
            // placeholders stays active. For example, "Selection{w}?{w}" becomes
            // "Selection{w}\?{w}" and then "Selection\s*\?\s*". For Asleep, "?" becomes "\?\z",
            // which is true for any reply whose last character is "?".
            for (int i = 0; i < _SpecialSequences.Length; i++)
            {
                foreach (string _S in _Special)
                {
                    _SpecialSequences[i] = _SpecialSequences[i].Replace(_S, @"\" + _S);
                }
                // Length of the 5x2 array is 10, so this walks its 5 rows.
                for (int j = 0; j < (_Replacements.Length / 2); j++)
                {
                    _SpecialSequences[i] = _SpecialSequences[i].Replace(_Replacements[j, 0], _Replacements[j, 1]);
                }
                _SpecialSequences[i] = _SpecialSequences[i] + (_IsEqualRequired ? @"\z" : string.Empty);
            }

            bool _Found = false;
            // The check at the top of the loop stops at the first matching pattern. An empty
            // pattern list returns false.
            foreach (string _S in _SpecialSequences)
            {
                if (_Found) { break; }
                _Found = Regex.IsMatch(_TextToCheck, _S);
            }
            return _Found;
        }

        /// <summary>
        /// Costs one empty write and a 4000 ms read. Only six states are tested, so a reply showing
        /// a Password, TimePrompt or other prompt is reported as Unknown.
        /// </summary>
        public States GetCurrentState()
        {
            States _State = States.Unknown;

            int _Delay = 4000;
            string _Response = _Serial.WriteAndRead(string.Empty, _Delay, true);

            // The order of these checks matters. A main-menu prompt ending exactly in "?" also
            // passes the Asleep test, and the Pico and PBM prompts also end in ">", so they are
            // tried before GUI. A response matching none of them stays Unknown.
            if (CheckState(States.DoNotDisturb, _Response)) { _State = States.DoNotDisturb; } //DND
            else if (CheckState(States.Asleep, _Response)) { _State = States.Asleep; } //Asleep
            else if (CheckState(States.MainMenu, _Response)) { _State = States.MainMenu; } //MainMenu
            else if (CheckState(States.Pico, _Response)) { _State = States.Pico; } //PicoDOS
            else if (CheckState(States.PBM, _Response)) { _State = States.PBM; } //PBM
            else if (CheckState(States.GUI, _Response)) { _State = States.GUI; } //GUI

            return _State;
        }

        /// <summary>
        /// Sends CTRLC and tries to reach a usable prompt from the reply. MainMenu is success at
        /// once. A PBM prompt is taken on to PicoDOS with "pico", and a PicoDOS prompt counts as
        /// success only on that path. A GUI prompt is left with "exit". An asleep or DoNotDisturb
        /// reply starts up to Attempts rounds of extra CTRLC bursts. On the GUI and wake paths,
        /// only MainMenu counts as success.
        /// </summary>
        public bool WakeUp(int Attempts)
        {
            int _Delay = 4000; //This Event Delay is higher than previous 0.5 seconds, but previous WakeUp has always failed without it. 

            bool _Result = false;
            string CTRLC = Encoding.ASCII.GetString(new byte[] { 0x03 });
            string _Response = _Serial.WriteAndRead(CTRLC, _Delay, true);
            _Result = CheckState(States.MainMenu, _Response);

            if (!_Result)
            {
                if (CheckState(States.PBM, _Response))
                {
                    _Response = _Serial.WriteAndRead("pico", _Delay, true);
                    if (CheckState(States.Pico, _Response))
                    {
                        _Result = true;
                    }
                }
                else if (CheckState(States.GUI, _Response) && (!CheckState(States.Asleep, _Response)))
                {
                    _Response = _Serial.WriteAndRead("exit", _Delay, true);
                    if (CheckState(States.MainMenu, _Response))
                    {
                        _Result = true;
                    }
                }
                else if (CheckState(States.Asleep, _Response) || CheckState(States.DoNotDisturb, _Response))
                {
                    // Each round sends a CTRLC whose 1500 ms reply is ignored, then three more
                    // CTRLC with no wait, then an empty write with a 4000 ms read. Only a MainMenu
                    // reply ends the loop early. An Attempts value of 0 or less skips the loop,
                    // and the method returns false.
                    for (int i = 0; i < Attempts; i++)
                    {
                        _Serial.WriteAndRead(CTRLC, 1500, false);
                        _Serial.WriteAndRead(CTRLC + CTRLC + CTRLC, 0, false);
                        _Response = _Serial.WriteAndRead(string.Empty, _Delay, true);
                        _Result = CheckState(States.MainMenu, _Response);

                        if (_Result) { break; }
                    }
                }
                
            }
            return _Result;
        }

        /// <summary>
        /// Sends three CTRLC characters spaced 800 ms, 200 ms and 200 ms apart, about 1.2 s in all,
        /// and reads no reply. The result is therefore always true, and the caller has to check the
        /// state itself.
        /// </summary>
        public bool WakeUp_Fast()
        {
            int _Attempts = 2;
            
            string CTRLC = Encoding.ASCII.GetString(new byte[] { 0x03 });
            _Serial.Write(CTRLC, false); //Send a single CTRL C, maybe nothing will happen
            Thread.Sleep(800); //this is the time required for the instrument to process that, and wakeup if it was asleep
            
            for (int i=0;i<_Attempts;i++)
            {
                Thread.Sleep(200);
                _Serial.Write(CTRLC, false);
            }

            return true;
        }

        /// <summary>
        /// Puts the instrument to sleep from GUI mode or MainMenu: it exits GUI mode, then chooses
        /// "4" from the menu. The result is whether the last reply looks Asleep, so an instrument
        /// that was already asleep at the first read also returns true.
        /// </summary>
        public bool Sleep()
        {
            //Wakeup by finding an expected response
            string _Response = _Serial.WriteAndRead(string.Empty, null);

            //Get to MainMenu from GUI mode
            if (CheckState(States.GUI, _Response))
            {
                _Response = _Serial.WriteAndRead("exit", 3000);
            }

            //Proceed if instrument is in MainMenu
            if (CheckState(States.MainMenu, _Response))
            {
                _Response = _Serial.WriteAndRead("4", 2000);
            }

            return CheckState(States.Asleep, _Response);
        }

        public bool WriteGUIPassword()
        {
            string _GUIpassword = @"@#$";
            // The result depends only on the reply ending in the GUI prompt ">".
            string _Response = _Serial.WriteAndRead(_GUIpassword, null);
            return CheckState(States.GUI, _Response);
        }

        /// <summary>
        /// Works only from a MainMenu reply: "!" must produce a Password prompt before the GUI
        /// password is written. Any other reply returns false without sending further commands.
        /// </summary>
        public bool EnterGUIMode() //Only from MainMenu and MMP
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(string.Empty, 3000); //Wakeup

            //Proceed if in MainMenu state
            if (CheckState(States.MainMenu, _Response))
            {
                _Response = _Serial.WriteAndRead("!", 500);

                //Proceed if we got the expected response from the instrument
                if (CheckState(States.Password, _Response))
                {
                    if (WriteGUIPassword())
                    {
                        _Result = true;
                    }
                }
            }
            return _Result;
        }

        /// <summary>
        /// Expects GUI mode. The "baud N" command goes out at the current speed, then the local
        /// port switches and three empty writes follow at the new speed. Success means the last
        /// reply ends in the GUI prompt. If the local port already has the requested speed, nothing
        /// is sent and true is returned.
        /// </summary>
        public bool ChangeBaudRate(SerialCommunication.BaudRates BaudRate)
        {
            bool _Result = true;

            //Proceed only if we have to change the speed
            if (_Serial.iBaudRate != BaudRate)
            {
                _Serial.WriteAndRead(string.Format("baud {0}", (int)BaudRate), 200);
                // Switches only the PC side; from here on the instrument answers only if it
                // accepted the command. The 300 ms pause and the two unchecked reads come before
                // the read that decides the result.
                _Serial.ChangeSpeed(BaudRate);
                Thread.Sleep(300);
                _Serial.WriteAndRead(string.Empty, 200);
                _Serial.WriteAndRead(string.Empty, 200);

                string _Response = _Serial.WriteAndRead(string.Empty, 250);

                _Result = CheckState(States.GUI, _Response);
            }
            return _Result;
        }

        /// <summary>
        /// Reads the parameter pack over XModem at BaudRate and returns it. The result is null when
        /// the speed change fails or the transfer does not end normally. The original speed is
        /// restored afterward. If the instrument does not answer at the original speed, the local
        /// port is set back to BaudRate and left there.
        /// </summary>
        public byte[] DownloadParameterPack(SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Bytes = null;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;

            //Change Baud Rate
            if (ChangeBaudRate(BaudRate))
            {
                //Request File Data
                _Serial.WriteAndRead("tx_parameters", 1300);

                //Download the file
                _Bytes = XModemReceiveBytes();

                Thread.Sleep(1000);

                //Restore Baud Rate
                if (!ChangeBaudRate(_OriginalBaud))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }
            }
            return _Bytes;
        }

        /// <summary>
        /// Sends the parameter pack in the same order that DownloadParameterPack receives it. The
        /// result is true only when _Parameters is non-null and at least one byte was queued, so an
        /// empty array returns false. The speed is restored in every case.
        /// </summary>
        public bool UploadParameterPack(byte[] _Parameters, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            bool _Result = false;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;


            if (ChangeBaudRate(BaudRate))
            {
                //Request File Data
                _Serial.WriteAndRead("rx_parameters", 1300);

                if (_Parameters != null)
                {
                    //Upload the Parameter Pack File
                    _Result = XModemSendBytes(_Parameters) > 0;
                }

                Thread.Sleep(1000);

                //Restore Baud Rate
                if (!ChangeBaudRate(_OriginalBaud))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }
            }
            return _Result;
        }

        public bool ExitGUIMode()
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(string.Empty, 500);

            //Proceed only if instrument was in GUI mode
            if (CheckState(States.GUI, _Response))
            {
                _Response = _Serial.WriteAndRead("exit", 3000);
                if (CheckState(States.MainMenu, _Response))
                {
                    _Result = true;
                }
            }
            return _Result;
        }

        /// <summary>
        /// Returns false without sending anything for null or empty input. The reply is rejected
        /// when it contains either marker. The markers leave off the first letter, so a reply
        /// containing "Incorrect" or "incorrect" matches either way.
        /// </summary>
        public bool WritePassword(string _Password)
        {
            bool _Result = true;

            if (string.IsNullOrEmpty(_Password))
            {
                _Result = false;
            }
            else
            {
                //Write Password
                string _Response = _Serial.WriteAndRead(_Password);

                //Validate the response from the instrument
                string[] _BadResponseIndicators = new string[] { "ncorrect", "otice" };
                foreach (string _BadIndicator in _BadResponseIndicators)
                {
                    if (_Response.Contains(_BadIndicator))
                    {
                        _Result = false;
                        break;
                    }
                }

                //Restore baud rate to 9600 if we're getting a good password
                if (_Result)
                {
                    // A good password forces the local port to 9600 and then waits 500 ms; the
                    // instrument's own speed is not changed here.
                    if (_Serial.iBaudRate != SerialCommunication.BaudRates.n009600)
                    {
                        _Serial.ChangeSpeed(SerialCommunication.BaudRates.n009600);
                    }
                    Thread.Sleep(500);
                }
            }

            return _Result;
        }

        /// <summary>
        /// Sends CTRLC and accepts either a PicoDOS prompt or MainMenu as a starting point. From
        /// MainMenu, "q" must bring a Password prompt, and the admin password must pass
        /// WritePassword. With SetBootPico, "boot pico" is sent last and must again end in a
        /// PicoDOS prompt. Any other starting reply returns false.
        /// </summary>
        public bool EnterPicoDos(string AdminPassword, bool SetBootPico = false) //Only from MainMenu
        {
            bool _Result = false;
            string CTRLC = Encoding.ASCII.GetString(new byte[] { 0x03 });
            string _Response = _Serial.WriteAndRead(CTRLC, 3000);

            if (CheckState(States.Pico, _Response))
            {
                //Instrument is already in PicoDOS mode
                if (SetBootPico)
                {
                    _Response =_Serial.WriteAndRead("boot pico", 3000);
                    if (CheckState(States.Pico, _Response))
                    {
                        _Result = true;
                    }
                }
                else
                {
                    _Result = true;
                }
            }
            else if (CheckState(States.MainMenu, _Response))
            {
                //We need to get in PicoDOS mode
                //Request Q command that needs password to continue
                _Response = _Serial.WriteAndRead("q", 500);

                //Proceed if Write Password accepted
                if (CheckState(States.Password, _Response))
                {
                    if (WritePassword(AdminPassword))
                    {
                        if (SetBootPico)
                        {
                            _Response = _Serial.WriteAndRead("boot pico", 3000);
                            if (CheckState(States.Pico, _Response))
                            {
                                _Result = true;
                            }
                        }
                        else
                        {
                            _Result = true;
                        }
                    }
                }
            }
            return _Result;
        }

        /// <summary>
        /// Leaves PicoDOS with "boot app" or "app". Either command must first show a TimePrompt,
        /// and the following 8000 ms read must then reach MainMenu. With RestoreToBaud, the method
        /// also enters GUI mode, changes speed and exits GUI mode, and any failing step makes the
        /// result false. A first reply that is not a PicoDOS prompt returns false without sending
        /// anything.
        /// </summary>
        public bool ExitPicoDos(bool SetBootApp = false, SerialCommunication.BaudRates? RestoreToBaud = null)
        {
            bool _Result = false;

            string _Response = _Serial.WriteAndRead(string.Empty, 1000);

            if (CheckState(States.Pico, _Response))
            {
                //We need to get back to MainMenu
                if (SetBootApp)
                {
                    //Request boot app command
                    _Response = _Serial.WriteAndRead("boot app", 3000);

                    //Proceed if boot app was accepted
                    if (CheckState(States.TimePrompt, _Response))
                    {
                        //Instrument will reset, now just wait for selection prompt to come up
                        _Response = _Serial.WriteAndRead(string.Empty, 8000);
                        if (CheckState(States.MainMenu, _Response))
                        {
                            _Result = true;
                        }
                    }
                }
                else
                {
                    //Request app command
                    _Response = _Serial.WriteAndRead("app", 3000);

                    //Proceed if app was accepted
                    if (CheckState(States.TimePrompt, _Response))
                    {
                        //Instrument will reset, now just wait for selection prompt to come up
                        _Response = _Serial.WriteAndRead(string.Empty, 8000);
                        if (CheckState(States.MainMenu, _Response))
                        {
                            _Result = true;
                        }
                    }
                }

                if (_Result)
                {
                    if (RestoreToBaud.HasValue)
                    {
                        _Result = false;
                        if (EnterGUIMode())
                        {
                            //Restore BaudRate
                            if (ChangeBaudRate(RestoreToBaud.Value))
                            {
                                if (ExitGUIMode())
                                {
                                    _Result = true;
                                }
                            }
                        }
                    }
                }
            }
            return _Result;
        }

        /// <summary>
        /// Works only from a PicoDOS prompt; "pbm" must bring the PBM prompt within its 2000 ms
        /// read.
        /// </summary>
        public bool EnterPBM()
        {
            bool _Result = false;

            string _Response = _Serial.WriteAndRead(string.Empty, 1000); //Wakeup
            if (CheckState(States.Pico, _Response))
            {
                _Response = _Serial.WriteAndRead("pbm", 2000);
                if (CheckState(States.PBM, _Response))
                {
                    _Result = true;
                }
            }
            return _Result;
        }

        /// <summary>
        /// Works only from the PBM prompt; "pico" must bring back a PicoDOS prompt within its 3000
        /// ms read.
        /// </summary>
        public bool ExitPBM()
        {
            bool _Result = false;

            string _Response = _Serial.WriteAndRead(string.Empty, 1000); //Wakeup
            if (CheckState(States.PBM, _Response))
            {
                _Response = _Serial.WriteAndRead("pico", 3000);
                if (CheckState(States.Pico, _Response))
                {
                    _Result = true;
                }
            }
            return _Result;
        }

        public object TestTask()
        {
            return null;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Follows the same speed change, request, receive and restore order as
        /// DownloadParameterPack, with the "predeploy" request. Returns null if any step fails.
        /// </summary>
        public byte[] DownloadPreDeployment(SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Bytes = null;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;

            //Change Baud Rate
            if (ChangeBaudRate(BaudRate))
            {
                //Request File Data
                _Serial.WriteAndRead("predeploy", 1300);

                //Download the file
                var _Reception = XModemReceiveBytes();
                if (_Reception != null)
                {
                    _Bytes = _Reception;
                }
                Thread.Sleep(1000);

                //Restore Baud Rate
                if (!ChangeBaudRate(_OriginalBaud))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }

            }
            return _Bytes;
        }

        /// <summary>
        /// Command-mode replies carry their data after a "*~*" marker. Success here means the
        /// marker is followed by a space and "1" somewhere in the reply read with a 10000 ms delay.
        /// </summary>
        public bool StartDeployment() //Deployment Procedure
        {
            return _Serial.WriteAndRead("deploy", 10000).Contains(@"*~* 1");
        }
        

        /// <summary>
        /// Choice 2 requests "tx_offload_eep"; any other value, including 0 or 1, requests
        /// "tx_offload". Returns the received bytes, or null.
        /// </summary>
        public byte[] DownloadOffloadData(int Choice, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Bytes = null;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;



            if (ChangeBaudRate(BaudRate))
            {
                //Request File Data
                string _Offload_Request = ((Choice == 2) ? "tx_offload_eep" : "tx_offload");
                _Serial.WriteAndRead(_Offload_Request, 1300);

                //Download the file
                byte[] _Reception = XModemReceiveBytes();

                if (_Reception != null)
                {
                    _Bytes = _Reception;
                }

                Thread.Sleep(1000);

                //Restore Baud Rate
                if (!ChangeBaudRate(_OriginalBaud))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }

            }
            return _Bytes;
        }

        /// <summary>
        /// Requests a sensor file, reads its size from the reply and writes the received bytes to
        /// FileName, replacing any existing file. The result is false when the instrument answers
        /// "Invalid Command" or when the transfer does not end normally.
        /// </summary>
        public bool DownloadOffloadSensorFile(string FileName, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            bool _Result = true;

            _CancelRequest = false;

            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;

            if (ChangeBaudRate(BaudRate))
            {
                string _Offload_Request = "tx_offload_sensor_file";
                string _Response = _Serial.WriteAndRead(_Offload_Request, 1300);

                if(CheckState(States.GUIcommandError, _Response))
                {
                    _Result = false;
                }
                else
                {
                    int _FileSize = 0;
                    try
                    {
                        // The size follows "*~*", so "*~*4096" gives the substring "4096" and a
                        // size of 4096. Without the marker, IndexOf returns -1 and the substring
                        // starts at index 2. Text that then fails to parse falls back to 0, which
                        // only means the progress events carry no total.
                        _Response = _Response.Substring(_Response.IndexOf(@"*~*") + 3);
                        _FileSize = Convert.ToInt32(_Response);
                    }
                    catch (Exception)
                    {
                        _FileSize = 0;
                    }

                    //Download the file
                    var _Bytes = XModemReceiveBytes(_FileSize);
                    // A transfer that does not end normally returns null: no file is written and
                    // the result is false.
                    if (_Bytes != null)
                    {
                        using (FileStream _FS = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                        {
                            _FS.Write(_Bytes, 0, _Bytes.Length);
                            _FS.Flush();
                        }
                    }
                    else
                    {
                        _Result = false;
                    }
                }
                Thread.Sleep(1000);

                //Restore Baud Rate
                if (!ChangeBaudRate(_OriginalBaud))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }
            }

            return _Result;
        }

        /// <summary>
        /// Receives with no command and no speed change, so the instrument must already be sending.
        /// The size is unknown, so the progress events report a PercentComplete of 0.
        /// </summary>
        public bool DownloadXmodemFile(string FileName)
        {
            bool _Result = true;
            _CancelRequest = false;
            int _FileSize = 0;
            byte[] _Bytes = XModemReceiveBytes(_FileSize);
            if (_Bytes != null)
            {
                using (FileStream _FS = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                {
                    _FS.Write(_Bytes, 0, _Bytes.Length);
                    _FS.Flush();
                }
            }
            else
            {
                _Result = false;
            }
            Thread.Sleep(1000);
            return _Result;
        }

        /// <summary>
        /// Reads the whole file into memory and sends it over XModem at the current speed. No
        /// command is sent first, so the instrument must already be waiting to receive.
        /// </summary>
        public bool UploadXmodemFile(string FileName)
        {
            bool _Result = true;

            _CancelRequest = false;

            byte[] _Buffer = null;
            using (FileStream _FS = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                _Buffer = new byte[_FS.Length];
                _FS.Read(_Buffer, 0, _Buffer.Length);
                _FS.Flush();
            }

            XModemSendBytes(_Buffer);

            Thread.Sleep(1000);
            return _Result;
        }

        /// <summary>
        /// The instrument must echo the value after "*~*" and before the first carriage return. The
        /// result is true only when that echo parses to the same number; for example, "*~*123\r\n"
        /// yields "123". A reply without "\r" makes Substring throw, and the method returns false.
        /// </summary>
        public bool UpdateDateTime(DateTime _DateTime)
        {
            bool _Result = true;
            uint _IntDateTime = DataConversion.DateTimeToInt(_DateTime);

            string _Command = "settime " + _IntDateTime.ToString();
            string _Response = _Serial.WriteAndRead(_Command, 500);

            try
            {
                _Response = _Response.Substring(_Response.IndexOf(@"*~*") + 3);
                _Response = _Response.Substring(0, _Response.IndexOf("\r"));
                _Result = Convert.ToUInt32(_Response) == _IntDateTime;
            }
            catch (Exception)
            {
                _Result = false;
            }
            return _Result;
        }

        /// <summary>
        /// With _UseCommand false, nothing is sent and the "N/A" defaults come back with Error
        /// true. With true, the "info" reply is split on ';', and fields 0 to 3 give Config,
        /// Serial, Firmware and Clock, each taken after its " - " separator. Fewer than four fields
        /// throws inside the try, leaving the fields read so far filled in but Error true.
        /// </summary>
        public DeviceInfo GetInfo(bool _UseCommand = false)
        {
            DeviceInfo _Info = new DeviceInfo()
            {
                Config = "N/A",
                Serial = "N/A",
                Firmware = "N/A",
                Clock = DateTime.MinValue,
                Extra = new Dictionary<string, string>(),
                AcquisitionTime = DateTime.Now,
                Error = true
            };

            if(_UseCommand)
            {
                string _Command = "info"; 
                string _Response = _Serial.WriteAndRead(_Command, 750);

                try
                {
                    string[] _IndividualResponses = _Response.Split(";".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                    // For example, "X - abc" gives "abc". A part without " - " loses only its
                    // first two characters, because IndexOf returns -1 and the start becomes 2.
                    _Info.Config = _IndividualResponses[0].Substring(_IndividualResponses[0].IndexOf(" - ") + 3);
                    _Info.Serial = _IndividualResponses[1].Substring(_IndividualResponses[1].IndexOf(" - ") + 3);
                    _Info.Firmware = _IndividualResponses[2].Substring(_IndividualResponses[2].IndexOf(" - ") + 3);
                    // The en-US culture parses the clock text month first, whatever the PC's own
                    // culture. Text it cannot parse throws, and Error stays true.
                    System.Globalization.CultureInfo _CultureInfo = new System.Globalization.CultureInfo("en-US");
                    _CultureInfo.DateTimeFormat.FullDateTimePattern = "MM/dd/yyyy HH:mm:ss";
                    _Info.Clock = DateTime.Parse(_IndividualResponses[3].Substring(_IndividualResponses[3].IndexOf(" - ") + 3), _CultureInfo);
                    _Info.Error = false;
                }
                catch (Exception)
                {
                    _Info.Error = true;
                }
            }
            return _Info;
        }
        #endregion

        #region Events
        public event EventHandler<DataTransferEventArgs> UploadProgress;
        #endregion

        #region Structures
        /// <summary>
        /// Laid out sequentially with no padding, so the eight fields take exactly 28 bytes (2 + 6
        /// × 4 + 2), the size the uploaders read. DataConversion.BytesToStruct fills it from
        /// big-endian bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PCMHandler
        {
            public short typeCode;		/* = 0x609B (24603)) */
            public int textBytes;		/* # of bytes in the text section */
            public int dataBytes;		/* # of bytes in the data section */
            public int bssBytes;		/* # of bytes in the bss section */
            public int symBytes;		/* # of bytes in the symbol table */
            public int reserved;		/* six bytes of reserved space */
            public int textAddr;		/* memory address of the text section - only appears in apps */
            public short relFlag;		/* relocation map flags - only appears in apps */

            internal bool IsApp
            {
                get
                {
                    return (typeCode == 0x609b);
                }
            }

            internal int TotalBytes
            {
                get
                {
                    return textBytes + dataBytes;
                }
            }

            /// <summary>
            /// Offset in the file where the section data begins: 36 for an app header and 28
            /// otherwise. GetBlock seeks from here.
            /// </summary>
            internal int DataStartByte
            {
                get
                {
                    return IsApp ? 36 : 28;
                }
            }

            /// <summary>
            /// App images load at their own text address; anything else goes to a fixed address.
            /// </summary>
            internal int StartAddress
            {
                get
                {
                    if(IsApp)
                    {
                        return textAddr;
                    }
                    else
                    {
                        return 0x00010000; //PicoDOS Pass 2 (rom)
                    }
                }
            }

            /// <summary>
            /// For an app with AdjustSize, the size rounds up to the next multiple of 65536 and
            /// always adds a whole block. For example, 70000 gives 65536 × 2 = 131072, and 65536
            /// also gives 131072. In every other case the size is TotalBytes.
            /// </summary>
            internal int TransferSize
            {
                get
                {
                    if(AdjustSize)
                    {
                        int _AppBlockSize = 65536; //This block must be sent to ram, not to rom for apps.
                        return IsApp ? _AppBlockSize * (1 + TotalBytes / _AppBlockSize) : TotalBytes;
                    }
                    else
                    {
                        return TotalBytes;
                    }
                }
            }

            /// <summary>
            /// Ceiling division by 1024. For example, 70000 gives 68 full blocks plus 368 bytes, so
            /// 69 blocks; 131072 gives exactly 128.
            /// </summary>
            internal int BlockCount
            {
                get
                {
                    if(TransferSize % 1024 != 0)
                    {
                        return (TransferSize / 1024) + 1;
                    }
                    else
                    {
                        return TransferSize / 1024;
                    }
                }
            }

            internal bool AdjustSize
            {
                get
                {
                    return (textAddr >= 0xE40000); //0xE40000 (14942208) is exactly 0x14E30000 (348291072) minus 65536*6368 (347648000) which is the PicoDOS rom size in bytes.
                }
            }

            /// <summary>
            /// Returns block BlockNumber of the transfer image. It holds file bytes from
            /// DataStartByte where they exist and 0xFF padding beyond TotalBytes, with the last
            /// block cut to TransferSize. An optional 2-byte length prefix and 2 zero status bytes
            /// are added, and adjusted apps also get a fixed trailer at the end. The stream is read
            /// with absolute seeks, so the caller's stream position does not matter.
            /// </summary>
            internal byte[] GetBlock(Stream _Stream, int BlockNumber, bool AddHeaders = true) //Headers add 4 bytes = 2 size + 1024 data + 2 status
            {
                byte[] _Bytes = new byte[1024];
                
                //Fill with Padding Bytes at the beginning
                for (int i = 0; i < _Bytes.Length; i++)
                {
                    _Bytes[i] = 0xff;
                }

                //Avoid requesting data outside the stream
                if ((BlockNumber * _Bytes.Length) < this.TotalBytes)
                {
                    _Stream.Seek(DataStartByte + (BlockNumber * _Bytes.Length), SeekOrigin.Begin);
                    for (int i = 0; i < _Bytes.Length; i++)
                    {
                        //Avoid requesting data outside the stream that belongs to another block
                        if ((BlockNumber * _Bytes.Length) + i >= TotalBytes)
                        {
                            break;
                        }
                        // Reading one byte at a time lets the read stop exactly at TotalBytes. A
                        // read past the end of the file leaves the 0xFF value in place.
                        _Stream.Read(_Bytes, i, 1);
                    }
                }

                //Resize the ending block to the specified Transfer Size
                if (BlockNumber == (BlockCount - 1))
                {
                    // For 70000 unadjusted bytes, block 68 becomes 70000 - 69632 = 368 bytes. An
                    // adjusted app's last block stays 1024 bytes, because its TransferSize is a
                    // multiple of 1024.
                    Array.Resize(ref _Bytes, TransferSize - (BlockNumber * 1024));
                }

                //Add Header Size and Status
                if (AddHeaders)
                {
                    List<byte> _NewBytes = new List<byte>();
                    // BitConverter gives host byte order, which is little-endian on usual Windows
                    // machines, so reversing gives the big-endian length. For example, 1024
                    // becomes 0x04 0x00, and the block grows to 1028 bytes.
                    _NewBytes.AddRange(BitConverter.GetBytes((short)_Bytes.Length).Reverse());
                    _NewBytes.AddRange(_Bytes);
                    _NewBytes.AddRange(new byte[2]); //Status
                    _Bytes = _NewBytes.ToArray();
                }

                //Change the end of the last block of an app to the Adjusted size
                if (IsApp && AdjustSize && BlockNumber == BlockCount - 1)
                {
                    List<byte> _New = new List<byte> { 0x41, 0x70, 0x70, 0x42, 0x6C, 0x6F, 0x63, 0x6B, 0x43, 0x46, 0x3F, 0x00, 0x55, 0x53, 0x45, 0x52, 0xFF, 0xFF, 0xFF, 0xFF, 0x14, 0x67, 0x52, 0x33, 0xFF, 0xFF, 0xFF, 0xFF };
                    _New.AddRange(BitConverter.GetBytes(TransferSize).Reverse());
                    _New.AddRange(new byte[2]); //Status
                    for (int i = 0; i < _New.Count; i++)
                    {
                        _Bytes[_Bytes.Length - _New.Count + i] = _New[i];
                    }
                }

                return _Bytes;
            }
        }
        #endregion 

        #region Enumerators

        /// <summary>
        /// Keys of _StateMapping, apart from Unknown, which has no patterns and is only ever a
        /// result of GetCurrentState.
        /// </summary>
        public enum States
        {
            Unknown,
            DoNotDisturb,
            MainMenu,
            TimePrompt,
            Asleep,
            GUI,
            Password,
            Pico,
            PBM,
            YesNoPrompt,
            WaitingForEvent,
            DeploymentMenu,
            GUIcommandError,
            MMPCountDown
        }

        public enum Instruments
        {
            PST, LV, RAS, MMP_ITP, Unknown
        }
        #endregion

        #region UM Code
        /// <summary>
        /// Sets the shared flag and asks the current or most recent XModem instance to stop. The
        /// upload loops notice the flag only at their next block check.
        /// </summary>
        public void CancelEvent()
        {
            _CancelRequest = true;
            if(_CurrentXModem != null)
            {
                _CurrentXModem.CancelFileTransfer();
            }
        }

        public bool CancelRequested
        {
            get
            {
                return _CancelRequest;
            }
        }

        public event EventHandler<DataTransferEventArgs> XModemPacketReceived;

        /// <summary>
        /// Carries a total and a running count; a TotalBytes of 0 means the total is unknown.
        /// </summary>
        public class DataTransferEventArgs : EventArgs
        {
            public int TotalBytes { get; set; }
            public int TransferedBytes { get; set; }
            public bool Error { get; internal set; }

            public double PercentComplete
            {
                get
                {
                    // The value is capped at 100 because callers report whole 1024-byte blocks
                    // that can exceed the total. For example, 1500 of 1000 gives 100. An unknown
                    // total of 0 gives 0.
                    return TotalBytes == 0 ? 0 : Math.Min(100, ((double)TransferedBytes / (double)TotalBytes) * 100);
                }
            }

            public string TotalBytesString
            {
                get
                {
                    return DataConversion.GetLengthString(TotalBytes);
                }
            }

            /// <summary>
            /// With a known total, the count shown is capped at the total, so an overshooting last
            /// block never shows more than the whole.
            /// </summary>
            public string TransferedBytesString
            {
                get
                {
                    if(TotalBytes != 0)
                    {
                        return DataConversion.GetLengthString(Math.Min(TotalBytes, TransferedBytes));
                    }
                    else
                    {
                        return DataConversion.GetLengthString(TransferedBytes);
                    }
                }
            }

            public DataTransferEventArgs(int TotalBytes, int TransferedBytes) : base()
            {
                this.TotalBytes = TotalBytes;
                this.TransferedBytes = TransferedBytes;
                Error = false;
            }
        }

        /// <summary>
        /// Uploads a program image. The LOAD command carries the target speed, start address and
        /// transfer size as 8-digit hex. The instrument acknowledges with '+', and each block must
        /// be answered with '='. After the blocks, the link returns to its original speed and must
        /// end on a '&gt;' prompt. The method returns false on any failed handshake or on cancel,
        /// and in that case the local port is set back to the original speed.
        /// </summary>
        public bool UploadProgram_Original(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;
            using (FileStream _FS = new FileStream(ProgramPath, FileMode.Open))
            {
                //Load executable file header PCMHandler (28 bytes) and fill the structure using the generic type passed into the method
                byte[] _Buffer = new byte[28];
                _FS.Read(_Buffer, 0, _Buffer.Length);
                PCMHandler _PCMHandler = DataConversion.BytesToStruct<PCMHandler>(_Buffer, DataConversion.Endian.Big);

                //Send "LOAD" command and wait for +ACK
                byte[] _LoadCommand = Encoding.ASCII.GetBytes(string.Format("LOAD {0:X8} {1:X8} {2:X8}\r", (Int32)BaudRate, _PCMHandler.StartAddress, _PCMHandler.TransferSize));
                byte[] _BytesWithIndicators = _Serial.WriteAndReadBytes(_LoadCommand, _LoadCommand.Length + 1, 3000);
                // One byte more than the command length is read. The check fails only when neither
                // of the last two bytes is '+'.
                if (_BytesWithIndicators[_BytesWithIndicators.Length - 1] != '+' && _BytesWithIndicators[_BytesWithIndicators.Length - 2] != '+')
                {
                    _Result = false;
                }

                if (_Result)
                {
                    //Change Baud Rate to xModem speed
                    _Serial.ChangeSpeed(BaudRate);

                    //Send ACK
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { (byte)'+' }, 1, 100);
                    // The local port switches before the '+' is sent, so this reply arrives at the
                    // transfer speed.
                    if (_BytesWithIndicators[0] != '=')
                    {
                        _Result = false;
                    }
                }

                if (_Result)
                {
                    //Send file transfer and wait for the framework handshake =ACK...
                    for (int i = 0; i < _PCMHandler.BlockCount; i++)
                    {
                        // The count is in whole blocks, so the last event can exceed TransferSize;
                        // PercentComplete caps it at 100.
                        DataTransferEventArgs _DTEvArgs = new DataTransferEventArgs(_PCMHandler.TransferSize, 1024 * (i + 1));

                        //Read with indicators: we need to ignore the next line =ACK
                        _BytesWithIndicators = _Serial.WriteAndReadBytes(_PCMHandler.GetBlock(_FS, i, true), 1, 30);

                        if (_BytesWithIndicators[0] != '=')
                        {
                            _Result = false;
                            _DTEvArgs.Error = true;
                            break;
                        }

                        if (UploadProgress != null)
                        {
                            UploadProgress(this, _DTEvArgs);
                        }

                        // Cancel is seen after the progress event for the block just sent, so the
                        // block in progress when cancel is requested is still sent.
                        if (_CancelRequest)
                        {
                            _Result = false;
                            _DTEvArgs.Error = true;
                            break;
                        }
                    }
                }

                if (_Result)
                {
                    //Send two 0x00 at the end of the transfer
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { 0x00, 0x00 }, 1, 50);

                    //Reconnect to 9600 baudrate
                    _Serial.ChangeSpeed(_OriginalBaud);

                    //Send 0x00 for a response of 7 x end of transfer
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { 0x00 }, 7, 500);

                    //Filter zero indicators sent by the framework while running apps
                    _BytesWithIndicators = _BytesWithIndicators.Where(_W => _W != 0x00).ToArray();

                    //Check for final prompt 'C:\>'
                    if (_BytesWithIndicators[_BytesWithIndicators.Length - 1] != '>')
                    {
                        _Result = false;
                    }
                }
            }

            // Also runs when the failure came before the speed was ever changed.
            if (!_Result)
            {
                _Serial.ChangeSpeed(_OriginalBaud); //Speed was changed already here, because the update in DLL failed To procceed.
            }

            return _Result;
        }

        /// <summary>
        /// Uses the same LOAD, acknowledgement and block exchange as UploadProgram_Original; only
        /// the ending differs. After a 1000 ms pause the speed is restored first, then three single
        /// zero bytes are sent. Only the last reply, with zeros removed, must end in '&gt;'.
        /// </summary>
        public bool UploadProgram_CF2(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;
            SerialCommunication.BaudRates _OriginalBaud = _Serial.iBaudRate;
            using (FileStream _FS = new FileStream(ProgramPath, FileMode.Open))
            {
                //Load executable file header PCMHandler (28 bytes) and fill the structure using the generic type passed into the method
                byte[] _Buffer = new byte[28];
                _FS.Read(_Buffer, 0, _Buffer.Length);
                PCMHandler _PCMHandler = DataConversion.BytesToStruct<PCMHandler>(_Buffer, DataConversion.Endian.Big);

                //Send "LOAD" command and wait for +ACK
                byte[] _LoadCommand = Encoding.ASCII.GetBytes(string.Format("LOAD {0:X8} {1:X8} {2:X8}\r", (Int32)BaudRate, _PCMHandler.StartAddress, _PCMHandler.TransferSize));
                byte[] _BytesWithIndicators = _Serial.WriteAndReadBytes(_LoadCommand, _LoadCommand.Length + 1, 3000);
                if (_BytesWithIndicators[_BytesWithIndicators.Length - 1] != '+' && _BytesWithIndicators[_BytesWithIndicators.Length - 2] != '+')
                {
                    _Result = false;
                }

                if (_Result)
                {
                    //Change Baud Rate to xModem speed
                    _Serial.ChangeSpeed(BaudRate);

                    //Send ACK
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { (byte)'+' }, 1, 100);
                    if (_BytesWithIndicators[0] != '=')
                    {
                        _Result = false;
                    }
                }

                if (_Result)
                {
                    //Send file transfer and wait for the framework handshake =ACK...
                    for (int i = 0; i < _PCMHandler.BlockCount; i++)
                    {
                        DataTransferEventArgs _DTEvArgs = new DataTransferEventArgs(_PCMHandler.TransferSize, 1024 * (i + 1));

                        //Read with indicators: we need to ignore the next line =ACK
                        _BytesWithIndicators = _Serial.WriteAndReadBytes(_PCMHandler.GetBlock(_FS, i, true), 1, 30);

                        if (_BytesWithIndicators[0] != '=')
                        {
                            _Result = false;
                            _DTEvArgs.Error = true;
                            break;
                        }

                        if (UploadProgress != null)
                        {
                            UploadProgress(this, _DTEvArgs);
                        }

                        if (_CancelRequest)
                        {
                            _Result = false;
                            _DTEvArgs.Error = true;
                            break;
                        }
                    }
                }

                if (_Result)
                {
                    Thread.Sleep(1000);

                    //Reconnect to 9600 baudrate
                    _Serial.ChangeSpeed(_OriginalBaud);

                    //Send 0x00 to terminate XModem on CF2 and get response
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { 0x00 }, 1, 50);

                    //Send 0x00 to terminate Pico App Execution and get a response
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { 0x00 }, 7, 1000);

                    //Send 0x00 for 'Do you wish to abort Yes/Next Selection/Next Volume?' question and get a response saying 'abort'
                    _BytesWithIndicators = _Serial.WriteAndReadBytes(new byte[] { 0x00 }, 7, 1000);

                    //Filter zero indicators sent by the framework while running apps
                    _BytesWithIndicators = _BytesWithIndicators.Where(_W => _W != 0x00).ToArray();

                    //Check for final prompt 'C:\>'
                    if (_BytesWithIndicators[_BytesWithIndicators.Length - 1] != '>')
                    {
                        _Result = false;
                    }
                }
            }

            if (!_Result)
            {
                _Serial.ChangeSpeed(_OriginalBaud); //Speed was changed already here, because the update in DLL failed To procceed.
            }

            return _Result;
        }

        /// <summary>
        /// Sends "LO ;B3" and needs the "Waiting for S Records ..." reply before going on. It then
        /// sends the file as text, line by line, at a fixed 57600 baud, and afterward sets the link
        /// to 9600. It succeeds only if the final reply ends in a PicoDOS prompt. The file length
        /// in bytes is used only as the progress total.
        /// </summary>
        public bool UploadProgram_TT8(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;

            SerialCommunication.BaudRates _BootRate = _Serial.iBaudRate;
            
            FileInfo _Info = new FileInfo(ProgramPath);
            int _Size = Convert.ToInt32(_Info.Length);

            //Request LO command
            string _LO = string.Format("LO ;{0}", "B3"); //Always B3 for TT8 programs
            string _Response = _Serial.WriteAndRead(_LO, 4000);

            //Proceed if accepted
            if(_Response.Contains("Waiting for S Records ..."))
            {
                //Switch to 57,600 baud
                _Serial.ChangeSpeed(SerialCommunication.BaudRates.n057600);
                Thread.Sleep(1000);

                //Send data
                int _SentBytes = 0;
                int _BlockSize = 1024;
                int _BlockNumber = 1;

                using (StreamReader _SR = new StreamReader(ProgramPath))
                {
                    while (!_SR.EndOfStream)
                    {
                        string _Line = _SR.ReadLine();
                        _Serial.Write(_Line, true);
                        // Adds 2 to each line's length. For example, 78-character lines add 80
                        // each, so after 13 lines the count is 1040; that crosses 1024, and the
                        // event reports 1024. The next report comes once the count reaches 2048.
                        _SentBytes += (_Line.Length + 2);

                        if (_SentBytes >= _BlockSize * _BlockNumber)
                        {
                            DataTransferEventArgs _DTEvArgs = new DataTransferEventArgs(_Size, (_BlockSize * _BlockNumber));
                            if(UploadProgress != null)
                            {
                                UploadProgress(this, _DTEvArgs);    
                            }
                            
                            // Cancel stops the sending, but the rest of the method still runs: the
                            // 100% event, the speed change and the final check.
                            if (_CancelRequest)
                            {
                                _Result = false;
                                _DTEvArgs.Error = true;
                                break;
                            }

                            _BlockNumber++;
                        }
                    }
                    _SR.Close();

                    //Last progress event to force reach of 100%
                    if (UploadProgress != null) { UploadProgress(this, new DataTransferEventArgs(_Size, _Size)); }

                }

                Thread.Sleep(1000);


                //Restore Baud Rate to 9600
                _Serial.ChangeSpeed(SerialCommunication.BaudRates.n009600);

                //Send 0xFF 0x25 to force validation
                _Serial.WriteAndReadBytes(new byte[] { 0xFF, 0x25 }, 1, 2000);

                //Wait for the application to start executing
                byte[] _ReceivedBytes = _Serial.WriteAndReadBytes(new byte[] { 0x59 }, 1024, 15000);
                // NUL characters are trimmed from both ends because the PicoDOS patterns must
                // match at the very end of the text.
                _Response = Encoding.ASCII.GetString(_ReceivedBytes).Trim('\0');
                if (!CheckState(States.Pico, _Response))
                {
                    _Result = false;
                }
            }
            else
            {
                _Result = false;
            }

            return _Result;
        }
        #endregion

        #region Application Code
        /// <summary>
        /// The Send helpers share one shape: write a fixed text and read the reply after
        /// ResponseDelay milliseconds, 2000 by default. Only when an expected state is given do
        /// they return whether the reply matches it; with no state they return true.
        /// </summary>
        public bool SendCR(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            var _Response = _Serial.WriteAndRead(string.Empty, ResponseDelay ?? 2000);
            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }

        public bool SendCurrentTime(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            // The invariant culture keeps "/" and ":" whatever separators the PC's culture uses.
            string _CurrTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); //Updated for PicoDOS 2.01 (PicoDOS versions 1.x were not case sensitive)
            var _Response = _Serial.WriteAndRead(_CurrTime, ResponseDelay ?? 2000);

            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }

        public bool SendYes(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            var _Response = _Serial.WriteAndRead("y", ResponseDelay ?? 2000);
            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }

        public bool SendNo(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            var _Response = _Serial.WriteAndRead("n", ResponseDelay ?? 2000);
            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }

        /// <summary>
        /// Without an expected state, "G" is written and no reply is read.
        /// </summary>
        public bool SendG(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            if (_ExpectedResponse != null)
            {
                string _Response = _Serial.WriteAndRead("G", ResponseDelay ?? 2000);
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }
            else
            {
                _Serial.Write("G", true);
            }

            return _Result;
        }

        /// <summary>
        /// Sends "GS D:PROFILER"; the reply is read even when no state is given.
        /// </summary>
        public bool SendS(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            var _Response = _Serial.WriteAndRead("GS D:PROFILER", ResponseDelay ?? 2000);
            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }

        /// <summary>
        /// Like SendG: without an expected state, the text is written and no reply is read.
        /// </summary>
        public bool SendAutoExec(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            if (_ExpectedResponse != null)
            {
                var _Response = _Serial.WriteAndRead("D:PROFILER", ResponseDelay ?? 2000);
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }
            else
            {
                _Serial.Write("D:PROFILER", true);
            }

            return _Result;
        }

        /// <summary>
        /// CTRLC goes through WriteAndRead with the third argument false, as the bursts in the
        /// WakeUp loop do.
        /// </summary>
        public bool SendCtrlC(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;

            string CTRLC = Encoding.ASCII.GetString(new byte[] { 0x03 });
            string _Response = _Serial.WriteAndRead(CTRLC, ResponseDelay ?? 2000, false);

            if (_ExpectedResponse != null)
            {
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }

            return _Result;
        }
        

        /// <summary>
        /// Hands the port to XModem. The shared port is closed, and a new ExtendedSerialPort with
        /// the same name, speed, parity, data bits and stop bits serves the transfer. The shared
        /// port is reopened 200 ms after the temporary one is closed. Returns the received bytes
        /// with end padding trimmed, or null when the transfer ends for any reason other than
        /// EndOfFile. _FileSize only feeds the progress events.
        /// </summary>
        public byte[] XModemReceiveBytes( int _FileSize = 0)
        {
            _Serial.Close();

            _XModemBytesReceived = 0;

            ExtendedSerialPort _Port = new ExtendedSerialPort(_Serial.iPortName, (int)_Serial.iBaudRate, _Serial.iParity, (int)_Serial.iDataBits, _Serial.iStopBits);
            _CurrentXModem = new XModem(_Port, XModem.Variants.XModem1K, 26, 4);

            // Each packet adds its length to the running count. With 1024-byte packets and a
            // _FileSize of 4096, the events report 1024, 2048, 3072 and 4096. A pending cancel is
            // reported as Error, and the sender is the XModem instance, not this object.
            _CurrentXModem.PacketReceived += (_sender, _packet, _endOfFileDetected) =>
            {
                _XModemBytesReceived += _packet.Length;
                DataTransferEventArgs _DTEvArgs = new DataTransferEventArgs(_FileSize, _XModemBytesReceived);
                if(_CancelRequest)
                {
                    _DTEvArgs.Error = true;
                }
                if (XModemPacketReceived != null)
                {
                    XModemPacketReceived(_CurrentXModem, _DTEvArgs);
                }
            };

            byte[] _Bytes = null;
            MemoryStream _MS = new MemoryStream();
            if(_CurrentXModem.Receive(_MS) == XModem.TerminationReasonEnum.EndOfFile)
            {
                _Bytes = _MS.ToArray();
                _Bytes = _CurrentXModem.TrimPaddingBytesFromEnd(_Bytes, 26);
            }
            // The temporary port is closed and disposed before the shared port reopens, since both
            // use the same port name.
            _CurrentXModem.Port.Close();
            _CurrentXModem.Port.Dispose();
            Thread.Sleep(200);
            _Serial.Open();
            return _Bytes;
        }

        /// <summary>
        /// Uses the same port hand-over as XModemReceiveBytes. The data is queued in 1024-byte
        /// pieces between Send(null) and EndFile, and the return value is the number of bytes
        /// queued. For example, 2500 bytes give pieces of 1024, 1024 and 452 and a result of 2500;
        /// an empty array queues nothing and returns 0.
        /// </summary>
        public int XModemSendBytes(byte[] _Bytes)
        {
            _Serial.Close();

            ExtendedSerialPort _Port = new ExtendedSerialPort(_Serial.iPortName, (int)_Serial.iBaudRate, _Serial.iParity, (int)_Serial.iDataBits, _Serial.iStopBits);
            _CurrentXModem = new XModem(_Port, XModem.Variants.XModem1K, 26, 4);

            int _Result = 0;
            _XModemBytesSent = 0;

            int _Size = 1024;

            _CurrentXModem.Send(null);

            int i = 0;
            while (i < _Bytes.Length)
            {
                // Because i is always a multiple of 1024, the length expression equals the smaller
                // of 1024 and the number of bytes left.
                List<byte> _Packet = new ArraySegment<byte>(_Bytes, i, Math.Min(_Size, _Bytes.Length - ((i / _Size) * _Size))).ToList();
                _CurrentXModem.AddToOutboundPacket(_Packet.ToArray());
                _XModemBytesSent+= _Packet.Count;
                _Result += _Packet.Count;

                DataTransferEventArgs _DTEvArgs = new DataTransferEventArgs(_Bytes.Length, _XModemBytesSent);
                // Cancel only marks the event as Error, and the loop keeps queuing; CancelEvent
                // also calls CancelFileTransfer on the instance.
                if (_CancelRequest)
                {
                    _DTEvArgs.Error = true;
                }
                if (XModemPacketSent != null)
                {
                    XModemPacketSent(_CurrentXModem, _DTEvArgs);
                }

                i += _Size;
            }

            _CurrentXModem.EndFile();
            
            _CurrentXModem.Port.Close();
            _CurrentXModem.Port.Dispose();
            Thread.Sleep(200);
            _Serial.Open();

            return _Result;
        }

        public event EventHandler<DataTransferEventArgs> XModemPacketSent;

        /// <summary>
        /// Writes to a fixed path, replacing any existing file; FileStream throws if the folder
        /// does not exist.
        /// </summary>
        public void SaveBytes(byte[] _Buffer)
        {
            using (FileStream _FS = new FileStream(@"C:\Test\GUIParameterPack.bin", FileMode.Create, FileAccess.Write))
            {
                _FS.Write(_Buffer, 0, _Buffer.Length);
                _FS.Flush();
                _FS.Close();
            }
        }

        /// <summary>
        /// Reads the file that SaveBytes writes back into memory with a single Read call.
        /// </summary>
        public byte[] LoadBytes()
        {
            byte[] _Buffer = null;
            using (FileStream _FS = new FileStream(@"C:\Test\GUIParameterPack.bin", FileMode.Open, FileAccess.Read))
            {
                _Buffer = new byte[_FS.Length];
                _FS.Read(_Buffer, 0, _Buffer.Length);
                _FS.Flush();
                _FS.Close();
            }
            return _Buffer;
        }
        #endregion
    }
}
