/*
 * Wraps one WPF tab page and the editor items shown on it, tracking them by id so that
 * required-ness, validity and text output can be worked out per component. The constructor hides
 * the tab and builds the Validatables list from the field map. AttachDataBundleControlSet may add
 * the tab's list control. AttachFields and AttachControlSet later rebind these entries to the
 * items of a given data bundle. Show then sets visibility and colours the tab header by whether
 * its items are required and valid. MakeTextOutput writes a semicolon-framed section for a chosen
 * component.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace XmlVifEditor
{
    public class VIFTabItem
    {
        public VIFTabItemId Id { get; }

        public  DataBundleControlSet  ControlSet { get; private set; }
        /// <summary>
        /// Keyed by field id. Values start as the map passed to the constructor and are replaced by
        /// a bundle's own fields in AttachFields.
        /// </summary>
        private readonly Dictionary<VIFId, VIFField>                Fields;

        private static Visibility VisibilityShow { get; } = Visibility.Visible;
        private static Visibility VisibilityHide { get; } = Visibility.Collapsed;

        private TabItem                                 TabItem       { get;           }
        private SortedList<ValidatableId, ValidatableItem> Validatables  { get; set;      }  // This is just a convenience list that combines the Fields into a SortedList

        /// <summary>
        /// Registers each field under a ValidatableId built from its key, then hands the map to
        /// VIFDefs.BeginFieldDefsInit. The returned map is the caller's own dictionary. When the
        /// caller passes null, a new empty one is used instead, so later lookups never meet null.
        /// </summary>
        private static Dictionary<VIFId, VIFField> InitFieldList(Dictionary<VIFId, VIFField> input, SortedList<ValidatableId, ValidatableItem> validatables)
        {
            Dictionary<VIFId, VIFField> fields = input;
            if (input == null)       // possible for some tabs
            {
                fields = new Dictionary<VIFId, VIFField>();
            }

            foreach (KeyValuePair<VIFId, VIFField> kv in fields)
            {
                validatables[new ValidatableId(kv.Key)] = kv.Value;
            }

            VIFDefs.BeginFieldDefsInit(fields);

            return fields;
        }

        // 
        // Constructors and initializers
        // 

        public VIFTabItem(TabItem item, VIFTabItemId id, Dictionary<VIFId, VIFField> fields)
        {
            TabItem = item;
            // The tab stays collapsed until Show decides otherwise.
            TabItem.Visibility = VisibilityHide;
            Id = id;

            Validatables = new SortedList<ValidatableId, ValidatableItem>();
            Fields = InitFieldList(fields, Validatables);
           }

        public bool IsRequired(int index)
        {
            return IsRequired(App.VIF, index);
        }

        public bool IsRequired(VIF vif, int index)
        {
            // Looks up the same field ids in the chosen component, so the answer reflects that
            // component's data rather than the fields currently held by this tab.
            Dictionary<VIFId, VIFField> fields = new Dictionary<VIFId, VIFField>();
            foreach (VIFId fieldId in Fields.Keys)
            {
                fields[fieldId] = vif.Components[index].Field(fieldId);
            }
            // A tab is also required when the list attached to it is.
            return fields.Count(kv => kv.Value.IsRequired(false)) > 0   // 'strict' is false because we want to print tabs that REQUIRE fields
                || (ControlSet != null && vif.Components[index].Collection(ControlSet.BundleId).IsRequired(false));
        }

        public void AttachFields(DataBundle dataBundle)
        {
            // Iterating over a copy of the keys lets the loop assign into Validatables without
            // enumerating the collection it changes.
            foreach (ValidatableId vId in new List<ValidatableId>(Validatables.Keys))
            {
                Validatables[vId] = dataBundle.Validatables[vId];
                // Only entries tied to a field also go into Fields. Entries whose FieldId is
                // Unassigned are replaced in Validatables alone.
                if (vId.FieldId != VIFId.Unassigned)
                {
                    if (Fields.ContainsKey(vId.FieldId))
                    {
                        Fields[vId.FieldId] = (VIFField)Validatables[vId];
                    }
                    else
                    {
                        // A field id that the tab's Validatables list holds but Fields does not
                        // means the two lists disagree, so the method throws.
                        throw new VIFEditNoFieldException(string.Format("{0} tab does not contain the field {1}.", Id, vId.FieldId));
                    }
                }
            }
        }

        public void AttachControlSet(DataBundle dataBundle, VIFFieldLevel level = VIFFieldLevel.Component)
        {
            // Does nothing when no control set was attached.
            if (ControlSet != null)
            {
                ControlSet.ParentBundle = dataBundle;
                ControlSet.Collection   = dataBundle.Collection(ControlSet.BundleId);
                // Setting -1 clears the list selection, since an index from the previous bundle
                // may not fit the new collection.
                ControlSet.ListBoxDataBundles.SelectedIndex = -1;
                ControlSet.UpdateDisplay();
            }
        }

        // 
        // Visibility
        // 

        public bool IsValid()
        {
            return VIFDefs.ValidatableItemsAreValid(Validatables);
        }

        public void Show(bool doShow)
        {
            // The debug option forces every tab visible, even when doShow is false.
            if (doShow || VIFDefs.DebugOptions.ShowAllTabs)
            {
                TabItem.Visibility = VisibilityShow;
            }
            else
            {
                TabItem.Visibility = VisibilityHide;
            }

            // Required-ness uses the global VIF and the current component index. A tab that
            // requires nothing gets the neutral colour, so IsValid is only consulted for required
            // tabs.
            if (!IsRequired(VIFDefs.ComponentIndex))
            {
                TabItem.Foreground = AppColors.TabItemNotRequired;
            }
            else
            {
                TabItem.Foreground = IsValid() ? AppColors.Good : AppColors.Bad;
            }
        }

        // 
        // Output
        // 

        private const string underline0 = "\n;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;";
        /// <summary>
        /// Together with underline0 this frames the header: a newline, a row of semicolons, ";   "
        /// plus the tab header, then another row and a trailing newline.
        /// </summary>
        private const string underline1 = "\n;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;;\n";

        public string MakeTextOutput(VIF vif, int index)
        {
            string str = "";
            // A tab that is not required for this component contributes an empty string.
            if (IsRequired(vif, index))
            {
                str = underline0 + "\n;   " + (string)TabItem.Header + underline1;
                var fields = new Dictionary<ValidatableId, ValidatableItem>();
                foreach (ValidatableId vId in Validatables.Keys)
                {
                    // Items are taken from the given component by this tab's ids, so the output
                    // reflects that VIF, not the bundle last attached.
                    fields[vId] = vif.Components[index].Validatables[vId];
                }
                foreach (ValidatableItem i in fields.Values)
                {
                    // Empty items are skipped, so a required tab may still output only its header.
                    if (!i.IsEmpty())
                    {
                        str += i.TextOutput(0);
                    }
                }
            }
            return str;
        }

        // Tab-specific methods are below:

        public void AttachDataBundleControlSet(DataBundleControlSet controlSet)
        {
            ControlSet = controlSet;
            // Registers the list's collection with the other validatables, so IsValid covers it
            // and AttachFields later swaps it for the bundle's collection under the same id. A
            // repeat call overwrites the entry.
            Validatables[new ValidatableId(controlSet.BundleId)] = controlSet.Collection;
        }
    }
}
