/*
 * Process-wide path delimiter, "¶" by default; EloPathInformation reads it when constructed.
 */
namespace Belveza.DMS.EloNativeClient.ELO
{
	public static class EloGlobal
	{
		private static string m_delimiter = "¶";

		public static string Delimiter
		{
			get { return m_delimiter; }
			set { m_delimiter = value; }
		}
	}
}
