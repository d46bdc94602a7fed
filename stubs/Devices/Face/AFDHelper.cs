// Stand-in for the ArcSoft face SDK (`arcsoft`, `arcsoft.FaceApi`), which needs its vendor's native
// DLLs and licence keys. It is not the vendor's SDK and it never activates: whatever app id and SDK
// key it is given, it answers as the SDK does when engine activation fails (Code -1, no faces), so
// the app's face-mode start check (VMain.CheckSystem) refuses face mode and nothing passes it.
using System.Drawing;

namespace arcsoft
{
    /// <summary>人脸框(传入图片的像素坐标)</summary>
    public class FaceInfo
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
        public int orient;
    }
}

namespace arcsoft.FaceApi
{
    /// <summary>检测结果: Code 0 成功, -1 失败(ErrorMsg); Data 失败时为 null</summary>
    public class AFDResult
    {
        public int Code { get; set; }
        public string ErrorMsg { get; set; }
        public FaceInfo[] Data { get; set; }
    }

    public static class AFDHelper
    {
        private const string ActivationFailed = "人脸识别引擎激活失败，授权无效！";

        public static AFDResult DetectFace(Bitmap bitmap, string appId, string sdkKey) => NotActivated();

        public static AFDResult DetectFace(string imagePath, string appId, string sdkKey) => NotActivated();

        // No licence is ever valid here: every call fails at activation.
        private static AFDResult NotActivated() => new AFDResult { Code = -1, ErrorMsg = ActivationFailed };
    }
}
