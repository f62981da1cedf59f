using System;
using System.Globalization;
using System.Windows.Data;

namespace Talderia.Dorsavan.PieGraph
{
    /// <summary>
    /// The share of one value in the sum of all values, as whole percent ("25 %"). The values are
    /// numbers (seconds); the parameter is an ERowTypeEx2 whose value is the index of the one to
    /// print. With a sum of zero every share is 0 %.
    /// </summary>
    public class PercentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double total = 0;
            foreach (object value in values)
            {
                total += System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }

            double part = System.Convert.ToDouble(values[(int)(ERowTypeEx2)parameter], CultureInfo.InvariantCulture);
            double percent = total > 0 ? Math.Round(part * 100 / total) : 0;
            return percent.ToString("0", culture ?? CultureInfo.CurrentCulture) + " %";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
