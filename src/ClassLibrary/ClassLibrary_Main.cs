/*
 * Bridges serial ports to TCP by giving each serial port a background thread that listens on every
 * interface at the base network port plus that port's index. For each accepted client, the thread
 * opens the serial port at 115200 baud. It copies serial output to the client in the background
 * while copying client input to the serial port on the thread itself. When that input copy ends or
 * fails, both the client and the serial port are disposed and the thread accepts the next client.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetworkCOM
{
	public class ClassLibrary_Main
	{
		public static string htmlPageInfo = "\r\n\r\nARGUMENTS\r\n[base network port] [serial port]: the base is 65000 when absent or not a number; without a serial port name, every port the system reports is used.  The serial port at index i of that list is reached on network port base + i, at 115200 baud.\r\n";

		private string[] serialPortName;
		private int networkPortNumberBase;

		public ClassLibrary_Main(string[] serialPortName, int networkPortNumberBase)
		{
			this.serialPortName = serialPortName;
			this.networkPortNumberBase = networkPortNumberBase;
		}

		// One thread per serial port; timeout is the serial write timeout in milliseconds.
		public void StartThreads(int timeout)
		{
			for (int i = 0; i < serialPortName.Length; i++)
			{
				// Each lambda captures its own copy of the index, because a captured i would be
				// read after the loop has moved on.
				int index = i;
				// Background threads do not keep the process alive once its foreground threads
				// end.
				new Thread(() => Listen(serialPortName[index], networkPortNumberBase + index, timeout)) { IsBackground = true }.Start();
			}
		}

		// Serves one network connection at a time; a later one waits until the current one has closed.
		private void Listen(string portName, int networkPort, int timeout)
		{
			TcpListener listener = new TcpListener(IPAddress.Any, networkPort);
			listener.Start();

			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (SerialPort port = new SerialPort(portName, 115200))
				{
					Console.WriteLine(DateTime.Now.ToString() + ":" + "Network port '" + networkPort + "' connected to '" + portName + "'.");
					try
					{
						// The write timeout is set before Open, so a stalled serial write throws
						// after that many milliseconds.
						port.WriteTimeout = timeout;
						port.Open();
						port.BaseStream.CopyToAsync(client.GetStream());
						client.GetStream().CopyTo(port.BaseStream);
					}
					catch (Exception e)
					{
						// A serial port that cannot be opened is only logged here: the client is
						// still closed and the loop goes on to accept again.
						Console.WriteLine(DateTime.Now.ToString() + ":" + "Serial port '" + portName + "': " + e.Message);
					}
				}
				Console.WriteLine(DateTime.Now.ToString() + ":" + "Network port '" + networkPort + "' closed.");
			}
		}
	}
}
