/*
 * Drives the guest sign-in screen. Guests are found by a typed keyword, a card read, or a
 * name/phone/job/company form, then signed in through NewRestHelper, with an optional badge print
 * first. In auto-sign mode a single eligible match is signed in at once; other cases open a
 * dialog, and picks from the list dialog come back through the "signIn" messenger token into
 * SigninTask. A one-second System.Timers timer enforces the sign-in time window for non-managers
 * and refreshes the statistics about every two minutes. Card readers report through callbacks that
 * are marshalled with UiInvoke and ignored once _iscleaned is set by Cleanup.
 */
using System;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using static Callator.Huiwu.Common.GlobleEnums;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.CardReader;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;
using Callator.Huiwu.Views;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Views.Pages;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Core;

namespace Callator.Huiwu.ViewModels
{
    public class VSignIn : VBase
    {
        #region View Property

        public ICommand SearchCommand { get; }

        public ICommand AddGuestCommand { get; }

        public ICommand SearchModeCommand { get; }

        public ICommand LoadedCommand { get; set; }

        public ICommand SelectPointCommand { get; set; }

        private string _keyword = null;
        public string Keyword
        {
            get { return this._keyword; }
            set
            {
                // The backing field is also read directly by IsSearchFormNull and is cleared by
                // ResetSearchCache after each search.
                this._keyword = value;
                this.OnPropertyChanged<string>(() => Keyword);
            }
        }

        /// <summary>
        /// Like the header properties below, this is set only in the constructor by InitTitleStyle
        /// and raises no change notification.
        /// </summary>
        public string AtachTxt { get; set; }

        /// <summary>
        /// Cleared while the add-guest dialog is open and tied to search mode. Auto sign-in runs
        /// only while this, IsAutoSign and quick mode all hold.
        /// </summary>
        private bool _isAutoEnabled = true;

        private EnrollSignSearchDto _searchDto = null;
        public EnrollSignSearchDto SearchDto
        {
            get { return this._searchDto; }
            set
            {
                this._searchDto = value;
                this.OnPropertyChanged<EnrollSignSearchDto>(() => SearchDto);
            }
        }

        private bool _searchMode;
        public bool SearchMode
        {
            get { return this._searchMode; }
            set
            {
                this._searchMode = value;
                this.OnPropertyChanged<bool>(() => SearchMode);
                // Auto sign-in only applies in quick keyword mode, so switching to the detailed
                // form turns it off and switching back turns it on again.
                IsAutoEnabled = !_searchMode;
            }
        }

        private SignStatisticDto _signInDto;
        public SignStatisticDto SignInDto
        {
            get { return this._signInDto; }
            set
            {
                this._signInDto = value;
                this.OnPropertyChanged<SignStatisticDto>(() => SignInDto);
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<SignerEnrollRightDto> _signedguestlist = null;
        public System.Collections.ObjectModel.ObservableCollection<SignerEnrollRightDto> SignedGuestList
        {
            get { return this._signedguestlist; }
            set
            {
                this._signedguestlist = value;
                this.OnPropertyChanged<System.Collections.ObjectModel.ObservableCollection<SignerEnrollRightDto>>(() => SignedGuestList);
            }
        }

        public bool HasExpansion
        {
            get { return App.HasExpansion; }
            set
            {
                // The getter reads App.HasExpansion and the setter never stores value itself.
                // OpenCloseExpansion flips App.HasExpansion, so only a real change reaches it.
                if (App.HasExpansion == value)
                    return;

                this.OnPropertyChanged<bool>(() => HasExpansion);

                // This runs while App.HasExpansion still holds the old value, which
                // OpenCloseExpansion uses to decide whether to open or close the screen.
                OpenCloseExpansion();

                SetKeyWordFocuse();
            }
        }

        private bool _isAutoSign = false;
        public bool IsAutoSign
        {
            get { return _isAutoSign; }
            set
            {
                this._isAutoSign = value;
                this.OnPropertyChanged<bool>(() => IsAutoSign);
                // Each toggle is mirrored into App so that the next load of this view starts with
                // the same choice, as InitLoadedData copies these values back.
                App.IsAutoSign = value;
                SetKeyWordFocuse();
            }
        }

        public bool IsAutoEnabled
        {
            get { return _isAutoEnabled; }
            set
            {
                this._isAutoEnabled = value;
                this.OnPropertyChanged<bool>(() => IsAutoEnabled);
            }
        }

        private bool _isAutoPrint;
        public bool IsAutoPrint
        {
            get { return _isAutoPrint; }
            set
            {
                this._isAutoPrint = value;
                this.OnPropertyChanged<bool>(() => IsAutoPrint);
                App.IsAutoPrint = value;
                SetKeyWordFocuse();
            }
        }

        private bool _isresign;
        public bool IsReSign
        {
            get { return this._isresign; }
            set
            {
                // App.IsReSign is written before the local field. When resign is off, AutoSearch
                // and SigninTask refuse guests who already have Signer_Number above zero.
                App.IsReSign = value;
                this._isresign = value;
                this.OnPropertyChanged<bool>(() => IsReSign);
            }
        }

        private SignTimerDto _signTimer = null;
        public SignTimerDto SignTimer
        {
            get { return _signTimer; }
            set
            {
                _signTimer = value;
                this.OnPropertyChanged<SignTimerDto>(() => SignTimer);
                // ShowTimer is false only for a non-manager whose window has not begun yet. A null
                // timer counts as not Begin and shows the timer.
                if (!IsManager && _signTimer?.Status == SignTimeStatus.Begin)
                {
                    ShowTimer = false;
                }
                else
                {
                    ShowTimer = true;
                }
                // ShowTimer is a plain auto-property, so its change notification is raised here
                // each time SignTimer is replaced.
                this.OnPropertyChanged<bool>(() => ShowTimer);
            }
        }
        public bool ShowTimer { get; set; }


        public string HeaderColor1 { get; set; }
        public string HeaderColor2 { get; set; }
        public string SigninModeTex { get; set; }
        public double HeaderOpacity { get; set; }

        public Visibility IsShowDeviceIcon { get; set; }
        private BitmapImage _deviceicon;
        public BitmapImage DeviceIcon
        {
            get { return this._deviceicon; }
            set
            {
                this._deviceicon = value;
                this.OnPropertyChanged<BitmapImage>(() => DeviceIcon);
            }
        }

        private string _devicetooltip;
        public string DeviceToolTip
        {
            get { return this._devicetooltip; }
            set
            {
                this._devicetooltip = value;
                this.OnPropertyChanged<string>(() => DeviceToolTip);
            }
        }
        private bool _isManager;
        public bool IsManager
        {
            get { return this._isManager; }
            set
            {
                this._isManager = value;
                this.OnPropertyChanged<bool>(() => IsManager);
            }
        }
        #endregion

        #region Member

        /// <summary>
        /// Time of the last statistics refresh, reset by each RefreshSignInGuestData call, whether
        /// manual or timed. Timer_RefreshTick measures its 120-second gap from here.
        /// </summary>
        private DateTime _freshtime = DateTime.Now;

        /// <summary>
        /// True when the current user id is in the per-meeting "manual_opening_" list kept in
        /// GlobalDataService. It is passed to SignTimer.Time on every window check.
        /// </summary>
        readonly bool _isManualOpen;

        /// <summary>
        /// A single timer serves both the window check and the periodic refresh. Its Elapsed
        /// handlers are attached in InitLoadedData and it is started there.
        /// </summary>
        readonly System.Timers.Timer _timer;

        /// <summary>
        /// The window is bound only in InitLoadedData, so callbacks that can arrive before loading
        /// use null checks on it.
        /// </summary>
        SignIn _win;

        IReader _cardreader;

        /// <summary>
        /// Latches true after the first WebOutTimeException in a timed refresh. From then on the
        /// timer never refreshes again for this view.
        /// </summary>
        private bool _isOutOfTime = false;

        /// <summary>
        /// Holds the last search result. SigninTask reads its Data.Count to decide whether the
        /// multi-result permission checks apply.
        /// </summary>
        private HttpResultWithCount<List<EnrollDetailDto>> _searchlistDto;

        /// <summary>
        /// Set at the end of Cleanup. Delayed reader start-up and UI callbacks check it and do
        /// nothing afterwards.
        /// </summary>
        private bool _iscleaned = false;

        #endregion

        #region Construction

        public VSignIn()
        {
            // AutoReset with a 1000 ms interval gives a tick each second. Elapsed is raised off
            // the UI thread, which is why the handlers go through UiInvoke.
            _timer = new System.Timers.Timer()
            {
                AutoReset = true,
                Interval = 1000,
            };
            // Manager status is true only when Role_Type equals 1. Managers skip the sign-in time
            // window entirely.
            IsManager = App.CurrentUser.Role_Type == 1;
            var key = $"manual_opening_{App.MeetingId}";
            var opens = GlobalDataService.Instance.Query<List<string>>(key);
            // A missing list yields null, and the ?? makes that false.
            _isManualOpen = opens?.Contains(App.UserId) ?? false;
            //切换查询模式
            SearchModeCommand = new RelayCommand<bool>((mode) =>
            {
                // The can-execute lambda below enables the command only for a mode different from
                // the current one.
                this.SearchMode = mode;
                //重置搜索框数据
                this.ResetSearchCache();
                if (!this.SearchMode)
                {
                    _win?.KeyWord.Focus();
                }
            }, (mode) => (this.SearchMode != mode));

            //搜索按钮
            this.SearchCommand = new RelayCommand(
                () =>
                {
                    //如果是自动签到
                    if (!this.SearchMode && IsAutoSign && IsAutoEnabled)
                        AutoSearch();
                    else//手动签到
                        ManualSearch();
                }, IsSearchFormNull);

            //增加来宾
            AddGuestCommand = new RelayCommand(() =>
            {
                //增加来宾的时候关闭签到
                IsAutoEnabled = false;
                (new AddGuestDialog()).Show(null, isModel: true);
                // The add-guest dialog is shown modally with IsAutoEnabled cleared, so keystrokes
                // or card reads meant for it do not trigger auto sign-in. The flag is restored
                // afterwards.
                IsAutoEnabled = true;//打开签到
                _win?.KeyWord.Focus();
            });

            //选择签到点
            SelectPointCommand = new RelayCommand(() =>
            {
                //选择签到点
                var points = NewRestHelper.Instance.GetSignPointList(App.MeetingId, App.UserId, App.CurrentUser.Role_Type);
                // An empty point list only raises an alert. The timer, statistics and focus are
                // left unchanged.
                if (points.Count > 0)
                {
                    var signpointDialog = new SelectSignPointDialog(points);
                    signpointDialog.Show(null, isModel: true);
                    if (!IsManager)
                    {
                        // For non-managers the window is rebuilt from the current user's begin and
                        // end times and checked immediately. Outside the window this navigates
                        // away.
                        SignTimer = new SignTimerDto(App.CurrentUser.SignerBeginTime, App.CurrentUser.SignerEndTime);
                        this.CheckSigntime();
                    }
                    RefreshSignInGuestData();
                    _win?.KeyWord.Focus();
                }
                else
                {
                    KMessageBox.Alert("没有分配签到点！", null, AlterIcon.Alarm);
                }
            });

            //关闭程序 停止读卡器
            Application.Current.Exit += this.App_Exit;

            //窗口加载
            LoadedCommand = new RelayCommand(InitLoadedData);

            InitTitleStyle();

            // The list dialog is given this same "signIn" token. A guest chosen there arrives here
            // and is signed in as a manual sign-in, so SigninTask's permission checks apply.
            MessengerInstance.Register<EnrollDetailDto>(this, (dto) =>
            {
                SigninTask(dto, true);
                ResetSearchCache();
            }, "signIn");
            // After a guest is added (AddGuestDialog) the counters are refreshed.
            MessengerInstance.Register(this, RefreshSignInGuestData, "apply");
        }


        /// <summary>
        /// Despite the name, returns true when there is something to search, and it serves as
        /// SearchCommand's can-execute. In detailed mode any one non-blank form field is enough. In
        /// quick mode the keyword needs at least four characters, so "1234" enables search and
        /// "123" does not.
        /// </summary>
        private bool IsSearchFormNull()
        {
            bool result;
            if (SearchMode)
            {
                result = SearchDto != null && (!String.IsNullOrWhiteSpace(SearchDto.name) || !String.IsNullOrWhiteSpace(SearchDto.phone) || !String.IsNullOrWhiteSpace(SearchDto.job) || !String.IsNullOrWhiteSpace(SearchDto.company));
            }
            else
            {
                result = !String.IsNullOrWhiteSpace(this._keyword) && this._keyword.Length > 3;
            }
            return result;

        }


        /// <summary>
        /// 初始化窗体数据
        /// </summary>
        private void InitLoadedData()
        {
            // The meeting must have the "signer_drop" authority enabled. A null result also fails
            // the != true test and leads to the no-authority page.
            var authMeeting = NewRestHelper.Instance.GetMeetingAuthority(App.MeetingId, "signer_drop");
            if (authMeeting?.Is_Enabled != true)
            {
                Commands.SystemCommands.JumpPage(new NoAuthorityPage());
                return;
            }
            //签到开放时间
            if (!IsManager)
            {
                // Timer_SingerTick is attached before the first check. When the window is closed,
                // the method returns here, before the window, the card reader and the timer are
                // set up.
                SignTimer = new SignTimerDto(App.CurrentUser.SignerBeginTime, App.CurrentUser.SignerEndTime);
                _timer.Elapsed += this.Timer_SingerTick;
                if (!this.CheckSigntime())
                {
                    return;
                }
            }

            // These assignments copy the global App settings back into the view so that its check
            // boxes match.
            this.HasExpansion = App.HasExpansion;
            this.IsAutoSign = App.IsAutoSign;
            this.IsAutoPrint = App.IsAutoPrint;
            this.IsReSign = App.IsReSign;
            // Element is the view this model is attached to. The later _win accesses in this
            // method rely on it being a SignIn window.
            _win = (this.Element as SignIn);
            this.ResetSearchCache();
            this.RefreshSignInGuestData();
            _win.RadioButton1.Focus();
            _win.KeyWord.Focus(); // card reads are taken only while the keyword box has focus

            // The refresh handler is attached only after the first data load, and the timer is
            // started last, once both handlers are in place.
            _timer.Elapsed += this.Timer_RefreshTick;

            //初始化ie卡
            this.InitCardReader();

            //启动计时器
            _timer.Start();
        }

        private void InitTitleStyle()
        {
            // A sign mode not listed here leaves the header texts, colors and opacity at their
            // defaults.
            switch (App.SignMode)
            {
                case SignInMode.Normal:
                    this.SigninModeTex = "审核签到";
                    this.HeaderColor1 = "#91b0f3";
                    this.HeaderColor2 = "#c3f1fa";
                    this.AtachTxt = "请输入签到码/手机号后4位";
                    this.IsShowDeviceIcon = Visibility.Collapsed;
                    this.HeaderOpacity = 0.45;
                    break;
                case SignInMode.Rfid:
                    this.SigninModeTex = "RFID签到";
                    this.HeaderColor1 = "#4C7487FF";
                    this.HeaderColor2 = "#4CBDACFF";
                    this.AtachTxt = "请读取RFID或输入手机号后4位";
                    this.HeaderOpacity = 1;
                    this.IsShowDeviceIcon = Visibility.Visible;
                    break;
                case SignInMode.IdCard:
                    this.SigninModeTex = "身份证签到";
                    this.HeaderColor1 = "#2600C3F8";
                    this.HeaderColor2 = "#263FF6C8";
                    this.AtachTxt = "请读取身份证或输入手机号后4位";
                    this.IsShowDeviceIcon = Visibility.Visible;
                    this.HeaderOpacity = 1;
                    break;
            }
        }

        /// <summary>
        /// 初始化读卡器
        /// </summary>
        private void InitCardReader()
        {
            // Only ID-card and RFID modes use a reader. Other modes return with _cardreader left
            // null, which StartReadcard and StopReadCard tolerate through ?. calls.
            if (App.SignMode == SignInMode.IdCard)
            {
                _cardreader = IDCardReader.Instance;
            }
            else if (App.SignMode == SignInMode.Rfid)
            {
                _cardreader = RL8000Reader.Instance;
            }
            else
            {
                return;
            }
            // Reading starts on a pool thread after a 1.5-second delay, so it is skipped if
            // Cleanup has run in the meantime. Start-up errors are logged instead of thrown.
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(1500);
                try
                {
                    if (_iscleaned) return;

                    this.StartReadcard();
                }
                catch (Exception ex)
                {
                    DefaultLogger.Error(ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// 刷新图标
        /// </summary>
        private void FreshDeviceIcon(bool connected)
        {
            // Called by the reader with its connection state. The icon and tooltip are swapped on
            // the UI thread, and the tooltip text depends on whether an ID-card or RFID reader is
            // in use.
            UiInvoke(() =>
            {
                if (_iscleaned) return;
                if (connected)
                {
                    string uri = "/Contents/Icons/device_on2.png";
                    this.DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + uri, UriKind.Absolute));
                    if (App.SignMode == SignInMode.IdCard)
                        this.DeviceToolTip = "身份证读卡器已连接";
                    else
                    if (App.SignMode == SignInMode.Rfid)
                        this.DeviceToolTip = "RFID读卡器已连接";
                }
                else
                {
                    string uri = "/Contents/Icons/device_off1.png";
                    this.DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + uri, UriKind.Absolute));
                    if (App.SignMode == SignInMode.IdCard)
                        this.DeviceToolTip = "身份证读卡器未连接";
                    else
                    if (App.SignMode == SignInMode.Rfid)
                        this.DeviceToolTip = "RFID读卡器未连接";
                }
            });
        }

        /// <summary>
        /// 聚焦到检索框
        /// </summary>
        private void SetKeyWordFocuse()
        {
            UiInvoke(() =>
            {
                _win?.KeyWord.Focus();
            });
        }

        private void StartReadcard()
        {
            // Registers three callbacks: ReaderAction for each card id, ReaderAler for reader
            // messages and FreshDeviceIcon for connection changes.
            _cardreader?.StartReadAysnc(this.ReaderAction, this.ReaderAler, this.FreshDeviceIcon);
        }

        private void StopReadCard()
        {
            _cardreader?.StopRead();
        }

        /// <summary>
        /// Subscribed in the constructor and removed in Cleanup, so the reader is stopped even if
        /// the application exits without Cleanup.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs args)
        {
            this.StopReadCard();
        }

        /// <summary>
        /// 读卡器自动检索
        /// </summary>
        /// <param name="cardid"></param>
        private void ReaderAction(string cardid)
        {
            // A card id is taken only when the window exists, the keyword box has focus and is
            // empty. Otherwise the read is dropped, so a card swiped while an operator is typing
            // does not overwrite the keyword.
            UiInvoke(() =>
            {
                if (_iscleaned) return;
                if (_win == null) return;
                if (!_win.KeyWord.IsFocused) return;
                if (!string.IsNullOrWhiteSpace(Keyword)) return;
                this.Keyword = cardid;
                this.BeginSearch();
            });
        }

        private void ReaderAler(string message)
        {
            UiInvoke(() =>
            {
                if (_iscleaned) return;
                // Reader messages open a non-modal dialog, so reading and the UI keep running.
                new ExceptionDialog(message).Show(null, isModel: false);
            });
        }

        /// <summary>
        /// 计时器任务
        /// </summary>
        private void Timer_SingerTick(object sender, EventArgs e)
        {
            // Runs each second for non-managers only. When the window ends or has not begun,
            // CheckSigntime navigates away from this page.
            UiInvoke(() =>
            {
                //计时 检查开始或结束
                this.CheckSigntime();
            });
        }


        /// <summary>
        /// 计时器主任务
        /// </summary>
        private bool CheckSigntime()
        {
            var flag = true;
            //计时 检查开始或结束
            SignTimer.Time(_isManualOpen);

            // End leads to the expired page and Begin to the coming page with the timer. Any other
            // status keeps the page and returns true.
            switch (SignTimer.Status)
            {
                case SignTimeStatus.End:
                    {
                        Jump(new ExpiredPage());
                        flag = false;
                        break;
                    }
                case SignTimeStatus.Begin:
                    {
                        Jump(new CommingPage(SignTimer, false));
                        flag = false;
                        break;
                    }
            }
            return flag;
        }

        /// <summary>
        /// 刷新签到数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_RefreshTick(object sender, EventArgs e)
        {
            // TotalSeconds is rounded before the comparison. For example, 120.4 seconds rounds to
            // 120 and waits, while 120.6 rounds to 121 and refreshes.
            if (Math.Round((DateTime.Now - this._freshtime).TotalSeconds) > 120 && !_isOutOfTime)
            {
                try
                {
                    this.RefreshSignInGuestData();
                }
                catch (Exception ex)
                {
                    // A timeout stops all later timed refreshes through _isOutOfTime. Timeouts and
                    // network errors are rethrown inside a UiInvoke delegate instead of on the
                    // timer thread. Other errors are only logged.
                    if (ex is WebOutTimeException) _isOutOfTime = true;
                    if (ex is WebOutTimeException || ex is NetErrorException)
                        UiInvoke(() =>
                        {
                            throw ex;
                        });
                    else
                        DefaultLogger.Error(ex.Message, ex);
                }
            }
        }


        /// <summary>
        /// 开始搜索
        /// </summary>
        private void BeginSearch()
        {
            // The keyword box is disabled while the search runs, so it takes no new input or card
            // reads.
            _win.KeyWord.IsEnabled = false;
            try
            {
                //如果是自动签到
                if (!this.SearchMode && IsAutoSign && IsAutoEnabled)
                    AutoSearch();
                else//手动签到
                    ManualSearch();
            }
            finally // a failed search (network) must not leave the box disabled
            {
                _win.KeyWord.IsEnabled = true;
                _win.KeyWord.Focus(); // ready for the next card read
                // The keyword and detailed form are cleared in every case, including after a
                // failure.
                ResetSearchCache();
            }
        }

        /// <summary>
        /// 手动签到搜索 有检索框
        /// </summary>
        private void ManualSearch()
        {
            // Quick mode searches with the current sign mode and the keyword. Detailed mode always
            // passes search type 1 with a null keyword and the four form fields.
            _searchlistDto = new HttpResultWithCount<List<EnrollDetailDto>>();
            //快速检索
            if (!this.SearchMode)
            {
                // With an empty keyword the result stays at its fresh default. ManualSearch then
                // returns and later checks never see it.
                if (String.IsNullOrEmpty(this.Keyword))
                {
                    return;
                }
                this._searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord((int)App.SignMode, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, this.Keyword);
            }
            else//普通检索
            {
                var name = SearchDto.name;
                var phone = SearchDto.phone;
                var job = SearchDto.job;
                var company = SearchDto.company;
                this._searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord(1, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, null,
                    phone, name, job, company);
            }
            // Status 1 means success. Otherwise the server message is shown. A single match opens
            // the guest dialog and several matches open the list dialog, and every path clears the
            // keyword.
            if (_searchlistDto.Status != 1)
            {
                UiInvoke(() =>
                {
                    new SignInResultDialog(SignResult.Fail, "检索结果", _searchlistDto.Message, false).Show(null, isModel: true);
                    this.Keyword = String.Empty;
                });
            }
            else if (_searchlistDto.Data.Count == 0)
            {
                UiInvoke(() =>
                {
                    new SignInResultDialog(SignResult.UnFound, "检索结果", "未检索到信息", false).Show(null, isModel: true);
                    this.Keyword = String.Empty;
                });
            }
            else if (_searchlistDto.Data.Count == 1)
            {
                UiInvoke(() =>
                {
                    new SearchGuestDialog(_searchlistDto.Data[0], this.IsReSign).Show(Element as KWindow, isModel: true);
                    this.Keyword = String.Empty;
                });
            }
            else
            {
                UiInvoke(() =>
                {
                    (new SearchGuestlistDialog(_searchlistDto.Count, _searchlistDto.Data, "signIn")).Show(null, isModel: true);
                    this.Keyword = String.Empty;
                });
            }
        }

        /// <summary>
        /// 自动签到搜索 无检索框
        /// </summary>
        private void AutoSearch()
        {
            // Auto mode always searches by keyword and sign mode. Errors and empty results share
            // the not-found dialog, which shows a default text when the server message is empty.
            _searchlistDto = new HttpResultWithCount<List<EnrollDetailDto>>();
            //快速检索
            _searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord((int)App.SignMode, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, this.Keyword);
            if (_searchlistDto.Status != 1 || _searchlistDto.Data.Count == 0)
            {
                UiInvoke(() =>
                {
                    if (_searchlistDto.Message == "")
                        _searchlistDto.Message = "未检索到信息";
                    new SignInResultDialog(SignResult.UnFound, "签到结果", _searchlistDto.Message, istimer: false).Show(null, isModel: true);
                });
                this.Keyword = String.Empty;
            }
            else if (_searchlistDto.Data.Count == 1)
            {
                // && binds tighter than ||. The guest dialog opens instead of signing in when the
                // guest has no permission at this point (Jurisdiction not 1), or is already signed
                // in and resign is off. For example, Signer_Number 1 with resign off opens the
                // dialog, and Signer_Number 0 with Jurisdiction 1 signs in directly.
                if (_searchlistDto.Data[0].Signer_Number > 0 && !IsReSign || _searchlistDto.Data[0].Jurisdiction != 1)
                {
                    new SearchGuestDialog(_searchlistDto.Data[0], this.IsReSign).Show(null, isModel: true);
                }
                else
                {
                    this.SigninTask(_searchlistDto.Data[0], false);
                }
                this.Keyword = String.Empty;
            }
            else
            {
                UiInvoke(() =>
                {
                    (new SearchGuestlistDialog(_searchlistDto.Count, _searchlistDto.Data, "signIn")).Show(null, isModel: true);
                    this.Keyword = String.Empty;
                });
            }

        }


        /// <summary>
        /// Performs the sign-in: an optional permission check, then an optional badge print, then
        /// the server sign-in call, then the welcome screen, sound, result dialog and refresh.
        /// Every exit path clears the keyword.
        /// </summary>
        private void SigninTask(EnrollDetailDto dto, bool ismanual)
        {
            // Closes any open dialog, such as the list dialog that raised the "signIn" message,
            // before the result dialogs appear.
            KDialog.CloseDialog(false);
            HttpResult<EnrollResultDto> signinresult;
            // The non-short-circuit & evaluates both sides. The permission and resign checks run
            // only for a manual pick out of more than one search result. AutoSearch does its own
            // checks for single matches.
            if (this._searchlistDto.Data.Count > 1 & ismanual)
            {

                if (dto.Jurisdiction != 1)
                {
                    // An empty SignInPoint on the dto is replaced with a message naming the
                    // guest's group before it is shown.
                    if ((dto.SignInPoint ?? "") == "")
                    {
                        dto.SignInPoint = "该签到点没有权限对【" + dto.Group_Name + "】组的来宾进行签到！";
                    }
                    KMessageBox.Alert(dto.SignInPoint, Element as KWindow, AlterIcon.Alarm);
                    this.Keyword = String.Empty;
                    return;
                }
                else if (dto.Signer_Number > 0 && !IsReSign)
                {
                    KMessageBox.Confirm("该嘉宾已签到，无法重复签到！", "确认", "取消", owner: Element as KWindow);
                    this.Keyword = String.Empty;
                    return;
                }
            }
            
            // The badge is printed before the server sign-in. A cancelled or failed print aborts
            // the sign-in, so an auto-print guest is never marked signed in without a badge.
            if (IsAutoPrint)
            {
                var printResult = PrintCardHelper.PrintLabel(dto, App.FieldList);
                if (printResult.Code == PrintCodeEnum.打印成功)
                {
                    // The print is recorded on the server and Print_Status is incremented on the
                    // local dto.
                    NewRestHelper.Instance.UpdatePrintStatus(dto.Id.ToString());
                    dto.Print_Status++;
                }
                else
                {
                    if (printResult.Code == PrintCodeEnum.已取消)
                    {
                        new SignInResultDialog(SignResult.Fail, "签到失败", "打印参会证被取消，取消签到！", true).Show(null, isModel: true);
                        this.Keyword = String.Empty;
                        return;
                    }
                    else
                    {
                        new ExceptionDialog(printResult.Code.ToString() + "，取消签到！").Show(null, isModel: false);
                        this.Keyword = String.Empty;
                        return;
                    }

                }
            }


            signinresult = NewRestHelper.Instance.EnrollSign(App.MeetingId, dto.Id.ToString(), App.CurrentUser.Role_Type, App.UserId,
                App.SignPoint.Signer_Drop_Id);

            if (signinresult.Status == 1)
            {
                // The local count is incremented to match the server, so a later check of this dto
                // sees the guest as signed in.
                dto.Signer_Number = dto.Signer_Number + 1;
                // The server returns this guest's position and the running total. Both go to the
                // welcome screen.
                this.CompleteSignIn(dto, signinresult.Data.Number, signinresult.Data.TotalNumber);
                //语音签到成功
                this.Speak();
                // Manual sign-ins get a short result dialog, with print success added when
                // auto-print is on. Auto sign-ins get a dialog with the guest's details.
                if (ismanual)
                {
                    string msg = "签到成功!";
                    if (IsAutoPrint)
                    {
                        msg = "签到成功,打印参会证成功！";
                    }
                    new SignInResultDialog(SignResult.Success, "签到结果", msg, true).Show(null, isModel: true);
                }
                else
                    new SignInwithInfoDialog(dto).Show(null, isModel: true);
                //刷新数据
                this.RefreshSignInGuestData();
            }
            else
            {
                new SignInResultDialog(SignResult.Fail, "签到结果", signinresult.Message, false).Show(null, isModel: true);
            }

            this.Keyword = String.Empty;
        }

        private void Speak()
        {
            try
            {
                // The sound file is resolved from the application base directory. A missing file
                // or playback error is logged and never stops the sign-in.
                SoundPlayer simpleSound = new SoundPlayer(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Contents\Images\synth.wav");
                simpleSound.Play();
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 完成签到
        /// </summary>
        /// <param name="dto"></param>
        private void CompleteSignIn(EnrollDetailDto dto, int number, int totoalnumber)
        {
            // A null or empty Head gets the bundled placeholder image. Otherwise the image is
            // fetched from the Head URL. Either way it is turned into base64 for the welcome
            // screen.
            if ((dto.Head ?? "") == "")
            {
                string uri = "/Contents/Face/暂无头像.png";
                var img = new BitmapImage(new Uri("pack://application:,,," + uri, UriKind.Absolute));
                dto.HeadImage64 = ImageHelper.Base64(img);
            }
            else
            {
                dto.HeadImage64 = HttpsImageHelper.GetImage64(dto.Head);
            }

            //expansion
            var enrollValues = EnrollShowColsHelper.GetEnrollKeyValue(dto);

            var userinfo = new Dictionary<string, string>();
            // One entry per non-checkbox field, keyed by the lower-cased title and looked up by
            // lower-cased NameEn; a missing value becomes "". Two titles differing only by case
            // would make Add throw.
            foreach (var field in App.FieldList)
            {
                // Checkbox fields are left out of the welcome screen's extra data.
                if (field.Type == FiledTypeEnum.CheckBox)
                {
                    continue;
                }
                if (enrollValues.Keys.Contains(field.NameEn.ToLower()))
                {
                    userinfo.Add(field.Title.ToLower(), enrollValues[field.NameEn.ToLower()]);
                }
                else
                {
                    userinfo.Add(field.Title.ToLower(), "");
                }
            }

            //扩展屏数据
            MessengerInstance.Notify<ExpansionUserDto, ExpansionView>(new ExpansionUserDto()
            {
                Name = dto.User_Name,
                Company = dto.Company,
                Post = dto.Position,
                SignPosition = number,
                SignedCount = totoalnumber,
                Seat_Num = dto.Seat_Num,
                Group_Name = dto.Group_Name,
                Ticket_Name = dto.Ticket_Product_Name,
                Extends = userinfo,
                HeadImage64 = dto.HeadImage64,
            }, null);
        }

        //扩展屏开关
        private void OpenCloseExpansion()
        {
            //关闭扩展屏
            if (HasExpansion)
            {
                // The "close_expansion" token is sent to the open welcome screen and the flag is
                // cleared.
                MessengerInstance.Notify<ExpansionView>(token: ("close_expansion"));
                App.HasExpansion = false;
            }
            else//打开扩展屏
            {
                // The welcome-screen style is fetched first. When that fails, an alert is shown
                // and App.HasExpansion stays false, so the screen remains closed.
                var expandmodel = ExpansionRequestHelper.GetExpansion(App.MeetingId, (int)ExpansionScreenType.EnrollWelcome);
                //init expansion
                if (expandmodel == null)
                {
                    KMessageBox.Alert("网络异常，获取扩展屏样式失败！", null, AlterIcon.Alarm);
                    return;
                }
                ExpansionView expansionView = new ExpansionView(expandmodel);
                // The new view is sized to the extension screen before Show.
                ExpansionHelper.ToExtensionMaxScreen(expansionView);
                expansionView.Show();
                App.HasExpansion = true;
            }
        }

        /// <summary>
        /// 刷新签到嘉宾信息
        /// </summary>
        private void RefreshSignInGuestData()
        {
            // The timestamp is set before the network calls, so a refresh that fails still pushes
            // the next timed refresh 120 seconds away.
            _freshtime = DateTime.Now;
            var newdata = NewRestHelper.Instance.GetSignedPageList(App.CurrentUser.Id, App.MeetingId, App.CurrentUser.Role_Type, App.SignPoint.Signer_Drop_Id);
            if (newdata.IsSuccess)
            {
                // The five newest check-ins are numbered down from the server's total row count.
                // With Count 42, they get Order 42, 41, 40, 39 and 38, newest first.
                var count = newdata.Count;
                // Only the five most recent sign-ins by SignInTime are kept for display.
                var res = newdata.Data.OrderByDescending(m => m.SignInTime).Take(5).ToList();
                foreach (var guest in res)
                {
                    guest.Order = count;
                    count--;
                }

                this.SignedGuestList =
                    new System.Collections.ObjectModel.ObservableCollection<SignerEnrollRightDto>(res);
            }
            // The statistics are fetched and replaced even when the guest-list call above was not
            // successful.
            var meetingDto = NewRestHelper.Instance.GetMeetingSignStaticInfo(App.CurrentUser.Id, App.MeetingId, App.CurrentUser.Role_Type, App.SignPoint.Signer_Drop_Id);
            this.SignInDto = new SignStatisticDto()
            {
                ApplyCount = meetingDto.WillNumber,
                SignInedCount = meetingDto.TheAccountSignInNumber,
                TotalSignInedCount = meetingDto.SignInNumber,
            };
        }

        /// <summary>
        /// 重置搜索框
        /// </summary>
        private void ResetSearchCache()
        {
            // Replacing SearchDto with a new instance clears every detailed-form field at once,
            // and the keyword is emptied too.
            this.Keyword = string.Empty;
            this.SearchDto = new EnrollSignSearchDto();
        }

        #endregion

        #region Overrade
        public override void Cleanup()
        {
            // The timer is stopped first, so no further ticks start a refresh or window check
            // while teardown proceeds.
            _timer.Stop();
            Application.Current.Exit -= this.App_Exit;
            try
            {
                // A reader that fails to stop is logged, so the base cleanup still runs.
                this.StopReadCard();
            }
            catch (Exception ex)
            {
                DefaultLogger.Error(ex.Message, ex);
            }
            base.Cleanup();
            // Set last. UI callbacks and the delayed reader start check this flag and do nothing
            // once it is true.
            _iscleaned = true;
        }
        #endregion

    }
}
