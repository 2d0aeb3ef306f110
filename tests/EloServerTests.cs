/*
 * Tests the parts of EloArchive that work through the ELO server folder named in
 * Config.EloServerName: checking files in as document versions, finding the stored file of a
 * document, and reading users from a users.txt file there. newFile writes each test file into the
 * parent directory of that folder, so CheckIn has a file outside the server store to move in.
 */
using System.IO;
using Belveza.DMS.EloNativeClient.ELO;
using Belveza.DMS.ObjectLibrary;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	public class EloServerTests : IClassFixture<ArchiveFixture>
	{
		private ArchiveFixture m_fixture;

		public EloServerTests(ArchiveFixture fixture)
		{
			m_fixture = fixture;
		}

		private static string newFile(EloArchive archive, string name, string text)
		{
			string filename = Path.Combine(Path.GetDirectoryName(archive.Config.EloServerName), name);
			File.WriteAllText(filename, text);
			return filename;
		}

		[Fact]
		public void CheckInMovesTheFileToTheEloServerAndAddsAVersion()
		{
			EloArchive archive = m_fixture.OpenArchive();
			Assert.True(archive.CheckConnection());
			string filename = newFile(archive, "letter.txt", "Dear Sir");
			DmsDocument doc = archive.CreateDocument();
			doc.ParentID = 1;
			doc.Short = "letter";

			// CheckIn moves the file into the server store, adds a version with the given comment
			// and version label, and returns its document ID; doc.Update then stores the object
			// with that version.
			int documentid = ((IDmsRepository)archive).CheckIn(doc, filename, "first scan", "1.0");
			doc.Update();

			Assert.True(documentid > 0);
			Assert.False(File.Exists(filename));
			Assert.Equal(documentid, doc.DocumentID);
			DmsDocVersion version = Assert.Single(((DmsDocument)archive.ReadObject(doc.ID)).Versions);
			Assert.Equal(documentid, version.DocumentID);
			Assert.Equal("first scan", version.Comment);
			Assert.Equal("1.0", version.Version);

			int objectid = doc.ID;
			int storedid = 0;
			// GetDocumentPath fills storedid with the current version's document ID and returns a
			// path that keeps the extension of the checked-in file.
			string path = ((IDmsRepository)archive).GetDocumentPath(ref objectid, ref storedid);
			Assert.Equal(documentid, storedid);
			Assert.Equal(".txt", Path.GetExtension(path));
			Assert.Equal("Dear Sir", File.ReadAllText(path));

			// A second check-in gets the next document ID.
			int second = archive.CheckIn(doc, newFile(archive, "letter.pdf", "answer"));
			Assert.Equal(documentid + 1, second);
		}

		[Fact]
		public void UsersAreVerifiedReadAndLookedUp()
		{
			EloArchive archive = m_fixture.OpenArchive();
			// Each line holds a user ID, a name and the password VerifyUser compares against,
			// separated by semicolons.
			File.WriteAllLines(Path.Combine(archive.Config.EloServerName, "users.txt"), new string[] { "0;Administrator;admin", "7;Smith;secret" });
			IDmsRepository repository = archive;

			Assert.Equal(7, repository.VerifyUser("Smith", "secret"));
			Assert.Equal(-1, repository.VerifyUser("Smith", "wrong"));
			// LookupUserName matches names in any case, and ReadUser accepts either a numeric ID
			// or a name.
			Assert.Equal(7, repository.LookupUserName("smith"));

			EloUser byid = (EloUser)repository.ReadUser("7");
			EloUser byname = (EloUser)repository.ReadUser("Smith");
			Assert.Equal("Smith", byid.UserName);
			Assert.Equal(7, byname.UserID);
		}

		[Fact]
		public void ErrorPathsOfTheEloServer()
		{
			EloArchive archive = m_fixture.OpenArchive();
			DmsDocument doc = archive.CreateDocument();

			// Checking in a file that does not exist returns 0 and leaves the document without
			// versions and with DocumentID 0.
			Assert.Equal(0, archive.CheckIn(doc, Path.Combine(archive.Config.EloServerName, "missing.txt")));
			Assert.Empty(doc.Versions);
			Assert.Equal(0, doc.DocumentID);
			// An unknown user gives null from ReadUser but -1 from LookupUserName.
			Assert.Null(((IDmsRepository)archive).ReadUser("Nobody"));
			Assert.Equal(-1, ((IDmsRepository)archive).LookupUserName("Nobody"));
		}
	}
}
