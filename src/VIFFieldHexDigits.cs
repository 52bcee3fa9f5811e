using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace XmlVifEditor
{
    /// <summary>
    /// A class derived from the VIFFieldString class whose strings are restricted to a fixed number of hexadecimal digits.
    /// The hexadecimal value will be stored in a fixed number of hexadecimal digits, e.g.:  if the count is three, the
    /// value 0xAB will be stored as 0AB.
    /// </summary>
    public class VIFFieldHexDigits : VIFFieldString
    {
        /// <summary>
        /// Gets the hexadecimal digit count for this field.  All values will contain this many hexadecimal digits.
        /// </summary>
        public int DigitCount { get; }

        /// <summary>
        /// Gets or sets the most recent caret location within the controls edit box string, if that
        /// control is bound to this field.
        /// </summary>
        protected int CaretLoc { get; set; } = 0;

        /// <summary>
        /// Registers the text-changed and selection-changed handlers on the bound edit box. Both
        /// need Controls to be bound, so this runs after the base class has attached them.
        /// </summary>
        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);
            if (Controls != null)
            {
                this.EditInterface.SetHandler(MakeTextChangedEventHandler(this), MakeEditSelectionChangedHandler(this));
                // Input is forced to upper case, so typed digits match the upper-case form that
                // ParseTextInput and ParseXml store.
                this.Edit.CharacterCasing = CharacterCasing.Upper;
            }
        }

        /// <summary>
        /// Create the VIFField.
        /// </summary>
        /// <param name="id">The id of this field.  See the definition of VIFId for supported field ids.</param>
        /// <param name="componentLevel">True if this field applies to component bundles, false if it applies to 
        /// master and dummy bundles.</param>
        /// <param name="allowedProductTypes">A list of VIF product ids for which this field should be displayed.
        /// See VIFProductTypes for valid product ids.</param>
        /// <param name="bundleType">The type of bundle (master, component, or dummy) with which this field is associated.</param>
        /// <param name="count">Hexadecimal digit count for this field.  All values will contain this many hexadecimal digits.</param>
        public VIFFieldHexDigits(VIFId id, bool componentLevel, long[] allowedProductTypes, BundleId bundleType,
                                     int count, DataBundle container = null,
                                     bool hideIfNotRequired = false) :
                      base(id, componentLevel, allowedProductTypes, bundleType, container, hideIfNotRequired)
        {
            // A digit count of zero or less could never be satisfied by CalcDefaultValidity, so it
            // is rejected when the field is created.
            if (count < 1)
            {
                throw new VIFEditBadArgumentsException("Bad digit count: " + count.ToString() +
                                                       ".  " + id.ToString() + " field must have at least one digit.");
            }

            this.DigitCount = count;
        }
        /// <summary>
        /// Return a string describing this object.
        /// </summary>
        /// <returns>A string describing this object.</returns>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(this.StringValue))
            {
                return String.Format("{0}, <not set>", this.Id);
            }

            return String.Format("{0}, Value = 0x{1}", this.Id, this.StringValue);
        }

        /// <summary>
        /// Add the default diagnostic to the diagnostic list provided.
        /// </summary>
        public override List<Diagnostic> AppendDefaultDiagnostic()
        {
            // The "complete" flag for the diagnostic comes from the same validity function the
            // field uses for its own validation.
            bool isComplete = this.DefaultIsValid()(this, this);
            List<Diagnostic> diag = new List<Diagnostic>() { new HexEditDiagnostic("This field is a {0}-digit hexadecimal number",
                                                                                    this, isComplete, true, true) };
            return diag;
        }

        protected RoutedEventHandler MakeEditSelectionChangedHandler(VIFFieldHexDigits hexField)
        {
            return ((sender, e) => {
                // Remembers where the caret was after every selection change, so a rejected edit
                // can put the caret back in the same place.
                hexField.CaretLoc = hexField.Edit.CaretIndex;
            });
        }

        /// <summary>
        /// Default validity function for VIFFieldHexDigits.  Returns true if a non-empty
        /// string of exactly DigitCount digits is set, false otherwise.
        /// <param name="caller">The ValidatableItem requesting a validity check.</param>
        /// </summary>
        protected override bool CalcDefaultValidity(VIFField caller)
        {
            // Only the length is checked here; the text-changed handler has already made sure the
            // digits are hex. For example, with DigitCount 3, "0AB" is valid but "AB" is not.
            return !(String.IsNullOrEmpty(this.StringValue)) && (this.StringValue.Count() == this.DigitCount);
        }

        /// <summary>
        /// Create a TextChangedEventHandler for this field.
        /// </summary>
        protected static TextChangedEventHandler MakeTextChangedEventHandler(VIFFieldHexDigits field)
        {
            return ((sender, e) => {
                // Get the VIFFieldString object
                VIFFieldHexDigits hexField = field as VIFFieldHexDigits;
                // The handler captures the field itself, so this cast only fails if the factory is
                // handed the wrong type.
                if (!(hexField != null))
                {
                    throw new VIFEditNoFieldException("Internal error: " + field.VifId.ToString() +
                                                      " field is not a Hex Digits field.");
                }

                // Make sure the controls are set!
                if (hexField.Controls == null)
                {
                    throw new VIFEditNoFieldException("Internal error: " + hexField.VifId.ToString() +
                                                      " field Controls are null.");
                }

                // Parsing is done first, so StringValue already holds either the new text or the
                // reverted text before the edit box is rewritten.
                bool result = hexField.UpdateDigitString(hexField.Edit.Text);

                if (hexField.OnChangeHandlerIsSet)
                {
                    if (result)
                    {
                        // Writing the text back raises TextChanged again. Because the value is
                        // unchanged, the second pass also parses successfully, so it does not
                        // recurse without end.
                        hexField.Edit.Text = hexField.StringValue;
                        hexField.CaretLoc = hexField.Edit.CaretIndex;
                    }
                    else
                    {
                        // The change handler is switched off while the previous text is restored,
                        // so the revert is not treated as a user edit and validated again.
                        hexField.SetOnChange(false);
                        hexField.Edit.Text = hexField.StringValue;
                        // Setting Text moves the caret, so the position saved before the bad
                        // keystroke is restored.
                        hexField.Edit.CaretIndex = hexField.CaretLoc;
                        hexField.SetOnChange(true);
                    }

                    // Recheck validity of the entire VIF, since this item has been modified
                    hexField.Validate();
                    // The field's own bundle is validated against this field's id. Every other
                    // component bundle is then fully revalidated, because rules can depend on
                    // fields in other bundles.
                    VIFDefs.ValidateDataBundle(new ValidatableId(field.VifId), hexField.Container);
                    foreach (ComponentBundle comp in field.Container.VIF.Components)
                    {
                        if (comp != field.Container)
                        {
                            VIFDefs.ValidateDataBundle(comp);
                        }
                    }

                    field.OnValueChangedEvent(new EventArgs());
                }
            });
        }

        /// <summary>
        /// Empty input counts as success and clears the value. Anything that does not parse as hex,
        /// including more than 16 significant digits, fails and falls back to PreviousValue, or to
        /// empty if there is none.
        /// </summary>
        protected bool UpdateDigitString(string tryStr)
        {
            bool ret = true;
            long val = 0;

            if (!(String.IsNullOrEmpty(tryStr)))
            {
                ret = System.Int64.TryParse(tryStr, System.Globalization.NumberStyles.AllowHexSpecifier,
                                                null, out val);
            }

            if (this.Controls != null)
            {
                if (ret)
                {
                    // PreviousValue only moves forward on success, so it always holds the last
                    // text that was accepted.
                    this.EditInterface.PreviousValue = this.StringValue = tryStr;
                }
                else
                {
                    this.StringValue = this.EditInterface.PreviousValue ?? "";
                }
            }

            return ret;
        }

        /// <summary>
        /// Attempt to parse a "0x"-prefixed hexadecimal input string into the value stored in this VIFField.
        /// If this cannot be done or the input string is null or empty, the stored value is left unchanged.
        /// <param name="str">The string to parse.</param>
        /// </summary>
        protected override void ParseTextInput(string str)
        {
            if (this.Controls != null)
            {
                // Resets the fallback before loading, so a later bad edit cannot restore text from
                // an earlier document.
                this.EditInterface.PreviousValue = "";
            }

            this.CaretLoc = 0;

            // Empty is legit
            if (String.IsNullOrEmpty(str) || str.Count() < 2)
            {
                return;
            }

            // Check first two characters
            char c1 = str[0];
            if (c1 != '0')
            {
                return;
            }

            char c2 = str[1];

            if (!(c2 == 'x' || c2 == 'X'))
            {
                return;
            }

            // Parse the rest into a long
            string nonPrefix = str.Substring(2);
            long result;

            if (System.Int64.TryParse(nonPrefix, System.Globalization.NumberStyles.AllowHexSpecifier,
                                  null, out result))
            {
                // The digits are stored as given, without padding to DigitCount. For example,
                // "0xab" with DigitCount 3 stores "AB", which then fails validity until the user
                // completes it.
                this.StringValue = nonPrefix.ToUpper();

                if (this.Controls != null)
                {
                    // The handler is suspended so that writing the loaded text does not start a
                    // full validation pass.
                    this.SetOnChange(false);
                    this.Edit.Text = nonPrefix.ToUpper();
                    this.EditInterface.PreviousValue = this.Edit.Text;
                    this.Edit.CaretIndex += this.Edit.Text.Count();
                    this.CaretLoc = this.Edit.CaretIndex;
                    this.SetOnChange(true);
                }
            }
        }

        /// <summary>
        /// Store the given string as the value of this VIFField and show it in the bound edit box, if any.
        /// <param name="str">The string to store.</param>
        /// </summary>
        protected override void ParseXMLInput(string str)
        {
            this.StringValue = str;
            if (this.Controls != null)
            {
                this.Edit.Text = str ?? "";
            }
        }

        protected override string ValueTextOutput()
        {
            return "0x" + this.StringValue;
        }

        protected override string CommentOutput()
        {
            return this.StringValue;
        }

        /// <summary>
        /// The value is written as a "value" attribute; GetInnerText supplies the hex digits as the
        /// element text.
        /// </summary>
        protected override XmlAttribute MakeValueAttribute(XmlElement parent)
        {
            return parent.OwnerDocument.CreateAttribute("value");
        }

        protected override string GetInnerText()
        {
            return CommentOutput();
        }

        protected override string MakeXmlValue()
        {
            long val;
            // The XML value attribute holds the decimal form of the hex digits, for example "0AB"
            // is written as "171". An empty or invalid StringValue gives null.
            if (!System.Int64.TryParse(this.StringValue, System.Globalization.NumberStyles.AllowHexSpecifier,
                                      null, out val))
            {
                return null;
            }

            return val.ToString();
        }

        public override bool ParseXml(System.Xml.XmlElement elt, XmlNamespaceManager nsmgr)
        {
            string inputVal = null;
            if (elt != null)
            {
                inputVal = GetValueAttribute(elt);
            }

            if (String.IsNullOrEmpty(inputVal))
            {
                return false;
            }

            long val;
            // The attribute is read as a decimal number, the reverse of MakeXmlValue. Negative
            // values parse here and are then formatted as 16 two's-complement digits.
            if (!System.Int64.TryParse(inputVal, out val))
            {
                return false;
            }

            // Builds a format such as "{0:X3}", which zero-pads to DigitCount. For example, 171
            // becomes "0AB".
            string formatStr = String.Format("{{0:X{0}}}", this.DigitCount);

            this.StringValue = String.Format(formatStr, val);
            if (this.Controls != null)
            {
                this.SetOnChange(false);
                this.Edit.Text = this.StringValue;
                this.EditInterface.PreviousValue = this.Edit.Text;
                this.Edit.CaretIndex += this.Edit.Text.Count();
                this.CaretLoc = this.Edit.CaretIndex;
                this.SetOnChange(true);
            }

            // Values too large for DigitCount produce more digits than allowed, so the load is
            // reported as failed even though the value is kept.
            return (this.StringValue.Count() == this.DigitCount);
        }
    }
}
