/*
 * Builds the text and styling for one validation message tied to a ValidatableItem, and turns it
 * into a WPF TextBlock. Every public constructor runs the protected one first. That constructor
 * turns each argument into a display string, naming enums by member and naming fields and bundle
 * lists relative to the validated item, and then formats the message. The constructors then fill
 * two parallel style sets: one for when the item is required and one for when it is not.
 * MakeTextBlock asks the item whether it is required and applies the matching set. RangeDiagnostic
 * and HexEditDiagnostic pass the range text or the digit count as the single format argument and
 * read the item back cast to their own edit type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

//-----------------------------------------------------------------
namespace XmlVifEditor
{
  // Represents some diagnostic information from validation.
  public class Diagnostic
  {
    //-----------------------------------------------------------------
    public string Text { get; protected set; }

    //-----------------------------------------------------------------
    public ValidatableItem Validatable { get; }

    //-----------------------------------------------------------------
    public System.Windows.Visibility Visibility { get; set; } = System.Windows.Visibility.Visible;

    //-----------------------------------------------------------------
    public System.Windows.Visibility NotRequiredVisibility { get; set; } = System.Windows.Visibility.Visible;

    //-----------------------------------------------------------------
    public SolidColorBrush FontColor { get; set; } = AppColors.TextDefault;

    //-----------------------------------------------------------------
    public SolidColorBrush NotRequiredFontColor { get; set; } = AppColors.ToolTipDisabled;

    //-----------------------------------------------------------------
    public System.Windows.FontWeight FontWeight { get; set; } = System.Windows.FontWeights.Normal;

    //-----------------------------------------------------------------
    public System.Windows.FontWeight NotRequiredFontWeight { get; set; } = System.Windows.FontWeights.Normal;

    //-----------------------------------------------------------------
    public System.Windows.FontStyle FontStyle { get; set; } = System.Windows.FontStyles.Normal;

    //-----------------------------------------------------------------
    public System.Windows.FontStyle NotRequiredFontStyle { get; set; } = System.Windows.FontStyles.Normal;


    //-----------------------------------------------------------------
    protected Diagnostic(string formatStr, ValidatableItem validatable, params object[] arguments)
    {
      // Validatable must be assigned before MassageInput runs, because MassageSingleInput compares
      // argument ids against Validatable.Id. MakeTextBlock also dereferences it, so a null item is
      // rejected here.
      Validatable = validatable ?? throw new VIFEditBadArgumentsException("Internal Error: Diagnostic.Validatable cannot be null.");

      // A null format string becomes empty, and formatting an empty string yields an empty Text
      // whatever arguments were passed.
      var str = formatStr ?? string.Empty;
      var args = MassageInput(arguments);
      // String.Format throws FormatException when a placeholder index has no argument, for example
      // "{1}" with a single argument.
      this.Text = String.Format(str, args);

    }

    //-----------------------------------------------------------------
    public Diagnostic(string formatStr, ValidatableItem validatable,
      bool succeeded,
      bool outputOnSuccess = true,
      bool outputOnNotRequired = true,
      params object[] arguments) : this(formatStr, validatable, arguments)
    {
      // Only a passed check can be hidden here, and only in the required style set. A failure
      // stays visible whenever the item is required.
      if (succeeded && !outputOnSuccess) this.Visibility = System.Windows.Visibility.Collapsed;
      // The not-required visibility ignores success, so outputOnNotRequired false hides the
      // message for a non-required item whether the check passed or failed.
      if (!outputOnNotRequired) this.NotRequiredVisibility = System.Windows.Visibility.Collapsed;

      // Failure colouring and the bold weight below touch only the required style set. The
      // not-required set keeps the disabled tooltip colour and normal weight, so for a
      // non-required item a failure looks the same as a success.
      if (!succeeded) FontColor = AppColors.Bad;

      // The not-required colour stays ToolTipDisabled regardless of the outcome.
      this.NotRequiredFontColor = AppColors.ToolTipDisabled;

      if (!succeeded) this.FontWeight = System.Windows.FontWeights.Bold;
    }

    //-----------------------------------------------------------------
    public Diagnostic(string formatStr, ValidatableItem validatable,
      SolidColorBrush textColor,
      System.Windows.FontWeight fontWeight,
      System.Windows.Visibility visibility,
      System.Windows.FontStyle style,
      params object[] arguments) :
        this(formatStr, validatable, textColor, AppColors.ToolTipDisabled, fontWeight, visibility, style, arguments)
    {
    }

    //-----------------------------------------------------------------
    public Diagnostic(string formatStr, ValidatableItem validatable,
      SolidColorBrush textColor, SolidColorBrush notRequiredColor,
      System.Windows.FontWeight fontWeight,
      System.Windows.Visibility visibility,
      System.Windows.FontStyle style, 
      params object[] arguments) : this(formatStr, validatable, arguments)
    {
      // This constructor sets only the not-required colour of the second style set.
      // NotRequiredVisibility, NotRequiredFontWeight and NotRequiredFontStyle keep their defaults
      // of Visible and Normal.
      FontColor = textColor;
      NotRequiredFontColor = notRequiredColor;

      FontWeight = fontWeight;

      Visibility = visibility;
      FontStyle = style;
    }

    //-----------------------------------------------------------------
    protected string[] MassageInput(object[] objects)
    {
      // The result has one string per argument, in the same order, so placeholder positions still
      // line up. An empty params array gives an empty array, which is fine for a format string
      // with no placeholders.
      var newStrings = new string[objects.Count()];
      for(int i = 0; i < newStrings.Count(); ++i)
      {
        newStrings[i] = MassageSingleInput(objects[i]);
      }
      return newStrings;
    }

    //-----------------------------------------------------------------
    protected string MassageSingleInput(object obj)
    {
      // Process things that we know how to output clearly.

      string outputString = String.Empty;

      // For enums, ToString gives the member name, or the number for a value that is not a defined
      // member.
      if (obj is Enum)
      {
        outputString = obj.ToString();
      }
      else if (obj is VIFField field)
      {
        // If we're talking about the current field, spell out 'this field'.
        outputString = field.Id.FieldId == Validatable.Id.FieldId ? "This Field" : field.FullIdString();
      }
      else if (obj is DataBundleCollection dbc)
      {
        // If we're talking about the current data bundle, spell that out.
        outputString = $"{(dbc.Id.BundleId == Validatable.Id.BundleId ? "This" : "The Associated")} {dbc.FullIdString()} List";
      }
      else
      {
        // A null argument formats as an empty string, and any other unrecognised type uses its own
        // ToString.
        outputString = obj?.ToString() ?? String.Empty;
      }

      return outputString;

    }

    //-----------------------------------------------------------------
    public virtual string OutputDefaultText()
    {
      // The base version returns the formatted Text unchanged; derived classes may override it.
      return Text;
    }

    //-----------------------------------------------------------------
    public TextBlock MakeTextBlock()
    {
      // The requirement state is queried on every call, so a block built later reflects the item's
      // current state. Only the styling changes; the text is the same either way.
      var req = Validatable.IsRequired(false);

      var txt = new TextBlock()
      {
        Text = Text,
        Foreground = req ? FontColor : NotRequiredFontColor,
        FontWeight = req ? FontWeight : NotRequiredFontWeight,
        Visibility = req ? Visibility : NotRequiredVisibility,
        FontStyle = req ? FontStyle : NotRequiredFontStyle
      };

      return txt;
    }
  }

  // Represents some range-checking diagnostic information.
  public class RangeDiagnostic : Diagnostic
  {
    //-----------------------------------------------------------------
    public long Min => NumericEdit.Min;

    //-----------------------------------------------------------------
    public long Max => NumericEdit.Max;

    //-----------------------------------------------------------------
    public string Units => NumericEdit.Units;

    //-----------------------------------------------------------------
    public VIFFieldEdit NumericEdit => (VIFFieldEdit)Validatable;

    //-----------------------------------------------------------------
    public RangeDiagnostic(string formatStr, VIFFieldEdit numEdit, bool succeeded,
      bool outputOnSuccess = true, bool outputOnNotRequired = true) :
      base(formatStr, numEdit, succeeded, outputOnSuccess, outputOnNotRequired, RangeString(numEdit))
    {
    }

    //-----------------------------------------------------------------
    private static string RangeString(VIFFieldEdit edit)
    {
      // The leading space is added only when units exist. Min 0, Max 20, Units "V" gives "0 - 20
      // V", and with empty units it gives "0 - 20".
      var units = String.IsNullOrEmpty(edit.Units) ? "" : $" {edit.Units}";
      return $"{edit.Min} - {edit.Max}{units}";
    }
  }

  //-----------------------------------------------------------------
  public class HexEditDiagnostic : Diagnostic
  {
    //-----------------------------------------------------------------
    private VIFFieldHexDigits HexDigitEdit => (VIFFieldHexDigits)Validatable;

    //-----------------------------------------------------------------
    private int DigitCount => HexDigitEdit.DigitCount;

    //-----------------------------------------------------------------
    public HexEditDiagnostic(string formatStr, VIFFieldHexDigits hexDigits, bool succeeded,
      bool outputOnSuccess = true, bool outputOnNotRequired = true) :
      base(formatStr, hexDigits, succeeded, outputOnSuccess, outputOnNotRequired, hexDigits.DigitCount)
    {
    }

  }
}
