namespace Callator.Huiwu.Core.Enums
{
    /// <summary>
    /// 签到模式：活动列表的代码 "1"-"4"，(int) 即发给服务器的 type
    /// </summary>
    public enum SignInMode
    {
        Normal = 1,
        Rfid = 2,
        Face = 3,
        IdCard = 4
    }

    /// <summary>
    /// 签到时段状态：Begin(未开始)、On(进行中)、End(已结束)
    /// </summary>
    public enum SignTimeStatus
    {
        Begin = 0,
        未开始 = Begin,
        On = 1,
        End = 2,
        已结束 = End
    }

    /// <summary>
    /// 签到点类型；PreReg = 现场报名点
    /// </summary>
    public enum PointTypeEnum
    {
        Normal = 0,
        PreReg = 1
    }

    /// <summary>
    /// 扩展屏样式类型：0 欢迎屏，1 人脸签到屏
    /// </summary>
    public enum ExpansionScreenType
    {
        EnrollWelcome = 0,
        EnrollFace = 1
    }
}
