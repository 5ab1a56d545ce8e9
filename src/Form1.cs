/*
 * A window lists the serial port names, hands the typed port and 9600 baud to SerialThread.Open on
 * a background thread, then polls SerialThread's static message fields every 200 ms into a label.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace MibeVio
{
	public class Form1 : Form
	{
		private ComboBox comboBox1;

		private Button button1;

		private Label label1;

		private System.Windows.Forms.Timer timer1;

		public Form1()
		{
			InitializeComponent();
			comboBox1.Items.AddRange(SerialPort.GetPortNames());
		}

		private void InitializeComponent()
		{
			comboBox1 = new ComboBox();
			button1 = new Button();
			label1 = new Label();
			timer1 = new System.Windows.Forms.Timer();
			comboBox1.DropDownStyle = ComboBoxStyle.DropDown;
			comboBox1.Location = new Point(12, 12);
			comboBox1.Size = new Size(200, 21);
			button1.Location = new Point(220, 11);
			button1.Size = new Size(75, 23);
			button1.Text = "Start";
			button1.Click += button1_Click;
			label1.Location = new Point(12, 45);
			label1.Size = new Size(400, 40);
			timer1.Interval = 200;
			timer1.Tick += timer1_Tick;
			ClientSize = new Size(424, 95);
			Controls.Add(comboBox1);
			Controls.Add(button1);
			Controls.Add(label1);
			Text = "MibeVio";
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// The combo box uses the DropDown style, so any typed name is passed, not only a
			// listed port.
			SerialThread.comPort = comboBox1.Text;
			SerialThread.baudRate = 9600;
			// The button stays disabled, so only one thread starts per window.
			button1.Enabled = false;
			Thread thread = new Thread(SerialThread.Open);
			thread.IsBackground = true;
			thread.Start();
			timer1.Start();
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			label1.Text = SerialThread.message;
			// Polling stops only at messageId 5 (red) or 4 (green); any other value keeps the
			// label updating.
			if (SerialThread.messageId == 5)
			{
				label1.ForeColor = Color.Red;
				timer1.Stop();
			}
			else if (SerialThread.messageId == 4)
			{
				label1.ForeColor = Color.Green;
				timer1.Stop();
			}
		}
	}
}
