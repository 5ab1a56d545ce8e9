/*
 * Starts the Windows Forms app and runs Form1 on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

internal class Module1
{
	[STAThread]
	internal static int Main(string[] args)
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new MibeVio.Form1());
		return 0;
	}
}
