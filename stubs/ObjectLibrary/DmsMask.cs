// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): a keywording mask and its lines.
namespace Belveza.DMS.ObjectLibrary
{
	public class DmsMask : IDmsMask
	{
		private string m_barcodeinfo = "";
		private int m_flags = 0;
		private int m_key = 0;
		private string m_index = "";
		private string m_lifetime = "";
		private int m_lock = 0;
		private string m_name = "";
		private int m_number = 0;
		private string m_positioninfo = "";
		private string m_timestamp = "";
		private int m_workflowid = 0;
		private string m_headers = "";
		private System.Collections.Generic.List<DmsMaskLine> m_masklines = new System.Collections.Generic.List<DmsMaskLine>();

		public string BarcodeInfo
		{
			get { return m_barcodeinfo; }
			set { m_barcodeinfo = value; }
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		public int Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		public string Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		public string LifeTime
		{
			get { return m_lifetime; }
			set { m_lifetime = value; }
		}

		public int Lock
		{
			get { return m_lock; }
			set { m_lock = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public int Number
		{
			get { return m_number; }
			set { m_number = value; }
		}

		public string PositionInfo
		{
			get { return m_positioninfo; }
			set { m_positioninfo = value; }
		}

		public string TimeStamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		public int WorkflowID
		{
			get { return m_workflowid; }
			set { m_workflowid = value; }
		}

		public string Headers
		{
			get { return m_headers; }
			set { m_headers = value; }
		}

		public System.Collections.Generic.List<DmsMaskLine> MaskLines
		{
			get { return m_masklines; }
		}
	}

	public class DmsMaskLine
	{
		private string m_displayname = "";
		private int m_flags = 0;
		private int m_index = 0;
		private int m_max = 0;
		private int m_min = 0;
		private string m_name = "";
		private int m_type = 0;

		public string DisplayName
		{
			get { return m_displayname; }
			set { m_displayname = value; }
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		public int Index
		{
			get { return m_index; }
			set { m_index = value; }
		}

		public int Max
		{
			get { return m_max; }
			set { m_max = value; }
		}

		public int Min
		{
			get { return m_min; }
			set { m_min = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public int Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
	}
}
