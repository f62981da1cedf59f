/*
 * Code-behind that only loads the XAML layout of the user-or-computer selection control. Its data
 * and commands reach it through its DataContext.
 */
using System.Windows.Controls;
using System.Windows;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    /// Interaction logic for SelectUserOrComputerControl.xaml
    /// </summary>
    public partial class SelectUserOrComputerControl : UserControl
    {
        public SelectUserOrComputerControl()
        {
            InitializeComponent();
        }
    }
}
