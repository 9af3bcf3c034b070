/*
 * Shows the contractors that carry the serial-invoicing feature in a read-only grid, and lets the
 * user refresh, configure and copy that list. The constructor sets the grid's registry key and
 * query before the form loads. Load runs the query and restores the saved column widths and
 * settings, and FormClosing saves them again under the same key. The three buttons call straight
 * into the grid.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Telvotia;
using Telvotia.Grid;

namespace FakturowanieSeryjne
{
    public class OknoGlowne : Form
    {
        private SqlConnection _sqlConn;
        private BriralorGrid gridKontrahenci;
        private Button btnOdswiez;
        private Button btnParametry;
        private Button btnKopiuj;

        public OknoGlowne(SqlConnection sqlConn)
        {
            _sqlConn = sqlConn;
            InitializeComponent();
            // The key includes the running executable's name, so each program keeps its own
            // settings for this window.
            this.gridKontrahenci.setKeyName("Telvotia\\" + BriralorApplication.getInstance().GetName() + "\\OknoGlowne");
            // The feature id is looked up once, here, and concatenated into the query text, so
            // every later refresh uses that same id.
            this.gridKontrahenci.SetQuery("SELECT kh_Id, kh_Symbol FROM kh__Kontrahent WHERE kh_Id IN " +
                "(SELECT ck_IdKhnt FROM kh_CechaKh WHERE ck_IdCecha = " + FSeryjneData.GetIdCechySeryjnej(sqlConn) + ") ORDER BY kh_Symbol");
        }

        private void InitializeComponent()
        {
            this.gridKontrahenci = new Telvotia.Grid.BriralorGrid();
            this.btnOdswiez = new System.Windows.Forms.Button();
            this.btnParametry = new System.Windows.Forms.Button();
            this.btnKopiuj = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // gridKontrahenci
            //
            this.gridKontrahenci.AllowUserToAddRows = false;
            this.gridKontrahenci.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gridKontrahenci.Location = new System.Drawing.Point(12, 12);
            this.gridKontrahenci.Name = "gridKontrahenci";
            this.gridKontrahenci.ReadOnly = true;
            this.gridKontrahenci.Size = new System.Drawing.Size(560, 308);
            this.gridKontrahenci.TabIndex = 0;
            //
            // btnOdswiez
            //
            this.btnOdswiez.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOdswiez.Location = new System.Drawing.Point(335, 328);
            this.btnOdswiez.Name = "btnOdswiez";
            this.btnOdswiez.Size = new System.Drawing.Size(75, 23);
            this.btnOdswiez.TabIndex = 1;
            this.btnOdswiez.Text = "Odśwież";
            this.btnOdswiez.UseVisualStyleBackColor = true;
            this.btnOdswiez.Click += new System.EventHandler(this.btnOdswiez_Click);
            //
            // btnParametry
            //
            this.btnParametry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnParametry.Location = new System.Drawing.Point(416, 328);
            this.btnParametry.Name = "btnParametry";
            this.btnParametry.Size = new System.Drawing.Size(75, 23);
            this.btnParametry.TabIndex = 2;
            this.btnParametry.Text = "Parametry";
            this.btnParametry.UseVisualStyleBackColor = true;
            this.btnParametry.Click += new System.EventHandler(this.btnParametry_Click);
            //
            // btnKopiuj
            //
            this.btnKopiuj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnKopiuj.Location = new System.Drawing.Point(497, 328);
            this.btnKopiuj.Name = "btnKopiuj";
            this.btnKopiuj.Size = new System.Drawing.Size(75, 23);
            this.btnKopiuj.TabIndex = 3;
            this.btnKopiuj.Text = "Kopiuj";
            this.btnKopiuj.UseVisualStyleBackColor = true;
            this.btnKopiuj.Click += new System.EventHandler(this.btnKopiuj_Click);
            //
            // OknoGlowne
            //
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.gridKontrahenci);
            this.Controls.Add(this.btnOdswiez);
            this.Controls.Add(this.btnParametry);
            this.Controls.Add(this.btnKopiuj);
            this.Name = "OknoGlowne";
            this.Text = "Fakturowanie seryjne - kontrahenci seryjni";
            this.Load += new System.EventHandler(this.OknoGlowne_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OknoGlowne_FormClosing);
            this.ResumeLayout(false);
        }

        private void OknoGlowne_Load(object sender, EventArgs e)
        {
            // Widths and settings are restored only after RefreshGrid has filled the grid with the
            // query's columns.
            this.gridKontrahenci.RefreshGrid(_sqlConn);
            this.gridKontrahenci.LoadColumnsWidth();
            this.gridKontrahenci.LoadColumnSettings();
        }

        private void OknoGlowne_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.gridKontrahenci.SaveColumnsWidth();
            this.gridKontrahenci.SaveColumnSettings();
        }

        private void btnOdswiez_Click(object sender, EventArgs e)
        {
            this.gridKontrahenci.RefreshGrid(_sqlConn);
        }

        private void btnParametry_Click(object sender, EventArgs e)
        {
            this.gridKontrahenci.Parametry();
        }

        private void btnKopiuj_Click(object sender, EventArgs e)
        {
            this.gridKontrahenci.copyToClipboardDisplayed();
        }
    }
}
