/*
 * Gathers field ids and bundle-type ids into one id list. From a dictionary of existing items, it
 * then builds one DependencyGroup out of the items it finds and links each of those items back to
 * that group. The callbacks given to the constructor are passed unchanged to the new group, so
 * every member is judged and updated by the same functions.
 */
using System;
using System.Collections.Generic;



namespace XmlVifEditor
{
    public class DependencyGroupBuilder
    {
        public readonly List<ValidatableId>                Ids;
        public          Action<ValidatableId, DependencyGroup>  UpdateFunc;
        public          Func<DependencyGroup, bool> IsRequiredFunc;
        public          Func<DependencyGroup, bool> IsValidFunc;

        public DependencyGroupBuilder(List<VIFId>                vids,
                                      List<BundleId>             types,
                                      Func<DependencyGroup, bool> isreq,
                                      Action<ValidatableId, DependencyGroup> update,
                                      Func<DependencyGroup, bool> isvalid)
        {
            // Field ids go in before bundle-type ids. Either list may be null, and a null list is
            // skipped.
            Ids = new List<ValidatableId>();

            if (vids != null)
                foreach (var vid in vids)
                    Ids.Add(new ValidatableId(vid));


            if (types != null)
                foreach (var type in types)
                    Ids.Add(new ValidatableId(type));

            UpdateFunc    = update;
            IsRequiredFunc = isreq;
            IsValidFunc    = isvalid;
        }

        public DependencyGroup AddDependencyGroup(Dictionary<ValidatableId, ValidatableItem> validatableDict)
        {
            DependencyGroup dgrp = null;

            var vlist = new List<ValidatableItem>();

            // Ids that are not in the dictionary are skipped, so a group holds only items that
            // exist. If none exist, no group is made and null is returned.
            foreach (var id in Ids)
                if (validatableDict.ContainsKey(id))
                    vlist.Add(validatableDict[id]);

            if (vlist.Count > 0)
            {
                dgrp = new DependencyGroup(vlist, IsRequiredFunc, UpdateFunc, IsValidFunc);

                // An item may belong to only one group, so an item that already has a group stops
                // the build with an exception.
                foreach (var v in vlist)
                {
                    if (v.DependencyGroup != null)
                        throw new VIFEditBadArgumentsException(v.Id + " validatable item already has a Dependency Group.");

                    v.DependencyGroup = dgrp;
                }
            }

            return dgrp;
        }
    }
}
