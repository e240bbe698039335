/*
 * Wraps an ExtendedSerialPort for line-oriented text and fixed-size binary exchanges with an
 * instrument. Settings are held in properties and applied by the constructor, Reset or
 * ChangeSpeed, which rebuild or reconfigure the port and reopen it. Unsolicited input arrives
 * through the port's DataReceived event and is passed on as MessageReceived. WriteAndRead and
 * WriteAndReadBytes instead set flags, write, and block in WaitForResponse until DataReceived
 * clears _WaitingForResponse, with MessageReceived suppressed for that exchange. Every write first
 * tries to open the port if it is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.ComponentModel;

namespace Logic
{
    public class SerialCommunication : IDisposable
    {
        #region Types

        public enum TransmissionTypes
        {
            Text,
            Hex
        }

        public enum BaudRates
        {
            n000300 = 300,
            n000600 = 600,
            n001200 = 1200,
            n002400 = 2400,
            n009600 = 9600,
            n019200 = 19200,
            n038400 = 38400,
            n057600 = 57600,
            n115200 = 115200
        }

        public enum DataBits
        {
            n7 = 7,
            n8 = 8
        }

        /// <summary>
        /// Payload of MessageReceived; Error is the inverse of the success flag passed to the
        /// constructor.
        /// </summary>
        public class SerialData
        {
            public string Message { get; private set; }
            public bool Error { get; private set; }

            public SerialData(string Message, bool Success)
            {
                this.Message = Message;
                Error = !Success;
            }
        }

        //Added for the binary stream comm
        public class SerialStreamData
        {
            /// <summary>
            /// Set to the buffer filled by WriteAndReadBytes; subscribers receive that same array,
            /// which is also what WriteAndReadBytes returns.
            /// </summary>
            public byte[] Message { get; set; }
        }

        #endregion Types

        #region Events

        public event EventHandler<SerialData> MessageReceived;

        //Added for the binary string comm
        public event EventHandler<SerialStreamData> StreamReceived;

        #endregion Events

        #region Properties

        /// <summary>
        /// Public so callers can reach the port directly. It is null after the parameterless
        /// constructor, or if InitializePort failed to create it, and IsOpen, Open, Close and the
        /// write methods all dereference it.
        /// </summary>
        public ExtendedSerialPort iPort;
        internal bool ProtocolMode;
        /// <summary>
        /// Set while WaitForResponse is blocking so DataReceived stores the reply without raising
        /// MessageReceived.
        /// </summary>
        private bool _SuppressDataReceived;

        /// <summary>
        /// The DefaultValue attributes here are metadata only; actual values come from the
        /// constructor or Reset parameters, whose defaults match them.
        /// </summary>
        [DefaultValue("COM1")]
        public string iPortName { get; private set; }

        [DefaultValue(BaudRates.n009600)]
        public BaudRates iBaudRate { get; private set; }

        [DefaultValue(Parity.None)]
        public Parity iParity { get; private set; }

        [DefaultValue(DataBits.n8)]
        public DataBits iDataBits { get; private set; }

        [DefaultValue(StopBits.One)]
        public StopBits iStopBits { get; private set; }

        /// <summary>
        /// Milliseconds DataReceived sleeps before reading during an exchange, and extra time added
        /// to WaitForResponse's 5000 ms limit.
        /// </summary>
        [DefaultValue(20)]
        public int ResponseDelay { get; set; }

        /// <summary>
        /// Terminator appended by Write and WriteAndRead when AppendLineFeed is true.
        /// </summary>
        [DefaultValue("\r")]
        public string LineFeed { get; set; }

        public bool IsOpen { get { return iPort.IsOpen; } }

        /// <summary>
        /// Used only to decode received bytes into _ReturnMessage.
        /// </summary>
        [DefaultValue(typeof(Encoding), "windows-1250")]
        public Encoding iEncoding { get; set; } = Encoding.GetEncoding("windows-1250");

        #endregion Properties

        #region Fields

        /// <summary>
        /// Last decoded text, written by DataReceived and read both by WriteAndReadInternal and by
        /// MessageReceived.
        /// </summary>
        private string _ReturnMessage;
        private bool _WaitingForResponse;
        private bool _RequestClose;
        /// <summary>
        /// True for the span of a text exchange, as _WriteAndReadBytes is for a binary one, so
        /// DataReceived waits ResponseDelay before reading.
        /// </summary>
        private bool _WriteAndRead;

        private bool _WriteAndReadBytes { get; set; }

        //Added for binary stream comm
        private byte[] _ReturnBytes { get; set; }

        #endregion Fields

        #region Constructor

        public SerialCommunication()
        {
        }

        /// <summary>
        /// Stores the settings and opens the port at once. InitializePort swallows any exception,
        /// so errors creating or opening the port are not reported to the caller.
        /// </summary>
        public SerialCommunication(string PortName, BaudRates BaudRate = BaudRates.n009600, Parity Parity = Parity.None, DataBits DataBits = DataBits.n8, StopBits StopBits = StopBits.One, int ResponseDelay = 20, string LineFeed = "\r")
        {
            this.iPortName = PortName;
            this.iBaudRate = BaudRate;
            this.iParity = Parity;
            this.iDataBits = DataBits;
            this.iStopBits = StopBits;
            this.ResponseDelay = ResponseDelay;
            this.LineFeed = LineFeed;

            InitializePort();
        }

        private void InitializePort()
        {
            try
            {
                iPort = new ExtendedSerialPort(iPortName, (int)iBaudRate, iParity, (int)iDataBits, iStopBits);
                iPort.PinChanged += new SerialPinChangedEventHandler(PinChanged);
                iPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                iPort.ErrorReceived += new SerialErrorReceivedEventHandler(ErrorReceived);
                Open();
            }
            catch (Exception) { }
            return;
        }

        #endregion Constructor

        #region Port Logic

        /// <summary>
        /// Applies new settings by closing, unhooking and disposing the old port, then creating a
        /// new one with the same handlers and opening it. The -= with new delegate instances works
        /// because delegates to the same method on the same target compare equal.
        /// </summary>
        public void Reset(string PortName, BaudRates BaudRate = BaudRates.n009600, Parity Parity = Parity.None, DataBits DataBits = DataBits.n8, StopBits StopBits = StopBits.One, int ResponseDelay = 20, string LineFeed = "\r")
        {
            this.iPortName = PortName;
            this.iBaudRate = BaudRate;
            this.iParity = Parity;
            this.iDataBits = DataBits;
            this.iStopBits = StopBits;
            this.ResponseDelay = ResponseDelay;
            this.LineFeed = LineFeed;

            Close();
            iPort.PinChanged -= new SerialPinChangedEventHandler(PinChanged);
            iPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceived);
            iPort.ErrorReceived -= new SerialErrorReceivedEventHandler(ErrorReceived);
            iPort.Dispose();
            iPort = new ExtendedSerialPort(iPortName, (int)iBaudRate, iParity, (int)iDataBits, iStopBits);
            System.Threading.Thread.Sleep(100);
            iPort.PinChanged += new SerialPinChangedEventHandler(PinChanged);
            iPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
            iPort.ErrorReceived += new SerialErrorReceivedEventHandler(ErrorReceived);
            Open();
        }

        /// <summary>
        /// Changes only the baud rate on the existing port, closing it first and reopening it
        /// afterwards.
        /// </summary>
        public void ChangeSpeed(BaudRates BaudRate)
        {
            Close();
            this.iBaudRate = BaudRate;
            this.iPort.BaudRate = (int)BaudRate;
            Open();
        }

        #endregion Port Logic

        #region Convert

        /// <summary>
        /// Parses hex digit pairs after removing spaces, so "0A 1b" becomes {0x0A, 0x1B}. An odd
        /// digit count makes the last Substring throw.
        /// </summary>
        private byte[] HexToBytes(string Message)
        {
            Message = Message.Replace(" ", string.Empty);
            byte[] _Bytes = new byte[Message.Length / 2];

            for (int i = 0; i < Message.Length; i += 2)
                _Bytes[i / 2] = Convert.ToByte(Message.Substring(i, 2), 16);

            return _Bytes;
        }

        /// <summary>
        /// Formats each byte as two upper-case hex digits plus a space, so {0x0A, 0xFF} becomes "0A
        /// FF " with a trailing space.
        /// </summary>
        private string BytesToHex(byte[] Bytes)
        {
            StringBuilder _Hex = new StringBuilder(Bytes.Length * 3);

            foreach (byte _byte in Bytes)
                _Hex.Append(Convert.ToString(_byte, 16).PadLeft(2, '0').PadRight(3, ' '));

            return _Hex.ToString().ToUpper();
        }

        #endregion Convert

        #region Communication Logic

        /// <summary>
        /// Opens the port if it is closed and ignores any failure; callers only find out when the
        /// following write throws.
        /// </summary>
        private void CheckPortStatus()
        {
            if (!iPort.IsOpen)
            {
                try
                {
                    iPort.Open();
                }
                catch (Exception) { }
            }
        }

        public void Open()
        {
            CheckPortStatus();
        }

        /// <summary>
        /// Discards pending input before closing so nothing stale is read after reopening.
        /// </summary>
        public void Close()
        {
            if (iPort.IsOpen)
            {
                iPort.DiscardInBuffer();

                _RequestClose = true;  //DataReceived event was stuck on port.Read and couldn't close the port. so this way will close the port.
                System.Threading.Thread.Sleep(100);
                iPort.Close();
                _RequestClose = false;
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any failure, including a port that could not be
        /// opened.
        /// </summary>
        public bool Write(string Message, bool AppendLineFeed = true)
        {
            bool _Success = false;
            try
            {
                CheckPortStatus();
                iPort.Write(Message + (AppendLineFeed ? LineFeed : string.Empty));
                _Success = true;
            }
            catch (Exception)
            {
                _Success = false;
            }
            return _Success;
        }

        public bool WriteBytes(byte[] Message)
        {
            bool _Success = false;
            try
            {
                CheckPortStatus();
                iPort.Write(Message, 0, Message.Length);
                _Success = true;
            }
            catch (Exception)
            {
                _Success = false;
            }
            return _Success;
        }

        /// <summary>
        /// Each intermediate character is a separate exchange with delay 0, whose reply is
        /// discarded but which still blocks until a reply or the roughly 5 s limit. With
        /// AppendLineFeed the last character and the line feed go as two exchanges, so "AB" sends
        /// "A", "B", then LineFeed alone, and the reply to the line feed is returned. An empty or
        /// null message sends only the line feed, or nothing.
        /// </summary>
        public string WriteAndRead(string Message, int? ResponseDelay = null, bool AppendLineFeed = true)
        {
            string _returnvalue = null;
            // for 'Read' responses we'll transmit 1 character at a time instead of the whole message via write(string)
            // Message = "" will ask the instrument to re-transmit the last response
            if (Message == null)
                Message = string.Empty;

            if (Message.Length == 0)
            {
                _returnvalue = WriteAndReadInternal(string.Empty, ResponseDelay, AppendLineFeed);
            }
            else
            {
                for (int i = 0; i < Message.Length; i++)
                {
                    if (i != Message.Length - 1)
                    {
                        WriteAndReadInternal(Message[i].ToString(), 0, false);
                    }
                    else
                    {
                        if (AppendLineFeed == false)
                            _returnvalue = WriteAndReadInternal(Message[i].ToString(), ResponseDelay, false);
                        else
                        {
                            WriteAndReadInternal(Message[i].ToString(), ResponseDelay, false);
                            _returnvalue = WriteAndReadInternal(string.Empty, ResponseDelay, true);
                        }
                    }
                }
            }
            return _returnvalue;
        }

        /// <summary>
        /// One blocking exchange: temporarily overrides ResponseDelay, writes, and waits. Returns
        /// _ReturnMessage as stored by DataReceived, or "Serial Error" on timeout or exception. The
        /// previous delay and _WriteAndRead are restored even after an exception, since the catch
        /// does not rethrow.
        /// </summary>
        private string WriteAndReadInternal(string Message, int? ResponseDelay = null, bool AppendLineFeed = true)
        {
            string _returnvalue = null;

            this._WriteAndRead = true;
            int _previousdelay = this.ResponseDelay;
            try
            {
                if (ResponseDelay.HasValue)
                    this.ResponseDelay = ResponseDelay.Value;

                CheckPortStatus();
                this._WaitingForResponse = true; //before the write, so that a quick reply is not missed
                iPort.Write(Message + (AppendLineFeed ? LineFeed : string.Empty));
                _returnvalue = WaitForResponse() ? this._ReturnMessage : "Serial Error";
            }
            catch (Exception)
            {
                _returnvalue = "Serial Error";
            }
            this.ResponseDelay = _previousdelay;
            this._WriteAndRead = false;

            return _returnvalue;
        }

        /// <summary>
        /// Detaches DataReceived so incoming bytes stay in the port buffer; while paused, nothing
        /// clears _WaitingForResponse, so exchanges run until their time limit.
        /// </summary>
        public void PauseDataReceive()
        {
            iPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceived);
        }

        public void ResumeDataReceive()
        {
            // Calling this without a matching pause attaches the handler a second time.
            iPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
        }

        //Added for binary stream comm
        public byte[] WriteAndReadBytes(byte[] Bytes, int ResponseSize, int? ResponseDelay = null)
        {
            // The reply buffer is allocated before the write because DataReceived reads into it
            // with ResponseSize as the limit. The WaitForResponse result is not checked, so on
            // timeout the array comes back as allocated, all zeros.
            this._ReturnBytes = new byte[ResponseSize];
            this._WriteAndReadBytes = true;
            int _previousdelay = this.ResponseDelay;
            try
            {
                if (ResponseDelay.HasValue)
                    this.ResponseDelay = ResponseDelay.Value;

                CheckPortStatus();
                this._WaitingForResponse = true;
                iPort.Write(Bytes, 0, Bytes.Length);

                WaitForResponse();
            }
            catch (Exception)
            { }
            this.ResponseDelay = _previousdelay;
            this._WriteAndReadBytes = false;

            return this._ReturnBytes;
        }

        /// <summary>
        /// Polls every 50 ms until DataReceived clears _WaitingForResponse or 5000 ms plus
        /// ResponseDelay passes; with the default 20 ms delay the limit is 5020 ms. Returns true if
        /// the flag cleared in time. Both flags are reset afterwards, so a reply arriving later is
        /// no longer suppressed.
        /// </summary>
        private bool WaitForResponse()
        {
            const int MAXWAITTIME = 5000; //maximum time allowed to wait for a response

            this._SuppressDataReceived = true;  //we're running code in the UI thread so the DataReceived event must be suppressed
            int _waittime = MAXWAITTIME + ResponseDelay;

            Stopwatch _timer = Stopwatch.StartNew();

            while (this._WaitingForResponse && _timer.ElapsedMilliseconds < _waittime)
            {
                System.Threading.Thread.Sleep(50);
            }
            _timer.Stop();
            bool _returnvalue = _timer.ElapsedMilliseconds < _waittime;
            this._WaitingForResponse = false;
            this._SuppressDataReceived = false;

            return _returnvalue;
        }

        #endregion Communication Logic

        #region Event Handlers

        private void PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the port's event thread. In binary mode it reads into the preallocated buffer
        /// and discards the rest of the input; in text mode it reads everything buffered and
        /// decodes it with iEncoding. A successful read clears _WaitingForResponse, releasing
        /// WaitForResponse.
        /// </summary>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!_RequestClose)    //if requested to close exit
            {
                // add a delay here for write&read commands. without this, a read can be processed within a couple microseconds after a write
                // which is too fast for most instruments since they tend to process commands at a lower priority than serial/COM communcations
                if (this._WriteAndRead || this._WriteAndReadBytes)
                    System.Threading.Thread.Sleep(ResponseDelay);

                bool _success = true;
                try
                {
                    if (this._WriteAndReadBytes)
                    {
                        iPort.Read(_ReturnBytes, 0, _ReturnBytes.Length);
                        iPort.DiscardInBuffer();
                        if (StreamReceived != null) StreamReceived(this, new SerialStreamData() { Message = _ReturnBytes });
                    }
                    else
                    {
                        byte[] _Response = new byte[iPort.BytesToRead];
                        iPort.Read(_Response, 0, _Response.Length);

                        this._ReturnMessage = iEncoding.GetString(_Response);
                    }
                    this._WaitingForResponse = false;
                }
                catch (Exception)
                {
                    _success = false;
                }
                // Only data that no exchange is waiting for reaches MessageReceived. A failed read
                // still raises the event, with Error true and the previous text.
                if (this._SuppressDataReceived == false)
                    if (this.MessageReceived != null)
                        this.MessageReceived(this, new SerialData(this._ReturnMessage, _success));
            }
        }

        private void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        #endregion Event Handlers

        #region Static Methods

        /// <summary>
        /// Lists the port names known to the system; the result can be empty.
        /// </summary>
        public static IEnumerable<string> GetSerialPorts()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        #endregion Static Methods

        #region Dispose Methods

        /// <summary>
        /// Only closes the port; the port object and its handlers stay attached.
        /// </summary>
        public void Dispose()
        {
            Close();
            return;
        }

        #endregion Dispose Methods
    }
}
