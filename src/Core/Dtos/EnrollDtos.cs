using System;
using System.Collections.Generic;

namespace Callator.Huiwu.Core.Dtos
{
    /// <summary>
    /// 报名(参会人员)记录，服务器返回的完整字段
    /// </summary>
    public class EnrollDetailDto
    {
        public int? Id { get; set; }
        public string Meeting_Id { get; set; }
        public string User_Name { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        /// <summary>身份证号</summary>
        public string Card_Id { get; set; }
        public string Seat_Num { get; set; }
        public int? Group_Id { get; set; }
        public string Group_Name { get; set; }
        public string Group_Code { get; set; }
        public string Ticket_Product_Id { get; set; }
        public string Ticket_Product_Name { get; set; }
        /// <summary>签到码，"-" 分隔，末段为显示编号</summary>
        public string Signer_Code { get; set; }
        /// <summary>签到次数</summary>
        public int? Signer_Number { get; set; }
        public DateTime? Signer_Time { get; set; }
        /// <summary>打印次数</summary>
        public int Print_Status { get; set; }
        /// <summary>RFID 卡号；空 = 未制证</summary>
        public string RFID { get; set; }
        /// <summary>1 = 当前签到点有权为其签到</summary>
        public int Jurisdiction { get; set; }
        /// <summary>无权限时的提示</summary>
        public string SignInPoint { get; set; }
        /// <summary>头像 URL</summary>
        public string Head { get; set; }
        public string HeadImage64 { get; set; }
        public bool Is_Face_Registered { get; set; }
        public bool Is_Available { get; set; }
        public int? Audit_Status { get; set; }
        /// <summary>来源：2 = 现场添加</summary>
        public int Source { get; set; }
        /// <summary>活动自定义字段的值，键为字段 NameEn 小写</summary>
        public Dictionary<string, string> Extends { get; set; }
    }

    /// <summary>
    /// 参会人员列表行与编辑模型(IsChecked、sign_state、print_state、HeadImage64 变更通知)
    /// </summary>
    public class EnrollShowDto : KNotifyPropertyChanged
    {
        private bool _isChecked;
        private int? _signState;
        private int _printState;
        private string _headImage64;

        public string id { get; set; }
        public string meeting_id { get; set; }
        public string qr_id { get; set; }
        public int? sign_state
        {
            get => _signState;
            set { _signState = value; OnPropertyChanged(() => sign_state); }
        }
        public bool is_invalid { get; set; }
        public int print_state
        {
            get => _printState;
            set { _printState = value; OnPropertyChanged(() => print_state); }
        }
        public string Phone { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        public string RFID { get; set; }
        public string Card_Id { get; set; }
        public string meeting_participater_group_name { get; set; }
        public string meeting_participater_group_code { get; set; }
        public string group_id { get; set; }
        public DateTime? Sign_Date { get; set; }
        public int Audit_Status { get; set; }
        public string Ticket_Product_Id { get; set; }
        public string Ticket_Product_Name { get; set; }
        public bool Is_Face_Registered { get; set; }
        public string Seat_Num { get; set; }
        public Dictionary<string, string> Extends { get; set; }
        public bool IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; OnPropertyChanged(() => IsChecked); }
        }
        public int Source { get; set; }
        public string Head { get; set; }
        public string HeadImage64
        {
            get => _headImage64;
            set { _headImage64 = value; OnPropertyChanged(() => HeadImage64); }
        }
    }

    /// <summary>
    /// 现场添加嘉宾(AddGuest)的请求
    /// </summary>
    public class InsertEnrollDto
    {
        public int? Group_Id { get; set; }
        public string Meeting_Id { get; set; }
        public string User_Name { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        public string Phone { get; set; }
        public string Card_Id { get; set; }
        public int Source { get; set; }
        public int? Ticket_Product_Id { get; set; }
        /// <summary>人脸照片 base64(人脸模式)</summary>
        public string head { get; set; }
    }

    /// <summary>
    /// 签到页详细检索表单
    /// </summary>
    public class EnrollSignSearchDto
    {
        public string name { get; set; }
        public string phone { get; set; }
        public string job { get; set; }
        public string company { get; set; }
    }

    /// <summary>
    /// 参会人员分页检索；状态 -1 = 不限，null = 不限
    /// </summary>
    public class EnrollListSearchDto
    {
        public string MeetingId { get; set; }
        public int SignStatus { get; set; }
        public int PrintStatus { get; set; }
        public int CardBindStatus { get; set; }
        public string Group_Id { get; set; }
        public string Ticket_Product_Id { get; set; }
        public string KeyWord { get; set; }
        public DateTime? SingerStartTime { get; set; }
        public DateTime? SingerEndTime { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int Audit_Status { get; set; }
    }

    /// <summary>
    /// 高级检索条件(也用作导入的分组/票种)；空对象 = 不限
    /// </summary>
    public class AdvancedSearchDto
    {
        public string GroupId { get; set; }
        public string TicketId { get; set; }
        public DateTime? Stime { get; set; }
        public DateTime? Etime { get; set; }
    }

    /// <summary>
    /// 签到结果：Number 本人签到名次，TotalNumber 总签到人数
    /// </summary>
    public class EnrollResultDto
    {
        public int Number { get; set; }
        public int TotalNumber { get; set; }
    }

    /// <summary>
    /// 签到页"最近签到"一行
    /// </summary>
    public class SignerEnrollRightDto
    {
        public string User_Name { get; set; }
        public string Company { get; set; }
        public string Group_Name { get; set; }
        public DateTime? SignInTime { get; set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// 检索结果列表一行(列来自 Extends)
    /// </summary>
    public class SignerEnrollDynDto : KNotifyPropertyChanged
    {
        private bool _isChecked;

        public string id { get; set; }
        public string groupCode { get; set; }
        public string groupName { get; set; }
        public string qr_id { get; set; }
        public Dictionary<string, string> Extends { get; set; }
        public bool IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; OnPropertyChanged(() => IsChecked); }
        }
    }

    /// <summary>
    /// "标题: 值" 显示行
    /// </summary>
    public class EnrollDynDataDto
    {
        public string Title { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 签到状态筛选项(-1 = 不限)；按值相等，初始的新对象也能选中列表项
    /// </summary>
    public class SignState
    {
        public int signState { get; set; }
        public string signStateName { get; set; }
        public override bool Equals(object obj) => obj is SignState s && s.signState == signState;
        public override int GetHashCode() => signState;
    }

    /// <summary>
    /// 打印状态筛选项(-1 = 不限)
    /// </summary>
    public class PrintState
    {
        public int printState { get; set; }
        public string PrintStateName { get; set; }
        public override bool Equals(object obj) => obj is PrintState s && s.printState == printState;
        public override int GetHashCode() => printState;
    }

    /// <summary>
    /// 制证状态筛选项(-1 = 不限)
    /// </summary>
    public class CardBindState
    {
        public int bindState { get; set; }
        public string BindStateName { get; set; }
        public override bool Equals(object obj) => obj is CardBindState s && s.bindState == bindState;
        public override int GetHashCode() => bindState;
    }

    /// <summary>
    /// 扩展屏显示的签到嘉宾
    /// </summary>
    public class ExpansionUserDto
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Post { get; set; }
        public string Seat_Num { get; set; }
        public string Group_Name { get; set; }
        public string Ticket_Name { get; set; }
        public int? SignPosition { get; set; }
        public int? SignedCount { get; set; }
        public Dictionary<string, string> Extends { get; set; }
        public string HeadImage64 { get; set; }
    }
}
