/*
 * Turns chosen columns of a ListView into button columns by taking over its drawing and mouse
 * events. The constructor switches the list to owner drawing and keeps default drawing for
 * headers. It also hooks sub-item drawing, clicks and column resizing. Each handler looks the
 * column index up among the registered ListViewButtonColumns. Only non-empty cells of registered
 * columns are drawn and clicked as buttons; every other cell behaves as usual.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ObvaRo.DeviceManager.ListViewExtender
{
    /// <summary>
    /// Extends a details-view ListView with columns whose (non-empty) cells are drawn and clicked as buttons.
    /// </summary>
    public class ListViewExtender
    {
        private readonly ListView listView;
        private readonly List<ListViewButtonColumn> columns = new List<ListViewButtonColumn>();

        public ListViewExtender(ListView listView)
        {
            this.listView = listView;
            listView.OwnerDraw = true;
            listView.DrawColumnHeader += (_, e) => e.DrawDefault = true;
            listView.DrawSubItem += ListViewDrawSubItem;
            listView.MouseClick += ListViewMouseClick;
            listView.ColumnWidthChanging += ListViewColumnWidthChanging;
        }

        public void AddColumn(ListViewButtonColumn column)
        {
            columns.Add(column);
            // Repaints so that existing rows show the new column as buttons at once.
            listView.Invalidate();
        }

        /// <summary>
        /// Null for an unregistered column; if two share an index, the first one added wins.
        /// </summary>
        private ListViewButtonColumn GetColumn(int columnIndex) => columns.FirstOrDefault(c => c.ColumnIndex == columnIndex);

        private void ListViewDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            if (GetColumn(e.ColumnIndex) == null || string.IsNullOrEmpty(e.SubItem.Text))
            {
                e.DrawDefault = true;
                return;
            }
            // Shrinking the cell by 2 pixels on each side leaves a gap between neighbouring
            // buttons.
            ButtonRenderer.DrawButton(e.Graphics, Rectangle.Inflate(e.Bounds, -2, -2), e.SubItem.Text, listView.Font, false, PushButtonState.Normal);
        }

        private void ListViewMouseClick(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = listView.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null || string.IsNullOrEmpty(hit.SubItem.Text))
                return;
            // The sub-item's position in its row gives the column index. The click is forwarded
            // together with the row's item, so the handler knows which row was clicked.
            GetColumn(hit.Item.SubItems.IndexOf(hit.SubItem))?.OnClick(new ListViewColumnMouseEventArgs(e, hit.Item));
        }

        private void ListViewColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // Resizing stays allowed unless the column is registered and fixed. A null from an
            // unregistered column and a false both return here.
            if (GetColumn(e.ColumnIndex)?.FixedWidth != true)
                return;
            e.Cancel = true;
            e.NewWidth = listView.Columns[e.ColumnIndex].Width;
        }
    }
}
