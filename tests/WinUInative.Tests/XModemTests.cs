// Tests of XModem over a pseudo-terminal pair made by socat (ends a and b in a temp folder):
// through the DeviceHelpers' send and receive, against a hand-driven peer, and cancelled.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WinUInative.Tests
{
    public class XModemTests : IDisposable
    {
        /// <summary>
        /// XModem control bytes, as the hand-driven peer sends and expects them.
        /// </summary>
        private const byte ACK = 0x06, NAK = 0x15, EOT = 0x04;
        /// <summary>
        /// Each test instance gets its own temp folder, so the a and b links of different tests
        /// never clash.
        /// </summary>
        private readonly string _Dir = Directory.CreateTempSubdirectory("xmodem-").FullName;
        private readonly Process _Socat;
        private string A => Path.Combine(_Dir, "a");
        private string B => Path.Combine(_Dir, "b");

        public XModemTests()
        {
            // socat links two raw pseudo-terminals without echo, so bytes written at one end are
            // read unchanged at the other.
            _Socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            // Waits up to 100 × 50 ms = 5 s for both links to appear; after that, the loop ends
            // whether or not they exist.
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            _Socat.Kill();
            _Socat.WaitForExit();
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void DeviceHelpers_UploadAndDownloadAFile()
        {
            // 1124 bytes: a 1024-byte STX block, then a 128-byte SOH block padded with 26.
            byte[] _Data = Data(1124);
            string _In = Path.Combine(_Dir, "in.bin"), _Out = Path.Combine(_Dir, "out.bin");
            File.WriteAllBytes(_In, _Data);
            using (SerialCommunication _SerialA = new SerialCommunication(A), _SerialB = new SerialCommunication(B))
            {
                // The upload runs on a pool thread and the download on the test thread, because
                // each side blocks until the other answers.
                Task<bool> _Upload = Task.Run(() => new DeviceHelper(_SerialA).UploadXmodemFile(_In));
                Assert.True(new DeviceHelper(_SerialB).DownloadXmodemFile(_Out));
                // The upload gets 20 s to report success after the download has returned.
                Assert.True(_Upload.Wait(20000) && _Upload.Result);
            }
            // Comparing whole arrays also proves that the padding was stripped: the output is 1124
            // bytes, not 1024 + 128 = 1152.
            Assert.Equal(_Data, File.ReadAllBytes(_Out));
        }

        [Fact]
        public void Receive_NaksACorruptedBlock_AndAcksARepeatWithoutKeepingIt()
        {
            byte[] _Data = Data(128);
            // A 128-byte SOH block: header 0x01, block number 1 and its complement 0xFE, then the
            // data, then its CRC with the high byte first.
            byte[] _Block = new byte[] { 0x01, 1, 0xFE }.Concat(_Data).Concat(Crc(_Data)).ToArray();
            byte[] _Bad = (byte[])_Block.Clone();
            // Flipping one bit of data byte 47 (index 50 minus the 3 header bytes) makes the CRC
            // check fail.
            _Bad[50] ^= 1;
            using (SerialPort _Peer = Open(B))
            {
                XModem _XModem = new XModem(new SerialPort(A), XModem.Variants.XModem1K, 26, 4);
                MemoryStream _File = new MemoryStream();
                Task<XModem.TerminationReasonEnum> _Receive = Task.Run(() => _XModem.Receive(_File));
                // Receive opens by sending 'C', which asks for blocks with a CRC.
                Assert.Equal('C', _Peer.ReadByte());
                // Expected replies: NAK for the bad copy, ACK for the good block, ACK again for
                // its repeat with the same block number, and ACK for EOT.
                foreach (byte[] _Frame in new[] { _Bad, _Block, _Block, new[] { EOT } })
                {
                    _Peer.Write(_Frame, 0, _Frame.Length);
                    Assert.Equal(_Frame == _Bad ? NAK : ACK, _Peer.ReadByte());
                }
                Assert.True(_Receive.Wait(5000));
                Assert.Equal(XModem.TerminationReasonEnum.EndOfFile, _Receive.Result);
                _XModem.Port.Close();
                // Only 128 bytes come out, so the repeated block was not appended a second time.
                Assert.Equal(_Data, _File.ToArray());
            }
        }

        [Fact]
        public void Send_UsesTheChecksumAfterANakStart_AndResendsANakedBlock()
        {
            byte[] _Data = Data(100);
            // Expected frame: header, 100 data bytes and 28 padding bytes of 26 to fill 128, then
            // a one-byte checksum in place of a CRC, 132 bytes in all.
            byte[] _Block = new byte[] { 0x01, 1, 0xFE }.Concat(_Data).Concat(Enumerable.Repeat((byte)26, 28)).ToArray();
            // The checksum is the sum of the 128 bytes after the header, cut to its low byte by
            // the cast.
            _Block = _Block.Append((byte)_Block.Skip(3).Sum(b => b)).ToArray();
            using (SerialPort _Peer = Open(B), _Port = Open(A))
            {
                XModem _XModem = new XModem(_Port, XModem.Variants.XModem1K, 26, 4);
                Task _Send = Task.Run(() => { _XModem.Send(null); _XModem.AddToOutboundPacket(_Data); _XModem.EndFile(); });
                // A NAK in place of 'C' as the first request selects checksum mode.
                _Peer.Write(new[] { NAK }, 0, 1);
                Assert.Equal(_Block, Read(_Peer, _Block.Length));
                // A second NAK must bring back the same block byte for byte.
                _Peer.Write(new[] { NAK }, 0, 1);
                Assert.Equal(_Block, Read(_Peer, _Block.Length));
                // The ACK lets the sender go on; with no more data it sends EOT, and the last ACK
                // lets the Send task end.
                _Peer.Write(new[] { ACK }, 0, 1);
                Assert.Equal(EOT, _Peer.ReadByte());
                _Peer.Write(new[] { ACK }, 0, 1);
                Assert.True(_Send.Wait(5000));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelFileTransfer_EndsBothSides(bool CancelSender)
        {
            XModem _Sender = new XModem(new SerialPort(A), XModem.Variants.XModem1K, 26, 4);
            XModem _Receiver = new XModem(new SerialPort(B), XModem.Variants.XModem1K, 26, 4);
            // The handler fires on a received packet; CancelSender decides whether the sending or
            // the receiving side cancels.
            _Receiver.PacketReceived += (XModem _sender, byte[] _packet, bool _endOfFileDetected) => (CancelSender ? _Sender : _Receiver).CancelFileTransfer();
            Task _Send = Task.Run(() =>
            {
                _Sender.Send(null);
                // Eight 1024-byte blocks keep the transfer going well past the first packet, so
                // cancelling interrupts it mid-file.
                for (int i = 0; i < 8; i++)
                    _Sender.AddToOutboundPacket(Data(1024));
                _Sender.EndFile();
            });
            // Whichever side cancels, the receiver must end with Cancelled, and the sender's task
            // must finish within 5 s.
            Assert.Equal(XModem.TerminationReasonEnum.Cancelled, _Receiver.Receive(new MemoryStream()));
            Assert.True(_Send.Wait(5000));
            _Sender.Port.Close();
            _Receiver.Port.Close();
        }

        #region helpers
        private static SerialPort Open(string Name)
        {
            // The 15 s read timeout turns a missing reply into a TimeoutException instead of a
            // hung test.
            SerialPort _Port = new SerialPort(Name) { ReadTimeout = 15000 };
            _Port.Open();
            return _Port;
        }

        private static byte[] Read(SerialPort Port, int Count)
        {
            byte[] _Bytes = new byte[Count];
            // Read may return fewer bytes than asked for, so the loop adds each count to i until
            // Count bytes have arrived.
            for (int i = 0; i < Count; i += Port.Read(_Bytes, i, Count - i)) ;
            return _Bytes;
        }

        // Random bytes that do not end with the padding byte.
        private static byte[] Data(int Length)
        {
            // Seeding Random with the length gives the same bytes for the same length on every
            // run; a Length of 0 throws at the last-byte assignment.
            byte[] _Data = new byte[Length];
            new Random(Length).NextBytes(_Data);
            // Because 0x55 differs from 26, a receiver that trims trailing padding keeps every
            // data byte.
            _Data[Length - 1] = 0x55;
            return _Data;
        }

        private static byte[] Crc(byte[] Data)
        {
            // CRC-16 with polynomial 0x1021, starting from zero and taking bits high first, the
            // form XModem's CRC mode uses.
            int _Crc = 0;
            foreach (byte _Byte in Data)
            {
                _Crc ^= _Byte << 8;
                for (int i = 0; i < 8; i++)
                    _Crc = (_Crc & 0x8000) != 0 ? (_Crc << 1) ^ 0x1021 : _Crc << 1;
            }
            // The high byte comes first, the order in which the block carries it.
            return new[] { (byte)(_Crc >> 8), (byte)_Crc };
        }
        #endregion
    }
}
