/*
 * Builds and runs an archive search as a single SQL SELECT over the objects table and turns the
 * rows into DmsObject or DmsDocument results. Callers set the filter properties, fill MetaData and
 * call Commit, which calls BuildSQL to join the filters with AND and then fills Results.
 * EscapeSQLString and EscapeSQLDate format single conditions for BuildSQL. EloDate converts
 * between DateTime and a count of minutes from 1899-12-30, and EloTimeStamp parses and writes
 * dot-separated timestamps.
 */
using System;
using System.Collections;

using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.Kernel.EloNative.EloServer;
using System.Data;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloSearch : DmsBaseObject
	{
		#region "Members"

		/// <summary>
		/// Added to the WHERE clause exactly as given, with no escaping; an empty string adds
		/// nothing.
		/// </summary>
		private string m_condition = "";
		/// <summary>
		/// For both date pairs, MinValue in the first value means no date filter, and MinValue in
		/// the second means an exact-day match instead of a range.
		/// </summary>
		private System.DateTime m_documentdate1 = System.DateTime.MinValue;
		private System.DateTime m_documentdate2 = System.DateTime.MinValue;
		private int m_doctype = -1;
		private System.DateTime m_insertdate1 = System.DateTime.MinValue;
		private System.DateTime m_insertdate2 = System.DateTime.MinValue;
		/// <summary>
		/// Null means no filter; an empty string still filters, because with AppendWildcard set it
		/// becomes "objdesc LIKE '%'".
		/// </summary>
		private string m_memo = null;
		private DmsMetaInformation m_metadata = null;
		private string m_orderby = "";
		private EloObjectList m_results = null;
		private string m_short = null;
		private int m_userid = -1;
		/// <summary>
		/// When true, a search text with no '*' gets one appended, so "Smith" matches anything that
		/// starts with Smith.
		/// </summary>
		private bool m_appendwildcard = true;
		
		
		#endregion

		#region "Constructors"

		public EloSearch()
		{
			m_metadata = new DmsMetaInformation();
			m_results = new EloObjectList();
		}
		#endregion
		

		#region "Methods"

		protected string BuildSQL()
		{
			ArrayList fields = new ArrayList();
			ArrayList joinTables = new ArrayList();
			
			string compareop = "";
			string sql = "";
				
			EloArchive archive = (EloArchive)this.Repository;

			// Always the first condition, so the WHERE clause is never empty.
			fields.Add("objstatus = 0");
			if (m_doctype != -1) fields.Add(string.Format("objmask = {0}", m_doctype));
			if (m_condition != "") fields.Add(m_condition);
			// Format evaluates EscapeSQLString before it reads compareop, so the operator always
			// belongs to this value; the same variable is reused for every text condition.
			if (m_short != null) fields.Add(string.Format("objshort {1} '{0}'", EscapeSQLString(m_short,ref compareop), compareop));
			if (m_memo != null) fields.Add(string.Format("objdesc {1} '{0}'", EscapeSQLString(m_memo, ref compareop), compareop));
			if (m_userid != -1) fields.Add(string.Format("objuser = {0}", m_userid));
			
			//metadata
			for (int i = 0;i < m_metadata.Count;i++)
			{
				DmsMetaKey key = m_metadata[i];
				string joinTableName = string.Format("objkeys ok{0}", i);
				// Each metadata key gets its own objkeys alias (ok0, ok1, …) tied to the object by
				// parentid, so several keys must all match on the same object.
				string joinTableCondition = string.Format("(LOWER(ok{0}.okeyname) = '{1}' AND ok{0}.okeydata {3} '{2}' AND ok{0}.parentid = objid)", i, key.Name.ToLower().Replace("'", "''"), EscapeSQLString(key.Value, ref compareop), compareop); 
			
				fields.Add(joinTableCondition);
				joinTables.Add(joinTableName);
			}
			
			// The date pairs are only used when the first date is set.
			if (m_insertdate1 > System.DateTime.MinValue) fields.Add(EscapeSQLDate(m_insertdate1, m_insertdate2, "objidate"));
			if (m_documentdate1 > System.DateTime.MinValue) fields.Add(EscapeSQLDate(m_documentdate1, m_documentdate2, "objxdate"));

			sql = "";
			sql += "SELECT objid, objtype, objshort, objidate, objxdate, objmask, objdesc FROM ";
			sql += archive.GetTableName(Tables.Objects);
			// Joined tables are listed comma-separated after the objects table, giving an implicit
			// join that the ok{i} conditions restrict.
			sql += (joinTables.Count > 0 ? ", " : "") + string.Join(",", (string[])joinTables.ToArray(typeof(string)));
			sql += (fields.Count > 0 ? " WHERE " : "") + string.Join(" AND ", (string[])fields.ToArray(typeof(string)));
			// OrderBy is appended with no separator, so it must include its own leading space and
			// the ORDER BY keyword.
			sql += m_orderby != "" ? m_orderby : "";
			
			return sql;
		}

		protected string EscapeSQLDate(System.DateTime dat1, System.DateTime dat2, string fieldname)
		{
			string retVal = "";

			// The int conversion keeps only the calendar day, so any time of day is dropped.
			int EloDat1 = (int)(new EloDate(dat1));
			int EloDat2 = (int)(new EloDate(dat2));

			retVal = fieldname + " ";
			
			// With a second date the result is "objidate BETWEEN a AND b"; otherwise it is
			// "objidate = a".
			if (dat2 > System.DateTime.MinValue)
				retVal += string.Format("BETWEEN {0} AND {1}", EloDat1, EloDat2);
			else
				retVal += string.Format("= {0}", EloDat1);

			return retVal;
		}

		/// <summary>
		/// Doubles single quotes, turns '*' into '%', and sets the operator: "O'Neil" gives
		/// "O''Neil%" with LIKE, and with AppendWildcard off "Neil" gives "Neil" with "=".
		/// </summary>
		protected string EscapeSQLString(string str, ref string compareoperator)
		{
			str = str.Replace("'", "''");
			
			if (this.m_appendwildcard && str.IndexOf("*") == -1) str += "*";

			str = str.Replace("*", "%");
			
			// A '%' that the caller typed also switches the operator to LIKE.
			if (str.IndexOf("%") != -1)
				compareoperator = "LIKE";
			else
				compareoperator = "=";
			
			return str;
		}
		#endregion

		#region "Properties"

		public bool AppendWildcard
		{
			get
			{
				return m_appendwildcard;
			}
			set
			{
				m_appendwildcard = value;	
			}
		}
		/// <summary>
		/// Führt die SQL-Suche durch
		/// </summary>
		public int Commit()
		{
			// Replaces the earlier contents of Results on each call and returns the number of
			// distinct objects found.
			string sql = BuildSQL();
			DataTable retVal = ((EloArchive)this.Repository).dbGetDataTable(sql);
			
			ArrayList addedObjectIDs = new ArrayList();
			
			m_results.Clear();

			foreach (DataRow row in retVal.Rows)
			{
				int objid = (int)row["objid"];

				// An object that matches more than one objkeys row comes back several times, so
				// rows are deduplicated by objid.
				if (!addedObjectIDs.Contains(objid))
				{
					addedObjectIDs.Add(objid);

					DmsObject dmso = null;

					// An objtype of 254 or higher creates a DmsDocument; anything lower creates a
					// plain DmsObject.
					if ((int)row["objtype"] >= 254)
						dmso = new DmsDocument();
					else
						dmso = new DmsObject();
					
					dmso.ID = (int)row["objid"];
					dmso.ObjectType = (int)row["objtype"];
					dmso.Short = Convert.ToString(row["objshort"]);
					dmso.Memo = Convert.ToString(row["objdesc"]);
					// Both dates are stored as minute counts and converted back through EloDate.
					dmso.InsertDate = (System.DateTime)new EloDate((int)row["objidate"]);
					dmso.ExternalDate = (System.DateTime)new EloDate((int)row["objxdate"]);
					dmso.DocType = Convert.ToString(row["objmask"]);
					
					m_results.Add(dmso);
				}
				
			}
			
			return m_results.Count;
		}
		public string Condition
		{
			get
			{
				return m_condition;
			}
			set
			{
				m_condition = value;
			}
		}
		public System.DateTime DocumentDate1
		{
			get
			{
				return m_documentdate1;
			}
			set
			{
				m_documentdate1 = value;
			}
		}
		public System.DateTime DocumentDate2
		{
			get
			{
				return m_documentdate2;
			}
			set
			{
				m_documentdate2 = value;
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
		public System.DateTime InsertDate1
		{
			get
			{
				return m_insertdate1;
			}
			set
			{
				m_insertdate1 = value;
			}
		}
		public System.DateTime InsertDate2
		{
			get
			{
				return m_insertdate2;
			}
			set
			{
				m_insertdate2 = value;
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
		/// <summary>
		/// Read-only: callers add keys to this collection, and each key becomes one joined
		/// condition.
		/// </summary>
		public DmsMetaInformation MetaData
		{
			get
			{
				return m_metadata;
			}
		}
		public string OrderBy
		{
			get
			{
				return m_orderby;
			}
			set
			{
				m_orderby = value;
			}
		}
		/// <summary>
		/// The same list instance is kept across Commit calls and cleared each time.
		/// </summary>
		public EloObjectList Results
		{
			get
			{
				return m_results;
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

		#endregion
	}
	
	/// <summary>
	/// Wraps a DateTime. The int conversion gives whole minutes from the base date to midnight of
	/// the date, so two days after the base date gives 2880.
	/// </summary>
	public class EloDate
	{

		private System.DateTime m_date = System.DateTime.MinValue;

		public static explicit operator int(EloDate date)
		{
			System.DateTime dat = new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0);
			return Convert.ToInt32((dat - new System.DateTime(1899, 12, 30, 0, 0, 0, 0)).TotalMinutes);
		}

		public static explicit operator System.DateTime(EloDate date)
		{
			return date.m_date;
		}

		public static explicit operator EloDate(System.DateTime date)
		{
			return new EloDate(date);
		}

		public static explicit operator EloDate(int minutes)
		{
			return new EloDate(minutes);
		}

		public EloDate(System.DateTime date)
		{
			m_date = date;
		}

		public EloDate(int minutes)
		{
			// Reverses the int conversion by adding the minutes to the base date.
			m_date = new System.DateTime(1899, 12, 30).AddMinutes(minutes);
		}
		
		public int Day
		{
			get
			{
				return m_date.Day;
			}
		}

		public int Month
		{
			get
			{
				return m_date.Month;
			}
		}

		public int Year
		{
			get
			{
				return m_date.Year;
			}
		}
	}

	/// <summary>
	/// Holds a DateTime written as "yyyy.MM.dd.HH.mm.ss", so ToString output parses back through
	/// the string constructor.
	/// </summary>
	public class EloTimeStamp : DmsTimestamp
	{
		private System.DateTime m_date = System.DateTime.MinValue;
		public static explicit operator string(EloTimeStamp timestamp)
		{
			return timestamp.ToString();
		}
		public EloTimeStamp(string timestamp)
		{
			string[] values = null;

			if (timestamp != "")
			{
				values = timestamp.Split('.');

				// Input with fewer than six dot-separated parts leaves the date at MinValue, and a
				// non-numeric part makes Convert throw.
				if (values.Length >= 6)
				{
					int year = System.Convert.ToInt32(values[0]);
					int month = System.Convert.ToInt32(values[1]);
					int day = System.Convert.ToInt32(values[2]);
					int hour = System.Convert.ToInt32(values[3]);
					int minute = System.Convert.ToInt32(values[4]);
					int second = System.Convert.ToInt32(values[5]);

					m_date = new System.DateTime(year,month,day,hour,minute,second);
				}
			}
			else
			{
				m_date = System.DateTime.MinValue;
			}
		}
		
		public EloTimeStamp(System.DateTime date)
		{
			m_date = date;
		}

		public override string ToString()
		{
			return m_date.ToString("yyyy.MM.dd.HH.mm.ss");
		}
	}
}
