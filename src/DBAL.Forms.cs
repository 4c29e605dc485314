/*
 * Windows Forms parts of the database layer: a login dialog over a ServerConnectionInfo, a
 * message-box error handler, and a tray icon naming the live connection. The dialog shows the
 * values of the Info it is given and swaps in a new Info only when OK is clicked. Any other way of
 * closing leaves DBLoginResult at Cancel and Info unchanged.
 */
using System;

namespace DBAL.Forms
{
	/// <exdoc>Ergebnis des ServerLoginDialogs.</exdoc> 
	public enum DBLoginResult
	{
		OK,
		Cancel
	}

	/// <exdoc>Abfrage von Server, Benutzername und Passwort.</exdoc> 
	public class ServerLoginDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox TextBoxServer;
		private System.Windows.Forms.TextBox TextBoxLogin;
		private System.Windows.Forms.TextBox TextBoxPassword;

		/// <summary>
		/// Cancel is the default, so Esc, the Abbrechen button and the window's close box all
		/// report Cancel.
		/// </summary>
		public DBLoginResult DBLoginResult = DBLoginResult.Cancel;
		public ServerConnectionInfo Info;

		/// <exdoc>Ctor; die Felder werden aus Info gefüllt.</exdoc> 
		public ServerLoginDialog(ServerConnectionInfo Info)
		{
			this.Info = Info;
			this.Text = "Serveranmeldung";
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ClientSize = new System.Drawing.Size(340, 140);

			// Rows sit 28 pixels apart, and each label is 3 pixels lower than its box.
			TextBoxServer = NeuesFeld("Server", Info.Server, 12);
			// Info.LoginInfo must not be null here.
			TextBoxLogin = NeuesFeld("Benutzername", Info.LoginInfo.LoginName, 40);
			TextBoxPassword = NeuesFeld("Passwort", Info.LoginInfo.Password, 68);
			TextBoxPassword.PasswordChar = '*';

			System.Windows.Forms.Button ButtonOK = new System.Windows.Forms.Button();
			ButtonOK.Text = "OK";
			ButtonOK.Location = new System.Drawing.Point(160, 104);
			ButtonOK.Click += new EventHandler(ButtonOK_Click);
			this.Controls.Add(ButtonOK);
			// Pressing Enter anywhere in the dialog clicks OK.
			this.AcceptButton = ButtonOK;

			System.Windows.Forms.Button ButtonCancel = new System.Windows.Forms.Button();
			ButtonCancel.Text = "Abbrechen";
			ButtonCancel.Location = new System.Drawing.Point(250, 104);
			// Under ShowDialog, this button closes the dialog without a handler, and CancelButton
			// maps Esc to it.
			ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Controls.Add(ButtonCancel);
			this.CancelButton = ButtonCancel;
		}

		private System.Windows.Forms.TextBox NeuesFeld(string Beschriftung, string Wert, int y)
		{
			System.Windows.Forms.Label Label = new System.Windows.Forms.Label();
			Label.Text = Beschriftung;
			Label.SetBounds(12, y + 3, 100, 20);
			System.Windows.Forms.TextBox TextBox = new System.Windows.Forms.TextBox();
			TextBox.Text = Wert;
			TextBox.SetBounds(120, y, 210, 20);
			this.Controls.Add(Label);
			this.Controls.Add(TextBox);
			return TextBox;
		}

		private void ButtonOK_Click(object sender, EventArgs e)
		{
			// These are new objects, so the Info passed to the constructor is not changed.
			Info = new ServerConnectionInfo(TextBoxServer.Text, new LoginInfo(TextBoxLogin.Text, TextBoxPassword.Text));
			DBLoginResult = DBLoginResult.OK;
			Close();
		}
	}

	/// <exdoc>Zeigt Fehler des Servers an.</exdoc> 
	public class ServerErrorDialog
	{
		/// <exdoc>Passt zu ServerErrorProcessingBase.ServerErrorHandler.</exdoc> 
		public static void ServerErrorHandler(Exception exp)
		{
			// Only the top-level message is shown, without inner exceptions.
			System.Windows.Forms.MessageBox.Show(exp.Message, "Serverfehler", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}
	}

	/// <exdoc>Symbol im Infobereich mit Server und Anmeldung der Verbindung.</exdoc> 
	public class ServerConnectionInfoNotifyIcon
	{
		public System.Windows.Forms.NotifyIcon NotifyIcon;
		private ServerConnection _Server;

		/// <exdoc>Ctor.</exdoc> 
		public ServerConnectionInfoNotifyIcon(ServerConnection Server)
		{
			_Server = Server;
			NotifyIcon = new System.Windows.Forms.NotifyIcon();
			NotifyIcon.Icon = System.Drawing.SystemIcons.Information;
			NotifyIcon.Text = "Serververbindung";
			NotifyIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(NotifyIcon_MouseMove);
			// The icon appears as soon as the object is built.
			NotifyIcon.Visible = true;
		}

		// Info wird erst nach dem Ctor gesetzt, daher beim Zeigen gelesen 
		private void NotifyIcon_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// While Info is still null, the text keeps its initial value.
			if(_Server.Info != null)
				NotifyIcon.Text = "Server: " + _Server.Info.Server + "\nLogin: " + _Server.Info.LoginInfo.LoginName;
		}
	}
}
