/*
 * COM-visible wrapper that forwards each property to a SharpZipLib ZipEntry; only the explicit
 * conversion sets that entry, so an instance made with the parameterless constructor throws on any
 * property access.
 */
using System;
using System.Runtime.InteropServices;
using Zip = ICSharpCode.SharpZipLib.Zip;

namespace Belveza.DMS.EloNativeClient.ZLib
{
    [ComVisible(true)]
    [ProgId("Belveza.DMS.EloNativeClient.ZipEntry")]
    [Guid("1ADFDDE7-15E6-4de3-BB61-A93F5168C7B9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ZipEntryWrapper: IZipEntryWrapper
    {
		private Zip.ZipEntry m_innerEntry =null;

		public ZipEntryWrapper()
		{
		}

		public static explicit operator ZipEntryWrapper(Zip.ZipEntry entry)
		{
			ZipEntryWrapper rp = new ZipEntryWrapper();
			rp.m_innerEntry = entry;
			return rp;
		}

		public string Comment
		{
			get
			{
				return m_innerEntry.Comment;
			}
			set
			{
				m_innerEntry.Comment = value;
			}
		}

		public int CompressedSize
		{
			get
			{
				// The long size is narrowed to int; in an unchecked context 3,000,000,000 bytes
				// comes back as -1,294,967,296.
				return (int) m_innerEntry.CompressedSize;
			}
			set
			{
				m_innerEntry.CompressedSize = value;
			}
		}

		public DateTime DateTime
		{
			get
			{
				return m_innerEntry.DateTime;
			}
			set
			{
				m_innerEntry.DateTime = value;
			}
		}

		public bool IsDirectory
		{
			get
			{
				return m_innerEntry.IsDirectory;
			}
		}

		public bool IsFile
		{
			get
			{
				return m_innerEntry.IsFile;
			}
		}

		public string Name
		{
			get
			{
				return m_innerEntry.Name;
			}
		}
	
		public int Size
		{
			get
			{
				return (int)m_innerEntry.Size;
			}
			set
			{
				// The int value widens to long, so sizes set through this wrapper cannot exceed
				// int.MaxValue.
				m_innerEntry.Size = value;
			}
		}
	}
}
