/*
 * One-way WPF value converters that turn view-model values into visibility, title text, option
 * labels, a file-name caption and a file-name color for bindings. Each converter checks the type
 * of its bound value or values and falls back to a fixed result on a mismatch; otherwise it picks
 * between two outcomes. The file-name converter also pushes the name and the dirty flag into the
 * main window title as a side effect.
 */
using System;
using System.Globalization;
using System.Windows;

namespace XmlVifEditor
{
    public class PresentPortsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            long productType;
            
            if (value is long)
                productType = (long) value;
            else
                return null;

            // Product type 0 shows the element, any other long collapses it, and a value that is
            // not a long gives null.
            return productType == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class ShowLoadButtonInMainWindowConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            bool atStartup;

            if (value is bool)
                atStartup = (bool) value;
            else
                return Visibility.Visible;

            // Hidden keeps the element's layout space once startup is over, and a value that is
            // not a bool leaves the element visible.
            return atStartup ? Visibility.Visible : Visibility.Hidden;
        }
    }

    public class AllowSelectProductTypeToTextConverter : OneWayMultiConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            bool atStartup;
            long productType;

            // values[0] is the startup flag and values[1] the product type.
            if (values[0] is bool)
            {
                atStartup = (bool)values[0];

                if (values[1] is long)
                {
                    productType = (long)values[1];
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
                return Visibility.Visible;

            // The editor title shows at startup or once the product type is not -1. For example,
            // atStartup false with productType -1 yields the selection prompt.
            return atStartup || productType != -1L ? "Sample Consortium VIF Editor" : "Select Product Type";
        }
    }

    public class NumericOptionConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (!(value is NumericOption no))
                return null;

            // -1 marks the unselected placeholder, which shows its label alone. For example, Value
            // 3 with label X becomes "3 : X".
            return no.Value == -1L ? no.LabelText : string.Format("{0} : {1}", no.Value, no.LabelText);
        }
    }

    public class FileNameStringConverter : OneWayMultiConverter
    {
        private const string m_NewFile = "<New VIF>";

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            var fileName = values[0] as string;
            // values[0] is the file name and values[1] the dirty flag. Anything but a true bool
            // counts as clean.
            Boolean dirtyBit = values[1] is Boolean && ((Boolean)values[1]) == true;

            // Each evaluation also refreshes the main window title, not just the returned caption.
            App.UpdateMainWindowTitle(fileName, dirtyBit);

            // A name with unsaved edits gets a trailing asterisk, so "board" while dirty shows
            // "board*". A null or empty name shows the placeholder without an asterisk, even when
            // dirty.
            if (!string.IsNullOrEmpty(fileName))
                return fileName + (dirtyBit ? "*" : "");

            return m_NewFile;
        }
    }

    public class FileNameColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Values that are not strings count as not set, the same as empty ones.
            return string.IsNullOrEmpty(value as string) ? AppColors.NotSet : AppColors.Good;
        }
    }
}
