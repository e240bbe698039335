//===============================================================================
// Name: frmTerminalControlSettings
// Description: Settings dialog of the terminal: COM port, terminal look, general options
//===============================================================================

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Logic
{
    /// <summary>
    /// The dialog edits the Settings object handed to ShowForm in place: every control change runs
    /// SetParameters, which copies the controls into _CurrentSettings. The nested classes are the
    /// tree that TerminalControl writes to and reads from its settings file with XmlSerializer, so
    /// each keeps a public parameterless constructor and public read/write properties.
    /// </summary>
    public class frmTerminalControlSettings : Form
    {
        #region Enums

        /// <summary>
        /// ShowForm copies Type into its snapshot unchanged, and TerminalControl's Settings
        /// property always passes Both; no code in this dialog branches on it.
        /// </summary>
        public enum OptionsType
        {
            Both,
            ComPortOnly
        }

        /// <summary>
        /// ShowForm maps the closing DialogResult to these values: Save gives OK and so Commit,
        /// Cancel or Esc gives Cancel, the Exit button gives Abort and so Exit.
        /// </summary>
        public enum ResultTypes
        {
            Commit,
            IgnoreSpeedChange,
            Cancel,
            Exit
        }

        #endregion

        #region Classes

        /// <summary>
        /// Font and colours are kept in plain members so that XmlSerializer can write them; the
        /// Font and Color properties are rebuilt from them and are not serialized.
        /// </summary>
        [Serializable]
        public class VisualSettings
        {
            /// <summary>
            /// A new Font is built on every read from the flat members. Each read therefore returns
            /// a fresh object that the caller holds.
            /// </summary>
            internal Font Font
            {
                get
                {
                    FontStyle _FontStyle = FontStyle.Regular;
                    // Zero is FontStyle.Regular, so each flag adds its style only when set; with
                    // both flags set the result is Bold | Italic.
                    _FontStyle |= FontBold ? FontStyle.Bold : 0;
                    _FontStyle |= FontItalic ? FontStyle.Italic : 0;

                    return new Font(FontName, FontSize, _FontStyle);
                }
            }

            internal Color BackColor
            {
                // Parses the #RRGGBB text written by ColorToHex or SetParameters back into a
                // Color.
                get { return ColorTranslator.FromHtml(BackColorRGB); }
            }

            internal Color TextColor
            {
                get { return ColorTranslator.FromHtml(TextColorRGB); }
            }

            public string FontName { get; set; }
            public float FontSize { get; set; }
            public bool FontBold { get; set; }
            public bool FontItalic { get; set; }
            public string BackColorRGB { get; set; }
            public string TextColorRGB { get; set; }
            public bool WordWrap { get; set; }

            public VisualSettings() { }

            /// <summary>
            /// Flattens a Font and two colours into the plain members. ShowForm uses it to snapshot
            /// the incoming look, and TerminalControl uses it to capture its current font and
            /// colours.
            /// </summary>
            public VisualSettings(Font Font, Color BackColor, Color TextColor, bool WordWrap)
            {
                this.BackColorRGB = ColorToHex(BackColor);
                this.TextColorRGB = ColorToHex(TextColor);
                this.FontName = Font.Name;
                this.FontSize = Font.Size;
                this.FontBold = Font.Bold;
                this.FontItalic = Font.Italic;
                this.WordWrap = WordWrap;
            }

            /// <summary>
            /// Writes the colour as #RRGGBB, also for named and system colours.
            /// </summary>
            private static string ColorToHex(Color _Color)
            {
                // ToHtml alone would write a name for a known colour, such as "Red" for Color.Red.
                // Rebuilding the colour from its ARGB value drops the name, so Color.Red becomes
                // "#FF0000". ToHtml also drops the alpha part.
                return ColorTranslator.ToHtml(Color.FromArgb(_Color.ToArgb()));
            }
        }

        [Serializable]
        public class ComSettings
        {
            /// <summary>
            /// Typed into cboPortName or picked from the list; an empty box leaves the previous
            /// name in place.
            /// </summary>
            public string PortName { get; set; }
            /// <summary>
            /// TerminalControl casts this number to SerialCommunication.BaudRates, so it holds the
            /// number itself, such as 9600.
            /// </summary>
            public int BaudRate { get; set; }
            /// <summary>
            /// Holds a Parity enum name such as "None", which TerminalControl parses back without
            /// regard to case.
            /// </summary>
            public string Parity { get; set; }
            public int DataBits { get; set; }
            public int StopBits { get; set; }
            /// <summary>
            /// Holds one of _FlowControlKeys; SetParameters writes it and Load maps it back to a
            /// list position.
            /// </summary>
            public string FlowControl { get; set; }
            public bool LFCR { get; set; }
            public bool LocalEcho { get; set; }

            public ComSettings() { }

            public ComSettings(string PortName, int BaudRate, string Parity, int DataBits, int StopBits, string FlowControl, bool LFCR, bool LocalEcho)
            {
                this.PortName = PortName;
                this.BaudRate = BaudRate;
                this.Parity = Parity;
                this.DataBits = DataBits;
                this.StopBits = StopBits;
                this.FlowControl = FlowControl;
                this.LFCR = LFCR;
                this.LocalEcho = LocalEcho;
            }
        }

        [Serializable]
        public class GeneralSettings
        {
            /// <summary>
            /// Besides its checkbox, ShowForm reads this to decide whether the first dialog of the
            /// run offers Exit.
            /// </summary>
            public bool ShowOnStartup { get; set; }
            /// <summary>
            /// When this is true, the line settings are fixed at 9600 baud, 8 data bits, no parity,
            /// 1 stop bit and no flow control.
            /// </summary>
            public bool UseRentaTorSettings { get; set; }
            public bool ShowCaptureFolderTypeWarning { get; set; }
            public bool CheckForUpdatesOnStartup { get; set; }

            public GeneralSettings() { }

            public GeneralSettings(bool ShowOnStartup, bool UseRentaTorSettings, bool ShowCaptureFolderTypeWarning, bool CheckForUpdatesOnStartup)
            {
                this.ShowOnStartup = ShowOnStartup;
                this.UseRentaTorSettings = UseRentaTorSettings;
                this.ShowCaptureFolderTypeWarning = ShowCaptureFolderTypeWarning;
                this.CheckForUpdatesOnStartup = CheckForUpdatesOnStartup;
            }
        }

        [Serializable]
        public class FormSettings
        {
            /// <summary>
            /// TerminalControl stores the restore bounds here when the main form is minimised or
            /// maximised. RestoreFormSettings falls back to a centred window when either coordinate
            /// or size part is zero.
            /// </summary>
            public Point Location { get; set; }
            public Size Size { get; set; }
            public bool Maximized { get; set; }
            public bool LargeToolbar { get; set; }

            public FormSettings() { }

            public FormSettings(Point Location, Size Size, bool Maximized, bool LargeToolbar)
            {
                this.Location = Location;
                this.Size = Size;
                this.Maximized = Maximized;
                this.LargeToolbar = LargeToolbar;
            }
        }

        /// <summary>
        /// The root of the settings file. ShowForm returns either this same instance as edited, or
        /// a copy of it taken before the dialog opened.
        /// </summary>
        public class Settings
        {
            public VisualSettings Visual { get; set; }
            public ComSettings Com { get; set; }
            public GeneralSettings General { get; set; }
            public FormSettings Form { get; set; }
            public OptionsType Type { get; set; }

            public Settings() { }

            public Settings(VisualSettings Visual, ComSettings Com, GeneralSettings General, FormSettings Form, OptionsType Type)
            {
                this.Visual = Visual;
                this.Com = Com;
                this.General = General;
                this.Form = Form;
                this.Type = Type;
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Set once the first dialog of the run has been shown. The main form opens the dialog on
        /// start (when "Show settings on startup" is set, or after install) before anything else
        /// can, so the first dialog that comes with ShowOnStartup set is the startup one: it
        /// offers Exit.
        /// </summary>
        private static bool _FirstShown = false;

        /// <summary>
        /// Keys stored in ComSettings.FlowControl, in the order of the cboFlowControl items.
        /// </summary>
        private static readonly string[] _FlowControlKeys = new string[] { "None", "HW", "SW" };

        /// <summary>
        /// The caller's own Settings instance, not a copy. SetParameters writes into it while the
        /// dialog is open, so the caller's object changes even when the user cancels.
        /// </summary>
        private Settings _CurrentSettings;

        private GroupBox grpCom;
        private GroupBox grpTerminal;
        private GroupBox grpGeneral;
        private CheckBox chkRentaTorSettings;
        private ComboBox cboPortName;
        private ComboBox cboBaudRate;
        private ComboBox cboParity;
        private ComboBox cboDataBits;
        private ComboBox cboStopBits;
        private ComboBox cboFlowControl;
        private Button btnBackColor;
        private TextBox txtBackColor;
        private Button btnTextColor;
        private TextBox txtTextColor;
        private ComboBox cboFont;
        private CheckBox chkMonospace;
        private CheckBox chkWrap;
        private ComboBox cboFontSize;
        private ComboBox cboFontStyle;
        private TextBox txtPreview;
        private CheckBox chkShowSettingsOnStartup;
        private CheckBox chkShowWarnings;
        private CheckBox chkCheckForUpdatesOnStartup;
        private CheckBox chkLargeToolbar;
        private Button btnSave;
        private Button btnCancel;
        private Button btnExit;

        #endregion

        /// <summary>
        /// Private constructor; the dialog is only opened through ShowForm. The combobox item lists
        /// are filled here, before Load, so that Load can select the stored values.
        /// </summary>
        private frmTerminalControlSettings(Settings _Settings, bool _IsStartup)
        {
            // Creates every control; all later steps use them.
            InitializeComponent();

            // Only the startup dialog can end with Exit; the button returns Abort, which ShowForm
            // maps to ResultTypes.Exit.
            btnExit.Visible = _IsStartup;

            // Load runs inside ShowDialog, after the constructor has stored _CurrentSettings.
            Load += frmTerminalControlSettings_Load;

            // The item lists must exist before Load selects the stored values in them.
            PopulateComboboxes();

            _CurrentSettings = _Settings;
        }

        /// <summary>
        /// Returns a two-item array: the ResultTypes value first, then the Settings to use. Save
        /// returns the edited settings; Cancel, closing the window and Exit return the incoming
        /// values unchanged.
        /// </summary>
        public static object[] ShowForm(Settings _Settings)
        {
            // Closing from the title bar ends the dialog with Cancel, which lands in the Cancel
            // entry.
            Dictionary<DialogResult, ResultTypes> _drResults = new Dictionary<DialogResult, ResultTypes>() {
                { DialogResult.OK, ResultTypes.Commit },
                { DialogResult.Ignore, ResultTypes.IgnoreSpeedChange },
                { DialogResult.Cancel, ResultTypes.Cancel },
                { DialogResult.Abort, ResultTypes.Exit },
                { DialogResult.None, ResultTypes.Cancel }
            };

            // A snapshot of the incoming values, taken before the dialog writes into _Settings.
            Settings _DefaultSettings = new Settings(
                new VisualSettings(_Settings.Visual.Font, _Settings.Visual.BackColor, _Settings.Visual.TextColor, _Settings.Visual.WordWrap),
                new ComSettings(_Settings.Com.PortName, _Settings.Com.BaudRate, _Settings.Com.Parity, _Settings.Com.DataBits, _Settings.Com.StopBits, _Settings.Com.FlowControl, _Settings.Com.LFCR, _Settings.Com.LocalEcho),
                new GeneralSettings(_Settings.General.ShowOnStartup, _Settings.General.UseRentaTorSettings, _Settings.General.ShowCaptureFolderTypeWarning, _Settings.General.CheckForUpdatesOnStartup),
                new FormSettings(_Settings.Form.Location, _Settings.Form.Size, _Settings.Form.Maximized, _Settings.Form.LargeToolbar),
                _Settings.Type);

            // Example: the first call with ShowOnStartup true gets Exit. A second call gets none
            // because _FirstShown is now set. A first call with ShowOnStartup false also sets
            // _FirstShown, so no later dialog in the run offers Exit.
            bool _IsStartup = !_FirstShown && _Settings.General.ShowOnStartup;
            // Static, so it is shared by every dialog opened in the process.
            _FirstShown = true;

            // The form is disposed when the block ends, but _CurrentSettings is read before that.
            using (frmTerminalControlSettings _frm = new frmTerminalControlSettings(_Settings, _IsStartup))
            {
                DialogResult _drResult = _frm.ShowDialog();
                // On OK or Ignore the returned object is the same instance the caller passed in,
                // now edited. Otherwise the snapshot is returned, leaving the edits only in the
                // caller's object.
                Settings _NewSettings = (_drResult == DialogResult.OK || _drResult == DialogResult.Ignore) ? _frm._CurrentSettings : _DefaultSettings;

                // Callers cast item 0 to ResultTypes and item 1 to Settings.
                return new object[] { _drResults[_drResult], _NewSettings };
            }
        }

        /// <summary>
        /// Every control is given its stored value first, and the change handlers are attached
        /// only at the end, so that SetParameters never runs on half-filled controls.
        /// </summary>
        private void frmTerminalControlSettings_Load(object sender, EventArgs e)
        {
            txtPreview.Text = "Sample text\r\n[a,b,c] (1,2,3)\r\n{iIlL1, oO0}";

            // A stored size that is not in the list (such as 11.25) is put in its place in it.
            string _Size = _CurrentSettings.Visual.FontSize.ToString();
            if (!cboFontSize.Items.Contains(_Size))
            {
                // The insert index counts the list entries smaller than the stored size, so the
                // ascending order is kept. For 11.25, the entries 8, 9, 10 and 11 are smaller, so
                // it goes in at index 4, between "11" and "12".
                cboFontSize.Items.Insert(cboFontSize.Items.Cast<string>().Count(_S => float.Parse(_S) < _CurrentSettings.Visual.FontSize), _Size);
            }
            // No change handler is attached yet, so this selection does not run SetParameters.
            cboFontSize.SelectedItem = _Size;

            // The Monospace box is checked before PopulateFonts runs, so that the font list is
            // already filtered when the stored family is selected.
            chkMonospace.Checked = IsFontMonoSpace(_CurrentSettings.Visual.Font);

            // PopulateFonts reads chkMonospace and the stored font name, so both must be set
            // before this call.
            PopulateFonts();

            // Each colour button carries its swatch textbox in Tag.
            btnBackColor.Tag = txtBackColor;
            btnTextColor.Tag = txtTextColor;
            // The swatch textboxes hold the chosen colours in their BackColor; SetParameters reads
            // the colours back from them.
            txtBackColor.BackColor = _CurrentSettings.Visual.BackColor;
            txtTextColor.BackColor = _CurrentSettings.Visual.TextColor;
            txtPreview.BackColor = _CurrentSettings.Visual.BackColor;
            txtPreview.Font = _CurrentSettings.Visual.Font;
            txtPreview.ForeColor = _CurrentSettings.Visual.TextColor;
            // Maps the two flags to a cboFontStyle entry; both set gives "Bold/Italic", neither
            // gives "Regular".
            cboFontStyle.SelectedItem = _CurrentSettings.Visual.FontBold && _CurrentSettings.Visual.FontItalic ? "Bold/Italic" :
                                        _CurrentSettings.Visual.FontBold ? "Bold" :
                                        _CurrentSettings.Visual.FontItalic ? "Italic" :
                                        "Regular";

            // The ports of the system and the current port, which may be absent now, sorted. A
            // name can also be typed into the box.
            cboPortName.Items.Clear();
            // Union drops a duplicate of the stored name. The default string order puts "COM10"
            // before "COM2".
            foreach (string _PN in SerialCommunication.GetSerialPorts().Union(new string[] { _CurrentSettings.Com.PortName }).OrderBy(_O => _O))
            {
                cboPortName.Items.Add(_PN);
            }
            cboPortName.SelectedItem = _CurrentSettings.Com.PortName;

            cboBaudRate.SelectedItem = _CurrentSettings.Com.BaudRate.ToString();
            cboParity.SelectedItem = _CurrentSettings.Com.Parity;
            cboDataBits.SelectedItem = _CurrentSettings.Com.DataBits.ToString();
            cboStopBits.SelectedItem = _CurrentSettings.Com.StopBits.ToString();
            // TerminalControl stores "None", which is index 0; "HW" would give 1 and "SW" 2.
            cboFlowControl.SelectedIndex = Array.IndexOf(_FlowControlKeys, _CurrentSettings.Com.FlowControl);

            chkRentaTorSettings.Checked = _CurrentSettings.General.UseRentaTorSettings;
            // With the fixed defaults on, the stored line settings are overridden with 9600 baud,
            // no parity, 8 data bits, 1 stop bit and no flow control. The combos are then locked.
            if (chkRentaTorSettings.Checked)
            {
                cboBaudRate.SelectedItem = "9600";
                cboParity.SelectedItem = "None";
                cboDataBits.SelectedItem = "8";
                cboStopBits.SelectedItem = "1";
                cboFlowControl.SelectedIndex = 0;
            }

            // One chained assignment sets all five Enabled flags to the same value.
            cboBaudRate.Enabled =
            cboParity.Enabled =
            cboDataBits.Enabled =
            cboStopBits.Enabled =
            cboFlowControl.Enabled = !chkRentaTorSettings.Checked;

            chkShowSettingsOnStartup.Checked = _CurrentSettings.General.ShowOnStartup;
            chkShowWarnings.Checked = _CurrentSettings.General.ShowCaptureFolderTypeWarning;
            chkCheckForUpdatesOnStartup.Checked = _CurrentSettings.General.CheckForUpdatesOnStartup;
            chkWrap.Checked = _CurrentSettings.Visual.WordWrap;
            chkLargeToolbar.Checked = _CurrentSettings.Form.LargeToolbar;

            // The controls may show other values than the stored ones (fixed defaults, a font
            // that is absent): the settings take what the dialog shows.
            SetParameters();

            // From here on every control change flows into _CurrentSettings. cboPortName listens
            // to TextChanged so that typed names count too; the lists listen to
            // SelectedIndexChanged.
            btnBackColor.Click += btnColor_Click;
            btnTextColor.Click += btnColor_Click;
            cboFont.SelectedIndexChanged += cbo_SelectedIndexChanged;
            chkWrap.CheckedChanged += chk_CheckedChanged;
            // Monospace only rebuilds the font list. The reselection in PopulateFonts then raises
            // cboFont's change handler, which runs SetParameters.
            chkMonospace.CheckedChanged += chkMonospace_CheckedChanged;
            cboFontSize.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboFontStyle.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboPortName.TextChanged += cbo_SelectedIndexChanged;
            cboBaudRate.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboParity.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboDataBits.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboStopBits.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboFlowControl.SelectedIndexChanged += cbo_SelectedIndexChanged;
            chkRentaTorSettings.CheckedChanged += chk_CheckedChanged;
            chkShowSettingsOnStartup.CheckedChanged += chk_CheckedChanged;
            chkShowWarnings.CheckedChanged += chk_CheckedChanged;
            chkCheckForUpdatesOnStartup.CheckedChanged += chk_CheckedChanged;
            chkLargeToolbar.CheckedChanged += chk_CheckedChanged;
        }

        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            SetParameters();
        }

        private void cbo_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetParameters();
        }

        /// <summary>
        /// Rebuilds the list with the new filter. The stored family is kept when it passes the
        /// filter; otherwise the first entry is selected.
        /// </summary>
        private void chkMonospace_CheckedChanged(object sender, EventArgs e)
        {
            PopulateFonts();
        }

        /// <summary>
        /// Picks a colour for the swatch that the button carries in Tag, then reapplies the
        /// settings.
        /// </summary>
        private void btnColor_Click(object sender, EventArgs e)
        {
            // Load put the matching swatch textbox in each button's Tag.
            Control _Swatch = (Control)((Control)sender).Tag;
            // The dialog opens on the swatch's current colour, with the custom colour part already
            // open.
            using (ColorDialog _cdlColor = new ColorDialog() { Color = _Swatch.BackColor, FullOpen = true })
            {
                // On Cancel the swatch and the settings stay as they were.
                if (_cdlColor.ShowDialog(this) == DialogResult.OK)
                {
                    _Swatch.BackColor = _cdlColor.Color;
                    SetParameters();
                }
            }
        }

        private void PopulateComboboxes()
        {
            // SetParameters converts these texts with Convert.ToInt32, so "9600" becomes 9600. The
            // fixed RentaTor values "9600", "None", "8" and "1" must stay in these lists for those
            // selections to take.
            cboBaudRate.Items.AddRange(new string[] { "1200", "2400", "9600", "19200", "38400", "57600", "115200" });
            cboParity.Items.AddRange(new string[] { "None", "Even", "Odd" });
            cboDataBits.Items.AddRange(new string[] { "7", "8" });
            cboStopBits.Items.AddRange(new string[] { "1", "2" });
            // The texts of _FlowControlKeys, in the same order.
            cboFlowControl.Items.AddRange(new string[] { "None", "Hardware", "Software" });
            // Kept ascending: Load's insert position for an unlisted size depends on it.
            cboFontSize.Items.AddRange(new string[] { "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "30", "36" });
            cboFontStyle.Items.AddRange(new string[] { "Regular", "Bold", "Italic", "Bold/Italic" });
        }

        /// <summary>
        /// The font is monospaced when 'l', 'i' and 'O' measure the same width.
        /// </summary>
        private bool IsFontMonoSpace(Font _Font)
        {
            // The bitmap only supplies a Graphics to measure with; nothing is drawn.
            using (Bitmap _Bitmap = new Bitmap(16, 16))
            using (Graphics _Graphics = Graphics.FromImage(_Bitmap))
            {
                // Widths are compared exactly. In a proportional font 'l' is narrower than 'O', so
                // the check fails on the first differing glyph.
                float _Width = _Graphics.MeasureString("l", _Font).Width;
                return new char[] { 'i', 'O' }.All(_C => _Graphics.MeasureString(_C.ToString(), _Font).Width == _Width);
            }
        }

        /// <summary>
        /// Fills the font list (only monospaced families when Monospace is checked) and selects
        /// the stored family again, or the first entry when it is filtered out.
        /// </summary>
        private void PopulateFonts()
        {
            cboFont.Items.Clear();

            // Only families with a Regular style are listed, since IsFontMonoSpace builds a
            // Regular font from each name. Distinct drops repeated family names.
            foreach (string _Name in FontFamily.Families.Where(_F => _F.IsStyleAvailable(FontStyle.Regular)).Select(_F => _F.Name).Distinct())
            {
                // With Monospace unchecked, nothing is measured and every family is listed.
                if (!chkMonospace.Checked || IsFontMonoSpace(new Font(_Name, 10)))
                {
                    cboFont.Items.Add(_Name);
                }
            }

            // A name that is absent or filtered out leaves SelectedIndex at -1, and the next line
            // falls back to the first entry.
            cboFont.SelectedItem = _CurrentSettings.Visual.FontName;
            if (cboFont.SelectedIndex == -1) cboFont.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies every control into _CurrentSettings and refreshes the preview.
        /// </summary>
        private void SetParameters()
        {
            // Same conversion as ColorToHex, so a named swatch colour is stored as #RRGGBB.
            _CurrentSettings.Visual.BackColorRGB = ColorTranslator.ToHtml(Color.FromArgb(txtBackColor.BackColor.ToArgb()));
            _CurrentSettings.Visual.TextColorRGB = ColorTranslator.ToHtml(Color.FromArgb(txtTextColor.BackColor.ToArgb()));
            // The check keeps the last font name while cboFont has no selection.
            if (cboFont.SelectedItem != null)
                _CurrentSettings.Visual.FontName = (string)cboFont.SelectedItem;
            _CurrentSettings.Visual.FontSize = float.Parse((string)cboFontSize.SelectedItem);
            _CurrentSettings.Visual.FontBold = (string)cboFontStyle.SelectedItem == "Bold" || (string)cboFontStyle.SelectedItem == "Bold/Italic";
            _CurrentSettings.Visual.FontItalic = (string)cboFontStyle.SelectedItem == "Italic" || (string)cboFontStyle.SelectedItem == "Bold/Italic";
            // Runs on every change, so ticking the RentaTor box forces the fixed line values back
            // into the combos before they are read below.
            if (chkRentaTorSettings.Checked)
            {
                cboBaudRate.SelectedItem = "9600";
                cboParity.SelectedItem = "None";
                cboDataBits.SelectedItem = "8";
                cboStopBits.SelectedItem = "1";
                cboFlowControl.SelectedIndex = 0;
            }
            cboBaudRate.Enabled =
            cboParity.Enabled =
            cboDataBits.Enabled =
            cboStopBits.Enabled =
            cboFlowControl.Enabled = !chkRentaTorSettings.Checked;
            // An empty port box keeps the previously stored port name.
            if (cboPortName.Text != string.Empty) _CurrentSettings.Com.PortName = cboPortName.Text;
            _CurrentSettings.Com.BaudRate = Convert.ToInt32(cboBaudRate.SelectedItem);
            _CurrentSettings.Com.Parity = (string)cboParity.SelectedItem;
            _CurrentSettings.Com.DataBits = Convert.ToInt32(cboDataBits.SelectedItem);
            _CurrentSettings.Com.StopBits = Convert.ToInt32(cboStopBits.SelectedItem);
            // The list position indexes _FlowControlKeys, so "Hardware" at index 1 is stored as
            // "HW".
            _CurrentSettings.Com.FlowControl = _FlowControlKeys[cboFlowControl.SelectedIndex];

            // The preview uses the Font and colours rebuilt from the values written just above.
            txtPreview.BackColor = _CurrentSettings.Visual.BackColor;
            txtPreview.ForeColor = _CurrentSettings.Visual.TextColor;
            txtPreview.Font = _CurrentSettings.Visual.Font;

            _CurrentSettings.General.ShowOnStartup = chkShowSettingsOnStartup.Checked;
            _CurrentSettings.General.UseRentaTorSettings = chkRentaTorSettings.Checked;
            _CurrentSettings.General.ShowCaptureFolderTypeWarning = chkShowWarnings.Checked;
            _CurrentSettings.General.CheckForUpdatesOnStartup = chkCheckForUpdatesOnStartup.Checked;
            _CurrentSettings.Visual.WordWrap = chkWrap.Checked;
            _CurrentSettings.Form.LargeToolbar = chkLargeToolbar.Checked;
        }

        #region Layout

        /// <summary>
        /// Adds a right-aligned caption in front of a control.
        /// </summary>
        private static void AddLabeled(Control _Parent, string _Text, int _X, int _Y, Control _Control, int _Width)
        {
            // The caption is 44 wide at _X and the control starts at _X + 48. For "Baud" at (198,
            // 44), the label is at (198, 47) and the combo at (246, 44). The 3-pixel drop lines
            // the caption up with the control's text.
            _Parent.Controls.Add(new Label() { Text = _Text, Location = new Point(_X, _Y + 3), Size = new Size(44, 15), TextAlign = ContentAlignment.TopRight });
            _Control.Location = new Point(_X + 48, _Y);
            _Control.Width = _Width;
            _Parent.Controls.Add(_Control);
        }

        /// <summary>
        /// The layout is built in code. Each bottom button's DialogResult closes the modal dialog
        /// with that value. AcceptButton and CancelButton make Enter act as Save and Esc as Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpCom = new GroupBox() { Text = "COM", Location = new Point(12, 8), Size = new Size(376, 128) };
            this.grpTerminal = new GroupBox() { Text = "Terminal", Location = new Point(12, 142), Size = new Size(376, 262) };
            this.grpGeneral = new GroupBox() { Text = "General", Location = new Point(12, 410), Size = new Size(376, 72) };
            this.chkRentaTorSettings = new CheckBox() { Text = "RentaTor Settings", Location = new Point(58, 18), AutoSize = true };
            this.cboPortName = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDown };
            this.cboBaudRate = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboParity = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboDataBits = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboStopBits = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboFlowControl = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.txtBackColor = new TextBox() { ReadOnly = true, TabStop = false };
            this.btnBackColor = new Button() { Text = "...", Location = new Point(152, 19), Size = new Size(28, 22) };
            this.txtTextColor = new TextBox() { ReadOnly = true, TabStop = false };
            this.btnTextColor = new Button() { Text = "...", Location = new Point(338, 19), Size = new Size(28, 22) };
            this.cboFont = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.chkMonospace = new CheckBox() { Text = "Monospace", Location = new Point(58, 76), AutoSize = true };
            this.chkWrap = new CheckBox() { Text = "Wrap", Location = new Point(246, 76), AutoSize = true };
            this.cboFontSize = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.cboFontStyle = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
            this.txtPreview = new TextBox() { Multiline = true, Location = new Point(10, 152), Size = new Size(356, 100) };
            this.chkShowSettingsOnStartup = new CheckBox() { Text = "Show settings on startup", Location = new Point(10, 20), AutoSize = true };
            this.chkShowWarnings = new CheckBox() { Text = "Show Warnings", Location = new Point(10, 44), AutoSize = true };
            this.chkCheckForUpdatesOnStartup = new CheckBox() { Text = "Check updates on startup", Location = new Point(198, 20), AutoSize = true };
            this.chkLargeToolbar = new CheckBox() { Text = "Large toolbar", Location = new Point(198, 44), AutoSize = true };
            this.btnExit = new Button() { Text = "Exit", Location = new Point(12, 492), Size = new Size(75, 25), DialogResult = DialogResult.Abort };
            this.btnSave = new Button() { Text = "Save", Location = new Point(232, 492), Size = new Size(75, 25), DialogResult = DialogResult.OK };
            this.btnCancel = new Button() { Text = "Cancel", Location = new Point(313, 492), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };

            this.grpCom.Controls.Add(this.chkRentaTorSettings);
            AddLabeled(this.grpCom, "Port", 10, 44, this.cboPortName, 120);
            AddLabeled(this.grpCom, "Baud", 198, 44, this.cboBaudRate, 120);
            AddLabeled(this.grpCom, "Parity", 10, 71, this.cboParity, 120);
            AddLabeled(this.grpCom, "Data", 198, 71, this.cboDataBits, 120);
            AddLabeled(this.grpCom, "Stop", 10, 98, this.cboStopBits, 120);
            AddLabeled(this.grpCom, "Flow", 198, 98, this.cboFlowControl, 120);

            AddLabeled(this.grpTerminal, "Back", 10, 20, this.txtBackColor, 88);
            this.grpTerminal.Controls.Add(this.btnBackColor);
            AddLabeled(this.grpTerminal, "Text", 198, 20, this.txtTextColor, 88);
            this.grpTerminal.Controls.Add(this.btnTextColor);
            AddLabeled(this.grpTerminal, "Font", 10, 48, this.cboFont, 308);
            this.grpTerminal.Controls.Add(this.chkMonospace);
            this.grpTerminal.Controls.Add(this.chkWrap);
            AddLabeled(this.grpTerminal, "Size", 10, 102, this.cboFontSize, 120);
            AddLabeled(this.grpTerminal, "Style", 198, 102, this.cboFontStyle, 120);
            this.grpTerminal.Controls.Add(new Label() { Text = "Preview:", Location = new Point(10, 134), AutoSize = true });
            this.grpTerminal.Controls.Add(this.txtPreview);

            this.grpGeneral.Controls.Add(this.chkShowSettingsOnStartup);
            this.grpGeneral.Controls.Add(this.chkShowWarnings);
            this.grpGeneral.Controls.Add(this.chkCheckForUpdatesOnStartup);
            this.grpGeneral.Controls.Add(this.chkLargeToolbar);

            this.Controls.Add(this.grpCom);
            this.Controls.Add(this.grpTerminal);
            this.Controls.Add(this.grpGeneral);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);

            this.Text = "Settings";
            this.ClientSize = new Size(400, 529);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
        }

        #endregion
    }
}
