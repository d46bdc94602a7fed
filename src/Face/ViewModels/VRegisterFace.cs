/*
 * View model for a face-registration screen that walks an operator from a keyword search for a
 * guest, through a live camera preview with face boxes, to a captured still that is submitted with
 * optional sign-in and badge printing. CurrentStep drives the flow: its setter calls
 * RegisterStepChanged, which stops the detection timer and clears the face-box overlay, then
 * either restarts the timer for the Picture step or runs one reporting detection for WaitConfirm.
 * Timer ticks call DetectFace off the UI thread, and DetectFace hands overlay changes to the
 * window's dispatcher. GetCapture caches the crop size, offsets and _ratio in fields shared by
 * these methods. Guest records come from SearchEnroll or from a messenger message under the
 * "registerface" token, which is also the token given to the guest-list dialog. Cleanup sets
 * _iscleaned, which the timer and queued icon updates check before doing work.
 */
using arcsoft;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Face.Views;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.ViewModels.Dialogs;
using Callator.Huiwu.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Callator.Huiwu.Face.ViewModels
{
    public class VRegisterFace : VBase
    {
        /// <summary>
        /// Starts at 暂无信息. The SearchState setter also recomputes IsSignable whenever this value
        /// goes through it.
        /// </summary>
        private SearchResultEnum _searchstate = SearchResultEnum.暂无信息;
        public ICommand AddGuestCommand { get; }
        public ICommand SelectPointCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand PictureCommand { get; }
        public ICommand RePictureCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand ChangeCameraCommand { get; }

        /// <summary>
        /// When true, RegisterInvoke asks before a repeat sign-in, passes the flag to FaceRegister
        /// and, on success, increments Signer_Number and extends the toast text.
        /// </summary>
        private bool _issign;
        public bool IsSign
        {
            get => _issign;
            set { _issign = value; OnPropertyChanged(() => IsSign); }
        }

        /// <summary>
        /// When true, a badge is printed before the registration call. A cancelled or failed print
        /// ends RegisterInvoke without registering.
        /// </summary>
        private bool _isprint;
        public bool IsPrint
        {
            get => _isprint;
            set { _isprint = value; OnPropertyChanged(() => IsPrint); }
        }

        private string _keyword;
        public string KeyWord
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
                OnPropertyChanged(() => KeyWord);
            }
        }

        private EnrollDetailDto _currentenroll;

        /// <summary>
        /// Besides notifying, the setter rebuilds EnrollShowList from the new value. This includes
        /// null, which CancelCommand assigns.
        /// </summary>
        public EnrollDetailDto CurrentEnroll
        {
            get
            {
                return _currentenroll;
            }
            set
            {
                _currentenroll = value;
                OnPropertyChanged(() => CurrentEnroll);
                EnrollShowList = EnrollShowColsHelper.GetDownListItems(value);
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

        /// <summary>
        /// 当前检索状态
        /// </summary>
        public SearchResultEnum SearchState
        {
            get
            {
                return _searchstate;
            }
            set
            {
                _searchstate = value;
                // Only 检索成功 makes IsSignable true. Every other state, including 未检索到 and 暂无信息,
                // makes it false.
                IsSignable = SearchState == SearchResultEnum.检索成功;
                OnPropertyChanged(() => SearchState);
            }
        }
        private bool _issignable;
        public bool IsSignable
        {
            get => _issignable;
            set
            {
                _issignable = value;
                OnPropertyChanged(() => IsSignable);
            }
        }
        private ImageSource _vceimage;

        public ImageSource VceImage
        {
            get
            {
                return _vceimage;
            }
            set
            {
                _vceimage = value;
                OnPropertyChanged(() => VceImage);
            }
        }

        private string _errorinfo;

        public string ErrorInfo
        {
            get
            {
                return _errorinfo;
            }
            set
            {
                _errorinfo = value;
                OnPropertyChanged(() => ErrorInfo);
            }
        }

        private BitmapImage _deviceicon;

        public BitmapImage DeviceIcon
        {
            get => _deviceicon;
            set { _deviceicon = value; OnPropertyChanged(() => DeviceIcon); }
        }

        private string _devicetooltip;

        public string DeviceToolTip
        {
            get => _devicetooltip;
            set { _devicetooltip = value; OnPropertyChanged(() => DeviceToolTip); }
        }

        /// <summary>
        /// Nullable, so while no state is recorded the comparison in FreshDeviceIcon is false for
        /// both true and false, and the icon is always updated.
        /// </summary>
        private bool? _isNected = null;

        /// <summary>
        /// Called from GetCapture on a timer thread, so the icon swap is queued on the window's
        /// dispatcher instead of being done inline. The queued action checks _iscleaned again
        /// because Cleanup may run before it executes.
        /// </summary>
        public void FreshDeviceIcon(bool connected)
        {
            if (_isNected == connected) return;

            _win.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_iscleaned) { return; }
                if (connected)
                {
                    var path = "/Contents/Icons/device_on2.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + path, UriKind.Absolute));
                    DeviceToolTip = "摄像头已连接";
                }
                else
                {
                    var path = "/Contents/Icons/device_off1.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + path, UriKind.Absolute));
                    DeviceToolTip = "摄像头未连接";
                }
            }));
        }

        private RegisterStepEnum _currentstep = RegisterStepEnum.SearchGuest;
        public RegisterStepEnum CurrentStep
        {
            get => _currentstep;
            set
            {
                _currentstep = value;
                OnPropertyChanged(() => CurrentStep);
                RegisterStepChanged();
            }
        }

        /// <summary>
        /// Runs on every assignment to CurrentStep, even when the value is unchanged. _win is
        /// resolved from Element on first use. Stopping the timer first means no new live tick
        /// starts while the step is switching.
        /// </summary>
        private void RegisterStepChanged()
        {
            if (_win == null) _win = Element as RegisterFace;
            IsFaceError = Visibility.Collapsed;
            _facetimer.Stop();

            DeviceIcon = null;

            _win?.RectGrid.Children.Clear();
            if (CurrentStep == RegisterStepEnum.SearchGuest)
            {
                return;
            }
            if (CurrentStep == RegisterStepEnum.Picture)
            {
                _facetimer.Start();
            }
            else if (CurrentStep == RegisterStepEnum.WaitConfirm)
            {
                // Cleared before the reporting detection, because DetectFace stores a capture only
                // after a frame is obtained. If capture fails, an earlier still cannot be
                // submitted.
                _capture64 = "";
                IsFaceError = Visibility.Collapsed;
                FaceErrorInfo = "";
                // Runs synchronously on the calling thread, so the face count and error text are
                // set before the WaitConfirm view is used. A visible IsFaceError then disables
                // RegisterCommand.
                DetectFace(true);
            }
            else if (CurrentStep == RegisterStepEnum.Finish)
            {
                return;
            }
        }
        private Visibility _isFaceError = Visibility.Collapsed;
        public Visibility IsFaceError
        {
            get => _isFaceError;
            set { _isFaceError = value; OnPropertyChanged(() => IsFaceError); }
        }
        private string _faceErrorInfo;
        public string FaceErrorInfo
        {
            get => _faceErrorInfo;
            set { _faceErrorInfo = value; OnPropertyChanged(() => FaceErrorInfo); }
        }

        private bool _iscleaned = false;
        public bool IsManager { get; set; }

        public AttachedItemsDto AddItem { get; set; }

        private RegisterFace _win;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads. GetCapture switches its
        /// interval between 300 ms while frames are fresh and 4000 ms after the camera stalls.
        /// </summary>
        private System.Timers.Timer _facetimer = new System.Timers.Timer();
        /// <summary>
        /// Either 0 or 1. Detect_Tick sets it atomically to claim the tick and resets it in its
        /// finally block.
        /// </summary>
        private int _ticking;
        /// <summary>
        /// Zero means the crop square has not been computed. ChangeCamera resets it so that the
        /// next frame recomputes size, offsets and _ratio for the new camera's resolution.
        /// </summary>
        private int _size;
        private int _offx;
        private int _offy;

        /// <summary>
        /// Base64 of the compressed still taken at WaitConfirm. It is what FaceRegister uploads and
        /// what replaces HeadImage64 after a successful registration.
        /// </summary>
        private string _capture64 = "";

        public VRegisterFace()
        {
            // IsManager is true only when Role_Type is 1.
            IsManager = App.CurrentUser.Role_Type == 1;
            AddItem = App.AttachItems;
            _facetimer.Interval = 300;
            _facetimer.Elapsed += Detect_Tick;
            AddGuestCommand = new RelayCommand(() =>
            {
                AddGuestDialog dialog = new AddGuestDialog();
                dialog.Show(null, true);
            });
            SelectPointCommand = new RelayCommand(Selectpoint);
            // The search can run only when KeyWord contains a non-whitespace character.
            SearchCommand = new RelayCommand(SearchEnroll, () => !string.IsNullOrWhiteSpace(KeyWord));
            NextCommand = new RelayCommand(() =>
            {
                // Only Jurisdiction 1 lets the operator move on to the camera. Otherwise
                // SignInPoint is shown, and if it is empty it is first filled with a default
                // message that names the group. RegisterInvoke repeats the same check.
                if (CurrentEnroll.Jurisdiction != 1)
                {
                    if ((CurrentEnroll.SignInPoint ?? "") == "")
                    {
                        CurrentEnroll.SignInPoint = $"该签到点没有权限对【{CurrentEnroll.Group_Name}】组的来宾进行签到！";
                    }
                    KMessageBox.Alert(CurrentEnroll.SignInPoint, null, AlterIcon.Alarm);
                }
                else
                {
                    CurrentStep = RegisterStepEnum.Picture;
                }
            });
            PictureCommand = new RelayCommand(() =>
            {
                CurrentStep = RegisterStepEnum.WaitConfirm;
            });
            RePictureCommand = new RelayCommand(() =>
            {
                CurrentStep = RegisterStepEnum.Picture;
            });
            // Executes only with no face error on screen, on the WaitConfirm step, and with a
            // record loaded.
            RegisterCommand = new RelayCommand(RegisterInvoke, () => IsFaceError == Visibility.Collapsed
            && CurrentStep == RegisterStepEnum.WaitConfirm && CurrentEnroll != null);
            CancelCommand = new RelayCommand(() =>
            {
                // The step is set first, so the timer stops and the overlay clears. The record is
                // then dropped, and setting 暂无信息 turns IsSignable off.
                CurrentStep = RegisterStepEnum.SearchGuest;
                CurrentEnroll = null;
                SearchState = SearchResultEnum.暂无信息;
            });
            BackCommand = new RelayCommand(() =>
            {
                // Arithmetic on the enum's underlying value, so the previous step is whichever
                // member has the value one lower. The setter then runs RegisterStepChanged for it.
                CurrentStep = CurrentStep - 1;
            });

            ChangeCameraCommand = new RelayCommand(ChangeCamera);

            // Closes the open dialog and loads the chosen record. With no Head, a bundled
            // placeholder image is encoded and the search counts as successful at once. Otherwise
            // InitHeadData downloads the head image and sets the success state when it finishes.
            MessengerInstance.Register<EnrollDetailDto>(this, (dto) =>
            {
                KDialog.CloseDialog(false);
                CurrentEnroll = dto;
                if ((CurrentEnroll.Head ?? "") == "")
                {
                    var path = "/Contents/Face/暂无头像.png";
                    var image = new BitmapImage(new Uri("pack://application:,,," + path, UriKind.Absolute));
                    CurrentEnroll.HeadImage64 = ImageHelper.Base64(image);
                    OnPropertyChanged(() => CurrentEnroll);
                    SearchState = SearchResultEnum.检索成功;
                }
                else
                {
                    InitHeadData();
                }
            }, "registerface");
        }
        /// <summary>
        /// A null sign-point list returns silently, and an empty one shows an alert. The dialog's
        /// callback sets result. When result is true and a record is loaded, the guest is searched
        /// again by Signer_Code under the current App.SignPoint, so Jurisdiction and the other
        /// fields reflect that point.
        /// </summary>
        private void Selectpoint()
        {
            var result = false;
            List<SignPointDto> signPoints = NewRestHelper.Instance.GetSignPointList(App.MeetingId, App.UserId, App.CurrentUser.Role_Type);
            if (signPoints == null)
            {
                return;
            }
            if (signPoints.Count > 0)
            {
                SelectSignPointDialog dialog = new SelectSignPointDialog(signPoints, () =>
                {
                    result = true;
                });
                dialog.Show(null, true);
                if (result && CurrentEnroll?.Id != null)
                {
                    var res = NewRestHelper.Instance.SearchGuestByKeyWord(2, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, CurrentEnroll.Signer_Code, null, null, null, null);
                    if (res == null)
                    {
                        return;
                    }
                    // Exactly one row is required. A failed status, no rows or several rows all
                    // clear the record and show the server message as not found.
                    if (res.Status == 1 && res.Data.Count == 1)
                    {
                        // This writes the backing field, so the setter does not run; the detail
                        // list is rebuilt here for the new record.
                        _currentenroll = res.Data[0];
                        // CurrentEnroll here returns the row just assigned to the field. The head
                        // image is downloaded synchronously before notifying.
                        _currentenroll.HeadImage64 = HttpsImageHelper.GetImage64(CurrentEnroll.Head);
                        EnrollShowList = EnrollShowColsHelper.GetDownListItems(_currentenroll);
                        OnPropertyChanged(() => CurrentEnroll);
                    }
                    else
                    {
                        CurrentEnroll = null;
                        ErrorInfo = res.Message;
                        SearchState = SearchResultEnum.未检索到;
                    }
                }
            }
            else
            {
                KMessageBox.Alert("没有签到点权限");
            }
        }

        /// <summary>
        /// Stops live detection and forces the crop to be recomputed. If the window reports a
        /// successful switch, the restart waits 3 seconds on a separate thread so the UI thread is
        /// not blocked. If the switch fails, detection resumes at once, but only on the Picture
        /// step.
        /// </summary>
        private void ChangeCamera()
        {
            _facetimer.Stop();
            _size = 0;
            _win = Element as RegisterFace;
            if (_win != null && _win.ChangeCamera())
            {
                Thread t = new Thread(() =>
                {
                    Thread.Sleep(3000);
                    // Live detection belongs to the Picture step only (the button shows on every step).
                    if (CurrentStep == RegisterStepEnum.Picture && !_iscleaned) _facetimer.Start();
                });
                t.Start();
            }
            else if (CurrentStep == RegisterStepEnum.Picture)
            {
                _facetimer.Start();
            }
        }

        /// <summary>
        /// After Cleanup the tick stops its own timer and exits. Exceptions from detection are
        /// logged here rather than left to the timer.
        /// </summary>
        private void Detect_Tick(object sender, EventArgs e)
        {
            if (_iscleaned)
            {
                (sender as System.Timers.Timer)?.Stop();
                return;
            }
            // Elapsed runs on pool threads and fires again while a slow detection is still
            // running; that tick is skipped so ticks never share the crop fields.
            if (Interlocked.Exchange(ref _ticking, 1) == 1) return;
            try
            {
                DetectFace();
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
            }
            finally
            {
                // Reset in finally so that an exception cannot leave the guard set and make every
                // later tick skip.
                _ticking = 0;
            }
        }

        /// <summary>
        /// The overlay is cleared synchronously before capturing, so boxes from the last frame
        /// never stay next to new ones. One box is drawn per detected face. With isshowinfo, the
        /// still is stored and the face count decides the error: two faces shows the more-than-one
        /// message, one clears the error, and none or a failed detection shows the no-valid-face
        /// message.
        /// </summary>
        private void DetectFace(bool isshowinfo = false)
        {
            _win.RectGrid.Dispatcher.Invoke(new Action(() =>
            {
                _win.RectGrid.Children.Clear();
            }));

            var bitmap = GetCapture();
            if (bitmap == null)
            {
                if (isshowinfo)
                {
                    IsFaceError = Visibility.Visible;
                    FaceErrorInfo = "截图失败！";
                }
                return;
            }

            // A failed detection is only logged, and no boxes are drawn. With isshowinfo, ret.Data
            // is then null and the no-face branch below reports it.
            var ret = arcsoft.FaceApi.AFDHelper.DetectFace(bitmap, App.Face_APPID, App.Face_FDKKEY);
            if (ret.Code != 0 || ret.Data == null)
            {
                App.Logger.Error("人脸签到，人脸检测时调用虹软接口失败！");
            }
            else
            {
                foreach (var item in ret.Data)
                {
                    Addfacerect(item, _ratio);
                }
            }

            if (isshowinfo)
            {
                // Stored even when the face count is wrong. RegisterCommand's IsFaceError
                // condition is what keeps such a capture from being submitted.
                _capture64 = ImageHelper.CompressFaceImageToBase64(bitmap, 400, 400);
                if (ret.Data?.Length > 1)
                {
                    IsFaceError = Visibility.Visible;
                    FaceErrorInfo = "检测到人脸超过一个！";
                }
                else if (ret.Data?.Length == 1)
                {
                    IsFaceError = Visibility.Collapsed;
                }
                else
                {
                    IsFaceError = Visibility.Visible;
                    FaceErrorInfo = "没有检测到有效人脸！";
                }
            }
            // Only the cropped bitmap is disposed here. The camera frame it came from is disposed
            // inside GetCapture.
            bitmap.Dispose();
        }

        /// <summary>
        /// Crop pixels per overlay unit, that is, the crop side divided by 216. For a 640x480
        /// frame, _size is 432 and _ratio is 2, so a face with left 100 and width 80 is drawn at
        /// margin 50 with width 40.
        /// </summary>
        private double _ratio = 1;
        /// <summary>
        /// Box creation is queued with BeginInvoke, after the synchronous clear in DetectFace, so
        /// the dispatcher runs the clear before these adds. The "rectborder" style comes from the
        /// window's resources.
        /// </summary>
        void Addfacerect(FaceInfo faceInfo, double newratio)
        {
            _win.RectGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                Border rect = new Border
                {
                    Style = (Style)_win.FindResource("rectborder"),
                    Margin = new Thickness(faceInfo.left / newratio, faceInfo.top / newratio, 0, 0),
                    Width = (faceInfo.right - faceInfo.left) / newratio,
                    Height = (faceInfo.bottom - faceInfo.top) / newratio
                };
                _win.RectGrid.Children.Add(rect);
            }));
        }

        /// <summary>
        /// A frame older than 3 seconds counts as a lost camera. The icon is set to off, the camera
        /// is restarted, ticks slow to 4000 ms, and null is returned. Otherwise the interval
        /// returns to 300 ms.
        /// </summary>
        private System.Drawing.Bitmap GetCapture()
        {
            //截取时间是否超时
            var lastCapturetime = _win.FrameTime;
            if ((DateTime.Now - lastCapturetime).TotalSeconds > 3)
            {
                FreshDeviceIcon(false);
                _win.ReStartCamera(true);
                _facetimer.Interval = 4000;
                return null;
            }
            _facetimer.Interval = 300;
            // The frame is disposed when the block ends. The caller owns the cropped bitmap
            // returned from inside it.
            using (var photo = _win.TakePicture())
            {
                if (photo == null) return null;
                if (_size == 0)
                {
                    // Takes a centred square of 216/240 of the shorter side. For 640x480: _size =
                    // 480*216/240 = 432, _offy = 24, and _offx = (640-480+48)/2 = 104, which
                    // equals (640-432)/2.
                    if (photo.Width > photo.Height)
                    {
                        _size = (int)(photo.Height * 216d / 240);
                        _offy = (int)(photo.Height * 12d / 240);
                        _offx = (photo.Width - photo.Height + _offy * 2) / 2;
                    }
                    else
                    {
                        _size = (int)(photo.Width * 216d / 240);
                        _offx = (int)(photo.Width * 12d / 240);
                        _offy = (photo.Height - photo.Width + _offx * 2) / 2;
                    }
                    _ratio = _size * 1.0 / 216;
                }
                return ImageHelper.CaptureImageToBitmap(photo, _offx, _offy, _size, _size);
            }
        }

        /// <summary>
        /// 根据关键字查询参会者(注册)
        /// </summary>
        private void SearchEnroll()
        {
            // The previous record and its state are replaced before the query, so a failed query
            // leaves nothing signable; a reply with no rows ends in the not-found state.
            CurrentEnroll = new EnrollDetailDto();
            SearchState = SearchResultEnum.暂无信息;
            var searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord(2, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, KeyWord, null, null, null, null);
            // A failed status shows the server message, clears the keyword and ends in not found.
            if (searchlistDto.Status != 1)
            {
                ErrorInfo = searchlistDto.Message;
                KeyWord = string.Empty;
                SearchState = SearchResultEnum.未检索到;
            }
            else
            {
                // With several matches the keyword is cleared and the list dialog is opened on the
                // UI thread with the "registerface" token. The chosen guest then arrives through
                // the messenger handler registered in the constructor.
                if (searchlistDto.Data.Count > 1)
                {
                    ErrorInfo = "";
                    KeyWord = string.Empty;
                    SearchState = SearchResultEnum.暂无信息;
                    UiInvoke(() =>
                    {
                        SearchGuestlistDialog dialog = new SearchGuestlistDialog(searchlistDto.Count, searchlistDto.Data, "registerface");
                        dialog.Show(null, true);
                    });
                }
                else
                {
                    if (searchlistDto.Data.Count == 1)
                    {
                        CurrentEnroll = searchlistDto.Data[0];
                        if ((CurrentEnroll.Head ?? "") == "")
                        {
                            var path = "/Contents/Face/暂无头像.png";
                            var image = new BitmapImage(new Uri("pack://application:,,," + path, UriKind.Absolute));
                            CurrentEnroll.HeadImage64 = ImageHelper.Base64(image);
                        }
                        else
                        {
                            // The download runs in the background, so until it completes the
                            // record is shown with whatever HeadImage64 it already carries.
                            // SearchState is set to 检索成功 below without waiting.
                            InitHeadData();
                        }
                        OnPropertyChanged(() => CurrentEnroll);
                        SearchState = SearchResultEnum.检索成功;
                        KeyWord = string.Empty;
                    }
                    else
                    {
                        ErrorInfo = "未检索到信息！";
                        SearchState = SearchResultEnum.未检索到;
                    }
                }
            }
        }

        /// <summary>
        /// async void, so callers do not wait and nothing observes exceptions from the download.
        /// The record is captured locally, so the image is written to the object that was current
        /// when the download started.
        /// </summary>
        private async void InitHeadData()
        {
            var enroll = CurrentEnroll;
            await Task.Run(() =>
            {
                enroll.HeadImage64 = HttpsImageHelper.GetImage64(enroll.Head);
                // A guest cancelled, registered or replaced during the download keeps its new state.
                if (enroll != CurrentEnroll) return;
                // This notification and the SearchState change below are raised from the pool
                // thread that ran the download.
                OnPropertyChanged(() => CurrentEnroll);
                SearchState = SearchResultEnum.检索成功;
            });
        }

        /// <summary>
        /// Checks run in order: jurisdiction, confirmation to overwrite an existing face,
        /// confirmation of a repeat sign-in when IsSign is set, and the optional print. Any refusal
        /// or print failure returns before FaceRegister is called.
        /// </summary>
        private void RegisterInvoke()
        {
            if (CurrentEnroll.Jurisdiction != 1)
            {
                if ((CurrentEnroll.SignInPoint ?? "") == "")
                {
                    CurrentEnroll.SignInPoint = $"该签到点没有权限对【{CurrentEnroll.Group_Name}】组的来宾进行签到！";
                }
                KMessageBox.Alert(CurrentEnroll.SignInPoint, null, AlterIcon.Alarm);
                return;
            }
            if (CurrentEnroll.Is_Face_Registered)
            {
                if (!KMessageBox.Confirm("是否覆盖旧头像，录入新头像？"))
                {
                    return;
                }
            }
            if (CurrentEnroll.Signer_Number > 0 && IsSign)
            {
                if (!KMessageBox.Confirm("该嘉宾已签到，是否重复签到？"))
                {
                    return;
                }
            }

            // Printing runs before the registration call. Only 打印成功 continues, and it also records
            // the print status on the server.
            if(IsPrint)
            {
                var result = PrintCardHelper.PrintLabel(CurrentEnroll, App.FieldList);
                if (result.Code == PrintCodeEnum.打印成功)
                {
                    NewRestHelper.Instance.UpdatePrintStatus(CurrentEnroll.Id.ToString());
                }
                else
                {
                    if (result.Code == PrintCodeEnum.已取消)
                    {
                        KMessageBox.Alert($"打印操作被取消，制证操作取消！", null, AlterIcon.Failed);
                        return;
                    }
                    else
                    {
                        //提示错误信息
                        ExceptionDialog dialog = new ExceptionDialog($"{result.Code.ToString()}，取消制证！");
                        dialog.Show(null, false);
                        return;
                    }
                }
            }

            // registerResult starts as an empty result, so if the call inside the loading wrapper never
            // assigns it, the status check fails.
            HttpResult<EnrollDetailDto> registerResult = new HttpResult<EnrollDetailDto>();
            KLoading.Show(() =>
            {
                var starttime = DateTime.Now;
                // Sends the captured still and the IsSign flag for the current record and sign
                // point.
                registerResult = NewRestHelper.Instance.FaceRegister(App.MeetingId, CurrentEnroll.Id.ToString(),App.SignPoint.Signer_Drop_Id, _capture64, IsSign, true);
                var endtime = DateTime.Now;
                var span = (endtime - starttime).TotalMilliseconds;
                Console.WriteLine("Register:" + span);
                // Pads the loading display to at least 1500 ms. A call that takes 400 ms sleeps
                // for another 1100 ms.
                if (span < 1500)
                {
                    Thread.Sleep((int)(1500 - span));
                }
            }, "注册人脸...");
            if (registerResult.Status == 1)
            {
                ToastMessage toast = new ToastMessage { Icon = AlterIcon.Success, Message = $"参会者[{CurrentEnroll.User_Name}]头像采集成功!" };
                if (IsSign)
                {
                    // The local counters are raised to match the server update, so a later
                    // registration of the same object sees it as already signed in and printed.
                    CurrentEnroll.Signer_Number++;
                    toast.Message += "签到成功！";
                }
                if (IsPrint)
                {
                    CurrentEnroll.Print_Status++;
                    toast.Message += "打印参会证成功！";
                }
                CurrentEnroll.HeadImage64 = _capture64;
                OnPropertyChanged(() => CurrentEnroll);
                MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                // The step is reset first, which stops the timer and clears the overlay. The
                // record and state are then written to their fields directly, so no change
                // notification is raised for CurrentEnroll or SearchState.
                CurrentStep = RegisterStepEnum.SearchGuest;
                _currentenroll = null;
                _searchstate = SearchResultEnum.未检索到;
                IsSignable = false;
                Console.WriteLine("Step:" + CurrentStep);
            }
            else
            {
                KMessageBox.Alert(registerResult.Message, null, AlterIcon.Failed);
            }
        }

        public override void Cleanup()
        {
            // Set before stopping the timer, so any tick or queued icon update that runs
            // afterwards sees it and does nothing.
            _iscleaned = true;
            _facetimer.Stop();
            _win?.CloseVideo();
            base.Cleanup();
        }
    }
}
