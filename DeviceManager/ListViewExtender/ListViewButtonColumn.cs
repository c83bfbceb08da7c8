using System;

namespace ObvaRo.DeviceManager.ListViewExtender
{
    /// <summary>
    /// A ListView column shown as buttons by a ListViewExtender.
    /// </summary>
    public class ListViewButtonColumn
    {
        public ListViewButtonColumn(int columnIndex)
        {
            // This is the ListView column position. It is compared with the clicked sub-item's
            // index in its row, where index 0 is the first column.
            ColumnIndex = columnIndex;
        }

        public int ColumnIndex { get; }

        /// <summary>
        /// If true, the user cannot resize the column.
        /// </summary>
        public bool FixedWidth { get; set; }

        /// <summary>
        /// A button of the column was clicked.
        /// </summary>
        public event EventHandler<ListViewColumnMouseEventArgs> Click;

        /// <summary>
        /// If nothing has subscribed to Click, this does nothing.
        /// </summary>
        internal void OnClick(ListViewColumnMouseEventArgs e) => Click?.Invoke(this, e);
    }
}
