/*
 * WPF value converters for the main window that turn bound values (product type numbers, a file
 * name string, version objects and a numeric option) into tooltip text, labels, font weights,
 * status colors and tab visibility. Each class derives from OneWayConverter and overrides only
 * Convert. The product type converters accept a boxed Int64 or Int32 and pass the number to
 * VIF.IsValidVifProductType before any label lookup. The version converters compare the bound
 * version against an App-wide version and report Bad or Good.
 */
using System;
using System.Windows;
using System.Globalization;

namespace XmlVifEditor {
   public class TooltipFromProductTypeConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         // A boxed Int32 must be unboxed as Int32 and then widened, because casting it straight to
         // Int64 throws InvalidCastException; any other value, null included, leaves -1 for the
         // validity check to judge.
         Int64 type = -1;
         if (value is Int64) { type = (Int64)value; }
         else if (value is Int32) { type = (Int32)value; }
         String tooltip = "Choose a Product Type to create a new Vendor Info File.";
         // The label table is indexed only after the type passes the check; otherwise the generic
         // prompt is returned.
         if (XmlVifEditor.VIF.IsValidVifProductType(type)) {
            tooltip = String.Format("Create a new {0} Vendor Info File",
               App.VIF.VifProductTypeOptions[type].LabelText);
         }
         return tooltip;
      }
   } // class

   public class FileNameFontWeightConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         // `as String` gives null for non-string values, so they get Normal just like null or "";
         // for example "a.xml" gives Bold.
         if (String.IsNullOrEmpty(value as String)) { return FontWeights.Normal; }
         return FontWeights.Bold;
      }
   } // class

   public class ProductTypeStringConverter : OneWayConverter {
      private const String m_UnselectedProductType = "<Unselected>";
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         Int64 type = -1;
         if (value is Int64) { type = (Int64)value; }
         else if (value is Int32) { type = (Int32)value; }
         if (!XmlVifEditor.VIF.IsValidVifProductType(type)) {
            return m_UnselectedProductType;
         }
         // The narrowing cast to int happens only after the validity check above has passed.
         return VifViewModel.VIF_Product_Type_List[(int)type].LabelText;
      }
   } // class

   public class ProductTypeColorConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         Int64 type = -1;
         if (value is Int64) { type = (Int64)value; }
         else if (value is Int32) { type = (Int32)value; }
         if (!XmlVifEditor.VIF.IsValidVifProductType(type)) {
            return XmlVifEditor.AppColors.Bad;
         }
         return XmlVifEditor.AppColors.Good;
      }
   } // class

   public class SpecVersionStringConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         var ver = value as VersionNumber;
         // A null or non-VersionNumber value falls back to the application's specification
         // version, so some version always appears.
         if (ver == null) { ver = App.AppSpecificationVersion; }
         return String.Format("Version {0}", ver);
      }
   } // class

   public class SpecVersionColorConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         var docVersion = value as VersionNumber;
         if (docVersion == null) { return XmlVifEditor.AppColors.Bad; }
         // Good only when the document version IsTheSameAs the application's specification
         // version; a missing or different version is Bad.
         if (!docVersion.IsTheSameAs(App.AppSpecificationVersion)) {
            return XmlVifEditor.AppColors.Bad;
         }
         return XmlVifEditor.AppColors.Good;
      }
   } // class

   public class AppVersionStringConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         var ver = value as ApplicationVersion;
         // The fallback here is App.DocAppVersion, while AppVersionColorConverter compares against
         // App.ApplicationVersion.
         if (ver == null) { ver = App.DocAppVersion; }
         return ver.ToString();
      }
   } // class

   public class AppVersionColorConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         var docVersion = value as ApplicationVersion;
         if (docVersion == null) { return XmlVifEditor.AppColors.Bad; }
         if (!docVersion.IsTheSameAs(App.ApplicationVersion)) {
            return XmlVifEditor.AppColors.Bad;
         }
         return XmlVifEditor.AppColors.Good;
      }
   } // class

   public class EmptyTabVisibilityConverter : OneWayConverter {
      public override object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo) {
         var option = value as NumericOption;
         if (option == null) { return null; }
         // Visible only when Value is exactly -1; any other value collapses the tab, and a null or
         // non-NumericOption returns null instead of a Visibility.
         return (option.Value == -1L) ? Visibility.Visible : Visibility.Collapsed;
      }
   } // class
} // namespace
