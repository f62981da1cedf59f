using System.Windows;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// Asks before the chosen computers are removed.
    /// </summary>
    public partial class Licence3RemoveConfirmWindow : Window
    {
        /// <summary>
        /// Months of data the text warns of (GarbageManager keeps WaDb six months).
        /// </summary>
        private const int DATA_MONTHS = 6;

        public Licence3RemoveConfirmWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                var vm = Owner == null ? null : Owner.DataContext as Licence2Viewodel;
                int count = vm == null ? 0 : vm.ComputersToRemove.Count;
                line1.Text = string.Format(Talderia.Dorsavan.Resources.Resources.Licence3Dialog_Line1, count, DATA_MONTHS);
            };
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
