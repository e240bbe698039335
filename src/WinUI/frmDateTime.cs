/*
 * Lets the user pick a date and a time and delivers their combination through the static
 * DateTimePasted event instead of a return value. ShowForm keeps at most one window alive through
 * the static _SingleInstance field, and callers subscribe before calling it. Closing the window by
 * any route clears both the field and every subscription. Paste raises the event and leaves the
 * window open, Paste and Close raises it and then closes, and Cancel only closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// Single-instance, non-modal form, as WinUInative's frmDateTime. Pasting raises the static
    /// DateTimePasted event rather than returning a value.
    /// </summary>
    public class frmDateTime : Form
    {
        #region Event Claims

        /// <summary>
        /// Set to null whenever the form closes, so subscriptions last only for one opening of the
        /// form.
        /// </summary>
        public static event EventHandler<DateTimeEventArgs> DateTimePasted;

        #endregion Event Claims

        #region Construction and Destruction Code

        private static frmDateTime _SingleInstance;

        #region Public Resources

        /// <summary>
        /// Callers subscribe only while this is false: an open window already has its handler, and
        /// a second subscription would deliver every paste twice.
        /// </summary>
        public static bool HasInstance
        {
            get
            {
                return _SingleInstance != null;
            }
        }

        /// <summary>
        /// Creates the window centred on the parent, or brings the open one to the front, where it
        /// keeps its place.
        /// </summary>
        public static void ShowForm(Form _Parent)
        {
            // A window that is already open is reused as it is, so its position and picked values
            // stay unchanged.
            if (_SingleInstance == null)
            {
                _SingleInstance = new frmDateTime();
                // StartPosition is Manual, so this Location is used. For example, a parent at X =
                // 100 and 800 wide with this form 300 wide gives X = 100 + (800 - 300) / 2 = 350;
                // Y is worked out the same way from the heights.
                _SingleInstance.Location = new Point(_Parent.Location.X + (_Parent.Width - _SingleInstance.Width) / 2, _Parent.Location.Y + (_Parent.Height - _SingleInstance.Height) / 2);
            }
            _SingleInstance.Show();
            _SingleInstance.BringToFront();
        }

        #endregion Public Resources

        public frmDateTime()
        {
            InitializeComponent();

            Load += frmDateTime_Load;
            FormClosing += frmDateTime_FormClosing;
            btnCancel.Click += btnCancel_Click;
            btnPasteAndClose.Click += btnPasteAndClose_Click;
            btnPaste.Click += btnPaste_Click;
        }

        #endregion Construction and Destruction Code

        #region Event Handling

        private void frmDateTime_Load(object sender, EventArgs e)
        {
            // Load runs on the first Show of each new instance, so both pickers start at the
            // current time every time the window is freshly created.
            dtpDate.Value = tmpTime.Value = DateTime.Now;
            // The focused button answers Enter, so Enter pastes and closes.
            ActiveControl = btnPasteAndClose;
        }

        /// <summary>
        /// Clears the static state, so the next ShowForm creates a fresh window with no
        /// subscribers.
        /// </summary>
        private void frmDateTime_FormClosing(object sender, FormClosingEventArgs e)
        {
            DateTimePasted = null;
            _SingleInstance = null;
        }

        private void btnPaste_Click(object sender, EventArgs e)
        {
            PasteDate(false);
        }

        private void btnPasteAndClose_Click(object sender, EventArgs e)
        {
            PasteDate(true);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void PasteDate(bool CloseAfterPaste)
        {
            // Joins the date part of dtpDate with the time part of tmpTime. Milliseconds are
            // dropped and Kind is Unspecified.
            DateTime DateTimeValue = new DateTime(dtpDate.Value.Year, dtpDate.Value.Month, dtpDate.Value.Day, tmpTime.Value.Hour, tmpTime.Value.Minute, tmpTime.Value.Second);
            // With no subscriber the null-conditional call does nothing, and Paste then has no
            // effect.
            DateTimePasted?.Invoke(this, new DateTimeEventArgs { Value = DateTimeValue });
            if (CloseAfterPaste)
            {
                // Raised before closing because closing sets DateTimePasted to null.
                Close();
            }
        }

        #endregion Event Handling

        #region Layout

        private DateTimePicker dtpDate;
        private DateTimePicker tmpTime;
        private Label lblDate;
        private Label lblTime;
        private Button btnPaste;
        private Button btnCancel;
        private Button btnPasteAndClose;

        private void InitializeComponent()
        {
            this.dtpDate = new DateTimePicker();
            this.tmpTime = new DateTimePicker();
            this.lblDate = new Label();
            this.lblTime = new Label();
            this.btnPaste = new Button();
            this.btnCancel = new Button();
            this.btnPasteAndClose = new Button();
            this.SuspendLayout();
            //
            // lblDate
            //
            this.lblDate.AutoSize = true;
            this.lblDate.Location = new Point(10, 10);
            this.lblDate.Text = "Date:";
            //
            // lblTime
            //
            this.lblTime.AutoSize = true;
            this.lblTime.Location = new Point(148, 10);
            this.lblTime.Text = "Time:";
            //
            // dtpDate
            //
            this.dtpDate.Format = DateTimePickerFormat.Short;
            this.dtpDate.Location = new Point(10, 26);
            this.dtpDate.Size = new Size(132, 20);
            //
            // tmpTime
            //
            this.tmpTime.Format = DateTimePickerFormat.Time;
            this.tmpTime.Location = new Point(148, 26);
            this.tmpTime.ShowUpDown = true;
            this.tmpTime.Size = new Size(132, 20);
            //
            // btnPaste
            //
            this.btnPaste.Location = new Point(22, 60);
            this.btnPaste.Size = new Size(60, 23);
            this.btnPaste.Text = "Paste";
            this.btnPaste.UseVisualStyleBackColor = true;
            //
            // btnPasteAndClose
            //
            this.btnPasteAndClose.Location = new Point(88, 60);
            this.btnPasteAndClose.Size = new Size(112, 23);
            this.btnPasteAndClose.Text = "Paste and Close";
            this.btnPasteAndClose.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Location = new Point(206, 60);
            this.btnCancel.Size = new Size(62, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // frmDateTime
            //
            this.ClientSize = new Size(290, 93);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.dtpDate);
            this.Controls.Add(this.tmpTime);
            this.Controls.Add(this.btnPaste);
            this.Controls.Add(this.btnPasteAndClose);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Paste Date/Time";
            this.ResumeLayout(false);
        }

        #endregion Layout

        public class DateTimeEventArgs : EventArgs
        {
            public DateTime Value { get; set; }
        }
    }
}
