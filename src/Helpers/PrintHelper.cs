using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 参会证绘制与打印机设置
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// 共用的打印对话框：保留用户选定的打印机和打印设置，之后的打印沿用
        /// </summary>
        internal static readonly PrintDialog Dialog = new PrintDialog();

        /// <summary>
        /// 打印机设置
        /// </summary>
        public static void PrintSetting()
        {
            Dialog.ShowDialog();
        }

        /// <summary>
        /// 按设计绘制整张参会证(缩略图、测试打印)；取 cards 的第一项，为 null 时字段占位符原样显示
        /// </summary>
        public static FrameworkElement BuildThumbVisul(List<CardControlDto> controls, List<PrintCardDto> cards, PointDto offset, CardContentDto content)
        {
            return BuildVisual(controls, offset, content, CardValues(cards?[0]), null);
        }

        /// <summary>
        /// 占位符 → 值；card 为 null 时为空
        /// </summary>
        internal static Dictionary<string, string> CardValues(PrintCardDto card)
        {
            var values = new Dictionary<string, string>();
            if (card == null) return values;
            values["{姓名}"] = card.Name;
            values["{职务}"] = values["{职位}"] = card.Post;
            values["{公司名称}"] = card.Company;
            values["{会议标题}"] = card.MeetingTitle;
            return values;
        }

        /// <summary>
        /// 绘制：纸张大小的画布，控件按打印区域偏移摆放；qrText 不为空时二维码控件画成它的二维码
        /// </summary>
        internal static FrameworkElement BuildVisual(IEnumerable<CardControlDto> controls, PointDto offset, CardContentDto content,
            Dictionary<string, string> values, string qrText)
        {
            var page = new Canvas
            {
                Width = content.PageSize.Width,
                Height = content.PageSize.Height,
                Background = string.IsNullOrEmpty(content.Background)
                    ? (Brush)Brushes.White
                    : new ImageBrush(ImageHelper.BitmapImageFromBase64(content.Background))
            };
            foreach (var dto in controls)
            {
                FrameworkElement element;
                switch (dto.Type)
                {
                    case 1:
                        element = new Image
                        {
                            Source = string.IsNullOrEmpty(qrText)
                                ? new BitmapImage(new Uri("pack://application:,,," + dto.Text))
                                : (ImageSource)new QrImageConverter().Convert(qrText, typeof(ImageSource), null, null)
                        };
                        break;
                    case 3:
                        element = new Image { Source = ImageHelper.BitmapImageFromBase64(dto.Text) };
                        break;
                    default:
                        var text = dto.Text ?? string.Empty;
                        foreach (var kv in values) text = text.Replace(kv.Key, kv.Value);
                        element = new TextBlock
                        {
                            Text = text,
                            FontSize = dto.FontSize,
                            Foreground = new SolidColorBrush(dto.Foreground.CastTo(Colors.Black))
                        };
                        break;
                }
                if (element is Image image) image.Stretch = Stretch.Fill;
                element.Width = dto.Width;
                element.Height = dto.Height;
                Canvas.SetLeft(element, offset.X + dto.Left);
                Canvas.SetTop(element, offset.Y + dto.Top);
                page.Children.Add(element);
            }
            page.Measure(new Size(page.Width, page.Height));
            page.Arrange(new Rect(0, 0, page.Width, page.Height));
            page.UpdateLayout();
            return page;
        }

        /// <summary>
        /// 把视图按给定大小画成 PNG，返回 base64
        /// </summary>
        public static string CanvasBase64(Visual visual, SizeDto size)
        {
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
