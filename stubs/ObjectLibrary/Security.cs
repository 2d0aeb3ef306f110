// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary.Security): a repository's user and
// the groups that the user belongs to.
using System.Collections.Specialized;

namespace Belveza.DMS.ObjectLibrary.Security
{
	public interface IDmsUser
	{
		int AccountType { get; set; }
		string Email { get; set; }
		string GivenName { get; set; }
		IDmsGroupMembershipCollection Groups { get; }
		string NTName { get; set; }
		string Password { get; set; }
		StringCollection Properties { get; }
		int Rights { get; set; }
		string SurName { get; set; }
		string UserName { get; set; }
		int UserID { get; set; }
	}

	public interface IDmsGroupMembershipCollection
	{
	}
}
