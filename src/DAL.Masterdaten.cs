/*
 * Reads the database's version row, user list and company list into field-copy objects. Each is
 * fetched on first access and cached until Clear drops all three. Lesen runs a query through the
 * Database's ServerConnection and copies the rows into an array, which the properties map with
 * Array.ConvertAll.
 */
using System;

namespace DAL.Masterdaten
{
	/// <exdoc>Version der Datenbank.</exdoc> 
	public class VersionItemView
	{
		public int Major;
		public int Minor;
		public int Build;
		public DateTime Datum;

		internal VersionItemView(System.Data.DataRow row)
		{
			// Convert.ToInt32 accepts any numeric column type, such as SQLite's 64-bit integers.
			Major = Convert.ToInt32(row["Major"]);
			Minor = Convert.ToInt32(row["Minor"]);
			Build = Convert.ToInt32(row["Build"]);
			Datum = Convert.ToDateTime(row["Datum"]);
		}
	}

	/// <exdoc>Ein Benutzer der Anwendung.</exdoc> 
	public class BenutzerItemView
	{
		public string Benutzername;
		public string Passwort;

		internal BenutzerItemView(System.Data.DataRow row)
		{
			// This is a cast, so a null user name throws; a null password becomes an empty string
			// through Convert.ToString.
			Benutzername = (string)row["Benutzername"];
			Passwort = Convert.ToString(row["Passwort"]);
		}
	}

	/// <exdoc>Eine Firma mit ihren Tabellen.</exdoc> 
	public class FirmaItemView
	{
		public string TabellenPräfix;
		public string Adresstabelle;
		public string Artikeltabelle;
		public string Konstantentabelle;
		public string Textbausteintabelle;

		internal FirmaItemView(System.Data.DataRow row)
		{
			// Each of the five columns must hold a non-null string, or the cast throws.
			TabellenPräfix = (string)row["TabellenPräfix"];
			Adresstabelle = (string)row["Adresstabelle"];
			Artikeltabelle = (string)row["Artikeltabelle"];
			Konstantentabelle = (string)row["Konstantentabelle"];
			Textbausteintabelle = (string)row["Textbausteintabelle"];
		}
	}

	/// <exdoc>Stammdaten der Datenbank; jeder Teil wird beim ersten Zugriff gelesen.</exdoc> 
	public class MasterDaten
	{
		private DBAL.Database _Database;
		private VersionItemView _Version;
		private BenutzerItemView[] _Benutzer;
		private FirmaItemView[] _Firmen;

		/// <exdoc>Ctor.</exdoc> 
		public MasterDaten(DBAL.Database Database)
		{
			_Database = Database;
		}

		public VersionItemView Version
		{
			get
			{
				if(_Version == null)
					_Version = new VersionItemView(Lesen("SELECT Major, Minor, Build, Datum FROM Datenbankversion")[0]);
				return _Version;
			}
		}

		public BenutzerItemView[] Benutzer
		{
			get
			{
				if(_Benutzer == null)
					_Benutzer = Array.ConvertAll(Lesen("SELECT Benutzername, Passwort FROM Benutzer ORDER BY Benutzername"), delegate(System.Data.DataRow row) { return new BenutzerItemView(row); });
				return _Benutzer;
			}
		}

		public FirmaItemView[] Firmen
		{
			get
			{
				if(_Firmen == null)
					_Firmen = Array.ConvertAll(Lesen("SELECT * FROM Firmen"), delegate(System.Data.DataRow row) { return new FirmaItemView(row); });
				return _Firmen;
			}
		}

		/// <exdoc>Vergisst alle gelesenen Daten, sie werden beim nächsten Zugriff neu gelesen.</exdoc> 
		public void Clear()
		{
			_Version = null;
			_Benutzer = null;
			_Firmen = null;
		}

		private System.Data.DataRow[] Lesen(string cmdText)
		{
			// A failing query is reported and rethrown by ServerConnection, so the caller's cache
			// field stays null and the next access retries.
			System.Data.DataRowCollection rows = _Database.ServerConnection.ExecuteTable(cmdText).Rows;
			System.Data.DataRow[] Zeilen = new System.Data.DataRow[rows.Count];
			rows.CopyTo(Zeilen, 0);
			return Zeilen;
		}
	}
}
