/*
 * Backs the edit-participant dialog. The constructor loads one enrollment by id and copies it into
 * an editable EnrollShowDto. It then builds the sign-state, print-state and group combo boxes,
 * plus a ticket combo box when ticket sales are on, each with its current selection. UpdateCommand
 * validates the edited fields, writes the combo choices back into EnrollData and sends it with
 * EditEnroll; on success it closes the dialog and notifies the main and participant views. In Face
 * mode the head image is either a bundled placeholder or fetched by InitHeadData when
 * LoadedCommand runs, and UpLoadFaceImage replaces it and sets IsFaceOk from face detection.
 * IsValidateOk ties the update button to IsFaceOk and a selected group.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Common;
using System.Threading.Tasks;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    /// <summary>
    /// 编辑参会者VM
    /// </summary>
    public class VEditEnroll : VBase
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public VEditEnroll(string enrollId)
        {
            // Start with the error line hidden; each command clears it again before running its
            // own checks.
            ErrorInfo = "";
            ErrorVisible = System.Windows.Visibility.Hidden;

            // AddItem holds the shared attach-item settings; UpdateCommand reads Is_Identity from
            // it to decide whether an ID-card number is required.
            AddItem = App.AttachItems;

            // The bind-status area is shown only in Rfid mode, and the QR code only in
            // Normal and Face modes.
            if (App.SignMode != Core.Enums.SignInMode.Rfid)
                IsShowBindSt = System.Windows.Visibility.Collapsed;
            if (App.SignMode != Core.Enums.SignInMode.Normal && App.SignMode != Core.Enums.SignInMode.Face)
                IsShowQr = System.Windows.Visibility.Collapsed;

            // The enrollment is loaded synchronously in the constructor, so the dialog model is
            // complete only after this request returns.
            var enrollInfo = NewRestHelper.Instance.GetEnrolById(enrollId);
            // The QR id is the last dash-separated part of Signer_Code, e.g. "A-12-345" gives
            // "345"; a code with no dash is used whole.
            var codeParts = enrollInfo.Signer_Code.Split('-');
            string qrId = codeParts[codeParts.Length - 1];

            // EnrollData is the working copy the dialog binds to; edits go into it, and
            // UpdateCommand sends it back as a whole.
            EnrollData = new EnrollShowDto()
            {
                id = enrollInfo.Id.ToString(),
                meeting_id = enrollInfo.Meeting_Id.ToString(),
                qr_id = qrId,
                sign_state = enrollInfo.Signer_Number,
                is_invalid = enrollInfo.Is_Available,
                print_state=enrollInfo.Print_Status,
                Phone = enrollInfo.Phone,
                meeting_participater_group_name = enrollInfo.Group_Name,
                group_id = enrollInfo.Group_Id.ToString(),
                Name = enrollInfo.User_Name,
                Company = enrollInfo.Company,
                Position = enrollInfo.Position,

                RFID = enrollInfo.RFID,
                Card_Id = enrollInfo.Card_Id,
                Ticket_Product_Id = enrollInfo.Ticket_Product_Id,
                Ticket_Product_Name = enrollInfo.Ticket_Product_Name,

                Source = enrollInfo.Source,
                Head = enrollInfo.Head,
                Seat_Num=enrollInfo.Seat_Num,


            };

            //签到状态，分组 下拉框
            SignStateSelect = new ComboboxDto();
            // Sign state is offered as two choices, "0" for not signed in and "1" for signed in,
            // while sign_state itself holds a count that the add and decrease commands change.
            List<ComboboxItem> SignStateList = new List<ComboboxItem>();
            SignStateList.Add(new ComboboxItem() { id = "0", name = "未签到" });
            SignStateList.Add(new ComboboxItem() { id = "1", name = "已签到" });

            SignStateSelect.items = SignStateList;
            //签到状态
            if (EnrollData.sign_state > 0)
            {
                // Any positive count maps to the signed-in entry, e.g. 3 selects index 1, and the
                // setter leaves 3 unchanged; a zero or negative count selects index 0, and the
                // setter then stores 0.
                SignStateSelect.selectedIndex = 1;
                CurrentSelectSignState = SignStateList[1];
            }
            else
            {
                SignStateSelect.selectedIndex = 0;
                CurrentSelectSignState = SignStateList[0];
            }
            // Print state is built the same way, but its setter has no side effect; the choice is
            // written back to print_state only in UpdateCommand.
            PrintState = new ComboboxDto();
            List<ComboboxItem> PrintStateList = new List<ComboboxItem>();
            PrintStateList.Add(new ComboboxItem() { id = "0", name = "未打印" });
            PrintStateList.Add(new ComboboxItem() { id = "1", name = "已打印" });
            PrintState.items = PrintStateList;
            //打印状态
            if (EnrollData.print_state > 0)
            {
                PrintState.selectedIndex = 1;
                CurrentSelectPrintState = PrintStateList[1];
            }
            else
            {
                PrintState.selectedIndex = 0;
                CurrentSelectPrintState = PrintStateList[0];
            }
            //分组
            List<MeetingGuestGroupDto> groupDtoList = NewRestHelper.Instance.GetGroupList(App.MeetingId);
            Group = new ComboboxDto();
            List<ComboboxItem> GroupList = new List<ComboboxItem>();
            foreach (var item in groupDtoList)
            {
                GroupList.Add(new ComboboxItem() { id = item.Id.ToString(), name = item.Name });
            }
            Group.items = GroupList;
            // Group ids are matched as strings, so the enrollment's group_id must equal the text
            // form of a group Id.
            int groupIndex = Group.items.FindIndex(m => m.id == EnrollData.group_id.ToString());

            // If the enrollment's group is not in the meeting's list, no group is selected and
            // IsValidateOk keeps the update button disabled until the user picks one.
            if (EnrollData.group_id != null && groupIndex != -1)
            {
                Group.selectedIndex = groupIndex;
                CurrentSelectGroup = Group.items[groupIndex];//当前分组
            }
            else
            {
                CurrentSelectGroup = null;
            }

            //参会者门票
            if (App.AttachItems.Is_SaleTicket)
            {
                // Tickets are loaded only when ticket sales are enabled; otherwise Ticket and
                // CurrentSelectTicket stay null and the update sends a null Ticket_Product_Id.
                List<MeetingTicketDto> tickets = NewRestHelper.Instance.GetTicketList(App.MeetingId);
                Ticket = new ComboboxDto();
                List<ComboboxItem> TicketList = new List<ComboboxItem>();
                foreach (var item in tickets)
                {
                    TicketList.Add(new ComboboxItem() { id = item.Id.ToString(), name = item.Ticket_Name });
                }
                Ticket.items = TicketList;

                int ticketIndex = Ticket.items.FindIndex(m => m.id == EnrollData.Ticket_Product_Id);

                //参会者门票
                if (EnrollData.Ticket_Product_Id != null && ticketIndex != -1)
                {

                    Ticket.selectedIndex = ticketIndex;
                    CurrentSelectTicket = Ticket.items[ticketIndex];//当前门票
                }
                else
                {
                    CurrentSelectTicket = null;
                }
            }

            //确认修改按钮
            UpdateCommand = new RelayCommand(() =>
            {
          
                // Each attempt starts with the error line hidden; the checks below stop at the
                // first failure and show only that message.
                ErrorInfo = "";
                ErrorVisible = System.Windows.Visibility.Hidden;

                string message;
                // Name must be 1 to 50 characters; on failure VerifyHelper fills message with the
                // reason, which is appended to the error text.
                if (!VerifyHelper.IsLength(EnrollData.Name, 1, 50, out message))
                {
                    ErrorInfo = "姓名输入有误," + message;
                    ErrorVisible = System.Windows.Visibility.Visible;
                    return;
                }

                // The phone is trimmed, and null is treated as empty, before the format check; the
                // trimmed value is not written back into EnrollData.
                var phone = EnrollData.Phone?.Trim() ?? string.Empty;
                if (!VerifyHelper.IsPhone(phone))
                {
                    ErrorInfo = "请输入正确的手机号!";
                    ErrorVisible = System.Windows.Visibility.Visible;
                    return;
                }

                var cardId = EnrollData.Card_Id?.Trim() ?? string.Empty;

                // The ID-card number is checked only when the Is_Identity option is on.
                if (AddItem.Is_Identity)
                {
                    if (!VerifyHelper.isIDCard(cardId))
                    {
                        ErrorInfo = "请输入正确的身份证号!";
                        ErrorVisible = System.Windows.Visibility.Visible;
                        return;
                    }
                }

                // Company allows 0 to 50 characters and position 0 to 20, each checked with an
                // extra true argument that the name check does not pass.
                if (!VerifyHelper.IsLength(EnrollData.Company, 0, 50, out message, true))
                {
                    ErrorInfo = "公司名称输入有误," + message;
                    ErrorVisible = System.Windows.Visibility.Visible;
                    return;
                }

                if (!VerifyHelper.IsLength(EnrollData.Position, 0, 20, out message, true))
                {
                    ErrorInfo = "职位输入有误," + message;
                    ErrorVisible = System.Windows.Visibility.Visible;
                    return;
                }

                // Combo choices are copied back only after validation; CurrentSelectGroup is
                // non-null here because IsValidateOk gates this command.
                EnrollData.group_id = CurrentSelectGroup.id;
                // Choosing printed keeps an existing print count and raises 0 to 1, e.g. 2 stays 2
                // and 0 becomes 1; choosing not printed resets it to 0.
                EnrollData.print_state = CurrentSelectPrintState.id == "1" ? Math.Max(EnrollData.print_state, 1) : 0;

                EnrollData.Ticket_Product_Id = CurrentSelectTicket?.id;

                //如果是人脸识别，检测图片是否更改
                if (App.SignMode == Core.Enums.SignInMode.Face)
                {
                    // An unchanged head image, equal to the copy InitHeadData saved, is cleared to
                    // an empty string, so the request carries no image data for it.
                    if(Image64Copy == EnrollData.HeadImage64)
                    {
                        EnrollData.HeadImage64 = "";
                    }
                }
                var result = new HttpResult();
                // When a Face-mode image is sent, the request runs inside KLoading.Show and is
                // padded to at least 1.5 seconds, e.g. a 400 ms call then sleeps another 1100 ms;
                // otherwise the request runs directly.
                if (App.SignMode == Core.Enums.SignInMode.Face && !string.IsNullOrEmpty(EnrollData.HeadImage64))
                {
                    KLoading.Show((() =>
                    {
                        DateTime start = DateTime.Now;
                        result = NewRestHelper.Instance.EditEnroll(EnrollData);
                        double elapsed = (DateTime.Now - start).TotalMilliseconds;
                        if (elapsed < 1500)
                        {
                            System.Threading.Thread.Sleep((int)(1500 - elapsed));
                        }
                    }), "正在更新...");
                }
                else
                {
                    result = NewRestHelper.Instance.EditEnroll(EnrollData);
                }

                // Status 1 means success: the dialog closes, the main view shows a toast and the
                // participant list is told to refresh; any other status shows the server message
                // in the dialog.
                if (result.Status == 1)
                {
                    KDialog.CloseDialog(false);
                    var toastMessage = new ToastMessage()
                    {
                        Icon = AlterIcon.Success,
                        Message = $"编辑[{EnrollData.Name}]信息成功!",
                    };
                    this.MessengerInstance.Notify<ToastMessage, VMain>(toastMessage, "showtoast");
                    this.MessengerInstance.Notify<VParticipants>("refresh_list");
                }
                else
                {
                    ErrorInfo = result.Message;
                    ErrorVisible = System.Windows.Visibility.Visible;
                }

            }, IsValidateOk);
            //签到次数+1按钮
            AddCommand = new RelayCommand(() =>
            {
                // Enabled only while the signed-in entry is selected.
                EnrollData.sign_state = EnrollData.sign_state + 1;
            }, () =>
            {
                return CurrentSelectSignState.id == "1";
            });
            // Decrease is enabled only above 1, so a signed-in participant keeps a count of at
            // least 1; selecting not signed in is how the count reaches 0.
            DecreaseCommand = new RelayCommand(() =>
            {
                EnrollData.sign_state = EnrollData.sign_state - 1;
            }, () =>
            {
                return (CurrentSelectSignState.id == "1") && (EnrollData.sign_state > 1);
            });

            //复制
            CopyCommand = new RelayCommand<string>((text) =>
            {
                // The text is copied through the shared system command, then a toast is shown on
                // the owning view, which is cast to EditEnrollDialog.
                Callator.Huiwu.Commands.SystemCommands.CopyCommand.Execute(text);
                (Element as Callator.Huiwu.Views.Dialogs.EditEnrollDialog).ShowToast(new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = $"复制成功",
                });
            });

            // Face mode decides how the head image is filled and whether updating must wait for a
            // face upload.
            if (App.SignMode == Core.Enums.SignInMode.Face)
            {
                IsFaceMode = Visibility.Visible;

                // Without a stored head URL, the bundled placeholder is shown and IsFaceOk stays
                // false, so updating waits until an uploaded image passes detection.
                if ((EnrollData.Head??"")=="")
                {
                    string placeholderPath = System.Environment.CurrentDirectory + @"\Contents\Images\" + "暂无头像.png";
                    EnrollData.HeadImage64 = ImageHelper.Base64(placeholderPath);
                }
                else
                {
                    // With a head URL, the image is fetched only when the view raises
                    // LoadedCommand, and the existing face is accepted at once.
                    LoadedCommand = new RelayCommand(InitHeadData);
                    IsFaceOk = true;
                }

            }
            else
            {
                // Outside Face mode no face check applies, so IsFaceOk is set to let IsValidateOk
                // pass.
                IsFaceOk = true;
                IsFaceMode = Visibility.Collapsed;
            }
            UpLoadFaceImage = new RelayCommand(() =>
            {
                ErrorVisible = Visibility.Hidden;
                ErrorInfo = "";

                var dialog = new System.Windows.Forms.OpenFileDialog()
                {
                    Filter = "图片文件(*.jpeg;*.png;*.jpg)|*.jpeg;*.png;*.jpg"
                };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // The picked file replaces the preview before detection runs, so an image that
                // then fails detection is still shown, but IsFaceOk blocks the update.
                EnrollData.HeadImage64 = ImageHelper.GetSameWidHeiImage(dialog.FileName);

                OnPropertyChanged(() => EnrollData);

                // Detection runs on the original file; a nonzero Code marks failure, and only the
                // missing-library message is raised as an alert.
                var invokeResult = arcsoft.FaceApi.AFDHelper.DetectFace(dialog.FileName, App.Face_APPID, App.Face_FDKKEY);
                if (invokeResult.Code != 0)
                {
                    IsFaceOk = false;
                    if (invokeResult.ErrorMsg == "Dll不存在或者依赖文件缺失！")
                    {
                        KMessageBox.Alert(invokeResult.ErrorMsg, Element as KWindow, AlterIcon.Alarm);
                    }
                }
                else if (invokeResult.Data.Length == 0)
                {
                    // Exactly one face is required: zero or several set IsFaceOk false and show a
                    // message, and one sets it true.
                    IsFaceOk = false;
                    ErrorVisible = Visibility.Visible;
                    ErrorInfo = "上传图像无效，没有检测到人脸！";
                }
                else if (invokeResult.Data.Length == 1)
                {
                    IsFaceOk = true;
                }
                else if (invokeResult.Data.Length > 1)
                {
                    IsFaceOk = false;
                    ErrorVisible = Visibility.Visible;
                    ErrorInfo = "上传图像无效，检测到多张人脸！";
                }
            });
        }

        /// <summary>
        /// Fetches the head image on a worker thread, raises the change, and stores the result in
        /// Image64Copy, which UpdateCommand compares against to find an unchanged image.
        /// </summary>
        private async void InitHeadData()
        {
            await Task.Run(() => {
                EnrollData.HeadImage64 = HttpsImageHelper.GetImage64(EnrollData.Head);
                OnPropertyChanged(() => EnrollData);

                Image64Copy = EnrollData.HeadImage64;
            });
        }

        private bool IsValidateOk()
        {
            // Gates UpdateCommand: a group must be chosen and, in Face mode, a usable face must be
            // present.
            return IsFaceOk &&CurrentSelectGroup != null ;
        }

        EnrollShowDto _enrollData;
        /// <summary>
        /// 编辑的参会者数据
        /// </summary>
        public EnrollShowDto EnrollData
        {
            get { return _enrollData; }
            set
            {
                _enrollData = value;
                OnPropertyChanged(() => EnrollData);
            }
        }
        public ICommand LoadedCommand { get; }
        /// <summary>
        /// 确认修改按钮
        /// </summary>
        public ICommand UpdateCommand { get; }
        /// <summary>
        /// 签到次数+1按钮
        /// </summary>
        public ICommand AddCommand { get; }
        /// <summary>
        /// 签到次数-1按钮
        /// </summary>
        public ICommand DecreaseCommand { get; }
        /// <summary>
        /// 复制按钮
        /// </summary>
        public RelayCommand<string> CopyCommand { get; }
        /// <summary>
        /// 签到状态
        /// </summary>
        public ComboboxDto SignStateSelect { get; set; }
        //签到状态
        private ComboboxItem _CurrentSelectSignState;
        /// <summary>
        /// 当前签到状态
        /// </summary>
        public ComboboxItem CurrentSelectSignState
        {
            get { return _CurrentSelectSignState; }
            set
            {
                _CurrentSelectSignState = value;
                OnPropertyChanged(() => CurrentSelectSignState);

                // Selecting signed in raises a zero count to 1 but keeps a higher one; selecting
                // not signed in resets it to 0. Because this reads EnrollData, EnrollData must be
                // set first.
                if (_CurrentSelectSignState.id == "1")
                {
                    if (EnrollData.sign_state < 1)
                        EnrollData.sign_state = 1;
                }
                else
                {
                    EnrollData.sign_state = 0;
                }
            }
        }
        /// <summary>
        /// 打印状态
        /// </summary>
        public ComboboxDto PrintState { get; set; }
        //打印状态
        public ComboboxItem CurrentSelectPrintState { get; set; }
        /// <summary>
        /// 参会者分组
        /// </summary>
        public ComboboxDto Group { get; set; }
        //参会者分组
        public ComboboxItem CurrentSelectGroup { get; set; }

        /// <summary>
        /// 参会者门票
        /// </summary>
        public ComboboxDto Ticket { get; set; }
        //参会者门票
        public ComboboxItem CurrentSelectTicket { get; set; }

        /// <summary>
        /// 是否显示绑定身份状态
        /// </summary>
        public Visibility IsShowBindSt { get; set; } = System.Windows.Visibility.Visible;

        /// <summary>
        /// 增值配置列表
        /// </summary>
        public AttachedItemsDto AddItem { get; set; }

        /// <summary>
        /// 是否显示签到二维码
        /// </summary>
        public Visibility IsShowQr { get; set; }

        private string _errorinfo = string.Empty;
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

        private Visibility _ErrorVisible = Visibility.Hidden;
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

        /// <summary>
        /// 上传消息是否成功
        /// </summary>
        public bool IsFaceOk = false;
        public Visibility IsFaceMode { get; set; }

        public ICommand UpLoadFaceImage { get; }


        /// <summary>
        /// Holds the head image as first fetched; it stays empty when no head URL was loaded.
        /// </summary>
        public string Image64Copy = "";

    }
}
