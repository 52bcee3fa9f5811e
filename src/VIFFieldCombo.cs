using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace XmlVifEditor
{
    /// <summary>
    /// A numeric field chosen from a fixed set of keyed options. TotalChoices holds every option;
    /// Choices holds the ones currently offered, plus a "&lt;select&gt;" entry keyed by
    /// NO_SELECTION.
    /// </summary>
    public class VIFFieldCombo : VIFFieldNumeric
    {
        private SortedList<Int64, string> TotalChoices { get; set; } = null;
        public SortedList<Int64, string> Choices { get; protected set; } = null;

        private bool DisplayNumbers { get; set; }

        /// <summary>
        /// Create the VIFFieldCombo field.
        /// <param name="id">The id of this field.  See the definition of VIFId for supported field ids.</param>
        /// <param name="componentLevel">True if this field applies to component bundles, false if it applies to 
        /// master and dummy bundles.</param>
        /// <param name="allowedProductTypes">A list of VIF product ids for which this field should be displayed.
        /// See VIFProductTypes for valid product ids.</param>
        /// <param name="bundleType">The type of bundle (master, component, or dummy) with which this field is associated.</param>
        /// <param name="choices">A list of all possible selections for this field.</param>
        /// </summary>
        public VIFFieldCombo(VIFId id, bool componentLevel, long[] allowedProductTypes, BundleId bundleType,
                             SortedList<Int64, string> choices, DataBundle container = null,
                             bool hideIfNotRequired = false) :
            this(id, componentLevel, allowedProductTypes, bundleType, choices, true, container, hideIfNotRequired)
        {
        }

        protected VIFFieldCombo(VIFId id, bool componentLevel, long[] allowedProductTypes, BundleId bundleType,
                                SortedList<Int64, string> choices, bool displayNumbers, DataBundle container = null,
                                bool hideIfNotRequired = false) :
                base(id, componentLevel, allowedProductTypes, bundleType, container, hideIfNotRequired)
        {
            TotalChoices = choices;
            DisplayNumbers = displayNumbers;
            // Choices must be filled before UpdateNumericValue runs, because UpdateComboBox and
            // the option comparison rely on it.
            Populate(TotalChoices, displayNumbers);
            this.m_NumericValue = NO_SELECTION;
            this.UpdateNumericValue();
        }

        /// <summary>
        /// Return a string describing this object.
        /// </summary>
        /// <returns>A string describing this object.</returns>
        public override string ToString()
        {
            Func<long, string> ValToStr = (long val) =>
            {
                if (val == NO_SELECTION)
                {
                    return "<not set>";
                }

                // A value that is not among TotalChoices is shown as "<invalid>" rather than
                // throwing.
                if (!TotalChoices.TryGetValue(val, out string valString))
                {
                    valString = "<invalid>";
                }
                return String.Format("{0} ({1})", val, valString);
            };

            return String.Format("{0}, Value = {1}", this.Id, ValToStr(this.NumericValue));
        }

        /// <summary>
        /// Add the default diagnostic to the diagnostic list provided.
        /// </summary>
        public override List<Diagnostic> AppendDefaultDiagnostic()
        {
            bool isComplete = this.DefaultIsValid()(this, this);
            List<Diagnostic> diag = new List<Diagnostic>();
            diag.Add(new Diagnostic("Set this field to one of the provided choices.", this, isComplete, false, false));
            return diag;
        }

        public string GetStringRepresentation(Int64 choice, string failStr)
        {
            if (TotalChoices.ContainsKey(choice))
            {
                return TotalChoices[choice];
            }

            return failStr ?? "";
        }

        public override string GetStringRepresentation(string failStr)
        {
            return GetStringRepresentation(NumericValue, failStr);
        }

        /// <summary>
        /// Sets up the Combo box according to the values stored in this field.
        /// <param name="control">The combobox.</param>
        /// </summary>
        public override void StartupControl(ControlInterface control)
        {
            // The check is for the exact type: a class derived from ComboBox is rejected.
            if (typeof(ComboBox) != control.Control.GetType())
            {
                throw new VIFEditBadArgumentsException(this.VifId.ToString() + " field: associated control has unexpected type: " + 
                                                        control.Control.GetType().ToString() +
                                                        ". (" + typeof(ComboBox).ToString() + " expected)");
            }

            // Start up the display to its starting point
            InitializeControls(control);
            List<Int64> keys = new List<Int64>(TotalChoices.Keys);
            // Offers every option from TotalChoices, then reselects the current value in the newly
            // bound combo box.
            this.UpdateOptions(keys, true);

            this.ComboInterface.ActivateHandler();
            SetOnChange(true);
        }

        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);
            if (Controls != null)
            {
                this.ComboInterface.SetHandler(MakeSelectionChangedHandler(this));
            }
        }

        /// <summary>
        /// Create a SelectionChangedEventHandler for this field.
        /// </summary>
        private static SelectionChangedEventHandler MakeSelectionChangedHandler(VIFFieldCombo combo)
        {
            return ((sender, args) =>
            {
                // The combo is captured when the handler is made, so this is only null if a null
                // field was passed in. The message would then throw while building itself.
                if (!(combo != null))
                {
                    throw new VIFEditNoFieldException("Internal error: " + combo.VifId.ToString() +
                                                      " combo is not a Pulldown Menu combo.");
                }

                // Make sure the controls are set!
                if (combo.Controls == null)
                {
                    throw new VIFEditNoFieldException("Internal error: " + combo.VifId.ToString() +
                                                      " combo Controls are null.");
                }

                // Never allow more than one added or removed item in a single selection
                if (args.AddedItems.Count > 1)
                {
                    throw new VIFEditDuplicateFieldException("There should only be a single item selected. (Actual count: " +
                                                             args.AddedItems.Count.ToString() + ").");
                }

                if (args.AddedItems.Count == 1)
                {
                    // Each item's Tag holds the Int64 key set in AddChoice, so this unboxing
                    // depends on AddChoice always storing a long.
                    combo.m_NumericValue = (Int64)((ComboBoxItem)args.AddedItems[0]).Tag;
                }
                else
                {
                    // Deselecting everything records the field as unset.
                    combo.m_NumericValue = NO_SELECTION;
                }

                if (combo.OnChangeHandlerIsSet)
                {
                    if (combo.Controls != null)
                    {
                        // Recheck validity of the entire VIF, since this item has been modified
                        combo.Validate();
                        VIFDefs.ValidateDataBundle(new ValidatableId(combo.VifId), combo.Container);
                        // Subscribers are notified both before and after the other component
                        // bundles are revalidated.
                        combo.OnValueChangedEvent(new EventArgs());
                        foreach (ComponentBundle comp in combo.Container.VIF.Components)
                        {
                            if (comp != combo.Container)
                            {
                                VIFDefs.ValidateDataBundle(comp);
                            }
                        }
                        args.Handled = true;
                        combo.OnValueChangedEvent(new EventArgs());
                    }
                }
            });

        }

        /// <summary>
        /// Update the set of choices for this field.
        /// <param name="options">The new set of choices.</param>
        /// <param name="requireExists">Set to true to throw an exception if any of the options
        /// does not exist in the field's set of choices.  Set to false to skip this check.</param>
        /// </summary>
        private void UpdateOptions(IEnumerable<long> options, bool requireExists = true)
        {
            // The new list keeps TotalChoices' comparer, so key order matches the complete list.
            SortedList<Int64, string> newChoices = new SortedList<Int64, string>(TotalChoices.Comparer);

            // First update the list of options
            if (options != null)
            {
                foreach (Int64 newKey in options)
                {
                    bool keyOk = TotalChoices.Keys.Contains(newKey);
                    // A requested key that is not in TotalChoices throws when requireExists is
                    // true. When it is false, the later lookup in TotalChoices still throws for
                    // such a key.
                    if (requireExists && (newKey != NO_SELECTION) && !(keyOk))
                    {
                        throw new VIFEditBadArgumentsException(this.VifId.ToString() + " field does not contain the option " +
                            newKey.ToString());
                    }
                    if (newKey != NO_SELECTION)
                    {
                        newChoices[newKey] = TotalChoices[newKey];
                    }
                }
            }

            // If the current option is still in the list, make it the most recent active option
            Int64 currentOption = m_NumericValue;
            // This is taken before the list is rebuilt, because Populate does not keep the
            // selection.
            bool currentOptionExists = newChoices.ContainsKey(currentOption);

            // Next, see if the new list is the same as the old one
            bool listNeedsUpdate = false;
            // The +1 allows for the "<select>" entry, which Choices always contains but newChoices
            // never does.
            if ((newChoices.Count + 1) != this.Choices.Count)
            {
                listNeedsUpdate = true;
            }
            else
            {
                foreach (Int64 key in newChoices.Keys)
                {
                    if (!this.Choices.ContainsKey(key))
                    {
                        listNeedsUpdate = true;
                        break;
                    }
                }
                if (!listNeedsUpdate)
                {
                    foreach (Int64 key in this.Choices.Keys)
                    {
                        // Do not include NO_SELECTION in the key loop
                        if ((key != NO_SELECTION) && !(newChoices.ContainsKey(key)))
                        {
                            listNeedsUpdate = true;
                            break;
                        }
                    }
                }
            }

            // Even if the internal "Choices" has not changed, the display might require a Clear() first
            if (this.Controls != null)
            {
                // The combo box can be out of step with Choices, for example when it was bound
                // after Populate ran, so its items are compared separately.
                if ((newChoices.Count + 1) != this.Combo.Items.Count)
                {
                    listNeedsUpdate = true;
                }
                else
                {
                    List<Int64> comboKeys = new List<Int64>();
                    foreach (var item in this.Combo.Items)
                    {
                        comboKeys.Add((Int64)((ComboBoxItem)item).Tag);
                    }
                    foreach (Int64 key in newChoices.Keys)
                    {
                        if (!(comboKeys.Contains(key)))
                        {
                            listNeedsUpdate = true;
                            break;
                        }
                    }
                    if (!listNeedsUpdate)
                    {
                        foreach (Int64 key in comboKeys)
                        {
                            // Do not include NO_SELECTION in the key loop
                            if ((key != NO_SELECTION) && !(newChoices.ContainsKey(key)))
                            {
                                listNeedsUpdate = true;
                                break;
                            }
                        }
                    }

                }
            }


            // The handler stays off through repopulating and reselection, so clearing and
            // refilling the items does not fire SelectionChanged as a user edit.
            SetOnChange(false);

            if (listNeedsUpdate)
            {
                if (this.Controls != null)
                {
                    Combo.Items.Clear();
                }
                Populate(newChoices, DisplayNumbers);
            }

            // Make sure the current option is still in force (if it still exists), otherwise clear it
            // Case zero: no options!
            if (newChoices.Count == 0)
            {
                this.Update(false);
            }
            else
            {
                // When only one option remains, it is selected automatically; the "<select>" entry
                // does not count.
                this.IsFullyConstrained = (newChoices.Count == 1);
                if (IsFullyConstrained)
                {
                    // SortedList keys are ordered, so Keys[0] is the only key here.
                    this.m_NumericValue = newChoices.Keys[0];
                }
                else
                {
                    if (currentOptionExists)
                    {
                        this.m_NumericValue = currentOption;
                    }
                    else
                    {
                        this.m_NumericValue = NO_SELECTION;
                    }
                }
                // The combo box is synced unconditionally, because m_NumericValue was written
                // directly and not through UpdateNumericValue(long).
                this.UpdateNumericValue();
                // Marks that this field's options have been applied at least once.
                this.HasBeenUpdated = true;
            }
            
            SetOnChange(true);
        }

        public override void SetOptions(IEnumerable<Int64> choices)
        {
            if ((choices == null) || choices.Count() == 0)
            {
                Update(false);        // Show no options at all
            }
            else
            {
                UpdateOptions(choices);
            }
        }

        /// <summary>
        /// Update the set of choices for this combobox field.  Any choices that exist are first deleted.
        /// <param name="choices">The new set of choices.</param>
        /// </summary>
        public void ReplaceOptions(SortedList<Int64, string> choices, Int64 newValue)
        {
            // Items are cleared even when the new list is empty, so the box does not keep old
            // entries while the field hides its options.
            if (Controls != null)
            {
                this.Combo.Items.Clear();
            }

            if ((choices == null) || choices.Count == 0)
            {
                Update(false);        // Show no options at all
                return;
            }

            SetOnChange(false);

            // Replaces the complete list of options, so later ResetOptions and UpdateOptions calls
            // work from the new set.
            TotalChoices = new SortedList<Int64, string>(choices, TotalChoices.Comparer);
            Populate(choices, this.DisplayNumbers);

            // newValue is not checked against the new choices. If it is missing, UpdateComboBox
            // clears the field.
            this.m_NumericValue = newValue;
            this.UpdateNumericValue();

            SetOnChange(true);
        }

        /// <summary>
        /// Update the selection in this field's combobox to match the current value stored in this field.
        /// </summary>
        protected void UpdateComboBox()
        {
            if (Controls == null)
            {
                return;
            }

            // If the value already matches the selected item, nothing is done, which avoids
            // raising SelectionChanged again.
            if ((this.Combo.SelectedItem as ComboBoxItem) != null)
            {
                if ((long)((ComboBoxItem)this.Combo.SelectedItem).Tag == this.NumericValue)
                {
                    return;
                }
            }

            // With no items there is nothing to select, so the value is kept.
            bool selectionOk = (this.Combo.Items.Count == 0);     // If no items, any selection is okay!
            foreach (var item in this.Combo.Items)
            {
                if (!(item is ComboBoxItem))
                {
                    App.Log("ComboBox item has unexpected type: " + item.GetType().ToString() + " (expected ComboBoxItem)", LogLevel.Normal,
                        LogMsgBox.NoShow);
                }
                else
                {
                    ComboBoxItem citem = item as ComboBoxItem;

                    if (this.m_NumericValue == (Int64)citem.Tag)
                    {
                        selectionOk = true;
                        this.Combo.SelectedItem = citem;
                        break;
                    }
                }
            }
            if (!selectionOk)
            {
                // A value that is not among the items is cleared, which selects "<select>" at
                // index 0.
                this.Clear();
            }
        }

#region Private Methods

        /// <summary>
        /// Add a choice to the combobox.
        /// <param name="choice">New key, value pair.</param>
        /// </summary>
        private void AddChoice(KeyValuePair<Int64, string> choice, bool displayNumbers)
        {
            // When displayNumbers is set, items are labelled "key : text". For example, key 2 with
            // text "Yes" shows as "2 : Yes".
            KeyValuePair<Int64, string> newChoice = new KeyValuePair<Int64, string>(choice.Key, 
                                                     (!displayNumbers) ? choice.Value : choice.Key.ToString() + " : " + choice.Value);
            this.Choices.Add(newChoice.Key, newChoice.Value);
            if (Controls != null)
            {
                ComboBoxItem item = new ComboBoxItem() { Content = newChoice.Value, Tag = newChoice.Key };
                Combo.Items.Add(item);
            }
        }
#endregion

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
                // Index 0 is always "<select>", because Populate adds it first and the sorted keys
                // place -1 ahead of any non-negative key.
                if (Combo.SelectedIndex != 0)
                {
                    Combo.SelectedIndex = 0;
                }
            }
            SetOnChange(true);
        }

        protected override void UpdateNumericValue()
        {
            this.UpdateComboBox();
        }

        /// <summary>
        /// Update the set of choices for this combobox field.
        /// <param name="choices">The new set of choices.</param>
        /// <param name="displayNumbers">Set to true to show each choice's number in front of its text.</param>
        /// </summary>
        protected void Populate(SortedList<Int64, string> choices, bool displayNumbers)
        {
            // Choices is rebuilt on every call. Callers must clear the combo items beforehand, or
            // the items would be added twice.
            this.Choices = new SortedList<long, string>(TotalChoices.Comparer);
            this.AddChoice(new KeyValuePair<long, string>(NO_SELECTION, "<select>"), false);

            if (choices != null)
            {
                foreach (var item in choices)
                {
                    if (!this.Choices.ContainsKey(item.Key))
                    {
                        this.AddChoice(item, displayNumbers);
                    }
                    else
                    {
                        // Duplicate keys are rejected, which includes a choice keyed -1 clashing
                        // with the "<select>" entry.
                        throw new VIFEditDuplicateFieldException("ComboBox already has item with key " + 
                                                                 item.Key.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the interface for the display controls, specific to this field.
        /// </summary>
        private ControlInterfaceCombo ComboInterface
        {
            get { return this.Controls as ControlInterfaceCombo; }
            set { this.Controls = value; }
        }
        
        /// <summary>
        /// Gets the ComboBox holding the options.
        /// </summary>
        protected ComboBox Combo { get => this.ComboInterface.Combo; }

        /// <summary>
        /// Default validity function for VIFFieldCombo.  Returns true if a choice is selected,
        /// false otherwise.
        /// <param name="caller">The ValidatableItem requesting a validity check.</param>
        /// </summary>
        protected override bool CalcDefaultValidity(VIFField caller)
        {
            return (NumericValue != VIFFieldNumeric.NO_SELECTION);
        }

        /// <summary>
        /// Attempt to parse the input string into a value to be stored in this VIFField.
        /// If this cannot be done or the input string is null or empty, 
        /// this field will have no selection.
        /// <param name="str">The string to parse.</param>
        /// </summary>
        protected void DoParseTextInput(string str)
        {
            long newInput;
            // On failure TryParse sets newInput to 0, so RawValueFromVif records 0, not
            // NO_SELECTION.
            if (!long.TryParse(str, out newInput))
            {
                this.m_NumericValue = NO_SELECTION;
            }
            else
            {
                this.m_NumericValue = newInput;
            }
            RawValueFromVif = newInput;

            SetOnChange(false);
            // The handler is suspended so that a programmatic selection does not trigger
            // validation.
            UpdateComboBox();
            SetOnChange(true);
        }

        protected override void ParseTextInput(string str)
        {
            DoParseTextInput(str);
        }

        protected override void ParseXMLInput(string str)
        {
            DoParseTextInput(str);
        }

        public void ResetOptions()
        {
            List<Int64> localChoices = new List<Int64>(TotalChoices.Keys);
            SetOptions(localChoices);
        }

        protected override string ValueTextOutput()
        {
            return this.NumericValue.ToString();
        }

        protected override string CommentOutput()
        {
            // A value that is not among TotalChoices, such as NO_SELECTION, has no comment.
            return this.TotalChoices.TryGetValue(this.NumericValue, out string comment) ? comment : "";
        }

        protected override string MakeXmlValue()
        {
            return this.NumericValue.ToString();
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

            bool ok = true;
            long retVal;
            ok = System.Int64.TryParse(inputVal, out retVal);
            if (ok)
            {
                this.m_NumericValue = retVal;
            }
            else
            {
                this.m_NumericValue = NO_SELECTION;
            }
            // Just as in DoParseTextInput, a failed parse leaves retVal at 0, and that is what
            // RawValueFromVif records.
            RawValueFromVif = retVal;

            SetOnChange(false);
            UpdateComboBox();
            SetOnChange(true);

            return ok;
        }
    }

}
