using System;
using System.Drawing;
using System.Windows.Forms;

namespace Logic_Alternative
{
    public class LightTerminalControl : Panel
    {
        #region Fields

        private string _Text;

        #endregion

        #region Properties

        public string Text
        {
            get { return _Text; }
            // Setting the text sizes the scroll range to the text and invalidates the control so
            // the new content appears on the next paint.
            set { _Text = value; AutoScrollMinSize = TextRenderer.MeasureText(value, Font); Invalidate(); }
        }

        #endregion

        public LightTerminalControl()
        {
            // Double buffering stops flicker on repaint, and ResizeRedraw repaints the whole area
            // when the size changes.
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;

            // The scroll range starts at 600 by 600 pixels; setting Text gives it the text's size.
            this.AutoScrollMinSize = new Size(600, 600);
            this.VScroll = true;
            this.HScroll = true;

            this.BorderStyle = BorderStyle.FixedSingle;
        }

        #region Methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        //Scrolling changes the client area, so invalidate it and force a repaint.
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            this.Invalidate();
        }

        //All of the custom paints are in this function.
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The whole visible area is redrawn on every paint, so clear it first to remove the
            // previous text.
            e.Graphics.Clear(Color.White);

            e.Graphics.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);

            int horizontalScrollValue = this.HorizontalScroll.Value;
            int verticalScrollValue = this.VerticalScroll.Value;

            TextRenderer.DrawText(e.Graphics, Text, this.Font, new Rectangle(0, 0, this.Width + horizontalScrollValue, this.Height + verticalScrollValue), this.ForeColor, TextFormatFlags.Default);

        }

        #endregion
    }
}
