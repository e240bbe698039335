/*
 * Tests WinUI's dialogs. Each test runs inside StaThread.Run on a thread of its own. Before the
 * blocking ShowForm or ShowDialog call, Answer schedules a WinForms timer on that same thread. The
 * dialog's message loop fires the timer, which finds the dialog among Application.OpenForms and
 * works its controls. AllControls and Click reach controls nested at any depth, so a test names a
 * button only by its caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WinUI;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// WinUI's dialogs as frmMain and frmScript read them. Each dialog is answered by finding the
    /// open form and working its controls, on a UI thread of the test's own.
    /// </summary>
    [Collection("WinForms")]
    public class DialogTests
    {
        private static T RunSta<T>(Func<T> _Show)
        {
            return StaThread.Run(_Show, 60, "The dialog was not answered");
        }

        private static IEnumerable<Control> AllControls(Control _Parent)
        {
            // Depth-first, each parent comes before its children. A button inside a panel inside
            // the form is therefore found as well.
            return _Parent.Controls.Cast<Control>().SelectMany(_C => new[] { _C }.Concat(AllControls(_C)));
        }

        private static void Click(Form _Form, string _Text)
        {
            // Single throws when no button or more than one button has this caption. A renamed or
            // duplicated caption then fails the test instead of clicking the wrong button.
            AllControls(_Form).OfType<Button>().Single(_B => _B.Text == _Text).PerformClick();
        }

        /// <summary>
        /// Answers the next visible form of type T, on the UI thread.
        /// </summary>
        private static void Answer<T>(Action<T> _Action) where T : Form
        {
            // The timer ticks only while the thread pumps messages, which the modal dialog's own
            // loop does. So Answer must be called before the blocking ShowForm, and it keeps
            // ticking every 100 ms until the dialog appears.
            System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer() { Interval = 100 };
            _Timer.Tick += (_s, _e) =>
            {
                // Visible is required because a form can already be listed in OpenForms before it
                // is shown.
                T _Dialog = Application.OpenForms.OfType<T>().FirstOrDefault(_F => _F.Visible);
                if (_Dialog == null) return;
                // The timer is disposed before _Action runs. The action therefore runs once, even
                // if it pumps messages itself, for example by closing the dialog.
                _Timer.Dispose();
                _Action(_Dialog);
            };
            _Timer.Start();
        }

        /// <summary>
        /// Three speeds, with 57600 preselected. Multiple and DropDown pick between a single
        /// choice, several choices and a drop-down.
        /// </summary>
        private static frmChoices.Options Speeds(bool _Multiple, bool _DropDown)
        {
            return new frmChoices.Options()
            {
                Title = "Upload Speed", Header = "Select the baud rate for the firmware update.", Multiple = _Multiple, DropDown = _DropDown,
                ChoiceItems = new List<frmChoices.Options.Items>() { new frmChoices.Options.Items() { Value = 9600, Description = "9600" }, new frmChoices.Options.Items() { Value = 57600, Description = "57600", Selected = true }, new frmChoices.Options.Items() { Value = 115200, Description = "115200" } }
            };
        }

        [Fact]
        public void Choices_DropDown_ReturnsThePreselectedValue()
        {
            List<object> _Result = RunSta(() => { Answer<frmChoices>(_D => Click(_D, "OK")); return frmChoices.ShowForm(Speeds(false, true), true, 248); });
            // OK is clicked without a change, so the drop-down gives the preselected 57600 as the
            // only value.
            Assert.Equal(new object[] { 57600 }, _Result);
        }

        [Theory]
        [InlineData(false, new[] { 115200 })]
        [InlineData(true, new[] { 57600, 115200 })]
        public void Choices_ReturnsTheCheckedValues(bool _Multiple, int[] _Expected)
        {
            List<object> _Result = RunSta(() =>
            {
                Answer<frmChoices>(_D =>
                {
                    // The test expects a RadioButton when one choice is allowed and a CheckBox
                    // when several are. For one choice, checking 115200 replaces the preselected
                    // 57600, giving [115200]. For several, both stay checked, giving [57600,
                    // 115200].
                    ButtonBase _Last = AllControls(_D).OfType<ButtonBase>().Single(_C => _C.Text == "115200");
                    if (_Last is RadioButton) ((RadioButton)_Last).Checked = true; else ((CheckBox)_Last).Checked = true;
                    Click(_D, "OK");
                });
                return frmChoices.ShowForm(Speeds(_Multiple, false), true, 248);
            });
            Assert.Equal(_Expected.Cast<object>(), _Result);
        }

        [Fact]
        public void Choices_Cancel_ReturnsNull()
        {
            // Cancel gives null, not an empty list.
            Assert.Null(RunSta(() => { Answer<frmChoices>(_D => Click(_D, "Cancel")); return frmChoices.ShowForm(Speeds(false, false), false, 248); }));
        }

        [Theory]
        [InlineData("OK", "secret")]
        [InlineData("Cancel", "")]
        public void Password_ReturnsThePrefilledPassword_EmptyOnCancel(string _Button, string _Expected)
        {
            // OK gives the prefilled "secret". Cancel gives an empty string, not the prefill.
            Assert.Equal(_Expected, RunSta(() => { Answer<frmPassword>(_D => Click(_D, _Button)); return frmPassword.ShowForm("Admin password", "Firmware Update", "secret"); }));
        }

        [Fact]
        public void DateTime_PasteAndClose_PastesThePickedDateAndTime()
        {
            DateTime? _Pasted = RunSta<DateTime?>(() =>
            {
                DateTime? _Value = null;
                frmDateTime.DateTimePasted += (_s, _e) => _Value = _e.Value;
                // ShowForm must return without waiting for the form to close, since the next lines
                // find the form and work it on this same thread.
                frmDateTime.ShowForm(new Form());
                frmDateTime _D = Application.OpenForms.OfType<frmDateTime>().Single();
                DateTimePicker[] _Pickers = AllControls(_D).OfType<DateTimePicker>().ToArray();
                // The first picker supplies the date and the second the time. 2024-02-29 with
                // 23:58:59 gives the expected result, and the second picker's date (2001-01-01)
                // and the first picker's time (01:02:03) are dropped.
                _Pickers[0].Value = new DateTime(2024, 2, 29, 1, 2, 3);
                _Pickers[1].Value = new DateTime(2001, 1, 1, 23, 58, 59);
                Click(_D, "Paste and Close");
                // HasInstance is false after the click, so Paste and Close closed the form itself.
                Assert.False(frmDateTime.HasInstance);
                return _Value;
            });
            Assert.Equal(new DateTime(2024, 2, 29, 23, 58, 59), _Pasted);
        }

        [Fact]
        public void Async_Cancel_RaisesCancelOnce()
        {
            int _Raised = RunSta(() =>
            {
                int _Count = 0;
                frmAsync _Async = new frmAsync("Firmware update", string.Empty, true);
                _Async.Cancel += (_s, _e) => _Count++;
                // The second Click finds the button only if its caption changed to "Canceling...".
                // A count of 1 shows that clicking it again raises no second Cancel. The dialog is
                // then closed by hand so ShowDialog returns.
                Answer<frmAsync>(_D => { Click(_D, "Cancel"); Click(_D, "Canceling..."); _D.Close(); });
                _Async.ShowDialog();
                return _Count;
            });
            Assert.Equal(1, _Raised);
        }
    }
}
