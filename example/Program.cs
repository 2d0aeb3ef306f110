/*
 * Runs an ELO archive against a local SqlServerStandIn, with a folder used as the ELO server. It
 * creates the folder structure for the archive path in the first argument and checks in a copy of
 * the file in the second argument under it. It then prints the document's id, archive path and
 * stored file, and lists the folder's objects. It returns 1 when fewer than two arguments are
 * given and 0 otherwise.
 */
using System;
using System.Data;
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.DMS.ObjectLibrary;
using Stubs.SqlServer;

namespace Belveza.DMS.EloNativeClient.Example
{
	/// <summary>
	/// A caller's part: files a document under an archive path and lists the folder.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: Example ARCPATH FILE [FOLDER]   e.g. Example \"¶Invoices¶2026\" letter.pdf data");
				return 1;
			}

			string folder = (args.Length > 2) ? args[2] : Directory.CreateTempSubdirectory("elo").FullName;
			using (SqlServerStandIn sql = new SqlServerStandIn(Path.Combine(folder, "sql")))
			{
				EloConfiguration config = new EloConfiguration();
				config.DBType = "SQL";
				config.DBHostName = sql.DataSource;
				config.ArcName = "Example";
				config.DBUser = "elo";
				config.DBPass = "elo";
				config.EloServerName = Directory.CreateDirectory(Path.Combine(folder, "elo")).FullName;

				EloArchive archive = new EloArchive();
				((IDmsRepository)archive).Init(config);

				// The path returned by CreateStructure is resolved with LookupIndex to the
				// folder's object id, and that id becomes the document's parent.
				int folderid = archive.LookupIndex(archive.CreateStructure(args[0]));
				DmsDocument doc = archive.CreateDocument();
				doc.ParentID = folderid;
				doc.Short = Path.GetFileName(args[1]);

				// The ELO server takes the file it is given: hand it a copy.
				string copy = Path.Combine(Directory.CreateTempSubdirectory("checkin").FullName, doc.Short);
				File.Copy(args[1], copy);
				archive.CheckIn(doc, copy);
				doc.Update();

				// GetDocumentPath takes both ids by ref, so they go into local variables first.
				int objectid = doc.ID;
				int documentid = 0;
				Console.WriteLine("object id:    {0}", doc.ID);
				Console.WriteLine("archive path: {0}", archive.GetArcPath(doc.ID, true).ArcPath);
				Console.WriteLine("stored file:  {0}", archive.GetDocumentPath(ref objectid, ref documentid));
				Console.WriteLine("listing of {0}:", args[0]);
				foreach (DataRow row in archive.GetObjectTable(folderid).Rows)
					Console.WriteLine("  {0,6}  {1}", row["ObjectID"], row["Short"]);
			}
			return 0;
		}
	}
}
