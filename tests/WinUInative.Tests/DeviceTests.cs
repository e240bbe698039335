// Instrument jobs of WinUInative's DeviceHelper against the instrument stand-in (stubs/device),
// through WinUInative.SerialCommunication on .NET as the Eto program uses it.
using System.IO;
using System.Linq;
using Xunit;

namespace WinUInative.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void UploadProgram_TT8_LoadsTheSRecords()
        {
            // The device is started with a password, and EnterPicoDos must give the same one to
            // reach the Pico state.
            using (DeviceStandIn _Device = new DeviceStandIn("--password", "secret"))
            using (SerialCommunication _Serial = new SerialCommunication(_Device.Port))
            {
                // Forty S1 records at addresses 0000, 0010 and so on up to 0270, each with 16 data
                // bytes; record 2, for example, begins S1130020.
                string[] _Records = Enumerable.Range(0, 40).Select(_I => string.Format("S113{0:X4}", _I * 16) + new string('A', 32) + "00").ToArray();
                string _Path = Path.Combine(_Device.Folder, "prog.ahx");
                File.WriteAllLines(_Path, _Records);

                DeviceHelper _Helper = new DeviceHelper(_Serial);
                Assert.True(_Helper.EnterPicoDos("secret"));
                Assert.Equal(DeviceHelper.States.Pico, _Helper.GetCurrentState());
                Assert.True(_Helper.UploadProgram_TT8(_Path));
                // The device writes the records it received to srec.txt, which must match the file
                // line for line.
                Assert.Equal(_Records, File.ReadAllLines(Path.Combine(_Device.Folder, "srec.txt")));
            }
        }
    }
}
