/*
 * Runs the remote access dialog on top of a RemoteHandler. The connect buttons start or stop a
 * host or client session, and SetState redraws every control from _Remote.ConnectionStatus after
 * each action. StatusChanged events are passed to the UI thread and can trigger an error box. Each
 * connect button's BackColor doubles as its on/off state: SystemColors.Control means idle, Aqua
 * means active. The handler is subscribed in Load and removed in FormClosing, so it lives only as
 * long as the window.
 */
using Logic;
using System;
using System.Drawing;
using System.Windows.Forms;
using WinUI.Properties;

namespace WinUI
{
    /// <summary>
    /// Remote access: starts or stops hosting this terminal (showing the host id to give to a client),
    /// or joins a host by its id as a client. Windows Forms counterpart of WinUInative's frmRemote.
    /// </summary>
    public class frmRemote : Form
    {
        /// <summary>
        /// Supplied by the caller of ShowForm; the form uses it but never disposes it.
        /// </summary>
        private RemoteHandler _Remote;

        private frmRemote(RemoteHandler _Remote)
        {
            InitializeComponent();
            this._Remote = _Remote;

            Load += frmRemote_Load;
            FormClosing += frmRemote_FormClosing;
            btnOk.Click += btnOk_Click;
            btnCopyHostId.Click += btnCopyHostId_Click;
            btnConnectClient.Click += btnConnectClient_Click;
            btnConnectHost.Click += btnConnectHost_Click;
        }

        #region Controls Events

        /// <summary>
        /// Control colour means not hosting, so a click connects; Aqua, set by SetState in Host
        /// state, means a click disconnects. SetState(true) disables both buttons during the await,
        /// which blocks repeat clicks, and the final SetState redraws from the actual status.
        /// </summary>
        private async void btnConnectHost_Click(object sender, EventArgs e)
        {
            if (btnConnectHost.BackColor == SystemColors.Control)
            {
                SetState(true);
                await _Remote.ConnectAsHost();
            }
            else
            {
                _Remote.Disconnect();
            }
            SetState();
        }

        private async void btnConnectClient_Click(object sender, EventArgs e)
        {
            if (btnConnectClient.BackColor == SystemColors.Control)
            {
                SetState(true);
                // MaskedTextBox includes the dash literals in Text by default, so the id is passed
                // in the same 000-000-000 shape as the mask.
                await _Remote.ConnectAsClient(txtRemoteHostId.Text);
            }
            else
            {
                _Remote.Disconnect();
            }
            SetState();
        }

        private void frmRemote_Load(object sender, EventArgs e)
        {
            // Subscribing here pairs with the removal in FormClosing, so the handler does not keep
            // calling a form that is already closed.
            _Remote.StatusChanged += Remote_StatusChanged;
            SetState();
        }

        private void frmRemote_FormClosing(object sender, FormClosingEventArgs e)
        {
            _Remote.StatusChanged -= Remote_StatusChanged;
        }

        private void btnCopyHostId_Click(object sender, EventArgs e)
        {
            // Copies whatever is shown; while not hosting, that is the placeholder.
            ControlHelper.SendToClipboard(lblHostId.Text);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Close ends ShowDialog and raises FormClosing, which removes the status handler.
            Close();
        }

        #endregion

        #region Static functions

        private void Remote_StatusChanged(object sender, RemoteHandler.StatusEventArgs e)
        {
            // BeginInvoke moves the work onto the form's thread, since the event may be raised
            // elsewhere, and queues it without blocking the code that raised it.
            BeginInvoke(new MethodInvoker(() =>
            {
                SetState();
                // The controls are refreshed first so the form is current behind the message;
                // SetState runs again after the modal box, because the status can change while it
                // is open.
                if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingHost || e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingClient)
                {
                    MessageBox.Show(this, "Unable to connect.\nThe connection server may be unavailable.\nPlease try again later.", "Remote Access", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SetState();
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostUnavailable)
                {
                    MessageBox.Show(this, "Host unavailable.\nPlease enter a valid Host ID.", "Remote Access", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SetState();
                }
            }));
        }

        public static void ShowForm(RemoteHandler _Remote)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // releases it after the dialog returns.
            using (frmRemote frmLocal = new frmRemote(_Remote))
            {
                frmLocal.ShowDialog();
            }
        }

        #endregion

        #region Component initializaton

        /// <summary>
        /// With Intermediate, both buttons are disabled while a connect is pending. Otherwise
        /// ConnectionStatus picks one of three layouts: Host, Client, or any other status, which
        /// re-enables both sides.
        /// </summary>
        private void SetState(bool Intermediate = false)
        {
            if (Intermediate)
            {
                btnConnectHost.BackColor = SystemColors.Control;
                btnConnectHost.Text = "Connecting...";
                btnConnectHost.Enabled = false;
                // The placeholder has the same shape as the entry mask, so the label width does
                // not change between states.
                lblHostId.Text = "000-000-000";
                txtRemoteHostId.Enabled = false;
                btnConnectClient.BackColor = SystemColors.Control;
                btnConnectClient.Text = "Connecting...";
                btnConnectClient.Enabled = false;
            }
            else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
            {
                btnConnectHost.BackColor = Color.Aqua;
                btnConnectHost.Text = "Stop Host";
                btnConnectHost.Enabled = true;
                lblHostId.Text = _Remote.UserId;
                txtRemoteHostId.Text = string.Empty;
                txtRemoteHostId.Enabled = false;
                btnConnectClient.BackColor = SystemColors.Control;
                btnConnectClient.Text = "Start Client";
                btnConnectClient.Enabled = false;
            }
            else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
            {
                btnConnectHost.BackColor = SystemColors.Control;
                btnConnectHost.Text = "Start Host";
                btnConnectHost.Enabled = false;
                lblHostId.Text = "000-000-000";
                txtRemoteHostId.Text = _Remote.UserId;
                txtRemoteHostId.Enabled = false;
                btnConnectClient.BackColor = Color.Aqua;
                btnConnectClient.Text = "Stop Client";
                btnConnectClient.Enabled = true;
            }
            else
            {
                btnConnectHost.BackColor = SystemColors.Control;
                btnConnectHost.Text = "Start Host";
                btnConnectHost.Enabled = true;
                lblHostId.Text = "000-000-000";
                txtRemoteHostId.Text = string.Empty;
                txtRemoteHostId.Enabled = true;
                btnConnectClient.BackColor = SystemColors.Control;
                btnConnectClient.Text = "Start Client";
                btnConnectClient.Enabled = true;
            }
        }

        private Button btnConnectHost;
        private Label lblHostId;
        private Button btnCopyHostId;
        /// <summary>
        /// Mask "000-000-000" takes one required digit in each of nine positions, separated by
        /// fixed dashes.
        /// </summary>
        private MaskedTextBox txtRemoteHostId;
        private Button btnConnectClient;
        private Button btnOk;

        private void InitializeComponent()
        {
            this.btnConnectHost = new Button();
            this.lblHostId = new Label();
            this.btnCopyHostId = new Button();
            this.txtRemoteHostId = new MaskedTextBox();
            this.btnConnectClient = new Button();
            this.btnOk = new Button();

            this.btnConnectHost.Location = new Point(12, 12);
            this.btnConnectHost.Size = new Size(90, 28);
            this.btnConnectHost.UseVisualStyleBackColor = false;
            this.lblHostId.Font = new Font(FontFamily.GenericMonospace, 14F, FontStyle.Bold);
            this.lblHostId.Location = new Point(108, 12);
            this.lblHostId.Size = new Size(140, 28);
            this.lblHostId.TextAlign = ContentAlignment.MiddleCenter;
            this.btnCopyHostId.Image = Resources.Copy_16;
            this.btnCopyHostId.Location = new Point(254, 14);
            this.btnCopyHostId.Size = new Size(24, 24);
            this.txtRemoteHostId.Mask = "000-000-000";
            this.txtRemoteHostId.Font = new Font(FontFamily.GenericMonospace, 14F);
            this.txtRemoteHostId.Location = new Point(12, 50);
            this.txtRemoteHostId.Size = new Size(160, 28);
            this.btnConnectClient.Location = new Point(178, 50);
            this.btnConnectClient.Size = new Size(100, 28);
            this.btnConnectClient.UseVisualStyleBackColor = false;
            this.btnOk.Location = new Point(108, 92);
            this.btnOk.Size = new Size(75, 26);
            this.btnOk.Text = "Close";

            this.ClientSize = new Size(290, 130);
            this.Controls.AddRange(new Control[] { btnConnectHost, lblHostId, btnCopyHostId, txtRemoteHostId, btnConnectClient, btnOk });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Remote Access";
        }

        #endregion
    }
}
