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
            // A value that is not a number yet (a binding not resolved) counts as 0.
            double[] numbers = new double[values.Length];
            double total = 0;
            for (int i = 0; i < values.Length; i++)
            {
                numbers[i] = values[i] is IConvertible ? System.Convert.ToDouble(values[i], CultureInfo.InvariantCulture) : 0;
                total += numbers[i];
            }

            double part = numbers[(int)(ERowTypeEx2)parameter];
            double percent = total > 0 ? Math.Round(part * 100 / total) : 0;
            return percent.ToString("0", culture ?? CultureInfo.CurrentCulture) + " %";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
