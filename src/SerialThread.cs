/*
 * Sets up a serial-attached device through a fixed chain of AT commands, and reports progress only
 * through the static message and messageId fields. Open builds the port from comPort and baudRate,
 * then Connect probes at 9600 and then at 19200 baud. After that it sends ATZ0, closes and
 * reconnects, then sends ATR1, ATC0 and ATL1 in order. Each command is written, followed by a
 * one-second wait, and its reply is read through Read(string) and checked for "ok". Any failure
 * stops the chain with messageId 5, and after the first successful connection a failure also
 * closes the port.
 */
using System.IO.Ports;
using System.Threading;

internal class SerialThread
{
	private static bool _continue;

	private static SerialPort _serialPort;

	public static string message;

	public static int messageId;

	public static string comPort;

	public static int baudRate;

	/// <summary>
	/// Lowercasing the reply lets every "ok" check match either case.
	/// </summary>
	private static string writeATOK()
	{
		checked
		{
			_serialPort.DiscardInBuffer();
			_serialPort.DiscardOutBuffer();
			_serialPort.Write("AT\r\n");
			Thread.Sleep(1000);
			return Read("AT\r\n").ToLower();
		}
	}

	/// <summary>
	/// Returns true once a reply containing "ok" arrives, leaving the port open and baudRate set to
	/// the rate that worked.
	/// </summary>
	private static bool Connect()
	{
		_serialPort.ReadTimeout = 15000;
		_serialPort.WriteTimeout = 1000;
		baudRate = 9600;
		_serialPort.BaudRate = baudRate;
		message = "Connecting at 9600...";
		messageId = 1;
		// Closing first lets Connect run again after a reset, since SerialPort.Open throws on a
		// port that is already open.
		if (_serialPort.IsOpen)
		{
			_serialPort.Close();
			Thread.Sleep(1000);
		}
		_serialPort.Open();
		int attempts = 0;
		string response = "";
		// The first pass only waits and sends, because response starts empty. The second pass
		// checks that reply and sends once more if it lacked "ok". At most two probes go out, and
		// the last one is judged after the loop.
		do
		{
			attempts++;
			if (response.Contains("ok"))
			{
				break;
			}
			Thread.Sleep(1000);
			response = writeATOK();
		}
		while (attempts < 2);
		if (!response.Contains("ok"))
		{
			message = "No signal at 9600.. trying at 19200";
			messageId = 2;
			baudRate = 19200;
			_serialPort.BaudRate = baudRate;
			_serialPort.Close();
			Thread.Sleep(2000);
			_serialPort.Open();
			attempts = 0;
			// response still holds the failed 9600 reply, so both passes here send a probe before
			// any result is checked.
			do
			{
				attempts++;
				if (response.Contains("ok"))
				{
					break;
				}
				response = writeATOK();
			}
			while (attempts < 2);
			if (!response.Contains("ok"))
			{
				message = "Connection failed at 9600 and 19200 check cable and restart program";
				messageId = 5;
				return false;
			}
			message = "Connected at 19200";
			messageId = 2;
			return true;
		}
		message = "Connected at 9600";
		messageId = 2;
		return true;
	}

	private static string writeATZ0()
	{
		checked
		{
			_serialPort.DiscardInBuffer();
			_serialPort.DiscardOutBuffer();
			_serialPort.Write("ATZ0\r");
			Thread.Sleep(1000);
			return Read("ATZ0\r").ToLower();
		}
	}

	/// <summary>
	/// With clearBuf false, bytes already buffered stay in place and are counted into the echo that
	/// Read skips.
	/// </summary>
	private static string writeATR1(bool clearBuf)
	{
		checked
		{
			if (clearBuf)
			{
				_serialPort.DiscardInBuffer();
				_serialPort.DiscardOutBuffer();
			}
			_serialPort.Write("ATR1\r");
			Thread.Sleep(1000);
			return Read("ATR1\r").ToLower();
		}
	}

	private static string writeATL1()
	{
		checked
		{
			_serialPort.DiscardInBuffer();
			_serialPort.DiscardOutBuffer();
			_serialPort.Write("ATL1\r");
			Thread.Sleep(1000);
			return Read("ATL1\r").ToLower();
		}
	}

	private static string writeATR0(bool clearBuf)
	{
		checked
		{
			if (clearBuf)
			{
				_serialPort.DiscardInBuffer();
				_serialPort.DiscardOutBuffer();
			}
			_serialPort.Write("ATR0\r");
			Thread.Sleep(1000);
			return Read("ATR0\r").ToLower();
		}
	}

	private static string writeATC0(bool clearBuf)
	{
		checked
		{
			if (clearBuf)
			{
				_serialPort.DiscardInBuffer();
				_serialPort.DiscardOutBuffer();
			}
			_serialPort.Write("ATC0\r");
			Thread.Sleep(1000);
			return Read("ATC0\r").ToLower();
		}
	}

	/// <summary>
	/// Reads only what is already buffered, without waiting, so callers sleep first. The first
	/// input.Length + 2 characters are taken as the echoed command and dropped. For "ATZ0\r" that
	/// is 7 characters, and the rest becomes the reply. With nothing buffered it returns an empty
	/// string.
	/// </summary>
	public static string Read(string input)
	{
		string response = "";
		string echo = "";
		int bytesToRead = _serialPort.BytesToRead;
		checked
		{
			int echoLength = input.Length + 2;
			if (bytesToRead > 0)
			{
				do
				{
					if (echoLength-- > 0)
					{
						echo += _serialPort.ReadChar();
					}
					else
					{
						response += (char)_serialPort.ReadChar();
					}
					bytesToRead = _serialPort.BytesToRead;
				}
				while (bytesToRead > 0);
			}
			return response;
		}
	}

	public static void Read()
	{
		checked
		{
			while (true)
			{
				_serialPort.ReadByte();
			}
		}
	}

	/// <summary>
	/// comPort must be set before this call. The baudRate used here is replaced by Connect, which
	/// always starts at 9600.
	/// </summary>
	public static void Open()
	{
		_serialPort = new SerialPort();
		_serialPort.PortName = comPort;
		_serialPort.BaudRate = baudRate;
		_serialPort.Parity = Parity.None;
		_serialPort.DataBits = 8;
		_serialPort.StopBits = StopBits.One;
		_serialPort.Handshake = Handshake.None;
		_serialPort.RtsEnable = true;
		if (Connect())
		{
			Thread.Sleep(5000);
			message = "Resetting to factory..";
			messageId = 1;
			checked
			{
				if (writeATZ0().Contains("ok"))
				{
					message = "Reset to factory ok.. reconnecting";
					messageId = 1;
					// The port is closed so that the second Connect reopens it after the reset.
					_serialPort.Close();
					Thread.Sleep(1000);
					Thread.Sleep(1000);
					if (Connect())
					{
						message = "Setting to slave...";
						messageId = 1;
						if (writeATR1(true).Contains("ok"))
						{
							message = "Slave set OK...";
							messageId = 1;
							Thread.Sleep(1000);
							message = "Disabling flow control...";
							messageId = 1;
							if (writeATC0(true).Contains("ok"))
							{
								message = "FLow control disabled OK - waiting for reset...";
								messageId = 1;
								Thread.Sleep(5000);
								message = "Setting to 9600...";
								messageId = 1;
								// ATL1 is the last step. messageId 4 is set only when the whole
								// chain succeeds, and the port is closed on both outcomes.
								if (writeATL1().Contains("ok"))
								{
									message = "9600 set OK...";
									messageId = 4;
									_serialPort.Close();
								}
								else
								{
									message = "Failed to set 9600 - check cable and restart program";
									messageId = 5;
									_serialPort.Close();
								}
							}
							else
							{
								message = "Failed to disable flow control - check cable and restart program";
								messageId = 5;
								_serialPort.Close();
							}
						}
						else
						{
							message = "Failed to set slave - check cable and restart program";
							messageId = 5;
							_serialPort.Close();
						}
					}
					else
					{
						message = "Failed to set slave - check cable and restart program";
						messageId = 5;
						_serialPort.Close();
					}
				}
				else
				{
					message = "Failed to reset to factory - check cable and restart program";
					messageId = 5;
					_serialPort.Close();
				}
			}
		}
	}
}
