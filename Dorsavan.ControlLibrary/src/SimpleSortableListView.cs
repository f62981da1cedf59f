using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Talderia.Dorsavan.ControlLibrary
{
    /// <summary>
    /// A ListView whose GridView columns sort the rows when their header is clicked: by the
    /// column's bound property, ascending, and descending on a second click of the same header.
    /// </summary>
    public class SimpleSortableListView : ListView
    {
        private string _sortProperty;
        private ListSortDirection _sortDirection;

        public SimpleSortableListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null)
            {
                return;
            }
            Binding binding = header.Column.DisplayMemberBinding as Binding;
            if (binding == null || binding.Path == null)
            {
                return;
            }

            string property = binding.Path.Path;
            _sortDirection = (property == _sortProperty && _sortDirection == ListSortDirection.Ascending)
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            _sortProperty = property;

            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(property, _sortDirection));
        }
    }
}
