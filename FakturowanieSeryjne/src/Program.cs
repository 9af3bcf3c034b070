/*
 * Starts the program: a login dialog with Sfera enabled supplies the SQL connection, FSeryjneData
 * prepares database objects and looks up its ids, and only then does the main window open on that
 * connection.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Telvotia.Forms;

namespace FakturowanieSeryjne
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            LogForm logForm = new LogForm();
            logForm._bUzyjSfery = true;
            // Any login result other than OK ends the program before anything touches the
            // database.
            if (logForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            SqlConnection conn = logForm._sqlConn;
            FSeryjneData.SprawdzFunkcje(conn);
            FSeryjneData.Initialize(conn);
            FSeryjneData.GetIdCechySeryjnej(conn);
            FSeryjneData.GetIdKategoriiWzorowDok(conn);
            FSeryjneData.GetIdKontrahentaSeryjnego(conn);
            Application.Run(new OknoGlowne(conn));
        }
    }
}
