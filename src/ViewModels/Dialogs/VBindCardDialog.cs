/*
 * Shows one enrollment's details and binds a card read by the card reader to it. The constructor
 * fetches the enrollment and builds label/value rows. LoadedCommand takes the dialog from Element,
 * resets the error and CardId, and starts an asynchronous read. The first card read fills CardId,
 * which enables the bind button. Binding sends the card to the server. On success it closes the
 * dialog, sends a toast to VMain and asks VParticipants to refresh; on failure it shows the server
 * message. Cleanup stops the reader.
 */
using GalaSoft.MvvmLight.Messaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.CardReader;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VBindCardDialog : VBase
    {
        private BindCardDialog _win;
        private readonly string _enrollid;
        private string _cardid;

        public string CardId {
            get=> _cardid;
            set
            {
                _cardid = value;
                OnPropertyChanged(() => this.CardId);
                // The setter touches _win, so CardId may only be set once InitData has taken the
                // dialog; the bind button is enabled only for a non-empty id.
                _win.BtnBind.IsEnabled = !string.IsNullOrEmpty(value);
            }
        }
        public List<EnrollDynDataDto> EnrollData { get; set; }
        public ICommand BindCardCommand { get; set; }
        public ICommand LoadedCommand { get; set; }
        private string _errorinfo = string.Empty;
        public string ErrorInfo
        {
            get
            {
                return _errorinfo;
            }
            set
            {
                _errorinfo = value;
                OnPropertyChanged(() => this.ErrorInfo);
            }
        }

        private Visibility _ErrorVisible = Visibility.Hidden;
        public Visibility ErrorVisible
        {
            get
            {
                return _ErrorVisible;
            }
            set
            {
                _ErrorVisible = value;
                OnPropertyChanged(() => this.ErrorVisible);
            }
        }

        public VBindCardDialog(string enrollid)
        {
            _enrollid = enrollid;
            var dto = NewRestHelper.Instance.GetEnrolById(_enrollid);
            // The name row must stay first, because Bindcardsumbmit reads EnrollData[0] for the
            // success toast.
            EnrollData = new List<EnrollDynDataDto>
                {
                    new EnrollDynDataDto
                    { Title = "姓　　名",Value = dto.User_Name},
                    new EnrollDynDataDto
                    {Title = "手机号码",Value = dto.Phone}
                };
            EnrollData.Add(new EnrollDynDataDto
                { Title = "公司名称", Value = dto.Company });
            EnrollData.Add(new EnrollDynDataDto
                { Title = "职　　位", Value = dto.Position });
            EnrollData.Add(new EnrollDynDataDto
                { Title = "组　　别", Value = dto.Group_Name });
            // A null Signer_Number counts as 0, so it shows the not-signed text.
            EnrollData.Add(new EnrollDynDataDto
                { Title = "签到状态", Value = (dto.Signer_Number ?? 0) > 0 ? "已签到" : "未签到" });
            // RFID null or "" both show the not-issued text; any other value shows issued.
            EnrollData.Add(new EnrollDynDataDto
                { Title = "制证状态" , Value = (dto.RFID??"") == ""?"未制证":"已制证"});
            
            BindCardCommand = new RelayCommand(Bindcardsumbmit);
            LoadedCommand = new RelayCommand(InitData);
        }

        private void InitData()
        {
            _win = Element as BindCardDialog;
            ErrorInfo = "";
            ErrorVisible = Visibility.Hidden;
            // Emptying CardId lets SetCardID accept the next card and also disables the bind
            // button.
            CardId = string.Empty;
            _reader = RL8000Reader.Instance;
            StartReader();
        }

        private void StartReader()
        {
            // Both the card callback and the error callback route their UI work through UiInvoke;
            // a read error opens an ExceptionDialog with the message.
            _reader.StartReadAysnc(SetCardID,
                m => UiInvoke(() =>
                {
                    new ExceptionDialog(m).Show();
                }));
        }

        private void SetCardID(string cardId)
        {
            // Only the first card is taken: while CardId holds a value, further reads are ignored.
            if (string.IsNullOrEmpty(CardId))
                UiInvoke(() =>
                {
                    CardId = cardId;
                });
        }

        private void Bindcardsumbmit()
        {
            ErrorInfo = "";
            ErrorVisible = Visibility.Hidden;
            var result = NewRestHelper.Instance.EnrollWriteRfid(_enrollid, CardId,App.MeetingId, 
                App.SignPoint.Signer_Drop_Id, false, App.CurrentUser.Role_Type, App.UserId);
            // Status 1 is the only result treated as success; any other status shows
            // result.Message in the error area.
            if (result.Status == 1)
            {
                KDialog.CloseDialog();
                var toast = new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = "参会者[" + EnrollData[0].Value + "]制证成功!"
                };
                MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                MessengerInstance.Notify<VParticipants>("refresh_list");
            }
            else
            {
                ErrorInfo = result.Message;
                ErrorVisible = Visibility.Visible;
            }
        }

        public override void Cleanup()
        {
            // A failure from StopRead is logged and swallowed, so base.Cleanup still runs.
            try
            {
                _reader.StopRead();
            }
            catch (Exception ex)
            {
                DefaultLogger.Error(ex.Message, ex);
            }
            base.Cleanup();
        }

        private IReader _reader;
    }
}
