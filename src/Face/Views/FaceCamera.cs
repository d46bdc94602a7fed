using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AForge.Video;
using AForge.Video.DirectShow;
using Callator.Huiwu.Core.Helper;

namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// 人脸页面共用的摄像头：打开、切换、关闭，保存最新一帧
    /// </summary>
    public class FaceCamera
    {
        private readonly object _lock = new object();
        private readonly Action<BitmapImage> _onframe;
        private VideoCaptureDevice _device;
        private Bitmap _frame;
        private int _index;
        private bool _closed;

        /// <param name="onframe">每一帧(已冻结)，在摄像头线程上调用</param>
        public FaceCamera(Action<BitmapImage> onframe)
        {
            _onframe = onframe;
        }

        /// <summary>最近一帧的时间；打开时重置，给摄像头3秒出图</summary>
        public DateTime FrameTime { get; private set; } = DateTime.Now;

        /// <summary>(重新)打开当前序号的摄像头；没有摄像头时不出图</summary>
        public void Open()
        {
            Close();
            FrameTime = DateTime.Now;
            var devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (devices.Count == 0) return;
            _device = new VideoCaptureDevice(devices[_index % devices.Count].MonikerString);
            _device.NewFrame += Device_NewFrame;
            _device.Start();
        }

        /// <summary>在界面线程上(重新)打开摄像头，页面关闭后不再打开；可在任意线程调用</summary>
        public void OpenOn(Dispatcher dispatcher) => dispatcher.BeginInvoke(new Action(() =>
        {
            if (!_closed) Open();
        }));

        /// <summary>在界面线程上关闭摄像头，此后不再打开；可在任意线程调用</summary>
        public void CloseOn(Dispatcher dispatcher) => dispatcher.Invoke(new Action(() =>
        {
            _closed = true;
            Close();
        }));

        /// <summary>
        /// 显示一帧: the short side is 240 units, so the centred 216-unit RectGrid covers the VM's crop.
        /// </summary>
        public static void ShowFrame(FrameworkElement videoGrid, System.Windows.Controls.Image video, BitmapImage image)
        {
            var k = 240.0 / Math.Min(image.PixelWidth, image.PixelHeight);
            videoGrid.Width = image.PixelWidth * k;
            videoGrid.Height = image.PixelHeight * k;
            video.Source = image;
        }

        /// <summary>切换到下一个摄像头；只有一个(或没有)时不切换，返回 false</summary>
        public bool Change()
        {
            var count = new FilterInfoCollection(FilterCategory.VideoInputDevice).Count;
            if (count < 2) return false;
            _index = (_index + 1) % count;
            Open();
            return true;
        }

        public void Close()
        {
            if (_device == null) return;
            _device.NewFrame -= Device_NewFrame;
            _device.SignalToStop();
            _device.WaitForStop();
            _device = null;
        }

        /// <summary>最新一帧的副本(调用方负责释放)，没有时为 null；可在任意线程调用</summary>
        public Bitmap TakePicture()
        {
            lock (_lock)
            {
                return _frame == null ? null : new Bitmap(_frame);
            }
        }

        private void Device_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // The device reuses its frame, so a copy is kept; it is converted before it is shared.
            var copy = new Bitmap(eventArgs.Frame);
            var image = copy.BitmapToBitmapImage();
            lock (_lock)
            {
                _frame?.Dispose();
                _frame = copy;
                FrameTime = DateTime.Now;
            }
            _onframe(image);
        }
    }
}
