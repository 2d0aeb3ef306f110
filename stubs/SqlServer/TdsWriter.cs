// Stand-in for SQL Server: writes the tokens of a TDS response and sends them as packets.
using System;
using System.IO;
using System.Text;

namespace Stubs.SqlServer
{
	internal class TdsWriter
	{
		private const int PACKETSIZE = 4096;

		// SQL_Latin1_General_CP1_CI_AS
		internal static readonly byte[] Collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		private MemoryStream m_buffer = new MemoryStream();

		public void Byte(int value)
		{
			m_buffer.WriteByte((byte)value);
		}

		public void Bytes(byte[] value)
		{
			m_buffer.Write(value, 0, value.Length);
		}

		public void UShort(int value)
		{
			Bytes(BitConverter.GetBytes((ushort)value));
		}

		public void Int(int value)
		{
			Bytes(BitConverter.GetBytes(value));
		}

		public void Long(long value)
		{
			Bytes(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// B_VARCHAR: a length of one byte in characters, then UTF-16.
		/// </summary>
		public void BVarChar(string value)
		{
			Byte(value.Length);
			Bytes(Encoding.Unicode.GetBytes(value));
		}

		/// <summary>
		/// US_VARCHAR: a length of two bytes in characters, then UTF-16.
		/// </summary>
		public void UsVarChar(string value)
		{
			UShort(value.Length);
			Bytes(Encoding.Unicode.GetBytes(value));
		}

		/// <summary>
		/// A token with a length of two bytes before its body.
		/// </summary>
		public void Token(int token, Action<TdsWriter> body)
		{
			TdsWriter inner = new TdsWriter();
			body(inner);
			Byte(token);
			UShort((int)inner.m_buffer.Length);
			Bytes(inner.m_buffer.ToArray());
		}

		public void EnvChange(int type, Action<TdsWriter> values)
		{
			Token(0xE3, w => { w.Byte(type); values(w); });
		}

		public void Done(int token, int status, int curcmd, long count)
		{
			Byte(token);
			UShort(status);
			UShort(curcmd);
			Long(count);
		}

		public void Error(string message)
		{
			Token(0xAA, w =>
			{
				w.Int(50000);
				w.Byte(1);
				w.Byte(16);
				w.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
				w.BVarChar("");
				w.BVarChar("");
				w.Int(1);
			});
		}

		public byte[] ToArray()
		{
			return m_buffer.ToArray();
		}

		public void Send(Stream stream, int type)
		{
			byte[] data = m_buffer.ToArray();
			int offset = 0;
			byte packetid = 1;
			do
			{
				int size = Math.Min(PACKETSIZE - 8, data.Length - offset);
				bool last = offset + size >= data.Length;
				byte[] packet = new byte[size + 8];
				packet[0] = (byte)type;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((size + 8) >> 8);
				packet[3] = (byte)(size + 8);
				packet[6] = packetid++;
				Array.Copy(data, offset, packet, 8, size);
				stream.Write(packet, 0, packet.Length);
				offset += size;
			} while (offset < data.Length);
			stream.Flush();
			m_buffer.SetLength(0);
		}
	}
}
