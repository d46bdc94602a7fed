/*
 * Holds three WPF helpers for the card and screen designer. DesignerThumb sits in the template of
 * a ContentControl on a Canvas. On each drag step it moves or resizes that control, then copies
 * the new value into same-named properties of the control's DataContext by reflection.
 * Base64ImageConverter turns a base64 string into an image, and EnumBoolConverter binds an enum
 * value to radio buttons, one per member name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Callator.Huiwu.Core.Helper;

namespace Callator.Huiwu.Views
{
    /// <summary>
    /// 设计器控件(DesignerItemStyle)的拖动/缩放手柄：移动或缩放所在的 ContentControl，
    /// 并把 Left/Top/Width/Height 写回它的 DataContext(CardControlDto、NewExpansionControlDto)
    /// </summary>
    public class DesignerThumb : Thumb
    {
        public bool IsResize { get; set; }

        public DesignerThumb()
        {
            DragDelta += (sender, e) =>
            {
                if (!(TemplatedParent is ContentControl item)) return;
                if (IsResize)
                {
                    // Resizing starts from the rendered size and keeps each side at 10 or more.
                    // For example, a 40-wide item dragged by -50 becomes 10 wide, not -10.
                    item.Width = Math.Max(10, item.ActualWidth + e.HorizontalChange);
                    item.Height = Math.Max(10, item.ActualHeight + e.VerticalChange);
                    Write(item.DataContext, "Width", item.Width);
                    Write(item.DataContext, "Height", item.Height);
                    return;
                }
                // Canvas.GetLeft gives NaN when Left was never set, and that NaN would then be
                // stored on both the control and its DataContext.
                var left = Canvas.GetLeft(item) + e.HorizontalChange;
                var top = Canvas.GetTop(item) + e.VerticalChange;
                Canvas.SetLeft(item, left);
                Canvas.SetTop(item, top);
                Write(item.DataContext, "Left", left);
                Write(item.DataContext, "Top", top);
            };
        }

        private static void Write(object dto, string name, double value)
        {
            // A null DataContext, or one without the named property, is skipped. The double is
            // converted to the property's type, so an int Width receives a rounded value.
            var prop = dto?.GetType().GetProperty(name);
            prop?.SetValue(dto, Convert.ChangeType(value, prop.PropertyType));
        }
    }

    /// <summary>
    /// base64 图片 → ImageSource
    /// </summary>
    public class Base64ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value as string) ? null : ImageHelper.BitmapImageFromBase64((string)value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// 枚举 ↔ 单选框：参数为枚举成员名
    /// </summary>
    public class EnumBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString() == parameter as string;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
    }
}
