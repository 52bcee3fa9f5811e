/*
 * Picks the text color for a port entry: the bad color when the first bound value is not a
 * component bundle or fails IsValid, otherwise the default text color.
 */
using System;

namespace XmlVifEditor
{
    public class PortManagerPortColorConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Only values[0] is read; any other bound values do not affect the result.
            if (!(values[0] is ComponentBundle))
            {
                return AppColors.Bad;
            }

            ComponentBundle cb = values[0] as ComponentBundle;

            if (cb == null)
            {
                return AppColors.Bad;
            }

            if (!cb.IsValid(false))     // No additional checking on initial display, as it's based of reading the file
            {
                return AppColors.Bad;
            }

            return AppColors.TextDefault;
        } // Convert
    }
}
