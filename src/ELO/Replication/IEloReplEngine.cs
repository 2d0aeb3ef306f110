/*
 * Declares the COM-visible replication contract over an EloArchive. It covers export and import of
 * branches, single objects, masks and replication sets, latest-timestamp queries, and setting
 * replication information on an object.
 */
using System;
using System.Runtime.InteropServices;
using Belveza.DMS.ObjectLibrary.Imp.ELO;

namespace Belveza.DMS.EloNativeClient.ELO.Replication
{
	[ComVisible(true)]
	public interface IEloReplEngine
	{
		EloArchive Archive { get; set; }

		string ExportPath { get; set; }

		string ImportPath { get; set; }

		string BuildTimestampSQL(int objectid);

		string CompleteFileName(string filename);

		void ExportBranch(int objectid, bool recursive);

		void ExportBranch(int objectid, bool recursive, int levelcount);

		void ExportMasks(string filename);

		void ExportReplSets(string filename);

		Guid ExportSingleObject(int objectid, bool exportdocs);

		/// <summary>
		/// Also says whether to export the parent. The size is passed by ref, so an implementation
		/// can hand a value back to the caller.
		/// </summary>
		Guid ExportSingleObject(int objectid, bool exportdocs, bool exportparent, ref long size);

		string GetLatestTimestamp(int objectid);

		string GetLatestTimestamp(Guid objectguid);

		/// <summary>
		/// Import works from the object's GUID as text and a parent id, while export takes an
		/// integer object id.
		/// </summary>
		void ImportBranch(int parentid, string sguid);

		void ImportBranch(int parentid, string sguid, int levelcount);

		void ImportMasks(string filename);

		void ImportReplSet(string filename);

		int ImportSingleObject(int parentid, string sguid, bool importparent);

		int ImportSingleObject(int parentid, string sguid, bool importparent, int levelcount);

		/// <summary>
		/// Replication information is given either as an EloReplInformation or as a string.
		/// </summary>
		int SetReplInformation(int objectid, EloReplInformation info, bool recursive);

		int SetReplInformation(int objectid, string replinfo, bool recursive);
	}
}
