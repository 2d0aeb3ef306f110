/*
 * Checks the object model and its helper types on their own, with no database. It covers index
 * value collections, how an object reaches its storage, typed access to data rows, ELO date and
 * timestamp conversions, trace output and small utilities. MemoryArchive is the storage used; it
 * records what Update hands it instead of writing anywhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	public class ObjectModelTests
	{
		/// <summary>
		/// Sets itself as Storage on each object it creates and records every object passed to
		/// Update, so a test can see which objects reached it.
		/// </summary>
		private class MemoryArchive : ArchiveBase
		{
			public List<IArchiveObject> Stored = new List<IArchiveObject>();

			public override ArchiveObject CreateObject(ArchiveObjectTypes type)
			{
				ArchiveObject obj = (type == ArchiveObjectTypes.Note) ? new NoteObject() : new DocumentObject();
				obj.Storage = this;
				return obj;
			}

			public override bool Update(IArchiveObject obj)
			{
				Stored.Add(obj);
				return true;
			}
		}

		[Fact]
		public void MetaDataIsFoundByNameInAnyCaseAndSetValueReplacesOrAdds()
		{
			FolderObject folder = new FolderObject();
			MetaDataKey invoice = folder.MetaData.Add("Invoice", "1");

			// The indexer finds a key by name in any case and returns the same instance, which
			// points back to its collection; an absent name gives null.
			Assert.Same(invoice, folder.MetaData["INVOICE"]);
			Assert.Same(folder.MetaData, invoice.MetaData);
			Assert.Same(folder, folder.MetaData.ParentObject);
			Assert.Null(folder.MetaData["Customer"]);

			// SetValue replaces the value of a key found in any case and adds a key otherwise, so
			// the count ends at 2.
			folder.MetaData.SetValue("invoice", "2");
			folder.MetaData.SetValue("Customer", "Smith");

			Assert.Equal(2, folder.MetaData.Count);
			Assert.Equal("2", invoice.Value);
			Assert.Equal("Smith", folder.MetaData["customer"].Value);
		}

		[Fact]
		public void UpdateHandsTheObjectToItsStorage()
		{
			MemoryArchive archive = new MemoryArchive();
			ArchiveObject doc = archive.CreateObject(ArchiveObjectTypes.Document);

			doc.Update();
			// A NoteObject created with new has no Storage, so its Update reaches no archive and
			// only doc is recorded.
			new NoteObject().Update();

			Assert.Single(archive.Stored);
			Assert.Same(doc, archive.Stored[0]);
		}

		[Fact]
		public void DataRowExGivesTypedDefaultsAndConvertsOnSetValue()
		{
			DataTable table = new DataTable();
			table.Columns.Add("s", typeof(string));
			table.Columns.Add("i", typeof(int));
			table.Columns.Add("l", typeof(long));
			table.Columns.Add("d", typeof(double));
			table.Columns.Add("t", typeof(DateTime));
			DataRowEx row = table.NewRow();

			// An empty cell reads as the default of its column type, and an unknown column gives
			// null.
			Assert.Equal("", row.GetValue("s"));
			Assert.Equal(0, row.GetValue("i"));
			Assert.Equal(0L, row.GetValue("l"));
			Assert.Equal(0D, row.GetValue("d"));
			Assert.Equal(DateTime.MinValue, row.GetValue("t"));
			Assert.Null(row.GetValue("missing"));

			// SetValue converts the string "42" to the column's int, while DBNull and null both
			// store DBNull.
			row.SetValue("i", "42");
			Assert.Equal(42, ((DataRow)row)["i"]);
			row.SetValue("i", DBNull.Value);
			row.SetValue("s", null);
			Assert.Equal(DBNull.Value, ((DataRow)row)["i"]);
			Assert.Equal(DBNull.Value, ((DataRow)row)["s"]);
		}

		[Fact]
		public void EloDateAndEloTimeStampConvertBackAndForth()
		{
			// EloDate keeps only the day: converting back gives midnight and the time of day is
			// lost.
			Assert.Equal(2880, (int)new EloDate(new DateTime(1900, 1, 1, 15, 30, 0)));
			Assert.Equal(new DateTime(1900, 1, 1), (DateTime)new EloDate(2880));

			// A timestamp string converts to EloTimeStamp and back unchanged, and one built from a
			// DateTime formats the same way.
			EloTimeStamp stamp = new EloTimeStamp("2024.05.06.07.08.09");
			Assert.Equal("2024.05.06.07.08.09", (string)stamp);
			Assert.Equal("2024.05.06.07.08.09", new EloTimeStamp(new DateTime(2024, 5, 6, 7, 8, 9)).ToString());
		}

		[Fact]
		public void DebugTraceWritesToTheWriterSet()
		{
			StringWriter writer = new StringWriter();
			// SetOut(null) in finally stops later tests from writing into this writer.
			DebugTrace.SetOut(writer);
			try
			{
				DebugTrace.WriteLine("object {0} stored", 7);
				DebugTrace.Write("done");
			}
			finally
			{
				DebugTrace.SetOut(null);
			}

			// WriteLine formats its arguments and ends the text with \r\n, while Write adds
			// nothing after its text.
			Assert.Equal("object 7 stored\r\ndone", writer.ToString());
		}

		[Fact]
		public void UtilsCheckNumbersHashAndCharacterCodes()
		{
			// IsNumeric is true only for digits; an empty input or any other character gives
			// false.
			Assert.True(Utils.IsNumeric("0815"));
			Assert.False(Utils.IsNumeric(""));
			Assert.False(Utils.IsNumeric("12a"));
			// MD5 returns the hash as lowercase hex, and Asc gives the character code.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.MD5("abc"));
			Assert.Equal(65, Utils.Asc('A'));
		}
	}
}
