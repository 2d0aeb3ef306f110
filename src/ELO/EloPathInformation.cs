/*
 * Holds an archive path as three lists: short names, ids and GUIDs. The delimiter is taken from
 * EloGlobal when an instance is built. FromArcPath splits text into short names, and ArcPath joins
 * them again with a leading delimiter.
 */
using System;
using System.Collections;
using Belveza.DMS.ObjectLibrary;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloPathInformation : DmsPathInformation
	{
		private string m_delimiter = EloGlobal.Delimiter;
		private ArrayList m_guidlist = new ArrayList();
		private ArrayList m_idlist = new ArrayList();
		private ArrayList m_shortlist = new ArrayList();

		public EloPathInformation()
		{
		}

		/// <summary>
		/// Only the delimiter and the short names are copied, and only from an EloPathInformation.
		/// The ID and GUID lists stay empty, and any other DmsPathInformation gives an empty path.
		/// </summary>
		public EloPathInformation(DmsPathInformation info)
		{
			EloPathInformation source = info as EloPathInformation;
			if (source != null)
			{
				m_delimiter = source.m_delimiter;
				m_shortlist.AddRange(source.m_shortlist);
			}
		}

		public static EloPathInformation FromArcPath(string arcpath, string delimiter)
		{
			EloPathInformation info = new EloPathInformation();
			info.Delimiter = delimiter;
			// Empty entries are dropped, so "¶Invoices¶¶2026¶" gives the short names Invoices and
			// 2026.
			info.ShortList.AddRange(arcpath.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries));
			return info;
		}

		public string ArcPath
		{
			// Invoices and 2026 give "¶Invoices¶2026"; an empty list gives just the delimiter.
			get { return m_delimiter + string.Join(m_delimiter, (string[])m_shortlist.ToArray(typeof(string))); }
		}

		public string Delimiter
		{
			set { m_delimiter = value; }
		}

		public ArrayList GUIDList
		{
			get { return m_guidlist; }
		}

		public ArrayList IDList
		{
			get { return m_idlist; }
		}

		public ArrayList ShortList
		{
			get { return m_shortlist; }
		}

		public void Reverse()
		{
			m_guidlist.Reverse();
			m_idlist.Reverse();
			m_shortlist.Reverse();
		}
	}
}
