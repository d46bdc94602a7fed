/*
 * Drives a three-step card issuing screen: find a guest, bind an RFID card read from a reader
 * (optionally printing a label and signing the guest in), then finish. Every assignment to
 * CurrentWriteStep reapplies the step's images, texts and controls through InitUIElement, and
 * NextCommand moves between steps. The reader is started on a pool thread. Its callbacks are
 * marshalled to the UI thread and ignored once isCleanUped is set. LoadedCommand has to run before
 * any step change, because it supplies the view and reader that the step logic uses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core;
using Callator.Huiwu.Core.CardReader;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    public class VWriteCard : VBase
    {
        public ICommand SearchCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand LoadedCommand { get; set; }
        public ICommand AddGuestCommand { get; }
        public ICommand SelectPointCommand { get; }

        public VWriteCard()
        {
            // Search is allowed only when the backing keyword holds non-whitespace text.
            SearchCommand = new RelayCommand(() => { ManualSearch(); }, () => !string.IsNullOrWhiteSpace(_keyword));
            // Going back to search clears keyword, card id and guest through InitUIElement, and
            // stops the reader. Back is disabled while already searching.
            BackCommand = new RelayCommand(() =>
            {
                CurrentWriteStep = WriteCardStep.SearchGuest;
                StopReader();
            }, () => CurrentWriteStep != WriteCardStep.SearchGuest);
            NextCommand = new RelayCommand(() =>
            {
                // A guest who already has an RFID needs confirmation before a new card is issued.
                if(CurrentWriteStep == WriteCardStep.SearchGuest)
                {
                    if(!string.IsNullOrEmpty(CurrentGuest.RFID))
                    {
                        if (!KMessageBox.Confirm("该嘉宾已制证，是否重复制证？", "确认"))
                        {
                            return;
                        }

                    }
                    CurrentWriteStep = WriteCardStep.BindCard;
                    // CardID is cleared after the switch to BindCard. Its setter then disables
                    // Next until the reader or the user supplies a card id.
                    CardID = string.Empty;
                    StartReader();
                    (Element as WriteCard)?.CardID.Focus();
                } else if (CurrentWriteStep == WriteCardStep.BindCard)
                {
                    // The step only moves on if BindCardInvoke succeeds.
                    BindCardInvoke();
                } else if (CurrentWriteStep == WriteCardStep.Finish)
                {
                    // Starting over resets the keyword, card and guest for the next person.
                    CurrentWriteStep = WriteCardStep.SearchGuest;
                }
            });
            SelectPointCommand = new RelayCommand(selectpoint);
            LoadedCommand = new RelayCommand(InitData);
            AddGuestCommand = new RelayCommand(() =>
            {
                new AddGuestDialog().Show(isfocus: true);
            });
            InitHeaderSignInMode();
            // The token "witecard" matches the one ManualSearch gives SearchGuestlistDialog, so a
            // guest picked from that list becomes CurrentGuest and the dialog closes.
            MessengerInstance.Register<EnrollDetailDto>(this, dto =>
            {
                CurrentGuest = dto;
                KDialog.CloseDialog();
            }, "witecard");
        }

        /// <summary>
        /// win and reader are assigned before CurrentWriteStep, because the step setter runs
        /// InitUIElement and SetBtnEnable, which use win.
        /// </summary>
        private void InitData()
        {
            win = Element as WriteCard;
            reader = RL8000Reader.Instance;
            CurrentWriteStep = WriteCardStep.SearchGuest;
            ResetSearchData();
        }

        /// <summary>
        /// result is checked after Show returns and is true only if the dialog called its callback.
        /// The current guest is then searched again by phone. That search sends App.SignPoint's
        /// drop id, so the guest's permission data comes back for the point now in effect.
        /// </summary>
        void selectpoint()
        {
            var list = NewRestHelper.Instance.GetSignPointList(App.MeetingId,App.UserId,App.CurrentUser.Role_Type);
            if (list.Count > 0)
            {
                var result = false;
                var dg = new SelectSignPointDialog(list, () =>
                {
                    result = true;
                });
                dg.Show(isfocus: true);
                ErrorInfo = "";
                if (result && CurrentGuest?.Id>0)
                {
                    ManualSearch(CurrentGuest.Phone);
                }
            }
        }

        /// <summary>
        /// Checks run in order: permission, repeated sign-in, optional printing, then the card
        /// write request. Any refusal returns with the step still BindCard and the reader running,
        /// so the user can try again.
        /// </summary>
        private void BindCardInvoke()
        {

            if (CurrentGuest.Jurisdiction != 1)//没有权限
            {
                // A default message naming the guest's group is filled in when SignInPoint is
                // empty. It is stored on the guest object.
                if ((CurrentGuest.SignInPoint ?? "") == "")
                {
                    CurrentGuest.SignInPoint = $"该签到点没有权限对【{CurrentGuest.Group_Name}】组的来宾进行签到！";
                }
                KMessageBox.Alert(CurrentGuest.SignInPoint, null, AlterIcon.Alarm);
                return;
            }
            // Confirmation is asked only when the guest has signed in at least once and this
            // binding also signs in.
            if (CurrentGuest.Signer_Number > 0 && IsSign && !KMessageBox.Confirm("该嘉宾已签到，是否重复签到？", "确认"))
            {
                return;
            }

            // Printing comes before the card write. A cancelled or failed print stops the whole
            // binding. A successful print is recorded on the server before the write request.
            if (IsPrint)
            {
                var result = PrintCardHelper.PrintLabel(CurrentGuest, App.FieldList);
                if (result.Code == PrintCodeEnum.打印成功)
                {
                    NewRestHelper.Instance.UpdatePrintStatus(CurrentGuest.Id.ToString());
                }
                else
                {
                    if(result.Code == PrintCodeEnum.已取消)
                    {
                        KMessageBox.Alert("打印操作被取消，制证操作取消！", null, AlterIcon.Failed);
                        return;
                    }
                    else
                    {
                        new ExceptionDialog(result.Code+ "，取消制证！").Show();
                        return;
                    }
                }
            }
            var response = NewRestHelper.Instance.EnrollWriteRfid(CurrentGuest.Id.ToString(), CardID, App.MeetingId, App.SignPoint.Signer_Drop_Id, IsSign, App.CurrentUser.Role_Type, App.UserId);

            // On success the local copy mirrors the server. Sign-in count and print status each
            // rise by one only if that option was chosen. With both options ticked and
            // Signer_Number 0, the count becomes 1 and the toast gets both suffixes.
            if (response.Status == 1)
            {
                var toastMsg = new ToastMessage() {Icon = AlterIcon.Success,Message = $"参会者[{CurrentGuest.User_Name}]制证成功!" };
                if (IsSign)
                {
                    CurrentGuest.Signer_Number++;
                    toastMsg.Message += $"签到成功！";
                }
                if (IsPrint)
                {
                    CurrentGuest.Print_Status++;
                    toastMsg.Message += $"打印参会证成功！";
                }
                CurrentGuest.RFID = CardID;
                // Changing fields of the same object raises nothing, so CurrentGuest is set
                // again to refresh bindings and the shown list (是否制证).
                CurrentGuest = CurrentGuest;
                // The toast goes to VMain under the "showtoast" token.
                MessengerInstance.Notify<ToastMessage, VMain>(toastMsg, "showtoast");
                // Finish is set after RFID is filled in, since InitUIElement copies
                // CurrentGuest.RFID into the card box.
                CurrentWriteStep = WriteCardStep.Finish;
                Console.WriteLine("Step:" + CurrentWriteStep);
                StopReader();
            }
            else
            {
                // On failure the step stays BindCard and CardID keeps the read value, so Next
                // retries the same card.
                KMessageBox.Alert(response.Message, null, AlterIcon.Failed);
            }
        }

        /// <summary>
        /// These header values are plain properties with no change notification.
        /// InitHeaderSignInMode sets them from the constructor.
        /// </summary>
        public string HeaderColor1 { get; set; }

        public string HeaderColor2 { get; set; }

        public string SigninModeTex { get; set; }

        private WriteCardStep _writestep;
        /// <summary>
        /// True in the search step and false in the bind step. Finish leaves it as it was.
        /// </summary>
        bool _issearchstep;
        public bool IsSearchStep
        {
            get { return _issearchstep; }
            set
            {
                _issearchstep = value;
                OnPropertyChanged(() => IsSearchStep);
            }
        }
        public WriteCardStep CurrentWriteStep
        {
            get => _writestep;
            // Even assigning the current step again reruns InitUIElement, so setting SearchGuest
            // twice still clears the inputs.
            set
            {
                _writestep = value;
                OnPropertyChanged(() => CurrentWriteStep);
                InitUIElement(value);
            }
        }

        Visibility _backVisibility;

        public Visibility BackVisibility
        {
            get { return _backVisibility; }
            set
            {
                _backVisibility = value;
                OnPropertyChanged(() => BackVisibility);
            }
        }

        BitmapImage _img1;

        public BitmapImage Img1
        {
            get { return _img1; }
            set
            {
                _img1 = value;
                OnPropertyChanged(() => Img1);
            }
        }

        BitmapImage _img2;

        public BitmapImage Img2
        {
            get { return _img2; }
            set
            {
                _img2 = value;
                OnPropertyChanged(() => Img2);
            }
        }
        string _btntxt;

        public string BtnTxt
        {
            get { return _btntxt; }
            set
            {
                _btntxt = value;
                OnPropertyChanged(() => BtnTxt);
            }
        }

        string _blocktxt;

        public string BlockTxt
        {
            get { return _blocktxt; }
            set
            {
                _blocktxt = value;
                OnPropertyChanged(() => BlockTxt);
            }
        }
        string _errorinfo;

        public string ErrorInfo
        {
            get { return _errorinfo; }
            set
            {
                _errorinfo = value;
                OnPropertyChanged(() => ErrorInfo);
                // The error area is collapsed for null, empty or whitespace text and shown
                // otherwise.
                if (string.IsNullOrWhiteSpace(value))
                {
                    IsErrorVisible = Visibility.Collapsed;
                }
                else
                {
                    IsErrorVisible = Visibility.Visible;
                }
            }
        }

        Visibility _iserrorvisible = Visibility.Collapsed;

        public Visibility IsErrorVisible
        {
            get { return _iserrorvisible; }
            set
            {
                _iserrorvisible = value;
                OnPropertyChanged(() => IsErrorVisible);
            }
        }

        private BitmapImage deviceicon;

        public BitmapImage DeviceIcon
        {
            get => deviceicon;
            set
            {
                deviceicon = value;
                OnPropertyChanged(() => DeviceIcon);
            }
        }

        private string devicetooltip;

        public string DeviceToolTip
        {
            get => devicetooltip;
            set
            {
                devicetooltip = value;
                OnPropertyChanged(() => DeviceToolTip);
            }
        }


        /// <summary>
        /// The start waits 500 ms on a pool thread, so the UI thread is not blocked while the view
        /// settles.
        /// </summary>
        private void StartReader()
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                System.Threading.Thread.Sleep(500);
                try
                {
                    // This is re-checked after the wait, so a page cleaned up meanwhile, or one
                    // that has left BindCard by Back, never starts the reader.
                    if (isCleanUped || CurrentWriteStep != WriteCardStep.BindCard) return;
                    // An already running reader is not started a second time. Card ids, alerts and
                    // connection changes arrive through the three callbacks.
                    if (!reader.IsReading())
                        reader.StartReadAysnc(ReaderAction, ReaderAler, FreshDeviceIcon);
                }
                catch (Exception ex)
                {
                    // Start failures are only logged. No dialog is shown and the device icon is
                    // left unchanged.
                    DefaultLogger.Error(ex.Message, ex);
                }

            });
           
        }

        /// <summary>
        /// Needs reader, which InitData assigns.
        /// </summary>
        private void StopReader()
        {
            reader.StopRead();
        }

        string _keyword;
        public string KeyWord
        {
            get => _keyword;
            set
            {
                _keyword = value;
                OnPropertyChanged(() => KeyWord);
            }
        }
        string _cardid;
        public string CardID
        {
            get => _cardid;
            set
            {
                _cardid = value;
                OnPropertyChanged(() => CardID);
                // Every card id change re-evaluates the Next button.
                SetBtnEnable();
            }
        }
        bool issign;
        public bool IsSign
        {
            get => issign;
            set
            {
                issign = value;
                OnPropertyChanged(() => IsSign);
            }
        }
        bool isprint;
        public bool IsPrint
        {
            get => isprint;
            set
            {
                isprint = value;
                OnPropertyChanged(() => IsPrint);
            }
        }

        /// <summary>
        /// In search, Next needs a guest with an Id and Jurisdiction 1. In bind, it needs a
        /// non-empty CardID. At Finish the button keeps its last state. Uses win, so it must not
        /// run before InitData.
        /// </summary>
        private void SetBtnEnable()
        {
            if (CurrentWriteStep == WriteCardStep.SearchGuest)
            {
                if (CurrentGuest == null || !CurrentGuest.Id.HasValue || CurrentGuest.Jurisdiction != 1)
                {
                    win.BtnNext.IsEnabled = false;
                }
                else
                {
                    win.BtnNext.IsEnabled = true;
                }
            } else if (CurrentWriteStep == WriteCardStep.BindCard)
            {
                if (string.IsNullOrEmpty(CardID))
                {
                    win.BtnNext.IsEnabled = false;
                } else
                {
                    win.BtnNext.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Only the first card after CardID is cleared is taken. With CardID empty, reading card A
        /// sets A, and a later card B is ignored until Back or Next clears the id. Reads outside
        /// BindCard are dropped.
        /// </summary>
        private void ReaderAction(string keyword)
        {
            UiInvoke(() =>
            {
                if (isCleanUped) return;
                if (CurrentWriteStep == WriteCardStep.BindCard)
                {
                    if (string.IsNullOrEmpty(CardID))
                        CardID = keyword;
                }
            });
        }

        /// <summary>
        /// Reader errors are shown as an exception dialog unless the page has been cleaned up.
        /// </summary>
        private void ReaderAler(string message)
        {
            UiInvoke(() =>
            {
                if (isCleanUped) return;
                new ExceptionDialog(message).Show();
            });
        }

        /// <summary>
        /// Swaps the device icon and tooltip to match the reader's connection state.
        /// </summary>
        private void FreshDeviceIcon(bool connected)
        {
            UiInvoke(() =>
            {
                if (isCleanUped) return;
                if (connected)
                {
                    var uriStr = "/Contents/Icons/device_on2.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + uriStr, UriKind.Absolute)); //载入图片资源  
                    DeviceToolTip = "RFID读卡器已连接";
                }
                else
                {
                    var uriStr = "/Contents/Icons/device_off1.png";
                    DeviceIcon = new BitmapImage(new Uri("pack://application:,,," + uriStr, UriKind.Absolute)); //载入图片资源  
                    DeviceToolTip = "RFID读卡器未连接";
                }
            });
            
        }

        EnrollDetailDto _currentGuest;

        public EnrollDetailDto CurrentGuest
        {
            get
            {
                return _currentGuest;
            }
            set
            {
                _currentGuest = value;
                OnPropertyChanged(() => CurrentGuest);
                // The permission message is written only when no error is already shown, so a
                // search error is not replaced.
                if (CurrentGuest != null && value.Jurisdiction != 1)
                {
                    if (string.IsNullOrWhiteSpace(ErrorInfo))
                    {
                        ErrorInfo = "该签到点对该嘉宾没有操作权限操作！";
                    }
                }
                // The display list is rebuilt from value, also when it is null. Reassigning the
                // same instance reruns this and SetBtnEnable.
                EnrollShowList = EnrollShowColsHelper.GetWriteCardListItems(value);
                SetBtnEnable();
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
        /// Header text and colours follow App.SignMode. Other modes leave them null.
        /// </summary>
        private void InitHeaderSignInMode()
        {
            switch (App.SignMode)
            {
                case SignInMode.Rfid:
                    SigninModeTex = "RFID签到";
                    HeaderColor1 = "#4C7487FF";
                    HeaderColor2 = "#4CBDACFF";
                    break;
                case SignInMode.IdCard:
                    SigninModeTex = "身份证签到";
                    HeaderColor1 = "#2600C3F8";
                    HeaderColor2 = "#263FF6C8";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Guest and error are reset before the request. A given phone replaces KeyWord as the
        /// search key. KeyWord is cleared after every outcome of the request.
        /// </summary>
        private void ManualSearch(string phone = null)
        {
            CurrentGuest = new EnrollDetailDto();
            ErrorInfo = string.Empty;
            CurrentGuest = null;
            var key = KeyWord;
            if (phone != null)
            {
                key = phone;
            }
            var searchlistDto = NewRestHelper.Instance.SearchGuestByKeyWord(2, App.MeetingId, App.CurrentUser.Role_Type, App.CurrentUser.Id, App.SignPoint.Signer_Drop_Id, key, null, null, null,null);
            // Any status other than 1 shows the service's message.
            if (searchlistDto.Status != 1)
            {
                ErrorInfo = searchlistDto.Message;
                KeyWord = string.Empty;
            }
            else
            {
                // No results shows a not-found message. One result is selected directly. More
                // results open a list dialog whose choice comes back through the messenger
                // registration.
                if (searchlistDto.Data.Count == 0)
                {
                    ErrorInfo = "未检索到信息！";
                    KeyWord = string.Empty;
                } else if(searchlistDto.Data.Count == 1)
                {
                    CurrentGuest = searchlistDto.Data[0];
                    KeyWord = string.Empty;
                }
                else
                {
                    UiInvoke(() =>
                    {
                        new SearchGuestlistDialog(searchlistDto.Count, searchlistDto.Data,"witecard").Show(isfocus: true);
                    });
                    KeyWord = string.Empty;
                }
            }
            
        }

        private void ResetSearchData()
        {
            KeyWord = string.Empty;
        }


        /// <summary>
        /// 根据步骤控制UI元素
        /// </summary>
        /// <param name="value"></param>
        private void InitUIElement(WriteCardStep value)
        {
            // Entering search resets inputs and guest. _writestep is already updated, so the
            // CardID and CurrentGuest setters disable Next here.
            if (value == WriteCardStep.SearchGuest)
            {
                IsSearchStep = true;
                var uriStr1 = "/Contents/Dialog/1.png";
                var uriStr2 = "/Contents/Dialog/2.png";
                Img1 = new BitmapImage(new Uri("pack://application:,,," + uriStr1, UriKind.Absolute));
                Img2 = new BitmapImage(new Uri("pack://application:,,," + uriStr2, UriKind.Absolute));
                BlockTxt = "检索参会者";
                BtnTxt = "下一步";
                KeyWord = string.Empty;
                CardID = string.Empty;
                CurrentGuest = null;
                BackVisibility = Visibility.Hidden;
            }
            else if (value == WriteCardStep.BindCard)
            {
                // The card box is enabled again here, because Finish disables it.
                IsSearchStep = false;
                var uriStr1 = "/Contents/Dialog/1-1.png";
                var uriStr2 = "/Contents/Dialog/2-2.png";
                Img1 = new BitmapImage(new Uri("pack://application:,,," + uriStr1, UriKind.Absolute));
                Img2 = new BitmapImage(new Uri("pack://application:,,," + uriStr2, UriKind.Absolute));
                BlockTxt = "开始制证";
                BtnTxt = "制证";
                win.CardID.IsEnabled = true;
                BackVisibility = Visibility.Visible;
            }
            else if (value == WriteCardStep.Finish)
            {
                // Finish shows the bound RFID in the disabled card box, so CurrentGuest must be
                // set.
                BackVisibility = Visibility.Visible;
                win.BtnNext.Focus();
                BlockTxt = "制证成功";
                BtnTxt = "完成";
                win.CardID.IsEnabled = false;
                win.CardID.Text = CurrentGuest.RFID;
                Console.WriteLine("Step2:" + value);
            }
            Console.WriteLine("Step3:" + value);
        }


        /// <summary>
        /// The view, assigned in InitData. It is null until LoadedCommand runs.
        /// </summary>
        WriteCard win = null;

        /// <summary>
        /// Assigned in InitData. StartReader, StopReader and Cleanup all use it.
        /// </summary>
        private IReader reader = null;

        /// <summary>
        /// Checked by the delayed start and by every reader callback, so nothing touches the page
        /// after Cleanup.
        /// </summary>
        bool isCleanUped = false;
        /// <summary>
        /// Exceptions are swallowed. isCleanUped and base.Cleanup are in finally, so delayed starts
        /// and queued UI callbacks stop and the messenger registration goes even if StopReader
        /// throws.
        /// </summary>
        public override void Cleanup()
        {
            try
            {
                StopReader();
            }
            catch (Exception)
            {
            }
            finally
            {
                isCleanUped = true;
                base.Cleanup();
            }
        }
    }
}
