/*
 * Prepares the database objects used for serial invoicing and resolves three identifiers: a
 * contractor feature named 'Fakturowany seryjnie', a category named 'Wzory faktur seryjnych' and a
 * contractor with symbol 'KONTRAHENT_SERYJNY'. SprawdzFunkcje creates three tables and three
 * stored procedures, each only when no object of that name exists yet. Each getter returns a
 * cached static value, or looks the row up by name, or creates it and reads it back.
 * SprawdzFunkcje must run before the first two getters, because they execute procedures it
 * installs. GetIdKontrahentaSeryjnego needs m_Subiekt, which Initialize or GetIdCechySeryjnej
 * fills.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Telvotia.DBUtils;
using InsERT;
using System.Data.SqlClient;

namespace FakturowanieSeryjne
{
    public class FSeryjneData
    {
        /// <summary>
        /// Shared Subiekt object taken from the connection; it stays null until Initialize or
        /// GetIdCechySeryjnej sets it, and GetIdKontrahentaSeryjnego uses it without checking.
        /// </summary>
        public static InsERT.Subiekt m_Subiekt;
        /// <summary>
        /// Identifier caches shared by all callers; 0 means not resolved yet, because each getter
        /// returns its cache only when it is greater than 0.
        /// </summary>
        static int _IdCechySeryjnej = 0;
        static int _IdKategoriiWzoru = 0;
        static int _IdKontrahenta = 0;

        /// <summary>
        /// Every object is checked by name and created only when absent, so repeated calls change
        /// nothing, and an object that already exists keeps its current definition.
        /// </summary>
        public static void SprawdzFunkcje(SqlConnection conn)
        {
            //tabele
            string _WystawioneFS = " CREATE TABLE briralor_WystawioneFSSeryjne( \n" +
                                     " [twser_Id] [int] IDENTITY(1,1) NOT NULL, \n" +
                                     " [twser_IdDokumentu] [int] NOT NULL )";
            if (!Sql.ExistsInDB("briralor_WystawioneFSSeryjne",conn))
            {
                Sql.UpdateObjectInDB("briralor_WystawioneFSSeryjne", _WystawioneFS, conn);
            }

            string _WystawionoZWzoru = " CREATE TABLE briralor_WystawionoZWzoru( \n" +
                                                  " [twwyst_Id] [int] IDENTITY(1,1) NOT NULL, \n" +
                                                  " [twwyst_IdWzoru] [int] NOT NULL, \n" +
                                                  " [twwyst_Data] [DATETIME] NOT NULL )";
            if (!Sql.ExistsInDB("briralor_WystawionoZWzoru",conn))
            {
                Sql.UpdateObjectInDB("briralor_WystawionoZWzoru", _WystawionoZWzoru, conn);
            }

            string _KontrahentFSeryjna = " CREATE TABLE [dbo].[briralor_KontrahentFSeryjna]( \n"+
                    "    [fserk_Id] [int] IDENTITY(1,1) NOT NULL, \n" +
                    "    [fserk_IdKontrahenta] [int] NOT NULL, \n" +
                    "    [fserk_IdWzoru] [int] NOT NULL \n" +
                    ") ";
            if (!Sql.ExistsInDB("briralor_KontrahentFSeryjna",conn))
            {
                Sql.UpdateObjectInDB("briralor_KontrahentFSeryjna", _KontrahentFSeryjna, conn);
            }


            //procedury

            string _DodajCecheKontrahentowiProc = "CREATE procedure spDodajCecheKontrahentowi(@IdKontrahenta INT,@IdCechy INT) \n" +
            "AS  \n" +
            "BEGIN   \n" +
            "    declare @Id As INT  \n" +
            "    exec spIdentyfikator 'kh_CechaKh',1,@Id Out  \n" +
            "    insert into kh_CechaKh (ck_Id,ck_IdKhnt,ck_IdCecha) values (@Id,@IdKontrahenta,@IdCechy)  \n" +
            "END  ";
            // This procedure takes a new id from spIdentyfikator and inserts a kh_CechaKh row
            // linking a contractor to a feature; nothing in this class calls it.
            if (!Sql.ExistsInDB("spDodajCecheKontrahentowi",conn))
            {
                Sql.UpdateObjectInDB("spDodajCecheKontrahentowi", _DodajCecheKontrahentowiProc, conn);
            }

            string _DodajCecheKontrahentaProc =
            "CREATE procedure spDodajCecheKontrahenta(@Cecha VARCHAR(50))   \n" +
            "AS    \n" +
            "BEGIN     \n" +
            "declare @Id As INT    \n" +
            "exec spIdentyfikator 'sl_CechaKh',1,@Id Out    \n" +
            "insert into sl_CechaKh (ckh_Id,ckh_Nazwa) values (@Id,@Cecha)  \n" +
            "END  ";
            // GetIdCechySeryjnej executes this procedure when the feature row is missing.
            if (!Sql.ExistsInDB("spDodajCecheKontrahenta",conn))
            {
                Sql.UpdateObjectInDB("spDodajCecheKontrahenta", _DodajCecheKontrahentaProc, conn);
            }

            string _DodajKategorieProc =
            "CREATE procedure spDodajKategorie(@Kategoria VARCHAR(50),@Podtytul VARCHAR(50))   \n" +
            "AS    \n" +
            "BEGIN     \n" +
            "declare @Id As INT    \n" +
            "exec spIdentyfikator 'sl_Kategoria',1,@Id Out    \n" +
            "insert into sl_Kategoria (kat_Id,kat_Typ,kat_Nazwa,kat_Podtytul) values (@Id,2,@Kategoria,@Podtytul)  \n" +
            "END  ";
            // The inserted category always gets kat_Typ 2; GetIdKategoriiWzorowDok executes this
            // procedure.
            if (!Sql.ExistsInDB("spDodajKategorie",conn))
            {
                Sql.UpdateObjectInDB("spDodajKategorie", _DodajKategorieProc, conn);
            }
        }
        /// <summary>
        /// Fetches the object only while it is null, so later calls, even with another connection,
        /// keep the first one.
        /// </summary>
        public static void Initialize(SqlConnection conn)
        {
            if (m_Subiekt == null)
            {
                m_Subiekt = (InsERT.Subiekt)Sql.GetSferaObjFromConnection(conn, ProduktEnum.gtaProduktSubiekt);
            }
        }
        /// <summary>
        /// Returns the cache if positive; otherwise selects by name, and if nothing is found, adds
        /// the feature and selects again. A result of 0 is not cached, so the next call repeats the
        /// whole lookup.
        /// </summary>
        public static int GetIdCechySeryjnej(SqlConnection conn)
        {
            if (m_Subiekt == null)
            {
                m_Subiekt = (InsERT.Subiekt)Sql.GetSferaObjFromConnection(conn, ProduktEnum.gtaProduktSubiekt);
            }
            if (_IdCechySeryjnej > 0)
            {
                return _IdCechySeryjnej;
            }
            object o = Sql.GetValueFromQuery("SELECT ckh_Id from sl_CechaKh where ckh_Nazwa = 'Fakturowany seryjnie'",conn);
            if (o != null)
            {
                _IdCechySeryjnej = (int)o;
                return _IdCechySeryjnej;
            }
            // Relies on SprawdzFunkcje having created spDodajCecheKontrahenta.
            Sql.ExecuteCommand("exec spDodajCecheKontrahenta 'Fakturowany seryjnie' ",conn);
            o = Sql.GetValueFromQuery("SELECT ckh_Id from sl_CechaKh where ckh_Nazwa = 'Fakturowany seryjnie'",conn);
            if (o != null)
            {
                _IdCechySeryjnej = (int)o;
                return _IdCechySeryjnej;
            }
            return 0;
        }
        /// <summary>
        /// Same three-step pattern as GetIdCechySeryjnej, but it neither needs nor sets m_Subiekt.
        /// </summary>
        public static int GetIdKategoriiWzorowDok(SqlConnection conn)
        {
            if (_IdKategoriiWzoru > 0)
            {
                return _IdKategoriiWzoru;
            }
            object o = Sql.GetValueFromQuery("SELECT kat_Id from sl_Kategoria where kat_Nazwa = 'Wzory faktur seryjnych'",conn);
            if (o != null)
            {
                _IdKategoriiWzoru = (int)o;
                return _IdKategoriiWzoru;
            }
            Sql.ExecuteCommand("exec spDodajKategorie 'Wzory faktur seryjnych','Wzory faktur seryjnych'",conn);
            o = Sql.GetValueFromQuery("SELECT kat_Id from sl_Kategoria where kat_Nazwa = 'Wzory faktur seryjnych'",conn);
            if (o != null)
            {
                _IdKategoriiWzoru = (int)o;
                return _IdKategoriiWzoru;
            }
            return 0;
        }
        /// <summary>
        /// Creates the contractor through the Subiekt object instead of SQL, and returns -1 on any
        /// exception, unlike the 0 the other getters return.
        /// </summary>
        public static int GetIdKontrahentaSeryjnego(SqlConnection conn)
        {
            try
            {
                if (_IdKontrahenta > 0)
                {
                    return _IdKontrahenta;
                }
                object o = Sql.GetValueFromQuery("SELECT kh_Id from kh__Kontrahent where kh_Symbol = 'KONTRAHENT_SERYJNY'" ,conn);
                if (o != null)
                {
                    _IdKontrahenta = (int)o;
                    return _IdKontrahenta;
                }
                // If m_Subiekt is still null, this line throws, and the catch below logs the error
                // and returns -1 without caching.
                InsERT.Kontrahent k = (InsERT.Kontrahent)m_Subiekt.Kontrahenci.Dodaj();
                k.Nazwa = "KONTRAHENT_SERYJNY";
                k.NazwaPelna = "KONTRAHENT_SERYJNY";
                k.Symbol = "KONTRAHENT_SERYJNY";
                k.Typ = InsERT.KontrahentTypEnum.gtaKontrahentTypFirma;
                k.Zapisz();
                // The id comes from the object that was just saved, so no second query is needed.
                _IdKontrahenta = (int)k.Identyfikator;
                return _IdKontrahenta;
            }
            catch (Exception kr)
            {
                // The exception message is appended to FSeryjneLog.txt; the -1 that follows is
                // never cached, so a later call tries again.
                Telvotia.Utlis.SimpleWriteToLog("błąd przy dodawaniu kontrahenta seryjnego: " + kr.Message , "FSeryjneLog.txt");
                return -1;
            }
        }
    }
}
