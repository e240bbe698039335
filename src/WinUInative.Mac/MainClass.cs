using System;
using Eto;
using Eto.Forms;

namespace WinUInative.Mac;
/// <summary>
/// Entry class for the Mac build; hosts frmMain on Eto's 64-bit Mac platform.
/// </summary>
class MainClass
{
	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	[STAThread]
	public static void Main(string[] args)
	{
		try
		{
			// the platform to use
			new Application(Platforms.Mac64)
			// run the application
			.Run(new frmMain(args));
		}
		catch (Exception ex)
		{
			// Any startup failure is only printed; the process then exits normally.
			Console.WriteLine(ex.ToString());
		}
	}

}
