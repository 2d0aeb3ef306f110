/*
 * Implements EloArchiveHelper over an EloServerConnection opened on the configured EloServerName.
 * Connect replaces any current connection and reports whether it is open, and Disconnect only
 * drops the reference. Every other member forwards to the connection, so Connect must come first
 * or they throw on a null field. A user that is not found comes back as -1 from GetUserID and as
 * null from ReadUser.
 */
using Belveza.DMS.Kernel.EloNative.EloServer;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloNativeHelper : EloArchiveHelper
	{
		private EloConfiguration m_config = null;
		private EloServerConnection m_server = null;

		public EloNativeHelper(EloConfiguration config)
		{
			m_config = config;
		}

		public override bool Connected
		{
			get { return m_server != null && m_server.IsOpen; }
		}

		public override bool Connect()
		{
			m_server = new EloServerConnection(m_config.EloServerName);
			return Connected;
		}

		public override void Disconnect()
		{
			m_server = null;
		}

		public override int MoveFile(string filename)
		{
			return m_server.StoreDocument(filename);
		}

		public override string GetDocumentPath(int documentid)
		{
			return m_server.GetDocumentPath(documentid);
		}

		public override int GetUserID(string username)
		{
			EloServerUser user = m_server.FindUser(username);
			return (user == null) ? -1 : user.ID;
		}

		public override EloUser ReadUser(int userid)
		{
			return toEloUser(m_server.FindUser(userid));
		}

		public override EloUser ReadUser(string username)
		{
			return toEloUser(m_server.FindUser(username));
		}

		public override int VerifyUser(string username, string password)
		{
			return m_server.Login(username, password);
		}

		/// <summary>
		/// Copies only the ID and Name into a new EloUser; a null user stays null.
		/// </summary>
		private EloUser toEloUser(EloServerUser user)
		{
			EloUser result = null;
			if (user != null)
			{
				result = new EloUser();
				result.UserID = user.ID;
				result.UserName = user.Name;
			}
			return result;
		}
	}
}
