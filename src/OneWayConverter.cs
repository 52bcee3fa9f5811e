/*
 * Base for one-way WPF value converters. Subclasses supply Convert, while ConvertBack throws, so
 * bindings that use it must not write back to their source.
 */
namespace XmlVifEditor
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("class XmlVifEditor.OneWayConverter: ConvertBack not implemented.");
        }
    }
}
