//===============================================================================
// Name: CustomToolStrip
// Description: Activate on click without eating the click
//===============================================================================

using System.Windows.Forms;

namespace Logic
{
    public class CustomToolStrip : ToolStrip
    {
        internal const uint WM_MOUSEACTIVATE = 0x0021;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_ACTIVATE = 1;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // When the base handler answered WM_MOUSEACTIVATE with activate-and-eat, the reply
            // becomes plain activate, so the first click on an inactive window also triggers the
            // tool strip item.
            if ((m.Msg == WM_MOUSEACTIVATE) && (m.Result == (System.IntPtr)MA_ACTIVATEANDEAT))
            {
                m.Result = (System.IntPtr)MA_ACTIVATE;
                return;
            }
        }

    }
}
