using System.Collections.Generic;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 签到员设置: the meeting's signer accounts, paged and searched by keyword
    /// </summary>
    public class VSignerSetting : VBase
    {
        private List<UserInfoDto> _signerList;
        private int _total;
        private int _pageIndex = 1;
        private int _pageSize = 15;

        public string Keyword { get; set; }

        public List<UserInfoDto> SignerList
        {
            get => _signerList;
            set
            {
                _signerList = value;
                OnPropertyChanged(() => SignerList);
            }
        }

        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(() => Total);
            }
        }

        /// <summary>分页 (parameter PageChangedEventArgs; the pager raises it on load)</summary>
        public ICommand PageChangeCommand { get; }
        /// <summary>搜索 (back to page 1)</summary>
        public ICommand SearchCommand { get; }

        public VSignerSetting()
        {
            PageChangeCommand = new RelayCommand<PageChangedEventArgs>(args =>
            {
                _pageIndex = args.PageIndex < 1 ? 1 : args.PageIndex;
                _pageSize = args.PageSize;
                ShowData();
            });
            SearchCommand = new RelayCommand(() =>
            {
                _pageIndex = 1;
                if (Element is SignerSetting page) page.PageHelper.PageIndex = 1;
                ShowData();
            });
        }

        private void ShowData()
        {
            var result = NewRestHelper.Instance.GetSignerList(App.MeetingId, Keyword, _pageIndex, _pageSize);
            if (result.Status != 1)
            {
                KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
                return;
            }
            Total = result.Count;
            SignerList = result.Data;
        }
    }
}
