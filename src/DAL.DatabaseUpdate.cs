using System;
using System.Reflection;

namespace DAL.DatabaseUpdate
{
	/// <exdoc>Bringt die Datenbank auf den Stand des Programms.</exdoc> 
	public class DatabaseUpdate
	{
		private DBAL.Database _Database;
		private DAL.Masterdaten.MasterDaten _MasterDaten;
		private AssemblyName _AssemblyName;

		/// <exdoc>Ctor.</exdoc> 
		public DatabaseUpdate(DBAL.Database Database, DAL.Masterdaten.MasterDaten md, AssemblyName an)
		{
			_Database = Database;
			_MasterDaten = md;
			_AssemblyName = an;
		}

		/// <exdoc>Update mit Datensicherung.</exdoc> 
		public void PerformUpdate()
		{
			PerformUpdate(true);
		}

		/// <exdoc>Update; mit Datensicherung wird die Datenbank zuerst in eine Datei mit Datum gesichert.</exdoc> 
		public void PerformUpdate(bool Datensicherung)
		{
			if(Datensicherung)
			{
				string Datei = _Database.Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak";
				_Database.ServerConnection.ExecuteSQLQuery("BACKUP DATABASE @p0 TO DISK = @p1", _Database.Name, Datei);
			}
			PerformVersionUpdate(null);
		}

		/// <exdoc>Speichert die Version (null: die des Programms) mit dem heutigen Datum als Version der Datenbank.</exdoc> 
		public void PerformVersionUpdate(Version Version)
		{
			if(Version == null)
				Version = _AssemblyName.Version;
			_Database.ServerConnection.ExecuteSQLQuery("UPDATE Datenbankversion SET Major = @p0, Minor = @p1, Build = @p2, Datum = @p3", Version.Major, Version.Minor, Version.Build, DateTime.Today);
			_MasterDaten.Clear();
		}
	}
}
