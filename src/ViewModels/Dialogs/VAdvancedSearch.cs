/*
 * Collects group, ticket and date filters for a participant search, sends them to VParticipants
 * under the "advanced_search" token, and closes the dialog. The constructor loads the groups,
 * sorted by Code, and, when ticket sales are on, the tickets. Each list starts with a selected
 * entry whose Id is null. LoadedCommand must run before any date changes, because InitDateRange
 * works on the dialog that InitData stores in _win. After that, each Stime or Etime change
 * rebuilds the blackout ranges so that each picker limits the other.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Dtos;
using System.Windows.Controls;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Views.Dialogs;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VAdvancedSearch : VBase
    {
        public ICommand SearchCommand { get; }
        public ICommand LoadedCommand { get; set; }

        public AttachedItemsDto AddItem { get; set; }
        public List<MeetingGuestGroupDto> GroupDtoList { get; set; }
        public MeetingGuestGroupDto SelectedGroup { get; set; }
        public List<MeetingTicketDto> TicketList { get; set; }
        public MeetingTicketDto SelectedTicket { get; set; }

        private DateTime? _stime;
        public DateTime? Stime
        {
            get { return _stime; }
            set
            {
                _stime = value;
                OnPropertyChanged(() => this.Stime);
                // Each change rebuilds the ranges, so DatePicker2 cannot pick a day before this
                // start.
                InitDateRange();
            }
        }

        private DateTime? _etime;
        public DateTime? Etime
        {
            get { return _etime; }
            set
            {
                _etime = value;
                OnPropertyChanged(() => this.Etime);
                InitDateRange();
            }
        }

        public VAdvancedSearch()
        {
            SearchCommand = new RelayCommand(Search);
            LoadedCommand = new RelayCommand(InitData);

            AddItem = App.AttachItems;
            var lstgroup = NewRestHelper.Instance.GetGroupList(App.MeetingId);
            // A null list and an empty list both fall to the else branch, because a null Count
            // does not compare greater than 0.
            if (lstgroup?.Count > 0)
                GroupDtoList = lstgroup.OrderBy(m => m.Code).ToList();
            else
            {
                GroupDtoList = new List<MeetingGuestGroupDto>();
            }
            // The placeholder has a null Id, so leaving it selected makes Search send a null
            // GroupId.
            GroupDtoList.Insert(0, new MeetingGuestGroupDto() { Name = "请选择", Id = null });
            SelectedGroup = GroupDtoList[0];
            // When ticket sales are off, TicketList and SelectedTicket stay null, and Search's
            // null-conditional then yields a null TicketId.
            if (App.AttachItems.Is_SaleTicket)
            {
                var lst = NewRestHelper.Instance.GetTicketList(App.MeetingId);
                lst.Insert(0, new MeetingTicketDto() { Id = null, Ticket_Name = "请选择" });
                TicketList = lst;
                SelectedTicket = TicketList.First();
            }
        }

        private AdvancedSearchDialog _win;
        private void InitData()
        {
            _win = Element as AdvancedSearchDialog;
            InitDateRange();
        }

        private void InitDateRange()
        {
            // Clear comes first because every call adds all the ranges again, so repeated calls
            // would otherwise pile up ranges.
            _win.DatePicker1.BlackoutDates.Clear();
            _win.DatePicker2.BlackoutDates.Clear();
            // new DateTime() is DateTime.MinValue. Both ranges include their ends, so for a
            // meeting on days 10 to 12 of a month, only days 4 to 18 stay open.
            var block = new CalendarDateRange(new DateTime(), App.Meeting.Begin_Date.AddDays(-7));
            var block2 = new CalendarDateRange(App.Meeting.End_Date.AddDays(7), new DateTime(9999, 1, 1));
            _win.DatePicker1.BlackoutDates.Add(block);
            _win.DatePicker2.BlackoutDates.Add(block);
            _win.DatePicker1.BlackoutDates.Add(block2);
            _win.DatePicker2.BlackoutDates.Add(block2);
            // The range includes Stime itself, so DatePicker2 offers only days after the start,
            // and likewise DatePicker1 offers only days before Etime.
            if (Stime.HasValue)
                _win.DatePicker2.BlackoutDates.Add(new CalendarDateRange(new DateTime(), Stime.Value));
            if (Etime.HasValue)
                _win.DatePicker1.BlackoutDates.Add(new CalendarDateRange(Etime.Value, new DateTime(9999, 1, 1)));
        }

        private void Search()
        {
            AdvancedSearchDto dto = new AdvancedSearchDto()
            {
                GroupId = SelectedGroup?.Id?.ToString(),
                TicketId = SelectedTicket?.Id?.ToString(),
            };
            // Only the dates are kept, widened to the whole days: for example, an Etime on day 12
            // becomes 23:59:59 of day 12.
            if (Stime.HasValue)
                dto.Stime = Convert.ToDateTime(Stime?.ToString("yyyy-MM-dd") + " 00:00:00");
            if (Etime.HasValue)
                dto.Etime = Convert.ToDateTime(Etime?.ToString("yyyy-MM-dd") + " 23:59:59");
            MessengerInstance.Notify<AdvancedSearchDto, VParticipants>(dto, "advanced_search");
            KDialog.CloseDialog();
        }

    }
}
