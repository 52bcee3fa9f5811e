/*
 * Holds one VIF data object: its validatable items, a field index sorted by ancestor depth, its
 * child DataObjectCollections by type, and its dependency groups, much like DataBundle but over
 * IValidatable. AddValidatableItems fills an object from the populator for its DataObjectType,
 * GetChildDataObject creates child objects on demand, and MakeCopy clones an object with every
 * item copied. Changes to ItemChanged notify VifViewModel through ValueChangedEvent and are
 * numbered by a counter shared among DataObjects. Fields stays null until AddValidatableItems or
 * MakeCopy sets it, and the field lookups and UI binding need it.
 */
namespace XmlVifEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    public class DataObject : ObservableObject
    {
        /// <summary>
        /// The VIF comes from the argument, else from the parent, else stays null.
        /// </summary>
        public DataObject(DataObjectType dataObjectType, int objectNumber, DataObject parent, VIF vif = null)
        {
            ValueChangedEvent += VifViewModel.OnValueChangedEvent;

            DataObjectType = dataObjectType;
            DataObjectNumber = objectNumber;
            Parent = parent;
            VIF = vif ?? Parent?.VIF;

            Collections = new SortedList<DataObjectType, DataObjectCollection>();
            ControlSets = new List<DataObjectControlSet>();
            Validatables = new SortedList<ValidatableId, IValidatable>();
            DependencyGroups = new List<DependencyGroup>();
        }

        /// <summary>
        /// Set only by AddValidatableItems and DoMakeCopy. Keys, Values, TryGetValue, Field,
        /// AttachUI, DetatchUI and IsRequired all dereference it, so it must be set before any of
        /// them is called.
        /// </summary>
        public SortedList<VIFId, VIFField> Fields { get; private set; }

        public IList<VIFId> Keys
        {
            get { return Fields.Keys; }
        }

        public IList<VIFField> Values
        {
            get { return Fields.Values; }
        }

        public int DataObjectNumber { get; set; }

        public DataObject Parent { get; set; }

        public SortedList<DataObjectType, DataObjectCollection> Collections { get; private set; }

        public DataObjectType DataObjectType { get; private set; }

        public bool CurrentlyValidating { get; set; }

        /// <summary>
        /// Raises PropertyChanged and then ValueChangedEvent, which the constructor wires to
        /// VifViewModel.
        /// </summary>
        public int ItemChanged
        {
            get { return m_ItemChangedCounter; }
            set
            {
                m_ItemChangedCounter = value;
                RaisePropertyChangedEvent( "ItemChanged" );
                OnValueChangedEvent( new EventArgs() );
            }
        }


        /// <summary>
        /// Shared by all DataObjects and separate from DataBundle's counter.
        /// </summary>
        private static int m_GlobalItemChangedCounter;
        private int m_ItemChangedCounter;

        public List<DataObjectControlSet> ControlSets { get; private set; }

        public SortedList<ValidatableId, IValidatable> Validatables { get; set; }

        public SortedList<ValidatableId, IValidatable> OutputSortedValidatables { get; private set; }

        public List<DependencyGroup> DependencyGroups { get; private set; }

        public VIF VIF { get; set; }

        public event EventHandler ValueChangedEvent;

        protected void OnValueChangedEvent( EventArgs e )
        {
            if ( ValueChangedEvent != null )
            {
                ValueChangedEvent( this, e );
            }
        }

        public void TriggerUpdate()
        {
            OnValueChangedEvent( new EventArgs() );
        }

        /// <summary>
        /// Example: with the shared counter at 7, a call makes it 8 and sets ItemChanged to 8.
        /// </summary>
        public void OnValueChangedEvent(object sender, EventArgs e)
        {
            m_GlobalItemChangedCounter++;
            ItemChanged = m_GlobalItemChangedCounter;
        }

        /// <summary>
        /// Creates the collection for type on first use, with allowed types from
        /// VIFDefs.CollectionAllowedTypes, and creates and populates an object at index if none
        /// exists there. Unlike GetChildDataBundle, there is no lower-bound check and no gap
        /// filling: only the requested index is created.
        /// </summary>
        public DataObject GetChildDataObject(DataObjectType type, int index)
        {
            if (!Collections.ContainsKey(type))
            {
                Collections[type] = new DataObjectCollection(type, VIFDefs.CollectionAllowedTypes[type], this);
            }

            if (!Collections[type].DataObjects.ContainsKey(index))
            {
                Collections[type].DataObjects[index] = new DataObject(type, index, this);
                Collections[type].DataObjects[index].AddValidatableItems();
            }

            return Collections[type].DataObjects[index];
        }

        /// <summary>
        /// The dictionary first takes the source's keys and is then overwritten entry by entry, so
        /// every validatable in the copy is a fresh MakeCopy bound to the new object.
        /// </summary>
        protected void DoMakeCopy( DataObject newDataObject )
        {
            var abridgedValidatableDictionary = new Dictionary<ValidatableId, IValidatable>( Validatables );
            foreach (var kvp in Validatables)
            {
                abridgedValidatableDictionary[kvp.Key] = kvp.Value.MakeCopy( newDataObject );
            }

            newDataObject.Validatables = new SortedList<ValidatableId, IValidatable>( abridgedValidatableDictionary, new VIFItemOrderComparer( abridgedValidatableDictionary ) );

            newDataObject.OutputSortedValidatables = new SortedList<ValidatableId, IValidatable>();
            foreach ( var validatableKvp in newDataObject.Validatables )
            {
                newDataObject.OutputSortedValidatables.Add( validatableKvp.Key, validatableKvp.Value );
            }

            newDataObject.DependencyGroups = new List<DependencyGroup>();
            foreach ( var depGrp in DependencyGroups )
            {
                var newDepGrp = depGrp.MakeCopy( newDataObject );
                newDataObject.DependencyGroups.Add( newDepGrp );
            }

            // Fields and Collections are rebuilt from the copied validatables, so they refer to
            // the copies and not the source's instances. Fields keep the source's field order.
            var fieldDictionary = new Dictionary<VIFId, VIFField>();
            foreach ( var kvp in newDataObject.Validatables )
            {
                if ( kvp.Value is VIFField )
                {
                    fieldDictionary[kvp.Key.FieldId] = (VIFField)kvp.Value;
                }
            }
            newDataObject.Fields = new SortedList<VIFId, VIFField>( fieldDictionary, new VIFFieldOrderComparer( fieldDictionary ) );

            newDataObject.Collections = new SortedList<DataObjectType, DataObjectCollection>();
            foreach ( var kvp in newDataObject.Validatables )
            {
                if ( kvp.Value is DataObjectCollection )
                {
                    newDataObject.Collections[kvp.Key.DataObjectType] = (DataObjectCollection)kvp.Value;
                }
            }

            newDataObject.ControlSets = null;
        }

        /// <summary>
        /// MemberwiseClone keeps the scalars and Parent, and DoMakeCopy replaces the lists. The VIF
        /// is the argument, else the parent's, else null.
        /// </summary>
        public virtual DataObject MakeCopy( VIF vif )
        {
            var newDataObject = (DataObject)MemberwiseClone();
            DoMakeCopy( newDataObject );
            newDataObject.VIF = vif ?? Parent?.VIF;
            return newDataObject;
        }

        /// <summary>
        /// Orders field ids by their field's Ancestors count, fewest first, then by VIFId's own
        /// order. For example, a field with no ancestors sorts before one with two.
        /// </summary>
        private class VIFFieldOrderComparer : Comparer<VIFId>
        {
            public VIFFieldOrderComparer(Dictionary<VIFId, VIFField> fields)
            {
                Fields = fields;
            }

            public override int Compare(VIFId x, VIFId y)
            {
                VIFField vx;
                if (!Fields.TryGetValue(x, out vx)) return -1;
                VIFField vy;
                if (!Fields.TryGetValue(y, out vy)) return -1;
                if (vx.Ancestors.Count != vy.Ancestors.Count) return vx.Ancestors.Count.CompareTo(vy.Ancestors.Count);
                return x.CompareTo(y);
            }

            private readonly Dictionary<VIFId, VIFField> Fields;
        }

        /// <summary>
        /// Fills the object from the VIFDefs populator for its type. Fields are indexed by FieldId,
        /// collections are added by DataObjectType into the existing Collections, and each
        /// dependency group builder may add a group. Groups are appended to the existing list, so
        /// call this once per object.
        /// </summary>
        public void AddValidatableItems()
        {
            var initializedValidatableItems = VIFDefs.DataObjectPopulators[DataObjectType].Invoke(this);

            // Separate out the fields into a separate dictionary.
            var fieldDictionary = new Dictionary<VIFId, VIFField>();
            foreach ( var vi in initializedValidatableItems )
            {
                if ( vi.Value is VIFField )
                {
                    fieldDictionary[vi.Key.FieldId] = (VIFField)vi.Value;
                }
            }

            foreach ( var vi in initializedValidatableItems )
            {
                if ( vi.Value is DataObjectCollection )
                {
                    Collections[vi.Key.DataObjectType] = (DataObjectCollection)vi.Value;
                }
            }
            foreach ( var depGrpBldr in VIFDefs.DependencyGroupBuilders )
            {
                var depGrp = depGrpBldr.AddDependencyGroup( initializedValidatableItems );
                if ( depGrp != null )
                {
                    DependencyGroups.Add( depGrp );
                }
            }

            // Ancestors are updated before the sorted lists are built, because
            // VIFFieldOrderComparer reads Ancestors.Count when ordering Fields.
            VIFDefs.UpdateAncestors(new Dictionary<ValidatableId, IValidatable>(initializedValidatableItems), Parent);

            Fields = new SortedList<VIFId, VIFField>( fieldDictionary, new VIFFieldOrderComparer( fieldDictionary ) );

            Validatables = new SortedList<ValidatableId, IValidatable>( initializedValidatableItems, new VIFItemOrderComparer( initializedValidatableItems ) );

            // No comparer is passed, so this list uses ValidatableId's default order rather than
            // VIFItemOrderComparer.
            OutputSortedValidatables = new SortedList<ValidatableId, IValidatable>();
            foreach ( var validatableKvp in initializedValidatableItems ) // OutputSortedValidatables has all the elements of Validatables, with no field dictionary indirection.
            {
                OutputSortedValidatables.Add( validatableKvp.Key, validatableKvp.Value );
            }

            // Groups are refreshed last, after every list is in place.
            foreach ( var depGrp in DependencyGroups )
            {
                depGrp.Refresh( this );
            }
        }

        public void AddControlSet(DataObjectControlSet controlSet)
        {
            if (ControlSets == null)
            {
                ControlSets = new List<DataObjectControlSet>();
            }

            ControlSets.Add(controlSet);
        }

        public bool TryGetValue(VIFId id, out VIFField field)
        {
            return Fields.TryGetValue(id, out field);
        }

        /// <summary>
        /// Unbinds every field, clears collection tool tips, then drops the control sets.
        /// </summary>
        public void DetatchUI()
        {
            foreach (VIFField field in Fields.Values)
            {
                AttachControl(field.Id.FieldId, null);
            }

            foreach (DataObjectCollection collection in Collections.Values)
            {
                collection.ClearToolTip();
            }

            ControlSets = null;
        }

        /// <summary>
        /// Binds fields and collections to the shared controls for their ids. The control set list
        /// is copied from schema into a new list that shares the set objects.
        /// </summary>
        public void AttachUI(DataObject schema)
        {
            foreach (VIFField field in Values)
            {
                AttachControl(field.Id.FieldId, VIFDefs.ComponentControls[field.Id.FieldId]);
            }

            ControlSets = new List<DataObjectControlSet>(schema.ControlSets);
            foreach (DataObjectCollection c in Collections.Values)
            {
                c.ClearToolTip();
                c.AttachControl(VIFDefs.CollectionControls[c.Type]);
            }
        }

        /// <summary>
        /// Throws VIFEditBadArgumentsException for an id not in Fields.
        /// </summary>
        private void AttachControl(VIFId id, ControlInterface control)
        {
            if (!Fields.Keys.Contains(id))
            {
                throw new VIFEditBadArgumentsException(id + " field is not a member of this DataObject.");
            }

            Fields[id].AttachControl(control);
        }

        public void StartupControl(VIFId id, ControlInterface control)
        {
            StartupControl(new ValidatableId(id), control);
        }

        public void StartupControl(DataObjectType id, ControlInterface control)
        {
            StartupControl(new ValidatableId(id), control);
        }

        /// <summary>
        /// Throws VIFEditBadArgumentsException for an id not in Validatables; the VIFId and
        /// DataObjectType overloads call this one.
        /// </summary>
        public void StartupControl(ValidatableId id, ControlInterface control)
        {
            if (!Validatables.Keys.Contains(id))
            {
                throw new VIFEditBadArgumentsException(id + " field is not a member of this DataObject.");
            }

            Validatables[id].StartupControl(control);
        }

        public VIFField Field(VIFId id)
        {
            if (!Fields.Keys.Contains(id))
            {
                throw new VIFEditBadArgumentsException(id + " field is not a member of this DataObject.");
            }

            return Fields[id];
        }

        /// <summary>
        /// Checks fields first, then every child object recursively, and stops at the first
        /// required one.
        /// </summary>
        public bool IsRequired(bool makeDiagnostic)
        {
            foreach (VIFField f in Fields.Values)
            {
                if (f.IsRequired(makeDiagnostic))
                    return true;
            }

            foreach (DataObjectCollection dataObjectCollection in Collections.Values)
            {
                foreach (DataObject dataObject in dataObjectCollection.DataObjects.Values)
                {
                    if (dataObject.IsRequired(makeDiagnostic))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Validates a Dictionary copy of Validatables through VIFDefs.ValidatableItemsAreValid.
        /// </summary>
        public bool IsValid(bool makeRequired)
        {
            return VIFDefs.ValidatableItemsAreValid(new Dictionary<ValidatableId, IValidatable>(Validatables));
        }
    }
}
