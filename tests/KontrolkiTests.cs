/*
 * Tests for the grid, the bound controls, the login form and the Sfera helper that need no
 * database. The Grid helper builds a shown grid over a two-row table with Id, Symbol and Kwota,
 * with row B before row A, under a given registry key. Tests can therefore save settings from one
 * grid and read them back into a second grid built the same way. The tests that save grid settings
 * use a key with a new GUID, so earlier runs cannot affect them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using Telvotia.Controls;
using Telvotia.Forms;
using Telvotia.Grid;
using Xunit;

namespace Telvotia.Tests
{
    public class KontrolkiTests
    {
        static BriralorGrid Grid(Form f, string strKey)
        {
            DataTable t = new DataTable();
            t.Columns.Add("Id", typeof(int));
            t.Columns.Add("Symbol", typeof(string));
            t.Columns.Add("Kwota", typeof(decimal));
            t.Rows.Add(1, "B", 1234.5m);
            t.Rows.Add(2, "A", 10m);
            BriralorGrid grid = new BriralorGrid();
            // With new-row entry off, Rows holds just the two data rows; the copy test turns it
            // back on to see the extra empty line.
            grid.AllowUserToAddRows = false;
            grid.setKeyName(strKey);
            f.Controls.Add(grid);
            grid.DataSource = t;
            f.Show();
            return grid;
        }

        [Fact]
        public void UruchomSubiekta_BezLicencji_ZwracaNullILogujeBlad()
        {
            string strPrzed = Pomoc.Log("Errors.txt");
            // GTClass.Uruchom always throws, so UruchomSubiekta is expected to return null and log
            // the exception message after its own prefix.
            Assert.Null(SferaUtils.UruchomSubiekta("konfiguracja.xml"));
            Assert.Contains("błąd uruchomienia Subiekta Brak licencji Sfery", Pomoc.Log("Errors.txt").Substring(strPrzed.Length));
        }

        [Fact]
        public void GetGridSql_ZamieniaNazwyKontrolekNaIchWartosci()
        {
            BriralorGrid grid = new BriralorGrid();
            BriralorDateTimePicker data = new BriralorDateTimePicker();
            // Each @-name registered with the grid is replaced in the query by that control's
            // current value; the date picker gives its value as yyyyMMdd text.
            data.SetCurrentVal("20240131");
            BriralorTextBox symbol = new BriralorTextBox();
            symbol.Text = "ABC";
            grid.AddToControlsHashtable(data, "@Data");
            grid.AddToControlsHashtable(symbol, "@Symbol");
            grid.SetQuery("SELECT * FROM t WHERE d = '@Data' AND s = '@Symbol'");
            Assert.Equal("SELECT * FROM t WHERE d = '20240131' AND s = 'ABC'", grid.GetGridSql());
        }

        [Fact]
        public void SzerokosciISortowanie_WracajaZRejestru()
        {
            string strKey = "Telvotia\\Testy\\" + Guid.NewGuid().ToString("N");
            using (Form f = new Form())
            {
                BriralorGrid grid = Grid(f, strKey);
                grid.LoadColumnsWidth();
                // Width and a descending sort on Symbol are saved under the GUID key. A second
                // grid with the same key must get both back from LoadColumnsWidth alone.
                grid.Columns["Symbol"].Width = 140;
                grid.Sort(grid.Columns["Symbol"], ListSortDirection.Descending);
                grid.SaveColumnsWidth();
            }
            using (Form f = new Form())
            {
                BriralorGrid grid = Grid(f, strKey);
                grid.LoadColumnsWidth();
                Assert.Equal(140, grid.Columns["Symbol"].Width);
                Assert.Equal("Symbol", grid.SortedColumn.Name);
                Assert.Equal(SortOrder.Descending, grid.SortOrder);
            }
        }

        [Fact]
        public void ParametryListy_ZmianaKolumnyZapisanaIOdczytana()
        {
            string strKey = "Telvotia\\Testy\\" + Guid.NewGuid().ToString("N");
            using (Form f = new Form())
            using (ParametryListy parametry = new ParametryListy())
            {
                parametry.m_grid = Grid(f, strKey);
                parametry.Show();
                // Index 2 is Kwota, the table's third column. Edits made through the property
                // grids change the live column. OK must save them, so the new grid gets back the
                // header text, the hidden state and the format, while Symbol stays visible.
                Pomoc.Kontrolka<ListBox>(parametry, "lstKolumny").SelectedIndex = 2;
                DataGridViewColumn kolumna = (DataGridViewColumn)Pomoc.Kontrolka<PropertyGrid>(parametry, "propKolumna").SelectedObject;
                kolumna.HeaderText = "Kwota brutto";
                kolumna.Visible = false;
                ((DataGridViewCellStyle)Pomoc.Kontrolka<PropertyGrid>(parametry, "propStyl").SelectedObject).Format = "n2";
                Pomoc.Kontrolka<Button>(parametry, "btnOK").PerformClick();
                Assert.Equal(DialogResult.OK, parametry.DialogResult);
            }
            using (Form f = new Form())
            {
                BriralorGrid grid = Grid(f, strKey);
                grid.LoadColumnSettings();
                Assert.Equal("Kwota brutto", grid.Columns["Kwota"].HeaderText);
                Assert.False(grid.Columns["Kwota"].Visible);
                Assert.Equal("n2", grid.Columns["Kwota"].DefaultCellStyle.Format);
                Assert.True(grid.Columns["Symbol"].Visible);
            }
        }

        [Fact]
        public void SetCurrencyColumn_DwaMiejscaDoPrawej_NieznanaKolumnaBezBledu()
        {
            using (Form f = new Form())
            {
                BriralorGrid grid = Grid(f, "Telvotia\\Testy");
                // An unknown column name must be ignored without an exception; the known one gets
                // two decimals and right alignment.
                grid.SetCurrencyColumn("Kwota");
                grid.SetCurrencyColumn("Brak");
                Assert.Equal("n2", grid.Columns["Kwota"].DefaultCellStyle.Format);
                Assert.Equal(DataGridViewContentAlignment.MiddleRight, grid.Columns["Kwota"].DefaultCellStyle.Alignment);
                Assert.Equal(1234.5m.ToString("n2"), grid.Rows[0].Cells["Kwota"].FormattedValue);
            }
        }

        [Fact]
        public void KopiowanieDoSchowka_WidoczneKolumnySurowoIJakWyswietlone()
        {
            using (Form f = new Form())
            {
                BriralorGrid grid = Grid(f, "Telvotia\\Testy");
                grid.SetCurrencyColumn("Kwota");
                grid.Columns["Id"].Visible = false;
                grid.copyToClipboard();
                // copyToClipboard writes only visible columns, a tab after every cell and CRLF
                // after every row, with raw values in the current culture. The displayed variant
                // uses formatted values instead, so 1234.5 becomes 1,234.50 under en-US. With
                // new-row entry on, a line of empty cells follows.
                Assert.Equal("Symbol\tKwota\t\r\nB\t" + 1234.5m + "\t\r\nA\t" + 10m + "\t\r\n", Clipboard.GetText());
                grid.copyToClipboardDisplayed();
                Assert.Equal("Symbol\tKwota\t\r\nB\t" + 1234.5m.ToString("n2") + "\t\r\nA\t" + 10m.ToString("n2") + "\t\r\n", Clipboard.GetText());
                grid.AllowUserToAddRows = true;
                grid.copyToClipboard();
                Assert.EndsWith("A\t" + 10m + "\t\r\n\t\t\r\n", Clipboard.GetText());
            }
        }

        [Fact]
        public void KontrolkiPowiazane_DajaIPrzyjmujaWartosci_BladJestLogowany()
        {
            BriralorTextBox tekst = new BriralorTextBox();
            // SetCurrentVal also accepts non-string values, and GetCurrentVal gives them back as
            // text. An unparsable date string must keep the earlier value and log the input.
            tekst.SetCurrentVal(12);
            Assert.Equal("12", tekst.GetCurrentVal());
            BriralorLabel etykieta = new BriralorLabel();
            etykieta.SetCurrentVal("Etykieta");
            Assert.Equal("Etykieta", etykieta.GetCurrentVal());
            BriralorDateTimePicker data = new BriralorDateTimePicker();
            data.SetCurrentVal(new DateTime(2023, 5, 6));
            Assert.Equal("20230506", data.GetCurrentVal());
            string strPrzed = Pomoc.Log("Errors.txt");
            data.SetCurrentVal("2024xx");
            Assert.Equal("20230506", data.GetCurrentVal());
            Assert.Contains("Error in SetCurrentVal for DateTimePicker 2024xx", Pomoc.Log("Errors.txt").Substring(strPrzed.Length));
        }

        [Fact]
        public void LogForm_WypelniaPolaZapisanymiUstawieniami()
        {
            // Values written straight into the program's key, with both passwords scrambled, must
            // show up unscrambled in the login fields; Autentykacja 1 ticks the Windows
            // authentication box.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Telvotia\\" + BriralorApplication.getInstance().GetName());
            rk.SetValue("Serwer", "serwer\\INSERTGT");
            rk.SetValue("Baza", "Firma");
            rk.SetValue("Autentykacja", 1);
            rk.SetValue("Uzytkownik", "sa");
            rk.SetValue("Haslo", Utlis.ScramblePass("tajne hasło"));
            rk.SetValue("GTUser", "Szef");
            rk.SetValue("GTPass", Utlis.ScramblePass("operator"));
            using (LogForm f = new LogForm())
            {
                f._bUzyjSfery = true;
                f.Show();
                Assert.Equal("serwer\\INSERTGT", Pomoc.Kontrolka<TextBox>(f, "txtSerwer").Text);
                Assert.Equal("Firma", Pomoc.Kontrolka<TextBox>(f, "txtBaza").Text);
                Assert.True(Pomoc.Kontrolka<CheckBox>(f, "chAutentykacjaWindows").Checked);
                Assert.Equal("tajne hasło", Pomoc.Kontrolka<TextBox>(f, "txtHaslo").Text);
                Assert.Equal("Szef", Pomoc.Kontrolka<TextBox>(f, "txtGTUser").Text);
                Assert.Equal("operator", Pomoc.Kontrolka<TextBox>(f, "txtGTPass").Text);
            }
            Assert.Equal("", Utlis.UnScramblePass(""));
        }
    }
}
