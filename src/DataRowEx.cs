/*
 * Wraps a DataRow so callers can read and write cells by column name without checking the schema
 * first. Reading a missing column gives null. GetValue replaces null or DBNull with a default that
 * fits the column type. SetValue converts values to the column type before storing them.
 */
using System;
using System.Data;

namespace Belveza.DMS.EloNativeClient
{
	public class DataRowEx
	{
		/// <summary>
		/// Both implicit conversions turn null into null, so a wrapper and its row can each be
		/// passed where the other is expected.
		/// </summary>
		public static implicit operator DataRow(DataRowEx datarowex) 
		{
			if (datarowex == null)
				return null;
			else
				return datarowex.InnerRow;
		}

		public static implicit operator DataRowEx(DataRow datarow) 
		{
			if (datarow == null)
				return null;
			else
				return new DataRowEx(datarow);
		}

		private DataRow m_innerrow = null;

		public DataRowEx(DataRow row)
		{
			m_innerrow = row;
		}

		public object GetValue(string colname)
		{
			DataColumn dc = m_innerrow.Table.Columns[colname];
			object ret = null;
			if (dc != null)
			{
				object def = null;

				// The default depends on the column type: an Int32 column holding DBNull reads as
				// 0, while other types such as Boolean keep null.
				if (dc.DataType.Equals(typeof(System.String)))
					def = "";
				else if (dc.DataType.Equals(typeof(System.Int32)))
					def = 0;
				else if (dc.DataType.Equals(typeof(System.Int64)))
					def = System.Convert.ToInt64(0);
				else if (dc.DataType.Equals(typeof(System.Single)))
					def = 0F;
				else if (dc.DataType.Equals(typeof(System.Double)))
					def = 0D;
				else if (dc.DataType.Equals(typeof(System.DateTime)))
					def =  System.DateTime.MinValue;	

				ret = GetValue(colname, def);
			}
			return ret;
		}

		public object GetValue(string colname, object def)
		{
			object ret = this[colname];
			if (ret == null)
				ret = def;
			else if (ret.Equals(System.DBNull.Value))
				ret = def;
			return ret;				
		}

		public System.Data.DataRow InnerRow
		{
			get { return m_innerrow; }
			set { m_innerrow = value; }
		}

		public void SetValue(string colname, object value)
		{
			DataColumn dc = m_innerrow.Table.Columns[colname];
			if (dc != null)
			{
				// Null is stored as DBNull, and other mismatched values go through
				// Convert.ChangeType, so "42" written to an Int32 column is stored as 42 and an
				// unconvertible value throws.
				if (value == null)
					value = DBNull.Value;
				else if (! value.GetType().Equals(dc.DataType) && ! value.Equals(DBNull.Value))
					value = Convert.ChangeType(value, dc.DataType);

				m_innerrow[dc.ColumnName] = value;
			}		
		}

		public object this[int index]
		{
			get
			{
				// Only indexes below the column count are read or written; other indexes read as
				// null and writes to them are ignored.
				if (m_innerrow.Table.Columns.Count > index)
					return m_innerrow[index];
				else
					return null;
			}

			set
			{
				if (m_innerrow.Table.Columns.Count > index)
					m_innerrow[index] = value;
			}
		}

		public object this[string name]
		{
			get
			{
                if (m_innerrow.Table.Columns[name] != null)
					return m_innerrow[name];
                else
                    return null;
            }

			set
			{
                if (m_innerrow.Table.Columns[name] != null)
					m_innerrow[name] = value;
			}
		}
	}
}
