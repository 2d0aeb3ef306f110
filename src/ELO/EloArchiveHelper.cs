/*
 * Abstract base for reaching the ELO server: connection state, storing files, document paths and
 * user lookup. EloNativeHelper implements it.
 */
namespace Belveza.DMS.EloNativeClient.ELO
{
	public abstract class EloArchiveHelper
	{
		public abstract bool Connected { get; }

		public abstract bool Connect();

		public abstract void Disconnect();

		public abstract int MoveFile(string filename);

		public abstract string GetDocumentPath(int documentid);

		public abstract int GetUserID(string username);

		public abstract EloUser ReadUser(int userid);

		public abstract EloUser ReadUser(string username);

		public abstract int VerifyUser(string username, string password);
	}
}
