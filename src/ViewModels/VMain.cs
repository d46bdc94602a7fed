/*
 * Drives the main window. The constructor builds the menu list for the current sign-in mode and
 * role, wires the back and logout commands, and subscribes to toast and sign-point messages. When
 * the window loads, CheckSystem verifies the face engine in face mode and then asks for a sign
 * point. The chosen point arrives through the "signpointSelect" message and is stored in
 * App.SignPoint. Selecting a menu item loads its page by Url. The back command opens the activity
 * window unless an open expansion design page reports that SaveExpansion returned true. State is
 * read from and written to App members: the current user, meeting, sign mode and sign point.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.AppService;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views;
using Callator.Huiwu.Views.Dialogs;
using Callator.Huiwu.Views.Pages;
using arcsoft.FaceApi;
using System.Diagnostics;

namespace Callator.Huiwu.ViewModels
{
    public class VMain : VBase
    {
        private ObservableCollection<MenuDto> _menus;
        private MenuDto _selectedItem;
        private ActivityDto _activity;
        private string _pointName;
        private bool _ismanager;

        #region 按钮命令

        public System.Windows.Input.ICommand GoBackCommand { get; private set; }
        public System.Windows.Input.ICommand LogoutCommand { get; private set; }
        public System.Windows.Input.ICommand LoadedCommand { get; private set; }

        #endregion

        #region 属性通知
        public ObservableCollection<MenuDto> Menus
        {
            get => _menus;
            set
            {
                _menus = value;
                OnPropertyChanged(() => Menus);
            }
        }

        public MenuDto SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(() => SelectedItem);
                // Every assignment loads the item's page, even when the same item is assigned
                // again. The value must not be null, since its Url is read.
                SystemCommands.LoadPageCommand.ExecuteCommand(value.Url);
            }
        }

        public ActivityDto Activity
        {
            get { return _activity; }
            set
            {
                _activity = value;
                OnPropertyChanged(() => Activity);
            }
        }

        /// <summary>
        /// Read straight from App.CurrentUser on each access, so this property raises no change
        /// notification of its own.
        /// </summary>
        public UserInfoDto User => App.CurrentUser;

        public string LoginName { get; set; }

        public string PointName
        {
            get => _pointName;
            set
            {
                _pointName = value;
                OnPropertyChanged(() => PointName);
            }
        }

        public bool IsManager
        {
            get => _ismanager;
            set
            {
                _ismanager = value;
                OnPropertyChanged(() => IsManager);
            }
        }

        /// <summary>
        /// Both are chosen by role in InitSysData. Like LoginName, they raise no change
        /// notification, so only values set during construction reach bindings.
        /// </summary>
        public int Height1 { get; set; }
        public int Height2 { get; set; }
        #endregion

        public VMain()
        {
            // If the main window shows an ExpansionDesign page and its view model's SaveExpansion
            // returns true, nothing else happens. A false result, a missing view model, or any
            // other page falls through to opening ActivityView.
            GoBackCommand = new RelayCommand(() =>
            {
                if (Element is MainView window)
                {
                    if (window.PageContext.Content is ExpansionDesign)
                    {
                        var page = window.PageContext.Content as ExpansionDesign;
                        var vm = page.DataContext as VExpansionDesign;

                        if (vm?.SaveExpansion() == true) return;
                    }

                }
                SystemCommands.OpenWindow(new ActivityView());
            });

            // Logs out on the server first, then restarts the application.
            LogoutCommand = new RelayCommand(() =>
            {
                NewRestHelper.Instance.Logout();
                SystemCommands.RestartApp();
            });

            LoadedCommand = new RelayCommand(CheckSystem);

            // Both run inside the constructor, so App.CurrentUser, App.SignMode and App.Meeting
            // must already be set before VMain is created.
            InitSysData();
            InitMenusData();

            //捕获信息提示
            MessengerInstance.Register<ToastMessage>(this, dto =>
            {
                // Toasts sent with the "showtoast" token are shown only while Element is a
                // MainView; otherwise they are dropped.
                if (Element is MainView view) view.ShowToast(dto);
            }, "showtoast");

            //捕获 签到点 事件
            MessengerInstance.Register<SignPointDto>(this, (dto) =>
            {
                // Arrives with the "signpointSelect" token. The point is stored on App before its
                // begin and end times are copied onto the current user, and then the open dialog
                // is closed. SelectSignPoint later checks App.SignPoint to decide whether to go
                // back.
                App.SignPoint = dto;
                PointName = dto.Signer_Drop_Name;
                KDialog.CloseDialog(false);

                App.CurrentUser.SignerBeginTime = App.SignPoint.Begin_Time;
                App.CurrentUser.SignerEndTime = App.SignPoint.End_Time;
            }, "signpointSelect");

        }

        private void InitSysData()
        {
            // For meeting id 12 the key is "shortkey_closing_12". IsHiddeShortKey is true only
            // when the list stored under that key contains the current user id, and false when no
            // list is stored.
            var key = $"shortkey_closing_{App.MeetingId}";
            App.IsHiddeShortKey = (GlobalDataService.Instance.Query<System.Collections.Generic.List<string>>(key)?.Contains(App.UserId)).GetValueOrDefault();

            // The display name falls back from Name to Account_Name to Phone, and an empty string
            // counts as missing.
            if (!string.IsNullOrEmpty(User.Name))
            {
                LoginName = User.Name;
            }
            else if (!string.IsNullOrEmpty(User.Account_Name))
            {
                LoginName = User.Account_Name;
            }
            else
            {
                LoginName = User.Phone;
            }

            // Role_Type 1 sets the manager flag with heights 155 and 70; every other role gets 135
            // and 50.
            if (App.CurrentUser.Role_Type == 1)
            {
                Height1 = 155;
                Height2 = 70;
                IsManager = true;
            }
            else
            {
                Height1 = 135;
                Height2 = 50;
                IsManager = false;
            }
        }

        private void InitMenusData()
        {
            var menus = ConfigHelper.ReadList<MenuDto>("menus");

            // Menus are filtered by sign-in mode. Face mode drops menu 1, any other mode drops
            // menus 2 and 3, and menu 4 stays only in Rfid mode.
            if (App.SignMode != SignInMode.Face)
            {
                menus = menus.Where(m => m.Id != 2 && m.Id != 3).ToList();
            }
            else
            {
                menus = menus.Where(m => m.Id != 1).ToList();
            }

            if (App.SignMode != SignInMode.Rfid) menus = menus.Where(m => m.Id != 4).ToList();

            // A menu is kept only if its Permissions is at least the user's Role_Type. For
            // example, a Role_Type 2 user loses menus with Permissions 1 but keeps those with 2 or
            // 3.
            menus = menus.Where(s => s.Permissions >= App.CurrentUser.Role_Type).ToList();

            menus.ForEach(t =>
            {
                // Relative image names get the folder prefix, so "a.png" becomes
                // "/Contents/Images2/a.png". Blank names and paths already starting with "/" are
                // left unchanged.
                if (!string.IsNullOrWhiteSpace(t.Image) && !t.Image.StartsWith("/"))
                    t.Image = $"/Contents/Images2/{t.Image}";
            });

            Activity = App.Meeting;

            //检测是否有最新版本
            foreach (var menu in menus)
            {
                // Every remaining menu is enabled. Only the SystemUpgrade page gets the "NEW" tag,
                // and only when App.HasUpgrade is set.
                menu.Enabled = true;
                if (menu.Url == "SystemUpgrade.xaml" && App.HasUpgrade)
                {
                    menu.HasTag = true;
                    menu.TagWord = "NEW";
                }
            }

            // The collection is created in one step after all edits, so the view receives a single
            // Menus change.
            Menus = new ObservableCollection<MenuDto>(menus);
        }

        private void CheckSystem()
        {
            // In face mode only, a detection run on a bundled image checks that the face engine
            // loads with the configured app id and key. This happens before any sign point is
            // chosen.
            if(App.SignMode == SignInMode.Face)
            {
                var result = AFDHelper.DetectFace(System.Environment.CurrentDirectory + "\\Contents\\Images\\暂无头像.png", App.Face_APPID, App.Face_FDKKEY);
                if(result.Code == -1)
                {
                    // When the code is -1 with the missing-component message, the user is offered
                    // a download: accepting opens it and shuts the application down, while
                    // declining goes back. Any other -1 error shows an alert and goes back. Codes
                    // other than -1, and all non-face modes, continue to SelectSignPoint.
                    if (result.ErrorMsg == "Dll不存在或者依赖文件缺失！")
                    {
                        if (KMessageBox.Confirm("人脸识别功能缺少必备组件，是否下载安装？", "下载", "取消"))
                        {
                            Process.Start("https://download.microsoft.com/download/F/3/5/F3500770-8A08-488E-94B6-17A1E1DD526F/vcredist_x86.exe");
                            System.Windows.Application.Current.Shutdown();
                            return;
                        }
                        else
                        {
                            GoBackCommand.Execute(null);
                            return;
                        }
                    }
                    else
                    {
                        KMessageBox.Alert("人脸签到初始化失败，详询请致电：400-0000-000", null, AlterIcon.Alarm);
                        GoBackCommand.Execute(null);
                        return;
                    }
                    
                }
            }       

            SelectSignPoint();
        }

        public void SelectSignPoint()
        {
            // Points are requested for the current meeting, user and role. An empty list means
            // none are assigned to this user, so an alert is shown and the window goes back.
            var list = NewRestHelper.Instance.GetSignPointList(App.MeetingId, App.UserId, App.CurrentUser.Role_Type);
            if (list.Count > 0)
            {
                var dialog = new SelectSignPointDialog(list);
                dialog.Show((Element as KWindow), true);
                // Closed without choosing a point: no sign-in page can work, so go back.
                if (App.SignPoint == null) GoBackCommand.Execute(null);
            }
            else
            {
                KMessageBox.Alert("该签到员未分配签到点，请联系管理员！", null, AlterIcon.Alarm);
                GoBackCommand.Execute(null);
            }
        }

        public void SelectMenu(int id = 1)
        {
            // With no menus there is nothing to select. Otherwise the menu with the given id is
            // chosen, falling back to the first one. In face mode, for example, id 1 has been
            // filtered out, so SelectMenu() picks the first remaining menu.
            if (Menus == null || !Menus.Any()) return;
            SelectedItem = Menus.FirstOrDefault(t => t.Id == id) ?? Menus.FirstOrDefault();
        }
    }

    /// <summary>
    /// Payload for the "showtoast" message handled in the VMain constructor: an icon plus the text
    /// to display.
    /// </summary>
    public class ToastMessage
    {
        public AlterIcon Icon { get; set; }

        public string Message { get; set; }
    }
}
