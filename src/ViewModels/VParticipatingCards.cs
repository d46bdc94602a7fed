/*
 * Lists the badge designs of App.MeetingId, with the default design first, and opens the designer
 * or the group dialog for one design. After confirmation it can delete a design on the server and
 * reload the list. InitCardList runs at construction, after a successful delete, and whenever the
 * designer sends "refresh_list" after a save. It also rereads the config template that new designs
 * start from.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Dialogs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 参会证管理
    /// </summary>
    public class VParticipatingCards : VBase
    {
        private ObservableCollection<CardDesignDto> _cardList;
        /// <summary>
        /// Reread from the "card_content" config entry on every refresh; new designs and the
        /// placeholder default design start from it.
        /// </summary>
        private string _defaultContent;
        public ICommand CardDesignCommand { get; }
        /// <summary>
        /// 删除参会证
        /// </summary>
        public ICommand DeleteCardCommand { get; }
        public ICommand GroupCommand { get; }
        public ObservableCollection<CardDesignDto> CardList
        {
            get { return _cardList; }
            set
            {
                _cardList = value;
                OnPropertyChanged(() => CardList);
            }
        }

        #region 构造函数
        
        public VParticipatingCards()
        {
            InitCardList();
            CardDesignCommand = new RelayCommand<CardDesignDto>(dto =>
            {
                if (dto == null)
                {
                    // A null command parameter means a new design: a copy of the config template
                    // with an empty name, or empty content if the template does not parse.
                    var content = JsonHelper.Json<CardContentDto>(_defaultContent) ?? new CardContentDto();
                    content.Name = string.Empty;
                    dto = new CardDesignDto()
                    {
                        MeetingId = App.MeetingId,
                        Content = content,
                        IsDefault = false
                    };
                }
                // The designer edits a copy, so closing it without saving leaves the listed card as it was.
                var dialog = new NewCardDesign(JsonHelper.Json<CardDesignDto>(JsonHelper.ToJson(dto)));
                dialog.Show(null, true);
            });
            GroupCommand = new RelayCommand<CardDesignDto>(dto =>
            {
                var groupdialog = new CardGroupDialog(dto);
                groupdialog.Show(null, true);
            });
            DeleteCardCommand = new RelayCommand<CardDesignDto>(dto =>
            {
                // The list is reloaded only after the server reports Status 1; on failure the
                // server's message is shown and the list is left as it was.
                var confirmed = KMessageBox.Confirm("确认要删除[" + dto.Content.Name + "]参会证？", "确认", "取消");
                if (!confirmed) return;
                var result = NewRestHelper.Instance.DeleteMeetingCard(dto.Id);
                if (result.Status == 1)
                {
                    var toast = new ToastMessage()
                    {
                        Icon = AlterIcon.Success,
                        Message = "删除参会证[" + dto.Content.Name + "]样式成功!"
                    };
                    MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                    InitCardList();
                }
                else
                {
                    KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
                }
            });

            // The designer sends this after a successful save, so the list picks up the saved
            // design.
            MessengerInstance.Register<VParticipatingCards>(this, InitCardList, "refresh_list");
        }

        /// <summary>
        /// 初始化参会证
        /// </summary>
        private void InitCardList()
        {
            var cards = NewRestHelper.Instance.GetMeetingCardList(App.MeetingId);
            _defaultContent = ConfigHelper.Read<string>("card_content");
            // When the server returns no cards, or none of them is default, a default placeholder
            // built from the config template is appended; its Id and meeting keep their default
            // values.
            if (cards == null || !cards.Any() || cards.FirstOrDefault(m => m.Is_Default) == null)
            {
                if (cards == null)
                    cards = new List<Core.Models.Entities.Meeting_Participate_Card>();
                cards.Add(new Core.Models.Entities.Meeting_Participate_Card() { Card_Content = _defaultContent, Is_Default = true });
            }
            var designs = new List<CardDesignDto>();
            foreach (var card in cards)
            {
                var dto = new CardDesignDto
                {
                    Id = card.Id,
                    Content = JsonHelper.Json<CardContentDto>(card.Card_Content) ?? new CardContentDto(),
                    IsDefault = card.Is_Default,
                    Groups = card.Meeting_Group_Code,
                    MeetingId = card.Meeting_Id,
                    Tickets = card.Ticket_Id
                };
                designs.Add(dto);
            }
            // Default designs move to the front; OrderByDescending is stable, so the other designs
            // keep the server's order.
            designs = designs.OrderByDescending(m => m.IsDefault).ToList();
            CardList = new ObservableCollection<CardDesignDto>(designs);
        }
        #endregion
    }
}
