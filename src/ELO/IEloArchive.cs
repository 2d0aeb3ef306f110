/*
 * Declares the COM-visible archive contract: configuration, database and ELO connections and their
 * checks, and check-in of files for DmsDocument objects. It also covers folder structures
 * addressed by archive path, reading objects by id or GUID, masks, keyword values, notes, searches
 * and workflows. Path members use EloPathInformation.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Workflow;

namespace Belveza.DMS.EloNativeClient.ELO
{
	[ComVisible(true)]
	public interface IEloArchive
	{
		EloConfiguration Config { get; set; }

		IDbConnection Connection { get; set; }

		String Delimiter { get; set; }

		EloArchiveHelper ELOHelper { get; }

		int UserID { get; set; }

		DmsWorkflowManager WorkflowManager { get; }

		bool CheckConnection();

		bool CheckDBConnection();

		bool CheckELOConnection();

		/// <summary>
		/// Each longer CheckIn overload adds one more argument: a comment, then a version, then a
		/// user id. The example calls the shortest one and then calls Update on the document.
		/// </summary>
		int CheckIn(DmsDocument doc, string filename);

		int CheckIn(DmsDocument doc, string filename, string comment);

		int CheckIn(DmsDocument doc, string filename, string comment, string version);

		int CheckIn(DmsDocument doc, string filename, string comment, string version, int userid);

		bool ContainsDocument(string guidObject, bool recursive);

		void CopyMetaData(int objectidsource, int objectidtarget, string[] fieldlist);

		DmsDocument CreateDocument();

		DmsObject CreateFolder();

		IDmsNote CreateNote();

		EloSearch CreateSearch();

		/// <summary>
		/// The example passes the returned path to LookupIndex to get the folder's object id.
		/// </summary>
		EloPathInformation CreateStructure(string arcpath);

		EloPathInformation CreateStructure(EloPathInformation info);

		bool DeleteObject(int objectid);

		bool DeleteObject(string objectid);

		int FindFirstDocument(string fieldname, string value);

		int FindFirstDocument(string fieldname, string value, int maskid);

		EloPathInformation GetArcPath(string objectid);

		EloPathInformation GetArcPath(int objectid);

		EloPathInformation GetArcPath(int baseobjectid, bool includelast);

		DataTable GetDataTable(string sql);

		/// <summary>
		/// Both ids go by ref, so callers must pass variables; the example passes the object id and
		/// 0 for the document id.
		/// </summary>
		string GetDocumentPath(ref int objectid, ref int documentid);

		System.Drawing.Bitmap GetIconBitmap();

		Stream GetIconBitmapStream();

		DataTable GetMaskNames();

		string GetMemoText(int objectid);

		/// <summary>
		/// The example reads the ObjectID and Short columns from the rows of this table.
		/// </summary>
		EloObjectTable GetObjectTable(int parentid);

		EloObjectTable GetObjectTable(int parentid, EloEnumTypeFilter typeFilter);

		EloSortOrder GetSortOrder(int objectid);

		string GetTableName(Tables table);

		int LookupIndex(string arcpath);

		int LookupIndex(EloPathInformation info);

		int LookupMaskName(string maskname);

		string LookupMaskNumber(string number);

		string LookupMaskNumber(int number);

		DmsMask ReadMask(int maskid);

		IDmsObject ReadObject(int objectid);

		IDmsObject ReadObject(Guid objectguid);

		IDmsObject ReadObject(string sguid);

		void SetKeyVal(int objectid, string fieldname, string value);

		int SetWorkflowText(int workflowid, int nodeid, string nodetext);

		int StartWorkflow(int objectid, string workflowname, string template);

		string StoreDocument(string docFileName, string sigFileName, string shortName, string memoText, DateTime insertDate, DateTime externalDate, string keywordingFormName, string[] keywordingFormIndexes, string[] keywordingFormValues, string parentGuid, string aclItems);

		bool Update(DmsBaseObject obj);
	}
}
