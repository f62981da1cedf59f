using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Talderia.Dorsavan.Configuration;

namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// One flash disk as the list shows it: label, path, size and free space.
    /// </summary>
    public class FlashDiskItem
    {
        private const ulong MB = 1024 * 1024;

        public FlashInfo Volume { get; private set; }
        public string Text { get; private set; }

        public FlashDiskItem(FlashInfo volume)
        {
            Volume = volume;
            Text = string.Format("{0} ({1})   {2}   {3}", volume.Label, volume.Path,
                string.Format(Resources.Resources.Wizard_SelectFlashDisk_DiskSize, volume.TotalBytes / MB),
                string.Format(Resources.Resources.Wizard_SelectFlashDisk_DiskFreeSpace, volume.FreeBytes / MB));
        }
    }

    /// <summary>
    /// Chooses the flash disk to copy the client installation to.
    /// </summary>
    public partial class SelectFlashDiskWindow : Window
    {
        public FlashInfo SelectedVolume { get; private set; }

        public SelectFlashDiskWindow(List<FlashInfo> flashDisks)
        {
            InitializeComponent();
            volumes.ItemsSource = flashDisks.Select(v => new FlashDiskItem(v)).ToList();
            volumes.SelectedIndex = 0;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            FlashDiskItem item = volumes.SelectedItem as FlashDiskItem;
            if (item != null)
            {
                SelectedVolume = item.Volume;
                DialogResult = true;
            }
        }
    }
}
