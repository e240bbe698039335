using System.Linq;
using Eto.Forms;
using WinUInative;
using Xunit;

namespace WinUInative.Tests
{
    /// <summary>
    /// Job 1 (start) of the Eto program: frmMain on the stand-in Mac platform, without an instrument.
    /// </summary>
    [Collection("Eto")]
    public class FrmMainStartTests
    {
        private readonly EtoPlatformFixture _Eto;

        public FrmMainStartTests(EtoPlatformFixture eto)
        {
            _Eto = eto;
        }

        [Fact]
        public void Start_WithoutInstrument_ShowsPortDisconnectedAndAboutReadsStatusBar()
        {
            frmMain _Form = _Eto.StartMain();

            // The status bar is filled 2 s after Load; the timer sets the connection icon from 2 s on.
            _Eto.WaitFor(() => EtoPlatformFixture.Field<Label>(_Form, "lblStatus_COMport").Text, _T => _T == "COM1");
            _Eto.WaitFor(() => EtoPlatformFixture.Field<ImageView>(_Form, "imgStatus_ConnectionStatus").ToolTip, _T => _T == "Disconnected");
            Assert.Equal("9600", _Eto.Run(() => EtoPlatformFixture.Field<Label>(_Form, "lblStatus_BaudRate").Text));
            Assert.Equal("TorsaNex - [1.0]", _Eto.Run(() => _Form.Title));

            // Help > About shows the instrument configuration and serial number of the status bar.
            _Eto.Run(() => EtoPlatformFixture.MenuItem(_Form, "About").PerformClick());
            string[] _Shown = _Eto.TakeShown();
            Assert.Contains(_Shown, _S => _S.StartsWith("Serial communication error: The selected COM port is busy"));
            Assert.Contains(_Shown, _S => _S.StartsWith("About: ") && _S.Contains("Instrument Config: N/A\r\nInstrument S/N: N/A"));
            Assert.DoesNotContain(_Shown, _S => _S.StartsWith("Application Error"));

            _Eto.Run(() => _Form.Close());
            Assert.DoesNotContain(_Form, _Eto.Run(() => Application.Instance.Windows.ToArray()));
        }
    }
}
