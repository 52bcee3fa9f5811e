/*
 * Holds the top-level VIF data: four identity strings, the product type, the spec and application
 * versions, and an observable collection of component bundles. The constructor hooks that
 * collection so each component added afterwards gets this VIF as its OwnerVif. IsValid checks the
 * identity strings, the product type and the component count before asking the components
 * themselves. FixInput trims the component list to fit a non-port product type, and
 * GenerateDefaultFileName builds a name from the same identity strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace XmlVifEditor
{
    /// <summary>
    /// Represents the VIF as a whole.
    /// </summary>
    public class VIF
    {
        /// <summary>
        /// Values 0, 1 and 2 match the keys of VifComponentName below.
        /// </summary>
        public NumericOption[] VifProductTypeOptions { get; } =
        {
            new NumericOption(0L, "Port Product"),
            new NumericOption(1L, "Cable"),
            new NumericOption(2L, "Re-timer"),
        };

        /// <summary>
        /// -1 marks that no type has been chosen; IsValidVifProductType rejects negatives, so a new
        /// VIF fails IsValid until a type is set.
        /// </summary>
        public long VIF_Product_Type { get; set; } = -1;


        private readonly ObservableCollection<ComponentBundle> m_Components;

        public VIF(ObservableCollection<ComponentBundle> components = null, DataBundle componentLevel = null)
        {
            if (components != null)
            {
                // The caller's collection is used as is, so the VIF and the caller share it.
                // Components already in it get no OwnerVif from the handler below, which only sees
                // later additions.
                m_Components = components;
            }
            else
            {
                m_Components = new ObservableCollection<ComponentBundle>();
            }

            // A component added here (a loaded, imported or copied one) reads this VIF.
            m_Components.CollectionChanged += (sender, e) =>
            {
                // NewItems is null for removals and resets, hence the empty array fallback.
                foreach (ComponentBundle component in e.NewItems ?? new ComponentBundle[0])
                {
                    component.OwnerVif = this;
                }
            };

            // A new VIF starts at the application's own specification and application versions.
            SpecVersion = new VersionNumber(App.AppSpecificationVersion);
            AppVersion = new ApplicationVersion(App.ApplicationVersion);
        }
        public string Vendor_Name { get; set; }
        public string Model_Part_Number { get; set; }
        public string Product_Revision { get; set; }
        public string TID { get; set; }
        public string FileName { get; set; }
        public VersionNumber SpecVersion { get; set; }
        public ApplicationVersion AppVersion { get; set; }

        public ObservableCollection<ComponentBundle> Components { get { return m_Components; } }

        private bool CanGenerateDefaultFileName()
        {
            // True when at least one of the four identity strings is non-empty.
            return !string.IsNullOrEmpty(Vendor_Name) || !string.IsNullOrEmpty(Model_Part_Number) || !string.IsNullOrEmpty(Product_Revision) || !string.IsNullOrEmpty(TID);
        }


        /// <summary>
        /// A default name can be generated if any of the vital fields is not empty.
        /// </summary>
        /// <returns></returns>
        public string GenerateDefaultFileName(DefaultNameOnEmpty emptyName, int componentNumber = -1)
        {
            string fileName = string.Empty;

            if (CanGenerateDefaultFileName())
            {
                // Empty fields keep their separators: Vendor_Name "V", Model_Part_Number "M", an
                // empty revision and TID "T" give "V__M____T". With componentNumber 0 and a first
                // component labelled "P1" the name becomes "V__M____T__P1"; an index past the end
                // adds only the trailing "__".
                fileName = Vendor_Name + "__" + Model_Part_Number + "__" + Product_Revision + "__" + TID;

                if (componentNumber != -1)
                {
                    fileName += "__";
                    if (componentNumber < Components.Count)
                    {
                        fileName += Components[componentNumber].PortLabel;
                    }
                }
            }
            else 
            {
                switch (emptyName)
                {
                    // Empty and Display return at once without going through SanitizeFileName;
                    // FileName falls through to it.
                    case DefaultNameOnEmpty.Empty:
                        return "";

                    case DefaultNameOnEmpty.Display:
                        return "<New VIF Component>";

                    case DefaultNameOnEmpty.FileName:
                        fileName = "Unnamed_VIF";
                        break;
                }
            }

            return VIFDefs.SanitizeFileName(fileName);
        }

        /// <summary>
        /// Updates the product items of a component from the primary component.
        /// </summary>
        internal void SetProductValidatables(ComponentBundle component)
        {
            // A null-tolerant accessor, so the check below handles a null bundle and a bundle with
            // no Validatables in the same test.
            System.Collections.Generic.SortedList<ValidatableId, ValidatableItem> SafeGetValidatables(ComponentBundle bundle)
            {
                return bundle?.Validatables;
            }

            // Components?.Count > 0 is false when Components is null, so the first component is
            // then treated as missing and nothing is copied.
            if (SafeGetValidatables(component) == null || SafeGetValidatables((Components?.Count > 0) ? Components[0] : null) == null)
            {
                return;
            }

            component.UpdateProductItems(Components[0]);
        }


        #region Field Methods

        public void SetVifProductType(long value)
        {
            // An out-of-range value is stored as -1 rather than rejected.
            VIF_Product_Type = IsValidVifProductType(value) ? value : -1;
        }

        #endregion Field Methods

        public static bool IsValidVifProductType(long type)
        {
            // The range comes from the count of VifViewModel.VIF_Product_Type_List; with three
            // entries, 0 to 2 pass and 3 or -1 fail.
            return type >= 0 && type < VifViewModel.VIF_Product_Type_List.Count;
        }

#region Validation Methods

        /// <summary>
        /// Is the VIF, or a given component of it, valid?
        /// </summary>
        /// <param name="componentNumber"> -1 for VIF level validation. </param>
        /// <returns></returns>
        public bool IsValid(int componentNumber = -1)
        {
            if (string.IsNullOrEmpty(Vendor_Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Model_Part_Number))
            {
                return false;
            }

            // Product_Revision can be 0.
            if (string.IsNullOrEmpty(Product_Revision))
            {
                return false;
            }

            if (string.IsNullOrEmpty(TID))
            {
                return false;
            }

            if (!IsValidVifProductType(VIF_Product_Type))
            {
                return false;
            }

            if (Components == null || Components.Count == 0)
            {
                return false;
            }

            // Any type other than a port product needs exactly one component; only a port product
            // may have several.
            if (VIF_Product_Type != Value.PortProduct && Components.Count != 1)
            {
                return false;
            }

            if (componentNumber >= Components.Count)
            {
                return false;
            }

            // -1 checks every component; a valid index checks only that one, after the same
            // VIF-level checks.
            if (componentNumber == -1)
            {
                foreach (ComponentBundle component in Components)
                {
                    if (!component.IsValid(false))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (!Components[componentNumber].IsValid(false))
                {
                    return false;
                }
            }

            return true;
        }

        public void FixInput()
        {
            if (VIF_Product_Type != Value.PortProduct && Components != null)
            {
                // Keeps only the first component by removing index 1 until one is left; these
                // removals carry no NewItems, so OwnerVif is not touched.
                while (Components.Count > 1)
                {
                    Components.Remove(Components[1]);
                }
            }
        }
#endregion Validation Methods

        /// <summary>
        /// Keyed by VIF_Product_Type; the field tooltip uses it to name the current type.
        /// </summary>
        public static Dictionary<long, string> VifComponentName { get; } = new Dictionary<long, string>()
        {
            { 0L, "Port" },
            { 1L, "Cable" },
            { 2L, "Re-timer" },
        };
    }
}
