// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): a change timestamp, written as
// "yyyy.MM.dd.HH.mm.ss".
using System;
using System.Globalization;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsTimestamp
	{
		private const string FORMAT = "yyyy.MM.dd.HH.mm.ss";

		private DateTime m_date = DateTime.MinValue;

		public DmsTimestamp()
		{
		}

		public DmsTimestamp(string timestamp)
		{
			DateTime.TryParseExact(timestamp, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out m_date);
		}

		public static DmsTimestamp Now
		{
			get
			{
				DmsTimestamp now = new DmsTimestamp();
				now.m_date = DateTime.Now;
				return now;
			}
		}

		public static explicit operator string(DmsTimestamp timestamp)
		{
			return timestamp.ToString();
		}

		public override string ToString()
		{
			return m_date.ToString(FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
