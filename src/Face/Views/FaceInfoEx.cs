namespace Callator.Huiwu.Face.Views
{
    /// <summary>
    /// 带检测判定的人脸框(截图像素坐标)：true 合格，false 位置/大小不佳，null 不绘制
    /// </summary>
    public class FaceInfoEx : arcsoft.FaceInfo
    {
        public bool? IsOkFace { get; set; }
    }
}
