using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Talderia.Dorsavan.Main
{
    /// <summary>
    /// Fills a resource text's placeholders ({0}, {1}...). The parameter is the text's key, or
    /// "key;argKey1;argKey2" where the arguments are other resource texts (button names); else the
    /// bound value(s) are the arguments. Day counts are shown without sign (days to or since the
    /// licence's expiration), dates without the time.
    /// </summary>
    public class LocFormatConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(new[] { value }, targetType, parameter, culture);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] keys = ((string)parameter).Split(';');
            string format = Resources.Resources.ResourceManager.GetString(keys[0], Resources.Resources.Culture) ?? "?";
            object[] args = keys.Length > 1
                ? keys.Skip(1).Select(k => (object)Resources.Resources.ResourceManager.GetString(k, Resources.Resources.Culture)).ToArray()
                : values.Select(v => v is int ? Math.Abs((int)v) : v is DateTime ? ((DateTime)v).ToString("d", culture) : v).ToArray();
            return string.Format(culture, format, args);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
