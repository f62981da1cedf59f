using System.Windows;
using System.Windows.Controls;

namespace Talderia.Dorsavan.MyListLibrary
{
    /// <summary>
    /// Interaction logic for GridHeaderColumnSorter.xaml
    /// </summary>
    public partial class GridHeaderColumnSorter : UserControl
    {
        /// <summary>
        /// No logic beyond loading its XAML, which holds an empty grid.
        /// </summary>
        public GridHeaderColumnSorter()
        {
            InitializeComponent();
        }
    }
}
