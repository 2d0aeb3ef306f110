// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary.Imp.ELO): the replication set
// information that is stored in an ELO object's replset column.
namespace Belveza.DMS.ObjectLibrary.Imp.ELO
{
	public class EloReplInformation
	{
		private string m_replset = "";

		public static EloReplInformation FromString(string replset)
		{
			EloReplInformation info = new EloReplInformation();
			info.m_replset = replset;
			return info;
		}

		public override string ToString()
		{
			return m_replset;
		}
	}
}
