/*
 * Tests drive the window against a Python stub started on a fresh temporary path. They find each
 * control by type and pump the message loop until the label turns red or green.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MibeVio.Tests
{
	public class Form1Tests
	{
		private static T Find<T>(Form form) where T : Control
		{
			// Single throws if the form holds zero or several controls of type T.
			return form.Controls.OfType<T>().Single();
		}

		// Starts stubs/module.py on a fresh link, types it into the window, presses Start
		// and pumps the window until it shows a failure or the finished configuration.
		private static Label Configure(int moduleSpeed, out string moduleOutput)
		{
			string link = Path.Combine(Path.GetTempPath(), "ttyMODULE" + Guid.NewGuid().ToString("N"));
			string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/module.py");
			Process module = Process.Start(new ProcessStartInfo("python3", script + " " + link + " " + moduleSpeed)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			try
			{
				// Blocks until the stub prints its first line, so the form starts only after the
				// stub is running.
				module.StandardOutput.ReadLine();
				Form1 form = new Form1();
				form.Show();
				Find<ComboBox>(form).Text = link;
				Find<Button>(form).PerformClick();
				Label label = Find<Label>(form);
				Stopwatch watch = Stopwatch.StartNew();
				// Red and green are the colours the timer sets as it stops. After 90 seconds the
				// label is returned as it is and the asserts fail.
				while (label.ForeColor != Color.Red && label.ForeColor != Color.Green && watch.Elapsed.TotalSeconds < 90)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(50);
				}
				return label;
			}
			finally
			{
				module.Kill();
				// Reading after Kill collects everything the stub printed; the success test checks
				// its last line.
				moduleOutput = module.StandardOutput.ReadToEnd();
				File.Delete(link);
			}
		}

		[Fact]
		public void ListsThePorts()
		{
			Form1 form = new Form1();
			Assert.Equal(SerialPort.GetPortNames(), Find<ComboBox>(form).Items.Cast<string>());
		}

		[Fact]
		public void ConfiguresTheModuleAsSlaveAt9600()
		{
			string output;
			// The stub runs at 19200, not the window's 9600. The test still expects a green 9600
			// message and a final stub line with speed 9600.
			Label label = Configure(19200, out output);
			Assert.Equal("9600 set OK...", label.Text);
			Assert.Equal(Color.Green, label.ForeColor);
			Assert.EndsWith("ATL1 OK role=slave flow=off speed=9600\n", output);
		}

		[Fact]
		public void FailsWhenTheModuleAnswersAtNeither9600Nor19200()
		{
			// 38400 is neither speed named in the expected failure text.
			Label label = Configure(38400, out _);
			Assert.Equal("Connection failed at 9600 and 19200 check cable and restart program", label.Text);
			Assert.Equal(Color.Red, label.ForeColor);
		}
	}
}
