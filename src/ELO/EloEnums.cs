/*
 * Enums for ELO table names, folder sort orders and listing type filters.
 */
namespace Belveza.DMS.EloNativeClient.ELO
{
	public enum Tables
	{
		DocHistory,
		DocMasks,
		MaskLines,
		Notes,
		ObjChanges,
		Objects,
		ObjKeys,
		Relation,
		ReplsetNames,
		Tasks,
		Version,
		Wordlist,
		WorkflowTemplates,
		WorkflowDocuments
	}

	/// <summary>
	/// Each reverse order is its forward value plus 8: Alphabetic 1 gives 9 and XDate 2 gives 10.
	/// </summary>
	public enum EloSortOrder
	{
		Manual = 0,
		Alphabetic = 1,
		XDate = 2,
		IDate = 4,
		AlphabeticReverse = 9,
		XDateReverse = 10,
		IDateReverse = 12
	}

	public enum EloEnumTypeFilter
	{
		All,
		Documents,
		Elements
	}
}
