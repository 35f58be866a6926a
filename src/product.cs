/*
 * Defines a numeric row comparer for DataGridView sorting and a product record that keeps its
 * values as strings. The comparer parses one column's cell text in each row as a decimal. It
 * reverses the result when that column's header shows a descending glyph.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

namespace PELSAVEL.TopCoins
{
    public class DataGridViewComparer : IComparer
    {
        private DataGridViewColumn m_Column;

        public DataGridViewComparer(DataGridViewColumn p_Column)
        {
            m_Column = p_Column;
        }

        int IComparer.Compare(object x, object y)
        {
            // With no column set, every comparison reports the first row as smaller.
            if (m_Column == null)
            {
                return -1;
            }
            decimal one;
            // Text that fails to parse leaves the value at 0, so "abc" sorts equal to "0".
            decimal.TryParse(((DataGridViewRow)x).Cells[m_Column.Name].Value.ToString(), out one);
            decimal two;
            decimal.TryParse(((DataGridViewRow)y).Cells[m_Column.Name].Value.ToString(), out two);
            int result = one.CompareTo(two);
            if (m_Column.HeaderCell.SortGlyphDirection == SortOrder.Descending)
            {
                return result * -1;
            }
            return result;
        }
    }
    public class product
    {
        public int left = 0;
        public string categoryid = string.Empty;
        public string coins = string.Empty;
        public string freight = string.Empty;
        public string image = string.Empty;
        public Image LocalImage;
        public string name = string.Empty;
        public string sales = string.Empty;
        public string url = string.Empty;
        public string categoryname = string.Empty;
    }
}
