/*
 * An Eto.Forms panel that shows a date as read-only text next to a button, which opens a
 * borderless calendar window just below the text box. When a date is picked in the calendar, it is
 * written back through Value, which formats the text as "MMM dd yyyy" and keeps the calendar in
 * step; reading Value parses that same text. The popup closes when it loses focus or when the user
 * clicks or types in the text box; closing raises Collapsed and re-enables the button 250 ms
 * later. Only the button click is wired in the constructor, so closing and date syncing work only
 * after OnLoad has run.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Eto.Drawing;
using Eto.Forms;

namespace WinUInative
{
    internal class DatePicker : Panel
    {
        #region " Constructors "

        public DatePicker()
        {
            _DropDown = new DatePickerDropDown();

            Layout = new TableLayout();

            tbrHeader = new TableRow();

            tbcHeader = new TableCell();

            txtHeader = new TextBox();
            btnPicker = new Button();

            btnPicker.Width = 22;
            btnPicker.Image = Bitmap.FromResource("WinUInative.Resources.Date_16.png");
            btnPicker.Click += BtnPicker_Click;

            txtHeader.ReadOnly = true;

            // A nested one-row layout puts the text box and the 22-pixel button side by side in
            // the single header cell.
            tbcHeader.Control = new TableLayout() { Rows = { new TableRow() { Cells = { new TableCell() { Control = txtHeader }, new TableCell() { Control = btnPicker } } } } };

            tbrHeader.Cells.Add(tbcHeader);

            Layout.Rows.Add(tbrHeader);
            Content = Layout;
        }
        #endregion

        #region " Properties "
        [DefaultValue("2000-01-01 12:00:00")]
        public DateTime? Value
        {
            get
            {
                DateTime? result = null;

                var dte = DateTime.MinValue;

                // The provider is null, so the current culture's month names are used. Text that
                // is empty or does not match yields null. The format has no time part, so "Jan 05
                // 2024" comes back as midnight on 5 January 2024.
                var succeed = DateTime.TryParseExact(txtHeader.Text, "MMM dd yyyy", null, DateTimeStyles.None, out dte);

                if (succeed)
                {
                    result = dte;
                }

                return result;
            }
            set
            {
                // A null value leaves both the text and the calendar selection as they were.
                if (value.HasValue)
                {
                    txtHeader.Text = value.Value.ToString("MMM dd yyyy");

                    _DropDown.cldDate.SelectedDate = (DateTime)value;
                }
            }
        }
        #endregion

        #region " Methods "

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _CurrentDate = DateTime.Now;

            _DropDown.LostFocus += _DropDown_LostFocus;

            txtHeader.MouseUp += TxtHeader_MouseUp;
            txtHeader.KeyUp += TxtHeader_KeyUp;

            _DropDown.cldDate.SelectedDateChanged += CldDate_SelectedDateChanged;
            _DropDown.cldDate.SelectedRangeChanged += CldDate_SelectedRangeChanged;
        }
        #endregion

        #region " Event Handlers "
        private void BtnPicker_Click(object sender, EventArgs e)
        {
            if (btnPicker.Enabled)
            {
                ShowDropDown();
            }
        }
        private void CldDate_SelectedDateChanged(object sender, EventArgs e)
        {
            // The round trip through Value drops the time of day, because only the month, day and
            // year reach the text.
            Value = _DropDown.cldDate.SelectedDate;
        }
        private void CldDate_SelectedRangeChanged(object sender, EventArgs e)
        {

        }
        private void _DropDown_LostFocus(object sender, EventArgs e)
        {
            CloseDropDown();
        }
        private void TxtHeader_KeyUp(object sender, KeyEventArgs e)
        {
            CloseDropDown();
        }
        private void TxtHeader_MouseUp(object sender, MouseEventArgs e)
        {
            CloseDropDown();
        }
        #endregion

        #region " Public Methods "
        public void CloseDropDown()
        {
            _DropDown.Visible = false;
            Collapsed?.Invoke(this, new EventArgs());
            // The button stays disabled briefly, so a click on it that takes focus from the popup
            // does not find it enabled and reopen the popup at once.
            ControlHelper.RunCodeWithDelay(250, () => { btnPicker.Enabled = true; });
        }

        /// <summary>
        /// The button is disabled while the popup is open, and BtnPicker_Click checks Enabled, so
        /// the popup cannot be opened twice.
        /// </summary>
        public void ShowDropDown()
        {
            var loc = txtHeader.PointToScreen(txtHeader.Location);

            // The popup's top edge sits 2 pixels below the text box's bottom, with coordinates
            // truncated to whole pixels.
            _DropDown.Location = new Point((int)loc.X, (int)loc.Y + txtHeader.Height + 2);
            _DropDown.Show();
            _DropDown.BringToFront();
            btnPicker.Enabled = false;
        }
        #endregion

        #region " Local Classes "
        /// <summary>
        /// This window has no border, taskbar entry or resize and has no title. It hosts only the
        /// calendar that the outer panel reads and writes.
        /// </summary>
        private class DatePickerDropDown : Form
        {
            #region " Constructors "
            public DatePickerDropDown()
            {
                Layout = new TableLayout();

                tbrDropdown = new TableRow();

                tbcDropdown = new TableCell();

                cldDate = new Eto.Forms.Calendar();

                ShowInTaskbar = false;
                Title = string.Empty;
                Maximizable = false;
                Minimizable = false;
                MovableByWindowBackground = false;
                Resizable = false;
                WindowStyle = WindowStyle.None;

                // The null cells on either side act as expanding spacers, which keep the calendar
                // centered horizontally and vertically in the window.
                var tblCalendar = new TableLayout() { Spacing = new Size(3, 0), Rows = { new TableRow() { Cells = { null, new TableCell() { Control = cldDate }, null } } } };
                tbcDropdown.Control = new TableLayout() { Spacing = new Size(0, 3), Rows = { null, new TableRow() { Cells = { null, new TableCell() { Control = tblCalendar }, null } }, null } };

                tbrDropdown.Cells.Add(tbcDropdown);

                Layout.Rows.Add(tbrDropdown);
                Content = Layout;
            }
            #endregion

            #region " Properties "

            internal Eto.Forms.Calendar cldDate { get; set; }

            #endregion

            #region " Variables "
            private TableLayout Layout;

            private TableRow tbrDropdown;

            private TableCell tbcDropdown;
            #endregion
        }
        #endregion

        #region " Events "
        /// <summary>
        /// This is a public delegate field, not an event. CloseDropDown invokes it on every call,
        /// even when the popup was already hidden.
        /// </summary>
        public EventHandler<EventArgs> Collapsed;
        #endregion

        #region " Variables "
        private TableLayout Layout;

        private TableRow tbrHeader;

        private TableCell tbcHeader;

        private TextBox txtHeader;
        private Button btnPicker;

        private DatePickerDropDown _DropDown;

        private DateTime _CurrentDate;
        #endregion
    }
}
