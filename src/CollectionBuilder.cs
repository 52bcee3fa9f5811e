/*
 * Holds the settings for one collection item of a given bundle type: its required, valid, update
 * and load callbacks and the ids of its parents. Ancestors is left unset here for other code to
 * fill in.
 */
using System;
using System.Collections.Generic;



namespace XmlVifEditor
{
    class CollectionBuilder : IDescendentBuilder
    {
        public CollectionBuilder(BundleId type,
                                 Func<ValidatableItem, ValidatableItem, DataBundle, bool> isreq,
                                 Action<ValidatableItem> update,
                                 Func<ValidatableItem, ValidatableItem, DataBundle, bool> isvalid,
                                 List<ValidatableId> parents,
                                 Action<ValidatableItem> onload = null)
        {
            Id         = new ValidatableId(type);
            IsRequired = isreq;
            IsValid    = isvalid;
            Update     = update;
            // A null parents list becomes an empty one, so code that reads Parents can iterate it
            // without first checking for null.
            Parents    = parents ?? new List<ValidatableId>();
            OnLoad     = onload;
        }

        public ValidatableId Id { get; }

        public Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsRequired { get; }
        public Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsValid { get; }
        public Action<ValidatableItem>                                  Update { get; }

        public List<ValidatableId> Parents { get; }
        public List<ValidatableId> Ancestors { get; set; }

        public Action<ValidatableItem> OnLoad { get; }
    }
}
