/*
 * Small helpers: a character-code lookup in the system's default encoding, a digits-only string
 * check and a lowercase hex MD5 digest.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Belveza.DMS.EloNativeClient
{
	public static class Utils
	{	
		public static int Asc(char String)
		{
			int result;
			int character = System.Convert.ToInt32(String);

			if (character < 128)
			{
				result = character;
			}
			else
			{
				try
				{
					byte[] bytes;
					int byteCount;

					System.Text.Encoding encoding = System.Text.Encoding.Default;
					char[] chars = new char[]{String};

					if (encoding.IsSingleByte)
					{
						bytes = new byte[1];
						byteCount = encoding.GetBytes(chars, 0, 1, bytes, 0);
						return bytes[0];
					}
					else
					{
						bytes = new byte[2];

						byteCount = encoding.GetBytes(chars, 0, 1, bytes, 0);

						if (byteCount == 1)
						{
							return bytes[0];
						}
						else
						{
							// ToInt16 needs the lead byte high, so little-endian machines swap; a
							// lead byte 0x82 and trail 0xA0 give 0x82A0, read as signed -32096.
							if (BitConverter.IsLittleEndian)
							{
								byte temp = bytes[0];
								bytes[0] = bytes[1];
								bytes[1] = temp;
							}

							result = BitConverter.ToInt16(bytes, 0);
						}
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
			return result;
		}

		public static bool IsNumeric(string strin)
		{
			bool ret = true;

			// Null, empty or all-blank input is false; otherwise every char must pass
			// char.IsDigit, so "-1", "1.5" and " 12" are all false.
			if (strin != null && strin.Trim().Length > 0)
			{
				for (int i = 0; i < strin.Length; i++)
				{
					if (!char.IsDigit(strin[i]))
					{							
						ret = false;
						break;
					}
				}
			} else
			{
				ret = false;
			}
			return ret;
		}

		public static string MD5(string strin)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			// ASCIIEncoding.Default is the inherited Encoding.Default, so the hashed bytes follow
			// the system code page.
			md5.ComputeHash(ASCIIEncoding.Default.GetBytes(strin));

			string ret = BitConverter.ToString(md5.Hash).Replace("-","").Trim().ToLower();
			return ret;			
		}
	}
}
