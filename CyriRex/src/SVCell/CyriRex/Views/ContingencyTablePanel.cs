/*
 * Renders a square matrix of counts into a read-only grid, replacing the columns set up by the
 * designer. Rows follow the first array index and columns the second, and a diagonal cell counts
 * as correct. Each row gets its total, off-diagonal count and error percentage on the right. Each
 * column gets the same three figures in three extra rows at the bottom. The grand totals sit at
 * the lower right. Percentages show two decimals and fall back to 0.00 when the divisor is zero.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SVCell.CyriRex.Views
{
    public partial class ContingencyTablePanel : UserControl
    {
        public ContingencyTablePanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// theCntTable must be at least numCategories by numCategories, and labelNames must hold at
        /// least numCategories entries; anything smaller throws IndexOutOfRangeException. The
        /// method always returns true, including for a null table, in which case the grid is left
        /// unchanged.
        /// </summary>
        public bool displayContingencyTable(int[,] theCntTable
                                            , int numCategories
                                            , string[] labelNames)
        {
            if (theCntTable == null)
            {
                return true;
            }
            
            int i = 0;
            int j = 0;

            int temp1, temp2;
            int n_row, n_cce, n_nce, n_err;
            double error;

            ctTableDataGridView.Rows.Clear();
            // Clearing the columns drops the two designer columns, so setting ColumnCount then
            // creates plain text columns.
            ctTableDataGridView.Columns.Clear();
            // The layout is one label column, then numCategories count columns, then #Total,
            // #Error and Error % columns; with 3 categories that makes 7 columns, indexed 0 to 6.
            ctTableDataGridView.ColumnCount = numCategories + 4;

            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.Font = new Font("Arial", 8, FontStyle.Bold);
            ctTableDataGridView.ColumnHeadersDefaultCellStyle = style;

            ctTableDataGridView.Columns[0].Name = "Category";
            ctTableDataGridView.Columns[0].Width = 70;
            for (i = 0; i < numCategories; i++)
            {
                ctTableDataGridView.Columns[i + 1].Name = labelNames[i];
                ctTableDataGridView.Columns[i + 1].Width = 60;
            }
            ctTableDataGridView.Columns[numCategories + 1].Name = "#Total";            
            ctTableDataGridView.Columns[numCategories + 1].Width = 60;
            ctTableDataGridView.Columns[numCategories + 2].Name = "#Error";
            ctTableDataGridView.Columns[numCategories + 2].Width = 60;
            ctTableDataGridView.Columns[numCategories + 3].Name = "Error %";
            ctTableDataGridView.Columns[numCategories + 3].Width = 60;

            // Adds one row per category plus the three summary rows. AllowUserToAddRows is false,
            // so no placeholder new-row shifts these indexes.
            ctTableDataGridView.Rows.Add(numCategories + 3);

            for (i = 0; i < numCategories; i++)
            {
                ctTableDataGridView.Rows[i].Cells[0].Value = labelNames[i];
                ctTableDataGridView.Rows[i].Cells[0].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[i].Cells[0].Style.Font = style.Font;
            }

            ctTableDataGridView.Rows[numCategories].Cells[0].Value = "#Total";
            ctTableDataGridView.Rows[numCategories].Cells[0].Style.BackColor = SystemColors.Control;
            ctTableDataGridView.Rows[numCategories].Cells[0].Style.Font = style.Font;
            ctTableDataGridView.Rows[numCategories + 1].Cells[0].Value = "#Error";            
            ctTableDataGridView.Rows[numCategories + 1].Cells[0].Style.BackColor = SystemColors.Control;
            ctTableDataGridView.Rows[numCategories + 1].Cells[0].Style.Font = style.Font;
            ctTableDataGridView.Rows[numCategories + 2].Cells[0].Value = "Error %";
            ctTableDataGridView.Rows[numCategories + 2].Cells[0].Style.BackColor = SystemColors.Control;
            ctTableDataGridView.Rows[numCategories + 2].Cells[0].Style.Font = style.Font;

            // Per-row pass: temp1 sums row i across all columns, and temp2 sums only its
            // off-diagonal cells. For example, row values 5, 1, 2 with i = 0 give temp1 = 8, temp2
            // = 3 and error = 3 * 100 / 8 = 37.50 %.
            for (i = 0; i < numCategories; i++)
            {
                temp1 = 0;
                temp2 = 0;
                for (j = 0; j < numCategories; j++)
                {
                    ctTableDataGridView.Rows[i].Cells[j + 1].Value = theCntTable[i, j].ToString();
                    ctTableDataGridView.Rows[i].Cells[j + 1].Style.BackColor = SystemColors.ControlLightLight;
                    ctTableDataGridView.Rows[i].Cells[j + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    temp1 = temp1 + theCntTable[i, j];
                    if (i != j)
                    {
                        temp2 = temp2 + theCntTable[i, j];
                    }
                }

                // The cast to double before dividing avoids integer division. An all-zero row
                // shows 0.00 % instead of dividing by zero.
                error = 0.0;
                if (temp1 != 0)
                    error = (double)temp2 * 100 / temp1;
                    
                ctTableDataGridView.Rows[i].Cells[numCategories + 1].Value = temp1.ToString();
                ctTableDataGridView.Rows[i].Cells[numCategories + 1].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[i].Cells[numCategories + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                ctTableDataGridView.Rows[i].Cells[numCategories + 2].Value = temp2.ToString();
                ctTableDataGridView.Rows[i].Cells[numCategories + 2].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[i].Cells[numCategories + 2].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                ctTableDataGridView.Rows[i].Cells[numCategories + 3].Value = error.ToString("0.00") + " %";
                ctTableDataGridView.Rows[i].Cells[numCategories + 3].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[i].Cells[numCategories + 3].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }

            n_row = 0;
            n_err = 0;
            // The per-column pass mirrors the row pass: n_cce sums column j, n_nce sums its
            // off-diagonal cells, and the results fill the three summary rows under column j+1.
            for (j = 0; j < numCategories; j++)
            {
                n_cce = 0;
                n_nce = 0;
                for (i = 0; i < numCategories; i++)
                {
                    n_cce = n_cce + theCntTable[i, j];
                    if (i != j)
                    {
                        n_nce = n_nce + theCntTable[i, j];
                    }
                }

                error = 0.0;
                if (n_cce != 0)
                    error = (double)n_nce * 100 / n_cce;
          
                // Accumulating the column sums gives the same grand total and error count the row
                // sums would, since both passes cover every cell once.
                n_row = n_row + n_cce;
                n_err = n_err + n_nce;
                ctTableDataGridView.Rows[numCategories].Cells[j + 1].Value = n_cce.ToString();
                ctTableDataGridView.Rows[numCategories].Cells[j + 1].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[numCategories].Cells[j + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                ctTableDataGridView.Rows[numCategories + 1].Cells[j + 1].Value = n_nce.ToString();
                ctTableDataGridView.Rows[numCategories + 1].Cells[j + 1].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[numCategories + 1].Cells[j + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                ctTableDataGridView.Rows[numCategories + 2].Cells[j + 1].Value = error.ToString("0.00") + " %";
                ctTableDataGridView.Rows[numCategories + 2].Cells[j + 1].Style.BackColor = SystemColors.ControlLight;
                ctTableDataGridView.Rows[numCategories + 2].Cells[j + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }

            // Overall error is off-diagonal cells divided by all cells; 2 off-diagonal out of 10
            // shows 20.00 %.
            error = 0.0;
            if (n_row > 0)
                error = (double)n_err * 100 / n_row;

            // The grand figures fill the diagonal of the bottom-right 3x3 block: the total under
            // #Total, the errors under #Error and the percentage under Error %. The other six
            // cells of that block stay empty.
            ctTableDataGridView.Rows[numCategories].Cells[numCategories + 1].Value = n_row.ToString();
            ctTableDataGridView.Rows[numCategories].Cells[numCategories + 1].Style.BackColor = SystemColors.ControlLightLight;
            ctTableDataGridView.Rows[numCategories].Cells[numCategories + 1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            ctTableDataGridView.Rows[numCategories + 1].Cells[numCategories + 2].Value =
                n_err.ToString();
            ctTableDataGridView.Rows[numCategories + 1].Cells[numCategories + 2].Style.BackColor = SystemColors.ControlLightLight;
            ctTableDataGridView.Rows[numCategories + 1].Cells[numCategories + 2].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            ctTableDataGridView.Rows[numCategories + 2].Cells[numCategories + 3].Value = error.ToString("0.00") + " %";
            ctTableDataGridView.Rows[numCategories + 2].Cells[numCategories + 3].Style.BackColor = SystemColors.ControlLightLight;
            ctTableDataGridView.Rows[numCategories + 2].Cells[numCategories + 3].Style.Alignment = DataGridViewContentAlignment.MiddleRight;

            return true;
        }
    }
}
