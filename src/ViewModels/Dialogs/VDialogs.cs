/*
 * View models for the sign-in dialogs, which read shared state from static App fields such as
 * FieldList, SignPoint, AttachItems, SignMode, CurrentUser and MeetingId. A search-result dialog
 * turns enrollment records into display rows and, on confirm, sends the chosen record to the page
 * picked by a token. A sign-point picker sends its choice to VMain. Two result dialogs can count
 * down and close their own window. The add-guest form loads groups and tickets when its Loaded
 * command runs, checks a face photo when in face mode, validates the input and posts it over REST.
 * Results go back to other view models through MessengerInstance.Notify.
 */
namespace Callator.Huiwu.ViewModels.Dialogs
{
    using Commands;
    using GalaSoft.MvvmLight.Messaging;
    using Common;
    using Controls;
    using Core;
    using Core.Dtos;
    using Core.Enums;
    using Core.Helper;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// 查询参会者弹窗
    /// </summary>
    public class VSearchGuestlistDialog : VBase
    {
        /// <summary>
        /// 按钮文字
        /// </summary>
        public string BtnText
        {
            get; set;
        }

        /// <summary>
        /// 搜索条数文字
        /// </summary>
        public string TxtCount { get; set; }

        /// <summary>
        /// Set only in the constructor, with no change notification: Visible when the total count
        /// exceeds five, which means some records are not shown.
        /// </summary>
        public Visibility IsShowTips { get; set; }


        /// <summary>
        /// 选中的参会者
        /// </summary>
        public List<SignerEnrollDynDto> GuestList { get; }

        /// <summary>
        /// 签到命令
        /// </summary>
        public ICommand SignInCommand { get; }

        /// <summary>
        /// count is the total number of matches, while list holds the records to display. token
        /// sets the button text and decides which view model gets the confirmed record. The default
        /// "确认" matches neither branch, so BtnText stays null for it.
        /// </summary>
        public VSearchGuestlistDialog(int count, List<EnrollDetailDto> list, string token = "确认")
        {
            if (token == "signIn" || token == "signInFace")
            {
                this.BtnText = "确认签到";
            }
            else if (token == "witecard" || token == "registerface")
            {
                this.BtnText = "确认";
            }
            // The parameter itself is reassigned, so the SignInCommand closure also sees only
            // these five records when it maps a checked row back to its record.
            if (list.Count > 5)
                list = list.Take(5).ToList();
            // Example: count 12 with 20 records gives "查询结果：总共12条记录，当前显示前5条", because list.Count
            // is 5 after trimming.
            TxtCount = "查询结果：总共" + count + "条记录，当前显示前" + list.Count + "条";
            if (count > 5)
                IsShowTips = Visibility.Visible;
            else
                IsShowTips = Visibility.Hidden;
            GuestList = new List<SignerEnrollDynDto>();
            list.ForEach(n =>
            {
                // Fixed columns come first, keyed by display title. Configured fields are added
                // after them and status columns go last, so the dictionary's insertion order
                // follows that sequence.
                var columns = new Dictionary<string, string>
                {
                    {"姓名",n.User_Name},
                    {"手机号",n.Phone},
                    {"座位号",n.Seat_Num},
                    {"组别",n.Group_Name},
                    {"票种",n.Ticket_Product_Name }
                };
                // These values are looked up below by the lower-cased NameEn of each configured
                // field.
                var fieldValues = EnrollShowColsHelper.GetEnrollKeyValue(n);
                foreach (var item in App.FieldList)
                {
                    // Name and phone already appear in the fixed columns, and textarea fields are
                    // left out of the row entirely.
                    if (item.NameEn.ToLower() == "user_name" || item.NameEn.ToLower() == "phone" || item.Type == FiledTypeEnum.Textarea)
                        continue;
                    // Keys are lower-cased titles. This check keeps a configured field whose title
                    // matches a fixed column (for example 座位号) from making Add throw, and the
                    // fixed value wins. A field with no value gets an empty string.
                    if (!columns.ContainsKey(item.Title.ToLower()))
                    {
                        var txt = "";
                        if (fieldValues.Keys.Contains(item.NameEn.ToLower()))
                            txt = fieldValues[item.NameEn.ToLower()];
                        columns.Add(item.Title.ToLower(), txt);
                    }
                }
                // Signer_Number below 1 means not signed in. In the line after next, a null or
                // empty RFID means no badge has been made.
                columns.Add("是否签到", n.Signer_Number < 1 ? "未签到" : "已签到");
                columns.Add("是否打印", n.Print_Status < 1 ? "未打印" : "已打印");
                columns.Add("是否制证", (n.RFID ?? "") == "" ? "未制证" : "已制证");
                // id is the record Id as a string. SignInCommand compares it with Id.ToString() to
                // find the original EnrollDetailDto.
                GuestList.Add(new SignerEnrollDynDto
                {
                    id = n.Id.ToString(),
                    groupCode = n.Group_Id.ToString(),
                    groupName = n.Group_Name,
                    qr_id = n.Signer_Code,
                    Extends = columns
                });
            });
            // Execute takes the first checked row, maps it back to its record by id and notifies
            // the view model chosen by token. It does nothing if no row is checked or no record
            // matches. CanExecute is true only while some row is checked.
            SignInCommand = new RelayCommand(() =>
            {
                var current = this.GuestList?.FirstOrDefault(n => n.IsChecked);
                if (current == null) return;
                var dto = list.FirstOrDefault(t => t.Id.ToString() == current.id);
                if (dto == null) return;
                // This if is separate from the chain below. For "signIn" none of the later tests
                // match, so exactly one message is sent for each known token.
                if (token == "signIn")
                {
                    MessengerInstance.Notify<EnrollDetailDto, VSignIn>(dto, token);
                }
                if (token == "signInFace")
                    MessengerInstance.Notify<EnrollDetailDto, Face.ViewModels.VSignInFace>(dto, token);
                else if (token == "witecard")
                    MessengerInstance.Notify<EnrollDetailDto, VWriteCard>(dto, token);
                else if (token == "registerface")
                {
                    MessengerInstance.Notify<EnrollDetailDto, Face.ViewModels.VRegisterFace>(dto, token);
                }

            }
            , () =>
            {
                return this.GuestList?.Any(n => n.IsChecked) ?? false;
            });
        }
    }
    /// <summary>
    /// Lets the user pick a sign point from a list and reports the choice to VMain.
    /// </summary>
    public class VSelectSignPoint : VBase
    {
        private ObservableCollection<SignPointDto> _pointlist;
        private SignPointDto _selectPoint;

        /// <summary>
        /// 保存
        /// </summary>
        public ICommand SaveCommand { get; }

        public ObservableCollection<SignPointDto> PointList
        {
            get { return _pointlist; }
            set
            {
                this._pointlist = value;
                this.OnPropertyChanged(() => this.PointList);
            }
        }

        public SignPointDto SelectPoint
        {
            get { return _selectPoint; }
            set
            {
                this._selectPoint = value;
                this.OnPropertyChanged(() => this.SelectPoint);
            }
        }

        /// <summary>
        /// The command is created before PointList is filled. The current App.SignPoint is
        /// preselected by matching Signer_Drop_Id. With no match SelectPoint stays null, which
        /// keeps Save disabled until the user picks one.
        /// </summary>
        public VSelectSignPoint(List<SignPointDto> list,Action action)
        {
            this.SaveCommand = new RelayCommand(() =>
            {
                // VMain is notified first with the "signpointSelect" token, and only then does the
                // caller's action run.
                this.MessengerInstance.Notify<SignPointDto, VMain>(this.SelectPoint, "signpointSelect");
                action?.Invoke();
            }, () =>
            { 
                // Saving needs a selected point whose Signer_Drop_Id is non-empty.
                return !string.IsNullOrEmpty(this.SelectPoint?.Signer_Drop_Id);
            });

            this.PointList = new ObservableCollection<SignPointDto>(list);
            
            if (App.SignPoint != null)
            {
                this.SelectPoint = this.PointList.FirstOrDefault(m => m.Signer_Drop_Id == App.SignPoint.Signer_Drop_Id);
            }
        }
    }
    /// <summary>
    /// Shows a sign-in outcome with an image, a title and a message. It can optionally close itself
    /// after a three-second countdown.
    /// </summary>
    public class VSignInResultDialog : VBase
    {
        /// <summary>
        /// Backing field for BtnText, which raises change notification because the countdown
        /// rewrites it every second.
        /// </summary>
        private string _btntxt;
        #region properties
        public string TitleTxt
        {
            get; set;
        }
        public string ImgSource
        {
            get; set;
        }
        public string ContentText
        {
            get; set;
        }
        public ICommand CancelCommand { get; }

        public string BtnText
        {
            get { return this._btntxt; }
            set
            {
                this._btntxt = value;
                this.OnPropertyChanged(() => this.BtnText);
            }
        }
        /// <summary>
        /// Ticks once per second. With _count starting at 3, the window closes on the third tick.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        private int _count = 3;
        #endregion

        /// <summary>
        /// result picks the image: UnFound and Fail share one picture, and any other value leaves
        /// ImgSource null. istimer switches between countdown text and fixed text. TitleTxt,
        /// ImgSource and ContentText raise no change notification and are set only here.
        /// </summary>
        public VSignInResultDialog(GlobleEnums.SignResult result, string titletxt, string msg, bool istimer = false)
        {
            this.TitleTxt = titletxt;
            this.ContentText = msg;
            switch (result)
            {
                case GlobleEnums.SignResult.UnFound:
                    this.ImgSource = "/Callator.Huiwu;component/Contents/Dialog/未检索.png";
                    break;
                case GlobleEnums.SignResult.Success:
                    this.ImgSource = "/Callator.Huiwu;component/Contents/Dialog/成功大.png";
                    break;
                case GlobleEnums.SignResult.Fail:
                    this.ImgSource = "/Callator.Huiwu;component/Contents/Dialog/未检索.png";
                    break;
                default:
                    break;
            }
            // The button closes through KDialog.CloseDialog(false), while the countdown closes the
            // Element window directly.
            this.CancelCommand = new RelayCommand(() =>
            {

                KDialog.CloseDialog(false);
            }, () => true);
            if (istimer)
            {
                // Trace: the text starts at "确认（3S后关闭）". Tick one shows 2, tick two shows 1, and
                // tick three reaches 0, stops the timer and closes, so 0 is never displayed.
                this.BtnText = "确认（" + _count + "S后关闭）";
                _timer.Tick += (sender, e) =>
                {
                    _count--;
                    if (_count == 0)
                    {
                        _timer.Stop();
                        (this.Element as KWindow)?.Close();
                    }
                    else
                        this.BtnText = "确认（" + _count + "S后关闭）";
                };
                _timer.Start();
            }
            else
            {
                // Without a countdown, Fail shows "确定" and every other result shows "确认".
                if (result == GlobleEnums.SignResult.Fail)
                    this.BtnText = "确定";
                else
                    this.BtnText = "确认";
            }
        }

        /// <summary>
        /// A started DispatcherTimer keeps raising Tick until stopped, so it is stopped here before
        /// base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _timer.Stop();
            base.Cleanup();
        }
    }
    /// <summary>
    /// Shows a guest's details in two lists and always closes itself after three seconds.
    /// </summary>
    public class VSignInwithInfoDialog : VBase
    {
        private string _btntxt;
        public EnrollDetailDto Guest
        {
            get;
        }
        public ICommand CancelCommand
        {
            get;
        }

        public string BtnText
        {
            get { return this._btntxt; }
            set
            {
                this._btntxt = value;
                this.OnPropertyChanged(() => this.BtnText);
            }
        }

        public List<ListItemDto> EnrollShowList { get; set; }
        public List<ListItemDto> EnrollShowList2 { get; set; }

        private readonly DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        private int _count = 3;
        public VSignInwithInfoDialog(EnrollDetailDto dto)
        {
            Guest = dto;
            // The "3" in this text mirrors the starting value of _count, so changing one means
            // changing the other.
            this.BtnText = "确认（3S后关闭）";
            // The helper splits the guest's fields into an upper list and a lower list for
            // display.
            this.EnrollShowList = EnrollShowColsHelper.GetUpListItems(dto);
            this.EnrollShowList2 = EnrollShowColsHelper.GetDownListItems(dto);
            this.CancelCommand = new RelayCommand(() =>
            {
                // The button closes through SystemCommands.CloseWindowCommand with null parameter
                // and target, not through the countdown's path.
                Commands.SystemCommands.CloseWindowCommand.Execute(null, null);
            }, () =>
            { return true; });
            // Same countdown as VSignInResultDialog: the text goes 3, 2, 1, and the window closes
            // on the third tick.
            _timer.Tick += (sender, e) =>
            {
                _count--;
                if (_count == 0)
                {
                    _timer.Stop();
                    (this.Element as KWindow)?.Close();
                }
                else
                    this.BtnText = "确认（" + _count + "S后关闭）";
            };
            _timer.Start();
        }

        /// <summary>
        /// Stops the timer so a pending countdown cannot fire after cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _timer.Stop();
            base.Cleanup();
        }
    }

    /// <summary>
    /// Form for adding a guest on site. It needs a name, a phone and a group, plus an ID card and a
    /// ticket when AttachItems asks for them, and a single-face photo in face mode.
    /// </summary>
    public class VAddGuestDialog : VBase
    {
        private string _errorinfo = string.Empty;
        private EnrollDetailDto _enrollDto;
        private ObservableCollection<MeetingGuestGroupDto> _groupList;
        private MeetingGuestGroupDto _currentSelectGroup;
        private ObservableCollection<MeetingTicketDto> _ticketList;
        private MeetingTicketDto _currentSelectTicket;
        /// <summary>
        /// The error label starts hidden. Each action clears it first and shows it on the first
        /// problem found.
        /// </summary>
        private Visibility _errorVisible = Visibility.Hidden;
        private bool _submitBtnIsEnabled;

        public string ErrorInfo
        {
            get
            {
                return _errorinfo;
            }
            set
            {
                _errorinfo = value;
                this.OnPropertyChanged(() => this.ErrorInfo);
            }
        }
        public Visibility ErrorVisible
        {
            get => _errorVisible;
            set
            {
                _errorVisible = value;
                this.OnPropertyChanged(() => this.ErrorVisible);
            }
        }

        public EnrollDetailDto EnrollDto
        {
            get
            {
                return _enrollDto;
            }
            set
            {
                _enrollDto = value;
                this.OnPropertyChanged(() => this.EnrollDto);
            }
        }

        /// <summary>
        /// 参会组别
        /// </summary>
        public ObservableCollection<MeetingGuestGroupDto> GroupList
        {
            get => _groupList; set
            {
                _groupList = value;
                this.OnPropertyChanged(() => this.GroupList);
            }
        }

        /// <summary>
        /// 选择的组别
        /// </summary>
        public MeetingGuestGroupDto CurrentSelectGroup
        {
            get { return _currentSelectGroup; }
            set
            {
                _currentSelectGroup = value;
                this.OnPropertyChanged(() => this.CurrentSelectGroup);
            }
        }

        /// <summary>
        /// 参会票种
        /// </summary>
        public ObservableCollection<MeetingTicketDto> TicketList
        {
            get => _ticketList; set
            {
                _ticketList = value;
                this.OnPropertyChanged(() => this.TicketList);
            }
        }

        /// <summary>
        /// 选择的票种
        /// </summary>
        public MeetingTicketDto CurrentSelectTicket
        {
            get { return _currentSelectTicket; }
            set
            {
                _currentSelectTicket = value;
                this.OnPropertyChanged(() => this.CurrentSelectTicket);
            }
        }

        public int ErrorCount { get; set; }
        /// <summary>
        /// 提交按钮是否可用
        /// </summary>
        public bool SubmitBtnIsEnabled
        {
            get { return _submitBtnIsEnabled; }

            set
            {
                _submitBtnIsEnabled = value;
                this.OnPropertyChanged(() => this.SubmitBtnIsEnabled);
            }
        }

        public AttachedItemsDto AddItem { get; set; }

        public ICommand SubmitGuestFormCommand { get; }
        public ICommand LoadedCommand { get; }

        public Visibility IsFaceMode { get; set; }
        public ICommand UpLoadFaceImage { get; }
        /// <summary>
        /// Gate read by IsValidateOk. Outside face mode it is true from the start. In face mode it
        /// becomes true only when a detected photo contains exactly one face.
        /// </summary>
        public bool IsFaceOk = false;
        /// <summary>
        /// Starts with a placeholder head image encoded as base64 and shows the face controls only
        /// when App.SignMode is Face.
        /// </summary>
        public VAddGuestDialog()
        {
            ErrorVisible = Visibility.Hidden;
            ErrorInfo = "";
            this.EnrollDto = new EnrollDetailDto();
            // The path is built from the process working directory, so the placeholder is found
            // only when the app runs from its own folder.
            var pic = System.Environment.CurrentDirectory + "\\Contents\\Images\\暂无头像.png";
            this.EnrollDto.HeadImage64 = Core.Helper.ImageHelper.Base64(pic);
            if (App.SignMode == SignInMode.Face)
                this.IsFaceMode = Visibility.Visible;
            else
            {
                this.IsFaceOk = true;
                this.IsFaceMode = Visibility.Collapsed;
            }

            this.AddItem = App.AttachItems;
            // Clears old errors, lets the user pick an image, stores
            // ImageHelper.GetSameWidHeiImage's result as HeadImage64, then runs face detection.
            // Cancelling the file dialog leaves everything unchanged.
            this.UpLoadFaceImage = new RelayCommand(() =>
            {
                this.ErrorVisible = Visibility.Hidden;
                this.ErrorInfo = "";
                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "图片文件(*.jpeg;*.png;*.jpg)|*.jpeg;*.png;*.jpg"
                };
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                this.EnrollDto.HeadImage64 = Core.Helper.ImageHelper.GetSameWidHeiImage(openFileDialog.FileName);
                Console.WriteLine(this.EnrollDto.HeadImage64.Length);
                // Replacing a property on the same EnrollDto does not notify on its own, so the
                // change is raised here by hand.
                this.OnPropertyChanged(() => this.EnrollDto);
                //检测人脸
                var rst = arcsoft.FaceApi.AFDHelper.DetectFace(openFileDialog.FileName, App.Face_APPID, App.Face_FDKKEY);
                // Any nonzero code clears IsFaceOk and is logged. Only the missing-DLL message
                // raises an alert; other failures leave the error label hidden.
                if (rst.Code != 0)
                {
                    IsFaceOk = false;
                    App.Logger.Error("人脸签到，人脸检测时调用虹软接口失败！");
                    //是文件丢失，直接提示报错
                    if (rst.ErrorMsg == "Dll不存在或者依赖文件缺失！")
                    {
                        KMessageBox.Alert(rst.ErrorMsg, this.Element as KWindow, AlterIcon.Alarm);
                        return;
                    }
                }
                else
                {
                    // Face count decides the outcome: 0 shows "no face", 1 accepts the photo, and
                    // more than 1 shows "several faces".
                    if (rst.Data.Length == 0)
                    {
                        IsFaceOk = false;
                        this.ErrorVisible = Visibility.Visible;
                        this.ErrorInfo = "上传图像无效，没有检测到人脸！";
                    }
                    else
                        if (rst.Data.Length == 1)
                        IsFaceOk = true;
                    else
                        if (rst.Data.Length > 1)
                    {
                        IsFaceOk = false;
                        this.ErrorVisible = Visibility.Visible;
                        this.ErrorInfo = "上传图像无效，检测到多张人脸！";
                    }
                }
            });
            // InitData runs only when LoadedCommand executes, so GroupList and TicketList stay
            // null until then.
            this.SubmitGuestFormCommand = new RelayCommand(this.SubmitGuestForm, this.IsValidateOk);

            this.LoadedCommand = new RelayCommand(this.InitData);
        }
        /// <summary>
        /// Loads the groups, and the tickets when tickets are sold, filtering each by sign point in
        /// opposite cases. It assumes App.SignPoint and App.CurrentUser are set.
        /// </summary>
        private void InitData()
        {
            var pointid = App.SignPoint.Signer_Drop_Id;
            // Role_Type 1 users and PreReg points see groups for all points; everyone else sees
            // only the current point's groups.
            if (App.CurrentUser.Role_Type == 1 || App.SignPoint.Signer_Type == PointTypeEnum.PreReg)
            {
                pointid = null;
            }
            var list = NewRestHelper.Instance.GetGroupList(App.MeetingId, pointid);
            // Groups are shown in ascending Code order.
            list = list.OrderBy(m => m.Code).ToList();
            this.GroupList = new ObservableCollection<MeetingGuestGroupDto>(list);

            if (App.AttachItems.Is_SaleTicket)
            {
                pointid = null;
                // Tickets are filtered the other way round: by the current point only for a user
                // other than Role_Type 1 at a PreReg point, and unfiltered otherwise.
                if (App.CurrentUser.Role_Type != 1 && App.SignPoint.Signer_Type == PointTypeEnum.PreReg)
                {
                    pointid = App.SignPoint.Signer_Drop_Id;
                }
                this.TicketList = new ObservableCollection<MeetingTicketDto>(NewRestHelper.Instance.GetTicketList(App.MeetingId, pointid));
            }
        }

        /// <summary>
        /// Cheap presence checks that enable the submit button. Format rules are checked later in
        /// SubmitGuestForm. Example: with Is_Identity on and Card_Id empty, the result is false
        /// even if everything else is filled.
        /// </summary>
        private bool IsValidateOk()
        {
            bool ret = !string.IsNullOrEmpty(this.EnrollDto.User_Name) && !string.IsNullOrEmpty(this.EnrollDto.Phone)
               && this.IsFaceOk && this.CurrentSelectGroup != null;
            if (App.AttachItems.Is_Identity)
            {
                if (string.IsNullOrEmpty(this.EnrollDto.Card_Id))
                {
                    ret = false;
                }
            }
            if (App.AttachItems.Is_SaleTicket)
            {
                if (this.CurrentSelectTicket == null)
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks name, phone, ID card (when required), company and position in that order. The
        /// first failure shows its message and stops before any request is sent.
        /// </summary>
        private void SubmitGuestForm()
        {
            this.ErrorVisible = Visibility.Hidden;
            this.ErrorInfo = "";
            string result = "";
            // Name must be 1 to 50 characters with the final flag false. Company and position
            // below allow 0 to 50 and 0 to 20 with the flag true.
            if (!VerifyHelper.IsLength(this.EnrollDto.User_Name, 1, 50, out result, false))
            {
                this.ErrorInfo = "姓名输入有误," + result;
                this.ErrorVisible = Visibility.Visible;
                return;
            }

            // The trimmed copy is both checked and sent in paras below.
            var phone = this.EnrollDto.Phone?.Trim() ?? string.Empty;
            if (!VerifyHelper.IsPhone(phone))
            {
                this.ErrorInfo = "请输入正确的手机号!";
                this.ErrorVisible = Visibility.Visible;
                return;
            }

            // The trimmed card number is checked only when Is_Identity is set. The payload trims
            // Card_Id again on its own.
            var cardid = this.EnrollDto.Card_Id?.Trim() ?? string.Empty;
            if (App.AttachItems.Is_Identity)
            {
                if (!VerifyHelper.isIDCard(cardid))
                {
                    this.ErrorInfo = "请输入正确的身份证号!";
                    this.ErrorVisible = Visibility.Visible;
                    return;
                }
            }
            if (!VerifyHelper.IsLength(this.EnrollDto.Company, 0, 50, out result, true))
            {
                this.ErrorInfo = "公司名称输入有误," + result;
                this.ErrorVisible = Visibility.Visible;
                return;
            }

            if (!VerifyHelper.IsLength(this.EnrollDto.Position, 0, 20, out result, true))
            {
                this.ErrorInfo = "职位输入有误," + result;
                this.ErrorVisible = Visibility.Visible;
                return;
            }

            // Group_Id and Ticket_Product_Id use ?. so a missing selection becomes null. Source is
            // always 2 for this form.
            var paras = new InsertEnrollDto
            {
                Group_Id = CurrentSelectGroup?.Id,
                Meeting_Id = App.MeetingId,
                User_Name = this.EnrollDto.User_Name,
                Company = this.EnrollDto.Company,
                Position = this.EnrollDto.Position,
                Phone = phone,
                Card_Id = this.EnrollDto.Card_Id?.Trim(),
                Source = 2,
                Ticket_Product_Id = this.CurrentSelectTicket?.Id
            };

            // addResult starts as an empty HttpResult and is filled by whichever branch runs.
            var addResult = new HttpResult();
            // Only face mode sends the head image. It runs inside KLoading and waits at least 1500
            // ms; for example, a 400 ms call is followed by a 1100 ms sleep. Other modes call
            // AddGuest directly with no head image.
            if (App.SignMode == SignInMode.Face)
            {
                paras.head = this.EnrollDto.HeadImage64;
                // addResult is read right after Show, so Show must return only after this action has
                // run.
                KLoading.Show(() =>
                {
                    DateTime start = DateTime.Now;
                    addResult = NewRestHelper.Instance.AddGuest(paras);
                    var span = (DateTime.Now - start).TotalMilliseconds;
                    if (span < 1500)
                    {
                        System.Threading.Thread.Sleep((int)(1500 - span));
                    }
                }, "正在添加...");
            }
            else
            {
                addResult = NewRestHelper.Instance.AddGuest(paras);
            }
            // On success the dialog closes, VMain shows a toast, and VParticipants and VSignIn get
            // "refresh_list" and "apply". On failure the dialog stays open and shows the server's
            // message.
            if (addResult.IsSuccess)
            {
                KDialog.CloseDialog(false);

                ToastMessage toast = new ToastMessage { Icon = AlterIcon.Success, Message = "添加参会者[" + this.EnrollDto.User_Name + "]成功!" };
                this.MessengerInstance.Notify<ToastMessage, VMain>(toast, "showtoast");
                this.MessengerInstance.Notify<VParticipants>("refresh_list");
                this.MessengerInstance.Notify<VSignIn>("apply");
            }
            else
            {
                this.ErrorVisible = Visibility.Visible;
                this.ErrorInfo = "操作失败！ " + addResult.Message;
            }
        }
    }
}
