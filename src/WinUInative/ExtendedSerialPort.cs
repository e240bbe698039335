using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace WinUInative
{
    /// <summary>
    /// Each constructor passes its arguments unchanged to the matching SerialPort constructor, so
    /// all port settings and defaults are those of SerialPort. Under Mono, whose SerialPort never
    /// raises DataReceived, Open also starts a poll that raises it while the port is open.
    /// </summary>
    public class ExtendedSerialPort : SerialPort
    {
        public ExtendedSerialPort() : base()
        {
        }

        public ExtendedSerialPort(IContainer container) : base(container)
        {
        }

        public ExtendedSerialPort(string portName) : base(portName)
        {
        }

        public ExtendedSerialPort(string portName, int baudRate) : base(portName, baudRate)
        {
        }

        public ExtendedSerialPort(string portName, int baudRate, Parity parity) : base(portName, baudRate, parity)
        {
        }

        public ExtendedSerialPort(string portName, int baudRate, Parity parity, int dataBits) : base(portName, baudRate, parity, dataBits)
        {
        }

        public ExtendedSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits) : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        #region Mono

        private static readonly bool _IsMono = Type.GetType("Mono.Runtime") != null;
        private Thread _Poll;

        public new void Open()
        {
            base.Open();
            if (_IsMono)
            {
                _Poll = new Thread(Poll) { IsBackground = true };
                _Poll.Start();
            }
        }

        /// <summary>
        /// Raises DataReceived through SerialPort's own (internal) OnDataReceived whenever bytes wait
        /// to be read, until the port is closed or opened again.
        /// </summary>
        private void Poll()
        {
            MethodInfo _Raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object _Args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);

            while (_Poll == Thread.CurrentThread && IsOpen)
            {
                try
                {
                    if (BytesToRead > 0)
                        _Raise.Invoke(this, new object[] { _Args });
                }
                catch (Exception) { }
                Thread.Sleep(10);
            }
        }

        #endregion Mono
    }
}
