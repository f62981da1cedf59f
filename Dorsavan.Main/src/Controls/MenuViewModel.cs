/*
 * Backs the main window's menu. Each command built in the constructor opens one window owned by
 * the main window, either modally with ShowDialog or modelessly with Show. For dialogs that have a
 * view model, the model's close request is wired to Window.Close before the window is shown. Three
 * commands are gated by predicates that combine the cached master flag, the licence manager's
 * free-licence state and, for the installer folder, a file-system check. Help opens a manual
 * address, chosen by culture, through the shell.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Main.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Wizard;
using Talderia.Dorsavan.Main.Includes;
using Talderia.Dorsavan.Main.Licence;
using Talderia.Dorsavan.Main.Debug;
using Talderia.Dorsavan.Reports;

namespace Talderia.Dorsavan.Main.Controls
{
	public class MenuViewModel : ViewModelBase
	{
		private const string HELP_URL_CS = "http://docs.vendor.example/pdf/manual_optimuser.pdf";
		private const string HELP_URL_EN = "http://docs.vendor.example/pdf/manual_optimuser_en.pdf";

		private MainViewModel _parentVM;

		/// <summary>
		/// Null until IsMaster is first read. After that the loaded value is reused for this view
		/// model's lifetime, so later configuration changes are not seen.
		/// </summary>
		private bool? _isMaster;

		/// <summary>
		/// Konec
		/// </summary>
		public RelayCommand ExitCommand { get; private set; }

		/// <summary>
		/// Zprávy
		/// </summary>
		public RelayCommand ShowReportsCommand { get; private set; }

		/// <summary>
		/// Průvodce
		/// </summary>
		public RelayCommand ShowWizardCommand { get; private set; }

		/// <summary>
		/// Rozšířené nastavení
		/// </summary>
		public RelayCommand ShowAdvancedSettingCommand { get; private set; }

		/// <summary>
		/// Nastavení kategorií
		/// </summary>
		public RelayCommand ShowDefaultCategoriesSettingCommand { get; private set; }

		/// <summary>
		/// Otevřít složku s MSI
		/// </summary>
		public RelayCommand OpenFolderWithMsiCommand { get; private set; }

		/// <summary>
		/// Ladící dialog
		/// </summary>
		public RelayCommand ShowDebugDialogCommand { get; private set; }

		/// <summary>
		/// Ladící dialog (navigace)
		/// </summary>
		public RelayCommand ShowNavigationHistoryDialogCommand { get; private set; }

		/// <summary>
		/// Licence
		/// </summary>
		public RelayCommand ShowLicenceCommand { get; private set; }

		/// <summary>
		/// Příliš mnoho PC
		/// </summary>
		public RelayCommand ShowTooManyPCsCommand { get; private set; }

		/// <summary>
		/// Nastavit čas
		/// </summary>
		public RelayCommand ShowSetDateTimeCommand { get; private set; }

		/// <summary>
		/// Nápověda
		/// </summary>
		public RelayCommand ShowHelpCommand { get; private set; }

		/// <summary>
		/// Podmínky licence
		/// </summary>
		public RelayCommand ShowLicenceInfoDialogCommand { get; private set; }

		/// <summary>
		/// O programu
		/// </summary>
		public RelayCommand ShowAboutDialogCommand { get; private set; }

		public bool ShowDebugMenu
		{
			get
			{
				// Read from configuration on every get, unlike IsMaster. No change notification is
				// raised for it, so a binding sees whatever value is current when it evaluates.
				return App.DorsavanConfiguration.LoadIsDebug();
			}
		}

		/// <summary>
		/// Je uživaatel master
		/// </summary>
		private bool IsMaster
		{
			get
			{
				if (_isMaster.HasValue == false)
				{
					_isMaster = App.DorsavanConfiguration.LoadIsMaster();
				}

				return _isMaster.Value;
			}
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public MenuViewModel(MainViewModel parentVM)
		{
			_parentVM = parentVM;

			ShowReportsCommand = new RelayCommand(ShowReportsDialog);
			ExitCommand = new RelayCommand(ExitAction);
			// Only the wizard, advanced settings and installer folder commands have CanExecute
			// predicates; every other command here is always enabled.
			ShowWizardCommand = new RelayCommand(ShowWizardCommandAction, CanExecuteShowWizard);
			ShowAdvancedSettingCommand = new RelayCommand(ShowAdvancedSettingAction, CanExecuteShowAdvancedSetting);
			ShowDefaultCategoriesSettingCommand = new RelayCommand(ShowDefaultCategoriesSettingAction);
			OpenFolderWithMsiCommand = new RelayCommand(OpenFolderWithMsiAction, CanExecuteOpenFolderWithMsi);

			ShowDebugDialogCommand = new RelayCommand(ShowDebugDialogAction);
			ShowNavigationHistoryDialogCommand = new RelayCommand(ShowNavigationHistoryDialogAction);
			ShowLicenceCommand = new RelayCommand(ShowLicenceAction);
			ShowTooManyPCsCommand = new RelayCommand(ShowTooManyPCsAction);
			ShowSetDateTimeCommand = new RelayCommand(ShowSetDateTimeAction);

			ShowHelpCommand = new RelayCommand(ShowHelpAction);
			ShowLicenceInfoDialogCommand = new RelayCommand(ShowLicenceInfoDialogAction);
			ShowAboutDialogCommand = new RelayCommand(ShowAboutDialogAction);
		}

		#region Methods

		/// <summary>
		/// Zavře okno (=Exit)
		/// </summary>
		private void ExitAction()
		{
			Application.Current.MainWindow.Close();
		}

		private void ShowReportsDialog()
		{
			ReportsWindow window = new ReportsWindow();
			window.Owner = Application.Current.MainWindow;

			ReportsViewModel vm = new ReportsViewModel();
			// The view model asks to close through this event; the window closes itself and the
			// blocking ShowDialog call below returns.
			vm.RequestCloseReportsDialog += delegate
			{
				window.Close();
			};

			window.DataContext = vm;
			window.ShowDialog();
		}

		/// <summary>
		/// Zobrazení Průvodce
		/// </summary>
		private void ShowWizardCommandAction()
		{
			WizardWindow window = new WizardWindow();
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();
		}

		private void ShowAdvancedSettingAction()
		{
			SettingWindow window = new SettingWindow();
			window.Owner = Application.Current.MainWindow;

			SettingViewModel vm = new SettingViewModel();
			vm.RequestCloseSettingDialog += delegate
			{
				window.Close();
			};
			// Lets windows opened from the settings dialog be owned by the settings window rather
			// than the main window, so they stay above it.
			vm.RequestSetOwner += delegate(Window win)
			{
				win.Owner = window;
			};

			window.DataContext = vm;
			window.ShowDialog();
		}

		private void ShowDefaultCategoriesSettingAction()
		{
			DefaultCategoriesSettingWindow window = new DefaultCategoriesSettingWindow();
			window.Owner = Application.Current.MainWindow;

			DefaultCategoriesSettingViewModel vm = new DefaultCategoriesSettingViewModel();
			vm.RequestClose += delegate
			{
				window.Close();
			};

			window.DataContext = vm;
			window.ShowDialog();
		}

		private void ShowDebugDialogAction()
		{
			DebugWindow window = new DebugWindow();
			window.Owner = Application.Current.MainWindow;
			// Modeless: the call returns immediately and the main window stays usable while this
			// window is open.
			window.Show(); // Больше одного
		}

		private void ShowNavigationHistoryDialogAction()
		{
			DebugNavig window = new DebugNavig();
			window.Owner = Application.Current.MainWindow;

			DebugNavigViewModel vm = new DebugNavigViewModel(_parentVM);
			// Assigned with =, so this handler replaces any delegate already in RequestClose
			// rather than adding to it.
			vm.RequestClose = (()=>
			{
				window.Close();
			});

			window.DataContext = vm;
			window.Show();
		}

		private void ShowLicenceAction()
		{
			DebugLicenceWindow window = new DebugLicenceWindow();
			window.Owner = Application.Current.MainWindow;
			window.Show(); // Больше одного
		}

		private void ShowTooManyPCsAction()
		{			
			// The computer list is fetched from the data provider each time this dialog opens.
			Licence1SelectActionWindow window = new Licence1SelectActionWindow();
			window.Owner = Application.Current.MainWindow;
			// Without its view model the dialog has no way to close.
			window.SetVm(new Licence1ViewModel { Computers = MainWindow.DataProvider.GetComputers() });
			window.ShowDialog();
		}

		private void ShowHelpAction()
		{
			string url;
			// The comparison is exact, so only "cs-CZ" gets the Czech manual; any other culture,
			// including a neutral "cs", gets the English one.
			if (App.CurrentCulture.Name == "cs-CZ")
			{
				url = HELP_URL_CS;
			}
			else
			{
				url = HELP_URL_EN;
			}
			try
			{
				// A URL passed to Process.Start is handed to the shell to open. An exception of
				// any type is caught below.
				Process.Start(url);
			}
			catch
			{
				string title = Resources.Resources.Menu_MessageBox_ShowHelpError_Title;
				// The address is appended on a new line so the user can still open the manual by
				// hand.
				string message = Resources.Resources.Menu_MessageBox_ShowHelpError_Message + Environment.NewLine + url;
				MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ShowLicenceInfoDialogAction()
		{
			LicenceInfoWindow window = new LicenceInfoWindow();
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();
		}

		private void ShowAboutDialogAction()
		{
			AboutWindow window = new AboutWindow();
			window.Owner = Application.Current.MainWindow;

			AboutViewModel vm = new AboutViewModel();
			window.DataContext = vm;
			window.ShowDialog();
		}

		private void ShowSetDateTimeAction()
		{
			DateTimeWindow window = new DateTimeWindow();
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();
		}

		private bool CanExecuteShowWizard()
		{
			// Enabled only for a master user without a free licence; either condition alone
			// disables it.
			bool result = (IsMaster && MainWindow.LicenceManager.IsFreeLicence == false);
			return result;
		}

		private bool CanExecuteShowAdvancedSetting()
		{
			bool result = (MainWindow.LicenceManager.IsFreeLicence == false);
			return result;
		}		

		private bool CanExecuteOpenFolderWithMsi()
		{
			// Because && short-circuits, IsPackageInFolder runs only for a master user, so other
			// users never trigger the directory scan.
			bool result = IsMaster && IsPackageInFolder() && (MainWindow.LicenceManager.IsFreeLicence == false);
			return result;
		}

		/// <summary>
		/// Je v kořenovém adresáři serveru MSI
		/// </summary>
		/// <returns></returns>
		private bool IsPackageInFolder()
		{
			// Stays false when the configured folder is null or empty, when no file matches, or
			// when the lookup throws. The exception text goes only to Trace.
			bool result = false;

			try
			{
				string basePath = App.DorsavanConfiguration.LoadInstallLocationClientFolder();

				if (string.IsNullOrEmpty(basePath) == false)
				{
					// Searches the top level only, so an installer in a subfolder of the
					// configured folder does not enable the command.
					string[] msis = Directory.GetFiles(basePath, "OptimUser_Client_*.exe", SearchOption.TopDirectoryOnly);
					result = (msis.Length > 0);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}

			return result;
		}

		private void OpenFolderWithMsiAction()
		{
			// Folder opening is handled by Step5ViewModel. This passes a callback so that any
			// message it reports is shown as a box owned by the main window.
			Step5ViewModel.OpenDropFolder(delegate(string message, string title, MessageBoxButton button, MessageBoxImage icon)
				{
					MessageBox.Show(Application.Current.MainWindow, message, title, button, icon);
				});
		}
		#endregion
	}
}
