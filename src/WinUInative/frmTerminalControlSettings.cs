/*
 * Runs a modal Eto.Forms dialog for editing a serial terminal's line parameters, display colours
 * and font, and general startup options. ShowForm first snapshots the caller's Settings and then
 * builds the dialog. The constructor fills the fixed combo lists, and Load copies the stored
 * values into the controls before attaching change handlers. Those handlers call SetParameters,
 * which writes the control state back into the caller's own Settings object and redraws the
 * preview. On close, ShowForm pairs a ResultTypes value with either that edited object (Ok or
 * Ignore) or the snapshot. The nested serializable classes keep fonts and colours as strings,
 * numbers and flags, with getters that rebuild Eto objects.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WinUInative
{
    /// <summary>
    /// The generic Dialog argument is the type of the Result property, which ShowModal hands back
    /// when the window closes.
    /// </summary>
    public class frmTerminalControlSettings : Dialog<DialogResult>
    {
        #region Enums

        /// <summary>
        /// Kept in Settings.Type and copied into the cancel snapshot. Nothing in this dialog reads
        /// it to hide or show controls.
        /// </summary>
        public enum OptionsType
        {
            CommOnly,
            TerminalOnly,
            Both
        }

        /// <summary>
        /// ShowForm's dictionary picks the value: Ok gives Commit, Ignore gives IgnoreSpeedChange,
        /// and both Cancel and None give Cancel.
        /// </summary>
        public enum ResultTypes
        {
            Commit,
            /// <summary>
            /// Like Commit, this is returned together with the edited settings rather than the
            /// snapshot.
            /// </summary>
            IgnoreSpeedChange,
            Cancel
        }

        #endregion

        #region Classes

        /// <summary>
        /// Stores the terminal look as plain values. The internal Font, BackColor and TextColor
        /// getters rebuild Eto objects from those values on every read and have no storage of their
        /// own.
        /// </summary>
        [Serializable]
        public class VisualSettings
        {
            /// <summary>
            /// Each read builds a new Font from FontName, FontSize and the two style flags. Nothing
            /// is cached, so a change to any field shows on the next read.
            /// </summary>
            internal Font Font
            {
                get
                {
                    // The style starts at 0 and gains Bold and/or Italic from the two flags. With
                    // neither flag set, the font is regular.
                    FontStyle lFontStyle = 0;
                    lFontStyle |= FontBold ? FontStyle.Bold : 0;
                    lFontStyle |= FontItalic ? FontStyle.Italic : 0;

                    // FontSize is an int, so any fraction in the size is dropped. FontName must
                    // name an installed family.
                    return new Font(new FontFamily(FontName), Convert.ToSingle(FontSize), lFontStyle);
                }
            }

            internal Color BackColor
            {
                // The string must be in a form that Color.Parse accepts. Both ColorToHex and
                // SetParameters write such strings.
                get { return Color.Parse(BackColorRGB); }
            }

            internal Color TextColor
            {
                get { return Color.Parse(TextColorRGB); }
            }

            public string FontName { get; set; }
            /// <summary>
            /// A whole number of points. SetParameters fills it by parsing the size combo's key,
            /// such as "12".
            /// </summary>
            public int FontSize { get; set; }
            public bool FontBold { get; set; }
            public bool FontItalic { get; set; }
            public string BackColorRGB { get; set; }
            public string TextColorRGB { get; set; }
            /// <summary>
            /// Set from the Wrap checkbox. This dialog stores the value but does not apply it to
            /// the preview box.
            /// </summary>
            public bool WordWrap { get; set; }

            public VisualSettings() { }

            /// <summary>
            /// Turns Eto objects back into stored fields. ShowForm uses it to build the snapshot,
            /// so the snapshot gets its own strings and numbers and not the caller's objects.
            /// </summary>
            public VisualSettings(Font Font, Color BackColor, Color TextColor, bool WordWrap)
            {
                this.BackColorRGB = ColorToHex(BackColor);
                this.TextColorRGB = ColorToHex(TextColor);
                this.FontName = Font.FamilyName;
                // The size is rounded to a whole number. For example, 10.6 becomes 11.
                this.FontSize = Convert.ToInt32(Font.Size);
                // HasFlag checks each style bit on its own, so a Bold|Italic font sets both flags
                // to true.
                this.FontBold = Font.FontStyle.HasFlag(FontStyle.Bold);
                this.FontItalic = Font.FontStyle.HasFlag(FontStyle.Italic);
                this.WordWrap = WordWrap;
            }

            /// <summary>
            /// Returns the text from Color.ToString, which BackColor and TextColor later read back
            /// through Color.Parse. SetParameters writes the same fields with ToHex(false) instead.
            /// </summary>
            private string ColorToHex(Color _Color)
            {
                return _Color.ToString();
            }
        }

        /// <summary>
        /// Serial line parameters. Parity and FlowControl hold combo keys such as "Even" or "HW".
        /// DataBits is 7 or 8, StopBits is 1 or 2, and BaudRate is one of the listed rates, or 0
        /// when no rate is selected.
        /// </summary>
        [Serializable]
        public class ComSettings
        {
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public string Parity { get; set; }
            public int DataBits { get; set; }
            public int StopBits { get; set; }
            public string FlowControl { get; set; }
            /// <summary>
            /// Neither LFCR nor LocalEcho has a control on this dialog. Both values pass through
            /// unchanged, both in the edited object and in the snapshot.
            /// </summary>
            public bool LFCR { get; set; }
            public bool LocalEcho { get; set; }

            public ComSettings() { }

            /// <summary>
            /// Copies each argument into the property of the same name. ShowForm uses this to
            /// duplicate the incoming ComSettings field by field.
            /// </summary>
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
            /// The user picks one of these with the two grouped radio buttons. SetParameters stores
            /// Prawler when that button is checked and Standard otherwise.
            /// </summary>
            public enum InstrumentTypes
            {
                Standard,
                Prawler
            }

            /// <summary>
            /// Round-trips through chkShowSettingsOnStartup.
            /// </summary>
            public bool ShowOnStartup { get; set; }
            /// <summary>
            /// When this is true, the line settings are fixed at 9600 baud, 8 data bits, no parity,
            /// 1 stop bit and no flow control.
            /// </summary>
            public bool UseRentaTorSettings { get; set; }
            /// <summary>
            /// Round-trips through the checkbox labelled "Show Warnings".
            /// </summary>
            public bool ShowCaptureFolderTypeWarning { get; set; }
            public bool CheckForUpdatesOnStartup { get; set; }
            public InstrumentTypes InstrumentType { get; set; }

            public GeneralSettings() { }

            public GeneralSettings(bool ShowOnStartup, bool UseRentaTorSettings, bool ShowCaptureFolderTypeWarning, bool CheckForUpdatesOnStartup, InstrumentTypes InstrumentType)
            {
                this.ShowOnStartup = ShowOnStartup;
                this.UseRentaTorSettings = UseRentaTorSettings;
                this.ShowCaptureFolderTypeWarning = ShowCaptureFolderTypeWarning;
                this.CheckForUpdatesOnStartup = CheckForUpdatesOnStartup;
                this.InstrumentType = InstrumentType;
            }

        }

        /// <summary>
        /// Window placement. This dialog neither reads nor writes it.
        /// </summary>
        [Serializable]
        public class FormSettings
        {
            public Point Location { get; set; }
            public Size Size { get; set; }
            public bool Maximized { get; set; }

            public FormSettings() { }

            public FormSettings(Point Location, Size Size, bool Maximized)
            {
                this.Location = Location;
                this.Size = Size;
                this.Maximized = Maximized;
            }
        }

        /// <summary>
        /// The object passed to ShowForm. Visual, Com and General must all be non-null, because
        /// both the snapshot and Load read through them without checks.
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
        /// The same reference the caller passed in, not a copy. Every SetParameters call writes
        /// into it, so callers must use the Settings returned by ShowForm and not the object they
        /// passed.
        /// </summary>
        private Settings _CurrentSettings;

        /// <summary>
        /// While checked, SetParameters forces the fixed line values and disables the five
        /// line-parameter combos.
        /// </summary>
        private CheckBox chkRentaTorSettings;
        private DropDown cboPortName;
        private DropDown cboBaudRate;
        private DropDown cboParity;
        private DropDown cboDataBits;
        private DropDown cboStopBits;
        private DropDown cboFlowControl;
        /// <summary>
        /// Each colour button is paired with a read-only textbox whose BackgroundColor is the
        /// current colour. SetParameters reads the colours back from the two swatches.
        /// </summary>
        private Button btnBackColor;
        private TextBox txtBackColor;
        private Button btnTextColor;
        private TextBox txtTextColor;
        private DropDown cboFont;
        /// <summary>
        /// Not stored in any settings class. It only filters the font list, and Load sets it by
        /// measuring the stored font.
        /// </summary>
        private CheckBox chkMonospace;
        private CheckBox chkWrap;
        private DropDown cboFontSize;
        private DropDown cboFontStyle;
        private TextArea txtPreview;
        private CheckBox chkShowSettingsOnStartup;
        private CheckBox chkShowWarnings;
        private CheckBox chkCheckForUpdatesOnStartup;
        private Button btnSave;
        private Button btnCancel;
        /// <summary>
        /// The two radio buttons form one group, because Prawler is constructed with Standard as
        /// its controller.
        /// </summary>
        private RadioButton rbtInstrumentTypeStandard;
        private RadioButton rbtInstrumentTypePrawler;

        #endregion

        /// <summary>
        /// Private constructor; the dialog is only opened through ShowForm. The combobox item lists
        /// are filled here, before Load, so the SelectedKey assignments in Load can find their
        /// keys.
        /// </summary>
        private frmTerminalControlSettings(Settings _Settings)
        {
            //Initialize the GUI components
            InitializeComponent();

            ShowInTaskbar = false;
            Maximizable = false;
            Minimizable = false;
            Resizable = false;
            Icon = Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            // Enter activates Save, so the dialog returns Ok and the edited settings.
            DefaultButton = btnSave;
            // Escape activates Cancel, which ends in the snapshot being returned.
            AbortButton = btnCancel;

            // Load runs later, when ShowModal displays the dialog. By then _CurrentSettings,
            // assigned at the end of this constructor, is already set.
            Load += FrmTerminalControlSettings_Load;

            btnSave.Click += BtnSave_Click;
            btnCancel.Click += BtnCancel_Click;

            // This must come after InitializeComponent, which creates the combo controls it fills.
            PopulateComboboxes();

            _CurrentSettings = _Settings;
        }

        /// <summary>
        /// Returns a two-item array: the ResultTypes value first, then the Settings to use. Callers
        /// must cast both by position.
        /// </summary>
        internal static object[] ShowForm(Control _Owner, Settings _Settings)
        {
            Dictionary<DialogResult, ResultTypes> ldrResult = new Dictionary<DialogResult, ResultTypes>() {
                { DialogResult.Ok, ResultTypes.Commit },
                { DialogResult.Ignore, ResultTypes.IgnoreSpeedChange },
                { DialogResult.Cancel, ResultTypes.Cancel },
                { DialogResult.None, ResultTypes.Cancel }
            };
            // This is a snapshot of the incoming values, taken before the dialog writes into
            // _Settings. The dialog edits _Settings in place through _CurrentSettings, so this
            // copy is what a cancel hands back. Form is left as an empty FormSettings in the copy.
            Settings _DefaultSettings = new Settings(
                new VisualSettings(_Settings.Visual.Font, _Settings.Visual.BackColor, _Settings.Visual.TextColor, _Settings.Visual.WordWrap),
                new ComSettings(_Settings.Com.PortName, _Settings.Com.BaudRate, _Settings.Com.Parity, _Settings.Com.DataBits, _Settings.Com.StopBits, _Settings.Com.FlowControl, _Settings.Com.LFCR, _Settings.Com.LocalEcho),
                new GeneralSettings(_Settings.General.ShowOnStartup, _Settings.General.UseRentaTorSettings, _Settings.General.ShowCaptureFolderTypeWarning, _Settings.General.CheckForUpdatesOnStartup, _Settings.General.InstrumentType),
                new FormSettings(),
                _Settings.Type);

            frmTerminalControlSettings frm = new frmTerminalControlSettings(_Settings);
            // Blocks until Close runs, then returns the Result set by BtnSave_Click or
            // BtnCancel_Click.
            DialogResult drResult = frm.ShowModal(_Owner);
            // Both Ok and Ignore return the edited settings. Only Cancel and None, which includes
            // closing the window without a button, return the snapshot.
            Settings _NewSettings = (drResult == DialogResult.Ok || drResult == DialogResult.Ignore ? frm._CurrentSettings : _DefaultSettings);

            // Every DialogResult that ShowModal can produce here must be a key in ldrResult, or
            // this lookup throws.
            return new object[] { ldrResult[drResult], _NewSettings };
        }

        /// <summary>
        /// The order matters. Every control is given its stored value first, and the change
        /// handlers are attached only at the end. If a handler were attached earlier, each
        /// assignment would run SetParameters while the other controls still held no value.
        /// </summary>
        private void FrmTerminalControlSettings_Load(object sender, EventArgs e)
        {
            // The sample mixes brackets with look-alike glyphs such as i, I, l, L, 1, o, O and 0,
            // so the user can compare them in the chosen font.
            txtPreview.Text = "Sample text\n[a,b,c] (1,2,3)\n{iIlL1, oO0}";

            // The keys in cboFontSize are whole numbers. A stored size with a fraction, such as
            // 10.5, matches no item and leaves the selection empty.
            cboFontSize.SelectedKey = _CurrentSettings.Visual.Font.Size.ToString();

            // The Monospace box is checked before PopulateFonts runs, so that the font list is
            // already filtered when the stored family is selected.
            chkMonospace.Checked = IsFontMonoSpace(_CurrentSettings.Visual.Font);

            PopulateFonts();

            // Each colour button carries its swatch textbox in Tag. BtnColor_Click reads and
            // writes the swatch's background through this link.
            btnBackColor.Tag = txtBackColor;
            btnTextColor.Tag = txtTextColor;
            // The swatches and preview are set directly from the stored colours here, because no
            // handler is attached yet to call SetParameters.
            txtBackColor.BackgroundColor = _CurrentSettings.Visual.BackColor;
            txtTextColor.BackgroundColor = _CurrentSettings.Visual.TextColor;
            txtPreview.BackgroundColor = _CurrentSettings.Visual.BackColor;
            txtPreview.Font = _CurrentSettings.Visual.Font;
            txtPreview.TextColor = _CurrentSettings.Visual.TextColor;
            // Exact equality picks the key. For example, Bold|Italic gives "Bold/Italic", Bold
            // alone gives "Bold", and any other style falls through to "Regular".
            cboFontStyle.SelectedKey = _CurrentSettings.Visual.Font.FontStyle == (FontStyle.Bold | FontStyle.Italic) ? "Bold/Italic" :
                                       _CurrentSettings.Visual.Font.FontStyle == FontStyle.Bold ? "Bold" :
                                       _CurrentSettings.Visual.Font.FontStyle == FontStyle.Italic ? "Italic" :
                                       "Regular";

            // The port list is built at Load rather than in the constructor, so it reflects the
            // ports present when the dialog opens.
            cboPortName.Items.Clear();
            // Ports are listed in sorted order, so the list does not depend on the order the
            // system reports them.
            foreach (string lsPN in SerialCommunication.GetSerialPorts().OrderBy(_O => _O))
            {
                // Each item has only its text, the port name, and the selection below is made by
                // matching that name.
                cboPortName.Items.Add(new ListItem() { Text = lsPN });
            }
            // PortName must not be null, because ToString is called on it.
            cboPortName.SelectedKey = _CurrentSettings.Com.PortName.ToString();
            // If the stored port is not present now, the first listed port is selected instead. If
            // no ports exist, the selection stays null.
            if (cboPortName.SelectedKey == null && cboPortName.Items.Count > 0) cboPortName.SelectedKey = cboPortName.Items[0].Key;

            // These keys must match the lists made in PopulateComboboxes. A stored baud of 4800,
            // for example, matches nothing and leaves no selection, and SetParameters then stores
            // 0. Parity and FlowControl must match a listed key, because SetParameters calls
            // ToString on their selection.
            cboBaudRate.SelectedKey = _CurrentSettings.Com.BaudRate.ToString();
            cboParity.SelectedKey = _CurrentSettings.Com.Parity.ToString();
            cboDataBits.SelectedKey = _CurrentSettings.Com.DataBits.ToString();
            cboStopBits.SelectedKey = _CurrentSettings.Com.StopBits.ToString();
            cboFlowControl.SelectedKey = _CurrentSettings.Com.FlowControl.ToString();

            chkRentaTorSettings.Checked = _CurrentSettings.General.UseRentaTorSettings;
            // With the fixed defaults on, the stored line settings are overridden with 9600 baud,
            // no parity, 8 data bits, 1 stop bit and no flow control. The combos are then locked.
            if (chkRentaTorSettings.Checked.HasValue && chkRentaTorSettings.Checked.Value)
            {
                cboBaudRate.SelectedKey = "9600";
                cboParity.SelectedKey = "None";
                cboDataBits.SelectedKey = "8";
                cboStopBits.SelectedKey = "1";
                cboFlowControl.SelectedKey = "None";
            }

            // Checked is read with .Value, so this assumes the checkbox is never in the
            // indeterminate state.
            cboBaudRate.Enabled =
            cboParity.Enabled =
            cboDataBits.Enabled =
            cboStopBits.Enabled =
            cboFlowControl.Enabled = !chkRentaTorSettings.Checked.Value;

            chkShowSettingsOnStartup.Checked = _CurrentSettings.General.ShowOnStartup;
            chkShowWarnings.Checked = _CurrentSettings.General.ShowCaptureFolderTypeWarning;
            chkCheckForUpdatesOnStartup.Checked = _CurrentSettings.General.CheckForUpdatesOnStartup;
            chkWrap.Checked = _CurrentSettings.Visual.WordWrap;
            // Both radio buttons are set explicitly, so the group always reflects the stored
            // InstrumentType.
            rbtInstrumentTypeStandard.Checked = _CurrentSettings.General.InstrumentType == GeneralSettings.InstrumentTypes.Standard;
            rbtInstrumentTypePrawler.Checked = _CurrentSettings.General.InstrumentType == GeneralSettings.InstrumentTypes.Prawler;

            btnBackColor.Click += BtnColor_Click;
            btnTextColor.Click += BtnColor_Click;
            // PopulateFonts also sets the font selection when the Monospace box changes, so this
            // handler is the path by which a refiltered font list reaches SetParameters.
            cboFont.SelectedIndexChanged += cbo_SelectedIndexChanged;
            chkWrap.CheckedChanged += chk_CheckedChanged;
            chkMonospace.CheckedChanged += chkMonospace_CheckedChanged;
            cboFontSize.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboFontStyle.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboPortName.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboBaudRate.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboParity.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboDataBits.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboStopBits.SelectedIndexChanged += cbo_SelectedIndexChanged;
            cboFlowControl.SelectedIndexChanged += cbo_SelectedIndexChanged;
            chkRentaTorSettings.CheckedChanged += chk_CheckedChanged;
            chkShowSettingsOnStartup.CheckedChanged += chk_CheckedChanged;
            chkShowWarnings.CheckedChanged += chk_CheckedChanged;
            chkCheckForUpdatesOnStartup.CheckedChanged += chk_CheckedChanged;
            rbtInstrumentTypePrawler.CheckedChanged += chk_CheckedChanged;
        }

        /// <summary>
        /// Focus is moved to Save after every change, so that Enter in the dialog always acts on
        /// the default button.
        /// </summary>
        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            btnSave.Focus();
            SetParameters();
        }

        /// <summary>
        /// Shared by every combo, so changing any one of them rewrites all the settings fields, not
        /// just the matching one.
        /// </summary>
        private void cbo_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnSave.Focus();
            SetParameters();
        }

        /// <summary>
        /// Only rebuilds the font list. The settings are updated through cboFont's own change
        /// handler when the rebuilt list changes the selection.
        /// </summary>
        private void chkMonospace_CheckedChanged(object sender, EventArgs e)
        {
            PopulateFonts();
        }

        /// <summary>
        /// Toggles the button's background between two fixed colours, then reapplies the settings.
        /// </summary>
        private void BtnFontStyle_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // A button that is Aqua turns White, and a button of any other colour turns Aqua.
            button.BackgroundColor = button.BackgroundColor == Colors.Aqua ? Colors.White : Colors.Aqua;
            btnSave.Focus();
            SetParameters();
        }

        /// <summary>
        /// The swatch updates live while the colour dialog is open, through ColorChanged. It is
        /// applied once more after the dialog closes, in case no change event fired.
        /// </summary>
        private void BtnColor_Click(object sender, EventArgs e)
        {
            // The sender is the clicked button, and its Tag is the swatch textbox linked in Load.
            // The colour dialog therefore opens on that swatch's current colour.
            var cdlColor = new ColorDialog() { Color = ((Control)((Control)sender).Tag).BackgroundColor };
            // The lambda captures both sender and cdlColor, so each live change lands on the same
            // swatch that opened the dialog.
            cdlColor.ColorChanged += (object _s, EventArgs _e) =>
            {
                ((Control)((Control)sender).Tag).BackgroundColor = cdlColor.Color;
                SetParameters();
            };
            // Blocks until the user closes the colour dialog.
            cdlColor.ShowDialog(this);
            // After the colour dialog closes, this dialog is brought back to the front and given
            // focus.
            BringToFront();
            Focus();
            btnSave.Focus();
            SetParameters();
        }

        /// <summary>
        /// Called once, from the constructor. Every item uses the same string for its text and its
        /// key, except flow control, where the text and key differ.
        /// </summary>
        private void PopulateComboboxes()
        {
            // Stored baud rates are matched by their decimal text. For example, 9600 selects
            // "9600".
            foreach (string lsS in new string[] { "1200", "2400", "9600", "19200", "38400", "57600", "115200" })
                cboBaudRate.Items.Add(lsS, lsS);

            foreach (string lsS in new string[] { "None", "Even", "Odd" })
                cboParity.Items.Add(lsS, lsS);

            foreach (string lsS in new string[] { "7", "8" })
                cboDataBits.Items.Add(lsS, lsS);

            foreach (string lsS in new string[] { "1", "2" })
                cboStopBits.Items.Add(lsS, lsS);

            // Each pair holds the display text first and the key second. The key ("None", "HW" or
            // "SW") is what gets stored in ComSettings.FlowControl.
            List<string[]> lliFlowControl = new List<string[]>();
            lliFlowControl.Add(new string[] { "None", "None" });
            lliFlowControl.Add(new string[] { "Hardware", "HW" });
            lliFlowControl.Add(new string[] { "Software", "SW" });

            foreach (string[] lsS in lliFlowControl)
                cboFlowControl.Items.Add(lsS[0], lsS[1]);

            // Font size keys are parsed back to int in SetParameters, so every entry must be a
            // whole number.
            foreach (string lsS in new string[] { "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "30", "36" })
                cboFontSize.Items.Add(lsS, lsS);

            foreach (string lsS in new string[] { "Regular", "Bold", "Italic", "Bold/Italic" })
                cboFontStyle.Items.Add(lsS, lsS);
        }

        private bool IsFontSymbol(Font _Font)
        {
            return false;
        }

        /// <summary>
        /// The font is measured by drawing on a scratch 16x16 bitmap. The flag is set as soon as
        /// 'i' or 'O' differs in width from 'l', and the method returns its negation. So the result
        /// is true only when all three glyphs measure the same width.
        /// </summary>
        private bool IsFontMonoSpace(Font _Font)
        {
            // The bitmap exists only to create a Graphics to measure with, so its size and pixel
            // format do not affect the result.
            Bitmap diBitmap = new Bitmap(16, 16, PixelFormat.Format24bppRgb);
            Graphics diGraphics = new Graphics(diBitmap);

            char[] ldcChars = new char[] { 'i', 'O' };

            // Widths are compared with exact float equality. If "l", "i" and "O" all measure, say,
            // 6.0, the font counts as monospace, and any difference, however small, makes it
            // proportional.
            float lrWidth = diGraphics.MeasureString(_Font, "l").Width;
            bool lbMonoSpace = false;
            foreach (char ldc in ldcChars)
            {
                if (diGraphics.MeasureString(_Font, ldc.ToString()).Width != lrWidth)
                {
                    lbMonoSpace = true;
                    break;
                }
            }
            // Both objects are released before returning, because PopulateFonts may call this once
            // for every installed family.
            diGraphics.Dispose();
            diBitmap.Dispose();

            return !lbMonoSpace;
        }

        private void PopulateFonts()
        {
            cboFont.Items.Clear();

            // IsFontSymbol always returns false, so no font family is filtered out at this step.
            FontFamily[] differentFonts = Fonts.AvailableFontFamilies.Where(_W => !IsFontSymbol(GetFont(_W.Name))).ToArray();

            // When Monospace is checked, every family is measured at size 10. On systems with many
            // fonts this makes the list slow to refill.
            if (chkMonospace.Checked.Value)
            {
                foreach (FontFamily Font in differentFonts)
                {
                    if (IsFontMonoSpace(GetFont(Font.Name)))
                    {
                        cboFont.Items.Add(Font.Name, Font.Name);
                    }
                }
            }
            else
            {
                foreach (FontFamily Font in differentFonts)
                {
                    cboFont.Items.Add(Font.Name, Font.Name);
                }
            }

            // The stored family is selected again after the list is rebuilt. If it is filtered
            // out, the first entry is used instead. If the list is empty, setting index 0 is not
            // guarded.
            cboFont.SelectedKey = _CurrentSettings.Visual.Font.FamilyName;
            if (cboFont.SelectedIndex == -1) cboFont.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a regular 10-point font from a family name. It is used only to test families
        /// while filtering and never becomes the chosen terminal font.
        /// </summary>
        private Font GetFont(string fontFamilyName)
        {
            return new Font(fontFamilyName, 10);
        }

        /// <summary>
        /// Copies every control into _CurrentSettings and refreshes the preview. It runs on any
        /// change, so it must tolerate partial selections. This is why the port and font are only
        /// copied when they are not null.
        /// </summary>
        private void SetParameters()
        {
            // ToHex(false) writes the colour without its alpha part, so the stored colour reads
            // back as fully opaque.
            _CurrentSettings.Visual.BackColorRGB = txtBackColor.BackgroundColor.ToHex(false);
            _CurrentSettings.Visual.TextColorRGB = txtTextColor.BackgroundColor.ToHex(false);
            // With no font selected, the previous FontName is kept, so the preview never gets a
            // null family.
            if (cboFont.SelectedKey != null)
                _CurrentSettings.Visual.FontName = cboFont.SelectedKey;
            // A null SelectedKey would throw here. Load always sets a size first.
            _CurrentSettings.Visual.FontSize = Convert.ToInt32(cboFontSize.SelectedKey.ToString());
            // The style keys are compared without regard to case. "Bold/Italic" sets both flags.
            _CurrentSettings.Visual.FontBold = string.Compare(cboFontStyle.SelectedKey, "Bold", true) == 0 || string.Compare(cboFontStyle.SelectedKey, "Bold/Italic", true) == 0;
            _CurrentSettings.Visual.FontItalic = string.Compare(cboFontStyle.SelectedKey, "Italic", true) == 0 || string.Compare(cboFontStyle.SelectedKey, "Bold/Italic", true) == 0;
            if (chkRentaTorSettings.Checked.HasValue)
            {
                if (chkRentaTorSettings.Checked.Value)
                {
                    // Setting these keys while the fixed defaults are on fires
                    // SelectedIndexChanged again, which re-enters this method. The values are
                    // already set at that point, so the nested call changes nothing further.
                    cboBaudRate.SelectedKey = "9600";
                    cboParity.SelectedKey = "None";
                    cboDataBits.SelectedKey = "8";
                    cboStopBits.SelectedKey = "1";
                    cboFlowControl.SelectedKey = "None";
                }
            }
            // Unchecking the box re-enables the combos but leaves the forced 9600/None/8/1/None
            // values in place until the user changes them.
            cboBaudRate.Enabled =
            cboParity.Enabled =
            cboDataBits.Enabled =
            cboStopBits.Enabled =
            cboFlowControl.Enabled = !chkRentaTorSettings.Checked.Value;
            // Like the font, the port is kept unchanged while nothing is selected, for example
            // when no serial ports were found.
            if (cboPortName.SelectedKey != null) _CurrentSettings.Com.PortName = cboPortName.SelectedKey;
            // Convert.ToInt32 on a null key yields 0 rather than throwing, so an empty selection
            // stores 0.
            _CurrentSettings.Com.BaudRate = Convert.ToInt32(cboBaudRate.SelectedKey);
            // Stores the key "None", "Even" or "Odd". A parity must be selected here, because
            // ToString is called on the selection.
            _CurrentSettings.Com.Parity = cboParity.SelectedKey.ToString();
            _CurrentSettings.Com.DataBits = Convert.ToInt32(cboDataBits.SelectedKey);
            _CurrentSettings.Com.StopBits = Convert.ToInt32(cboStopBits.SelectedKey);
            // Stores the flow-control key "None", "HW" or "SW", not the text the user sees.
            _CurrentSettings.Com.FlowControl = cboFlowControl.SelectedKey.ToString();

            // The preview reads back through the VisualSettings getters. This checks that the
            // stored hex strings and font fields rebuild the same colours and font.
            txtPreview.BackgroundColor = _CurrentSettings.Visual.BackColor;
            txtPreview.TextColor = _CurrentSettings.Visual.TextColor;
            txtPreview.Font = _CurrentSettings.Visual.Font;

            // Each checkbox is read with .Value, so every one of them must be in a checked or
            // unchecked state, never indeterminate.
            _CurrentSettings.General.ShowOnStartup = chkShowSettingsOnStartup.Checked.Value;
            _CurrentSettings.General.UseRentaTorSettings = chkRentaTorSettings.Checked.Value;
            _CurrentSettings.General.ShowCaptureFolderTypeWarning = chkShowWarnings.Checked.Value;
            _CurrentSettings.General.CheckForUpdatesOnStartup = chkCheckForUpdatesOnStartup.Checked.Value;
            _CurrentSettings.Visual.WordWrap = chkWrap.Checked.Value;
            // The two radio buttons share a group, so "not Prawler" means Standard. Only the
            // Prawler button has a change handler, which still fires when the selection moves to
            // Standard.
            _CurrentSettings.General.InstrumentType = rbtInstrumentTypePrawler.Checked ? GeneralSettings.InstrumentTypes.Prawler : GeneralSettings.InstrumentTypes.Standard;
        }

        /// <summary>
        /// Setting Result before Close makes ShowModal return Cancel, so ShowForm hands back the
        /// snapshot.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            Thread.Sleep(200);//This seems to fix the error when clicking the button twice quickly
            Close();
        }

        /// <summary>
        /// Setting Result before Close makes ShowModal return Ok, so ShowForm returns Commit
        /// together with the edited settings.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Ok;
            Thread.Sleep(200);//This seems to fix the error when clicking the button twice quickly
            Close();
        }

        /// <summary>
        /// Creates every control field and arranges them in nested TableLayouts, from top to
        /// bottom: the COM header, the line parameters in two columns, the colour swatches, the
        /// font, the font options, size and style, the preview, the general options and the
        /// Save/Cancel row. The labels use a monospace font padded with spaces so their right edges
        /// line up. This must run before anything else touches a control field.
        /// </summary>
        private void InitializeComponent()
        {
            #region UI Controls

            this.chkRentaTorSettings = new CheckBox() { Text = "RentaTor Settings" };
            this.cboPortName = new DropDown();
            this.cboBaudRate = new DropDown();
            this.cboParity = new DropDown();
            this.cboDataBits = new DropDown();
            this.cboStopBits = new DropDown();
            this.cboFlowControl = new DropDown();
            this.btnBackColor = new Button() { Text = "...", Width = 20 };
            this.txtBackColor = new TextBox() { ReadOnly = true, };
            this.btnTextColor = new Button() { Text = "...", Width = 20 };
            this.txtTextColor = new TextBox() { ReadOnly = true, };
            this.cboFont = new DropDown();
            this.chkMonospace = new CheckBox() { Text = "Monospace", };
            this.chkWrap = new CheckBox() { Text = "Wrap", };
            this.cboFontSize = new DropDown();
            this.cboFontStyle = new DropDown();
            this.txtPreview = new TextArea();
            this.chkShowSettingsOnStartup = new CheckBox() { Text = "Show settings on startup", };
            this.chkShowWarnings = new CheckBox() { Text = "Show Warnings" };
            this.chkCheckForUpdatesOnStartup = new CheckBox() { Text = "Check updates on startup" };
            this.btnSave = new Button() { Text = "Save" };
            this.btnCancel = new Button() { Text = "Cancel" };
            rbtInstrumentTypeStandard = new RadioButton() { Text = "Trap, WTS-LV, PPS, RAS, ITP, MMP" };
            rbtInstrumentTypePrawler = new RadioButton(rbtInstrumentTypeStandard) { Text = "Prawler" };
            #endregion

            Title = "Settings";
            Padding = 10;

            int iFontSize = 10;

            TableLayout tlCom = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "COM:",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "           ",
                                    Font = Fonts.Monospace(iFontSize),
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = chkRentaTorSettings,
                            },
                        }
                    },
                    null,
                }
            };

            TableLayout tlPort = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Port",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboPortName,
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Baud",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboBaudRate,
                            }
                        }
                    },
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "Parity",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboParity,
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Data",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboDataBits,
                            }
                        }
                    },
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Stop",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboStopBits,
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Flow",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboFlowControl,
                            }
                        }
                    },
                    null,
                }
            };

            TableLayout tlColors = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Back",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = txtBackColor,
                            },
                            new TableCell
                            {
                                Control = btnBackColor,
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Text",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = txtTextColor,
                            },
                            new TableCell
                            {
                                Control = btnTextColor,
                            },
                        }
                    },
                    null,
                }
            };

            TableLayout tlTerminal = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "Terminal:",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = new Label(),
                            },
                        }
                    },
                    null,
                }
            };

            TableLayout tlFont = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Font",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboFont,
                            }
                        }
                    },
                    null,
                }
            };

            TableLayout tlFontOptions = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "      ",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = chkMonospace
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "      ",
                                    Font = Fonts.Monospace(iFontSize),
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = chkWrap
                            }
                        }
                    },
                    null
                }
            };

            TableLayout tlFontSize = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "  Size",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboFontSize,
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = " Style",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right,
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = cboFontStyle,
                            }
                        }
                    },
                    null
                }
            };

            TableLayout tlPreviewLabel = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "Preview:",
                                    Font = Fonts.Monospace(iFontSize),
                                    VerticalAlignment = VerticalAlignment.Top,
                                    TextAlignment = TextAlignment.Right
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = new Label(),
                            },
                        }
                    },
                    null,
                }
            };

            TableLayout tlPreview = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = txtPreview
                            },
                        }
                    },
                    null,
                }
            };

            TableLayout tlGeneral = new TableLayout
            {
                Spacing = new Size(16, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = chkShowSettingsOnStartup
                            },
                            new TableCell
                            {
                                Control = new Label { Text = "Instrument Type:", }
                            },
                        }
                    },
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = chkShowWarnings
                            },
                            new TableCell
                            {
                                Control = rbtInstrumentTypeStandard
                            },
                        }
                    },
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = chkCheckForUpdatesOnStartup
                            },
                            new TableCell
                            {
                                Control = rbtInstrumentTypePrawler
                            },
                        }
                    },
                    null
                }
            };

            TableLayout tlButtons = new TableLayout
            {
                Spacing = new Size(2, 4),
                Rows =
                {
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "    ",
                                    Font = Fonts.Monospace(iFontSize),
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = btnSave
                            },
                            new TableCell
                            {
                                Control = new Label()
                                {
                                    Text = " ",
                                    Font = Fonts.Monospace(iFontSize),
                                },
                            },
                            new TableCell
                            {
                                ScaleWidth = true,
                                Control = btnCancel
                            },
                            new TableCell
                            {
                                Control = new Label
                                {
                                    Text = "    ",
                                    Font = Fonts.Monospace(iFontSize),
                                },
                            }
                        }
                    },
                    null
                }
            };

            Content = new TableLayout
            {
                Rows =
                {
                    new TableRow { Cells = { new TableCell { Control = tlCom } } },
                    new TableRow { Cells = { new TableCell { Control = tlPort } } },
                    new TableRow { Cells = { new TableCell { Control = new Label { Text = " " } } } },
                    new TableRow { Cells = { new TableCell { Control = tlTerminal } } },
                    new TableRow { Cells = { new TableCell { Control = tlColors } } },
                    new TableRow { Cells = { new TableCell { Control = tlFont } } },
                    new TableRow { Cells = { new TableCell { Control = tlFontOptions } } },
                    new TableRow { Cells = { new TableCell { Control = tlFontSize } } },
                    new TableRow { Cells = { new TableCell { Control = new Label { Text = " " } } } },
                    new TableRow { Cells = { new TableCell { Control = tlPreviewLabel } } },
                    new TableRow { Cells = { new TableCell { Control = tlPreview } } },
                    new TableRow { Cells = { new TableCell { Control = new Label { Text = " " } } } },
                    new TableRow { Cells = { new TableCell { Control = tlGeneral } } },
                    new TableRow { Cells = { new TableCell { Control = new Label { Text = " " } } } },
                    new TableRow { Cells = { new TableCell { Control = tlButtons } } },
                    null
                }
            };
        }
    }
}
