/*
 * Static helpers that open SQL Server connections, can start Sfera on top of one, and run ad hoc
 * queries and commands. Failures are not thrown: they are written to the error log through
 * BriralorLog and come back as null, or as nothing for commands. A Sfera object returned by
 * Uruchom is stored in a static dictionary keyed by the SqlConnection instance it was started
 * with, so GetSferaObjFromConnection can find it later from that same instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using InsERT;

namespace Telvotia.DBUtils
{
    public class Sql
    {
        /// <summary>
        /// Filled only by the Sfera overload of PrepareConnection after Uruchom returns; a later
        /// start on the same connection object replaces the entry.
        /// </summary>
        private static Dictionary<SqlConnection, object> _sferaObjs = new Dictionary<SqlConnection, object>();

        public static SqlConnection PrepareConnection(string strSerwer, string strBaza, string strUzytkownik, string strHaslo, bool bAutentykacja)
        {
            // An empty server or database name gives null without trying to connect and without
            // logging.
            if (strSerwer == "" || strBaza == "")
            {
                return null;
            }
            string strConnection;
            // Windows authentication ignores user and password; otherwise an empty password leaves
            // the password part out of the string entirely.
            if (bAutentykacja == true)
            {
                strConnection = "integrated security=SSPI;data source=" + strSerwer + ";persist security info=False;initial catalog=" + strBaza + ";";
            }
            else
            {
                strConnection = "user id=" + strUzytkownik + (strHaslo == "" ? "" : ";password=" + strHaslo) + ";data source=" + strSerwer + ";initial catalog=" + strBaza + ";";
            }
            try
            {
                SqlConnection sqlConn = new SqlConnection(strConnection);
                // Open is tried here, so a caller gets either an open connection or null, and the
                // logged message names the server and database.
                sqlConn.Open();
                return sqlConn;
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("błąd połączenia " + strSerwer + " " + strBaza + " " + e.Message);
                return null;
            }
        }

        public static SqlConnection PrepareConnection(string strSerwer, string strBaza, string strUzytkownik, string strHaslo, bool bAutentykacja,
            ProduktEnum eProdukt, string strOperator, string strOperatorHaslo, ref object objGT)
        {
            // If the plain connection fails, Sfera is never started and objGT keeps whatever value
            // the caller passed in.
            SqlConnection sqlConn = PrepareConnection(strSerwer, strBaza, strUzytkownik, strHaslo, bAutentykacja);
            if (sqlConn == null)
            {
                return null;
            }
            try
            {
                GT gt = new GTClass();
                gt.Produkt = eProdukt;
                gt.Serwer = strSerwer;
                gt.Baza = strBaza;
                gt.Autentykacja = bAutentykacja ? AutentykacjaEnum.gtaAutentykacjaWindows : AutentykacjaEnum.gtaAutentykacjaMieszana;
                gt.Uzytkownik = strUzytkownik;
                gt.UzytkownikHaslo = strHaslo;
                gt.Operator = strOperator;
                gt.OperatorHaslo = strOperatorHaslo;
                // objGT and the dictionary are set only if Uruchom returns; if it throws, the
                // catch closes the connection opened above, so a failed start never leaves it
                // open.
                objGT = gt.Uruchom(0, 0);
                _sferaObjs[sqlConn] = objGT;
                return sqlConn;
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("błąd uruchomienia Sfery " + e.Message);
                sqlConn.Close();
                return null;
            }
        }

        public static object GetSferaObjFromConnection(SqlConnection sqlConn, ProduktEnum eProdukt)
        {
            object objGT;
            // A connection that never had a successful Sfera start gives null.
            _sferaObjs.TryGetValue(sqlConn, out objGT);
            return objGT;
        }

        public static bool ExistsInDB(string strName, SqlConnection sqlConn)
        {
            object o = GetValueFromQuery("SELECT COUNT(*) FROM sysobjects WHERE name = '" + strName.Replace("'", "''") + "'", sqlConn);
            // A failed query also gives null here and so reads as false, the same answer as a
            // missing object.
            return o != null && Convert.ToInt32(o) > 0;
        }

        public static void UpdateObjectInDB(string strName, string strScript, SqlConnection sqlConn)
        {
            ExecuteCommand(strScript, sqlConn);
        }

        public static object GetValueFromQuery(string strSql, SqlConnection sqlConn)
        {
            try
            {
                // Returns the first column of the first row, or null when there are no rows; a
                // query error also gives null after the SQL text is logged, so null alone does not
                // tell the two cases apart.
                return new SqlCommand(strSql, sqlConn).ExecuteScalar();
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("błąd zapytania " + strSql + " " + e.Message);
                return null;
            }
        }

        public static void ExecuteCommand(string strSql, SqlConnection sqlConn)
        {
            try
            {
                // Errors are logged with the SQL text and swallowed, so the caller is not told
                // that the command failed.
                new SqlCommand(strSql, sqlConn).ExecuteNonQuery();
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("błąd wykonania " + strSql + " " + e.Message);
            }
        }
    }
}
