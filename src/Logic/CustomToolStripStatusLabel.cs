/*
 * Draws the label's text with an end ellipsis when it does not fit the item's size, in place of
 * the base painting, and sets a 4-pixel top margin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Logic
{
    public class CustomToolStripStatusLabel : ToolStripStatusLabel
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            TextFormatFlags tff = TextFormatFlags.EndEllipsis;

            var rect = new Rectangle(0, 0, Bounds.Width, Bounds.Height);

            TextRenderer.DrawText(e.Graphics, Text, Font, rect, ForeColor, tff);
        }

        protected override Padding DefaultMargin
        {
            get { return new Padding(0, 4, 0, 0); }
        }
    }
}
