/*
 * Shows a time of day in a read-only header box with a button that opens a borderless drop-down
 * form for setting hours, minutes and seconds with +/- buttons, typed digits or a "use current
 * time" checkbox. A half-second timer rewrites the header from either the live clock or the three
 * fields, and the Value getter reads that header text back. A second timer makes a held +/- button
 * repeat and speed up; each button's Tag array tells the shared handler which field to change and
 * its range. Timers, tags and event handlers are only set up in OnLoad, and the Value setter
 * changes only the fields, so the header catches up on the next tick.
 */
using System;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using System.ComponentModel;

namespace WinUInative
{
    //
    // This control shows the selected time in a read only textbox, with a button
    // that drops down a panel where the hours, minutes and seconds can be set.

    public class TimePicker : Panel
    {
        TableLayout Layout;
        TableRow tbrHeader;
        TableCell tbcHeader;
        TextBox txtHeader;
        Button btnPicker;

        /// <summary>
        /// Used as the first repeat delay of a held +/- button, and halved (250 ms) as the pause
        /// before the picker button is enabled again after closing.
        /// </summary>
        private const int DefaultTimerInterval = 500;

        // Drop down holds the "UI" that allows a user to select the time.
        TimePickerDropDown _DropDown;

        // ie txtHeader value (as displayed in the read only header textbox)
        #region Value Property
        [DefaultValue("2000-01-01 12:00:00")]
        public DateTime? Value
        {
            // The getter parses the header text, not the drop-down fields, and always dates the
            // result today. A header without the three parts (no time set yet) gives null.
            get 
            {
                // Example: a header of "09:05:00" splits into 09, 05 and 00, giving today at
                // 09:05:00. A header of "::" (all three fields empty) splits into nothing under
                // RemoveEmptyEntries, so the getter returns null. Parts that are not numeric throw
                // from Convert.ToInt32.
                var sVal = txtHeader.Text.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (sVal.Length < 3)
                    return null;
                return new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Convert.ToInt32(sVal[0]), Convert.ToInt32(sVal[1]), Convert.ToInt32(sVal[2]));
            }
            // A non-null value is required because value.Value is read directly. Only the date's
            // time parts are used, and unchecking the box makes the next tick copy these fields
            // into the header.
            set
            {
                _DropDown.chkUseCurrentTime.Checked = false;
                _DropDown.txtHour.Text = value.Value.Hour.ToString("00");
                _DropDown.txtMinute.Text = value.Value.Minute.ToString("00");
                _DropDown.txtSecond.Text = value.Value.Second.ToString("00");
            }
        }
        #endregion

        #region Events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // This is a System.Timers.Timer subclass, so Elapsed runs off the UI thread and the
            // handler marshals its work back with Invoke.
            _tmrTimeTracker = new Timer();
            _tmrTimeTracker.Interval = 500;
            _tmrTimeTracker.Elapsed += new System.Timers.ElapsedEventHandler(_tmrTimeTracker_Elapsed);

            // Seeded before the first call because the handler writes the previous _CurrentTime
            // into the checkbox before refreshing it.
            _CurrentTime = DateTime.Now;
            // Auto set checkbox value and textbox to datetime.Now.
            _tmrTimeTracker_Elapsed(_tmrTimeTracker, null);
            // Enabled only after the direct call, so the header is filled once before the first
            // 500 ms tick.
            _tmrTimeTracker.Enabled = true;

            // Not enabled here; Btn_MouseDown starts it and sets the interval on each press.
            _tmrMultiClick = new Timer();
            _tmrMultiClick.Interval = 1000;
            _tmrMultiClick.Elapsed += new System.Timers.ElapsedEventHandler(_tmrMultiClick_Elapsed);

            // Our numeric up/down buttons need some data...
            _DropDown.btnHourUp.Tag = new object[] { ClickDirection.Up, _DropDown.txtHour, 0, 23, null };
            // _tmrMultiClick_Elapsed reads indices 0 to 3 of these arrays as direction, target
            // textbox, min and max; hours run 0-23, minutes and seconds 0-59.
            _DropDown.btnHourDown.Tag = new object[] { ClickDirection.Down, _DropDown.txtHour, 0, 23, null };
            _DropDown.btnMinuteUp.Tag = new object[] { ClickDirection.Up, _DropDown.txtMinute, 0, 59, _DropDown.txtHour };
            _DropDown.btnMinuteDown.Tag = new object[] { ClickDirection.Down, _DropDown.txtMinute, 0, 59, _DropDown.txtHour };
            _DropDown.btnSecondUp.Tag = new object[] { ClickDirection.Up, _DropDown.txtSecond, 0, 59, _DropDown.txtMinute };
            _DropDown.btnSecondDown.Tag = new object[] { ClickDirection.Down, _DropDown.txtSecond, 0, 59, _DropDown.txtMinute };

            // Txt_TextInput reads these [min, max] pairs to reject typed values out of range.
            _DropDown.txtHour.Tag = new object[] { 0, 23 };
            _DropDown.txtMinute.Tag = new object[] { 0, 59 };
            _DropDown.txtSecond.Tag = new object[] { 0, 59 };

            // Numeric up/down buttons.
            _DropDown.btnHourUp.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);
            _DropDown.btnHourDown.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);
            _DropDown.btnMinuteUp.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);
            _DropDown.btnMinuteDown.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);
            _DropDown.btnSecondUp.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);
            _DropDown.btnSecondDown.MouseDown += new EventHandler<MouseEventArgs>(Btn_MouseDown);

            // MouseUp and MouseLeave both stop the repeat, so dragging off a held button ends it
            // as surely as releasing it.
            _DropDown.btnHourUp.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);
            _DropDown.btnHourDown.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);
            _DropDown.btnMinuteUp.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);
            _DropDown.btnMinuteDown.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);
            _DropDown.btnSecondUp.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);
            _DropDown.btnSecondDown.MouseUp += new EventHandler<MouseEventArgs>(Btn_MouseUp);

            _DropDown.btnHourUp.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);
            _DropDown.btnHourDown.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);
            _DropDown.btnMinuteUp.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);
            _DropDown.btnMinuteDown.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);
            _DropDown.btnSecondUp.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);
            _DropDown.btnSecondDown.MouseLeave += new EventHandler<MouseEventArgs>(Btn_MouseLeave);

            // Text boxes.
            _DropDown.txtHour.TextInput += Txt_TextInput;
            // Typed characters never reach the box directly: the handler cancels them and rebuilds
            // the text itself.
            _DropDown.txtMinute.TextInput += Txt_TextInput;
            _DropDown.txtSecond.TextInput += Txt_TextInput;

            // Every mouse and key event on a field selects its whole text.
            _DropDown.txtHour.MouseUp += Txt_MouseUp;
            _DropDown.txtMinute.MouseUp += Txt_MouseUp;
            _DropDown.txtSecond.MouseUp += Txt_MouseUp;
            
            _DropDown.txtHour.KeyUp += Txt_KeyUp;
            _DropDown.txtMinute.KeyUp += Txt_KeyUp;
            _DropDown.txtSecond.KeyUp += Txt_KeyUp;

            _DropDown.txtHour.KeyDown += Txt_KeyDown;
            _DropDown.txtMinute.KeyDown += Txt_KeyDown;
            _DropDown.txtSecond.KeyDown += Txt_KeyDown;

            _DropDown.txtHour.MouseDown += Txt_MouseDown;
            _DropDown.txtMinute.MouseDown += Txt_MouseDown;
            _DropDown.txtSecond.MouseDown += Txt_MouseDown;

            // When our header textbox is clicked on - close the drop down
            txtHeader.MouseUp += TxtHeader_MouseUp;
            txtHeader.KeyUp += TxtHeader_KeyUp;
            // Focus leaving the drop-down form closes it, the same as clicking or typing in the
            // header.
            _DropDown.LostFocus += _DropDown_LostFocus;
        }
        
        void _DropDown_LostFocus(object sender, EventArgs e)
        {
            this.CloseDropDown();
        }

        void TxtHeader_KeyUp(object sender, KeyEventArgs e)
        {
            this.CloseDropDown();
        }

        void TxtHeader_MouseUp(object sender, MouseEventArgs e)
        {
            this.CloseDropDown();
        }

        void Txt_TextInput(object sender, TextInputEventArgs e)
        {
            // Cancelling first means the default insert never happens; only the edits below change
            // the text.
            e.Cancel = true;
            char[] cNums = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

            var txt = (TextBox)sender;

            // Character code 8 is backspace. Example: "12" becomes "1", which is padded back to
            // "01"; "07" becomes "0", then "00".
            if (e.Text[0] == 8)
            {
                // delete last character if there is some text.
                if (txt.Text.Length > 0)
                {
                    // Any accepted edit unchecks the box so the header follows the fields instead
                    // of the clock.
                    _DropDown.chkUseCurrentTime.Checked = false;

                    txt.Text = txt.Text.Substring(0, txt.Text.Length - 1);
                    if (txt.Text.Length == 1)
                    {
                        txt.Text = "0" + txt.Text;
                    }
                    txt.SelectedText = "";
                }
            }
            else if (cNums.Contains(e.Text[0]))
            {
                //verify new number is in bounds, length is appropriate etc.
                int min = (int)((object[])txt.Tag)[0];
                int max = (int)((object[])txt.Tag)[1];
                // An empty field counts as 0 here and as no prefix in the test value below.
                int curr = string.IsNullOrEmpty(txt.Text) ? 0 : Convert.ToInt32(txt.Text);
                // The new digit is appended to the whole current text. Example for minutes: "05"
                // plus "3" tests 53 and is accepted; "12" plus "3" tests 123, over 59, and is
                // silently dropped.
                int test = Convert.ToInt32(txt.Text + e.Text);

                if (test >= min && test <= max)
                {
                    _DropDown.chkUseCurrentTime.Checked = false;
                    // Example: "00" plus "7" gives test 7 with curr 0, so the text becomes "0" +
                    // "7" = "07"; "01" plus "5" gives test 15 with curr 1, so "15".
                    txt.Text = (curr == 0 ? "0" : string.Empty) + test.ToString();
                    if (txt.Text.Length == 1)
                    {
                        txt.Text = "0" + txt.Text;
                    }
                    txt.SelectedText = "";
                }
            }

        }

        void Txt_MouseDown(object sender, MouseEventArgs e)
        {
            ClearSelection(sender);
        }

        void Txt_MouseUp(object sender, MouseEventArgs e)
        {
            ClearSelection(sender);
        }

        void Txt_KeyDown(object sender, KeyEventArgs e)
        {
            ClearSelection(sender);
        }

        void Txt_KeyUp(object sender, KeyEventArgs e)
        {
            ClearSelection(sender);
        }

        /// <summary>
        /// One handler serves all six buttons, so the pressed button is stored on the timer for
        /// _tmrMultiClick_Elapsed to find its Tag array.
        /// </summary>
        void Btn_MouseDown(object sender, MouseEventArgs e)
        {
            // tag our timer, defaulting interval.
            _tmrMultiClick.Tag = sender;
            _tmrMultiClick.Interval = DefaultTimerInterval;
            _RepeatCount = 0;

            // Go do the stuff immediately
            _tmrMultiClick_Elapsed(_tmrMultiClick, null);

            // Start the timer
            _tmrMultiClick.Enabled = true;
        }

        void Btn_MouseUp(object sender, MouseEventArgs e)
        {
            // Resetting interval and count here means the next press starts slow again.
            _tmrMultiClick.Enabled = false;
            _tmrMultiClick.Interval = DefaultTimerInterval;
            _RepeatCount = 0;
        }

        void Btn_MouseLeave(object sender, MouseEventArgs e)
        {
            _tmrMultiClick.Enabled = false;
            _tmrMultiClick.Interval = DefaultTimerInterval;
            _RepeatCount = 0;
        }

        DateTime _CurrentTime;
        void _tmrTimeTracker_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Invoke runs the update on the UI thread, since Elapsed arrives on a worker thread.
            Application.Instance.Invoke(delegate {
                // The empty catch swallows any failure in the update, so a bad tick just leaves
                // the header as it was.
                try
                {

                    // Update the checkbox setting it to "Update to [time]"
                    _DropDown.chkUseCurrentTime.Text = _CurrentTime.ToString("HH:mm:ss");
                    // The checkbox therefore shows the time taken on the previous tick, at most
                    // about 500 ms old.
                    _CurrentTime = DateTime.Now;
                    // If checkbox checked, set header text
                    if (_DropDown.chkUseCurrentTime.Checked.Value)
                    {
                        // While checked, the header follows the clock and the fields are ignored;
                        // otherwise the fields are joined, e.g. "09", "05", "00" become
                        // "09:05:00".
                        txtHeader.Text = _DropDown.chkUseCurrentTime.Text;
                    }
                    else
                    {
                        // Put numeric textbox content as HH:MM:SS 
                        txtHeader.Text = string.Format("{0}:{1}:{2}", _DropDown.txtHour.Text, _DropDown.txtMinute.Text, _DropDown.txtSecond.Text);
                    }
                }
                catch (Exception )
                { }

            });
        }

        /// <summary>
        /// Steps taken since the current press began; it selects the repeat speed below.
        /// </summary>
        int _RepeatCount;
        Timer _tmrMultiClick;
        
        /// <summary>
        /// Called once directly from Btn_MouseDown and then by each tick; both pass _tmrMultiClick
        /// as sender. Steps wrap: hours 23 going up become 00, and 00 going down becomes 23. An
        /// empty field counts as 0, so Up gives "01". After steps 1 to 3 the next delay is 500 ms,
        /// after steps 4 to 13 it is 250 ms, and from step 14 on it is 100 ms.
        /// </summary>
        void _tmrMultiClick_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Application.Instance.Invoke( delegate {
                // rip the info we need from our tag.
                var timer = (Timer)sender;
                // The button set by Btn_MouseDown; its Tag array supplies direction, field and
                // range.
                var btn = (Control)timer.Tag;
                var dir = (ClickDirection)((object[])btn.Tag)[0];
                var txt = (TextBox)((object[])btn.Tag)[1];
                var min = (int)((object[])btn.Tag)[2];
                var max = (int)((object[])btn.Tag)[3];

                // Going to modify the txt so uncheck - use current time.
                _DropDown.chkUseCurrentTime.Checked = false;

                // Get current value from text
                int val = string.IsNullOrEmpty(txt.Text) ? 0 : Convert.ToInt32(txt.Text);

                // Add or subtract, depending on direction
                val = dir == ClickDirection.Up ? val + 1 : val - 1;

                // Wrap around when rolling above max
                if (val > max)
                {
                    // move to min
                    val = min;
                }

                // handle rolling below min
                if (val < min)
                {
                    val = max;
                }

                // Set the text value
                txt.Text = val.ToString("00");

                // Increment the count
                _RepeatCount++;

                // Drop through but handle when the button is held and should therefore speed up.
                if (_RepeatCount > 13)
                {
                    timer.Interval = 100;
                }
                else if (_RepeatCount > 3)
                {
                    timer.Interval = 250;
                }
                else
                {
                    timer.Interval = DefaultTimerInterval;
                }
           });

        }

        private void BtnPicker_Click(object sender, EventArgs e)
        {
            // The button stays disabled while the drop-down is open, so a click then does nothing.
            if (btnPicker.Enabled)
            {
                ShowDropDown();
            }
        }

        #endregion

        /// <summary>
        /// Fills the fields with the current time, then checks the box so the next tick shows the
        /// live clock in the header.
        /// </summary>
        public void SetToCurrentTime()
        {
            this.Value = DateTime.Now;
            _DropDown.chkUseCurrentTime.Checked = true;
        }

        /// <summary>
        /// The sender must be a TextBox; the whole text is selected.
        /// </summary>
        private void ClearSelection(object txt)
        {
            ((TextBox)txt).SelectAll();
        }

        public void CloseDropDown()
        {
            _DropDown.Visible = false;
            // Raised after hiding; with no subscribers the null-conditional call does nothing.
            Collapsed?.Invoke(this, new EventArgs ());

            // We'll wait a little bit before allowing the btn to be used/enabled again or it may just pop straight back out again.
            ControlHelper.RunCodeWithDelay(DefaultTimerInterval / 2, () =>
            {
                btnPicker.Enabled = true;
            });
        }

        /// <summary>
        /// Places the form 2 pixels below the header's bottom edge and disables the picker button,
        /// which only CloseDropDown enables again.
        /// </summary>
        public void ShowDropDown()
        {
            var loc = txtHeader.PointToScreen(txtHeader.Location);
            _DropDown.Location = new Point((int)loc.X, (int)loc.Y + txtHeader.Height + 2); // +2 just puts a bit of space between the base control and the drop down.
            _DropDown.Show();
            _DropDown.BringToFront();
            btnPicker.Enabled = false;
        }

        #region Properties and Vars
        /// <summary>
        /// A public delegate field rather than an event; CloseDropDown raises it each time the
        /// drop-down is closed.
        /// </summary>
        public EventHandler<EventArgs> Collapsed;
        private Timer _tmrTimeTracker;
        #endregion

        /// <summary>
        /// Adds a Tag so the multi-click timer can carry the button being held.
        /// </summary>
        internal class Timer : System.Timers.Timer
        {
            public Object Tag { get; set; }
        }
        /// <summary>
        /// Stored at index 0 of each +/- button's Tag array to choose adding or subtracting one.
        /// </summary>
        private enum ClickDirection
        {
            Up,
            Down
        }

        #region UI
        /// <summary>
        /// Builds only the header row of text box and picker button; the drop-down form is created
        /// here but shown only through ShowDropDown.
        /// </summary>
        public TimePicker()
        {
            Layout = new TableLayout();
            tbrHeader = new TableRow();
            tbcHeader = new TableCell();
            txtHeader = new TextBox();
            btnPicker = new Button();
            _DropDown = new TimePickerDropDown();

            btnPicker.Width = 22;
            // Loads the button image from an embedded resource by its manifest name.
            btnPicker.Image = Bitmap.FromResource("WinUInative.Resources.Time_16.png");

            btnPicker.Click += BtnPicker_Click;

            // Read-only because the header is only ever written by the time tracker tick.
            txtHeader.ReadOnly = true;
            tbcHeader.Control = new TableLayout()
            {
                Rows = {
                    new TableRow {
                        Cells = { new TableCell { Control = txtHeader},new TableCell {Control = btnPicker} }
                    }
                }
            };
            tbrHeader.Cells.Add(tbcHeader);
            Layout.Rows.Add(tbrHeader);
            this.Content = Layout;
        }
        #endregion

        #region Drop Down UI
        /// <summary>
        /// A borderless, fixed-size form; its controls are internal so the outer class can wire
        /// their events and tags.
        /// </summary>
        private class TimePickerDropDown : Form
        {
            TableLayout Layout;
            TableRow tbrDropdown;
            TableCell tbcDropdown;

            internal Button btnHourUp { get; set; }
            internal Button btnHourDown { get; set; }
            internal TextBox txtHour { get; set; }

            internal Button btnMinuteUp { get; set; }
            internal Button btnMinuteDown { get; set; }
            internal TextBox txtMinute { get; set; }

            internal Button btnSecondUp { get; set; }
            internal Button btnSecondDown { get; set; }
            internal TextBox txtSecond { get; set; }

            internal CheckBox chkUseCurrentTime { get; set; }

            public TimePickerDropDown()
            {
                Layout = new TableLayout();
                tbrDropdown = new TableRow();
                tbcDropdown = new TableCell();

                btnHourUp = new Button();
                btnHourDown = new Button();
                txtHour = new TextBox();

                btnMinuteUp = new Button();
                btnMinuteDown = new Button();
                txtMinute = new TextBox();

                btnSecondUp = new Button();
                btnSecondDown = new Button();
                txtSecond = new TextBox();

                chkUseCurrentTime = new CheckBox();

                // Shared width and font size for every button and field, keeping the three columns
                // the same size.
                var wd = 36;
                var ft = 12f;

                btnHourUp.Text = "+";
                btnHourUp.Font = new Font(btnHourUp.Font.Family, ft);
                btnHourUp.Width = wd;

                btnMinuteUp.Text = "+";
                btnMinuteUp.Font = new Font(btnMinuteUp.Font.Family, ft);
                btnMinuteUp.Width = wd;

                btnSecondUp.Text = "+";
                btnSecondUp.Font = new Font(btnSecondUp.Font.Family, ft);
                btnSecondUp.Width = wd;

                btnHourDown.Text = "-";
                btnHourDown.Font = new Font(btnHourDown.Font.Family, ft);
                btnHourDown.Width = wd;

                btnMinuteDown.Text = "-";
                btnMinuteDown.Font = new Font(btnMinuteDown.Font.Family, ft );
                btnMinuteDown.Width = wd;

                btnSecondDown.Text = "-";
                btnSecondDown.Font = new Font(btnSecondDown.Font.Family, ft );
                btnSecondDown.Width = wd;

                txtHour.Width = wd;
                txtHour.Font = new Font(txtHour.Font.Family, ft);
                txtHour.TextAlignment = TextAlignment.Center;

                txtMinute.Width = wd;
                txtMinute.Font = new Font(txtMinute.Font.Family, ft);
                txtMinute.TextAlignment = TextAlignment.Center;

                txtSecond.Width = wd;
                txtSecond.Font = new Font(txtSecond.Font.Family, ft );
                txtSecond.TextAlignment = TextAlignment.Center;

                chkUseCurrentTime.Font = new Font(chkUseCurrentTime.Font.Family, ft);
                // Placeholder text; the first tracker tick replaces it with the current time.
                chkUseCurrentTime.Text = "12:00:00";

                this.ShowInTaskbar = false;
                this.Title = string.Empty;
                this.Maximizable = false;
                this.Minimizable = false;
                this.MovableByWindowBackground = false;
                this.Resizable = false;
                // Together these settings give a bare popup with no title bar, taskbar entry,
                // resizing or dragging.
                this.WindowStyle = WindowStyle.None;

                // Three rows of seven cells: + buttons on top, fields with ":" labels between them
                // in the middle, - buttons below. The empty Panels fill the label columns in the
                // button rows so each button lines up with its field.
                var tblNums = new TableLayout()
                {
                    Spacing = new Size(3, 0),
                    Rows = {
                        new TableRow { Cells = {null, new TableCell {Control = btnHourUp },  new TableCell {Control =  new Panel() } ,
                                                        new TableCell {Control = btnMinuteUp },  new TableCell {Control =  new Panel() } ,
                                                        new TableCell {Control = btnSecondUp }, null }},
                        new TableRow { Cells = {null, new TableCell {Control = txtHour},
                                                        new TableCell {Control = new Label { Text = ":", VerticalAlignment = VerticalAlignment.Center, Font = new Font(chkUseCurrentTime.Font.Family, ft ) } },
                                                        new TableCell {Control = txtMinute },
                                                        new TableCell {Control = new Label { Text = ":", VerticalAlignment = VerticalAlignment.Center, Font = new Font(chkUseCurrentTime.Font.Family, ft ) } },
                                                        new TableCell {Control = txtSecond }, null }},
                        new TableRow { Cells = {null, new TableCell {Control = btnHourDown },  new TableCell {Control =  new Panel() } ,
                                                        new TableCell {Control = btnMinuteDown },  new TableCell {Control =  new Panel() } ,
                                                        new TableCell {Control = btnSecondDown }, null }}
                    }
                };

                // Stacks the digit grid above the centred checkbox, with 3 pixels between rows.
                tbcDropdown.Control = new TableLayout()
                {
                    Spacing = new Size(0, 3),
                    Rows = {
                       null,
                       new TableRow { Cells = { null, new TableCell {  Control = tblNums }, null } },
                       null,
                       new TableRow { Cells = { null, new TableCell {
                                                                        Control = new TableLayout {
                                                                            Rows = { new TableRow { Cells = { null,  new TableCell {  Control = chkUseCurrentTime }, null } }

                                                                            }
                                                                        }
                                                                  },
                                                      null }},
                       null
                    }
                };

                tbrDropdown.Cells.Add(tbcDropdown);
                this.Layout.Rows.Add(tbrDropdown);
                this.Content = this.Layout;
            }
        }
        #endregion
    }
}
