/*
 * Starts one SqlServerStandIn in a new temporary folder and builds test archives against it.
 * OpenArchive points an EloConfiguration at the listener's address with a new catalog name and
 * server folder, then initialises an EloArchive with it. The static helpers need an open archive:
 * Execute runs raw SQL on its connection, AddInvoiceMask seeds one mask with two lines, and
 * AddDocument saves a document under a parent. Dispose shuts the server down.
 */
using System;
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.DMS.ObjectLibrary;
using Stubs.SqlServer;

namespace Belveza.DMS.EloNativeClient.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in in a folder of its own; each archive gets a new catalog and ELO server folder.
	/// </summary>
	public class ArchiveFixture : IDisposable
	{
		public string Folder = Directory.CreateTempSubdirectory("elo").FullName;
		public SqlServerStandIn Sql;

		public ArchiveFixture()
		{
			Sql = new SqlServerStandIn(Path.Combine(Folder, "sql"));
		}

		public EloArchive OpenArchive()
		{
			// The "N" format gives 32 hex digits without hyphens, so each call gets a new name
			// made only of letters and digits.
			string name = "Archive" + Guid.NewGuid().ToString("N");
			EloConfiguration config = new EloConfiguration();
			config.DBType = "SQL";
			config.DBHostName = Sql.DataSource;
			config.ArcName = name;
			config.DBUser = "elo";
			config.DBPass = "elo";
			config.EloServerName = Directory.CreateDirectory(Path.Combine(Folder, name)).FullName;

			EloArchive archive = new EloArchive();
			((IDmsRepository)archive).Init(config);
			return archive;
		}

		public static int Execute(EloArchive archive, string sql)
		{
			System.Data.IDbCommand cmd = archive.Connection.CreateCommand();
			cmd.CommandText = sql;
			return cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Mask 1 "Invoice" with the lines NUMBER and CUSTOMER, put in as an ELO administrator's tool would.
		/// </summary>
		public static void AddInvoiceMask(EloArchive archive)
		{
			Execute(archive, "INSERT INTO docmasks (maskno, maskname, maskflags, masktext, masktstamp) VALUES (1, 'Invoice', 4, 'Header', '2024.01.02.03.04.05')");
			Execute(archive, "INSERT INTO masklines (maskno, mlineno, linebez, linekey, linemax) VALUES (1, 0, 'Number', 'NUMBER', 20)");
			Execute(archive, "INSERT INTO masklines (maskno, mlineno, linebez, linekey, linemax) VALUES (1, 1, 'Customer', 'CUSTOMER', 40)");
		}

		public static DmsDocument AddDocument(EloArchive archive, int parentid, string shortname, string memo, string mask)
		{
			DmsDocument doc = archive.CreateDocument();
			doc.ParentID = parentid;
			doc.Short = shortname;
			doc.Memo = memo;
			doc.DocType = mask;
			if (mask != "")
				doc.MetaInformation.Add("Number", "4711");
			doc.Update();
			return doc;
		}

		public void Dispose()
		{
			Sql.Dispose();
		}
	}
}
