using System;
using System.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.DataLayer;

namespace Talderia.Dorsavan.Main.Debug
{
    /// <summary>
    /// View model of DebugWindow: runs an SQL command on WaDb (IDataProvider.ExecuteCommand) and
    /// shows the rows it returns, or the error.
    /// </summary>
    public class DebugViewModel : ViewModelBase
    {
        private readonly IDataProvider _dataProvider;
        private DataView _rows;
        private string _message;

        public string CommandText { get; set; }

        public DataView Rows
        {
            get { return _rows; }
            private set
            {
                _rows = value;
                RaisePropertyChanged(() => Rows);
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public RelayCommand ExecuteCommand { get; private set; }

        public DebugViewModel(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
            CommandText = "SELECT * FROM [tbl_Workstation]";
            ExecuteCommand = new RelayCommand(ExecuteAction);
        }

        private void ExecuteAction()
        {
            try
            {
                // Any failure, a null table included, lands in the catch, which clears the
                // previous rows and shows the error text.
                DataTable table = _dataProvider.ExecuteCommand(CommandText);
                Rows = table.DefaultView;
                // E.g. "3 rows".
                Message = table.Rows.Count + " rows";
            }
            catch (Exception ex)
            {
                Rows = null;
                Message = ex.Message;
            }
        }
    }
}
