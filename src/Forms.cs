/*
 * Two informational forms without buttons: a borderless splash showing the assembly name and
 * version, and a notice shown during the database update. Neither form closes itself, so whoever
 * shows them must close them.
 */
using System;
using System.Reflection;

namespace ApplicationBase
{
	/// <exdoc>Startfenster mit Name und Version des Programms.</exdoc> 
	public class StartupWindow : System.Windows.Forms.Form
	{
		/// <exdoc>Ctor.</exdoc> 
		public StartupWindow(AssemblyName an)
		{
			System.Windows.Forms.Label LabelName = new System.Windows.Forms.Label();
			LabelName.Dock = System.Windows.Forms.DockStyle.Fill;
			LabelName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			LabelName.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 16);
			LabelName.Text = an.Name + "\n" + "Version " + an.Version;
			this.Controls.Add(LabelName);
			this.Text = an.Name;
			this.ClientSize = new System.Drawing.Size(360, 160);
			// With no border there is no title bar, so the user cannot drag or close the splash.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ShowInTaskbar = false;
		}
	}

	/// <exdoc>Hinweis, dass das Datenbankupdate läuft.</exdoc> 
	public class WaitUpdate : System.Windows.Forms.Form
	{
		/// <exdoc>Ctor.</exdoc> 
		public WaitUpdate()
		{
			System.Windows.Forms.Label LabelHinweis = new System.Windows.Forms.Label();
			LabelHinweis.Dock = System.Windows.Forms.DockStyle.Fill;
			LabelHinweis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			LabelHinweis.Text = "Das Datenbankupdate wird durchgeführt. Bitte warten ...";
			this.Controls.Add(LabelHinweis);
			this.Text = "Datenbankupdate";
			this.ClientSize = new System.Drawing.Size(320, 80);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			// Without a control box, the user has no title-bar button to close the notice.
			this.ControlBox = false;
		}
	}
}
