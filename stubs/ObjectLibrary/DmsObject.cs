// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): a folder or document of a
// repository, with its index keys (MetaInformation).
using System;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsObject : DmsBaseObject, IDmsObject
	{
		private int m_id = 0;
		private int m_objecttype = 0;
		private Guid m_guid = Guid.Empty;
		private string m_short = "";
		private string m_memo = "";
		private DateTime m_insertdate = DateTime.Now;
		private DateTime m_externaldate = DateTime.Now;
		private int m_documentid = 0;
		private int m_flags = 0;
		private string m_doctype = "";
		private DmsTimestamp m_timestamp = new DmsTimestamp();
		private string m_replset = "";
		private int m_status = 0;
		private DmsMetaInformation m_metainformation = new DmsMetaInformation();
		private int m_parentid = 0;
		private int m_childcount = 0;
		private int m_userid = 0;

		public int ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public int ObjectType
		{
			get { return m_objecttype; }
			set { m_objecttype = value; }
		}

		public Guid GUID
		{
			get { return m_guid; }
			set { m_guid = value; }
		}

		public string Short
		{
			get { return m_short; }
			set { m_short = value; }
		}

		public string Memo
		{
			get { return m_memo; }
			set { m_memo = value; }
		}

		public DateTime InsertDate
		{
			get { return m_insertdate; }
			set { m_insertdate = value; }
		}

		public DateTime ExternalDate
		{
			get { return m_externaldate; }
			set { m_externaldate = value; }
		}

		public int DocumentID
		{
			get { return m_documentid; }
			set { m_documentid = value; }
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		public string DocType
		{
			get { return m_doctype; }
			set { m_doctype = value; }
		}

		public DmsTimestamp Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		public string Replset
		{
			get { return m_replset; }
			set { m_replset = value; }
		}

		public int Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		public DmsMetaInformation MetaInformation
		{
			get { return m_metainformation; }
		}

		public int ParentID
		{
			get { return m_parentid; }
			set { m_parentid = value; }
		}

		public int ChildCount
		{
			get { return m_childcount; }
			set { m_childcount = value; }
		}

		public int UserID
		{
			get { return m_userid; }
			set { m_userid = value; }
		}

		public virtual int HistCount
		{
			get { return 0; }
		}
	}

	public class DmsDocument : DmsObject, IDmsDocument
	{
		private System.Collections.Generic.List<DmsDocVersion> m_versions = new System.Collections.Generic.List<DmsDocVersion>();

		public System.Collections.Generic.List<DmsDocVersion> Versions
		{
			get { return m_versions; }
		}

		public override int HistCount
		{
			get { return m_versions.Count; }
		}
	}

	public class DmsMetaKey
	{
		private int m_index = 0;
		private string m_name = "";
		private string m_value = "";

		public int Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
	}

	public class DmsMetaInformation : System.Collections.Generic.List<DmsMetaKey>
	{
		public DmsMetaKey Add(string name, string value)
		{
			DmsMetaKey key = new DmsMetaKey();
			key.Name = name;
			key.Value = value;
			Add(key);
			return key;
		}
	}
}
