/*
 * Starts a service that redirects traffic between network connections and serial ports. Main takes
 * an optional base network port (default 65000) and an optional serial port name from the
 * arguments. Without a name, it uses every port the machine reports. The constructor prints help
 * text and starts the ClassLibrary_Main threads, which do the work. Main then only sleeps to keep
 * the process alive.
 */
using System;
using System.IO.Ports;
using System.Threading;


namespace NetworkCOM
{
	class TelnetProgramDebug
	{
		private const int BAUD_RATE_DEFAULT = 115200;

		private ClassLibrary_Main cl_COM;
		/// <summary>
		/// Static, so Main can pass it to TryParse as an out argument; the constructor parameter
		/// with the same name hides it there.
		/// </summary>
		private static int networkPortNumberBase = 65000;
		private static string SerialData = string.Empty;


		[STAThread]
		static void Main(string[] args)
		{
			string[] serialPortName;
			bool success;

			
			if (args.Length > 0)
			{
				// TryParse sets the value to 0 when parsing fails, so the default is restored
				// below.
				success = Int32.TryParse(args[0].Trim(), out networkPortNumberBase);
				if (!success)
					networkPortNumberBase = 65000;
			}
			else
				networkPortNumberBase = 65000;


			if (args.Length > 1)
			{
				// A one-element array limits the service to the named port.
				serialPortName = new string[1];
				serialPortName[0] = args[1].Trim();
			}
			else
			{
				// Get all available ports.
				serialPortName = SerialPort.GetPortNames();
			}


			TelnetProgramDebug prog = new TelnetProgramDebug(serialPortName, networkPortNumberBase);


			int count = 0;
			// Each Sleep lasts int.MaxValue milliseconds, about 24.8 days.
			while (count < int.MaxValue)
			{
				Thread.Sleep(int.MaxValue);
				count++;
			}
		}


		private TelnetProgramDebug(string[] serialPortName, int networkPortNumberBase)
		{
			Console.WriteLine(DateTime.Now.ToString() + ' ' + "NetworkCOM:Starting up...\r\n\r\nHELP\r\nThis service listens for incoming TELNET network connections.  When a connection on the network port is received, the corresponding serial port is opened and the data between the two ports is redirected.  When the network connection is closed, the serial port is closed and the service begins listening for another network connection.\r\n\r\nSETTINGS\r\nAdd the service to the Windows Firewall exceptions. On 32-bit Windows, add 'C:\\Program Files\\SourceForge.Net\\NetworkCOM\\NetworkCOM_Service.exe' program.  \r\nOn 64-bit Windows, add 'C:\\Program Files (x86)\\SourceForge.Net\\NetworkCOM\\NetworkCOM_Service.exe' program.  \r\n\r\nAlso in the Windows Event Viewer 'Application' area, select 'Properties' and change the 'When Maximum log size is reached' setting to 'Overwrite events as needed'\r\n\r\nIf using TeraTerm terminal program the 'EnableLineMode' setting must be 'off' and the 'TelKeepAliveInterval' must be '30' in the TERATERM.INI file" + ClassLibrary_Main.htmlPageInfo);

			// Construct COM object library.
			cl_COM = new ClassLibrary_Main(serialPortName, networkPortNumberBase);


			// Start threads.
			Console.WriteLine(DateTime.Now.ToString() + ":" + "Found " + serialPortName.Length + " serial ports. Listening for network connections; base network port '" + networkPortNumberBase + "'...");
			cl_COM.StartThreads(10000);
		}
	}
}
