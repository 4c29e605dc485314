/*
 * Runs each test in isolation, with parallel runs turned off. Every Testbasis instance deletes the
 * config file, builds a new SQLite file from schema.sql stamped with the running program's
 * version, and routes each new ServerConnection through a factory that records it. Starte queues
 * answer delegates and then runs the login. A 50 ms Windows Forms timer calls Tick, which picks
 * the visible form that is neither a startup nor a wait window. Tick logs that form's title,
 * message and background windows, then posts the next queued answer to it. Dispose stops the timer
 * and deletes both files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <exdoc>Programm wie example/, MainFunction zählt die Anmeldungen.</exdoc> 
	public class TestApp : ApplicationBase.ApplicationBase
	{
		/// <summary>
		/// Each MainFunction call adds the user name plus the user-settings XML root that is active
		/// at that moment.
		/// </summary>
		public List<string> Angemeldet = new List<string>();
		public int Wiederholungen = 0;
		public Action WährendMain = delegate { };

		public override int MainFunction(DAL.Masterdaten.MasterDaten md, DAL.Masterdaten.BenutzerItemView Benutzer)
		{
			Angemeldet.Add(Benutzer.Benutzername + " " + DAL.Common.ConfigurationSettings.UserAppSettings.XmlRoot);
			WährendMain();
			// Returns 1 while the number of calls is at most Wiederholungen, else 0: with 2, the
			// first two calls return 1 and the third returns 0.
			return Angemeldet.Count <= Wiederholungen ? 1 : 0;
		}

		public int Start(bool ShowAdministratorAccount)
		{
			return StartUpLogin(ShowAdministratorAccount);
		}

		public object Feld(string Name)
		{
			// Reads a non-public instance field of ApplicationBase by name through reflection.
			return typeof(ApplicationBase.ApplicationBase).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
		}
	}

	/// <exdoc>Je Test eine neue Datenbank aus src/schema.sql, keine Einstellungen, und die Dialoge werden aus einem Timer beantwortet.</exdoc> 
	public class Testbasis : IDisposable
	{
		/// <summary>
		/// Static so that the static Login answer can write to it; each new test clears it.
		/// </summary>
		public static List<string> Protokoll = new List<string>();
		public List<Stubs.SqlServerStandIn> Verbindungen = new List<Stubs.SqlServerStandIn>();
		/// <summary>
		/// A new GUID gives each test instance its own temporary database file.
		/// </summary>
		public string Datenbank = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "test" + Guid.NewGuid().ToString("N") + ".db");
		public Version Programm = Assembly.GetEntryAssembly().GetName().Version;
		Queue<Action<Form>> _Antworten = new Queue<Action<Form>>();
		Timer _Timer = new Timer();
		Form _Beantwortet;

		public Testbasis()
		{
			Protokoll.Clear();
			System.IO.File.Delete(Konfigurationsdatei);
			Mono.Data.Sqlite.SqliteConnection.CreateFile(Datenbank);
			Sql(System.IO.File.ReadAllText("schema.sql"));
			// Writes the program's major, minor and build into the schema, so the stored version
			// matches the running program.
			Sql("UPDATE Datenbankversion SET Major = " + Programm.Major + ", Minor = " + Programm.Minor + ", Build = " + Programm.Build);
			// Every connection that is created is kept in Verbindungen for the tests to inspect.
			DBAL.ServerConnection.CreateConnection = delegate(string cs) { Stubs.SqlServerStandIn c = new Stubs.SqlServerStandIn(cs); Verbindungen.Add(c); return c; };
			_Timer.Interval = 50;
			_Timer.Tick += new EventHandler(Tick);
			_Timer.Start();
		}

		public string Konfigurationsdatei
		{
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GALLELIN.config"); }
		}

		public object Sql(string cmdText)
		{
			using(Mono.Data.Sqlite.SqliteConnection c = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Datenbank))
			{
				c.Open();
				using(Mono.Data.Sqlite.SqliteCommand cmd = new Mono.Data.Sqlite.SqliteCommand(cmdText, c))
					return cmd.ExecuteScalar();
			}
		}

		/// <exdoc>Startet das Programm; jede Antwort gilt dem nächsten Dialog.</exdoc> 
		public int Starte(TestApp App, bool ShowAdministratorAccount, params Action<Form>[] Antworten)
		{
			// Cleared so the first form of this start is answered even if it is the same object
			// answered last time.
			_Beantwortet = null;
			foreach(Action<Form> a in Antworten)
				_Antworten.Enqueue(a);
			return App.Start(ShowAdministratorAccount);
		}

		private void Tick(object sender, EventArgs e)
		{
			Form f = null;
			string Hintergrund = "";
			// Startup and wait windows are only noted as background; of the other visible forms,
			// the last one listed becomes the one to answer.
			foreach(Form o in Application.OpenForms)
			{
				if(o.Visible && (o is ApplicationBase.StartupWindow || o is ApplicationBase.WaitUpdate))
					Hintergrund += " +" + o.GetType().Name;
				else if(o.Visible)
					f = o;
			}
			// A form that was already answered is skipped, so one form never gets two answers on
			// later ticks.
			if(f == null || f == _Beantwortet)
				return;
			_Beantwortet = f;
			FieldInfo Meldungsfeld = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			// The message is read from a private msgbox_text field when the form has one,
			// otherwise it is empty.
			object Meldung = Meldungsfeld == null ? "" : Meldungsfeld.GetValue(f);
			Protokoll.Add(f.Text + ": " + Meldung + Hintergrund);
			// When no answer is queued, the form is logged as "unerwartet" and closed.
			Action<Form> Antwort = _Antworten.Count > 0 ? _Antworten.Dequeue() : delegate(Form x) { Protokoll.Add("unerwartet"); x.Close(); };
			// BeginInvoke posts the answer, so it runs after Tick returns, on the form's thread.
			f.BeginInvoke(Antwort, f);
		}

		public static Action<Form> Antwort(DialogResult Ergebnis)
		{
			return delegate(Form f) { f.DialogResult = Ergebnis; };
		}

		public Action<Form> Server(string Server)
		{
			return delegate(Form f)
			{
				// Depends on the order of the TextBox controls: server, then user, then password.
				TextBox[] Felder = f.Controls.OfType<TextBox>().ToArray();
				Felder[0].Text = Server;
				Felder[1].Text = "sa";
				Felder[2].Text = "geheim";
				f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
			};
		}

		/// <exdoc>Wählt den Benutzer, gibt das Passwort ein und drückt die Tasten im LoginDialog.</exdoc> 
		public static Action<Form> Login(string Benutzer, string Passwort, params Keys[] Tasten)
		{
			return delegate(Form f)
			{
				ComboBox Liste = f.Controls.OfType<ComboBox>().First();
				// Logs the user names the list offers before one is chosen.
				Protokoll.Add("Benutzer " + string.Join(",", Liste.Items.Cast<string>()));
				Liste.Text = Benutzer;
				f.Controls.OfType<TextBox>().First().Text = Passwort;
				foreach(Keys Taste in Tasten)
				{
					// ProcessDialogKey is protected, so it is called through reflection to press
					// each key; after each key, the name of the focused control is logged.
					typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { Taste });
					Protokoll.Add("Fokus " + (f.ActiveControl == null ? "" : f.ActiveControl.Name));
				}
			};
		}

		public virtual void Dispose()
		{
			_Timer.Dispose();
			System.IO.File.Delete(Konfigurationsdatei);
			System.IO.File.Delete(Datenbank);
		}
	}
}
