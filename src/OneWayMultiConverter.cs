/*
 * Base for one-way WPF multi-value converters. Subclasses supply Convert, while ConvertBack
 * throws, so multi-bindings using it must stay one-way.
 */
namespace XmlVifEditor
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public abstract class OneWayMultiConverter : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo cultureInfo);

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("class XmlVifEditor.OneWayMultiConverter: ConvertBack not implemented.");
        }
    }
}
