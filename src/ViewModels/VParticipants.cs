/*
 * Shows a paged, filtered list of one meeting's participants and runs row actions (edit, card
 * binding, print, group move) on it. The three state filters, page changes, keyword and advanced
 * searches, adding a guest, and the "refresh_list" message all reload through ShowDataAsync.
 * ShowDataAsync runs ShowData on a pool thread. ShowData builds one request from the paging
 * fields, the filters, KeyWord and the kept advanced-search criteria, then swaps the rows and adds
 * any missing extra-field columns on the UI thread. Row check marks feed SelectedCount and
 * IsSelectedAll through per-row PropertyChanged handlers, and the fetched records stay in
 * enrollData for printing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Views.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Callator.Huiwu.ViewModels
{
    public class VParticipants : VBase
    {
        #region 属性
        /// <summary>
        /// Current page index, starting at 1; ShowData does nothing while it is 0, and
        /// PageChangeCommand turns a reported 0 into 1.
        /// </summary>
        int _pindex = 1;
        /// <summary>
        /// Page size sent with each request; 15 until the pager reports another size.
        /// </summary>
        int _size = 15;

        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged(() => Total);
            }
        }
        public int SelectedCount
        {
            // Counts checked rows on the page now shown, or 0 with no list; it has no setter, so
            // change notice is raised by item_PropertyChanged and after each load.
            get { return EnrollShowData?.Count(t => t.IsChecked) ?? 0; }
        }

        /// <summary>
        /// Reset to false after every load and recomputed when a row's IsChecked changes; setting
        /// it here does not touch the rows' check marks.
        /// </summary>
        public bool IsSelectedAll
        {
            get { return _isSelectedAll; }
            set
            {
                _isSelectedAll = value;
                OnPropertyChanged(() => IsSelectedAll);
            }

        }
        public string KeyWord
        {
            get { return _KeyWord; }
            set
            {
                _KeyWord = value;
                OnPropertyChanged(() => KeyWord);
            }
        }

        public ObservableCollection<EnrollShowDto> EnrollShowData
        {
            get { return _enrollShowData; }
            set
            {
                _enrollShowData = value;
                OnPropertyChanged(() => EnrollShowData);
            }
        }

        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                OnPropertyChanged(() => HasData);
            }
        }
        /// <summary>
        /// Only ever set to Collapsed, when the sign mode is not RFID; otherwise it keeps
        /// default(Visibility), which is Visible. It raises no change notice, so only the
        /// constructor value counts.
        /// </summary>
        public Visibility IsShowBindCard { get; set; }
        #endregion

        #region 命令

        public ICommand AdvancedSearchCommand { get; }

        public ICommand MoveGroupCommand { get; }
        public ICommand AddGuest { get; }
        public ICommand SearchEnrollCommand { get; }

        public ICommand BatchDeleteCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand PrintCommand { get; }
        public ICommand PageChangeCommand { get; }
        public ICommand BindCardCommand { get; }

        #endregion


        /// <summary>
        /// 签到状态选择
        /// </summary>
        public List<SignState> SignStateSelect { get; set; }

        /// <summary>
        /// Backing field, assigned directly in the constructor so the setter's reload does not
        /// start during construction.
        /// </summary>
        private SignState selectedSignState;

        /// <summary>
        /// 签到状态选择
        /// </summary>
        public SignState SelectedSignState
        {
            get => selectedSignState;
            set
            {
                if (selectedSignState != value)
                {
                    selectedSignState = value;
                    OnPropertyChanged(() => SelectedSignState);
                    // The reload is queued to the thread pool, so the setter returns before the
                    // list changes.
                    ShowDataAsync();
                }
            }
        }

        /// <summary>
        /// 打印状态选择
        /// </summary>
        public List<PrintState> PrintStateSelect { get; set; }

        private PrintState selectPrintState;

        /// <summary>
        /// 打印状态选择
        /// </summary>
        public PrintState SelectPrintState
        {
            get => selectPrintState;
            set
            {
                if (selectPrintState != value)
                {
                    selectPrintState = value;
                    OnPropertyChanged(() => SelectPrintState);
                    ShowDataAsync();
                }
            }
        }

        /// <summary>
        /// 制证状态选择
        /// </summary>
        public List<CardBindState> BindCardSelect { get; set; }

        private CardBindState selectCardState;

        /// <summary>
        /// 制证状态选择
        /// </summary>
        public CardBindState SelectCardState
        {
            get => selectCardState;
            set
            {
                if (selectCardState != value)
                {
                    selectCardState = value;
                    OnPropertyChanged(() => SelectCardState);
                    ShowDataAsync();
                }
            }
        }

        public VParticipants()
        {
            HasData = true;
            EnrollShowData = new ObservableCollection<EnrollShowDto>();
            // Hooks each added row's PropertyChanged and unhooks each removed one, so ticking a
            // row updates SelectedCount and IsSelectedAll.
            EnrollShowData.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (INotifyPropertyChanged item in e.OldItems)
                    {
                        item.PropertyChanged -= item_PropertyChanged;
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (INotifyPropertyChanged item in e.NewItems)
                    {
                        item.PropertyChanged += item_PropertyChanged;
                    }
                }
            };

            if (App.SignMode != SignInMode.Rfid)
            {
                IsShowBindCard = Visibility.Collapsed;
            }

            // The -1 entry carries the column title and is the starting choice; its value is sent
            // as SignStatus like the others.
            SignStateSelect = new List<SignState>
            {
                new SignState() { signState = -1, signStateName = "签到状态" },
                new SignState() { signState = 1, signStateName = "已签到" },
                new SignState() { signState = 0, signStateName = "未签到" }
            };

            // The starting selection is a new instance rather than the list's first entry, set
            // through the field so no load runs yet.
            selectedSignState = new SignState() { signState = -1, signStateName = "签到状态" };

            PrintStateSelect = new List<PrintState>
            {
                new PrintState() { printState = -1, PrintStateName = "打印状态" },
                new PrintState() { printState = 1, PrintStateName = "已打印" },
                new PrintState() { printState = 0, PrintStateName = "未打印" }
            };

            selectPrintState = new PrintState() { printState = -1, PrintStateName = "打印状态" };


            BindCardSelect = new List<CardBindState>
            {
                new CardBindState() { bindState = -1, BindStateName = "制证状态" },
                new CardBindState() { bindState = 1, BindStateName = "已制证" },
                new CardBindState() { bindState = 0, BindStateName = "未制证" }
            };

            selectCardState = new CardBindState() { bindState = -1, BindStateName = "制证状态" };

            // A keyword search always goes back to page 1, disables the pager's first and previous
            // buttons, and clears the kept advanced criteria before loading.
            SearchEnrollCommand = new RelayCommand(() =>
            {
                if (Element is Participants p)
                {
                    var pageHelper = p.PageHelper;
                    pageHelper.PageIndex = 1;
                    pageHelper.BtnFirst.IsEnabled = pageHelper.BtnPrev.IsEnabled = false;
                }
                _pindex = 1;
                _ads = null; // a keyword search drops the advanced-search criteria
                ShowDataAsync();
            });

            // Only resets paging and opens the dialog; this command itself loads nothing, and the
            // "advanced_search" handler below does the reload.
            AdvancedSearchCommand = new RelayCommand(() =>
            {
                if (Element is Participants p)
                    p.PageHelper.PageIndex = 1;
                _pindex = 1;
                new AdvancedSearchDialog().Show(null, true);
            });

            MoveGroupCommand = new RelayCommand(() =>
            {
                // EnrollShowData is created in the constructor, so this catches only a later null
                // assignment; an empty selection is caught by the check below.
                if (EnrollShowData == null)
                {
                    KMessageBox.Alert("无可移动的参会人员!", icon: AlterIcon.Alarm);
                    return;
                }
                // Only checked rows on the current page are moved; the ids are the record Ids as
                // strings.
                var idList = EnrollShowData.Where(t => t.IsChecked).Select(t => t.id).ToList();

                if (!idList.Any())
                {
                    KMessageBox.Alert("请勾选要移动的参会人员!", icon: AlterIcon.Alarm);
                    return;
                }

                new MoveGroupDialog(idList).Show(null, true);
            });

            //新增参会人员
            AddGuest = new RelayCommand(() =>
            {
                // Reloads as soon as Show returns.
                new AddGuestDialog().Show(null, true);
                ShowDataAsync();
            });


            MessengerInstance.Register(this, () => ShowDataAsync(), "refresh_list");

            // The advanced-search criteria are kept, so page and filter changes and refreshes
            // reload with them until the next keyword search.
            MessengerInstance.Register<AdvancedSearchDto>(this, dto => ShowDataAsync(_ads = dto), "advanced_search");

            PageChangeCommand = new RelayCommand<PageChangedEventArgs>((args) =>
            {
                // A page index of 0 counts as page 1; the size is taken as reported.
                _pindex = args.PageIndex == 0 ? 1 : args.PageIndex;
                _size = args.PageSize;
                ShowDataAsync();
            });

            EditCommand = new RelayCommand<EnrollShowDto>(dto =>
            {
                if (dto == null) return;
                new EditEnrollDialog(dto.id).Show(null, true);
            });

            BindCardCommand = new RelayCommand<EnrollShowDto>(dto =>
            {
                if (dto == null) return;
                if (App.SignMode != SignInMode.Rfid)
                {
                    KMessageBox.Alert("制证功能只支持RFID签到，该签到模式不支持此功能！", null, AlterIcon.Alarm);
                    return;
                }

                // A stored RFID means a card is already bound, so rebinding needs the user's
                // confirmation.
                if (!String.IsNullOrEmpty(dto.RFID))
                {
                    if (!KMessageBox.Confirm("该参会者已制证，是否再次制证？", "确认", "取消", owner: null)) return;
                }

                new BindCardDialog(dto.id).Show(null, true);
            });

            //打印参会人
            PrintCommand = new RelayCommand<EnrollShowDto>(printdto);

        }

        /// <summary>
        /// Prints one participant's badge with the global field list. On success it marks the
        /// record printed on the server, bumps the row's print_state and shows a toast. A cancel
        /// gets an alert, and any other result code opens a non-modal ExceptionDialog with the
        /// code's name.
        /// </summary>
        private void printdto(EnrollShowDto dto)
        {
            // A reload may have replaced the page list since the row was shown; then the record is fetched.
            var enroll = enrollData?.FirstOrDefault(n => n.Id.ToString() == dto.id) ?? NewRestHelper.Instance.GetEnrolById(dto.id);
            PrintResult res = PrintCardHelper.PrintLabel(enroll, App.FieldList);
            if (res.Code == PrintCodeEnum.打印成功)
            {
                NewRestHelper.Instance.UpdatePrintStatus(dto.id);
                // Increments rather than sets, so a row at 0 shows 1 and a reprint of that row
                // shows 2.
                dto.print_state++;
                // The row is changed in place, so the list property is raised again to refresh
                // bindings.
                OnPropertyChanged(() => EnrollShowData);
                var msg = new ToastMessage()
                {
                    Icon = AlterIcon.Success,
                    Message = $"打印[{dto.Name}]的参会证成功!"
                };
                MessengerInstance.Notify<ToastMessage, VMain>(msg, "showtoast");
            }
            else if (res.Code == PrintCodeEnum.已取消)
            {
                KMessageBox.Alert("打印操作被取消!", null, AlterIcon.Alarm);
            }
            else
            {
                new ExceptionDialog(res.Code.ToString()).Show(owner: null, isModel: false);
            }
        }

        #region 方法
        /// <summary>
        /// Exceptions from the pool thread are not lost silently: timeouts and network errors are
        /// rethrown on the Element's dispatcher, and are dropped when Element is null. Any other
        /// error is only logged.
        /// </summary>
        void ShowDataAsync(AdvancedSearchDto dto = null)
        {
            ThreadPool.QueueUserWorkItem(t =>
            {
                try
                {
                    ShowData(dto);
                }
                catch (Exception ex)
                {
                    if (ex is WebOutTimeException || ex is NetErrorException)
                        Element?.Dispatcher.BeginInvoke(new Action(() => { throw ex; }));
                    else
                        DefaultLogger.Error(ex.Message, ex);
                }
            });
        }

        private ObservableCollection<EnrollShowDto> _enrollShowData;
        private bool _hasData;

        /// <summary>
        /// Raw records of the last loaded page, replaced on every load; printdto reads it before
        /// falling back to a fetch by id.
        /// </summary>
        private List<EnrollDetailDto> enrollData = null;

        /// <summary>
        /// The last advanced-search criteria; null after a keyword search.
        /// </summary>
        private AdvancedSearchDto _ads;

        private void ShowData(AdvancedSearchDto ads = null)
        {
            // No load while page 0 is set or any filter selection is null.
            if (_pindex == 0) return;
            if (SelectedSignState == null || SelectCardState == null || SelectPrintState == null)
                return;
            // Rows are cleared before the request so stale rows vanish while it runs; they are
            // cleared again before the new ones go in.
            UiInvoke(() => { EnrollShowData.Clear(); });
            // Criteria passed in win; otherwise the kept criteria are used, and with none an empty
            // set of criteria.
            if (ads == null)
                ads = _ads ?? new AdvancedSearchDto();

            var signState = SelectedSignState.signState;
            var bindState = SelectCardState.bindState;
            var printState = SelectPrintState.printState;

            var req = new EnrollListSearchDto()
            {
                MeetingId = App.MeetingId,
                SignStatus = signState,
                Group_Id = ads.GroupId,
                KeyWord = KeyWord,
                SingerStartTime = ads.Stime,
                SingerEndTime = ads.Etime,
                PrintStatus = printState,
                CardBindStatus = bindState,
                PageIndex = _pindex,
                PageSize = _size,
                Audit_Status = 2,
                Ticket_Product_Id = ads.TicketId
            };
            // A blocking call, which is why ShowData runs on the pool thread.
            var res = NewRestHelper.Instance.GetEnrolList(req);

            enrollData = res.Data;
            var list = new List<EnrollShowDto>();
            if (enrollData?.Count > 0)
            {
                enrollData.ForEach(n =>
                {
                    // qr_id is the last '-'-separated part of Signer_Code: "A-12-0007" gives
                    // "0007", and a code with no '-' is used whole.
                    string[] arrNumber = n.Signer_Code.Split('-');
                    string number = arrNumber[arrNumber.Length - 1];
                    var dto = new EnrollShowDto()
                    {
                        id = n.Id.ToString(),
                        meeting_id = n.Meeting_Id.ToString(),
                        qr_id = number,
                        sign_state = n.Signer_Number,
                        is_invalid = n.Is_Available,
                        print_state = n.Print_Status,
                        Phone = n.Phone,
                        meeting_participater_group_name = n.Group_Name,
                        meeting_participater_group_code = n.Group_Code,
                        Name = n.User_Name,
                        Company = n.Company,
                        Position = n.Position,
                        RFID = n.RFID,
                        Card_Id = n.Card_Id,
                        Sign_Date = n.Signer_Time,
                        Audit_Status = n.Audit_Status ?? 1,
                        Ticket_Product_Id = n.Ticket_Product_Id,
                        Ticket_Product_Name = n.Ticket_Product_Name,
                        Is_Face_Registered = n.Is_Face_Registered,
                        Seat_Num = n.Seat_Num,
                        //扩展字段
                        Extends = new Dictionary<string, string>()
                    };
                    // Extends gets one entry per field, keyed by the lowercased English name,
                    // except user name, phone and image fields. Fields missing from the record map
                    // get "", and names that clash once lowercased keep the first.
                    var map = EnrollShowColsHelper.GetEnrollKeyValue(n);
                    foreach (var item in App.FieldList)
                    {
                        if (item.NameEn.ToLower() == "user_name" || item.NameEn.ToLower() == "phone" || item.Type == FiledTypeEnum.Image)
                            continue;

                        if (dto.Extends.ContainsKey(item.NameEn.ToLower())) continue;
                        var value = "";
                        if (map.Keys.Contains(item.NameEn.ToLower()))
                            value = map[item.NameEn.ToLower()];
                        dto.Extends.Add(item.NameEn.ToLower(), value);
                    }

                    list.Add(dto);
                });
            }
            UiInvoke(() =>
            {
                Total = res.Count;
                HasData = list.Any();
                EnrollShowData.Clear();
                // Extra columns are inserted from grid index 7 onward, each one after the one
                // before, in field order.
                int startIndex = 7;

                var columns = (Element as Participants)?.UserList.Columns;

                foreach (var item in App.FieldList)
                {
                    // Other hosts of this model (message pages) have no such grid.
                    if (columns == null) break;
                    if (item.NameEn.ToLower() == "user_name" || item.NameEn.ToLower() == "phone" || item.Type == FiledTypeEnum.Image)
                        continue;
                    // A field whose lowercased title already heads a column is skipped, so reloads
                    // do not duplicate columns; new columns bind to the matching Extends key.
                    if (columns.FirstOrDefault(c => c.Header.ToString() == item.Title.ToLower()) != null) continue;
                    DataGridColumn col = new DataGridTextColumn()
                    {
                        Header = item.Title.ToLower(),
                        MinWidth = 100,
                        Binding = new Binding("Extends[" + item.NameEn.ToLower() + "]"),
                        CellStyle= (Style)Element.FindResource("TooltipCell1")
                    };
                    // Inserting at 7 assumes the grid already holds at least 7 columns.
                    columns.Insert(startIndex, col);
                    startIndex++;
                }
                foreach (var item in list)
                {
                    EnrollShowData.Add(item);
                }

                // Each new page starts with select-all off and a recomputed selection count.
                IsSelectedAll = false;
                OnPropertyChanged(() => SelectedCount);
                // The keyword stays in the box, so later pages and filter changes keep the search.
            });
        }

        /// <summary>
        /// Only IsChecked changes matter. IsSelectedAll becomes true once every row on the page is
        /// checked and false as soon as one is not.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked") return;
            OnPropertyChanged(() => SelectedCount);
            IsSelectedAll = EnrollShowData.All(t => t.IsChecked);
        }

        private int _total;
        private bool _isSelectedAll;
        private string _KeyWord;
        #endregion
    }
}
