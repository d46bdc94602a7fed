using System;

namespace Callator.Huiwu.Core.Models.Entities
{
    /// <summary>
    /// 参会证(服务器实体)；Card_Content 为 CardContentDto 的 JSON，
    /// Meeting_Group_Code 为逗号分隔的分组编码，Ticket_Id 为逗号分隔的票种 Id
    /// </summary>
    public class Meeting_Participate_Card
    {
        public int Id { get; set; }
        public string Meeting_Id { get; set; }
        public string Card_Content { get; set; }
        public DateTime Create_Date { get; set; }
        public bool Is_Default { get; set; }
        public bool Is_Del { get; set; }
        public string Meeting_Group_Code { get; set; }
        public string Ticket_Id { get; set; }
    }

    /// <summary>
    /// 扩展屏样式(服务器实体)；content 为 List&lt;ExpansionDto&gt; 的 JSON，Type 为 ExpansionScreenType
    /// </summary>
    public class Meeting_Expansion_Screen
    {
        public string Meeting_Id { get; set; }
        public int Type { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// 导入校验结果：CacheKey 为服务器缓存键，CountMsg 为条数
    /// </summary>
    public class ExcelCheckCach
    {
        public string CacheKey { get; set; }
        public string CountMsg { get; set; }
    }

    /// <summary>
    /// 导入时使用的报名列
    /// </summary>
    public class Enroll_Col_Use
    {
    }

    /// <summary>
    /// 导入模板的报名列
    /// </summary>
    public class NewEnroll_Col
    {
        public string Title { get; set; }
    }
}
