/*
 * Tests the serial wrapper and the TCP bridge against a Python stub that stands in as a serial
 * device at a temporary path. Each test waits for the stub to create that path before using it.
 * The assertions expect the stub to answer each byte in upper case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace NetworkCOM
{
	public class BridgeTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random device path.
		/// </summary>
		private string devicePath = Path.GetTempPath() + Path.GetRandomFileName();
		private Process device;

		private void StartDevice()
		{
			device = Process.Start("python3", new[] { AppContext.BaseDirectory + "../../../../stubs/serial_device.py", devicePath });
			// Waits up to 5 seconds for the stub to create the path.
			SpinWait.SpinUntil(() => File.Exists(devicePath), 5000);
		}

		public void Dispose()
		{
			// The device is null in a test that never started it.
			device?.Kill();
			File.Delete(devicePath);
		}

		// Runs TelnetProgramDebug's own Main on the device path.
		private int StartTelnet()
		{
			// Binding port 0 makes the system pick a free port, which is then released so that
			// Main can listen on it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int networkPort = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			MethodInfo main = Assembly.Load("TelnetProgramDebug").GetType("NetworkCOM.TelnetProgramDebug").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			// Main runs on a pool thread so the test can go on while it serves.
			ThreadPool.QueueUserWorkItem(state => main.Invoke(null, new object[] { new[] { networkPort.ToString(), devicePath } }));
			return networkPort;
		}

		private static TcpClient Connect(int networkPort)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					return new TcpClient("127.0.0.1", networkPort) { ReceiveTimeout = 5000 };
				}
				catch (SocketException) when (i < 100)
				{
					Thread.Sleep(50);
				}
			}
		}

		private static string Exchange(int networkPort, string text)
		{
			using (TcpClient client = Connect(networkPort))
			{
				byte[] buffer = Encoding.ASCII.GetBytes(text);
				client.GetStream().Write(buffer);
				// The reply must be as long as the text sent; a shorter reply fails after the
				// 5-second receive timeout.
				client.GetStream().ReadExactly(buffer);
				return Encoding.ASCII.GetString(buffer);
			}
		}

		[Fact]
		public void SerialWritesKeyAndReadsAnswer()
		{
			StartDevice();
			ClassLibrary_Serial cls = new ClassLibrary_Serial(devicePath, 115200);
			string data = "none";
			// Nothing has been sent yet, so ReadData returns 0 and leaves data untouched.
			Assert.Equal(0, cls.ReadData(ref data));
			Assert.Equal("none", data);

			cls.WriteData(new ConsoleKeyInfo('h', ConsoleKey.H, false, false, false));
			int count = 0;
			SpinWait.SpinUntil(() => (count = cls.ReadData(ref data)) > 0, 5000);
			Assert.Equal(1, count);
			Assert.Equal("H", data);
		}

		[Fact]
		public void TelnetBridgesOneConnectionAfterAnother()
		{
			StartDevice();
			int networkPort = StartTelnet();
			Assert.Equal("ABC", Exchange(networkPort, "abc"));
			// The second exchange passes only if the listener accepts again after the first client
			// has closed.
			Assert.Equal("DEF", Exchange(networkPort, "def"));
		}

		[Fact]
		public void TelnetClosesConnectionWithoutSerialPortAndListensOn()
		{
			// With no device started, opening the serial port fails and the bridge closes the
			// connection, so Read returns 0.
			int networkPort = StartTelnet();
			using (TcpClient client = Connect(networkPort))
				Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));

			StartDevice();
			Assert.Equal("ABC", Exchange(networkPort, "abc"));
		}
	}
}
