namespace WinUI
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.mnsMain = new Logic.CustomMenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteCurrentDateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wakeupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.endCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firmwareUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.xModemSendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.xModemReceiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scriptsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.localEchoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gen3TestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtTerminal = new Logic.TerminalControl();
            this.tstTerminal = new Logic.CustomToolStrip();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSettings = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnWakeUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnPaste = new System.Windows.Forms.ToolStripButton();
            this.btnPasteDate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnUpdateFirmware = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCaptureStart = new System.Windows.Forms.ToolStripButton();
            this.btnCaptureStop = new System.Windows.Forms.ToolStripButton();
            this.btnCaptureOpen = new System.Windows.Forms.ToolStripButton();
            this.lblCaptureStatus = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSend = new System.Windows.Forms.ToolStripButton();
            this.btnReceive = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnScripts = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRemote = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.bgwUpdate = new System.ComponentModel.BackgroundWorker();
            this.ofdUpdate = new System.Windows.Forms.OpenFileDialog();
            this.stsMain = new Logic.CustomStatusStrip();
            this.lblConnectionStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSep0 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblCOMport = new Logic.CustomToolStripStatusLabel();
            this.lblws1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblBaudRate = new Logic.CustomToolStripStatusLabel();
            this.lblws2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSep1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblDate = new Logic.CustomToolStripStatusLabel();
            this.lblws3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblTime = new Logic.CustomToolStripStatusLabel();
            this.lblws4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSep2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel5 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblLog = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblLogFolder = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblws5 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSep3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel6 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblConfiguration = new Logic.CustomToolStripStatusLabel();
            this.lblSep4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel7 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSerialNumber = new Logic.CustomToolStripStatusLabel();
            this.tmrTimeCounter = new System.Windows.Forms.Timer(this.components);
            this.imlConnectionStatus = new System.Windows.Forms.ImageList(this.components);
            this.bgwXmodemReceive = new System.ComponentModel.BackgroundWorker();
            this.bgwXmodemSend = new System.ComponentModel.BackgroundWorker();
            this.pnlTerminal = new System.Windows.Forms.Panel();
            this.ptbLogo = new System.Windows.Forms.PictureBox();
            this.bgwSoftwareUpdate = new System.ComponentModel.BackgroundWorker();
            this.mnsMain.SuspendLayout();
            this.tstTerminal.SuspendLayout();
            this.stsMain.SuspendLayout();
            this.pnlTerminal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ptbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // mnsMain
            // 
            this.mnsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mnsMain.Location = new System.Drawing.Point(0, 0);
            this.mnsMain.Name = "mnsMain";
            this.mnsMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.mnsMain.Size = new System.Drawing.Size(754, 24);
            this.mnsMain.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkForUpdatesToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Image = global::WinUI.Properties.Resources.CheckUpdate_16;
            this.checkForUpdatesToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.btnCheckUpdate_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = global::WinUI.Properties.Resources.Exit_16;
            this.exitToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.pasteCurrentDateToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = global::WinUI.Properties.Resources.Copy_16;
            this.copyToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Image = global::WinUI.Properties.Resources.Paste_16;
            this.pasteToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.btnPaste_Click);
            // 
            // pasteCurrentDateToolStripMenuItem
            // 
            this.pasteCurrentDateToolStripMenuItem.Image = global::WinUI.Properties.Resources.PasteDate_16;
            this.pasteCurrentDateToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pasteCurrentDateToolStripMenuItem.Name = "pasteCurrentDateToolStripMenuItem";
            this.pasteCurrentDateToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.pasteCurrentDateToolStripMenuItem.Text = "Paste Current Date";
            this.pasteCurrentDateToolStripMenuItem.Click += new System.EventHandler(this.btnPasteDate_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.wakeupToolStripMenuItem,
            this.startCaptureToolStripMenuItem,
            this.endCaptureToolStripMenuItem,
            this.openCaptureToolStripMenuItem,
            this.firmwareUpdateToolStripMenuItem,
            this.xModemSendToolStripMenuItem,
            this.xModemReceiveToolStripMenuItem,
            this.scriptsToolStripMenuItem,
            this.localEchoToolStripMenuItem,
            this.gen3TestToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Image = global::WinUI.Properties.Resources.Settings_16;
            this.settingsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // wakeupToolStripMenuItem
            // 
            this.wakeupToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("wakeupToolStripMenuItem.Image")));
            this.wakeupToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.wakeupToolStripMenuItem.Name = "wakeupToolStripMenuItem";
            this.wakeupToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.wakeupToolStripMenuItem.Text = "Wake-up";
            this.wakeupToolStripMenuItem.Click += new System.EventHandler(this.btnWakeUp_Click);
            // 
            // startCaptureToolStripMenuItem
            // 
            this.startCaptureToolStripMenuItem.Image = global::WinUI.Properties.Resources.CaptureStart_16;
            this.startCaptureToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.startCaptureToolStripMenuItem.Name = "startCaptureToolStripMenuItem";
            this.startCaptureToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.startCaptureToolStripMenuItem.Text = "Start Capture";
            this.startCaptureToolStripMenuItem.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // endCaptureToolStripMenuItem
            // 
            this.endCaptureToolStripMenuItem.Enabled = false;
            this.endCaptureToolStripMenuItem.Image = global::WinUI.Properties.Resources.CaptureStop_16;
            this.endCaptureToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.endCaptureToolStripMenuItem.Name = "endCaptureToolStripMenuItem";
            this.endCaptureToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.endCaptureToolStripMenuItem.Text = "End Capture";
            this.endCaptureToolStripMenuItem.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // openCaptureToolStripMenuItem
            // 
            this.openCaptureToolStripMenuItem.Image = global::WinUI.Properties.Resources.Open_16;
            this.openCaptureToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openCaptureToolStripMenuItem.Name = "openCaptureToolStripMenuItem";
            this.openCaptureToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.openCaptureToolStripMenuItem.Text = "Open Capture";
            this.openCaptureToolStripMenuItem.Click += new System.EventHandler(this.btnCaptureOpen_Click);
            // 
            // firmwareUpdateToolStripMenuItem
            // 
            this.firmwareUpdateToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("firmwareUpdateToolStripMenuItem.Image")));
            this.firmwareUpdateToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.firmwareUpdateToolStripMenuItem.Name = "firmwareUpdateToolStripMenuItem";
            this.firmwareUpdateToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.firmwareUpdateToolStripMenuItem.Text = "Firmware Update";
            this.firmwareUpdateToolStripMenuItem.Click += new System.EventHandler(this.btnUpdateFirmware_Click);
            // 
            // xModemSendToolStripMenuItem
            // 
            this.xModemSendToolStripMenuItem.Image = global::WinUI.Properties.Resources.Send_16;
            this.xModemSendToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.xModemSendToolStripMenuItem.Name = "xModemSendToolStripMenuItem";
            this.xModemSendToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.xModemSendToolStripMenuItem.Text = "X-Modem Send";
            this.xModemSendToolStripMenuItem.Visible = false;
            this.xModemSendToolStripMenuItem.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // xModemReceiveToolStripMenuItem
            // 
            this.xModemReceiveToolStripMenuItem.Image = global::WinUI.Properties.Resources.Receive_16;
            this.xModemReceiveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.xModemReceiveToolStripMenuItem.Name = "xModemReceiveToolStripMenuItem";
            this.xModemReceiveToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.xModemReceiveToolStripMenuItem.Text = "X-Modem Receive";
            this.xModemReceiveToolStripMenuItem.Visible = false;
            this.xModemReceiveToolStripMenuItem.Click += new System.EventHandler(this.btnReceive_Click);
            // 
            // scriptsToolStripMenuItem
            // 
            this.scriptsToolStripMenuItem.Image = global::WinUI.Properties.Resources.Admin_16;
            this.scriptsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.scriptsToolStripMenuItem.Name = "scriptsToolStripMenuItem";
            this.scriptsToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.scriptsToolStripMenuItem.Text = "Scripts";
            this.scriptsToolStripMenuItem.Visible = false;
            this.scriptsToolStripMenuItem.Click += new System.EventHandler(this.btnScripts_Click);
            // 
            // localEchoToolStripMenuItem
            // 
            this.localEchoToolStripMenuItem.Image = global::WinUI.Properties.Resources.Echo_16;
            this.localEchoToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.localEchoToolStripMenuItem.Name = "localEchoToolStripMenuItem";
            this.localEchoToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.localEchoToolStripMenuItem.Text = "Local Echo [OFF]";
            this.localEchoToolStripMenuItem.Visible = false;
            this.localEchoToolStripMenuItem.Click += new System.EventHandler(this.localEchoToolStripMenuItem_Click);
            // 
            // gen3TestToolStripMenuItem
            // 
            this.gen3TestToolStripMenuItem.Name = "gen3TestToolStripMenuItem";
            this.gen3TestToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.gen3TestToolStripMenuItem.Text = "Gen3 Test";
            this.gen3TestToolStripMenuItem.Click += new System.EventHandler(this.gen3TestToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Image = global::WinUI.Properties.Resources.Help_16;
            this.helpToolStripMenuItem1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(107, 22);
            this.helpToolStripMenuItem1.Text = "Help";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("aboutToolStripMenuItem.Image")));
            this.aboutToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // txtTerminal
            // 
            this.txtTerminal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTerminal.BackColor = System.Drawing.Color.White;
            this.txtTerminal.EnableHistory = true;
            this.txtTerminal.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTerminal.ForeColor = System.Drawing.Color.Black;
            this.txtTerminal.HistorySize = 20;
            this.txtTerminal.LocalEcho = false;
            this.txtTerminal.Location = new System.Drawing.Point(3, 3);
            this.txtTerminal.Multiline = true;
            this.txtTerminal.Name = "txtTerminal";
            this.txtTerminal.Remote = null;
            this.txtTerminal.RemoteMode = false;
            this.txtTerminal.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTerminal.Serial = null;
            this.txtTerminal.Size = new System.Drawing.Size(748, 382);
            this.txtTerminal.TabIndex = 2;
            this.txtTerminal.WordWrap = false;
            this.txtTerminal.SerialKeyPressed += new System.EventHandler<Logic.TerminalControl.SerialKeyPressEventArgs>(this.txtTerminal_SerialKeyPressed);
            this.txtTerminal.SettingsChanged += new System.EventHandler<Logic.TerminalControl.OptionsEventArgs>(this.txtTerminal_SettingsChanged);
            // 
            // tstTerminal
            // 
            this.tstTerminal.AutoSize = false;
            this.tstTerminal.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tstTerminal.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tstTerminal.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator6,
            this.btnSettings,
            this.toolStripSeparator1,
            this.btnWakeUp,
            this.toolStripSeparator7,
            this.btnCopy,
            this.btnPaste,
            this.btnPasteDate,
            this.toolStripSeparator2,
            this.btnUpdateFirmware,
            this.toolStripSeparator3,
            this.btnCaptureStart,
            this.btnCaptureStop,
            this.btnCaptureOpen,
            this.lblCaptureStatus,
            this.toolStripSeparator4,
            this.btnSend,
            this.btnReceive,
            this.toolStripSeparator5,
            this.btnScripts,
            this.toolStripSeparator9,
            this.btnRemote,
            this.toolStripSeparator8});
            this.tstTerminal.Location = new System.Drawing.Point(0, 24);
            this.tstTerminal.Name = "tstTerminal";
            this.tstTerminal.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tstTerminal.Size = new System.Drawing.Size(754, 25);
            this.tstTerminal.TabIndex = 3;
            this.tstTerminal.SizeChanged += new System.EventHandler(this.tstTerminal_SizeChanged);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSettings
            // 
            this.btnSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(23, 22);
            this.btnSettings.Text = "Settings";
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnWakeUp
            // 
            this.btnWakeUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWakeUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWakeUp.Name = "btnWakeUp";
            this.btnWakeUp.Size = new System.Drawing.Size(23, 22);
            this.btnWakeUp.Text = "Wake-Up";
            this.btnWakeUp.Click += new System.EventHandler(this.btnWakeUp_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(23, 22);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnPaste
            // 
            this.btnPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPaste.Name = "btnPaste";
            this.btnPaste.Size = new System.Drawing.Size(23, 22);
            this.btnPaste.Text = "Paste";
            this.btnPaste.Click += new System.EventHandler(this.btnPaste_Click);
            // 
            // btnPasteDate
            // 
            this.btnPasteDate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPasteDate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPasteDate.Name = "btnPasteDate";
            this.btnPasteDate.Size = new System.Drawing.Size(23, 22);
            this.btnPasteDate.Text = "Paste Date";
            this.btnPasteDate.Click += new System.EventHandler(this.btnPasteDate_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnUpdateFirmware
            // 
            this.btnUpdateFirmware.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnUpdateFirmware.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnUpdateFirmware.Name = "btnUpdateFirmware";
            this.btnUpdateFirmware.Size = new System.Drawing.Size(23, 22);
            this.btnUpdateFirmware.Text = "Update Firmware";
            this.btnUpdateFirmware.Click += new System.EventHandler(this.btnUpdateFirmware_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnCaptureStart
            // 
            this.btnCaptureStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCaptureStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.Size = new System.Drawing.Size(23, 22);
            this.btnCaptureStart.Text = "Start Capture";
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // btnCaptureStop
            // 
            this.btnCaptureStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCaptureStop.Enabled = false;
            this.btnCaptureStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.Size = new System.Drawing.Size(23, 22);
            this.btnCaptureStop.Text = "Stop Capture";
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // btnCaptureOpen
            // 
            this.btnCaptureOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCaptureOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCaptureOpen.Name = "btnCaptureOpen";
            this.btnCaptureOpen.Size = new System.Drawing.Size(23, 22);
            this.btnCaptureOpen.Text = "Open Capture";
            this.btnCaptureOpen.ToolTipText = "Open Capture";
            this.btnCaptureOpen.Click += new System.EventHandler(this.btnCaptureOpen_Click);
            // 
            // lblCaptureStatus
            // 
            this.lblCaptureStatus.Name = "lblCaptureStatus";
            this.lblCaptureStatus.Size = new System.Drawing.Size(81, 22);
            this.lblCaptureStatus.Text = "Not capturing";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSend
            // 
            this.btnSend.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSend.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(23, 22);
            this.btnSend.Text = "Xmodem Send";
            this.btnSend.Visible = false;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnReceive
            // 
            this.btnReceive.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReceive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReceive.Name = "btnReceive";
            this.btnReceive.Size = new System.Drawing.Size(23, 22);
            this.btnReceive.Text = "Xmodem Receive";
            this.btnReceive.Visible = false;
            this.btnReceive.Click += new System.EventHandler(this.btnReceive_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator5.Visible = false;
            // 
            // btnScripts
            // 
            this.btnScripts.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnScripts.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnScripts.Name = "btnScripts";
            this.btnScripts.Size = new System.Drawing.Size(23, 22);
            this.btnScripts.Text = "Scripts";
            this.btnScripts.Visible = false;
            this.btnScripts.Click += new System.EventHandler(this.btnScripts_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator9.Visible = false;
            // 
            // btnRemote
            // 
            this.btnRemote.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemote.Name = "btnRemote";
            this.btnRemote.Size = new System.Drawing.Size(23, 22);
            this.btnRemote.ToolTipText = "Remote Access";
            this.btnRemote.Click += new System.EventHandler(this.btnRemote_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 25);
            // 
            // bgwUpdate
            // 
            this.bgwUpdate.WorkerReportsProgress = true;
            this.bgwUpdate.WorkerSupportsCancellation = true;
            this.bgwUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwUpdate_DoWork);
            this.bgwUpdate.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwUpdate_ProgressChanged);
            this.bgwUpdate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwUpdate_RunWorkerCompleted);
            // 
            // ofdUpdate
            // 
            this.ofdUpdate.Filter = "All Program Files|*.app;*.run;*.ahx;*.APP;*.RUN;*.AHX|APP Files|*.app;*.APP|RUN Files|*.run;*.RUN|AHX Files|*.ahx;*.AHX";
            // 
            // stsMain
            // 
            this.stsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblConnectionStatus,
            this.lblSep0,
            this.toolStripStatusLabel1,
            this.lblCOMport,
            this.lblws1,
            this.toolStripStatusLabel2,
            this.lblBaudRate,
            this.lblws2,
            this.lblSep1,
            this.toolStripStatusLabel3,
            this.lblDate,
            this.lblws3,
            this.toolStripStatusLabel4,
            this.lblTime,
            this.lblws4,
            this.lblSep2,
            this.toolStripStatusLabel5,
            this.lblLog,
            this.lblLogFolder,
            this.lblws5,
            this.lblSep3,
            this.toolStripStatusLabel6,
            this.lblConfiguration,
            this.lblSep4,
            this.toolStripStatusLabel7,
            this.lblSerialNumber});
            this.stsMain.Location = new System.Drawing.Point(0, 437);
            this.stsMain.Name = "stsMain";
            this.stsMain.ShowItemToolTips = true;
            this.stsMain.Size = new System.Drawing.Size(754, 24);
            this.stsMain.TabIndex = 4;
            this.stsMain.Text = "statusStrip1";
            // 
            // lblConnectionStatus
            // 
            this.lblConnectionStatus.AutoSize = false;
            this.lblConnectionStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.lblConnectionStatus.Name = "lblConnectionStatus";
            this.lblConnectionStatus.Size = new System.Drawing.Size(18, 19);
            this.lblConnectionStatus.Text = "toolStripStatusLabel1";
            // 
            // lblSep0
            // 
            this.lblSep0.AutoSize = false;
            this.lblSep0.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lblSep0.Name = "lblSep0";
            this.lblSep0.Size = new System.Drawing.Size(4, 19);
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.AutoToolTip = true;
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel1.Image")));
            this.toolStripStatusLabel1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel1.Text = "Port:";
            this.toolStripStatusLabel1.ToolTipText = "Port";
            // 
            // lblCOMport
            // 
            this.lblCOMport.AutoSize = false;
            this.lblCOMport.AutoToolTip = true;
            this.lblCOMport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblCOMport.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCOMport.Name = "lblCOMport";
            this.lblCOMport.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblCOMport.Size = new System.Drawing.Size(45, 20);
            this.lblCOMport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblws1
            // 
            this.lblws1.AutoSize = false;
            this.lblws1.Name = "lblws1";
            this.lblws1.Size = new System.Drawing.Size(8, 19);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.AutoSize = false;
            this.toolStripStatusLabel2.AutoToolTip = true;
            this.toolStripStatusLabel2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel2.Image")));
            this.toolStripStatusLabel2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel2.Text = "Baud:";
            this.toolStripStatusLabel2.ToolTipText = "Baud";
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = false;
            this.lblBaudRate.AutoToolTip = true;
            this.lblBaudRate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblBaudRate.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblBaudRate.Size = new System.Drawing.Size(45, 20);
            this.lblBaudRate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblws2
            // 
            this.lblws2.AutoSize = false;
            this.lblws2.Name = "lblws2";
            this.lblws2.Size = new System.Drawing.Size(8, 19);
            // 
            // lblSep1
            // 
            this.lblSep1.AutoSize = false;
            this.lblSep1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lblSep1.Name = "lblSep1";
            this.lblSep1.Size = new System.Drawing.Size(4, 19);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.AutoSize = false;
            this.toolStripStatusLabel3.AutoToolTip = true;
            this.toolStripStatusLabel3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel3.Image")));
            this.toolStripStatusLabel3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel3.Text = "Date:";
            this.toolStripStatusLabel3.ToolTipText = "Instrument Date";
            // 
            // lblDate
            // 
            this.lblDate.AutoSize = false;
            this.lblDate.AutoToolTip = true;
            this.lblDate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblDate.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDate.Name = "lblDate";
            this.lblDate.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblDate.Size = new System.Drawing.Size(85, 20);
            this.lblDate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblws3
            // 
            this.lblws3.AutoSize = false;
            this.lblws3.Name = "lblws3";
            this.lblws3.Size = new System.Drawing.Size(8, 19);
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.AutoSize = false;
            this.toolStripStatusLabel4.AutoToolTip = true;
            this.toolStripStatusLabel4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel4.Image")));
            this.toolStripStatusLabel4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel4.Text = "Time:";
            this.toolStripStatusLabel4.ToolTipText = "Instrument Time";
            // 
            // lblTime
            // 
            this.lblTime.AutoSize = false;
            this.lblTime.AutoToolTip = true;
            this.lblTime.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblTime.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTime.Name = "lblTime";
            this.lblTime.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblTime.Size = new System.Drawing.Size(65, 20);
            this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblws4
            // 
            this.lblws4.AutoSize = false;
            this.lblws4.Name = "lblws4";
            this.lblws4.Size = new System.Drawing.Size(8, 19);
            // 
            // lblSep2
            // 
            this.lblSep2.AutoSize = false;
            this.lblSep2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lblSep2.Name = "lblSep2";
            this.lblSep2.Size = new System.Drawing.Size(4, 19);
            // 
            // toolStripStatusLabel5
            // 
            this.toolStripStatusLabel5.AutoSize = false;
            this.toolStripStatusLabel5.Name = "toolStripStatusLabel5";
            this.toolStripStatusLabel5.Size = new System.Drawing.Size(26, 19);
            this.toolStripStatusLabel5.Text = "Log:";
            // 
            // lblLog
            // 
            this.lblLog.AutoSize = false;
            this.lblLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.lblLog.Image = ((System.Drawing.Image)(resources.GetObject("lblLog.Image")));
            this.lblLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.lblLog.IsLink = true;
            this.lblLog.Name = "lblLog";
            this.lblLog.Size = new System.Drawing.Size(16, 19);
            this.lblLog.ToolTipText = "Open current Log";
            this.lblLog.Click += new System.EventHandler(this.lblLog_Click);
            // 
            // lblLogFolder
            // 
            this.lblLogFolder.AutoSize = false;
            this.lblLogFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.lblLogFolder.Image = ((System.Drawing.Image)(resources.GetObject("lblLogFolder.Image")));
            this.lblLogFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.lblLogFolder.IsLink = true;
            this.lblLogFolder.Name = "lblLogFolder";
            this.lblLogFolder.Size = new System.Drawing.Size(16, 19);
            this.lblLogFolder.ToolTipText = "Open Log folder";
            this.lblLogFolder.Click += new System.EventHandler(this.lblLogFolder_Click);
            // 
            // lblws5
            // 
            this.lblws5.AutoSize = false;
            this.lblws5.Name = "lblws5";
            this.lblws5.Size = new System.Drawing.Size(4, 19);
            // 
            // lblSep3
            // 
            this.lblSep3.AutoSize = false;
            this.lblSep3.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.lblSep3.Name = "lblSep3";
            this.lblSep3.Size = new System.Drawing.Size(4, 19);
            // 
            // toolStripStatusLabel6
            // 
            this.toolStripStatusLabel6.AutoSize = false;
            this.toolStripStatusLabel6.AutoToolTip = true;
            this.toolStripStatusLabel6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel6.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel6.Image")));
            this.toolStripStatusLabel6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel6.Name = "toolStripStatusLabel6";
            this.toolStripStatusLabel6.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel6.Text = "Configuration:";
            this.toolStripStatusLabel6.ToolTipText = "Instrument Configuration";
            // 
            // lblConfiguration
            // 
            this.lblConfiguration.AutoSize = false;
            this.lblConfiguration.AutoToolTip = true;
            this.lblConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblConfiguration.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfiguration.Name = "lblConfiguration";
            this.lblConfiguration.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblConfiguration.Size = new System.Drawing.Size(60, 20);
            this.lblConfiguration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSep4
            // 
            this.lblSep4.AutoSize = false;
            this.lblSep4.Name = "lblSep4";
            this.lblSep4.Size = new System.Drawing.Size(4, 19);
            // 
            // toolStripStatusLabel7
            // 
            this.toolStripStatusLabel7.AutoSize = false;
            this.toolStripStatusLabel7.AutoToolTip = true;
            this.toolStripStatusLabel7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel7.Image = ((System.Drawing.Image)(resources.GetObject("toolStripStatusLabel7.Image")));
            this.toolStripStatusLabel7.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripStatusLabel7.Name = "toolStripStatusLabel7";
            this.toolStripStatusLabel7.Size = new System.Drawing.Size(16, 19);
            this.toolStripStatusLabel7.Text = "Serial number:";
            this.toolStripStatusLabel7.ToolTipText = "Instrument Serial Number";
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = false;
            this.lblSerialNumber.AutoToolTip = true;
            this.lblSerialNumber.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblSerialNumber.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.lblSerialNumber.Size = new System.Drawing.Size(85, 20);
            this.lblSerialNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tmrTimeCounter
            // 
            this.tmrTimeCounter.Enabled = true;
            this.tmrTimeCounter.Interval = 500;
            this.tmrTimeCounter.Tick += new System.EventHandler(this.tmrTimeCounter_Tick);
            // 
            // imlConnectionStatus
            // 
            this.imlConnectionStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlConnectionStatus.ImageStream")));
            this.imlConnectionStatus.TransparentColor = System.Drawing.Color.Magenta;
            this.imlConnectionStatus.Images.SetKeyName(0, "Connect_grey_16x_24.bmp");
            this.imlConnectionStatus.Images.SetKeyName(1, "Disconnect_16x_24.bmp");
            // 
            // bgwXmodemReceive
            // 
            this.bgwXmodemReceive.WorkerReportsProgress = true;
            this.bgwXmodemReceive.WorkerSupportsCancellation = true;
            this.bgwXmodemReceive.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwXmodemReceive_DoWork);
            this.bgwXmodemReceive.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwXmodemReceive_ProgressChanged);
            this.bgwXmodemReceive.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwXmodemReceive_RunWorkerCompleted);
            // 
            // bgwXmodemSend
            // 
            this.bgwXmodemSend.WorkerReportsProgress = true;
            this.bgwXmodemSend.WorkerSupportsCancellation = true;
            this.bgwXmodemSend.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwXmodemSend_DoWork);
            this.bgwXmodemSend.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwXmodemSend_ProgressChanged);
            this.bgwXmodemSend.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwXmodemSend_RunWorkerCompleted);
            // 
            // pnlTerminal
            // 
            this.pnlTerminal.Controls.Add(this.txtTerminal);
            this.pnlTerminal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTerminal.Location = new System.Drawing.Point(0, 49);
            this.pnlTerminal.Name = "pnlTerminal";
            this.pnlTerminal.Size = new System.Drawing.Size(754, 388);
            this.pnlTerminal.TabIndex = 5;
            // 
            // ptbLogo
            // 
            this.ptbLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ptbLogo.Location = new System.Drawing.Point(646, 24);
            this.ptbLogo.Name = "ptbLogo";
            this.ptbLogo.Size = new System.Drawing.Size(105, 25);
            this.ptbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ptbLogo.TabIndex = 6;
            this.ptbLogo.TabStop = false;
            // 
            // bgwSoftwareUpdate
            // 
            this.bgwSoftwareUpdate.WorkerReportsProgress = true;
            this.bgwSoftwareUpdate.WorkerSupportsCancellation = true;
            this.bgwSoftwareUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSoftwareUpdate_DoWork);
            this.bgwSoftwareUpdate.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwSoftwareUpdate_ProgressChanged);
            this.bgwSoftwareUpdate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSoftwareUpdate_RunWorkerCompleted);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(754, 461);
            this.Controls.Add(this.ptbLogo);
            this.Controls.Add(this.pnlTerminal);
            this.Controls.Add(this.tstTerminal);
            this.Controls.Add(this.stsMain);
            this.Controls.Add(this.mnsMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.mnsMain;
            this.MinimumSize = new System.Drawing.Size(770, 200);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TorsaNex";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            this.mnsMain.ResumeLayout(false);
            this.mnsMain.PerformLayout();
            this.tstTerminal.ResumeLayout(false);
            this.tstTerminal.PerformLayout();
            this.stsMain.ResumeLayout(false);
            this.stsMain.PerformLayout();
            this.pnlTerminal.ResumeLayout(false);
            this.pnlTerminal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ptbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Logic.CustomMenuStrip mnsMain;
        private Logic.TerminalControl txtTerminal;
        private Logic.CustomToolStrip tstTerminal;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteCurrentDateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startCaptureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem endCaptureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem firmwareUpdateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem xModemSendToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem xModemReceiveToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton btnSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnPaste;
        private System.Windows.Forms.ToolStripButton btnPasteDate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.ComponentModel.BackgroundWorker bgwUpdate;
        private System.Windows.Forms.OpenFileDialog ofdUpdate;
        private Logic.CustomStatusStrip stsMain;
        private System.Windows.Forms.ToolStripStatusLabel lblConnectionStatus;
        private System.Windows.Forms.ToolStripStatusLabel lblSep0;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private Logic.CustomToolStripStatusLabel lblCOMport;
        private System.Windows.Forms.ToolStripStatusLabel lblws1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private Logic.CustomToolStripStatusLabel lblBaudRate;
        private System.Windows.Forms.ToolStripStatusLabel lblws2;
        private System.Windows.Forms.ToolStripStatusLabel lblSep1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private Logic.CustomToolStripStatusLabel lblDate;
        private System.Windows.Forms.ToolStripStatusLabel lblws3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private Logic.CustomToolStripStatusLabel lblTime;
        private System.Windows.Forms.ToolStripStatusLabel lblws4;
        private System.Windows.Forms.ToolStripStatusLabel lblSep2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        private System.Windows.Forms.ToolStripStatusLabel lblLog;
        private System.Windows.Forms.ToolStripStatusLabel lblws5;
        private System.Windows.Forms.ToolStripStatusLabel lblSep3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel6;
        private Logic.CustomToolStripStatusLabel lblConfiguration;
        private System.Windows.Forms.ToolStripStatusLabel lblSep4;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel7;
        private Logic.CustomToolStripStatusLabel lblSerialNumber;
        private System.Windows.Forms.Timer tmrTimeCounter;
        private System.Windows.Forms.ImageList imlConnectionStatus;
        private System.Windows.Forms.ToolStripButton btnUpdateFirmware;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnCaptureStart;
        private System.Windows.Forms.ToolStripButton btnCaptureStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnSend;
        private System.Windows.Forms.ToolStripButton btnReceive;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton btnCaptureOpen;
        private System.Windows.Forms.ToolStripMenuItem openCaptureToolStripMenuItem;
        private System.ComponentModel.BackgroundWorker bgwXmodemReceive;
        private System.ComponentModel.BackgroundWorker bgwXmodemSend;
        private System.Windows.Forms.Panel pnlTerminal;
        private System.Windows.Forms.ToolStripStatusLabel lblLogFolder;
        private System.Windows.Forms.ToolStripButton btnWakeUp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem wakeupToolStripMenuItem;
        private System.Windows.Forms.PictureBox ptbLogo;
        private System.Windows.Forms.ToolStripButton btnRemote;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.ComponentModel.BackgroundWorker bgwSoftwareUpdate;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripButton btnScripts;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem scriptsToolStripMenuItem;
        private System.Windows.Forms.ToolStripLabel lblCaptureStatus;
        private System.Windows.Forms.ToolStripMenuItem localEchoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gen3TestToolStripMenuItem;
    }
}
