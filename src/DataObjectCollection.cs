/*
 * Holds the data objects of a single DataObjectType, keyed by a 1-based index, inside a container
 * DataObject. Initialize takes its ancestors and its required, update and validity delegates from
 * a CollectionBuilder, so it has to run before IsRequired or IsValid is called. On-screen work
 * goes through the first control set on the container whose type matches, and clearing or display
 * updates fall back to doing nothing on screen when no such set exists. ParseXml builds one data
 * object per child element, and AppendToXml writes the required fields of each object in schema
 * order.
 */
namespace XmlVifEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;

    public class DataObjectCollection : ValidatableItem
    {
        public DataObjectType Type { get; private set; }

        public SortedList<int, DataObject> DataObjects { get; set; }

        public override bool IsEmpty()
        {
            return DataObjects.Count == 0;
        }

        private bool m_HasBeenValidated;

        public override bool HasBeenValidated
        {
            get {return m_HasBeenValidated;}
            // The new flag is pushed to every validatable of every child data object before this
            // collection stores its own flag.
            set {SetHasBeenValidatedChildren(value); m_HasBeenValidated = value;}
        }

        public DataObjectCollection(DataObjectType type, Int64[] allowedProductTypes, DataObject container)
            : base(type, allowedProductTypes, container)
        {
            Type = type;
            DataObjects = new SortedList<int, DataObject>();
            Ancestors = new List<ValidatableId>();
        }

        public override void Initialize(IDescendentBuilder builder)
        {
            // A builder that is not a CollectionBuilder makes this cast throw.
            var cb = (CollectionBuilder)builder;
            Ancestors = cb.Ancestors;
            IsRequiredFunc = cb.IsRequired;
            UpdateFunc = cb.Update;
            IsValidFunc = cb.IsValid;
        }

        private void SetHasBeenValidatedChildren(bool hbv)
        {
            foreach (var dobj in DataObjects)
            {
                foreach (var v in dobj.Value.Validatables)
                {
                    v.Value.HasBeenValidated = hbv;
                }
            }
        }

        public override string TextOutput(int indentCount)
        {
            // A collection that is not required contributes an empty string, not even a newline.
            if ( !IsRequired() )
                return "";

            var textOut = "";
            foreach ( var dataObjectKvp in DataObjects )
            {
                // Each object starts on a new line and its fields are indented one level deeper,
                // so two objects give "\n" + fields + "\n" + fields + "\n".
                textOut += "\n";
                foreach ( var validatableItemKvp in dataObjectKvp.Value.OutputSortedValidatables )
                {
                    textOut += validatableItemKvp.Value.TextOutput( indentCount + 1 );
                }
            }
            textOut += "\n";

            return textOut;
        }

        public override void Clear()
        {
            // When the container has a control set for this type, clearing is delegated to it
            // instead of emptying DataObjects directly.
            if (GetControlSet() != null)
            {
                GetControlSet().Clear();
            }
            else
            {
                DataObjects.Clear();
            }
        }

        public override void StartupControl(ControlInterface control)
        {
            InitializeControls(control);
        }

        public override bool IsRequired(bool makeDiagnostic = false)
        {
            // The previous flag is restored in finally, so nested calls and exceptions leave the
            // outer status unchanged.
            var oldCRS = CheckingRequiredStatus;
            try
            {
                CheckingRequiredStatus = makeDiagnostic;
                return IsRequiredFunc(this, makeDiagnostic ? this : null);
            }
            finally
            {
                CheckingRequiredStatus = oldCRS;
            }
        }

        public override bool IsValid(bool makeDiagnostic = true)
        {
            var oldValidationIndicator = CheckingValidationStatus;
            try
            {
                // Only the outermost validation clears old messages, so a nested IsValid call adds
                // to the diagnostics already gathered.
                if (!oldValidationIndicator) IsValidDiagnosticMessages.Clear();

                CheckingValidationStatus = makeDiagnostic;
                var caller = makeDiagnostic ? this : null;
                // The default check always runs, and the optional IsValidFunc can only turn a true
                // result into false, never the reverse.
                bool result = DefaultIsValid(this, caller);
                if (IsValidFunc != null && !IsValidFunc(this, caller)) result = false;
                return result;
            }
            finally
            {
                CheckingValidationStatus = oldValidationIndicator;
            }
        }

        public bool DefaultIsValid(IValidatable item, IValidatable caller)
        {
            var isValid = true;
            var invalidCount = 0;
            foreach ( var dataObj in DataObjects )
            {
                // Children produce diagnostics only when this check was itself called with a
                // caller to report to.
                if ( !dataObj.Value.IsValid( caller!=null ) )
                {
                    isValid = false;
                    invalidCount++;
                }
            }

            // With two invalid objects in a collection with id string X, the message reads "2 Xs
            // are invalid."; with one, it reads "1 X is invalid."; with no caller, no message is
            // added.
            caller?.AddDiagnosticMessage( "{0} {1}{2} invalid.", isValid, false, false, new object[] { invalidCount, item.IdString(), invalidCount == 1 ? " is" : "s are" } );

            return isValid;
        }

        private DataObjectControlSet GetControlSet()
        {
            DataObjectControlSet controlSet = null;
            // This returns null when there is no container, no control sets, or no set whose
            // DataObjectType equals Type.
            var controlSets = Container?.ControlSets;
            if (controlSets != null)
            {
                foreach (var c in controlSets)
                {
                    if (c.DataObjectType == Type)
                    {
                        controlSet = c;
                        break;
                    }
                }
            }
            return controlSet;
        }

        private Func<IValidatable, IValidatable, bool> IsRequiredFunc { get; set; }
        private Func<IValidatable, IValidatable, bool> IsValidFunc { get; set; }

        public ToolTip ToolTip
        {
            get
            {
                var controlSet = GetControlSet();
                return controlSet?.ToolTip;
            }
        }

        private Action<IValidatable> OnLoadFunc { get; set; }

        public override void UpdateDisplay(bool isreq, bool isvalid)
        {
            var controlSet = GetControlSet();

            // Without a matching control set there is nothing on screen to refresh.
            if (controlSet == null)
            {
                return;
            }

            controlSet.UpdateControls(isreq, isvalid);
            controlSet.UpdateDisplay();
        }

        public override IValidatable MakeCopy( DataObject container )
        {
            // MemberwiseClone shares reference fields, so Ancestors and DataObjects are replaced
            // below to keep the copy independent of the source.
            var newDescendent = (DataObjectCollection)MemberwiseClone();
            newDescendent.Container = container;
            newDescendent.Ancestors = new List<ValidatableId>(Ancestors);
            newDescendent.DataObjects = new SortedList<int, DataObject>();

            foreach (var dataObject in DataObjects)
            {
                // Keys are kept, and each child is copied against the new container's VIF and then
                // re-parented to that container.
                newDescendent.DataObjects[dataObject.Key] = DataObjects[dataObject.Key].MakeCopy( container.VIF );
                newDescendent.DataObjects[dataObject.Key].Parent = newDescendent.Container;
            }

            newDescendent.HasBeenUpdated = false;
            // Going through the property setter also resets HasBeenValidated on every copied
            // child's validatables.
            newDescendent.HasBeenValidated = false;

            return newDescendent;
        }

        private XmlElement MakeXmlElement( XmlElement parent )
        {
            // The element is named after this item's Id and placed in the VIF namespace.
            return parent.OwnerDocument.CreateElement(Id.ToString(), VIFXmlIo.VifUri);
        }

        public override void AppendToXml( XmlElement parent )
        {
            // Nothing is required.
            if (DataObjects.Count == 0)
            {
                return;
            }

            App.Log(string.Format( "Adding data object {0}...", Type ), LogLevel.DebugHigh, Logger.ShowMsgBox.NoShow );

            var colElt = MakeXmlElement(parent);

            parent.AppendChild( colElt );

            foreach (var objectKvp in DataObjects)
            {
                // Each object element is named from DataObjectNames for this item's data object
                // type, and only required fields are written, in schema order.
                var objElt = colElt.OwnerDocument.CreateElement(VIFXmlIo.DataObjectNames[Id.DataObjectType], VIFXmlIo.VifUri);
                var appendedElt = (XmlElement)colElt.AppendChild(objElt);
                foreach (ValidatableId validatableItemId in VIFXmlIo.DataObjectSchemaOrders[objectKvp.Value.DataObjectType])
                {
                    // The indexer throws if a schema id has no entry in the object's Validatables.
                    var validatableItem = objectKvp.Value.Validatables[validatableItemId];
                    if (validatableItem.IsRequired() == false)
                        continue;

                    validatableItem.AppendToXml(appendedElt);
                }
            }

            App.Log(string.Format( "Finished adding data object {0}.", Type ), LogLevel.DebugHigh, Logger.ShowMsgBox.NoShow );
        }

        public override bool ParseXml( XmlElement elt, XmlNamespaceManager nsmgr )
        {
            if (elt == null)
            {
                return false;
            }

            // Child elements are numbered from 1 in document order; comments and other non-element
            // nodes are passed over.
            var objElts = elt.ChildNodes.OfType<XmlElement>().ToList();
            for (var i = 1; i <= objElts.Count; ++i)
            {
                // create a new data object
                var dataObject = new DataObject(Type, i, Container);
                // Populating the validatable items first gives every schema id an entry for the
                // parse loop to index.
                dataObject.AddValidatableItems();

                var objElt = objElts[i - 1];
                foreach (ValidatableId validatableItemId in VIFXmlIo.DataObjectSchemaOrders[Type])
                {
                    // This is null when the element has no such child, and the item's own ParseXml
                    // receives that null as it is.
                    var validatableItemElt = (XmlElement)objElt.SelectSingleNode(
                        string.Format("{0}:{1}", VIFXmlIo.TagPrefix, validatableItemId), nsmgr);

                    dataObject.Validatables[validatableItemId].ParseXml(validatableItemElt, nsmgr);
                }

                // Add throws if index i is already present, so parsing expects an empty
                // collection.
                DataObjects.Add(i, dataObject);
            }

            // An element with no child elements still counts as parsed and leaves the collection
            // empty.
            return true;
        }

        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);
        }

        public override List<Diagnostic> AppendDefaultDiagnostic()
        {
            // The collection adds no default diagnostics of its own.
            return new List<Diagnostic>();
        }
    }
}
