/*
 * Drives the activity list page: the constructor resets the App-wide sign-in flags, wires the
 * commands and listens for toasts. LoadedCommand and RefreshMeeting both reload the list through
 * Freshdata, and assigning ActivityList also recomputes HasActivity. EnterSignCommand sets
 * App.SignMode from its mode code and passes the chosen activity to OpenMainView. OpenMainView
 * loads the activity's attached items and form fields into App before opening MainView.
 * LogoutCommand logs out and restarts the app.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    public class VActivity:VBase
    {
        private ObservableCollection<ActivityDto> _activityList;
        private bool _hasActivity;
        private bool _isManager;
        public ICommand EnterSignCommand { get;}
        public ICommand RefreshMeeting { get; }
        public ICommand LogoutCommand { get; }
        public ICommand LoadedCommand { get; }
        public ObservableCollection<ActivityDto> ActivityList
        {
            get => _activityList;
            set
            {
                _activityList = value;
                // HasActivity is derived here and notified before ActivityList itself; a null or
                // empty list gives false.
                HasActivity = _activityList != null && _activityList.Any(); 
                this.OnPropertyChanged(() => ActivityList);
            }
        }
        public bool HasActivity
        {
            get => _hasActivity;
            set
            {
                _hasActivity = value;
                this.OnPropertyChanged(() => HasActivity);
            }
        }

        public bool IsManager
        {
            get => _isManager;
            set
            {
                _isManager = value;
                this.OnPropertyChanged(() => IsManager);
            }
        }
         
        public VActivity()
        {
            // If App reports an expansion screen, it is told to close before HasExpansion and the
            // other sign-in flags are reset.
            if (App.HasExpansion)
            {
                MessengerInstance.Notify<ExpansionView>("close_expansion");
            }
            App.HasExpansion = false;
            App.IsAutoSign = false;
            App.IsAutoPrint = false;
            App.IsReSign = false;
            App.SignPoint = null;
            //进入签到系统页面
            EnterSignCommand = new RelayCommand<object[]>(args =>
            {
                // args[0] is the ActivityDto and args[1] is the mode code "1" to "4". An unknown
                // code falls back to Normal. A null code throws.
                switch (args[1].ToString())
                {
                    case "1":
                        App.SignMode=SignInMode.Normal;
                        break;
                    case "2":
                        App.SignMode = SignInMode.Rfid;
                        break;
                    case "3":
                        App.SignMode = SignInMode.Face;
                        break;
                    case "4":
                        App.SignMode = SignInMode.IdCard;
                        break;
                    default:
                        App.SignMode = SignInMode.Normal;
                        break;
                }
                // For args [dto, "3"], SignMode becomes Face and then dto is opened.
                OpenMainView((ActivityDto)args[0]);
            });
            LogoutCommand = new RelayCommand(() =>
            {
                NewRestHelper.Instance.Logout();
                SystemCommands.RestartApp();
            });
            //快捷键-刷新页面
            RefreshMeeting = new RelayCommand(() =>
            {
                Freshdata();
                (Element as ActivityView)?.ShowToast(new ToastMessage() {Icon = AlterIcon.Success, Message = "刷新成功！" });
            });
            // Only Role_Type 1 counts as manager, and the role is read once at construction.
            IsManager = App.CurrentUser.Role_Type == 1;
            LoadedCommand = new RelayCommand(Freshdata);
            // Toasts sent under the "activityshowtoast" token are shown on the bound ActivityView;
            // if Element is not one, they are dropped.
            MessengerInstance.Register<ToastMessage>(this, dto =>
            {
                var view = Element as ActivityView;
                view?.ShowToast(dto);
            }, "activityshowtoast");
        }

        /// <summary>
        /// 打开签到主页面
        /// </summary>
        /// <param name="dto">签到活动信息对象</param>
        /// <param name="menuId">菜单Id</param>
        private static void OpenMainView(ActivityDto dto, int menuId = 1, string uri = null)
        {
            // A null activity stops here with an alert and leaves App untouched.
            if (dto == null)
            {
                KMessageBox.Alert("活动信息异常");
                return;
            }
            App.Meeting = dto;
            App.AttachItems = NewRestHelper.Instance.GetAttachedItems(dto.Id);
            var result = NewRestHelper.Instance.GetMeetingFields(dto.Id);
            // Any status other than 1 aborts without opening MainView, but App.Meeting and
            // App.AttachItems have already been replaced by then.
            if (result.Status != 1)
            {
                KMessageBox.Alert("获取活动自定义表单信息异常！");
                return;
            }
            App.FieldList = result.Data;
            // menuId and uri pass straight to MainView; the only call here uses the defaults 1 and
            // null.
            var mainView = new MainView(menuId,uri);
            SystemCommands.OpenWindow(mainView);
        }

        /// <summary>
        /// 刷新会议数据
        /// </summary>
        private void Freshdata()
        {
            // A null reply from Meetings becomes an empty list, so ActivityList is never null
            // after a refresh and HasActivity turns false.
            var result = NewRestHelper.Instance.Meetings(App.CurrentUser.Id, App.CurrentUser.Role_Type, 1) ??
                         new System.Collections.Generic.List<ActivityDto>();
            ActivityList = new ObservableCollection<ActivityDto>(result);
        }
    }
}
