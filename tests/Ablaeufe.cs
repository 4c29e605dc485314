/*
 * End-to-end start-up scenarios. Each test may first alter the database with Sql to force a
 * branch, such as an older, newer or locked version row, then runs a TestApp through Starte with
 * scripted dialog actions. Afterwards it checks the texts recorded in Protokoll, the logins in
 * App.Angemeldet and the database state read back with Sql.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <exdoc>Je Ablauf ein Start des Programms, wie example/ es zusammensetzt.</exdoc> 
	public class Ablaeufe : Testbasis
	{
		/// <summary>
		/// One action per DialogResult, built by Antwort and reused as scripted answers.
		/// </summary>
		Action<Form> Ja = Antwort(DialogResult.Yes), Nein = Antwort(DialogResult.No), OK = Antwort(DialogResult.OK), Abbrechen = Antwort(DialogResult.Cancel);
		/// <summary>
		/// The test user and the password that Benutzeranmeldung shows being accepted, followed by
		/// two Return keystrokes.
		/// </summary>
		Action<Form> Anmeldung = Login("Max Muster", "muster", Keys.Return, Keys.Return);

		System.Threading.Thread Startfenster(TestApp App)
		{
			// Reads the private _StartupFormThread through Feld, then its StartupThread field by
			// reflection, so tests can wait up to five seconds with Join for the splash thread to
			// end.
			object StartupFormThread = App.Feld("_StartupFormThread");
			return (System.Threading.Thread)StartupFormThread.GetType().GetField("StartupThread").GetValue(StartupFormThread);
		}

		[Fact]
		public void Startfenster_ist_vor_der_Serveranmeldung_geschlossen()
		{
			TestApp App = new TestApp();
			Starte(App, false, Server(Datenbank), Anmeldung);

			Assert.Equal("Serveranmeldung: ", Protokoll[0]);
			// The server dialog is the first entry and no splash entry is logged.
			Assert.DoesNotContain(Protokoll, p => p.Contains("StartupWindow"));
			Assert.True(Startfenster(App).Join(5000));
		}

		[Fact]
		public void Erststart_speichert_die_Anmeldung_verschluesselt_der_Folgestart_fragt_nicht()
		{
			Starte(new TestApp(), false, Server(Datenbank), Anmeldung);
			string Datei = System.IO.File.ReadAllText(Konfigurationsdatei);
			// Neither the text geheim nor the database path may appear in plain text in the saved
			// file.
			Assert.DoesNotContain("geheim", Datei);
			Assert.DoesNotContain(Datenbank, Datei);

			Protokoll.Clear();
			TestApp App = new TestApp();
			// No server action is given this time, and the first entry is already the user login.
			Starte(App, false, Anmeldung);
			Assert.StartsWith("testhost.net48 Login", Protokoll[0]);
			Assert.Single(App.Angemeldet);
			Assert.True(Startfenster(App).Join(5000));

			System.IO.File.Delete(Konfigurationsdatei);
			App = new TestApp();
			// Without the file, cancelling the first dialog makes Starte return 0 with nobody
			// logged in.
			Assert.Equal(0, Starte(App, false, Abbrechen));
			Assert.Empty(App.Angemeldet);
		}

		[Fact]
		public void Server_nicht_erreichbar_fragt_erneut()
		{
			TestApp App = new TestApp();
			// The first path does not exist, so opening fails; an error message is logged second,
			// and OK dismisses it before the server dialog returns.
			Starte(App, false, Server(Datenbank + ".fehlt"), OK, Server(Datenbank), Anmeldung);

			Assert.StartsWith("Fehler beim Öffnen der Datenbankverbindung: ", Protokoll[1]);
			Assert.Equal("Serveranmeldung: ", Protokoll[2]);
			Assert.Single(App.Angemeldet);
		}

		[Fact]
		public void Datenbank_neuer_als_Programm()
		{
			// Raising Minor makes the database newer than the program, which is refused and leads
			// back to the server dialog.
			Sql("UPDATE Datenbankversion SET Minor = Minor + 1");
			TestApp App = new TestApp();
			Starte(App, false, Server(Datenbank), OK, Abbrechen);

			Assert.StartsWith("Datenbankfehler: Die Datenbank kann mit dieser Programmversion", Protokoll[1]);
			Assert.Equal("Serveranmeldung: ", Protokoll[2]);
			Assert.Empty(App.Angemeldet);
		}

		[Fact]
		public void Datenbank_aelter_Update_mit_Datensicherung()
		{
			// Lowering Major and backdating makes the database older; Ja accepts the update, Nein
			// answers the next question, and the WaitUpdate notice is then shown.
			Sql("UPDATE Datenbankversion SET Major = Major - 1, Datum = '2020-01-01'");
			TestApp App = new TestApp();
			Starte(App, false, Server(Datenbank), Ja, Nein, Anmeldung);

			Assert.Contains("Soll ein Update durchgeführt werden?", Protokoll[1]);
			Assert.Equal("Datenbankupdate: Datensicherung durchgeführt? +WaitUpdate", Protokoll[2]);
			// SQLite joins values with || and substr keeps the yyyy-MM-dd part, so the row must
			// hold the program version and today's date.
			Assert.Equal(Programm.Major + "." + Programm.Minor + "." + Programm.Build + " " + DateTime.Today.ToString("yyyy-MM-dd"), Sql("SELECT Major || '.' || Minor || '.' || Build || ' ' || substr(Datum, 1, 10) FROM Datenbankversion"));
			string[] Sicherungen = System.IO.Directory.GetFiles(".", System.IO.Path.GetFileNameWithoutExtension(Datenbank) + "_*.bak");
			Assert.Single(Sicherungen);
			System.IO.File.Delete(Sicherungen[0]);
			Assert.Single(App.Angemeldet);
		}

		[Fact]
		public void Datenbank_aelter_ohne_Update_verlangt_ProgrammUpdate()
		{
			Sql("UPDATE Datenbankversion SET Major = Major - 1");
			Starte(new TestApp(), false, Server(Datenbank), Nein, OK, Abbrechen);

			Assert.Contains("ProgrammUpdate ist erforderlich!", Protokoll[2]);
			Assert.Equal("Serveranmeldung: ", Protokoll[3]);
		}

		[Fact]
		public void Fehlgeschlagenes_Update_wird_gemeldet()
		{
			// The trigger aborts every UPDATE of Datenbankversion, so the version update fails;
			// entry 4 repeats entry 3's message after its 14-character "Serverfehler: " prefix.
			Sql("UPDATE Datenbankversion SET Major = Major - 1; CREATE TRIGGER Sperre BEFORE UPDATE ON Datenbankversion BEGIN SELECT RAISE(ABORT, 'gesperrt'); END");
			Starte(new TestApp(), false, Server(Datenbank), Ja, Ja, OK, OK, OK, Abbrechen);

			Assert.StartsWith("Serverfehler: ", Protokoll[3]);
			Assert.Equal("Fehler beim Datenbankupdate: " + Protokoll[3].Substring(14), Protokoll[4]);
			Assert.Contains("ProgrammUpdate ist erforderlich!", Protokoll[5]);
		}

		[Fact]
		public void Neuerer_Build_wird_still_gespeichert()
		{
			Sql("UPDATE Datenbankversion SET Build = Build - 1");
			Starte(new TestApp(), false, Server(Datenbank), Anmeldung);

			Assert.Equal(Programm.Build, Convert.ToInt32(Sql("SELECT Build FROM Datenbankversion")));
			// Three non-focus entries mean no extra dialog: a lower Build alone is updated without
			// asking.
			Assert.Equal(3, Protokoll.Count(p => !p.StartsWith("Fokus")));
		}

		[Fact]
		public void Benutzeranmeldung()
		{
			TestApp App = new TestApp();
			Starte(App, false, Server(Datenbank), Login("Max Muster", "falsch", Keys.Return, Keys.Return), OK, Login("Niemand", "", Keys.Return), OK, Login("Max Muster", "muster", Keys.Return));

			Assert.Equal("Benutzer Max Muster", Protokoll[2]);
			Assert.Equal("Fokus TextBoxPassword", Protokoll[3]);
			Assert.Equal("Fehler: Falsches Passwort.", Protokoll[4]);
			Assert.Equal("Fehler: Unbekanter Benutzername.", Protokoll[8]);
			Assert.Equal(new string[] { "Max Muster configuration/GalleLinUser/Max Muster" }, App.Angemeldet);
		}

		[Fact]
		public void Administrator_F7_und_Esc()
		{
			TestApp App = new TestApp();
			// Logging in as Administrator with F7 leads back to the server dialog, and Escape at
			// the second user login ends without a login.
			Starte(App, true, Server(Datenbank), Login("Administrator", "admin", Keys.F7), Server(Datenbank), Login("", "", Keys.Escape));

			Assert.Equal("Benutzer Administrator,Max Muster", Protokoll[2]);
			Assert.Equal("Serveranmeldung: ", Protokoll[4]);
			Assert.Equal(8, Protokoll.Count);
			Assert.Empty(App.Angemeldet);
		}

		[Fact]
		public void Update_Hinweis_je_Firma()
		{
			Sql("UPDATE Datenbankversion SET Datum = '2020-01-01'; UPDATE F01_Konstanten SET Wert = 'N'");
			Starte(new TestApp(), false, Server(Datenbank), Anmeldung);
			Assert.Equal(3, Protokoll.Count(p => !p.StartsWith("Fokus")));

			Sql("UPDATE F01_Konstanten SET Wert = 'J' WHERE Kennung = 'PRJSCHALTER' AND Nummer = 0");
			Protokoll.Clear();
			Starte(new TestApp(), false, Anmeldung, OK);
			Assert.StartsWith("Update - Hinweis: Ihre GalleLin Version ist älter als 1 Jahr.", Protokoll[4]);

			// fehlt der Schalter oder ist er leer, gilt er nicht als 'N'
			foreach(string Fehlt in new string[] { "UPDATE F01_Konstanten SET Wert = ''", "DELETE FROM F01_Konstanten" })
			{
				Sql(Fehlt + " WHERE Kennung = 'PRJSCHALTER' AND Nummer = 0");
				Protokoll.Clear();
				TestApp App = new TestApp();
				Starte(App, false, Anmeldung, OK);
				Assert.StartsWith("Update - Hinweis: ", Protokoll[4]);
				Assert.Single(App.Angemeldet);
			}
		}

		[Fact]
		public void Konstanten_je_Firma_und_leerer_Datenpfad()
		{
			// An empty-valued path constant is added. After two starts its value is set, the table
			// holds 13 rows, and every ID except 'x' is 38 characters long, the length of a braced
			// GUID (32 hex digits, 4 hyphens, 2 braces) such as the stub's NEWID() produces.
			Sql("INSERT INTO F01_Konstanten VALUES ('x', 'PFADNAMEN', 'Pfad', '', 99, 0)");
			Starte(new TestApp(), false, Server(Datenbank), Anmeldung);
			Starte(new TestApp(), false, Anmeldung);

			Assert.Equal(@"C:\GalleLin Daten", Sql("SELECT Wert FROM F01_Konstanten WHERE Kennung = 'PFADNAMEN'"));
			Assert.Equal(13L, Sql("SELECT count(*) FROM F01_Konstanten"));
			Assert.Equal(0L, Sql("SELECT count(*) FROM F01_Konstanten WHERE length(ID) <> 38 AND ID <> 'x'"));
		}

		[Fact]
		public void MainFunction_ungleich_0_bringt_die_Anmeldung_zurueck()
		{
			TestApp App = new TestApp();
			// MainFunction returns non-zero once, which brings back the user login, so two logins
			// are recorded and UserAppSettings ends on the user's node.
			App.Wiederholungen = 1;
			Starte(App, false, Server(Datenbank), Anmeldung, Login("Max Muster", "muster", Keys.Return, Keys.Return));

			Assert.Equal(2, App.Angemeldet.Count);
			Assert.Equal("configuration/GalleLinUser/Max Muster", DAL.Common.ConfigurationSettings.UserAppSettings.XmlRoot);
		}

		[Fact]
		public void Fehlerhafter_Befehl_zeigt_den_Serverfehler()
		{
			// Without this table a command fails, Starte throws, and the last entry is the server
			// error naming the table.
			Sql("DROP TABLE F01_Konstanten");
			TestApp App = new TestApp();
			Assert.ThrowsAny<Exception>(() => Starte(App, false, Server(Datenbank), Anmeldung, OK));

			Assert.Contains("F01_Konstanten", Protokoll.Last());
			Assert.StartsWith("Serverfehler: ", Protokoll.Last());
		}

		[Fact]
		public void Symbol_zeigt_die_Verbindung_und_geht_mit_Dispose()
		{
			TestApp App = new TestApp();
			NotifyIcon Symbol = ((DBAL.Forms.ServerConnectionInfoNotifyIcon)App.Feld("_ServerConnectionInfoNotifyIcon")).NotifyIcon;
			string Text = null;
			App.WährendMain = delegate
			{
				// Calls the protected OnMouseMove by reflection to fire the icon's MouseMove
				// handler while Main runs, then captures the icon's visibility and text.
				Symbol.GetType().GetMethod("OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Symbol, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0) });
				Text = Symbol.Visible + " " + Symbol.Text;
			};
			Starte(App, false, Server(Datenbank), Anmeldung);

			Assert.Equal("True Server: " + Datenbank + "\nLogin: sa", Text);
			// After the run, the icon is hidden and every connection the test saw is closed.
			Assert.False(Symbol.Visible);
			Assert.All(Verbindungen, v => Assert.Equal(System.Data.ConnectionState.Closed, v.State));
		}
	}
}
