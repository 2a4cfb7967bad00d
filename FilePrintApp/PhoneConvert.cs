/*
 * Masks phone numbers in WPF bindings: a value of 10 or more characters keeps its first three
 * characters and everything from the eighth on, with four asterisks in between.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace FilePrintApp
{
    public class PhoneConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value!=null)
            {
                string phone= value.ToString();
                if (phone.Length >= 10)
                {
                    // Example: "12345678901" becomes "123" + "****" + "8901", so the length is
                    // kept; null or shorter values pass through unchanged.
                    return phone.Substring(0,3) + "****" + phone.Substring(7, phone.Length - 7);
                }

            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
