/*
 * Offers exactly two choices, YES and NO, on top of the generic combo field. Text input and
 * ParseXMLInput input are turned from YES/NO words into number strings before the base parser sees
 * them. Output maps the numeric value back to YES/NO for text and to true/false for XML. ParseXml
 * handles the true/false attribute form by setting NumericValue directly, without the base parser.
 */
using System.Xml;
using System.Collections.Generic;

namespace XmlVifEditor
{
    /// <summary>
    /// The choice list is a SortedList ordered by the nested comparer, so the order of the two
    /// entries follows their numeric keys rather than their labels.
    /// </summary>
    public class VIFFieldComboYesNo : VIFFieldCombo
    {
        // 
        // Constructors
        // 

        public VIFFieldComboYesNo(VIFId id, bool componentLevel, long[] allowedProductTypes, BundleId bundleType, DataBundle container = null, bool hideIfNotRequired = false)
            : base(id, componentLevel, allowedProductTypes, bundleType,
                   new SortedList<long, string>(new Dictionary<long, string> { { Value.Yes, "YES"}, { Value.No, "NO" } }, new YesNoOrderComparer()),
                    false, container, hideIfNotRequired)
        {
        }

        // With this comparer, YES is listed before NO, instead of alphabetically by the string
        private class YesNoOrderComparer : Comparer<long>
        {
            public override int Compare(long x, long y)
            {
                // Negating the natural comparison sorts keys in descending numeric order, so the
                // larger of the two values is listed first.
                return -x.CompareTo(y);
            }
        }

        // 
        // Parsing input
        // 

        private string ToNumberString(string str)
        {
            // Upper-casing makes the match case-insensitive, so "yes" and "Yes" both give "1". A
            // null string becomes empty and falls to the default branch.
            string upper = str?.ToUpper() ?? "";
            string retval = "";
            switch (upper)
            {
                case "YES":
                    retval = "1";
                    break;
                case "NO":
                    retval = "0";
                    break;
                default:
                    // Unrecognised text, including empty text, is only logged. The empty retval is
                    // still passed to the base parser, which decides what an empty number string
                    // means.
                    App.Log("Unexpected input text: \"" + upper + "\" -- should be \"YES\" or \"NO\".", LogLevel.Normal, LogMsgBox.NoShow);
                    break;
            }
            return retval;
        }

        protected override void ParseTextInput(string str)
        {
            string numberString = ToNumberString(str);
            // Both input paths share ToNumberString, so text and XML accept the same words.
            base.ParseTextInput(numberString);
        }

        protected override void ParseXMLInput(string str)
        {
            string numberString = ToNumberString(str);
            base.ParseXMLInput(numberString);
        }

        // 
        // Text and XML output
        // 

        protected override string ValueTextOutput()
        {
            string textValue = "";
            switch (NumericValue)
            {
                case Value.No:
                    textValue = "NO";
                    break;
                case Value.Yes:
                    textValue = "YES";
                    break;
                default:
                    // Any value other than the two choices, such as a cleared selection, throws
                    // here instead of producing text.
                    throw new VIFEditorException("Unexpected value for YES/NO field: " + NumericValue + ".");
            }
            return textValue;
        }

        protected override string CommentOutput()
        {
            // YES/NO fields write no comment text alongside their value.
            return "";
        }

        protected override string MakeXmlValue()
        {
            // Values other than Yes or No leave this null.
            string xmlValue = null;
            if (NumericValue == Value.Yes)
            {
                xmlValue = "true";
            }
            else if (NumericValue == Value.No)
            {
                xmlValue = "false";
            }
            return xmlValue;
        }

        // 
        // XML input
        // 

        public override bool ParseXml(XmlElement elt, XmlNamespaceManager nsmgr)
        {
            string xmlValue = null;

            if (elt != null)
            {
                xmlValue = GetValueAttribute(elt);
            }

            // A missing element or an absent or empty value attribute returns false without
            // touching NumericValue, so the earlier value is kept.
            if (string.IsNullOrEmpty(xmlValue))
            {
                return false;
            }

            // Matching is case-sensitive: only the exact lower-case words are accepted, so "True"
            // lands in default.
            switch (xmlValue)
            {
                case "true":
                    NumericValue = Value.Yes;
                    break;
                case "false":
                    NumericValue = Value.No;
                    break;
                default:
                    // An unrecognised attribute clears the selection before failure is reported,
                    // unlike the empty case above.
                    NumericValue = NO_SELECTION;
                    return false;   // This result means failure
            }

            return true; // success
        }
    }
}
