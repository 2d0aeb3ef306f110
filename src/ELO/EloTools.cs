/*
 * Lists data sources and servers to connect to. ODBC data source names come from the local
 * machine's registry, and network servers come from the Windows browse list through NetServerEnum.
 * ELO servers are the listed machines that accept a connection on the EloSystem named pipe. SQL
 * Server names come straight from the list, filtered by type flag.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Belveza.DMS.EloNativeClient.ELO
{

	public static class EloTools
	{
		#region "Constants"

		/// <summary>
		/// Server-type bit flags for NetServerEnum; a MAX_PREFERRED_LENGTH of -1 lets the API
		/// allocate a buffer large enough for all entries.
		/// </summary>
		private const int	SV_TYPE_SERVER				=	0x00000002;
		private const int	SV_TYPE_SQLSERVER			=	0x00000004;
		private const int	MAX_PREFERRED_LENGTH		=	-1;

		#region "ConstantsCreateFile"

		private	const	int		OPEN_EXISTING			=	3;
		/// <summary>
		/// 0x80000000 does not fit in a signed int, so it is held as a long and cast back with
		/// unchecked at the CreateFile call, which keeps the same bit pattern.
		/// </summary>
		private	const	long	GENERIC_READ			=	unchecked((long)0x80000000);
		private	const	int		GENERIC_WRITE			=	0x40000000;
		#endregion
		#endregion
				
		#region "UnmanagedMethods"

		[DllImport("kernel32.dll")]
		private static extern int CloseHandle(IntPtr handle);
 
		[DllImport("kernel32.dll")]
		private static extern IntPtr CreateFile(string filename, int dwAccess, int dwShareMode, IntPtr lpSecurityAttributes,	int dwCreationDisposition, int dwFlags, IntPtr hTemplate);	

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr pBuffer);
 
		[DllImport("netapi32.dll")]
		private static extern int NetServerEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, int servertype, string domain, out int resume_handle);

		#endregion
		
		#region "Structs"

		/// <summary>
		/// Matches the native level-100 server record, a platform id followed by a wide-string name
		/// pointer that PtrToStructure turns into a managed string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SERVER_INFO_100
		{
			public int PlatformID; 
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Name;
		}

		#endregion
		
		#region "PublicMethods"

		public static string[] GetDSNNames()
		{
			string[] retVal = new string[0]; 
			string locInf = @"Software\ODBC\ODBC.INI";

			// Returns each subkey name under ODBC.INI as it is; when the key cannot be opened, the
			// empty array created above is returned.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(locInf);
			if (key != null)
			{			
				retVal = key.GetSubKeyNames();		
				key.Close();
			}
	
			return retVal;
		}

		public static string[] GetELOServerNames()
		{
			System.Collections.ArrayList retVal = new System.Collections.ArrayList();
			
			IntPtr serverinfo = IntPtr.Zero;
			int entriesread = 0;
			int totalentries = 0;
			int resume_handle = 0;
			int lType = SV_TYPE_SERVER;
			// Level 100 makes the returned buffer an array of SERVER_INFO_100 records, and
			// entriesread says how many of them are filled.
			int rtval = NetServerEnum(null, 100, out serverinfo, MAX_PREFERRED_LENGTH, out entriesread, out totalentries, lType, null, out resume_handle);
			
			if (!serverinfo.Equals(IntPtr.Zero))
			{
				for (int i = 0; i < entriesread; i++)
				{
					// Entry i lies at the base address plus i times the struct size, so the third
					// entry is at base + 2 * size.
					IntPtr infoptr = new IntPtr(serverinfo.ToInt64() + (Marshal.SizeOf(typeof(SERVER_INFO_100))*i));
					SERVER_INFO_100 info = (SERVER_INFO_100) Marshal.PtrToStructure(infoptr, typeof(SERVER_INFO_100));
				
					string servername = string.Format(@"\\{0}\pipe\EloSystem",info.Name);

					// Opening the EloSystem pipe for read/write with OPEN_EXISTING succeeds only
					// when the remote machine exposes that pipe, so a handle other than -1 marks
					// an ELO server; the handle is only a probe and is closed at once.
					IntPtr fHandle = CreateFile(servername, unchecked((int) GENERIC_READ) | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);				

					
					if (fHandle.ToInt32() != -1)
					{
						retVal.Add(info.Name);
						CloseHandle(fHandle);
					}
				}

				// The names are already copied into managed strings, so the native buffer is
				// released once, after the loop.
				NetApiBufferFree(serverinfo);
			}

			return (string[])retVal.ToArray(typeof(string));
		}
	
		public static string[] GetSQLServerNames()
		{
			System.Collections.ArrayList retVal = new System.Collections.ArrayList();
			
			IntPtr serverinfo = IntPtr.Zero;
			int entriesread = 0;
			int totalentries = 0;
			int resume_handle = 0;
			int lType = SV_TYPE_SQLSERVER;
			int rtval = NetServerEnum(null, 100, out serverinfo, MAX_PREFERRED_LENGTH, out entriesread, out totalentries, lType, null, out resume_handle);
			
			if (!serverinfo.Equals(IntPtr.Zero))
			{
				for (int i = 0; i < entriesread; i++)
					{
						IntPtr infoptr = new IntPtr(serverinfo.ToInt64() + (Marshal.SizeOf(typeof(SERVER_INFO_100))*i));
						SERVER_INFO_100 info = (SERVER_INFO_100) Marshal.PtrToStructure(infoptr, typeof(SERVER_INFO_100));
						
						retVal.Add(info.Name);
					}

				NetApiBufferFree(serverinfo);
			}

			return (string[])retVal.ToArray(typeof(string));
		}
		
		#endregion
	}
}
