/*
 * Shows the result of an SQL query in a DataGridView. The query text holds placeholders, and on
 * each build they are replaced with the current values of registered BriralorControl inputs.
 * Callers set the query with SetQuery and register controls with AddToControlsHashtable, then call
 * RefreshGrid or RefreshGridNoTimeout to fill the grid from a SqlConnection. Column widths, sort
 * order and per-column styles are saved to and restored from a subkey of HKCU\Software named by
 * setKeyName, so that name must be set before those methods run. The grid can also be copied to
 * the clipboard as tab-separated text, as raw values or as displayed text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Telvotia.Controls;
using Microsoft.Win32;
using System.Drawing;

namespace Telvotia.Grid
{
	public class BriralorGrid : DataGridView
	{
		/// <summary>
		/// Subkey name under HKCU\Software used by every registry method here; set through
		/// setKeyName.
		/// </summary>
		string _keyName;
		/// <summary>
		/// Query text with placeholders. It is never modified: each build replaces placeholders in
		/// a local copy.
		/// </summary>
		string _strQuery;
		/// <summary>
		/// Maps placeholder text (string keys) to the BriralorControl whose current value replaces
		/// it.
		/// </summary>
		Hashtable _briralorControls;
		public BriralorGrid()
		{
		    _briralorControls = new Hashtable();
		}

        public void SetQuery(string strQuery)
        {
            _strQuery = strQuery;
        }

        /// <summary>
        /// Opens a modal ParametryListy dialog that receives this grid through m_grid, and returns
        /// when the dialog closes.
        /// </summary>
        public void Parametry()
        {
            ParametryListy parametryForm = new ParametryListy();
            parametryForm.m_grid = this;
            parametryForm.ShowDialog();
        }


        public string GetGridSql()
        {

            string strSqlQuery = _strQuery;
            try
            {
                // Hashtable key order is not defined, so when one placeholder name contains
                // another, which of them is replaced first can vary.
                foreach (object strControlName in _briralorControls.Keys)
                {
                    BriralorControl selectedControl = (BriralorControl)_briralorControls[strControlName];

                    strSqlQuery = strSqlQuery.Replace(strControlName.ToString(), selectedControl.GetCurrentVal().ToString());
                }
                return strSqlQuery;
            }

            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Replaces placeholders as GetGridSql does, fills a new DataTable through SqlDataAdapter
        /// and binds it as DataSource in place of the previous data. Columns exist only after
        /// binding, so layout loaders that walk Columns are called after this.
        /// </summary>
        public void RefreshGrid(SqlConnection sqlConn)
        {
            string strSqlQuery = _strQuery;
            try
            {
                foreach (object strControlName in _briralorControls.Keys)
                {
                    BriralorControl selectedControl = (BriralorControl)_briralorControls[strControlName];
                    strSqlQuery = strSqlQuery.Replace(strControlName.ToString(), selectedControl.GetCurrentVal().ToString());
                }
                DataTable dTable = new DataTable();
                // Fill opens sqlConn itself if it is closed and closes it again afterwards; a
                // connection that is already open stays open.
                SqlDataAdapter adpt = new SqlDataAdapter(strSqlQuery, sqlConn);
                adpt.Fill(dTable);
                DataSource = dTable;
            }
            catch (Exception)
            {
                BriralorLog.getInstance().SimpleWriteToLogAppend("BŁĄD przy odświeżaniu grida: \n" + strSqlQuery, "Errors.txt", 0, true);
            }
        }
        /// <summary>
        /// Same as RefreshGrid, but sets the command timeout to 999999 seconds so long queries are
        /// not cut off at the default 30 seconds.
        /// </summary>
        public void RefreshGridNoTimeout(SqlConnection sqlConn)
        {
            string strSqlQuery = _strQuery;
            try
            {
                foreach (object strControlName in _briralorControls.Keys)
                {
                    BriralorControl selectedControl = (BriralorControl)_briralorControls[strControlName];
                    strSqlQuery = strSqlQuery.Replace(strControlName.ToString(), selectedControl.GetCurrentVal().ToString());
                }
                DataTable dTable = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter(strSqlQuery, sqlConn);
                adpt.SelectCommand.CommandTimeout = 999999;
                adpt.Fill(dTable);
                DataSource = dTable;
            }
            catch (Exception)
            {
                BriralorLog.getInstance().SimpleWriteToLogAppend("BŁĄD przy odświeżaniu grida: \n" + strSqlQuery, "Errors.txt", 0, true);
            }
        }


        /// <summary>
        /// Registers a control under the placeholder text it replaces. Hashtable.Add throws
        /// ArgumentException if that name is already registered.
        /// </summary>
        public void AddToControlsHashtable(BriralorControl control, string strName)
        {
            _briralorControls.Add(strName, control);
        }



        public void setKeyName(string strKeyName)
        {
            _keyName = strKeyName;
        }

        /// <summary>
        /// Writes each column's width as an int value named after the column, with spaces turned
        /// into underscores. It also writes the sort column name and SortOrder text when the grid
        /// is sorted; when it is not, an earlier saved sort stays. OpenSubKey returns null for a
        /// missing key, so the subkey must already exist, which LoadColumnsWidth and the
        /// column-settings methods create.
        /// </summary>
        public void SaveColumnsWidth()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            rk = rk.OpenSubKey(_keyName, true);
            foreach (DataGridViewColumn c in this.Columns)
            {
                rk.SetValue(c.Name.Replace(" ", "_"), c.Width);
            }
            if (this.SortedColumn != null)
            {
                rk.SetValue("SortColumn", this.SortedColumn.Name);
                rk.SetValue("SortOrder", this.SortOrder.ToString());
            }
        }
        /// <summary>
        /// Reads back what SaveColumnsWidth stored. CreateSubKey opens the subkey or creates it
        /// when missing, so on a first run no values are found and nothing changes.
        /// </summary>
        public void LoadColumnsWidth()
        {
            RegistryKey rk;
            rk = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            rk = rk.CreateSubKey(_keyName);
            string strSortColumn = rk.GetValue("SortColumn", "NONE").ToString();
            foreach (DataGridViewColumn c in this.Columns)
            {
                // Widths were written as ints, so they read back as ints; -1 marks a column with
                // no saved width.
                int w = (int)rk.GetValue(c.Name.Replace(" ", "_"), -1);
                if (c != null && w != -1)
                {
                    // Any exception from setting Width is ignored, and that column keeps its
                    // current width.
                    try
                    {
                        c.Width = w;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Sorting runs inside the loop once the saved sort column is reached. Any saved
                // order other than "Ascending" sorts descending, and with no saved sort the
                // default "NONE" is what column names are compared against.
                if (c.Name == strSortColumn)
                {
                    string strSortOrder = rk.GetValue("SortOrder", "Ascending").ToString();
                    if (strSortOrder == "Ascending")
                    {
                        this.Sort(c, ListSortDirection.Ascending);
                    }
                    else
                    {
                        this.Sort(c, ListSortDirection.Descending);
                    }
                }
            }
        }

        /// <summary>
        /// Right-aligns the named column and formats it with "n2": two decimals with group
        /// separators. Any failure, such as an unknown column name, is swallowed.
        /// </summary>
        public void SetCurrencyColumn(string strColumName)
        {
            try
            {
                this.Columns[strColumName].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                this.Columns[strColumName].DefaultCellStyle.Format = "n2";

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// For each column, opens or creates the subkey _keyName\&lt;column name&gt;. Each setting
        /// is applied only when a value is present, so a fresh key leaves the column as it is.
        /// </summary>
        public void LoadColumnSettings() //odczyt ustawień kolumn z rejestru
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey colReg;
            foreach (DataGridViewColumn c in this.Columns)
            {
                colReg = rk.CreateSubKey(_keyName + @"\" + c.Name);
                string strFontString = colReg.GetValue("Font", "").ToString();
                if (strFontString != "")
                {
                    // Font size falls back to 10 when only the font name was saved.
                    float fSize = float.Parse(colReg.GetValue("FontSize", "10").ToString());
                    Font setFont = new Font(strFontString, fSize);
                    c.DefaultCellStyle.Font = setFont;
                }
                string strHeaderText = colReg.GetValue("HeaderText", "").ToString();
                if (strHeaderText != "")
                {
                    c.HeaderText = strHeaderText;
                }
                string strHeaderFont = colReg.GetValue("HeaderFont", "").ToString();
                if (strHeaderFont != "")
                {
                    float fSize = float.Parse(colReg.GetValue("HeaderFontSize", "10").ToString());
                    Font setFont = new Font(strHeaderFont, fSize);
                    c.HeaderCell.Style.Font = setFont;
                }
                string strCellColor = colReg.GetValue("CellColor", "").ToString();
                // "0" is what SaveColumnSettings writes for an unset colour (Color.Empty gives
                // ARGB 0). Skipping it keeps the inherited colour instead of setting transparent
                // black.
                if (strCellColor != "" && strCellColor != "0")
                {
                    c.DefaultCellStyle.ForeColor = Color.FromArgb(int.Parse(strCellColor));
                }
                string strCellBackColor = colReg.GetValue("CellBackColor", "").ToString();
                if (strCellBackColor != "" && strCellBackColor != "0")
                {
                    c.DefaultCellStyle.BackColor = Color.FromArgb(int.Parse(strCellBackColor));
                }
                string strAlignment = colReg.GetValue("Alignment", "NotSet").ToString();
                // Only the three Middle alignments are restored; any other saved name, such as
                // TopLeft, is ignored.
                if (strAlignment != "NotSet")
                {
                    if (strAlignment == "MiddleLeft")
                    {
                        c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    }
                    if (strAlignment == "MiddleCenter")
                    {
                        c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    }
                    if (strAlignment == "MiddleRight")
                    {
                        c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    }
                }

                string strHeaderAlignment = colReg.GetValue("HeaderAlignment", "NotSet").ToString();
                if (strHeaderAlignment != "NotSet")
                {
                    if (strHeaderAlignment == "MiddleLeft")
                    {
                        c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    }
                    if (strHeaderAlignment == "MiddleCenter")
                    {
                        c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    }
                    if (strHeaderAlignment == "MiddleRight")
                    {
                        c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    }
                }

                string strFormat = colReg.GetValue("Format", "").ToString();
                if (strFormat != "")
                {
                    c.DefaultCellStyle.Format = strFormat;
                }
                // The fallback is the column's current visibility, so a missing value leaves it
                // unchanged. Boolean.Parse reads the "True"/"False" text that SetValue writes for
                // a bool.
                string strVisible = "";
                if (c.Visible)
                {
                    strVisible = colReg.GetValue("Visible", "true").ToString();
                }
                else
                {
                    strVisible = colReg.GetValue("Visible", "false").ToString();
                }
                c.Visible = Boolean.Parse(strVisible);
            }
        }

        /// <summary>
        /// Writes the settings LoadColumnSettings reads, one subkey per column name. Values that
        /// are not int or string, such as the header alignment enum and the Visible bool, are
        /// stored as their ToString text, for example MiddleRight or True.
        /// </summary>
        public void SaveColumnSettings()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey colReg;
            foreach (DataGridViewColumn c in this.Columns)
            {
                colReg = rk.CreateSubKey(_keyName + @"\" + c.Name);
                colReg.SetValue("HeaderAlignment", c.HeaderCell.Style.Alignment);
                colReg.SetValue("Alignment", c.DefaultCellStyle.Alignment.ToString());
                colReg.SetValue("HeaderText", c.HeaderText);
                colReg.SetValue("Format", c.DefaultCellStyle.Format);
                colReg.SetValue("Visible", c.Visible);
                // Font entries are written only when a font is set, so an entry from an earlier
                // save stays after its font is cleared.
                if (c.HeaderCell.Style.Font != null)
                {
                    colReg.SetValue("HeaderFont", c.HeaderCell.Style.Font.Name);
                    colReg.SetValue("HeaderFontSize", c.HeaderCell.Style.Font.Size);
                }
                if (c.DefaultCellStyle.Font != null)
                {
                    colReg.SetValue("Font", c.DefaultCellStyle.Font.Name);
                    colReg.SetValue("FontSize", c.DefaultCellStyle.Font.Size);
                }
                // Colours are stored as ARGB integers in text form; an unset colour gives "0".
                colReg.SetValue("CellColor", c.DefaultCellStyle.ForeColor.ToArgb().ToString());
                colReg.SetValue("CellBackColor", c.DefaultCellStyle.BackColor.ToArgb().ToString());
            }
        }

        /// <summary>
        /// Copies the whole grid as tab-separated raw cell values and shows the wait cursor
        /// meanwhile. Passing true keeps the data on the clipboard after the application exits.
        /// </summary>
        public void copyToClipboard()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Clipboard.SetDataObject(lfGridToString(this), true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        /// <summary>
        /// Same as copyToClipboard, but uses each cell's FormattedValue, so column Format strings
        /// such as "n2" apply.
        /// </summary>
        public void copyToClipboardDisplayed()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Clipboard.SetDataObject(lfGridDisplayToString(this), true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }


        /// <summary>
        /// Builds a header line of visible column HeaderTexts, then one line per row of visible
        /// cell values. Every cell is followed by a tab and every line ends in CRLF. An empty grid
        /// gives an empty string, and a null value becomes empty text.
        /// </summary>
        string lfGridToString(DataGridView dgv)
        {
            StringBuilder strTemp = new StringBuilder();
            if (dgv.RowCount > 0)
            {
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if (dgv.Columns[i].Visible)
                    {
                        strTemp.Append(dgv.Columns[i].HeaderText + "\t");
                    }
                }
                strTemp.Append("\r\n");

                foreach (DataGridViewRow row in dgv.Rows)
                {
                    for (int i = 0; i < dgv.Columns.Count; i++)
                    {
                        if (dgv.Columns[i].Visible)
                        {
                            if (row.Cells[i].ValueType == typeof(string))
                            {
                                strTemp.Append(row.Cells[i].Value + "\t");
                            }
                            else
                            {
                                strTemp.Append(Convert.ToString(row.Cells[i].Value) + "\t");
                            }
                        }
                    }
                    strTemp.Append("\r\n");
                }
            }
            return strTemp.ToString();
        }
        /// <summary>
        /// Same layout as lfGridToString, but each cell contributes the text of its FormattedValue.
        /// </summary>
        string lfGridDisplayToString(DataGridView dgv)
        {
            StringBuilder strTemp = new StringBuilder();
            if (dgv.RowCount > 0)
            {
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    if (dgv.Columns[i].Visible)
                    {
                        strTemp.Append(dgv.Columns[i].HeaderText + "\t");
                    }
                }
                strTemp.Append("\r\n");

                foreach (DataGridViewRow row in dgv.Rows)
                {
                    for (int i = 0; i < dgv.Columns.Count; i++)
                    {
                        if (dgv.Columns[i].Visible)
                        {
                            if (row.Cells[i].ValueType == typeof(string))
                            {
                                strTemp.Append(row.Cells[i].FormattedValue.ToString() + "\t");
                            }
                            else
                            {
                                strTemp.Append(row.Cells[i].FormattedValue.ToString() + "\t");
                            }
                        }
                    }
                    strTemp.Append("\r\n");
                }
            }
            return strTemp.ToString();
        }



	}



}
