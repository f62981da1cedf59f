using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Configuration;
using Talderia.Dorsavan.Main.Includes;

namespace Talderia.Dorsavan.Main.ViewModels
{
    /// <summary>
    /// View model of the advanced setting (SettingWindow): the database the viewer reads (copied to
    /// the clipboard on request), the group's code and this computer's name. OK saves the code and
    /// the name to the configuration; Cancel drops them.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        private readonly DorsavanConfiguration _configuration;
        private string _groupCode;
        private string _workstationName;

        /// <summary>
        /// This is read once, when the dialog opens.
        /// </summary>
        public string ConnectionString { get; private set; }

        public string DatabaseText
        {
            get { return string.Format(Resources.Resources.SettingDialog_Line2, ConnectionString); }
        }

        public string GroupCode
        {
            get { return _groupCode; }
            set
            {
                _groupCode = value;
                RaisePropertyChanged(() => GroupCode);
            }
        }

        public string WorkstationName
        {
            get { return _workstationName; }
            set
            {
                _workstationName = value;
                RaisePropertyChanged(() => WorkstationName);
            }
        }

        public event EventHandler RequestCloseSettingDialog;

        /// <summary>
        /// Gives the windows this dialog opens their owner.
        /// </summary>
        public event Action<Window> RequestSetOwner;

        public RelayCommand CopyToClipboardCommand { get; private set; }
        public RelayCommand ChangeGroupCodeCommand { get; private set; }
        public RelayCommand ChangeWorkstationNameCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public SettingViewModel()
            : this(App.DorsavanConfiguration)
        {
        }

        public SettingViewModel(DorsavanConfiguration configuration)
        {
            _configuration = configuration;
            // All three values are loaded once, here. OK later saves the code and the name even
            // when they were never changed.
            ConnectionString = configuration.LoadWaDbConnectionString();
            _groupCode = configuration.LoadGroupCode();
            _workstationName = configuration.LoadWorkstationName();

            CopyToClipboardCommand = new RelayCommand(CopyToClipboardAction);
            ChangeGroupCodeCommand = new RelayCommand(ChangeGroupCodeAction);
            ChangeWorkstationNameCommand = new RelayCommand(ChangeWorkstationNameAction);
            OkCommand = new RelayCommand(OkAction);
            CancelCommand = new RelayCommand(Close);
        }

        private void CopyToClipboardAction()
        {
            Clipboard.SetText(ConnectionString);
            MessageBox.Show(Resources.Resources.SettingDialog_CopyToClipboard_Message, Resources.Resources.SettingDialog_CopyToClipboard_Title,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ChangeGroupCodeAction()
        {
            ChangeCodeWindow window = new ChangeCodeWindow(GroupCode);
            // A handler must be attached, because invoking an event with no subscribers throws.
            RequestSetOwner(window);
            // ShowDialog returns a bool?, so only true takes the new code; false or null keeps the
            // old one.
            if (window.ShowDialog() == true)
            {
                // Only the view model changes here; the configuration is not touched until OK.
                GroupCode = window.Code;
            }
        }

        private void ChangeWorkstationNameAction()
        {
            ChangeWorkstationNameWindow window = new ChangeWorkstationNameWindow(WorkstationName);
            RequestSetOwner(window);
            if (window.ShowDialog() == true)
            {
                // As with the code, the configuration keeps the old name until OK.
                WorkstationName = window.WorkstationName;
            }
        }

        private void OkAction()
        {
            // The code is saved first, then the name, and both are saved whether or not they
            // changed.
            _configuration.SaveGroupCode(GroupCode);
            _configuration.SaveWorkstationName(WorkstationName);
            Close();
        }

        private void Close()
        {
            // With no handler attached, closing does nothing.
            if (RequestCloseSettingDialog != null)
            {
                RequestCloseSettingDialog(this, EventArgs.Empty);
            }
        }
    }
}
