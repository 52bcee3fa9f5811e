/*
 * Maps an ItemState bound value to view properties. One converter picks the label brush from
 * AppColors for each state, and the other decides whether the input is enabled. Both converters
 * cast the bound value straight to ItemState.
 */
using System;
using System.Globalization;
using System.Windows;
namespace XmlVifEditor
{
    public class ItemStateToLabelColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {

            // A value that is not a boxed ItemState fails at this cast. An ItemState value not
            // listed here falls through to the throwing default.
            switch ((ItemState)value)
            {
                case ItemState.NotRequired:
                    return AppColors.NotRequired;

                case ItemState.Fixed:
                    return AppColors.Constrained;

                case ItemState.Invalid:
                    return AppColors.Bad;
                case ItemState.Valid:
                    return AppColors.Good;
                default:
                    throw new VIFEditBadArgumentsException(string.Format("Unknown field state: {0}.",
                        value));
            }
        }
    }

    public class ItemStateToIsEnabledConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {

            // Only NotRequired and Fixed disable the input. Any other value, including one not
            // listed, leaves it enabled.
            switch ((ItemState)value)
            {
                case ItemState.NotRequired:
                case ItemState.Fixed:
                    return false;

                case ItemState.Invalid:
                case ItemState.Valid:
                    return true;

                default:
                    return true;
            }
        }
    }

}
