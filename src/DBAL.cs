/*
 * A thin ADO.NET layer. ServerConnection builds a connection string from Info, gets the connection
 * from the replaceable CreateConnection factory, and runs positional-parameter commands that
 * return a scalar, a row count or a filled DataTable. Every failure in Open or Execute goes first
 * to the static ServerError handler, unless suppressed, and is then rethrown unchanged. Info must
 * be set before Open, and Open must have succeeded before any Execute call.
 */
using System;

namespace DBAL
{
	/// <exdoc>Anmeldedaten am Server.</exdoc> 
	public class LoginInfo
	{
		public string LoginName;
		public string Password;

		/// <exdoc>Ctor.</exdoc> 
		public LoginInfo(string LoginName, string Password)
		{
			this.LoginName = LoginName;
			this.Password = Password;
		}
	}

	/// <exdoc>Server und Anmeldung einer Verbindung.</exdoc> 
	public class ServerConnectionInfo
	{
		public string Server;
		public LoginInfo LoginInfo;

		/// <exdoc>Ctor.</exdoc> 
		public ServerConnectionInfo(string Server, LoginInfo LoginInfo)
		{
			this.Server = Server;
			this.LoginInfo = LoginInfo;
		}
	}

	/// <exdoc>Die Datenbank, auf der eine ServerConnection geöffnet ist.</exdoc> 
	public class Database
	{
		public ServerConnection ServerConnection;
		public string Name;

		/// <exdoc>Ctor.</exdoc> 
		public Database(ServerConnection ServerConnection, string Name)
		{
			this.ServerConnection = ServerConnection;
			this.Name = Name;
		}
	}

	/// <exdoc>Meldet Fehler des Servers an die Anwendung.</exdoc> 
	public class ServerErrorProcessingBase
	{
		public delegate void ServerErrorHandler(Exception exp);

		public static ServerErrorHandler ServerError;
		/// <summary>
		/// This silences only the report; exceptions are still rethrown.
		/// </summary>
		public static bool SuspressErrorHandler = false;

		internal static void OnServerError(Exception exp)
		{
			if(ServerError != null && !SuspressErrorHandler)
				ServerError(exp);
		}
	}

	/// <exdoc>Verbindung zum SQL Server.</exdoc> 
	public class ServerConnection
	{
		public delegate System.Data.IDbConnection CreateConnectionHandler(string ConnectionString);

		/// <exdoc>Erzeugt die Verbindung; SqlClient, wenn nichts anderes eingesetzt ist.</exdoc> 
		public static CreateConnectionHandler CreateConnection = new CreateConnectionHandler(CreateSqlConnection);

		public ServerConnectionInfo Info;
		public Database CurrentDatabase;
		System.Data.IDbConnection _Connection;

		enum Ausfuehrung { Scalar, Query, Tabelle }

		static System.Data.IDbConnection CreateSqlConnection(string ConnectionString)
		{
			return new System.Data.SqlClient.SqlConnection(ConnectionString);
		}

		/// <exdoc>Öffnet die Verbindung zum Server in Info.</exdoc> 
		public void Open()
		{
			// Closing first disposes any earlier connection when Open is called again.
			Close();
			try
			{
				// The builder quotes values containing ';' or '=', so such a password cannot split
				// the string.
				System.Data.Common.DbConnectionStringBuilder csb = new System.Data.Common.DbConnectionStringBuilder();
				csb["Data Source"] = Info.Server;
				csb["User ID"] = Info.LoginInfo.LoginName;
				csb["Password"] = Info.LoginInfo.Password;
				_Connection = CreateConnection(csb.ConnectionString);
				_Connection.Open();
				// The database name is whatever the opened connection reports.
				CurrentDatabase = new Database(this, _Connection.Database);
			}
			catch(Exception exp)
			{
				ServerErrorProcessingBase.OnServerError(exp);
				throw;
			}
		}

		/// <exdoc>Schließt die Verbindung; ohne Wirkung, wenn sie nicht offen ist.</exdoc> 
		public void Close()
		{
			if(_Connection != null)
				_Connection.Dispose();
			_Connection = null;
		}

		/// <summary>
		/// Returns the first column of the first row, or null when there are no rows.
		/// </summary>
		public object ExecuteScalar(string cmdText, params object[] Parameter)
		{
			return Execute(cmdText, Parameter, Ausfuehrung.Scalar);
		}

		/// <exdoc>Führt einen Befehl aus; ein leerer Befehl tut nichts.</exdoc> 
		public void ExecuteSQLQuery(string cmdText, params object[] Parameter)
		{
			// A whitespace-only command is skipped; a null one throws before reaching the error
			// handler.
			if(cmdText.Trim() != "")
				Execute(cmdText, Parameter, Ausfuehrung.Query);
		}

		public System.Data.DataTable ExecuteTable(string cmdText, params object[] Parameter)
		{
			return (System.Data.DataTable)Execute(cmdText, Parameter, Ausfuehrung.Tabelle);
		}

		/// <exdoc>Parameter heißen im Befehl @p0, @p1, ...</exdoc> 
		object Execute(string cmdText, object[] Parameter, Ausfuehrung Art)
		{
			try
			{
				// If Open never succeeded, _Connection is null and this throws; that exception is
				// also reported and rethrown.
				using(System.Data.IDbCommand cmd = _Connection.CreateCommand())
				{
					cmd.CommandText = cmdText;
					// Parameters bind by position: Parameter[0] is @p0 and Parameter[1] is @p1, so
					// a command using @p2 needs at least three arguments.
					for(int i = 0; i < Parameter.Length; i++)
					{
						System.Data.IDbDataParameter p = cmd.CreateParameter();
						p.ParameterName = "@p" + i;
						p.Value = Parameter[i];
						cmd.Parameters.Add(p);
					}
					if(Art == Ausfuehrung.Scalar)
						return cmd.ExecuteScalar();
					if(Art == Ausfuehrung.Query)
						return cmd.ExecuteNonQuery();
					System.Data.DataTable Tabelle = new System.Data.DataTable();
					// Load reads every row before the reader is disposed.
					using(System.Data.IDataReader reader = cmd.ExecuteReader())
						Tabelle.Load(reader);
					return Tabelle;
				}
			}
			catch(Exception exp)
			{
				ServerErrorProcessingBase.OnServerError(exp);
				throw;
			}
		}
	}
}
