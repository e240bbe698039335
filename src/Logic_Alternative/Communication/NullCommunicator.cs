/*
 * ICommunicator that does nothing: writes and Flush are ignored, reads return an empty list or 0,
 * and Port is only stored.
 */
using System.Collections.Generic;

namespace Logic_Alternative.Communication
{
    public class NullCommunicator : ICommunicator
    {
        public int BytesInReadBuffer { get { return 0; } }

        public Logic.ExtendedSerialPort Port { get; set; }

        public void Flush() { }
        
        public List<byte> ReadAllBytes()
        {
            return new List<byte>();
        }

        public byte ReadSingleByte()
        {
            return 0;
        }

        public void Write(IEnumerable<byte> buffer) { }

        public void Write(byte buffer) { }
    }
}
