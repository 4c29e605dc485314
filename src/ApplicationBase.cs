/*
 * Shows a startup window on its own thread, then runs a login sequence. The sequence reads saved
 * server credentials from an encrypted config file, opens the database connection, compares the
 * database version with the entry assembly's version, and optionally updates the schema. It then
 * shows a user login dialog and hands control to an overridable MainFunction, looping back to the
 * server dialog on failure. StartupFormThread owns the startup window, and ApplicationBase shares
 * one ServerConnection among all these steps. LoginDialog checks the chosen user's password
 * against the user list passed to it. The startup window must be closed through CloseStartUpForm
 * before another window opens, and Dispose runs when the login loop ends.
 */
using System;
using System.Reflection; 

namespace ApplicationBase
{
	/// <summary>
	/// The constructor starts the thread at once, and the window stays up until another thread
	/// calls CloseStartUpForm.
	/// </summary>
	internal class StartupFormThread  
	{
		public System.Windows.Forms.Form _StartupForm;
		public System.Threading.Thread   StartupThread; 

		/// <summary>
		/// ShowDialog runs the window's own message loop on this thread, so the thread stays alive
		/// until the form closes.
		/// </summary>
		private void StartupThreadProc() 
		{
			_StartupForm.ShowDialog(); 
		}

		/// <exdoc>Ctor.</exdoc> 
		public StartupFormThread(AssemblyName an)
		{ 
			// The form's handle is created only when ShowDialog runs on the new thread, so that
			// thread owns the window's messages.
			_StartupForm = new StartupWindow(an); 
			StartupThread = new System.Threading.Thread(new System.Threading.ThreadStart(StartupThreadProc)); 
			StartupThread.Start();

		}


		public void CloseStartUpForm()
		{
			try
			{
				// The loop also stops once the thread has ended, so it cannot spin forever when
				// the window was already closed.
				while(StartupThread.IsAlive && !_StartupForm.IsHandleCreated) // Invoke braucht das Handle des Fensters 
					System.Threading.Thread.Sleep(10);
				// Invoke runs Close on the window's own thread. Any exception from the wait or the
				// Invoke is swallowed so that Join below still runs.
				_StartupForm.Invoke(new CloseHandler(_StartupForm.Close)); 
			}
			catch(Exception)
			 {
			}
			// CloseStartUpForm is called several times during StartUpLogin; once the thread has
			// finished, later Joins return at once.
			StartupThread.Join(); // erst wenn der Thread beendet ist, darf ein neues Fenster geöffnet werden 
		}
		/// <summary>
		/// Matches the parameterless Form.Close so that Close can be passed to Invoke.
		/// </summary>
		private delegate void CloseHandler ();

	}

	/// <summary>
	/// StartUpLogin drives the program. Derived classes supply MainFunction and may override
	/// ForceDatabaseUpToDate; constructing an instance already shows the startup window.
	/// </summary>
	public class ApplicationBase
	{
		/// <summary>
		/// One connection is shared by the login steps, the update steps and the notify icon; the
		/// server dialog replaces its Info.
		/// </summary>
		protected DBAL.ServerConnection _Server;
		StartupFormThread _StartupFormThread = null; 
		DBAL.Forms.ServerConnectionInfoNotifyIcon _ServerConnectionInfoNotifyIcon;

		/// <exdoc>Ctor.</exdoc> 
		protected ApplicationBase() 
		{ 
			// The startup window is started first so that it is visible while the connection
			// objects are built.
			_StartupFormThread = new StartupFormThread(Assembly.GetEntryAssembly().GetName()); 
			_Server = new DBAL.ServerConnection (); 
			_ServerConnectionInfoNotifyIcon = new DBAL.Forms.ServerConnectionInfoNotifyIcon(_Server); 

			// Registers a process-wide handler for server errors; StartUpLogin switches it off
			// around Open through SuspressErrorHandler.
			DBAL.ServerErrorProcessingBase.ServerError  = new DBAL.ServerErrorProcessingBase.ServerErrorHandler(DBAL.Forms.ServerErrorDialog.ServerErrorHandler); 
		}

		/// <exdoc>Freigabe aller ressourcen.</exdoc> 
		public void Dispose()
		{
			// Each cleanup step has its own try, so a failure while hiding the tray icon still
			// lets the connection close. The icon is hidden before it is disposed.
			try
			{
				if(_ServerConnectionInfoNotifyIcon != null)
				{
					_ServerConnectionInfoNotifyIcon.NotifyIcon.Visible = false;
					_ServerConnectionInfoNotifyIcon.NotifyIcon.Dispose();  
				}
			}
			catch(Exception)
			{
			}

			try
			{
				_Server.Close(); 
			}
			catch(Exception)
			{
			}
		}


		/// <summary>
		/// Closes the startup window first, because a new window may open only after its thread has
		/// ended. Returns Cancel, or otherwise the dialog's result after the new settings have been
		/// stored.
		/// </summary>
		DBAL.Forms.DBLoginResult ShowServerLoginDialog() 
		{ 
			if(_StartupFormThread != null)
				_StartupFormThread.CloseStartUpForm(); 

			DBAL.Forms.ServerLoginDialog dlg = new DBAL.Forms.ServerLoginDialog(_Server.Info); 

			dlg.ShowDialog(); 
			dlg.Dispose(); 

			if(dlg.DBLoginResult == DBAL.Forms.DBLoginResult.Cancel) 
				return DBAL.Forms.DBLoginResult.Cancel; 
			else 
			{ 
				// These are the three entries StartUpLogin reads, so the next start can skip this
				// dialog.
				DAL.Common.ConfigurationSettings.AppSettings["Servername"] = dlg.Info.Server; 
				DAL.Common.ConfigurationSettings.AppSettings["Benutzername"] = dlg.Info.LoginInfo.LoginName; 
				DAL.Common.ConfigurationSettings.AppSettings["Passwort"] = dlg.Info.LoginInfo.Password;  
				// Every later Open uses these connection details.
				_Server.Info = dlg.Info;
				return dlg.DBLoginResult;
			}
		}

		/// <summary>
		/// Asks for confirmation and shows a wait window. It then runs PerformUpdate(false) if the
		/// user confirms that a backup was made, and PerformUpdate() otherwise. An error is shown
		/// in a message box and ends the method without clearing md.
		/// </summary>
		private void InternalPerformDatabaseUpdate(DAL.Masterdaten.MasterDaten md)
		{
			System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Die Version der Datenbank stimmt nicht mit der Programmversion überein!" + "\n" + "Soll ein Update durchgeführt werden?",  "Datenbankupdate", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning); 
			if(result != System.Windows.Forms.DialogResult.Yes) 
				return; 

			System.Windows.Forms.Form _WaitUpdate = new WaitUpdate(); 
			_WaitUpdate.Show(); 
			// Refresh paints the wait window now, because the update blocks this thread and no
			// messages are pumped meanwhile.
			_WaitUpdate.Refresh(); 

			bool success = false; 

			try 
			{ 
				DAL.DatabaseUpdate.DatabaseUpdate DatabaseUpdate = new DAL.DatabaseUpdate.DatabaseUpdate(_Server.CurrentDatabase, md, Assembly.GetEntryAssembly().GetName()); 
				if(System.Windows.Forms.MessageBox.Show("Datensicherung durchgeführt?", "Datenbankupdate", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
					DatabaseUpdate.PerformUpdate(false); 
				else 
					DatabaseUpdate.PerformUpdate();
				success = true; 
			}
			catch(Exception exp)
			{ 
				System.Windows.Forms.MessageBox.Show(exp.Message, "Fehler beim Datenbankupdate",System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning); 
				success = false; 
			} 

			_WaitUpdate.Close();
			 
			// Reached with success true only if PerformUpdate returned normally.
			if(success == false) 
				return; 
			
			md.Clear(); //MD wurde manipuliert, da wahrscheinlich neue Version   
		}

		/// <exdoc>Startup Login.</exdoc> 
		protected int StartUpLogin()
		{ 
			// This overload keeps the Administrator entry out of the login list.
			return StartUpLogin(false);
		}
		/// <exdoc>Startup Login.</exdoc> 
		protected int StartUpLogin(bool ShowAdministratorAccount)  
		{ 	
			// File name, key and XML root must be set before the first AppSettings read below.
			DAL.Common.ConfigurationSettings.ConfigFileName = "GALLELIN.config"; 
			DAL.Common.ConfigurationSettings.CryptoKey = "<CONFIG_CRYPTO_KEY>"; 
			DAL.Common.ConfigurationSettings.AppSettings.XmlRoot = "configuration/appSettings"; 

			string serverStr = DAL.Common.ConfigurationSettings.AppSettings["Servername"];
			string loginStr = DAL.Common.ConfigurationSettings.AppSettings["Benutzername"];
			string password = DAL.Common.ConfigurationSettings.AppSettings["Passwort"];
			
			// Missing entries come back as null; a null in any of the three sends the first pass
			// to the server dialog.
			_Server.Info = new DBAL.ServerConnectionInfo(serverStr, new DBAL.LoginInfo(loginStr, password )); 

			// Set to true to run the outer loop again, starting with the server dialog.
			bool restart = false; 

			try 
			{ 
				// A continue inside this do-while jumps to the while(restart) test, passing
				// through the finally that closes the connection. Example: a failed Open sets
				// restart, closes the connection and repeats with the dialog.
				do
				{ 
					if(serverStr == null || loginStr == null ||  password == null || restart) 
					{ 
						if(ShowServerLoginDialog() == DBAL.Forms.DBLoginResult.Cancel)    
							return 0; 
					} 
					
					// The stored login and password are used at most once; every later pass
					// reaches the dialog through restart.
					loginStr = null; 
					password = null; 

					try 
					{ 
						// The flag is cleared only after Open succeeds. After a failure it stays
						// set into the next pass.
						DBAL.ServerErrorProcessingBase.SuspressErrorHandler = true;

						try 
						{ 
							_Server.Open();
						}
						catch(Exception exp)
						{
							if(_StartupFormThread != null)
								_StartupFormThread.CloseStartUpForm();

							System.Windows.Forms.MessageBox.Show(null, exp.Message, "Fehler beim Öffnen der Datenbankverbindung", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning); 
						
							restart = true;
							continue; 
						}

						DBAL.ServerErrorProcessingBase.SuspressErrorHandler = false;

						restart = false; 

						DAL.Masterdaten.MasterDaten md = new DAL.Masterdaten.MasterDaten(_Server.CurrentDatabase); 
						
						_StartupFormThread.CloseStartUpForm();

						AssemblyName AN = Assembly.GetEntryAssembly().GetName(); 

						// Rejects a database that is newer than the program. Example: database 3.1
						// with program 3.0 is rejected. Database 2.9 with program 3.0 passes on to
						// the update check. Build numbers play no part here.
						if(md.Version.Major > AN.Version.Major || (md.Version.Major == AN.Version.Major && md.Version.Minor > AN.Version.Minor))
						{ 
							string msg = "Die Datenbank kann mit dieser Programmversion von GalleLin nicht bearbeitet werden. Es wird mindestens die Version " + md.Version.Major + "." + md.Version.Minor +  "von GalleLin benötigt."; 
							System.Windows.Forms.MessageBox.Show(msg, "Datenbankfehler", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); 

							restart = true; 
							continue; 
						} 


						// Only Major and Minor must match; a Build difference is handled further
						// below.
						bool VersionOK  = (AN.Version.Major == md.Version.Major) && (AN.Version.Minor == md.Version.Minor);   
					
						// A derived class returning false from ForceDatabaseUpToDate skips both
						// the update offer and the rejection below.
						if(!VersionOK && ForceDatabaseUpToDate())
							InternalPerformDatabaseUpdate(md); 

						// Computed again because the update may have changed md. If the user
						// declined or the update failed, the same mismatch leads to the rejection
						// below.
						VersionOK  = (AN.Version.Major == md.Version.Major) && (AN.Version.Minor == md.Version.Minor);   

						if(!VersionOK && ForceDatabaseUpToDate())
						{ 
							System.Windows.Forms.MessageBox.Show("Die Datenbank kann mit dieser Programmversion von GalleLin nicht bearbeitet werden. Es wird mindestens die Version " + AN.Version.Major + "." + AN.Version.Minor + "der Datenbank benötigt." + "\n" + "ProgrammUpdate ist erforderlich!", "Hinweis auf ProgrammUpdate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning); 

							restart = true; 
							continue; 
						} 
						
						// Example: program 3.0.12 with database 3.0.10 runs
						// PerformVersionUpdate(null). Any failure is ignored and login goes on.
						if(AN.Version.Build > md.Version.Build)
						{ 
							try 
							{ 
								DAL.DatabaseUpdate.DatabaseUpdate DatabaseUpdate = new DAL.DatabaseUpdate.DatabaseUpdate(_Server.CurrentDatabase, md, Assembly.GetEntryAssembly().GetName()); 
								DatabaseUpdate.PerformVersionUpdate(null);   
							} 
							catch 
							{ 
							} 
						} 
							
							// The inner loop shows the login dialog again as long as MainFunction
							// returns non-zero. Retry leaves with restart set, so the outer loop
							// returns to the server dialog. Any other non-OK result leaves both
							// loops, because restart is false at this point.
							bool doLogin = false; 

							do
							{ 
								// Login 
								LoginDialog dlg = new LoginDialog(md.Benutzer, ShowAdministratorAccount); 

								System.Windows.Forms.DialogResult LoginResult = dlg.ShowDialog(); 
								dlg.Dispose(); 

								// Retry comes from F7 in LoginDialog.
								if(LoginResult == System.Windows.Forms.DialogResult.Retry)
								{
									restart = true; 
									break; 
								}

								// hat der Benutzer auf Login geklickt, fährt die Maschine hoch 
								if(dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
								{ 
									// Both per-company steps run after every successful login,
									// before MainFunction.
									ProgrammUpdateDurchfuehrenJN(md, _Server.CurrentDatabase);
	
									ManuellesDatenbankUpdate(md, _Server.CurrentDatabase); 

									// Each user gets an XML root made of a fixed path plus the
									// user name, so the user settings are kept apart per user.
									DAL.Common.ConfigurationSettings.UserAppSettings.XmlRoot = "configuration/GalleLinUser/" + dlg.BenutzerItemView.Benutzername;

									// A non-zero result from MainFunction shows the login dialog
									// again; zero ends the loop.
									doLogin = (MainFunction(md, dlg.BenutzerItemView) != 0);
								} 
								else 
									break; 
							} 
							while(doLogin); 
					} 
					finally 
					{ 
						try // das Close ist nocheinmal extra gekapselt, da wenn es mit einem Fehler beendet wird 
							// ansonsten immer noch die original Exception nach außen gegeben wird  
						{ 
							_Server.Close(); 
						}
						catch(Exception) 
						{ 
						} 
					} 
				} 
				while(restart); 
			} 
			finally 
			{ 
				// Runs on every exit, including cancel at the server dialog and exceptions from
				// any step.
				Dispose(); 
			} 

			// Every path returns 0 or throws.
			return 0;
		}
									
		/// <summary>
		/// Overriding this to return false lets the program work with a database whose Major or
		/// Minor differs.
		/// </summary>
		virtual protected bool ForceDatabaseUpToDate() 
		{ 
			return true;
		}
		 
		/// <exdoc>Main Funktion.</exdoc> 
		virtual public int MainFunction() 
		{ 
			return 0;
		}
			

		/// <exdoc>Main Funktion.</exdoc> 
		virtual public int MainFunction(DAL.Masterdaten.MasterDaten md, DAL.Masterdaten.BenutzerItemView Benutzer)   
		{ 
			// Returning 0 ends the login loop after the first login.
			return 0;
		}
		/// <exdoc>Hinweis für ProgrammUpdate</exdoc> 
		public void ProgrammUpdateDurchfuehrenJN(DAL.Masterdaten.MasterDaten md, DBAL.Database Database)
		{
			// For each company in md.Firmen, reads the PRJSCHALTER row with Nummer 0 from that
			// company's constants table. Convert.ToString turns a null result into "", so a
			// missing row counts like any value not starting with 'N'. In that case up to two
			// notices are shown, once per company.
			DAL.Masterdaten.FirmaItemView[] Firmen = md.Firmen; 
			foreach(DAL.Masterdaten.FirmaItemView f in Firmen)
			{
				DAL.Common.Tabellennamen Tabellennamen = new DAL.Common.Tabellennamen(f.TabellenPräfix, f.Adresstabelle, f.Artikeltabelle, f.Konstantentabelle, f.Textbausteintabelle);
				string SQLCommandString = "SELECT Wert FROM $KONSTANTEN$ WHERE Kennung = 'PRJSCHALTER' AND Nummer = 0"; 
					   
				// Each $…$ placeholder is replaced through this company's Tabellennamen before the
				// statement runs.
				SQLCommandString = Tabellennamen.ReplaceTablenames(SQLCommandString);  

				string IstWert =  Convert.ToString(Database.ServerConnection.ExecuteScalar(SQLCommandString));  
				if (IstWert == "" || IstWert[0] != 'N')
				{
					// Shown only when all three version parts are below 2, 2 and 17 at the same
					// time.
					if(md.Version.Major < 2 && md.Version.Minor < 2 && md.Version.Build < 17)
						System.Windows.Forms.MessageBox.Show("Ihre GalleLin Version ist SEHR alt.\nAuf www.produkt-updates.example finden sie die aktuellste GALLELIN Version.", "Update - Hinweis", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					// Example: a version date 400 days before today gives a difference greater
					// than 365 days, so the notice is shown.
					if(DateTime.Today - md.Version.Datum > new System.TimeSpan(365,0,0,0))
						System.Windows.Forms.MessageBox.Show("Ihre GalleLin Version ist älter als 1 Jahr.\nAuf www.produkt-updates.example finden sie die aktuellste GALLELIN Version.", "Update - Hinweis", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information); 
				}
			} 
		}  

		/// <exdoc>Manuelles DatenbankUpdate von Spalten, die verändert werden müssen</exdoc> 
		void ManuellesDatenbankUpdate(DAL.Masterdaten.MasterDaten md, DBAL.Database Database)
		{
			// For each company, runs a fixed sequence of statements. The renames are guarded by
			// existence checks, and the constants rows are inserted only when no matching row
			// exists, so repeated runs at every login add no duplicates.
			DAL.Masterdaten.FirmaItemView[] Firmen = md.Firmen; 

			foreach(DAL.Masterdaten.FirmaItemView f in Firmen)
			{
				DAL.Common.Tabellennamen Tabellennamen = new DAL.Common.Tabellennamen(f.TabellenPräfix, f.Adresstabelle, f.Artikeltabelle, f.Konstantentabelle, f.Textbausteintabelle);
				string cmdText = "";

				// Each schema statement is assigned only while today is before a fixed cut-off
				// date.
				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "ALTER TABLE $AKTIVITAETEN$ ALTER COLUMN Bemerkung nvarchar(3000) not null";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "ALTER TABLE $KONSTANTEN$ ALTER COLUMN Bezeichnung nvarchar(100) not null";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Kalkulatinszeit' from syscolumns as c, sysobjects as o where o.name = '$ARTIKELZUSATZDATEN$' and c.name = 'Kalkulatinszeit')) begin EXEC SP_RENAME '$ARTIKELZUSATZDATEN$.Kalkulatinszeit', 'Kalkulationszeit' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Gruppe' from syscolumns as c, sysobjects as o where o.name = '$ADRESSEN$' and c.name = 'Art')) begin EXEC SP_RENAME '$ADRESSEN$.Art', 'Adressart' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Gruppe' from syscolumns as c, sysobjects as o where o.name = '$ADRESSEN$' and c.name = 'Gruppe')) begin EXEC SP_RENAME '$ADRESSEN$.Gruppe', 'Adressgruppe' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 


				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Einkaufspreisteile' from syscolumns as c, sysobjects as o where o.name = '$EINKAUFSPREISE$' and c.name = 'Einkaufspreisteile')) begin EXEC SP_RENAME '$EINKAUFSPREISE$.Einkaufspreisteile', 'Lieferant_Einkaufspreis' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Einstandspreisteile' from syscolumns as c, sysobjects as o where o.name = '$EINKAUFSPREISE$' and c.name = 'Einstandspreisteile')) begin EXEC SP_RENAME '$EINKAUFSPREISE$.Einstandspreisteile', 'Lieferant_Einstandspreis' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select 'Garantierpreis' from syscolumns as c, sysobjects as o where o.name = '$ARTIKEL$' and c.name = 'Garantierpreis')) begin EXEC SP_RENAME '$ARTIKEL$.Garantierpreis', 'Garantiepreis' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 



				cmdText = "";
				if(DateTime.Today < new DateTime(2025,7,31))
					cmdText = "if (exists (select * from sysobjects as o where o.name = '$ARTIKELBATCHNUMMERNEU$')) begin EXEC SP_RENAME '$ARTIKELBATCHNUMMERNEU$', '$ARTIKELBATCHNUMMER$' end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				if(DateTime.Today < new DateTime(2025,12,31))
					cmdText = "if (exists (select * from sysobjects as o where o.name = '$ADRESSEN$_WerbeCodes')) begin DROP TABLE $ADRESSEN$_WerbeCodes end ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText);
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 


				// Definition der Konstante für die Auftragsart 
				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'AUFTRAGART' AND Nummer = 0) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'AUFTRAGART', 'Auftragsart 00', ' ', 0, 0) " +
					"END ";
				// The insert runs only when no AUFTRAGART row with Nummer 0 exists.
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 



				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PFADNAMEN' AND Nummer = 99) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PFADNAMEN', 'Pfadname für GalleLin Datenverzeichnis', 'C:\\GalleLin Daten', 99, 0) " +
					"END ";
				// Ensures the PFADNAMEN row with Nummer 99 exists before its value is checked
				// below.
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 
				
				string defGalleLinDatenPath = @"C:\GalleLin Daten";
				
				string PathExistCheckCommandString = "SELECT Wert FROM $KONSTANTEN$ WHERE Kennung = 'PFADNAMEN' AND Nummer = 99"; 
					   
				PathExistCheckCommandString = Tabellennamen.ReplaceTablenames(PathExistCheckCommandString);  

				string GalleLinDatenPath =  (string)Database.ServerConnection.ExecuteScalar(PathExistCheckCommandString);  

				// An existing row whose Wert is empty gets the default path.
				if(GalleLinDatenPath == "")
				{ 
					string UpdateCommandString = "UPDATE $KONSTANTEN$ SET Wert='#GalleLinDatenPath#' WHERE Kennung = 'PFADNAMEN' AND NUMMER =99"; 
					// The path placeholder is replaced before the table names, so both kinds of
					// placeholder are resolved in the final statement.
					UpdateCommandString = UpdateCommandString.Replace("#GalleLinDatenPath#", defGalleLinDatenPath); 
					UpdateCommandString = Tabellennamen.ReplaceTablenames(UpdateCommandString); 
					Database.ServerConnection.ExecuteSQLQuery(UpdateCommandString); 
				} 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PRJSCHALTER' AND Nummer = 101) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PRJSCHALTER', 'Liefermenge anzeigen J/N', 'J', 101, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PRJSCHALTER' AND Nummer = 102) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES('{00000000-0000-0000-0000-000000000502}', 'PRJSCHALTER', 'Auftragsbezeichnung anzeigen J/N', 'N', 102, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				// The PROGSCHALTER rows store a date string as the default value.
				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 10) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Aktivitäten löschen, wenn Termin älter als ... ist', '01.01.2000', 10, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 15) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Belege (AB, AN, BE, LI, RE) löschen, wenn Belegdatum älter als ... ist', '01.01.2000', 15, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 50) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Einkaufskonditionen löschen, wenn Gültig bis älter', '01.01.2020', 50, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 110) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Kundeninfos löschen, die älter als ... sind', '01.01.2000', 110, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 120) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Lagerbewegungen löschen, die älter als ... sind', '01.01.2000', 120, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 160) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Provisionsabrechnungen löschen, wenn Rechnungsdatum älter als ... ist.', '01.01.2000', 160, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 220) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Verkaufskonditionen löschen, wenn Gültig bis älter', '01.01.2020', 220, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 

				cmdText = "IF (select count(*) from $KONSTANTEN$ where Kennung = 'PROGSCHALTER' AND Nummer = 222) = 0" + 
					"BEGIN " +
					"INSERT INTO [$KONSTANTEN$]([ID], [Kennung], [Bezeichnung], [Wert], [Nummer], [Steuerkonstante]) VALUES(NEWID(), 'PROGSCHALTER', 'Vertreterprovisionen löschen, wenn Gültig bis älter', '01.01.2000', 222, 0) " +
					"END ";
				cmdText = Tabellennamen.ReplaceTablenames(cmdText); 
				Database.ServerConnection.ExecuteSQLQuery(cmdText); 
			}
		}  
	}

	/// <exdoc> Login-Fenster der Applikationen</exdoc> 
	public class LoginDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.LinkLabel LinkLabelLogin;
		private System.Windows.Forms.ComboBox ComboBoxBenutzer;
		private System.Windows.Forms.TextBox TextBoxPassword;
		private System.Windows.Forms.Label LabelPassword;

		// Variable für benutzerabhängige Menüs
		private DAL.Masterdaten.BenutzerItemView[] _BenutzerList = null; 
		/// <summary>
		/// Set only when the password matches; stays null when the dialog ends in any other way.
		/// </summary>
		public DAL.Masterdaten.BenutzerItemView BenutzerItemView = null;

		/// <exdoc> Default-Ctor.</exdoc> 
		public LoginDialog() 
		{ 
			InitializeComponent(); 
			System.Reflection.AssemblyName AN = System.Reflection.Assembly.GetEntryAssembly().GetName(); 
			this.Text = AN.Name + " Login"; 
			// The default is Cancel, so Escape or closing the window reports Cancel unless a login
			// succeeded.
			DialogResult = System.Windows.Forms.DialogResult.Cancel; 
		} 

		/// <summary>
		/// Activates the dialog and focuses the user list, so the user can type at once.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{ 
			base.OnLoad (e); 
			Activate(); 
			this.Focus(); 
			ComboBoxBenutzer.Select(); 
		} 

		/// <summary>
		/// The Administrator entry is listed only when ShowAdministratorAccount is true. The first
		/// entry is preselected when any names were added.
		/// </summary>
		public LoginDialog(DAL.Masterdaten.BenutzerItemView[] _BenutzerList, bool ShowAdministratorAccount) : this()
		{ 
			this._BenutzerList = _BenutzerList; 
			
			foreach(DAL.Masterdaten.BenutzerItemView Benutzer in _BenutzerList)
			{ 
				if(Benutzer.Benutzername != "Administrator" || ShowAdministratorAccount == true)
					ComboBoxBenutzer.Items.Add(Benutzer.Benutzername); 
			}
			
			if(ComboBoxBenutzer.Items.Count > 0)
				ComboBoxBenutzer.SelectedIndex = 0; 
		}

		/// <summary>
		/// Return in the user list moves to the next control; anywhere else it tries the login.
		/// Escape closes with the default Cancel, and F7 closes with Retry. Returning true marks
		/// the key as handled.
		/// </summary>
		protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
		{
			bool res = true;
			switch(keyData)
			{ 
				case System.Windows.Forms.Keys.Escape:
					Close();
					break;
				case System.Windows.Forms.Keys.Return:
					if(this.ActiveControl == ComboBoxBenutzer)
						this.SelectNextControl(ComboBoxBenutzer, true, true, true, false);
					else
						LinkLabelLogin_LinkClicked(this, null);
					break;
				case System.Windows.Forms.Keys.F7: // zurück 
					// StartUpLogin reacts to Retry by returning to the server dialog.
					DialogResult = System.Windows.Forms.DialogResult.Retry;
					Close();
					break;
				default:
					res = base.ProcessDialogKey (keyData);
					break;
			}
			return res;
		}

		private void InitializeComponent()
		{
			this.LinkLabelLogin = new System.Windows.Forms.LinkLabel();
			this.ComboBoxBenutzer = new System.Windows.Forms.ComboBox();
			this.TextBoxPassword = new System.Windows.Forms.TextBox();
			this.LabelPassword = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// LinkLabelLogin
			// 
			this.LinkLabelLogin.Location = new System.Drawing.Point(290, 102);
			this.LinkLabelLogin.Name = "LinkLabelLogin";
			this.LinkLabelLogin.Size = new System.Drawing.Size(42, 23);
			this.LinkLabelLogin.TabIndex = 3;
			this.LinkLabelLogin.TabStop = true;
			this.LinkLabelLogin.Text = "Login";
			this.LinkLabelLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelLogin_LinkClicked);
			// 
			// ComboBoxBenutzer
			// 
			this.ComboBoxBenutzer.DropDownHeight = 300;
			this.ComboBoxBenutzer.IntegralHeight = false;
			this.ComboBoxBenutzer.Location = new System.Drawing.Point(17, 26);
			this.ComboBoxBenutzer.Name = "ComboBoxBenutzer";
			this.ComboBoxBenutzer.Size = new System.Drawing.Size(315, 21);
			this.ComboBoxBenutzer.TabIndex = 1;
			// 
			// TextBoxPassword
			// 
			this.TextBoxPassword.Location = new System.Drawing.Point(128, 60);
			this.TextBoxPassword.Name = "TextBoxPassword";
			this.TextBoxPassword.PasswordChar = '*';
			this.TextBoxPassword.Size = new System.Drawing.Size(204, 20);
			this.TextBoxPassword.TabIndex = 2;
			// 
			// LabelPassword
			// 
			this.LabelPassword.Location = new System.Drawing.Point(17, 60);
			this.LabelPassword.Name = "LabelPassword";
			this.LabelPassword.Size = new System.Drawing.Size(106, 24);
			this.LabelPassword.TabIndex = 3;
			this.LabelPassword.Text = "Passwort";
			// 
			// LoginDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.ClientSize = new System.Drawing.Size(419, 154);
			this.Controls.Add(this.LabelPassword);
			this.Controls.Add(this.TextBoxPassword);
			this.Controls.Add(this.ComboBoxBenutzer);
			this.Controls.Add(this.LinkLabelLogin);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "LoginDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LoginDialog";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// The first user whose name equals the combo box text decides the outcome. A matching
		/// password stores that user and closes with OK. A wrong password shows a message and keeps
		/// the dialog open. When no name matches, the unknown-user message is shown.
		/// </summary>
		private void LinkLabelLogin_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			foreach(DAL.Masterdaten.BenutzerItemView Benutzer in _BenutzerList)
			{
				if(Benutzer.Benutzername == ComboBoxBenutzer.Text)
				{ 
					if(TextBoxPassword.Text == Benutzer.Passwort)
					{ 
						BenutzerItemView = Benutzer; 
						DialogResult = System.Windows.Forms.DialogResult.OK; 
						Close();
					} 
					else 
					{ 
						System.Windows.Forms.MessageBox.Show(null, "Falsches Passwort.", "Fehler", System.Windows.Forms.MessageBoxButtons.OK); 
					} 
					return;
				}
			}

			System.Windows.Forms.MessageBox.Show(null, "Unbekanter Benutzername.", "Fehler", System.Windows.Forms.MessageBoxButtons.OK);
		} 
	} 
}
