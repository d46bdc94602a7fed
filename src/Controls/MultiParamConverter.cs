using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// MultiBinding → object[] of its values (a command parameter of several parts).
    /// </summary>
    public class MultiParamConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.ToArray();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
