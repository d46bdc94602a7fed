using System;
using System.Collections.Generic;

namespace Callator.Huiwu.Core.Dtos
{
    /// <summary>
    /// 活动(会议)
    /// </summary>
    public class ActivityDto
    {
        public string Id { get; set; }
        public string Meeting_Name { get; set; }
        public DateTime Begin_Date { get; set; }
        public DateTime End_Date { get; set; }
    }

    /// <summary>
    /// 登录用户；Role_Type 1 管理员，2 签到员
    /// </summary>
    public class UserInfoDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Account_Name { get; set; }
        public string Phone { get; set; }
        public int Role_Type { get; set; }
        /// <summary>签到开放时间(取自所选签到点)</summary>
        public DateTime? SignerBeginTime { get; set; }
        public DateTime? SignerEndTime { get; set; }
    }

    /// <summary>
    /// 菜单(设置文件 menus)；Permissions >= Role_Type 时可见
    /// </summary>
    public class MenuDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        public int Permissions { get; set; }
        public bool Enabled { get; set; }
        public bool HasTag { get; set; }
        public string TagWord { get; set; }
    }

    /// <summary>
    /// 签到点及其开放时段
    /// </summary>
    public class SignPointDto
    {
        public string Signer_Drop_Id { get; set; }
        public string Signer_Drop_Name { get; set; }
        public DateTime? Begin_Time { get; set; }
        public DateTime? End_Time { get; set; }
        public Enums.PointTypeEnum Signer_Type { get; set; }
    }

    /// <summary>
    /// 活动附加项：是否售票、是否需要身份证
    /// </summary>
    public class AttachedItemsDto
    {
        public bool Is_SaleTicket { get; set; }
        public bool Is_Identity { get; set; }
    }

    /// <summary>
    /// 活动自定义表单字段；NameEn 为报名数据的键
    /// </summary>
    public class FieldsRequest
    {
        public string Title { get; set; }
        public string NameEn { get; set; }
        public FiledTypeEnum Type { get; set; }
    }

    /// <summary>
    /// 表单字段类型；CheckBox = 多选按钮
    /// </summary>
    public enum FiledTypeEnum
    {
        Text = 0,
        Textarea = 1,
        CheckBox = 2,
        Image = 3
    }

    /// <summary>
    /// 参会分组；Code 为排序与参会证绑定用的分组编码
    /// </summary>
    public class MeetingGuestGroupDto
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// 票种
    /// </summary>
    public class MeetingTicketDto
    {
        public int? Id { get; set; }
        public string Ticket_Name { get; set; }
    }

    /// <summary>
    /// 报名二维码
    /// </summary>
    public class MeetingQrCodeDto
    {
        public string name { get; set; }
        public string qr_code { get; set; }
    }

    /// <summary>
    /// 活动功能授权(GetMeetingAuthority)
    /// </summary>
    public class MeetingAuthorityDto
    {
        public bool Is_Enabled { get; set; }
    }

    /// <summary>
    /// 签到统计(GetMeetingSignStaticInfo)：报名人数、本账号签到数、总签到数
    /// </summary>
    public class MeetingSignStaticDto
    {
        public int WillNumber { get; set; }
        public int TheAccountSignInNumber { get; set; }
        public int SignInNumber { get; set; }
    }

    /// <summary>
    /// 签到页计数
    /// </summary>
    public class SignStatisticDto
    {
        public int ApplyCount { get; set; }
        public int SignInedCount { get; set; }
        public int TotalSignInedCount { get; set; }
    }

    /// <summary>
    /// 程序版本(GetNewestVersion)
    /// </summary>
    public class VersionDto
    {
        public string Version { get; set; }
    }
}
