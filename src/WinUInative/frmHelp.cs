/*
 * A single window holding a web view that shows a help page. ShowForm creates the window on its
 * first call and loads the given URL. Every call then shows the window and restores it if
 * minimized. A different URL passed while the window exists is ignored. Closing the window clears
 * the instance, so the next ShowForm builds a fresh window.
 */
using Eto.Forms;
using System;

namespace WinUInative
{
    public class frmHelp : Form
    {
        #region Construction and Destruction Code

        private static frmHelp _Instance;

        public static void ShowForm(string _HelpURL)
        {
            if (_Instance == null)
            {
                _Instance = new frmHelp();
                // UriKind.Absolute makes a relative string throw UriFormatException before the
                // window is shown.
                _Instance.wbvHelp.Url = new Uri(_HelpURL, UriKind.Absolute);
            }
            _Instance.Show();
            if (_Instance.WindowState == WindowState.Minimized)
            {
                _Instance.WindowState = WindowState.Normal;
            }
        }

        private frmHelp()
        {
            InitializeComponent();
            Title = "TorsaNex - Help";
            Icon = Eto.Drawing.Icon.FromResource("WinUInative.Resources.TorsaNex_Uncompressed.ico");
            Load += FrmHelp_Load;
            Closed += FrmHelp_Closed;
        }

        #endregion Construction and Destruction Code

        #region Event Handling

        private void FrmHelp_Closed(object sender, EventArgs e)
        {
            _Instance = null;
        }

        private void FrmHelp_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handling

        #region Layout

        // NOTE: The following procedure is required by the Eto native component designer
        // It can be modified using the native component designer.
        // Do not modify it using the code editor.
        private Eto.Forms.WebView wbvHelp;

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            wbvHelp = new Eto.Forms.WebView();

            wbvHelp.Size = new Eto.Drawing.Size(1100, 720);
            Padding = 4;
            Content = new Eto.Forms.TableLayout
            {
                Rows =
            {
                new Eto.Forms.TableRow(
                    new Eto.Forms.TableCell(wbvHelp)
                )
            }
        };
        }

        #endregion Layout
    }
}
