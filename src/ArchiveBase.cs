/*
 * Abstract storage with a settable name that builds archive objects by type; Update reports false
 * unless a subclass overrides it.
 */
namespace Belveza.DMS.EloNativeClient
{
    public abstract class ArchiveBase : IArchiveStorage
    {
		private string m_name = "";

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public abstract ArchiveObject CreateObject(ArchiveObjectTypes type);

		virtual public bool Update(IArchiveObject obj)
		{
			return false;
		}
	}
}
