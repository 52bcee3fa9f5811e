/*
 * Builds the predicates and actions that field rules are composed from: predicates take (item,
 * caller, container) and return bool, and actions take one ValidatableItem and change it. VIFId
 * overloads look their target up with VIFDefs.GetItem at evaluation time, then delegate to the
 * id-less form. A non-null caller collects a diagnostic from each predicate that runs. The And, Or
 * and Not forms that take a diagnostic string pass null inward, so only the combined result is
 * reported. SetIf actions pause combo change notifications while writing. Counting helpers gather
 * data bundles from the VIF components and sum a counter over those a predicate accepts.
 */
using System.Linq;

namespace XmlVifEditor
{
    /// <summary>
    /// Holds no fields. Every member returns a new delegate or computes a value from its arguments,
    /// so rules built here can be shared. The references a rule captures (ids, lists, values) are
    /// fixed when the rule is built.
    /// </summary>
    internal static class VIFDefsHelperFunctions
    {
        /// <summary>
        /// The field argument is ignored. The item checked is the one VIFDefs.GetItem finds for id
        /// in the container, so the rule can hinge on a different field from the one it is attached
        /// to.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsRequired(VIFId id) => (field, caller, container) =>
        {
            var fieldToCheck = VIFDefs.GetItem(id, container);
            return IsRequired()(fieldToCheck, caller, container);
        };

        /// <summary>
        /// Hands the item's own IsRequired a flag that is true only when a caller is present, so
        /// the item can tell whether diagnostics are being collected.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsRequired() => (field, caller, container) => field.IsRequired(caller != null);

        /// <summary>
        /// As with IsRequired(id), the field argument is dropped in favour of the item resolved by
        /// id in the container.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsValid(VIFId id) => (field, caller, container) =>
        {
            var fieldToCheck = VIFDefs.GetItem(id, container);
            return IsValid()(fieldToCheck, caller, container);
        };

        /// <summary>
        /// Passes caller != null through to the item's IsValid, the same convention IsRequired()
        /// uses.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsValid() => (field, caller, container) => field.IsValid(caller != null);

        /// <summary>
        /// Resolves id in the container and applies the id-less DefaultIsValid to that item.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DefaultIsValid(VIFId id) => (field, caller, container) => DefaultIsValid()(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// Fetches the field's default validity function and runs it with the field and the caller.
        /// Both are cast to VIFField, so an item of another type throws InvalidCastException, while
        /// a null caller casts to null.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DefaultIsValid() => (item, caller, container) =>
        {
            var vif = (VIFField)item;
            return vif.DefaultIsValid()(vif, (VIFField)caller);
        };

        /// <summary>
        /// The source value is read from the field's own container each time the action runs, not
        /// when it is built. A value written to the source after the rule is built is still the one
        /// copied.
        /// </summary>
        public static System.Action<ValidatableItem> Set(VIFId valueId, bool isConstrained = false) => (field) => Set(((VIFField)VIFDefs.GetItem(valueId, field.Container)).FieldValue, isConstrained)(field);

        /// <summary>
        /// Writes the value and then the constraint flag. The flag is assigned on every call, so a
        /// plain Set with the default false clears any earlier fully-constrained mark.
        /// </summary>
        public static System.Action<ValidatableItem> Set(object value, bool isConstrained = false) => (item) =>
        {
            ((VIFField)item).SetValue(value);
            ((VIFField)item).IsFullyConstrained = isConstrained;
        };

        /// <summary>
        /// Wraps an existing action unchanged, letting it sit in the same Set overload family as
        /// value writes.
        /// </summary>
        public static System.Action<ValidatableItem> Set(System.Action<ValidatableItem> action) => (item) => action(item);

        /// <summary>
        /// Runs the actions in enumeration order on each call, so a later action sees what earlier
        /// ones wrote. The sequence is enumerated afresh every time.
        /// </summary>
        public static System.Action<ValidatableItem> Set(System.Collections.Generic.IEnumerable<System.Action<ValidatableItem>> actions) => (item) =>
        {
            foreach (var action in actions)
            {
                action(item);
            }
        };

        /// <summary>
        /// Copies the value stored for an obsolete id into the field, if one is stored.
        /// </summary>
        public static System.Action<ValidatableItem> Set(ObsoleteVIFId obsId) => (field) =>
        {
            if (VIFDefs.ObsoleteFieldValues.TryGetValue(obsId, out var oldValues))
            {
                // -1 marks an absent numeric value, so a numeric value wins whenever it is set;
                // otherwise a non-null string is used. With neither, or with no entry for obsId,
                // the field is left as it is. The casts require the field to be numeric or string
                // to match the stored value.
                if (oldValues.NumericValue != -1L)
                {
                    ((VIFFieldNumeric)field).NumericValue = oldValues.NumericValue;
                }
                else if (oldValues.StringValue != null)
                {
                    ((VIFFieldString)field).StringValue = oldValues.StringValue;
                }
            }
        };

        /// <summary>
        /// The returned action ignores the item it is invoked with and applies the choices to
        /// fieldToInvoke, captured when the rule is built, so one field's change can drive another.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(ValidatableItem fieldToInvoke,
    System.Collections.Generic.List<ConditionalUpdate<long>> choices) => (field) => SetIf(choices)(fieldToInvoke);

        /// <summary>
        /// Applies the first choice whose condition holds, then marks the item constrained or not.
        /// If no condition holds, a pulldown is returned to the state it had on entry.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(System.Collections.Generic.List<ConditionalUpdate<long>> choices) => (item) =>
        {
            // Checked when the action runs, not when it is built, so a null list only surfaces on
            // first use.
            if (choices == null)
            {
                throw new VIFEditBadArgumentsException($"NULL choices for item {item.Id}.");
            }

            var isConstrained = false;
            var changed = false;
            // Only VIFFieldCombo items get the save, suspend and restore handling below; other
            // items are written directly.
            var isPullDown = IsPulldown(item, out VIFFieldCombo combo);
            long savedValue = -1L;
            if (isPullDown)
            {
                // Kept so the no-match branch can put the selection back.
                savedValue = combo.NumericValue;
            }

            foreach (var choice in choices)
            {
                // Conditions are evaluated with a null caller, so choosing a branch adds no
                // diagnostics.
                if (choice.Condition(item, null, item.Container))
                {
                    changed = true;
                    if (isPullDown)
                    {
                        // Change notifications are off while the choice is applied, so
                        // intermediate writes do not fire the combo's change handling.
                        combo.SetOnChange(false);
                    }

                    // The finally block re-enables notifications even when an action throws or the
                    // type is unexpected, so a failed choice cannot leave the combo silenced.
                    try
                    {
                        if (choice.ActionType == ConditionalType.Value)
                        {
                            Set(choice.Value)(item);
                        }
                        else if (choice.ActionType == ConditionalType.Options)
                        {
                            ((VIFFieldNumeric)item).SetOptions(choice.Options);
                        }
                        else if (choice.ActionType == ConditionalType.Action)
                        {
                            // An Action choice with a null Actions list changes nothing but still
                            // counts as the match.
                            if (choice.Actions != null)
                                foreach (var action in choice.Actions)
                                {
                                    action(item);
                                }
                        }
                        else
                        {
                            // Thrown inside the try, so the finally block still restores
                            // notifications before the exception leaves.
                            throw new VIFEditBadArgumentsException($"Unexpected Conditional type: {choice.ActionType}.");
                        }
                    }
                    finally
                    {
                        if (isPullDown)
                        {
                            combo.SetOnChange(true);
                        }
                    }
                    // A Value choice always counts as fully constrained. Any other choice counts
                    // only if it carries an Options list of at most one entry; for example, an
                    // Options list {3} counts while {3, 4} does not.
                    isConstrained = (choice.ActionType == ConditionalType.Value) || ((choice.Options != null) && (choice.Options.Count <= 1));
                    // Only the first matching choice is applied; later choices are not even
                    // tested.
                    break;
                }
            }
            // An empty list skips the loop, so the item is only updated through Update(false) and
            // the method returns before UpdateDisplay.
            if (choices.Count == 0)
            {
                item.Update(false);
                return;
            }
            else if (changed)
            {
                // Items that are not VIFField keep their constraint flag unchanged.
                if (item is VIFField vifField)
                {
                    vifField.IsFullyConstrained = isConstrained;
                }
            }
            else
            {
                // Non-pulldown items are left as they are when nothing matched.
                if (isPullDown)
                {
                    combo.SetOnChange(false);
                    // ResetOptions runs before the saved value is written back, so the entry value
                    // is what remains afterwards. The combo is marked unconstrained because no
                    // choice narrowed it.
                    combo.ResetOptions();
                    combo.NumericValue = savedValue;
                    combo.IsFullyConstrained = false;
                    combo.SetOnChange(true);
                }
            }
            // Reached on both the match and the no-match paths, but not for an empty list.
            item.UpdateDisplay();
        };

        /// <summary>
        /// This overload and the long overload below both share SetIfObject; the long value is
        /// boxed on the way in.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, string value) => SetIfObject(condition, value);

        public static System.Action<ValidatableItem> SetIf(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, long value) => SetIfObject(condition, value);

        /// <summary>
        /// Writes value only when the condition holds, and sets IsFullyConstrained to the
        /// condition's result either way, so a false condition releases the field.
        /// </summary>
        private static System.Action<ValidatableItem> SetIfObject(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, object value) => (item) =>
        {
            // Evaluated before anything changes, with a null caller so no diagnostics are added.
            var yes = condition(item, null, item.Container);
            var isPullDown = IsPulldown(item, out VIFFieldCombo combo);
            long savedValue = -1L;
            if (isPullDown)
            {
                savedValue = combo.NumericValue;
            }

            if (yes)
            {
                // Unlike the list form, Set runs here without suspending combo notifications.
                Set(value)(item);
            }

            if (item is VIFField vifField)
            {
                vifField.IsFullyConstrained = yes;
            }

            if (!yes)
            {
                // On a false condition a pulldown gets its options reset and its entry value
                // restored, with notifications off. Its constraint flag has already been cleared
                // above.
                if (isPullDown)
                {
                    combo.SetOnChange(false);
                    combo.ResetOptions();
                    combo.NumericValue = savedValue;
                    combo.SetOnChange(true);
                }
            }

            // Refreshes the display whether or not a value was written.
            item.UpdateDisplay();
        };

        /// <summary>
        /// Evaluates condition and writes value on fieldToInvoke, ignoring the item the action is
        /// invoked with.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(ValidatableItem fieldToInvoke,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition,
            object value) => (field) => SetIfObject(condition, value)(fieldToInvoke);

        /// <summary>
        /// Same flow as SetIfObject, but the value is copied from another field found by valueId.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, VIFId valueId) => (item) =>
        {
            var isPullDown = IsPulldown(item, out VIFFieldCombo combo);
            long savedValue = -1L;
            if (isPullDown)
            {
                savedValue = combo.NumericValue;
            }
            // Looked up before the condition is tested, so the lookup and the VIFField cast happen
            // even when the condition turns out false.
            object newValue = ((VIFField)VIFDefs.GetItem(valueId, item.Container)).FieldValue;

            var yes = condition(item, null, item.Container);
            if (yes)
            {
                Set(newValue)(item);
            }

            if (item is VIFField vifField)
            {
                vifField.IsFullyConstrained = yes;
            }

            if (!yes)
            {
                if (isPullDown)
                {
                    combo.SetOnChange(false);
                    combo.ResetOptions();
                    combo.NumericValue = savedValue;
                    combo.SetOnChange(true);
                }
            }

            item.UpdateDisplay();
        };

        /// <summary>
        /// Targets fieldToInvoke instead of the invoked item, mirroring the other fieldToInvoke
        /// overloads.
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(ValidatableItem fieldToInvoke,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition,
            VIFId valueId) => (field) => SetIf(condition, valueId)(fieldToInvoke);

        /// <summary>
        /// choice decides from the obsolete id alone. When it returns true, the stored obsolete
        /// value is copied as in Set(obsId).
        /// </summary>
        public static System.Action<ValidatableItem> SetIf(ObsoleteVIFId obsId, System.Func<ObsoleteVIFId, bool> choice) => (field) =>
        {
            if (choice(obsId))
            {
                Set(obsId)(field);
            }
        };

        /// <summary>
        /// Compares the VIF_Product_Type of the item's own container VIF; the container argument is
        /// ignored.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> VifProductTypeEqual(long value) =>
            (validatable, caller, container) =>
            {
                var retval = validatable.Container.VIF.VIF_Product_Type == value;
                // The actual product type goes into the diagnostic, so a failed check shows what
                // was found.
                caller?.AddDiagnosticMessage("VIF_Product_Type = {0}.", retval, false, false, validatable.Container.VIF.VIF_Product_Type);
                return retval;
            };

        /// <summary>
        /// IsOneOf(values) is called inside the lambda, so the null-or-empty check fires on each
        /// evaluation rather than when this rule is built.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsOneOf(VIFId id, params long[] values) => (field, caller, container) => IsOneOf(values)(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// Joins the numbers with ", " for diagnostics; for example, {1, 2, 3} gives "1, 2, 3".
        /// </summary>
        private static string MakeNumericValueList(params long[] values)
        {
            var result = string.Empty;
            foreach (var number in values)
            {
                if (number != values.First())
                {
                    result += ", ";
                }
                result += number;
            }
            return result;
        }

        /// <summary>
        /// This form checks its list once, when the rule is built, and throws there for null or
        /// empty input.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsOneOf(params long[] values)
        {
            if (values == null || values.Count() == 0)
            {
                throw new VIFEditBadArgumentsException($"VIFFieldDefs.Equals: {(values == null ? "null" : "Empty values list.")}");
            }
            return (validatable, caller, container) =>
            {
                // Membership test on the item's numeric value; the cast throws for items that are
                // not VIFFieldNumeric.
                var retval = values.Contains(((VIFFieldNumeric)validatable).NumericValue);
                caller?.AddDiagnosticMessage("{0} is {1} in the following choices: {2}.", retval, false, false, validatable, retval ? "contained" : "NOT contained", MakeNumericValueList(values));
                return retval;
            };
        }

        /// <summary>
        /// Compares the field found by id with the field found by value, both resolved in the
        /// container.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqualToField(VIFId id, VIFId value) => (field, caller, container) => IsEqualToField(value)(VIFDefs.GetItem(id, container), caller, container);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqualToField(VIFId value) =>
            (field, caller, container) =>
            {
                // The other field is looked up in the container given at evaluation time.
                var validatableValue = VIFDefs.GetItem(value, container);
                bool retVal = false;
                // Only like-typed pairs are compared. A numeric field against a string field, or
                // any other type, yields false rather than throwing.
                if ((field is VIFFieldNumeric) && (validatableValue is VIFFieldNumeric))
                {
                    retVal = ((VIFFieldNumeric)field).NumericValue == ((VIFFieldNumeric)validatableValue).NumericValue;
                }
                else if ((field is VIFFieldString) && (validatableValue is VIFFieldString))
                {
                    // String comparison uses ==, which is ordinal and case-sensitive, so "ab" and
                    // "AB" differ.
                    retVal = ((VIFFieldString)field).StringValue == ((VIFFieldString)validatableValue).StringValue;
                }
                caller?.AddDiagnosticMessage("Field {0} is {1} to Field {2}.", retVal, false, false, field.Id, retVal ? "equal" : "is NOT equal", value);
                return retVal;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Yes(VIFId id) => (field, caller, container) => Yes()(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// Yes means a numeric value of exactly 1; the cast limits it to VIFFieldComboYesNo items.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Yes() =>
            (field, caller, container) =>
            {
                var retVal = ((VIFFieldComboYesNo)field).NumericValue == 1L;
                caller?.AddDiagnosticMessage("{0} is {1} to YES.", retVal, false, false, field, retVal ? "set" : "is NOT set");
                return retVal;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> No(VIFId id) => (field, caller, container) => No()(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// No means exactly 0. A value of -1, which AllDifferent's diagnostics show as not
        /// selected, satisfies neither Yes nor No.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> No() =>
            (field, caller, container) =>
            {
                var retVal = ((VIFFieldComboYesNo)field).NumericValue == 0L;
                caller?.AddDiagnosticMessage("{0} is {1} to No.", retVal, false, false, field, retVal ? "set" : "is NOT set");
                return retVal;
            };

        /// <summary>
        /// Resolves id in the container and applies Unequal to that field.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Unequal(VIFId id, long value) => (field, caller, container) =>
        {
            var fieldToCheck = VIFDefs.GetItem(id, container);
            return Unequal(value)(fieldToCheck, caller, container);
        };

        /// <summary>
        /// Returns the negation of equality; for example, a value of 3 against 5 gives true.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Unequal(long value) => (field, caller, container) =>
        {
            bool equal = ((VIFFieldNumeric)field).NumericValue == value;
            var retVal = !equal;
            caller?.AddDiagnosticMessage("{0} is {1} to {2}.", retVal, false, false, field, equal ? "equal" : "is NOT equal", value);
            return retVal;
        };

        /// <summary>
        /// Builds the rule once by folding the choices into a chain of And calls from an
        /// always-true seed. For example, {2, 5} becomes true &amp;&amp; x != 2 &amp;&amp; x != 5,
        /// with id looked up afresh for each term.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsNotOneOf(VIFId id, params long[] choices)
        {
            if (choices == null || choices.Count() == 0)
            {
                throw new VIFEditBadArgumentsException($"VIFFieldDefs.IsNotOneOf: {(choices == null ? "null" : "Empty choices list.")}");
            }
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal =
                (field, caller, container) => true;

            // Because And short-circuits, evaluation stops at the first choice equal to the value,
            // and only the terms evaluated up to that point add diagnostics.
            foreach (var number in choices)
            {
                retVal = And(retVal, Unequal(id, number));
            }

            return retVal;
        }

        /// <summary>
        /// Same fold as the id form, applied to the item itself.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsNotOneOf(params long[] choices)
        {
            if (choices == null || choices.Count() == 0)
            {
                throw new VIFEditBadArgumentsException($"VIFFieldDefs.IsNotOneOf: {(choices == null ? "null" : "Empty choices list.")}");
            }
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal =
                (field, caller, container) => true;

            foreach (var number in choices)
            {
                retVal = And(retVal, Unequal(number));
            }

            return retVal;
        }

        /// <summary>
        /// Casts the resolved item to VIFFieldNumeric before delegating, so a non-numeric target
        /// throws here.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> ValidUnequal(VIFId id, long value) =>
            (field, caller, container) =>
            {
                var validatable = (VIFFieldNumeric)VIFDefs.GetItem(id, container);
                return ValidUnequal(value)(validatable, caller, container);
            };

        /// <summary>
        /// True only when the field is valid and its value differs from value.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> ValidUnequal(long value) =>
            (field, caller, container) =>
            {
                var validatable = (VIFFieldNumeric)field;

                // Both checks run before the result is formed, so the caller gets both diagnostics
                // even when the first already fails. IsValid is called with false regardless of
                // the caller.
                bool valid = validatable.IsValid(false);
                bool equal = validatable.NumericValue == value;
                caller?.AddDiagnosticMessage("{0} is {1}.", valid, false, false, field, valid ? "valid" : "NOT valid");
                caller?.AddDiagnosticMessage("{0} is {1} to {2}.", !equal, false, false, field, equal ? "equal" : "is NOT equal", value);
                return valid && !equal;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DefaultValidUnequal(VIFId id, long value) =>
            (field, caller, container) =>
            {
                var validatable = (VIFFieldNumeric)VIFDefs.GetItem(id, container);
                return DefaultValidUnequal(value)(validatable, caller, container);
            };

        /// <summary>
        /// Like ValidUnequal, but validity comes from the field's default validity function, called
        /// with the caller cast to VIFField.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DefaultValidUnequal(long value) =>
            (field, caller, container) =>
            {
                var validatable = (VIFFieldNumeric)field;

                bool valid = validatable.DefaultIsValid()(validatable, (VIFField)caller);
                bool equal = validatable.NumericValue == value;
                caller?.AddDiagnosticMessage("{0} is {1}.", valid, false, false, field, valid ? "valid" : "NOT valid");
                caller?.AddDiagnosticMessage("{0} is {1} to {2}.", !equal, false, false, field, equal ? "equal" : "is NOT equal", value);
                return valid && !equal;
            };

        /// <summary>
        /// Resolves id in the container and applies the private ValidNotOneOf to that item.
        /// </summary>
        private static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> ValidNotOneOf(VIFId id, long[] choices) => (field, caller, container) => ValidNotOneOf(choices)(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// Combines validity and exclusion with And, so the membership test is skipped when the
        /// field is not valid.
        /// </summary>
        private static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> ValidNotOneOf(long[] choices)
        {
            if (choices == null || choices.Count() == 0)
            {
                throw new VIFEditBadArgumentsException($"VIFFieldDefs.ValidNotOneOf: {(choices == null ? "null" : "Empty choices list.")}");
            }
            // Validity is checked on the item that the field's own id resolves to in the
            // container, not on the field argument directly.
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> first =
                (field, caller, container) => IsValid(field.Id.FieldId)(field, caller, container);

            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> second =
                (field, caller, container) =>
            {
                var numericValue = (VIFFieldNumeric)field;
                // Returns true when the value is absent from choices; for example, a value of 4
                // against {1, 2} gives true.
                bool equal = choices.Contains(numericValue.NumericValue);
                bool retVal = !equal;
                caller?.AddDiagnosticMessage("{0} is {1} in the following choices: {2}.", retVal, false, false, numericValue, equal ? "contained" : "NOT contained", MakeNumericValueList(choices));
                return retVal;
            };

            return And(first, second);
        }

        /// <summary>
        /// Parses the string field as hexadecimal with AllowHexSpecifier, which rejects a "0x"
        /// prefix and surrounding spaces. For example, "1F" parses to 31 and matches number 31. A
        /// failed parse gives false.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumericHexEquals(long number) =>
            (item, caller, container) =>
            {
                var stringVal = (VIFFieldString)item;
                bool result = long.TryParse(stringVal.StringValue, System.Globalization.NumberStyles.AllowHexSpecifier, null,
                    out long val) && (val == number);

                // After a failed parse val is 0, so the diagnostic then shows 0.
                caller?.AddDiagnosticMessage("{0} is equal to {1}.", result, false, false, stringVal, val);
                return result;
            };

        /// <summary>
        /// True when the string does not parse as hex or parses to a different number, so an empty,
        /// null or malformed string counts as unequal.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumericHexUnequal(long number) =>
            (item, caller, container) =>
            {
                var stringVal = (VIFFieldString)item;
                bool result = !long.TryParse(stringVal.StringValue, System.Globalization.NumberStyles.AllowHexSpecifier, null,
                    out long val) || (val != number);

                caller?.AddDiagnosticMessage("{0} is equal to {1}.", result, false, false, stringVal, val);
                return result;
            };

        /// <summary>
        /// Bitwise AND of two hex strings; for example, "0C" and "0A" give 12 &amp; 10 = 8.
        /// </summary>
        public static long HexStringAnd(VIFFieldString lhs, VIFFieldString rhs)
        {
            // -1 is returned when either side is null or empty, and likewise below when either
            // side fails to parse.
            if (string.IsNullOrEmpty(lhs.StringValue) || string.IsNullOrEmpty(rhs.StringValue))
            {
                return -1L;
            }
            if (!(long.TryParse(lhs.StringValue, System.Globalization.NumberStyles.AllowHexSpecifier, null, out long left) &&
                  long.TryParse(rhs.StringValue, System.Globalization.NumberStyles.AllowHexSpecifier, null, out long right)))
            {
                return -1L;
            }
            return left & right;
        }

        /// <summary>
        /// Factor is set before CalcFromRawInput, so the calculation uses the new factor.
        /// </summary>
        public static System.Action<ValidatableItem> RawToNumeric(long factor) => (field) =>
        {
            var numeric = (VIFFieldEdit)field;
            numeric.Factor = factor;
            numeric.CalcFromRawInput();
        };

        /// <summary>
        /// Min, Max, Factor and Units are plain setters on VIFFieldEdit; the cast throws for other
        /// item types.
        /// </summary>
        public static System.Action<ValidatableItem> Min(long value) => (field) => ((VIFFieldEdit)field).Min = value;

        /// <summary>
        /// The bound is computed from the field itself each time the action runs.
        /// </summary>
        public static System.Action<ValidatableItem> Min(System.Func<ValidatableItem, long> setter) => (field) => ((VIFFieldEdit)field).Min = setter(field);

        /// <summary>
        /// Reads the current bound, for use as a counter in NumberPred or InRange.
        /// </summary>
        public static System.Func<ValidatableItem, long> Min() => (field) => ((VIFFieldEdit)field).Min;

        public static System.Action<ValidatableItem> Max(long value) => (field) => ((VIFFieldEdit)field).Max = value;

        /// <summary>
        /// Same as Min(setter), for the upper bound.
        /// </summary>
        public static System.Action<ValidatableItem> Max(System.Func<ValidatableItem, long> setter) => (field) => ((VIFFieldEdit)field).Max = setter(field);

        public static System.Func<ValidatableItem, long> Max() => (field) => ((VIFFieldEdit)field).Max;

        public static System.Action<ValidatableItem> Factor(long value) => (field) => ((VIFFieldEdit)field).Factor = value;

        public static System.Action<ValidatableItem> Units(string value) => (field) => ((VIFFieldEdit)field).Units = value;

        /// <summary>
        /// Folds lhs, rhs and funcs into a left-nested And, and only the outermost step carries the
        /// diagnostic. For example, a, b, {c, d} becomes And(diagnostic, And(And(a, b), c), d),
        /// evaluated a, b, c, d from left to right with short-circuiting.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> And(string diagnostic,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs,
            params System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>[] funcs)
        {
            // With no extra predicates, the two-argument diagnostic form is used directly.
            if (funcs.Count() == 0)
            {
                return And(diagnostic, lhs, rhs);
            }
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal = And(lhs, rhs);
            foreach (var fun in funcs)
            {
                // The last element gets the diagnostic wrapper. That wrapper calls everything
                // inside it with a null caller, so only one message is written for the whole
                // chain.
                if (fun == funcs.Last())
                {
                    retVal = And(diagnostic, retVal, fun);
                }
                else
                {
                    retVal = And(retVal, fun);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Without a diagnostic string the caller is passed to every predicate that is evaluated,
        /// so each can report its own message. Predicates skipped by short-circuiting report
        /// nothing.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> And(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs,
            params System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>[] funcs)
        {
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal = And(lhs, rhs);
            foreach (var fun in funcs)
            {
                retVal = And(retVal, fun);
            }
            return retVal;
        }

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> And(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs)
        {
            // && stops at the first false, so rhs is not run when lhs fails.
            return (field, caller, container) => lhs(field, caller, container) && rhs(field, caller, container);
        }

        /// <summary>
        /// Inner predicates get a null caller, and the combined result is reported once with the
        /// given message.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> And(string diagnostic,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs)
        {
            return (field, caller, container) => {
                var result = lhs(field, null, container) && rhs(field, null, container);
                caller?.AddDiagnosticMessage(diagnostic, result);
                return result;
            };
        }

        /// <summary>
        /// Mirrors the diagnostic And fold with || instead, so evaluation stops at the first true
        /// predicate.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Or(string diagnostic,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs,
            params System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>[] funcs)
        {
            if (funcs.Count() == 0)
            {
                return Or(diagnostic, lhs, rhs);
            }
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal = Or(lhs, rhs);
            foreach (var fun in funcs)
            {
                if (fun == funcs.Last())
                {
                    retVal = Or(diagnostic, retVal, fun);
                }
                else
                {
                    retVal = Or(retVal, fun);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Left fold of Or that passes the caller through, so each evaluated predicate reports
        /// itself.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Or(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs,
            params System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>[] funcs)
        {
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> retVal = Or(lhs, rhs);
            foreach (var fun in funcs)
            {
                retVal = Or(retVal, fun);
            }
            return retVal;
        }

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Or(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs)
        {
            // rhs runs only when lhs is false.
            return (field, caller, container) => lhs(field, caller, container) || rhs(field, caller, container);
        }

        /// <summary>
        /// Inner predicates run silently; only the combined result is reported.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Or(string diagnostic,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> lhs,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> rhs)
        {
            return (field, caller, container) =>
            {
                var result = lhs(field, null, container) || rhs(field, null, container);
                caller?.AddDiagnosticMessage(diagnostic, result);
                return result;
            };
        }

        /// <summary>
        /// The caller reaches the inner predicate, whose message describes the un-negated result.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Not(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred) =>
            (field, caller, container) => !pred(field, caller, container);

        /// <summary>
        /// The inner predicate runs silently, and the negated result is reported with the given
        /// message.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> Not(string diagnostic, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred) =>
            (field, caller, container) =>
            {
                var result = !pred(field, null, container);
                caller?.AddDiagnosticMessage(diagnostic, result);
                return result;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(VIFId id, string str) => (field, caller, container) => IsEqual(str)(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// Ordinal string equality against str; the cast limits it to VIFFieldString items.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(string str) =>
            (field, caller, container) =>
            {
                var retVal = ((VIFFieldString)field).StringValue == str;
                caller?.AddDiagnosticMessage("{0} is {1} to {2}.", retVal, false, false, field, retVal ? "equal" : "is NOT equal", str);
                return retVal;
            };

        /// <summary>
        /// Builds messages such as "X is less than 5" from the item's string form, the chosen
        /// phrase and the number.
        /// </summary>
        private static string MakeCompareString(bool retval, ValidatableItem lhs, long rhs, string yes, string no) => $"{lhs} is {(retval ? yes : no)} {rhs}";

        /// <summary>
        /// These bool(long, long) methods are passed as method groups to NumberPred. The
        /// Func&lt;long, long, bool&gt; parameter selects them over the same-named predicate
        /// builders.
        /// </summary>
        public static bool IsEqual(long lhs, long rhs) => lhs == rhs;

        public static bool GreaterThan(long lhs, long rhs) => lhs > rhs;

        public static bool LessThan(long lhs, long rhs) => lhs < rhs;

        public static bool GreaterThanOrEqual(long lhs, long rhs) => lhs >= rhs;

        public static bool LessThanOrEqual(long lhs, long rhs) => lhs <= rhs;

        /// <summary>
        /// The field's numeric value is the left operand and number the right. For example,
        /// LessThan(5) on a value of 3 tests 3 &lt; 5 and returns true.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, long number) =>
            (field, caller, container) =>
            {
                var lhs = ((VIFFieldNumeric)field).NumericValue;
                var retVal = binaryPred(lhs, number);
                caller?.AddDiagnosticMessage(MakeCompareString(retVal, field, number, "less than", "NOT less than"), retVal);
                return retVal;
            };

        /// <summary>
        /// Both operands come from the field found by id: its value on the left, and counter
        /// applied to it on the right. For example, LessThanOrEqual(id, Max()) checks that field
        /// against its own Max.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, VIFId id, System.Func<ValidatableItem, long> counter) =>
            (field, caller, container) =>
            {
                var fieldToCompare = VIFDefs.GetItem(id, container);
                return NumberPred(binaryPred, counter(fieldToCompare))(fieldToCompare, caller, container);
            };

        /// <summary>
        /// As above, but on the item itself. The bound is computed on each evaluation, so it
        /// follows later changes to the item.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, System.Func<ValidatableItem, long> counter) =>
            (field, caller, container) => NumberPred(binaryPred, counter(field))(field, caller, container);

        /// <summary>
        /// Compares the field found by id against a constant.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, VIFId id, long number) => (field, caller, container) =>
            {
                var fieldToPredicate = VIFDefs.GetItem(id, container);
                return NumberPred(binaryPred, number)(fieldToPredicate, caller, container);
            };

        /// <summary>
        /// Here the counter result is the left operand; for example, GreaterThan(counter, 0) tests
        /// counter(field) &gt; 0. This form adds no diagnostic and needs no numeric cast.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, System.Func<ValidatableItem, long> counter, long number) =>
            (field, caller, container) =>
            {
                var countToTest = counter(field);
                return binaryPred(countToTest, number);
            };

        /// <summary>
        /// Runs the counter comparison on the item found by id.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> NumberPred(System.Func<long, long, bool> binaryPred, VIFId id, System.Func<ValidatableItem, long> counter, long number) =>
            (field, caller, container) => NumberPred(binaryPred, counter, number)(VIFDefs.GetItem(id, container), caller, container);

        /// <summary>
        /// The overloads below differ only by argument shape. A number compares the item's value,
        /// an id switches to another field, a counter with no number supplies the right operand,
        /// and a counter with a number supplies the left.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(long number) => NumberPred(IsEqual, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThan(long number) => NumberPred(LessThan, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThanOrEqual(long number) => NumberPred(LessThanOrEqual, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThan(long number) => NumberPred(GreaterThan, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThanOrEqual(long number) => NumberPred(GreaterThanOrEqual, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(VIFId id, long number) => NumberPred(IsEqual, id, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThan(VIFId id, long number) => NumberPred(LessThan, id, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThanOrEqual(VIFId id, long number) => NumberPred(LessThanOrEqual, id, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThan(VIFId id, long number) => NumberPred(GreaterThan, id, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThanOrEqual(VIFId id, long number) => NumberPred(GreaterThanOrEqual, id, number);

        /// <summary>
        /// Id and counter: the field found by id is compared against counter applied to that same
        /// field.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(VIFId id, System.Func<ValidatableItem, long> counter) => NumberPred(IsEqual, id, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThan(VIFId id, System.Func<ValidatableItem, long> counter) => NumberPred(LessThan, id, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThanOrEqual(VIFId id, System.Func<ValidatableItem, long> counter) => NumberPred(LessThanOrEqual, id, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThan(VIFId id, System.Func<ValidatableItem, long> counter) => NumberPred(GreaterThan, id, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThanOrEqual(VIFId id, System.Func<ValidatableItem, long> counter) => NumberPred(GreaterThanOrEqual, id, counter);

        /// <summary>
        /// Counter only: the item's value is compared against counter applied to the item.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(System.Func<ValidatableItem, long> counter) => NumberPred(IsEqual, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThan(System.Func<ValidatableItem, long> counter) => NumberPred(LessThan, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThanOrEqual(System.Func<ValidatableItem, long> counter) => NumberPred(LessThanOrEqual, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThan(System.Func<ValidatableItem, long> counter) => NumberPred(GreaterThan, counter);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThanOrEqual(System.Func<ValidatableItem, long> counter) => NumberPred(GreaterThanOrEqual, counter);

        /// <summary>
        /// Counter and number: counter(item) is compared against the constant, without a
        /// diagnostic.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsEqual(System.Func<ValidatableItem, long> counter, long number) => NumberPred(IsEqual, counter, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThan(System.Func<ValidatableItem, long> counter, long number) => NumberPred(LessThan, counter, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> LessThanOrEqual(System.Func<ValidatableItem, long> counter, long number) => NumberPred(LessThanOrEqual, counter, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThan(System.Func<ValidatableItem, long> counter, long number) => NumberPred(GreaterThan, counter, number);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> GreaterThanOrEqual(System.Func<ValidatableItem, long> counter, long number) => NumberPred(GreaterThanOrEqual, counter, number);

        /// <summary>
        /// Resolves id in the container and checks that field's range.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> InRange(VIFId id, long min, long max) => (field, caller, container) =>
            {
                var fieldToCompare = VIFDefs.GetItem(id, container);
                return InRange(min, max)(fieldToCompare, caller, container);
            };

        /// <summary>
        /// Both bounds are inclusive; for example, min 1 and max 4 accept 1 through 4 and reject 0
        /// and 5. If min exceeds max, nothing passes.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> InRange(long min, long max) =>
            (field, caller, container) =>
            {
                var number = ((VIFFieldNumeric)field).NumericValue;
                var retVal = (number >= min) && (number <= max);
                caller?.AddDiagnosticMessage("{0} is {1}within the range {2} - {3}.", retVal, false, false, field.Id, retVal ? "" : "NOT ", min, max);
                return retVal;
            };

        /// <summary>
        /// Bounds are computed from the field each time, so Min() and Max() can be passed to check
        /// a field against its own limits.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> InRange(System.Func<ValidatableItem, long> min,
            System.Func<ValidatableItem, long> max) => (field, caller, container) =>
            {
                var minVal = min(field);
                var maxVal = max(field);
                return InRange(minVal, maxVal)(field, caller, container);
            };

        /// <summary>
        /// Looks up the field by id and checks it against bounds computed from that field.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> InRange(VIFId id, System.Func<ValidatableItem, long> min,
            System.Func<ValidatableItem, long> max) => (field, caller, container) =>
            {
                var fieldToCompare = VIFDefs.GetItem(id, container);
                return InRange(min, max)(fieldToCompare, caller, container);
            };

        /// <summary>
        /// Keeps the bundles for which selector holds. selector gets the same validatable each
        /// time, a null caller and the candidate bundle as container. A null list gives an empty
        /// result.
        /// </summary>
        private static System.Collections.Generic.List<DataBundle> SelectDataBundleList(ValidatableItem validatable,
            System.Collections.Generic.IEnumerable<ComponentBundle> fromList,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector)
        {
            var retVal = new System.Collections.Generic.List<DataBundle>();
            if (fromList != null)
            {
                foreach (var item in fromList)
                {
                    if (selector(validatable, null, item))
                    {
                        retVal.Add(item);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same filter, for a sequence typed as DataBundle.
        /// </summary>
        private static System.Collections.Generic.List<DataBundle> SelectDataBundleList(ValidatableItem validatable,
            System.Collections.Generic.IEnumerable<DataBundle> fromList,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector)
        {
            var retVal = new System.Collections.Generic.List<DataBundle>();
            if (fromList != null)
            {
                foreach (var item in fromList)
                {
                    if (selector(validatable, null, item))
                    {
                        retVal.Add(item);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Counts selected bundles that hold this field's id with a value equal to the field's,
        /// looked up by id in each bundle. Bundles without the item are skipped, and a bundle
        /// holding this field itself counts too. Item types other than string and numeric give 0.
        /// </summary>
        private static long EqualCount(VIFField field,
            System.Collections.Generic.IEnumerable<DataBundle> selectedDataBundles)
        {
            long count = 0L;
            if (field is VIFFieldString stringField)
            {
                count = DoDataBundleSum(counter: Incrementer(), id: field.Id, dataBundles: selectedDataBundles,
                    pred: IsEqual(field.Id.FieldId, stringField.StringValue), mustHaveItem: true);
            }
            else if (field is VIFFieldNumeric numericField)
            {
                count = DoDataBundleSum(counter: Incrementer(), id: field.Id, dataBundles: selectedDataBundles,
                    pred: IsEqual(field.Id.FieldId, numericField.NumericValue), mustHaveItem: true);
            }
            return count;
        }

        /// <summary>
        /// Declared as properties, so each access builds a new delegate. Both constants serve as
        /// default selectors and predicates.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> AlwaysTrue => (item, caller, container) => true;

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> AlwaysFalse => (item, caller, container) => false;

        /// <summary>
        /// Checks the item's own id across bundles.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            AllIdentical(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null, BundleId type = BundleId.Unassigned) => (validatable, caller, container) =>
            AllIdentical(validatable.Id.FieldId, selector, type)(validatable, caller, container);

        /// <summary>
        /// True when every selected bundle holds the field with the same value. For example, ports
        /// with 5, 5, 5 give a count of 3, equal to the 3 selected, while 5, 5, 7 give 2. A bundle
        /// missing the field lowers the count and so fails the check.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            AllIdentical(VIFId id, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null, BundleId type = BundleId.Unassigned) => (validatable, caller, container) =>
            {
                var validatableId = new ValidatableId(id);
                var selectedDataBundles = new System.Collections.Generic.List<DataBundle>();
                // Unassigned or Component selects across all components. Any other type takes the
                // bundles of that collection in the component at VIFDefs.ComponentIndex.
                if (type == BundleId.Unassigned || type == BundleId.Component)
                {
                    selectedDataBundles = SelectDataBundleList(validatable, validatable?.Container?.VIF?.Components, selector ?? AlwaysTrue);
                }
                else
                {
                    selectedDataBundles = SelectDataBundleList(validatable, validatable.Container.VIF.Components?[VIFDefs.ComponentIndex]?.Collection(type)?.Bundles?.Values, selector ?? AlwaysTrue);
                }
                // No item, or nothing selected, counts as satisfied.
                if (validatable == null || selectedDataBundles.Count == 0)
                {
                    return true;
                }
                var result = EqualCount(validatable as VIFField, selectedDataBundles) == selectedDataBundles.Count;

                caller?.AddDiagnosticMessage("{0} does not have the same value on all ports.", result, false, false, validatable);

                return result;
            };

        /// <summary>
        /// Checks whether the value under the item's own id is unique among the bundles.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            AllDifferent(System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null, BundleId type = BundleId.Unassigned) => (field, caller, container) =>
            AllDifferent(field.Id.FieldId, selector, type)(field, caller, container);

        /// <summary>
        /// True when exactly one selected bundle holds the field's value. For example, 5, 6, 7 seen
        /// from the 5 gives 1, while 5, 5, 7 gives 2 and fails. An empty selection passes.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            AllDifferent(VIFId id, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null, BundleId type = BundleId.Unassigned) => (validatable, caller, container) =>
            {
                var validatableId = new ValidatableId(id);
                var selectedDataBundles = new System.Collections.Generic.List<DataBundle>();
                // Same bundle selection as AllIdentical.
                if (type == BundleId.Unassigned || type == BundleId.Component)
                {
                    selectedDataBundles = SelectDataBundleList(validatable, validatable?.Container?.VIF?.Components, selector ?? AlwaysTrue);
                }
                else
                {
                    selectedDataBundles = SelectDataBundleList(validatable, validatable.Container.VIF.Components?[VIFDefs.ComponentIndex]?.Collection(type)?.Bundles?.Values, selector ?? AlwaysTrue);
                }
                if (selectedDataBundles.Count == 0)
                {
                    return true;
                }
                var result = EqualCount(validatable as VIFField, selectedDataBundles) == 1L;

                // The value text is built only when diagnostics are collected.
                if (caller != null)
                {
                    var setVal = string.Empty;
                    // The first matching type decides the format. Hex digits are shown bare, other
                    // strings quoted, yes/no values as words, and other combos and edit fields as
                    // numbers.
                    if (validatable is VIFFieldHexDigits)
                    {
                        setVal = ((VIFFieldHexDigits)validatable).StringValue;
                    }
                    else if (validatable is VIFFieldString)
                    {
                        setVal = "\"" + ((VIFFieldString)validatable).StringValue + "\"";
                    }
                    else if (validatable is VIFFieldComboYesNo)
                    {
                        // 1 and 0 are YES and NO, -1 means nothing chosen, and anything else is
                        // reported as invalid along with its number.
                        switch (((VIFFieldComboYesNo)validatable).NumericValue)
                        {
                            case 1L:
                                setVal = "YES";
                                break;
                            case 0L:
                                setVal = "NO";
                                break;
                            case -1L:
                                setVal = "<Not selected>";
                                break;
                            default:
                                setVal = $"Invalid YES/NO value: {((VIFFieldComboYesNo)validatable).NumericValue}";
                                break;
                        }
                    }
                    else if (validatable is VIFFieldCombo)
                    {
                        setVal = $"{((VIFFieldCombo)validatable).NumericValue}";
                    }
                    else if (validatable is VIFFieldEdit)
                    {
                        setVal = $"{((VIFFieldEdit)validatable).NumericValue}";
                    }
                    else
                    {
                        setVal = $"{validatable}";
                    }

                    caller.AddDiagnosticMessage("{0} is set to {1} on more than one Port.", result, false, false, validatable, setVal);
                }

                return result;
            };

        /// <summary>
        /// Counts over all components of vif.
        /// </summary>
        public static int FieldCount(VIFId id, VIF vif, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null) => FieldCount(id, vif.Components, selector);

        /// <summary>
        /// Counts the bundles whose Field(id) exists and passes selector, which is called with a
        /// null caller and the bundle. For example, four bundles, three holding the field and two
        /// of those accepted, give 2. A null selector counts every bundle that holds the field.
        /// </summary>
        public static int FieldCount(VIFId id, System.Collections.Generic.IEnumerable<DataBundle> dataBundles,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null)
        {
            if (selector == null)
            {
                selector = AlwaysTrue;
            }
            int count = 0;
            foreach (var dataBundle in dataBundles)
            {
                VIFField field = dataBundle.Field(id);

                if ((field != null) && selector(field, null, dataBundle))
                {
                    count++;
                }
            }

            return count;
        }

        public static int RequiredFieldCount(VIFId id, VIF vif,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null) => RequiredFieldCount(id, vif.Components, selector);

        /// <summary>
        /// Adds the required check in front of any selector, so only fields whose IsRequired(false)
        /// holds are counted.
        /// </summary>
        public static int RequiredFieldCount(VIFId id, System.Collections.Generic.IEnumerable<DataBundle> dataBundles,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector = null)
        {
            if (selector == null)
            {
                selector = (validatable, caller, obj) => validatable.IsRequired(false);
            }
            else
            {
                // The selector is copied to a local first. Capturing the parameter itself would
                // make the new lambda call itself once selector is reassigned.
                var outerSelector = selector;
                selector = (validatable, caller, obj) => validatable.IsRequired(false) && outerSelector(validatable, caller, obj);
            }
            return FieldCount(id, dataBundles, selector);
        }

        /// <summary>
        /// A selector for counting. It compares the field with this id in the candidate bundle obj
        /// against the field with the same id in the item's own container.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldIsEqual(VIFId id) => (field, caller, obj) =>
        {
            var fieldVal = field.Container.Field(id);
            // When the reference field is not required, this selector rejects every bundle.
            if (!fieldVal.IsRequired(false))
            {
                return false;
            }

            if (IsNumeric(fieldVal, out var fieldNumeric))
            {
                // The candidate's field is cast to the reference field's type, so a bundle holding
                // a differently typed field throws.
                return ((VIFFieldNumeric)obj.Field(id)).NumericValue == fieldNumeric.NumericValue;
            }

            if (IsString(fieldVal, out var fieldString))
            {
                return ((VIFFieldString)obj.Field(id)).StringValue == fieldString.StringValue;
            }

            // A reference field that is neither numeric nor string has no comparison defined here.
            throw new VIFEditBadArgumentsException($"Unexpected field type for {id}.");
        };

        /// <summary>
        /// Tests the candidate bundle's field for id, not the item's own field.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldIsRequired(VIFId id) => (field, caller, obj) =>
            obj.Field(id).IsRequired(false)
            ;

        /// <summary>
        /// Same, using the item's own id to pick the candidate bundle's field.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldIsRequired() => (field, caller, obj) =>
            obj.Field(field.Id.FieldId).IsRequired(false)
            ;

        /// <summary>
        /// For example, a true result with the phrase "greater than" and 2 reads "The number of
        /// applicable X in the VIF is greater than 2."
        /// </summary>
        private static string MakeFieldCountCompareString(bool retval, ValidatableItem validatable, long number, string yes, string no) => $"The number of applicable {validatable} in the VIF is {(retval ? yes : no)} {number}.";

        /// <summary>
        /// containerList and selector are captured when the rule is built, so each evaluation
        /// recounts that same sequence. The item is used only to name it in the message.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldCountEqual(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = FieldCount(id, containerList, selector) == number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "equal to", "NOT equal to"), retVal);
                return retVal;
            };

        /// <summary>
        /// As FieldCountEqual, but only required fields count.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> RequiredFieldCountEqual(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = RequiredFieldCount(id, containerList, selector) == number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "equal to", "NOT equal to"), retVal);
                return retVal;
            };

        /// <summary>
        /// True when more than number bundles qualify; for example, a count of 3 against 2.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldCountGreaterThan(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = FieldCount(id, containerList, selector) > number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "greater than", "NOT greater than"), retVal);
                return retVal;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> RequiredFieldCountGreaterThan(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = RequiredFieldCount(id, containerList, selector) > number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "greater than", "NOT greater than"), retVal);
                return retVal;
            };

        /// <summary>
        /// True when fewer than number bundles qualify.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> FieldCountLessThan(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = FieldCount(id, containerList, selector) < number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "less than", "NOT less than"), retVal);
                return retVal;
            };

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> RequiredFieldCountLessThan(VIFId id,
            System.Collections.Generic.IEnumerable<DataBundle> containerList, long number,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> selector) => (validatable, caller, container) =>
            {
                var retVal = RequiredFieldCount(id, containerList, selector) < number;
                caller?.AddDiagnosticMessage(MakeFieldCountCompareString(retVal, validatable, number, "less than", "NOT less than"), retVal);
                return retVal;
            };

        /// <summary>
        /// A counter that ignores the item and returns number, like Incrementer.
        /// </summary>
        public static System.Func<ValidatableItem, long> Identity(long number) => (item) => number;

        /// <summary>
        /// Sums counter over the bundles that pass pred, each represented by the item under its
        /// first key. For example, four bundles with three passing, counted with Incrementer(2),
        /// give 6.
        /// </summary>
        public static long DoDataBundleSum(System.Func<ValidatableItem, long> counter,
            System.Collections.Generic.IEnumerable<DataBundle> dataBundles,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred)
        {
            if (dataBundles == null)
            {
                return 0L;
            }

            long total = 0L;
            foreach (var bundle in dataBundles)
            {
                // Null and empty bundles are skipped, since they have no item to test.
                if (bundle == null || bundle.Validatables.Count == 0)
                {
                    continue;
                }

                var validatable = bundle.Validatables[bundle.Validatables.Keys[0]];
                if (pred(validatable, null, bundle))
                {
                    total += counter(validatable);
                }
            }
            return total;
        }

        /// <summary>
        /// Sums counter over bundles whose item under id passes pred. pred is given that item, a
        /// null caller and the bundle.
        /// </summary>
        public static long DoDataBundleSum(System.Func<ValidatableItem, long> counter, ValidatableId id,
            System.Collections.Generic.IEnumerable<DataBundle> dataBundles,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, bool mustHaveItem)
        {
            if (dataBundles == null)
            {
                return 0L;
            }

            long total = 0L;
            foreach (var bundle in dataBundles)
            {
                var foundIt = bundle.Validatables.TryGetValue(id, out var validatable);
                // With mustHaveItem false, a bundle lacking id is still tested and counted, with a
                // null item handed to pred and counter.
                if (mustHaveItem && (!foundIt || validatable == null))
                {
                    continue;
                }

                if (pred(validatable, null, bundle))
                {
                    total += counter(validatable);
                }
            }
            return total;
        }

        /// <summary>
        /// Gathers the bundles a count runs over, chosen by type and allComponents and starting
        /// from the item's VIF. With no VIF components, the list is empty.
        /// </summary>
        private static System.Collections.Generic.List<DataBundle> MakeDataBundleList(ValidatableItem validatable, BundleId type, bool allComponents)
        {
            // Skips null collections, so the flattening loop below only sees real ones.
            void AddCollection(System.Collections.Generic.List<DataBundleCollection> list, DataBundleCollection col)
            {
                if (col != null)
                {
                    list?.Add(col);
                }
            }

            var retVal = new System.Collections.Generic.List<DataBundle>();
            var components = validatable?.Container?.VIF?.Components;

            var collectionList = new System.Collections.Generic.List<DataBundleCollection>();

            if (components != null)
            {
                // An explicit type chooses the bundles directly; Unassigned falls back to the
                // item's own bundle type.
                if (type != BundleId.Unassigned)
                {
                    if (allComponents)
                    {
                        foreach (var component in components)
                        {
                            // For Component, the components themselves are the bundles; for other
                            // types, their collections are flattened below.
                            if (type == BundleId.Component)
                            {
                                retVal.Add(component);
                            }
                            else
                            {
                                var col = component?.Collection(type);
                                if (col != null)
                                {
                                    AddCollection(collectionList, col);
                                    // A collection whose ComponentLevel is false ends the scan
                                    // after being added, so same-typed collections on later
                                    // components are not gathered.
                                    if (!col.ComponentLevel)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without allComponents, only the component at VIFDefs.ComponentIndex is
                        // used.
                        var component = components?[VIFDefs.ComponentIndex];
                        if (component != null)
                        {
                            if (type == BundleId.Component)
                            {
                                retVal.Add(component);
                            }
                            else
                            {
                                AddCollection(collectionList, component.Collection(type));
                            }
                        }
                    }

                    // Collects each bundle value of the gathered collections, in collection order.
                    foreach (var collection in collectionList)
                    {
                        foreach (var bundle in collection.Bundles)
                        {
                            retVal.Add(bundle.Value);
                        }
                    }
                }
                else
                {
                    // For Unassigned, the item's own bundle type decides. A component item counts
                    // across all components; any other item counts across the bundles of its type
                    // in its container's Parent.
                    var bundleType = validatable.BundleType;
                    if (bundleType == BundleId.Component)
                    {
                        foreach (var component in validatable.Container.VIF.Components)
                        {
                            retVal.Add(component);
                        }
                    }
                    else
                    {
                        var col = validatable.Container?.Parent?.Collection(bundleType);
                        if (col != null)
                        {
                            foreach (var bundle in col.Bundles)
                            {
                                retVal.Add(bundle.Value);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Counts the bundles in the item's own scope that pass pred, each adding factor; for
        /// example, three matches with factor 2 give 6. Each bundle is tested through its first
        /// item.
        /// </summary>
        public static System.Func<ValidatableItem, long> ParentCount(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, long factor = 1L) =>
            PredicateSum(Incrementer(factor), pred, BundleId.Unassigned, false);

        /// <summary>
        /// Tests the item under id in each bundle instead. Bundles lacking it still reach pred,
        /// with a null item.
        /// </summary>
        public static System.Func<ValidatableItem, long> ParentCount(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, ValidatableId id, long factor = 1L) =>
            PredicateSum(Incrementer(factor), id, pred, BundleId.Unassigned, false);

        /// <summary>
        /// Sums over the bundles that hold id, skipping those without it.
        /// </summary>
        public static System.Func<ValidatableItem, long> DataBundleSum(System.Func<ValidatableItem, long> counter,
            ValidatableId id, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, BundleId type = BundleId.Unassigned,
            bool allComponents = false) => (validatable) => DoDataBundleSum(counter, id, MakeDataBundleList(validatable, type, allComponents), pred, true);

        /// <summary>
        /// Uses the item's own Id to pick each bundle's item.
        /// </summary>
        public static System.Func<ValidatableItem, long> DataBundleSum(System.Func<ValidatableItem, long> counter,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, BundleId type = BundleId.Unassigned,
            bool allComponents = false) => (validatable) => DoDataBundleSum(counter, validatable.Id, MakeDataBundleList(validatable, type, allComponents), pred, true);

        /// <summary>
        /// Bundles are tested through their first item; type and allComponents choose the scope as
        /// in MakeDataBundleList.
        /// </summary>
        public static System.Func<ValidatableItem, long> PredicateSum(System.Func<ValidatableItem, long> counter,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred,
            BundleId type = BundleId.Unassigned,
            bool allComponents = false) => (validatable) => DoDataBundleSum(counter, MakeDataBundleList(validatable, type, allComponents), pred);

        /// <summary>
        /// Unlike DataBundleSum, bundles lacking id are not skipped.
        /// </summary>
        public static System.Func<ValidatableItem, long> PredicateSum(System.Func<ValidatableItem, long> counter, ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, BundleId type = BundleId.Unassigned,
            bool allComponents = false) => (validatable) => DoDataBundleSum(counter, id, MakeDataBundleList(validatable, type, allComponents), pred, false);

        /// <summary>
        /// An empty description becomes "applicable components", and any other is prefixed with
        /// "components ". For example, "marked required" with a true result, "equal to" and 2 gives
        /// "The number of components marked required in the VIF is equal to 2."
        /// </summary>
        private static string MakeDataBundleCompareString(bool retval, string counterDesc, long number, string yes,
            string no)
        {
            if (string.IsNullOrEmpty(counterDesc))
            {
                counterDesc = "applicable components";
            }
            else
            {
                counterDesc = $"components {counterDesc}";
            }
            return $"The number of {counterDesc} in the VIF is {(retval ? yes : no)} {number}.";
        }

        /// <summary>
        /// Turns the per-bundle counter and pred into an item counter through PredicateSum, testing
        /// each bundle through its first item.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            DataBundleSumPredicate(System.Func<long, long, bool> binaryPred,
                System.Func<ValidatableItem, long> counter, System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, long number, BundleId type = BundleId.Unassigned,
                bool allComponents = false, string counterDesc = null, params object[] arguments) 
            => DataBundleSumPredicate(binaryPred, PredicateSum(counter, pred, type, allComponents), number, type, allComponents, counterDesc, arguments);

        /// <summary>
        /// Uses DataBundleSum, so only bundles holding id are counted.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            DataBundleSumPredicate(System.Func<long, long, bool> binaryPred,
                System.Func<ValidatableItem, long> counter, ValidatableId id,
                System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred, long number, BundleId type = BundleId.Unassigned,
                bool allComponents = false, string counterDesc = null, params object[] arguments)
            => DataBundleSumPredicate(binaryPred, DataBundleSum(counter, id, pred, type, allComponents), number, type, allComponents, counterDesc, arguments);

        /// <summary>
        /// Compares the summed count, as the left operand, with number. For example,
        /// DataBundleSumGreaterThan with a count of 3 and number 2 tests 3 &gt; 2.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool>
            DataBundleSumPredicate(System.Func<long, long, bool> binaryPred,
                System.Func<ValidatableItem, long> counter, long number, BundleId type = BundleId.Unassigned,
                bool allComponents = false, string counterDesc = null, params object[] arguments) => (validatable, caller, container) =>
                {
                    var retVal = binaryPred(counter(validatable), number);
                    if (caller != null)
                    {
                        // Formatted into a local on every run, so the captured description stays
                        // as it was given.
                        var desc = counterDesc != null ? string.Format(counterDesc, arguments) : null;
                        var result = MakeDataBundleCompareString(retVal, desc, number, "equal to", "NOT equal to");
                        caller.AddDiagnosticMessage(result, retVal);
                    }

                    return retVal;
                };

        /// <summary>
        /// Adds incr per matching bundle, so the sum is the number of matches times incr.
        /// </summary>
        public static System.Func<ValidatableItem, long> Incrementer(long incr = 1L) =>
                ((item) => incr);

        /// <summary>
        /// The Equal, LessThan and GreaterThan variants differ only in the comparison passed on.
        /// This group tests each bundle through its first item.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumEqual(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            System.Func<ValidatableItem, long> counter, long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, counter, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumLessThan(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            System.Func<ValidatableItem, long> counter, long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, counter, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumGreaterThan(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            System.Func<ValidatableItem, long> counter, long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, counter, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        /// <summary>
        /// This group takes the bundle item under id and skips bundles without it.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumEqual(
            System.Func<ValidatableItem, long> counter, ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, counter, id, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumLessThan(
            System.Func<ValidatableItem, long> counter, ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, counter, id, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumGreaterThan(
            System.Func<ValidatableItem, long> counter, ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, counter, id, bundlePred, number, type, allComponents, counterDesc,
                    arguments);

        /// <summary>
        /// This group applies counter to the item directly with no bundle predicate, for example a
        /// counter built with ParentCount or DataBundleSum.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumEqual(
            System.Func<ValidatableItem, long> counter,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, counter, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumLessThan(
            System.Func<ValidatableItem, long> counter,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, counter, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleSumGreaterThan(
            System.Func<ValidatableItem, long> counter,
            long number, BundleId type = BundleId.Unassigned, bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, counter, number, type, allComponents, counterDesc,
                    arguments);

        /// <summary>
        /// The Count forms use Incrementer(incr), so with incr 1 they compare the number of
        /// matching bundles.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountEqual(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, Incrementer(incr), bundlePred, number, type, allComponents, counterDesc, arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountLessThan(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, Incrementer(incr), bundlePred, number, type, allComponents, counterDesc, arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountGreaterThan(
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, Incrementer(incr), bundlePred, number, type, allComponents, counterDesc, arguments);

        /// <summary>
        /// Counts the bundles whose item under id passes bundlePred.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountEqual(ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, Incrementer(incr), id, bundlePred, number, type, allComponents, counterDesc, arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountLessThan(ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, Incrementer(incr), id, bundlePred, number, type, allComponents, counterDesc, arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountGreaterThan(ValidatableId id,
            System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> bundlePred,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, Incrementer(incr), id, bundlePred, number, type, allComponents, counterDesc, arguments);

        /// <summary>
        /// Counts every non-empty bundle in scope, because PredicateSum is given AlwaysTrue as its
        /// predicate here.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountEqual(
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, Incrementer(incr), AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountLessThan(
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, Incrementer(incr), AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountGreaterThan(
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, Incrementer(incr), AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        /// <summary>
        /// With AlwaysTrue, counts the bundles that hold id.
        /// </summary>
        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountEqual(ValidatableId id,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(IsEqual, Incrementer(incr), id, AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountLessThan(ValidatableId id,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(LessThan, Incrementer(incr), id, AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        public static System.Func<ValidatableItem, ValidatableItem, DataBundle, bool> DataBundleCountGreaterThan(ValidatableId id,
            long number, long incr = 1L, BundleId type = BundleId.Unassigned,
            bool allComponents = false, string counterDesc = null, params object[] arguments) =>
                DataBundleSumPredicate(GreaterThan, Incrementer(incr), id, AlwaysTrue, number, type, allComponents, counterDesc,
                    arguments);

        /// <summary>
        /// Replaces the numeric field's options with choices.
        /// </summary>
        private static System.Action<ValidatableItem> Options(params long[] choices) => (field) => ((VIFFieldNumeric)field).SetOptions(choices);

        /// <summary>
        /// IsPulldown, IsString and IsNumeric use an as-cast, so any other type, or null, gives
        /// false with a null out value.
        /// </summary>
        private static bool IsPulldown(ValidatableItem field, out VIFFieldCombo combo)
        {
            combo = field as VIFFieldCombo;
            return combo != null;
        }

        private static bool IsString(ValidatableItem field, out VIFFieldString stringField)
        {
            stringField = field as VIFFieldString;
            return stringField != null;
        }

        private static bool IsNumeric(ValidatableItem field, out VIFFieldNumeric numeric)
        {
            numeric = field as VIFFieldNumeric;
            return numeric != null;
        }
    }
}
