using System.Collections.Generic;

namespace Callator.Huiwu.Core.Dtos.Design
{
    #region 参会证

    /// <summary>
    /// 参会证设计；Groups 为逗号分隔的分组编码，Tickets 为逗号分隔的票种 Id
    /// </summary>
    public class CardDesignDto
    {
        public int Id { get; set; }
        public string MeetingId { get; set; }
        public CardContentDto Content { get; set; }
        public bool IsDefault { get; set; }
        public string Groups { get; set; }
        public string Tickets { get; set; }
    }

    /// <summary>
    /// 参会证内容(以 JSON 存于 Meeting_Participate_Card.Card_Content)；尺寸单位 px
    /// </summary>
    public class CardContentDto : KNotifyPropertyChanged
    {
        private string _background;

        public string Name { get; set; }
        /// <summary>打印方式 = PrintMode.Id</summary>
        public int Type { get; set; }
        public List<CardControlDto> Controls { get; set; } = new List<CardControlDto>();
        /// <summary>缩略图 base64</summary>
        public string Thumb { get; set; }
        /// <summary>纸张 = PrintPageDto.Id</summary>
        public int PageSizeIndex { get; set; }
        public SizeDto PageSize { get; set; }
        public SizeDto PrintSize { get; set; }
        public EnumPosition PrintAreaPosition { get; set; }
        /// <summary>背景图 base64</summary>
        public string Background
        {
            get => _background;
            set { _background = value; OnPropertyChanged(() => Background); }
        }

        /// <summary>
        /// 打印区域在纸张中的左上角：Start 为 0，否则居中
        /// </summary>
        public PointDto GetOffset()
        {
            if (PrintAreaPosition == EnumPosition.Start || PageSize == null || PrintSize == null)
                return new PointDto();
            return new PointDto { X = (PageSize.Width - PrintSize.Width) / 2, Y = (PageSize.Height - PrintSize.Height) / 2 };
        }
    }

    /// <summary>
    /// 参会证上的控件：Type 0 字段文字"{Title}"，1 二维码，2 自由文字，3 图片(base64)
    /// </summary>
    public class CardControlDto
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public string Foreground { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
    }

    /// <summary>
    /// 参会证模板
    /// </summary>
    public class CardPlateDto
    {
        public int Id { get; set; }
        public string Thumb { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// 打印区域位置
    /// </summary>
    public enum EnumPosition
    {
        Start = 0,
        Center = 1
    }

    /// <summary>
    /// 参会证上的填充值
    /// </summary>
    public class PrintCardDto
    {
        public string Name { get; set; }
        public string Post { get; set; }
        public string Company { get; set; }
        public string MeetingTitle { get; set; }
    }

    public class SizeDto
    {
        public SizeDto() { }

        public SizeDto(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class PointDto
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    #endregion

    #region 扩展屏

    /// <summary>
    /// 扩展屏一页：Type 0 欢迎，1 签到；Rate 0 = 16:9，1 = 4:3；Size 为设计时画布尺寸
    /// </summary>
    public class ExpansionDto
    {
        public int Type { get; set; }
        public int Rate { get; set; }
        /// <summary>"#AARRGGBB"、"/Contents/..." 或 base64</summary>
        public string Background { get; set; }
        public SizeDto Size { get; set; }
        public List<NewExpansionControlDto> Controls { get; set; } = new List<NewExpansionControlDto>();
    }

    /// <summary>
    /// 扩展屏控件：Type 0 文字，1 图片，2 摄像区，3 组合(Children)
    /// </summary>
    public class NewExpansionControlDto
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public string Foreground { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public List<NewExpansionControlDto> Children { get; set; } = new List<NewExpansionControlDto>();
    }

    #endregion
}
