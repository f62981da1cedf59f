using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Talderia.Dorsavan.Interfaces;
using System;

namespace Talderia.Dorsavan.MyListLibrary
{
    /// <summary>
    /// Working copy of the three filter flags for one popup opening. The PopModel is written only
    /// on submit.
    /// </summary>
    public class PopViewModel : ViewModelBase
    {
        #region 显示筛选项
        private PopModel _popupModel;

        private bool _showWorking;
        public bool ShowWorking
        {
            get
            {
                return _showWorking;
            }
            set
            {
                // An unchanged value raises no PropertyChanged.
                if (_showWorking == value)
                {
                    return;
                }
                _showWorking = value;
                RaisePropertyChanged(() => ShowWorking);
            }
        }

        private bool _showNeutral;
        public bool ShowNeutral
        {
            get
            {
                return _showNeutral;
            }
            set
            {
                if (_showNeutral == value)
                {
                    return;
                }
                _showNeutral = value;
                RaisePropertyChanged(() => ShowNeutral);
            }
        }

        private bool _showNonWorking;
        public bool ShowNonWorking
        {
            get
            {
                return _showNonWorking;
            }
            set
            {
                if (_showNonWorking == value)
                {
                    return;
                }
                _showNonWorking = value;
                RaisePropertyChanged(() => ShowNonWorking);
            }
        }
        #endregion

        /// <summary>
        /// 作为GridHeaderColumnViewModel的一个成员（友元）
        /// 以方便访问GridHeaderViewModel的其他方法
        /// </summary>
        private GridHeaderColumnViewModel _parentVM;

        #region 初始化
        public PopViewModel(PopModel popupModel, GridHeaderColumnViewModel parentVM)
        {
            _popupModel = popupModel;
            _parentVM = parentVM;
            // Backing fields are set directly, so construction raises no change notifications.
            // Closing the popup without submitting leaves the PopModel untouched.
            _showWorking = popupModel.ShowWorking;
            _showNeutral = popupModel.ShowNeutral;
            _showNonWorking = popupModel.ShowNonWorking;
            ApplyFilterCommand = new RelayCommand(ApplyFilterPopup);
        }
        #endregion

        #region 命令
        #region 应用表头筛选
        /// <summary>
        /// 关闭Popup筛选菜单时触发
        /// </summary>
        public Action RequestCloseFilterPopup { get; set; }
        public RelayCommand ApplyFilterCommand { get; private set; }

        /// <summary>
        /// Popup筛选菜单点击Submit按钮执行
        /// 把选定的筛选条件应用到Data
        /// </summary>
        private void ApplyFilterPopup()
        {
            // The popup closes first. After that only this view model's own flags are read, so
            // closing does not lose the choice.
            var handler = this.RequestCloseFilterPopup;
            if (handler != null)
            {
                handler();
            }

            // All three flags are written before ReloadData, so the reload sees the new selection.
            _popupModel.ShowWorking = ShowWorking;
            _popupModel.ShowNeutral = ShowNeutral;
            _popupModel.ShowNonWorking = ShowNonWorking;

            // 应用筛选值
            _parentVM.ParentVM.ReloadData();
        }
        #endregion
        #endregion
    }
}
