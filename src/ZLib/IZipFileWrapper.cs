/*
 * COM-visible contracts for a zip archive and its entries. The file wrapper opens a file, adds
 * files, flushes, tests and closes it. Its indexer returns the ZipEntryWrapper class rather than
 * the interface declared here.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.DMS.EloNativeClient.ZLib
{
	[ComVisible(true)]
	public interface IZipFileWrapper
	{
		ZipEntryWrapper this[int index] { get; }

		int Count { get; }

		string FileName { get; }

		void AddFile(string fileName);

		void Close();

		void Flush();

		void Open(string fileName);

		bool TestArchive(bool testData);
	}

	[ComVisible(true)]
	public interface IZipEntryWrapper
	{
		string Comment { get; set; }

		int CompressedSize { get; set; }

		DateTime DateTime { get; set; }

		bool IsDirectory { get; }

		bool IsFile { get; }

		string Name { get; }

		int Size { get; set; }
	}
}
