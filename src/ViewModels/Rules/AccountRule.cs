/*
 * Holds WPF validation rules for account, email, mobile and password inputs. Each rule returns a
 * failed ValidationResult with a message, or success with null content.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Callator.Huiwu.ViewModels.Rules
{
    public class AccountRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null, empty and whitespace-only values all fail.
            if (string.IsNullOrWhiteSpace(value?.ToString())) return new ValidationResult(false, "账号不能为空");

            return new ValidationResult(true, null);
        }
    }


    public class EmailRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var reg = new System.Text.RegularExpressions.Regex(@"^\s*([A-Za-z0-9_-]+(\.\w+)*@(\w+\.)+\w{2,5})\s*$");
            if (value == null || !reg.IsMatch(value.ToString())) return new ValidationResult(false, "邮箱地址不正确！");

            return new ValidationResult(true, null);
        }
    }


    public class MobileRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Needs exactly 11 digits with no spaces, starting with 1 and then 3 to 9.
            // "13800000000" passes and "12800000000" fails.
            var reg = new System.Text.RegularExpressions.Regex(@"^1[3-9][0-9]{9}$");
            if (value == null || !reg.IsMatch(value.ToString())) return new ValidationResult(false, "手机号码不正确");

            return new ValidationResult(true, null);
        }
    }


    public class PasswordRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString())) return new ValidationResult(false, "密码不能为空");

            return new ValidationResult(true, null);
        }
    }
}
