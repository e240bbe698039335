using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace WinUInative
{
    /// <summary>
    /// XModem-1K file transfer over a serial port. Blocks are STX (1024 bytes) or SOH (128 bytes),
    /// numbered from 1 with the complement of the number, and end with a CRC-16/XMODEM (high byte
    /// first) when the receiver starts with 'C', or an 8-bit sum when it starts with NAK. Each block
    /// is answered with ACK or NAK, EOT ends the file and CAN aborts. The port is read
    /// synchronously with timeouts; it is opened here if the caller has not, and closed by the
    /// caller.
    /// </summary>
    public class XModem
    {
        #region constructors
        /// <param name="Port">The serial port the transfer runs on.</param>
        /// <param name="Variant">The protocol variant.</param>
        /// <param name="PaddingByte">Fills the last block up to its size when sending.</param>
        /// <param name="EndOfTransmissionByte">The byte that ends the file (EOT, 4).</param>
        public XModem(SerialPort Port, Variants Variant, byte PaddingByte, byte EndOfTransmissionByte)
        {
            this.Port = Port;
            _Padding = PaddingByte;
            _EOT = EndOfTransmissionByte;
        }
        #endregion

        #region variables
        private const byte SOH = 0x01, STX = 0x02, ACK = 0x06, NAK = 0x15, CAN = 0x18, CRCStart = (byte)'C';
        private const int MaxErrors = 10;
        private const int StartInterval = 3000, StartWait = 60000, AnswerTimeout = 10000, ByteTimeout = 1000;

        private byte _Padding;
        private byte _EOT;
        private bool _UseCRC = true;
        private volatile bool _Cancel = false;
        private bool _Aborted = false;
        private byte _BlockNumber = 1;
        private List<byte> _Outbound = new List<byte>();

        public SerialPort Port { get; private set; }

        public enum Variants
        {
            XModem1K
        }

        public enum TerminationReasonEnum
        {
            EndOfFile, Cancelled, TooManyErrors
        }

        public delegate void PacketReceivedEventHandler(XModem sender, byte[] packet, bool endOfFileDetected);
        /// <summary>
        /// Raised after each new block is kept, and once with an empty packet when EOT arrives.
        /// </summary>
        public event PacketReceivedEventHandler PacketReceived;
        #endregion

        #region receive
        /// <summary>
        /// Receives a file into Output: asks for CRC with 'C' (three times, then for the checksum
        /// with NAK), keeps each block in sequence, ACKs it and NAKs a bad one. Blocks until EOT, a
        /// CAN from the sender, CancelFileTransfer or too many errors in a row.
        /// </summary>
        public TerminationReasonEnum Receive(Stream Output)
        {
            OpenPort();
            byte _Expected = 1;
            int _Errors = 0;
            bool _Started = false;
            while (!_Cancel && _Errors < MaxErrors)
            {
                if (!_Started)
                {
                    _UseCRC = _Errors < 3;
                    WriteByte(_UseCRC ? CRCStart : NAK);
                }
                int _Header = ReadByte(_Started ? AnswerTimeout : StartInterval);
                if (_Header == SOH || _Header == STX)
                {
                    _Started = true;
                    int _Number = ReadByte(ByteTimeout), _Complement = ReadByte(ByteTimeout);
                    byte[] _Packet = ReadBytes(_Header == STX ? 1024 : 128);
                    byte[] _Check = _Packet == null ? null : ReadBytes(_UseCRC ? 2 : 1);
                    bool _Valid = _Check != null && (_Number ^ _Complement) == 0xFF && _Check.SequenceEqual(Trailer(_Packet));
                    if (_Valid && _Number == _Expected)
                    {
                        Output.Write(_Packet, 0, _Packet.Length);
                        _Expected++;
                        _Errors = 0;
                        WriteByte(ACK);
                        PacketReceived?.Invoke(this, _Packet, false);
                        continue;
                    }
                    // A repeat of the last block kept (its ACK was lost) is acknowledged again.
                    if (_Valid && _Number == (byte)(_Expected - 1))
                    {
                        WriteByte(ACK);
                        continue;
                    }
                }
                else if (_Header == _EOT)
                {
                    WriteByte(ACK);
                    PacketReceived?.Invoke(this, new byte[0], true);
                    return TerminationReasonEnum.EndOfFile;
                }
                else if (_Header == CAN)
                {
                    return TerminationReasonEnum.Cancelled;
                }
                _Errors++;
                if (_Started && !_Cancel)
                {
                    // Waits for the line to go quiet before asking for the block again.
                    while (ReadByte(ByteTimeout) >= 0) ;
                    WriteByte(NAK);
                }
            }
            return Abort(_Cancel ? TerminationReasonEnum.Cancelled : TerminationReasonEnum.TooManyErrors);
        }

        /// <summary>
        /// Returns Bytes without the run of Padding bytes at its end.
        /// </summary>
        public byte[] TrimPaddingBytesFromEnd(byte[] Bytes, byte Padding)
        {
            int _Length = Bytes.Length;
            while (_Length > 0 && Bytes[_Length - 1] == Padding)
                _Length--;
            byte[] _Result = new byte[_Length];
            Array.Copy(Bytes, _Result, _Length);
            return _Result;
        }
        #endregion

        #region send
        /// <summary>
        /// Starts a transfer: waits up to a minute for the receiver's 'C' (CRC) or NAK (checksum),
        /// then queues Data if it is not null. Blocks go out as AddToOutboundPacket fills them.
        /// </summary>
        public void Send(byte[] Data)
        {
            OpenPort();
            Stopwatch _Watch = Stopwatch.StartNew();
            int _Start;
            do
            {
                _Start = ReadByte(StartWait - (int)_Watch.ElapsedMilliseconds);
            } while (_Start >= 0 && _Start != CRCStart && _Start != NAK && _Start != CAN);
            _UseCRC = _Start == CRCStart;
            if (_Start == CAN)
                _Aborted = true;
            else if (_Start < 0)
                Abort(TerminationReasonEnum.Cancelled);
            else if (Data != null)
                AddToOutboundPacket(Data);
        }

        /// <summary>
        /// Queues Data and sends every full 1024-byte block.
        /// </summary>
        public void AddToOutboundPacket(byte[] Data)
        {
            _Outbound.AddRange(Data);
            while (!_Aborted && _Outbound.Count >= 1024)
                SendBlock(1024);
        }

        /// <summary>
        /// Sends what is left (a 128-byte block when it fits), then EOT until it is acknowledged.
        /// </summary>
        public void EndFile()
        {
            while (!_Aborted && _Outbound.Count > 0)
                SendBlock(_Outbound.Count > 128 ? 1024 : 128);
            for (int _Try = 0; !_Aborted && _Try < MaxErrors; _Try++)
            {
                if (_Cancel)
                {
                    Abort(TerminationReasonEnum.Cancelled);
                    return;
                }
                WriteByte(_EOT);
                int _Answer = ReadAnswer();
                if (_Answer == ACK || _Answer == CAN)
                    return;
            }
        }

        /// <summary>
        /// Aborts the running transfer from any thread: the transfer stops at its next wait and
        /// sends CAN.
        /// </summary>
        public void CancelFileTransfer()
        {
            _Cancel = true;
        }

        // Sends the first Size bytes of the queue (padded) until ACKed; a CAN ends the transfer.
        private void SendBlock(int Size)
        {
            int _Count = Math.Min(Size, _Outbound.Count);
            byte[] _Data = new byte[Size];
            _Outbound.CopyTo(0, _Data, 0, _Count);
            for (int i = _Count; i < Size; i++)
                _Data[i] = _Padding;
            List<byte> _Block = new List<byte> { Size == 1024 ? STX : SOH, _BlockNumber, (byte)~_BlockNumber };
            _Block.AddRange(_Data);
            _Block.AddRange(Trailer(_Data));
            byte[] _Frame = _Block.ToArray();

            for (int _Try = 0; _Try < MaxErrors; _Try++)
            {
                if (_Cancel)
                    break;
                Port.Write(_Frame, 0, _Frame.Length);
                int _Answer = ReadAnswer();
                if (_Answer == ACK)
                {
                    _Outbound.RemoveRange(0, _Count);
                    _BlockNumber++;
                    return;
                }
                if (_Answer == CAN)
                {
                    _Aborted = true;
                    return;
                }
            }
            Abort(_Cancel ? TerminationReasonEnum.Cancelled : TerminationReasonEnum.TooManyErrors);
        }

        // Waits for ACK, NAK or CAN, skipping other bytes; -1 on timeout or cancel.
        private int ReadAnswer()
        {
            int _Answer;
            do
            {
                _Answer = ReadByte(AnswerTimeout);
            } while (_Answer >= 0 && _Answer != ACK && _Answer != NAK && _Answer != CAN);
            return _Answer;
        }
        #endregion

        #region helpers
        private void OpenPort()
        {
            if (!Port.IsOpen)
                Port.Open();
        }

        // Marks the transfer as ended and tells the other side with CANs.
        private TerminationReasonEnum Abort(TerminationReasonEnum Reason)
        {
            _Aborted = true;
            Port.Write(new byte[] { CAN, CAN, CAN }, 0, 3);
            return Reason;
        }

        private void WriteByte(byte Value)
        {
            Port.Write(new byte[] { Value }, 0, 1);
        }

        // One byte, or -1 after Timeout ms without one or when the transfer is cancelled.
        private int ReadByte(int Timeout)
        {
            Stopwatch _Watch = Stopwatch.StartNew();
            while (!_Cancel)
            {
                if (Port.BytesToRead > 0)
                    return Port.ReadByte();
                if (_Watch.ElapsedMilliseconds >= Timeout)
                    break;
                Thread.Sleep(1);
            }
            return -1;
        }

        // Count bytes, or null if one of them does not come in time.
        private byte[] ReadBytes(int Count)
        {
            byte[] _Bytes = new byte[Count];
            for (int i = 0; i < Count; i++)
            {
                int _Byte = ReadByte(ByteTimeout);
                if (_Byte < 0)
                    return null;
                _Bytes[i] = (byte)_Byte;
            }
            return _Bytes;
        }

        // CRC-16/XMODEM (polynomial 0x1021, initial 0) high byte first, or the 8-bit sum.
        private byte[] Trailer(byte[] Data)
        {
            int _Sum = 0;
            foreach (byte _Byte in Data)
            {
                if (!_UseCRC)
                {
                    _Sum += _Byte;
                    continue;
                }
                _Sum ^= _Byte << 8;
                for (int i = 0; i < 8; i++)
                    _Sum = ((_Sum & 0x8000) != 0 ? (_Sum << 1) ^ 0x1021 : _Sum << 1) & 0xFFFF;
            }
            return _UseCRC ? new byte[] { (byte)(_Sum >> 8), (byte)_Sum } : new byte[] { (byte)_Sum };
        }
        #endregion
    }
}
