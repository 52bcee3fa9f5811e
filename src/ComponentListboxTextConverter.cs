/*
 * Turns a bound component bundle and product type into a list box item's text: the port label for
 * a port product, fixed names for cables and re-timers, and a placeholder for anything else.
 */
using System;

namespace XmlVifEditor
{
    public class ComponentListboxTextConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // A value that is not a boxed long, including null, becomes -1, which the check below
            // rejects.
            var productType = (values[1] is long ? (long)values[1] : -1);

            if (!(values[0] is ComponentBundle))
            {
                return "<Bad Port Label>";
            }

            ComponentBundle cb = values[0] as ComponentBundle;

            if (cb == null || productType == -1)
            {
                return "<Bad Port Label>";
            }

            switch (productType)
            {
                case Value.PortProduct:
                    return $"Port: {cb.PortLabel}";
                case Value.Cable:
                    return "Cable";
                case Value.Retimer:
                    return "Re-timer";
                default:
                    return "<Bad Port Label>";
            }
        } // Convert
    } // class ComponentListboxTextConverter
}
