/*
 * A modal dialog that lets the user pick from a list of Options items and returns the Value of
 * each picked item. ShowForm builds the dialog, fills it through frmChoices_Load and shows it.
 * Items appear as check boxes when Multiple is set, as one radio group otherwise, or as a single
 * combo box when DropDown is set; DropDown takes precedence over Multiple. On OK the Values of the
 * checked or chosen items are gathered into _Selections and returned. Any result other than OK
 * returns null.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace WinUInative
{
    public class frmChoices : Dialog<DialogResult>
    {
        #region Construction

        private Options _Choices;
        private List<object> _Selections;
        private bool _DefaultOk;

        /// <summary>
        /// The constructor is private, so dialogs come only from ShowForm. The parameter shadows
        /// the field, which is why the assignment below uses this.
        /// </summary>
        private frmChoices(Options _Choices)
        {
            InitializeComponent();
            // Do not show button on Taskbar
            ShowInTaskbar = false;

            // Disable Maximize and Minimize buttons
            // Eto.Forms does not provide this capability, but, left code in place for when it does.
            Maximizable = false;
            Minimizable = false;
            Resizable = false;

            Icon = Eto.Drawing.Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");

            btnCancel.Click += btnCancel_Click;
            btnOK.Click += btnOK_Click;

            this._Choices = _Choices;
            _Selections = new List<object>();
        }

        public static List<object> ShowForm(Control _Parent, Options _Choices, bool _DefaultOk = false, int _Width = 248)
        {
            frmChoices _Dialog = new frmChoices(_Choices);
            _Dialog.Width = _Width;
            _Dialog._DefaultOk = _DefaultOk;
            // Load is never subscribed, so the fill runs here by hand. It must come after
            // _DefaultOk is set, because it uses that flag to choose the focused button.
            _Dialog.frmChoices_Load(_Dialog, null);
            // ShowModal blocks until a button handler sets Result and closes the dialog.
            if (_Dialog.ShowModal(_Parent) == DialogResult.Ok)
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
                // In this mode the panel holds only check boxes or radio buttons, and both are
                // read through the reflected Checked property. Values are collected in display
                // order. With nothing checked, OK still closes and returns an empty list.
                foreach (Control _Control in pnlChoices.Controls)
                {
                    if ((bool)_Control.GetType().GetProperty("Checked").GetValue(_Control))
                    {
                        _Selections.Add(_Control.Tag);
                    }
                }
            }
            else
            {
                // In drop-down mode the combo box is the only control in the panel.
                ComboBox _Control = (ComboBox)pnlChoices.Controls.First();
                // Items are matched on Key, which is Value.ToString(). When two values give the
                // same string, the first wins. With no item chosen, OK does nothing.
                ListItem _Chosen = (ListItem)_Control.Items.FirstOrDefault(_F => _F.Key == _Control.SelectedKey);
                if (_Chosen == null)
                    return;
                _Selections.Add(_Chosen.Tag);
            }
            Result = DialogResult.Ok;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            this.Close();
        }

        private void frmChoices_Load(object sender, EventArgs e)
        {
            Title = _Choices.Title;
            lblDescription.Text = _Choices.Header;
            if (!_Choices.DropDown)
            {
                RadioButton _Primary = null;
                // Radio buttons form one group by passing the first button as the controller. With
                // three items, the first gets null, and the second and third both get the first.
                for (int i = 0; i <= _Choices.ChoiceItems.Count - 1; i++)
                {
                    if (_Choices.Multiple)
                    {
                        CheckBox _CheckBox = new CheckBox();
                        _CheckBox.Text = _Choices.ChoiceItems[i].Description;
                        _CheckBox.Tag = _Choices.ChoiceItems[i].Value;
                        _CheckBox.GetType().GetProperty("Checked").SetValue(_CheckBox, _Choices.ChoiceItems[i].Selected);
                        pnlChoices.Items.Add(_CheckBox);
                    }
                    else
                    {
                        RadioButton _RadioButton = new RadioButton(_Primary);
                        if (i == 0)
                        {
                            _Primary = _RadioButton;
                        }

                        _RadioButton.Text = _Choices.ChoiceItems[i].Description;
                        _RadioButton.Tag = _Choices.ChoiceItems[i].Value;
                        _RadioButton.GetType().GetProperty("Checked").SetValue(_RadioButton, _Choices.ChoiceItems[i].Selected);
                        pnlChoices.Items.Add(_RadioButton);
                    }
                }
            }
            else
            {
                ComboBox _ComboBox = new ComboBox();
                object sel = null;
                foreach (Options.Items ChoiceItem in _Choices.ChoiceItems)
                {
                    _ComboBox.Items.Add(new ListItem { Key = ChoiceItem.Value.ToString(), Text = ChoiceItem.Description, Tag = ChoiceItem.Value });
                    if (ChoiceItem.Selected)
                    {
                        // If several items are marked Selected, the last one becomes the combo
                        // box's selection.
                        sel = _ComboBox.Items[_ComboBox.Items.Count - 1];
                    }
                }
                if (sel != null)
                {
                    _ComboBox.SelectedKey = ((ListItem)sel).Key;
                }
                pnlChoices.Items.Add(_ComboBox);
            }
            // The focus choice decides which button an Enter press reaches first.
            if (_DefaultOk)
            {
                btnOK.Focus();
            }
            else
            {
                btnCancel.Focus();
            }
        }
        #endregion Event Handling

        #region Controles

        #endregion Controles

        #region Layout

        private Button btnCancel;
        private Button btnOK;
        private Label lblDescription;
        private StackLayout pnlChoices;

        // NOTE: The following procedure is required by the Eto native component designer
        // It can be modified using the native component designer.
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            btnCancel = new Button();
            btnOK = new Button();
            lblDescription = new Label();
            pnlChoices = new StackLayout();



            //'btnCancel
            btnCancel.Text = "Cancel";
            //'btnOK
            btnOK.Text = "OK";
            //'pnlChoices
            pnlChoices.Orientation = Orientation.Vertical;
            pnlChoices.Spacing = 1;
            // Set OK button to default (used by Eto)
            DefaultButton = btnOK;
            AbortButton = btnCancel;
            Padding = 10;
            Content = new TableLayout
            {
                Spacing = new Size(4, 4),
                Rows =
            {
                new TableRow(
                  TableLayout.AutoSized(lblDescription)),
                new TableRow(
                  TableLayout.AutoSized(pnlChoices)),
                new TableRow(
                    new TableCell(
                        new TableLayout
                        {
                            Rows =
                            {
                                new TableRow(
                                    null,
                                    new TableCell(btnOK),
                                    new TableCell(new Label { Text = "   " }),
                                    new TableCell(btnCancel),
                                    null
                                )
                            }
                        }
                    )
                )
            }
        };
        }

        #endregion Layout
        /// <summary>
        /// ChoiceItems must be set before ShowForm, because frmChoices_Load iterates it directly.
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
