using System;
using System.IO.Ports;

namespace NetworkCOM
{
	public class ClassLibrary_Serial
	{
		private SerialPort port;

		public ClassLibrary_Serial(string portName, int baudRate)
		{
			port = new SerialPort(portName, baudRate);
			port.Open();
		}

		public void WriteData(ConsoleKeyInfo keyInfo)
		{
			port.Write(keyInfo.KeyChar.ToString());
		}

		// Never blocks: returns 0 while nothing has come, else the length of the text put in data.
		public int ReadData(ref string data)
		{
			if (port.BytesToRead == 0)
				return 0;

			data = port.ReadExisting();
			return data.Length;
		}
	}
}
