using System;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Face.ViewModels;

namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// SignInFace.xaml 的交互逻辑：人脸签到(摄像头预览，识别区域 RectGrid)
    /// </summary>
    public partial class SignInFace : KPage
    {
        private readonly VSignInFace _model;
        private readonly FaceCamera _camera;
        private DateTime _iconTime;

        public SignInFace()
        {
            InitializeComponent();
            Storyboard.SetTarget((Storyboard)Resources["DetectStory"], ScanLine);
            _camera = new FaceCamera(OnFrame);
            _model = new VSignInFace();
            this.InitModel(_model);
            Loaded += (s, e) => _model.LoadedCommand.Execute(null);
        }

        /// <summary>最近一帧的时间</summary>
        public DateTime FrameTime => _camera.FrameTime;

        /// <summary>最新一帧的副本，没有时为 null；可在任意线程调用</summary>
        public Bitmap TakePicture() => _camera.TakePicture();

        /// <summary>打开(false)或在断流后重启(true)摄像头；可在任意线程调用</summary>
        public void ReStartCamera(bool isrestart) => _camera.OpenOn(Dispatcher);

        /// <summary>切换摄像头，只有一个时返回 false</summary>
        public bool ChangeCamera() => _camera.Change();

        public void CloseVideo() => _camera.CloseOn(Dispatcher);

        private void OnFrame(BitmapImage image)
        {
            Dispatcher.BeginInvoke(new Action(() => FaceCamera.ShowFrame(VideoGrid, Video, image)));
            _model.FreshVideo(image);
            if ((DateTime.Now - _iconTime).TotalSeconds < 1) return;
            _iconTime = DateTime.Now;
            _model.FreshDeviceIcon(true);
        }

        private void KeyWord_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            // The binding updates on each change, so the command sees the typed keyword.
            if (_model.SearchCommand.CanExecute(null)) _model.SearchCommand.Execute(null);
        }
    }
}
