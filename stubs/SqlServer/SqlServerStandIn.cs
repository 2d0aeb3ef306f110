// Stand-in for SQL Server. It listens on 127.0.0.1 (a free port), speaks as much TDS 7.4 as
// Microsoft.Data.SqlClient needs (pre-login, login, SQL batches, sp_executesql, transactions) and hands every
// statement to SQLite: one database file per Initial Catalog in the folder it is given, created from elo.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.SqlServer
{
	public class SqlServerStandIn : IDisposable
	{
		private string m_folder = "";
		private TcpListener m_listener = null;
		private List<TcpClient> m_clients = new List<TcpClient>();

		public SqlServerStandIn(string folder)
		{
			m_folder = folder;
			Directory.CreateDirectory(folder);
			m_listener = new TcpListener(IPAddress.Loopback, 0);
			m_listener.Start();
			Thread thread = new Thread(acceptClients);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The Data Source that reaches this server: "127.0.0.1,PORT".
		/// </summary>
		public string DataSource
		{
			get { return "127.0.0.1," + ((IPEndPoint)m_listener.LocalEndpoint).Port; }
		}

		public void Dispose()
		{
			m_listener.Stop();
			lock (m_clients)
			{
				foreach (TcpClient client in m_clients)
					client.Close();
				m_clients.Clear();
			}
		}

		private void acceptClients()
		{
			while (true)
			{
				TcpClient client = null;
				try
				{
					client = m_listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				lock (m_clients)
					m_clients.Add(client);
				Thread thread = new Thread(() => serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		private void serve(TcpClient client)
		{
			using (TdsSession session = new TdsSession(client.GetStream(), m_folder))
			{
				try
				{
					session.Run();
				}
				catch (Exception)
				{
					// A broken connection, or a request that the stand-in cannot read: drop the client.
				}
			}
			lock (m_clients)
				m_clients.Remove(client);
			client.Close();
		}
	}
}
