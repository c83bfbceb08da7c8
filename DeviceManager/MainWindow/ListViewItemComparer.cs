using System.Collections;
using System.Windows.Forms;

namespace ObvaRo.DeviceManager.MainWindow
{
    /// <summary>
    /// Sorts ListView items by the text of one column, ascending or descending.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        private readonly int column;
        private readonly SortOrder order;

        public ListViewItemComparer(int column, SortOrder order)
        {
            this.column = column;
            this.order = order;
        }

        public int Compare(object x, object y)
        {
            // This is a culture-sensitive text compare, so "10" sorts before "9". The column index
            // must exist in both items.
            int result = string.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text);
            return order == SortOrder.Descending ? -result : result;
        }
    }
}
