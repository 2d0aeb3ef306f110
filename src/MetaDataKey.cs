/*
 * One metadata entry: name, caption, numeric index and string value, plus a link to the collection
 * holding it.
 */
using System;

namespace Belveza.DMS.EloNativeClient
{
    public class MetaDataKey : INamedObject
    {
		private string m_caption = "";
		private int m_index = 0;
		private MetaData m_metadata = null;
		private string m_name = "";
		private string m_value = "";

		public MetaDataKey()
		{
		}

		/// <summary>
		/// Always true, so NamedCollection compares this key's name case-insensitively.
		/// </summary>
		bool INamedObject.CaseIgnore
		{
			get
			{
				return true;
			}
		}

		public string Caption
		{
			get
			{
				return m_caption;
			}
			set
			{
				m_caption = value;
			}
		}

		public int Index
		{
			get
			{
				return m_index;
			}
			set
			{
				m_index = value;
			}
		}

		/// <summary>
		/// Null until MetaData.Add sets it; the NamedCollection indexer setter does not set it.
		/// </summary>
		public MetaData MetaData
		{
			get
			{
				return m_metadata;
			}
			set
			{
				m_metadata = value;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
	}
}
