/*
 * Exposes a SharpZipLib ZipFile to COM: Open loads or creates an archive, AddFile queues files in
 * an update, Flush commits that update, and Close or Dispose releases the archive. Open must run
 * first, because the other members use the archive field without a null check.
 */
using System;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using Zip = ICSharpCode.SharpZipLib.Zip;

namespace Belveza.DMS.EloNativeClient.ZLib
{
	[ComVisible(true)]
	[ProgId("Belveza.DMS.EloNativeClient.ZipFile")]
	[Guid("C19B9386-E74D-4033-8F00-8FE32408DAE0")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ZipFileWrapper : IZipFileWrapper, IDisposable
	{
		private ZipFile m_zipFile = null;

		public ZipFileWrapper()
        {
        }

		~ZipFileWrapper()
		{
			Close();
		}

		void IDisposable.Dispose()
		{
			Close();
		}

		public ZipEntryWrapper this[int index]
		{
			get
			{
				return (ZipEntryWrapper) m_zipFile[index];
			}
		}

		public void Close()
		{
			if (m_zipFile != null)
			{
				m_zipFile.Close();
				m_zipFile = null;
			}
		}

		public void AddFile(string fileName)
		{
			if (System.IO.File.Exists(fileName))
			{
				// The first add starts one update, and later adds join it until Flush commits
				// them.
				if(!m_zipFile.IsUpdating)
					m_zipFile.BeginUpdate();

				// The entry gets the bare file name, so the folder part of the path is dropped.
				m_zipFile.Add(new StaticDiskDataSource(fileName),
					System.IO.Path.GetFileName(fileName), CompressionMethod.Deflated);
			}
			else
			{
				throw new System.IO.FileNotFoundException("File not found", fileName);
			}
		}

		public int Count
		{
			get
			{
				return (int) m_zipFile.Count;
			}
		}

		public string FileName
		{
			get
			{
				return m_zipFile.Name;
			}
		}
		
		public void Flush()
		{
			if (m_zipFile.IsUpdating)
				m_zipFile.CommitUpdate();			
		}

		public void Open(string fileName)
		{
			Close();
			if (System.IO.File.Exists(fileName))
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
				// An existing zero-length file is deleted and then recreated as an empty archive
				// by ZipFile.Create below.
				if (fi.Length == 0)
					System.IO.File.Delete(fileName);
				else
					m_zipFile = new Zip.ZipFile(fileName);
			} 
			
			if (m_zipFile == null)
				m_zipFile = Zip.ZipFile.Create(fileName);
		}
	
		public bool TestArchive(bool testData)
		{
			return m_zipFile.TestArchive(testData);
		}
	}
}
