/*
 * A borderless progress dialog with no taskbar button that shows a bold caption, a description
 * line, a 0–100 progress bar and a cancel button, each kept centred by empty outer cells of the
 * table layout. The constructor fills the caption and description and decides whether cancel
 * starts enabled. Callers then drive the bar through Progress, or leave AutoProgress on to keep it
 * indeterminate. Pressing cancel only raises the Cancel event; closing the dialog is left to
 * whoever handles that event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Eto.Forms;
using Eto.Drawing;

namespace WinUInative
{
    public class frmAsync : Dialog
    {
        public frmAsync(string Title, string Description = "", bool AllowCancel = false)
        {
            InitializeComponent();
            btnCancel.Click += BtnCancel_Click;
            this.Title = Title;
            this.Description = Description;
            this.AllowCancel = AllowCancel;
            btnCancel.Text = "Cancel";
            // The bar starts determinate, yet _AutoProgress is still true here, so any writes to
            // Progress are ignored until AutoProgress is set to false.
            pgbProgress.Indeterminate = false;
        }

        // Public Properties
        public bool AutoProgress
        {
            get
            {
                return _AutoProgress;
            }

            set
            {
                _AutoProgress = value;
                // A value at or past the maximum is pinned back to MaxValue before the mode
                // changes.
                if (pgbProgress.Value >= pgbProgress.MaxValue)
                {
                    pgbProgress.Value = pgbProgress.MaxValue;
                }
                pgbProgress.Indeterminate = _AutoProgress;
            }
        }

        public bool AllowCancel
        {
            get
            {
                return btnCancel.Enabled;
            }

            set
            {
                btnCancel.Enabled = value;
            }
        }

        public int Progress
        {
            get
            {
                return pgbProgress.Value;
            }

            set
            {
                // While AutoProgress is on, writes are dropped rather than stored. Otherwise the
                // value is clamped to the bar's 0–100 range, so 150 becomes 100 and -5 becomes 0.
                if (!_AutoProgress)
                {
                    int NewValue = value;
                    if (NewValue < pgbProgress.MinValue)
                    {
                        NewValue = pgbProgress.MinValue;
                    }
                    if (NewValue > pgbProgress.MaxValue)
                    {
                        NewValue = pgbProgress.MaxValue;
                    }
                    pgbProgress.Value = NewValue;
                }
            }
        }

        public string Title
        {
            get
            {
                return lblCaption.Text;
            }

            set
            {
                lblCaption.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }

            set
            {
                lblDescription.Text = value;
            }
        }

        // Private Variables
        private bool _AutoProgress = true;

        // Events
        public event EventHandler<EventArgs> Cancel;

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Disabling the button first stops a second press from raising Cancel again. From here
            // on, AllowCancel reads false until a caller sets it back.
            btnCancel.Enabled = false;
            btnCancel.Text = "Canceling...";
            Cancel?.Invoke(this, e);
        }

        private Eto.Forms.Label lblCaption;
        private Eto.Forms.Label lblDescription;
        private Eto.Forms.ProgressBar pgbProgress;
        private Eto.Forms.Button btnCancel;
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.lblCaption = new Eto.Forms.Label();
            this.lblDescription = new Eto.Forms.Label();
            this.pgbProgress = new Eto.Forms.ProgressBar();
            this.btnCancel = new Eto.Forms.Button();
            this.ShowInTaskbar = false;
            this.Maximizable = false;
            this.Minimizable = false;
            this.Resizable = false;
            this.WindowStyle = Eto.Forms.WindowStyle.None;



            //'lblCaption
            this.lblCaption.Text = "Loading ...";
            this.lblCaption.Font = new Eto.Drawing.Font(this.lblDescription.Font.Family, this.lblDescription.Font.Size, FontStyle.Bold);
            this.lblCaption.TextAlignment = Eto.Forms.TextAlignment.Center;
            //'lblDescription
            this.lblDescription.Text = " ";
            this.lblDescription.TextAlignment = Eto.Forms.TextAlignment.Center;
            //'pgbProgress
            this.pgbProgress.MinValue = 0;
            this.pgbProgress.MaxValue = 100;
            this.pgbProgress.Value = 0;
            this.pgbProgress.Width = 140;
            this.pgbProgress.Height = 20;
            //'btnCancel
            this.btnCancel.Text = "Cancel";
            this.Content = new Eto.Forms.TableLayout
            {
                Spacing = new Size(4, 4),
                Rows =
    {
          null,
          new Eto.Forms.TableRow { Cells = { null, this.lblCaption, null } },
          new Eto.Forms.TableRow { Cells = { null, this.lblDescription, null } },
          new Eto.Forms.TableRow { Cells = { null, this.pgbProgress, null } },
          new Eto.Forms.TableRow { Cells = { null, this.btnCancel, null } },
          new Eto.Forms.TableRow { Cells = { null, new Eto.Forms.Panel {Height = 8 }, null } }, null
    }
            };
        }
    }
}
