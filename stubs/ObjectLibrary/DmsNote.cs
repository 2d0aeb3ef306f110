// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): a note on an object, and the
// relation of an object to its parent.
using System;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsNote : DmsBaseObject, IDmsNote
	{
		private int m_id = 0;
		private DateTime m_date = DateTime.MinValue;
		private Guid m_guid = Guid.Empty;
		private int m_pageindex = 0;
		private int m_parentid = 0;
		private string m_text = "";
		private int m_type = 0;
		private int m_xpos = 0;
		private int m_ypos = 0;
		private int m_userid = 0;

		public int ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public DateTime Date
		{
			get { return m_date; }
			set { m_date = value; }
		}

		public Guid GUID
		{
			get { return m_guid; }
			set { m_guid = value; }
		}

		public int PageIndex
		{
			get { return m_pageindex; }
			set { m_pageindex = value; }
		}

		public int ParentID
		{
			get { return m_parentid; }
			set { m_parentid = value; }
		}

		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public int Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		public int XPos
		{
			get { return m_xpos; }
			set { m_xpos = value; }
		}

		public int YPos
		{
			get { return m_ypos; }
			set { m_ypos = value; }
		}

		public int UserID
		{
			get { return m_userid; }
			set { m_userid = value; }
		}
	}

	public class DmsRelation : DmsBaseObject
	{
		private int m_objectid = 0;
		private int m_parentid = 0;
		private int m_status = 0;

		public int ObjectID
		{
			get { return m_objectid; }
			set { m_objectid = value; }
		}

		public int ParentID
		{
			get { return m_parentid; }
			set { m_parentid = value; }
		}

		public int Status
		{
			get { return m_status; }
			set { m_status = value; }
		}
	}
}
