namespace WinUI
{
    partial class frmScript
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

        private void InitializeComponent()
        {
            this.ltvExpected = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.ltvReceived = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.txtSend = new System.Windows.Forms.TextBox();
            this.ltvInstructions = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.bgwInstruction = new System.ComponentModel.BackgroundWorker();
            this.tlp = new System.Windows.Forms.TableLayoutPanel();
            this.pnlExpected = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.pnlReceived = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ofdScript = new System.Windows.Forms.OpenFileDialog();
            this.pgbScript = new System.Windows.Forms.ProgressBar();
            this.label5 = new System.Windows.Forms.Label();
            this.lblTotalTime = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblRemainingTime = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.sfdExport = new System.Windows.Forms.SaveFileDialog();
            this.tstScript = new Logic.CustomToolStrip();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnPause = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopyExpected = new System.Windows.Forms.ToolStripButton();
            this.btnCopyActual = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.lblFilePercent = new System.Windows.Forms.Label();
            this.tlp.SuspendLayout();
            this.pnlExpected.SuspendLayout();
            this.pnlReceived.SuspendLayout();
            this.tstScript.SuspendLayout();
            this.SuspendLayout();
            // 
            // ltvExpected
            // 
            this.ltvExpected.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltvExpected.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.ltvExpected.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ltvExpected.FullRowSelect = true;
            this.ltvExpected.HideSelection = false;
            this.ltvExpected.Location = new System.Drawing.Point(3, 16);
            this.ltvExpected.MultiSelect = false;
            this.ltvExpected.Name = "ltvExpected";
            this.ltvExpected.Size = new System.Drawing.Size(357, 352);
            this.ltvExpected.TabIndex = 1;
            this.ltvExpected.UseCompatibleStateImageBehavior = false;
            this.ltvExpected.View = System.Windows.Forms.View.Details;
            this.ltvExpected.Resize += new System.EventHandler(this.ltv_Resize);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Line";
            this.columnHeader1.Width = 40;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Text";
            this.columnHeader2.Width = 300;
            // 
            // ltvReceived
            // 
            this.ltvReceived.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ltvReceived.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.ltvReceived.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ltvReceived.FullRowSelect = true;
            this.ltvReceived.HideSelection = false;
            this.ltvReceived.Location = new System.Drawing.Point(3, 16);
            this.ltvReceived.MultiSelect = false;
            this.ltvReceived.Name = "ltvReceived";
            this.ltvReceived.Size = new System.Drawing.Size(357, 352);
            this.ltvReceived.TabIndex = 1;
            this.ltvReceived.UseCompatibleStateImageBehavior = false;
            this.ltvReceived.View = System.Windows.Forms.View.Details;
            this.ltvReceived.Resize += new System.EventHandler(this.ltv_Resize);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Line";
            this.columnHeader3.Width = 40;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Text";
            this.columnHeader4.Width = 300;
            // 
            // txtSend
            // 
            this.txtSend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSend.BackColor = System.Drawing.SystemColors.Window;
            this.txtSend.Location = new System.Drawing.Point(130, 41);
            this.txtSend.Name = "txtSend";
            this.txtSend.ReadOnly = true;
            this.txtSend.Size = new System.Drawing.Size(726, 20);
            this.txtSend.TabIndex = 2;
            // 
            // ltvInstructions
            // 
            this.ltvInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.ltvInstructions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5});
            this.ltvInstructions.HideSelection = false;
            this.ltvInstructions.Location = new System.Drawing.Point(12, 41);
            this.ltvInstructions.MultiSelect = false;
            this.ltvInstructions.Name = "ltvInstructions";
            this.ltvInstructions.Size = new System.Drawing.Size(106, 271);
            this.ltvInstructions.TabIndex = 3;
            this.ltvInstructions.UseCompatibleStateImageBehavior = false;
            this.ltvInstructions.View = System.Windows.Forms.View.Details;
            this.ltvInstructions.SelectedIndexChanged += new System.EventHandler(this.ltvInstructions_SelectedIndexChanged);
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Instructions";
            this.columnHeader5.Width = 70;
            // 
            // bgwInstruction
            // 
            this.bgwInstruction.WorkerReportsProgress = true;
            this.bgwInstruction.WorkerSupportsCancellation = true;
            this.bgwInstruction.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwInstruction_DoWork);
            this.bgwInstruction.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwInstruction_ProgressChanged);
            this.bgwInstruction.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwInstruction_RunWorkerCompleted);
            // 
            // tlp
            // 
            this.tlp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tlp.ColumnCount = 2;
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.Controls.Add(this.pnlExpected, 0, 0);
            this.tlp.Controls.Add(this.pnlReceived, 1, 0);
            this.tlp.Location = new System.Drawing.Point(124, 67);
            this.tlp.Name = "tlp";
            this.tlp.RowCount = 1;
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.Size = new System.Drawing.Size(738, 377);
            this.tlp.TabIndex = 5;
            // 
            // pnlExpected
            // 
            this.pnlExpected.Controls.Add(this.label3);
            this.pnlExpected.Controls.Add(this.ltvExpected);
            this.pnlExpected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlExpected.Location = new System.Drawing.Point(3, 3);
            this.pnlExpected.Name = "pnlExpected";
            this.pnlExpected.Size = new System.Drawing.Size(363, 371);
            this.pnlExpected.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Expected result:";
            // 
            // pnlReceived
            // 
            this.pnlReceived.Controls.Add(this.ltvReceived);
            this.pnlReceived.Controls.Add(this.label4);
            this.pnlReceived.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlReceived.Location = new System.Drawing.Point(372, 3);
            this.pnlReceived.Name = "pnlReceived";
            this.pnlReceived.Size = new System.Drawing.Size(363, 371);
            this.pnlReceived.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(68, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Actual result:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(127, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Data to send:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Script:";
            // 
            // ofdScript
            // 
            this.ofdScript.FileName = "openFileDialog1";
            this.ofdScript.Filter = "Scripts|*.txt";
            // 
            // pgbScript
            // 
            this.pgbScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pgbScript.Location = new System.Drawing.Point(12, 414);
            this.pgbScript.Name = "pgbScript";
            this.pgbScript.Size = new System.Drawing.Size(106, 23);
            this.pgbScript.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 315);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Total time:";
            // 
            // lblTotalTime
            // 
            this.lblTotalTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTotalTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblTotalTime.Location = new System.Drawing.Point(12, 330);
            this.lblTotalTime.Name = "lblTotalTime";
            this.lblTotalTime.Size = new System.Drawing.Size(106, 23);
            this.lblTotalTime.TabIndex = 10;
            this.lblTotalTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 357);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(82, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "Remaining time:";
            // 
            // lblRemainingTime
            // 
            this.lblRemainingTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblRemainingTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblRemainingTime.Location = new System.Drawing.Point(12, 372);
            this.lblRemainingTime.Name = "lblRemainingTime";
            this.lblRemainingTime.Size = new System.Drawing.Size(106, 23);
            this.lblRemainingTime.TabIndex = 10;
            this.lblRemainingTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 399);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(51, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "Progress:";
            // 
            // sfdExport
            // 
            this.sfdExport.Filter = "Script|*.txt";
            // 
            // tstScript
            // 
            this.tstScript.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tstScript.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLoad,
            this.toolStripSeparator1,
            this.btnRun,
            this.btnPause,
            this.btnStop,
            this.toolStripSeparator2,
            this.btnExport,
            this.toolStripSeparator3,
            this.btnCopyExpected,
            this.btnCopyActual,
            this.toolStripSeparator4});
            this.tstScript.Location = new System.Drawing.Point(0, 0);
            this.tstScript.Name = "tstScript";
            this.tstScript.Size = new System.Drawing.Size(868, 25);
            this.tstScript.TabIndex = 4;
            // 
            // btnLoad
            // 
            this.btnLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLoad.Image = global::WinUI.Properties.Resources.OpenScript_16;
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(23, 22);
            this.btnLoad.Text = "Load Script";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnRun
            // 
            this.btnRun.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRun.Enabled = false;
            this.btnRun.Image = global::WinUI.Properties.Resources.Play_16;
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(23, 22);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnPause
            // 
            this.btnPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPause.Enabled = false;
            this.btnPause.Image = global::WinUI.Properties.Resources.Pause_16;
            this.btnPause.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(23, 22);
            this.btnPause.Text = "Pause";
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnStop
            // 
            this.btnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStop.Enabled = false;
            this.btnStop.Image = global::WinUI.Properties.Resources.Stop_16;
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(23, 22);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnExport
            // 
            this.btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExport.Enabled = false;
            this.btnExport.Image = global::WinUI.Properties.Resources.Save_16;
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(23, 22);
            this.btnExport.Text = "Export";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnCopyExpected
            // 
            this.btnCopyExpected.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopyExpected.Image = global::WinUI.Properties.Resources.CopyExpected_16;
            this.btnCopyExpected.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopyExpected.Name = "btnCopyExpected";
            this.btnCopyExpected.Size = new System.Drawing.Size(23, 22);
            this.btnCopyExpected.Text = "Copy Expected";
            this.btnCopyExpected.Click += new System.EventHandler(this.btnCopyExpected_Click);
            // 
            // btnCopyActual
            // 
            this.btnCopyActual.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopyActual.Image = global::WinUI.Properties.Resources.CopyActual_16;
            this.btnCopyActual.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopyActual.Name = "btnCopyActual";
            this.btnCopyActual.Size = new System.Drawing.Size(23, 22);
            this.btnCopyActual.Text = "Copy Actual";
            this.btnCopyActual.Click += new System.EventHandler(this.btnCopyActual_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // lblFilePercent
            // 
            this.lblFilePercent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblFilePercent.Location = new System.Drawing.Point(60, 399);
            this.lblFilePercent.Name = "lblFilePercent";
            this.lblFilePercent.Size = new System.Drawing.Size(58, 13);
            this.lblFilePercent.TabIndex = 12;
            // 
            // frmScript
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 447);
            this.Controls.Add(this.lblFilePercent);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lblRemainingTime);
            this.Controls.Add(this.lblTotalTime);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.pgbScript);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tlp);
            this.Controls.Add(this.tstScript);
            this.Controls.Add(this.ltvInstructions);
            this.Controls.Add(this.txtSend);
            this.Name = "frmScript";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TorsaNex Scripts";
            this.Load += new System.EventHandler(this.frmScript_Load);
            this.tlp.ResumeLayout(false);
            this.pnlExpected.ResumeLayout(false);
            this.pnlExpected.PerformLayout();
            this.pnlReceived.ResumeLayout(false);
            this.pnlReceived.PerformLayout();
            this.tstScript.ResumeLayout(false);
            this.tstScript.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView ltvExpected;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ListView ltvReceived;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.TextBox txtSend;
        private System.Windows.Forms.ListView ltvInstructions;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private Logic.CustomToolStrip tstScript;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.ComponentModel.BackgroundWorker bgwInstruction;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnPause;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.TableLayoutPanel tlp;
        private System.Windows.Forms.Panel pnlExpected;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel pnlReceived;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripButton btnExport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.OpenFileDialog ofdScript;
        private System.Windows.Forms.ProgressBar pgbScript;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblTotalTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblRemainingTime;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ToolStripButton btnCopyExpected;
        private System.Windows.Forms.ToolStripButton btnCopyActual;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.SaveFileDialog sfdExport;
        private System.Windows.Forms.Label lblFilePercent;
    }
}
