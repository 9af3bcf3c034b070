/*
 * Integration tests against SQL Server through a shared SerwerSql fixture; most of them connect to
 * a database named with a new GUID, so data inserted by one test cannot reach another.
 * FSeryjneData caches its ids in static fields, so the constructor zeroes them before every test.
 * Several tests read a log file first and check only the text added after that read, because the
 * files are appended to across runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using FakturowanieSeryjne;
using InsERT;
using Microsoft.Win32;
using Telvotia.Controls;
using Telvotia.DBUtils;
using Telvotia.Forms;
using Telvotia.Grid;
using Xunit;

namespace Telvotia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection don't run in parallel, which the shared static ids and log
    /// files need.
    /// </summary>
    [Collection("Baza")]
    public class BazaTests
    {
        readonly SerwerSql _serwer;

        public BazaTests(SerwerSql serwer)
        {
            _serwer = serwer;
            foreach (string strPole in new[] { "_IdCechySeryjnej", "_IdKategoriiWzoru", "_IdKontrahenta" })
            {
                Zeruj(strPole);
            }
        }

        // the ids that FSeryjneData keeps once found
        static void Zeruj(string strPole)
        {
            // Static fields take a null target. After a field is zeroed, the next lookup goes to
            // the database again, as the tests after each Zeruj call expect.
            typeof(FSeryjneData).GetField(strPole, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }

        SqlConnection NowaBaza()
        {
            return _serwer.Polacz("Firma" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void LogForm_LaczySieIZapisujeUstawieniaZZakodowanymHaslem()
        {
            // Fills the login fields and clicks connect. It expects an open connection with no
            // Sfera object, because GTClass.Uruchom throws. The password saved in the registry
            // must differ from what was typed and must come back through UnScramblePass.
            using (LogForm f = new LogForm())
            {
                f._bUzyjSfery = true;
                f.Show();
                Pomoc.Kontrolka<TextBox>(f, "txtSerwer").Text = _serwer.Serwer;
                Pomoc.Kontrolka<TextBox>(f, "txtBaza").Text = "Logowanie";
                Pomoc.Kontrolka<CheckBox>(f, "chAutentykacjaWindows").Checked = false;
                Pomoc.Kontrolka<TextBox>(f, "txtUzytkownik").Text = "sa";
                Pomoc.Kontrolka<TextBox>(f, "txtHaslo").Text = "tajne";
                Pomoc.Kontrolka<Button>(f, "btnConnect").PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.Equal(ConnectionState.Open, f._sqlConn.State);
                Assert.Null(f._objGT);
            }
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Telvotia\\" + BriralorApplication.getInstance().GetName());
            Assert.Equal("Logowanie", rk.GetValue("Baza"));
            Assert.NotEqual("tajne", rk.GetValue("Haslo"));
            Assert.Equal("tajne", Utlis.UnScramblePass((string)rk.GetValue("Haslo")));
            Assert.Null(_serwer.Polacz(""));
        }

        [Fact]
        public void Sfera_BezLicencji_BrakPolaczeniaIObiektuSubiekta()
        {
            // objGT must stay null, because PrepareConnection assigns it only after Uruchom
            // returns.
            object objGT = null;
            string strPrzed = Pomoc.Log("Errors.txt");
            Assert.Null(Sql.PrepareConnection(_serwer.Serwer, "Sfera", "sa", "", false, ProduktEnum.gtaProduktSubiekt, "Szef", "", ref objGT));
            Assert.Null(objGT);
            // The COMException message reaches Errors.txt through the catch in PrepareConnection.
            Assert.Contains("Brak licencji Sfery", Pomoc.Log("Errors.txt").Substring(strPrzed.Length));
            SqlConnection conn = NowaBaza();
            FSeryjneData.Initialize(conn);
            Assert.Null(FSeryjneData.m_Subiekt);
        }

        [Fact]
        public void SprawdzFunkcje_TworzyBrakujaceObiektyTylkoRaz()
        {
            SqlConnection conn = NowaBaza();
            // The first call must create all six objects. The row inserted afterwards shows that a
            // second call neither recreates the table nor logs an error.
            FSeryjneData.SprawdzFunkcje(conn);
            foreach (string strObiekt in new[] { "briralor_WystawioneFSSeryjne", "briralor_WystawionoZWzoru", "briralor_KontrahentFSeryjna",
                "spDodajCecheKontrahentowi", "spDodajCecheKontrahenta", "spDodajKategorie" })
            {
                Assert.True(Sql.ExistsInDB(strObiekt, conn), strObiekt);
            }
            Sql.ExecuteCommand("INSERT INTO briralor_WystawioneFSSeryjne (twser_IdDokumentu) VALUES (5)", conn);
            string strPrzed = Pomoc.Log("Errors.txt");
            FSeryjneData.SprawdzFunkcje(conn);
            Assert.Equal(strPrzed, Pomoc.Log("Errors.txt"));
            Assert.Equal(1, Sql.GetValueFromQuery("SELECT COUNT(*) FROM briralor_WystawioneFSSeryjne", conn));
        }

        [Fact]
        public void GetIdCechySeryjnej_TworzyCecheRazIPotemJaZnajduje()
        {
            SqlConnection conn = NowaBaza();
            FSeryjneData.SprawdzFunkcje(conn);
            // With a feature row already at id 7, the serial feature is expected at 8. After the
            // cache is zeroed, the same id must be found rather than a second row added.
            Sql.ExecuteCommand("INSERT INTO sl_CechaKh (ckh_Id, ckh_Nazwa) VALUES (7, 'Hurtownia')", conn);
            Assert.Equal(8, FSeryjneData.GetIdCechySeryjnej(conn));
            Zeruj("_IdCechySeryjnej");
            Assert.Equal(8, FSeryjneData.GetIdCechySeryjnej(conn));
            Assert.Equal(1, Sql.GetValueFromQuery("SELECT COUNT(*) FROM sl_CechaKh WHERE ckh_Nazwa = 'Fakturowany seryjnie'", conn));
        }

        [Fact]
        public void GetIdKategoriiWzorowDok_TworzyKategorieRazIPotemJaZnajduje()
        {
            SqlConnection conn = NowaBaza();
            FSeryjneData.SprawdzFunkcje(conn);
            // After the cache is zeroed, the category must be found again instead of a second type
            // 2 row being added.
            int iId = FSeryjneData.GetIdKategoriiWzorowDok(conn);
            Assert.Equal(1, iId);
            Zeruj("_IdKategoriiWzoru");
            Assert.Equal(iId, FSeryjneData.GetIdKategoriiWzorowDok(conn));
            Assert.Equal(1, Sql.GetValueFromQuery("SELECT COUNT(*) FROM sl_Kategoria WHERE kat_Typ = 2 AND kat_Podtytul = 'Wzory faktur seryjnych'", conn));
        }

        [Fact]
        public void GetIdKontrahentaSeryjnego_IstniejacyZnaleziony_BezSferyMinusJedenILog()
        {
            SqlConnection conn = NowaBaza();
            // An existing contractor with the serial symbol is found by its id. In another new
            // database without it, adding one fails without Sfera, so the test expects -1 and a
            // line in FSeryjneLog.txt.
            Sql.ExecuteCommand("INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol) VALUES (12, 'KONTRAHENT_SERYJNY')", conn);
            Assert.Equal(12, FSeryjneData.GetIdKontrahentaSeryjnego(conn));
            Zeruj("_IdKontrahenta");
            string strPrzed = Pomoc.Log("FSeryjneLog.txt");
            Assert.Equal(-1, FSeryjneData.GetIdKontrahentaSeryjnego(NowaBaza()));
            Assert.Contains("błąd przy dodawaniu kontrahenta seryjnego", Pomoc.Log("FSeryjneLog.txt").Substring(strPrzed.Length));
        }

        [Fact]
        public void RefreshGrid_WierszeZapytaniaZKontrolka_BladDoErrors()
        {
            SqlConnection conn = NowaBaza();
            // The @Symbol placeholder takes the bound text box's value, so only B2 (id 2) comes
            // back. A missing table must be logged with its SQL by both refresh methods.
            Sql.ExecuteCommand("INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol) VALUES (1, 'A1'), (2, 'B2')", conn);
            using (Form f = new Form())
            {
                BriralorGrid grid = new BriralorGrid();
                grid.AllowUserToAddRows = false;
                f.Controls.Add(grid);
                f.Show();
                BriralorTextBox symbol = new BriralorTextBox();
                symbol.Text = "B2";
                grid.AddToControlsHashtable(symbol, "@Symbol");
                grid.SetQuery("SELECT kh_Id, kh_Symbol FROM kh__Kontrahent WHERE kh_Symbol = '@Symbol'");
                grid.RefreshGrid(conn);
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal(2, grid.Rows[0].Cells["kh_Id"].Value);
                string strPrzed = Pomoc.Log("Errors.txt");
                grid.SetQuery("SELECT * FROM brak_tabeli");
                grid.RefreshGrid(conn);
                Assert.Contains("BŁĄD przy odświeżaniu grida: \nSELECT * FROM brak_tabeli", Pomoc.Log("Errors.txt").Substring(strPrzed.Length));
                strPrzed = Pomoc.Log("Errors.txt");
                grid.RefreshGridNoTimeout(conn);
                Assert.Contains("BŁĄD przy odświeżaniu grida: \nSELECT * FROM brak_tabeli", Pomoc.Log("Errors.txt").Substring(strPrzed.Length));
            }
        }

        [Fact]
        public void OknoGlowne_PokazujeTylkoKontrahentowSeryjnych()
        {
            // Only contractor 1 gets the feature, so only SERYJNY may be listed. Closing the
            // window must leave a kh_Symbol value under its registry key.
            SqlConnection conn = NowaBaza();
            FSeryjneData.SprawdzFunkcje(conn);
            int iIdCechy = FSeryjneData.GetIdCechySeryjnej(conn);
            Sql.ExecuteCommand("INSERT INTO kh__Kontrahent (kh_Id, kh_Symbol) VALUES (1, 'SERYJNY'), (2, 'ZWYKLY')", conn);
            Sql.ExecuteCommand("exec spDodajCecheKontrahentowi 1, " + iIdCechy, conn);
            OknoGlowne okno = new OknoGlowne(conn);
            okno.Show();
            BriralorGrid grid = Pomoc.Kontrolka<BriralorGrid>(okno, "gridKontrahenci");
            Assert.Equal(1, grid.Rows.Count);
            Assert.Equal("SERYJNY", grid.Rows[0].Cells["kh_Symbol"].Value);
            okno.Close();
            Assert.NotNull(Registry.CurrentUser.OpenSubKey("Software\\Telvotia\\" + BriralorApplication.getInstance().GetName() + "\\OknoGlowne").GetValue("kh_Symbol"));
        }
    }
}
