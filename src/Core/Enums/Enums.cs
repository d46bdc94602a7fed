namespace Callator.Huiwu.Core.Enums
{
    /// <summary>
    /// 签到模式：活动列表只设四个值(代码 "1"-"4"，(int) 即发给服务器的 type)，其余名称为别名，值相同：
    /// 1 Normal       普通签到 — 手工/审核/二维码：Check, Qrcode, Poster
    /// 2 Experiential RFID 签到 — Rfid, RfidReader, RFID_BindCard, Biding, Department, CrossStation
    /// 3 All          人脸签到 — Face, FaceMode, FaceRecognition, Mode_Face
    /// 4 Export       身份证签到 — IdCard, IeCard
    /// </summary>
    public enum SignInMode
    {
        Normal = 1,
        Check = Normal,
        Qrcode = Normal,
        Poster = Normal,

        Experiential = 2,
        Rfid = Experiential,
        RfidReader = Experiential,
        RFID_BindCard = Experiential,
        Biding = Experiential,
        Department = Experiential,
        CrossStation = Experiential,

        All = 3,
        Face = All,
        FaceMode = All,
        FaceRecognition = All,
        Mode_Face = All,

        Export = 4,
        IdCard = Export,
        IeCard = Export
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
