/*
 * Note record holding identity, text, type, status, user, date, page index and x/y position as
 * plain fields; it derives from ArchiveObject directly, so unlike FileSystemObject it has no
 * MetaData collection.
 */
using System;

namespace Belveza.DMS.EloNativeClient
{
	public class NoteObject : ArchiveObject
	{
		/// <summary>
		/// Starts at DateTime.MinValue, not the construction time as in FileSystemObject, until a
		/// caller sets it.
		/// </summary>
		DateTime m_date = System.DateTime.MinValue;
		Guid m_guid = System.Guid.Empty;
		int m_id = 0;
		int m_pageindex = 0;
		int m_parentid = 0;
		int m_status = 0;
		string m_text = "";
		int m_type = 0;
		int m_userid = 0;
		int m_xpos = 0;
		int m_ypos = 0;

		public NoteObject()
		{
		}

		public DateTime Date
		{
			get
			{
				return m_date;
			}
			set
			{
				m_date = value;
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
		/// Page index and positions are stored as given; no range or unit is enforced here.
		/// </summary>
		public int PageIndex
		{
			get
			{
				return m_pageindex;
			}
			set
			{
				m_pageindex = value;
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

		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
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

		public int XPos
		{
			get
			{
				return m_xpos;
			}
			set
			{
				m_xpos = value;
			}
		}

		public int YPos
		{
			get
			{
				return m_ypos;
			}
			set
			{
				m_ypos = value;
			}
		}
	}
}
