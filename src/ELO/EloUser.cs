/*
 * Stores one user's account data in fields for the IDmsUser interface. Every property except
 * Groups and Properties can be set. Strings start empty and numbers start at zero. Groups is
 * exposed twice: once as the interface's collection type and once as the concrete
 * EloGroupMembershipCollection, and both return the same instance.
 */
using System.Collections.Specialized;
using Belveza.DMS.ObjectLibrary.Security;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloUser : IDmsUser
	{
		#region "IDmsUser Members"

			public int AccountType
			{
				get
				{
					return m_accountType;
				}

				set
				{
					m_accountType = value;
				}
			}
			
			public string Email
			{
				get
				{
					return m_email;
				}

				set
				{
					m_email = value;
				}
			}
			
			public string GivenName
			{
				get
				{
					return m_givenName;
				}

				set
				{
					m_givenName = value;
				}
			}
			/// <summary>
			/// Explicit interface implementation, so callers that use the interface type get the
			/// same collection as the typed Groups property below.
			/// </summary>
			IDmsGroupMembershipCollection IDmsUser.Groups
			{
				get
				{
					return this.m_groups;
				}
			}

			public string NTName
			{
				get
				{
					return m_ntname;
				}

				set
				{
					m_ntname = value;
				}
			}

			public EloGroupMembershipCollection Groups
			{
				get
				{
					return m_groups;
				}
			}
			public string Password
			{
				get
				{
					return m_password;
				}

				set
				{
					m_password = value;
				}
			}
			
			/// <summary>
			/// Read-only reference, so callers change the collection's contents but cannot replace
			/// it.
			/// </summary>
			public StringCollection Properties
			{
				get
				{
					return m_properties;
				}
			}
			
			public int Rights
			{
				get
				{
					return m_rights;
				}

				set
				{
					m_rights = value;
				}
			}
			
			public string SurName
			{
				get
				{
					return m_surName;
				}

				set
				{
					m_surName = value;
				}
			}
			
			public string UserName
			{
				get
				{
					return m_userName;
				}

				set
				{
					m_userName = value;
				}
			}
			
			public int UserID
			{
				get
				{
					return m_userID;
				}

				set
				{
					m_userID = value;
				}
			}

		#endregion

		#region "Members"

		private int m_accountType = 0;

		private string m_email = "";

		private string m_givenName = "";

		private string m_ntname = "";
		
		/// <summary>
		/// Created with the user, so Groups never returns null.
		/// </summary>
		private EloGroupMembershipCollection m_groups = new EloGroupMembershipCollection();

		private string m_password = "";

		private StringCollection m_properties = new StringCollection();

		private int m_rights = 0;

		private string m_surName = "";

		private string m_userName = "";

		private int m_userID = 0;

		#endregion
	}
}
