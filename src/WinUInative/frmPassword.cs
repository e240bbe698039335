/*
 * Modal password prompt: ShowForm builds the dialog and sets the header, an optional title and an
 * optional preset password. It then shows the dialog and returns the box's text only when OK
 * closed it. The OK and Cancel buttons set Result and close the dialog; Enter and Escape reach
 * them through DefaultButton and AbortButton.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

namespace WinUInative
{
    public class frmPassword : Dialog<DialogResult>
    {
        public frmPassword()
        {
            // This must run first, because it creates the buttons whose Click events are hooked
            // below.
            InitializeComponent();
            ShowInTaskbar = false;
            Maximizable = false;
            Minimizable = false;
            Resizable = false;
            Icon = Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            btnCancel.Click += btnCancel_Click;
            btnOK.Click += btnOK_Click;
        }

        #region Static functions
        public static string ShowForm(Control _Parent, string HeaderText, string TitleText = null, string _Password = null)
        {
            var frmLocal = new frmPassword();
            frmLocal.lblHeader.Text = HeaderText;

            // A null or empty title keeps the default "Confirmation".
            if (!string.IsNullOrEmpty(TitleText))
            {
                frmLocal.Title = TitleText;
            }

            if (!string.IsNullOrEmpty(_Password))
            {
                // A preset is shown in the box and comes back unchanged if the user just presses
                // OK.
                frmLocal.txtPassword.Text = _Password;
            }

            // Any result other than Ok yields null, including closing the window without a button,
            // which leaves Result unset. Callers can tell cancel from an empty entry.
            if (frmLocal.ShowModal(_Parent) != DialogResult.Ok)
            {
                return null;
            }

            return frmLocal.txtPassword.Text;
        }
        #endregion

        #region Controls Events
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Result must be set before Close so that ShowModal returns it.
            Result = DialogResult.Ok;
            Close();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Escape also ends here through AbortButton, so ShowForm returns null.
            Result = DialogResult.Cancel;
            Close();
        }
        private void frmPassword_Load(object sender, EventArgs e)
        {

        }
        #endregion

        #region Component initializaton
        /// <summary>
        /// Its Text is the value ShowForm returns.
        /// </summary>
        private Eto.Forms.PasswordBox txtPassword;
        private Eto.Forms.Button btnCancel;
        private Eto.Forms.Button btnOK;
        private Eto.Forms.Label lblHeader;
        /// <summary>
        /// Builds the controls and the layout: header, a labelled password row and centered OK and
        /// Cancel buttons. Top padding is zero.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtPassword = new Eto.Forms.PasswordBox();
            this.btnCancel = new Eto.Forms.Button();
            this.btnOK = new Eto.Forms.Button();
            this.lblHeader = new Eto.Forms.Label();
            this.btnCancel.Text = "Cancel";
            this.btnOK.Text = "OK";
            this.Title = "Confirmation";
            this.DefaultButton = this.btnOK;
            this.AbortButton = this.btnCancel;
            Eto.Forms.StackLayout vPnlHeader = new Eto.Forms.StackLayout
            {
                Items = { new Eto.Forms.StackLayoutItem { Control = this.lblHeader } }
            };
            Content = new Eto.Forms.TableLayout
            {
                Spacing = new Size(4, 4),
                Rows = {
                    Eto.Forms.TableLayout.AutoSized(vPnlHeader),
                    new Eto.Forms.TableRow(
                        new Eto.Forms.TableCell
                        {
                            Control = new Eto.Forms.TableLayout(
                                new Eto.Forms.TableRow(
                                    new Eto.Forms.TableCell(new Eto.Forms.Label { Text="Password: ", VerticalAlignment = Eto.Forms.VerticalAlignment.Center }),
                                    new Eto.Forms.TableCell { Control = this.txtPassword }))
                        }),
                    Eto.Forms.TableLayout.AutoSized(
                        new Eto.Forms.TableLayout
                        {
                            Rows = {
                                new Eto.Forms.TableRow {
                                    Cells = {
                                        null,
                                        new Eto.Forms.TableCell{ Control = this.btnOK },
                                        new Eto.Forms.TableCell{ Control = new Eto.Forms.Label{ Text="   "}},
                                        new Eto.Forms.TableCell { Control = this.btnCancel }, null }
                                }
                            }
                        }, centered: true)
                }
            };
            this.Padding = new Eto.Drawing.Padding(10, 0, 10, 10);
        }
        #endregion

    }
}
