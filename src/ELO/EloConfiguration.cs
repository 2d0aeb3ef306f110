/*
 * Bundles the connection settings that a repository's Init reads: archive name, database host,
 * type, user and password, a delimiter and the server name, each a string property over one field
 * with no checks.
 */
using Belveza.DMS.ObjectLibrary;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloConfiguration : IDmsRepositoryConfig
	{
		/// <summary>
		/// Every setting starts as an empty string except DBType, which defaults to "SQL", and
		/// Delimiter, which defaults to a pilcrow.
		/// </summary>
		private string m_arcname = "";
		private string m_dbhostname = "";
		private string m_dbpass = "";
		private string m_dbtype = "SQL";
		private string m_dbuser = "";
		private string m_delimiter = "¶";
		private string m_eloservername = "";

		public string ArcName
		{
			get { return m_arcname; }
			set { m_arcname = value; }
		}

		public string DBHostName
		{
			get { return m_dbhostname; }
			set { m_dbhostname = value; }
		}

		public string DBPass
		{
			get { return m_dbpass; }
			set { m_dbpass = value; }
		}

		public string DBType
		{
			get { return m_dbtype; }
			set { m_dbtype = value; }
		}

		public string DBUser
		{
			get { return m_dbuser; }
			set { m_dbuser = value; }
		}

		public string Delimiter
		{
			get { return m_delimiter; }
			set { m_delimiter = value; }
		}

		/// <summary>
		/// The ELO server that keeps the archive's documents and users.
		/// </summary>
		public string EloServerName
		{
			get { return m_eloservername; }
			set { m_eloservername = value; }
		}
	}
}
