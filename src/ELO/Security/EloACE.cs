/*
 * Models one access-control entry that grants rights to either a user or a key, with -1 meaning an
 * ID is not set. RightsAsString turns the flags into letters. EloACEComparer orders entries by
 * UserID.
 */
using System;
using Belveza.DMS.ObjectLibrary.Security;

namespace Belveza.DMS.EloNativeClient.ELO.Security
{
	public class EloACE
	{
		#region "Members"

		private EloACERights m_rights = EloACERights.None;
		private int m_keyID = -1;
		private int m_userID = -1;

		#endregion

		#region "Properties"

		public int KeyID
		{
			get
			{
				return m_keyID;
			}
			set
			{
				m_keyID = value;
			}
		}
		public EloACERights Rights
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
		/// <summary>
		/// Letters always come in the fixed order R, W, D, E, L, P; for example Read plus Delete
		/// gives "RD", and no flags give an empty string.
		/// </summary>
		public string RightsAsString
		{
			get
			{
				System.Text.StringBuilder returnValue = new System.Text.StringBuilder();

				if (Rights.HasFlag(EloACERights.Read)) returnValue.Append("R");
				if (Rights.HasFlag(EloACERights.Write)) returnValue.Append("W");
				if (Rights.HasFlag(EloACERights.Delete)) returnValue.Append("D");
				if (Rights.HasFlag(EloACERights.EditDoc)) returnValue.Append("E");
				if (Rights.HasFlag(EloACERights.List)) returnValue.Append("L");
				if (Rights.HasFlag(EloACERights.Grant)) returnValue.Append("P");

				return returnValue.ToString();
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


	}

	public class EloACEComparer : System.Collections.Generic.IComparer<EloACE>
	{
		/// <summary>
		/// Orders by UserID only, so key entries, whose UserID stays -1, sort before user entries.
		/// </summary>
		public int Compare(EloACE x, EloACE y)
		{
			return x.UserID.CompareTo(y.UserID);
		}
	}
}
