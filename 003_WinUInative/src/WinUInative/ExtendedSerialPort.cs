using System.ComponentModel;
using System.IO.Ports;

namespace WinUInative
{
    /// <summary>
    /// Adds no members of its own. Each constructor passes its arguments unchanged to the matching
    /// SerialPort constructor, so all port settings and defaults are those of SerialPort.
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
    }
}
