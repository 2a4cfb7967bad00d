/*
 * One-way WPF converter that formats a byte count as text with 1024-based units. ConvertBack
 * throws, so the converter only suits one-way bindings.
 */
using System;
using System.Windows.Data;

namespace FilePrintApp
{
    public class KBConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int; any other type makes this cast throw.
            int intValue = (int)value;
            double divisor = 1024;
            if (intValue < divisor)
            {
                return intValue.ToString() + "B";
            }
            else if (intValue < Math.Pow(divisor, 2))
            {
                // Rounds to whole kilobytes: 1536 gives 1.5 and prints "2KB". In the next branch,
                // 5242880 prints "5.00MB".
                return (intValue / divisor).ToString("f0") + "KB";
            }
            else if (intValue < Math.Pow(divisor, 3))
            {
                return (intValue / Math.Pow(divisor, 2)).ToString("f2") + "MB";
            }
            else if (intValue < Math.Pow(divisor, 4))
            {
                return (intValue / Math.Pow(divisor, 3)).ToString("f2") + "G";
            }
            else
            {
                return (intValue / Math.Pow(divisor, 4)).ToString("f2") + "T";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
