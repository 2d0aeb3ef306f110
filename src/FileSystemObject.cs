/*
 * Property bag that documents and folders share: plain getters and setters over fields, plus a
 * MetaData collection created in the constructor and owned by this object. Nothing here validates
 * or persists values; saving goes through the inherited Update and whatever storage is set on the
 * object.
 */
using System;

namespace Belveza.DMS.EloNativeClient
{
    public class FileSystemObject : ArchiveObject , IFileSystemObject
    {
		//
		// interne Variablen
		//
		private int m_childcount = 0;
		private int m_doctype = 0;
        /// <summary>
        /// Both dates start at the local time of construction, not at any archive value, until a
        /// caller sets them.
        /// </summary>
        private DateTime m_docdate = System.DateTime.Now; 
		private int m_documentid = 0;
		private string m_filename = "";
		private int m_flags = 0;
		private DateTime m_insertdate = System.DateTime.Now; 
		private int m_id = 0;
		/// <summary>
		/// Stays empty until assigned; no identifier is generated here.
		/// </summary>
		private Guid m_guid = System.Guid.Empty;
		private string m_memo = "";
		private MetaData m_metadata = null;
		private int m_parentid = 0;
		private string m_short = "";
		private int m_status = 0;
		private string m_replset = "";
		private int m_type = 0;
		private int m_userid = 0;	

		//
		//	Standardkonstruktor legt die MetaData an
		//
		public FileSystemObject()
		{
			// The collection gets this object as its parent, and MetaData has no setter, so
			// callers cannot swap in another collection.
			m_metadata = new MetaData(this);
		}

		public int ChildCount
		{
			get
			{
				return m_childcount;
			}
			set
			{
				m_childcount = value;
			}
		}

		public DateTime DocumentDate
		{
			get
			{
				return m_docdate;
			}
			set
			{
				m_docdate = value;
			}
		}

		public int DocumentID
		{
			get
			{
				return m_documentid;
			}
			set
			{
				m_documentid = value;
			}
		}

		public int DocType
		{
			get
			{
				return m_doctype;
			}
			set
			{
				m_doctype = value;
			}
		}
		public string FileName
		{
			get
			{
				return m_filename;
			}
			set
			{
				m_filename = value;
			}
		}

		public int Flags
		{
			get
			{
				return m_flags;
			}
			set
			{
				m_flags = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return m_guid;
			}
			set
			{
				m_guid = value;
			}
		}

		public int ID
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		/// <summary>
		/// Not backed by a field: it is 0 here, and only a subclass override can report a real
		/// count.
		/// </summary>
		virtual public int HistCount
		{
			get
			{
				return 0;
			}
		}

		public DateTime InsertDate
		{
			get
			{
				return m_insertdate;
			}
			set
			{
				m_insertdate = value;
			}
		}

		public string Memo
		{
			get
			{
				return m_memo;
			}
			set
			{
				m_memo = value;
			}
		}

		public MetaData MetaData
		{
			get
			{
				return m_metadata;
			}
		}

		public int ParentID
		{
			get
			{
				return m_parentid;
			}
			set
			{
				m_parentid = value;
			}
		}

		public string Replset
		{
			get
			{
				return m_replset;
			}
			set
			{
				m_replset = value;
			}
		}

		public string Short
		{
			get
			{
				return m_short;
			}
			set
			{
				m_short = value;
			}
		}

		public int Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		public int Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		public int UserID
		{
			get
			{
				return m_userid;
			}
			set
			{
				m_userid = value;
			}
		}
	}
}
