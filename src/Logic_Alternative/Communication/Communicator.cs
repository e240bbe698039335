/*
 * Implements ICommunicator over a Logic.ExtendedSerialPort, passing flushes, writes and
 * single-byte reads straight to the port; the parameterless constructor creates its own port.
 * ReadAllBytes gathers input in rounds until the port goes quiet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logic_Alternative.Communication
{
    public class Communicator : ICommunicator
    {
        public Communicator(Logic.ExtendedSerialPort port)
        {
            Port = port;
        }

        public Communicator()
            :this(new Logic.ExtendedSerialPort())
        {
        }

        public Logic.ExtendedSerialPort Port { get; set; }

        public virtual int BytesInReadBuffer =>
            Port.BytesToRead;

        public virtual void Flush()
        {
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
        }

        public virtual List<byte> ReadAllBytes()
        {
            var bytes = new List<byte>();
            // Each round takes the count BytesToRead reports, then waits 10 ms. The loop ends once
            // a wait passes with no new bytes, so an idle port returns an empty list after one
            // round.
            do
            {
                int bytesCanBeRead = Port.BytesToRead;
                var readBuffer = new byte[bytesCanBeRead];
                Port.Read(readBuffer, 0, bytesCanBeRead);
                bytes.AddRange(readBuffer);

                Task.Delay(10).Wait();
            }
            while (Port.BytesToRead > 0);

            return bytes;
        }

        public virtual void Write(IEnumerable<byte> buffer)
        {
            var arrayBuffer = buffer.ToArray();
            Port.Write(arrayBuffer, 0, arrayBuffer.Length);
        }

        public virtual void Write(byte buffer)
        {
            Port.Write(new byte[] { buffer }, 0, 1);
        }

        public virtual byte ReadSingleByte()
        {
            return (byte)Port.ReadByte();
        }
    }
}
