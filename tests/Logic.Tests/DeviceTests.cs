// Instrument jobs of Logic's DeviceHelper against the instrument stand-in (stubs/device), through
// Logic.SerialCommunication as WinUI uses it. Under Mono the replies arrive only through
// ExtendedSerialPort's DataReceived poll (and the port opens only with device.sh's ptyshim.so).
using System;
using System.IO;
using Xunit;

namespace Logic.Tests
{
    public class DeviceTests
    {
        private static SerialCommunication Open(DeviceStandIn Device)
        {
            return new SerialCommunication(Device.Port);
        }

        [Fact]
        public void WriteAndRead_GetsTheMainMenu()
        {
            using (DeviceStandIn _Device = new DeviceStandIn())
            using (SerialCommunication _Serial = Open(_Device))
            {
                // The test expects an empty write to be answered with the main menu, so the reply
                // must end at its selection prompt.
                Assert.EndsWith("Selection  [ ] ? ", _Serial.WriteAndRead(string.Empty));
            }
        }

        [Fact]
        public void WakeUp_WakesTheInstrumentFromSleep()
        {
            using (DeviceStandIn _Device = new DeviceStandIn())
            using (SerialCommunication _Serial = Open(_Device))
            {
                DeviceHelper _Helper = new DeviceHelper(_Serial);
                // Sleep must succeed first, so WakeUp is tested from the sleeping state and not
                // against an instrument that is already awake.
                Assert.True(_Helper.Sleep());
                Assert.True(_Helper.WakeUp(3));
            }
        }

        [Fact]
        public void EnterPicoDos_WithAWrongPasswordFails()
        {
            using (DeviceStandIn _Device = new DeviceStandIn("--password", "secret"))
            using (SerialCommunication _Serial = Open(_Device))
            {
                Assert.False(new DeviceHelper(_Serial).EnterPicoDos("wrong"));
            }
        }

        [Theory]
        [InlineData(1500)]
        [InlineData(940)] // the last block (16 bytes) is shorter than the header
        public void UploadProgram_CF2_LoadsTheProgram(int _TextBytes)
        {
            using (DeviceStandIn _Device = new DeviceStandIn("--password", "secret"))
            using (SerialCommunication _Serial = Open(_Device))
            {
                byte[] _Code;
                string _Path = _Device.WriteProgram(_TextBytes, out _Code);

                DeviceHelper _Helper = new DeviceHelper(_Serial);
                Assert.True(_Helper.EnterPicoDos("secret"));
                // The state is checked before the upload, so a failure in EnterPicoDos shows here
                // and is not mistaken for an upload fault.
                Assert.Equal(DeviceHelper.States.Pico, _Helper.GetCurrentState());
                Assert.True(_Helper.UploadProgram_CF2(_Path, SerialCommunication.BaudRates.n115200));
                Assert.Equal(_Code, File.ReadAllBytes(Path.Combine(_Device.Folder, "load.bin")));
            }
        }
    }
}
