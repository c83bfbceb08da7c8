using System.Windows.Forms;

namespace ObvaRo.DeviceManager.ListViewExtender
{
    /// <summary>
    /// Mouse event on a cell of a ListView column, with the cell's row.
    /// </summary>
    public class ListViewColumnMouseEventArgs : MouseEventArgs
    {
        /// <summary>
        /// The button, click count, position and wheel delta are copied from the original event.
        /// Item is the row under the mouse.
        /// </summary>
        public ListViewColumnMouseEventArgs(MouseEventArgs e, ListViewItem item)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Item = item;
        }

        public ListViewItem Item { get; }
    }
}
