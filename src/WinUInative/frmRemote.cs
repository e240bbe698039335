/*
 * Modal remote-access dialog driven by a RemoteHandler. It starts or stops a host session, showing
 * the host ID to copy, or connects as a client to an ID typed into a masked box. Each connect
 * button toggles: its background colour tells whether a click starts or stops a session. SetState
 * redraws every control from the handler's ConnectionStatus, and it runs after each button action,
 * on Load and on every StatusChanged event. The dialog subscribes to StatusChanged on Load and
 * unsubscribes on Closing.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.ComponentModel;

namespace WinUInative
{
    public class frmRemote : Dialog
    {
        private RemoteHandler _Remote;

        /// <summary>
        /// Only ShowForm creates the dialog. InitializeComponent must run first because the lines
        /// below set images and attach handlers on its controls.
        /// </summary>
        private frmRemote(RemoteHandler _Remote)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Maximizable = false;
            Minimizable = false;
            Resizable = false;
            Icon = Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            btnCopyHostId.Image = Bitmap.FromResource("WinUInative.Resources.Copy_16.png");

            this._Remote = _Remote;

            Load += FrmRemote_Load;
            Closing += FrmRemote_Closing;
            btnOk.Click += BtnOk_Click;
            btnCopyHostId.Click += BtnCopyHostId_Click;
            btnConnectClient.Click += BtnConnectClient_Click;
            btnConnectHost.Click += BtnConnectHost_Click;
        }

        #region Controls Events
        private Button btnConnectHost;
        private async void BtnConnectHost_Click(object sender, EventArgs e)
        {
            // The Control background marks the idle "Start" state; Aqua, set by SetState, marks an
            // active session, so a click then disconnects. SetState(true) disables both buttons
            // while the connect is awaited. The final SetState then shows whatever status the
            // handler reports.
            if (btnConnectHost.BackgroundColor == SystemColors.Control)
            {
                SetState(true);
                await _Remote.ConnectAsHost("");
            }
            else
            {
                _Remote.Disconnect();
            }
            SetState();
        }

        private async void BtnConnectClient_Click(object sender, EventArgs e)
        {
            if (btnConnectClient.BackgroundColor == SystemColors.Control)
            {
                SetState(true);
                // The client connects to the ID typed into the masked box.
                await _Remote.ConnectAsClient(txtRemoteHostId.Text);
            }
            else
            {
                _Remote.Disconnect();
            }
            SetState();
        }

        private void FrmRemote_Load(object sender, EventArgs e)
        {
            // The handler comes from the caller. Subscribing here and removing the handler in
            // Closing means a closed dialog no longer reacts to status changes.
            _Remote.StatusChanged += Remote_StatusChanged;
            SetState();
        }

        private void FrmRemote_Closing(object sender, CancelEventArgs e)
        {
            _Remote.StatusChanged -= Remote_StatusChanged;
        }

        private void BtnCopyHostId_Click(object sender, EventArgs e)
        {
            // Copies whatever the label shows, which is the placeholder 000-000-000 unless a host
            // session is running.
            Clipboard.Instance.Text = lblHostId.Text;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion


        #region Static functions
        private void Remote_StatusChanged(object sender, RemoteHandler.StatusEventArgs e)
        {
            // Invoke runs the update on the UI thread before any control is touched.
            Application.Instance.Invoke(() =>
            {
                SetState();
                if (e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingHost || e.Message == RemoteHandler.StatusEventArgs.Messages.ErrorConnectingClient)
                {
                    MessageBox.Show(this, "Unable to connect.\nThe connection server may be unavailable.\nPlease try again later.", "Remote Access", MessageBoxButtons.OK, MessageBoxType.Error);
                    // SetState runs again after the modal message box returns, so the controls
                    // match the status at that moment.
                    SetState();
                }
                else if (e.Message == RemoteHandler.StatusEventArgs.Messages.HostUnavailable)
                {
                    MessageBox.Show(this, "Host unavailable.\nPlease enter a valid Host ID.", "Remote Access", MessageBoxButtons.OK, MessageBoxType.Error);
                    SetState();
                }
            });
        }

        /// <summary>
        /// Blocks until the dialog closes. Closing only unsubscribes from status events; it does
        /// not disconnect a session.
        /// </summary>
        public static void ShowForm(Control _Parent, RemoteHandler _Remote)
        {
            var frmLocal = new frmRemote(_Remote);
            frmLocal.ShowModal(_Parent);
        }
        #endregion

        #region Component initializaton
        /// <summary>
        /// Intermediate shows both buttons as "Connecting..." and disabled, with the Control
        /// background. Otherwise the three known statuses set every control. A status matching none
        /// of them leaves the controls as they were. The click handlers read BackgroundColor, so
        /// Aqua must be set only for the active side.
        /// </summary>
        private void SetState(bool Intermediate = false)
        {
            if (Intermediate)
            {
                btnConnectHost.BackgroundColor = SystemColors.Control;
                btnConnectHost.Text = "Connecting...";
                btnConnectHost.Enabled = false;
                lblHostId.Text = "000-000-000";
                txtRemoteHostId.Enabled = false;
                btnConnectClient.BackgroundColor = SystemColors.Control;
                btnConnectClient.Text = "Connecting...";
                btnConnectClient.Enabled = false;
            }
            else
            {
                if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Host)
                {
                    btnConnectHost.BackgroundColor = Colors.Aqua;
                    btnConnectHost.Text = "Stop Host";
                    btnConnectHost.Enabled = true;
                    lblHostId.Text = _Remote.UserId;
                    txtRemoteHostId.Text = string.Empty;
                    txtRemoteHostId.Enabled = false;
                    btnConnectClient.BackgroundColor = SystemColors.Control;
                    btnConnectClient.Text = "Start Client";
                    btnConnectClient.Enabled = false;
                }
                else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Client)
                {
                    btnConnectHost.BackgroundColor = SystemColors.Control;
                    btnConnectHost.Text = "Start Host";
                    btnConnectHost.Enabled = false;
                    lblHostId.Text = "000-000-000";
                    // As client, the box shows the handler's UserId and is locked until the
                    // session stops.
                    txtRemoteHostId.Text = _Remote.UserId;
                    txtRemoteHostId.Enabled = false;
                    btnConnectClient.BackgroundColor = Colors.Aqua;
                    btnConnectClient.Text = "Stop Client";
                    btnConnectClient.Enabled = true;
                }
                else if (_Remote.ConnectionStatus == RemoteHandler.ConnectionTypes.Disconnected)
                {
                    btnConnectHost.BackgroundColor = SystemColors.Control;
                    btnConnectHost.Text = "Start Host";
                    btnConnectHost.Enabled = true;
                    lblHostId.Text = "000-000-000";
                    txtRemoteHostId.Text = string.Empty;
                    txtRemoteHostId.Enabled = true;
                    btnConnectClient.BackgroundColor = SystemColors.Control;
                    btnConnectClient.Text = "Start Client";
                    btnConnectClient.Enabled = true;
                }

            }

        }
        private Label lblHostId;
        private StackLayout pnlHostId;
        private Button btnCopyHostId;
        /// <summary>
        /// The "000-000-000" mask limits the box to nine digits in three groups.
        /// </summary>
        private MaskedTextBox txtRemoteHostId;
        private Button btnConnectClient;
        private Button btnOk;

        /// <summary>
        /// Lays out three centered rows: the host button with its ID and copy button, the ID box
        /// with the client button, and Close.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnConnectHost = new Button();
            this.lblHostId = new Label();
            this.pnlHostId = new StackLayout();
            this.btnCopyHostId = new Button();
            this.txtRemoteHostId = new MaskedTextBox();
            this.btnConnectClient = new Button();
            this.btnOk = new Button();

            this.btnConnectHost.Text = "Start Host";
            this.btnConnectHost.Width = 90;
            this.lblHostId.Text = "000-000-000";
            this.lblHostId.Font = Fonts.Monospace(14, FontStyle.Bold);
            this.lblHostId.VerticalAlignment = VerticalAlignment.Center;
            this.pnlHostId.Orientation = Orientation.Horizontal;
            this.pnlHostId.Items.Add(this.lblHostId);
            this.btnCopyHostId.Width = 24;
            this.txtRemoteHostId.Provider = new FixedMaskedTextProvider("000-000-000");
            this.txtRemoteHostId.Font = Fonts.Monospace(14);
            this.txtRemoteHostId.Width = 140;
            this.btnConnectClient.Text = "Start Client";
            this.btnConnectClient.Width = 100;
            this.btnOk.Text = "Close";

            var pnlListening = new TableLayout
            {
                Spacing = new Size(4, 4),
                Rows = {
                    new TableRow
                    {
                        Cells = { new TableCell { Control = btnConnectHost }, new TableCell { Control = pnlHostId }, new TableCell { Control = btnCopyHostId } }
                    }
                }
            };

            var pnlConnect = new TableLayout
            {
                Spacing = new Size(4, 4),
                Rows = {
                    new TableRow
                    {
                        Cells = { new TableCell { Control = txtRemoteHostId }, new TableCell { Control = btnConnectClient } }
                    }
                }
            };


            Content = new TableLayout
            {
                Spacing = new Size(2, 8),
                Rows = {
                    TableLayout.AutoSized(pnlListening,centered: true),
                    TableLayout.AutoSized(pnlConnect,centered: true),
                    TableLayout.AutoSized( new TableLayout
                    {
                        Rows = {
                            new TableRow{
                                Cells = { null, new TableCell { Control = btnOk }, null }
                            }
                        }
                    },centered: true)

                }
            };

            this.Title = "Remote Access";
            this.Padding = 10;
        }
        #endregion

    }
}
