/*
 * Backs the badge designer dialog by editing the CardDesignDto it is given and keeping its page
 * settings in step with the chosen print mode and paper. LoadedCommand must run first, because
 * InitData fills the mode and paper lists that BindPageList and BindPageListCommand read. InitData
 * restores the stored mode, paper and position, then calls ResizeArea once. After that, changing
 * SelectMode rebuilds the paper list, and changing SelectPage or IsCenter calls ResizeArea again.
 * ResizeArea writes the sizes into the content and hands it to the view through the resize
 * callback. The other commands add controls through the append callback, set the background, print
 * a sample card or save the card to the server.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels
{
    /// <summary>
    /// 参会证编辑
    /// </summary>
    public class VNewCardDesign : VDesign
    {
        /// <summary>
        /// Supplied by the view and invoked at the end of every ResizeArea that gets past its
        /// guard; it is not null-checked, so a null callback makes resizing throw.
        /// </summary>
        private readonly Action<CardContentDto> _resizeAreaAction;
        private CardDesignDto _designDto;
        /// <summary>
        /// 设计dto
        /// </summary>
        public CardDesignDto DesignDto
        {
            get { return _designDto; }
            set
            {
                _designDto = value;
                OnPropertyChanged(() => DesignDto);
            }
        }
        private ObservableCollection<PrintMode> _printmodelist;
        public ObservableCollection<PrintMode> PrintModeList
        {
            get { return _printmodelist; }
            set
            {
                _printmodelist = value;
                OnPropertyChanged(() => PrintModeList);
            }
        }
        private PrintMode _selectmode;
        public PrintMode SelectMode
        {
            get { return _selectmode; }
            set
            {
                _selectmode = value;
                OnPropertyChanged(() => SelectMode);
                // Writes the mode Id into the content before rebuilding the paper list, so a null
                // value throws here; InitData sets the backing field directly and never goes
                // through this path.
                DesignDto.Content.Type = value.Id;
                BindPageList(value);
            }
        }
        private List<PrintPageDto> allpagelist;
        private ObservableCollection<PrintPageDto> _pagelist;
        /// <summary>
        /// Selecting the first page runs ResizeArea through the SelectPage setter. For a mode
        /// without offset, resetting IsCenter runs it a second time. An empty filtered list makes
        /// PageList[0] throw, and allpagelist is null until InitData has run.
        /// </summary>
        private void BindPageList(PrintMode mode)
        {
            var templist = allpagelist.Where(m => m.Print_Stup_Id == mode.Id).ToList();
            PageList = new ObservableCollection<PrintPageDto>(templist);
            SelectPage = PageList[0];
            if (!mode.Has_Offset)
            {
                IsCenter = EnumPosition.Start;
            }
        }
        public ObservableCollection<PrintPageDto> PageList
        {
            get { return _pagelist; }
            set
            {
                _pagelist = value;
                OnPropertyChanged(() => PageList);
            }
        }
        private PrintPageDto _selectpage;
        public PrintPageDto SelectPage
        {
            get { return _selectpage; }
            set
            {
                _selectpage = value;
                OnPropertyChanged(() => SelectPage);
                ResizeArea();
            }
        }
        private ObservableCollection<CardPlateDto> _plates;
        public ObservableCollection<CardPlateDto> Plates
        {
            get { return _plates; }
            set
            {
                _plates = value;
                OnPropertyChanged(() => Plates);
            }
        }

        /// <summary>
        /// Starts at Start; InitData overwrites it with the stored PrintAreaPosition.
        /// </summary>
        private EnumPosition _iscenter = EnumPosition.Start;
        /// <summary>
        /// 打印区域是否居中
        /// </summary>
        public EnumPosition IsCenter
        {
            get { return _iscenter; }
            set
            {
                _iscenter = value;
                OnPropertyChanged(() => IsCenter);
                // The content only takes this value when the selected mode has Has_Offset;
                // otherwise ResizeArea stores Start whatever IsCenter holds.
                ResizeArea();
            }
        }
        public ICommand LoadedCommand { get; }
        /// <summary>
        /// 保存样式
        /// </summary>
        public ICommand SaveCommand { get; }

        public ICommand PrintSettingCommand { get; }

        public ICommand PrintTestCommand { get; }
        /// <summary>
        /// 添加打印控件
        /// </summary>
        public ICommand AppendControlCommand { get; }
        public ICommand BackgroundImageCommand { get; }
        public ICommand QrcodeCommand { get; }
        public ICommand BindPageListCommand { get; }
        /// <summary>
        /// Only builds the fixed plate list and the commands; loading the server lists is left to
        /// LoadedCommand.
        /// </summary>
        public VNewCardDesign(CardDesignDto designDto,
            Action<CardControlDto> appendAction, Action<CardContentDto> resizeArea)
        {
            _resizeAreaAction = resizeArea;
            DesignDto = designDto;
            // Three fixed plates with bundled thumbnails, all unchecked.
            Plates = new ObservableCollection<CardPlateDto>()
            {
                new CardPlateDto(){Id = 1,Thumb="/Contents/Images/plates/1.png",IsChecked=false},
                new CardPlateDto(){Id = 2,Thumb="/Contents/Images/plates/2.png",IsChecked=false},
                 new CardPlateDto(){Id = 3,Thumb="/Contents/Images/plates/3.png",IsChecked=false}
            };
            // A snapshot of the controls at construction time; type 1 in AppendControlCommand
            // reuses a type-1 control from this snapshot, even if it was removed from the content
            // afterwards.
            var controls = DesignDto.Content.Controls.ToList();
            SaveCommand = new RelayCommand(() =>
            {
                //构建视图，用于生成图片缩略图
                var visul = PrintHelper.BuildThumbVisul(DesignDto.Content.Controls, new List<PrintCardDto>() { null }, DesignDto.Content.GetOffset(), DesignDto.Content);
                DesignDto.Content.Thumb = PrintHelper.CanvasBase64(visul, DesignDto.Content.PageSize);
                //保存打印纸张样式
                DesignDto.Content.Type = SelectMode.Id;
                DesignDto.Content.PageSizeIndex = SelectPage.Id;
                DesignDto.Content.PageSizeIndex = SelectPage.Id;
                DesignDto.Content.PageSize = new SizeDto(SelectPage.Page_Width.MmToPx(), SelectPage.Page_Height.MmToPx());
                DesignDto.Content.PrintSize = new SizeDto(SelectPage.Area_Width.MmToPx(), SelectPage.Area_Height.MmToPx());
                if(SelectMode.Has_Offset)
                  DesignDto.Content.PrintAreaPosition = IsCenter;
                else
                 DesignDto.Content.PrintAreaPosition = EnumPosition.Start;
                // Id comes from the design; a new card from the list view keeps its default Id.
                var entity = new Meeting_Participate_Card()
                {
                    Id = DesignDto.Id,
                    Card_Content = JsonHelper.ToJson(DesignDto.Content, false),
                    Create_Date = DateTime.Now,
                    Is_Default = DesignDto.IsDefault,
                    Meeting_Id = App.MeetingId,
                    Is_Del = false,
                    Meeting_Group_Code = DesignDto.Groups,
                    Ticket_Id = DesignDto.Tickets
                };
                var result = NewRestHelper.Instance.EditMeetingCard(entity);
                // Status 1 closes the dialog, asks VParticipatingCards to reload through
                // "refresh_list" and shows a success toast in the main window; any other status
                // shows the server message and keeps the dialog open.
                if (result.Status == 1)
                {
                    KDialog.CloseDialog(false);
                    MessengerInstance.Notify<VParticipatingCards>("refresh_list");
                    var toast = new ToastMessage()
                    {
                        Icon = AlterIcon.Success,
                        Message = "保存参会证样式[" + DesignDto.Content.Name + "]成功!"
                    };
                    MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                }
                else
                {
                    KMessageBox.Alert(result.Message, null, AlterIcon.Failed);
                }

            }, () =>
            {
                // Reads the name box straight from the view, so Element must be a NewCardDesign;
                // saving is only enabled while the name is not blank.
                var tb = ((NewCardDesign)this.Element).CardName;
                return !string.IsNullOrWhiteSpace(tb.Text);
            });
            PrintSettingCommand = new RelayCommand(() =>
            {
                PrintHelper.PrintSetting();
            });
            PrintTestCommand = new RelayCommand<bool>(savePicture =>
            {
                // Fixed sample values stand in for a participant so the current design can be
                // printed as a test.
                var dto = new PrintCardDto()
                {
                    Name = "姓名",
                    Post = "职位",
                    Company = "公司名称",
                    MeetingTitle = "会议标题",
                };
                var result = PrintCardHelper.PrintSignCard(dto, DesignDto, savePicture);
                // Success and cancel show a message box; every other code opens an exception
                // dialog that shows the code's name.
                if (result.Code == PrintCodeEnum.打印成功)
                {
                    KMessageBox.Alert("打印成功！", null, AlterIcon.Success);
                }
                else if (result.Code == PrintCodeEnum.已取消)
                {
                    KMessageBox.Alert("打印操作被取消！", null, AlterIcon.Failed);
                }
                else
                {
                    var dialog = new ExceptionDialog(result.Code.ToString());
                    dialog.Show(null, false);
                }
            });
            // The command parameter picks the control type through CastTo(0). The new Id is the
            // control count plus one, so with 3 controls it is 4.
            AppendControlCommand = new RelayCommand<string>(text =>
            {
                var type = text.CastTo(0);
                var dto = new CardControlDto() { Id = DesignDto.Content.Controls.Count + 1, Type = type };
                switch (type)
                {
                    case 0:
                        // For type 0 the parameter string itself becomes the label text.
                        dto.Text = text;
                        dto.FontSize = 20;
                        dto.Foreground = "#FF000000";
                        dto.Height = 25;
                        dto.Width = 100;
                        dto.Top = 0;
                        dto.Left = 0;
                        break;
                    case 1:
                        // Reuses the snapshot's type-1 control object instead of the new dto,
                        // resetting it to 25×25 at the origin.
                        if (controls.Any(t => t.Type == 1))
                        {
                            dto = controls.First(t => t.Type == 1);
                        }
                        else
                        {
                            dto.Text = @"/Contents/Images/qrcode.png";
                        }
                        dto.Height = 25;
                        dto.Width = 25;
                        dto.Top = 0;
                        dto.Left = 0;
                        break;
                    case 2:
                        dto.Text = "文字标签";
                        dto.FontSize = 14;
                        dto.Foreground = "#FF000000";
                        dto.Height = 25;
                        dto.Width = 120;
                        dto.Top = 0;
                        dto.Left = 0;
                        break;
                }
                DesignDto.Content.Controls.Add(dto);
                appendAction?.Invoke(dto);
            }, text =>
            {
                var type = text.CastTo(0);
                switch (type)
                {
                    case 1:
                        return DesignDto.Content.Controls.All(t => t.Type != 1);
                    case 0:
                        return !DesignDto.Content.Controls.Any(t => t.Type == 0 && t.Text == text);
                }
                return true;
            });
            BackgroundImageCommand = new RelayCommand(() =>
            {
                var dialog = new System.Windows.Forms.OpenFileDialog() { Filter = "图片文件(*.jpeg;*.png;*.jpg;*.gif)|*.jpeg;*.png;*.jpg;*.gif" };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // Cancelling the dialog leaves the background as it was; otherwise the whole image
                // file is stored as base64 in the content.
                DesignDto.Content.Background = ImageHelper.Base64(dialog.FileName);
            });
            QrcodeCommand = new RelayCommand(() =>
            {
                var dialog = new System.Windows.Forms.OpenFileDialog() { Filter = "图片文件(*.jpeg;*.png;*.jpg;*.gif)|*.jpeg;*.png;*.jpg;*.gif" };
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                var fileInfo = new FileInfo(dialog.FileName);
                // The limit is 200 × 1024 = 204800 bytes; a larger file is rejected before it is
                // read.
                if (fileInfo.Length > 200 * 1024)
                {
                    KMessageBox.Alert("二维码图片大小应在200k之内", null, AlterIcon.Alarm);
                    return;
                }
                var str = ImageHelper.Base64(dialog.FileName);
                // Each accepted image becomes a new type-3 control of 60×60 at (50, 50); nothing
                // limits how many are added.
                var control = new CardControlDto()
                {
                    Id = DesignDto.Content.Controls.Count + 1,
                    Type = 3,
                    Text = str,
                    Top = 50,
                    Left = 50,
                    Width = 60,
                    Height = 60
                };
                DesignDto.Content.Controls.Add(control);
                appendAction?.Invoke(control);
            });
            // Filters by the content's stored Type rather than SelectMode and leaves IsCenter
            // untouched; it throws on an empty list or before InitData.
            BindPageListCommand = new RelayCommand(() =>
            {
                var templist = allpagelist.Where(m => m.Print_Stup_Id == DesignDto.Content.Type).ToList();
                PageList = new ObservableCollection<PrintPageDto>(templist);
                SelectPage = PageList[0];
            });
            LoadedCommand = new RelayCommand(InitData);
        }

        /// <summary>
        /// Needs at least one print mode and one matching paper, or the [0] fallbacks throw. An
        /// unknown stored Type falls back to the first mode and is written back into the content.
        /// </summary>
        private void InitData()
        {
            //获取打印模式
            var types = NewRestHelper.Instance.GetPrintModeSetting();
            PrintModeList = new ObservableCollection<PrintMode>(types);
            //获取打印纸张
            allpagelist = NewRestHelper.Instance.GetPrintPageSetting();
            //初始化打印模式
            var mode = PrintModeList.FirstOrDefault(m => m.Id == DesignDto.Content.Type);
            if (mode == null)
            {
                mode = PrintModeList[0];
                DesignDto.Content.Type = mode.Id;
            }
            // Sets the backing field and raises the notification itself, so the setter's
            // BindPageList, which would override the stored paper with the first one, does not
            // run.
            _selectmode = mode;
            OnPropertyChanged(() => SelectMode);
            //绑定纸张列表
            var pagelist = allpagelist.Where(m => m.Print_Stup_Id == mode.Id).ToList();
            PageList = new ObservableCollection<PrintPageDto>(pagelist);
            //初始化打印纸张
            var page = PageList.FirstOrDefault(p => p.Id == DesignDto.Content.PageSizeIndex);
            // A stored page missing from the server's list falls back to the mode's first page; the
            // resize below writes it into the content.
            if (page == null)
            {
                page = PageList[0];
            }
            _selectpage = page;
            OnPropertyChanged(() => SelectPage);
            //初始化是否按照中心打印
            _iscenter = DesignDto.Content.PrintAreaPosition;
            OnPropertyChanged(() => IsCenter);
            // One resize after all selections are restored; it writes page, sizes and position into
            // the content, so the canvas and the saved thumbnail use the selected page.
            ResizeArea();
        }

        /// <summary>
        /// 设计页面大小改变时回调
        /// </summary>
        private void ResizeArea()
        {
            // Until InitData has set both selections, nothing is written and the view callback is
            // not invoked.
            if (this.SelectMode == null || this.SelectPage == null)
                return;
            DesignDto.Content.PageSizeIndex = SelectPage.Id;
            DesignDto.Content.PageSize = new SizeDto(SelectPage.Page_Width.MmToPx(), SelectPage.Page_Height.MmToPx());
            DesignDto.Content.PrintSize = new SizeDto(SelectPage.Area_Width.MmToPx(), SelectPage.Area_Height.MmToPx());
            if(SelectMode.Has_Offset)
                DesignDto.Content.PrintAreaPosition = IsCenter;
            else
                DesignDto.Content.PrintAreaPosition = EnumPosition.Start;
            _resizeAreaAction.Invoke(DesignDto.Content);
        }

    }
}
