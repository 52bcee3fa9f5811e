using System;
using System.Windows.Controls;
using System.Collections.Generic;

namespace XmlVifEditor
{
    /// <summary>
    /// These are indivisible groups of controls that cannot be edited individually. If one
    /// item in the group is required, they are all required. An example is the first 
    /// Accessor Format Data Unit Group plus Data Unit Group, which is a input pair and both must
    /// be present to use the checkbox at the VIF Level that requires them.
    /// </summary>
    public class DependencyGroup
    {
        /// <summary>
        /// Cached requirement and validity flags for one group member; both default to false.
        /// </summary>
        private class ValidatableState
        {
            public ValidatableState(bool isReq = false, bool isValid = false)
            {
                IsRequired = isReq;
                IsValid = isValid;
            }

            public bool IsRequired { get; set; }
            public bool IsValid { get; set; }
        }

        /// <summary>
        /// Function that takes a validatable Id and DependencyGroup as argument and does a group-type
        /// update for the DependencyGroup bundles. This is the funcion that performs the update.
        /// This function is a method in VIFDefinitionControl.
        /// </summary>
        private Action<ValidatableId, DependencyGroup> UpdateFunc { get; }

        /// <summary>
        /// Function that calculates and returns true if the group is collective required by its
        /// parent VIF Level, false if not.
        /// </summary>
        private Func<DependencyGroup, bool> IsRequiredFunc { get; }

        /// <summary>
        /// Function that calculates and returns true if the group is collectively and requiredly valid.
        /// </summary>
        private Func<DependencyGroup, bool> IsValidFunc { get; }

        /// <summary>
        /// The data bundle that contains this group.
        /// </summary>
        public DataBundle Container { get; private set; } = null;

        /// <summary>
        /// Dictionary of requirement and validity states for each item in the group.
        /// </summary>
        private Dictionary<ValidatableId, ValidatableState> ValidatableStates { get; set; } = new Dictionary<ValidatableId, ValidatableState>();

        /// <summary>
        /// Dictionary of items in the group keyed by Validation Id.
        /// </summary>
        private Dictionary<ValidatableId, ValidatableItem> Items { get; set; } = new Dictionary<ValidatableId, ValidatableItem>();

        /// <summary>
        /// Create a dependency group.
        /// </summary>
        /// <param name="items">List of validatable items in the group</param>
        /// <param name="isreqFunc">Function that calculates isRequired</param>
        /// <param name="updateFunc">Function that updates the group</param>
        /// <param name="isvalidFunc">Function that calculates isValid</param>
        public DependencyGroup(List<ValidatableItem> items,
            Func<DependencyGroup, bool> isreqFunc, Action<ValidatableId, DependencyGroup> updateFunc, Func<DependencyGroup, bool> isvalidFunc)
        {
            // Verify some stuff
            if (items == null || items.Count == 0)
            {
                throw new VIFEditBadArgumentsException("A Dependency Group must contain at least one validatable item.");
            }

            // Record all the items
            foreach (var item in items)
            {
                // The first item sets the container; every later item must share it or
                // construction fails.
                if (Container == null)
                {
                    this.Container = item.Container;
                }
                else
                {
                    if (this.Container != item.Container)
                    {
                        throw new VIFEditBadArgumentsException("All validatable items in a dependency group shall belong to the same container.");
                    }
                }

                Items[item.Id] = item;
                ValidatableStates[item.Id] = new ValidatableState();
            }

            this.IsRequiredFunc = isreqFunc;
            this.UpdateFunc = updateFunc;
            this.IsValidFunc = isvalidFunc;
        }

        /// <summary>
        /// Make a copy that belongs to a new container.
        /// </summary>
        /// <param name="container">The new container to use.</param>
        /// <returns>The copied dependency group.</returns>
        public DependencyGroup MakeCopy(DataBundle container)
        {
            // MemberwiseClone shares the delegates; the state and item dictionaries are replaced
            // so the copy and the original do not share them.
            var retval = (DependencyGroup)this.MemberwiseClone();
            retval.Container = container;

            retval.ValidatableStates = new Dictionary<ValidatableId, ValidatableState>();

            foreach (var kvp in ValidatableStates)
            {
                retval.ValidatableStates[kvp.Key] =
                    new ValidatableState(kvp.Value.IsRequired, kvp.Value.IsValid);
            }

            retval.Items = new Dictionary<ValidatableId, ValidatableItem>(Items);

            // Refresh rebinds the copied items to the entries in the new container and points
            // those entries back to the copied group.
            retval.Refresh(retval.Container);

            return retval;
        }

        /// <summary>
        /// Returns the validation ids of the group's EXISTING members.
        /// </summary>
        /// <returns>Validation ids of the group's EXISTING members.</returns>
        public List<ValidatableId> GetIds()
        {
            var retval = new List<ValidatableId>();
            foreach (var i in Items.Keys)
            {
                retval.Add(i);
            }

            return retval;
        }

        /// <summary>
        /// Get the validatable item corresponding to the given group member id.
        /// </summary>
        /// <param name="id">Id of the validatable item in the group.</param>
        /// <returns>Corresponding Validatable item</returns>
        public ValidatableItem GetValidatableItem(ValidatableId id)
        {
            return Items[id];
        }

        /// <summary>
        /// Get the validatable item corresponding to the given group member id.
        /// </summary>
        /// <param name="id">Id of the validatable item in the group.</param>
        /// <returns>Corresponding Validatable item</returns>
        public ValidatableItem GetValidatableItem(VIFId id)
        {
            return Items[new ValidatableId(id)];
        }

        /// <summary>
        /// Get the validatable item corresponding to the given data bundle type.
        /// </summary>
        /// <param name="type">Bundle type of the data bundle holding the validatable item.</param>
        /// <returns>Corresponding Validatable item</returns>
        public ValidatableItem GetValidatableItem(BundleId type)
        {
            return Items[new ValidatableId(type)];
        }

        /// <summary>
        /// Refresh the container, items, requirements and validity state cache
        /// after a new file has been loaded.
        /// </summary>
        /// <param name="container">The container containing the dependency group.</param>
        public void Refresh(DataBundle container)
        {
            // Update the items in the group
            Container = container;

            // Keys are iterated over a copy because values in Items are reassigned inside the
            // loop.
            var tempItems = new Dictionary<ValidatableId, ValidatableItem>(Items);
            foreach (var id in tempItems.Keys)
            {
                // Each id must exist in the container's Validatables or the lookup throws.
                Items[id] = Container.Validatables[id];
                Container.Validatables[id].DependencyGroup = this;
            }

            // Update the state of the group
            foreach (var id in Items.Keys)
            {
                ValidatableStates[id].IsRequired = Items[id].IsRequired(false);
                ValidatableStates[id].IsValid = Items[id].IsValid(true);
            }
        }

        /// <summary>
        /// Default requirement check: records each item's requirement state and updates
        /// the items that are not required.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <returns>True if any item in the group is required, false otherwise.</returns>
        private static bool DefaultIsRequired(DependencyGroup group)
        {
            bool isreq = false;

            foreach (var item in group.Items.Values)
            {
                bool itemReq = item.IsRequired(false);
                group.ItemIsRequired(item.Id, itemReq);
                if (itemReq)
                {
                    isreq = true;
                }
                else
                {
                    item.Update(false);
                }
            }

            return isreq;
        }

        /// <summary>
        /// Called if no custom IsValid function.
        /// </summary>
        /// <param name="group">The group to validate.</param>
        /// <returns>True if all required items in the group are valid, false otherwise.</returns>
        private static bool DefaultIsValid(DependencyGroup group)
        {
            bool isvalid = true;

            foreach (var item in group.Items.Values)
            {
                if (item.IsRequired(false))
                {
                    bool itemValid = item.IsValid(true);
                    group.ValidatableStates[item.Id].IsValid = itemValid;
                    if (!itemValid)
                        isvalid = false;
                }
            }

            return isvalid;
        }

        /// <summary>
        /// Update the group to adust if information has changed.
        /// </summary>
        /// <param name="trigger">Trigger id.</param>
        public void Update(ValidatableId trigger)
        {
            // Change notifications are switched off during the group update so that changes made
            // by UpdateFunc do not trigger updates of the group while it runs, then switched back
            // on.
            if (IsRequired())
            {
                // Turn off onchange function
                foreach (var item in Items)
                {
                    item.Value.SetOnChange(false);
                }

                // Perform the update 
                UpdateFunc?.Invoke(trigger, this);

                // Turn back on
                foreach (var item in Items)
                {
                    item.Value.SetOnChange(true);
                    item.Value.HasBeenUpdated = true;
                }
            }
        }

        /// <summary>
        /// Determine if the group is requried as a whole. If not, all indvidual items will
        /// be set to not required, otherwise they will be set based on custom code. When finished,
        /// all state items are updated to current status.
        /// </summary>
        /// <returns>True if the group is required as a whole, false otherwise</returns>
        public bool IsRequired()
        {
            // All requirement flags are reset first so that DefaultIsRequired and any custom
            // function start from a clean state.
            foreach (var validatableState in ValidatableStates.Values)
            {
                validatableState.IsRequired = false;
            }

            // The default check always runs to record each item's requirement and update items
            // that are not required; a custom function, when given, then decides the result.
            bool retval = DefaultIsRequired(this);

            if (IsRequiredFunc != null)
            {
                retval = IsRequiredFunc(this);
            }

            return retval;
        }

        /// <summary>
        /// Determine if a given item in the group is required.
        /// </summary>
        /// <param name="id">Id of the item to test.</param>
        /// <returns>True if required, false otherwise.</returns>
        public bool ItemIsRequired(ValidatableId id)
        {
            return ValidatableStates[id].IsRequired;
        }

        /// <summary>
        /// Set if a given group item is required.
        /// </summary>
        /// <param name="id">ID of group item.</param>
        /// <param name="isreq">True if required, false otherwise.</param>
        public void ItemIsRequired(ValidatableId id, bool isreq)
        {
            ValidatableStates[id].IsRequired = isreq;
        }

        /// <summary>
        /// Return true if the given group item is valid.
        /// </summary>
        /// <param name="id">ID of the group item.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public bool ItemIsValid(ValidatableId id)
        {
            return ValidatableStates[id].IsValid;
        }

        /// <summary>
        /// Set the valid state of a group item.
        /// </summary>
        /// <param name="id">ID of a group item.</param>
        /// <param name="isvalid">True if valid, false otherwise.</param>
        public void ItemIsValid(ValidatableId id, bool isvalid)
        {
            ValidatableStates[id].IsValid = isvalid;
        }

        /// <summary>
        /// Validate the group and update the display of its items.
        /// </summary>
        public void Validate()
        {
            var tempCheckingValidationStatus = new Dictionary<ValidatableItem, bool>();

            try
            {
                // Save current checking status, turning on all checking
                foreach (var item in Items.Values)
                {
                    item.HasBeenValidated = false;
                    // Each item's checking flag is saved and forced on for the duration; the
                    // finally block restores it even if validation throws.
                    tempCheckingValidationStatus[item] = item.CheckingValidationStatus;

                    // If we're not in the middle of checking, clear diagnostics
                    if (item.CheckingValidationStatus == false)
                    {
                        item.IsValidDiagnosticMessages.Clear();
                    }

                    item.CheckingValidationStatus = true;
                }

                // Custom code takes precedence if it exists
                if (IsValidFunc == null)
                {
                    // The return value is ignored; the results are read from the per-item states
                    // when displays are updated below.
                    DefaultIsValid(this);
                }
                else
                {
                    IsValidFunc(this);
                }

                // Validate
                foreach (var item in Items.Values)
                {
                    item.HasBeenValidated = true;
                    // Update the display
                    var tId = item.Id;
                    item.UpdateDisplay(ValidatableStates[tId].IsRequired, ValidatableStates[tId].IsValid);
                }
            }
            finally
            {
                // Restore check status
                foreach (var item in Items.Values)
                {
                    item.CheckingValidationStatus = tempCheckingValidationStatus[item]; 
                }
            }
        }
        /// <summary>
        /// Determin if the given validatable id is a member of this group.
        /// </summary>
        /// <param name="id">ID of the validatable item.</param>
        /// <returns>True if the corresponding validatable item is a member of the group, false otherwise.</returns>
        public bool HasItem(ValidatableId id)
        {
            return Items.ContainsKey(id);
        }
    }
}
