/*
 * Tests EloReplEngine, which writes objects, masks and replication sets from one archive to files
 * and reads them into another. Export tests build data in a source archive and export it into a
 * fresh temporary folder; import tests then point ImportPath of an engine on a target archive at
 * that folder and check what the target now holds. Other tests cover branch export with
 * subfolders, the newest timestamp of an object, setting a replication set on a whole tree, and
 * how errors reach the caller.
 */
using System;
using System.Data;
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.DMS.EloNativeClient.ELO.Replication;
using Belveza.DMS.ObjectLibrary;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	public class ReplicationTests : IClassFixture<ArchiveFixture>
	{
		private ArchiveFixture m_fixture;

		public ReplicationTests(ArchiveFixture fixture)
		{
			m_fixture = fixture;
		}

		/// <summary>
		/// Each call makes a new temporary subdirectory, so exports and imports in different tests
		/// never share files.
		/// </summary>
		private static string newFolder()
		{
			return Directory.CreateTempSubdirectory("repl").FullName;
		}

		/// <summary>
		/// Builds the uppercase GUID in parentheses that export file names use.
		/// </summary>
		private static string escape(Guid guid)
		{
			return "(" + guid.ToString().ToUpper() + ")";
		}

		/// <summary>
		/// Writes the file into its own temporary folder, checks it in with its name as the comment
		/// and an empty version label, then saves doc so the version is stored.
		/// </summary>
		private static void checkIn(EloArchive archive, DmsDocument doc, string name, string text)
		{
			string filename = Path.Combine(newFolder(), name);
			File.WriteAllText(filename, text);
			archive.CheckIn(doc, filename, name, "");
			doc.Update();
		}

		[Fact]
		public void DocumentWithParentsVersionsAndNoteIsImportedIntoAnotherArchive()
		{
			EloArchive source = m_fixture.OpenArchive();
			EloArchive target = m_fixture.OpenArchive();
			ArchiveFixture.AddInvoiceMask(source);
			ArchiveFixture.AddInvoiceMask(target);
			int folderid = source.LookupIndex(source.CreateStructure("¶A¶B"));
			DmsDocument doc = ArchiveFixture.AddDocument(source, folderid, "Invoice", "paid", "Invoice");
			checkIn(source, doc, "v1.txt", "first");
			checkIn(source, doc, "v2.txt", "second");
			DmsNote note = (DmsNote)source.CreateNote();
			note.ParentID = doc.ID;
			note.Text = "call back";
			note.Update();

			EloReplEngine export = new EloReplEngine(source);
			export.ExportPath = newFolder();
			long size = 0;
			// size adds up the bytes of the two version files, "first" and "second", 5 + 6 = 11.
			Assert.Equal(doc.GUID, export.ExportSingleObject(doc.ID, true, true, ref size));
			Assert.Equal(11, size);

			EloReplEngine import = new EloReplEngine(target);
			import.ImportPath = export.ExportPath;
			// The import recreates the path ¶A¶B in the target and puts the document there, as the
			// next assertions check.
			int importedid = import.ImportSingleObject(1, doc.GUID.ToString(), true);

			int targetfolder = target.LookupIndex("¶A¶B");
			Assert.Equal(targetfolder, target.ReadObject(importedid).ParentID);
			Assert.Equal(2, target.ReadObject(targetfolder).ObjectType);
			DmsDocument imported = (DmsDocument)target.ReadObject(doc.GUID);
			Assert.Equal(importedid, imported.ID);
			Assert.Equal("paid", imported.Memo);
			Assert.Equal("4711", imported.MetaInformation[0].Value);
			Assert.Equal(2, imported.Versions.Count);
			string[] texts = new string[2];
			for (int i = 0; i < 2; i++)
			{
				// Imported versions carry the day of the import as their creation date.
				Assert.Equal(DateTime.Today, imported.Versions[i].DateCreated);
				texts[i] = File.ReadAllText(target.ELOHelper.GetDocumentPath(imported.Versions[i].DocumentID));
			}
			// The texts are sorted because the test does not fix the order of the imported
			// versions.
			Array.Sort(texts);
			Assert.Equal(new string[] { "first", "second" }, texts);
			// The imported document's current DocumentID is that of its second version.
			Assert.Equal(imported.Versions[1].DocumentID, imported.DocumentID);
			// The note comes along with the document and is stored under the imported object ID.
			Assert.Equal("call back", target.GetDataTable("SELECT pidesc FROM haftnotiz WHERE parentid = " + importedid).Rows[0][0]);
		}

		[Fact]
		public void MasksAndReplicationSetsAreExportedAndImported()
		{
			EloArchive source = m_fixture.OpenArchive();
			EloArchive target = m_fixture.OpenArchive();
			ArchiveFixture.AddInvoiceMask(source);
			ArchiveFixture.Execute(source, "INSERT INTO replsetnames (rsid, rsname) VALUES (3, 'Branch office')");
			string folder = newFolder();

			// Masks and replication sets go to separate XML files, which the target engine reads
			// back.
			new EloReplEngine(source).ExportMasks(Path.Combine(folder, "masks.xml"));
			new EloReplEngine(source).ExportReplSets(Path.Combine(folder, "replsets.xml"));
			new EloReplEngine(target).ImportMasks(Path.Combine(folder, "masks.xml"));
			new EloReplEngine(target).ImportReplSet(Path.Combine(folder, "replsets.xml"));

			DmsMask mask = target.ReadMask(target.LookupMaskName("Invoice"));
			Assert.Equal("Header", mask.Headers);
			Assert.Equal(4, mask.Flags);
			Assert.Equal(2, mask.MaskLines.Count);
			// Line names and display names both survive the round trip, as does the maximum length
			// of 40.
			Assert.Equal("NUMBER", mask.MaskLines[0].Name);
			Assert.Equal("Customer", mask.MaskLines[1].DisplayName);
			Assert.Equal(40, mask.MaskLines[1].Max);
			Assert.Equal("Branch office", target.GetDataTable("SELECT rsname FROM replsetnames WHERE rsid = 3").Rows[0][0]);
		}

		[Fact]
		public void BranchIsExportedWithItsDocuments()
		{
			EloArchive source = m_fixture.OpenArchive();
			int folderid = source.LookupIndex(source.CreateStructure("¶Branch"));
			int subid = source.LookupIndex(source.CreateStructure("¶Branch¶Sub"));
			DmsDocument doc = ArchiveFixture.AddDocument(source, folderid, "report", "", "");
			checkIn(source, doc, "report.txt", "numbers");
			EloReplEngine engine = new EloReplEngine(source);
			engine.ExportPath = newFolder();

			// With true the subfolder Sub is exported as well.
			engine.ExportBranch(folderid, true);

			// The branch folder is named from the folder's Short, a dot and its GUID; each object
			// gets a file named by its escaped GUID, and a version file is named by its document
			// ID as 8 hex digits plus the original extension.
			string branch = Path.Combine(engine.ExportPath, "Branch." + source.ReadObject(folderid).GUID);
			Assert.True(File.Exists(Path.Combine(branch, escape(source.ReadObject(folderid).GUID) + ".xml")));
			Assert.True(File.Exists(Path.Combine(branch, escape(doc.GUID) + ".xml")));
			Assert.True(File.Exists(Path.Combine(branch, escape(source.ReadObject(subid).GUID) + ".xml")));
			Assert.Equal("numbers", File.ReadAllText(Path.Combine(branch, doc.DocumentID.ToString("X8") + ".txt")));
		}

		[Fact]
		public void LatestTimestampIsTheNewestOfObjectNotesAndVersions()
		{
			EloArchive source = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(source, 1, "stamped", "", "");
			checkIn(source, doc, "stamped.txt", "x");
			DmsNote note = (DmsNote)source.CreateNote();
			note.ParentID = doc.ID;
			note.Update();
			EloReplEngine engine = new EloReplEngine(source);

			// With nothing else newer, the result is the object's own timestamp; the method
			// accepts an object ID or a GUID.
			Assert.Equal(source.ReadObject(doc.ID).Timestamp.ToString(), engine.GetLatestTimestamp(doc.ID));
			// A note timestamp later than all others becomes the result, and a still later version
			// timestamp then overtakes it.
			ArchiveFixture.Execute(source, "UPDATE haftnotiz SET notetstamp = '2099.01.01.00.00.00'");
			Assert.Equal("2099.01.01.00.00.00", engine.GetLatestTimestamp(doc.GUID));
			ArchiveFixture.Execute(source, "UPDATE dochistory SET doctstamp = '2099.02.01.00.00.00'");
			Assert.Equal("2099.02.01.00.00.00", engine.GetLatestTimestamp(doc.ID));
		}

		[Fact]
		public void ReplicationInformationIsSetRecursively()
		{
			EloArchive source = m_fixture.OpenArchive();
			int folderid = source.LookupIndex(source.CreateStructure("¶Top"));
			int subid = source.LookupIndex(source.CreateStructure("¶Top¶Sub"));
			DmsDocument first = ArchiveFixture.AddDocument(source, folderid, "first", "", "");
			DmsDocument second = ArchiveFixture.AddDocument(source, subid, "second", "", "");

			// The call returns 3, and the set reaches the subfolder and both documents as well as
			// the folder itself.
			Assert.Equal(3, new EloReplEngine(source).SetReplInformation(folderid, "(1)", true));

			foreach (int id in new int[] { folderid, subid, first.ID, second.ID })
				Assert.Equal("(1)", source.ReadObject(id).Replset);
		}

		[Fact]
		public void ExportAndImportErrorsReachTheCaller()
		{
			EloArchive source = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(source, 1, "lost", "", "");
			EloReplEngine engine = new EloReplEngine(source);
			string folder = newFolder();
			engine.ExportPath = Path.Combine(folder, "missing");
			// Exporting into a directory that does not exist throws instead of creating it.
			Assert.Throws<DirectoryNotFoundException>(() => engine.ExportSingleObject(doc.ID, false));

			// A masks file with an incomplete mask, and a replication set whose rsid is not a
			// number, both end in exceptions that reach the caller.
			File.WriteAllText(Path.Combine(folder, "masks.xml"), "<masks><mask name=\"Invoice\"><lines /></mask></masks>");
			Assert.Throws<NullReferenceException>(() => engine.ImportMasks(Path.Combine(folder, "masks.xml")));
			File.WriteAllText(Path.Combine(folder, "replsets.xml"), "<replsets><replset rsid=\"x\" /></replsets>");
			Assert.Throws<FormatException>(() => engine.ImportReplSet(Path.Combine(folder, "replsets.xml")));

			ArchiveFixture.AddInvoiceMask(source);
			// With the tables dropped, exporting masks and replication sets raises the
			// SqlException of the query.
			ArchiveFixture.Execute(source, "DROP TABLE masklines");
			ArchiveFixture.Execute(source, "DROP TABLE replsetnames");
			Assert.Throws<SqlException>(() => engine.ExportMasks(Path.Combine(folder, "masks.xml")));
			Assert.Throws<SqlException>(() => engine.ExportReplSets(Path.Combine(folder, "replsets.xml")));
		}

		[Fact]
		public void ImportRefusesAFileOutsideTheImportPath()
		{
			EloArchive source = m_fixture.OpenArchive();
			DmsDocument doc = ArchiveFixture.AddDocument(source, 1, "outside", "", "");
			EloReplEngine engine = new EloReplEngine(source);
			engine.ExportPath = newFolder();
			engine.ExportSingleObject(doc.ID, false);
			engine.ImportPath = newFolder();

			// A full path outside ImportPath is rejected with a plain Exception whose message
			// names the import path.
			Exception ex = Assert.Throws<Exception>(() => engine.ImportSingleObject(1, Path.Combine(engine.ExportPath, escape(doc.GUID)), false));
			Assert.Contains("inside the import path", ex.Message);
		}
	}
}
