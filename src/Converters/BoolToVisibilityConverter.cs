/*
 * Maps a bool to Visibility for one-way WPF bindings: true shows and false collapses, and a string
 * parameter of exactly "Invert" swaps the two.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MarkupCustom.Converters;
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b)
        {
            // Handle inversion parameter
            if (parameter is string p && p == "Invert")
            {
                return b ? Visibility.Collapsed : Visibility.Visible;
            }

            return b ? Visibility.Visible : Visibility.Collapsed;
        }
        // A null or non-bool value collapses even when "Invert" is passed, so nothing shows until
        // a real bool arrives.
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
