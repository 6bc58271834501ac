/*
 * Turns a bool into one of two icon glyph strings for WPF bindings; only a true bool picks the
 * first glyph, so false, null or any non-bool value gets the second, and converting back throws.
 */
using System.Globalization;
using System.Windows.Data;

namespace MarkupCustom.Converters;
public class BoolToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Assuming true = locked, false = unlocked
        if (value is bool isLocked && isLocked)
        {
            return "\uE8B7"; // Lock closed
        }
        else
        {
            return "\uE7C3"; // Lock open
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
