/*
 * Static input checks; IsLength also returns its failure reason through message, while the phone
 * and ID checks return only a bool.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public static class VerifyHelper
    {
        /// <summary>长度在 [min, max] 内(去首尾空格); allowEmpty 时空值通过</summary>
        public static bool IsLength(string value, int min, int max, out string message, bool allowEmpty = false)
        {
            // Null counts as empty and surrounding spaces are ignored, so "  ab " has length 2.
            var length = (value ?? "").Trim().Length;
            message = "";
            if (length == 0 && allowEmpty) return true;
            if (length == 0) message = "不能为空";
            else if (length < min) message = $"长度不能少于{min}个字符";
            else if (length > max) message = $"长度不能超过{max}个字符";
            return message == "";
        }

        /// <summary>大陆手机号: 1 开头 11 位</summary>
        public static bool IsPhone(string phone)
        {
            return Regex.IsMatch(phone ?? "", @"^1[3-9]\d{9}$");
        }

        /// <summary>身份证号: 15 位数字, 或 18 位(末位校验码 0-9/X)</summary>
        public static bool isIDCard(string id)
        {
            id = (id ?? "").ToUpperInvariant();
            // Fifteen-digit numbers pass with no checksum.
            if (Regex.IsMatch(id, @"^\d{15}$")) return true;
            if (!Regex.IsMatch(id, @"^\d{17}[\dX]$")) return false;
            int[] weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            // Weighted sum of the first 17 digits; the sum mod 11 picks the expected check
            // character, which is compared with the upper-cased last one, so a lowercase x passes.
            var sum = weights.Select((w, i) => w * (id[i] - '0')).Sum();
            return "10X98765432"[sum % 11] == id[17];
        }
    }
}
