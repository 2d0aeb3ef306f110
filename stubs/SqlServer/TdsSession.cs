// Stand-in for SQL Server: one client connection. Reads its TDS messages, runs their statements on the SQLite
// database of the catalog it logged in to and answers with TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
	internal class TdsSession : IDisposable
	{
		private enum ColType { Int, BigInt, Bit, Float, Text, Binary }

		private const int DONE_MORE = 0x01;
		private const int DONE_ERROR = 0x02;
		private const int DONE_COUNT = 0x10;
		private const int DONE_ATTN = 0x20;

		private Stream m_stream = null;
		private string m_folder = "";
		private SqliteConnection m_db = null;
		private SqliteTransaction m_transaction = null;
		private long m_transactionid = 0;

		public TdsSession(Stream stream, string folder)
		{
			m_stream = stream;
			m_folder = folder;
		}

		public void Dispose()
		{
			if (m_transaction != null)
				m_transaction.Dispose();
			if (m_db != null)
				m_db.Dispose();
		}

		public void Run()
		{
			int type = 0;
			byte[] message = null;
			while ((message = readMessage(out type)) != null)
			{
				TdsWriter w = new TdsWriter();
				switch (type)
				{
					case 0x12:
						preLogin(w);
						break;
					case 0x10:
						login(w, message);
						break;
					case 0x01:
						batch(w, message);
						break;
					case 0x03:
						rpc(w, message);
						break;
					case 0x0E:
						transaction(w, message);
						break;
					// Attention only gets a done token here. Each request has already finished
					// before the next message is read, unlike SQL Server, which cancels the
					// running request.
					case 0x06:
						w.Done(0xFD, DONE_ATTN, 0, 0);
						break;
					// Other message types, such as bulk load, get an error here, whereas SQL
					// Server accepts them.
					default:
						w.Error("TDS message type " + type + " is not supported");
						w.Done(0xFD, DONE_ERROR, 0, 0);
						break;
				}
				w.Send(m_stream, 0x04);
			}
		}

		private byte[] readMessage(out int type)
		{
			MemoryStream message = new MemoryStream();
			type = 0;
			while (true)
			{
				byte[] header = readExact(8);
				if (header == null)
					return null;
				type = header[0];
				byte[] body = readExact(((header[2] << 8) | header[3]) - 8);
				if (body == null)
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private byte[] readExact(int count)
		{
			byte[] data = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = m_stream.Read(data, read, count - read);
				if (n <= 0)
					return null;
				read += n;
			}
			return data;
		}

		private void preLogin(TdsWriter w)
		{
			// VERSION, ENCRYPTION (not supported), INSTOPT, MARS; offsets and lengths big-endian.
			byte[] options = new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
			w.Bytes(options);
			w.Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
		}

		private void login(TdsWriter w, byte[] message)
		{
			// User name and password are never read, so any login succeeds here, unlike SQL
			// Server, which checks them. A missing catalog is created from elo.sql instead of
			// failing the login.
			int offset = BitConverter.ToUInt16(message, 68);
			int length = BitConverter.ToUInt16(message, 70);
			string database = Encoding.Unicode.GetString(message, offset, length * 2);
			if (database == "")
				database = "master";

			string filename = Path.Combine(m_folder, database + ".db");
			bool created = !File.Exists(filename);
			m_db = new SqliteConnection("Data Source=" + filename);
			m_db.Open();
			if (created)
			{
				using (StreamReader schema = new StreamReader(typeof(TdsSession).Assembly.GetManifestResourceStream("elo.sql")))
				using (SqliteCommand cmd = m_db.CreateCommand())
				{
					cmd.CommandText = schema.ReadToEnd();
					cmd.ExecuteNonQuery();
				}
			}

			w.EnvChange(1, v => { v.BVarChar(database); v.BVarChar("master"); });
			w.EnvChange(7, v => { v.Byte(5); v.Bytes(TdsWriter.Collation); v.Byte(0); });
			w.Token(0xAD, v =>
			{
				v.Byte(1);
				v.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
				v.BVarChar("SQL Server stand-in");
				v.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
			});
			w.EnvChange(4, v => { v.BVarChar("4096"); v.BVarChar("4096"); });
			w.Done(0xFD, 0, 0, 0);
		}

		private void transaction(TdsWriter w, byte[] message)
		{
			int pos = BitConverter.ToInt32(message, 0);
			int request = BitConverter.ToUInt16(message, pos);
			byte[] id = BitConverter.GetBytes(m_transactionid);
			if (request == 5)
			{
				m_transaction = m_db.BeginTransaction();
				id = BitConverter.GetBytes(++m_transactionid);
				w.EnvChange(8, v => { v.Byte(8); v.Bytes(id); v.Byte(0); });
			}
			else if (request == 7 || request == 8)
			{
				if (m_transaction != null)
				{
					if (request == 7)
						m_transaction.Commit();
					else
						m_transaction.Rollback();
					m_transaction.Dispose();
					m_transaction = null;
				}
				w.EnvChange(request == 7 ? 9 : 10, v => { v.Byte(0); v.Byte(8); v.Bytes(id); });
			}
			w.Done(0xFD, 0, 0, 0);
		}

		private void batch(TdsWriter w, byte[] message)
		{
			int pos = BitConverter.ToInt32(message, 0);
			string sql = Encoding.Unicode.GetString(message, pos, message.Length - pos);

			// SqlCommandBuilder asks for the key information with SET FMTONLY ON and NO_BROWSETABLE ON.
			bool browse = Regex.IsMatch(sql, @"SET\s+FMTONLY\s+ON", RegexOptions.IgnoreCase);
			// With FMTONLY ON the statements still run and only their rows are dropped, whereas
			// SQL Server returns metadata without running them.
			sql = Regex.Replace(sql, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", "", RegexOptions.IgnoreCase);
			execute(w, sql, new List<SqliteParameter>(), browse, 0xFD);
			w.Done(0xFD, 0, 0, 0);
		}

		private void rpc(TdsWriter w, byte[] message)
		{
			TdsReader r = new TdsReader(message, BitConverter.ToInt32(message, 0));
			int namelength = r.UShort();
			string procedure = (namelength == 0xFFFF) ? "#" + r.UShort() : r.String(namelength);
			r.UShort();

			List<object> values = new List<object>();
			List<SqliteParameter> parameters = new List<SqliteParameter>();
			while (!r.End)
			{
				string name = r.String(r.Byte());
				// The parameter status byte is skipped, so output parameters are bound as inputs
				// and never sent back, unlike in SQL Server.
				r.Byte();
				object value = r.Value();
				values.Add(value);
				if (values.Count > 2)
					parameters.Add(new SqliteParameter(name, value));
			}

			// Only sp_executesql, by name or by id 10, runs here; SQL Server accepts any stored
			// procedure.
			if (procedure != "#10" && string.Compare(procedure, "sp_executesql", true) != 0)
			{
				w.Error("Procedure " + procedure + " is not supported");
				w.Done(0xFE, DONE_ERROR, 0, 0);
				return;
			}
			if (execute(w, (string)values[0], parameters, false, 0xFF))
			{
				w.Byte(0x79);
				w.Int(0);
			}
			w.Done(0xFE, 0, 0xE0, 0);
		}

		/// <summary>
		/// Runs the statements on SQLite and writes their results, each ended by a token of the given kind.
		/// </summary>
		private bool execute(TdsWriter w, string sql, List<SqliteParameter> parameters, bool browse, int doneToken)
		{
			TdsWriter results = new TdsWriter();
			try
			{
				using (SqliteCommand cmd = m_db.CreateCommand())
				{
					cmd.Transaction = m_transaction;
					cmd.CommandText = translate(sql);
					cmd.Parameters.AddRange(parameters);
					using (SqliteDataReader reader = cmd.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount > 0)
								writeResult(results, reader, browse, doneToken);
						} while (reader.NextResult());

						if (reader.RecordsAffected >= 0)
							results.Done(doneToken, DONE_MORE | DONE_COUNT, 0, reader.RecordsAffected);
					}
				}
			}
			catch (Exception ex)
			{
				w.Error(ex.Message);
				w.Done(doneToken, DONE_ERROR | DONE_MORE, 0, 0);
				return false;
			}
			w.Bytes(results.ToArray());
			return true;
		}

		/// <summary>
		/// T-SQL that the EloNativeClient sends and SQLite does not know.
		/// </summary>
		private static string translate(string sql)
		{
			// The lock hint is removed, so no update locks are held here as SQL Server would hold
			// them.
			sql = Regex.Replace(sql, @"WITH\s*\(\s*HOLDLOCK\s+UPDLOCK\s*\)", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"DATEDIFF\s*\(\s*n\s*,\s*'18991230'\s*,\s*GETDATE\s*\(\s*\)\s*\)",
				"CAST((julianday('now', 'localtime') - julianday('1899-12-30')) * 1440 AS INTEGER)", RegexOptions.IgnoreCase);
			return sql;
		}

		private void writeResult(TdsWriter w, SqliteDataReader reader, bool browse, int doneToken)
		{
			int count = reader.FieldCount;
			DataTable schema = reader.GetSchemaTable();
			List<object[]> rows = new List<object[]>();
			while (reader.Read())
			{
				object[] row = new object[count];
				reader.GetValues(row);
				if (!browse)
					rows.Add(row);
			}

			List<string> tables = new List<string>();
			ColType[] types = new ColType[count];
			w.Byte(0x81);
			w.UShort(count);
			for (int i = 0; i < count; i++)
			{
				DataRow column = schema.Rows[i];
				string basetable = column["BaseTableName"] as string;
				bool identity = column["IsAutoIncrement"] is bool && (bool)column["IsAutoIncrement"];
				if (!string.IsNullOrEmpty(basetable) && !tables.Contains(basetable))
					tables.Add(basetable);

				// Types come from SQLite's declared type and the row values. Text and binary go
				// out as max-length types and dates as text or numbers, where SQL Server reports
				// the declared types and lengths.
				types[i] = columnType(string.IsNullOrEmpty(basetable) ? "" : reader.GetDataTypeName(i).ToLowerInvariant(), rows, i);
				w.Int(0);
				w.UShort(0x01 | (string.IsNullOrEmpty(basetable) ? 0 : 0x08) | (identity ? 0x10 : 0));
				switch (types[i])
				{
					case ColType.Int: w.Byte(0x26); w.Byte(4); break;
					case ColType.BigInt: w.Byte(0x26); w.Byte(8); break;
					case ColType.Bit: w.Byte(0x68); w.Byte(1); break;
					case ColType.Float: w.Byte(0x6D); w.Byte(8); break;
					case ColType.Text: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(TdsWriter.Collation); break;
					case ColType.Binary: w.Byte(0xA5); w.UShort(0xFFFF); break;
				}
				w.BVarChar(reader.GetName(i));
			}

			if (browse)
			{
				w.Token(0xA4, t => { foreach (string table in tables) { t.Byte(1); t.UsVarChar(table); } });
				w.Token(0xA5, t =>
				{
					for (int i = 0; i < count; i++)
					{
						DataRow column = schema.Rows[i];
						string basetable = column["BaseTableName"] as string;
						string basecolumn = column["BaseColumnName"] as string;
						bool key = column["IsKey"] is bool && (bool)column["IsKey"];
						bool renamed = !string.IsNullOrEmpty(basecolumn) && basecolumn != reader.GetName(i);
						t.Byte(i + 1);
						t.Byte(string.IsNullOrEmpty(basetable) ? 0 : tables.IndexOf(basetable) + 1);
						t.Byte((string.IsNullOrEmpty(basetable) ? 0x04 : 0) | (key ? 0x08 : 0) | (renamed ? 0x20 : 0));
						if (renamed)
							t.BVarChar(basecolumn);
					}
				});
			}

			foreach (object[] row in rows)
			{
				w.Byte(0xD1);
				for (int i = 0; i < count; i++)
					writeValue(w, types[i], row[i]);
			}
			w.Done(doneToken, DONE_MORE | DONE_COUNT, 0xC1, rows.Count);
		}

		private static ColType columnType(string declared, List<object[]> rows, int index)
		{
			if (declared.Contains("bit"))
				return ColType.Bit;
			if (declared.Contains("char") || declared.Contains("text") || declared.Contains("clob"))
				return ColType.Text;
			if (declared.Contains("binary") || declared.Contains("blob"))
				return ColType.Binary;
			if (declared.Contains("real") || declared.Contains("floa") || declared.Contains("doub"))
				return ColType.Float;

			ColType result = ColType.Int;
			foreach (object[] row in rows)
			{
				object value = row[index];
				if (value is long && ((long)value > int.MaxValue || (long)value < int.MinValue))
					result = ColType.BigInt;
				else if (value is double && !declared.Contains("int"))
					return ColType.Float;
				else if (value is string && !declared.Contains("int"))
					return ColType.Text;
				else if (value is byte[] && !declared.Contains("int"))
					return ColType.Binary;
			}
			return result;
		}

		private static void writeValue(TdsWriter w, ColType type, object value)
		{
			bool isnull = value == null || value is DBNull;
			switch (type)
			{
				case ColType.Int:
				case ColType.BigInt:
					long number = 0;
					isnull = isnull || !long.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out number);
					w.Byte(isnull ? 0 : (type == ColType.Int ? 4 : 8));
					if (!isnull && type == ColType.Int)
						w.Int((int)number);
					else if (!isnull)
						w.Long(number);
					break;
				case ColType.Bit:
					w.Byte(isnull ? 0 : 1);
					if (!isnull)
						w.Byte(Convert.ToInt64(value) != 0 ? 1 : 0);
					break;
				case ColType.Float:
					w.Byte(isnull ? 0 : 8);
					if (!isnull)
						w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
					break;
				default:
					// PLP: total length, one chunk, terminator.
					byte[] data = isnull ? null : (value is byte[] ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value)));
					w.Long(isnull ? -1 : data.Length);
					if (!isnull && data.Length > 0)
					{
						w.Int(data.Length);
						w.Bytes(data);
					}
					if (!isnull)
						w.Int(0);
					break;
			}
		}
	}
}
