/*
 * Dialog that collects SQL Server connection parameters, opens a connection and hands it back to
 * the caller through public fields. The caller sets _type, _bUzyjSfery, _DodatkowePolaczenie and
 * the other public fields before the form loads. LogForm_Load then reads the saved values from a
 * per-application key under HKCU\Software\Telvotia and fills the controls. The connect button
 * builds the connection through Sql.PrepareConnection, adding the GT operator credentials when GT
 * is used. On success it writes the entered values back to the same key and closes with
 * DialogResult.OK, leaving the open connection in _sqlConn and any GT object in _objGT.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Data.Sql;
using System.Data.SqlClient;
using Telvotia;
using Telvotia.DBUtils;
using InsERT;
using Telvotia.Controls;

namespace Telvotia.Forms
{
    public class LogForm : Form
    {
        
        /// <summary>
        /// Modes for _type: LOG_AUTOMATICALLY and SHOW_FILLED_DIALOG fill the controls from the
        /// registry, while SHOW_EMPTY_DIALOG leaves them blank.
        /// </summary>
        private const int LOG_AUTOMATICALLY=0;
        private const int SHOW_EMPTY_DIALOG=1;
        private const int SHOW_FILLED_DIALOG=2;
        private Label lblPolaczenie;
        private Label label11;
        private Button btnConnect;
        private TextBox txtHaslo;
        private TextBox txtUzytkownik;
        private Label label5;
        private Label label8;
        private BriralorTextBox txtGTPass;
        private BriralorTextBox txtGTUser;
        private Label lblGTPass;
        private Label lblGTUser;
        private GroupBox groupBox1;
        private Button btnCancel;
        private CheckBox chAutentykacjaWindows;
        private Label label6;
        private TextBox txtBaza;
        private Label label7;
        private TextBox txtSerwer;
        private IContainer components;


        /// <summary>
        /// Result of the dialog: it is non-null only after a successful connect and is reset to
        /// null after each failed attempt.
        /// </summary>
        public SqlConnection _sqlConn;
        public InsERT.ProduktEnum _eSfera;               //którą wersje Subiekta wykorzystywać
        public bool _bUzyjSfery;                         //czy podstawić obiekt połączenia do Sfery
        public object _objGT;                            //obiekt GT staje się wynikiem połączenia jak dodatkowo uruchomiliśmy Subiekta

        public bool _bPolaczenieSferyKonieczne;               //jeżeli nie ma połączenia do serwera Sfery, to czy pojawi się połączenie do serwera bez Sfery? Czy też nie ma połączenia
        /// <summary>
        /// Suffix added to the registry key name, so several connections of one application keep
        /// separate saved settings; it must be set before the form loads.
        /// </summary>
        public string _DodatkowePolaczenie; 
        /// <summary>
        /// Holds one of the three mode constants; it is read only in LogForm_Load, so changing it
        /// after loading has no effect.
        /// </summary>
        public int _type;

        public LogForm()
        {
            this._bPolaczenieSferyKonieczne = false;		
            this._DodatkowePolaczenie = "";
            this._objGT = null;
            this._bUzyjSfery = false;
            this._eSfera = InsERT.ProduktEnum.gtaProduktSubiekt;
            this._type = SHOW_FILLED_DIALOG;

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPolaczenie = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.txtHaslo = new System.Windows.Forms.TextBox();
            this.txtUzytkownik = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chAutentykacjaWindows = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtBaza = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtSerwer = new System.Windows.Forms.TextBox();
            this.lblGTUser = new System.Windows.Forms.Label();
            this.lblGTPass = new System.Windows.Forms.Label();
            this.txtGTPass = new Telvotia.Controls.BriralorTextBox();
            this.txtGTUser = new Telvotia.Controls.BriralorTextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // lblPolaczenie
            //
            this.lblPolaczenie.AutoSize = true;
            this.lblPolaczenie.Location = new System.Drawing.Point(120, 241);
            this.lblPolaczenie.Name = "lblPolaczenie";
            this.lblPolaczenie.Size = new System.Drawing.Size(36, 13);
            this.lblPolaczenie.TabIndex = 14;
            this.lblPolaczenie.Text = "BRAK";
            this.lblPolaczenie.Visible = false;
            //
            // label11
            //
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(18, 241);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(96, 13);
            this.label11.TabIndex = 13;
            this.label11.Text = "Status połączenia:";
            this.label11.Visible = false;
            //
            // btnConnect
            //
            this.btnConnect.Location = new System.Drawing.Point(236, 236);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 23);
            this.btnConnect.TabIndex = 15;
            this.btnConnect.Text = "Połącz";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            //
            // txtHaslo
            //
            this.txtHaslo.Location = new System.Drawing.Point(89, 130);
            this.txtHaslo.Name = "txtHaslo";
            this.txtHaslo.PasswordChar = '*';
            this.txtHaslo.Size = new System.Drawing.Size(224, 20);
            this.txtHaslo.TabIndex = 8;
            //
            // txtUzytkownik
            //
            this.txtUzytkownik.Location = new System.Drawing.Point(89, 103);
            this.txtUzytkownik.Name = "txtUzytkownik";
            this.txtUzytkownik.Size = new System.Drawing.Size(224, 20);
            this.txtUzytkownik.TabIndex = 6;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 133);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(39, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "Hasło:";
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(18, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(43, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Serwer:";
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.txtGTPass);
            this.groupBox1.Controls.Add(this.txtGTUser);
            this.groupBox1.Controls.Add(this.lblGTPass);
            this.groupBox1.Controls.Add(this.lblGTUser);
            this.groupBox1.Controls.Add(this.btnCancel);
            this.groupBox1.Controls.Add(this.lblPolaczenie);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.btnConnect);
            this.groupBox1.Controls.Add(this.chAutentykacjaWindows);
            this.groupBox1.Controls.Add(this.txtHaslo);
            this.groupBox1.Controls.Add(this.txtUzytkownik);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.txtBaza);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.txtSerwer);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Location = new System.Drawing.Point(1, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(403, 265);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Logowanie";
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(317, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "Anuluj";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // chAutentykacjaWindows
            //
            this.chAutentykacjaWindows.AutoSize = true;
            this.chAutentykacjaWindows.Location = new System.Drawing.Point(21, 52);
            this.chAutentykacjaWindows.Name = "chAutentykacjaWindows";
            this.chAutentykacjaWindows.Size = new System.Drawing.Size(135, 17);
            this.chAutentykacjaWindows.TabIndex = 2;
            this.chAutentykacjaWindows.Text = "Autentykacja Windows";
            this.chAutentykacjaWindows.UseVisualStyleBackColor = true;
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(18, 106);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Użytkownik:";
            //
            // txtBaza
            //
            this.txtBaza.Location = new System.Drawing.Point(89, 75);
            this.txtBaza.Name = "txtBaza";
            this.txtBaza.Size = new System.Drawing.Size(224, 20);
            this.txtBaza.TabIndex = 4;
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(18, 78);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(34, 13);
            this.label7.TabIndex = 3;
            this.label7.Text = "Baza:";
            //
            // txtSerwer
            //
            this.txtSerwer.Location = new System.Drawing.Point(89, 26);
            this.txtSerwer.Name = "txtSerwer";
            this.txtSerwer.Size = new System.Drawing.Size(224, 20);
            this.txtSerwer.TabIndex = 1;
            //
            // lblGTUser
            //
            this.lblGTUser.AutoSize = true;
            this.lblGTUser.Location = new System.Drawing.Point(18, 185);
            this.lblGTUser.Name = "lblGTUser";
            this.lblGTUser.Size = new System.Drawing.Size(160, 13);
            this.lblGTUser.TabIndex = 9;
            this.lblGTUser.Text = "Użytkownik programu (operator):";
            //
            // lblGTPass
            //
            this.lblGTPass.AutoSize = true;
            this.lblGTPass.Location = new System.Drawing.Point(18, 207);
            this.lblGTPass.Name = "lblGTPass";
            this.lblGTPass.Size = new System.Drawing.Size(87, 13);
            this.lblGTPass.TabIndex = 11;
            this.lblGTPass.Text = "Hasło operatora:";
            //
            // txtGTPass
            //
            this.txtGTPass.Location = new System.Drawing.Point(184, 204);
            this.txtGTPass.Name = "txtGTPass";
            this.txtGTPass.PasswordChar = '*';
            this.txtGTPass.Size = new System.Drawing.Size(129, 20);
            this.txtGTPass.TabIndex = 12;
            //
            // txtGTUser
            //
            this.txtGTUser.Location = new System.Drawing.Point(184, 182);
            this.txtGTUser.Name = "txtGTUser";
            this.txtGTUser.Size = new System.Drawing.Size(129, 20);
            this.txtGTUser.TabIndex = 10;
            //
            // LogForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 269);
            this.Controls.Add(this.groupBox1);
            this.Name = "LogForm";
            this.Text = "Parametry serwera";
            this.Load += new System.EventHandler(this.LogForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds a connection string and opens it into _sqlConn. When bAutentykacja is true it
        /// uses SSPI login and ignores the user and password. Otherwise an empty password is left
        /// out: user "sa", server "srv" and base "db" give "user id=sa;data source=srv;initial
        /// catalog=db;". An empty server or base returns false before _sqlConn is touched.
        /// </summary>
        private bool Polacz(string strSerwer, string strBaza,bool bAutentykacja,string strUzytkownik,string strHaslo)
        {
            string strConnection="";
            if (strSerwer == "" || strBaza == "")
            {
                return false;
            }
            if (bAutentykacja == true)
            {
                strConnection = "integrated security=SSPI;data source=" + strSerwer + ";persist security info=False;initial catalog=" + strBaza + ";";
            }
            else
            {
                if (strHaslo == "")
                {
                    strConnection = "user id=" + strUzytkownik + ";data source=" + strSerwer + ";initial catalog=" +
                        strBaza + ";";
                }
                else
                {
                    strConnection = "user id=" + strUzytkownik + ";password=" + strHaslo + ";data source=" + strSerwer +
                        ";initial catalog=" + strBaza + ";";
                }
            }
            try
            {
                _sqlConn = new SqlConnection(strConnection);
                _sqlConn.Open();
                return true;
            }
            catch (Exception e)
            {
                // The failure goes to Polaczenie.txt and _sqlConn is cleared, so callers only need
                // the returned bool.
                BriralorLog.getInstance().SimpleWriteToLogAppend("błąd połączenia " + strSerwer + " " + strBaza + " " + e.Message,
                                                             "Polaczenie.txt", LOG_AUTOMATICALLY, true);
                _sqlConn = null;
                return false;
            }
        }

        private void SaveSettings()
        {
            RegistryKey regSoft = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // OpenSubKey does not create the key, so this relies on LogForm_Load having created it
            // with CreateSubKey under the same name.
            regSoft = regSoft.OpenSubKey("Telvotia\\" + BriralorApplication.getInstance().GetName() + this._DodatkowePolaczenie, true);
            regSoft.SetValue("Serwer", this.txtSerwer.Text);
            regSoft.SetValue("Baza", this.txtBaza.Text);
            // The checkbox is stored as 1 or 0, matching the int cast and the == 1 test in
            // LogForm_Load.
            regSoft.SetValue("Autentykacja", (this.chAutentykacjaWindows.Checked == true ? 1 : 0));
            regSoft.SetValue("Uzytkownik", this.txtUzytkownik.Text);
            // Both passwords go through ScramblePass here and are read back with UnScramblePass.
            regSoft.SetValue("Haslo", Telvotia.Utlis.ScramblePass(this.txtHaslo.Text));
            regSoft.SetValue("GTUser", this.txtGTUser.Text);
            regSoft.SetValue("GTPass", Telvotia.Utlis.ScramblePass(this.txtGTPass.Text));
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (this._bUzyjSfery == true)
            {
                // The first attempt includes the GT operator credentials and may also fill _objGT
                // through the ref argument.
                this._sqlConn = Sql.PrepareConnection(this.txtSerwer.Text, this.txtBaza.Text, this.txtUzytkownik.Text, this.txtHaslo.Text, this.chAutentykacjaWindows.Checked, this._eSfera, this.txtGTUser.Text, this.txtGTPass.Text, ref this._objGT);
                // On a null result the plain connection is tried instead and _objGT is dropped.
                // When _bPolaczenieSferyKonieczne is set, even a working plain connection is
                // discarded and the dialog stays open.
                if (this._sqlConn == null)
                {
                    this._sqlConn = Sql.PrepareConnection(this.txtSerwer.Text, this.txtBaza.Text, this.txtUzytkownik.Text, this.txtHaslo.Text, this.chAutentykacjaWindows.Checked);
                    this._objGT = null;
                    if (this._bPolaczenieSferyKonieczne == true)
                    {
                        Utlis.ShowWarning("Brak licencji Sfery");
                        this._sqlConn = null;
                        return;
                    }
                }
            }
            else
            {
                this._sqlConn = Sql.PrepareConnection(this.txtSerwer.Text, this.txtBaza.Text, this.txtUzytkownik.Text, this.txtHaslo.Text, this.chAutentykacjaWindows.Checked);
            }
            // Settings are saved only after a connection succeeds, so values that failed to
            // connect never overwrite the stored ones.
            if (this._sqlConn != null)
            {
                this.SaveSettings();
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            Utlis.ShowWarning("Błąd połączenia z bazą danych");
            this._sqlConn = null;
            return;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it; _sqlConn keeps whatever it held.
            this.DialogResult = DialogResult.Cancel;
        }

        private void LogForm_Load(object sender, EventArgs e)
        {
            //odczyt z rejestru parametrów połączenia
            RegistryKey regSoft = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // CreateSubKey opens the key or creates it empty, so on first run every GetValue below
            // falls back to its default.
            regSoft = regSoft.CreateSubKey("Telvotia\\" + BriralorApplication.getInstance().GetName() + this._DodatkowePolaczenie);
            string serwer = (string)regSoft.GetValue("Serwer", "");
            string baza = (string)regSoft.GetValue("Baza", "");
            // The (int) cast expects a numeric value, which is how SaveSettings writes it.
            int autentykacja = (int)regSoft.GetValue("Autentykacja", 0);
            string uzytkownik = (string)regSoft.GetValue("Uzytkownik", "");
            string haslo = Utlis.UnScramblePass((string)regSoft.GetValue("Haslo", ""));


            //wczytanie z rejestru ostatnich parametrów ustawień serwera bazy danych
            if (this._type == LOG_AUTOMATICALLY || this._type == SHOW_FILLED_DIALOG)
            {
                this.txtSerwer.Text = serwer;
                this.txtBaza.Text = baza;
                this.txtUzytkownik.Text = uzytkownik;
                this.txtHaslo.Text = haslo;
                this.chAutentykacjaWindows.Checked = autentykacja == 1;
            }

            // Operator fields are shown and loaded only when GT is used, and they are filled
            // whatever _type is.
            if (this._bUzyjSfery == false)
            {
                this.lblGTPass.Visible = false;
                this.lblGTUser.Visible = false;
                this.txtGTPass.Visible = false;
                this.txtGTUser.Visible = false;
            }
            else
            {
                this.txtGTUser.Text = (string)regSoft.GetValue("GTUser", "");
                this.txtGTPass.Text = Utlis.UnScramblePass((string)regSoft.GetValue("GTPass", ""));
            }
        }
    }
}
