using System;
using System.Collections;
using System.Windows.Forms;

namespace UITexMaker
{
    /// <summary>
    /// Orders the image list's rows by their Frame cell as a number, so frame 10 comes after frame 9.
    /// </summary>
    class DataGridViewRowComparer : IComparer
    {
        private SortOrder sortOrder;

        public DataGridViewRowComparer(SortOrder sortOrder)
        {
            this.sortOrder = sortOrder;
        }

        public int Compare(object x, object y)
        {
            Int32 nFrameX = Int32.Parse(((DataGridViewRow)x).Cells["ColumnFrame"].Value.ToString());
            Int32 nFrameY = Int32.Parse(((DataGridViewRow)y).Cells["ColumnFrame"].Value.ToString());
            // Descending order reverses the result; any other order is ascending.
            if (sortOrder == SortOrder.Descending)
                return nFrameY.CompareTo(nFrameX);
            return nFrameX.CompareTo(nFrameY);
        }
    }
}
