-- Demo-Datenbank: Version, Benutzer, Firmen und die Konstanten der Firma F01.
-- Für SQL Server und SQLite: sqlite3 demo.db < src/schema.sql
CREATE TABLE Datenbankversion (Major int NOT NULL, Minor int NOT NULL, Build int NOT NULL, Datum datetime NOT NULL);
INSERT INTO Datenbankversion (Major, Minor, Build, Datum) VALUES (1, 2, 3, '2026-12-01T00:00:00');

CREATE TABLE Benutzer (Benutzername nvarchar(50) NOT NULL PRIMARY KEY, Passwort nvarchar(50) NULL);
INSERT INTO Benutzer (Benutzername, Passwort) VALUES ('Administrator', 'admin');
INSERT INTO Benutzer (Benutzername, Passwort) VALUES ('Max Muster', 'muster');

CREATE TABLE Firmen (TabellenPräfix nvarchar(20) NOT NULL, Adresstabelle nvarchar(50) NOT NULL, Artikeltabelle nvarchar(50) NOT NULL, Konstantentabelle nvarchar(50) NOT NULL, Textbausteintabelle nvarchar(50) NOT NULL);
INSERT INTO Firmen (TabellenPräfix, Adresstabelle, Artikeltabelle, Konstantentabelle, Textbausteintabelle) VALUES ('F01_', 'F01_Adressen', 'F01_Artikel', 'F01_Konstanten', 'F01_Textbausteine');

CREATE TABLE F01_Konstanten (ID uniqueidentifier NOT NULL PRIMARY KEY, Kennung nvarchar(20) NOT NULL, Bezeichnung nvarchar(100) NOT NULL, Wert nvarchar(255) NOT NULL, Nummer int NOT NULL, Steuerkonstante bit NOT NULL);
INSERT INTO F01_Konstanten (ID, Kennung, Bezeichnung, Wert, Nummer, Steuerkonstante) VALUES ('{00000000-0000-0000-0000-000000000001}', 'PRJSCHALTER', 'Update-Hinweis anzeigen J/N', 'J', 0, 0);
