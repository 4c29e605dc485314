/*
 * Tests the program's rules against the fresh database and empty settings that Testbasis prepares
 * for each test: encrypted per-node settings, table-name placeholder replacement, cached master
 * data that is only reread after Clear, and the database update with and without a backup.
 * Verbinde opens a ServerConnection on the test's own database file, and each test that uses it
 * closes that connection at its end.
 */
using System;
using Xunit;

namespace Tests
{
	/// <exdoc>Die Regeln, auf denen die Abläufe stehen.</exdoc> 
	public class Regeln : Testbasis
	{
		/// <summary>
		/// Opens a connection to the per-test database file with a fixed login; the caller must
		/// close it.
		/// </summary>
		DBAL.ServerConnection Verbinde()
		{
			DBAL.ServerConnection Server = new DBAL.ServerConnection();
			Server.Info = new DBAL.ServerConnectionInfo(Datenbank, new DBAL.LoginInfo("sa", "geheim"));
			Server.Open();
			return Server;
		}

		[Fact]
		public void Einstellungen_verschluesselt_je_Knoten_und_null_wenn_leer()
		{
			// File name, key and XML node paths are set before any access; the file name matches
			// Konfigurationsdatei, which the test later reads raw.
			DAL.Common.ConfigurationSettings.ConfigFileName = "GALLELIN.config";
			DAL.Common.ConfigurationSettings.CryptoKey = "Testschlüssel";
			DAL.Common.ConfigurationSettings.AppSettings.XmlRoot = "configuration/appSettings";
			// User settings sit under their own node, so the same key "Passwort" keeps a value
			// apart from AppSettings.
			DAL.Common.ConfigurationSettings.UserAppSettings.XmlRoot = "configuration/GalleLinUser/Max Muster";

			DAL.Common.ConfigurationSettings.AppSettings["Passwort"] = "geheim";
			DAL.Common.ConfigurationSettings.UserAppSettings["Passwort"] = "anders";
			// The second write to the same key must replace the first, and characters that are
			// special in XML must survive the round trip.
			DAL.Common.ConfigurationSettings.AppSettings["Passwort"] = "Öl & <Wasser>";

			Assert.Equal("Öl & <Wasser>", DAL.Common.ConfigurationSettings.AppSettings["Passwort"]);
			Assert.Equal("anders", DAL.Common.ConfigurationSettings.UserAppSettings["Passwort"]);
			// A key that was never written reads back as null, not as an empty string.
			Assert.Null(DAL.Common.ConfigurationSettings.AppSettings["Servername"]);
			// The raw file must not contain the plain values, which shows the values are stored
			// encrypted.
			string Datei = System.IO.File.ReadAllText(Konfigurationsdatei);
			Assert.DoesNotContain("anders", Datei);
			Assert.DoesNotContain("Wasser", Datei);
		}

		[Fact]
		public void Tabellennamen_der_Firma_und_Praefix()
		{
			// The prefix comes first, then the names of the four tables that are given by name.
			DAL.Common.Tabellennamen Tabellennamen = new DAL.Common.Tabellennamen("F7_", "Adr", "Art", "Konst", "Text");

			// Each of the four named placeholders becomes its given name, while $AKTIVITAETEN$ has
			// none and is built from the prefix: F7_ plus AKTIVITAETEN.
			Assert.Equal("SELECT * FROM Adr, Art, Konst, Text, F7_AKTIVITAETEN WHERE 1 = 1", Tabellennamen.ReplaceTablenames("SELECT * FROM $ADRESSEN$, $ARTIKEL$, $KONSTANTEN$, $TEXTBAUSTEINE$, $AKTIVITAETEN$ WHERE 1 = 1"));
			// Replacement also works inside a longer identifier: $ADRESSEN$_WerbeCodes becomes
			// Adr_WerbeCodes.
			Assert.Equal("DROP TABLE Adr_WerbeCodes", Tabellennamen.ReplaceTablenames("DROP TABLE $ADRESSEN$_WerbeCodes"));
		}

		[Fact]
		public void MasterDaten_werden_nach_Clear_neu_gelesen()
		{
			DBAL.ServerConnection Server = Verbinde();
			DAL.Masterdaten.MasterDaten md = new DAL.Masterdaten.MasterDaten(Server.CurrentDatabase);
			Assert.Equal(2, md.Benutzer.Length);
			Assert.Equal("admin", md.Benutzer[0].Passwort);
			Assert.Equal("F01_Konstanten", md.Firmen[0].Konstantentabelle);
			Assert.Equal(Programm.Major, md.Version.Major);

			// The direct SQL bypasses MasterDaten, so the cached version and user list stay
			// unchanged until Clear.
			Sql("UPDATE Datenbankversion SET Major = 42; INSERT INTO Benutzer VALUES ('Neu', NULL)");
			Assert.Equal(Programm.Major, md.Version.Major);
			Assert.Equal(2, md.Benutzer.Length);
			md.Clear();
			Assert.Equal(42, md.Version.Major);
			// The user inserted with a NULL password reads back with an empty string.
			Assert.Equal("", Array.Find(md.Benutzer, b => b.Benutzername == "Neu").Passwort);
			Server.Close();
		}

		[Fact]
		public void Update_mit_und_ohne_Datensicherung()
		{
			DBAL.ServerConnection Server = Verbinde();
			// Setting the stored major version to 1 leaves the update something to raise.
			Sql("UPDATE Datenbankversion SET Major = 1, Datum = '2020-01-01'");
			DAL.Masterdaten.MasterDaten md = new DAL.Masterdaten.MasterDaten(Server.CurrentDatabase);
			DAL.DatabaseUpdate.DatabaseUpdate Update = new DAL.DatabaseUpdate.DatabaseUpdate(Server.CurrentDatabase, md, new System.Reflection.AssemblyName("X, Version=3.4.5.6"));
			string Muster = System.IO.Path.GetFileNameWithoutExtension(Datenbank) + "_*.bak";

			Assert.Equal(1, md.Version.Major);
			// With false, no file matching the database name plus _*.bak appears, and the version
			// takes the target major and today's date.
			Update.PerformUpdate(false);
			Assert.Empty(System.IO.Directory.GetFiles(".", Muster));
			Assert.Equal(3, md.Version.Major);
			Assert.Equal(DateTime.Today, md.Version.Datum);

			// The call without an argument leaves exactly one backup file.
			Update.PerformUpdate();
			string[] Sicherungen = System.IO.Directory.GetFiles(".", Muster);
			Assert.Single(Sicherungen);
			// Pointing the connection at the backup path opens the backup as a database, and it
			// holds the Minor 4 written by the first update.
			Server.Info.Server = Sicherungen[0];
			Server.Open();
			Assert.Equal(4, new DAL.Masterdaten.MasterDaten(Server.CurrentDatabase).Version.Minor);
			Server.Close();
			// Dispose only removes the config file and the database, so the backup is deleted
			// here.
			System.IO.File.Delete(Sicherungen[0]);
		}
	}
}
