using System.ComponentModel;

// Root namespace: every Callator.Huiwu.* file reaches these extensions without a using
// (ExpansionDesign.xaml.cs imports only Commands and Common).
namespace Callator.Huiwu
{
    public static class Extensions
    {
        /// <summary>字符串转 T(数字、颜色"#AARRGGBB"等, 按 T 的 TypeConverter), 失败得 default</summary>
        public static T CastTo<T>(this string value) => value.CastTo(default(T));

        /// <summary>字符串转 T, 失败得 fallback</summary>
        public static T CastTo<T>(this string value, T fallback)
        {
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>毫米转像素(96 dpi)</summary>
        public static double MmToPx(this double mm) => mm / 25.4 * 96;
    }
}
