/*
 * Asks for a password in a modal dialog. ShowForm builds the form, fits its height around the
 * wrapped header, applies an optional title and prefill, shows it, and returns the entry; the
 * buttons only set DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// Modal password entry, laid out as WinUInative's frmPassword: header, masked entry, OK and
    /// Cancel.
    /// </summary>
    public class frmPassword : Form
    {
        /// <summary>
        /// The handlers are attached after InitializeComponent, because the buttons exist only from
        /// then on.
        /// </summary>
        public frmPassword()
        {
            InitializeComponent();
            btnCancel.Click += btnCancel_Click;
            btnOK.Click += btnOK_Click;
        }

        #region Static functions

        /// <summary>
        /// Returns the entered password on OK, and an empty string on Cancel or any other close.
        /// A null or empty title keeps the default "Confirmation"; a given password is prefilled.
        /// </summary>
        public static string ShowForm(string HeaderText, string TitleText = null, string _Password = null)
        {
            var frmLocal = new frmPassword();
            frmLocal.lblHeader.Text = HeaderText;
            // The header wraps to the width; the rows below it move down by its height.
            frmLocal.lblHeader.Height = TextRenderer.MeasureText(HeaderText, frmLocal.lblHeader.Font, new Size(frmLocal.lblHeader.Width, 0), TextFormatFlags.WordBreak).Height;
            // The designer positions assume a header of zero height; each row below it is pushed
            // down by the measured height. For a 26-high header, OK moves from 40 to 66.
            foreach (Control _Control in new Control[] { frmLocal.lblPassword, frmLocal.txtPassword, frmLocal.btnOK, frmLocal.btnCancel })
            {
                _Control.Top += frmLocal.lblHeader.Height;
            }
            // Continuing that example: 66 + 23 + 10 gives a client height of 99.
            frmLocal.ClientSize = new Size(frmLocal.ClientSize.Width, frmLocal.btnOK.Bottom + 10);

            if (!string.IsNullOrEmpty(TitleText))
            {
                frmLocal.Text = TitleText;
            }

            if (!string.IsNullOrEmpty(_Password))
            {
                frmLocal.txtPassword.Text = _Password;
            }

            // Cancel, Escape (through CancelButton) or closing the window all return something
            // other than OK, so typed text is dropped.
            if (frmLocal.ShowDialog() != DialogResult.OK)
            {
                return string.Empty;
            }

            return frmLocal.txtPassword.Text;
        }

        #endregion

        #region Controls Events

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        #endregion

        #region Component initializaton

        private TextBox txtPassword;
        private Button btnCancel;
        private Button btnOK;
        private Label lblHeader;
        private Label lblPassword;

        private void InitializeComponent()
        {
            this.txtPassword = new TextBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.lblHeader = new Label();
            this.lblPassword = new Label();
            this.SuspendLayout();
            //
            // lblHeader
            //
            this.lblHeader.Location = new Point(10, 6);
            this.lblHeader.Width = 300;
            //
            // lblPassword
            //
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(10, 13);
            this.lblPassword.Text = "Password: ";
            //
            // txtPassword
            //
            this.txtPassword.Location = new Point(76, 10);
            this.txtPassword.Size = new Size(234, 20);
            this.txtPassword.UseSystemPasswordChar = true;
            //
            // btnOK
            //
            this.btnOK.Location = new Point(77, 40);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Location = new Point(168, 40);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // frmPassword
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(320, 73);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblHeader);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Confirmation";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
