/*
 * Code-behind for a XAML control; its only code is the constructor, which calls
 * InitializeComponent to build the control from its markup.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Data;
using Point = System.Windows.Point;

namespace Talderia.Dorsavan.Main.Controls
{
    /// <summary>
    ///     Interaction logic for ChangeSelectedItemControl.xaml
    /// </summary>
    public partial class ChangeSelectedItemControl
    {
        public ChangeSelectedItemControl()
        {
            InitializeComponent();
        }
    }
}
