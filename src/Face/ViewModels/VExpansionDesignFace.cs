using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Callator.Huiwu.Face.ViewModels
{
    /// <summary>
    /// Edits the face-mode secondary display layout, as VExpansionDesign does for the welcome screen.
    /// It sends no "close_expansion": the page makes its own ExpansionViewFace before this model.
    /// </summary>
    public class VExpansionDesignFace : VBase
    {
        #region 属性

        public List<ExpansionDto> Pages { get; set; }

        private ExpansionDto _currentPage;

        public ExpansionDto CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged(() => CurrentPage);
            }
        }

        readonly Meeting_Expansion_Screen _model;

        /// <summary>页面上次载入、适配或保存时的 JSON；IsChange 与它比较(服务器的 content 格式不同)</summary>
        private string _saved;

        #endregion

        #region 命令

        public ICommand AppendCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand BackgroundColorCommand { get; set; }
        public ICommand BackgroundImageCommand { get; set; }
        public ICommand GoBackCommand { get; set; }

        #endregion

        /// <summary>
        /// 获取一个值, 该值指示是否进行了更改
        /// </summary>
        public bool IsChange => _model != null && JsonHelper.ToJson(Pages, false) != _saved;

        public VExpansionDesignFace(Meeting_Expansion_Screen _dmodel, Action<NewExpansionControlDto, Canvas, double> appendAction)
        {
            _model = _dmodel;
            Pages = JsonHelper.JsonList<ExpansionDto>(_model.content).ToList();
            CurrentPage = Pages.First(t => t.Type == 0);
            _saved = JsonHelper.ToJson(Pages, false);

            // Adds the field placeholder "{Title}" as a text control on the current page.
            AppendCommand = new RelayCommand<string>(word =>
            {
                var dto = new NewExpansionControlDto
                {
                    Id = CurrentPage.Controls.Count + 1,
                    Text = word,
                    FontSize = 20,
                    Foreground = "#FFFFFFFF",
                    Width = 200,
                    Height = 35,
                    Left = 150,
                    Top = 50
                };
                CurrentPage.Controls.Add(dto);
                appendAction?.Invoke(dto, null, 1);
            });

            SaveCommand = new RelayCommand(Save);
            //保存当前扩展屏样式后跳转到设计页面
            GoBackCommand = new RelayCommand(() =>
            {
                SaveExpansion();
                SystemCommands.LoadPageCommand.Execute("Views/Pages/PageDesign.xaml");
            });
        }

        /// <summary>把当前页面当作未改动(视图只重新适配了未改动的页面后调用)</summary>
        public void MarkUnchanged() => _saved = JsonHelper.ToJson(Pages, false);

        /// <summary>有更改时询问是否保存</summary>
        public void SaveExpansion()
        {
            if (IsChange && KMessageBox.Confirm("是否需要保存当前操作？", "确认", "取消"))
                Save();
        }

        private void Save()
        {
            _model.content = JsonHelper.ToJson(Pages, false);
            var result = ExpansionRequestHelper.UpdateExpasion(_model);
            if (result.Status == 1)
            {
                _saved = _model.content;
                var msgdto = new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = "保存扩展屏样式成功!"
                };
                UiInvoke(() => MessengerInstance.Notify<ToastMessage, VMain>(msgdto, "showtoast"));
            }
            else
            {
                UiInvoke(() => KMessageBox.Alert(result.Message, null, AlterIcon.Failed));
            }
        }
    }
}
