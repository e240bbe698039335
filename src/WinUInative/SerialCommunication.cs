/*
 * Wraps one serial port to send text or raw bytes and to run blocking request-and-reply exchanges.
 * Plain writes open the port if needed and return whether the write succeeded. For an exchange,
 * the calling thread sets _WaitingForResponse, writes, and polls in WaitForResponse. Meanwhile the
 * port's DataReceived handler runs on another thread, reads the reply into _ReturnMessage or
 * _ReturnBytes, and clears the flag. The _WriteAndRead, _WriteAndReadBytes, _SuppressDataReceived
 * and _RequestClose flags are shared between these threads; they decide how incoming data is read
 * and whether MessageReceived is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace WinUInative
{
    public class SerialCommunication : IDisposable
    {
        public ExtendedSerialPort iPort;

        /// <summary>
        /// DefaultValue attributes are metadata only and assign nothing. The actual values come
        /// from the constructor or Reset parameters, whose defaults match them.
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
        /// Milliseconds the DataReceived handler sleeps before reading during an exchange, letting
        /// the rest of a reply arrive; it also lengthens the exchange timeout.
        /// </summary>
        [DefaultValue(20)]
        public int ResponseDelay { get; set; }

        [DefaultValue("\r")]
        public string LineFeed { get; set; }

        internal bool ProtocolMode = false; //Flag to indicate the data received is part of a protocol session.

        public bool IsOpen
        {
            get
            {
                return iPort.IsOpen;
            }
        }

        /// <summary>
        /// Code page 1250 from CodePagesEncodingProvider; received bytes in text mode are decoded
        /// with it.
        /// </summary>
        [DefaultValue(typeof(Encoding), "windows-1250")]
        public Encoding iEncoding { get; set; } = CodePagesEncodingProvider.Instance.GetEncoding(1250);

        /// <summary>
        /// Set while an exchange is waiting, so replies to it are not also raised as
        /// MessageReceived.
        /// </summary>
        private bool _SuppressDataReceived = false;
        private string _ReturnMessage = null;
        /// <summary>
        /// True from just before an exchange's write until DataReceived has read data or
        /// WaitForResponse gives up.
        /// </summary>
        private bool _WaitingForResponse = false;

        public event EventHandler<SerialData> MessageReceived;
        public event EventHandler<SerialStreamData> StreamReceived;

        public SerialCommunication()
        {
        }

        public SerialCommunication (string PortName, BaudRates BaudRate = BaudRates.n009600, Parity Parity = Parity.None, DataBits DataBits = DataBits.n8,
            StopBits StopBits = StopBits.One, int ResponseDelay = 20, string LineFeed = "\r")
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
                // Any exception from creating or opening the port is swallowed, so construction
                // does not throw when the port is missing or busy.
                iPort = new ExtendedSerialPort(iPortName, (int)iBaudRate, iParity, (int)iDataBits, iStopBits);

                iPort.PinChanged += new SerialPinChangedEventHandler(PinChanged);
                iPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                iPort.ErrorReceived += new SerialErrorReceivedEventHandler(ErrorReceived);

                Open();
            }
            catch (Exception)
            {
            }
        }

        public void Reset(string PortName, BaudRates BaudRate = BaudRates.n009600, Parity Parity = Parity.None, DataBits DataBits = DataBits.n8,
            StopBits StopBits = StopBits.One, int ResponseDelay = 20, string LineFeed = "\r")
        {
            this.iPortName = PortName;
            this.iBaudRate = BaudRate;
            this.iParity = Parity;
            this.iDataBits = DataBits;
            this.iStopBits = StopBits;
            this.ResponseDelay = ResponseDelay;
            this.LineFeed = LineFeed;

            Close();

            // Handlers are detached from the old port before it is disposed, so it can no longer
            // call into this object; they are then attached to the replacement.
            iPort.PinChanged -= PinChanged;
            iPort.DataReceived -= DataReceived;
            iPort.ErrorReceived -= ErrorReceived;
            iPort.Dispose();

            iPort = new ExtendedSerialPort(iPortName, (int)iBaudRate, iParity, (int)iDataBits, iStopBits);

            Thread.Sleep(100);

            iPort.PinChanged += PinChanged;
            iPort.DataReceived += DataReceived;
            iPort.ErrorReceived += ErrorReceived;

            Open();
        }

        public void ChangeSpeed(BaudRates BaudRate)
        {
            // The port is closed while its speed changes and reopened afterwards; all other
            // settings are kept.
            Close();

            this.iBaudRate = BaudRate;
            iPort.BaudRate = (int)BaudRate;

            Open();
        }

        /// <summary>
        /// Spaces are removed, then each pair of hex digits becomes one byte, so 0A FF gives 0x0A,
        /// 0xFF. Once spaces are gone, the text must hold an even number of digits.
        /// </summary>
        private byte[] HexToBytes(string Message)
        {
            Message = Message.Replace(" ", string.Empty);

            byte[] _ReturnValue = new byte[Message.Length / 2];

            for (int i = 0; i < Message.Length; i += 2)
                _ReturnValue[i / 2] = Convert.ToByte(Message.Substring(i, 2), 16);

            return _ReturnValue;
        }

        /// <summary>
        /// Each byte becomes two uppercase digits followed by a space, so 0x0A, 0xFF gives 0A FF
        /// with a trailing space.
        /// </summary>
        private string BytesToHex(byte[] Bytes)
        {
            StringBuilder strBuilder = new StringBuilder(Bytes.Length * 3);

            foreach (byte b in Bytes)
                strBuilder.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));

            return strBuilder.ToString().ToUpper();
        }

        private void CheckPortStatus()
        {
            // Opens the port when it is closed and silently ignores a failed open. The write that
            // follows then throws, and the caller reports false or Serial Error.
            if (!iPort.IsOpen)
            {
                try
                {
                    iPort.Open();
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
            //Serial port already open
        }

        public void Open()
        {
            CheckPortStatus();
        }

        private bool _RequestClose = false;
        public void Close()
        {
            if (iPort.IsOpen)
            {

                // Pending input is dropped, and _RequestClose is raised for 100 ms so a
                // DataReceived call arriving meanwhile skips reading before the port closes.
                iPort.DiscardInBuffer();

                _RequestClose = true;
                Thread.Sleep(100);

                iPort.Close();
                _RequestClose = false;

            }
        }

        public bool Write(string Message, bool AppendLineFeed = true)
        {
            bool _ReturnValue = false;

            try
            {
                CheckPortStatus();
                // Returns false instead of throwing when the port can't be opened or written. The
                // line feed is appended unless it is disabled.
                iPort.Write(Message + (AppendLineFeed ? LineFeed : string.Empty));
                _ReturnValue = true;
            }
            catch (Exception)
            {
                _ReturnValue = false;
            }

            return _ReturnValue;
        }

        public bool WriteBytes(byte[] Message)
        {
            bool _ReturnValue = false;

            try
            {
                CheckPortStatus();
                iPort.Write(Message, 0, Message.Length);
                _ReturnValue = true;
            }
            catch (Exception)
            {
                _ReturnValue = false;
            }

            return _ReturnValue;
        }

        //For byte by byte writing. Useful when polling a buffer to an electronic I/O to act on every character
        public string WriteAndRead(string Message, int? ResponseDelay = null, bool AppendLineFeed = true)
        {
            string _ReturnValue = null;

            if (Message == null)
                Message = string.Empty;

            if (Message.Length == 0)
            {
                _ReturnValue = WriteAndReadInternal(string.Empty, ResponseDelay, AppendLineFeed);
            }
            else
            {
                // Sends one character per exchange, and each waits for a reply or timeout. For AB
                // with line feed, A goes with delay 0, B with the given delay, then the line feed
                // alone, and only the reply to the line feed is returned; without the line feed,
                // the reply to B is returned. Empty or null input makes one exchange with no
                // characters, plus the line feed if enabled.
                for (int i = 0; i < Message.Length; i++)
                {
                    if (i != Message.Length - 1)
                    {
                        WriteAndReadInternal(Message[i].ToString(), 0, false);
                    }
                    else
                    {
                        if (AppendLineFeed == false)
                        {
                            _ReturnValue = WriteAndReadInternal(Message[i].ToString(), ResponseDelay, false);
                        }
                        else
                        {
                            WriteAndReadInternal(Message[i].ToString(), ResponseDelay, false);

                            _ReturnValue = WriteAndReadInternal(string.Empty, ResponseDelay, AppendLineFeed);
                        }
                    }
                }
            }

            return _ReturnValue;
        }

        bool _WriteAndRead = false;

        //Internal function for handling writing to i/o and getting need return value
        private string WriteAndReadInternal(string Message, int? ResponseDelay = null, bool AppendLineFeed = true)
        {
            string _ReturnValue = null;

            // _WriteAndRead tells DataReceived to sleep ResponseDelay before reading. The delay is
            // swapped in for this call and restored afterwards, even when the write throws.
            _WriteAndRead = true;
            int _OldDelay = this.ResponseDelay;

            try
            {
                if (ResponseDelay != null)
                    this.ResponseDelay = ResponseDelay.Value;

                CheckPortStatus();

                // Set before the write, so that a quick reply is not missed.
                _WaitingForResponse = true;
                iPort.Write(Message + (AppendLineFeed ? LineFeed : string.Empty));

                // A timeout or any exception yields the literal text Serial Error instead of null.
                _ReturnValue = WaitForResponse() ? _ReturnMessage : "Serial Error";
            }
            catch (Exception)
            {
                _ReturnValue = "Serial Error";
            }

            this.ResponseDelay = _OldDelay;
            _WriteAndRead = false;
            return _ReturnValue;
        }

        //Pause Data Received Event
        public void PauseDataReceive()
        {
            // Each pause should be matched by one resume. Every ResumeDataReceive call adds a
            // subscription, so two calls would run the handler twice per event.
            iPort.DataReceived -= DataReceived;
        }

        //Resume Data Received Event
        public void ResumeDataReceive()
        {
            iPort.DataReceived += DataReceived;
        }

        private bool _WriteAndReadBytes { get; set; } = false;
        private byte[] _ReturnBytes { get; set; } = null;

        public byte[] WriteAndReadBytes(byte[] Bytes, int ResponseSize, int? ResponseDelay = null)
        {
            // DataReceived fills this new zeroed buffer of the requested size. Positions the reply
            // doesn't reach stay 0, and on timeout or error the whole zeroed buffer is returned.
            _ReturnBytes = new byte[ResponseSize];
            _WriteAndReadBytes = true;
            int _OldDelay = this.ResponseDelay;

            try
            {
                if (ResponseDelay != null)
                    this.ResponseDelay = ResponseDelay.Value;

                CheckPortStatus();

                _WaitingForResponse = true;
                iPort.Write(Bytes, 0, Bytes.Length);

                WaitForResponse();
            }
            catch (Exception)
            {
            }

            this.ResponseDelay = _OldDelay;
            _WriteAndReadBytes = false;
            return _ReturnBytes;
        }

        //Wait until serial data received
        private bool WaitForResponse()
        {
            _SuppressDataReceived = true;

            // The timeout is 5 s plus ResponseDelay, polled every 50 ms; with the default 20 ms
            // delay the wait ends after at most about 5020 ms.
            int _Timeout = 5000 + this.ResponseDelay;
            Stopwatch _Watch = Stopwatch.StartNew();

            while (_WaitingForResponse && _Watch.ElapsedMilliseconds < _Timeout)
            {
                Thread.Sleep(50);
            }

            _Watch.Stop();
            // Success is judged by elapsed time, so a reply counts whenever the loop ended before
            // the deadline.
            bool _ReturnValue = _Watch.ElapsedMilliseconds < _Timeout;

            _WaitingForResponse = false;
            _SuppressDataReceived = false;

            return _ReturnValue;
        }

        /// <summary>
        /// Values equal the real bit count; like BaudRates, they are cast to int when the port is
        /// built.
        /// </summary>
        public enum DataBits
        {
            n7 = 7,
            n8 = 8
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

        public enum TransmissionTypes
        {
            Text = 0,
            Hex = 1
        }

        private void PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!_RequestClose)
            {
                // Only during an exchange does the handler wait ResponseDelay before reading;
                // unsolicited data is read at once.
                if (_WriteAndRead || _WriteAndReadBytes)
                {
                    Thread.Sleep(this.ResponseDelay);  //Sleep is necessary for Serial Drivers with (Power Saving Features)
                }

                bool _Success = true;

                //Must read bytes and decided wheter to convert to string or keep as bytes
                try
                {
                    if (_WriteAndReadBytes)
                    {
                        // Reads at most the requested size into the shared buffer, drops anything
                        // beyond it, then raises StreamReceived with that buffer.
                        iPort.Read(_ReturnBytes, 0, _ReturnBytes.Length);
                        iPort.DiscardInBuffer();

                        StreamReceived?.Invoke(this, new SerialStreamData()
                        {
                            Message = _ReturnBytes
                        });
                    }
                    else
                    {
                        // Text mode reads everything buffered and decodes it with iEncoding into
                        // _ReturnMessage, which WriteAndReadInternal returns.
                        byte[] _Bytes = new byte[iPort.BytesToRead];

                        iPort.Read(_Bytes, 0, _Bytes.Length);

                        _ReturnMessage = iEncoding.GetString(_Bytes);
                    }

                    // Cleared after any read that does not throw, which releases a waiting
                    // WaitForResponse.
                    _WaitingForResponse = false; //Response was received, Stop Stall!
                }
                catch (Exception)
                {
                    _Success = false;
                }

                //Notify listeners
                if (!_SuppressDataReceived && MessageReceived != null)
                {
                    // Raised only outside an exchange. A failed read still notifies listeners,
                    // with Error set and the previous _ReturnMessage as the text.
                    MessageReceived(this, new SerialData(_ReturnMessage, _Success));
                }
            }
        }

        private void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }

        //Refresh Serial Ports Names
        public static IEnumerable<string> GetSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        #region "Class Data Structures"
        public class SerialData
        {
            public bool Error { get; private set; }
            public string Message { get; private set; }

            public SerialData(string Message, bool Success)
            {
                this.Message = Message;
                this.Error = !Success;
            }
        }

        public class SerialStreamData
        {
            public byte[] Message { get; set; }
        }
        #endregion

        public void Dispose()
        {
            // Only closes the port through Close, including its 100 ms pause.
            Close();
        }
    }
}
