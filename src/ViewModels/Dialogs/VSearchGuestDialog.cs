/*
 * Shows a found guest before sign-in and decides whether sign-in may be confirmed. Without
 * Jurisdiction 1, a permission tip replaces the confirm button; an already signed-in guest is
 * blocked unless isresign is true. SignInCommand hands the guest to VSignIn through the messenger
 * under "signIn".
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using System.Collections.Generic;
using System.Windows;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VSearchGuestDialog : VBase
    {
        public Visibility IsShowTips { get; set; }
        public Visibility IsShowConfirm { get; set; }
        public bool IsAutoEnter { get; set; }

        public string ShowTips { get; set; }

        public EnrollDetailDto Guest { get; }

        public System.Windows.Input.ICommand SignInCommand { get; }

        public List<ListItemDto> EnrollShowList { get; set; }
        public List<ListItemDto> EnrollShowList2 { get; set; }

        public VSearchGuestDialog(EnrollDetailDto dto, bool isresign)
        {
            Guest = dto;

            IsShowTips = Visibility.Collapsed;
            IsShowConfirm = Visibility.Visible;
            if (Guest.Jurisdiction != 1)
            {
                // An empty SignInPoint is replaced with a message naming the guest's group, and
                // that text becomes the shown tip.
                if (Guest.SignInPoint == null || Guest.SignInPoint == "")
                {
                    Guest.SignInPoint = ($"该签到点没有权限对【{dto.Group_Name}】组的来宾进行签到！");
                }
                IsShowTips = Visibility.Visible;
                ShowTips = Guest.SignInPoint;
                IsShowConfirm = Visibility.Collapsed;
            }
            else
            {
                // A positive Signer_Number means already signed in; IsAutoEnter ends up true only
                // when confirming is allowed.
                if (Guest.Signer_Number > 0 && !isresign)
                {
                    IsShowTips = Visibility.Visible;
                    ShowTips = "该嘉宾已签到，无法重复签到";
                    IsAutoEnter = false;
                    IsShowConfirm = Visibility.Collapsed;
                }
                else
                {
                    IsAutoEnter = true;
                }
            }

            // The two field lists come from EnrollShowColsHelper for the upper and lower parts of
            // the dialog.
            EnrollShowList = EnrollShowColsHelper.GetUpListItems(dto);
            EnrollShowList2 = EnrollShowColsHelper.GetDownListItems(dto);

            SignInCommand = new RelayCommand(() =>
            {
                this.MessengerInstance.Notify<EnrollDetailDto, VSignIn>(Guest, "signIn");
            },()=> {
                return true;
            });
        }
    }
}
