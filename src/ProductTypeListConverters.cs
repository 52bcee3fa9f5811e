/*
 * One-way WPF value converters for the product-type list: one produces each item's display label,
 * the other reports whether a value is a valid VIF product type.
 */
using System;
using System.Globalization;
using System.Windows.Markup; // for MarkupExtension

namespace XmlVifEditor
{
  //-----------------------------------------------------------------
  public class ProductTypeNamesConverter : OneWayConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
    {
      // Any value that is not a NumericOption, including null, is treated as Unselected and shown
      // as "<Product Type>".
      NumericOption option = (value is NumericOption o) ? o : NumericOption.Unselected;

      if (option == NumericOption.Unselected) return "<Product Type>";

      // Shows the numeric value before the label, separated by a colon and a space.
      return $"{option.Value}: {option.LabelText}";
    }
  }

  //-----------------------------------------------------------------
  public class ProductTypeIsEnabledConverter : OneWayConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
    {
      // A value that is neither long nor int keeps -1 and is passed to the product-type check as
      // it is.
      long productType = -1;

      if (value is long longValue)
      {
        productType = longValue;
      }
      else if (value is int intValue)
      {
        productType = intValue;
      }

      return VIF.IsValidVifProductType(productType);
    }
  }
}
