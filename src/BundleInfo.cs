using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Static table of bundle kinds. Each entry records its parent, its children, its names and its
    /// populator, and all lookups go through Settings.
    /// </summary>
    internal class BundleInfo
    {
        
        /// <summary>
        /// This is private, so outside code reaches the id only through ToString. GetLineage uses
        /// it to start and compare the lineage.
        /// </summary>
        private BundleId BundleId { get; }
        public bool ComponentLevel { get; }
        public int InitialBundleNumber	{get;}
        public BundleId ParentType { get; }
        public List<BundleId> ChildTypes { get; }
        public string ShortName { get; }
        public string LongName { get; }
        /// <summary>
        /// This is called with a DataBundle and builds that bundle's fields, keyed by
        /// ValidatableId.
        /// </summary>
        public System.Func< DataBundle, Dictionary<ValidatableId, ValidatableItem> > Populator { get; }
        /// <summary>
        /// These are the bundle types in which this entry is valid. For example, the cable SVID
        /// entries use { 1 } while most others use { 0 }.
        /// </summary>
        public long[] AllowedTypes { get; }

        public BundleInfo( 
             BundleId bundleId						// e.g. PCIeEndpoint
           , bool componentLevel					// Is this level below Component?
           , int initialBundleNumber				// Prefered initial bundle Number- The Number field of the firs member of the bundle (may be different)
           , BundleId parentType					// e.g. USB4Router
           , List<BundleId> childTypes				// e.g. none
           , string shortName						// e.g. Endpoint
           , string longName						// PCIe Endpoint
           , System.Func< DataBundle, Dictionary<ValidatableId, ValidatableItem> > populator	// populator method
           , long[] allowedTypes					// Bundle types in which this bundle is valid
          )
        {
            BundleId = bundleId;
            ComponentLevel = componentLevel;
            InitialBundleNumber = initialBundleNumber;
            ParentType = parentType;
            ChildTypes = childTypes;
            ShortName = shortName;
            LongName = longName;
            Populator = populator;
            AllowedTypes = allowedTypes;
        }

        public override string ToString()
        {
            return $"{BundleId}: Name = \"{LongName}\", Parent = {ParentType}";
        }

        /// <summary>
        /// This accepts a BundleId, a ValidatableId (it uses that id's BundleId) or a
        /// ValidatableItem (it uses its BundleType). Anything else, including null, throws.
        /// </summary>
        private static BundleId ObjectToBundleId(object arg)
        {
            if (arg is BundleId)
            {
                return (BundleId)arg;
            }

            if (arg is ValidatableId)
            {
                return ((ValidatableId)arg).BundleId;
            }

            if (arg is ValidatableItem)
                return ((ValidatableItem)arg).BundleType;

            throw new VIFEditBadArgumentsException(
                                                   "BundleInfo: argument must be convertable to BundleId.");
        }

        /// <summary>
        /// Unassigned is rejected even though the table holds an entry for it. That entry has null
        /// names, null children and a null populator. An id missing from the table throws
        /// KeyNotFoundException from the dictionary lookup.
        /// </summary>
        public static BundleInfo Settings(object idObj)
        {
            var id = ObjectToBundleId(idObj);

            if (id == BundleId.Unassigned)
                throw new VIFEditBadArgumentsException(
                                                       $"BundleInfo.Settings: invalid BundleId: {id}.  Cannot retrieve settings.");

            return _Settings[id];
        }

        public bool HasChildType(object idObj)
        {
            var id = ObjectToBundleId(idObj);
            // HasChildType must not be called on the Unassigned entry, because its child list is
            // null.
            return ChildTypes.Contains(id);
        }

        // Does the given bundle have this bundle in its lineage?
        public List<BundleId> GetLineage( object ancestorObj )
        {
            var ancestor = ObjectToBundleId(ancestorObj);

            // The lineage starts with this bundle. If the requested ancestor is this bundle
            // itself, the one-item list is returned at once.
            var lineage = new List<BundleId> {BundleId};

            if (BundleId == ancestor)
                return lineage;

            var hasAncestor = false;

            var bundleInfo = this;
            // This walks parent links upward through Settings. It stops when the ancestor is found
            // or when it reaches an entry whose parent is Unassigned. Every ParentType met on the
            // way must be a key in the table.
            while (bundleInfo.HasParent())
            {
                bundleInfo = Settings(bundleInfo.ParentType);
                lineage.Add(bundleInfo.BundleId);

                if (bundleInfo.BundleId != ancestor)
                    continue;

                hasAncestor = true;
                break;
            }

            // Null, not an empty list, means the ancestor was not found, so callers must test for
            // null.
            if (!hasAncestor)
                return null;

            // The list is collected from the bundle upward, then reversed so it runs ancestor
            // first. For example, PCIeEndpointList asked for Component gives Component,
            // USB4RouterList, PCIeEndpointList.
            lineage.Reverse();
            return lineage;
        }

        public bool HasLineage(object ancestor)
        {
            var lineage = GetLineage(ancestor);
            // GetLineage never returns an empty list, so this is true exactly when a lineage
            // exists.
            return lineage != null && lineage.Count > 0;
        }

        public bool HasParent()
        {
            // Unassigned marks a root. In this table, Component and Unassigned are the only roots.
            return ParentType != BundleId.Unassigned;
        }

        /// <summary>
        /// ChildTypes and ParentType should agree in both directions. For example, Component lists
        /// SOPSVIDList, and SOPSVIDList names Component as its parent. PCIeEndpointList has a
        /// parent but is not the child of the root.
        /// </summary>
        private static Dictionary<BundleId, BundleInfo> _Settings { get; } = new Dictionary<BundleId, BundleInfo>()
        {
            { BundleId.Unassigned,	new BundleInfo(
                BundleId.Unassigned,		// Bundle Id
                false,						// Component Level?
                0,							// Prefered initial Number Field
                BundleId.Unassigned,		// parent type
                null, 						// child types
                null,						// Node name (for Undo)
                null,						// Node display name
                null,						// populator method
                null) },					// Allowed types

            { BundleId.Component,			new BundleInfo(
                BundleId.Component,			// Bundle Id
                false,						// Component Level?
                0,							// Prefered initial Number Field
                BundleId.Unassigned,		// parent type
                new List<BundleId> { BundleId.USB4RouterList
                                   , BundleId.SrcPdoList
                                   , BundleId.SnkPdoList
                                   , BundleId.SOPSVIDList
                                   , BundleId.CableSVIDList },					// child types
                "Component",				// Node name (for Undo)
                "Component",				// Node display name
                VIFDefs.ComponentPopulator,	// populator method
                new long[]{ 0, 1, 2 }) },	// Allowed types

            { BundleId.USB4RouterList,		new BundleInfo(
                BundleId.USB4RouterList,	// Bundle Id
                false,						// Component Level?
                0,							// Prefered initial Number Field
                BundleId.Component,			// parent type
                new List<BundleId> { BundleId.PCIeEndpointList },	// child types
                "Router",					// Node name (for Undo)
                "USB4 Router",				// Node Display name
                VIFDefs.Usb4RouterPopulator,// populator method
                new long[]{ 0 }) },			// Allowed types

            { BundleId.PCIeEndpointList,	new BundleInfo(
                BundleId.PCIeEndpointList,	// Bundle Id
                false,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 Endpoint
                BundleId.USB4RouterList,	// parent type
                new List<BundleId>() ,		// child types
                "Endpoint",					// Node name (for Undo)
                "PCIe Endpoint",			// Node display name
                VIFDefs.PcieEndpointPopulator,	// populator method
                new long[]{ 0 }) },

            { BundleId.SrcPdoList,			new BundleInfo(
                BundleId.SrcPdoList,		// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 PDO
                BundleId.Component,			// parent type
                new List<BundleId>() ,		// child types
                "PDO",						// Node name (for Undo)
                "Source PDO",				// Node display Name
                VIFDefs.SourcePdoPopulator , // populator method
                new long[]{ 0 }) },

            { BundleId.SnkPdoList,			new BundleInfo(
                BundleId.SnkPdoList,		// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 PDO
                BundleId.Component,			// parent type
                new List<BundleId>() ,		// child types
                "PDO",						// Node name (for Undo)
                "Sink PDO",					// Node display name
                VIFDefs.SinkPdoPopulator,	// populator method
                new long[]{ 0 } )},

            { BundleId.SOPSVIDList,			new BundleInfo(
                BundleId.SOPSVIDList,		// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 SVID
                BundleId.Component,			// parent type
                new List<BundleId> { BundleId.SOPSVIDModeList },
                "SVID",						// Node name (for Undo)
                "SOP SVID",					// Node display name
                VIFDefs.SopSvidPopulator,	// populator method
                new long[]{ 0 } )},

            { BundleId.SOPSVIDModeList,		new BundleInfo(
                BundleId.SOPSVIDModeList,	// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 SVID
                BundleId.SOPSVIDList,		// parent type
                new List<BundleId>() ,		// child types
                "Mode",						// Node name (for Undo)
                "SOP SVID Mode",					// Node display name
                VIFDefs.SopSvidModePopulator,		// populator method
                new long[]{ 0 } )},

            { BundleId.CableSVIDList,		new BundleInfo(
                BundleId.CableSVIDList,		// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 SVID
                BundleId.Component,			// parent type
                new List<BundleId>{ BundleId.CableSVIDModeList},
                "SVID",						// Node name (for Undo)
                "Cable SVID",					// Node display name
                VIFDefs.CableSvidPopulator,	// populator method
                new long[]{ 1 } )},					// Allowed types

            { BundleId.CableSVIDModeList,	new BundleInfo(
                BundleId.CableSVIDModeList,	// Bundle Id
                true,						// Component Level?
                1,							// Prefered initial Number Field...start with 1 since there can be more than 1 SVID
                BundleId.CableSVIDList,	// parent type
                new List<BundleId>{ },
                "Mode",						// Node name (for Undo)
                "Cable SVID Mode",			// Node display name
                VIFDefs.CableSvidModePopulator,		// populator method
                new long[]{ 1 } )} };					// Allowed types
    }
}
