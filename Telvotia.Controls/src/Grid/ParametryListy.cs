/*
 * Dialog for editing a grid's columns. m_grid must be set before the form is shown, because Load
 * lists its column names in Columns order, and picking one binds that column and its default cell
 * style to the two property grids. OK saves the grid's column settings and closes. Cancel saves
 * nothing, but edits made through the property grids are already on the grid's columns.
 */
using System;
using System.Windows.Forms;

namespace Telvotia.Grid
{
    public class ParametryListy : Form
    {
        public BriralorGrid m_grid;
        private ListBox lstKolumny;
        private PropertyGrid propKolumna;
        private PropertyGrid propStyl;
        private Button btnOK;
        private Button btnCancel;

        public ParametryListy()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lstKolumny = new System.Windows.Forms.ListBox();
            this.propKolumna = new System.Windows.Forms.PropertyGrid();
            this.propStyl = new System.Windows.Forms.PropertyGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lstKolumny
            //
            this.lstKolumny.Location = new System.Drawing.Point(12, 12);
            this.lstKolumny.Name = "lstKolumny";
            this.lstKolumny.Size = new System.Drawing.Size(180, 368);
            this.lstKolumny.TabIndex = 0;
            this.lstKolumny.SelectedIndexChanged += new System.EventHandler(this.lstKolumny_SelectedIndexChanged);
            //
            // propKolumna
            //
            this.propKolumna.Location = new System.Drawing.Point(198, 12);
            this.propKolumna.Name = "propKolumna";
            this.propKolumna.Size = new System.Drawing.Size(330, 180);
            this.propKolumna.TabIndex = 1;
            //
            // propStyl
            //
            this.propStyl.Location = new System.Drawing.Point(198, 200);
            this.propStyl.Name = "propStyl";
            this.propStyl.Size = new System.Drawing.Size(330, 180);
            this.propStyl.TabIndex = 2;
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(372, 388);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(453, 388);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Anuluj";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // ParametryListy
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(540, 420);
            this.Controls.Add(this.lstKolumny);
            this.Controls.Add(this.propKolumna);
            this.Controls.Add(this.propStyl);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "ParametryListy";
            this.Text = "Parametry listy";
            this.Load += new System.EventHandler(this.ParametryListy_Load);
            this.ResumeLayout(false);
        }

        private void ParametryListy_Load(object sender, EventArgs e)
        {
            foreach (DataGridViewColumn c in m_grid.Columns)
            {
                this.lstKolumny.Items.Add(c.Name);
            }
        }

        private void lstKolumny_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.propKolumna.SelectedObject = m_grid.Columns[this.lstKolumny.SelectedIndex];
            this.propStyl.SelectedObject = m_grid.Columns[this.lstKolumny.SelectedIndex].DefaultCellStyle;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            m_grid.SaveColumnSettings();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
