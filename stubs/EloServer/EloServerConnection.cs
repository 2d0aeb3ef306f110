// Stand-in for the ELO server (Belveza.DMS.Kernel.EloNative.EloServer). It keeps the archive's document files
// in one folder, each under its document number with its extension, and the archive's users in the plain text
// file users.txt of that folder, one user a line: id;name;password.
using System;
using System.IO;

namespace Belveza.DMS.Kernel.EloNative.EloServer
{
	public class EloServerConnection
	{
		private const string USERFILE = "users.txt";

		private string m_folder = "";

		public EloServerConnection(string folder)
		{
			m_folder = folder;
		}

		public bool IsOpen
		{
			get { return m_folder != "" && Directory.Exists(m_folder); }
		}

		public string GetDocumentPath(int documentid)
		{
			string[] files = Directory.GetFiles(m_folder, documentid.ToString("D8") + ".*");
			if (files.Length > 0)
				return files[0];
			return "";
		}

		public int StoreDocument(string filename)
		{
			if (!IsOpen || !File.Exists(filename))
				return 0;

			int documentid = 1;
			foreach (string file in Directory.GetFiles(m_folder, "????????.*"))
			{
				int number = 0;
				if (int.TryParse(Path.GetFileName(file).Substring(0, 8), out number) && number >= documentid)
					documentid = number + 1;
			}
			File.Move(filename, Path.Combine(m_folder, documentid.ToString("D8") + Path.GetExtension(filename)));
			return documentid;
		}

		public EloServerUser FindUser(int userid)
		{
			foreach (EloServerUser user in readUsers())
				if (user.ID == userid)
					return user;
			return null;
		}

		public EloServerUser FindUser(string name)
		{
			foreach (EloServerUser user in readUsers())
				if (string.Compare(user.Name, name, true) == 0)
					return user;
			return null;
		}

		public int Login(string name, string password)
		{
			EloServerUser user = FindUser(name);
			if (user != null && user.Password == password)
				return user.ID;
			return -1;
		}

		private EloServerUser[] readUsers()
		{
			string filename = Path.Combine(m_folder, USERFILE);
			if (!File.Exists(filename))
				return new EloServerUser[0];

			System.Collections.Generic.List<EloServerUser> users = new System.Collections.Generic.List<EloServerUser>();
			foreach (string line in File.ReadAllLines(filename))
			{
				string[] fields = line.Split(';');
				if (fields.Length >= 3)
					users.Add(new EloServerUser(Convert.ToInt32(fields[0]), fields[1], fields[2]));
			}
			return users.ToArray();
		}
	}

	public class EloServerUser
	{
		private int m_id = 0;
		private string m_name = "";
		private string m_password = "";

		public EloServerUser(int id, string name, string password)
		{
			m_id = id;
			m_name = name;
			m_password = password;
		}

		public int ID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Password
		{
			get { return m_password; }
		}
	}
}
