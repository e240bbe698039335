//===============================================================================
// Name: CustomMenuStrip
// Description: Activate on click without eating the click
//===============================================================================

using System;
using System.Windows.Forms;

namespace Logic
{
    public class CustomMenuStrip : MenuStrip
    {
        internal const uint WM_MOUSEACTIVATE = 0x0021;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_ACTIVATE = 1;

        /// <summary>
        /// The base strip answers WM_MOUSEACTIVATE first. An activate-and-eat reply is then turned
        /// into a plain activate, so the press that activates the window also reaches the strip.
        /// Other messages and replies pass through unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if ((m.Msg == WM_MOUSEACTIVATE) && (m.Result == (System.IntPtr)MA_ACTIVATEANDEAT))
            {
                m.Result = (System.IntPtr)MA_ACTIVATE;
                return;
            }
        }

    }
}
