/*
 * Drives a face sign-in screen: a timer samples camera frames, detects a single well-placed face,
 * sends its crop to the server for recognition, and signs the matched guest in automatically or on
 * command. SignStep is the shared state that keeps these steps apart; background detection and
 * recognition proceed only from the expected step and back off whenever a manual action has set it
 * to 签到被阻塞. Each change of SearchState drives the sign button and is pushed to an optional
 * expansion window. OpenCamera, bound to LoadedCommand, sets the view that detection draws into
 * and starts the loop; Cleanup stops it and closes both windows.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using static Callator.Huiwu.Common.GlobleEnums;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.ViewModels.Dialogs;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Views.Pages;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Callator.Huiwu.Face.ViewModels
{
    public class VSignInFace : VBase
    {
        public ICommand AddGuestCommand { get; }
        public ICommand SelectPointCommand { get; set; }
        public ICommand SearchCommand { get; }
        public ICommand SignInCommand { get; }
        public ICommand LoadedCommand { get; }
        public ICommand ReCameraCommand { get; }
        public ICommand ChangeCameraCommand { get; }

        /// <summary>
        /// The view, set in OpenCamera or ChangeCamera; frame grabs, face boxes and the animation
        /// all go through it, so it must be set before the timer starts.
        /// </summary>
        private Views.SignInFace _win;
        private ImageSource _vceimage;
        public ImageSource VceImage
        {
            get { return _vceimage; }
            set
            {
                _vceimage = value;
                OnPropertyChanged(() => VceImage);
            }
        }

        /// <summary>
        /// The SearchState setter compares against this value, so assigning the initial 暂无信息 again
        /// raises no notification.
        /// </summary>
        private SearchResultEnum _searchstate = SearchResultEnum.暂无信息;

        private string _keyword;
        public string KeyWord
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                OnPropertyChanged(() => KeyWord);
            }
        }

        private EnrollDetailDto _currentenroll { get; set; }
        public EnrollDetailDto CurrentEnroll
        {
            get => _currentenroll;
            // Assigning a guest also rebuilds EnrollShowList from it. ReconginServer writes the
            // backing fields directly instead, so the view hears of a recognised guest only when
            // that method raises the notifications itself after its minimum wait.
            set
            {
                _currentenroll = value;
                EnrollShowList = EnrollShowColsHelper.GetDownListItems(value);
                OnPropertyChanged(() => CurrentEnroll);
            }
        }

        private List<ListItemDto> _enrollshowlist;
        public List<ListItemDto> EnrollShowList
        {
            get => _enrollshowlist;
            set
            {
                _enrollshowlist = value;
                OnPropertyChanged(() => EnrollShowList);
            }
        }

        public SearchResultEnum SearchState
        {
            get
            {
                return _searchstate;
            }
            set
            {
                // Equal values return early, so the repeated resets to 暂无信息 on each detection pass
                // neither re-notify nor repaint the expansion screen.
                if (_searchstate == value)
                    return;
                _searchstate = value;
                OnPropertyChanged(() => SearchState);
                // The sign button is enabled only while a guest has been found (检索成功); every other
                // state, including 签到成功, disables it.
                IsSignable = SearchState == SearchResultEnum.检索成功;
                ShowExpansionMessage(value);
            }
        }

        private bool _hasexpansion;
        public bool HasExpansion
        {
            get => _hasexpansion;
            set
            {
                _hasexpansion = value;
                OnPropertyChanged(() => HasExpansion);
                // Turning this on opens the expansion window; if that fails, OpenCloseExpansion
                // sets it back to false, which re-enters this setter and runs the closing branch.
                OpenCloseExpansion();
            }
        }

        private Views.ExpansionViewFace _expansion;
        /// <summary>
        /// 打开或关闭当前会议的扩展屏
        /// </summary>
        private void OpenCloseExpansion()
        {
            if (HasExpansion)
            {
                var expansion = ExpansionRequestHelper.GetExpansion(App.MeetingId, (int)ExpansionScreenType.EnrollFace);
                // A null style means the request failed; resetting HasExpansion re-enters this
                // method through the setter, which sends the close notice and clears
                // App.HasExpansion.
                if (expansion==null)
                {
                    KMessageBox.Alert("网络异常，获取扩展屏样式失败！", null, AlterIcon.Alarm);
                    HasExpansion = false;
                    return;
                }
                _expansion = new Views.ExpansionViewFace(expansion);
                ExpansionHelper.ToExtensionMaxScreen(_expansion);
                _expansion.Show();
                App.HasExpansion = true;

                // Pushes the current camera frame at once so the new window shows a picture
                // without waiting; Freeze makes the BitmapImage usable from other threads.
                var frame = _win.TakePicture();
                if (frame != null)
                {
                    var image = frame.BitmapToBitmapImage();
                    image.Freeze();
                    FreshVideo(image);
                }

                // Repeats the current state and guest on the new screen, since the SearchState
                // setter only pushes changes.
                ShowExpansionMessage(this.SearchState);
            }
            else
            {
                //扩展屏展示的是当前签到的人 扩展屏并不知道嘉宾的信息变更
                //所以当前嘉宾的信息发生变整要关闭扩展屏
                this.MessengerInstance.Notify<Views.ExpansionViewFace>("close_expansion");
                App.HasExpansion = false;
            }
        }

        /// <summary>
        /// 显示要展示到扩展屏上的给消息
        /// </summary>
        /// <param name="value"></param>
        private void ShowExpansionMessage(SearchResultEnum value)
        {
            // With no guest the expansion screen gets a null guest along with the state.
            ExpansionUserDto dto = null;
            if (CurrentEnroll != null)
            {
                Dictionary<string, string> initkvs = EnrollShowColsHelper.GetEnrollKeyValue(CurrentEnroll);//小写
                Dictionary<string, string> kvs = new Dictionary<string, string>();

                // Extends maps each non-checkbox field's lowercase Title to the guest's value
                // found under the field's lowercase NameEn, or to an empty string when the guest
                // has none. Titles must differ ignoring case, since Dictionary.Add throws on a
                // repeated key.
                foreach (var item in App.FieldList)
                {
                    if (item.Type == FiledTypeEnum.CheckBox)
                        continue;
                    if (initkvs.Keys.Contains(item.NameEn.ToLower()))
                    {
                        kvs.Add(item.Title.ToLower(), initkvs[item.NameEn.ToLower()]);
                    }
                    else
                    {
                        kvs.Add(item.Title.ToLower(), "");
                    }
                }
                dto = new ExpansionUserDto()
                {
                    Name = CurrentEnroll.User_Name,
                    Company = CurrentEnroll.Company,
                    Post = CurrentEnroll.Position,
                    Seat_Num = CurrentEnroll.Seat_Num,
                    Group_Name = CurrentEnroll.Group_Name,
                    Ticket_Name = CurrentEnroll.Ticket_Product_Name,
                    HeadImage64 = CurrentEnroll.HeadImage64,
                    SignedCount = this._signnoinfo?.TotalNumber,
                    SignPosition = this._signnoinfo?.Number,
                    Extends = kvs
                };
            }
            _expansion?.ShowGuestInfo(value, dto);
        }

        private bool _isatousign = false;
        public bool IsAutoSign
        {
            get => _isatousign;
            set
            {
                // Each of the three switches also writes App's copy, which the constructor reads
                // back, so the setting carries over to the next instance of this screen.
                App.IsAutoSign = value;
                _isatousign = value;
                OnPropertyChanged(() => IsAutoSign);
            }
        }

        private bool _isatouprint = false;
        public bool IsAutoPrint
        {
            get => _isatouprint;
            set
            {
                App.IsAutoPrint = value;
                _isatouprint = value;
                OnPropertyChanged(() => IsAutoPrint);
            }
        }

        private bool _issignable = false;
        public bool IsSignable
        {
            get => _issignable;
            set
            {
                _issignable = value;
                OnPropertyChanged(() => IsSignable);
            }
        }

        private bool _isresign = true;
        public bool IsReSign
        {
            get => _isresign;
            set
            {
                App.IsReSign = value;
                _isresign = value;
                OnPropertyChanged(() => IsReSign);
            }
        }

        private bool _isManager;
        public bool IsManager
        {
            get { return _isManager; }
            set
            {
                _isManager = value;
                OnPropertyChanged(() => IsManager);
            }
        }

        private string _errorinfo;
        public string ErrorInfo
        {
            get { return _errorinfo; }
            set
            {
                _errorinfo = value;
                OnPropertyChanged(() => ErrorInfo);
            }
        }

        private bool _isdetect = true;
        public bool IsDetect
        {
            get => _isdetect;
            set
            {
                _isdetect = value;
                OnPropertyChanged(() => IsDetect);
            }
        }

        private Visibility _iswaitsign = Visibility.Collapsed;
        public Visibility IsWaitSignin
        {
            get
            {
                return _iswaitsign;
            }
            set
            {
                _iswaitsign = value;
                OnPropertyChanged(() => IsWaitSignin);
            }
        }

        private SignStepEnum _signstep = SignStepEnum.空闲中;
        public SignStepEnum SignStep
        {
            get
            {
                return _signstep;
            }
            set
            {
                _signstep = value;
                OnPropertyChanged(() => SignStep);
            }
        }

        private bool _istaskout = false;
        public bool IsTaskOut
        {
            get => _istaskout;
            set
            {
                _istaskout = value;
                OnPropertyChanged(() => IsTaskOut);
            }
        }

        private SignTimerDto _signTimer;
        public SignTimerDto SignTimer
        {
            get { return _signTimer; }
            set
            {
                _signTimer = value;
                OnPropertyChanged(() => SignTimer);

                ShowTimer = !IsManager && (_signTimer?.Status == SignTimeStatus.未开始) ? true : true;
                OnPropertyChanged(() => ShowTimer);
            }
        }

        public bool ShowTimer { get; set; }

        /// <summary>
        /// True when the current user id is in the stored manual_opening list for this meeting;
        /// CheckSigntime passes it to SignTimer.Time.
        /// </summary>
        private readonly bool _isManualOpen;

        private BitmapImage _deviceicon;
        public BitmapImage DeviceIcon
        {
            get => _deviceicon;
            set
            {
                _deviceicon = value;
                OnPropertyChanged(() => DeviceIcon);
            }
        }

        private string _devicetooltip;
        public string DeviceToolTip
        {
            get => _devicetooltip;
            set
            {
                _devicetooltip = value;
                OnPropertyChanged(() => DeviceToolTip);
            }
        }

        private bool? _isNected = null;
        /// <summary>
        /// GetCapture calls this from the timer thread, so the icon and tooltip are updated through
        /// the view's dispatcher; once Cleanup has run, the queued update does nothing.
        /// </summary>
        public void FreshDeviceIcon(bool connected)
        {
            if (this._isNected == connected)
                return;
            _win.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this._iscleaned) return;
                if (connected)
                {
                    string strUrl = "/Contents/Icons/device_on2.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + strUrl, UriKind.Absolute));
                    DeviceToolTip = "摄像头已连接";
                }
                else
                {
                    string strUrl = "/Contents/Icons/device_off1.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + strUrl, UriKind.Absolute));
                    DeviceToolTip = "摄像头未连接";
                }
            }));
        }

        public AttachedItemsDto AddItem { get; set; }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats until stopped;
        /// BeginDetect and Cleanup stop it, and GetCapture stretches its interval while the camera
        /// is stale.
        /// </summary>
        private System.Timers.Timer _detecttimer = new System.Timers.Timer();
        /// <summary>
        /// Target detection period in milliseconds; DetectFace logs how far a slower pass overran
        /// it.
        /// </summary>
        private double _interval = 300;
        /// <summary>
        /// Base64 of the last accepted face crop, written by DetectFace just before BeginRecognise
        /// and sent to the server by ReconginServer.
        /// </summary>
        private string _capture64 = "";

        //人脸缩放系数
        private double _ratio = 1;

        /// <summary>
        /// Reply of the last successful sign-in, used for the counts on the expansion screen;
        /// cleared at each detection pass and each sign-in attempt.
        /// </summary>
        private EnrollResultDto _signnoinfo = null;

        public VSignInFace()
        {
            // Role_Type 1 sets IsManager, and managers skip every sign-time check in OpenCamera,
            // Detect_Tick and Selectpoint.
            IsManager = App.CurrentUser.Role_Type == 1;
            this.AddItem = App.AttachItems;

            _detecttimer.Interval = _interval;
            _detecttimer.Elapsed += Detect_Tick;

            IsAutoSign = App.IsAutoSign;
            IsAutoPrint = App.IsAutoPrint;
            IsReSign = App.IsReSign;

            var _keym = $"manual_opening_{App.MeetingId}";
            // A missing list counts as not opened manually.
            this._isManualOpen = GlobalDataService.Instance.Query<List<string>>(_keym)?.Contains(App.UserId)??false;

            // Adding a guest and choosing a sign point pause detection through StartManualAction,
            // which afterwards restores a waiting guest or restarts detection.
            AddGuestCommand = new RelayCommand(() =>
            {
                StartManualAction(() =>
                {
                    try
                    {
                        new AddGuestDialog().Show(null, true);
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Error(ex.Message, ex);
                    }
                }, true);
            });

            SelectPointCommand = new RelayCommand(() =>
            {
                StartManualAction(() =>
                {
                    try
                    {
                        Selectpoint();
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Error(ex.Message, ex);
                    }
                }, true);
            });

            // Search passes false to StartManualAction because SearchEnroll sets its own final
            // step; restarting detection would clear the guest it just found.
            SearchCommand = new RelayCommand(() =>
            {
                StartManualAction(() =>
                {
                    try
                    {
                        SearchEnroll();
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Error(ex.Message, ex);
                    }
                },false);
            }, () =>
            {
                // Enabled only for a keyword longer than three characters, so "1380" can search
                // and "138" cannot.
                return !string.IsNullOrWhiteSpace(KeyWord) && KeyWord.Length > 3;
            });

            // The sign button calls SigninTask directly, without StartManualAction; SigninTask
            // itself returns while a manual action holds 签到被阻塞.
            SignInCommand = new RelayCommand(SigninTask);

            ReCameraCommand = new RelayCommand(() =>
            {
                // Resets to idle and restarts detection after a three-second pause instead of the
                // usual one second.
                SignStep = SignStepEnum.空闲中;
                BeginDetect(true);
            });

            LoadedCommand = new RelayCommand(OpenCamera);
            ChangeCameraCommand = new RelayCommand(ChangeCamera);
            // Receives a guest chosen elsewhere under the token "signInFace", the same string
            // SearchEnroll hands to SearchGuestlistDialog.
            MessengerInstance.Register<EnrollDetailDto>(this, (dto) =>
            {
                CurrentEnroll = dto;
                // A guest without a head image gets the bundled placeholder and is marked found at
                // once; otherwise the state turns 检索成功 only after InitHeadImageAsync has
                // downloaded the image.
                if ((CurrentEnroll.Head ?? "") == "")
                {
                    string strUrl = "/Contents/Face/暂无头像.png";
                    var defaulthead = new BitmapImage(new Uri("pack://application:,,," + strUrl, UriKind.Absolute)).Base64();
                    CurrentEnroll.HeadImage64 = defaulthead;
                    OnPropertyChanged(() => CurrentEnroll);
                    SearchState = SearchResultEnum.检索成功;
                }
                else
                {
                    InitHeadImageAsync();
                }
                KDialog.CloseDialog();
            },"signInFace");
        }

        private void Selectpoint()
        {
            var pointlist = NewRestHelper.Instance.GetSignPointList(App.MeetingId, App.UserId, App.CurrentUser.Role_Type);
            // With no sign points nothing is shown, and StartManualAction then restarts detection.
            if (pointlist.Count > 0)
            {
                bool result = false;
                // result becomes true only if the dialog calls back before Show returns, because
                // it is read right afterwards.
                SelectSignPointDialog dialog = new SelectSignPointDialog(pointlist, () => { result = true; });
                dialog.Show(null, true);
                if (!IsManager)
                {
                    // Non-managers get a sign window rebuilt from the current user's times;
                    // outside it CheckSigntime leaves the page and the rest is skipped.
                    SignTimer = new SignTimerDto(App.CurrentUser.SignerBeginTime, App.CurrentUser.SignerEndTime);

                    if (!CheckSigntime())
                        return;
                }
                // After a confirmed choice the shown guest is fetched again by Signer_Code;
                // otherwise the display is reset.
                if (result && CurrentEnroll?.Id!=null)
                {
                    SearchEnroll(CurrentEnroll.Signer_Code);
                }
                else
                {
                    SearchState = SearchResultEnum.暂无信息;
                }
            }
        }

        /// <summary>
        /// 页面加载好后打开视频播放
        /// </summary>
        private void OpenCamera()
        {
            // The result is not needed here, because CheckSigntime already navigates away when
            // outside the window.
            if (!IsManager)
            {
                SignTimer = new SignTimerDto(App.CurrentUser.SignerBeginTime, App.CurrentUser.SignerEndTime);
                CheckSigntime();
            }
            _win = this.Element as Views.SignInFace;
            _win?.ReStartCamera(false);

            // The first detection pass starts after a one-second pause.
            BeginDetect(false);
        }

        /// <summary>
        /// 切换摄像头
        /// </summary>
        private void ChangeCamera()
        {
            _win = this.Element as Views.SignInFace;
            _win?.ChangeCamera();
        }

        //重新开始识别过程
        private void BeginDetect(bool issleep)
        {
            // Clears the face boxes and the guest on the UI thread, then hands the timer restart
            // to the pool so the pause does not block the caller.
            UiInvoke(() =>
           {
               _win.RectGrid.Children.Clear();
               _expansion?.AddFaceRect(null);
               CurrentEnroll = null;
           });
            ThreadPool.QueueUserWorkItem(StartTimerCallback, issleep);
        }
        private void StartTimerCallback(object state)
        {
            // Stopping before the pause keeps ticks from detecting while the state is reset; with
            // issleep the pause is 3000 ms, otherwise 1000 ms.
            bool issleep = (bool)state;
            //关闭 开启 检测扫描
            _detecttimer.Stop();
            SignStep = SignStepEnum.空闲中;
            SearchState = SearchResultEnum.暂无信息;
            Thread.Sleep(issleep ? 3000 : 1000);
            // Cleanup may have run during the pause, and restarting then would resume a closed
            // screen.
            if (this._iscleaned)
                return;
            _detecttimer.Start();
        }
        private void Detect_Tick(object sender, EventArgs e)
        {
            // For non-managers, a tick outside the sign window does nothing else.
            if (!IsManager)
            {
                // The check may jump pages, so it runs on the UI thread.
                var intime = true;
                UiInvoke(() => intime = CheckSigntime());
                if (!intime)
                {
                    return;
                }
            }
            if (this._iscleaned)
            {
                (sender as System.Timers.Timer)?.Stop();
                return;
            }
            // Only the idle step starts detection, so ticks that fire during detection,
            // recognition, waiting, sign-in or a manual action return at once.
            if (this.SignStep != SignStepEnum.空闲中)
            {
                return;
            }
            try
            {
                DetectFace();
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
                // A failed detection falls back to idle like a tick with no face, so later ticks
                // detect again.
                if (this.SignStep == SignStepEnum.人脸检测)
                    this.SignStep = SignStepEnum.空闲中;
            }
        }
        /// <summary>
        /// 检查是否是签到时间
        /// </summary>
        /// <returns></returns>
        private bool CheckSigntime()
        {
            // Statuses other than 已结束 and 未开始 count as inside the window and return true.
            bool result = true;
            // Time recomputes Status from the clock, with the manual-open flag passed in.
            SignTimer.Time(this._isManualOpen);
            switch (SignTimer.Status)
            {
                case SignTimeStatus.已结束:
                    Jump(new ExpiredPage());
                    result = false;
                    break;
                case SignTimeStatus.未开始:
                    Jump(new CommingPage(SignTimer, true));
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 视频帧 图片太大会导致UI线程卡顿
        /// </summary>
        /// <param name="image"></param>
        public void FreshVideo(BitmapImage image)
        {
            // Frames go only to the expansion screen, and only while it is open.
            if (this.HasExpansion)
            {
                _expansion?.ShowVideoFrame(image);
            }
        }

        /// <summary>
        /// 检测人脸
        /// </summary>
        private void DetectFace()
        {
            // Marking the step makes overlapping ticks skip, and clearing _signnoinfo drops the
            // previous reply's counts.
            SignStep = SignStepEnum.人脸检测;
            SearchState = SearchResultEnum.暂无信息;
            this._signnoinfo = null;
            var start = DateTime.Now;

            // Invoke waits for the UI thread, so the old boxes are gone before Addfacerect queues
            // new ones.
            _win.RectGrid.Dispatcher.Invoke(new Action(() =>
            {
                _win.RectGrid.Children.Clear();
            }));
            _expansion?.AddFaceRect(null);

            var bitmap = GetCapture();
            if (bitmap == null)
            {
                // No frame means a stale or missing camera; the step returns to idle unless a
                // manual action has taken over meanwhile.
                if (this.SignStep != SignStepEnum.签到被阻塞)
                {
                    this.SignStep = SignStepEnum.空闲中;
                }
                return;
            }
            var retdto = arcsoft.FaceApi.AFDHelper.DetectFace(bitmap, App.Face_APPID, App.Face_FDKKEY);
            // A failed detection call is only logged and ends like a pass with no face.
            if (retdto.Code != 0 || retdto.Data == null)
            {
                App.Logger.Error("人脸签到，人脸检测时调用虹软接口失败！");
            }
            else
            {
                // faceresult keeps only the last face's verdict, which is enough because
                // recognition below needs exactly one face.
                bool? faceresult = false;
                List<Views.FaceInfoEx> fdtos = new List<Views.FaceInfoEx>();
                foreach (var info in retdto.Data)
                {
                    faceresult = Addfacerect(info);
                    fdtos.Add(new Views.FaceInfoEx()
                    {
                        IsOkFace = faceresult,
                        bottom = info.bottom,
                        left = info.left,
                        orient = info.orient,
                        right = info.right,
                        top = info.top
                    });
                }
                _expansion?.AddFaceRect(fdtos?.ToArray());
                // Recognition needs exactly one face that passed Addfacerect's checks; null (too
                // small) or false (near the edge or small) keeps detecting.
                if (retdto.Data.Length == 1 && faceresult == true)
                {
                    // The face box, in capture pixels, is cut from the square capture and encoded
                    // through CompressFaceImageToBase64(400, 400) for the server.
                    Bitmap zoombmp = bitmap.CaptureImageToBitmap(retdto.Data[0].left, retdto.Data[0].top, retdto.Data[0].right - retdto.Data[0].left, retdto.Data[0].bottom - retdto.Data[0].top);
                    _capture64 = zoombmp.CompressFaceImageToBase64(400, 400);
                    zoombmp.Dispose();
                    bitmap.Dispose();
                    // If a manual action started meanwhile, the crop is kept but recognition is
                    // not started.
                    if (this.SignStep == SignStepEnum.签到被阻塞)
                        return;
                    BeginRecognise();
                    return;
                }
            }
            bitmap.Dispose();

            // Only passes that did not start recognition reach the timing check: with the 300 ms
            // interval, a 420 ms pass logs an excess of 120.
            var elapsedMs = (DateTime.Now - start).TotalMilliseconds;
            Console.WriteLine("Detect():" + elapsedMs);
            if (_interval < elapsedMs)
            {
                App.Logger.Error($"人脸检测间隔需调调整，增加：{elapsedMs - _interval}");
                Console.WriteLine("人脸检测间隔需调调整，增加：" + (elapsedMs - _interval));
            }
            if (this.SignStep == SignStepEnum.签到被阻塞)
                return;
            SignStep = SignStepEnum.空闲中;
        }

        /// <summary>
        /// 边框绘制光标信息 
        /// </summary>
        /// <param name="faceInfo"></param>
        /// <returns></returns>
        private bool? Addfacerect(arcsoft.FaceInfo faceInfo)
        {
            bool result = false;

            // Face coordinates arrive in capture pixels; dividing by _ratio maps them to overlay
            // units in which the square capture is 216 wide.
            var width = (faceInfo.right - faceInfo.left) / _ratio;
            var height = (faceInfo.bottom - faceInfo.top) / _ratio;
            var thick = new Thickness(faceInfo.left / _ratio, faceInfo.top / _ratio, 0, 0);
            // Under 25 units in either direction the face is ignored: no box is drawn and null is
            // returned.
            if (width < 25 || height < 25)
            {
                return null;
            }

            // Faces reaching into the 20-unit margin or under 30 units get the rectborder2 style
            // and false; the rest get rectborder and true. With _ratio 2, a face from 100,80 to
            // 240,260 maps to 50,40 to 120,130, which is 70 by 90 units, so it passes.
            if (faceInfo.left / _ratio < 20 || faceInfo.right / _ratio > 196 || faceInfo.top / _ratio < 20 || faceInfo.bottom / _ratio > 196 || width < 30 || height < 30)
            {
                // BeginInvoke queues the box, so the timer thread does not wait for the UI.
                _win.RectGrid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Border border = new Border()
                    {
                        Style = (Style)_win.FindResource("rectborder2"),
                        Margin = thick,
                        Width = width,
                        Height = height
                    };
                    _win.RectGrid.Children.Add(border);
                }));
            }
            else
            {
                _win.RectGrid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Border border = new Border()
                    {
                        Style = (Style)_win.FindResource("rectborder"),
                        Margin = thick,
                        Width = width,
                        Height = height
                    };
                    _win.RectGrid.Children.Add(border);
                }));
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Crop geometry cached for the last frame size and recomputed only when that size changes.
        /// </summary>
        private int _size;
        private int _offx;
        private int _offy;

        private System.Drawing.Size _oldsize = default(System.Drawing.Size);
        /// <summary>
        /// 获取原始图片
        /// </summary>
        /// <returns></returns>
        private Bitmap GetCapture()
        {
            var frameTime = _win.FrameTime;
            //超过3秒视频没有取新的数据
            if ((DateTime.Now - frameTime).TotalSeconds > 3)
            {
                // After three seconds without a new frame the camera is shown as off and
                // restarted, and the timer slows to 4000 ms; the next fresh frame restores the
                // normal interval.
                FreshDeviceIcon(false);
                _win.ReStartCamera(true);
                _detecttimer.Interval = 4000;
                return null;
            }
            else
            {
                _detecttimer.Interval = _interval;
                var frame = _win.TakePicture();
                if (frame == null) return null;
                if (_oldsize.Width != frame.Width || _oldsize.Height != frame.Height)
                {
                    _oldsize = frame.Size;
                    if (frame.Width > frame.Height)
                    {
                        // The crop is a centred square of 216/240 of the shorter side. For 640x480
                        // this gives _size 432, _offy 24 and _offx (640-480+48)/2 = 104, so the
                        // square spans x 104 to 536 and y 24 to 456, and _ratio becomes 432/216 =
                        // 2.
                        _size = (int)(frame.Height * 216.0 / 240);
                        _offy = (int)(frame.Height * 12.0 / 240);
                        _offx = (frame.Width - frame.Height + _offy * 2) / 2;
                    }
                    else
                    {
                        _size = (int)(frame.Width * 216.0 / 240);
                        _offx = (int)(frame.Width * 12.0 / 240);
                        _offy = (frame.Height - frame.Width + _offx * 2) / 2;
                    }
                    _ratio = _size * 1.0 / 216;
                }
                //取截图中最大正方形去识别
                var zoombmp = frame.CaptureImageToBitmap(_offx, _offy, _size, _size);
                // The full frame is disposed here; the caller owns the returned crop and disposes
                // it.
                frame.Dispose();
                return zoombmp;
            }
        }

        /// <summary>
        /// The view's DetectStory, looked up on the first recognition and reused; ReconginServer
        /// stops it.
        /// </summary>
        Storyboard _faceStory;
        /// <summary>
        /// Set first thing by Cleanup; timer callbacks, queued UI work and detection restarts check
        /// it and stop.
        /// </summary>
        private bool _iscleaned = false;

        /// <summary>
        /// 人脸识别
        /// </summary>
        private void BeginRecognise()
        {
            if (this.SignStep == SignStepEnum.签到被阻塞)
                return;
            this.SignStep = SignStepEnum.人脸识别;
            SearchState = SearchResultEnum.暂无信息;
            // Clears the previous guest through the setter before the server call.
            CurrentEnroll = null;
            UiInvoke(() =>
            {
                if (_faceStory == null)
                    _faceStory = (Storyboard)_win.FindResource("DetectStory");
                _faceStory.Begin();
            });
            _expansion?.BeginStory();
            // The server call runs on the pool while the animation plays; detection ticks keep
            // returning because the step is no longer idle.
            ThreadPool.QueueUserWorkItem(ReconginServer);
        }

        /// <summary>
        /// 启动线程访问服务器
        /// </summary>
        /// <param name="args"></param>
        private void ReconginServer(object args)
        {
            try
            {
                var start = DateTime.Now;
                // Sends the face crop from _capture64 for the current meeting and sign point.
                var dtos = NewRestHelper.Instance.FaceRecognise(App.MeetingId, App.SignPoint.Signer_Drop_Id, App.CurrentUser.Role_Type, _capture64);
                var replyMs = (int)(DateTime.Now - start).TotalMilliseconds;
                Console.WriteLine("服务器响应等待1:" + replyMs);
                if (dtos.Data?.Count > 0)
                {
                    // The first match is taken, and its head image is downloaded on this thread
                    // before anything is announced.
                    _currentenroll = dtos.Data[0];
                    _currentenroll.HeadImage64 = HttpsImageHelper.GetImage64(CurrentEnroll.Head);
                    _enrollshowlist = EnrollShowColsHelper.GetDownListItems(_currentenroll);
                }
                var end = DateTime.Now;
                var elapsedMs = (int)(end - start).TotalMilliseconds;
                // Keeps the animation up for at least 1.5 seconds: a 600 ms reply sleeps another
                // 900 ms.
                if (elapsedMs < 1500)
                {
                    Thread.Sleep(1500 - elapsedMs);
                }
                // Any status other than 1 shows the server's message; a status of 1 with an empty
                // match list also counts as not found.
                if (dtos.Status != 1)
                {
                    ErrorInfo = dtos.Message;
                    SearchState = SearchResultEnum.未检索到;
                }
                else if (dtos.Data == null || dtos.Data.Count == 0)
                {
                    ErrorInfo = "未检索到信息！";
                    SearchState = SearchResultEnum.未检索到;
                }
                else
                {
                    OnPropertyChanged(() => CurrentEnroll);
                    OnPropertyChanged(() => EnrollShowList);
                    SearchState = SearchResultEnum.检索成功;
                }
                UiInvoke(() =>
                {
                    _faceStory.Stop();
                });
                _expansion?.StopStory();
                if (SearchState == SearchResultEnum.检索成功)
                {
                    // Auto sign waits 1.5 seconds with the button disabled, then runs SigninTask
                    // on the UI thread unless Cleanup ran or a manual action took over.
                    if (IsAutoSign)
                    {
                        IsSignable = false;
                        Thread.Sleep(1500);
                        UiInvoke(() =>
                        {
                            if (this._iscleaned)
                                return;
                            if (this.SignStep == SignStepEnum.签到被阻塞)
                                return;
                            this.SigninTask();
                        });
                        // Re-enabled only while the guest still waits (a blocked or cancelled
                        // sign-in); after a sign-in BeginDetect has already cleared the guest.
                        IsSignable = SearchState == SearchResultEnum.检索成功;
                    }
                    else
                    {
                        if (this.SignStep == SignStepEnum.签到被阻塞)
                        {
                            return;
                        }
                        // Without auto sign the guest stays on screen in 等待签到 until the sign
                        // button or a manual action.
                        SignStep = SignStepEnum.等待签到;
                    }
                }
                else
                {
                    if (this.SignStep == SignStepEnum.签到被阻塞)
                    {
                        return;
                    }

                    // A miss leaves its message up for two seconds before detection restarts.
                    Thread.Sleep(2000);
                    BeginDetect(false);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
                // A failed call ends like a miss: the animation stops and detection starts again.
                UiInvoke(() => _faceStory.Stop());
                _expansion?.StopStory();
                if (this.SignStep == SignStepEnum.签到被阻塞)
                    return;
                Thread.Sleep(2000);
                BeginDetect(false);
            }
        }
        private void SigninTask()
        {
            //同一时间有3个不同操作
            //自动签到还是手动签到
            //自动签到时有可能会手动打开选取操作
            //所有操作都必须保证之前的签到任务完成
            if (this.SignStep == SignStepEnum.签到被阻塞)
            {
                return;
            }
            // While the step is 人脸签到, StartManualAction refuses to run until the attempt ends.
            this.SignStep = SignStepEnum.人脸签到;
            this._signnoinfo = null;

            // A Jurisdiction other than 1 rejects the guest at this point, with a default message
            // naming their group when the server gave none.
            if (CurrentEnroll.Jurisdiction != 1)
            {
                if ((CurrentEnroll.SignInPoint ?? "") == "")
                {
                    CurrentEnroll.SignInPoint = $"该签到点没有权限对【{CurrentEnroll.Group_Name}】组的来宾进行签到！";
                }
                SearchState = SearchResultEnum.无权限签到;
                new SignInResultDialog(SignResult.Fail, "签到失败", CurrentEnroll.SignInPoint, true).Show(null, true);
                BeginDetect(false);
                return;
            }

            // A guest with earlier sign-ins is rejected unless re-signing is allowed; a count of 0
            // passes this check.
            if ((CurrentEnroll.Signer_Number) > 0 && !IsReSign)
            {
                SearchState = SearchResultEnum.禁止重复签到;
                new SignInResultDialog(SignResult.Fail, "签到失败", "该嘉宾已签到，无法重复签到！", true).Show(null, true);
                BeginDetect(false);
                return;
            }
            if (this._iscleaned)
                return;
            // With auto print the badge is printed before the server sign-in. A failed
            // print-status update is only logged, but a cancelled or failed print returns to 等待签到
            // without signing in or restarting detection.
            if (IsAutoPrint)
            {
                var printResult = PrintCardHelper.PrintLabel(CurrentEnroll, App.FieldList);
                if (printResult.Code == PrintCodeEnum.打印成功)
                {
                    try
                    {
                        NewRestHelper.Instance.UpdatePrintStatus(CurrentEnroll.Id.ToString());
                        CurrentEnroll.Print_Status++;
                        OnPropertyChanged(() => CurrentEnroll);
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Error(ex.Message, ex);
                    }
                }
                else if (printResult.Code == PrintCodeEnum.已取消)
                {
                    new SignInResultDialog(SignResult.Fail, "签到失败", "打印参会证被取消，取消签到！", true).Show(null, true);
                    if (this.SignStep == SignStepEnum.签到被阻塞)
                    {
                        return;
                    }
                    SignStep = SignStepEnum.等待签到;
                    return;
                }
                else
                {
                    new ExceptionDialog(printResult.Code.ToString() + "，取消签到！").Show(null, false);
                    if (this.SignStep == SignStepEnum.签到被阻塞)
                    {
                        return;
                    }
                    SignStep = SignStepEnum.等待签到;
                    return;
                }
            }
            if (this._iscleaned)
                return;
            // A thrown request becomes status 0 with a network message, so it is reported like a
            // refused sign-in.
            var signResult = new HttpResult<EnrollResultDto>();
            try
            {
                signResult = NewRestHelper.Instance.EnrollSign(App.MeetingId, CurrentEnroll.Id.ToString(), App.CurrentUser.Role_Type, App.UserId, App.SignPoint.Signer_Drop_Id);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
                signResult.Status = 0;
                signResult.Message = "签到失败，网络异常！";
            }

            if (signResult.Status != 1)
            {
                SearchState = SearchResultEnum.签到失败;
                new SignInResultDialog(SignResult.Fail, "签到结果", signResult.Message, true).Show(null, true);
            }
            else
            {
                Speak();
                // The local count goes up by one so the display shows the new sign-in without
                // another search.
                CurrentEnroll.Signer_Number = CurrentEnroll.Signer_Number + 1;
                OnPropertyChanged(() => CurrentEnroll);
                // Kept for the expansion screen's counts, which the SearchState change below
                // pushes there.
                _signnoinfo = signResult.Data;
                var message = "签到成功!";
                if (IsAutoPrint)
                {
                    message = "签到成功,打印参会证成功！";
                }
                SearchState = SearchResultEnum.签到成功;
                new SignInResultDialog(SignResult.Success, "签到结果", message, true).Show(null, true);
            }

            if (this.SignStep == SignStepEnum.签到被阻塞)
            {
                return;
            }
            // Success and failure both restart detection after a one-second pause, which also
            // clears the guest.
            BeginDetect(false);
        }
        /// <summary>
        /// 播放声音
        /// </summary>
        private void Speak()
        {
            try
            {
                // The sound file is resolved against the application base directory;
                // SoundPlayer.Play returns without waiting for playback, and any exception is
                // logged.
                SoundPlayer soundPlayer = new SoundPlayer(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Contents\Images\synth.wav");
                soundPlayer.Play();
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.ToString(), ex);
            }
        }

        private async void InitHeadImageAsync()
        {
            // The guest is captured before the await, so the downloaded image lands on that object
            // even if the screen has moved on.
            var enroll = CurrentEnroll;
            await Task.Run(() =>
            {
                enroll.HeadImage64 = HttpsImageHelper.GetImage64(enroll.Head);
                // A guest cleared or replaced during the download is not brought back as found.
                if (enroll != CurrentEnroll) return;
                OnPropertyChanged(() => CurrentEnroll);
                SearchState = SearchResultEnum.检索成功;
            });
        }

        /// <summary>
        /// 暂停检测并执行手动操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="isRestart">如果本身是暂停的，再次暂停时isRestart是false</param>
        private void StartManualAction(Action action, bool isRestart)
        {
            try
            {
                // A sign-in in progress cannot be interrupted; the user is asked to retry.
                if (SignStep == SignStepEnum.人脸签到)
                {
                    KMessageBox.Alert("正在签到，请稍后重试！", null, AlterIcon.Alarm);
                    return;
                }
                // The earlier step decides how to resume: a waiting guest is restored, and any
                // other step restarts detection.
                var step = this.SignStep;
                //如果当前是在签到步骤 任务完成后修改为等待签到  如果是手动操作 任务完成后继续重新执行检测
                this.SignStep = SignStepEnum.签到被阻塞;
                action.Invoke();

                // With isRestart false the action must set the final step itself, as SearchEnroll
                // does.
                if (isRestart)
                {
                    if (step == SignStepEnum.等待签到)
                    {
                        SignStep = step;
                    }
                    else
                    {
                        this.BeginDetect(false);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
                // Any failure restarts detection, so a thrown action never leaves the step stuck
                // at 签到被阻塞.
                this.BeginDetect(false);
            }
        }

        /// <summary>
        /// 查找嘉宾
        /// </summary>
        /// <param name="phone"></param>
        private void SearchEnroll(string phone = null)
        {
            // Entering 人脸识别 keeps detection ticks from running during the search.
            this.SignStep = SignStepEnum.人脸识别;
            SearchState = SearchResultEnum.暂无信息;
            CurrentEnroll = null;
            var key = KeyWord;
            // A given code replaces the typed keyword; Selectpoint uses this to fetch the current
            // guest again.
            if (phone != null) key = phone;
            var searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord(2, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, key);
            if (searchlistDto.Status != 1)
            {
                ErrorInfo = searchlistDto.Message;
                SearchState = SearchResultEnum.未检索到;
            }
            else
            {
                // No match shows a message, exactly one is shown directly, and several open
                // SearchGuestlistDialog with the "signInFace" token that the constructor's message
                // handler uses.
                if (searchlistDto.Data.Count == 0)
                {
                    ErrorInfo = "未检索到信息！";
                    SearchState = SearchResultEnum.未检索到;
                }
                else if (searchlistDto.Data.Count == 1)
                {
                    CurrentEnroll = searchlistDto.Data[0];
                    if ((CurrentEnroll.Head ?? "") == "")
                    {
                        string strUrl = "/Contents/Face/暂无头像.png";
                        var defaulthead = new BitmapImage(new Uri("pack://application:,,," + strUrl, UriKind.Absolute)).Base64();
                        CurrentEnroll.HeadImage64 = defaulthead;
                        OnPropertyChanged(() => CurrentEnroll);
                        SearchState = SearchResultEnum.检索成功;
                    }
                    else
                    {
                        InitHeadImageAsync();
                    }
                }
                else if (searchlistDto.Data.Count > 1)
                {
                    ErrorInfo = "";
                    SearchState = SearchResultEnum.暂无信息; UiInvoke(() =>
                    {
                        new SearchGuestlistDialog(searchlistDto.Count, searchlistDto.Data, "signInFace").Show(null, true);
                    });
                }
            }
            // The keyword is cleared and the step set to 等待签到 in every case, so ticks stay idle
            // until ReCameraCommand or a restarting manual action begins detection again.
            KeyWord = "";
            SignStep = SignStepEnum.等待签到;
        }

        public override void Cleanup()
        {
            // Set before anything is stopped, so callbacks already queued see it and return.
            this._iscleaned = true;
            _detecttimer.Stop();
            _win?.CloseVideo();
            // Goes through the setter, which sends the close notice to the expansion window and
            // clears App.HasExpansion.
            HasExpansion = false;
            base.Cleanup();
        }
    }
}
