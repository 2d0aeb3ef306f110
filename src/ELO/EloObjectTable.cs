/*
 * A DataTable implementing IDmsObjectTable, filled by merging the schema and rows of the table it
 * is given, plus collection types for objects and group names.
 */
using System.Data;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Security;

namespace Belveza.DMS.EloNativeClient.ELO
{
	public class EloObjectTable : DataTable, IDmsObjectTable
	{
		public EloObjectTable(DataTable table)
		{
			Merge(table);
		}
	}

	public class EloObjectList : DefaultCollection<DmsObject>
	{
	}

	public class EloGroupMembershipCollection : DefaultCollection<string>, IDmsGroupMembershipCollection
	{
	}
}
