// Stand-in for Microsoft SQL Server, which cannot run on these machines: not the server itself.
// "Data Source" names an existing SQLite file; SQL and parameters are handed on to SQLite through
// Mono.Data.Sqlite. Only the T-SQL forms this project sends and SQLite lacks are rewritten:
// IF (<query>) = 0 BEGIN <statement> END, NEWID() and BACKUP DATABASE ... TO DISK = <file>.
// The login is not checked. Compiled into the example and the tests, never into src/.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Stubs
{
	public class SqlServerStandIn : DbConnection
	{
		private string _ConnectionString;
		private Mono.Data.Sqlite.SqliteConnection _Sqlite;

		public SqlServerStandIn(string ConnectionString)
		{
			_ConnectionString = ConnectionString;
		}

		public override string ConnectionString { get { return _ConnectionString; } set { _ConnectionString = value; } }
		public override string DataSource { get { return (string)new DbConnectionStringBuilder { ConnectionString = _ConnectionString }["Data Source"]; } }
		/// <summary>
		/// Gives the file name without extension (a Data Source of test.db gives test), whereas
		/// SqlConnection.Database reports the server's current catalog.
		/// </summary>
		public override string Database { get { return System.IO.Path.GetFileNameWithoutExtension(DataSource); } }
		public override string ServerVersion { get { return _Sqlite.ServerVersion; } }
		public override ConnectionState State { get { return _Sqlite == null ? ConnectionState.Closed : _Sqlite.State; } }

		public override void Open()
		{
			if(!System.IO.File.Exists(DataSource))
				throw new DataException("Der Server '" + DataSource + "' wurde nicht gefunden oder ist nicht erreichbar.");
			_Sqlite = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + DataSource);
			_Sqlite.Open();
		}

		public override void Close()
		{
			if(_Sqlite != null)
				_Sqlite.Dispose();
			_Sqlite = null;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				Close();
			base.Dispose(disposing);
		}

		protected override DbCommand CreateDbCommand() { return new StandInCommand(_Sqlite.CreateCommand()); }
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return _Sqlite.BeginTransaction(isolationLevel); }
		/// <summary>
		/// Always throws here, whereas SqlConnection switches to the named database.
		/// </summary>
		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
	}

	internal class StandInCommand : DbCommand
	{
		private static Regex IfNull = new Regex(@"^\s*IF\s*\((.*)\)\s*=\s*0\s*BEGIN\s(.*)\sEND\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static Regex Backup = new Regex(@"^\s*BACKUP\s+DATABASE\s+\S+\s+TO\s+DISK\s*=\s*(.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static Regex NewId = new Regex(@"NEWID\(\)", RegexOptions.IgnoreCase);
		private Mono.Data.Sqlite.SqliteCommand _Befehl;

		public StandInCommand(Mono.Data.Sqlite.SqliteCommand Befehl)
		{
			_Befehl = Befehl;
		}

		public override string CommandText { get { return _Befehl.CommandText; } set { _Befehl.CommandText = value; } }
		public override int CommandTimeout { get { return _Befehl.CommandTimeout; } set { _Befehl.CommandTimeout = value; } }
		public override CommandType CommandType { get { return _Befehl.CommandType; } set { _Befehl.CommandType = value; } }
		public override bool DesignTimeVisible { get { return false; } set { } }
		public override UpdateRowSource UpdatedRowSource { get { return _Befehl.UpdatedRowSource; } set { _Befehl.UpdatedRowSource = value; } }
		/// <summary>
		/// Setting the connection throws here, unlike SqlCommand, which accepts a new one.
		/// </summary>
		protected override DbConnection DbConnection { get { return _Befehl.Connection; } set { throw new NotSupportedException(); } }
		protected override DbParameterCollection DbParameterCollection { get { return _Befehl.Parameters; } }
		protected override DbTransaction DbTransaction { get { return _Befehl.Transaction; } set { _Befehl.Transaction = (Mono.Data.Sqlite.SqliteTransaction)value; } }
		public override void Cancel() { _Befehl.Cancel(); }
		public override void Prepare() { _Befehl.Prepare(); }
		protected override DbParameter CreateDbParameter() { return _Befehl.CreateParameter(); }

		public override int ExecuteNonQuery()
		{
			Match m = IfNull.Match(CommandText);
			if(m.Success)
			{
				CommandText = m.Groups[1].Value;
				if(Convert.ToInt64(ExecuteScalar()) != 0)
					return 0;
				CommandText = m.Groups[2].Value;
			}
			m = Backup.Match(CommandText);
			if(m.Success)
				CommandText = "VACUUM INTO " + m.Groups[1].Value;
			CommandText = NewId.Replace(CommandText, delegate(Match n) { return "'" + Guid.NewGuid().ToString("B").ToUpper() + "'"; });
			return _Befehl.ExecuteNonQuery();
		}

		public override object ExecuteScalar() { return _Befehl.ExecuteScalar(); }
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return _Befehl.ExecuteReader(behavior); }

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				_Befehl.Dispose();
			base.Dispose(disposing);
		}
	}
}
