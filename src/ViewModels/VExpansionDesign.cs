using GalaSoft.MvvmLight.Messaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// Edits the secondary display layout. Pages are deserialized from the model's content, and their
    /// JSON is compared against a snapshot to detect unsaved changes.
    /// </summary>
    public class VExpansionDesign : VBase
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

        /// <summary>
        /// The pages' JSON as last loaded, laid out or saved; IsChange compares against it.
        /// </summary>
        private string _saved;

        #endregion

        #region 命令

        public ICommand AppendCommand { get; protected set; }
        public ICommand SaveCommand { get; }
        public ICommand BackgroundColorCommand { get; set; }
        public ICommand BackgroundImageCommand { get; set; }
        public ICommand GoBackCommand { get; set; }

        #endregion

        /// <summary>
        /// 获取一个值, 该值指示是否进行了更改
        /// </summary>
        public bool IsChange
        {
            get
            {
                if (_model == null) return false;
                var json = JsonHelper.ToJson(Pages, false);
                // After a save, or a redraw that only re-fits unchanged pages, this reads false until
                // the pages change again.
                return json != _saved;
            }
        }




        public VExpansionDesign(Meeting_Expansion_Screen model, Action<NewExpansionControlDto> appendAction = null)
            : this(model)
        {
            //关闭之前显示的扩展屏
            if (App.HasExpansion)
            {
                // Any expansion screen already showing is closed while its layout is being edited.
                MessengerInstance.Notify<ExpansionView>("close_expansion");
            }
            App.HasExpansion = false;

            AppendCommand = new RelayCommand<string>(word =>
            {
                var controls = CurrentPage.Controls;
                int fontSize = 20;
                var text = word;
                // The size buttons "1", "2" and "3" add a generic text label at sizes 56, 40 and
                // 24; every other word is a field placeholder such as "{备注2}" and keeps 20.
                if (word is "1" or "2" or "3")
                {
                    text = "文本标签";
                    switch (word)
                    {
                        case "1":
                            fontSize = 56;
                            break;
                        case "2":
                            fontSize = 40;
                            break;
                        case "3":
                            fontSize = 24;
                            break;
                    }
                }


                // The Id is one more than the current count: a page with 3 controls gives the new
                // one Id 4.
                var dto = new NewExpansionControlDto
                {
                    Id = controls.Count + 1,
                    Text = text,
                    FontSize = fontSize,
                    Foreground = "#FFFFFFFF",
                    Width = 200,
                    Height = 35,
                    Left = 150,
                    Top = 50
                };

                // The avatar placeholder becomes an image control with a 100 by 100 square size.
                if (text == "{头像}")
                {
                    dto.Type = 1;
                    dto.Width = 100;
                    dto.Height = 100;
                }

                controls.Add(dto);
                appendAction?.Invoke(dto);
            });
        }

        /// <summary>
        /// Loads the pages and sets up Save and Back; the face designer (VExpansionDesignFace) starts here.
        /// </summary>
        protected VExpansionDesign(Meeting_Expansion_Screen model)
        {
            _model = model;
            Pages = JsonHelper.JsonList<ExpansionDto>(_model.content).ToList();
            // The content must hold a page with Type 0. Otherwise First throws and the designer
            // cannot open.
            CurrentPage = Pages.First(t => t.Type == 0);
            _saved = JsonHelper.ToJson(Pages, false);

            SaveCommand = new RelayCommand(() =>
            {
                Save();
            });
            //保存当前扩展屏样式后跳转到设计页面
            GoBackCommand = new RelayCommand(() =>
            {
                // The user is asked about unsaved changes first. Navigation happens whichever
                // answer they give.
                SaveExpansion();
                SystemCommands.LoadPageCommand.Execute("Views/Pages/PageDesign.xaml");
            });

        }

        /// <summary>
        /// Takes the current pages as unchanged (the view calls it after re-fitting unchanged pages).
        /// </summary>
        public void MarkUnchanged() => _saved = JsonHelper.ToJson(Pages, false);

        /// <returns>是否跳转页面</returns>
        public bool SaveExpansion()
        {
            // The prompt appears only when the layout differs from the stored content. The method
            // returns false on every path.
            if (IsChange)
            {
                var shouldSave = KMessageBox.Confirm("是否需要保存当前操作？", "确认", "取消", owner: null);
                if (shouldSave)
                {
                    _model.content = JsonHelper.ToJson(Pages, false);
                    Save();
                }
            }

            return false;
        }


        private void Save()
        {
            _model.content = JsonHelper.ToJson(Pages, false);
            var result = ExpansionRequestHelper.UpdateExpasion(_model);

            // A status of 1 means the server accepted the layout. Both outcomes are shown on the
            // UI thread.
            if (result.Status == 1)
            {
                _saved = _model.content;
                var toast = new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = "保存扩展屏样式成功!"
                };
                UiInvoke(() =>
                {
                    MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                });
            }
            else
            {
                UiInvoke(() =>
                {
                    KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
                });
            }
        }
    }
}
