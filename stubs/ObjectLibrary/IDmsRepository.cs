// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): the repository interface
// through which the Belveza DMS drives the EloNativeClient, with the members that the client implements.
using System;

namespace Belveza.DMS.ObjectLibrary
{
	public interface IDmsRepository
	{
		DmsPathInformation CreateStructure(DmsPathInformation info);
		int CheckIn(IDmsDocument doc, string filename, string comment, string version);
		int CheckIn(IDmsDocument doc, string filename, string comment, string version, int userid);
		IDmsRepository CloneConnection();
		IDmsDocument CreateDocument();
		string GetDocumentPath(ref int objectid, ref int documentid);
		IDmsObjectTable GetObjectTable(string objectid);
		IDmsObjectTable GetObjectTable(string objectid, DmsEnumTypeFilter typeFilter);
		DmsPathInformation GetArcPath(string objectid);
		DmsPathInformation GetArcPath(string objectid, bool includeLast);
		IDmsUserList GetUserList(string searchTerm, bool showUsers, bool showGroups);
		void Init(IDmsRepositoryConfig config);
		bool IsMemberOfGroup(string userName, string groupName);
		void Logout();
		string LookupIndex(DmsPathInformation pathinfo);
		int LookupUserName(string userName);
		Security.IDmsUser ReadUser(string userNameId);
		IDmsMask ReadMask(int maskId);
		bool Update(IDmsBaseObject baseObject);
		int VerifyUser(string userName, string password);
	}

	public interface IDmsRepositoryConfig
	{
	}

	public interface IDmsBaseObject
	{
	}

	public interface IDmsDocument
	{
	}

	public interface IDmsNote
	{
	}

	public interface IDmsMask
	{
	}

	public interface IDmsObjectTable
	{
	}

	public interface IDmsUserList
	{
	}

	public interface IDmsObject
	{
		int ID { get; }
		int ObjectType { get; set; }
		Guid GUID { get; set; }
		string Short { get; set; }
		string Memo { get; set; }
		DateTime InsertDate { get; set; }
		DateTime ExternalDate { get; set; }
		int DocumentID { get; set; }
		int Flags { get; set; }
		string DocType { get; set; }
		DmsTimestamp Timestamp { get; set; }
		string Replset { get; set; }
		int Status { get; set; }
		DmsMetaInformation MetaInformation { get; }
		int ParentID { get; set; }
		int ChildCount { get; set; }
		int UserID { get; set; }
		void Update();
	}

	public enum DmsEnumTypeFilter
	{
		All,
		Documents,
		Elements
	}

	public class DmsPathInformation
	{
	}
}
