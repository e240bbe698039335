using Logic;
using System.Drawing;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// Window of the hidden "Gen3 Test" menu item (ToggleProMode always hides it). Nothing in the
    /// project tells what it tests, so it is only a window on the given serial link.
    /// </summary>
    public class frmGen3Test : Form
    {
        SerialCommunication _Serial;

        public frmGen3Test(SerialCommunication _Serial)
        {
            this._Serial = _Serial;

            this.ClientSize = new Size(320, 200);
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Gen3 Test";
        }
    }
}
