using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System;
using System.Windows.Media.Imaging;

namespace Callator.Huiwu.Views
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : KWindow
    {
        private readonly VMain _model;
        private System.Windows.Media.Animation.Storyboard story;

        /// <summary>
        /// 初始化
        /// </summary>
        public MainView(int id = 1, string uri = null)
        {
            this.InitializeComponent();
            this._model = new VMain();
            this.InitModel(this._model);
            // No journal: Backspace / mouse back would bring back a page whose view model is cleaned up.
            this.PageContext.Navigated += (sender, e) => this.PageContext.RemoveBackEntry();
            // Menu selection and the optional jump wait until Loaded, so the window exists first;
            // a null or whitespace uri skips the jump.
            this.Loaded += (sender, e) =>
            {
                this._model.SelectMenu(id);
                if (!string.IsNullOrWhiteSpace(uri))
                    SystemCommands.JumpPage(uri, 0);
            };
        }
        /// <summary>
        /// Wired in XAML, so it runs before the constructor's Loaded handler: the sign point is
        /// chosen before the first page loads.
        /// </summary>
        private void MainView_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this._model.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// 消息
        /// </summary>
        public void ShowToast(ToastMessage dto)
        {
            // The storyboard is looked up once and cached for later toasts.
            if (this.story == null)
            {
                this.story = (System.Windows.Media.Animation.Storyboard)(this.FindResource("showToast"));
                this.story.Stop(this);
            }
            var iconUri = "";
            switch (dto.Icon)
            {
                case AlterIcon.Success:
                    iconUri = "/Callator.Huiwu;component/Contents/Dialog/成功小.png";
                    break;
                case AlterIcon.Failed:
                    iconUri = "/Callator.Huiwu;component/Contents/Dialog/未检索.png";
                    break;
                case AlterIcon.Alarm:
                    iconUri = "/Callator.Huiwu;component/Contents/Dialog/提示.png";
                    break;
                default:
                    break;
            }
            // Stopping first restarts the animation, so a new toast replaces one still running.
            this.story.Stop(this);
            this.toastimg.Source = new BitmapImage(new Uri(iconUri, UriKind.RelativeOrAbsolute));
            this.toasttext.Text = dto.Message;
            this.story.Begin(this);
        }
    }
}
