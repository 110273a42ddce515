// Stand-in for SQL Server: one client connection speaking TDS 7.4 (PRELOGIN, LOGIN7, SQL batch, RPC, TM requests, ATTENTION).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using SqlServerStandIn.Engine;

namespace SqlServerStandIn.Tds
{
	public sealed class TdsConnection
	{
		const byte PktSqlBatch = 1, PktRpc = 3, PktBulk = 7, PktReply = 4, PktAttention = 6, PktTm = 14, PktLogin7 = 16, PktPrelogin = 18;

		readonly Socket Socket;
		readonly NetworkStream Stream;
		readonly Server Server;
		readonly int Spid;
		int PacketSize = 4096;
		Session Session;

		public TdsConnection(Socket socket, Server server, int spid)
		{
			Socket = socket; Server = server; Spid = spid;
			Stream = new NetworkStream(socket, true);
		}

		public void Run()
		{
			try
			{
				while (true)
				{
					var (type, status, data) = ReadMessage();
					if (data == null) break;
					switch (type)
					{
						case PktPrelogin: PreLogin(data); break;
						case PktLogin7: Login(data); break;
						case PktSqlBatch: Request(status, data, w => SqlBatch(data, w)); break;
						case PktRpc: Request(status, data, w => Rpc(data, w)); break;
						case PktTm: Request(status, data, w => TransactionManager(data, w)); break;
						case PktBulk: Request(status, data, w => BulkLoad(data, w)); break;
						case PktAttention:
							{
								var w = new TdsWriter();
								// The ATTENTION is acknowledged at once with a DONE carrying the
								// attention flag and nothing is cancelled; requests on this
								// connection are read and answered one at a time, whereas SQL
								// Server stops the request that is still running.
								w.Done(0xFD, 0x20, 0, 0);
								Send(PktReply, w.Stream.ToArray());
								break;
							}
						default:
							Console.Error.WriteLine($"[sql] spid {Spid}: packet type {type} not supported");
							return;
					}
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (Exception e) { Console.Error.WriteLine($"[sql] spid {Spid}: {e}"); }
			finally
			{
				try { Session?.Dispose(); } catch { }
				try { Stream.Dispose(); } catch { }
			}
		}

		(byte type, byte status, byte[] data) ReadMessage()
		{
			var ms = new MemoryStream();
			var header = new byte[8];
			byte type = 0, status = 0, first = 0xFF;
			while (true)
			{
				if (!ReadExactly(header, 8)) return (0, 0, null);
				type = header[0];
				status = header[1];
				if (first == 0xFF) first = status;
				int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
				var body = new byte[len - 8];
				if (!ReadExactly(body, body.Length)) return (0, 0, null);
				ms.Write(body);
				if ((status & 0x01) != 0) break;
			}
			return (type, first, ms.ToArray());
		}

		bool ReadExactly(byte[] buf, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = Stream.Read(buf, read, count - read);
				if (n <= 0) return false;
				read += n;
			}
			return true;
		}

		void Send(byte type, byte[] payload)
		{
			int max = PacketSize - 8;
			int offset = 0;
			byte id = 1;
			var output = new MemoryStream();
			do
			{
				int chunk = Math.Min(max, payload.Length - offset);
				bool last = offset + chunk >= payload.Length;
				var header = new byte[8];
				header[0] = type;
				header[1] = last ? (byte)1 : (byte)0;
				BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(chunk + 8));
				BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), (ushort)Spid);
				header[6] = id++;
				output.Write(header);
				output.Write(payload, offset, chunk);
				offset += chunk;
			} while (offset < payload.Length);
			Stream.Write(output.GetBuffer(), 0, (int)output.Length);
			Stream.Flush();
		}

		void PreLogin(byte[] data)
		{
			// Options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, THREADID, MARS.
			var options = new List<(byte token, byte[] value)>
			{
				(0, new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }),
				(1, new byte[] { 2 }),
				(2, new byte[] { 0 }),
				(3, new byte[0]),
				(4, new byte[] { 0 }),
			};
			// The client's PRELOGIN options are never read, and the reply always reports
			// encryption as not supported, so no TLS handshake follows, unlike SQL Server, which
			// negotiates encryption with the client.
			var ms = new MemoryStream();
			int offset = options.Count * 5 + 1;
			foreach (var (token, value) in options)
			{
				ms.WriteByte(token);
				ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
				ms.WriteByte((byte)(value.Length >> 8)); ms.WriteByte((byte)value.Length);
				offset += value.Length;
			}
			ms.WriteByte(0xFF);
			foreach (var (_, value) in options) ms.Write(value);
			Send(PktReply, ms.ToArray());
		}

		void Login(byte[] d)
		{
			int packetSize = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
			byte optionFlags3 = d[27];
			string Str(int at)
			{
				int off = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at));
				int len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2));
				return len == 0 ? "" : Encoding.Unicode.GetString(d, off, len * 2);
			}
			// The user and application names are read but no password or other credential is
			// checked, so any login naming a database that opens succeeds, unlike SQL Server,
			// which authenticates the login.
			string user = Str(40), app = Str(48), database = Str(68);
			if (string.IsNullOrWhiteSpace(database)) database = "master";

			var w = new TdsWriter();
			try
			{
				Session = new Session(Server, database, Spid);
			}
			catch (Exception e)
			{
				w.Message(true, 4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. {e.Message}", "", 1);
				w.Done(0xFD, 0x02, 0, 0);
				Send(PktReply, w.Stream.ToArray());
				return;
			}
			if (packetSize >= 512 && packetSize <= 32767) PacketSize = packetSize;

			w.EnvChange(1, Session.Database, "master");
			w.Message(false, 5701, 2, 0, $"Changed database context to '{Session.Database}'.", "", 1);
			w.EnvChangeBytes(7, TdsWriter.Collation, null);
			w.EnvChange(2, "us_english", "");
			// LOGINACK
			var ack = new TdsWriter();
			ack.Byte(1);
			ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			ack.BVarChar("Microsoft SQL Server");
			ack.Bytes(new byte[] { 16, 0, 0x0F, 0xA0 });
			var ackBytes = ack.Stream.ToArray();
			w.Byte(0xAD); w.UShort((ushort)ackBytes.Length); w.Bytes(ackBytes);
			w.EnvChange(4, PacketSize.ToString(), "4096");
			// When the client sends feature extensions, the FEATUREEXTACK holds only its
			// terminator, so the client gets no feature acknowledged, unlike SQL Server, which
			// acknowledges the features it supports.
			if ((optionFlags3 & 0x10) != 0)
			{
				w.Byte(0xAE); w.Byte(0xFF);
			}
			w.Done(0xFD, 0, 0, 0);
			Send(PktReply, w.Stream.ToArray());
		}

		void Request(byte status, byte[] data, Action<TdsWriter> handler)
		{
			var w = new TdsWriter();
			if (Session == null)
			{
				w.Message(true, 18456, 1, 14, "Login failed: no login seen on this connection.", "", 1);
				w.Done(0xFD, 0x02, 0, 0);
				Send(PktReply, w.Stream.ToArray());
				return;
			}
			if ((status & 0x08) != 0 || (status & 0x10) != 0)
			{
				var tranBefore = Session.TransactionId;
				Session.Reset((status & 0x10) != 0);
				if (tranBefore != 0 && Session.TransactionId == 0) w.EnvChangeBytes(10, null, TranBytes(tranBefore));
				w.EnvChangeBytes(18, null, null);
			}
			handler(w);
			Send(PktReply, w.Stream.ToArray());
		}

		public static byte[] TranBytes(long id) => BitConverter.GetBytes(id);

		static int SkipAllHeaders(byte[] data)
		{
			int total = BinaryPrimitives.ReadInt32LittleEndian(data);
			return total;
		}

		void SqlBatch(byte[] data, TdsWriter w)
		{
			int pos = SkipAllHeaders(data);
			var sql = Encoding.Unicode.GetString(data, pos, data.Length - pos);
			var sink = new TdsSink(w, false);
			try
			{
				Session.ExecuteBatch(sql, sink);
				sink.Final(0xFD, false);
			}
			catch (Exception ex)
			{
				sink.Error(AsSqlError(ex));
				sink.Final(0xFD, true);
			}
		}

		void Rpc(byte[] data, TdsWriter w)
		{
			int pos = SkipAllHeaders(data);
			var r = new TdsReader(data, pos);
			try
			{
				RpcCalls(data, r, w);
			}
			catch (Exception ex)
			{
				// A request the stand-in cannot read: answer with the error, keep the connection.
				var sink = new TdsSink(w, true);
				sink.Error(AsSqlError(ex));
				sink.Final(0xFE, true);
			}
		}

		static SqlError AsSqlError(Exception ex) => ex as SqlError ?? new SqlError(50000, "The SQL Server stand-in failed: " + ex.GetType().Name + ": " + ex.Message);

		void RpcCalls(byte[] data, TdsReader r, TdsWriter w)
		{
			while (r.Pos < data.Length)
			{
				string name;
				int nameLen = r.UShort();
				if (nameLen == 0xFFFF)
				{
					int id = r.UShort();
					name = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_procid_" + id };
				}
				else name = r.Chars(nameLen);
				r.UShort(); // option flags
				var parameters = new List<RpcParam>();
				while (r.Pos < data.Length && data[r.Pos] != 0x80 && data[r.Pos] != 0xFF)
				{
					var p = new RpcParam();
					p.Name = r.BVarChar();
					var st = r.Byte();
					p.Output = (st & 0x01) != 0;
					p.Type = r.TypeInfo(out var typeByte);
					p.Value = r.Value(typeByte, p.Type);
					parameters.Add(p);
				}
				if (r.Pos < data.Length) r.Byte();
				var sink = new TdsSink(w, true);
				try
				{
					var result = Session.ExecuteRpc(name, parameters, sink);
					sink.ReturnStatus(result);
					int ordinal = 0;
					foreach (var p in parameters)
					{
						if (p.Output) w.ReturnValue(ordinal, p.Name, p.Type, p.Value);
						ordinal++;
					}
					sink.Final(0xFE, false);
				}
				catch (Exception e) when (e is not IOException)
				{
					sink.Error(AsSqlError(e));
					sink.Final(0xFE, true);
				}
			}
		}

		/// <summary>SqlBulkCopy's rows: COLMETADATA, ROW tokens, DONE (no ALL_HEADERS).</summary>
		void BulkLoad(byte[] data, TdsWriter w)
		{
			var sink = new TdsSink(w, false);
			try
			{
				var r = new TdsReader(data, 0) { BulkMode = true };
				var rows = new List<object[]>();
				var columns = new List<(byte type, SqlType t)>();
				while (r.Pos < data.Length)
				{
					var token = r.Byte();
					if (token == 0x81)
					{
						int count = r.UShort();
						for (int i = 0; i < count; i++)
						{
							r.Int(); r.UShort();
							var t = r.TypeInfo(out var tb);
							if (tb is 0x22 or 0x23 or 0x63) throw new SqlError(40517, "text/ntext/image columns in a bulk load are not supported by the stand-in.");
							r.BVarChar();
							columns.Add((tb, t));
						}
					}
					else if (token == 0xD1)
					{
						var row = new object[columns.Count];
						for (int i = 0; i < columns.Count; i++) row[i] = r.Value(columns[i].type, columns[i].t);
						rows.Add(row);
					}
					else if (token == 0xFD) break;
					else throw new SqlError(40517, $"Bulk load token 0x{token:X2} is not supported by the stand-in.");
				}
				var n = Session.BulkLoad(rows);
				w.Done(0xFD, 0x10, 0xC3, n);
			}
			catch (SqlError e)
			{
				if (Environment.GetEnvironmentVariable("MX_SQL_TRACE") == "1") File.WriteAllBytes("/tmp/mx-bulk.bin", data);
				sink.Error(e);
				w.Done(0xFD, 0x02, 0, 0);
			}
		}

		void TransactionManager(byte[] data, TdsWriter w)
		{
			int pos = SkipAllHeaders(data);
			var r = new TdsReader(data, pos);
			int type = r.UShort();
			var sink = new TdsSink(w, false);
			try
			{
				switch (type)
				{
					case 5:
						{
							// The isolation level sent with a begin-transaction request is skipped
							// unused, unlike SQL Server, which applies it to the new transaction.
							r.Byte();
							var name = r.Pos < data.Length ? r.TmName() : "";
							Session.BeginTransaction(name, sink);
							break;
						}
					case 7:
						{
							Session.CommitTransaction(sink);
							break;
						}
					case 8:
						{
							var name = r.Pos < data.Length ? r.TmName() : "";
							Session.RollbackTransaction(name, sink);
							break;
						}
					case 9:
						{
							var name = r.TmName();
							Session.SaveTransaction(name);
							break;
						}
					default:
						// Only begin, commit, rollback and save are served here;
						// distributed-transaction requests such as getting the DTC address or
						// propagating or promoting a transaction get this error, though SQL Server
						// supports them.
						throw new SqlError(40517, $"Transaction manager request {type} is not supported by the stand-in.");
				}
				w.Done(0xFD, 0, 0, 0);
			}
			catch (SqlError e)
			{
				sink.Error(e);
				w.Done(0xFD, 0x02, 0, 0);
			}
		}
	}

	public sealed class TdsSink : IResultSink
	{
		readonly TdsWriter W;
		readonly bool InProc;
		bool errored;

		public TdsSink(TdsWriter w, bool inProc) { W = w; InProc = inProc; }

		public void Rows(IList<Column> columns, List<object[]> rows)
		{
			W.ColMetadata(columns);
			foreach (var row in rows) W.Row(columns, row);
		}

		public void Done(ushort curCmd, long? count)
		{
			ushort status = 0x01;
			if (count != null) status |= 0x10;
			W.Done(InProc ? (byte)0xFF : (byte)0xFD, status, curCmd, count ?? 0);
		}

		public void Info(string text, int number = 0, byte severity = 0)
		{
			W.Message(false, number, 1, severity, text, "", 1);
		}

		public void Error(SqlError e)
		{
			errored = true;
			W.Message(true, e.Number, e.State, e.Severity, e.Message, e.Procedure, e.LineNumber == 0 ? 1 : e.LineNumber);
		}

		public void TranBegin(long id) => W.EnvChangeBytes(8, TdsConnection.TranBytes(id), null);

		public void TranEnd(bool commit, long id) => W.EnvChangeBytes(commit ? (byte)9 : (byte)10, null, TdsConnection.TranBytes(id));

		public void ReturnStatus(int value) => W.ReturnStatus(value);

		public void Final(byte token, bool error)
		{
			W.Done(token, (error || errored) ? (ushort)0x02 : (ushort)0, 0, 0);
		}
	}

	public sealed class RpcParam
	{
		public string Name;
		public bool Output;
		public SqlType Type;
		public object Value;
	}
}
