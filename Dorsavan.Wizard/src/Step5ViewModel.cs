using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Configuration;

namespace Talderia.Dorsavan.Wizard
{
    /// <summary>
    /// The wizard's copy page: the client installation folder (local.setup.
    /// installLocationClientFolder) is copied to the root of a chosen flash disk, or opened.
    /// </summary>
    public class Step5ViewModel : ViewModelBase
    {
        private const string CLIENT_PACKAGE = "OptimUser_Client_*.exe";

        private readonly DorsavanConfiguration _configuration;

        /// <summary>
        /// The wizard's window, owner of the dialogs of this page.
        /// </summary>
        public Window Owner { get; set; }

        public Action RequestCompleted { get; set; }

        public RelayCommand SaveToFlashDiskCommand { get; private set; }
        public RelayCommand OpenFolderCommand { get; private set; }

        public Step5ViewModel(DorsavanConfiguration configuration)
        {
            _configuration = configuration;
            SaveToFlashDiskCommand = new RelayCommand(SaveToFlashDiskAction);
            OpenFolderCommand = new RelayCommand(() => OpenDropFolder(ShowMessage));
        }

        /// <summary>
        /// Opens the client installation folder in the file manager; a failure is told through
        /// showMessage (message, title, buttons, icon).
        /// </summary>
        public static void OpenDropFolder(Action<string, string, MessageBoxButton, MessageBoxImage> showMessage)
        {
            try
            {
                string folder = new DorsavanConfiguration().LoadInstallLocationClientFolder();
                Process.Start(folder);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                showMessage(Resources.Resources.Wizard_Step5_OpenFolderFailed_Message, Resources.Resources.Wizard_Step5_OpenFolderFailed_Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Whether the folder holds the client's installation package.
        /// </summary>
        public static bool IsClientPackageReady(string folder)
        {
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder)
                && Directory.GetFiles(folder, CLIENT_PACKAGE, SearchOption.TopDirectoryOnly).Length > 0;
        }

        /// <summary>
        /// Copies the folder's files and subfolders into target, overwriting files of the same name.
        /// </summary>
        public static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        private void SaveToFlashDiskAction()
        {
            List<FlashInfo> volumes = _configuration.GetRemovableVolumes();
            if (volumes.Count == 0)
            {
                ShowMessage(Resources.Resources.Wizard_Step5_NoFlashDisk_Message, Resources.Resources.Wizard_Step5_NoFlashDisk_Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            SelectFlashDiskWindow select = new SelectFlashDiskWindow(volumes);
            select.Owner = Owner;
            if (select.ShowDialog() != true)
            {
                return;
            }

            CopyToFlashProgressWindow progress = new CopyToFlashProgressWindow(_configuration.LoadInstallLocationClientFolder(), select.SelectedVolume.Path);
            progress.Owner = Owner;
            progress.ShowDialog();

            if (progress.Succeeded)
            {
                ShowMessage(Resources.Resources.Wizard_Step5_CopyToFlashDiskCompleted_Message, Resources.Resources.Wizard_Step5_CopyToFlashDiskCompleted_Title,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                if (RequestCompleted != null)
                {
                    RequestCompleted();
                }
            }
            else
            {
                ShowMessage(Resources.Resources.Wizard_Step5_CopyToFlashDiskFailed_Message, Resources.Resources.Wizard_Step5_CopyToFlashDiskFailed_Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon)
        {
            if (Owner != null)
            {
                MessageBox.Show(Owner, message, title, button, icon);
            }
            else
            {
                MessageBox.Show(message, title, button, icon);
            }
        }
    }
}
