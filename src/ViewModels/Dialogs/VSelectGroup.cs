/*
 * Lets the user pick either a ticket or a guest group, depending on App.AttachItems.Is_SaleTicket,
 * and passes the choice back through App.UpExcelGroup. The constructor clears that filter first
 * and loads only one of the two lists, preselecting its first entry. SearchCommand then writes the
 * selected ids and closes the dialog with true.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels.Dialogs
{
    public class VSelectGroup : VBase
    {
        public ICommand SearchCommand { get; }
        public ICommand LoadedCommand { get; set; }
        public AttachedItemsDto AddItem { get; set; }
        public List<MeetingGuestGroupDto> GroupDtoList { get; set; }
        public MeetingGuestGroupDto SelectedGroup { get; set; }
        public List<MeetingTicketDto> TicketList { get; set; }
        public MeetingTicketDto SelectedTicket { get; set; }

        public VSelectGroup()
        {
            // The filter is reset before anything else, so closing the dialog without searching
            // leaves an empty filter rather than the previous one.
            App.UpExcelGroup = new AdvancedSearchDto();
            SearchCommand = new RelayCommand(() =>
            {
                // An id is null when nothing of that kind is selected, so only one of GroupId or
                // TicketId is set in practice.
                App.UpExcelGroup = new AdvancedSearchDto()
                {
                    GroupId = SelectedGroup?.Id?.ToString(),
                    TicketId = SelectedTicket?.Id?.ToString()
                };
                KDialog.CloseDialog(true);
            });
            AddItem = App.AttachItems;
            if (App.AttachItems.Is_SaleTicket)
            {
                TicketList = NewRestHelper.Instance.GetTicketList(App.MeetingId);
                SelectedTicket = TicketList.FirstOrDefault();
            }
            else
            {
                var grouplist = NewRestHelper.Instance.GetGroupList(App.MeetingId);
                // A null or empty reply becomes an empty list, so SelectedGroup ends up null
                // rather than throwing. Groups are ordered by Code.
                if (grouplist?.Count > 0)
                    GroupDtoList = grouplist.OrderBy(m => m.Code).ToList();
                else
                {
                    GroupDtoList = new List<MeetingGuestGroupDto>();
                }
                SelectedGroup = GroupDtoList.FirstOrDefault();
            }
        }
    }
}
