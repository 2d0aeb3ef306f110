/*
 * Exercises EloArchive against a database opened by ArchiveFixture. The tests cover folder paths
 * and their lookup, storing and reading documents with index values and versions, folder listings
 * and their sort flags, masks, notes, searches, workflows, and how errors reach the caller. Each
 * test gets its archive from m_fixture.OpenArchive and creates the folders, masks and documents it
 * then checks. Many calls go through an IDmsRepository cast so that the interface form and the
 * typed form of the same operation are both checked against one result.
 */
using System;
using System.Data;
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Workflow;
using Microsoft.Data.SqlClient;
using Stubs.SqlServer;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	/// <summary>
	/// xUnit creates one ArchiveFixture for all tests in this class and hands it to the constructor
	/// of each test instance.
	/// </summary>
	public class ArchiveTests : IClassFixture<ArchiveFixture>
	{
		private ArchiveFixture m_fixture;

		public ArchiveTests(ArchiveFixture fixture)
		{
			m_fixture = fixture;
		}

		/// <summary>
		/// Collects the Short column of each row in table order, so assertions check the listing
		/// order as well as its content; a row whose Short is DBNull would fail the string cast.
		/// </summary>
		private static string[] shorts(DataTable table)
		{
			string[] result = new string[table.Rows.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (string)table.Rows[i]["Short"];
			return result;
		}

		[Fact]
		public void CreateStructureThenLookupIndexAndGetArcPath()
		{
			EloArchive archive = m_fixture.OpenArchive();
			Assert.True(archive.CheckDBConnection());

			// The path uses ¶ as its separator and is split into one folder per level, so the
			// result carries an ID for each level.
			EloPathInformation info = ((IDmsRepository)archive).CreateStructure(EloPathInformation.FromArcPath("¶A¶B", "¶")) as EloPathInformation;

			Assert.Equal(2, info.IDList.Count);
			// For ¶A¶B the list holds the ID of A and then the ID of B, so index 1 is the deepest
			// folder.
			int folderid = (int)info.IDList[1];
			// The interface form of LookupIndex returns the folder ID as a string rather than an
			// int.
			Assert.Equal(folderid.ToString(), ((IDmsRepository)archive).LookupIndex(EloPathInformation.FromArcPath("¶A¶B", "¶")));
			// Creating a path that already exists returns the folders already there, not new ones.
			Assert.Equal(folderid, archive.CreateStructure("¶A¶B").IDList[1]);
			// With true the path includes the folder itself, while the interface call without the
			// flag below returns only its parent path ¶A.
			Assert.Equal("¶A¶B", archive.GetArcPath(folderid, true).ArcPath);
			Assert.Equal("¶A", ((EloPathInformation)((IDmsRepository)archive).GetArcPath(folderid.ToString())).ArcPath);
			Assert.Equal("¶A¶B", ((EloPathInformation)((IDmsRepository)archive).GetArcPath(folderid.ToString(), true)).ArcPath);
			Assert.Equal(info.GUIDList[0], archive.GetArcPath(folderid).GUIDList[0]);

			// A path written with / is created and resolved the same way, and IDList[1] is again
			// its second level.
			int slashid = (int)archive.CreateStructure("/A/B").IDList[1];
			Assert.Equal(slashid, archive.LookupIndex("/A/B"));

			// The connection and the helper are kept before Dispose so their state can still be
			// read afterwards: disposing the archive must close the database connection and
			// disconnect the ELO helper.
			IDbConnection connection = archive.Connection;
			EloArchiveHelper helper = archive.ELOHelper;
			((IDisposable)archive).Dispose();
			Assert.Equal(ConnectionState.Closed, connection.State);
			Assert.False(helper.Connected);
		}

		[Fact]
		public void ObjectsAreStoredReadChangedAndDeleted()
		{
			EloArchive archive = m_fixture.OpenArchive();
			// Adds the mask Invoice, number 1, with the lines NUMBER and CUSTOMER, which the index
			// values below are matched against.
			ArchiveFixture.AddInvoiceMask(archive);
			int folderid = archive.LookupIndex(archive.CreateStructure("¶Docs"));

			DmsDocument doc = (DmsDocument)((IDmsRepository)archive).CreateDocument();
			doc.ParentID = folderid;
			doc.Short = "Invoice 4711";
			doc.Memo = "paid";
			// DocType is set by mask name but is read back below as the mask number "1".
			doc.DocType = "Invoice";
			doc.InsertDate = new DateTime(2024, 3, 1);
			// Index values are matched to mask lines by name in any case; "unknown" has no line in
			// the mask and is dropped, so two values are read back.
			doc.MetaInformation.Add("Number", "4711");
			doc.MetaInformation.Add("customer", "Smith");
			doc.MetaInformation.Add("unknown", "dropped");
			DmsDocVersion version = new DmsDocVersion();
			version.DocumentID = 12;
			version.Comment = "scan";
			version.DocumentGuid = Guid.NewGuid();
			doc.Versions.Add(version);
			Assert.True(((IDmsRepository)archive).Update(doc));

			// Reads the object by int ID, by Guid, and by the uppercase GUID string in
			// parentheses; every form must give the same stored data.
			foreach (IDmsObject read in new IDmsObject[] { archive.ReadObject(doc.ID), archive.ReadObject(doc.GUID), archive.ReadObject("(" + doc.GUID.ToString().ToUpper() + ")") })
			{
				Assert.Equal(doc.ID, read.ID);
				Assert.Equal("Invoice 4711", read.Short);
				Assert.Equal("paid", read.Memo);
				Assert.Equal(254, read.ObjectType);
				Assert.Equal(folderid, read.ParentID);
				Assert.Equal("1", read.DocType);
				Assert.Equal(new DateTime(2024, 3, 1), read.InsertDate);
				Assert.Equal(2, read.MetaInformation.Count);
				// Names come back as spelled in the mask, here uppercase, and Index is the line's
				// position in the mask.
				Assert.Equal("CUSTOMER", read.MetaInformation[1].Name);
				Assert.Equal(1, read.MetaInformation[1].Index);
				Assert.Equal("Smith", read.MetaInformation[1].Value);
				DmsDocVersion readversion = Assert.Single(((DmsDocument)read).Versions);
				Assert.Equal(12, readversion.DocumentID);
				Assert.Equal("scan", readversion.Comment);
				Assert.Equal(version.DocumentGuid, readversion.DocumentGuid);
			}

			// Changing the Short of a read object and calling its own Update writes it back, as
			// the next read and the folder listing show.
			IDmsObject stored = archive.ReadObject(doc.ID);
			stored.Short = "Invoice 4712";
			stored.Update();
			Assert.Equal("Invoice 4712", archive.ReadObject(doc.ID).Short);
			Assert.Equal(new string[] { "Invoice 4712" }, shorts(archive.GetObjectTable(folderid)));
			// ChildCount of the folder counts the one document stored in it.
			Assert.Equal(1, archive.ReadObject(folderid).ChildCount);

			// The GUID is given in lowercase here, so deleting by GUID string does not depend on
			// case.
			Assert.True(archive.DeleteObject("(" + doc.GUID.ToString() + ")"));
			Assert.Empty(archive.GetObjectTable(folderid).Rows);
		}

		[Fact]
		public void ObjectTableIsFilteredAndSortedByTheFolderFlags()
		{
			EloArchive archive = m_fixture.OpenArchive();
			int folderid = archive.LookupIndex(archive.CreateStructure("¶List"));
			// CreateFolder returns an unsaved folder; its parent and Short must be set before
			// Update stores it.
			DmsObject sub = archive.CreateFolder();
			sub.ParentID = folderid;
			sub.Short = "beta";
			sub.Update();
			ArchiveFixture.AddDocument(archive, folderid, "gamma", "", "");
			ArchiveFixture.AddDocument(archive, folderid, "alpha", "", "");

			// A folder made by CreateStructure starts with alphabetic sorting, so the listing
			// mixes the subfolder and the documents ordered by Short.
			Assert.Equal(EloSortOrder.Alphabetic, archive.GetSortOrder(folderid));
			Assert.Equal(new string[] { "alpha", "beta", "gamma" }, shorts(archive.GetObjectTable(folderid)));
			// The interface returns the table as an object; the Documents filter drops the
			// subfolder beta.
			Assert.Equal(new string[] { "alpha", "gamma" }, shorts((DataTable)((IDmsRepository)archive).GetObjectTable(folderid.ToString(), DmsEnumTypeFilter.Documents)));
			// The Elements filter keeps only the subfolder.
			Assert.Equal(new string[] { "beta" }, shorts(archive.GetObjectTable(folderid, EloEnumTypeFilter.Elements)));

			// Writing objflags 9 straight into the table is read by GetSortOrder as
			// AlphabeticReverse, and the listing follows it.
			ArchiveFixture.Execute(archive, "UPDATE objekte SET objflags = 9 WHERE objid = " + folderid);
			Assert.Equal(EloSortOrder.AlphabeticReverse, archive.GetSortOrder(folderid));
			Assert.Equal(new string[] { "gamma", "beta", "alpha" }, shorts(archive.GetObjectTable(folderid)));

			// Saving the folder after changing only its memo must leave the sort order it had
			// before.
			IDmsObject folder = archive.ReadObject(folderid);
			folder.Memo = "renamed";
			folder.Update();
			Assert.Equal(EloSortOrder.AlphabeticReverse, archive.GetSortOrder(folderid));
		}

		[Fact]
		public void MasksAreListedReadAndLookedUp()
		{
			EloArchive archive = m_fixture.OpenArchive();
			ArchiveFixture.AddInvoiceMask(archive);

			// GetMaskNames returns one row per mask, with the mask's name in the Name column.
			DataTable names = archive.GetMaskNames();
			Assert.Single(names.Rows);
			Assert.Equal("Invoice", names.Rows[0]["Name"]);

			DmsMask mask = (DmsMask)((IDmsRepository)archive).ReadMask(1);
			Assert.Equal("Invoice", mask.Name);
			Assert.Equal(4, mask.Flags);
			Assert.Equal("Header", mask.Headers);
			// Mask timestamps are strings in the dotted year.month.day.hour.minute.second form.
			Assert.Equal("2024.01.02.03.04.05", mask.TimeStamp);
			Assert.Equal(2, mask.MaskLines.Count);
			Assert.Equal("CUSTOMER", mask.MaskLines[1].Name);
			Assert.Equal(40, mask.MaskLines[1].Max);

			// LookupMaskName matches the name in any case and returns the mask number.
			Assert.Equal(1, archive.LookupMaskName("invoice"));
			// A numeric string is turned into the mask name, while a non-numeric one is returned
			// as given, even though no mask Letter exists.
			Assert.Equal("Invoice", archive.LookupMaskNumber("1"));
			Assert.Equal("Letter", archive.LookupMaskNumber("Letter"));
		}

		[Fact]
		public void IndexValuesAreSetCopiedAndFound()
		{
			EloArchive archive = m_fixture.OpenArchive();
			ArchiveFixture.AddInvoiceMask(archive);
			int folderid = archive.LookupIndex(archive.CreateStructure("¶Keys"));
			// Documents made by AddDocument with the Invoice mask start with NUMBER 4711, which
			// the assertions below rely on.
			DmsDocument first = ArchiveFixture.AddDocument(archive, folderid, "first", "", "Invoice");
			DmsDocument second = ArchiveFixture.AddDocument(archive, folderid, "second", "", "Invoice");

			// SetKeyVal changes one index value, finding the mask line by name in any case.
			archive.SetKeyVal(first.ID, "customer", "Jones");
			archive.SetKeyVal(first.ID, "Number", "0815");
			// Only CUSTOMER is copied, so second keeps NUMBER 4711 while first now has 0815.
			archive.CopyMetaData(first.ID, second.ID, new string[] { "CUSTOMER" });

			IDmsObject copy = archive.ReadObject(second.ID);
			Assert.Equal("4711", copy.MetaInformation[0].Value);
			Assert.Equal("Jones", copy.MetaInformation[1].Value);
			// FindFirstDocument matches the line name in any case and returns the object ID of the
			// hit.
			Assert.Equal(first.ID, archive.FindFirstDocument("number", "0815"));
			// With a third argument of 1 the search still finds second; with 2 it finds nothing
			// and returns 0, not -1.
			Assert.Equal(second.ID, archive.FindFirstDocument("NUMBER", "4711", 1));
			Assert.Equal(0, archive.FindFirstDocument("NUMBER", "4711", 2));
		}

		[Fact]
		public void NoteIsStoredInHaftnotiz()
		{
			EloArchive archive = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(archive, 1, "noted", "", "");

			// The note is stored in the table that GetTableName(Tables.Notes) names, which the raw
			// SQL below reads.
			DmsNote note = (DmsNote)archive.CreateNote();
			note.ParentID = doc.ID;
			note.Text = "call back";
			note.XPos = 10;
			note.Update();

			DataTable notes = archive.GetDataTable("SELECT * FROM " + archive.GetTableName(Tables.Notes) + " WHERE parentid = " + doc.ID);
			Assert.Single(notes.Rows);
			DataRow row = notes.Rows[0];
			Assert.Equal(note.ID, row["noteid"]);
			Assert.Equal("call back", row["pidesc"]);
			Assert.Equal(10, row["xpos"]);
			// The noteguid column holds the GUID in uppercase, wrapped in parentheses.
			Assert.Equal("(" + note.GUID.ToString().ToUpper() + ")", row["noteguid"]);
		}

		[Fact]
		public void SearchFindsByShortMemoMaskKeyUserAndDates()
		{
			EloArchive archive = m_fixture.OpenArchive();
			ArchiveFixture.AddInvoiceMask(archive);
			DmsDocument invoice = ArchiveFixture.AddDocument(archive, 1, "Invoice 4711", "paid", "Invoice");
			ArchiveFixture.AddDocument(archive, 1, "Letter", "open", "");

			EloSearch search = archive.CreateSearch();
			// AppendWildcard is on by default, so Short works as a prefix and matches "Invoice
			// 4711"; Commit returns the number of hits and fills Results.
			search.Short = "Invoice";
			Assert.Equal(1, search.Commit());
			Assert.Equal(invoice.ID, search.Results[0].ID);
			Assert.Equal("paid", search.Results[0].Memo);

			// Without the appended wildcard "Invoice" must equal the whole Short and finds
			// nothing, while an explicit "Inv*" matches again.
			search.AppendWildcard = false;
			Assert.Equal(0, search.Commit());
			search.Short = "Inv*";
			Assert.Equal(1, search.Commit());

			search = archive.CreateSearch();
			search.Memo = "paid";
			Assert.Equal(1, search.Commit());

			search = archive.CreateSearch();
			// DocType here takes the mask number, not the mask name.
			search.DocType = 1;
			Assert.Equal(1, search.Commit());

			search = archive.CreateSearch();
			// MetaData criteria are matched to the mask line by name in any case.
			search.MetaData.Add("number", "4711");
			Assert.Equal(1, search.Commit());
			Assert.Equal("Invoice 4711", search.Results[0].Short);

			search = archive.CreateSearch();
			// All criteria set on one search must match together.
			search.UserID = 0;
			search.Short = "Letter";
			search.InsertDate1 = new DateTime(2000, 1, 1);
			search.InsertDate2 = DateTime.Today;
			search.DocumentDate1 = DateTime.Today;
			Assert.Equal(1, search.Commit());
			// A document date of today finds the letter and one of the day before finds nothing,
			// so DocumentDate1 on its own does not act as a lower bound.
			search.DocumentDate1 = DateTime.Today.AddDays(-1);
			Assert.Equal(0, search.Commit());
		}

		[Fact]
		public void WorkflowIsStartedListedAndRenamed()
		{
			EloArchive archive = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(archive, 1, "approve me", "", "");
			// The template for flow 1 has a start node 0 and a node 1 named Check whose alert wait
			// is 100000.
			ArchiveFixture.Execute(archive, "INSERT INTO workflowtempl (wf_flowid, wf_nodeid, wf_flow_name, wf_name, wf_alert_begin, wf_nodeflags) VALUES (1, 0, 'Approval', 'Approval', 0, 0)");
			ArchiveFixture.Execute(archive, "INSERT INTO workflowtempl (wf_flowid, wf_nodeid, wf_flow_name, wf_name, wf_alert_wait) VALUES (1, 1, 'Approval', 'Check', 100000)");

			// StartWorkflow picks the template by flow name, attaches the document and returns the
			// new flow ID.
			int flowid = archive.StartWorkflow(doc.ID, "Approve invoice", "Approval");
			Assert.Equal(1, flowid);

			// Only Check is listed as active; the start node is not returned.
			DmsWorkflowNode node = Assert.Single(archive.WorkflowManager.GetActiveNodes());
			Assert.Equal("Check", node.Name);
			Assert.Equal(doc.ID, node.ObjectID);
			Assert.True(node.IsNext);

			// With an argument of 0 the whole diagram is reported Overdue while no single node is;
			// with 100000, the alert wait of Check, that node is listed with Normal flags.
			DmsWorkflowTableRow overdue = Assert.Single(archive.WorkflowManager.GetOverdueDiagrams(0).Rows);
			Assert.IsType<DmsWorkflowDiagram>(overdue.Node);
			Assert.Equal(flowid, overdue.Node.WorkflowID);
			Assert.Equal(DmsWorkflowRowFlags.Overdue, overdue.Flags);
			Assert.Empty(archive.WorkflowManager.GetOverdueNodes(0).Rows);
			DmsWorkflowTableRow due = Assert.Single(archive.WorkflowManager.GetOverdueNodes(100000).Rows);
			Assert.Equal("Check", due.Node.Name);
			Assert.Equal(DmsWorkflowRowFlags.Normal, due.Flags);

			// SetWorkflowText renames node 1 of the running flow, returns 1, and the new name
			// shows in the active node list.
			Assert.Equal(1, archive.SetWorkflowText(flowid, 1, "Check twice"));
			Assert.Equal("Check twice", archive.WorkflowManager.GetActiveNodes()[0].Name);
		}

		[Fact]
		public void MemoTextIsRead()
		{
			EloArchive archive = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(archive, 1, "memo", "first line", "");

			Assert.Equal("first line", archive.GetMemoText(doc.ID));
			// An object ID with no memo gives an empty string rather than an exception.
			Assert.Equal("", archive.GetMemoText(doc.ID + 1));
		}

		[Fact]
		public void ErrorPathsReachTheCaller()
		{
			EloArchive archive = m_fixture.OpenArchive();
			DmsDocument first = ArchiveFixture.AddDocument(archive, 1, "first", "", "");
			// The first document takes document ID 5, which the second document below asks for
			// again.
			DmsDocVersion version = new DmsDocVersion();
			version.DocumentID = 5;
			first.Versions.Add(version);
			Assert.True(archive.Update(first));

			// The version's document id is taken: its insert fails, the whole Update is rolled back.
			DmsDocument second = archive.CreateDocument();
			second.ParentID = 1;
			second.Short = "second";
			DmsDocVersion clash = new DmsDocVersion();
			clash.DocumentID = 5;
			second.Versions.Add(clash);
			Assert.Throws<SqlException>(() => archive.Update(second));
			// The object row itself is rolled back too: the GUID reads as null and the folder
			// listing still holds only first.
			Assert.Null(archive.ReadObject(second.GUID));
			Assert.Equal(new string[] { "first" }, shorts(archive.GetObjectTable(1)));

			// SQL errors from GetDataTable reach the caller as SqlException.
			Assert.Throws<SqlException>(() => archive.GetDataTable("SELECT * FROM nosuchtable"));
			// Lookups of unknown paths or masks return -1 instead of throwing.
			Assert.Equal(-1, archive.LookupIndex("¶No¶Such¶Path"));
			Assert.Equal(-1, archive.LookupMaskName("NoSuchMask"));
			// The template exists but workflowactivedoc is dropped, so StartWorkflow fails after
			// finding the template and the SqlException reaches the caller.
			ArchiveFixture.Execute(archive, "INSERT INTO workflowtempl (wf_flowid, wf_nodeid, wf_flow_name) VALUES (1, 0, 'Approval')");
			ArchiveFixture.Execute(archive, "DROP TABLE workflowactivedoc");
			Assert.Throws<SqlException>(() => archive.StartWorkflow(first.ID, "Approve", "Approval"));

			// No SQL Server listens at DBHostName: the connection fails although the ELO server is there.
			SqlServerStandIn stopped = new SqlServerStandIn(Path.Combine(m_fixture.Folder, "stopped"));
			// The server is disposed at once, so its DataSource names a place where no SQL Server
			// listens.
			stopped.Dispose();
			EloArchive offline = m_fixture.OpenArchive();
			offline.Config.DBHostName = stopped.DataSource;
			// The ELO check does not use the database, so it still succeeds, while CheckConnection
			// reports the failure as false rather than throwing.
			Assert.True(offline.CheckELOConnection());
			Assert.False(offline.CheckConnection());
		}
	}
}
