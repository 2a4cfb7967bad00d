/*
 * Defines a string attached property PlaceHolder that defaults to empty. The static Get/Set pair
 * follows the naming XAML needs to read and set it on any DependencyObject.
 */
using System.Windows;
using System.Windows.Controls;

namespace FilePrintApp
{
    public class ControlAttachProperty
    {
        public static readonly DependencyProperty PlaceHolderProperty = DependencyProperty.RegisterAttached("PlaceHolder", typeof(string), typeof(ControlAttachProperty), new PropertyMetadata(string.Empty));

        public static string GetPlaceHolder(DependencyObject obj)
        {
            return (string)(obj.GetValue(PlaceHolderProperty));
        }
        public static void SetPlaceHolder(DependencyObject obj,string value)
        {
            obj.SetValue(PlaceHolderProperty, value);
        }
    }
}
