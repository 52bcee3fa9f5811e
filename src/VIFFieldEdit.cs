using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace XmlVifEditor
{
    public class VIFFieldEdit : VIFFieldNumeric
    {
        /// <summary>
        /// Displayed value = file value × Factor. For example, with Factor 100, a file value of 5
        /// is shown as 500.
        /// </summary>
        public Int64 Factor { get; set; } = 1;

        /// <summary>
        /// Create the VIFFieldEdit parameter.
        /// </summary>
        /// <param name="id">The id of this field.  See the definition of VIFId for supported field ids.</param>
        /// <param name="componentLevel">True if this field applies to component bundles, false if it applies to 
        /// master and dummy bundles.</param>
        /// <param name="allowedProductTypes">A list of VIF product ids for which this field should be displayed.
        /// See VIFProductTypes for valid product ids.</param>
        /// <param name="bundleType">The type of bundle (master, component, or dummy) with which this field is associated.</param>
        /// <param name="units">A string holding the units for this field.  Null or empty string signals no units.</param>
        /// <param name="factor">A factor to apply to the input value to calculate the VIFField's value.  E.g.: a factor of 100
        /// can be applied to a percentage value before saving to the VIF file.</param>
        /// <param name="min">The minimimum allowed value for this field.</param>
        /// <param name="max">The maximum allowed value for this field.</param>
        public VIFFieldEdit(VIFId id, bool componentLevel, long[] allowedProductTypes, BundleId bundleType,
                            Int64 min, Int64 max, Int64 factor = 1, string units = "", DataBundle container = null,
                            bool hideIfNotRequired = false) : 
                base(id, componentLevel, allowedProductTypes, bundleType, container, hideIfNotRequired)
        {
            // Factor is used as a divisor when saving, so zero would throw on output.
            if (factor == 0)
            {
                throw new VIFEditBadArgumentsException("VIFFieldEdit: Factor must be non-zero.");
            }

            Min = min;
            Max = max;
            Factor = factor;
            Units = units;
            // Scaling from the raw file value is deferred to load time, when CalcFromRawInput
            // runs.
            this.OnLoadFunc = DefaultOnLoadFunc;
            // The change handler is turned on when the field is constructed, so edits are
            // processed as soon as a control is bound.
            this.SetOnChange(true);
        }

        /// <summary>
        /// Return a string describing this object.
        /// <returns>A string describing this object.</returns>
        /// </summary>
        public override string ToString()
        {
            Func<long, string> ValToStr = (long val) => { 
                            if (val == NO_SELECTION)
                            {
                                return "<not set>";
                            }

                            string unitStr = "";
                            if (!String.IsNullOrEmpty(Units))
                            {
                                unitStr += String.Format(" {0}", this.Units ?? "");
                            }

                            if (this.Factor != 1)
                            {
                                // The "saved to" figure uses integer division, so any remainder is
                                // lost. For example, 250 with Factor 100 is saved as 2.
                                unitStr += String.Format(" (Factor = {0}, saved to {1})",
                                    this.Factor, this.NumericValue / this.Factor);
                            }

                            if (this.NumericValue < this.Min || this.NumericValue > this.Max)
                            {
                                unitStr += String.Format("- <out of range: Min = {0}, Max = {1}>", 
                                                         this.Min, this.Max);
                            }
                            return String.Format("{0}{1}", this.NumericValue, unitStr);  
            };

            return String.Format("{0}, Value = {1}", this.Id, ValToStr(this.NumericValue));
        }

        /// <summary>
        /// Add the default diagnostic to the diagnostic list provided.
        /// </summary>
        public override List<Diagnostic> AppendDefaultDiagnostic()
        {
            bool isComplete = this.DefaultIsValid()(this, this);
            List<Diagnostic> diag = new List<Diagnostic>() { new RangeDiagnostic("Valid values for this field are in the range {0}.",
                                                                                    this, isComplete, true, true) };
            return diag;
        }

        /// <summary>
        /// The cast assumes OnLoadFunc is only ever called with a VIFFieldEdit.
        /// </summary>
        protected static void DefaultOnLoadFunc(ValidatableItem field)
        {
            ((VIFFieldEdit)field).CalcFromRawInput();
        }

        public void CalcFromRawInput()
        {
            // Scaling is only applied when a raw value was read. Otherwise the current value is
            // kept and only the display is refreshed.
            if (this.RawValueFromVif != NO_SELECTION)
            {
                NumericValue = this.RawValueFromVif * this.Factor;
            }

            string valueText = (this.NumericValue == NO_SELECTION) ? "" : this.NumericValue.ToString();
            if (this.Controls != null)
            {
                this.Edit.Text = valueText;
                this.EditInterface.PreviousValue = valueText;
                // The caret goes to the end of the text and is also remembered as the restore
                // point for a revert.
                this.Edit.CaretIndex = this.CaretLoc = this.Edit.Text.Count();
            }
        }

        /// <summary>
        /// Sets up the edit box according to the values stored in this field.
        /// <param name="control">The bound control.</param>
        /// </summary>
        public override void StartupControl(ControlInterface control)
        {
            // The check is for the exact type: a class derived from TextBox is rejected.
            if (typeof(TextBox) != control.Control.GetType())
            {
                throw new VIFEditBadArgumentsException(this.VifId.ToString() + " field: associated control has unexpected type: " +
                                                       control.Control.GetType().ToString() +
                                                       ". (" + typeof(TextBox).ToString() + " expected)");
            }

            // The handler is suspended while the initial text is set, so startup does not trigger
            // validation or value-changed events.
            SetOnChange(false);
            InitializeControls(control);
            Edit.Text = (this.NumericValue != NO_SELECTION) ? this.NumericValue.ToString() : "";
            this.Edit.CaretIndex = this.CaretLoc = this.Edit.Text.Count();
            this.EditInterface.ActivateHandler();
            this.SetOnChange(true);
        }

        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);
            if (Controls != null)
            {
                this.EditInterface.SetHandler(MakeTextChangedEventHandler(this));
            }

        }

        /// <summary>
        /// Gets or sets the interface for the display controls, specific to this field.
        /// </summary>
        private ControlInterfaceEdit EditInterface
        {
            get { return this.Controls as ControlInterfaceEdit; }
            set { this.Controls = value; }
        }

        /// <summary>
        /// Gets the Edit box.
        /// </summary>
        protected TextBox Edit { get => this.EditInterface.Edit; }

        /// <summary>
        /// Gets or sets the most recent caret location within the controls edit box string, if that
        /// control is bound to this field.
        /// </summary>
        protected int CaretLoc { get; set; } = 0;

        /// <summary>
        /// Gets or sets the minimum allowed value for this field.
        /// </summary>
        public Int64 Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum allowed value for this field.
        /// </summary>
        public Int64 Max { get; set; }

        /// <summary>
        /// Gets or sets the units for this field.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating that we are currently in the process of reverting our display box
        /// to its previous value.
        /// </summary>
        private bool Reverting { get; set; } = false;

#region Private Methods

        /// <summary>
        /// Make a number from the string value.
        /// <param name="text">The string to be converted.</param>
        /// <returns>True if the convrsion from string to number succeeded, false otherwise</returns>
        /// </summary>
        private bool TextToNumber(string text)
        {
            string strToParse = text ?? "";
            bool success = true;
            long parsedValue = NO_SELECTION;
            if (!String.IsNullOrEmpty(strToParse))
            {
                // With NumberStyles.None, a sign, spaces and separators are all rejected, so
                // negative input cannot be typed. Empty text counts as success and means
                // NO_SELECTION.
                success = Int64.TryParse(strToParse, System.Globalization.NumberStyles.None, null, out parsedValue);
            }
            if (success)
            {
                // Writes the backing field directly, bypassing FieldValue and UpdateNumericValue.
                this.m_NumericValue = parsedValue;
            }

            return success;
        }
#endregion

        /// <summary>
        /// Default validity function for VIFFieldEdit.  Returns true if the current numeric value
        /// falls in the range defined by Min and Max, false otherwise.
        /// <param name="caller">The ValidatableItem requesting a validity check.</param>
        /// </summary>
        protected override bool CalcDefaultValidity(VIFField caller)
        {
            // Min and Max are both inclusive; NO_SELECTION is never valid.
            return ((NumericValue != NO_SELECTION) && (NumericValue >= Min) && !(NumericValue > Max));
        }

        protected override void UpdateNumericValue()
        {
        }

        /// <summary>
        /// Create a EventHandler delegate for the TextBox change events.
        /// </summary>
        protected static TextChangedEventHandler MakeTextChangedEventHandler(VIFFieldEdit field)
        {
            return ((sender, e) =>
            {
                // Get the VIFFieldEdit object
                VIFFieldEdit editField = field as VIFFieldEdit;

                if (!(editField != null))
                {
                    throw new VIFEditNoFieldException("Internal error: " + field.VifId.ToString() +
                                                      " field is not a Numeric Edit field.");
                }

                // Make sure the controls are set!
                if (editField.Controls == null)
                {
                    throw new VIFEditNoFieldException("Internal error: " + editField.VifId.ToString() +
                                                      " field Controls are null.");
                }

                // Setting Text during a revert raises this event again, and this guard stops that
                // nested call from being parsed.
                if (editField.Reverting)
                {
                    e.Handled = true;
                    return;
                }

                if (editField.TextToNumber(editField.Edit.Text))
                {
                    editField.CaretLoc = editField.Edit.CaretIndex;
                    // Only text that was accepted becomes the revert target.
                    editField.EditInterface.PreviousValue = editField.Edit.Text;
                }
                else
                {
                    editField.SetOnChange(false);
                    editField.Reverting = true;
                    e.Handled = true;
                    // The last accepted text is restored, and the caret goes back to where it was
                    // before the rejected keystroke.
                    editField.Edit.Text = editField.EditInterface.PreviousValue;
                    editField.Edit.CaretIndex = editField.CaretLoc;
                    editField.Reverting = false;
                    editField.SetOnChange(true);
                }

                // Validation still runs after a revert, because the revert re-enables OnChange
                // before this point.
                if (editField.OnChangeHandlerIsSet)
                {
                    // Recheck validity of the entire VIF, since this item has been modified
                    editField.Validate();
                    VIFDefs.ValidateDataBundle(new ValidatableId(editField.VifId), editField.Container);
                    foreach (ComponentBundle comp in editField.Container.VIF.Components)
                    {
                        if (comp != editField.Container)
                        {
                            VIFDefs.ValidateDataBundle(comp);
                        }
                    }

                    editField.OnValueChangedEvent(new EventArgs());
                }

            });
        }

        /// <summary>
        /// Clear the VIFField back to its defaulted state.
        /// </summary>
        public override void Clear()
        {
            if (this.IsClear())
            {
                return;
            }

            SetOnChange(false);
            NumericValue = NO_SELECTION;
            if (Controls != null)
            {
                Edit.Text = "";
            }
            SetOnChange(true);
        }

        /// <summary>
        /// First, set the value to a default.
        /// Then, attempt to parse the input_string into the raw value read for this VIFField.
        /// If this cannot be done or the input_string is null or empty, 
        /// the raw value is left unset.
        /// <param name="str">The string to parse.</param>
        /// </summary>
        private void DoParseInput(string str)
        {
            // Clears the displayed value first, so that if parsing fails the field is left unset
            // rather than stale.
            this.NumericValue = NO_SELECTION;
            Int64 result = NO_SELECTION;

            // Empty is legit
            if (!(String.IsNullOrEmpty(str)))
            {
                // The raw value from the file follows the same rule as typed input: unsigned
                // decimal only, with failure meaning NO_SELECTION.
                if (!Int64.TryParse(str, System.Globalization.NumberStyles.None, null, out result))
                {
                    result = NO_SELECTION;
                }
            }

            this.RawValueFromVif = result;
        }

        protected override void ParseTextInput(string str)
        {
            DoParseInput(str);
        }
        protected override void ParseXMLInput(string str)
        {
            DoParseInput(str);
        }

        public override void SetOptions(IEnumerable<long> choices)
        {
            // Empty or null hides the field's options. One value fixes the field to that value.
            // More than one is an error, since a text field cannot offer a list.
            if ((choices == null) || choices.Count() == 0)
            {
                Update(false);        // Show no options at all
            }
            else if (choices.Count() == 1)
            {
                // The value is stored as given, with no check against Min and Max and no scaling
                // by Factor.
                this.NumericValue = choices.First();
                if (this.Controls != null)
                {
                    this.Edit.Text = this.NumericValue.ToString();
                }
            }
            else
            {
                throw new VIFEditBadArgumentsException("More than one option for Edit field " + this.VifId.ToString() + ".");
            }
        }

        public override string GetStringRepresentation(string failStr)
        {
            string result = failStr ?? "";

            if (this.NumericValue != NO_SELECTION)
            {
                result = this.NumericValue.ToString();
            }

            return result;
        }

        protected override string ValueTextOutput()
        {
            // Output divides by Factor using integer division. For example, 255 with Factor 100 is
            // written as 2.
            return (this.NumericValue / this.Factor).ToString();
        }

        protected override string CommentOutput()
        {
            // No units means no comment text.
            if (String.IsNullOrEmpty(this.Units))
            {
                return "";
            }

            return this.NumericValue.ToString() + " " + this.Units;
        }

        protected override string MakeXmlValue()
        {
            return (this.NumericValue / this.Factor).ToString();
        }

        public override bool ParseXml(System.Xml.XmlElement elt, XmlNamespaceManager nsmgr)
        {
            string inputVal = null;
            bool ret = false;
            // The raw value and the value are reset first, so a missing or bad attribute leaves the
            // field unset rather than keeping an earlier value.
            this.RawValueFromVif = NO_SELECTION;
            this.NumericValue = NO_SELECTION;

            if (elt != null)
            {
                inputVal = GetValueAttribute(elt);
            }

            if (!String.IsNullOrEmpty(inputVal))
            {
                long rawVal;
                // Unlike typed input, this default parse accepts a sign and surrounding
                // whitespace.
                ret = System.Int64.TryParse(inputVal, out rawVal);
                if (ret)
                {
                    this.RawValueFromVif = rawVal;
                }
            }

            // Always runs, even on failure, so the display and the scaled value agree with what
            // was read.
            CalcFromRawInput();

            return ret;
        }
    }
}
