/*
 * Opens the extension-screen designer for the current meeting. Face sign-in uses the
 * face-enrollment screen type and every other mode uses the welcome type. The layout for that type
 * is fetched through ExpansionRequestHelper, and the main window's frame then goes to the matching
 * designer page. If nothing comes back, the user sees an alarm and stays on this page.
 */
using Callator.Huiwu.Common;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Enums;
using Callator.Huiwu.Face.Views;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// PageDesign.xaml 的交互逻辑
    /// </summary>
    public partial class PageDesign : KPage
    {
        public PageDesign()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (App.SignMode == SignInMode.Face)
            {
                //进入扩展屏设置界面
                var screen = ExpansionRequestHelper.GetExpansion(App.MeetingId, (int)ExpansionScreenType.EnrollFace);
                // A null layout is treated as a network failure: the user is alerted and
                // navigation does not happen.
                if (screen == null)
                {
                    KMessageBox.Alert("网络异常，获取扩展屏样式失败！", null, AlterIcon.Alarm);
                    return;
                }
                ExpansionDesignFace page = new ExpansionDesignFace(screen);
                // Navigation goes through the PageContext frame of the main window, so that window
                // must be a MainView.
                MainView mainView = Application.Current.MainWindow as MainView;
                mainView.PageContext.Navigate(page);
            }
            else
            {
                //进入扩展屏设置界面
                var screen = ExpansionRequestHelper.GetExpansion(App.MeetingId, (int)ExpansionScreenType.EnrollWelcome);
                if (screen == null)
                {
                    KMessageBox.Alert("网络异常，获取扩展屏样式失败！", null, AlterIcon.Alarm);
                    return;
                }
                ExpansionDesign page = new ExpansionDesign(screen);
                MainView mainView = Application.Current.MainWindow as MainView;
                mainView.PageContext.Navigate(page);                
            }
        }
    }
}
