// Stand-in for the AForge.NET camera library (`AForge.Video`, `AForge.Video.DirectShow`), which is
// not served here. It is not AForge: it lists no video input devices, and a capture device started
// anyway produces no frames, as with no camera plugged in.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; set; }
        public string MonikerString { get; set; }
    }

    /// <summary>设备列表: 此处没有摄像头, 列表为空</summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category) { }
    }

    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker) { Source = deviceMoniker; }

        // There is no camera, so no frame is ever raised.
        public event AForge.Video.NewFrameEventHandler NewFrame { add { } remove { } }

        public string Source { get; }
        public bool IsRunning { get; private set; }

        public void Start() => IsRunning = true;
        public void SignalToStop() => IsRunning = false;
        public void WaitForStop() => IsRunning = false;
        public void Stop() => IsRunning = false;
    }
}
