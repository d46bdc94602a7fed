/*
 * Moves a set of enrollments into one group chosen from the meeting's group list. LoadedCommand
 * must run first: InitData loads the groups, sorts them by Code and selects the first.
 * MoveGroupCommand stays disabled until a group with a non-blank Code is selected. On success the
 * dialog closes and the main view and participant list are notified; on failure the server message
 * stays in the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;


namespace Callator.Huiwu.ViewModels.Dialogs
{
    /// <summary>
    /// 移动分组VM
    /// </summary>
    public class VMoveGroup : VBase
    {
        /// <summary>
        /// The ids to move, kept as given and sent together in a single request.
        /// </summary>
        List<string> _enrollIds;
        public VMoveGroup(List<string> enroollIdList)
        {
            _enrollIds = enroollIdList;
            MoveGroupCommand = new RelayCommand(MovetoGroup, () =>
            {
                // Groups with a blank Code are listed but cannot be chosen as the target.
                return SelectedGroup != null && !string.IsNullOrWhiteSpace(SelectedGroup.Code);
            });
            LoadedCommand = new RelayCommand(InitData);
        }

        string _errorinfo = string.Empty;
        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorInfo
        {
            get { return _errorinfo; }
            set
            {
                _errorinfo = value;
                OnPropertyChanged(() => ErrorInfo);
            }
        }

        Visibility _ErrorVisible = Visibility.Hidden;
        /// <summary>
        /// 错误消息的显示状态
        /// </summary>
        public Visibility ErrorVisible
        {
            get { return _ErrorVisible; }
            set
            {
                _ErrorVisible = value;
                OnPropertyChanged(() => ErrorVisible);
            }
        }

        List<MeetingGuestGroupDto> _groupDtoList;
        /// <summary>
        /// 参会者分组列表
        /// </summary>
        public List<MeetingGuestGroupDto> GroupDtoList
        {
            get { return _groupDtoList; }
            set
            {
                _groupDtoList = value;
                OnPropertyChanged(() => GroupDtoList);
            }
        }

        MeetingGuestGroupDto _selectedGroup;
        /// <summary>
        /// 选中的分组
        /// </summary>
        public MeetingGuestGroupDto SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                OnPropertyChanged(() => SelectedGroup);
            }
        }

        /// <summary>
        /// 移动到分组命令
        /// </summary>
        public ICommand MoveGroupCommand { get; }

        public ICommand LoadedCommand { get; }

        private void InitData()
        {
            ErrorVisible = Visibility.Hidden;
            // Sorting by Code makes the first group in Code order the default selection; an empty
            // list leaves SelectedGroup null, which disables the move.
            GroupDtoList = NewRestHelper.Instance.GetGroupList(App.MeetingId).OrderBy(m => m.Code).ToList();
            SelectedGroup = GroupDtoList.FirstOrDefault();
        }

        private void MovetoGroup()
        {
            ErrorVisible = Visibility.Hidden;
            ErrorInfo = string.Empty;

            // Status 1 means success; any other status shows result.Message and keeps the dialog
            // open for another try.
            var result = NewRestHelper.Instance.MoveEnrollsGroup(SelectedGroup.Id.ToString(), _enrollIds);
            if (result.Status == 1)
            {
                KDialog.CloseDialog(false);
                var message = new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = $"参会者移动到分组[{SelectedGroup.Name}]成功!",
                };
                this.MessengerInstance.Notify<ToastMessage, VMain>(message, "showtoast");
                this.MessengerInstance.Notify<VParticipants>("refresh_list");

            }
            else
            {
                ErrorVisible = Visibility.Visible;
                ErrorInfo = result.Message;
            }

        }
    }
}
