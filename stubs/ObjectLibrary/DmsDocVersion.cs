// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): one version (document file) of a
// document.
using System;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsDocVersion
	{
		private string m_comment = "";
		private DateTime m_datecreated = DateTime.Now;
		private int m_documentid = 0;
		private string m_documentmd5 = "";
		private Guid m_documentguid = Guid.Empty;
		private int m_flags = 0;
		private int m_objectid = 0;
		private int m_status = 0;
		private int m_userid = -1;
		private string m_version = "";
		private byte[] m_historyid = null;
		private string m_timestamp = "";

		public string Comment
		{
			get { return m_comment; }
			set { m_comment = value; }
		}

		public DateTime DateCreated
		{
			get { return m_datecreated; }
			set { m_datecreated = value; }
		}

		public int DocumentID
		{
			get { return m_documentid; }
			set { m_documentid = value; }
		}

		public string DocumentMD5
		{
			get { return m_documentmd5; }
			set { m_documentmd5 = value; }
		}

		public Guid DocumentGuid
		{
			get { return m_documentguid; }
			set { m_documentguid = value; }
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		public int ObjectID
		{
			get { return m_objectid; }
			set { m_objectid = value; }
		}

		public int Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		public int UserID
		{
			get { return m_userid; }
			set { m_userid = value; }
		}

		public string Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

		public byte[] HistoryID
		{
			get { return m_historyid; }
			set { m_historyid = value; }
		}

		public string TimeStamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}
	}
}
