using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// View model of the activation dialog (ActivateWindow): like the free-licence renewal, the
    /// e-mail must be given and valid before the progress window runs the activation.
    /// </summary>
    public class ActivateViewModel : ViewModelBase
    {
        private readonly ActivateModel _model;

        public string Email { get; set; }
        public string NameAndSurname { get; set; }
        public string Company { get; set; }

        public Action RequestClose { get; set; }
        public Action RequestShowProgress { get; set; }
        public Action<string, string> RequestShowMessageBox { get; set; }

        public RelayCommand ActivateCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public ActivateViewModel(ActivateModel model)
        {
            _model = model;
            // Email is never null, so the empty check below also covers a missing address.
            Email = model.Email ?? string.Empty;
            NameAndSurname = model.NameAndSurname;
            Company = model.Company;

            ActivateCommand = new RelayCommand(ActivateAction);
            CancelCommand = new RelayCommand(Close);
        }

        private void ActivateAction()
        {
            // Empty is checked before format, each with its own message. On either failure the
            // model is left unchanged.
            if (string.IsNullOrEmpty(Email))
            {
                // RequestShowMessageBox must be set; unlike the other two actions, it is called
                // without a null check.
                RequestShowMessageBox(Resources.Resources.ActivateDialog_MessageBox_EmailNotEntered_Title, Resources.Resources.ActivateDialog_MessageBox_EmailNotEntered_Message);
                return;
            }
            if (!SetPasswordWindow.IsValidEmail(Email))
            {
                RequestShowMessageBox(Resources.Resources.ActivateDialog_MessageBox_EmailNotValid_Title, Resources.Resources.ActivateDialog_MessageBox_EmailNotValid_Message);
                return;
            }

            // The model is written only after both checks pass, so the progress window always sees
            // a valid address.
            _model.Email = Email;
            _model.NameAndSurname = NameAndSurname;
            _model.Company = Company;
            // The progress step is optional; the dialog closes either way.
            if (RequestShowProgress != null)
            {
                RequestShowProgress();
            }
            Close();
        }

        private void Close()
        {
            if (RequestClose != null)
            {
                RequestClose();
            }
        }
    }
}
