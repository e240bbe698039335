/*
 * Builds the window's controls first, then lets the caller drive it through AutoProgress,
 * Progress, Description and AllowCancel. Every property but AutoProgress reads and writes a
 * control directly and keeps no copy of its own. A cancel request reaches the caller only through
 * the Cancel event, raised from the button's click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// Borderless, fixed-size progress window, laid out as WinUInative's frmAsync: caption,
    /// description, a bar from 0 to 100 (a marquee while AutoProgress is true) and Cancel.
    /// </summary>
    public class frmAsync : Form
    {
        public frmAsync(string Title, string Description = "", bool AllowCancel = false)
        {
            // Must run before the property assignments below, because their setters use the
            // controls it creates.
            InitializeComponent();
            btnCancel.Click += btnCancel_Click;
            // Title goes to both the window text and the bold caption, replacing the caption's
            // "Loading ..." placeholder.
            this.Text = lblCaption.Text = Title;
            this.Description = Description;
            this.AllowCancel = AllowCancel;
        }

        #region Public Properties

        private bool _AutoProgress = true;

        /// <summary>
        /// Starts true with a still bar, so Progress writes are ignored until AutoProgress is set
        /// to false.
        /// </summary>
        public bool AutoProgress
        {
            get
            {
                return _AutoProgress;
            }

            set
            {
                _AutoProgress = value;
                // Switching back to Continuous shows whatever Value the bar last held, since the
                // marquee never changes Value.
                pgbProgress.Style = _AutoProgress ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            }
        }

        public bool AllowCancel
        {
            get
            {
                return btnCancel.Enabled;
            }

            set
            {
                // After a click the handler disables the button, so AllowCancel then reads false.
                btnCancel.Enabled = value;
            }
        }

        /// <summary>
        /// Ignored while AutoProgress is true. Otherwise the value is clamped to 0..100.
        /// </summary>
        public int Progress
        {
            get
            {
                return pgbProgress.Value;
            }

            set
            {
                if (!_AutoProgress)
                {
                    // For example, 150 becomes 100 and -5 becomes 0, because ProgressBar.Value
                    // throws for values outside Minimum..Maximum.
                    pgbProgress.Value = Math.Max(pgbProgress.Minimum, Math.Min(pgbProgress.Maximum, value));
                }
            }
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }

            set
            {
                lblDescription.Text = value;
            }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> Cancel;

        /// <summary>
        /// The button is disabled before Cancel is raised, so a second click cannot raise it again.
        /// The window stays open; closing it is left to Cancel subscribers.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            btnCancel.Enabled = false;
            btnCancel.Text = "Canceling...";
            Cancel?.Invoke(this, e);
        }

        #endregion

        #region Layout

        private Panel pnlFrame;
        private Label lblCaption;
        private Label lblDescription;
        private ProgressBar pgbProgress;
        private Button btnCancel;

        /// <summary>
        /// pnlFrame fills the client area with a single-line border, which gives the borderless
        /// form its only visible edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlFrame = new Panel();
            this.lblCaption = new Label();
            this.lblDescription = new Label();
            this.pgbProgress = new ProgressBar();
            this.btnCancel = new Button();
            this.pnlFrame.SuspendLayout();
            this.SuspendLayout();
            //
            // lblCaption
            //
            this.lblCaption.Font = new Font(this.Font, FontStyle.Bold);
            this.lblCaption.Location = new Point(4, 12);
            this.lblCaption.Size = new Size(310, 16);
            this.lblCaption.Text = "Loading ...";
            this.lblCaption.TextAlign = ContentAlignment.MiddleCenter;
            //
            // lblDescription
            //
            this.lblDescription.Location = new Point(4, 32);
            this.lblDescription.Size = new Size(310, 16);
            this.lblDescription.TextAlign = ContentAlignment.MiddleCenter;
            //
            // pgbProgress
            //
            this.pgbProgress.Location = new Point(89, 54);
            this.pgbProgress.Maximum = 100;
            this.pgbProgress.Minimum = 0;
            this.pgbProgress.Size = new Size(140, 20);
            this.pgbProgress.Style = ProgressBarStyle.Continuous;
            this.pgbProgress.MarqueeAnimationSpeed = 30;
            //
            // btnCancel
            //
            this.btnCancel.Location = new Point(114, 80);
            this.btnCancel.Size = new Size(90, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // pnlFrame
            //
            this.pnlFrame.BorderStyle = BorderStyle.FixedSingle;
            this.pnlFrame.Dock = DockStyle.Fill;
            this.pnlFrame.Controls.Add(this.lblCaption);
            this.pnlFrame.Controls.Add(this.lblDescription);
            this.pnlFrame.Controls.Add(this.pgbProgress);
            this.pnlFrame.Controls.Add(this.btnCancel);
            //
            // frmAsync
            //
            this.ClientSize = new Size(320, 114);
            this.ControlBox = false;
            this.Controls.Add(this.pnlFrame);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.pnlFrame.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
