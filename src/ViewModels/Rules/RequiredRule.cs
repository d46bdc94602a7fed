/*
 * Rejects null and empty values with two different messages. Whitespace-only text passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Callator.Huiwu.ViewModels.Rules
{
    public class RequiredRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, "该字段不能为空值！");
            }
            else if (string.IsNullOrEmpty(value.ToString()))
            {
                return new ValidationResult(false, "该字段不能为空！");
            }
            return new ValidationResult(true, null);
        }
    }
}
