/*
 * Keeps program settings as AES-encrypted key/value entries in an XML file beside the program, and
 * expands $NAME$ placeholders in SQL text to per-company table names. Each Einstellungen read
 * loads the file anew, and each write loads, changes and saves it at once, so nothing is cached.
 * ConfigFileName and CryptoKey must be set before the first access.
 */
using System;

namespace DAL.Common
{
	/// <exdoc>Einstellungen des Programms in einer XML-Datei neben dem Programm.</exdoc> 
	public class ConfigurationSettings
	{
		/// <summary>
		/// Under Path.Combine, an absolute name here replaces the base directory.
		/// </summary>
		public static string ConfigFileName;
		/// <summary>
		/// SHA-256 turns a key of any length into a 32-byte AES-256 key; values saved under a
		/// different key do not decrypt.
		/// </summary>
		public static string CryptoKey;
		/// <summary>
		/// Neither instance has an XmlRoot yet; the indexer needs it set, because SucheEintrag
		/// splits it.
		/// </summary>
		public static Einstellungen AppSettings = new Einstellungen();
		public static Einstellungen UserAppSettings = new Einstellungen();

		internal static string Dateiname
		{
			get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName); }
		}
	}

	/// <exdoc>Werte unter dem Knoten XmlRoot der Konfigurationsdatei, mit CryptoKey verschlüsselt.</exdoc> 
	public class Einstellungen
	{
		/// <exdoc>Pfad des Knotens, z.B. "configuration/appSettings".</exdoc> 
		public string XmlRoot;

		/// <exdoc>null, wenn nichts gespeichert ist; Setzen speichert die Datei sofort.</exdoc> 
		public string this[string Name]
		{
			get
			{
				// A missing path or key returns null and creates nothing.
				System.Xml.XmlElement Eintrag = SucheEintrag(Laden(), Name, false);
				return Eintrag == null ? null : Entschluesseln(Eintrag.GetAttribute("value"));
			}
			set
			{
				System.Xml.XmlDocument doc = Laden();
				SucheEintrag(doc, Name, true).SetAttribute("value", Verschluesseln(value));
				// If the file was missing, this save creates it.
				doc.Save(ConfigurationSettings.Dateiname);
			}
		}

		private static System.Xml.XmlDocument Laden()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			if(System.IO.File.Exists(ConfigurationSettings.Dateiname))
				doc.Load(ConfigurationSettings.Dateiname);
			return doc;
		}

		// <add key="Name" value="..."/> unter XmlRoot; fehlende Knoten werden mit Anlegen erzeugt 
		private System.Xml.XmlElement SucheEintrag(System.Xml.XmlDocument doc, string Name, bool Anlegen)
		{
			System.Xml.XmlNode Knoten = doc;
			foreach(string Teil in XmlRoot.Split('/'))
			{
				// Parts that are not valid XML names are escaped; for example, "A B" becomes
				// "A_x0020_B".
				string Elementname = System.Xml.XmlConvert.EncodeLocalName(Teil);
				System.Xml.XmlNode Kind = Knoten.SelectSingleNode(Elementname);
				if(Kind == null)
				{
					if(!Anlegen)
						return null;
					Kind = Knoten.AppendChild(doc.CreateElement(Elementname));
				}
				Knoten = Kind;
			}
			// With duplicate keys, the first add element wins.
			foreach(System.Xml.XmlElement Eintrag in Knoten.SelectNodes("add"))
			{
				if(Eintrag.GetAttribute("key") == Name)
					return Eintrag;
			}
			if(!Anlegen)
				return null;
			System.Xml.XmlElement Neu = doc.CreateElement("add");
			Neu.SetAttribute("key", Name);
			Knoten.AppendChild(Neu);
			return Neu;
		}

		private static System.Security.Cryptography.SymmetricAlgorithm Algorithmus()
		{
			System.Security.Cryptography.SymmetricAlgorithm aes = System.Security.Cryptography.Aes.Create();
			aes.Key = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(ConfigurationSettings.CryptoKey));
			return aes;
		}

		// Base64 aus zufälligem IV und verschlüsseltem Wert 
		private static string Verschluesseln(string Wert)
		{
			using(System.Security.Cryptography.SymmetricAlgorithm aes = Algorithmus())
			{
				byte[] Klartext = System.Text.Encoding.UTF8.GetBytes(Wert);
				byte[] Geheim = aes.CreateEncryptor().TransformFinalBlock(Klartext, 0, Klartext.Length);
				// Example: a 5-byte value pads to one 16-byte block, so 16 IV bytes plus 16 cipher
				// bytes give 44 Base64 characters; equal values encrypt differently each time.
				byte[] Daten = new byte[aes.IV.Length + Geheim.Length];
				aes.IV.CopyTo(Daten, 0);
				Geheim.CopyTo(Daten, aes.IV.Length);
				return Convert.ToBase64String(Daten);
			}
		}

		private static string Entschluesseln(string Wert)
		{
			byte[] Daten = Convert.FromBase64String(Wert);
			using(System.Security.Cryptography.SymmetricAlgorithm aes = Algorithmus())
			{
				// A BlockSize of 128 bits gives the 16 IV bytes that Verschluesseln wrote first.
				byte[] IV = new byte[aes.BlockSize / 8];
				Array.Copy(Daten, IV, IV.Length);
				aes.IV = IV;
				byte[] Klartext = aes.CreateDecryptor().TransformFinalBlock(Daten, IV.Length, Daten.Length - IV.Length);
				return System.Text.Encoding.UTF8.GetString(Klartext);
			}
		}
	}

	/// <exdoc>Tabellennamen einer Firma; ersetzt $NAME$ in SQL-Befehlen.</exdoc> 
	public class Tabellennamen
	{
		private string _TabellenPräfix;
		private System.Collections.Hashtable _Tabellen = new System.Collections.Hashtable();

		/// <exdoc>Ctor.</exdoc> 
		public Tabellennamen(string TabellenPräfix, string Adresstabelle, string Artikeltabelle, string Konstantentabelle, string Textbausteintabelle)
		{
			_TabellenPräfix = TabellenPräfix;
			_Tabellen["ADRESSEN"] = Adresstabelle;
			_Tabellen["ARTIKEL"] = Artikeltabelle;
			_Tabellen["KONSTANTEN"] = Konstantentabelle;
			_Tabellen["TEXTBAUSTEINE"] = Textbausteintabelle;
		}

		/// <exdoc>$ADRESSEN$, $ARTIKEL$, $KONSTANTEN$ und $TEXTBAUSTEINE$ werden die Tabellen der Firma, jedes andere $NAME$ wird Präfix + NAME.</exdoc> 
		public string ReplaceTablenames(string SQLCommandString)
		{
			// With prefix "F01_", "$ARTIKEL$" becomes the company's article table and "$Benutzer$"
			// becomes "F01_Benutzer"; the lookup is case-sensitive, so "$artikel$" also gets the
			// prefix.
			return System.Text.RegularExpressions.Regex.Replace(SQLCommandString, @"\$(\w+)\$", new System.Text.RegularExpressions.MatchEvaluator(Ersetzen));
		}

		private string Ersetzen(System.Text.RegularExpressions.Match m)
		{
			string Name = m.Groups[1].Value;
			return _Tabellen.ContainsKey(Name) ? (string)_Tabellen[Name] : _TabellenPräfix + Name;
		}
	}
}
