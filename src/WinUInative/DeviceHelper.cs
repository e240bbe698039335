/*
 * Drives an instrument over a shared SerialCommunication link by sending text commands and working
 * out from each reply which prompt the device is showing. CheckState turns the short pattern lists
 * in _StateMapping into regular expressions. Nearly every other method follows the same shape:
 * write, read for a fixed delay, check for an expected state, and return success. Transfers at a
 * chosen rate first switch the device with a "baud" command from GUI mode, move the data by XModem
 * on a separately opened port, and then switch back. Program uploads read a file header into
 * PCMHandler and stream the image block by block with handshake bytes, while a shared cancel flag
 * and the current XModem object let CancelEvent stop a running transfer.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;

namespace WinUInative
{
    /// <summary>
    /// Holds no port of its own. All I/O goes through the SerialCommunication given to the
    /// constructor, except during XModem transfers, which close it, use a fresh port with the same
    /// settings, and reopen it afterwards.
    /// </summary>
    public class DeviceHelper
    {
        #region constructors
        public DeviceHelper(SerialCommunication Serial)
        {
            _Serial = Serial;
        }
        #endregion

        #region variables
        /// <summary>
        /// Holds the same two-character sequence as the DoNotDisturb pattern below.
        /// </summary>
        private string _DND = ASCIIEncoding.ASCII.GetString(new byte[] { 17 }) + ASCIIEncoding.ASCII.GetString(new byte[] { 8 });
        private SerialCommunication _Serial;
        /// <summary>
        /// Set by CancelEvent and cleared at the start of the upload and file download methods; the
        /// parameter and offload downloads do not clear it.
        /// </summary>
        private bool _CancelRequest;
        private XModem _CurrentXModem;
        /// <summary>
        /// Running byte totals for the current transfer, reset at the start of each receive or
        /// send.
        /// </summary>
        private int _XModemBytesReceived;
        private int _XModemBytesSent;
        /// <summary>
        /// Each entry is { patterns, anchorAtEnd }: an array of patterns, any one of which may
        /// match, and a bool that makes CheckState require the match at the very end of the reply.
        /// Patterns are literal text except for the tokens {w}, {c}, {s}, {1} and {9}, which
        /// CheckState expands into regex pieces.
        /// </summary>
        private Dictionary<States, object[]> _StateMapping = new Dictionary<States, object[]>()
        {
            { States.DoNotDisturb, new object[] { new string[] { ASCIIEncoding.ASCII.GetString(new byte[] { 17 }) + ASCIIEncoding.ASCII.GetString(new byte[] { 8 }) }, false} },
            { States.MainMenu, new object[] { new string[] { @"Selection{w}[{s}]{w}?{w}", @"Selection{w}?{w}" }, false } },
            { States.TimePrompt, new object[] { new string[] { @"Change [N] ?", @"(Yes/No)", @"Change it [N] ?" }, false } },
            { States.Asleep, new object[] { new string[] { @"?", @"Suspended ... "}, true } },
            { States.GUI, new object[] { new string[] { @">" }, true } },
            { States.Password, new object[] { new string[] { @"Password:" }, false } },
            { States.Pico, new object[] { new string[] { @"C:\>", @"CF2>", @"TOM8>" }, true } },
            { States.PBM, new object[] { new string[] { @"PBM>" }, true } },
            { States.YesNoPrompt, new object[] { new string[] { @"[N] ? " }, true } },
            { States.WaitingForEvent, new object[] { new string[] { @"Waiting for Event " }, false } },
            { States.DeploymentMenu, new object[] { new string[] { @"Selection  [ ] ? " }, true } },
            { States.GUIcommandError, new object[] { new string[] { @"Invalid Command" }, false } },
            { States.MMPCountDown, new object[] { new string[] { @" seconds" }, true } },
        };
        #endregion

        #region events
        public event EventHandler<DataTransferEventArgs> UploadProgress;
        /// <summary>
        /// Read-only view of the flag set by CancelEvent.
        /// </summary>
        public bool CancelRequested { get { return _CancelRequest; } }
        /// <summary>
        /// Sets the cancel flag and asks the last XModem transfer to stop. _CurrentXModem is never
        /// cleared, so the call may reach a transfer that has already finished.
        /// </summary>
        public void CancelEvent()
        {
            _CancelRequest = true;
            if (_CurrentXModem != null)
                _CurrentXModem.CancelFileTransfer();
        }
        /// <summary>
        /// Raised once per received packet by XModemReceiveBytes, with the XModem object as sender
        /// rather than this helper.
        /// </summary>
        public event EventHandler<DataTransferEventArgs> XModemPacketReceived;
        public event EventHandler<DataTransferEventArgs> XModemPacketSent;
        #endregion

        #region structures
        /// <summary>
        /// Sequential layout with Pack = 1 gives a 28-byte image: two shorts (4 bytes) and six ints
        /// (24 bytes). The upload methods read exactly 28 bytes from the program file and convert
        /// them into this struct as big-endian.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PCMHandler
        {
            public short typeCode;
            public int textBytes;
            public int dataBytes;
            public int bssBytes;
            public int symBytes;
            public int reserved;
            public int textAddr;
            public short relFlag;

            /// <summary>
            /// This type code selects the application layout, which changes the data offset, start
            /// address and size rounding below.
            /// </summary>
            internal bool IsApp => typeCode == 0x601B;

            internal int TotalBytes => textBytes + dataBytes;

            internal int DataStartByte => IsApp ? 36 : 28;

            internal int StartAddress => IsApp ? textAddr : 0x00010000;

            /// <summary>
            /// Number of bytes the device is told to expect. Example: an app with AdjustSize and
            /// TotalBytes 100000 rounds up to whole 65536-byte blocks, giving 65536 × (1 + 100000 /
            /// 65536) = 131072. An exact multiple such as 65536 still gains a block, so it also
            /// gives 131072. Without AdjustSize the raw total is used.
            /// </summary>
            internal int TransferSize
            {
                get
                {
                    if (AdjustSize)
                    {
                        int BlockSize = 65536;
                        return IsApp ? BlockSize * (1 + TotalBytes / BlockSize) : TotalBytes;
                    }
                    return TotalBytes;
                }
            }

            /// <summary>
            /// Counts 1024-byte blocks, rounding up. Example: 3000 bytes is 2 full blocks plus 952
            /// left over, so 3 blocks; 131072 gives exactly 128.
            /// </summary>
            internal int BlockCount => TransferSize % 1024 == 0 ? TransferSize / 1024 : TransferSize / 1024 + 1;

            /// <summary>
            /// Only images whose textAddr is at or above 0xE40000 get the 64 KB rounding and, for
            /// apps, the trailer written in GetBlock.
            /// </summary>
            internal bool AdjustSize => textAddr >= 0xE40000;

            /// <summary>
            /// Builds block BlockNumber of the transfer. The block starts filled with 0xFF, so
            /// blocks past the file data (added by TransferSize rounding) stay all 0xFF. Data is
            /// read one byte at a time from DataStartByte + BlockNumber × 1024 and stops at
            /// TotalBytes. The last block is cut to whatever TransferSize leaves, e.g. 3000 − 2 ×
            /// 1024 = 952 bytes.
            /// </summary>
            internal byte[] GetBlock(Stream _Stream, int BlockNumber, bool AddHeaders = true)
            {
                byte[] Block = new byte[1024];
                for (int i = 0; i < Block.Length; i++)
                    Block[i] = 0xFF;

                int DataAddr = DataStartByte + BlockNumber * Block.Length;
                // Skips the seek and read for blocks that lie wholly beyond the file data.
                if (BlockNumber * Block.Length < TotalBytes)
                {
                    _Stream.Seek(DataAddr, SeekOrigin.Begin);
                    for (int i = 0; i < Block.Length; i++)
                    {
                        if (BlockNumber * Block.Length + i >= TotalBytes)
                            break;
                        else _Stream.Read(Block, i, 1);
                    }
                }

                if (BlockNumber == this.BlockCount - 1)
                    Array.Resize<byte>(ref Block, TransferSize - BlockNumber * 1024);

                // Frames the block as a two-byte length reversed from BitConverter's output, then
                // the block, then two zero bytes. On a little-endian host this makes the length
                // big-endian, so 1024 goes out as 0x04 0x00.
                if (AddHeaders)
                {
                    List<byte> _Bytes = new List<byte>();
                    _Bytes.AddRange(BitConverter.GetBytes(Convert.ToInt16(Block.Length)).Reverse());
                    _Bytes.AddRange(Block);
                    _Bytes.AddRange(new byte[2]);
                    Block = _Bytes.ToArray();
                }

                // On the last block of an adjusted app transfer, a 34-byte trailer overwrites the
                // end of the block. It is made of a fixed 28-byte table, then TransferSize in
                // reversed byte order, then two zero bytes. When AddHeaders is true the
                // overwritten area includes the two zero framing bytes.
                if (IsApp && AdjustSize && BlockNumber == BlockCount - 1)
                {
                    List<byte> _Hex = new List<byte>()
                    {
                        0x41, 0x70, 0x70, 0x42, 0x6C, 0x6F, 0x63, 0x6B, 0x43, 0x46, 0x3F, 0x00,
                        0x55, 0x53, 0x45, 0x52, 0xFF, 0xFF, 0xFF, 0xFF, 0x14, 0x67, 0x52, 0x33,
                        0xFF, 0xFF, 0xFF, 0xFF
                    };
                    _Hex.AddRange(BitConverter.GetBytes(TransferSize).Reverse());
                    _Hex.AddRange(new byte[2]);

                    for (int i = 0; i < _Hex.Count; i++)
                        Block[Block.Length - _Hex.Count + i] = _Hex[i];
                }
                return Block;
            }
        }

        /// <summary>
        /// Snapshot returned by GetInfo. Its fields hold "N/A" and Error stays true until a reply
        /// has been parsed.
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
            /// Derived from Config by substring tests in the order PST, LV, RAS, MMP, so the first
            /// one found wins. A null or empty Config, or one containing none of these, gives
            /// Unknown.
            /// </summary>
            public Instruments Instrument
            {
                get
                {
                    Instruments _Result = Instruments.Unknown;
                    if (!String.IsNullOrEmpty(Config))
                    {
                        if (Config.Contains("PST"))
                            _Result = Instruments.PST;
                        else if (Config.Contains("LV"))
                            _Result = Instruments.LV;
                        else if (Config.Contains("RAS"))
                            _Result = Instruments.RAS;
                        else if (Config.Contains("MMP"))
                            _Result = Instruments.MMP_ITP;
                    }
                    return _Result;
                }
            }
            
        }
        /// <summary>
        /// Progress data for uploads and XModem transfers. TotalBytes is 0 when the size is not
        /// known, e.g. XModemReceiveBytes called with the default _FileSize.
        /// </summary>
        public class DataTransferEventArgs : EventArgs
        {
            public int TotalBytes { get; set; }
            public int TransferedBytes { get; set; }
            /// <summary>
            /// Set only inside this assembly, by transfer code that sees a failed block or a
            /// cancel.
            /// </summary>
            public bool Error { get; internal set; }

            /// <summary>
            /// Capped at 100; an unknown TotalBytes of 0 gives 0.
            /// </summary>
            public double PercentComplete => TotalBytes == 0 ? 0 : Math.Min(100, Convert.ToDouble(TransferedBytes) / Convert.ToDouble(TotalBytes) * 100.0);

            public string TotalBytesString => DataConversion.GetLengthString(TotalBytes);

            /// <summary>
            /// Caps the shown count at the total because block-based senders report whole blocks.
            /// Uploads report 1024 × (i + 1), so a 3000-byte upload reports 3072 after its last
            /// block, and this shows 3000.
            /// </summary>
            public string TransferedBytesString => DataConversion.GetLengthString(TotalBytes != 0 ? Math.Min(TotalBytes, TransferedBytes) : TransferedBytes);

            public DataTransferEventArgs(int TotalBytes, int TransferedBytes)
            {
                this.TotalBytes = TotalBytes;
                this.TransferedBytes = TransferedBytes;
                this.Error = false;
            }
        }
        #endregion

        #region enumerations
        /// <summary>
        /// Every value except Unknown is a key of _StateMapping. Passing Unknown to CheckState
        /// finds no entry, and the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public enum States
        {
            Unknown = 0,
            DoNotDisturb = 1,
            MainMenu = 2,
            TimePrompt = 3,
            Asleep = 4,
            GUI = 5,
            Password = 6,
            Pico = 7,
            PBM = 8,
            YesNoPrompt = 9,
            WaitingForEvent = 10,
            DeploymentMenu = 11,
            GUIcommandError = 12,
            MMPCountDown = 13,
        };
        /// <summary>
        /// Instrument kinds chosen by DeviceInfo.Instrument from the Config text.
        /// </summary>
        public enum Instruments
        {
            PST = 0,
            LV = 1,
            RAS = 2,
            MMP_ITP = 3,
            Unknown = 4,
        };
        #endregion
        
        /// <summary>
        /// Returns true when any pattern of the state matches the text. Each pattern has the listed
        /// regex metacharacters escaped first, and only then are the brace tokens swapped for regex
        /// pieces, so the inserted pieces stay unescaped. Example: "Selection{w}[{s}]{w}?{w}"
        /// becomes "Selection\s*\[.*\]\s*\?\s*". For an anchored state such as GUI, "&gt;" becomes
        /// "\&gt;\z".
        /// </summary>
        public bool CheckState(States _State, string _TextToCheck)
        {
            // ToArray makes a copy, so rewriting the patterns below leaves the shared mapping
            // unchanged for later calls.
            string[] _States = ((string[])_StateMapping[_State][0]).ToArray();
            bool _AtTheEnd = Convert.ToBoolean(_StateMapping[_State][1]);

            // Braces are not in this list, which keeps the {x} tokens intact for the replacement
            // step that follows.
            string[] _CharsToDeactivate = new string[] { @"\", @".", @",", @"^", @":", @">", @"<", @"=", @"!", @"[", @"]", @"(", @")", @"?", @"*", @"+" };
            string[,] _ControlChars = new string[,]
            {
                { @"{w}", @"\s*" },
                { @"{c}", @"." },
                { @"{s}", @".*" },
                { @"{1}", @"\d"},
                { @"{9}", @"\d+"}
            };

            for (int i = 0; i < _States.Length; i++)
            {
                foreach (string CharToDeactivate in _CharsToDeactivate)
                    _States[i] = _States[i].Replace(CharToDeactivate, @"\" + CharToDeactivate);

                for (int j = 0; j < (_ControlChars.Length / 2); j++)
                    _States[i] = _States[i].Replace(_ControlChars[j, 0], _ControlChars[j, 1]);

                // \z demands that the match end on the very last character, so an anchored state
                // fails if anything, even a line break, follows the prompt.
                _States[i] = _States[i] + (_AtTheEnd ? @"\z" : String.Empty);
            }

            bool _StateFound = false;
            // Stops at the first match; a state with an empty pattern list returns false.
            foreach (string _S in _States)
            {
                if (_StateFound)
                    break;
                _StateFound = Regex.IsMatch(_TextToCheck, _S);
            }

            return _StateFound;
        }

        public States GetCurrentState()
        {
            States _CurrentState = States.Unknown;

            int _DefaultDelay = 4000;

            // Sends an empty command and reads for 4000 ms; the reply alone decides the state, and
            // Unknown is returned when none of the listed states match.
            string _Response = _Serial.WriteAndRead(String.Empty, _DefaultDelay);

            // The order matters because the Asleep patterns include a bare "?", which also appears
            // in menu prompts, and the Pico and PBM prompts also end in the GUI's ">". The checks
            // run in this order and the first hit is taken.
            if (CheckState(States.DoNotDisturb, _Response))
                _CurrentState = States.DoNotDisturb;
            else if (CheckState(States.Asleep, _Response))
                _CurrentState = States.Asleep;
            else if (CheckState(States.MainMenu, _Response))
                _CurrentState = States.MainMenu;
            else if (CheckState(States.Pico, _Response))
                _CurrentState = States.Pico;
            else if (CheckState(States.PBM, _Response))
                _CurrentState = States.PBM;
            else if (CheckState(States.GUI, _Response))
                _CurrentState = States.GUI;
            
            return _CurrentState;
        }
        /// <summary>
        /// Tries to bring the device to the main menu, or to the Pico prompt when it started in
        /// PBM, and returns true when it gets there. After one ETX, a PBM prompt is left with
        /// "pico" and a GUI prompt with "exit". A sleeping or do-not-disturb device gets ETX bursts
        /// up to Attempts times. Any other reply returns false with no retry.
        /// </summary>
        public bool WakeUp(int Attempts)
        {            
            int _LargeDelay = 4000;
            bool _Awake = false;            
            string _ETX = ASCIIEncoding.ASCII.GetString(new byte[] { 3 });
            string _Response = _Serial.WriteAndRead(_ETX, _LargeDelay);

            _Awake = CheckState(States.MainMenu, _Response);
            if (!_Awake)
            {
                if (CheckState(States.PBM, _Response))
                {                    
                    _Response = _Serial.WriteAndRead(@"pico", _LargeDelay);
                    if (CheckState(States.Pico, _Response))
                        _Awake = true;
                }
                else if (CheckState(States.GUI, _Response) && !CheckState(States.Asleep, _Response))
                {
                    _Response = _Serial.WriteAndRead(@"exit", _LargeDelay);
                    if (CheckState(States.MainMenu, _Response))
                        _Awake = true;
                }
                else if (CheckState(States.Asleep, _Response) || CheckState(States.DoNotDisturb, _Response))
                {
                    
                    // Each try sends one ETX and reads for 1500 ms, then sends three ETX at once
                    // without waiting, then reads for 4000 ms looking for the menu. An Attempts
                    // value of 0 or less makes no tries and leaves the result false.
                    for (int i = 0; i < Attempts; i++)
                    {
                        _Serial.WriteAndRead(_ETX, 1500, false);
                        _Serial.WriteAndRead(_ETX + _ETX + _ETX, 0, false);

                        _Response = _Serial.WriteAndRead(String.Empty, _LargeDelay);
                        _Awake = CheckState(States.MainMenu, _Response);  

                        if (_Awake)
                            break;
                    }
                }
            }

            return _Awake;
        }
        /// <summary>
        /// Sends Count ETX characters without reading any reply. It sends one, pauses for Delay1,
        /// then sends Count − 1 more, each after Delay2. With the defaults that is 3 characters
        /// over about 1200 ms. A Count of 1 or less still sends the first character, and the result
        /// is always true.
        /// </summary>
        public bool WakeUp_Fast(int Delay1 = 800, int Delay2 = 200, int Count = 3)
        {
            int _RepCount = Count - 1;
            string _ETX = ASCIIEncoding.ASCII.GetString(new byte[] { 3 });
            _Serial.Write(_ETX, false);
            Thread.Sleep(Delay1);
            for (int i = 0; i < _RepCount; i++)
            {
                Thread.Sleep(Delay2);
                _Serial.Write(_ETX, false);
            }
            return true;
        }
        /// <summary>
        /// Steps from GUI to main menu to sleep: "exit" leaves GUI mode, and "4" is sent only once
        /// the main menu shows. Success means the final reply matches an Asleep pattern; from any
        /// other state, only the first reply is checked.
        /// </summary>
        public bool Sleep()
        {
            string _Response = _Serial.WriteAndRead(String.Empty);
            if (CheckState(States.GUI, _Response))
                _Response = _Serial.WriteAndRead(@"exit", 3000);

            if (CheckState(States.MainMenu, _Response))
                _Response = _Serial.WriteAndRead(@"4", 2000);

            return CheckState(States.Asleep, _Response);
        }
        /// <summary>
        /// Sends the fixed GUI password and succeeds when the GUI prompt follows.
        /// </summary>
        public bool WriteGUIPassword()
        {
            string _DefGUIPass = @"@#$";
            string _Response = _Serial.WriteAndRead(_DefGUIPass);
            return CheckState(States.GUI, _Response);
        }
        /// <summary>
        /// Works only from the main menu: "!" must bring up the password prompt, and the password
        /// must then give the GUI prompt.
        /// </summary>
        public bool EnterGUIMode()
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(String.Empty, 3000);
            if (CheckState(States.MainMenu, _Response))
            {
                _Response = _Serial.WriteAndRead(@"!", 500);
                if (CheckState(States.Password, _Response))
                    if (WriteGUIPassword())
                        _Result = true;
            }
            return _Result;
        }
        /// <summary>
        /// Needs GUI mode, since success is judged by the GUI prompt. The "baud" command is sent at
        /// the current rate, then the host port switches. After 300 ms, two empty exchanges are
        /// discarded, and only the third, read for 250 ms, is checked. If the rate already matches,
        /// nothing is sent and the result is true.
        /// </summary>
        public bool ChangeBaudRate(SerialCommunication.BaudRates BaudRate)
        {
            bool _Result = true;
            if (_Serial.iBaudRate != BaudRate)
            {
                int _GeneralTimeOut = 200;
                _Serial.WriteAndRead(string.Format(@"baud {0}", (int)BaudRate), _GeneralTimeOut);
                _Serial.ChangeSpeed(BaudRate);
                Thread.Sleep(300);
                _Serial.WriteAndRead(String.Empty, _GeneralTimeOut);
                _Serial.WriteAndRead(String.Empty, _GeneralTimeOut);
                string _Response = _Serial.WriteAndRead(String.Empty, _GeneralTimeOut + 50);
                _Result = CheckState(States.GUI, _Response);
            }
            return _Result;
        }
        /// <summary>
        /// Switches to BaudRate, sends "tx_parameters", receives the pack by XModem, then switches
        /// back. Returns null when the first switch fails or the transfer does not end by end of
        /// file.
        /// </summary>
        public byte[] DownloadParameterPack(SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Result = null;
            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;

            if (ChangeBaudRate(BaudRate))
            {
                _Serial.WriteAndRead(@"tx_parameters", 1300);
                _Result = XModemReceiveBytes();
                Thread.Sleep(1000);
                // If the device does not confirm the old rate, the host returns to BaudRate, the
                // last rate the device acknowledged, so both ends stay on the same speed.
                if (!ChangeBaudRate(_OldBaudRate))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }                
            }

            return _Result;
        }        
        /// <summary>
        /// Returns true only when _Parameters is non-null and at least one byte was sent; an empty
        /// array sends nothing and returns false. The rate switch and restore follow the same steps
        /// as DownloadParameterPack.
        /// </summary>
        public bool UploadParameterPack(byte[] _Parameters, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            bool _Result = false;
            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            if (ChangeBaudRate(BaudRate))
            {
                byte[] _Bytes = _Parameters;
                _Serial.WriteAndRead(@"rx_parameters", 1300);
                if (_Bytes != null)
                    _Result = XModemSendBytes(_Bytes) > 0;
                Thread.Sleep(1000);
                if (!ChangeBaudRate(_OldBaudRate))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }                
            }
            return _Result;
        }
        /// <summary>
        /// Works only from GUI mode: "exit" must lead to the main menu.
        /// </summary>
        public bool ExitGUIMode()
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(String.Empty, 500);
            if (CheckState(States.GUI, _Response))
            {
                _Response = _Serial.WriteAndRead(@"exit", 3000);
                if (CheckState(States.MainMenu, _Response))
                    _Result = true;
            }
            return _Result;

        }
        /// <summary>
        /// Rejects a null or empty password without sending anything. A reply containing "ncorrect"
        /// or "otice" counts as a refusal; leaving off the first letter lets either case of it
        /// match. On acceptance the host port is set to 9600 and given 500 ms.
        /// </summary>
        public bool WritePassword(string _Password)
        {
            bool _Result = true;
            if (String.IsNullOrEmpty(_Password))
                _Result = false;
            else
            {
                string _Response = _Serial.WriteAndRead(_Password);
                string[] _IncorrectRes = new string[] { "ncorrect", "otice" };
                foreach (string _ErrRes in _IncorrectRes)
                    if (_Response.Contains(_ErrRes))
                    {
                        _Result = false;
                        break;
                    }

                if (_Result)
                {
                    if (_Serial.iBaudRate != SerialCommunication.BaudRates.n009600)
                        _Serial.ChangeSpeed(SerialCommunication.BaudRates.n009600);
                    Thread.Sleep(500);
                }
            }

            return _Result;
        }
        /// <summary>
        /// Reaches the Pico prompt either directly after an ETX, or from the main menu via "q" and
        /// the admin password. With SetBootPico, "boot pico" must also answer with the Pico prompt.
        /// Any other first reply returns false.
        /// </summary>
        public bool EnterPicoDos(string AdminPassword, bool SetBootPico = false)
        {
            bool _Result = false;
            string _ETX = ASCIIEncoding.ASCII.GetString(new byte[] { 3 });
            string _Response = _Serial.WriteAndRead(_ETX, 3000);

            if (CheckState(DeviceHelper.States.Pico, _Response))
            {
                if (SetBootPico)
                {
                    _Response = _Serial.WriteAndRead(@"boot pico", 3000);
                    if (CheckState(DeviceHelper.States.Pico, _Response))
                        _Result = true;
                }
                else _Result = true;
            }
            else if (CheckState(DeviceHelper.States.MainMenu, _Response))
            {
                _Response = _Serial.WriteAndRead("q", 500);

                if (CheckState(DeviceHelper.States.Password, _Response))
                    if (WritePassword(AdminPassword))
                    {
                        if (SetBootPico)
                        {
                            _Response = _Serial.WriteAndRead(@"boot pico", 3000);
                            if (CheckState(DeviceHelper.States.Pico, _Response))
                                _Result = true;
                        }
                        else _Result = true;
                    }
            }

            return _Result;
        }
        /// <summary>
        /// Works only from the Pico prompt. "boot app" or "app" must show the time prompt, which is
        /// answered with an empty line and up to 8000 ms of waiting for the main menu. With
        /// RestoreToBaud, success also needs GUI entry, the rate change and GUI exit, and any
        /// failure there turns the result back to false.
        /// </summary>
        public bool ExitPicoDos(bool SetBootApp = false, SerialCommunication.BaudRates? RestoreToBaud = null)
        {
            bool _Result = false;

            string _Response = _Serial.WriteAndRead(String.Empty, 1000);

            if (CheckState(DeviceHelper.States.Pico, _Response))
            {
                if (SetBootApp)
                {
                    _Response = _Serial.WriteAndRead(@"boot app", 3000);
                    if (CheckState(DeviceHelper.States.TimePrompt, _Response))
                    {
                        _Response = _Serial.WriteAndRead(String.Empty, 8000);
                        if (CheckState(DeviceHelper.States.MainMenu, _Response))
                            _Result = true;
                    }
                }
                else
                {
                    _Response = _Serial.WriteAndRead(@"app", 3000);
                    if (CheckState(DeviceHelper.States.TimePrompt, _Response))
                    {
                        _Response = _Serial.WriteAndRead(String.Empty, 8000);
                        if (CheckState(DeviceHelper.States.MainMenu, _Response))
                            _Result = true;
                    }
                }

                if (_Result && RestoreToBaud.HasValue)
                {
                    _Result = false;
                    if (EnterGUIMode())
                        if (ChangeBaudRate(RestoreToBaud.Value))
                            if (ExitGUIMode())
                                _Result = true;
                }

            }

            return _Result;
        }
        /// <summary>
        /// Goes from the Pico prompt via "pbm" to the PBM prompt; from any other state it returns
        /// false without sending the command.
        /// </summary>
        public bool EnterPBM()
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(String.Empty, 1000);
            if (CheckState(States.Pico, _Response))
            {
                _Response = _Serial.WriteAndRead(@"pbm", 2000);
                if (CheckState(States.PBM, _Response))
                    _Result = true;
            }
            return _Result;
        }
        /// <summary>
        /// Reverse of EnterPBM: goes from the PBM prompt via "pico" to the Pico prompt.
        /// </summary>
        public bool ExitPBM()
        {
            bool _Result = false;
            string _Response = _Serial.WriteAndRead(String.Empty, 1000);
            if (CheckState(States.PBM, _Response))
            {
                _Response = _Serial.WriteAndRead(@"pico", 3000);
                if (CheckState(States.Pico, _Response))
                    _Result = true;
            }
            return _Result;
        }        
        public object TestTask()
        {
            return null;
        }
        /// <summary>
        /// Same switch, command, XModem receive and restore steps as DownloadParameterPack, but
        /// with "predeploy"; returns null on any failure.
        /// </summary>
        public byte[] DownloadPreDeployment(SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Result = null;
            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            if (ChangeBaudRate(BaudRate))
            {
                _Serial.WriteAndRead(@"predeploy", 1300);
                byte[] _Reception = XModemReceiveBytes();
                if (_Reception != null)
                    _Result = _Reception;
                Thread.Sleep(1000);
                if (!ChangeBaudRate(_OldBaudRate))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }                
            }
            return _Result;
        }
        /// <summary>
        /// Waits up to 10000 ms. Success is the text "*~* 1" in the reply, using the same "*~*"
        /// marker that other replies put before their values.
        /// </summary>
        public bool StartDeployment()
        {
            string _Response = _Serial.WriteAndRead(@"deploy", 10000);
            return _Response.Contains(@"*~* 1");
        }
        /// <summary>
        /// Choice 2 asks for "tx_offload_eep"; 1 and every other value fall through to
        /// "tx_offload". The rest follows DownloadParameterPack.
        /// </summary>
        public byte[] DownloadOffloadData(int Choice, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            byte[] _Result = null;
            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            if (ChangeBaudRate(BaudRate))
            {
                string _Command;
                switch (Choice)
                {
                    case 1:
                    default:
                        _Command = @"tx_offload";
                        break;
                    case 2:
                        _Command = @"tx_offload_eep";
                        break;
                }
                _Serial.WriteAndRead(_Command, 1300);
                byte[] _Reception = XModemReceiveBytes();
                if (_Reception != null)
                    _Result = _Reception;
                Thread.Sleep(1000);
                if (!ChangeBaudRate(_OldBaudRate))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }                
            }
            return _Result;
        }
        /// <summary>
        /// Clears the cancel flag, switches rate and asks for the sensor file. An "Invalid Command"
        /// reply returns false without any transfer. Otherwise the size after "*~*" feeds the
        /// progress events, and the received bytes are written to FileName, replacing any existing
        /// file. The rate is restored in both cases.
        /// </summary>
        public bool DownloadOffloadSensorFile(string FileName, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            bool _Result = true;
            _CancelRequest = false;

            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            if (ChangeBaudRate(BaudRate))
            {
                string _Command = @"tx_offload_sensor_file";
                string _Response = _Serial.WriteAndRead(_Command, 1300);
                if (CheckState(States.GUIcommandError, _Response))
                {
                    _Result = false;
                }
                else
                {
                    int _FileSize = 0;
                    try
                    {
                        // Example: a reply ending in "*~*2048" gives 2048. If the marker is
                        // missing, IndexOf returns −1 and the text from index 2 is parsed. When
                        // parsing fails the size falls back to 0, which only makes progress report
                        // 0 percent.
                        _Response = _Response.Substring(_Response.IndexOf(@"*~*") + 3);
                        _FileSize = Convert.ToInt32(_Response);
                    }
                    catch (Exception) { _FileSize = 0; }
                    byte[] _File = XModemReceiveBytes(_FileSize);
                    // A failed transfer writes no file and returns false, as does a command error
                    // reported by the device.
                    if (_File != null)
                    {
                        using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(_File, 0, _File.Length);
                            fs.Flush();
                        }
                    }
                    else
                        _Result = false;
                }

                Thread.Sleep(1000);
                if (!ChangeBaudRate(_OldBaudRate))
                {
                    _Serial.ChangeSpeed(BaudRate);
                    Thread.Sleep(1000);
                }                
            }
            return _Result;
        }
        /// <summary>
        /// Sends no command and changes no rate, so the device must already be sending. The size is
        /// unknown, so progress events carry a total of 0.
        /// </summary>
        public bool DownloadXmodemFile(string FileName)
        {
            bool _Result = true;
            _CancelRequest = false;
            int _FileSize = 0;
            byte[] _File = XModemReceiveBytes(_FileSize);
            if (_File != null)
            {
                using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(_File, 0, _File.Length);
                    fs.Flush();
                }
            }
            else
                _Result = false;

            Thread.Sleep(1000);
            return _Result;
        }
        /// <summary>
        /// Reads the whole file into memory and sends it by XModem at the current rate, with no
        /// command first. The result is set before the transfer and is not changed by it.
        /// </summary>
        public bool UploadXmodemFile(string FileName)
        {
            bool _Result = true;
            _CancelRequest = false;
            byte[] _File = null;

            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                _File = new byte[(int)fs.Length];
                fs.Read(_File, 0, _File.Length);
                fs.Flush();
            }
            XModemSendBytes(_File);

            Thread.Sleep(1000);
            return _Result;
        }
        /// <summary>
        /// Sends "settime" with the value from DataConversion.DateTimeToInt. Succeeds only when the
        /// device echoes the same number between "*~*" and the next carriage return; e.g. a reply
        /// "*~*123456\r\n" yields "123456". A missing "\r" or text that is not a number throws and
        /// gives false.
        /// </summary>
        public bool UpdateDateTime(DateTime _DateTime)
        {
            bool _Result = true;

            uint _IntDateTime = DataConversion.DateTimeToInt(_DateTime);

            string _Command = @"settime " + _IntDateTime;
            string _Response = _Serial.WriteAndRead(_Command, 500);
            try
            {
                _Response = _Response.Substring(_Response.IndexOf("*~*") + 3);
                _Response = _Response.Substring(0, _Response.IndexOf("\r"));
                _Result = Convert.ToUInt32(_Response) == _IntDateTime;
            }
            catch (Exception) { _Result = false; }
            return _Result;
        }
        /// <summary>
        /// Without _UseCommand, returns the "N/A" defaults with Error true and does no I/O. With
        /// it, sends "info", splits the reply on ';', and takes the text after " - " in the first
        /// four parts as Config, Serial, Firmware and Clock. Fewer than four parts, or a bad date,
        /// throws into the catch: Error becomes true, but fields already filled keep their values.
        /// </summary>
        public DeviceInfo GetInfo(bool _UseCommand = false)
        {
            DeviceInfo _Info = new DeviceInfo() { Config = "N/A", Serial = "N/A", Firmware = "N/A", Clock = DateTime.MinValue, Extra = new Dictionary<string, string>(), AcquisitionTime = DateTime.Now, Error = true };
            if (_UseCommand)
            {
                string _Command = @"info";
                string _Response = _Serial.WriteAndRead(_Command, 750);
                try
                {
                    string[] _IndividualResponses = _Response.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    _Info.Config = _IndividualResponses[0].Substring(_IndividualResponses[0].IndexOf(" - ") + 3);
                    _Info.Serial = _IndividualResponses[1].Substring(_IndividualResponses[1].IndexOf(" - ") + 3);
                    _Info.Firmware = _IndividualResponses[2].Substring(_IndividualResponses[2].IndexOf(" - ") + 3);
                    // en-US parsing reads the first number of a slash-separated date as the month.
                    CultureInfo _Format = new CultureInfo("en-US");
                    _Format.DateTimeFormat.FullDateTimePattern = @"MM/dd/yyyy HH:mm:ss";
                    _Info.Clock = DateTime.Parse(_IndividualResponses[3].Substring(_IndividualResponses[3].IndexOf(" - ") + 3), _Format);
                    _Info.Error = false;
                }
                catch (Exception)
                {
                    _Info.Error = true;
                }
            }
            return _Info;
        }
        /// <summary>
        /// Loads a program image in stages: read the header, send "LOAD" at the current rate,
        /// handshake at BaudRate, send 1024-byte blocks each answered by one byte, then close at
        /// the old rate. Returns false on any bad reply or a cancel, and on failure puts the host
        /// back on the old rate.
        /// </summary>
        public bool UploadProgram_Original(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;

            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            using (FileStream _File = new FileStream(ProgramPath, FileMode.Open))
            {
                byte[] _HandlerBytes = new byte[28];
                _File.Read(_HandlerBytes, 0, _HandlerBytes.Length);
                PCMHandler _Handler = DataConversion.BytesToStruct<PCMHandler>(_HandlerBytes, _Endian: DataConversion.Endian.Big);

                byte[] _Response = null;
                // Sends the rate, StartAddress and TransferSize as 8-digit hex; e.g. a non-app
                // image sends a start of "00010000". Each character is cast to a byte, so the
                // command goes out as plain ASCII.
                byte[] _ToSend = string.Format(@"LOAD {0:X8} {1:X8} {2:X8}" + '\r', (int)BaudRate, _Handler.StartAddress, _Handler.TransferSize).Select(_S => (byte)_S).ToArray();
                // Reads the echo plus one more byte. Success needs 0x2B in at least one of the
                // last two bytes.
                _Response = _Serial.WriteAndReadBytes(_ToSend, _ToSend.Length + 1, 3000);
                if (_Response[_Response.Length - 1] != 0x2B && _Response[_Response.Length - 2] != 0x2B)
                    _Result = false;

                if (_Result)
                {
                    _Serial.ChangeSpeed(BaudRate);

                    // After the host switches to BaudRate, one 0x2B byte is sent, and 0x3D must
                    // come back before any block goes out.
                    _Response = _Serial.WriteAndReadBytes(new byte[] { 0x2B }, 1, 100);
                    if (_Response[0] != 0x3D)
                        _Result = false;
                }

                if (_Result)
                {
                    // Each block is framed by GetBlock and must be answered with 0x3D within 30
                    // ms. Progress is raised only after a good reply, and the cancel flag is
                    // checked after each block.
                    for (int i = 0; i < _Handler.BlockCount; i++)
                    {
                        DataTransferEventArgs _Args = new DataTransferEventArgs(_Handler.TransferSize, 1024 * (i + 1));

                        _Response = _Serial.WriteAndReadBytes(_Handler.GetBlock(_File, i), 1, 30);
                        if (_Response[0] != 0x3D)
                        {
                            _Result = false;
                            _Args.Error = true;
                            break;
                        }
                        else UploadProgress?.Invoke(this, _Args);

                        if (_CancelRequest)
                        {
                            _Result = false;
                            _Args.Error = true;
                            break;
                        }
                    }
                }

                if (_Result)
                {
                    // Two zero bytes close the block stream at the transfer rate. The host then
                    // drops back to the old rate, sends a zero byte and reads 7 bytes; after zero
                    // bytes are removed, the last byte must be 0x3E.
                    _Response = _Serial.WriteAndReadBytes(new byte[2], 1, 50);                
                    _Serial.ChangeSpeed(_OldBaudRate);
                    _Response = _Serial.WriteAndReadBytes(new byte[1], 7, 500);

                    _Response = _Response.Where(_W => _W != 0x00).ToArray();
                    if (_Response[_Response.Length - 1] != 0x3E)
                        _Result = false;
                }
            }

            if (!_Result)
                _Serial.ChangeSpeed(_OldBaudRate);

            return _Result;
        }
        /// <summary>
        /// Same sequence as UploadProgram_Original up to the last block; only the closing exchange
        /// differs.
        /// </summary>
        public bool UploadProgram_CF2(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;

            SerialCommunication.BaudRates _OldBaudRate = _Serial.iBaudRate;
            using (FileStream _File = new FileStream(ProgramPath, FileMode.Open))
            {
                byte[] _HandlerBytes = new byte[28];
                _File.Read(_HandlerBytes, 0, _HandlerBytes.Length);
                PCMHandler _Handler = DataConversion.BytesToStruct<PCMHandler>(_HandlerBytes, _Endian: DataConversion.Endian.Big);

                byte[] _Response = null;
                byte[] _ToSend = string.Format(@"LOAD {0:X8} {1:X8} {2:X8}" + '\r', (int)BaudRate, _Handler.StartAddress, _Handler.TransferSize).Select(_S => (byte)_S).ToArray();
                _Response = _Serial.WriteAndReadBytes(_ToSend, _ToSend.Length + 1, 3000);
                if (_Response[_Response.Length - 1] != 0x2B && _Response[_Response.Length - 2] != 0x2B)
                    _Result = false;

                if (_Result)
                {
                    _Serial.ChangeSpeed(BaudRate);

                    _Response = _Serial.WriteAndReadBytes(new byte[] { 0x2B }, 1, 100);
                    if (_Response[0] != 0x3D)
                        _Result = false;
                }

                if (_Result)
                {
                    for (int i = 0; i < _Handler.BlockCount; i++)
                    {
                        DataTransferEventArgs _Args = new DataTransferEventArgs(_Handler.TransferSize, 1024 * (i + 1));

                        _Response = _Serial.WriteAndReadBytes(_Handler.GetBlock(_File, i), 1, 30);
                        if (_Response[0] != 0x3D)
                        {
                            _Result = false;
                            _Args.Error = true;
                            break;
                        }
                        else UploadProgress?.Invoke(this, _Args);

                        if (_CancelRequest)
                        {
                            _Result = false;
                            _Args.Error = true;
                            break;
                        }
                    }
                }

                if (_Result)
                {
                    // Unlike UploadProgram_Original, no two-byte close is sent at the transfer
                    // rate. After a one-second wait the host switches back and sends three single
                    // zero bytes. Only the last 7-byte reply is checked, with zeros removed, for a
                    // final 0x3E.
                    Thread.Sleep(1000);
                    _Serial.ChangeSpeed(_OldBaudRate);
                    _Response = _Serial.WriteAndReadBytes(new byte[1], 1, 50);
                    _Response = _Serial.WriteAndReadBytes(new byte[1], 7, 1000);
                    _Response = _Serial.WriteAndReadBytes(new byte[1], 7, 1000);

                    _Response = _Response.Where(_W => _W != 0x00).ToArray();
                    if (_Response[_Response.Length - 1] != 0x3E)
                        _Result = false;
                }
            }

            if (!_Result)
                _Serial.ChangeSpeed(_OldBaudRate);

            return _Result;
        }

        /// <summary>
        /// After "LO ;B3" is answered with "Waiting for S Records ...", sends a text file of
        /// S-records line by line. The lines go at 57600, and the device is then addressed at 9600.
        /// </summary>
        public bool UploadProgram_TT8(string ProgramPath, SerialCommunication.BaudRates BaudRate = SerialCommunication.BaudRates.n009600)
        {
            _CancelRequest = false;
            bool _Result = true;

            FileInfo _Info = new FileInfo(ProgramPath);
            // The total for progress is the file's size on disk, while sent bytes are counted per
            // line, so the two can differ; the cap in DataTransferEventArgs keeps the shown count
            // within the total.
            int _TotalLength = Convert.ToInt32(_Info.Length);

            string _ToSend = string.Format(@"LO ;{0}", @"B3");
            string _Response = _Serial.WriteAndRead(_ToSend, 4000);
            if (!_Response.Contains("Waiting for S Records ..."))
                _Result = false;
            else
            {
                _Serial.ChangeSpeed(SerialCommunication.BaudRates.n057600);
                Thread.Sleep(1000);

                int _Total = 0;
                int currentKiloByte = 1;

                using (StreamReader _Reader = new StreamReader(ProgramPath))
                {
                    while (!_Reader.EndOfStream)
                    {
                        string _Line = _Reader.ReadLine();
                        _Serial.Write(_Line, true);
                        // Counts each line's characters plus two for its ending. Example:
                        // 78-character lines count 80 each, so the first 1 KB report goes out
                        // after 13 lines (1040), and the next threshold becomes 2048.
                        _Total += _Line.Length + 2;
                        if (_Total >= 1024 * currentKiloByte)
                        {
                            DataTransferEventArgs _Args = new DataTransferEventArgs(_TotalLength, 1024 * currentKiloByte);
                            UploadProgress?.Invoke(this, _Args);
                            // A cancel stops sending lines, but the final 100 percent report and
                            // the closing exchange below still run, and the result stays false.
                            if (_CancelRequest)
                            {
                                _Result = false;
                                _Args.Error = true;
                                break;
                            }
                            currentKiloByte++;
                        }
                    }
                    _Reader.Close();
                    UploadProgress?.Invoke(this, new DataTransferEventArgs(_TotalLength, _TotalLength));
                }

                Thread.Sleep(1000);
                _Serial.ChangeSpeed(SerialCommunication.BaudRates.n009600);

                // Closing exchange at 9600: two bytes are written, then one more byte, with up to
                // 1024 bytes read for as long as 15000 ms. The reply, decoded as ASCII with NULs
                // trimmed, must end in a Pico prompt.
                _Serial.WriteAndReadBytes(new byte[] { 0xff, 0x25 }, 1, 2000);
                byte[] _BinResponse = _Serial.WriteAndReadBytes(new byte[] { 0x59 }, 1024, 15000);
                _Response = ASCIIEncoding.ASCII.GetString(_BinResponse).Trim('\0');
                if (!CheckState(States.Pico, _Response))
                    _Result = false;
            }

            return _Result;
        }
        /// <summary>
        /// Sends an empty command and waits ResponseDelay ms, 2000 by default. With no expected
        /// state the reply is ignored and true is returned; the Send methods below share this
        /// shape.
        /// </summary>
        public bool SendCR(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _Response = _Serial.WriteAndRead(String.Empty, ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }
        /// <summary>
        /// Sends the host's local time as MM/dd/yyyy HH:mm:ss in invariant culture, the same layout
        /// GetInfo parses.
        /// </summary>
        public bool SendCurrentTime(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _Current = DateTime.Now.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            string _Response = _Serial.WriteAndRead(_Current, ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }
        public bool SendYes(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _Response = _Serial.WriteAndRead(@"y", ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }
        public bool SendNo(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _Response = _Serial.WriteAndRead(@"n", ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }
        /// <summary>
        /// With no expected state, "G" is only written and nothing is read, so the call returns at
        /// once.
        /// </summary>
        public bool SendG(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            if (_ExpectedResponse.HasValue)
            {
                string _Response = _Serial.WriteAndRead(@"G", ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }
            else _Serial.Write(@"G", true);
            return _Result;
        }
        /// <summary>
        /// Sends "GS D:PROFILER", not a bare "S".
        /// </summary>
        public bool SendS(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _Response = _Serial.WriteAndRead(@"GS D:PROFILER", ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }
        /// <summary>
        /// Like SendG, this only writes, without reading, when no state is expected.
        /// </summary>
        public bool SendAutoExec(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            if (_ExpectedResponse.HasValue)
            {
                string _Response = _Serial.WriteAndRead(@"D:PROFILER", ResponseDelay.HasValue ? ResponseDelay.Value : 2000);
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            }
            else _Serial.Write(@"D:PROFILER", true);
            return _Result;
        }
        /// <summary>
        /// Sends one ETX, the same character WakeUp uses.
        /// </summary>
        public bool SendCtrlC(States? _ExpectedResponse = null, int? ResponseDelay = null)
        {
            bool _Result = true;
            string _ETX = ASCIIEncoding.ASCII.GetString(new byte[] { 3 });
            string _Response = _Serial.WriteAndRead(_ETX, ResponseDelay.HasValue ? ResponseDelay.Value : 2000, false);
            if (_ExpectedResponse.HasValue)
                _Result = CheckState(_ExpectedResponse.Value, _Response);
            return _Result;
        }

        #region XModem
        /// <summary>
        /// Closes the shared port first so that a separate ExtendedSerialPort can open the same
        /// port with the same name, rate, parity, data bits and stop bits. Returns the received
        /// bytes with trailing padding removed, or null unless the transfer ended by end of file.
        /// The shared port is reopened 200 ms after the dedicated one closes, whether or not the
        /// transfer succeeded.
        /// </summary>
        public byte[] XModemReceiveBytes(int _FileSize = 0)
        {
            _Serial.Close();

            _XModemBytesReceived = 0;
            ExtendedSerialPort _Port = new ExtendedSerialPort(_Serial.iPortName, (int)_Serial.iBaudRate, _Serial.iParity, (int)_Serial.iDataBits, _Serial.iStopBits);

            // Kept in a field so that CancelEvent can reach the running transfer. The same 26 is
            // passed again to TrimPaddingBytesFromEnd below.
            _CurrentXModem = new XModem(_Port, XModem.Variants.XModem1K, 26, 4);
            // Adds each packet's length to a running count and forwards it. A pending cancel only
            // sets Error on the event; the transfer itself is stopped by CancelEvent.
            _CurrentXModem.PacketReceived += ((XModem _sender, byte[] _packet, bool _endOfFileDetected) =>
            {
                _XModemBytesReceived += _packet.Length;
                DataTransferEventArgs _Args = new DataTransferEventArgs(_FileSize, _XModemBytesReceived);
                if (_CancelRequest)
                    _Args.Error = true;
        
                XModemPacketReceived?.Invoke(_CurrentXModem, _Args);
            });

            byte[] _Buffer = null;
            MemoryStream _File = new MemoryStream();
            if (_CurrentXModem.Receive(_File) == XModem.TerminationReasonEnum.EndOfFile)
            {
                _Buffer = _File.ToArray();
                _Buffer = _CurrentXModem.TrimPaddingBytesFromEnd(_Buffer, 26);
            }
            _CurrentXModem.Port.Close();
            _CurrentXModem.Port.Dispose();

            Thread.Sleep(200);
            _Serial.Open();
            return _Buffer;
        }        
        /// <summary>
        /// Uses the same port handover as XModemReceiveBytes. Send(null) starts the transfer, the
        /// data is added in 1024-byte pieces, and EndFile finishes it. Returns the number of bytes
        /// handed over; e.g. 2500 bytes go as 1024, 1024 and 452, returning 2500, and an empty
        /// array returns 0.
        /// </summary>
        public int XModemSendBytes(byte[] _Bytes)
        {
            _Serial.Close();

            ExtendedSerialPort _Port = new ExtendedSerialPort(_Serial.iPortName, (int)_Serial.iBaudRate, _Serial.iParity, (int)_Serial.iDataBits, _Serial.iStopBits);
            _CurrentXModem = new XModem(_Port, XModem.Variants.XModem1K, 26, 4);            
            int _NumSent = 0;
            _XModemBytesSent = 0;

            int _Size = 1024;
            _CurrentXModem.Send(null);

            for (int i = 0; i < _Bytes.Length; i += _Size)
            {
                // Each piece is whatever remains after i, capped at 1024: for i = 2048 out of 2500
                // bytes, the piece is 2500 − 2048 = 452.
                List<byte> _Sector = new ArraySegment<byte>(_Bytes, i, Math.Min(_Size, _Bytes.Length - (i / _Size) * _Size)).ToList();
                _CurrentXModem.AddToOutboundPacket(_Sector.ToArray());
                _XModemBytesSent += _Sector.Count;
                _NumSent += _Sector.Count;
                DataTransferEventArgs _Args = new DataTransferEventArgs(_Bytes.Length, _XModemBytesSent);
                if (_CancelRequest)
                    _Args.Error = true;

                XModemPacketSent?.Invoke(_CurrentXModem, _Args);
            }
            _CurrentXModem.EndFile();

            _CurrentXModem.Port.Close();
            _CurrentXModem.Port.Dispose();

            Thread.Sleep(200);
            _Serial.Open();
            return _NumSent;
        }        
        /// <summary>
        /// Writes the buffer to a fixed test file, replacing any earlier contents.
        /// </summary>
        public void SaveBytes(byte[] _Buffer)
        {
            using (FileStream fs = new FileStream(@"C:\Test\GUIParameterPack.bin", FileMode.Create, FileAccess.Write))
            {
                fs.Write(_Buffer, 0, _Buffer.Length);
                fs.Flush();
                fs.Close();
            }
        }
        /// <summary>
        /// Reads that same fixed file back in one piece, so the file must already exist.
        /// </summary>
        public byte[] LoadBytes()
        {
            byte[] _Result = null;
            using (FileStream fs = new FileStream(@"C:\Test\GUIParameterPack.bin", FileMode.Open, FileAccess.Read))
            {
                _Result = new byte[fs.Length];
                fs.Read(_Result, 0, _Result.Length);
                fs.Flush();
                fs.Close();
            }
            return _Result;
        }
        #endregion
    }
}
