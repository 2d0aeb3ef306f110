// Stand-in for SQL Server: reads the typed parameters of an RPC request (sp_executesql).
using System;
using System.IO;
using System.Text;

namespace Stubs.SqlServer
{
	internal class TdsReader
	{
		private byte[] m_data = null;
		private int m_pos = 0;

		public TdsReader(byte[] data, int pos)
		{
			m_data = data;
			m_pos = pos;
		}

		public bool End
		{
			get { return m_pos >= m_data.Length; }
		}

		public int Byte()
		{
			return m_data[m_pos++];
		}

		public int UShort()
		{
			m_pos += 2;
			return BitConverter.ToUInt16(m_data, m_pos - 2);
		}

		public int Int()
		{
			m_pos += 4;
			return BitConverter.ToInt32(m_data, m_pos - 4);
		}

		public byte[] Bytes(int count)
		{
			byte[] result = new byte[count];
			Array.Copy(m_data, m_pos, result, 0, count);
			m_pos += count;
			return result;
		}

		/// <summary>
		/// A string of the given length in UTF-16 characters.
		/// </summary>
		public string String(int length)
		{
			return Encoding.Unicode.GetString(Bytes(length * 2));
		}

		/// <summary>
		/// TYPE_INFO and the value that follows it, as SQLite takes it.
		/// </summary>
		public object Value()
		{
			int type = Byte();
			switch (type)
			{
				case 0x1F: return DBNull.Value;
				case 0x30: return (long)Byte();
				case 0x32: return (long)Byte();
				case 0x34: return (long)BitConverter.ToInt16(Bytes(2), 0);
				case 0x38: return (long)Int();
				case 0x7F: return BitConverter.ToInt64(Bytes(8), 0);
				case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
				case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
				case 0x26:
				case 0x68:
				case 0x6D:
				{
					Byte();
					byte[] value = Bytes(Byte());
					if (value.Length == 0)
						return DBNull.Value;
					if (type == 0x6D)
						return value.Length == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0);
					long number = 0;
					for (int i = value.Length - 1; i >= 0; i--)
						number = (number << 8) | value[i];
					return (value.Length == 4) ? (long)(int)number : (value.Length == 2 ? (long)(short)number : number);
				}
				case 0xA7:
				case 0xAF:
				case 0xE7:
				case 0xEF:
				case 0xA5:
				case 0xAD:
				{
					int maxlength = UShort();
					bool text = type != 0xA5 && type != 0xAD;
					if (text)
						Bytes(5);
					byte[] value = (maxlength == 0xFFFF) ? plp() : shortLength();
					return decode(value, type);
				}
				case 0x23:
				case 0x63:
				case 0x22:
				{
					Int();
					if (type != 0x22)
						Bytes(5);
					int length = Int();
					return decode(length < 0 ? null : Bytes(length), type);
				}
			}
			// Parameter types outside these cases, such as decimal or datetime, throw here,
			// whereas SQL Server accepts them.
			throw new NotSupportedException(string.Format("Parameter type 0x{0:X2} is not supported", type));
		}

		private byte[] shortLength()
		{
			int length = UShort();
			return (length == 0xFFFF) ? null : Bytes(length);
		}

		private byte[] plp()
		{
			m_pos += 8;
			if (BitConverter.ToInt64(m_data, m_pos - 8) == -1)
				return null;
			MemoryStream value = new MemoryStream();
			int chunk = 0;
			while ((chunk = Int()) > 0)
				value.Write(Bytes(chunk), 0, chunk);
			return value.ToArray();
		}

		private static object decode(byte[] value, int type)
		{
			if (value == null)
				return DBNull.Value;
			if (type == 0xE7 || type == 0xEF || type == 0x63)
				return Encoding.Unicode.GetString(value);
			// Single-byte strings are read as Latin-1 whatever collation was skipped before them,
			// while SQL Server decodes them by the collation's code page.
			if (type == 0xA7 || type == 0xAF || type == 0x23)
				return Encoding.Latin1.GetString(value);
			return value;
		}
	}
}
