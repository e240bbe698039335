/*
 * Fills a fixed-size dialog once, in the constructor: the logo, the application's product name and
 * version, and a block of contact text into which the caller's configuration and serial-number
 * strings are formatted. The link label hands its own text to Process.Start when clicked. The
 * Close button is both the accept and the cancel button, so Enter and Esc also dismiss the dialog.
 */
using Logic;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WinUI.Properties;

namespace WinUI
{
    /// <summary>
    /// About window with the facts WinUInative's About dialog shows: logo, program name and
    /// version, the maker's address, the instrument's configuration and serial number as the
    /// status bar reads them, and the maker's website.
    /// </summary>
    public class frmAbout : Form
    {
        public frmAbout(SerialCommunication _Serial, string Configuration, string SerialNumber)
        {
            InitializeComponent();
            lnkWebsite.LinkClicked += lnkWebsite_LinkClicked;

            string _Text = "RentaTor Research Laboratories, Inc." + "\r\n" +
                "Example Technology Park" + "\r\n" +
                "100 Example Drive" + "\r\n" +
                "Example City, ST 00000  USA" + "\r\n\r\n" +
                "Tel: +1(555)555-0100" + "\r\n" +
                "Fax: +1(555)555-0199" + "\r\n\r\n" +
                "--------------------------" + "\r\n" +
                "Instrument Config: {0}" + "\r\n" +
                "Instrument S/N: {1}" + "\r\n";
            ptbLogo.Image = Resources.RentaTorLogoLarge;
            lblProgram.Text = Application.ProductName;
            lblVersion.Text = "Version " + Application.ProductVersion;
            // Configuration fills {0} and SerialNumber fills {1} in _Text, so the caller's
            // status-bar strings, N/A included, appear as they are.
            lblDescription.Text = string.Format(_Text, Configuration, SerialNumber);
            // Runs after the text is set, because AutoSize makes PreferredWidth depend on it: with
            // the 320-pixel client width and a preferred width of 160, Left = (320 - 160) / 2 =
            // 80.
            lnkWebsite.Left = (ClientSize.Width - lnkWebsite.PreferredWidth) / 2;
        }

        #region Event Handling

        private void lnkWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(lnkWebsite.Text);
        }

        #endregion

        #region Layout

        private PictureBox ptbLogo;
        private Label lblProgram;
        private Label lblVersion;
        private Label lblDescription;
        private LinkLabel lnkWebsite;
        private Button btnClose;

        private void InitializeComponent()
        {
            this.ptbLogo = new PictureBox();
            this.lblProgram = new Label();
            this.lblVersion = new Label();
            this.lblDescription = new Label();
            this.lnkWebsite = new LinkLabel();
            this.btnClose = new Button();
            this.SuspendLayout();
            //
            // ptbLogo
            //
            this.ptbLogo.Location = new Point(10, 10);
            this.ptbLogo.Size = new Size(300, 64);
            this.ptbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            //
            // lblProgram
            //
            this.lblProgram.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.lblProgram.Location = new Point(10, 80);
            this.lblProgram.Size = new Size(300, 22);
            this.lblProgram.TextAlign = ContentAlignment.MiddleCenter;
            //
            // lblVersion
            //
            this.lblVersion.Location = new Point(10, 102);
            this.lblVersion.Size = new Size(300, 16);
            this.lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            //
            // lblDescription
            //
            this.lblDescription.Location = new Point(10, 126);
            this.lblDescription.Size = new Size(300, 168);
            this.lblDescription.TextAlign = ContentAlignment.TopCenter;
            //
            // lnkWebsite
            //
            this.lnkWebsite.AutoSize = true;
            this.lnkWebsite.Location = new Point(10, 298);
            this.lnkWebsite.TabIndex = 1;
            this.lnkWebsite.Text = "http://www.vendor.example";
            //
            // btnClose
            //
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(122, 322);
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            //
            // frmAbout
            //
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(320, 355);
            this.Controls.Add(this.ptbLogo);
            this.Controls.Add(this.lblProgram);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lnkWebsite);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
