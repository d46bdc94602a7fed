using System.Collections.Generic;
using System.Linq;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;

namespace Callator.Huiwu.ViewModels
{
    public class VExpansionScreen:VBase
    {
        private const string GlobalKey = "expansion_pages";
        public List<ExpansionDto> Pages { get; set; }

        private ExpansionDto _currentPage;
        public ExpansionDto CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                this.OnPropertyChanged(() => CurrentPage);
            }
        }
        public VExpansionScreen(Meeting_Expansion_Screen model)
        {
            // The meeting-name placeholders ("{会议标题}" is the one the designer and the default
            // welcome page use) are replaced in the model's own content before parsing, so the model
            // passed in is changed too.
            model.content = model.content.Replace("{活动名称}", App.Meeting.Meeting_Name).Replace("{会议标题}", App.Meeting.Meeting_Name);
            Pages =JsonHelper.JsonList<ExpansionDto>(model.content).ToList();
            // First throws if no page has Type 0. ChangePage also throws when the given type is
            // missing.
            CurrentPage = Pages.First(t => t.Type == 0);
        }

        public void ChangePage(int type)
        {
            CurrentPage = Pages.First(t => t.Type == type);
        }
    }
}
