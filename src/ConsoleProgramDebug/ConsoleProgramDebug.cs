/*
 * Bridges the console to a serial port at 115200 baud. The constructor runs an endless polling
 * loop that sends each keypress to the port and prints any received serial text, so construction
 * never returns.
 */
using System;
using System.IO.Ports;

using NetworkCOM;

namespace NetworkCOM
{
	class ConsoleProgramDebug
	{
		private ClassLibrary_Serial cls;
		private string SerialData;

		[STAThread]
		static void Main(string[] args)
		{
			new ConsoleProgramDebug();
		}

		private ConsoleProgramDebug()
		{
			SerialData = string.Empty;
			cls = new ClassLibrary_Serial("COM39",115200);

			ConsoleKeyInfo keyInfo;

			while (true)
			{
				if (Console.KeyAvailable)
				{                
					keyInfo = Console.ReadKey(true);
					cls.WriteData(keyInfo);
				}

				// ReadData fills SerialData through the ref argument, and the text is printed only
				// when the returned count is positive.
				if (cls.ReadData(ref SerialData) > 0)
					Console.Write(SerialData);
			}
		}
	}
}
