using System;

namespace Example
{
	/// <exdoc>Kürzestes Programm auf ApplicationBase; der SQL Server ist hier der Stand-in aus stubs/.</exdoc> 
	public class Program : ApplicationBase.ApplicationBase
	{
		[STAThread]
		static int Main()
		{
			DBAL.ServerConnection.CreateConnection = delegate(string ConnectionString) { return new Stubs.SqlServerStandIn(ConnectionString); };
			return new Program().StartUpLogin();
		}

		/// <exdoc>Meldet den angemeldeten Benutzer; Ja meldet erneut an.</exdoc> 
		public override int MainFunction(DAL.Masterdaten.MasterDaten md, DAL.Masterdaten.BenutzerItemView Benutzer)
		{
			System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Angemeldet als " + Benutzer.Benutzername + "." + "\n" + "Erneut anmelden?", "Example", System.Windows.Forms.MessageBoxButtons.YesNo);
			return result == System.Windows.Forms.DialogResult.Yes ? 1 : 0;
		}
	}
}
