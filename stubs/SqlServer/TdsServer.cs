// Stand-in for SQL Server, which can't be had here. It speaks TDS 7.4 on localhost:1433 (no
// encryption, SQL and integrated logins taken without judging them) and hands each statement
// on to SQLite: one in-memory SQLite database a database name. At start it runs the T-SQL schema
// script it is given, batch by batch (GO), where CREATE DATABASE and USE pick the database and
// CREATE PROCEDURE keeps the procedure's body to run when it is called by name. Every result
// column comes back as NVARCHAR; a failed statement comes back as a TDS error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
	class TdsServer
	{
		static readonly Dictionary<string, SqliteConnection> databases = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly object sqlite = new object();

		static void Main(string[] args)
		{
			string database = "master";
			string script = Regex.Replace(File.ReadAllText(args[0]), @"--.*$", "", RegexOptions.Multiline);
			foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				Match use = Regex.Match(batch, @"^\s*(CREATE\s+DATABASE|USE)\s+(\w+)\s*$", RegexOptions.IgnoreCase);
				if (use.Success)
					Open(database = use.Groups[2].Value);
				else if (batch.Trim().Length > 0)
					Run(database, batch, new Dictionary<string, object>(), null);
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on localhost:1433");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static SqliteConnection Open(string database)
		{
			// One lock covers every database, so statements from all connections run one at a
			// time, where SQL Server runs them side by side.
			lock (sqlite)
			{
				SqliteConnection connection;
				if (!databases.TryGetValue(database, out connection))
				{
					connection = new SqliteConnection("Data Source=:memory:");
					connection.Open();
					databases[database] = connection;
				}
				return connection;
			}
		}

		/// <summary>Runs SQL in a database, or keeps a procedure; writes the rows of the last result.</summary>
		static void Run(string database, string sql, Dictionary<string, object> parameters, BinaryWriter response)
		{
			Match procedure = Regex.Match(sql, @"^\s*CREATE\s+PROC(EDURE)?\s+(\w+).*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (procedure.Success)
			{
				// Only the body after AS is kept; the declared parameters, their types and
				// defaults are dropped, so an omitted parameter gets no default, unlike in SQL
				// Server.
				procedures[database + "." + procedure.Groups[2].Value] = procedure.Groups[3].Value;
				return;
			}
			lock (sqlite)
				using (SqliteCommand command = new SqliteCommand(sql, Open(database)))
				{
					foreach (KeyValuePair<string, object> parameter in parameters)
						command.Parameters.AddWithValue(parameter.Key, parameter.Value);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						if (response == null || reader.FieldCount == 0)
							return;
						response.Write((byte)0x81);   // COLMETADATA
						response.Write((ushort)reader.FieldCount);
						for (int i = 0; i < reader.FieldCount; i++)
						{
							response.Write(0u);
							response.Write((ushort)0x0001);   // nullable
							WriteNVarCharType(response);
							WriteBVarChar(response, reader.GetName(i));
						}
						while (reader.Read())
						{
							response.Write((byte)0xD1);   // ROW
							for (int i = 0; i < reader.FieldCount; i++)
							{
								if (reader.IsDBNull(i))
									response.Write((ushort)0xFFFF);
								else
								{
									byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i)));
									response.Write((ushort)value.Length);
									response.Write(value);
								}
							}
						}
					}
				}
		}

		static void Serve(TcpClient client)
		{
			string database = "master";
			using (client)
			using (NetworkStream stream = client.GetStream())
				try
				{
					while (true)
					{
						byte type;
						byte[] message = ReadMessage(stream, out type);
						if (message == null)
							return;
						MemoryStream buffer = new MemoryStream();
						BinaryWriter response = new BinaryWriter(buffer, Encoding.Unicode);
						BinaryReader request = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
						if (type == 0x12)
							response.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });   // PRELOGIN: version, no encryption
						else if (type == 0x10)
							database = Login(message, response);
						else if (type == 0x01 || type == 0x03)
						{
							request.ReadBytes((int)request.ReadUInt32() - 4);   // ALL_HEADERS
							bool rpc = type == 0x03;
							try
							{
								if (rpc)
									Call(database, request, response);
								else
									Run(database, Encoding.Unicode.GetString(request.ReadBytes((int)(message.Length - request.BaseStream.Position))), new Dictionary<string, object>(), response);
								WriteDone(response, rpc, 0);
							}
							catch (Exception e)
							{
								// Rows already written for the failed statement are thrown away,
								// so the client gets only the error, where SQL Server sends the
								// rows produced before it.
								buffer.SetLength(0);
								WriteError(response, e.Message);
								WriteDone(response, rpc, 0x0002);
							}
						}
						else
							WriteDone(response, false, 0x0020);   // attention
						WritePackets(stream, buffer.ToArray());
					}
				}
				catch (IOException)
				{
				}
		}

		static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(stream, header))
					return null;
				type = header[0];
				byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(stream, payload))
					return null;
				message.Write(payload, 0, payload.Length);
			} while ((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		static bool ReadFully(Stream stream, byte[] buffer)
		{
			for (int read = 0, n; read < buffer.Length; read += n)
				if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
					return false;
			return true;
		}

		static void WritePackets(Stream stream, byte[] message)
		{
			const int size = 4096 - 8;
			for (int offset = 0, id = 1; offset < message.Length || offset == 0; offset += size, id++)
			{
				int length = Math.Min(size, message.Length - offset);
				bool last = offset + length >= message.Length;
				stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id, 0 }, 0, 8);
				stream.Write(message, offset, length);
				if (last)
					break;
			}
		}

		/// <summary>LOGIN7: takes the database it names and acknowledges the login.</summary>
		static string Login(byte[] message, BinaryWriter response)
		{
			int offset = BitConverter.ToUInt16(message, 68), length = BitConverter.ToUInt16(message, 70);
			string database = length > 0 ? Encoding.Unicode.GetString(message, offset, 2 * length) : "master";
			// A database that does not exist is created here, where SQL Server would refuse the
			// login.
			Open(database);
			byte[] name = Encoding.Unicode.GetBytes(database);
			response.Write((byte)0xE3);   // ENVCHANGE: database
			response.Write((ushort)(3 + name.Length));
			response.Write((byte)1);
			WriteBVarChar(response, database);
			response.Write((byte)0);
			response.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });   // ENVCHANGE: collation
			response.Write((byte)0xAD);   // LOGINACK
			byte[] program = Encoding.Unicode.GetBytes("SqlServer stand-in");
			response.Write((ushort)(10 + program.Length));
			response.Write((byte)1);
			response.Write(new byte[] { 0x74, 0, 0, 0x04 });
			WriteBVarChar(response, "SqlServer stand-in");
			response.Write(new byte[] { 11, 0, 0, 0 });
			WriteDone(response, false, 0);
			return database;
		}

		/// <summary>RPC: sp_executesql, or a procedure of the schema by name.</summary>
		static void Call(string database, BinaryReader request, BinaryWriter response)
		{
			ushort nameLength = request.ReadUInt16();
			string name = nameLength == 0xFFFF ? (request.ReadUInt16() == 10 ? "sp_executesql" : "?")
				: Encoding.Unicode.GetString(request.ReadBytes(2 * nameLength));
			request.ReadUInt16();   // option flags
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while (request.BaseStream.Position < request.BaseStream.Length)
			{
				string parameter = Encoding.Unicode.GetString(request.ReadBytes(2 * request.ReadByte()));
				request.ReadByte();   // status flags
				parameters.Add(new KeyValuePair<string, object>(parameter, ReadValue(request)));
			}
			Dictionary<string, object> named = new Dictionary<string, object>();
			string sql;
			if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				sql = (string)parameters[0].Value;
				for (int i = 2; i < parameters.Count; i++)
					named[parameters[i].Key] = parameters[i].Value;
			}
			else if (procedures.TryGetValue(database + "." + name, out sql))
				foreach (KeyValuePair<string, object> parameter in parameters)
					named[parameter.Key] = parameter.Value;
			else
				throw new ApplicationException("Could not find stored procedure '" + name + "'.");
			Run(database, sql, named, response);
			response.Write((byte)0x79);   // RETURNSTATUS
			// The return status is always 0 and no output parameter comes back, whatever the
			// procedure does.
			response.Write(0);
		}

		/// <summary>A parameter value: the character and integer types the clients send.</summary>
		static object ReadValue(BinaryReader request)
		{
			byte type = request.ReadByte();
			if (type == 0x26)   // INTN
			{
				request.ReadByte();
				int length = request.ReadByte();
				return length == 0 ? null : length == 8 ? (object)request.ReadInt64() : length == 4 ? request.ReadInt32() : length == 2 ? request.ReadInt16() : (object)request.ReadByte();
			}
			if (type != 0xE7 && type != 0xEF && type != 0xA7 && type != 0xAF)
				throw new ApplicationException("Parameter type " + type + " is not supported");
			ushort maxLength = request.ReadUInt16();
			request.ReadBytes(5);   // collation
			Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8;
			if (maxLength != 0xFFFF)
			{
				ushort length = request.ReadUInt16();
				return length == 0xFFFF ? null : encoding.GetString(request.ReadBytes(length));
			}
			if (request.ReadUInt64() == ulong.MaxValue)   // PLP: null, or chunks up to a zero length
				return null;
			MemoryStream value = new MemoryStream();
			for (uint chunk; (chunk = request.ReadUInt32()) != 0;)
				value.Write(request.ReadBytes((int)chunk), 0, (int)chunk);
			return encoding.GetString(value.ToArray());
		}

		static void WriteNVarCharType(BinaryWriter response)
		{
			response.Write((byte)0xE7);
			response.Write((ushort)8000);
			response.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });   // collation
		}

		static void WriteBVarChar(BinaryWriter response, string text)
		{
			response.Write((byte)text.Length);
			response.Write(Encoding.Unicode.GetBytes(text));
		}

		static void WriteError(BinaryWriter response, string text)
		{
			byte[] message = Encoding.Unicode.GetBytes(text);
			response.Write((byte)0xAA);
			response.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + 1 + 4));
			// Every failure goes out as error 50000, state 1, severity 16, with SQLite's message,
			// not SQL Server's number and wording.
			response.Write(50000);
			response.Write((byte)1);
			response.Write((byte)16);
			response.Write((ushort)text.Length);
			response.Write(message);
			response.Write((byte)0);
			response.Write((byte)0);
			response.Write(0);
		}

		static void WriteDone(BinaryWriter response, bool procedure, ushort status)
		{
			response.Write((byte)(procedure ? 0xFE : 0xFD));
			// There is no DONE_COUNT bit and the row count is 0, so a client sees no count of
			// affected rows, and SqlCommand.ExecuteNonQuery gives -1.
			response.Write(status);
			response.Write((ushort)0);
			response.Write(0UL);
		}
	}
}
