namespace Callator.Huiwu.Core.Dtos
{
    /// <summary>
    /// 打印结果码；名称即提示文字(Code.ToString() 显示给用户)
    /// </summary>
    public enum PrintCodeEnum
    {
        打印成功 = 0,
        已取消 = -1,
        打印失败 = 1
    }

    public class PrintResult
    {
        public PrintCodeEnum Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 打印方式；Has_Offset 为可选打印区域位置
    /// </summary>
    public class PrintMode
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Has_Offset { get; set; }
    }

    /// <summary>
    /// 纸张规格(mm)；Print_Stup_Id = PrintMode.Id
    /// </summary>
    public class PrintPageDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Print_Stup_Id { get; set; }
        public double Page_Width { get; set; }
        public double Page_Height { get; set; }
        public double Area_Width { get; set; }
        public double Area_Height { get; set; }
    }
}
