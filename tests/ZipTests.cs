/*
 * Checks that ZipFileWrapper writes files into a new zip that can be reopened with its entries
 * intact, and that adding a missing file throws.
 */
using System.IO;
using Belveza.DMS.EloNativeClient.ZLib;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	public class ZipTests
	{
		[Fact]
		public void ArchiveIsWrittenAndReadBack()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			string first = Path.Combine(folder, "first.txt");
			string second = Path.Combine(folder, "second.txt");
			File.WriteAllText(first, "one");
			File.WriteAllText(second, "second file");
			string zipname = Path.Combine(folder, "archive.zip");

			ZipFileWrapper zip = new ZipFileWrapper();
			zip.Open(zipname);
			zip.AddFile(first);
			zip.AddFile(second);
			zip.Flush();
			// The archive is reopened in a new wrapper, so the entries below are read from the
			// written file.
			zip.Close();

			ZipFileWrapper reopened = new ZipFileWrapper();
			reopened.Open(zipname);
			// Entries keep the order they were added in, names keep no folder, and Size is the
			// original length: "one" is 3 bytes and "second file" is 11.
			Assert.Equal(2, reopened.Count);
			Assert.Equal("first.txt", reopened[0].Name);
			Assert.Equal(3, reopened[0].Size);
			Assert.Equal("second.txt", reopened[1].Name);
			Assert.Equal(11, reopened[1].Size);
			Assert.True(reopened[1].IsFile);
			// TestArchive(true) must also pass on the written file.
			Assert.True(reopened.TestArchive(true));
			reopened.Close();
		}

		[Fact]
		public void AddFileOfAMissingFileThrows()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			ZipFileWrapper zip = new ZipFileWrapper();
			zip.Open(Path.Combine(folder, "archive.zip"));

			// AddFile of a missing file throws FileNotFoundException, and the zip is still closed
			// afterwards.
			Assert.Throws<FileNotFoundException>(() => zip.AddFile(Path.Combine(folder, "missing.txt")));
			zip.Close();
		}
	}
}
