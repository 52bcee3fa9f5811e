/*
 * Holds the editable data of one VIF bundle as a sorted set of validatable items, some of them
 * nested DataBundleCollections whose numbered child bundles form a tree through Parent and
 * Container links. AddValidatableItems fills a bundle from its BundleInfo populator and builds
 * dependency groups, MakeCopy clones a bundle at a chosen CopyLevel, and AttachUI and DetatchUI
 * bind or unbind the shared WPF controls. Value changes flow through ValueChangedEvent: each
 * change takes the next number from a counter shared by all bundles and is passed on to
 * VifViewModel. ComponentBundle is the top-level bundle of one component, and DataBundleCollection
 * writes and reads its child bundles as XML elements in the VIF namespace.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using System.Linq;

namespace XmlVifEditor
{
    #region DataBundle

    public class DataBundle : ObservableObject
    {
        #region Register for value changed events

        /// <summary>
        /// Shared by every DataBundle, so each change gets a number no earlier change used and
        /// ItemChanged always takes a new value.
        /// </summary>
        private static int m_GlobalItemChangedCounter = 0;
        private int m_ItemChangedCounter = 0;
        /// <summary>
        /// Setting ItemChanged raises PropertyChanged for bindings and then ValueChangedEvent,
        /// which the constructor wires to VifViewModel.
        /// </summary>
        public int ItemChanged { get { return m_ItemChangedCounter; } set { m_ItemChangedCounter = value; RaisePropertyChangedEvent("ItemChanged"); OnValueChangedEvent(new EventArgs()); } }

        public event EventHandler ValueChangedEvent;
        protected void OnValueChangedEvent(EventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler valueChangedEvent = ValueChangedEvent;
            if (valueChangedEvent != null)
                valueChangedEvent(this, e);
        }

        /// <summary>
        /// Notifies ValueChangedEvent subscribers without touching ItemChanged or the shared
        /// counter.
        /// </summary>
        public void TriggerUpdate()
        {
            OnValueChangedEvent(new EventArgs());
        }

        /// <summary>
        /// Calls Clear on every item in Validatables, fields and collections alike. A collection
        /// with a bound control set clears its controls; one without a control set drops its
        /// bundles.
        /// </summary>
        public void ClearProductLevelFields()
        {
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                kvp.Value.Clear();
            }
        }

        /// <summary>
        /// Handler form for item change events. For example, with the shared counter at 41, a call
        /// makes it 42 and sets ItemChanged to 42, which in turn raises ValueChangedEvent.
        /// </summary>
        public void OnValueChangedEvent(object sender, EventArgs e)
        {
            m_GlobalItemChangedCounter++;
            ItemChanged = m_GlobalItemChangedCounter;
        }
        #endregion // Register for value changed events

        /// <summary>
        /// Subscribes the view model before anything else, so every later ItemChanged set reaches
        /// it. Items and Validatables start empty with the default key order until
        /// AddValidatableItems or a copy replaces them, and OutputSortedItems stays null until
        /// then.
        /// </summary>
        public DataBundle(BundleId bundleId, bool componentLevel, int bundleNumber, DataBundle parent, bool fullyConstructed = true)
        {
            ValueChangedEvent += new EventHandler(VifViewModel.OnValueChangedEvent);
            BundleId = bundleId;
            ComponentLevel = componentLevel;
            BundleNumber = bundleNumber;
            Parent = parent;
            FullyConstructed = fullyConstructed;
            ControlSets = new List<DataBundleControlSet>();
            Items = new SortedList<ValidatableId, ValidatableItem>();
            Validatables = new SortedList<ValidatableId, ValidatableItem>();
            DependencyGroups = new List<DependencyGroup>();
        }

        public int BundleNumber { get; set; }   // index in collection
        public DataBundle Parent { get; set; }   // included only to support array index computations

        public BundleId BundleId { get; }
        /// <summary>
        /// Looked up from the BundleInfo settings for this bundle's BundleId on each access.
        /// </summary>
        public int InitialBundleNumber { get { return BundleInfo.Settings(BundleId).InitialBundleNumber; } }
        public bool CurrentlyValidating { get; set; }

        public List<DataBundleControlSet> ControlSets { get; private set; }

        /// <summary>
        /// Holds only the component-level entries of Validatables, as the same instances, ordered
        /// by VIFItemOrderComparer.
        /// </summary>
        public SortedList<ValidatableId, ValidatableItem> Items { get; private set; }  // component level Validatables copy
        public SortedList<ValidatableId, ValidatableItem> Validatables { get; private set; }
        /// <summary>
        /// Same entries as Validatables but in ValidatableId's default order, since no comparer is
        /// passed. TextOutput walks this list.
        /// </summary>
        public SortedList<ValidatableId, ValidatableItem> OutputSortedItems { get; private set; }
        public List<DependencyGroup> DependencyGroups { get; private set; }

        public bool ComponentLevel { get; }
        public bool FullyConstructed { get; protected set; } = true;

        /// <summary>
        /// The VIF a component was made for or added to. A nested bundle answers through its
        /// parent; a bundle joined to no VIF answers the editor's.
        /// </summary>
        public VIF OwnerVif { get; set; }

        public VIF VIF { get { return Parent != null ? Parent.VIF : OwnerVif ?? App.VIF; } }

        public override string ToString()
        {
            return string.Format("{0}, Number: {1}, Validatables.Count = {2}", BundleId, BundleNumber, Validatables.Count);
        }

        /// <summary>
        /// Maps each collection found in Validatables by its BundleId and skips other items. A
        /// later collection with the same BundleId replaces an earlier one, and the result is empty
        /// when there are none.
        /// </summary>
        public SortedList<BundleId, DataBundleCollection> GetCollections()
        {
            SortedList<BundleId, DataBundleCollection> schemaCollectionList = new SortedList<BundleId, DataBundleCollection>();
            if (Validatables != null)
            {
                foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
                {
                    DataBundleCollection collection = kvp.Value as DataBundleCollection;
                    if (collection != null)
                    {
                        schemaCollectionList[collection.Id.BundleId] = collection;
                    }
                }
            }
            return schemaCollectionList;
        }

        /// <summary>
        /// Adds or replaces the entry under the collection's own Id.
        /// </summary>
        public void SetDataBundleCollection(DataBundleCollection collection)
        {
            Validatables[collection.Id] = collection;
        }

        /// <summary>
        /// Throws VIFEditBadArgumentsException when the entry is absent or is not a collection.
        /// </summary>
        public DataBundleCollection Collection(BundleId type)
        {
            ValidatableId index = new ValidatableId(type);
            ValidatableItem item;
            if (!Validatables.TryGetValue(index, out item))
            {
                throw new VIFEditBadArgumentsException(index.ToString() + " collection is not a member of this DataBundle.");
            }

            DataBundleCollection collection = item as DataBundleCollection;
            if (collection == null)
            {
                throw new VIFEditBadArgumentsException(string.Format("{0} is not a recognized VIF Data Bundle Collection.", index));
            }

            return collection;
        }

        /// <summary>
        /// Returns the child bundle at index, creating the collection of that type on first use and
        /// filling every missing number from InitialBundleNumber upward. Example:
        /// InitialBundleNumber 1 with bundles 1 and 4 present; index 2 fills 2 and 3 and returns
        /// bundle 2. Index 0 is logged with a message box and returns null.
        /// </summary>
        public DataBundle GetChildDataBundle(BundleId type, int index)
        {
            BundleInfo bInfo = BundleInfo.Settings(type);
            if (index < bInfo.InitialBundleNumber)
            {
                App.Log(string.Format("Invalid {0} index {1}.  The index must be greater than or equal to {2}.",
                                        bInfo.LongName, index, bInfo.InitialBundleNumber),
                        string.Format("Invalid {0} Index", bInfo.ShortName), LogLevel.Normal, LogMsgBox.Show);
                return null;
            }

            ValidatableId valIndex = new ValidatableId(type);
            if (!Validatables.ContainsKey(valIndex))
            {
                // The new collection takes its allowed product types and parent type from the
                // BundleInfo settings, with this bundle as its container.
                Validatables[valIndex] = new DataBundleCollection(type, ComponentLevel, BundleInfo.Settings(type).AllowedTypes, BundleInfo.Settings(type).ParentType, this);
            }

            DataBundleCollection collection = (DataBundleCollection)Validatables[valIndex];
            collection.InsertGapBundles(index);
            return collection.Bundles.ContainsKey(index) ? collection.Bundles[index] : null;
        }


        /// <summary>
        /// Decides for each item whether to copy or share it. AllCopy copies every item,
        /// ComponentCopy copies only component-level items and shares the rest, and NoCopy shares
        /// all of them. A copied item that is not component level gets dataBundle as its container.
        /// Only component-level results go into items, so items is always a subset of validatables.
        /// </summary>
        static void InitValidatables(DataBundle dataBundle, Dictionary<ValidatableId, ValidatableItem> input, CopyLevel copyLevel,
                                     out Dictionary<ValidatableId, ValidatableItem> validatables, out Dictionary<ValidatableId, ValidatableItem> items)
        {
            validatables = new Dictionary<ValidatableId, ValidatableItem>();
            items = new Dictionary<ValidatableId, ValidatableItem>();

            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in input)
            {
                ValidatableId index = kvp.Key;
                ValidatableItem item = kvp.Value;

                bool copy = copyLevel == CopyLevel.AllCopy || (item.ComponentLevel && copyLevel == CopyLevel.ComponentCopy);
                ValidatableItem newItem = copy ? item.MakeCopy(dataBundle) : item;
                if (copy && !item.ComponentLevel)
                {
                    newItem.Container = dataBundle;
                }

                validatables[index] = newItem;

                if (newItem.ComponentLevel)
                {
                    items[index] = newItem;
                }
            }
        }

        /// <summary>
        /// Rebuilds the clone's lists so they no longer share the source's collections. Items are
        /// taken according to the copy level, both lists are sorted by VIFItemOrderComparer over
        /// their own entries, dependency groups are copied onto the new bundle, and
        /// OutputSortedItems is refilled from the new Validatables.
        /// </summary>
        protected void DoMakeCopy(DataBundle newDataBundle, CopyLevel copyLevel)
        {
            Dictionary<ValidatableId, ValidatableItem> validatables;
            Dictionary<ValidatableId, ValidatableItem> items;
            // Passes a copy of Validatables, so the source's list is only read.
            InitValidatables(newDataBundle, new Dictionary<ValidatableId, ValidatableItem>(Validatables),
                             copyLevel, out validatables, out items);

            newDataBundle.Validatables = new SortedList<ValidatableId, ValidatableItem>(validatables, new VIFItemOrderComparer(validatables));
            newDataBundle.Items = new SortedList<ValidatableId, ValidatableItem>(items, new VIFItemOrderComparer(items));
            newDataBundle.DependencyGroups = new List<DependencyGroup>();
            foreach (DependencyGroup dependencyGroup in DependencyGroups)
            {
                DependencyGroup newDependencyGroup = dependencyGroup.MakeCopy(newDataBundle);
                newDataBundle.DependencyGroups.Add(newDependencyGroup);
            }
            newDataBundle.OutputSortedItems = new SortedList<ValidatableId, ValidatableItem>();
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in newDataBundle.Validatables)
            {
                newDataBundle.OutputSortedItems.Add(kvp.Key, kvp.Value);
            }

            // Component-level Validatables must not be copied for container-level bundles, since they are addressable as
            // both container and component level Validatables and any code that modifies the component level Validatables
            // would be modifying the container level data bundle in a very non-intuitive fashion.

            newDataBundle.ControlSets = null;
        }

        /// <summary>
        /// MemberwiseClone carries over scalars such as BundleId, BundleNumber, Parent and
        /// OwnerVif, and also the event's subscriber list; DoMakeCopy then replaces the lists. The
        /// copy has no control sets. FullyConstructed is forced to true only when constructed is
        /// set; otherwise it keeps the source's value.
        /// </summary>
        public virtual DataBundle MakeCopy(CopyLevel copyLevel, bool constructed = false)
        {
            DataBundle newDataBundle = (DataBundle)MemberwiseClone();
            DoMakeCopy(newDataBundle, copyLevel);
            if (constructed)
            {
                newDataBundle.FullyConstructed = true;
            }
            return newDataBundle;
        }

        /// <summary>
        /// Fills a bundle from the populator registered for its BundleId. Ancestors are updated
        /// against Parent, the items are taken as they are (NoCopy), and each dependency group
        /// builder that returns a group adds it. Groups are appended to the existing list, so call
        /// this once per bundle.
        /// </summary>
        public void AddValidatableItems()
        {
            Dictionary<ValidatableId, ValidatableItem> newValidatables = BundleInfo.Settings(BundleId).Populator(this);
            VIFDefs.UpdateAncestors(new Dictionary<ValidatableId, ValidatableItem>(newValidatables), Parent);
            Dictionary<ValidatableId, ValidatableItem> validatables;
            Dictionary<ValidatableId, ValidatableItem> items;
            InitValidatables(this, newValidatables, CopyLevel.NoCopy, out validatables, out items);
            foreach (DependencyGroupBuilder dependGroupBuilder in VIFDefs.DependencyGroupBuilders)
            {
                DependencyGroup dependencyGroup = dependGroupBuilder.AddDependencyGroup(new Dictionary<ValidatableId, ValidatableItem>(validatables));
                if (dependencyGroup != null)
                {
                    DependencyGroups.Add(dependencyGroup);
                }
            }
            Validatables = new SortedList<ValidatableId, ValidatableItem>(validatables, new VIFItemOrderComparer(validatables));
            Items = new SortedList<ValidatableId, ValidatableItem>(items, new VIFItemOrderComparer(items));

            OutputSortedItems = new SortedList<ValidatableId, ValidatableItem>();
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in validatables)
            {
                OutputSortedItems.Add(kvp.Key, kvp.Value);
            }
            // Groups are refreshed last, once Validatables, Items and OutputSortedItems are all in
            // place.
            foreach (DependencyGroup dependencyGroup in DependencyGroups)
            {
                dependencyGroup.Refresh(this);
            }
        }

        /// <summary>
        /// Recreates the list when it is null, as it is after DetatchUI or on a copy.
        /// </summary>
        public void AddControlSet(DataBundleControlSet controlSet)
        {
            if (ControlSets == null)
            {
                ControlSets = new List<DataBundleControlSet>();
            }
            ControlSets.Add(controlSet);
        }

        /// <summary>
        /// Returns false and leaves field null when the id is absent or its entry is not a
        /// VIFField.
        /// </summary>
        public bool TryGetValue(VIFId vfid, out VIFField field)
        {
            field = null;
            ValidatableItem item;
            if (Validatables.TryGetValue(new ValidatableId(vfid), out item))
            {
                field = item as VIFField;
            }
            return field != null;
        }

        /// <summary>
        /// Returns false and leaves collection null when the entry is absent or is not a
        /// DataBundleCollection.
        /// </summary>
        public bool TryGetValue(BundleId type, out DataBundleCollection collection)
        {
            collection = null;
            ValidatableItem item;
            if (Validatables.TryGetValue(new ValidatableId(type), out item))
            {
                collection = item as DataBundleCollection;
            }
            return collection != null;
        }

        /// <summary>
        /// Unbinds every field by attaching a null control, clears collection tool tips, then drops
        /// the control sets. After that, GetControlSet in the child collections finds nothing.
        /// </summary>
        public void DetatchUI()
        {
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                VIFField field = kvp.Value as VIFField;
                if (field != null)
                {
                    AttachControl(field, null);
                }
            }
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                DataBundleCollection collection = kvp.Value as DataBundleCollection;
                if (collection != null)
                {
                    collection.ClearToolTip();
                }
            }
            ControlSets = null;
        }

        /// <summary>
        /// Binds each field to the shared control registered for its FieldId and each collection to
        /// the control for its BundleId. The control sets are copied from schema into a new list,
        /// so adding to this bundle's list leaves schema's list unchanged, though the set objects
        /// themselves are shared.
        /// </summary>
        public void AttachUI(DataBundle schema)
        {
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                VIFField field = kvp.Value as VIFField;
                if (field != null)
                {
                    AttachControl(field, VIFDefs.ComponentControls[field.Id.FieldId]);
                }
            }
            ControlSets = new List<DataBundleControlSet>(schema.ControlSets);
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                DataBundleCollection collection = kvp.Value as DataBundleCollection;
                if (collection != null)
                {
                    collection.ClearToolTip();
                    collection.AttachControl(VIFDefs.CollectionControls[collection.BundleId]);
                }
            }
        }

        private void AttachControl(VIFField field, ControlInterface control)
        {
            field.AttachControl(control);
        }

        public void StartupControl(VIFId id, ControlInterface control)
        {
            StartupControl(new ValidatableId(id), control);
        }

        public void StartupControl(BundleId id, ControlInterface control)
        {
            StartupControl(new ValidatableId(id), control);
        }

        /// <summary>
        /// Throws VIFEditBadArgumentsException when id is not in Validatables; the VIFId and
        /// BundleId overloads wrap their id and call this one.
        /// </summary>
        public void StartupControl(ValidatableId id, ControlInterface control)
        {
            if (!Validatables.Keys.Contains(id))
            {
                throw new VIFEditBadArgumentsException(id.ToString() + " field is not a member of this DataBundle.");
            }
            Validatables[id].StartupControl(control);
        }

        /// <summary>
        /// Throws VIFEditBadArgumentsException when the id is missing or belongs to a collection
        /// rather than a field.
        /// </summary>
        public VIFField Field(VIFId vfid)
        {
            ValidatableId index = new ValidatableId(vfid);
            ValidatableItem item;
            if (!Validatables.TryGetValue(index, out item))
            {
                throw new VIFEditBadArgumentsException(index.ToString() + " field is not a member of this DataBundle.");
            }

            VIFField field = item as VIFField;
            if (field == null)
            {
                throw new VIFEditBadArgumentsException(string.Format("{0} is not a VIF Field.", index));
            }

            return field;
        }

        /// <summary>
        /// Returns true as soon as any field is required or, recursively, any bundle in any
        /// collection is. The walk stops at the first hit, so with makeDiagnostic set only the
        /// items checked up to that point are asked for diagnostics.
        /// </summary>
        public bool IsRequired(bool makeDiagnostic)
        {
            foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in Validatables)
            {
                VIFField field = kvp.Value as VIFField;
                if (field != null)
                {
                    if (field.IsRequired(makeDiagnostic))
                    {
                        return true;
                    }
                }
                else
                {
                    DataBundleCollection collection = kvp.Value as DataBundleCollection;
                    if (collection != null)
                    {
                        foreach (DataBundle subBundle in collection.Bundles.Values)
                        {
                            if (subBundle.IsRequired(makeDiagnostic))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Delegates to VIFDefs.ValidatableItemsAreValid over all of Validatables.
        /// </summary>
        public bool IsValid(bool makeRequired = false)
        {
            return VIFDefs.ValidatableItemsAreValid(Validatables);
        }

    }

    /// <summary>
    /// Top-level bundle of one component: BundleId.Component, component level, number 0 and no
    /// parent, so its VIF comes from OwnerVif or else from the editor.
    /// </summary>
    public class ComponentBundle : DataBundle
    {
        public ComponentBundle() : base(BundleId.Component, true, 0, null) { }

        /// <summary>
        /// Describes the component by product type. With no VIF the type is -1, which matches no
        /// case and gives "Component - &lt;undefined&gt;". A port adds its Port_Label when that
        /// label is non-empty, for example "Component - Port A".
        /// </summary>
        public override string ToString()
        {
            long productType;
            if (VIF == null)
            {
                productType = -1;
            }
            else
            {
                productType = VIF.VIF_Product_Type;
            }
            string productString = string.Empty;
            switch (productType)
            {
                case (Value.PortProduct):
                    productString = "Port";
                    string portLabel = GetStringValue(VIFId.Port_Label);
                    if (!string.IsNullOrEmpty(portLabel))
                    {
                        productString += " " + portLabel;
                    }
                    break;
                case (Value.Cable):
                    productString = "Cable";
                    break;
                case (Value.Retimer):
                    productString = "ReTimer";
                    break;
            }
            if (string.IsNullOrEmpty(productString))
            {
                productString = "<undefined>";
            }
            return string.Format("Component - {0}", productString);
        }

        /// <summary>
        /// Replaces each non-component-level item whose id is set with the item under the same id
        /// in component, sharing that instance; where component has none, the local item is cleared
        /// instead. The loop runs over a snapshot because assigning through the SortedList indexer
        /// during enumeration would invalidate the enumerator. Nothing happens if either bundle or
        /// its Validatables is null.
        /// </summary>
        public void UpdateProductItems(ComponentBundle component)
        {
            if (component != null && component.Validatables != null && Validatables != null)
            {
                foreach (KeyValuePair<ValidatableId, ValidatableItem> kvp in new SortedList<ValidatableId, ValidatableItem>(Validatables))
                {
                    ValidatableId id = kvp.Key;
                    if (!id.Unset() && !kvp.Value.ComponentLevel)
                    {
                        ValidatableItem componentItem = null;
                        component.Validatables.TryGetValue(id, out componentItem);
                        if (Validatables.ContainsKey(id))
                        {
                            if (componentItem != null)
                            {
                                Validatables[id] = componentItem;
                            }
                            else
                            {
                                Validatables[id]?.Clear();
                            }
                        }
                        else
                        {
                            Validatables[id] = componentItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same cloning as DataBundle.MakeCopy, but keeps the ComponentBundle type for the copy.
        /// </summary>
        public override DataBundle MakeCopy(CopyLevel copyLevel, bool constructed = false)
        {
            ComponentBundle newDataBundle = (ComponentBundle)MemberwiseClone();
            DoMakeCopy(newDataBundle, copyLevel);
            return newDataBundle;
        }

        /// <summary>
        /// Reads a string field from Items, which holds only component-level entries. Throws
        /// VIFEditNoFieldException when the id is absent or is not a VIFFieldString.
        /// </summary>
        private string GetStringValue(VIFId id)
        {
            ValidatableItem item;
            if (Items.TryGetValue(new ValidatableId(id), out item))
            {
                if (!(item is VIFFieldString))
                {
                    throw new VIFEditNoFieldException(string.Format("ComponentBundle field {0} is not a string field.", id));
                }
                return (item as VIFFieldString).StringValue;
            }
            throw new VIFEditNoFieldException(string.Format("ComponentDataObect does not contain {0} field.", id));
        }

        /// <summary>
        /// Throws as GetStringValue does when the label field is missing.
        /// </summary>
        public string PortLabel { get { return GetStringValue(VIFId.Port_Label); } }

    }

    /// <summary>
    /// Numbered child bundles of one BundleId, stored as a validatable item of their container
    /// bundle and keyed by bundle number.
    /// </summary>
    public class DataBundleCollection : ValidatableItem
    {
        #region dataBundleCollection

        private bool m_HasBeenValidated = false;

        /// <summary>
        /// Bundles starts empty. The required, validity, update and load behaviour is supplied
        /// later by Initialize.
        /// </summary>
        public DataBundleCollection(BundleId type, bool componentLevel, long[] allowedProductTypes, BundleId bundleType, DataBundle container)
                                    : base(type, componentLevel, allowedProductTypes, bundleType, container)
        {
            BundleId = type;
            Bundles = new SortedList<int, DataBundle>();
            Ancestors = new List<ValidatableId>();
        }

        public override string ToString()
        {
            return string.Format("{0}, Count = {1}", Id, Bundles.Count);
        }

        public BundleId BundleId { get; }
        public SortedList<int, DataBundle> Bundles { get; set; }
        public int InitialBundleNumber { get { return BundleInfo.Settings(BundleId).InitialBundleNumber; } }

        public override bool IsEmpty() { return Bundles.Count == 0; }

        /// <summary>
        /// Sets the flag on every item of every child bundle. A nested collection's own overridden
        /// setter then carries it further down.
        /// </summary>
        private void SetHasBeenValidatedChildren(bool hbv)
        {
            foreach (KeyValuePair<int, DataBundle> kvp in Bundles)
            {
                foreach (KeyValuePair<ValidatableId, ValidatableItem> item in kvp.Value.Validatables)
                {
                    item.Value.HasBeenValidated = hbv;
                }
            }
        }

        /// <summary>
        /// Creates and populates a bundle for each missing number from InitialBundleNumber up to
        /// the larger of maxIndex and the highest existing number, so the keys end up consecutive.
        /// A maxIndex below InitialBundleNumber does nothing.
        /// </summary>
        public void InsertGapBundles(int maxIndex)
        {
            if (maxIndex < InitialBundleNumber)
            {
                return;
            }
            if (Bundles.Count > 0)
            {
                if(maxIndex < Bundles.Keys.Max())
                {
                    maxIndex = Bundles.Keys.Max();
                }
            }
            for (int i = InitialBundleNumber; i <= maxIndex; i++)
            {
                if (!Bundles.ContainsKey(i))
                {
                    // New bundles take the collection's Container as parent and are populated at
                    // once.
                    Bundles[i] = new DataBundle(BundleId, ComponentLevel, i, Container);
                    Bundles[i].AddValidatableItems();
                }
            }
        }

        #region ITraverser Members

        /// <summary>
        /// Setting the flag pushes it to the children first, so the collection and its bundles'
        /// items end up with the same value.
        /// </summary>
        public override bool HasBeenValidated
        {
            get { return m_HasBeenValidated; }
            set
            {
                SetHasBeenValidatedChildren(value);
                m_HasBeenValidated = value;
            }
        }

        private Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsRequiredFunc { get; set; }
        private Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsValidFunc { get; set; }
        /// <summary>
        /// Null when the container has no control set for this BundleId.
        /// </summary>
        public System.Windows.Controls.ToolTip ToolTip { get { return GetControlSet()?.ToolTip; } }

        private Action<ValidatableItem> OnLoadFunc { get; set; }

        /// <summary>
        /// The builder must be a CollectionBuilder; the cast throws InvalidCastException for any
        /// other type. UpdateFunc set here is what CallUpdateFunc in Update runs.
        /// </summary>
        public override void Initialize(IDescendentBuilder builder)
        {
            CollectionBuilder collectionBuilder = (CollectionBuilder)builder;
            Ancestors = collectionBuilder.Ancestors;
            IsRequiredFunc = collectionBuilder.IsRequired;
            UpdateFunc = collectionBuilder.Update;
            IsValidFunc = collectionBuilder.IsValid;
            OnLoadFunc = collectionBuilder.OnLoad;
        }

        /// <summary>
        /// Does nothing when no load action was supplied.
        /// </summary>
        public void OnLoad()
        {
            OnLoadFunc?.Invoke(this);
        }

        /// <summary>
        /// Returns an empty string when the collection is not required. Otherwise each bundle
        /// starts with a newline and adds the text of its non-empty items, in OutputSortedItems
        /// order, at one deeper indent. A final newline closes the block, so two bundles give
        /// newline, items, newline, items, newline.
        /// </summary>
        public override string TextOutput(int indentCount)
        {
            if (!IsRequired(false))
            {
                return "";
            }
            string textOut = "";
            foreach (KeyValuePair<int, DataBundle> bundle in Bundles)
            {
                textOut += "\n";
                foreach (KeyValuePair<ValidatableId, ValidatableItem> item in bundle.Value.OutputSortedItems)
                {
                    if (!item.Value.IsEmpty())
                    {
                        textOut += item.Value.TextOutput(indentCount + 1);
                    }
                }
            }
            textOut += "\n";
            return textOut;
        }
        
        /// <summary>
        /// With a bound control set, clearing is left to that control set and Bundles is kept;
        /// without one, all child bundles are dropped.
        /// </summary>
        public override void Clear()
        {
            if (GetControlSet() != null)
            { 
                GetControlSet().Clear();
            }
            else
            {
                Bundles.Clear();
            }
        }

        public override void StartupControl(ControlInterface control)
        {
            InitializeControls(control);
        }

        /// <summary>
        /// CheckingRequiredStatus is set for the call and restored in finally, so nested checks and
        /// exceptions leave the outer value intact. The collection passes itself as caller only
        /// when diagnostics are wanted.
        /// </summary>
        public override bool IsRequired(bool makeDiagnostic = false)
        {
            bool priorStatus = CheckingRequiredStatus;
            try
            {
                CheckingRequiredStatus = makeDiagnostic;
                return IsRequiredFunc(this, makeDiagnostic ? this : null, Container);
            }
            finally
            {
                CheckingRequiredStatus = priorStatus;
            }
        }

        /// <summary>
        /// Messages are cleared only when no validation check is already running on this item, so
        /// an outer check keeps what inner checks add. Both the default child check and the
        /// optional IsValidFunc run, and either one can make the result false.
        /// </summary>
        public override bool IsValid(bool makeDiagnostic = true)
        {
            bool priorStatus = CheckingValidationStatus;
            try
            {
                if (!priorStatus)
                {
                    IsValidDiagnosticMessages.Clear();
                }
                CheckingValidationStatus = makeDiagnostic;
                ValidatableItem caller = makeDiagnostic ? this : null;
                bool bIsValid = DefaultIsValid(this, caller);
                if (IsValidFunc != null && !IsValidFunc(this, caller, Container))
                {
                    bIsValid = false;
                }
                return bIsValid;
            }
            finally { CheckingValidationStatus = priorStatus; }
        }

        /// <summary>
        /// Validates every child bundle, counts the failures and, when there is a caller, records a
        /// message. Example: two of three bundles invalid gives "2 &lt;IdString&gt;s are invalid.",
        /// and one invalid gives "1 &lt;IdString&gt; is invalid."
        /// </summary>
        public bool DefaultIsValid(ValidatableItem item, ValidatableItem caller)
        {
            bool isValid = true;
            int invalidCount = 0;
            foreach (KeyValuePair<int, DataBundle> bundle in Bundles)
            {
                if (!bundle.Value.IsValid(caller == null ? false : true))
                {
                    isValid = false;
                    invalidCount++;
                }
            }
            if (caller != null)
            {
                caller.AddDiagnosticMessage("{0} {1}{2} invalid.", isValid, false, false,
                                            invalidCount, item.IdString(), invalidCount == 1 ? " is" : "s are");
            }
            return isValid;
        }

        /// <summary>
        /// Finds the first control set in the container whose BundleId matches. Returns null when
        /// there is no container or its ControlSets is null, as after DetatchUI or on a copy.
        /// </summary>
        private DataBundleControlSet GetControlSet()
        {
            DataBundleControlSet targetControlSet = null;
            List<DataBundleControlSet> controlSets = Container?.ControlSets;
            if ( controlSets != null)
            {
                foreach (DataBundleControlSet controlSet in controlSets)
                {
                    if (controlSet.BundleId == BundleId)
                    {
                        targetControlSet = controlSet;
                        break;
                    }
                }
            }
            return targetControlSet;
        }

        /// <summary>
        /// Without a bound control set, nothing is drawn.
        /// </summary>
        public override void UpdateDisplay(bool isreq, bool isvalid)
        {
            DataBundleControlSet controlSet = GetControlSet();
            if (controlSet == null)
            {
                return;
            }
            controlSet.UpdateControls(isreq, isvalid);
            controlSet.UpdateDisplay();
        }
        
        /// <summary>
        /// A required collection runs its update function and revalidates each child bundle; a
        /// collection that is no longer required is cleared. The display is refreshed either way,
        /// and the collection is marked as updated.
        /// </summary>
        public override void Update(bool isRequired)
        {
            if (isRequired)
            {
                CallUpdateFunc();
                foreach (KeyValuePair<int, DataBundle> bundle in Bundles)
                {
                    VIFDefs.ValidateDataBundle(bundle.Value);
                }
            }
            else
            {
                Clear();
            }
            UpdateDisplay();
            HasBeenUpdated = true;
        }

        /// <summary>
        /// Deep copy: each child bundle is copied at ComponentCopy for a component-level
        /// collection, or at AllCopy otherwise, and reparented to the new container. The ancestors
        /// list is copied and both flags are reset; resetting HasBeenValidated also resets the
        /// copied children's items.
        /// </summary>
        public override ValidatableItem MakeCopy(DataBundle container)
        {
            DataBundleCollection newCollection = (DataBundleCollection)MemberwiseClone();
            newCollection.Container = container;
            newCollection.Ancestors = new List<ValidatableId>(Ancestors);
            newCollection.Bundles = new SortedList<int, DataBundle>();
            foreach (KeyValuePair<int, DataBundle> kvp in Bundles)
            {
                newCollection.Bundles[kvp.Key] = Bundles[kvp.Key].MakeCopy(ComponentLevel ? CopyLevel.ComponentCopy : CopyLevel.AllCopy);
                newCollection.Bundles[kvp.Key].Parent = newCollection.Container;
            }
            newCollection.HasBeenUpdated = false;
            newCollection.HasBeenValidated = false;
            return newCollection;
        }

        #region XML Operations

        /// <summary>
        /// Creates an element named by the collection's Id in the VIF namespace, owned by the
        /// parent's document.
        /// </summary>
        private XmlElement MakeXmlElement(XmlElement parent)
        {
            return parent.OwnerDocument.CreateElement(Id.ToString(), VIFXmlIo.VifUri);
        }

        /// <summary>
        /// Writes nothing for an empty collection. Otherwise one element holds a child element per
        /// bundle, named from DataBundleNames, and each child lists its required items in
        /// DataBundleSchemaOrders order. Every id in that order must be present in the bundle,
        /// since the SortedList indexer throws on a missing key.
        /// </summary>
        public override void AppendToXml(XmlElement parent)
        {
            if (IsEmpty() || Bundles.Count == 0)
            {
                return;
            }
            App.Log(string.Format("Adding data object {0}...", BundleId), LogLevel.DebugHigh, LogMsgBox.NoShow);
            XmlElement elt = MakeXmlElement(parent);
            parent.AppendChild(elt);
            foreach (KeyValuePair<int, DataBundle> kvp in Bundles)
            {
                XmlElement subElt = elt.OwnerDocument.CreateElement(VIFXmlIo.DataBundleNames[Id.BundleId], VIFXmlIo.VifUri);
                XmlElement appendedElt = (XmlElement)elt.AppendChild(subElt);
                foreach (ValidatableId id in VIFXmlIo.DataBundleSchemaOrders[kvp.Value.BundleId])
                {
                    ValidatableItem item = kvp.Value.Validatables[id];
                    if (item.IsRequired(false))
                    {
                        item.AppendToXml(appendedElt);
                    }
                }
            }
            App.Log(string.Format("Finished adding data object {0}.", BundleId), LogLevel.DebugHigh, LogMsgBox.NoShow);
        }

        /// <summary>
        /// Child elements are numbered consecutively from the initial bundle number in document
        /// order. Bundles.Add throws if an index already exists, so parsing into a non-empty
        /// collection can fail. Comments and other non-element child nodes are passed over.
        /// </summary>
        public override bool ParseXml(XmlElement elt, XmlNamespaceManager nsmgr)
        {
            if (elt == null) 
                return false;
            
            BundleInfo bInfo = BundleInfo.Settings(BundleId);
            List<XmlElement> bundleElts = elt.ChildNodes.OfType<XmlElement>().ToList();
            for (int count = 0; count < bundleElts.Count; count++) 
            {
                
                // Example: with InitialBundleNumber 1, three child elements become bundles 1, 2
                // and 3.
                int index = count + bInfo.InitialBundleNumber;
                DataBundle bundle = new DataBundle(BundleId, ComponentLevel, index, Container);
                // Each bundle is populated with its items before parsing, so every id in the
                // schema order has an item to parse into. An item with no matching element is
                // passed null.
                bundle.AddValidatableItems();
                XmlElement bundleElt = bundleElts[count];
                foreach (ValidatableId id in VIFXmlIo.DataBundleSchemaOrders[BundleId])
                {
                    // Looks only at the bundle element's own children named prefix:id, with the
                    // prefix resolved through nsmgr, and takes the first match.
                    XmlElement itemElt = (XmlElement)bundleElt.SelectSingleNode(string.Format("{0}:{1}", VIFXmlIo.TagPrefix, id.ToString()), nsmgr);
                    bundle.Validatables[id].ParseXml(itemElt, nsmgr);
                }
                Bundles.Add(index, bundle);
            }

            return true;
        }
        #endregion // XML Operations

        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);
        }

        /// <summary>
        /// A collection contributes no default diagnostics.
        /// </summary>
        public override System.Collections.Generic.List<Diagnostic> AppendDefaultDiagnostic()
        {
            return new List<Diagnostic>();
        }

        #endregion

        #endregion // dataBundleCollection
    }

    #endregion // DataBundle
}
