/*
 * Code-behind for the activity list window. The constructor builds a VActivity model, attaches it
 * with InitModel and runs its LoadedCommand once the window has loaded, so the list is fetched
 * only after the window is shown. Creating an activity reruns the same command to refresh the
 * list, and ShowToast plays the toast storyboard with an icon chosen from the message kind.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.Views.Dialogs;

namespace Callator.Huiwu.Views
{
    /// <summary>
    /// ActivityView.xaml 的交互逻辑: the activity list, opened after login
    /// </summary>
    public partial class ActivityView : KWindow
    {
        private readonly VActivity _model;

        public ActivityView()
        {
            InitializeComponent();
            _model = new VActivity();
            this.InitModel(_model);
            Loaded += (s, e) => _model.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// 新建活动 (managers): the list refreshes after the dialog closes
        /// </summary>
        private void AddActivity_OnClick(object sender, RoutedEventArgs e)
        {
            new AddActivityDialog().Show(this, true);
            _model.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// 消息
        /// </summary>
        public void ShowToast(ToastMessage dto)
        {
            var story = (Storyboard)FindResource("showToast");
            var icon = dto.Icon == AlterIcon.Success ? "成功小" : dto.Icon == AlterIcon.Failed ? "未检索" : "提示";
            // Stopping the storyboard first makes a second toast restart the animation from its
            // beginning even while an earlier one is still showing.
            story.Stop(this);
            toastimg.Source = new BitmapImage(new Uri("/Callator.Huiwu;component/Contents/Dialog/" + icon + ".png", UriKind.RelativeOrAbsolute));
            toasttext.Text = dto.Message;
            story.Begin(this, true);
        }
    }
}
