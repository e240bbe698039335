using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// The main window takes its images from WinUI.Properties.Resources and frmMain.resx; without them InitializeComponent throws.
    /// </summary>
    [Collection("WinForms")]
    public class ResourcesTests
    {
        [Fact]
        public void MainWindowBuildsWithItsImages()
        {
            // Not disposed: a window that never loaded has no session log to save.
            WinUI.frmMain _Form = new WinUI.frmMain(new string[0]);
            ImageList _Status = (ImageList)typeof(WinUI.frmMain).GetField("imlConnectionStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Form);

            Assert.Equal(2, _Status.Images.Count);
        }
    }
}
