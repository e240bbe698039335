/*
 * Builds a modal picker from an Options object and returns the Value of each chosen item. ShowForm
 * creates the dialog, sets its width and which button gets first focus, then shows it. On Load the
 * choice controls are generated from ChoiceItems and the form is resized to fit them. On OK,
 * btnOK_Click reads the picks back into _Selections, and ShowForm returns that list. The width has
 * to be set before the dialog is shown, because Load measures everything against ClientSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WinUI
{
    /// <summary>
    /// Modal picker built from Options, as WinUInative's frmChoices. It shows radio buttons for a
    /// single choice, check boxes when Multiple is set, or a drop-down list when DropDown is set.
    /// DropDown takes precedence over Multiple.
    /// </summary>
    public class frmChoices : Form
    {
        #region Construction

        /// <summary>
        /// Read twice: Load builds the controls from it, and OK uses ChoiceItems to turn a
        /// drop-down index back into a Value.
        /// </summary>
        private Options _Choices;
        /// <summary>
        /// Filled only by btnOK_Click, so it stays empty unless OK is clicked; ShowForm returns it
        /// only on OK.
        /// </summary>
        private List<object> _Selections;
        /// <summary>
        /// Set by ShowForm after construction but before ShowDialog, so it is already in place when
        /// Load reads it.
        /// </summary>
        private bool _DefaultOk;

        private frmChoices(Options _Choices)
        {
            InitializeComponent();

            Load += frmChoices_Load;
            btnCancel.Click += btnCancel_Click;
            btnOK.Click += btnOK_Click;

            this._Choices = _Choices;
            _Selections = new List<object>();
        }

        /// <summary>
        /// Returns the Value of each chosen item on OK, and null on Cancel or any other close. With
        /// check boxes and nothing ticked, the list is empty.
        /// </summary>
        public static List<object> ShowForm(Options _Choices, bool _DefaultOk = false, int _Width = 248)
        {
            frmChoices _Dialog = new frmChoices(_Choices);
            // Must come before ShowDialog: Load takes the inner width from ClientSize.Width, so
            // labels, choices and buttons are all sized from this value.
            _Dialog.Width = _Width;
            _Dialog._DefaultOk = _DefaultOk;

            if (_Dialog.ShowDialog() == DialogResult.OK)
            {
                return _Dialog._Selections;
            }
            else
            {
                return null;
            }
        }

        #endregion Construction

        #region Event Handling

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!_Choices.DropDown)
            {
                // Selections keep ChoiceItems order.
                foreach (Control _Control in pnlChoices.Controls)
                {
                    // In this mode the panel holds only the controls Load added, so anything that
                    // is not a CheckBox is a RadioButton.
                    if (_Control is CheckBox ? ((CheckBox)_Control).Checked : ((RadioButton)_Control).Checked)
                    {
                        _Selections.Add(_Control.Tag);
                    }
                }
            }
            else
            {
                // Load added the descriptions to the combo in ChoiceItems order, so SelectedIndex
                // is also the position in ChoiceItems.
                _Selections.Add(_Choices.ChoiceItems[((ComboBox)pnlChoices.Controls[0]).SelectedIndex].Value);
            }
            // Setting DialogResult on a modal form closes it and makes ShowDialog in ShowForm
            // return OK.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Builds the choice controls and stacks header, choices and buttons to fit the width.
        /// </summary>
        private void frmChoices_Load(object sender, EventArgs e)
        {
            Text = _Choices.Title;
            lblDescription.Text = _Choices.Header;

            int _Inner = ClientSize.Width - 20;
            // Measuring with width _Inner, zero height and WordBreak gives the wrapped height, so
            // a long header grows by whole lines instead of being clipped.
            lblDescription.Size = new Size(_Inner, TextRenderer.MeasureText(_Choices.Header, lblDescription.Font, new Size(_Inner, 0), TextFormatFlags.WordBreak).Height);

            if (!_Choices.DropDown)
            {
                // Rows are 20 high at a 21 pitch, leaving a 1-pixel gap; for example, the third
                // item (i = 2) sits at y = 42.
                for (int i = 0; i <= _Choices.ChoiceItems.Count - 1; i++)
                {
                    // Radio buttons on one panel form one group.
                    ButtonBase _Choice;
                    if (_Choices.Multiple)
                    {
                        _Choice = new CheckBox() { Checked = _Choices.ChoiceItems[i].Selected };
                    }
                    else
                    {
                        _Choice = new RadioButton() { Checked = _Choices.ChoiceItems[i].Selected };
                    }
                    _Choice.Text = _Choices.ChoiceItems[i].Description;
                    // Tag carries the item's Value, so OK can collect results straight from the
                    // controls without looking them up again.
                    _Choice.Tag = _Choices.ChoiceItems[i].Value;
                    _Choice.Location = new Point(0, i * 21);
                    _Choice.Size = new Size(_Inner, 20);
                    pnlChoices.Controls.Add(_Choice);
                }
            }
            else
            {
                // DropDownList allows no typed text, so a selection is always one of the listed
                // descriptions.
                ComboBox _ComboBox = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = _Inner };
                foreach (Options.Items ChoiceItem in _Choices.ChoiceItems)
                {
                    _ComboBox.Items.Add(ChoiceItem.Description);
                    if (ChoiceItem.Selected)
                    {
                        // When several items are marked Selected, the last one is kept.
                        _ComboBox.SelectedIndex = _ComboBox.Items.Count - 1;
                    }
                }
                pnlChoices.Controls.Add(_ComboBox);
            }

            pnlChoices.Location = new Point(10, lblDescription.Bottom + 4);
            // The panel is exactly as tall as its lowest control; with three check boxes the last
            // one is at 42 and its bottom is 62.
            pnlChoices.Size = new Size(_Inner, pnlChoices.Controls[pnlChoices.Controls.Count - 1].Bottom);
            // 166 is the two 75-wide buttons plus the 16 gap between them, so the pair is centred;
            // with a client width of 232, OK goes to x = 33 and Cancel to 33 + 75 + 16 = 124.
            btnOK.Location = new Point((ClientSize.Width - 166) / 2, pnlChoices.Bottom + 8);
            btnCancel.Location = new Point(btnOK.Right + 16, btnOK.Top);
            // The height is recomputed last, once everything above the buttons is placed, leaving
            // a 10-pixel bottom margin.
            ClientSize = new Size(ClientSize.Width, btnOK.Bottom + 10);

            // This only sets initial focus. Enter still triggers OK, because OK is the
            // AcceptButton.
            ActiveControl = _DefaultOk ? btnOK : btnCancel;
        }

        #endregion Event Handling

        #region Layout

        private Button btnCancel;
        private Button btnOK;
        private Label lblDescription;
        private Panel pnlChoices;

        private void InitializeComponent()
        {
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.lblDescription = new Label();
            this.pnlChoices = new Panel();
            this.SuspendLayout();
            //
            // lblDescription
            //
            this.lblDescription.Location = new Point(10, 10);
            //
            // btnOK
            //
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // frmChoices
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.pnlChoices);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        #endregion Layout

        /// <summary>
        /// ChoiceItems must not be null or, in drop-down mode, empty.
        /// </summary>
        public class Options
        {
            public string Title { get; set; }
            public string Header { get; set; }
            public bool Multiple { get; set; }
            public bool DropDown { get; set; }
            public List<Items> ChoiceItems { get; set; }
            public class Items
            {
                public object Value { get; set; }
                public string Description { get; set; }
                public bool Selected { get; set; }
            }
        }
    }
}
