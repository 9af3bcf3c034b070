-- Schema of a new database of the SQL Server stand-in: the Subiekt GT tables that the project uses,
-- the kept procedures and sysobjects (each table and procedure by name).
CREATE TABLE sl_CechaKh (ckh_Id INT PRIMARY KEY, ckh_Nazwa VARCHAR(50) NOT NULL);
CREATE TABLE sl_Kategoria (kat_Id INT PRIMARY KEY, kat_Typ INT NOT NULL, kat_Nazwa VARCHAR(50) NOT NULL, kat_Podtytul VARCHAR(50));
CREATE TABLE kh__Kontrahent (kh_Id INT PRIMARY KEY, kh_Symbol VARCHAR(20) NOT NULL);
CREATE TABLE kh_CechaKh (ck_Id INT PRIMARY KEY, ck_IdKhnt INT NOT NULL, ck_IdCecha INT NOT NULL);
CREATE TABLE sysprocedures (name TEXT PRIMARY KEY, params TEXT NOT NULL, body TEXT NOT NULL);
CREATE VIEW sysobjects AS
    SELECT name, 'U' AS xtype FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sys%' AND name NOT LIKE 'sqlite%'
    UNION ALL SELECT name, 'P' FROM sysprocedures;
