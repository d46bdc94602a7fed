using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Face.ViewModels;

namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// RegisterFace.xaml 的交互逻辑：人脸注册(摄像头预览，拍照区域 RectGrid)
    /// </summary>
    public partial class RegisterFace : KPage
    {
        private readonly VRegisterFace _model;
        private readonly FaceCamera _camera;
        private DateTime _iconTime;

        public RegisterFace()
        {
            InitializeComponent();
            _camera = new FaceCamera(OnFrame);
            _model = new VRegisterFace();
            this.InitModel(_model);
            // The view model has no load command, so the page opens the camera itself.
            Loaded += (s, e) => ReStartCamera(false);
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
            // While the photo waits for confirmation the preview stays on the frame it was taken from.
            if (_model.CurrentStep == RegisterStepEnum.WaitConfirm) return;
            Dispatcher.BeginInvoke(new Action(() => FaceCamera.ShowFrame(VideoGrid, Video, image)));
            // The view model knows this page only after its first step change.
            if (_model.CurrentStep == RegisterStepEnum.SearchGuest || (DateTime.Now - _iconTime).TotalSeconds < 1) return;
            _iconTime = DateTime.Now;
            _model.FreshDeviceIcon(true);
        }

        private void KeyWord_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            if (_model.SearchCommand.CanExecute(null)) _model.SearchCommand.Execute(null);
        }
    }

    /// <summary>
    /// 注册步骤 → 可见性：参数为显示该区域的步骤名(空格分隔)
    /// </summary>
    public class StepVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => ((string)parameter).Split(' ').Contains(value?.ToString()) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
