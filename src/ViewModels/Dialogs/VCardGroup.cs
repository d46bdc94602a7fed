/*
 * Edits which groups, or which tickets, a participant card design applies to. The combo box offers
 * groups ("1") and, when ticket sales are on, tickets ("2"). Choosing an entry reloads List from
 * the server, ticking the keys the design already holds and disabling keys bound to other designs.
 * Save joins the ticked keys into the design's Groups or Tickets, copies the other field
 * unchanged, and sends the whole card entity to the server. On success it closes the dialog,
 * refreshes VParticipatingCards and shows a toast; on failure it shows the server message.
 */
using GalaSoft.MvvmLight.Messaging;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VCardGroup : VBase
    {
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
                OnPropertyChanged(() => ErrorInfo);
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
                OnPropertyChanged(() => ErrorVisible);
            }
        }

        public ICommand SaveCommand { get;  }
        private ObservableCollection<ListItemDto> _list;
        public ObservableCollection<ListItemDto> List
        {
            get { return _list; }
            set
            {
                _list = value;
                OnPropertyChanged(() => this.List);
            }
        }

        public List<ComboboxItem> ItemList { get; set; }
        private ComboboxItem _selectitem;
        public ComboboxItem SelectItem
        {
            get { return _selectitem; }
            set
            {
                _selectitem = value;
                OnPropertyChanged(() => this.SelectItem);
                // Every selection change reloads the rows from the server; the assignment in the
                // constructor performs the first load.
                BindListItems(value);
            }
        }

        /// <summary>
        /// This field holds the same object as the constructor's dto: BindListItems reads the saved
        /// selection from it, and Save writes the new one into it.
        /// </summary>
        private CardDesignDto carddto;
        public VCardGroup(CardDesignDto dto)
        {
            ErrorVisible = Visibility.Hidden;
            ErrorInfo = string.Empty;
            carddto = dto;
            ItemList = new List<ComboboxItem>() { new ComboboxItem() { id = "1", name = "组别" } };
            if(App.AttachItems.Is_SaleTicket)
                ItemList.Add(new ComboboxItem() {id = "2",name = "票种"});
            SelectItem = ItemList[0];
            SaveCommand = new RelayCommand(() =>
            {
                ErrorVisible = Visibility.Hidden;
                ErrorInfo = string.Empty;
                // The entity is rebuilt from the whole design on each save, with the content
                // serialized to JSON and Create_Date set to the current time.
                var entity = new Meeting_Participate_Card()
                {
                    Id = dto.Id,
                    Card_Content = JsonHelper.ToJson(dto.Content),
                    Create_Date = DateTime.Now,
                    Is_Default = dto.IsDefault,
                    Meeting_Id = App.MeetingId,
                    Is_Del = false
                };
                // Group mode keys rows by group Code and ticket mode by ticket Id, matching how
                // BindListItems built them.
                if (SelectItem.id == "1")
                {
                    var arr = List.Where(t => t.IsSelected).Select(t => t.Key).ToArray();
                    // Selected keys are stored comma-joined, e.g. "A" and "C" become "A,C";
                    // nothing selected gives an empty string.
                    // dto is updated before the server call, so it holds the new selection even if
                    // the save fails.
                    dto.Groups = string.Join(",", arr);
                    entity.Meeting_Group_Code = dto.Groups;
                    // The field not being edited is copied as it stands, so saving groups keeps
                    // the design's tickets and the other way round.
                    entity.Ticket_Id = dto.Tickets;
                }
                else
                {
                    var arr = List.Where(t => t.IsSelected).Select(t => t.Key).ToArray();
                    // Same joining as for groups, for example Ids 3 and 7 become "3,7".
                    dto.Tickets = string.Join(",", arr);
                    entity.Ticket_Id = dto.Tickets;
                    entity.Meeting_Group_Code = dto.Groups;
                }
                var result = NewRestHelper.Instance.EditMeetingCard(entity);
                if (result.Status == 1)
                {
                    Controls.KDialog.CloseDialog();
                    MessengerInstance.Notify<VParticipatingCards>("refresh_list");
                    var toast = new ToastMessage()
                    {
                        Icon = AlterIcon.Success,
                        Message = "设置参会证样式[" + dto.Content.Name + "]编辑分组成功!"
                    };
                    MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                }
                else
                {
                    // The dialog stays open with the message so the user can change the ticks and
                    // save again.
                    ErrorVisible = Visibility.Visible;
                    ErrorInfo = result.Message;
                }
            });
        }

        private void BindListItems(ComboboxItem value)
        {
            if (value.id == "1")
            {
                var lst = NewRestHelper.Instance.GetGroupList(App.MeetingId);
                var cardAll = NewRestHelper.Instance.GetMeetingCardList(App.MeetingId);
                // Collects every group code used by the other designs, matched by Id so that this
                // design's own codes stay enabled. For example, other designs holding "A,B" and
                // "C" disable A, B and C. A design with a null code adds none.
                var aleradybindgroups = cardAll.Where(t => t.Id != carddto.Id).SelectMany(t => t.Meeting_Group_Code?.Split(',') ?? new string[0]).ToList();
                // A null Groups value leaves every row unticked.
                var groups = carddto.Groups?.Split(',');
                // A new collection replaces the old one so that the setter raises a change; ticks
                // from the previous mode that were not saved are dropped.
                List = new ObservableCollection<ListItemDto>();
                foreach (var item in lst)
                {
                    List.Add(new ListItemDto { Key = item.Code.ToString(), Text = item.Name ,IsSelected = groups !=null?groups.Contains(item.Code):false,IsEnabled= !aleradybindgroups.Contains(item.Code) });
                }
            }
            else
            {
                var lst = NewRestHelper.Instance.GetTicketList(App.MeetingId);
                var cardAll = NewRestHelper.Instance.GetMeetingCardList(App.MeetingId);
                // Ticket Ids are compared as strings, because the stored value is a comma-joined
                // string.
                var boundTickets = cardAll.Where(t => t.Id != carddto.Id).SelectMany(t => t.Ticket_Id?.Split(',') ?? new string[0]).ToList();
                var tickets = carddto.Tickets?.Split(',');
                List = new ObservableCollection<ListItemDto>();
                foreach (var item in lst)
                {
                    // A ticket is ticked when its Id string appears in this design's Tickets and
                    // disabled when another design already lists it.
                    List.Add(new ListItemDto { Key = item.Id.ToString(), Text = item.Ticket_Name,
IsSelected = tickets !=null?tickets.Contains(item.Id.ToString()):false,IsEnabled= !boundTickets.Contains(item.Id.ToString()) });
                }
            }
        }
    }
}

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// Row of the checkbox list; Save reads IsSelected, and IsEnabled false marks an item used by
    /// another design. Also a label (Key) / value (Text) row of EnrollShowColsHelper's info lists.
    /// </summary>
    public class ListItemDto
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public bool IsSelected { get; set; }
        public bool IsEnabled { get; set; }
    }
}
