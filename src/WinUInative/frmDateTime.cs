/*
 * A single non-modal window that picks a date and a time and hands the combined value to
 * subscribers of the static DateTimePasted event. ShowForm creates the window on first use and
 * places it near the parent's centre. Later calls only show the window again and bring it forward.
 * Paste raises the event and keeps the window open, while Paste and Close raises it and then
 * closes. Every path that closes the window clears the instance and all event subscriptions, so
 * subscriptions do not carry over to a later window.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.ComponentModel;

namespace WinUInative
{
    public class frmDateTime : Form
    {
        #region Event Claims

        public static event EventHandler<DateTimeEventArgs> DateTimePasted;

        #endregion Event Claims

        #region Construction and Destruction Code

        private static frmDateTime _SingleInstance;

        #region Public Resources

        public static bool HasInstance
        {
            get
            {
                return _SingleInstance != null;
            }
        }

        public static void ShowForm(Form _Parent)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new frmDateTime();
                // Fixed offsets are taken from the parent's centre. For example, a parent at
                // (100,100) sized 800×600 puts the window at (353,327).
                _SingleInstance.Location = new Point(_Parent.Location.X + _Parent.Width / 2 - 147, _Parent.Location.Y + _Parent.Height / 2 - 73);
            }
            _SingleInstance.Show();
            _SingleInstance.BringToFront();
        }

        #endregion Public Resources

        public frmDateTime()
        {
            InitializeComponent();
            Icon = Eto.Drawing.Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            Title = "Paste Date/Time";
            // Do not show button on Taskbar
            ShowInTaskbar = false;

            // Disable Maximize and Minimize buttons
            // Eto.Forms does not provide this capability, but, left code in place for when it does.
            Maximizable = false;
            Minimizable = false;
            Resizable = false;

            Load += FrmDateTime_Load;
            Closing += FrmDateTime_Closing;
            btnCancel.Click += BtnCancel_Click;
            btnPasteAndClose.Click += BtnPasteAndClose_Click;
            btnPaste.Click += BtnPaste_Click;
            dtpDate.Collapsed += DateTime_Collapsed;
            tmpTime.Collapsed += DateTime_Collapsed;
        }

        #endregion Construction and Destruction Code

        #region Event Handling

        private void DateTime_Collapsed(object sender, EventArgs e)
        {
            // For some reason the form drops out of focus from the main form, so, this takes care of it.
            BringToFront();
            this.Focus();
        }

        private void Frm_LostFocus(object sender, EventArgs e)
        {
            tmpTime.CloseDropDown();
        }

        private void FrmDateTime_Load(object sender, EventArgs e)
        {
            // Each load resets both pickers to the current date and time.
            dtpDate.Value = DateTime.Now;
            tmpTime.SetToCurrentTime();
            btnPasteAndClose.Focus();
        }

        private void FrmDateTime_Closing(object sender, CancelEventArgs e)
        {
            tmpTime.CloseDropDown();
            dtpDate.CloseDropDown();
            // Clearing the static event here drops every subscriber whenever the window closes by
            // any path.
            DateTimePasted = null;
            _SingleInstance = null;
        }

        private void BtnPaste_Click(object sender, EventArgs e)
        {
            PasteDate(false);
        }

        private void BtnPasteAndClose_Click(object sender, EventArgs e)
        {
            PasteDate(true);
        }

        /// <summary>
        /// Cancel raises no event. Closing also runs FrmDateTime_Closing, which clears the same
        /// state.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DateTimePasted = null;
            _SingleInstance.Close();
            _SingleInstance = null;
        }

        private void PasteDate(bool CloseAfterPaste)
        {
            // The day comes from the date picker and the hour, minute and second from the time
            // picker. Fractions of a second are dropped, so a time of 14:07:33.9 gives 14:07:33.
            DateTime DateTimeValue = new DateTime(dtpDate.Value.Value.Year, dtpDate.Value.Value.Month, dtpDate.Value.Value.Day, tmpTime.Value.Value.Hour, tmpTime.Value.Value.Minute, tmpTime.Value.Value.Second);
            // Subscribers receive the window instance as sender.
            DateTimePasted?.Invoke(_SingleInstance, new DateTimeEventArgs { Value = DateTimeValue });
            if (CloseAfterPaste)
            {
                _SingleInstance.Close();
                _SingleInstance = null;
            }
        }

        #endregion Event Handling

        #region Layout

        private DatePicker dtpDate;
        private TimePicker tmpTime;
        private Button btnPaste;
        private Button btnCancel;
        private Button btnPasteAndClose;

        // NOTE: The following procedure is required by the Eto native component designer
        // It can be modified using the native component designer.
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            dtpDate = new DatePicker();
            tmpTime = new TimePicker();
            btnPaste = new Button();
            btnCancel = new Button();
            btnPasteAndClose = new Button();


            //'btnPaste
            btnPaste.Text = "Paste";
            btnPaste.Width = 60;
            //'btnPasteAndClose
            btnPasteAndClose.Text = "Paste and Close";
            btnPasteAndClose.Width = 112;
            //'btnCancel
            btnCancel.Text = "Cancel";
            btnCancel.Width = 62;
            Content = new TableLayout
            {
                Spacing = new Size(4, 4),
                Rows =
            {
                new TableRow(
                    new TableCell(
                        new TableLayout
                        {
                            Spacing = new Size(6, 1),
                            Rows =
                            {
                                new TableRow(
                                    new TableCell(new Label { Text = "Date:" }),
                                    new TableCell(new Label { Text = "Time:" })
                                ),
                                new TableRow(
                                    new TableCell(dtpDate),
                                    new TableCell(tmpTime)
                                )
                            }
                        }
                    )
                ),
                new TableRow(
                    new TableCell(new Panel { Height = 6 })),
                new TableRow(
                    new TableCell(
                        new TableLayout
                        {
                            Rows =
                            {
                                new TableRow(
                                    null,
                                    new TableCell(btnPaste),
                                    new TableCell(new Panel { Width = 6 }),
                                    new TableCell(btnPasteAndClose),
                                    new TableCell(new Panel { Width = 6 }),
                                    new TableCell(btnCancel),
                                    null
                                )
                            }
                        }
                    )
                ),
                null
            }
        };
            Padding = 10;
        }

        #endregion Layout

        public class DateTimeEventArgs : EventArgs
        {
            public DateTime Value { get; set; }
        }
    }
}
