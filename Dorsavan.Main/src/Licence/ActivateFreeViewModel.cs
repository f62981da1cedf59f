/*
 * Backs the dialog that renews a free licence: it holds the email address, checks it when renewal
 * is requested, and reaches its view only through the Request callbacks the view assigns. The
 * address starts from the model passed in. It is written back to that same model only after it
 * passes both checks, just before progress is requested and the dialog closes.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Resources;

namespace Talderia.Dorsavan.Main.Licence
{
  public class ActivateFreeViewModel : ViewModelBase
  {
    FreeLicenceRenewalModel _model;
    string _email;
    public string Email
    {
      get { return _email; }
      set
      {
        // Equal values return early, so bindings get no change notification when nothing changed.
        if (_email == value)
          return;
        _email = value;
        RaisePropertyChanged(() => Email);
      }
    }

    /// <summary>
    /// Assigned by the view. The null checks before RequestClose and RequestShowProgress let the
    /// dialog run when no handler is set.
    /// </summary>
    public Action RequestClose { get; set; }
    public Action RequestShowProgress { get; set; }
    public Action<string, string> RequestShowMessageBox { get; set; }

    public RelayCommand PurchaseCommand { get; private set; }
    public RelayCommand InsertLicenceCommand { get; private set; }
    public RelayCommand RenewNowCommand { get; private set; }

    public ActivateFreeViewModel(FreeLicenceRenewalModel model)
    {
      _model = model;
      Email = model.Email;

      PurchaseCommand = new RelayCommand(PurchaseAction);
      InsertLicenceCommand = new RelayCommand(InsertLicenceAction);
      RenewNowCommand = new RelayCommand(RenewNowAction);
    }

    void RenewNowAction()
    {
      string caption, message;

      // An empty address gets its own message, separate from an invalid one. Either failure
      // returns without touching the model, so the caller still sees the old address.
      if (Email.Length == 0)
      {
        caption = Resources.Resources.ActivateDialog_MessageBox_EmailNotEntered_Title;
        message = Resources.Resources.ActivateDialog_MessageBox_EmailNotEntered_Message;
        RequestShowMessageBox(caption, message);
        return;
      }

      if (!SetPasswordWindow.IsValidEmail(Email))
      {
        caption = Resources.Resources.ActivateDialog_MessageBox_EmailNotValid_Title;
        message = Resources.Resources.ActivateDialog_MessageBox_EmailNotValid_Message;
        RequestShowMessageBox(caption, message);
        return;
      }

      // Progress is requested before the dialog closes; the renewal itself is driven by whoever
      // handles these callbacks, with the address entered here.
      _model.Email = Email;
      if (RequestShowProgress != null)
        RequestShowProgress();
      Close();
    }

    void Close()
    {
      if (RequestClose != null)
        RequestClose();
    }

    void PurchaseAction()
    {
      InsertLicenceNumberViewModel.NavigateAction();
    }

    void InsertLicenceAction()
    {
      // The renewal dialog closes before the licence number window opens. ShowDialog then blocks
      // until that window closes, and the main window owns it so it stays above it.
      if (RequestClose != null)
        RequestClose();

      InsertLicenceNumberWindow window = new InsertLicenceNumberWindow();
      window.Owner = Application.Current.MainWindow;
      window.ShowDialog();
    }
  }
}
