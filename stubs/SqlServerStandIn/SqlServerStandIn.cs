// A stand-in for SQL Server, not SQL Server itself: it speaks only as much TDS as System.Data.SqlClient
// needs to call SPShowProvinces (PRELOGIN without encryption, a SQL login, one RPC call), and serves
// the provinces from a UTF-8 text file of Country,Province lines.
// Start: dotnet run --project stubs/SqlServerStandIn -- PORT DATABASE DATAFILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class SqlServerStandIn
{
	#region Member Variables
		// SQL_Latin1_General_CP1_CI_AS, given in the login reply and for the result column.
		private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	#endregion

	#region Public Methods
		public static void Main(string[] args)
		{
			Console.WriteLine("Listening on 127.0.0.1:" + Start(int.Parse(args[0]), args[1], args[2]));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Listens on 127.0.0.1:port (0 picks a free port) in the background and returns the port.
		/// </summary>
		public static int Start(int port, string database, string dataFile)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(async () => {
				while (true) {
					TcpClient client = await listener.AcceptTcpClientAsync();
					_ = Task.Run(() => Serve(client, database, dataFile));
				}
			});
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}
	#endregion

	#region Private Methods
		/// <summary>
		/// Answers one client's messages until it closes the connection or fails to log in.
		/// </summary>
		private static void Serve(TcpClient client, string database, string dataFile)
		{
			using (client)
			using (NetworkStream stream = client.GetStream()) {
				byte[] request;
				while ((request = Read(stream, out byte type)) != null) {
					BinaryWriter reply = new BinaryWriter(new MemoryStream());
					if (type == 0x12) {
						// PRELOGIN: VERSION 16.0 and ENCRYPTION as not supported, so no TLS follows.
						reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
					}
					else if (type == 0x10) {
						// LOGIN7: the database name's offset and length in characters stand at bytes 68 to 71.
						string loginDatabase = Encoding.Unicode.GetString(request, BitConverter.ToUInt16(request, 68), 2 * BitConverter.ToUInt16(request, 70));
						if (loginDatabase != database) {
							Error(reply, 0xFD, 4060, 1, 11, "Cannot open database \"" + loginDatabase + "\" requested by the login. The login failed.");
							Send(stream, reply);
							return;
						}
						// ENVCHANGE of the SQL collation, LOGINACK for TDS 7.4, DONE.
						reply.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
						reply.Write(collation);
						reply.Write(new byte[] { 0, 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 16, 0, 0, 0 });
						Done(reply, 0xFD, 0, 0);
					}
					else if (type == 0x03) {
						Call(reply, request, dataFile);
					}
					Send(stream, reply);
				}
			}
		}

		/// <summary>
		/// Answers an RPC call of SPShowProvinces @CountryName with the country's provinces in file order.
		/// </summary>
		private static void Call(BinaryWriter reply, byte[] request, string dataFile)
		{
			// Skip ALL_HEADERS, whose first four bytes give its length.
			int i = BitConverter.ToInt32(request, 0);
			string Text(int lengthSize)
			{
				int length = 2 * (lengthSize == 1 ? request[i] : BitConverter.ToUInt16(request, i));
				i += lengthSize + length;
				return Encoding.Unicode.GetString(request, i - length, length);
			}
			string procedure = Text(2);
			i += 2;
			string parameter = Text(1);
			// Past the status, the type NVARCHAR, its maximum length and its collation, the value's
			// length in bytes.
			string country = Encoding.Unicode.GetString(request, i + 11, BitConverter.ToUInt16(request, i + 9));
			if (procedure != "SPShowProvinces") {
				Error(reply, 0xFE, 2812, 62, 16, "Could not find stored procedure '" + procedure + "'.");
				return;
			}
			if (parameter != "@CountryName") {
				Error(reply, 0xFE, 8145, 2, 16, parameter + " is not a parameter for procedure SPShowProvinces.");
				return;
			}
			if (!File.Exists(dataFile)) {
				Error(reply, 0xFE, 208, 1, 16, "Invalid object name 'Province'.");
				return;
			}
			string[] provinces = File.ReadLines(dataFile).Select(line => line.Split(',', 2))
				.Where(pair => pair[0] == country).Select(pair => pair[1]).ToArray();
			// COLMETADATA: one nullable nvarchar(100) column ProvinceName.
			reply.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 1, 0, 0xE7, 200, 0 });
			reply.Write(collation);
			reply.Write((byte)12);
			reply.Write(Encoding.Unicode.GetBytes("ProvinceName"));
			foreach (string province in provinces) {
				reply.Write((byte)0xD1);
				reply.Write((ushort)(2 * province.Length));
				reply.Write(Encoding.Unicode.GetBytes(province));
			}
			Done(reply, 0xFE, 0x10, provinces.Length);
		}

		/// <summary>
		/// Writes an ERROR token, then a DONE or DONEPROC token that marks the error.
		/// </summary>
		private static void Error(BinaryWriter reply, byte done, int number, byte state, byte severity, string message)
		{
			reply.Write((byte)0xAA);
			reply.Write((ushort)(14 + 2 * message.Length));
			reply.Write(number);
			reply.Write(state);
			reply.Write(severity);
			reply.Write((ushort)message.Length);
			reply.Write(Encoding.Unicode.GetBytes(message));
			// No server or procedure name, line 1.
			reply.Write((ushort)0);
			reply.Write(1);
			Done(reply, done, 2, 0);
		}

		private static void Done(BinaryWriter reply, byte token, ushort status, long rowCount)
		{
			reply.Write(token);
			reply.Write(status);
			reply.Write((ushort)0);
			reply.Write(rowCount);
		}

		/// <summary>
		/// Reads one message, the payloads of its packets joined; null once the client has closed.
		/// </summary>
		private static byte[] Read(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do {
				if (stream.ReadAtLeast(header, 8, false) < 8) {
					return null;
				}
				type = header[0];
				byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
				stream.ReadExactly(payload);
				message.Write(payload);
			} while ((header[1] & 1) == 0);
			return message.ToArray();
		}

		/// <summary>
		/// Sends a reply as tabular result packets of at most 4096 bytes.
		/// </summary>
		private static void Send(Stream stream, BinaryWriter reply)
		{
			byte[] data = ((MemoryStream)reply.BaseStream).ToArray();
			for (int i = 0; i < data.Length; i += 4088) {
				int length = Math.Min(4088, data.Length - i);
				stream.Write(new byte[] { 4, (byte)(i + length == data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
				stream.Write(data, i, length);
			}
		}
	#endregion
}
