/*
 * Starts the Windows Forms application by building the main form from the command-line arguments,
 * routing UI-thread and unhandled exceptions to that form's handlers, and running the form.
 */
using System;
using System.Windows.Forms;

namespace WinUI
{
    static class Program
    {
        private static frmMain _frm = null;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			_frm = new frmMain(args);
			// The handlers are attached before Application.Run, so exceptions raised during the
			// message loop reach the form.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(_frm.Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(_frm.CurrentDomain_UnhandledException);
			Application.Run(_frm);
		}
    }
}
